/*
 * Adds a tree node under a core server that groups other nodes and offers an action to add a
 * sub-organization, but only to users who hold the agent-configuration privilege.
 * RefreshNodeActions rebuilds the actions pane from scratch each time. OnAction sends the
 * add-sub-organization tag to a dialog and passes every other action to the base class. As a
 * dynamic status and scope template, the node fills the SelectionData it is given from the
 * server's default status item table. When the node is the discovered-descendants subtype, it also
 * rebuilds the server's status-item-to-subnode map, keeping only entries that point at this node's
 * NetworkNeighbourhoodParentNode.
 */
using System;
using System.Data;
using Microsoft.ManagementConsole;

using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.DataStore;
using Forms = System.Windows.Forms;

namespace Obvilix.Console.MMC
{
    // for debug messages
    using Trace = Obvilix.Common.Trace;

    internal class ConsoleOrgScopeNode : ConsoleScopeNodeBase, IDynamicStatusTemplate, IDynamicScopeTemplate, IImplementsRefreshView
    {
        /// <summary>
        /// Left empty so that clearing happens only as the first step of RefreshNodeActions, which
        /// calls the base implementation directly.
        /// </summary>
        protected override void ClearNodeActions()
        {
            // do nothing.. take care of things inside RefreshNodeActions()
        }

        protected override void RefreshNodeActions()
        {
            // Calls the base clear rather than the overridden no-op, so earlier actions are
            // removed before the privilege check adds them again.
            base.ClearNodeActions();

            // The privilege is checked on every refresh, so the add-sub-organization action
            // follows the user's current rights.
            if (CoreServerNode.CoreService.DoesCurrentUserHaveCorePrivilege(ObvilixCoreConstants.ConfigAgent))
            {
                ActionsPaneItems.SafeAdd(new Microsoft.ManagementConsole.Action(ConsoleResourceMgr.GetString("tag_csn_AddSubOrgActionName"),
                                                ConsoleResourceMgr.GetString("tag_csn_AddSubOrgActionDescription"), -1,
                                                new CoreConsoleActionTag(ObvilixCoreConstants.AddSubOrg, EActionFlags.ConsoleAction)));
            }


            // The base actions are refreshed after this node's own action has been added.
            base.RefreshNodeActions();
        }

        protected override void OnAction(Microsoft.ManagementConsole.Action action, AsyncStatus status)
        {
            // Only console-flagged CoreConsoleActionTag actions are handled here; other tags, and
            // core tags that are not console actions, go to the base handler.
            if (action.Tag is CoreConsoleActionTag)
            {
                CoreConsoleActionTag actionTag = (CoreConsoleActionTag)action.Tag;
                if (actionTag.IsConsoleAction)
                {
                    switch (actionTag.String)
                    {
                        case (ObvilixCoreConstants.AddSubOrg):
                            AddSubOrganization();
                            break;
                    }

                    // Returns for every console action, including one whose string matches no
                    // case, so such an action never reaches the base handler.
                    return;
                }
            }

            base.OnAction(action, status);
        }

        private void AddSubOrganization()
        {
            // A discovered-descendants node that is not yet initialized runs Initialize and then
            // IntializeInDatabase before the dialog receives it.
            if ((this is ConsoleOrgScopeNodeWithDiscoveredDescendants) && (!this.Initialized))
            {
                this.Initialize();
                this.IntializeInDatabase();
            }

            ManageRootNodeDlg manageOrgDialog = new ManageRootNodeDlg(CoreServerNode.CoreService.WorkstationManager, this);
            Forms.DialogResult result = SnapIn.ShowDialog(manageOrgDialog);
        }

        /// <summary>
        /// Stores the server node. It supplies the core service, the workstation manager and the
        /// LastViewRefreshArgs read by the template methods.
        /// </summary>
        public ConsoleOrgScopeNode(String partName, ConsoleNode scopeType, CoreServerNode serverNode)
            : base(scopeType, partName)
        {
            CoreServerNode = serverNode;
        }

