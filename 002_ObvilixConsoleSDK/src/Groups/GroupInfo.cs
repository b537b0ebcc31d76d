using System;
using System.Collections.Generic;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK.Groups
{
    /// <summary>
    /// A workstation group: its id, its place in the group tree, its name and the filter that
    /// decides its workstations, and how the console shows it. A load-in's groups carry the
    /// load-in's image tags and the privilege that allows dropping workstations on them.
    /// </summary>
    [Serializable]
    public class GroupInfo
    {
        public GroupInfo(GroupId id, string name, WorkstationFilter filter)
        {
            Id = id;
            Name = name;
            Filter = filter;
            Visible = true;
            FilterMatchIcons = new Dictionary<FilterMatchReason, string>();
            VisibleStatusItems = new List<StatusItemId>();
        }

        public GroupId Id { get; private set; }

        /// <summary>The group above this one; null for a top group.</summary>
        public GroupId Parent { get; set; }

        public string Name { get; set; }

        public WorkstationFilter Filter { get; set; }

        /// <summary>Hidden groups get no node in the console.</summary>
        public bool Visible { get; set; }

        public string GroupIconTag { get; set; }

        public string WorkstationIconTag { get; set; }

        /// <summary>The load-in's image tag of each match reason.</summary>
        public Dictionary<FilterMatchReason, string> FilterMatchIcons { get; set; }

        /// <summary>The privilege needed to drop workstations on the group; none allows no one.</summary>
        public Privilege DragAndDropPrivilege { get; set; }

        /// <summary>The status columns the group's view shows; all when empty.</summary>
        public List<StatusItemId> VisibleStatusItems { get; set; }
    }

    /// <summary>
    /// The workstations a group holds now.
    /// </summary>
    [Serializable]
    public class GroupContents
    {
        public GroupContents(GroupId groupId, List<WorkstationId> workstations)
        {
            GroupId = groupId;
            Workstations = workstations;
        }

        public GroupId GroupId { get; private set; }

        public List<WorkstationId> Workstations { get; private set; }
    }
}
