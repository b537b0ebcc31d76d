using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Obvilix.Console.Common
{
    /// <summary>
    /// A group of workstations as it is saved or sent: its name, the name it is shown by, its
    /// workstations and its subgroups.
    /// </summary>
    [Serializable]
    [KnownType(typeof(NetNeighbourhoodGroupData))]
    public class SerializedGroupData
    {
        public string m_sGroupName;
        public string m_sDisplayName;
        private readonly List<SerializedWorkstationData> m_workstations = new List<SerializedWorkstationData>();
        private readonly List<SerializedGroupData> m_groups = new List<SerializedGroupData>();

        public string DisplayName
        {
            get { return m_sDisplayName; }
        }

        public List<SerializedWorkstationData> Workstations
        {
            get { return m_workstations; }
        }

        public List<SerializedGroupData> Groups
        {
            get { return m_groups; }
        }

        public void AddWorkstation(SerializedWorkstationData workstation)
        {
            m_workstations.Add(workstation);
        }

        public void AddGroup(SerializedGroupData group)
        {
            m_groups.Add(group);
        }
    }

    /// <summary>
    /// A workstation as it is saved or sent: its name (or id) and its network address.
    /// </summary>
    [Serializable]
    [KnownType(typeof(NetNeighbourhoodWorkstationData))]
    public class SerializedWorkstationData
    {
        public string m_sName;
        public string m_sNetworkAddress;

        public SerializedWorkstationData(string name)
        {
            m_sName = name;
        }
    }

    /// <summary>
    /// A workstation found in a directory or on the network, by name, domain and address.
    /// </summary>
    [Serializable]
    public class DiscoveredWorkstation
    {
        public DiscoveredWorkstation(string name, string domain, string networkAddress)
        {
            Name = name;
            Domain = domain;
            NetworkAddress = networkAddress;
        }

        public string Name { get; private set; }

        public string Domain { get; private set; }

        public string NetworkAddress { get; private set; }
    }
}
