using System;
using System.Runtime.Serialization;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// The mail (SMTP) server that alert and report mails go out through, and the account used
    /// there; the account's user name is also the sender's address.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "Obvilix.Console.SDK")]
    public class SmtpServerConfiguration
    {
        public SmtpServerConfiguration()
        {
            SmtpPort = 25;
        }

        [DataMember]
        public string SmtpServerName { get; set; }

        [DataMember]
        public int SmtpPort { get; set; }

        [DataMember]
        public bool UseSSL { get; set; }

        [DataMember]
        public string SmtpUser { get; set; }

        [DataMember]
        public string SmtpPassword { get; set; }
    }
}
