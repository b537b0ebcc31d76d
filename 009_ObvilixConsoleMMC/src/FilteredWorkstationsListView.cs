using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.ManagementConsole;
using Obvilix.Console.Common;
using Obvilix.Console.DataStore;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.SDK.Groups;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// The workstations that the filter of a FilteredWorkstationsScopeNode takes in. The list is
    /// loaded whenever the view is shown and again when the node's filter changes or the data
    /// store reports new status; deleted workstations leave it at once. Each row's icon is the
    /// node's icon for the reason the filter takes the workstation in. Selected workstations can
    /// be copied, to be pasted onto a group or a task; in a custom group that the user may change
    /// they can also be cut (to be moved to another group) or removed from the group.
    /// </summary>
    internal class FilteredWorkstationsListView : GroupActionWorkstationsListView
    {
        private FilteredWorkstationsScopeNode FilteredNode
        {
            get { return (FilteredWorkstationsScopeNode)ScopeNode; }
        }

        /// <summary>
        /// The filter that decides the rows.
        /// </summary>
        protected virtual WorkstationFilter CurrentFilter
        {
            get { return FilteredNode.Filter; }
        }

        /// <summary>
        /// A custom group (not the managed workstations or a product's group) that the user may
        /// change.
        /// </summary>
        private bool IsChangeableGroup
        {
            get
            {
                UserGroupNode group = ScopeNode as UserGroupNode;
                return null != group && group.HasModifyPermission();
            }
        }

        protected override void OnInitialize(AsyncStatus status)
        {
            base.OnInitialize(status);
            FilteredNode.FilterChanged += OnFilterChanged;
            m_dataStoreAccessEx.SubscribeToLksNotifications(m_LksUpdateDelegate, EnterpiseNotification.WorkstationLiveStatus);
            m_dataStoreAccessEx.SubscribeToLksNotifications(m_LksDeleteDelegate, EnterpiseNotification.WorkstationsDeleted);
        }

        protected override void OnShutdown(SyncStatus status)
        {
            FilteredNode.FilterChanged -= OnFilterChanged;
            base.OnShutdown(status);
        }

        protected override void OnShow()
        {
            Refresh();
            base.OnShow();
        }

        protected override List<WorkstationId> LvGetWorkstationsToRefresh()
        {
            m_dataStoreAccessEx.Filter = CurrentFilter;
            return m_dataStoreAccessEx.GetAllWorkstations();
        }

        protected override void OnLksDeletion(object sender, ChangeEventArgs arg)
        {
            OnUpdateResultPaneWithDeletions(arg.DeletedWks);
        }

        protected override void LvSetSelectionStandardVerbs(bool bManaged)
        {
            base.LvSetSelectionStandardVerbs(bManaged);
            SelectionData.EnabledStandardVerbs |= IsChangeableGroup ? StandardVerbs.Copy | StandardVerbs.Cut : StandardVerbs.Copy;
        }

        protected override void LvAddRemoveFromGroupAction()
        {
            if (IsChangeableGroup)
            {
                SelectionData.ActionsPaneItems.Add(new Microsoft.ManagementConsole.Action(ConsoleResourceMgr.GetString("tag_wlv_ActionRemoveFromGroupDisplayName"),
                    ConsoleResourceMgr.GetString("tag_wlv_ActionRemoveFromGroupDescription"), 7, new CoreConsoleActionTag("RemoveFromGroup", EActionFlags.ConsoleAction)));
            }
        }

        /// <summary>
        /// Takes the selected workstations out of the custom group, under the group's lock; a
        /// group locked elsewhere is left as it is.
        /// </summary>
        protected override void RemoveWksFromGroup()
        {
            GroupId group = FilteredNode.GroupId;
            LockId key = CoreClient.GroupsManager.Lock(group);
            if (key != null)
            {
                try
                {
                    GroupInfo info = CoreClient.GroupsManager.GetGroupInfo(group);
                    info.Filter.RemoveWorkstations(SelectedNodes.OfType<Node>().Select(node => (WorkstationId)node.Tag));
                    CoreClient.GroupsManager.SetGroupInfo(key, group, info);
                }
                finally
                {
                    CoreClient.GroupsManager.Unlock(key, group);
                }
            }
        }

        protected override int GetResultNodeIconFromStatus(WorkstationStatus workstationStatus)
        {
            int icon;
            FilterMatchReason reason = CurrentFilter.GetMatchReason(workstationStatus);
            return FilteredNode.GetIcons().TryGetValue(reason, out icon) ? icon : base.GetResultNodeIconFromStatus(workstationStatus);
        }

        private void OnFilterChanged(object sender, FilterChangedEventArgs e)
        {
            if (SnapIn.InvokeRequired)
            {
                SnapIn.BeginInvoke(new RefreshDelegate(Refresh));
            }
            else
            {
                Refresh();
            }
        }
    }

    /// <summary>
    /// The workstations found in a network group: the rows follow the filter that the group holds
    /// on the server now, which each discovery of the group renews.
    /// </summary>
    internal class DiscoveredWorkstationsListView : FilteredWorkstationsListView
    {
        protected override WorkstationFilter CurrentFilter
        {
            get
            {
                GroupInfo info = CoreClient.GroupsManager.GetGroupInfo(((ConsoleScopeNode)ScopeNode).GroupId);
                return null == info ? base.CurrentFilter : info.Filter;
            }
        }
    }
}
