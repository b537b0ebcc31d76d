// The Core Server's data store ran on SQL Server, which cannot be had here. This class keeps the
// data store's tables - the workstations, the logged product events, the workstation id switches
// and one status table per product - in a System.Data.DataSet that is saved as XML in the server's
// data folder (ServerConstants.ServerConfigPath + "DataStore.xml") after every change.

using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Server.Common;

namespace Obvilix.Console.DataStore
{
    /// <summary>
    /// The data store itself. Every instance works on the one store of the process, which is read
    /// from its file when the first instance opens and dropped when the last one is disposed.
    /// An instance made with notifications enabled tells its subscribers of the store's changes:
    /// a WCF session's callback, or, used in-process as a DataStoreAccessHelper, its own handlers.
    /// </summary>
    public class DataStoreAccessServer : DataStoreAccessHelper, IDataStoreAccessContract
    {
        #region Fields

        private const string FileName = "DataStore.xml";
        private const string WorkstationsTable = "tbl_Workstations";
        private const string LogEventsTable = "tbl_LogEvents";
        private const string SwitchesTable = "tbl_Switches";
        private const string MachineNameColumn = "MachineName";
        private const string ProductIdColumn = "ProductId";
        private const string EventIdColumn = "ActionEventId";
        private const string LogTimeColumn = "LogTime";
        private const string ChangeCounter = "ChangeCounter";

        private static readonly StatusItemId s_machineNameId = new StatusItemId(ObvilixCoreConstants.CoreLoadinProductId, ObvilixCoreConstants.MachineNameCaption);
        private static readonly StatusItemId s_statusFlagsId = new StatusItemId(ObvilixCoreConstants.CoreLoadinProductId, "StatusFlags");

        /// <summary>
        /// Guards the store, its users and its file.
        /// </summary>
        private static readonly object s_lock = new object();
        private static DataSet s_store;
        private static string s_filePath;
        private static int s_users;
        private static event Action<EnterpiseNotification, ChangeEventArgs> s_changed;

        private readonly Tracing m_tracer = new Tracing("CoreServer", "DataStoreAccessServer");
        private readonly Dictionary<EnterpiseNotification, Subscription> m_subscriptions = new Dictionary<EnterpiseNotification, Subscription>();
        private bool m_disposed;

        #endregion

        #region Construction

        /// <exception cref="DataStoreException">The store's file cannot be read.</exception>
        public DataStoreAccessServer(bool enableNotification)
        {
            lock (s_lock)
            {
                if (s_users == 0)
                {
                    Open();
                }
                s_users++;
                if (enableNotification)
                {
                    s_changed += OnStoreChanged;
                }
            }
        }

        protected override IDataStoreAccessContract Contract
        {
            get { return this; }
        }

        public override void Dispose()
        {
            base.Dispose();
            lock (s_lock)
            {
                if (m_disposed)
                {
                    return;
                }
                m_disposed = true;
                s_changed -= OnStoreChanged;
                if (--s_users == 0)
                {
                    s_store = null;
                }
            }
            lock (m_subscriptions)
            {
                foreach (Subscription subscription in m_subscriptions.Values)
                {
                    subscription.Dispose();
                }
                m_subscriptions.Clear();
            }
        }

        #endregion

        #region The store and its file

