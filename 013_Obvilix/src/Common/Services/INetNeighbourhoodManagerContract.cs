using System;
using System.ServiceModel;
using Obvilix.Console.Common;
using Obvilix.Console.SDK.Groups;

namespace Obvilix.Common.Services
{
    /// <summary>
    /// The Core Server's discovery of the Windows network ("NetNeighbourhoodManager.svc"): it
    /// finds the domains, workgroups and computers below a place in the network, keeps the group
    /// of each place (its id is the place's path, e.g. "Network/WORKGROUP") with a filter of the
    /// computers found, and answers through
    /// <see cref="INetNeighbourhoodManagerCallback.OnEndDiscoverChildren"/>.
    /// </summary>
    [ServiceContract(Name = "NetNeighbourhoodManagerContract", Namespace = "Obvilix.Services.DiscoveryGroupsManager", SessionMode = SessionMode.Required,
                     CallbackContract = typeof(INetNeighbourhoodManagerCallback))]
    public interface INetNeighbourhoodManagerContract
    {
        /// <summary>The network itself, the place above every domain and workgroup.</summary>
        [OperationContract]
        NetResource GetRootNetResource();

        /// <summary>
        /// Starts the discovery below the place; OnEndDiscoverChildren gives the group's data, or
        /// null data when the place cannot be read.
        /// </summary>
        [OperationContract]
        void DiscoverChildren(GroupId group, NetResource parentContainer);
    }
}
