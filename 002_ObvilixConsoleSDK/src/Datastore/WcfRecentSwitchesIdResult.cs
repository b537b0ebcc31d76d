using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.Serialization;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK.Datastore
{
    /// <summary>
    /// The workstation id switches recorded since a time stamp: each row names a new id and an
    /// old id that it replaced.
    /// </summary>
    [DataContract(Namespace = "Obvilix.Console.SDK.Datastore")]
    public class WcfRecentSwitchesIdResult
    {
        #region Fields

        internal const string NewIdColumn = "NewWorkstationId";
        internal const string OldIdColumn = "OldWorkstationId";

        [DataMember(Name = "Table")]
        private DataTable m_table;

        #endregion

        public WcfRecentSwitchesIdResult(DataTable table)
        {
            m_table = table;
        }

        #region Properties

        /// <summary>
        /// Each new id with the old ids it replaced.
        /// </summary>
        public Dictionary<WorkstationId, List<WorkstationId>> Data
        {
            get
            {
                Dictionary<WorkstationId, List<WorkstationId>> data = new Dictionary<WorkstationId, List<WorkstationId>>();
                if (!m_table.Columns.Contains(NewIdColumn))
                {
                    return data;
                }
                foreach (DataRow row in m_table.Rows)
                {
                    WorkstationId newId = new WorkstationId((string)row[NewIdColumn]);
                    if (!data.ContainsKey(newId))
                    {
                        data[newId] = new List<WorkstationId>();
                    }
                    data[newId].Add(new WorkstationId((string)row[OldIdColumn]));
                }
                return data;
            }
        }

        /// <summary>
        /// The newest switch, to ask for later ones only; null when there is none.
        /// </summary>
        public byte[] TimeStamp
        {
            get
            {
                long newest = -1;
                if (m_table.Columns.Contains(StatusDataResult.TimeStampColumn))
                {
                    foreach (DataRow row in m_table.Rows)
                    {
                        newest = Math.Max(newest, (long)row[StatusDataResult.TimeStampColumn]);
                    }
                }
                return newest < 0 ? null : StatusDataResult.ToTimeStamp(newest);
            }
        }

        #endregion
    }
}
