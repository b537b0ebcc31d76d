using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using Obvilix.Console.Common;

namespace Obvilix.Common.Services
{
    /// <summary>
    /// The settings of a connection to a directory (Active Directory or another LDAP
    /// directory): the server, the container the workstations are read from, and how to sign in.
    /// </summary>
    [Serializable]
    public class LdapConnectionInfo
    {
        /// <summary>
        /// How the server signs the connection in.
        /// </summary>
        public enum AuthenticationMode
        {
            UseCurrentUserCredentials = 0,
            Anonymous = 1,

            /// <summary>With m_sDomain, m_sUsername and m_sPassword.</summary>
            Simple = 2
        }

        public string m_sServerName = String.Empty;
        public string m_sUsername = String.Empty;
        public string m_sPassword = String.Empty;

        /// <summary>The domain of the user name.</summary>
        public string m_sDomain = String.Empty;

        /// <summary>The container below the domain, e.g. "OU=Sales".</summary>
        public string m_sTargetOU = String.Empty;

        public bool m_bOnlyGroupsWithComputers;

        /// <summary>Active Directory, rather than another (Novell) directory.</summary>
        public bool m_bWindows = true;

        public AuthenticationMode m_userAuthentication;

        /// <summary>The container read, e.g. "OU=Sales,DC=corp,DC=local".</summary>
        public string m_sDistinguishedName = String.Empty;

        /// <summary>The directory's domain (Active Directory) or context (Novell).</summary>
        public string m_sLdapDomain = String.Empty;

        public LdapConnectionInfo()
        {
        }

        public LdapConnectionInfo(string serverName, string username, string password, string domain, string targetOU, bool onlyGroupsWithComputers,
            bool windows, AuthenticationMode userAuthentication, string distinguishedName, string ldapDomain)
        {
            m_sServerName = serverName;
            m_sUsername = username;
            m_sPassword = password;
            m_sDomain = domain;
            m_sTargetOU = targetOU;
            m_bOnlyGroupsWithComputers = onlyGroupsWithComputers;
            m_bWindows = windows;
            m_userAuthentication = userAuthentication;
            m_sDistinguishedName = distinguishedName;
            m_sLdapDomain = ldapDomain;
        }

        /// <summary>
        /// The name of the connection's node: the server, and the container when one is set.
        /// </summary>
        public string GetNodeName()
        {
            return String.IsNullOrEmpty(m_sDistinguishedName) ? m_sServerName : m_sServerName + " (" + m_sDistinguishedName + ")";
        }

        /// <summary>
        /// The resource tag of the first missing setting; empty when the settings are complete.
        /// </summary>
        public string CheckParameters()
        {
            if (String.IsNullOrEmpty(m_sServerName))
            {
                return "tag_ldap_ErrServerNameMissing";
            }
            if (String.IsNullOrEmpty(m_sDistinguishedName))
            {
                return "tag_ldap_ErrContainerMissing";
            }
            if (m_userAuthentication == AuthenticationMode.Simple && String.IsNullOrEmpty(m_sUsername))
            {
                return "tag_ldap_ErrUsernameMissing";
            }
            return String.Empty;
        }
    }

    /// <summary>
    /// A directory connection, or a container or group in its directory: the connection's id and
    /// settings, the name shown and the container's distinguished name (Path).
    /// </summary>
    [Serializable]
    public class LdapGroupData
    {
        public LdapGroupData(LdapConnectionInfo connection, LdapGroupId id, string displayName)
        {
            Connection = connection;
            Id = id;
            DisplayName = displayName;
            Path = connection.m_sDistinguishedName;
            HasChildren = true;
        }

        public LdapConnectionInfo Connection { get; private set; }

        public LdapGroupId Id { get; private set; }

        public string DisplayName { get; private set; }

        public string Path { get; set; }

        public bool HasChildren { get; set; }
    }

    /// <summary>
    /// The outcomes of a directory operation; each names the resource tag of its text.
    /// </summary>
    public enum ELdapFailureCode
    {
        [Description("tag_ldap_ResultNoError")]
        NO_ERROR_AVAILABLE = 0,

        [Description("tag_ldap_ResultConnectionFailed")]
        ERROR_CONNECTION_FAILED,

        [Description("tag_ldap_ResultInvalidCredentials")]
        ERROR_INVALID_CREDENTIALS,

        [Description("tag_ldap_ResultNoSuchObject")]
        ERROR_NO_SUCH_OBJECT,

        [Description("tag_ldap_ResultGroupExists")]
        ERROR_GROUP_EXISTS,

        [Description("tag_ldap_ResultGroupNotFound")]
        ERROR_GROUP_NOT_FOUND,

        [Description("tag_ldap_ResultGroupLocked")]
        ERROR_GROUP_LOCKED,

        /// <summary>The directory's own error, in ErrorCode.</summary>
        [Description("tag_ldap_ResultContextForwarded")]
        ERROR_CONTEXT_FORWARDED
    }

    /// <summary>
    /// The outcome of a directory operation, with the directory's error code where it gave one.
    /// </summary>
    [DataContract(Namespace = "Obvilix.Common.Services")]
    public class LdapConnectionResult
    {
        [DataMember(Name = "Result")]
        private ELdapFailureCode m_result;

        [DataMember(Name = "ErrorCode")]
        private int m_errorCode;

        public LdapConnectionResult(ELdapFailureCode result, int errorCode)
        {
            m_result = result;
            m_errorCode = errorCode;
        }

        public ELdapFailureCode Result
        {
            get { return m_result; }
        }

        public int ErrorCode
        {
            get { return m_errorCode; }
        }
    }

    /// <summary>
    /// The texts of the directory outcomes.
    /// </summary>
    public static class ELdapFailureCodeExtensions
    {
        public static string GetDescription(this ELdapFailureCode code)
        {
            DescriptionAttribute[] attributes = (DescriptionAttribute[])typeof(ELdapFailureCode).GetField(code.ToString())
                .GetCustomAttributes(typeof(DescriptionAttribute), false);
            return ConsoleResourceMgr.GetString(attributes[0].Description);
        }
    }

    /// <summary>
    /// A directory operation of the Core Server failed.
    /// </summary>
    public class CoreLdapException : Exception
    {
        public CoreLdapException(LdapConnectionResult result)
            : base(result.Result.ToString())
        {
            Result = result;
        }

        public LdapConnectionResult Result { get; private set; }

        /// <summary>
        /// The outcome's text; the directory's code fills the text of a forwarded error.
        /// </summary>
        public string GetResultString()
        {
            string text = Result.Result.GetDescription();
            return Result.Result == ELdapFailureCode.ERROR_CONTEXT_FORWARDED ? String.Format(text, Result.ErrorCode) : text;
        }
    }
}
