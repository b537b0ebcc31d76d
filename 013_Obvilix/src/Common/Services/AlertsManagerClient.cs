using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Common.Services
{
    /// <summary>
    /// The console's side of the server's alerts service ("AlertsManager.svc"). The console's
    /// subscribers are kept here, with one subscription on the server while there is any; each
    /// server event reaches, on a worker thread, the subscribers of its type (and, with an alert
    /// filter, of its alerts). An alert model event reaches them as an AlertModelUpdated alert
    /// event. Calls that fail are logged and give null, false or an empty list.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Reentrant, UseSynchronizationContext = false)]
    public class AlertsManagerClient : WcfDuplexClient<IAlertsManagerContract>, IAlertsManagerCallbackContract
    {
        #region Subscription

        /// <summary>
        /// One subscriber: its handler, the event types it wants and the alerts (null: all).
        /// </summary>
        private class Subscription
        {
            public List<AlertId> AlertIds;
            public AlertEvent.EAlertEventType EventTypes;
            public AlertEventHandler Handler;

            public bool Wants(AlertEvent args)
            {
                if (0 == (EventTypes & args.EventType))
                {
                    return false;
                }
                if (null == AlertIds)
                {
                    return true;
                }
                Alert added = args.NewValue as Alert;
                return (null != args.AlertIds && args.AlertIds.Intersect(AlertIds).Any())
                    || (null != added && AlertIds.Contains(added.Id));
            }
        }

        #endregion

        #region Fields

        private readonly List<Subscription> m_subscriptions = new List<Subscription>();

        #endregion

        #region Construction

        public AlertsManagerClient(WcfObjectFactory factory, Tracing tracer)
            : base(factory, "AlertsManager.svc", tracer)
        {
        }

        #endregion

        #region Subscriptions

        /// <summary>
        /// The handler gets the alert events of these types about these alerts (null: every
        /// alert).
        /// </summary>
        public void SubscribeToAlertEvents(List<AlertId> alertIds, AlertEvent.EAlertEventType eventTypes, AlertEventHandler handler)
        {
            bool first;
            lock (m_subscriptions)
            {
                first = 0 == m_subscriptions.Count;
                m_subscriptions.Add(new Subscription { AlertIds = alertIds, EventTypes = eventTypes, Handler = handler });
            }
            if (first)
            {
                SubscribeOnServer();
            }
        }

        public void UnsubscribeFromAlertEvents(List<AlertId> alertIds, AlertEvent.EAlertEventType eventTypes, AlertEventHandler handler)
        {
            bool last;
            lock (m_subscriptions)
            {
                int count = m_subscriptions.Count;
                m_subscriptions.RemoveAll(s => s.Handler == handler && s.EventTypes == eventTypes);
                last = count > 0 && 0 == m_subscriptions.Count;
            }
            if (last)
            {
                try
                {
                    Contract.UnsubscribeFromAlertEvents();
                }
                catch (Exception e)
                {
                    HandleError(e);
                }
            }
        }

        protected override void ResetSubscriptions()
        {
            lock (m_subscriptions)
            {
                if (0 == m_subscriptions.Count)
                {
                    return;
                }
            }
            SubscribeOnServer();
        }

        private void SubscribeOnServer()
        {
            try
            {
                Contract.SubscribeToAlertEvents(AlertEvent.EAlertEventType.AllEventTypes);
            }
            catch (Exception e)
            {
                HandleError(e);
            }
        }

        #endregion

        #region Callback

        public void OnAlertEvent(AlertEvent args)
        {
            InvokeCallback(args);
        }

        public void OnAlertModelEvent(AlertModelEvent args)
        {
            InvokeCallback(new AlertEvent(AlertEvent.EAlertEventType.AlertModelUpdated, args.AlertIds, args.OldModel, args.NewModel, null));
        }

        public bool KeepAlive()
        {
            return true;
        }

        protected override void OnCallback(object state)
        {
            AlertEvent args = (AlertEvent)state;
            List<Subscription> subscribers;
            lock (m_subscriptions)
            {
                subscribers = m_subscriptions.Where(s => s.Wants(args)).ToList();
            }
            foreach (Subscription subscriber in subscribers)
            {
                subscriber.Handler(this, args);
            }
        }

        #endregion

        #region Alerts and alert models

        public List<AlertId> GetAlerts()
        {
            try
            {
                return Contract.GetAlerts();
            }
            catch (Exception e)
            {
                HandleError(e);
                return new List<AlertId>();
            }
        }

        public Alert GetAlertById(AlertId alertId)
        {
            try
            {
                return Contract.GetAlertById(alertId);
            }
            catch (Exception e)
            {
                HandleError(e);
                return null;
            }
        }

        public AlertModel GetAlertModelById(AlertModelId alertModelId)
        {
            try
            {
                return Contract.GetAlertModelById(alertModelId);
            }
            catch (Exception e)
            {
                HandleError(e);
                return null;
            }
        }

        public void DeleteAlert(LockId key, List<AlertId> alertIds)
        {
            try
            {
                Contract.DeleteAlert(key, alertIds);
            }
            catch (Exception e)
            {
                HandleError(e);
            }
        }

        public void UpdateAlertModelDestinations(LockId key, AlertModel alertModel, AlertBehaviour.EActionType action, string destinations)
        {
            try
            {
                Contract.UpdateAlertModelDestinations(key, alertModel, action, destinations);
            }
            catch (Exception e)
            {
                HandleError(e);
            }
        }

        #endregion

        #region Locks

        /// <summary>The key of the new lock, or null when an alert is locked already.</summary>
        public LockId Lock(List<AlertId> alertIds)
        {
            try
            {
                return Contract.LockAlerts(alertIds);
            }
            catch (Exception e)
            {
                HandleError(e);
                return null;
            }
        }

        public bool Unlock(LockId key, List<AlertId> alertIds)
        {
            try
            {
                return Contract.UnlockAlerts(key, alertIds);
            }
            catch (Exception e)
            {
                HandleError(e);
                return false;
            }
        }

        /// <summary>The key of the new lock, or null when a model is locked already.</summary>
        public LockId Lock(List<AlertModelId> alertModelIds)
        {
            try
            {
                return Contract.LockAlertModels(alertModelIds);
            }
            catch (Exception e)
            {
                HandleError(e);
                return null;
            }
        }

        public bool Unlock(LockId key, List<AlertModelId> alertModelIds)
        {
            try
            {
                return Contract.UnlockAlertModels(key, alertModelIds);
            }
            catch (Exception e)
            {
                HandleError(e);
                return false;
            }
        }

        #endregion
    }
}
