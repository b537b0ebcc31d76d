using System;
using System.Collections.Generic;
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
    /// node's icon for the reason the filter takes the workstation in.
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
