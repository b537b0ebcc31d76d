/*
 * Implements the data store access contract with no storage behind it. Every query returns an
 * empty collection, a default object, or a result built on one shared empty table. Every write or
 * delete returns 0 or false, and the subscribe and unsubscribe methods do nothing. The table is
 * built once in the constructor, so call order never matters. Inputs are ignored, except that
 * workstation ids are passed on to log history results.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Data;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using DataRow = System.Data.DataRow;

namespace Obvilix.Console.DataStore
{
    internal class FakeDataStoreAccessServer : IDataStoreAccessContract
    {
        /// <summary>
        /// Passed to every status, switch and log history result, so all of them share one schema
        /// with a single column and zero rows.
        /// </summary>
        private readonly DataTable EmptyTable;

        internal FakeDataStoreAccessServer()
        {
            // empty table is used in arbitray responces
            EmptyTable = new DataTable("emptyTable");
            // Gives the table a one-column schema but no rows, so readers of any returned result
            // see a structure with no data.
            EmptyTable.Columns.Add("id");
        }
        #region IServerInfrastructure Members

        /// <summary>
        /// Returns 0 for any status and records nothing, so a later status query still returns the
        /// empty table.
        /// </summary>
        public int UpdateStatus(WorkstationStatus workstationStatus)
        {
            return 0;
        }

        public int LogProductEvent(WorkstationId workstationId, ProductEvent productEvent)
        {
            return 0;
        }

        /// <summary>
        /// Creates a new empty list on each call, so a caller that modifies it does not affect
        /// other calls.
        /// </summary>
        public List<WorkstationId> GetAllWorkstations()
        {
            return new List<WorkstationId>();
        }

        public Dictionary<WorkstationId, string> GetAllWksNames()
        {
            return new Dictionary<WorkstationId, string>();
        }

        /// <summary>
        /// The timestamp, product and workstation filters are never read, so the result wraps the
        /// shared empty table whatever they hold.
        /// </summary>
        public WcfStatusDataResult GetProductStatusData(Byte[] timeStamp, ProductId prodId, List<WorkstationId> workstationGuids)
        {
            return new WcfStatusDataResult(EmptyTable);
        }

        public WcfStatusDataResult GetStatusData(Byte[] timeStamp, List<WorkstationId> workstationGuids)
        {
            return new WcfStatusDataResult(EmptyTable);
        }

        public WcfStatusDataResult WcfGetStatusData(List<StatusItemId> statusItemsIds)
        {
            return new WcfStatusDataResult(EmptyTable);
        }


        public WcfStatusDataResult GetAllStatusData()
        {
            return new WcfStatusDataResult(EmptyTable);
        }


        public WcfStatusDataResult GetStatusDataRecent(byte[] timeStamp)
        {
            return new WcfStatusDataResult(EmptyTable);
        }

        public WcfStatusDataResult WcfGetStatusDataRecent2(Byte[] timeStamp, params StatusItemId[] prm)
        {
            return new WcfStatusDataResult(EmptyTable);
        }


        public WcfStatusDataResult GetWorkstationsByCoreStatusFlags(int flags)
        {
            return new WcfStatusDataResult(EmptyTable);
        }

        public WcfRecentSwitchesIdResult GetRecentSwitchesId(byte[] timeStamp)
        {
            return new WcfRecentSwitchesIdResult(EmptyTable);
        }

        /// <summary>
        /// Returns 0 for any cutoff date, as do the other delete and remove methods below.
        /// </summary>
        public int DeleteOldHistory(DateTime deleteToIncl)
        {
            return 0;
        }

        public int DeleteWorkstationHistory(List<WorkstationId> workstationGuids, DateTime deleteFromIncl, DateTime deleteToIncl)
        {
            return 0;
        }

        public int RemoveWorkstation(List<WorkstationId> workstationGuids)
        {
            return 0;
        }

        

        /// <summary>
        /// The workstation list goes unchanged into the log history result along with the shared
        /// empty table. The log history methods below do the same with the list or single id they
        /// receive, and ignore product, event, time and count filters.
        /// </summary>
        public WcfLogHistoryResult GetLogHistoryWorkstations(List<WorkstationId> workstationGuids)
        {
            return new WcfLogHistoryResult(new DSAHLogHistoryResult(workstationGuids, EmptyTable));
        }

        public WcfLogHistoryResult GetLogHistoryByProductId(List<WorkstationId> workstationGuid, ProductId productId)
        {
            return new WcfLogHistoryResult(new DSAHLogHistoryResult(workstationGuid, EmptyTable));
        }

        public WcfLogHistoryResult GetSingleWksLogHistoryByProductId(WorkstationId workstationGuid, ProductId productId)
        {
            return new WcfLogHistoryResult(new DSAHLogHistoryResult(workstationGuid, EmptyTable));
        }

        public WcfLogHistoryResult GetLogHistoryByProductIdAndEventId(List<WorkstationId> workstationGuid, ProductId productId, int actionEventId)
        {
            return new WcfLogHistoryResult(new DSAHLogHistoryResult(workstationGuid, EmptyTable));
        }

        public WcfLogHistoryResult GetSingleWksLogHistoryByProductIdAndEventId(WorkstationId workstationGuid, ProductId productId, int actionEventId)
        {
            return new WcfLogHistoryResult(new DSAHLogHistoryResult(workstationGuid, EmptyTable));
        }

        public WcfLogHistoryResult GetLogHistoryByTime(List<WorkstationId> workstationGuids, DateTime dtFromIncl, DateTime dtToIncl)
        {
            return new WcfLogHistoryResult(new DSAHLogHistoryResult(workstationGuids, EmptyTable));
        }

        public WcfLogHistoryResult GetSingleWksLogHistoryByTime(WorkstationId workstationGuid, DateTime dtFromIncl, DateTime dtToIncl)
        {
            return new WcfLogHistoryResult(new DSAHLogHistoryResult(workstationGuid, EmptyTable));
        }

        /// <summary>
        /// maxItems and dtEndExcl are not read, and the single id picks the single-workstation
        /// constructor overload.
        /// </summary>
        public WcfLogHistoryResult GetLogHistoryMaxItems(WorkstationId workstationGuid, int maxItems, DateTime dtEndExcl)
        {
            return new WcfLogHistoryResult(new DSAHLogHistoryResult(workstationGuid, EmptyTable));
        }

        public WcfLogHistoryResult GetLogHistoryByEvents(
            List<WorkstationId> workstationGuids,
            List<ProductEventId> events)
        {
            return new WcfLogHistoryResult(new DSAHLogHistoryResult(workstationGuids, EmptyTable));
        }

        public WcfLogHistoryResult GetSingleWksLogHistoryByEvents(WorkstationId workstationGuid, List<ProductEventId> events)
        {
            return new WcfLogHistoryResult(new DSAHLogHistoryResult(workstationGuid, EmptyTable));
        }

        public WcfLogHistoryResult GetLogHistoryByEventsAndTime(
            List<WorkstationId> workstationGuids,
            List<ProductEventId> events,
            DateTime dtFromIncl,
            DateTime dtToIncl)
        {
            return new WcfLogHistoryResult(new DSAHLogHistoryResult(workstationGuids, EmptyTable));
        }

        /// <summary>
        /// Creates nothing, so IsProductTableCreated still returns false for that product
        /// afterwards.
        /// </summary>
        public bool CreateProductStatusTable(ProductInfo productInfo, IEnumerable<StatusItemInfo> columns)
        {
            return false;
        }

        public bool DeleteProductStatusTable(ProductId productId)
        {
            return false;
        }

        public bool IsProductTableCreated(ProductId productId)
        {
            return false;
        }

        public Dictionary<WorkstationId, ConnectionInfo> GetCredentials(List<WorkstationId> workstationGuids)
        {
            return new Dictionary<WorkstationId, ConnectionInfo>();
        }

        /// <summary>
        /// Returns a newly constructed ConnectionInfo rather than null for any id.
        /// </summary>
        public ConnectionInfo GetCredentials(WorkstationId workstationId)
        {
            return new ConnectionInfo();
        }

        public int DeleteWorkstationCredentials(List<WorkstationId> wksId)
        {
            return 0;
        }
        /// <summary>
        /// Keeps nothing, so a later GetCredentials call still yields a new default ConnectionInfo.
        /// </summary>
        public bool PutCredentials(WorkstationId wksId, ConnectionInfo info)
        {
            return false;
        }

        #endregion


        /// <summary>
        /// Registers nothing, so no OnDatabaseEvent callback follows for any notification type; the
        /// period defaults to 0 when omitted.
        /// </summary>
        public void SubscribeToLksNotifications(EnterpiseNotification notifyType, int minPeriodBetweenNotificationMS = 0)
        {
        }

        /// <summary>
        /// Does nothing, like the subscribe method, so calling it without a prior subscription has
        /// no effect.
        /// </summary>
        public void UnsubscribeFromNotifications(EnterpiseNotification notifyType)
        {
        }
    }
}
