using System;

namespace Obvilix.Console.Common
{
    /// <summary>
    /// A place in the Windows network (the network itself, a domain or workgroup, a computer),
    /// by its remote name, e.g. "WORKGROUP" or "\\PC1"; the network itself has an empty name.
    /// </summary>
    [Serializable]
    public class NetResource
    {
        public NetResource(string remoteName)
        {
            RemoteName = remoteName ?? String.Empty;
        }

        public string RemoteName { get; private set; }
    }

    /// <summary>
    /// A domain or workgroup found on the network, with the computers and groups found in it.
    /// </summary>
    [Serializable]
    public class NetNeighbourhoodGroupData : SerializedGroupData
    {
        public NetNeighbourhoodGroupData(NetResource netResource)
        {
            NetResource = netResource;
            m_sGroupName = netResource.RemoteName;
            m_sDisplayName = netResource.RemoteName;
        }

        public NetResource NetResource { get; set; }

        public void EmptyChildren()
        {
            Groups.Clear();
            Workstations.Clear();
        }

        /// <summary>"\\PC1" gives "PC1".</summary>
        public static string RemoveLeadingBackslashes(string name)
        {
            return null == name ? null : name.TrimStart('\\');
        }
    }

    /// <summary>
    /// A computer found on the network.
    /// </summary>
    [Serializable]
    public class NetNeighbourhoodWorkstationData : SerializedWorkstationData
    {
        public NetNeighbourhoodWorkstationData(NetResource netResource)
            : base(NetNeighbourhoodGroupData.RemoveLeadingBackslashes(netResource.RemoteName))
        {
        }
    }

    /// <summary>
    /// What a discovery of a network group found: the group's place and its contents.
    /// </summary>
    [Serializable]
    public class NetworkGroupRefreshResult
    {
        public NetworkGroupRefreshResult(NetResource resource, NetNeighbourhoodGroupData data)
        {
            Resource = resource;
            Data = data;
        }

        public NetResource Resource { get; private set; }

        public NetNeighbourhoodGroupData Data { get; private set; }
    }
}
