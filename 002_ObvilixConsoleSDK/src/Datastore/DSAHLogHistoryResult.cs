using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.Serialization;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK.Datastore
{
    /// <summary>
    /// The logged product events of the asked-for workstations: one row per event with the
    /// workstation, product, event number and log time.
    /// </summary>
    [DataContract(Namespace = "Obvilix.Console.SDK.Datastore")]
    public class DSAHLogHistoryResult
    {
        #region Fields

        [DataMember(Name = "Workstations")]
        private List<WorkstationId> m_workstations;

        [DataMember(Name = "Data")]
        private DataTable m_data;

        #endregion

        #region Construction

        public DSAHLogHistoryResult(List<WorkstationId> workstations, DataTable data)
        {
            m_workstations = workstations;
            m_data = data;
        }

        public DSAHLogHistoryResult(WorkstationId workstation, DataTable data)
            : this(new List<WorkstationId>() { workstation }, data)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// The workstations that were asked for.
        /// </summary>
        public List<WorkstationId> Workstations
        {
            get { return m_workstations; }
        }

        public DataTable Data
        {
            get { return m_data; }
        }

        #endregion
    }
}
