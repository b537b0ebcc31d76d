using System;
using System.Runtime.Serialization;

namespace Obvilix.Common.Services
{
    /// <summary>
    /// The SQL Server that holds the server's databases (ServerName is "host" or
    /// "host\instance") and how the server logs in there.
    /// </summary>
    [DataContract(Namespace = "Obvilix.Services.CoreConfiguration")]
    public class SqlConfiguration
    {
        /// <summary>
        /// Whether the server has been set up to use this SQL Server.
        /// </summary>
        [DataMember]
        public bool Configured { get; set; }

        [DataMember]
        public string HostName { get; set; }

        [DataMember]
        public string InstanceName { get; set; }

        [DataMember]
        public bool UseSqlAuthentication { get; set; }

        [DataMember]
        public string UserId { get; set; }

        [DataMember]
        public string Password { get; set; }

        public string ServerName
        {
            get { return string.IsNullOrEmpty(InstanceName) ? HostName : HostName + "\\" + InstanceName; }
        }
    }
}
