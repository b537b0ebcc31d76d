// Stand-in Core Server (CoreServer.exe): its network-neighbourhood discovery
// (NetNeighbourhoodManager.svc), which stands in for the Core Server's own. The Windows network
// cannot be browsed here: the network is the machines of the agents' reports file (AgentReports),
// in their domains and workgroups.

using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Obvilix.Common.Groups;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.DataStore;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;

namespace Obvilix.Server.CoreServer
{
    /// <summary>
    /// Finds the domains and workgroups of the network, and the computers of each; keeps the
    /// group of each place with a filter of the computers found (a computer the data store does
    /// not know is added to it as discovered) and answers the caller through its callback.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    internal class NetNeighbourhoodService : INetNeighbourhoodManagerContract
    {
        #region Fields

        private const string NetworkName = "Network";

        private readonly GroupsService m_groups;
        private readonly Subscribers<INetNeighbourhoodManagerCallback> m_callers = new Subscribers<INetNeighbourhoodManagerCallback>();

        #endregion

        #region Construction

        public NetNeighbourhoodService(GroupsService groups)
        {
            m_groups = groups;
        }

        #endregion

        #region INetNeighbourhoodManagerContract

        public NetResource GetRootNetResource()
        {
            return new NetResource(NetworkName);
        }

        public void DiscoverChildren(GroupId group, NetResource parentContainer)
        {
            NetNeighbourhoodGroupData data = new NetNeighbourhoodGroupData(parentContainer);
            if (parentContainer.RemoteName == NetworkName)
            {
                foreach (string domain in AgentReports.Network.Select(machine => machine.Domain).Distinct(StringComparer.OrdinalIgnoreCase))
                {
                    NetNeighbourhoodGroupData place = new NetNeighbourhoodGroupData(new NetResource(domain));
                    data.AddGroup(place);
                    PutGroup(new GroupId(group + "/" + domain, false), Discover(place));
                }
                PutGroup(group, new List<WorkstationId>());
            }
            else
            {
                List<WorkstationId> found = Discover(data);
                if (0 == found.Count)
                {
                    data = null;
                }
                else
                {
                    PutGroup(group, found);
                }
            }
            m_callers.NotifyCaller(callback => callback.OnEndDiscoverChildren(group, parentContainer, data));
        }

        /// <summary>
        /// Adds the computers of the domain or workgroup to its data, and gives their ids.
        /// </summary>
        private static List<WorkstationId> Discover(NetNeighbourhoodGroupData place)
        {
            List<WorkstationId> found = new List<WorkstationId>();
            using (DataStoreAccessServer store = new DataStoreAccessServer(false))
            {
                foreach (AgentReports.Machine machine in AgentReports.Network.Where(machine => String.Equals(machine.Domain, place.NetResource.RemoteName, StringComparison.OrdinalIgnoreCase)))
                {
                    NetNeighbourhoodWorkstationData computer = new NetNeighbourhoodWorkstationData(new NetResource(@"\\" + machine.Name));
                    computer.m_sNetworkAddress = machine.Address;
                    place.AddWorkstation(computer);
                    found.Add(WorkstationOf(store, machine));
                }
            }
            return found;
        }

        /// <summary>
        /// Keeps the group of the place, with a filter of the computers found there.
        /// </summary>
        internal void PutGroup(GroupId group, List<WorkstationId> found)
        {
            DiscoveredWorkstationsClause clause = new DiscoveredWorkstationsClause();
            clause.Workstations.AddRange(found);
            Rule rule = m_groups.Factory.CreateRule();
            rule.Add(clause);
            WorkstationFilter filter = m_groups.Factory.CreateFilter();
            filter.AddRule(rule);
            string path = group.ToString();
            GroupInfo info = new GroupInfo(group, path.Substring(path.LastIndexOf('/') + 1), filter);
            info.Parent = path.Contains("/") ? new GroupId(path.Substring(0, path.LastIndexOf('/')), false) : null;
            m_groups.PutGroup(info);
        }

        /// <summary>
        /// The data store's id of the machine of that name, which is added as discovered when the
        /// store does not know it.
        /// </summary>
        internal static WorkstationId WorkstationOf(DataStoreAccessServer store, AgentReports.Machine machine)
        {
            foreach (KeyValuePair<WorkstationId, string> known in store.GetAllWksNames())
            {
                if (String.Equals(known.Value, machine.Name, StringComparison.OrdinalIgnoreCase))
                {
                    return known.Key;
                }
            }
            WorkstationId id = new WorkstationId(Guid.NewGuid());
            store.UpdateStatus(new WorkstationStatus(id, new List<StatusItem>
            {
                new StatusItem(StatusItemIdConstants.Name, StatusItemType.Text, machine.Name),
                new StatusItem(StatusItemIdConstants.IsDiscovered, StatusItemType.Boolean, true),
                new StatusItem(StatusItemIdConstants.Ips, StatusItemType.Text, machine.Address)
            }));
            return id;
        }

        #endregion
    }
}
