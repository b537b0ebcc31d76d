using System;
using System.Collections.Generic;
using Obvilix.Console.Common;
using Obvilix.Console.DataStore;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.SDK.Groups;
using Microsoft.ManagementConsole;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// Workstation list view that, on a GroupActionConsoleScopeNode, also tracks the management
    /// state of the workstations shown.
    /// </summary>
    internal abstract class GroupActionWorkstationsListView : WorkstationsListView
    {
        public GroupActionWorkstationsListView()
            : base()
        {
            m_tracer.Trace("GroupActionWorkstationsListView() ctor");
        }
        protected override void OnInitialize(AsyncStatus status)
        {
            m_tracer.Trace("Entered GroupActionWorkstationListView.OnInitialize()");

            base.OnInitialize(status);

            m_tracer.Trace("Leaving GroupActionWorkstationListView.OnInitialize()");
        }

        /// <summary>
        /// Returns null when the scope node is not a GroupActionConsoleScopeNode.
        /// </summary>
        private GroupId GetGroupIdFromScopeTag()
        {
            GroupId groupId = null;
            try
            {
                if (ScopeNode is GroupActionConsoleScopeNode)
                {
                    groupId = (ScopeNode as GroupActionConsoleScopeNode).GroupId;
                }
            }
            catch (InvalidCastException)
            {
                m_tracer.Trace("GetGroupIdFromScopeTag: Scope node '" + ScopeNode.DisplayName + "' appears not to be a GroupActionWorkstation scope node.");
            }
            return groupId;
        }

        /// <summary>
        /// Refresh the list of workstations in the listview under the following conditions:
        /// 1) User right clicks the list of workstations and selects the View->Refresh option or
        /// 2) User navigates away from the listview and returns, causing the listview to redraw and
        /// reload all workstations for the currently selected node.
        /// </summary>
        protected override void OnShow()
        {
            try
            {
                // Workstations are reloaded before the management state is scanned from
                // m_cachedWksAgtState. Exceptions are logged and rethrown so they still propagate.
                base.OnShow();
                GetAllWorkstations();
                if (ScopeNode is GroupActionConsoleScopeNode)
                {
                    GetManagementStateForGroupActions(m_cachedWksAgtState);
                }
            }
            catch (Exception e)
            {
                m_tracer.Error("Got exception in GroupActionWorkstationsListView.OnShow()", e);
                throw;
            }
        }

        protected override void OnHide()
        {
            try
            {
                base.OnHide();
            }
            catch (Exception e)
            {
                m_tracer.Error("Got exception in GroupActionWorkstationsListView.OnHide()", e);
                throw;
            }
        }

        /// <summary>
        /// Management status is requested for every workstation shown before the base refresh. Each
        /// result node's Tag must be a WorkstationId.
        /// </summary>
        protected override void Refresh()
        {
            if (ScopeNode is GroupActionConsoleScopeNode)
            {
                List<WorkstationId> workstationIds = new List<WorkstationId>();

                for (int i = 0; i < ResultNodes.Count; i++)
                {
                    workstationIds.Add((WorkstationId)(ResultNodes[i].Tag));
                }
                m_wksManagementHelper.GetSelectionManagementStatus(workstationIds);
            }
            base.Refresh();
        }

        /// <summary>
        /// This function scans the agent state of all workstations to find the management state 
        /// of the entire list.
        /// </summary>
        protected ManagementState GetManagementStateForGroupActions(Dictionary<WorkstationId, AgentState> wksAgentStates)
        {
            // Flags are OR-ed over all workstations starting from IsUnmanaged, so null or empty
            // input returns IsUnmanaged.
            AgentState agentState = AgentState.IsUnmanaged;		// Initialize wks agent state to unmanaged
            if (wksAgentStates == null)
            {
                return (ManagementState)agentState;
            }
            // The loop stops once IsCore and any ManagedMask bit are both set, so flags of later
            // workstations may be left out.
            foreach (var wksAgentState in wksAgentStates)
            {
                // A disabled agent also adds UnManaged to the combined flags.
                if ((wksAgentState.Value & AgentState.IsAgentDisabled) != 0)
                {
                    agentState |= AgentState.UnManaged;
                }
                agentState |= wksAgentState.Value;
                // Speed optimization.  No need to continue if ManagedCore and one of the others are on
                if ((((int)agentState) & ((int)AgentState.IsCore)) != 0 && (((int)agentState) & ((int)AgentState.ManagedMask)) != 0)
                    break;
            }

            return (ManagementState)agentState;
        }
    }
}
