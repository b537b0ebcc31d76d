using System;
using System.Collections.Generic;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK.Groups
{
    /// <summary>
    /// The events of the groups manager: each event the server sends carries one of the single
    /// bits; a subscriber names the events it wants as a mask.
    /// </summary>
    [Flags]
    [Serializable]
    public enum EWorkstationGroupsEvents
    {
        None = 0,
        GROUP_ADDED = 0x0001,
        GROUP_CHANGED = 0x0002,
        GROUP_DELETED = 0x0004,
        GROUP_LOCKED = 0x0008,
        GROUP_UNLOCKED = 0x0010,
        GROUP_RENAMED = 0x0020,
        GROUP_VISIBILITY_CHANGED = 0x0040,

        /// <summary>The server computed the group's workstations anew.</summary>
        GroupContentsUpdated = 0x0080,

        /// <summary>Workstations joined or left the group.</summary>
        GroupMembershipModified = 0x0100,

        /// <summary>The group's settings (its filter or how it is shown) changed.</summary>
        PreferencesForGroupChanged = 0x0200,

        RuleAssignedEvents = 0x0400,
        RuleRenamedEvents = 0x0800,
        RuleChangedEvents = 0x1000,
        RuleDeletedEvents = 0x2000,
        RuleLocked = 0x4000,
        RuleUnlocked = 0x8000,
        RuleLockedEvents = RuleLocked | RuleUnlocked
    }

    /// <summary>
    /// One event of a group; a membership change lists the workstations that joined and left.
    /// </summary>
    [Serializable]
    public class GroupEventArgs : EventArgs
    {
        private readonly GroupId m_affectedGroup;
        private readonly EWorkstationGroupsEvents m_eventType;
        private readonly List<WorkstationId> m_workstationsJoining;
        private readonly List<WorkstationId> m_workstationsLeaving;

        public GroupEventArgs(GroupId affectedGroup, EWorkstationGroupsEvents eventType)
            : this(affectedGroup, eventType, new List<WorkstationId>(), new List<WorkstationId>())
        {
        }

        public GroupEventArgs(GroupId affectedGroup, EWorkstationGroupsEvents eventType, List<WorkstationId> workstationsJoining, List<WorkstationId> workstationsLeaving)
        {
            m_affectedGroup = affectedGroup;
            m_eventType = eventType;
            m_workstationsJoining = workstationsJoining;
            m_workstationsLeaving = workstationsLeaving;
        }

        public GroupId AffectedGroup
        {
            get { return m_affectedGroup; }
        }

        public EWorkstationGroupsEvents EventType
        {
            get { return m_eventType; }
        }

        public List<WorkstationId> WorkstationsJoining
        {
            get { return m_workstationsJoining; }
        }

        public List<WorkstationId> WorkstationsLeaving
        {
            get { return m_workstationsLeaving; }
        }
    }

    /// <summary>
    /// One event of a public rule, with the rule as the server holds it after the event (only
    /// its id for a deleted rule).
    /// </summary>
    public class RuleEventArgs : EventArgs
    {
        public RuleEventArgs(PublicRule affectedRule, EWorkstationGroupsEvents eventType)
        {
            AffectedRule = affectedRule;
            EventType = eventType;
        }

        public PublicRule AffectedRule { get; private set; }

        public EWorkstationGroupsEvents EventType { get; private set; }

        public bool IsAddedEvent
        {
            get { return 0 != (EventType & EWorkstationGroupsEvents.RuleAssignedEvents); }
        }

        public bool IsRenamedEvent
        {
            get { return 0 != (EventType & EWorkstationGroupsEvents.RuleRenamedEvents); }
        }

        public bool IsChangedEvent
        {
            get { return 0 != (EventType & EWorkstationGroupsEvents.RuleChangedEvents); }
        }

        public bool IsDeletedEvent
        {
            get { return 0 != (EventType & EWorkstationGroupsEvents.RuleDeletedEvents); }
        }

        public bool IsLockedEvent
        {
            get { return 0 != (EventType & EWorkstationGroupsEvents.RuleLocked); }
        }

        public bool IsUnlockedEvent
        {
            get { return 0 != (EventType & EWorkstationGroupsEvents.RuleUnlocked); }
        }
    }
}
