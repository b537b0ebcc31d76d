using System;
using System.Runtime.Serialization;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Identifies a file kept by the Core Server's file manager (an uploaded installer, a generated workstation installer or certificate).
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "Obvilix.Console.SDK")]
    public class FileId
    {
        #region Fields

        [DataMember(Name = "Guid")]
        private Guid m_guid;

        #endregion

        #region Construction

        /// <summary>
        /// A new, unique id.
        /// </summary>
        public FileId()
        {
            m_guid = Guid.NewGuid();
        }

        #endregion

        #region Equality

        public override bool Equals(object obj)
        {
            FileId other = obj as FileId;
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

        public static bool operator ==(FileId left, FileId right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(FileId left, FileId right)
        {
            return !Equals(left, right);
        }

        #endregion
    }
}
