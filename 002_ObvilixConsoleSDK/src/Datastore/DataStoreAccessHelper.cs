using System;
using System.Collections.Generic;
using System.Linq;
using Obvilix.Console.Common;
using Obvilix.Console.DataStore;

namespace Obvilix.Console.SDK.Datastore
{
    /// <summary>
    /// The data store as the task processor and the load-ins use it: workstation names and
    /// status, and change notifications to handlers. Every call goes to Contract, the data store
    /// itself (DataStoreAccessServer) or a client of it; the helper is the contract's callback.
    /// </summary>
    public abstract class DataStoreAccessHelper : IDataStoreAccessCallbackContract, IDisposable
    {
        /// <summary>
        /// Tells of a change of the data store.
        /// </summary>
        public delegate void DBChanged(object sender, ChangeEventArgs e);

        #region Fields

        private readonly Dictionary<EnterpiseNotification, List<DBChanged>> m_handlers = new Dictionary<EnterpiseNotification, List<DBChanged>>();

        /// <summary>
        /// The newest change that GetStatusDataRecent has reported; later calls report only newer
        /// changes.
        /// </summary>
        private byte[] m_recentTimeStamp;

        /// <summary>
        /// The newest workstation id switch that GetRecentSwitchesId has reported.
        /// </summary>
        private byte[] m_switchesTimeStamp;

        #endregion

        #region Construction

        protected DataStoreAccessHelper()
        {
        }

        #endregion

        #region Properties

        /// <summary>The data store, or a client of it, that the calls go to.</summary>
        protected abstract IDataStoreAccessContract Contract { get; }

        #endregion

        #region Workstations and status

        public Dictionary<WorkstationId, string> GetAllWksNames()
        {
            return Contract.GetAllWksNames();
        }

        public StatusDataResult GetStatusData(List<WorkstationId> workstations)
        {
            return new StatusDataResult(Contract.GetStatusData(null, workstations).Data);
        }

        /// <summary>
        /// The workstations' status items of one product.
        /// </summary>
        public StatusDataResult GetStatusData(ProductId productId, List<WorkstationId> workstations)
        {
            return new StatusDataResult(Contract.GetProductStatusData(null, productId, workstations).Data);
        }

        public StatusDataResult GetStatusDataAll()
        {
            return new StatusDataResult(Contract.GetAllStatusData().Data);
        }

        /// <summary>
        /// The status of the workstations that changed since the previous call (since the first
        /// notification subscription, for the first call).
        /// </summary>
        public StatusDataResult GetStatusDataRecent()
        {
            StatusDataResult result = new StatusDataResult(Contract.GetStatusDataRecent(m_recentTimeStamp).Data);
            if (null != result.TimeStamp)
            {
                m_recentTimeStamp = result.TimeStamp;
            }
            return result;
        }

        /// <summary>
        /// Writes the workstation's status items; the count of rows written.
        /// </summary>
        public int UpdateStatus(WorkstationStatus workstationStatus)
        {
            return Contract.UpdateStatus(workstationStatus);
        }

        /// <summary>
        /// The workstation id switches since the previous call (all of them, for the first call).
        /// </summary>
        public WcfRecentSwitchesIdResult GetRecentSwitchesId()
        {
            WcfRecentSwitchesIdResult result = Contract.GetRecentSwitchesId(m_switchesTimeStamp);
            if (null != result.TimeStamp)
            {
                m_switchesTimeStamp = result.TimeStamp;
            }
            return result;
        }

        #endregion

        #region Notifications

        /// <summary>
        /// The handler hears of the data store's changes of the given kind.
        /// </summary>
        public void SubscribeToLksNotifications(DBChanged handler, EnterpiseNotification notifyType)
        {
            lock (m_handlers)
            {
                if (0 == m_handlers.Count)
                {
                    m_recentTimeStamp = new StatusDataResult(Contract.GetStatusDataRecent(null).Data).TimeStamp;
                }
                List<DBChanged> handlers;
                if (!m_handlers.TryGetValue(notifyType, out handlers))
                {
                    handlers = new List<DBChanged>();
                    m_handlers[notifyType] = handlers;
                    Contract.SubscribeToLksNotifications(notifyType, 0);
                }
                handlers.Add(handler);
            }
        }

        /// <summary>
        /// The handler hears of no more changes.
        /// </summary>
        public void UnsubscribeFromNotifications(DBChanged handler)
        {
            lock (m_handlers)
            {
                foreach (EnterpiseNotification notifyType in m_handlers.Keys.ToList())
                {
                    List<DBChanged> handlers = m_handlers[notifyType];
                    handlers.Remove(handler);
                    if (0 == handlers.Count)
                    {
                        m_handlers.Remove(notifyType);
                        try
                        {
                            Contract.UnsubscribeFromNotifications(notifyType);
                        }
                        catch (System.ServiceModel.CommunicationException)
                        {
                            // The session has ended, and its subscriptions with it.
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Subscribes again to every kind of change that has handlers, e.g. on a new session after
        /// the connection to the data store was lost.
        /// </summary>
        protected void RenewSubscriptions()
        {
            lock (m_handlers)
            {
                foreach (EnterpiseNotification notifyType in m_handlers.Keys)
                {
                    Contract.SubscribeToLksNotifications(notifyType, 0);
                }
            }
        }

        /// <summary>
        /// The data store's callback: passes the change to the handlers of its kind.
        /// </summary>
        public void OnDatabaseEvent(EnterpiseNotification type, ChangeEventArgs args)
        {
            DBChanged[] handlers;
            lock (m_handlers)
            {
                List<DBChanged> list;
                handlers = m_handlers.TryGetValue(type, out list) ? list.ToArray() : new DBChanged[0];
            }
            foreach (DBChanged handler in handlers)
            {
                handler(this, args);
            }
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Ends the subscriptions.
        /// </summary>
        public virtual void Dispose()
        {
            lock (m_handlers)
            {
                foreach (EnterpiseNotification notifyType in m_handlers.Keys)
                {
                    Contract.UnsubscribeFromNotifications(notifyType);
                }
                m_handlers.Clear();
            }
        }

        #endregion
    }
}
