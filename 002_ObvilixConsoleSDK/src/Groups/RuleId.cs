using System;
using System.Runtime.Serialization;

namespace Obvilix.Console.SDK.Groups
{
    /// <summary>
    /// Identifies a rule (a workstation filter condition) kept by the groups manager.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "Obvilix.Console.SDK.Groups")]
    public class RuleId
    {
        #region Fields

        [DataMember(Name = "Guid")]
        private Guid m_guid;

        #endregion

        #region Construction

        /// <summary>
        /// A new, unique id.
        /// </summary>
        public RuleId()
        {
            m_guid = Guid.NewGuid();
        }

        #endregion

        #region Equality

        public override bool Equals(object obj)
        {
            RuleId other = obj as RuleId;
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

        public static bool operator ==(RuleId left, RuleId right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(RuleId left, RuleId right)
        {
            return !Equals(left, right);
        }

        #endregion
    }
}
