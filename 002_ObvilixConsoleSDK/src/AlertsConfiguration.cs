using System;
using System.Runtime.Serialization;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// The Core Server's alert settings: whether it raises alerts, whether it mails them, and how
    /// many days it keeps them.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "Obvilix.Console.SDK")]
    public class AlertsConfiguration
    {
        public AlertsConfiguration()
        {
            AlertsEnabled = true;
            AlertsODBExpiryDays = 7;
        }

        [DataMember]
        public bool AlertsEnabled { get; set; }

        [DataMember]
        public bool EnableAlertEmailNotification { get; set; }

        /// <summary>Days an alert is kept before the server deletes it.</summary>
        [DataMember]
        public int AlertsODBExpiryDays { get; set; }
    }
}