        private static void Open()
        {
            s_filePath = ServerConstants.ServerConfigPath + FileName;
            DataSet store = new DataSet("ObvilixDataStore");
            try
            {
                if (File.Exists(s_filePath))
                {
                    store.ReadXml(s_filePath, XmlReadMode.ReadSchema);
                }
            }
            catch (Exception e)
            {
                throw new DataStoreException("The data store " + s_filePath + " cannot be read.", e);
            }

            if (!store.Tables.Contains(WorkstationsTable))
            {
                store.ExtendedProperties[ChangeCounter] = 0L;
                DataTable workstations = store.Tables.Add(WorkstationsTable);
                workstations.PrimaryKey = new DataColumn[] { workstations.Columns.Add(StatusDataResult.WorkstationIdColumn, typeof(string)) };
                workstations.Columns.Add(MachineNameColumn, typeof(string));
                workstations.Columns.Add(StatusDataResult.TimeStampColumn, typeof(long));

                DataTable events = store.Tables.Add(LogEventsTable);
                events.Columns.Add(StatusDataResult.WorkstationIdColumn, typeof(string));
                events.Columns.Add(ProductIdColumn, typeof(string));
                events.Columns.Add(EventIdColumn, typeof(int));
                events.Columns.Add(LogTimeColumn, typeof(DateTime));

                DataTable switches = store.Tables.Add(SwitchesTable);
                switches.Columns.Add(WcfRecentSwitchesIdResult.NewIdColumn, typeof(string));
                switches.Columns.Add(WcfRecentSwitchesIdResult.OldIdColumn, typeof(string));
                switches.Columns.Add(StatusDataResult.TimeStampColumn, typeof(long));
            }
            s_store = store;
        }

        /// <summary>
        /// Writes the store to a new file that then replaces the old one, so a broken-off write
        /// leaves the last good file.
        /// </summary>
        private static void Save()
        {
            string newFile = s_filePath + ".new";
            try
            {
                s_store.WriteXml(newFile, XmlWriteMode.WriteSchema);
                if (File.Exists(s_filePath))
                {
                    File.Delete(s_filePath);
                }
                File.Move(newFile, s_filePath);
            }
            catch (Exception e)
            {
                throw new DataStoreException("The data store " + s_filePath + " cannot be written.", e);
            }
        }

        /// <summary>
        /// Counts one more change; rows stamped with it are newer than every time stamp handed out
        /// before.
        /// </summary>
        private static long NextChange()
        {
            long counter = Convert.ToInt64(s_store.ExtendedProperties[ChangeCounter]) + 1;
            s_store.ExtendedProperties[ChangeCounter] = counter;
            return counter;
        }

        private static DataTable Table(string name)
        {
            return s_store.Tables[name];
        }

        private static bool IsProductTable(DataTable table)
        {
            return table.TableName.EndsWith("_Status", StringComparison.Ordinal);
        }

        /// <summary>
        /// The product's status table, made with its key column when it does not exist yet.
        /// </summary>
        private static DataTable ProductTable(ProductId productId)
        {
            string name = StatusDataResult.ProductTableName(productId);
            DataTable table = Table(name);
            if (table == null)
            {
                table = s_store.Tables.Add(name);
                table.PrimaryKey = new DataColumn[] { table.Columns.Add(StatusDataResult.WorkstationIdColumn, typeof(string)) };
            }
            return table;
        }

        private static void AddColumn(DataTable table, string name, StatusItemType itemType)
        {
            if (!table.Columns.Contains(name))
            {
                table.Columns.Add(name, ColumnType(itemType));
            }
        }

        private static Type ColumnType(StatusItemType itemType)
        {
            switch (itemType)
            {
                case StatusItemType.Boolean:
                    return typeof(bool);
                case StatusItemType.DateTime:
                    return typeof(DateTime);
                case StatusItemType.Text:
                case StatusItemType.String_NotAnIndex:
                    return typeof(string);
                default:
                    return typeof(int);
            }
        }

        private static HashSet<string> Keys(IEnumerable<WorkstationId> workstations)
        {
            return workstations == null ? null : new HashSet<string>(workstations.Select(id => id.ToString()));
        }

        #endregion

        #region Status

