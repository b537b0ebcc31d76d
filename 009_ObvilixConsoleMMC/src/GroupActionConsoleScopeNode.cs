using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using System.Diagnostics;
using Microsoft.ManagementConsole;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using Obvilix.Console.SDK.Groups;
using Obvilix.Console.SDK.Datastore;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// Represents a console scope node that supports group action commands
    /// </summary>
    internal abstract class GroupActionConsoleScopeNode : RefreshableScopeNode
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GroupActionConsoleScopeNode"/> class.
        /// </summary>
        /// <param name="nodeType">Type of the node.</param>
        /// <param name="serverNode">The server node.</param>
        /// <param name="moduleName">Name of the module.</param>
        /// <param name="bHidePlus">if set to <c>true</c> [b hide plus].</param>
        /// <param name="bEnableGroupActions">if set to <c>true</c> [b enable group actions].</param>
        public GroupActionConsoleScopeNode(ConsoleNode nodeType, CoreServerNode serverNode, String moduleName, bool bHidePlus, bool bEnableGroupActions)
            : base(nodeType, serverNode, moduleName, bHidePlus)
        {
            m_EnableGroupActions = bEnableGroupActions;

            // Orders actions by product group, then node type; group actions are added after the
            // node's own actions.
            var loadins = serverNode.CoreService.Loadins;

            GroupActions = new ActionGroup(ConsoleResourceMgr.GetString("tag_gacsn_GroupActionsSubMenuDisplayName"),
                                           ConsoleResourceMgr.GetString("tag_gacsn_GroupActionsSubMenuDisplayName"), 1);
        }

        /// <summary>
        /// Add the specifed Group.
        /// </summary>
        /// <param name="child">Child group node.</param>
        public void AddChild(GroupActionConsoleScopeNode child)
        {
            // Inserts before the first child whose name sorts ordinally after the new one. This
            // keeps an already sorted list sorted. For example, adding "B" to "A","C" gives index
            // 1. Equal names go after existing ones, and "b" sorts after "Z".
            int i = 0;
            foreach (ScopeNode nd in Children)
            {
                if ((string.Compare(nd.DisplayName, child.DisplayName, StringComparison.Ordinal) > 0))
                {
                    break;
                }

                ++i;
            }

            Children.Insert(i, child);
        }

        /// <summary>
        /// For Modify privilege.
        /// </summary>
        /// <returns>true: Modify privilege is enabled.</returns>
        public virtual bool HasModifyPermission()
        {
            // Both conditions are required: the logged-in service account must be active and must
            // hold the canModifyGroup privilege.
            string userName = this.CoreClient.MembershipManagerProxy.GetLoggedInServiceUserName();
            return this.CoreClient.MembershipManagerProxy.IsActive(userName) && this.CoreClient.DoesCurrentUserHaveCorePrivilege("canModifyGroup");
        }

        /// <summary>
        /// Refreshes the node actions.
        /// </summary>
        protected override void RefreshNodeActions()
        {
            // Subscribed on every refresh and unsubscribed in ClearNodeActions.
            // OnMembershipChanged always clears before refreshing, which keeps subscriptions
            // paired.
            CoreClient.GroupsManager.SubscribeGroupEvents(EWorkstationGroupsEvents.GroupMembershipModified, OnMembershipChanged);
            StatusDataResult rs = null;

            VisibleActionFlags flags = VisibleActionFlags.None;
            // Group contents are only queried when group actions are enabled. Otherwise rs stays
            // null and flags stay None.
            if (m_EnableGroupActions)
            {
                rs = GetGroupContents();
                flags = GetGroupActionFlags(rs);
            }

            if (ConsoleNodeType == ConsoleNode.ProductGroup && GroupId.isGuid)
            {
                ActionsManager.PopulateScopeNodeActionCollection(this.ActionsPaneItems, ConsoleNodeType, null, GroupId, rs, flags);
            }
            else if (ConsoleNodeType != ConsoleNode.SecurityPolicyActionStatus)
            {
                //Security Policy Action status actions are populated seperately.
                ActionsManager.PopulateScopeNodeActionCollection(this.ActionsPaneItems, ConsoleNodeType, null, GroupId);
            }
            
            ActionsManager.SubscribeActionInfoEvents(this.ActionsPaneItems);

            if (m_EnableGroupActions)
            {
                // Job management and security policy action status nodes get the group actions
                // directly in the pane instead of in the submenu.
                if ((ConsoleNodeType != ConsoleNode.JobManagement) && (ConsoleNodeType != ConsoleNode.SecurityPolicyActionStatus))
                {
                    // The separator is added only after existing items, so the pane never starts
                    // with a separator.
                    if ( 0 < this.ActionsPaneItems.Count )
                        this.ActionsPaneItems.Add(new ActionSeparator());
                    ActionsPaneItemCollectionExtension.SafeAdd(this.ActionsPaneItems, GroupActions);
                    this.ActionsPaneItems.Add(new ActionSeparator());

                    RefreshGroupActions(rs, flags, GroupActions.Items, this.ActionsPaneItems);
                }
                else
                {
                    RefreshGroupActions(rs, flags, this.ActionsPaneItems);
                }
            }
        }

        /// <summary>
        /// Clears the node actions.
        /// </summary>
        protected override void ClearNodeActions()
        {
            this.CoreClient.GroupsManager.UnsubscribeGroupEvents(OnMembershipChanged);
            base.ClearNodeActions();
        }

        /// <summary>
        /// Gets the group action flags.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns></returns>
        protected virtual VisibleActionFlags GetGroupActionFlags(StatusDataResult data)
        {
            // GroupActions is always set. data must be non-null.
            VisibleActionFlags flags = VisibleActionFlags.GroupActions;
            if (data.DataTable != null && data.DataTable.Rows.Count > 0)
            {
                // Rows with a null status version or a last core event of 1302 enable
                // UnmanagedActions. Every other row enables ManagedActions. A mixed group enables
                // both.
                DataRow[] cm10rows = data.DataTable.Select("NOT (tblB6267655_C0DE_4057_B801_F9FF8612A9C9_Status_Version Is NULL OR tblB6267655_C0DE_4057_B801_F9FF8612A9C9_Status_LastCoreEvent=1302)");
                flags |= (cm10rows.Length > 0) ? VisibleActionFlags.ManagedActions : 0;

                DataRow[] cm9rows = data.DataTable.Select("tblB6267655_C0DE_4057_B801_F9FF8612A9C9_Status_Version Is NULL OR tblB6267655_C0DE_4057_B801_F9FF8612A9C9_Status_LastCoreEvent=1302");
                flags |= (cm9rows.Length > 0) ? VisibleActionFlags.UnmanagedActions : 0;

            }
            else
            {
                // An empty group, or one with no table, enables both sets.
                flags |= VisibleActionFlags.ManagedActions | VisibleActionFlags.UnmanagedActions;
            }

            return flags;
        }

        /// <summary>
        /// Gets the group contents.
        /// </summary>
        /// <returns></returns>
        protected virtual StatusDataResult GetGroupContents()
        {
            using (DataStoreAccessHelper dsHelper = this.CoreClient.CreateDataStoreAccessHelper(false))
            {
                GroupContents groupContents = this.CoreClient.GroupsManager.GetGroupContents(GroupId);
                if (groupContents == null)
                {
                    // A group with no contents still yields a status result, built from an empty
                    // list.
                    return dsHelper.GetStatusData(new List<WorkstationId>());
                }

                return dsHelper.GetStatusData(groupContents.Workstations);
            }
        }

        /// <summary>
        /// Gets a value indicating whether group actions are enabled
        /// </summary>
        /// <value><c>true</c> if group actions are enabled; otherwise, <c>false</c>.</value>
        protected bool GroupActionEnabled { get { return m_EnableGroupActions; } }

        /// <summary>
        /// Performs the node specific action. It has to be overriden by the derived classes only if they support action on the node itself.
        /// </summary>
        /// <param name="action">Action to be performed.</param>
        /// <param name="status">Status object.</param>
        protected override void OnAction(Microsoft.ManagementConsole.Action action, AsyncStatus status)
        {
            // Tag must be a CoreConsoleActionTag, or the cast throws. Help and loadin scope node
            // actions go only to the base class. String actions are dropped. Everything else goes
            // to both the base class and OnGroupAction.
            var tag = (CoreConsoleActionTag)action.Tag;

            if (tag.IsHelpAction)
            {
                base.OnAction(action, status);
            }
            else if (tag.IsString)
            {
                //Ignore string actions.
                return;
            }
            else if (tag.IsLoadinScopeNodeAction)
            {
                base.OnAction(action, status);
            }
            else
            {
                ProcessAction(action, status);
            }
        }

        /// <summary>
        /// Occurs when a group action is performed.
        /// </summary>
        /// <param name="action">Action</param>
        /// <param name="status">Status object.</param>
        protected abstract void OnGroupAction(Microsoft.ManagementConsole.Action action, Microsoft.ManagementConsole.AsyncStatus status);

        /// <summary>
        /// Gets the group actions.
        /// </summary>
        private ActionGroup GroupActions { get; set; }

        /// <summary>
        /// Refreshes the group actions.
        /// </summary>
        /// <param name="rs">Selection</param>
        /// <param name="flags">Visible action flags.</param>
        /// <param name="actionsPaneItems">Actions pane item collection.</param>
        /// <param name="parentActionsPaneItems">Parent actions pane item collection.</param>
        private void RefreshGroupActions(StatusDataResult rs, VisibleActionFlags flags,
            ActionsPaneItemCollection actionsPaneItems = null, ActionsPaneItemCollection parentActionsPaneItems = null)
        {
            ProductId productId = null;
            // A product id is passed only for product group nodes whose id is a GUID.
            if (this.ConsoleNodeType == ConsoleNode.ProductGroup && GroupId.isGuid) 
            {
                productId = new ProductId(GroupId.guid);
            }
            // With no target collection given, actions go into the group actions submenu.
            ActionsManager.PopulateSelectionActionCollection(actionsPaneItems != null
                ? actionsPaneItems : this.GroupActions.Items, flags, rs, productId, parentActionsPaneItems);
        }

        /// <summary>
        /// Processes the action.
        /// </summary>
        /// <param name="action">Action to be performed.</param>
        /// <param name="status">Status object.</param>
        private void ProcessAction(Microsoft.ManagementConsole.Action action, Microsoft.ManagementConsole.AsyncStatus status)
        {
            // Module actions are only specific to module nodes, 
            // and should be handled by module scope node
            //
            base.OnAction(action, status);

            // Module actions are not valid on any workstation node.
            // Call the derived class' listener, which will handle
            // any interesting (to the derived class) actions.
            OnGroupAction(action, status);
        }
        /// <summary>
        /// Override this function to inform user on attempts to edit read-only group
        /// </summary>
        protected virtual void OnReadOnlyChanged()
        {
            // The suffix is appended rather than rebuilt. Clearing the flag restores the name from
            // GroupInfo.Name, and the ReadOnly setter only calls this on a real change, so the
            // suffix is added once per transition.
            if (ReadOnly)
            {
                this.DisplayName += ConsoleResourceMgr.GetString("tag_ugn_Readonly");
            }
            else
            {
                this.DisplayName = this.GroupInfo.Name;
            }
        }


        /// <summary>
        /// Show Group InUse Message.
        /// </summary>
        private void ShowGroupInUse()
        {
            string message = String.Format(ConsoleResourceMgr.GetString("tag_ugn_GroupInUseMessage"), this.GroupInfo.Name);
            // The message box is shown from a thread-pool thread, so the caller returns without
            // waiting for the user to dismiss it.
            ThreadPool.QueueUserWorkItem(DisplayGroupEditFailedMessageDelegate, message);
        }


        /// <summary>
        /// Show Permission Denied Message.
        /// </summary>
        protected void ShowPermissionDenied()
        {
            string message = ConsoleResourceMgr.GetString("tag_csn_PermissionDenied");
            ThreadPool.QueueUserWorkItem(DisplayGroupEditFailedMessageDelegate, message);
        }

        /// <summary>
        /// Displays the group edit failed message delegate.
        /// </summary>
        /// <param name="message">The message.</param>
        private void DisplayGroupEditFailedMessageDelegate(object message)
        {
            string msgTitle = ConsoleResourceMgr.GetString("tag_ugn_GroupEditErrorMsgTitle");
            SnapIn.ShowMessageBox(message.ToString(), msgTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Called when an item is dropped onto the group header
        /// </summary>
        /// <param name="verb">Verb for dropped item</param>
        /// <param name="sourceId">Source group</param>
        /// <param name="workstations">Workstations dragged and dropped</param>
        protected void OnPasteHandler(DragAndDropVerb verb, GroupId sourceId, IEnumerable<WorkstationId> workstations)
        {
            if (verb == DragAndDropVerb.Move)
            {
                // The found node must be a GroupActionConsoleScopeNode, or the cast throws. Any
                // verb other than Move is handled as a copy.
                GroupActionConsoleScopeNode source = (GroupActionConsoleScopeNode)

                FindGroup(sourceId);
                if (false == HasModifyPermission())
                {
                    ShowPermissionDenied();
                }
                else
                {
                    OnMoveHandler(source, workstations);
                }
            }
            else
            {
                if (false == HasModifyPermission())
                {
                    ShowPermissionDenied();
                }
                else
                {
                    OnCopyHandler(workstations);
                }
            }
        }

        /// <summary>
        /// Process the copy handler.
        /// </summary>
        /// <param name="workstations">Workstation list.</param>
        private void OnCopyHandler(IEnumerable<WorkstationId> workstations)
        {
            LockId key = null;

            try
            {
                key = this.CoreClient.GroupsManager.Lock(GroupId);
                Paste(key, workstations);
            }
            finally
            {
                this.CoreClient.GroupsManager.Unlock(key, GroupId);
            }
        }

        /// <summary>
        /// Process the move hanlder.
        /// </summary>
        /// <param name="source">Source group.</param>
        /// <param name="workstations">Workstation list.</param>
        private void OnMoveHandler(GroupActionConsoleScopeNode source, IEnumerable<WorkstationId> workstations)
        {
            // Lock order is target, then source. If the target lock fails nothing is held. If the
            // source lock fails, the target lock is released in the finally block.
            LockId targetGroupLockId = null;
            LockId sourceGroupLockId = null;

            try
            {
                targetGroupLockId = this.CoreClient.GroupsManager.Lock(GroupId);

                if (targetGroupLockId == null)
                {
                    ShowGroupInUse();
                    return;
                }

                sourceGroupLockId = this.CoreClient.GroupsManager.Lock(source.GroupId);

                if (sourceGroupLockId == null)
                {
                    source.ShowGroupInUse();
                    return;
                }


                // The paste happens before the cut. If removing from the source fails, the paste
                // is undone, so the workstations stay only in the source group.
                if (Paste(targetGroupLockId, workstations))
                {
                    if (false == source.Cut(sourceGroupLockId, workstations))
                    {
                        Cut(targetGroupLockId, workstations);
                    }
                }
            }
            finally
            {
                // Only locks actually taken are released, in reverse order of acquisition.
                if (sourceGroupLockId != null)
                {
                    this.CoreClient.GroupsManager.Unlock(sourceGroupLockId, source.GroupId);
                }
                if (targetGroupLockId != null)
                {
                    this.CoreClient.GroupsManager.Unlock(targetGroupLockId, GroupId);
                }
            }
        }

        /// <summary>
        /// Cut the specified workstations.
        /// </summary>
        /// <param name="key">Group key.</param>
        /// <param name="workstations">Workstation list.</param>
        /// <returns>true: cut was successful.</returns>
        private bool Cut(LockId key, IEnumerable<WorkstationId> workstations)
        {
            bool bRes = false;

            // A null key means the group lock was not obtained; the user is told the group is in
            // use and false is returned.
            if (key == null)
            {
                ShowGroupInUse();
            }
            else
            {
                // GroupInfo reads the group from the server anew on each use, so the filter is
                // changed on one copy and that copy is saved.
                GroupInfo groupInfo = this.GroupInfo;
                groupInfo.Filter.RemoveWorkstations(workstations);
                bRes = this.CoreClient.GroupsManager.SetGroupInfo(key, GroupId, groupInfo);

                if (false == bRes)
                {
                    this.GroupInfo.Filter.AddWorkstations(workstations);
                }
            }

            return bRes;
        }

        /// <summary>
        /// Paste the specifief workstations.
        /// </summary>
        /// <param name="key">Group key.</param>
        /// <param name="workstations">Workstation list.</param>
        /// <returns>true: paste was successful.</returns>
        private bool Paste(LockId key, IEnumerable<WorkstationId> workstations)
        {
            bool bRes = false;

            if (key == null)
            {
                ShowGroupInUse();
            }
            else
            {
                // Mirrors Cut: the filter is changed on one copy of the group and that copy saved.
                GroupInfo groupInfo = this.GroupInfo;
                groupInfo.Filter.AddWorkstations(workstations);
                bRes = this.CoreClient.GroupsManager.SetGroupInfo(key, GroupId, groupInfo);

                if (false == bRes)
                {
                    this.GroupInfo.Filter.RemoveWorkstations(workstations);
                }
            }

            return bRes;
        }

        /// <summary>
        /// Called when group membership is modified
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="args">Event arguments</param>
        private void OnMembershipChanged(object sender, GroupEventArgs args)
        {
            // Only membership changes for this group rebuild its actions.
            if (args.AffectedGroup == GroupId)
            {
                ClearNodeActions();
                RefreshNodeActions();
            }
        }

        /// <summary>
        /// Indicates whether the node is in Read-Only state
        /// </summary>
        private bool m_ReadOnly;

        /// <summary>
        /// Indicates whether the node is in Read-Only state
        /// </summary>
        public bool ReadOnly
        {
            get { return m_ReadOnly; }
            set
            {
                if (m_ReadOnly != value)
                {
                    m_ReadOnly = value;
                    OnReadOnlyChanged();
                }
            }
        }

        #region Fields and Properties

        /// <summary>
        /// Holds the value indicating whether group actions are enabled.
        /// </summary>
        private bool m_EnableGroupActions;

        #endregion
    }
}
