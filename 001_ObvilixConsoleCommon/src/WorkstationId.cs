using System;
using System.Runtime.Serialization;

namespace Obvilix.Console.Common
{
    /// <summary>
    /// Identifies a workstation known to the Core Server by its GUID. The text form is the GUID,
    /// and the string constructor reads that text back.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "Obvilix.Console.Common")]
    public class WorkstationId
    {
        #region Fields

        [DataMember]
        public Guid guid;

        #endregion

        #region Construction

        public WorkstationId(Guid guid)
        {
            this.guid = guid;
        }

        public WorkstationId(string guid) : this(new Guid(guid))
        {
        }

        #endregion

        #region Equality

        public override bool Equals(object obj)
        {
            WorkstationId other = obj as WorkstationId;
            return null != other && other.guid == guid;
        }

        public override int GetHashCode()
        {
            return guid.GetHashCode();
        }

        public override string ToString()
        {
            return guid.ToString();
        }

        public static bool operator ==(WorkstationId left, WorkstationId right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(WorkstationId left, WorkstationId right)
        {
            return !Equals(left, right);
        }

        #endregion
    }
}
