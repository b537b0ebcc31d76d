using System;
using System.Runtime.Serialization;

namespace Obvilix.Console.Common
{
    /// <summary>
    /// Identifies an LDAP connection (a group of workstations read from a directory) on the Core Server.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "Obvilix.Console.Common")]
    public class LdapGroupId
    {
        #region Fields

        [DataMember(Name = "Guid")]
        private Guid m_guid;

        #endregion

        #region Construction

        /// <summary>
        /// A new, unique id.
        /// </summary>
        public LdapGroupId()
        {
            m_guid = Guid.NewGuid();
        }

        #endregion

        #region Equality

        public override bool Equals(object obj)
        {
            LdapGroupId other = obj as LdapGroupId;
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

        public static bool operator ==(LdapGroupId left, LdapGroupId right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(LdapGroupId left, LdapGroupId right)
        {
            return !Equals(left, right);
        }

        #endregion
    }
}
