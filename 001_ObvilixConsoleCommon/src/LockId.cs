using System;
using System.Runtime.Serialization;

namespace Obvilix.Console.Common
{
    /// <summary>
    /// Identifies one lock taken on a lockable object; only its holder can unlock with it.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "Obvilix.Console.Common")]
    public class LockId : UniqueId
    {
        #region Fields

        [DataMember(Name = "Guid")]
        private Guid m_guid;

        #endregion

        #region Construction

        /// <summary>
        /// A new, unique id.
        /// </summary>
        public LockId()
        {
            m_guid = Guid.NewGuid();
        }

        #endregion

        #region Equality

        public override bool Equals(object obj)
        {
            LockId other = obj as LockId;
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

        public static bool operator ==(LockId left, LockId right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(LockId left, LockId right)
        {
            return !Equals(left, right);
        }

        #endregion
    }
}
