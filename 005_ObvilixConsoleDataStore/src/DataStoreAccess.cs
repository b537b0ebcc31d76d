using System;
using System.Collections.Generic;
using System.ServiceModel;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Console.Common;
using Obvilix.Console.SDK.Datastore;

namespace Obvilix.Console.DataStore
{
    /// <summary>
    /// The console's data store: a client of the Core Server's data store service
    /// ("DataStoreAccess.svc"). A failed call throws. The service's change notifications reach
    /// the subscribed handlers on a worker thread; after a lost connection the subscriptions are
    /// made again. Dispose ends the session.
    /// </summary>
    public class DataStoreAccess : DataStoreAccessHelper
    {
        #region Fields

        private static readonly Tracing g_tracer = new Tracing("CoreServiceClient", "DataStoreAccess");

        private readonly DataStoreClient m_client;

        #endregion

        #region Construction

        public DataStoreAccess(WcfObjectFactory factory)
        {
            m_client = new DataStoreClient(factory, this);
        }

        #endregion

        #region Properties

        protected override IDataStoreAccessContract Contract
        {
            get { return m_client.Channel; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Deletes the workstations and their status and history; the count of rows removed.
        /// </summary>
        public int RemoveWorkstation(List<WorkstationId> workstations)
        {
            return Contract.RemoveWorkstation(workstations);
        }

        public override void Dispose()
        {
            try
            {
                base.Dispose();
            }
            catch (Exception e)
            {
                g_tracer.Error("Ending the data store subscriptions failed.", e);
            }
            m_client.Close();
        }

        #endregion

        #region DataStoreClient

        /// <summary>
        /// The channel to the service; it takes the service's callbacks for its data store.
        /// </summary>
        [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Reentrant, UseSynchronizationContext = false)]
        private class DataStoreClient : WcfDuplexClient<IDataStoreAccessContract>, IDataStoreAccessCallbackContract
        {
            private readonly DataStoreAccess m_owner;

            public DataStoreClient(WcfObjectFactory factory, DataStoreAccess owner)
                : base(factory, "DataStoreAccess.svc", g_tracer)
            {
                m_owner = owner;
            }

            public IDataStoreAccessContract Channel
            {
                get { return Contract; }
            }

            public void Close()
            {
                CloseChannel();
            }

            public void OnDatabaseEvent(EnterpiseNotification type, ChangeEventArgs args)
            {
                InvokeCallback(new KeyValuePair<EnterpiseNotification, ChangeEventArgs>(type, args));
            }

            protected override void OnCallback(object state)
            {
                KeyValuePair<EnterpiseNotification, ChangeEventArgs> change = (KeyValuePair<EnterpiseNotification, ChangeEventArgs>)state;
                m_owner.OnDatabaseEvent(change.Key, change.Value);
            }

            protected override void ResetSubscriptions()
            {
                m_owner.RenewSubscriptions();
            }
        }

        #endregion
    }
}