        public int UpdateStatus(WorkstationStatus workstationStatus)
        {
            string key = workstationStatus.WorkstationId.ToString();
            List<EnterpiseNotification> changes = new List<EnterpiseNotification>() { EnterpiseNotification.WorkstationLiveStatus, EnterpiseNotification.WksGroupsChanged };
            lock (s_lock)
            {
                long change = NextChange();
                DataTable workstations = Table(WorkstationsTable);
                DataRow workstation = workstations.Rows.Find(key);
                StatusItem machineName = workstationStatus[s_machineNameId];
                if (workstation == null)
                {
                    workstation = workstations.Rows.Add(key, null, change);
                    // A known machine reporting under a new id has switched ids: the old ids give
                    // way to the new one.
                    if (machineName != null && !machineName.IsNull())
                    {
                        foreach (DataRow old in workstations.Select().Where(row => row != workstation &&
                                 string.Equals(row[MachineNameColumn] as string, machineName.ToString(), StringComparison.OrdinalIgnoreCase)).ToList())
                        {
                            Table(SwitchesTable).Rows.Add(key, old[StatusDataResult.WorkstationIdColumn], change);
                            RemoveStatusRows((string)old[StatusDataResult.WorkstationIdColumn]);
                            changes.Add(EnterpiseNotification.WorkstationIdChanged);
                        }
                    }
                }
                if (machineName != null && !machineName.IsNull())
                {
                    workstation[MachineNameColumn] = machineName.ToString();
                }
                workstation[StatusDataResult.TimeStampColumn] = change;

                foreach (StatusItem item in workstationStatus.StatusItems)
                {
                    DataTable table = ProductTable(item.ProductId);
                    AddColumn(table, item.Name, item.ItemType);
                    DataRow row = table.Rows.Find(key) ?? table.Rows.Add(key);
                    row[item.Name] = item.IsNull() ? DBNull.Value : item.Value;
                }
                Save();
            }
            foreach (EnterpiseNotification change in changes.Distinct())
            {
                Notify(change, null);
            }
            return workstationStatus.StatusItems.Count;
        }

        public List<WorkstationId> GetAllWorkstations()
        {
            lock (s_lock)
            {
                return Table(WorkstationsTable).Rows.Cast<DataRow>()
                    .Select(row => new WorkstationId((string)row[StatusDataResult.WorkstationIdColumn])).ToList();
            }
        }

        public new Dictionary<WorkstationId, string> GetAllWksNames()
        {
            lock (s_lock)
            {
                return Table(WorkstationsTable).Rows.Cast<DataRow>().ToDictionary(
                    row => new WorkstationId((string)row[StatusDataResult.WorkstationIdColumn]),
                    row => row[MachineNameColumn] as string ?? string.Empty);
            }
        }

        public WcfStatusDataResult GetProductStatusData(byte[] timeStamp, ProductId prodId, List<WorkstationId> workstationGuids)
        {
            return StatusData(timeStamp, Keys(workstationGuids), table => table.TableName == StatusDataResult.ProductTableName(prodId), null);
        }

        public WcfStatusDataResult GetStatusData(byte[] timeStamp, List<WorkstationId> workstationGuids)
        {
            return StatusData(timeStamp, Keys(workstationGuids), null, null);
        }

        public WcfStatusDataResult WcfGetStatusData(List<StatusItemId> statusItemsIds)
        {
            return StatusData(null, null, null, statusItemsIds);
        }

        public WcfStatusDataResult GetAllStatusData()
        {
            return StatusData(null, null, null, null);
        }

        public WcfStatusDataResult GetStatusDataRecent(byte[] timeStamp)
        {
            return StatusData(timeStamp, null, null, null);
        }

        /// <summary>
        /// With no status items given, every item is returned.
        /// </summary>
        public WcfStatusDataResult WcfGetStatusDataRecent2(byte[] timeStamp, params StatusItemId[] prm)
        {
            return StatusData(timeStamp, null, null, prm == null || prm.Length == 0 ? null : prm.ToList());
        }

        /// <summary>
        /// The workstations whose core status flags share a bit with the given flags.
        /// </summary>
        public WcfStatusDataResult GetWorkstationsByCoreStatusFlags(int flags)
        {
            HashSet<string> keys = new HashSet<string>();
            lock (s_lock)
            {
                DataTable core = Table(StatusDataResult.ProductTableName(s_statusFlagsId.ProductId));
                if (core != null && core.Columns.Contains(s_statusFlagsId.ToString()))
                {
                    foreach (DataRow row in core.Rows)
                    {
                        if (!row.IsNull(s_statusFlagsId.ToString()) && (Convert.ToInt32(row[s_statusFlagsId.ToString()]) & flags) != 0)
                        {
                            keys.Add((string)row[StatusDataResult.WorkstationIdColumn]);
                        }
                    }
                }
            }
            return StatusData(null, keys, null, null);
        }

