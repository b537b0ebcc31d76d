using System;
using System.Runtime.Serialization;
using Obvilix.Console.Common;

namespace Obvilix.Common.Services
{
    /// <summary>
    /// What a Core Server tells about itself before a console logs in: who it is, where its
    /// service listens, the certificate it answers with, and how far it has been set up.
    /// </summary>
    [DataContract(Namespace = "Obvilix.Services.CoreStatus")]
    public class CoreStatus
    {
        /// <summary>
        /// The server runs and answers its consoles.
        /// </summary>
        [DataMember]
        public bool IsOnline { get; set; }

        [DataMember]
        public ServerId ServerId { get; set; }

        [DataMember]
        public int ServicePortNo { get; set; }

        [DataMember]
        public string CertificateName { get; set; }

        [DataMember]
        public string CertificateThumbprint { get; set; }

        [DataMember]
        public bool IsCertificateInitialized { get; set; }

        [DataMember]
        public EDatabaseStatus EnterpriceDatabaseStatus { get; set; }

        [DataMember]
        public EDatabaseStatus ReportingDatabaseStatus { get; set; }

        [DataMember]
        public EDatabaseStatus MembershipDatabaseStatus { get; set; }
    }
}
