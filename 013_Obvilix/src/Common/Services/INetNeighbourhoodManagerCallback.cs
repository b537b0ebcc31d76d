/*
 * Callback contract through which the discovery groups manager returns, one-way, the children
 * found under a network container for a group. NetNeighbourhoodWorkstationData is registered as a
 * known type.
 */
using Obvilix.Console.Common;
using System.ServiceModel;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;

namespace Obvilix.Common.Services
{
    [ServiceContract( Name = "CallbackContract", Namespace = "Obvilix.Services.DiscoveryGroupsManager" )]
    public interface INetNeighbourhoodManagerCallback : ILockableCallback
    {
        [OperationContract(Name = "OnEndDiscoverChildren", IsOneWay = true)]
        [ServiceKnownType(typeof(NetNeighbourhoodWorkstationData))]
        void OnEndDiscoverChildren( GroupId group, NetResource parentContainer, NetNeighbourhoodGroupData groupData );
    }
}
