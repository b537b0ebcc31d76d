using System;
using System.Runtime.Serialization;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Identifies an alert that the Core Server keeps.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "Obvilix.Console.SDK")]
    public class AlertId
    {
        #region Fields

        [DataMember(Name = "Guid")]
        private Guid m_guid;

        #endregion

        #region Construction

        /// <summary>
        /// A new, unique id.
        /// </summary>
        public AlertId()
        {
            m_guid = Guid.NewGuid();
        }

        #endregion

        #region Equality

        public override bool Equals(object obj)
        {
            AlertId other = obj as AlertId;
            return null != other && other.m_guid == m_guid;
        }

        public override int GetHashCode()
        {
            return m_guid.GetHashCode();
        }

        public override string ToString()
        {
            return m_guid.ToString();
        }

        public static bool operator ==(AlertId left, AlertId right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(AlertId left, AlertId right)
        {
            return !Equals(left, right);
        }

        #endregion
    }

    /// <summary>
    /// What an alert says: the alert model (kind of alert) it is an instance of, the workstation
    /// it is about (null for the server itself) and its message.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "Obvilix.Console.SDK")]
    public class AlertInfo
    {
        public AlertInfo(AlertModelId modelId, WorkstationId workstationId, string message)
        {
            ModelId = modelId;
            WorkstationId = workstationId;
            Message = message;
        }

        [DataMember]
        public AlertModelId ModelId { get; private set; }

        [DataMember]
        public WorkstationId WorkstationId { get; private set; }

        [DataMember]
        public string Message { get; private set; }
    }

    /// <summary>
    /// One alert raised on the Core Server: when it was raised, what it says and how far the
    /// users have dealt with it.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "Obvilix.Console.SDK")]
    public class Alert
    {
        /// <summary>
        /// How far the users have dealt with an alert. The console names each state two ways.
        /// </summary>
        public enum EStatus
        {
            New = 0,
            ENew = New,

            Viewed = 1,
            EAcknowledged = Viewed,

            WaitingForUserAction = 2,
            EClosed = WaitingForUserAction
        }

        public Alert(AlertInfo info, DateTime dateTime)
        {
            Id = new AlertId();
            Info = info;
            DateTime = dateTime;
            Status = EStatus.New;
        }

        [DataMember]
        public AlertId Id { get; private set; }

        [DataMember]
        public AlertInfo Info { get; private set; }

        /// <summary>When the alert was raised (local time).</summary>
        [DataMember]
        public DateTime DateTime { get; private set; }

        [DataMember]
        public EStatus Status { get; set; }
    }
}
