using System;
using System.Runtime.Serialization;

namespace Obvilix.Common.Services
{
    /// <summary>
    /// How the server logs in to a SQL Server: with a SQL login (UserId, Password) or, when
    /// UseSqlAuth is false, with Windows authentication as the account UserName.
    /// </summary>
    [DataContract(Namespace = "Obvilix.Services.DatabaseManager")]
    public class AuthenticationInfo
    {
        [DataMember]
        public bool UseSqlAuth { get; set; }

        [DataMember]
        public string UserId { get; set; }

        [DataMember]
        public string Password { get; set; }

        [DataMember]
        public string UserName { get; set; }

        public AuthenticationInfo Clone()
        {
            return (AuthenticationInfo)MemberwiseClone();
        }
    }
}
