using System;
using System.Runtime.Serialization;

namespace Obvilix.Console.Common
{
    /// <summary>
    /// Identifies a Core Server by its machine GUID, which stays the same whatever name or address the console reaches it by.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "Obvilix.Console.Common")]
    public class ServerId
    {
        #region Fields

        [DataMember(Name = "Guid")]
        private Guid m_guid;

        #endregion

        #region Construction

        /// <summary>
        /// Reads the text form back.
        /// </summary>
        public ServerId(string guid)
        {
            m_guid = new Guid(guid);
        }

        #endregion

        #region Equality

        public override bool Equals(object obj)
        {
            ServerId other = obj as ServerId;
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

        public static bool operator ==(ServerId left, ServerId right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(ServerId left, ServerId right)
        {
            return !Equals(left, right);
        }

        #endregion
    }
}
