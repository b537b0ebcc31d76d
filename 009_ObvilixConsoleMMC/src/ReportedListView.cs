/*
 * List view of reported workstations. A refresh asks the workstation manager for all reported
 * workstation ids, and a deletion event removes the deleted workstations from the result pane. The
 * action and initialization overrides only forward to the base class.
 */
using System;
using System.Collections.Generic;
using Microsoft.ManagementConsole;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;
using Obvilix.Console.SDK.Datastore;

namespace Obvilix.Console.MMC
{
    internal class ReportedListView : GroupActionWorkstationsListView
    {
        public ReportedListView()
        {
        }

        protected override void OnLksDeletion(object sender, ChangeEventArgs arg)
        {
            OnUpdateResultPaneWithDeletions(arg.DeletedWks);
        }

        #region Template method handlers

        protected override List<WorkstationId> LvGetWorkstationsToRefresh()
        {
            // The cast requires CoreClient.WorkstationManager to be a DataStore.WksManagement; any
            // other implementation throws InvalidCastException here.
            return ((DataStore.WksManagement)CoreClient.WorkstationManager).GetAllReportedWorkstations();
        }

        #region Actions Handling

        protected override void LvAddActions()
        {
            base.LvAddActions();
        }

        protected override void OnAction(Microsoft.ManagementConsole.Action action, AsyncStatus status)
        {
            base.OnAction(action, status);
        }

        #endregion Actions Handling

        protected override void OnInitialize(AsyncStatus status)
        {
            base.OnInitialize(status);
        }


        #endregion Template method handlers
    }
}
