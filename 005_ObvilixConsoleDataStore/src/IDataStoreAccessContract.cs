using System;
using System.Collections.Generic;
using System.ServiceModel;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;

namespace Obvilix.Console.DataStore
{
    /// <summary>
    /// The data store service: agents write workstation status and product events, consoles and
    /// the server read status, switches and log history, and subscribers hear of changes through
    /// <see cref="IDataStoreAccessCallbackContract"/>. Counts are the rows written or removed.
    /// </summary>
    [ServiceContract(Namespace = "Obvilix.Services.DataStoreAccess", SessionMode = SessionMode.Allowed,
                     CallbackContract = typeof(IDataStoreAccessCallbackContract))]
    public interface IDataStoreAccessContract
    {
        [OperationContract]
        int UpdateStatus(WorkstationStatus workstationStatus);

        [OperationContract]
        int LogProductEvent(WorkstationId workstationId, ProductEvent productEvent);

        [OperationContract]
        List<WorkstationId> GetAllWorkstations();

        [OperationContract]
        Dictionary<WorkstationId, string> GetAllWksNames();

        [OperationContract]
        WcfStatusDataResult GetProductStatusData(byte[] timeStamp, ProductId prodId, List<WorkstationId> workstationGuids);

        [OperationContract]
        WcfStatusDataResult GetStatusData(byte[] timeStamp, List<WorkstationId> workstationGuids);

        [OperationContract]
        WcfStatusDataResult WcfGetStatusData(List<StatusItemId> statusItemsIds);

        [OperationContract]
        WcfStatusDataResult GetAllStatusData();

        [OperationContract]
        WcfStatusDataResult GetStatusDataRecent(byte[] timeStamp);

        [OperationContract]
        WcfStatusDataResult WcfGetStatusDataRecent2(byte[] timeStamp, params StatusItemId[] prm);

        [OperationContract]
        WcfStatusDataResult GetWorkstationsByCoreStatusFlags(int flags);

        [OperationContract]
        WcfRecentSwitchesIdResult GetRecentSwitchesId(byte[] timeStamp);

        [OperationContract]
        int DeleteOldHistory(DateTime deleteToIncl);

        [OperationContract]
        int DeleteWorkstationHistory(List<WorkstationId> workstationGuids, DateTime deleteFromIncl, DateTime deleteToIncl);

        [OperationContract]
        int RemoveWorkstation(List<WorkstationId> workstationGuids);

        [OperationContract]
        WcfLogHistoryResult GetLogHistoryWorkstations(List<WorkstationId> workstationGuids);

        [OperationContract]
        WcfLogHistoryResult GetLogHistoryByProductId(List<WorkstationId> workstationGuids, ProductId productId);

        [OperationContract]
        WcfLogHistoryResult GetSingleWksLogHistoryByProductId(WorkstationId workstationGuid, ProductId productId);

        [OperationContract]
        WcfLogHistoryResult GetLogHistoryByProductIdAndEventId(List<WorkstationId> workstationGuids, ProductId productId, int actionEventId);

        [OperationContract]
        WcfLogHistoryResult GetSingleWksLogHistoryByProductIdAndEventId(WorkstationId workstationGuid, ProductId productId, int actionEventId);

        [OperationContract]
        WcfLogHistoryResult GetLogHistoryByTime(List<WorkstationId> workstationGuids, DateTime dtFromIncl, DateTime dtToIncl);

        [OperationContract]
        WcfLogHistoryResult GetSingleWksLogHistoryByTime(WorkstationId workstationGuid, DateTime dtFromIncl, DateTime dtToIncl);

        [OperationContract]
        WcfLogHistoryResult GetLogHistoryMaxItems(WorkstationId workstationGuid, int maxItems, DateTime dtEndExcl);

        [OperationContract]
        WcfLogHistoryResult GetLogHistoryByEvents(List<WorkstationId> workstationGuids, List<ProductEventId> events);

        [OperationContract]
        WcfLogHistoryResult GetSingleWksLogHistoryByEvents(WorkstationId workstationGuid, List<ProductEventId> events);

        [OperationContract]
        WcfLogHistoryResult GetLogHistoryByEventsAndTime(List<WorkstationId> workstationGuids, List<ProductEventId> events, DateTime dtFromIncl, DateTime dtToIncl);

        [OperationContract]
        bool CreateProductStatusTable(ProductInfo productInfo, IEnumerable<StatusItemInfo> columns);

        [OperationContract]
        bool DeleteProductStatusTable(ProductId productId);

        [OperationContract]
        bool IsProductTableCreated(ProductId productId);

        /// <summary>
        /// The calling session's callback hears of changes of this kind, at most once per the given
        /// period.
        /// </summary>
        [OperationContract]
        void SubscribeToLksNotifications(EnterpiseNotification notifyType, int minPeriodBetweenNotificationMS);

        [OperationContract]
        void UnsubscribeFromNotifications(EnterpiseNotification notifyType);
    }
}
