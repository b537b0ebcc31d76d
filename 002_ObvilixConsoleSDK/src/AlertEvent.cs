using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Receives the alert events that a console subscribed to.
    /// </summary>
    public delegate void AlertEventHandler(object sender, AlertEvent eventArgs);

    /// <summary>
    /// A change of the server's alerts: an alert added (NewValue is the Alert), alerts deleted or
    /// updated (AlertIds), an alert model changed (OldValue and NewValue are the AlertModels,
    /// AlertIds its alerts) or workstations deleted (DeletedWks) together with their alerts.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "Obvilix.Console.SDK")]
    [KnownType(typeof(Alert))]
    [KnownType(typeof(AlertModel))]
    public class AlertEvent : EventArgs
    {
        /// <summary>
        /// The kinds of alert events, as flags so that a subscription can name several.
        /// </summary>
        [Flags]
        public enum EAlertEventType
        {
            None = 0,
            AlertAdded = 0x1,
            AlertDeleted = 0x2,
            AlertUpdated = 0x4,
            AlertModelUpdated = 0x8,
            WorkstationsDeleted = 0x10,
            AllEventTypes = AlertAdded | AlertDeleted | AlertUpdated | AlertModelUpdated | WorkstationsDeleted
        }

        public AlertEvent(EAlertEventType eventType, List<AlertId> alertIds, object oldValue, object newValue, List<WorkstationId> deletedWks)
        {
            EventType = eventType;
            AlertIds = alertIds;
            OldValue = oldValue;
            NewValue = newValue;
            DeletedWks = deletedWks;
        }

        [DataMember]
        public EAlertEventType EventType { get; private set; }

        [DataMember]
        public List<AlertId> AlertIds { get; private set; }

        [DataMember]
        public object OldValue { get; private set; }

        [DataMember]
        public object NewValue { get; private set; }

        [DataMember]
        public List<WorkstationId> DeletedWks { get; private set; }
    }

    /// <summary>
    /// A change of an alert model (e.g. the addresses it mails), with the alerts of that model.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "Obvilix.Console.SDK")]
    public class AlertModelEvent
    {
        public AlertModelEvent(AlertModel oldModel, AlertModel newModel, List<AlertId> alertIds)
        {
            OldModel = oldModel;
            NewModel = newModel;
            AlertIds = alertIds;
        }

        [DataMember]
        public AlertModel OldModel { get; private set; }

        [DataMember]
        public AlertModel NewModel { get; private set; }

        [DataMember]
        public List<AlertId> AlertIds { get; private set; }
    }
}
