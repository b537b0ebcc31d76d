using System;

using Microsoft.ManagementConsole;

using Obvilix.Console.Common;
using Obvilix.Console.SDK;

using Obvilix.Console.SDK.Groups;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// This is a scope node representing the organization subtree
    /// This is derived from ConsoleScopeNode. In its constructor, the SelectedImageIndex and the
    /// ImageIndex properties are initialized with appropriate images.
    /// </summary>
    internal class ConsoleOrgScopeNode : ConsoleScopeNode
    {
        /// <summary>
        /// Subscribes to seven group events. OnCoreServerDisconnected removes the same seven
        /// handlers.
        /// </summary>
        public ConsoleOrgScopeNode(string nodeName, ConsoleNode nodeType, CoreServerNode serverNode, int imageIndex, int selectedImageIndex)
            : base(nodeType, serverNode, "ConsoleUI")
        {
            DisplayName = nodeName;
            ImageIndex = imageIndex;
            SelectedImageIndex = selectedImageIndex;
            CoreClient.GroupsManager.SubscribeGroupEvents(EWorkstationGroupsEvents.GROUP_ADDED, this.OnGroupAddedEvent);
            CoreClient.GroupsManager.SubscribeGroupEvents(EWorkstationGroupsEvents.GROUP_CHANGED, this.OnGroupChangedEvent);
            CoreClient.GroupsManager.SubscribeGroupEvents(EWorkstationGroupsEvents.GROUP_DELETED, this.OnGroupDeletedEvent);
            CoreClient.GroupsManager.SubscribeGroupEvents(EWorkstationGroupsEvents.GROUP_LOCKED, this.OnGroupLockedEvent);
            CoreClient.GroupsManager.SubscribeGroupEvents(EWorkstationGroupsEvents.GROUP_UNLOCKED, this.OnGroupUnlockedEvent);
            CoreClient.GroupsManager.SubscribeGroupEvents(EWorkstationGroupsEvents.GROUP_RENAMED, this.OnGroupRenamedEvent);
            CoreClient.GroupsManager.SubscribeGroupEvents(EWorkstationGroupsEvents.GROUP_VISIBILITY_CHANGED, this.OnGroupVisibilityChangedEvent);
        }

        /// <summary>
        /// Handlers are removed before the base disconnect runs, so no group event reaches this
        /// node after that.
        /// </summary>
        protected override void OnCoreServerDisconnected()
        {
            CoreClient.GroupsManager.UnsubscribeGroupEvents(this.OnGroupAddedEvent);
            CoreClient.GroupsManager.UnsubscribeGroupEvents(this.OnGroupChangedEvent);
            CoreClient.GroupsManager.UnsubscribeGroupEvents(this.OnGroupDeletedEvent);
            CoreClient.GroupsManager.UnsubscribeGroupEvents(this.OnGroupLockedEvent);
            CoreClient.GroupsManager.UnsubscribeGroupEvents(this.OnGroupUnlockedEvent);
            CoreClient.GroupsManager.UnsubscribeGroupEvents(this.OnGroupRenamedEvent);
            CoreClient.GroupsManager.UnsubscribeGroupEvents(this.OnGroupVisibilityChangedEvent);
            base.OnCoreServerDisconnected();
        }

        /// <summary>
        /// This function handles the event when a GroupsManager detects that an already existing group
        /// has been modified in terms of its name.
        /// </summary>
        /// <param name="sender">Reference to the object which raised this event handler</param>
        /// <param name="args">Rename group event arguments</param>
        private void OnGroupRenamedEvent(object sender, GroupEventArgs args)
        {
            GroupId groupId = args.AffectedGroup;
            ConsoleScopeNode consoleScopeNode = FindSubgroup(groupId);
            GroupInfo groupInfo = this.CoreClient.GroupsManager.GetGroupInfo(groupId);
            if (consoleScopeNode != null && groupInfo != null)
            {
                consoleScopeNode.DisplayName = groupInfo.Name;
            }
        }

        /// <summary>
        /// This function shows or hides a group node according to the visibility of the group
        /// </summary>
        /// <param name="sender">Reference to the object which raised this event handler</param>
        /// <param name="args">Group visibility changed event arguments</param>
        private void OnGroupVisibilityChangedEvent(object sender, GroupEventArgs args)
        {
            GroupId groupId = args.AffectedGroup;
            ConsoleScopeNode consoleScopeNode = FindSubgroup(groupId);
            GroupInfo groupInfo = this.CoreClient.GroupsManager.GetGroupInfo(groupId);
            if (null == groupInfo)
            {
                m_tracer.Error("Cannot find group info for group: " + groupId);
                return;
            }
            // A group that became visible with no node goes through the added handler, which also
            // applies its group-type filter. A group that became hidden has its node detached from
            // its parent. Any other combination changes nothing.
            if (groupInfo.Visible && consoleScopeNode == null)
            {
                this.OnGroupAddedEvent(sender, args);
                return;
            }
            if (groupInfo.Visible == false && consoleScopeNode != null)
            {
                consoleScopeNode.Parent.Children.Remove(consoleScopeNode);
                return;
            }
        }

        /// <summary>
        /// This function handles the group changed event which is raised when new settings are discovered for 
        /// an already existing group. The filter of the group node is updated accordingly.
        /// </summary>
        /// <param name="sender">Reference to the object which raised this event handler</param>
        /// <param name="args">Group changed event arguments</param>
        private void OnGroupChangedEvent(object sender, GroupEventArgs args)
        {
            GroupId group = args.AffectedGroup;
            ConsoleScopeNode consoleScopeNode = FindSubgroup(group);
            GroupInfo groupInfo = this.CoreClient.GroupsManager.GetGroupInfo(group);
            // Missing group info is logged and the event ignored.
            if (null == groupInfo)
            {
                m_tracer.Error("Cannot find group info for group: " + group);
                return;
            }

            if (consoleScopeNode != null)
            {
                // Only filtered workstation nodes carry a filter; other node types are left as
                // they are.
                if (consoleScopeNode is FilteredWorkstationsScopeNode)
                {
                    ((FilteredWorkstationsScopeNode)consoleScopeNode).Filter = groupInfo.Filter;
                }
            }
        }

        /// <summary>
        /// This function sets the ReadOnly setting on the group node
        /// if the group has been locked.
        /// </summary>
        /// <param name="sender">Reference to the object which raised this event handler</param>
        /// <param name="args">Group locked event arguments</param>
        private void OnGroupLockedEvent(object sender, GroupEventArgs args)
        {
            GroupId group = args.AffectedGroup;
            ConsoleScopeNode consoleScopeNode = FindSubgroup(group);
            // The type test is false for null, so a group without a node is ignored.
            if (consoleScopeNode is GroupActionConsoleScopeNode)
                ((GroupActionConsoleScopeNode)consoleScopeNode).ReadOnly = true;
        }

        /// <summary>
        /// This function clears the ReadOnly setting on the group node
        /// if the group in question has been unlocked.
        /// </summary>
        /// <param name="sender">Reference to the object which raised this event handler</param>
        /// <param name="args">Group unlocked event arguments</param>
        private void OnGroupUnlockedEvent(object sender, GroupEventArgs args)
        {
            GroupId group = args.AffectedGroup;
            ConsoleScopeNode consoleScopeNode = FindSubgroup(group);
            if (consoleScopeNode is GroupActionConsoleScopeNode)
                ((GroupActionConsoleScopeNode)consoleScopeNode).ReadOnly = false;
        }

        /// <summary>
        /// This function handles the group delete event.
        /// </summary>
        /// <param name="sender">Reference to the object which raised this event handler</param>
        /// <param name="args">Group deleted event arguments</param>
        private void OnGroupDeletedEvent(object sender, GroupEventArgs args)
        {
            GroupId group = args.AffectedGroup;
            ConsoleScopeNode consoleScopeNode = FindSubgroup(group);
            // The trace is written even when no node exists. Only filtered workstation nodes are
            // removed.
            m_tracer.Trace("Deleting group node: " + group);
            if (consoleScopeNode is FilteredWorkstationsScopeNode)
            {
                ((FilteredWorkstationsScopeNode)consoleScopeNode).RemoveThisNode();
                return;
            }

        }

        /// <summary>
        /// This function handles the group added event. It adds the group to the correct area
        /// in the organization subtree.
        /// </summary>
        /// <param name="sender">Reference to the object which raised this event handler</param>
        /// <param name="args">Group added event arguments</param>
        private void OnGroupAddedEvent(object sender, GroupEventArgs args)
        {
            GroupId group = args.AffectedGroup;
            ConsoleScopeNode consoleScopeNode = this.FindSubgroup(group);

            // Only product-specific and user groups become nodes; all other groups are skipped.
            if (!IsProductSpecificGroup(group) && !IsUserGroup(group))
            {
                m_tracer.Trace("Ignoring group:" + group + " because it is not a custom or productspecific group");
                return;
            }
            // An existing node is never duplicated; the event is only traced.
            if (null == consoleScopeNode)
            {
                GroupInfo groupInfo = this.CoreClient.GroupsManager.GetGroupInfo(group);
                // Hidden groups get no node here. The visibility handler adds them once they
                // become visible.
                if (null != groupInfo && groupInfo.Visible == true)
                {
                    // A group with no parent goes directly under this node.
                    ConsoleScopeNode parentNode = this;
                    if (groupInfo.Parent != null)
                    {
                        parentNode = FindSubgroup(groupInfo.Parent);
                    }
                    // The node type follows the parent's type. A parent of any other type gets no
                    // new node, and the method returns without adding one.
                    if (parentNode is UserGroupNode)
                    {
                        UserGroupNode ugn = null;
                        ugn = new UserGroupNode(this.ServerNode, (UserGroupNode)parentNode, groupInfo.Name, group);
                        ugn.Filter = groupInfo.Filter;
                        consoleScopeNode = ugn;
                        ((UserGroupNode)parentNode).AddChild(ugn);
                    }
                    else if (parentNode is ProductSpecificScopeNode)
                    {
                        ProductGroupScopeNode pgsn = null;
                        pgsn = new ProductGroupScopeNode(groupInfo, new ProductId(parentNode.GroupId.ToString()), this.ServerNode, ((ProductSpecificScopeNode)parentNode));
                        pgsn.Filter = groupInfo.Filter;
                        consoleScopeNode = pgsn;
                        ((ProductSpecificScopeNode)parentNode).AddChild(pgsn);
                    }
                    else if (parentNode is ProductGroupScopeNode)
                    {
                        ProductGroupScopeNode pgsn = null;
                        // Only the first 38 characters of the parent's group id become the product
                        // id. A shorter id string makes Substring throw.
                        pgsn = new ProductGroupScopeNode(groupInfo, new ProductId(parentNode.GroupId.ToString().Substring(0, 38)), this.ServerNode, (ProductGroupScopeNode)parentNode);
                        pgsn.Filter = groupInfo.Filter;
                        consoleScopeNode = pgsn;
                        ((ProductGroupScopeNode)parentNode).AddChild(pgsn);
                    }
                    if (consoleScopeNode is GroupActionConsoleScopeNode)
                    {
                        GroupActionConsoleScopeNode groupNode = (GroupActionConsoleScopeNode)consoleScopeNode;
                        // Read-only is taken from the current lock state, because lock events
                        // raised before this node existed had nothing to update.
                        groupNode.ReadOnly = this.CoreClient.GroupsManager.IsLocked(groupNode.GroupId);
                    }
                    return;
                }
            }
            else
            {
                m_tracer.Trace("Cannot add a group that already exists: " + group);
            }
        }
    }
}
