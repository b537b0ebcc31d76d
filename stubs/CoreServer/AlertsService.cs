// Stand-in Core Server (CoreServer.exe): its alerts manager (AlertsManager.svc), which stands in
// for the Core Server's own. The alerts are those the agents' reports raise (AgentReports), kept
// in memory; the alert models are the load-ins' ones, kept with the behaviours the consoles set
// in AlertModels.xml in the server's data folder.

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.DataStore;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Server.Common;

namespace Obvilix.Server.CoreServer
{
    /// <summary>
    /// The raised alerts and the alert models. Deleting alerts and changing a model need the key
    /// of a lock on them; the subscribed sessions hear of each change of the kinds they asked
    /// for, and of the alerts dropped with workstations removed from the data store.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    internal class AlertsService : IAlertsManagerContract
    {
        #region Fields

        public static readonly AlertsService Instance = new AlertsService();

        private static readonly DataContractSerializer s_modelsSerializer = new DataContractSerializer(typeof(List<AlertModel>));

        private readonly Dictionary<AlertId, Alert> m_alerts = new Dictionary<AlertId, Alert>();
        private readonly Dictionary<AlertModelId, AlertModel> m_models = new Dictionary<AlertModelId, AlertModel>();
        private readonly RemoteLockManager<List<AlertId>, IAlertsManagerCallbackContract> m_alertLocks;
        private readonly RemoteLockManager<List<AlertModelId>, IAlertsManagerCallbackContract> m_modelLocks;
        private readonly Subscribers<IAlertsManagerCallbackContract> m_subscribers = new Subscribers<IAlertsManagerCallbackContract>();
        private readonly DataStoreAccessServer m_store;

        #endregion

        #region Construction

        private AlertsService()
        {
            m_alertLocks = new RemoteLockManager<List<AlertId>, IAlertsManagerCallbackContract>(ServerConfig.Instance.GroupsManager.LockKeepAlivePeriod);
            m_modelLocks = new RemoteLockManager<List<AlertModelId>, IAlertsManagerCallbackContract>(ServerConfig.Instance.GroupsManager.LockKeepAlivePeriod);
            m_store = new DataStoreAccessServer(true);
            m_store.SubscribeToLksNotifications(OnWorkstationsDeleted, EnterpiseNotification.WorkstationsDeleted);
        }

        #endregion

        #region Methods

        private static string ModelsPath
        {
            get { return ServerConstants.ServerConfigPath + "AlertModels.xml"; }
        }

        /// <summary>
        /// Knows the load-ins' alert models from the start, each with the behaviour last set for
        /// it.
        /// </summary>
        public void AddModels(IEnumerable<AlertModel> models)
        {
            if (File.Exists(ModelsPath))
            {
                using (FileStream stream = File.OpenRead(ModelsPath))
                {
                    models = models.Concat((List<AlertModel>)s_modelsSerializer.ReadObject(stream)).ToList();
                }
            }
            lock (m_alerts)
            {
                foreach (AlertModel model in models)
                {
                    m_models[model.AlertModelId] = model;
                }
            }
        }

        /// <summary>
        /// An agent raised an alert; its model is made on first use.
        /// </summary>
        public void Raise(AlertModelId modelId, string name, AlertModel.ESeverity severity, AlertInfo info)
        {
            Alert alert = new Alert(info, DateTime.Now);
            lock (m_alerts)
            {
                if (!m_models.ContainsKey(modelId))
                {
                    m_models[modelId] = new AlertModel(modelId, name, name, severity, new AlertBehaviour());
                }
                m_alerts[alert.Id] = alert;
            }
            Notify(new AlertEvent(AlertEvent.EAlertEventType.AlertAdded, new List<AlertId> { alert.Id }, null, alert, null));
        }

        private void Notify(AlertEvent args)
        {
            m_subscribers.Notify(callback => callback.OnAlertEvent(args), types => 0 != ((AlertEvent.EAlertEventType)types & args.EventType));
        }

        private void OnWorkstationsDeleted(object sender, ChangeEventArgs e)
        {
            List<AlertId> deleted;
            lock (m_alerts)
            {
                deleted = m_alerts.Values.Where(alert => e.DeletedWks.Contains(alert.Info.WorkstationId)).Select(alert => alert.Id).ToList();
                deleted.ForEach(alert => m_alerts.Remove(alert));
            }
            Notify(new AlertEvent(AlertEvent.EAlertEventType.WorkstationsDeleted, deleted, null, null, e.DeletedWks));
        }

        #endregion

        #region IAlertsManagerContract

        public void SubscribeToAlertEvents(AlertEvent.EAlertEventType eventTypes)
        {
            m_subscribers.Add(eventTypes);
        }

        public void UnsubscribeFromAlertEvents()
        {
            m_subscribers.Remove();
        }

        public List<AlertId> GetAlerts()
        {
            lock (m_alerts)
            {
                return m_alerts.Keys.ToList();
            }
        }

        public Alert GetAlertById(AlertId alertId)
        {
            lock (m_alerts)
            {
                Alert alert;
                return m_alerts.TryGetValue(alertId, out alert) ? alert : null;
            }
        }

        public AlertModel GetAlertModelById(AlertModelId alertModelId)
        {
            lock (m_alerts)
            {
                AlertModel model;
                return m_models.TryGetValue(alertModelId, out model) ? model : null;
            }
        }

        public LockId LockAlerts(List<AlertId> alertIds)
        {
            return m_alertLocks.Lock(alertIds);
        }

        public bool UnlockAlerts(LockId key, List<AlertId> alertIds)
        {
            return m_alertLocks.Unlock(key, alertIds);
        }

        public LockId LockAlertModels(List<AlertModelId> alertModelIds)
        {
            return m_modelLocks.Lock(alertModelIds);
        }

        public bool UnlockAlertModels(LockId key, List<AlertModelId> alertModelIds)
        {
            return m_modelLocks.Unlock(key, alertModelIds);
        }

        public void DeleteAlert(LockId key, List<AlertId> alertIds)
        {
            if (!m_alertLocks.IsLocked(key, alertIds))
            {
                throw new FaultException("The alerts are not locked with this key.");
            }
            lock (m_alerts)
            {
                alertIds.ForEach(alert => m_alerts.Remove(alert));
            }
            Notify(new AlertEvent(AlertEvent.EAlertEventType.AlertDeleted, alertIds, null, null, null));
        }

        /// <summary>
        /// Sets the model's destinations of the action; a model the server does not know yet (a
        /// console's load-in model) is taken as sent.
        /// </summary>
        public void UpdateAlertModelDestinations(LockId key, AlertModel alertModel, AlertBehaviour.EActionType action, string destinations)
        {
            if (!m_modelLocks.IsLocked(key, new List<AlertModelId> { alertModel.AlertModelId }))
            {
                throw new FaultException("The alert model is not locked with this key.");
            }
            AlertModel old;
            AlertModel changed;
            List<AlertId> alerts;
            lock (m_alerts)
            {
                old = GetAlertModelById(alertModel.AlertModelId) ?? alertModel;
                AlertBehaviour behaviour = new AlertBehaviour(old.AlertBehaviour);
                behaviour.RemoveAction(action);
                // The action stays on without recipients.
                behaviour.AddAction(action, String.Empty);
                foreach (string destination in destinations.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    behaviour.AddAction(action, destination.Trim());
                }
                changed = new AlertModel(old.AlertModelId, old.ShortName, old.LongDescription, old.Severity, behaviour);
                m_models[changed.AlertModelId] = changed;
                using (FileStream stream = File.Create(ModelsPath))
                {
                    s_modelsSerializer.WriteObject(stream, m_models.Values.ToList());
                }
                alerts = m_alerts.Values.Where(alert => alert.Info.ModelId.Equals(changed.AlertModelId)).Select(alert => alert.Id).ToList();
            }
            AlertModelEvent args = new AlertModelEvent(old, changed, alerts);
            m_subscribers.Notify(callback => callback.OnAlertModelEvent(args),
                                 types => 0 != ((AlertEvent.EAlertEventType)types & AlertEvent.EAlertEventType.AlertModelUpdated));
        }

        #endregion
    }
}
