using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// The status items that one workstation reports, across all products. An agent sends it to
    /// the data store with UpdateStatus; the data store's results hand it back per workstation.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "Obvilix.Console.SDK")]
    public class WorkstationStatus
    {
        #region Fields

        [DataMember(Name = "WorkstationId")]
        private WorkstationId m_workstationId;

        [DataMember(Name = "StatusItems")]
        private List<StatusItem> m_statusItems;

        #endregion

        #region Construction

        public WorkstationStatus(WorkstationId workstationId) : this(workstationId, new List<StatusItem>())
        {
        }

        public WorkstationStatus(WorkstationId workstationId, List<StatusItem> statusItems)
        {
            m_workstationId = workstationId;
            m_statusItems = statusItems;
        }

        #endregion

        #region Properties

        public WorkstationId WorkstationId
        {
            get { return m_workstationId; }
        }

        public List<StatusItem> StatusItems
        {
            get { return m_statusItems; }
        }

        /// <summary>
        /// The item with the given id, or null when the workstation has none.
        /// </summary>
        public StatusItem this[StatusItemId statusItemId]
        {
            get { return m_statusItems.Find(item => item.StatusItemId == statusItemId); }
        }

        #endregion
    }
}
