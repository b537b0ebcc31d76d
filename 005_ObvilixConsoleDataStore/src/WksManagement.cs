using System;
using System.Collections.Generic;
using System.Linq;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Console.DataStore
{
    /// <summary>
    /// What the console asks about the workstations' management: which ones report, are
    /// managed or were only discovered, and the states of their agents.
    /// </summary>
    public abstract class WorkstationManager
    {
        public abstract List<WorkstationId> GetAllManagedWorkstations();

        public abstract List<WorkstationId> GetAllReportedWorkstations();

        public abstract bool IsReportedWks(WorkstationId workstation);

        public abstract bool IsDiscoveredWks(WorkstationId workstation);

        /// <summary>The agent states of the workstations that have a status.</summary>
        public abstract Dictionary<WorkstationId, AgentState> GetAgentState(List<WorkstationId> workstations);

        /// <summary>The management states of the workstations together.</summary>
        public abstract ManagementState GetSelectionManagementStatus(List<WorkstationId> workstations);

        /// <summary>
        /// The id of the workstation of that name in the data store; a workstation found only
        /// by discovery is added to the data store first.
        /// </summary>
        public abstract WorkstationId GetOrCreateWorkstationId(DiscoveredWorkstation workstation);
    }

    /// <summary>
    /// The console's workstation manager: it answers from the status in the Core Server's data
    /// store (<see cref="WorkstationStatusExtensions"/>), through one data store session.
    /// </summary>
    public class WksManagement : WorkstationManager
    {
        private readonly DataStoreAccess m_dataStore;

        public WksManagement(WcfObjectFactory factory)
        {
            m_dataStore = new DataStoreAccess(factory);
        }

        public override List<WorkstationId> GetAllManagedWorkstations()
        {
            return AllStatus().Where(status => status.IsManaged()).Select(status => status.WorkstationId).ToList();
        }

        public override List<WorkstationId> GetAllReportedWorkstations()
        {
            return AllStatus().Where(status => status.IsReported()).Select(status => status.WorkstationId).ToList();
        }

        public override bool IsReportedWks(WorkstationId workstation)
        {
            WorkstationStatus status = StatusOf(workstation);
            return null != status && status.IsReported();
        }

        public override bool IsDiscoveredWks(WorkstationId workstation)
        {
            WorkstationStatus status = StatusOf(workstation);
            return null != status && status.IsDiscovered();
        }

        public override Dictionary<WorkstationId, AgentState> GetAgentState(List<WorkstationId> workstations)
        {
            return m_dataStore.GetStatusData(workstations).Data.ToDictionary(status => status.Key, status => status.Value.GetAgentState());
        }

        public override ManagementState GetSelectionManagementStatus(List<WorkstationId> workstations)
        {
            AgentState states = AgentState.None;
            foreach (AgentState state in GetAgentState(workstations).Values)
            {
                states |= state;
            }
            return (ManagementState)(states & (AgentState.Undefined | AgentState.Managed | AgentState.Unmanaged));
        }

        public override WorkstationId GetOrCreateWorkstationId(DiscoveredWorkstation workstation)
        {
            lock (m_dataStore)
            {
                foreach (KeyValuePair<WorkstationId, string> known in m_dataStore.GetAllWksNames())
                {
                    if (String.Equals(known.Value, workstation.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        return known.Key;
                    }
                }
                WorkstationId id = new WorkstationId(Guid.NewGuid());
                m_dataStore.UpdateStatus(new WorkstationStatus(id, new List<StatusItem>()
                {
                    new StatusItem(StatusItemIdConstants.Name, StatusItemType.Text, workstation.Name),
                    new StatusItem(StatusItemIdConstants.IsDiscovered, StatusItemType.Boolean, true),
                    new StatusItem(StatusItemIdConstants.Ips, StatusItemType.Text, workstation.NetworkAddress ?? String.Empty)
                }));
                return id;
            }
        }

        private IEnumerable<WorkstationStatus> AllStatus()
        {
            return m_dataStore.GetStatusDataAll().Data.Values;
        }

        private WorkstationStatus StatusOf(WorkstationId workstation)
        {
            WorkstationStatus status;
            m_dataStore.GetStatusData(new List<WorkstationId>() { workstation }).Data.TryGetValue(workstation, out status);
            return status;
        }
    }
}
