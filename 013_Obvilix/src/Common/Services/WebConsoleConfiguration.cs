using System;
using System.Runtime.Serialization;

namespace Obvilix.Common.Services
{
    /// <summary>
    /// The server's web console (a Wake-on-LAN web page on IIS) and its wake-up web service: what
    /// the user chose (Enable, WakeupApiEnabled, PortNumber, ShowAllManagedWorkstations) and
    /// what the server has set up (Created, Mapped, WakeupApiMapped, AspNetEnabled, the URLs).
    /// </summary>
    [DataContract(Namespace = "Obvilix.Services.CoreConfiguration")]
    public class WebConsoleConfiguration
    {
        [DataMember]
        public bool Enable { get; set; }

        [DataMember]
        public int PortNumber { get; set; }

        [DataMember]
        public bool ShowAllManagedWorkstations { get; set; }

        [DataMember]
        public string URL { get; set; }

        [DataMember]
        public bool WakeupApiEnabled { get; set; }

        [DataMember]
        public string WakeupApiURL { get; set; }

        /// <summary>
        /// The web site exists on IIS.
        /// </summary>
        [DataMember]
        public bool Created { get; set; }

        /// <summary>
        /// The web console's application is mapped into the site.
        /// </summary>
        [DataMember]
        public bool Mapped { get; set; }

        [DataMember]
        public bool WakeupApiMapped { get; set; }

        [DataMember]
        public bool AspNetEnabled { get; set; }
    }
}
