using System;
using System.Collections.Generic;
using System.ServiceModel;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;

namespace Obvilix.Common.Services
{
    /// <summary>
    /// The Core Server's groups manager ("GroupsManager.svc"): the workstation groups and the
    /// public rules. A lock lasts while the locking session's callback answers KeepAlive; a
    /// subscribed session hears of every group and rule event through
    /// <see cref="IGroupsManagerCallbackContract"/>.
    /// </summary>
    [ServiceContract(Name = "GroupsManagerContract", Namespace = "Obvilix.Services.GroupsManager", SessionMode = SessionMode.Required,
                     CallbackContract = typeof(IGroupsManagerCallbackContract))]
    public interface IGroupsManagerContract
    {
        [OperationContract]
        void Subscribe();

        [OperationContract]
        [NetDataContractFormat]
        GroupInfo GetGroupInfo(GroupId groupId);

        [OperationContract]
        [NetDataContractFormat]
        GroupContents GetGroupContents(GroupId groupId);

        [OperationContract]
        List<GroupId> GetAllGroups();

        /// <summary>The groups that hold any of the workstations.</summary>
        [OperationContract]
        List<GroupId> GetGroupsOfWorkstations(List<WorkstationId> workstations);

        [OperationContract]
        List<GroupId> GetGroupChildren(GroupId groupId);

        /// <summary>False when the group's parent already has a group of that name.</summary>
        [OperationContract]
        [NetDataContractFormat]
        bool AddGroup(GroupInfo groupInfo);

        [OperationContract]
        bool RemoveGroup(LockId key, GroupId groupId);

        [OperationContract]
        [NetDataContractFormat]
        bool SetGroupInfo(LockId key, GroupId groupId, GroupInfo groupInfo);

        /// <summary>Null while the group is locked.</summary>
        [OperationContract]
        LockId LockGroup(GroupId groupId);

        [OperationContract]
        bool UnlockGroup(LockId key, GroupId groupId);

        [OperationContract]
        bool IsGroupLocked(GroupId groupId);

        [OperationContract]
        LockId LockRule(RuleId ruleId);

        [OperationContract]
        bool UnlockRule(LockId key, RuleId ruleId);

        [OperationContract]
        bool IsRuleLocked(RuleId ruleId);

        [OperationContract]
        RuleIdCollection GetAllPublicRules();

        [OperationContract]
        [NetDataContractFormat]
        PublicRule GetPublicRule(RuleId ruleId);

        /// <summary>False when a public rule of that name exists.</summary>
        [OperationContract]
        [NetDataContractFormat]
        bool AddPublicRule(PublicRule rule);

        [OperationContract]
        [NetDataContractFormat]
        bool UpdatePublicRule(LockId key, PublicRule rule);

        [OperationContract]
        bool RemovePublicRule(LockId key, RuleId ruleId);
    }
}
