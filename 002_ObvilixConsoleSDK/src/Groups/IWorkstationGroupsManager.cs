using System;
using System.Collections.Generic;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK.Groups
{
    /// <summary>
    /// The Core Server's workstation groups and public rules, as the platform offers them to the
    /// task processor, the load-ins and the console. Changing a group or a rule needs the key of
    /// a lock on it; Lock gives null while someone else holds one.
    /// </summary>
    public interface IWorkstationGroupsManager
    {
        WorkstationGroupsFactory Factory { get; }

        /// <summary>The group, or null when there is no group of the id.</summary>
        GroupInfo GetGroupInfo(GroupId groupId);

        /// <summary>The group's workstations now, or null when there is no group of the id.</summary>
        GroupContents GetGroupContents(GroupId groupId);

        /// <summary>The groups that hold any of the workstations.</summary>
        List<GroupId> GetAllGroups(List<WorkstationId> workstations);

        IList<GroupId> GetGroupChildren(GroupId groupId);

        /// <summary>False when the group's parent already has a group of that name.</summary>
        bool AddGroup(GroupInfo groupInfo);

        bool RemoveGroup(LockId key, GroupId groupId);

        bool SetGroupInfo(LockId key, GroupId groupId, GroupInfo groupInfo);

        LockId Lock(GroupId groupId);

        bool Unlock(LockId key, GroupId groupId);

        bool IsLocked(GroupId groupId);

        LockId Lock(RuleId ruleId);

        bool Unlock(LockId key, RuleId ruleId);

        /// <summary>False when a public rule of that name exists.</summary>
        bool AddPublicRule(PublicRule rule);

        bool UpdatePublicRule(LockId key, PublicRule rule);

        bool RemovePublicRule(LockId key, RuleId ruleId);

        /// <summary>The handler hears of the events in the mask, on a worker thread.</summary>
        void SubscribeGroupEvents(EWorkstationGroupsEvents events, EventHandler<GroupEventArgs> handler);

        /// <summary>Ends every subscription of the handler.</summary>
        void UnsubscribeGroupEvents(EventHandler<GroupEventArgs> handler);
    }
}
