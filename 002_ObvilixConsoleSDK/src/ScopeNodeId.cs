using System;
using System.Runtime.Serialization;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Identifies one scope node of the console for the life of the node.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "Obvilix.Console.SDK")]
    public class ScopeNodeId
    {
        #region Fields

        [DataMember(Name = "Guid")]
        private Guid m_guid;

        #endregion

        #region Construction

        /// <summary>
        /// A new, unique id.
        /// </summary>
        public ScopeNodeId()
        {
            m_guid = Guid.NewGuid();
        }

        #endregion

        #region Equality

        public override bool Equals(object obj)
        {
            ScopeNodeId other = obj as ScopeNodeId;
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

        public static bool operator ==(ScopeNodeId left, ScopeNodeId right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(ScopeNodeId left, ScopeNodeId right)
        {
            return !Equals(left, right);
        }

        #endregion
    }
}
