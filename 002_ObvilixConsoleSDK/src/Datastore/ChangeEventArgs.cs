using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK.Datastore
{
    /// <summary>
    /// Tells a data store subscriber what changed; for a deletion it lists the removed
    /// workstations.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "Obvilix.Console.SDK.Datastore")]
    public class ChangeEventArgs : EventArgs
    {
        #region Fields

        [DataMember(Name = "EventType")]
        private EnterpiseNotification m_eventType;

        [DataMember(Name = "DeletedWks")]
        private List<WorkstationId> m_deletedWks;

        #endregion

        #region Construction

        public ChangeEventArgs(EnterpiseNotification eventType, List<WorkstationId> deletedWks)
        {
            m_eventType = eventType;
            m_deletedWks = deletedWks ?? new List<WorkstationId>();
        }

        #endregion

        #region Properties

        public EnterpiseNotification EventType
        {
            get { return m_eventType; }
        }

        public List<WorkstationId> DeletedWks
        {
            get { return m_deletedWks; }
        }

        #endregion
    }
}