        /// <summary>
        /// One row per workstation changed after the time stamp (and among the given ones, when
        /// given), with its key, its time stamp and a column per status item of the chosen product
        /// tables (and among the given items, when given).
        /// </summary>
        private WcfStatusDataResult StatusData(byte[] timeStamp, HashSet<string> keys, Func<DataTable, bool> tableFilter, List<StatusItemId> items)
        {
            long since = StatusDataResult.ToCounter(timeStamp);
            HashSet<string> columnFilter = items == null ? null : new HashSet<string>(items.Select(StatusDataResult.ColumnName));
            DataTable result = new DataTable("StatusData");
            result.Columns.Add(StatusDataResult.WorkstationIdColumn, typeof(string));
            result.Columns.Add(StatusDataResult.TimeStampColumn, typeof(long));

            lock (s_lock)
            {
                List<KeyValuePair<DataColumn, string>> columns = new List<KeyValuePair<DataColumn, string>>();
                foreach (DataTable table in s_store.Tables)
                {
                    if (!IsProductTable(table) || (tableFilter != null && !tableFilter(table)))
                    {
                        continue;
                    }
                    foreach (DataColumn column in table.Columns)
                    {
                        string name = table.TableName + "_" + column.ColumnName;
                        if (column.ColumnName != StatusDataResult.WorkstationIdColumn && (columnFilter == null || columnFilter.Contains(name)))
                        {
                            result.Columns.Add(name, column.DataType);
                            columns.Add(new KeyValuePair<DataColumn, string>(column, name));
                        }
                    }
                }

                foreach (DataRow workstation in Table(WorkstationsTable).Rows)
                {
                    string key = (string)workstation[StatusDataResult.WorkstationIdColumn];
                    long change = (long)workstation[StatusDataResult.TimeStampColumn];
                    if (change <= since || (keys != null && !keys.Contains(key)))
                    {
                        continue;
                    }
                    DataRow row = result.Rows.Add(key, change);
                    foreach (KeyValuePair<DataColumn, string> column in columns)
                    {
                        DataRow productRow = column.Key.Table.Rows.Find(key);
                        if (productRow != null)
                        {
                            row[column.Value] = productRow[column.Key];
                        }
                    }
                }
            }
            return new WcfStatusDataResult(result);
        }

        public WcfRecentSwitchesIdResult GetRecentSwitchesId(byte[] timeStamp)
        {
            long since = StatusDataResult.ToCounter(timeStamp);
            lock (s_lock)
            {
                DataTable switches = Table(SwitchesTable);
                DataTable result = switches.Clone();
                foreach (DataRow row in switches.Rows)
                {
                    if ((long)row[StatusDataResult.TimeStampColumn] > since)
                    {
                        result.ImportRow(row);
                    }
                }
                return new WcfRecentSwitchesIdResult(result);
            }
        }

        #endregion

        #region Workstations and history removal

        public int DeleteOldHistory(DateTime deleteToIncl)
        {
            return DeleteEvents(row => (DateTime)row[LogTimeColumn] <= deleteToIncl);
        }

        public int DeleteWorkstationHistory(List<WorkstationId> workstationGuids, DateTime deleteFromIncl, DateTime deleteToIncl)
        {
            HashSet<string> keys = Keys(workstationGuids);
            return DeleteEvents(row => keys.Contains((string)row[StatusDataResult.WorkstationIdColumn]) &&
                                       (DateTime)row[LogTimeColumn] >= deleteFromIncl && (DateTime)row[LogTimeColumn] <= deleteToIncl);
        }

        private static int DeleteEvents(Func<DataRow, bool> match)
        {
            lock (s_lock)
            {
                List<DataRow> rows = Table(LogEventsTable).Rows.Cast<DataRow>().Where(match).ToList();
                rows.ForEach(row => row.Table.Rows.Remove(row));
                Save();
                return rows.Count;
            }
        }

