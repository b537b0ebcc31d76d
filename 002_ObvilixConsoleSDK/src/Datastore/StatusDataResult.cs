using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK.Datastore
{
    /// <summary>
    /// Workstation status as the data store returns it: the table (one row per workstation, a
    /// column "tbl{product}_Status_{item}" per status item) and the same data per workstation.
    /// </summary>
    public class StatusDataResult
    {
        #region Fields

        internal const string WorkstationIdColumn = "WorkstationId";
        internal const string TimeStampColumn = "TimeStamp";

        private static readonly Regex s_columnName = new Regex(@"^tbl([0-9A-F]{8}_[0-9A-F]{4}_[0-9A-F]{4}_[0-9A-F]{4}_[0-9A-F]{12})_Status_(.+)$");

        private readonly DataTable m_dataTable;
        private readonly Dictionary<WorkstationId, WorkstationStatus> m_data;
        private readonly byte[] m_timeStamp;

        #endregion

        #region Construction

        public StatusDataResult(DataTable dataTable)
        {
            m_dataTable = dataTable;
            m_data = new Dictionary<WorkstationId, WorkstationStatus>();
            if (!dataTable.Columns.Contains(WorkstationIdColumn))
            {
                return;
            }

            long newest = -1;
            foreach (DataRow row in dataTable.Rows)
            {
                List<StatusItem> items = new List<StatusItem>();
                foreach (DataColumn column in dataTable.Columns)
                {
                    Match match = s_columnName.Match(column.ColumnName);
                    if (match.Success)
                    {
                        StatusItemId id = new StatusItemId(new ProductId(match.Groups[1].Value.Replace('_', '-')), match.Groups[2].Value);
                        items.Add(new StatusItem(id, ItemTypeOf(column.DataType), row[column]));
                    }
                }
                WorkstationId wksId = new WorkstationId((string)row[WorkstationIdColumn]);
                m_data[wksId] = new WorkstationStatus(wksId, items);
                if (dataTable.Columns.Contains(TimeStampColumn))
                {
                    newest = Math.Max(newest, (long)row[TimeStampColumn]);
                }
            }
            m_timeStamp = newest < 0 ? null : ToTimeStamp(newest);
        }

        #endregion

        #region Properties

        public DataTable DataTable
        {
            get { return m_dataTable; }
        }

        public Dictionary<WorkstationId, WorkstationStatus> Data
        {
            get { return m_data; }
        }

        /// <summary>
        /// The newest change among the rows, to ask for later changes only; null when there are no
        /// rows.
        /// </summary>
        public byte[] TimeStamp
        {
            get { return m_timeStamp; }
        }

        #endregion

        #region Naming and time stamps

        /// <summary>
        /// The name of a product's status table, e.g. "tblB6267655_C0DE_4057_B801_F9FF8612A9C9_Status".
        /// </summary>
        internal static string ProductTableName(ProductId productId)
        {
            return "tbl" + productId.Guid.ToString().ToUpperInvariant().Replace('-', '_') + "_Status";
        }

        /// <summary>
        /// The name of a status item's column in a status result.
        /// </summary>
        internal static string ColumnName(StatusItemId statusItemId)
        {
            return ProductTableName(statusItemId.ProductId) + "_" + statusItemId.ToString();
        }

        /// <summary>
        /// A time stamp is the data store's change counter, eight bytes, most significant first.
        /// </summary>
        internal static byte[] ToTimeStamp(long counter)
        {
            byte[] timeStamp = BitConverter.GetBytes(counter);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(timeStamp);
            }
            return timeStamp;
        }

        /// <summary>
        /// The change counter of a time stamp; no time stamp is before every change.
        /// </summary>
        internal static long ToCounter(byte[] timeStamp)
        {
            if (timeStamp == null || timeStamp.Length != 8)
            {
                return -1;
            }
            byte[] bytes = (byte[])timeStamp.Clone();
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }
            return BitConverter.ToInt64(bytes, 0);
        }

        private static StatusItemType ItemTypeOf(Type type)
        {
            if (type == typeof(int))
            {
                return StatusItemType.Int;
            }
            if (type == typeof(bool))
            {
                return StatusItemType.Boolean;
            }
            return type == typeof(DateTime) ? StatusItemType.DateTime : StatusItemType.Text;
        }

        #endregion
    }
}
