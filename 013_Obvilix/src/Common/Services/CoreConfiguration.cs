using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Obvilix.Console.SDK;

namespace Obvilix.Common.Services
{
    /// <summary>
    /// The Core Server's settings, the core load-in's server configuration, as a console sees
    /// and edits them: how workstations and consoles
    /// reach it, how long it keeps history, what power actions it allows on itself, and its data
    /// store, web console, alert and mail settings. HostName, IpAddresses, ServerVersion and
    /// OSVersion describe the server's machine and are not changed by a console.
    /// </summary>
    [DataContract(Namespace = "Obvilix.Services.CoreConfiguration")]
    public class CoreConfiguration : ServerLoadinConfiguration
    {
        #region Fields

        [DataMember(Name = "OSVersion")]
        private string m_osVersion;

        #endregion

        #region Properties

        [DataMember]
        public string HostName { get; set; }

        [DataMember]
        public List<string> IpAddresses { get; set; }

        /// <summary>
        /// The port the server reaches its workstations' agents on.
        /// </summary>
        [DataMember]
        public int WorkstationPort { get; set; }

        /// <summary>
        /// The port the agents report their events to.
        /// </summary>
        [DataMember]
        public int EventReceiverPort { get; set; }

        [DataMember]
        public EAddressMode AddressingMode { get; set; }

        [DataMember]
        public int LogEventsHistoryExpiryDays { get; set; }

        [DataMember]
        public int TaskHistoryExpiryDays { get; set; }

        [DataMember]
        public ServerActionsFlags AllowedServerActions { get; set; }

        [DataMember]
        public string ServerVersion { get; set; }

        public Version OSVersion
        {
            get { return null == m_osVersion ? new Version() : new Version(m_osVersion); }
            set { m_osVersion = null == value ? null : value.ToString(); }
        }

        [DataMember]
        public SqlConfiguration DataStore { get; set; }

        [DataMember]
        public WebConsoleConfiguration WebConsole { get; set; }

        [DataMember]
        public AlertsConfiguration Alerts { get; set; }

        [DataMember]
        public SmtpServerConfiguration SmtpServer { get; set; }

        #endregion
    }
}
