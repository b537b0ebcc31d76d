using System;
using System.Runtime.Serialization;

namespace Obvilix.Common.Services
{
    /// <summary>
    /// The certificate the server uses, found in the machine's Personal store by its subject's
    /// simple name and its thumbprint.
    /// </summary>
    [DataContract(Namespace = "Obvilix.Services.CoreConfiguration")]
    public class CertificateConfiguration
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Thumbprint { get; set; }
    }
}