        /// <summary>
        /// Removes the workstations with their status and history; subscribers hear which ones went.
        /// </summary>
        public int RemoveWorkstation(List<WorkstationId> workstationGuids)
        {
            List<WorkstationId> removed = new List<WorkstationId>();
            lock (s_lock)
            {
                foreach (WorkstationId id in workstationGuids)
                {
                    if (Table(WorkstationsTable).Rows.Find(id.ToString()) != null)
                    {
                        RemoveStatusRows(id.ToString());
                        removed.Add(id);
                    }
                }
                HashSet<string> keys = Keys(removed);
                DataTable events = Table(LogEventsTable);
                foreach (DataRow row in events.Rows.Cast<DataRow>().Where(row => keys.Contains((string)row[StatusDataResult.WorkstationIdColumn])).ToList())
                {
                    events.Rows.Remove(row);
                }
                Save();
            }
            if (removed.Count > 0)
            {
                Notify(EnterpiseNotification.WorkstationsDeleted, removed);
            }
            return removed.Count;
        }

        /// <summary>
        /// Removes the workstation's row and its rows in the product status tables.
        /// </summary>
        private static void RemoveStatusRows(string key)
        {
            foreach (DataTable table in s_store.Tables)
            {
                DataRow row = IsProductTable(table) ? table.Rows.Find(key) : null;
                if (row != null)
                {
                    table.Rows.Remove(row);
                }
            }
            DataRow workstation = Table(WorkstationsTable).Rows.Find(key);
            if (workstation != null)
            {
                Table(WorkstationsTable).Rows.Remove(workstation);
            }
        }

        #endregion

        #region Log history

        public int LogProductEvent(WorkstationId workstationId, ProductEvent productEvent)
        {
            lock (s_lock)
            {
                Table(LogEventsTable).Rows.Add(workstationId.ToString(), productEvent.EventId.ProductId.ToString(),
                                               productEvent.EventId.EventId, productEvent.LogTime);
                Save();
            }
            return 1;
        }

        public WcfLogHistoryResult GetLogHistoryWorkstations(List<WorkstationId> workstationGuids)
        {
            return LogHistory(workstationGuids, row => true);
        }

        public WcfLogHistoryResult GetLogHistoryByProductId(List<WorkstationId> workstationGuids, ProductId productId)
        {
            return LogHistory(workstationGuids, row => IsProduct(row, productId));
        }

        public WcfLogHistoryResult GetSingleWksLogHistoryByProductId(WorkstationId workstationGuid, ProductId productId)
        {
            return GetLogHistoryByProductId(new List<WorkstationId>() { workstationGuid }, productId);
        }

        public WcfLogHistoryResult GetLogHistoryByProductIdAndEventId(List<WorkstationId> workstationGuids, ProductId productId, int actionEventId)
        {
            return LogHistory(workstationGuids, row => IsProduct(row, productId) && (int)row[EventIdColumn] == actionEventId);
        }

        public WcfLogHistoryResult GetSingleWksLogHistoryByProductIdAndEventId(WorkstationId workstationGuid, ProductId productId, int actionEventId)
        {
            return GetLogHistoryByProductIdAndEventId(new List<WorkstationId>() { workstationGuid }, productId, actionEventId);
        }

        public WcfLogHistoryResult GetLogHistoryByTime(List<WorkstationId> workstationGuids, DateTime dtFromIncl, DateTime dtToIncl)
        {
            return LogHistory(workstationGuids, row => IsBetween(row, dtFromIncl, dtToIncl));
        }

        public WcfLogHistoryResult GetSingleWksLogHistoryByTime(WorkstationId workstationGuid, DateTime dtFromIncl, DateTime dtToIncl)
        {
            return GetLogHistoryByTime(new List<WorkstationId>() { workstationGuid }, dtFromIncl, dtToIncl);
        }