        /// <summary>
        /// Chains to the three-argument constructor, then sets the normal and selected icon
        /// indexes.
        /// </summary>
        public ConsoleOrgScopeNode(String partName, ConsoleNode scopeType, CoreServerNode serverNode, int imageIndex, int selectedImageIndex)
            : this(partName, scopeType, serverNode)
        {
            ImageIndex = imageIndex;
            SelectedImageIndex = selectedImageIndex;
        }


        #region IDynamicStatusTemplate Members

        /// <summary>
        /// Replaces SelectionData with the given object, then, under its lock, rewrites the status
        /// item names from the workstation manager's default display table.
        /// </summary>
        public void SetupStatusMenuItems(SelectionData selectionData)
        {
            SelectionData = selectionData;
            PopulateRelations();

            lock (SelectionData)
            {
                StatusItemRelationDictionary r = null;
                // Copies the server's current map into r and gives the server a new empty map; the
                // loop below copies back only the entries that point at this node's parent.
                // Example: if the old map holds A to this parent and B to another node, only A
                // returns, and only if A is still in the default table.
                if (this is ConsoleOrgScopeNodeWithDiscoveredDescendants)
                {
                    r =
                        new StatusItemRelationDictionary(
                            CoreServerNode.LastViewRefreshArgs.StatusItemToSubNodeDictionary);
                    CoreServerNode.LastViewRefreshArgs.StatusItemToSubNodeDictionary =
                        new StatusItemRelationDictionary();
                }

                SelectionData.StatusItemNames.Clear();
                // The table stored here and the table walked by the loop come from two separate
                // GetDefaultStatusItemDisplayTable calls.
                SelectionData.StatusItemDisplayTable = CoreServerNode.CoreService.WorkstationManager.GetDefaultStatusItemDisplayTable();
                foreach (StatusItem statusItem in CoreServerNode.CoreService.WorkstationManager.GetDefaultStatusItemDisplayTable().Values)
                {
                    // The machine name item is skipped, so it never appears among the status item
                    // names.
                    if (statusItem.Name.Equals(ObvilixCoreConstants.MachineNameCaption))
                    {
                        continue;
                    }

                    ProductId pid = statusItem.ProductId;

                    // Items of the core product are added with a null product id; items of other
                    // products keep their own id.
                    if (ObvilixCoreConstants.CoreLoadinProductId.Equals(pid))
                    {
                        pid = null;
                    }

                    SelectionData.StatusItemNames.Add(statusItem.Name, pid);

                    if (this is ConsoleOrgScopeNodeWithDiscoveredDescendants)
                    {
                        // The null and empty checks, and then ContainsKey, guard the r[statusItem]
                        // lookups, so items missing from the old map are skipped.
                        if ((r != null)
                            && (r.Count > 0)
                            && r.ContainsKey(statusItem)
                            &&
                            r[statusItem].Equals(
                                ((ConsoleOrgScopeNodeWithDiscoveredDescendants)this).NetworkNeighbourhoodParentNode))
                        {
                            CoreServerNode.LastViewRefreshArgs.StatusItemToSubNodeDictionary.Add(statusItem, r[statusItem]);
                        }
                    }
                }
            }
        }

        #endregion

        #region IDynamicScopeTemplate Members

        /// <summary>
        /// Clears the scope namespaces under the lock, so this template adds no sub-scope entries.
        /// </summary>
        public void SetupSubScopeMenuItems(SelectionData subScopeSelectionData)
        {
            SelectionData = subScopeSelectionData;
            PopulateRelations();

            lock (SelectionData)
            {
                SelectionData.ScopeNamespaces.Clear();
            }
        }

        #endregion

        #region IImplementsRefreshView Members

        /// <summary>
        /// Each element is cast to BlankStatusItem by the foreach, so an element of any other type
        /// throws InvalidCastException.
        /// </summary>
        public void TryRemoveStatusFromView()
        {
            foreach (BlankStatusItem statusItem in StatusItems)
            {
                statusItem.RemoveFromView();
            }
        }

        /// <summary>
        /// Same pattern for scope children, each cast to BlankScopeNode before RemoveFromView.
        /// </summary>
        public void TryRemoveScopeFromView()
        {
            foreach (BlankScopeNode scopeItem in ScopeChildren)
            {
                scopeItem.RemoveFromView();
            }
        }

        #endregion
    }
}
