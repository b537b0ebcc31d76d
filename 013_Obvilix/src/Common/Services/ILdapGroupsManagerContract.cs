using System;
using System.Collections.Generic;
using System.ServiceModel;
using Obvilix.Console.Common;

namespace Obvilix.Common.Services
{
    /// <summary>
    /// The Core Server's directory connections ("LdapGroupsManager.svc"): it keeps the
    /// connections, reads their containers and computers, and tells subscribed sessions of
    /// changes through <see cref="ILdapGroupsManagerCallback"/>. Changing a connection needs the
    /// key of a lock on it.
    /// </summary>
    [ServiceContract(Name = "LdapGroupsManagerContract", Namespace = "Obvilix.Services.LdapGroupsManager", SessionMode = SessionMode.Required,
                     CallbackContract = typeof(ILdapGroupsManagerCallback))]
    public interface ILdapGroupsManagerContract : ILockableContract<LdapGroupId>
    {
        [OperationContract]
        void Subscribe();

        /// <summary>Signs in to the directory with the connection's settings.</summary>
        [OperationContract]
        [NetDataContractFormat]
        LdapConnectionResult TestConnection(LdapGroupData group);

        [OperationContract]
        [NetDataContractFormat]
        LdapConnectionResult AddGroup(LdapGroupData group);

        [OperationContract]
        [NetDataContractFormat]
        LdapConnectionResult UpdateGroup(LockId key, LdapGroupData group);

        [OperationContract]
        [NetDataContractFormat]
        LdapConnectionResult DeleteGroup(LockId key, LdapGroupData group);

        /// <summary>Reads the connection's directory anew; RefreshCompleted tells when done.</summary>
        [OperationContract]
        LdapConnectionResult RefreshGroup(LdapGroupId group);

        [OperationContract]
        List<LdapGroupId> GetAllConnections();

        /// <summary>Null when there is no connection of the id.</summary>
        [OperationContract]
        [NetDataContractFormat]
        LdapGroupData GetGroupData(LdapGroupId group);

        /// <summary>The containers and groups directly below the group's container.</summary>
        [OperationContract]
        List<LdapGroupData> GetChildren(LdapGroupData group, out LdapConnectionResult result);

        /// <summary>The computers in the group's container or group.</summary>
        [OperationContract]
        List<SerializedWorkstationData> GetContents(LdapGroupData group, out LdapConnectionResult result);
    }
}