        /// <summary>
        /// The workstation's newest events logged before the given time, at most maxItems of them.
        /// </summary>
        public WcfLogHistoryResult GetLogHistoryMaxItems(WorkstationId workstationGuid, int maxItems, DateTime dtEndExcl)
        {
            WcfLogHistoryResult result = LogHistory(new List<WorkstationId>() { workstationGuid }, row => (DateTime)row[LogTimeColumn] < dtEndExcl);
            DataRowCollection rows = result.Result.Data.Rows;
            while (rows.Count > maxItems)
            {
                rows.RemoveAt(0);
            }
            return result;
        }

        public WcfLogHistoryResult GetLogHistoryByEvents(List<WorkstationId> workstationGuids, List<ProductEventId> events)
        {
            return LogHistory(workstationGuids, row => IsEvent(row, events));
        }

        public WcfLogHistoryResult GetSingleWksLogHistoryByEvents(WorkstationId workstationGuid, List<ProductEventId> events)
        {
            return GetLogHistoryByEvents(new List<WorkstationId>() { workstationGuid }, events);
        }

        public WcfLogHistoryResult GetLogHistoryByEventsAndTime(List<WorkstationId> workstationGuids, List<ProductEventId> events, DateTime dtFromIncl, DateTime dtToIncl)
        {
            return LogHistory(workstationGuids, row => IsEvent(row, events) && IsBetween(row, dtFromIncl, dtToIncl));
        }

        /// <summary>
        /// The matching events of the workstations, oldest first.
        /// </summary>
        private static WcfLogHistoryResult LogHistory(List<WorkstationId> workstationGuids, Func<DataRow, bool> match)
        {
            HashSet<string> keys = Keys(workstationGuids);
            lock (s_lock)
            {
                DataTable events = Table(LogEventsTable);
                DataTable result = events.Clone();
                result.TableName = "LogHistory";
                foreach (DataRow row in events.Rows.Cast<DataRow>()
                         .Where(row => keys.Contains((string)row[StatusDataResult.WorkstationIdColumn]) && match(row))
                         .OrderBy(row => (DateTime)row[LogTimeColumn]))
                {
                    result.ImportRow(row);
                }
                return new WcfLogHistoryResult(new DSAHLogHistoryResult(workstationGuids, result));
            }
        }

        private static bool IsProduct(DataRow row, ProductId productId)
        {
            return (string)row[ProductIdColumn] == productId.ToString();
        }

        private static bool IsBetween(DataRow row, DateTime fromIncl, DateTime toIncl)
        {
            DateTime logTime = (DateTime)row[LogTimeColumn];
            return logTime >= fromIncl && logTime <= toIncl;
        }

        private static bool IsEvent(DataRow row, List<ProductEventId> events)
        {
            return events.Any(id => IsProduct(row, id.ProductId) && (int)row[EventIdColumn] == id.EventId);
        }

        #endregion

        #region Product status tables

        /// <summary>
        /// Makes the product's status table with a column per status item, or adds the missing
        /// columns to the table there is.
        /// </summary>
        public bool CreateProductStatusTable(ProductInfo productInfo, IEnumerable<StatusItemInfo> columns)
        {
            lock (s_lock)
            {
                DataTable table = ProductTable(productInfo.ProductId);
                foreach (StatusItemInfo column in columns)
                {
                    AddColumn(table, column.StatusItemId.ToString(), column.ItemType);
                }
                Save();
            }
            m_tracer.Trace("Product status table ready for " + productInfo.DisplayName);
            return true;
        }

        public bool DeleteProductStatusTable(ProductId productId)
        {
            lock (s_lock)
            {
                DataTable table = Table(StatusDataResult.ProductTableName(productId));
                if (table == null)
                {
                    return false;
                }
                s_store.Tables.Remove(table);
                Save();
                return true;
            }
        }

        public bool IsProductTableCreated(ProductId productId)
        {
            lock (s_lock)
            {
                return s_store.Tables.Contains(StatusDataResult.ProductTableName(productId));
            }
        }

        #endregion

