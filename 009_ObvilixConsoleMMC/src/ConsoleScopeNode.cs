/*
 * Backs an MMC scope node with a server node's core service connection: it resolves and walks
 * group ancestry, searches the node tree for a group, routes actions to loadins and builds help
 * actions. The constructor stores the server node first, then builds help items, creates an
 * actions manager and subscribes to the client's Closed event. When that event fires, the node
 * marks itself disposed, unsubscribes, clears its actions and calls an overridable disconnect
 * hook. From then on, OnAction completes each action at once without running it.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Microsoft.ManagementConsole;
using MMC = Microsoft.ManagementConsole;

using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;

using Obvilix.Console.Common;
using Obvilix.Common.Loadins;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Console.MMC;


namespace Obvilix.Console.MMC
{
    /// <summary>
    /// Obvilix Core Console specific group/server node shared functionality
    /// </summary>
    class ConsoleScopeNode : ConsoleScopeNodeBase, IEnumerable
    {
        #region methods

        #region constructors

        /// <summary>
        /// Same as the full constructor with bHidePlus set to false.
        /// </summary>
        public ConsoleScopeNode(Obvilix.Console.SDK.ConsoleNode nodeType, CoreServerNode serverNode, string moduleName)
            : this(nodeType, serverNode, moduleName, false)
        {
        }

        public ConsoleScopeNode(Obvilix.Console.SDK.ConsoleNode nodeType, CoreServerNode serverNode, string moduleName, bool bHidePlus)
            : base(nodeType, moduleName, bHidePlus)
        {
            // Must be assigned before SetupHelp and the CoreClient uses below, because CoreClient
            // reads m_ServerNode.CoreService.
            m_ServerNode = serverNode;
            SetupHelp();

            ActionsManager = new SelectionActionsPrefab(CoreClient, new SelectionActionsPrefab.GetLoadinImageIndexCallback(SnapIn.GetLoadinImageIndex));
            CoreClient.Closed += new ConnectionChangedDelegate(HandleCoreServiceClosed);
        }

        private void HandleCoreServiceClosed(object sender, EventArgs args)
        {
            // Set first so that any OnAction arriving during or after teardown is completed
            // without touching the closed client.
            m_bDisposed = true;
            // A new delegate with the same target and method matches the one added in the
            // constructor, so this removes that subscription and the handler runs once.
            CoreClient.Closed -= new ConnectionChangedDelegate(HandleCoreServiceClosed);

            UnsubscribeFromActionEvents();
            this.ClearNodeActions();
            // Runs last, after actions are cleared, so subclasses react to the disconnect on a
            // node that is already inert.
            OnCoreServerDisconnected();
        }
        #endregion
        #endregion
        #region read-only properties
        protected Tracing Tracing => m_tracer;
        public CoreServiceClient CoreClient => m_ServerNode.CoreService;
        public CoreServerNode ServerNode => m_ServerNode;

        /// <summary>
        /// Queried from the groups manager on every access with no caching; null when the node has
        /// no group id.
        /// </summary>
        public override GroupInfo GroupInfo
        {
            get
            {
                GroupInfo info = null;
                if (GroupId != null)
                {
                    info = CoreClient.GroupsManager.GetGroupInfo(GroupId);
                }

                return info;
            }
        }

        /// <summary>
        /// True whenever a group id is set, even if a lookup for it would return null.
        /// </summary>
        public override bool HasGroupInfo => GroupId != null;
        #endregion

        private CoreServerNode m_ServerNode;

        public IEnumerator GetEnumerator()
        {
            return new ConsoleScopeNodeEnumerator(this);
        }

        /// <summary>
        /// Set by subclasses; null means the node stands for no group and is never matched by
        /// FindSubgroup.
        /// </summary>
        protected Obvilix.Console.SDK.Groups.GroupId m_groupId;

        public Obvilix.Console.SDK.Groups.GroupId GroupId => m_groupId;

        /// <summary>
        /// Empty by default; subclasses override it to release their own disconnect-related state.
        /// </summary>
        protected virtual void OnCoreServerDisconnected()
        {

        }

        /// <summary>
        /// Find if a group has another group in its ancestry
        /// </summary>
        protected bool IsDescendant(Obvilix.Console.SDK.Groups.GroupId group, Obvilix.Console.SDK.Groups.GroupId parent)
        {
            // Climbs parent links starting at the group's parent, so a group equal to parent is
            // not its own descendant. Example: C under B under A, IsDescendant(C, A): B is not A,
            // move to B, its parent A matches, true.
            bool bIsDescendant = false;

            try
            {
                GroupInfo info = CoreClient.GroupsManager.GetGroupInfo(group);
                // Stops on a match, on a group the manager cannot find, or at a root with no
                // parent.
                while (!bIsDescendant && info != null && info.Parent != null)
                {
                    bIsDescendant = info.Parent.Equals(parent);
                    if (!bIsDescendant)
                    {
                        group = info.Parent;
                        info = CoreClient.GroupsManager.GetGroupInfo(group);
                    }
                }
            }
            catch (Exception e)
            {
                m_tracer.Trace("Error getting group info" + e.Message);
                // Any lookup failure is traced and counted as not a descendant.
                bIsDescendant = false;
            }

            return bIsDescendant;
        }

        /// <summary>
        /// Check if the group is a child of the custom workstations group
        /// </summary>
        protected bool IsUserGroup(Obvilix.Console.SDK.Groups.GroupId group)
        {
            // Membership means being anywhere below this fixed root group.
            Obvilix.Console.SDK.Groups.GroupId userWsRootGroupId = new Obvilix.Console.SDK.Groups.GroupId(ConsoleConstants.CustomWorkstationsGroupId);
            return IsDescendant(group, userWsRootGroupId);
        }

        protected bool IsProductSpecificGroup(Obvilix.Console.SDK.Groups.GroupId group)
        {
            Obvilix.Console.SDK.Groups.GroupId productSpecificGroup = new Obvilix.Console.SDK.Groups.GroupId(ConsoleConstants.ManagedWorkstationsGroupId);
            return IsDescendant(group, productSpecificGroup);
        }
        /// <summary>
        /// Search for a group based on the ID.
        /// </summary>
        protected ConsoleScopeNode FindGroup(Obvilix.Console.SDK.Groups.GroupId target)
        {
            ConsoleScopeNode grpNode = null;

            // Each top-level child of the server node searches its own subtree; the first match
            // stops the loop, and children that are not ConsoleScopeNodes are skipped.
            foreach (object child in ServerNode.Children)
            {
                if (child is ConsoleScopeNode)
                {
                    grpNode = ((ConsoleScopeNode)child).FindSubgroup(target);
                }
                if (grpNode != null)
                {
                    break;
                }
            }
            return grpNode;
        }

        /// <summary>
        /// Recursively search for a particular group in this and nested subnodes!
        /// </summary>
        protected ConsoleScopeNode FindSubgroup(GroupId targetGroupId)
        {
            // A null target returns null at once, so nodes whose m_groupId is null are never
            // returned.
            if (targetGroupId == null)
            {
                return null;
            }
            if (targetGroupId.Equals(m_groupId))
            {
                return this;
            }

            // Depth-first, pre-order: this node is checked before any child, and earlier
            // children's subtrees before later siblings.
            foreach (ScopeNode child in Children)
            {
                ConsoleScopeNode cgrp = child as ConsoleScopeNode;
                if (cgrp != null)
                {
                    ConsoleScopeNode foundGroup = cgrp.FindSubgroup(targetGroupId);
                    if (foundGroup != null)
                    {
                        return foundGroup;
                    }
                }
            }

            return null;
        }

        protected override void OnAction(Microsoft.ManagementConsole.Action action, AsyncStatus status)
        {
            if (m_bDisposed)
            {
                // The status is completed so the console does not wait on an action from a
                // disconnected node.
                status.Complete("", true);
                return;
            }

            // The cast requires every action on this node to carry a CoreConsoleActionTag; any
            // other tag throws here.
            CoreConsoleActionTag tag = (CoreConsoleActionTag)action.Tag;
            if (tag.IsLoadinScopeNodeAction)
            {
                ActionInfo info = tag.ActionInfo;
                // Loadin actions go to the loadin that owns the product id, with this node as
                // context, and skip the base handling.
                CoreClient.LoadinManager.FindLoadin(info.ProductId).HandleProductAction(info, this);
            }
            else
            {
                base.OnAction(action, status);
            }
        }

        protected Microsoft.ManagementConsole.Action GenerateAction(string name)
        {
            // The name serves as both display text and description, with no image (-1).
            return new Microsoft.ManagementConsole.Action(name, name, -1, new CoreConsoleActionTag(name));
        }

        protected override List<Loadin> LoadinInfo
        {
            get
            {
                // Null when there is no server node, because CoreClient would need one.
                if (ServerNode == null)
                    return null;
                return CoreClient.Loadins;
            }
        }

        protected override void SetupHelp()
        {
            // Without a server node no help items are built.
            if (ServerNode == null)
                return;
            string helpTopic;

            // With non-core loadins the list is rebuilt: the core loadin adds an "Obvilix Core"
            // entry and sets HelpTopic, while others add an entry named by product only when they
            // have help contexts and leave HelpTopic alone.
            if (CoreClient.LoadinManager.HasNonCoreLoadins)
            {
                this.ActionsPaneHelpItems.Clear();
                foreach (Loadin loadin in LoadinInfo)
                {
                    if (CoreClient.LoadinManager.IsCoreLoadin(loadin))
                    {
                        helpTopic = loadin.HelpContexts.GetHelpContext(ConsoleNodeType);
                        Microsoft.ManagementConsole.Action helpAction = new Microsoft.ManagementConsole.Action("Obvilix Core", "", -1, new CoreConsoleActionTag(helpTopic, EActionFlags.Help));

                        this.ActionsPaneHelpItems.Add(helpAction);
                        this.HelpTopic = helpTopic;
                    }
                    else
                    {
                        if (loadin.HelpContexts != null)
                        {
                            helpTopic = loadin.HelpContexts.GetHelpContext(ConsoleNodeType);
                            Microsoft.ManagementConsole.Action helpAction = new Microsoft.ManagementConsole.Action(loadin.ProductInfo.DisplayName, "", -1, new CoreConsoleActionTag(helpTopic, EActionFlags.Help));
                            this.ActionsPaneHelpItems.Add(helpAction);
                        }
                    }
                }
            }
            else
            {
                // Only the core loadin is present; unlike the branch above, the list is not
                // cleared before adding.
                helpTopic = CoreClient.LoadinManager.CoreLoadin.HelpContexts.GetHelpContext(ConsoleNodeType);
                Microsoft.ManagementConsole.Action helpAction = new Microsoft.ManagementConsole.Action("Obvilix Core", "", -1, new CoreConsoleActionTag(helpTopic, EActionFlags.Help));
                this.ActionsPaneHelpItems.Add(helpAction);
                this.HelpTopic = helpTopic;
            }

        }
    }
}
