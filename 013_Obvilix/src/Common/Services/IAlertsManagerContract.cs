using System.Collections.Generic;
using System.ServiceModel;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Common.Services
{
    /// <summary>
    /// The Core Server's alerts service (endpoint AlertsManager.svc): the alerts it raised, the
    /// alert models of the load-ins, locks for changing them, and the alert events it sends back
    /// to the subscribed consoles. A lock lasts while the caller's callback answers KeepAlive.
    /// </summary>
    [ServiceContract(Name = "AlertsManagerContract", Namespace = "Obvilix.Services.AlertsManager", CallbackContract = typeof(IAlertsManagerCallbackContract))]
    public interface IAlertsManagerContract
    {
        /// <summary>The caller's callback gets the alert and alert model events of these types.</summary>
        [OperationContract]
        void SubscribeToAlertEvents(AlertEvent.EAlertEventType eventTypes);

        [OperationContract]
        void UnsubscribeFromAlertEvents();

        [OperationContract]
        List<AlertId> GetAlerts();

        /// <summary>The alert, or null when there is none of that id.</summary>
        [OperationContract]
        Alert GetAlertById(AlertId alertId);

        /// <summary>The alert model, or null when there is none of that id.</summary>
        [OperationContract]
        AlertModel GetAlertModelById(AlertModelId alertModelId);

        /// <summary>The key of the new lock, or null when one of the alerts is locked already.</summary>
        [OperationContract]
        LockId LockAlerts(List<AlertId> alertIds);

        [OperationContract]
        bool UnlockAlerts(LockId key, List<AlertId> alertIds);

        /// <summary>The key of the new lock, or null when one of the models is locked already.</summary>
        [OperationContract]
        LockId LockAlertModels(List<AlertModelId> alertModelIds);

        [OperationContract]
        bool UnlockAlertModels(LockId key, List<AlertModelId> alertModelIds);

        /// <summary>Deletes the alerts, which the key must lock.</summary>
        [OperationContract]
        void DeleteAlert(LockId key, List<AlertId> alertIds);

        /// <summary>
        /// Sets the destinations (separated by ';') of the model's action; the key must lock the
        /// model.
        /// </summary>
        [OperationContract]
        void UpdateAlertModelDestinations(LockId key, AlertModel alertModel, AlertBehaviour.EActionType action, string destinations);
    }
}