        #region Notifications

        /// <summary>
        /// The caller's WCF callback, or this instance's handlers when it is called in-process,
        /// hear of changes of the given kind.
        /// </summary>
        public void SubscribeToLksNotifications(EnterpiseNotification notifyType, int minPeriodBetweenNotificationMS)
        {
            IDataStoreAccessCallbackContract callback = OperationContext.Current != null
                ? OperationContext.Current.GetCallbackChannel<IDataStoreAccessCallbackContract>()
                : this;
            lock (m_subscriptions)
            {
                UnsubscribeFromNotifications(notifyType);
                m_subscriptions[notifyType] = new Subscription(this, notifyType, callback, minPeriodBetweenNotificationMS);
            }
        }

        public void UnsubscribeFromNotifications(EnterpiseNotification notifyType)
        {
            lock (m_subscriptions)
            {
                Subscription subscription;
                if (m_subscriptions.TryGetValue(notifyType, out subscription))
                {
                    subscription.Dispose();
                    m_subscriptions.Remove(notifyType);
                }
            }
        }

        private static void Notify(EnterpiseNotification type, List<WorkstationId> deletedWks)
        {
            Action<EnterpiseNotification, ChangeEventArgs> changed = s_changed;
            if (changed != null)
            {
                changed(type, new ChangeEventArgs(type, deletedWks));
            }
        }

        private void OnStoreChanged(EnterpiseNotification type, ChangeEventArgs args)
        {
            Subscription subscription;
            lock (m_subscriptions)
            {
                m_subscriptions.TryGetValue(type, out subscription);
            }
            if (subscription != null)
            {
                subscription.Changed(args);
            }
        }

        /// <summary>
        /// One subscriber's interest in one kind of change. Changes that come sooner than the
        /// subscriber's period after the last notification are gathered and sent when the period
        /// is over; a subscriber whose callback fails is dropped.
        /// </summary>
        private class Subscription : IDisposable
        {
            private readonly DataStoreAccessServer m_owner;
            private readonly EnterpiseNotification m_type;
            private readonly IDataStoreAccessCallbackContract m_callback;
            private readonly TimeSpan m_minPeriod;
            private readonly Timer m_timer;
            private DateTime m_lastSent = DateTime.MinValue;
            private List<WorkstationId> m_pendingDeleted;

            public Subscription(DataStoreAccessServer owner, EnterpiseNotification type, IDataStoreAccessCallbackContract callback, int minPeriodMS)
            {
                m_owner = owner;
                m_type = type;
                m_callback = callback;
                m_minPeriod = TimeSpan.FromMilliseconds(Math.Max(0, minPeriodMS));
                m_timer = new Timer(state => Send());
            }

            public void Changed(ChangeEventArgs args)
            {
                lock (this)
                {
                    bool waiting = m_pendingDeleted != null;
                    m_pendingDeleted = m_pendingDeleted ?? new List<WorkstationId>();
                    m_pendingDeleted.AddRange(args.DeletedWks);
                    if (!waiting)
                    {
                        TimeSpan wait = m_lastSent + m_minPeriod - DateTime.UtcNow;
                        m_timer.Change(wait > TimeSpan.Zero ? wait : TimeSpan.Zero, Timeout.InfiniteTimeSpan);
                    }
                }
            }

            private void Send()
            {
                List<WorkstationId> deleted;
                lock (this)
                {
                    deleted = m_pendingDeleted;
                    m_pendingDeleted = null;
                    m_lastSent = DateTime.UtcNow;
                }
                if (deleted == null)
                {
                    return;
                }
                try
                {
                    m_callback.OnDatabaseEvent(m_type, new ChangeEventArgs(m_type, deleted));
                }
                catch (Exception e)
                {
                    m_owner.m_tracer.Trace("Subscriber of " + m_type + " failed, removing subscription: " + e.Message);
                    m_owner.UnsubscribeFromNotifications(m_type);
                }
            }

            public void Dispose()
            {
                m_timer.Dispose();
            }
        }

        #endregion
    }
}
