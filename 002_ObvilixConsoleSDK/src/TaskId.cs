using System;
using System.Runtime.Serialization;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Identifies a task on the Core Server. The text form is the GUID, and the string constructor reads it back.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "Obvilix.Console.SDK")]
    public class TaskId
    {
        #region Fields

        [DataMember(Name = "Guid")]
        private Guid m_guid;

        #endregion

        #region Construction

        /// <summary>
        /// A new, unique id.
        /// </summary>
        public TaskId()
        {
            m_guid = Guid.NewGuid();
        }

        /// <summary>
        /// Reads the text form back.
        /// </summary>
        public TaskId(string guid)
        {
            m_guid = new Guid(guid);
        }

        #endregion

        #region Equality

        public override bool Equals(object obj)
        {
            TaskId other = obj as TaskId;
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

        public static bool operator ==(TaskId left, TaskId right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(TaskId left, TaskId right)
        {
            return !Equals(left, right);
        }

        #endregion
    }
}
