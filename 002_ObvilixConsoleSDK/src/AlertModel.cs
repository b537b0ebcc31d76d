using System;
using System.Runtime.Serialization;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// A kind of alert that a load-in (product) defines: its names, how severe it is, and what
    /// the server does when one is raised (its behaviour, e.g. whom it mails).
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "Obvilix.Console.SDK")]
    public class AlertModel
    {
        /// <summary>
        /// How severe an alert is. The console names each level two ways.
        /// </summary>
        public enum ESeverity
        {
            Info = 0,
            low = Info,

            Warning = 1,
            medium = Warning,

            Critical = 2,
            high = Critical
        }

        public AlertModel(AlertModelId alertModelId, string shortName, string longDescription, ESeverity severity, AlertBehaviour alertBehaviour)
        {
            AlertModelId = alertModelId;
            ShortName = shortName;
            LongDescription = longDescription;
            Severity = severity;
            AlertBehaviour = alertBehaviour;
        }

        [DataMember]
        public AlertModelId AlertModelId { get; private set; }

        [DataMember]
        public string ShortName { get; private set; }

        [DataMember]
        public string LongDescription { get; private set; }

        [DataMember]
        public ESeverity Severity { get; private set; }

        [DataMember]
        public AlertBehaviour AlertBehaviour { get; set; }
    }
}
