/*
 * Serves the data-store contract once per WCF session by forwarding every call to an inner object
 * held in Contract. That object is a DataStoreAccessServer only when ServerConfig reports both the
 * data store and the server as configured; otherwise it is a FakeDataStoreAccessServer. The
 * constructor makes this choice once right away, then subscribes to changes of the Lks server
 * property so the choice is made again on each change. Dispose releases a real inner server and
 * ends the subscription, and the finalizer calls Dispose as well.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.ServiceModel;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Server.Common;

namespace Obvilix.Console.DataStore
{
    /// <summary>
    /// The same as <see cref="DataStoreAccessServer"/>, but with a reaction to server config changes - replacing
    /// its inner core between the normal one and a fake one, doing nothing and always returning error codes.
    /// </summary>
    [ServiceBehavior(UseSynchronizationContext = false, InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class DataStoreAccessServerComplete : IDataStoreAccessContract, IDisposable
    {
        /// <summary>
        /// Built once in the static constructor and shared by all instances of this class.
        /// </summary>
        private static readonly DataTable EmptyTable;

        /// <summary>
        /// The object that every interface method forwards to. Each method reads it at call time,
        /// so a call made after a swap reaches the new object. It is set to null in Dispose only
        /// when it held a real server.
        /// </summary>
        private IDataStoreAccessContract Contract { get; set; }

        /// <summary>
        /// Kept so that each DataStoreAccessServer created on a config change gets the same
        /// notification setting as the first one.
        /// </summary>
        private bool EnableNotification { get; set; }

        private bool Subscribed { get; set; }

        static DataStoreAccessServerComplete()
        {
            EmptyTable = new DataTable("emptyTable");
        }

        /// <summary>
        /// Sessions created through the parameterless constructor always have notification enabled.
        /// </summary>
        public DataStoreAccessServerComplete() : this(true) { }

        public DataStoreAccessServerComplete(bool enableNotification)
        {
            EnableNotification = enableNotification;
            Subscribed = false;

            // Called directly with null sender and args to pick the first inner object before the
            // subscription exists. The handler does not read its arguments, so the nulls are
            // harmless.
            ConfigureDataStoreServer(null, null);
            // From here on, every change of the Lks property rebuilds Contract. Dispose removes
            // this same method group, and the two delegates are equal because they share the
            // method and the instance.
            ServerConfig.Subscribe(EWatchableServerProperties.Lks, ConfigureDataStoreServer);
        }

        /// <summary>
        /// Runs only when Dispose was not called first, because Dispose suppresses finalization.
        /// </summary>
        ~DataStoreAccessServerComplete()
        {
            Dispose();
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
            
            // Only a real server is disposed and cleared. A fake inner object is left in Contract
            // as it is.
            if(Contract is DataStoreAccessServer)
            {
                ((DataStoreAccessServer)Contract).Dispose();
                Contract = null;
            }

            // Without this, a later Lks change would still call ConfigureDataStoreServer on this
            // disposed instance and create a new inner server.
            ServerConfig.Unsubscribe(EWatchableServerProperties.Lks, ConfigureDataStoreServer);
        }

        private void ConfigureDataStoreServer(object sender, PropertyChangedEventArgs args)
        {
            // Only a real server is kept for disposal. A fake one, or null on the first call,
            // gives null here, so nothing is disposed below.
            DataStoreAccessServer previous = Contract as DataStoreAccessServer;

            // Both flags must be true. For example, a configured data store with an unconfigured
            // server still selects the fake.
            if(ServerConfig.Instance.DataStore.Configured && ServerConfig.Instance.Configured)
            {
                Contract = new DataStoreAccessServer(EnableNotification);
            }
            else
            {
                Contract = new FakeDataStoreAccessServer();
            }

            // The old server is disposed only after Contract points at its replacement, so a call
            // that reads Contract from now on does not get the disposed object.
            if(previous != null)
            {
                previous.Dispose();
            }
        }

        /// <summary>
        /// Like every method below, this hands its arguments and the result straight through to
        /// whichever inner object is current, with no checks of its own.
        /// </summary>
        public int UpdateStatus(WorkstationStatus workstationStatus)
        {
            return Contract.UpdateStatus(workstationStatus);
        }

        public int LogProductEvent(WorkstationId workstationId, ProductEvent productEvent)
        {
            return Contract.LogProductEvent(workstationId, productEvent);
        }

        public List<WorkstationId> GetAllWorkstations()
        {
            return Contract.GetAllWorkstations();
        }

        public Dictionary<WorkstationId, string> GetAllWksNames()
        {
            return Contract.GetAllWksNames();
        }

        /// <summary>
        /// The timeStamp bytes and the workstation list reach the inner object unchanged. Any
        /// meaning they carry is handled there.
        /// </summary>
        public WcfStatusDataResult GetProductStatusData(byte[] timeStamp, ProductId prodId, List<WorkstationId> workstationGuids)
        {
            return Contract.GetProductStatusData(timeStamp, prodId, workstationGuids);
        }

        public WcfStatusDataResult GetStatusData(byte[] timeStamp, List<WorkstationId> workstationGuids)
        {
            return Contract.GetStatusData(timeStamp, workstationGuids);
        }

        public WcfStatusDataResult WcfGetStatusData(List<StatusItemId> statusItemsIds)
        {
            return Contract.WcfGetStatusData(statusItemsIds);
        }

        public WcfStatusDataResult GetAllStatusData()
        {
            return Contract.GetAllStatusData();
        }

        public WcfStatusDataResult GetStatusDataRecent(byte[] timeStamp)
        {
            return Contract.GetStatusDataRecent(timeStamp);
        }

        public WcfStatusDataResult WcfGetStatusDataRecent2(byte[] timeStamp, params StatusItemId[] prm)
        {
            return Contract.WcfGetStatusDataRecent2(timeStamp, prm);
        }

        public WcfStatusDataResult GetWorkstationsByCoreStatusFlags(int flags)
        {
            return Contract.GetWorkstationsByCoreStatusFlags(flags);
        }

        public WcfRecentSwitchesIdResult GetRecentSwitchesId(byte[] timeStamp)
        {
            return Contract.GetRecentSwitchesId(timeStamp);
        }

        /// <summary>
        /// The return code comes from the inner object. With the fake selected, nothing is deleted.
        /// </summary>
        public int DeleteOldHistory(DateTime deleteToIncl)
        {
            return Contract.DeleteOldHistory(deleteToIncl);
        }

        public int DeleteWorkstationHistory(List<WorkstationId> workstationGuids, DateTime deleteFromIncl, DateTime deleteToIncl)
        {
            return Contract.DeleteWorkstationHistory(workstationGuids, deleteFromIncl, deleteToIncl);
        }

        public int RemoveWorkstation(List<WorkstationId> workstationGuids)
        {
            return Contract.RemoveWorkstation(workstationGuids);
        }

        public WcfLogHistoryResult GetLogHistoryWorkstations(List<WorkstationId> workstationGuids)
        {
            return Contract.GetLogHistoryWorkstations(workstationGuids);
        }

        public WcfLogHistoryResult GetLogHistoryByProductId(List<WorkstationId> workstationGuids, ProductId productId)
        {
            return Contract.GetLogHistoryByProductId(workstationGuids, productId);
        }

        public WcfLogHistoryResult GetSingleWksLogHistoryByProductId(WorkstationId workstationGuid, ProductId productId)
        {
            return Contract.GetSingleWksLogHistoryByProductId(workstationGuid, productId);
        }

        public WcfLogHistoryResult GetLogHistoryByProductIdAndEventId(List<WorkstationId> workstationGuids, ProductId productId, int actionEventId)
        {
            return Contract.GetLogHistoryByProductIdAndEventId(workstationGuids, productId, actionEventId);
        }

        public WcfLogHistoryResult GetSingleWksLogHistoryByProductIdAndEventId(WorkstationId workstationGuid, ProductId productId, int actionEventId)
        {
            return Contract.GetSingleWksLogHistoryByProductIdAndEventId(workstationGuid, productId, actionEventId);
        }

        public WcfLogHistoryResult GetLogHistoryByTime(List<WorkstationId> workstationGuids, DateTime dtFromIncl, DateTime dtToIncl)
        {
            return Contract.GetLogHistoryByTime(workstationGuids, dtFromIncl, dtToIncl);
        }

        public WcfLogHistoryResult GetSingleWksLogHistoryByTime(WorkstationId workstationGuid, DateTime dtFromIncl, DateTime dtToIncl)
        {
            return Contract.GetSingleWksLogHistoryByTime(workstationGuid, dtFromIncl, dtToIncl);
        }

        public WcfLogHistoryResult GetLogHistoryMaxItems(WorkstationId workstationGuid, int maxItems, DateTime dtEndExcl)
        {
            return Contract.GetLogHistoryMaxItems(workstationGuid, maxItems, dtEndExcl);
        }

        public WcfLogHistoryResult GetLogHistoryByEvents(List<WorkstationId> workstationGuids, List<ProductEventId> events)
        {
            return Contract.GetLogHistoryByEvents(workstationGuids, events);
        }

        public WcfLogHistoryResult GetSingleWksLogHistoryByEvents(WorkstationId workstationGuid, List<ProductEventId> events)
        {
            return Contract.GetSingleWksLogHistoryByEvents(workstationGuid, events);
        }

        public WcfLogHistoryResult GetLogHistoryByEventsAndTime(List<WorkstationId> workstationGuids, List<ProductEventId> events, DateTime dtFromIncl, DateTime dtToIncl)
        {
            return Contract.GetLogHistoryByEventsAndTime(workstationGuids, events, dtFromIncl, dtToIncl);
        }

        /// <summary>
        /// Table creation depends on which inner object is current. A product table requested while
        /// the fake is selected is not created by this class later on.
        /// </summary>
        public bool CreateProductStatusTable(ProductInfo productInfo, IEnumerable<StatusItemInfo> columns)
        {
            return Contract.CreateProductStatusTable(productInfo, columns);
        }

        public bool DeleteProductStatusTable(ProductId productId)
        {
            return Contract.DeleteProductStatusTable(productId);
        }

        public bool IsProductTableCreated(ProductId productId)
        {
            return Contract.IsProductTableCreated(productId);
        }

        /// <summary>
        /// The subscription is made on the current inner object only. ConfigureDataStoreServer does
        /// not repeat it on a replacement, so the caller has to subscribe again after a swap if it
        /// still wants notifications.
        /// </summary>
        public void SubscribeToLksNotifications(EnterpiseNotification notifyType, int minPeriodBetweenNotificationMS)
        {
            Contract.SubscribeToLksNotifications(notifyType, minPeriodBetweenNotificationMS);
        }

        /// <summary>
        /// Goes to the current inner object, which may not be the one that received the matching
        /// subscribe call.
        /// </summary>
        public void UnsubscribeFromNotifications(EnterpiseNotification notifyType)
        {
            Contract.UnsubscribeFromNotifications(notifyType);
        }
    }
}
