/*
 * Builds a tree of network-neighbourhood scope nodes: one root plus one node per discovered group.
 * Each node's path is joined with slashes under "Network", and that path becomes its GroupId. A
 * refresh clears the node's group data and children, then starts an asynchronous group refresh
 * through NetNeighbourhoodProxy. The callback either shows an error view or installs the returned
 * data and creates child nodes, switching to the snap-in thread when called from another thread.
 * Configuration decides whether each child fetches its own data from the network or is built from
 * the nested data already returned, so one result can fill a whole subtree.
 */
using System;
using System.Text;
using System.Threading;
using Microsoft.ManagementConsole;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;
using Obvilix.Common.Services;
using Obvilix.Console.DataStore;

namespace Obvilix.Console.MMC
{
    internal class NetNeighbourhoodScopeNode : DiscoveredWorkstationsScopeNode
    {
        /// <summary>
        /// Root constructor: m_netGroupData stays null here and is filled in by the first refresh.
        /// The base gets false for group actions, while bEnableGroupAction is kept so that every
        /// child is created with it.
        /// </summary>
        public NetNeighbourhoodScopeNode(CoreServerNode serverNode, bool bEnableGroupAction)
            : base(ConsoleNode.WorkstationGroup, serverNode, "ConsoleUI", true, false /* allow group actions */)
        {
            m_bAmRootNode = true;
            m_bEnableGroupAction = bEnableGroupAction;

            string sDisplayName = ConsoleResourceMgr.GetString("tag_nnn_NetNeighboursNodeName");
            const int icon = 26;

            DisplayName = sDisplayName;
            // A null parent yields the path "Network", which becomes the root's GroupId.
            m_pathOfNetNeighbourhoodNode = GetPathOfNode(null);
            m_groupId = new GroupId(m_pathOfNetNeighbourhoodNode, false);

            SetupIcon(icon, icon);

            this.SetupScopeNode(sDisplayName, null /* ListView type */, StandardVerbs.Refresh, false /* provide delete verb */);

            if (ConsoleConfig.AutoRediscoverNetworkNeighboursOnStartup)
            {
                // Passing a null status starts discovery straight away when the configuration asks
                // for it at startup.
                this.RefreshNodeAndChildren(null);
            }
        }

        /// <summary>
        /// Child constructor: the label comes from netGroupData, so m_netGroupData must be assigned
        /// before GetNodeLabel is called.
        /// </summary>
        public NetNeighbourhoodScopeNode(CoreServerNode serverNode, NetNeighbourhoodGroupData netGroupData, bool bEnableGroupActions, NetNeighbourhoodScopeNode parentNode)
            : base(ConsoleNode.WorkstationGroup, serverNode, "ConsoleUI", true, bEnableGroupActions)
        {
            m_bAmRootNode = false;
            m_netGroupData = netGroupData;

            string sDisplayName = GetNodeLabel();
            m_tracer.Assert((null != sDisplayName) && (sDisplayName.Length > 0), "(null != NodeLabel) && (NodeLabel.Length > 0)");

            // If the assertion does not stop execution, an empty or null label falls back to "?"
            // so the node still has a name.
            if ((null == sDisplayName) || (sDisplayName.Length == 0))
            {
                sDisplayName = "?";
            }

            DisplayName = sDisplayName;
            // DisplayName must already be set, because the path appends it to the parent's path.
            // For example, parent "Network" and name "WORKGROUP" give "Network/WORKGROUP".
            m_pathOfNetNeighbourhoodNode = GetPathOfNode(parentNode);
            m_groupId = new GroupId(m_pathOfNetNeighbourhoodNode, false);

            int icon = 20;

            SetupIcon(icon, icon);

            this.SetupScopeNode(sDisplayName, typeof(DiscoveredWorkstationsListView), StandardVerbs.Refresh, false);

            // Set white card.
            this.Filter = CoreClient.GroupsManager.GetGroupInfo(m_groupId).Filter;
        }

        /// <summary>
        /// Provide a default icon for network groups.
        /// </summary>
        /// <returns></returns>
        public override System.Collections.Generic.Dictionary<FilterMatchReason, int> GetIcons()
        {
            int defaultIcon = 49;

            return new System.Collections.Generic.Dictionary<FilterMatchReason, int>
            {
                {FilterMatchReason.Include, defaultIcon},
                {FilterMatchReason.IncludeExclude, defaultIcon},
                {FilterMatchReason.NoMatch, defaultIcon}
            };
        }

        public void RefreshNodeAndChildren(AsyncStatus status)
        {
            String sTaskDescription = GetNodeLabel() + " " + ConsoleResourceMgr.GetString("tag_nd_refreshing");
            String sTaskSubject = ConsoleResourceMgr.GetString("tag_nd_retrievingNetworkInformation");
            // When BeginScopeNodeRefresh returns false, nothing is cleared or requested. When it
            // returns true, the matching EndScopeNodeRefresh call is made in
            // HandleDiscoveryCompleted.
            if (this.BeginScopeNodeRefresh(status, sTaskDescription, sTaskSubject))
            {
                // Only the root reaches here with no data; it builds its group data from the root
                // network resource the proxy returns.
                if (null == m_netGroupData)
                {
                    Tracing.Trace("Initializing group data for root network discovery node");
                    NetResource rootNetResource = CoreClient.NetNeighbourhoodProxy.GetRootNetResource();
                    m_netGroupData = new NetNeighbourhoodGroupData(rootNetResource);
                }

                // Old group data and child nodes are cleared before the request, so the callback
                // rebuilds the children from scratch instead of adding to stale ones.
                m_netGroupData.EmptyChildren();
                Children.Clear();
                CoreClient.NetNeighbourhoodProxy.BeginGroupRefresh(m_groupId, m_netGroupData.NetResource, new AsyncCallback(this.HandleDiscoveryCompleted), null);
            }
        }

        protected override void RefreshNodeActions()
        {
            if (m_bAmRootNode)
            {
                // The root fills its actions pane directly for its node type and skips the base
                // behaviour used by child nodes.
                ActionsManager.PopulateScopeNodeActionCollection(ActionsPaneItems, this.ConsoleNodeType, null);
                ActionsManager.SubscribeActionInfoEvents(ActionsPaneItems);
            }
            else
            {
                base.RefreshNodeActions();
            }
        }

        protected override void OnRefresh(AsyncStatus status)
        {
            m_tracer.Trace("Entered OnRefresh");
            base.OnRefresh(status);
            // Parents also call this with a null status to make a child refresh itself from the
            // network.
            this.RefreshNodeAndChildren(status);
        }

        private string GetNodeLabel()
        {
            // The root uses the resource name because it may not have group data yet. Child nodes
            // read the label from m_netGroupData.
            if (m_bAmRootNode)
            {
                return ConsoleResourceMgr.GetString("tag_nnn_NetNeighboursNodeName");
            }
            return NetNeighbourhoodGroupData.RemoveLeadingBackslashes(m_netGroupData.DisplayName);
        }


        private void HandleDiscoveryCompleted(IAsyncResult asyncResult)
        {
            NetworkGroupRefreshResult result = CoreClient.NetNeighbourhoodProxy.EndGroupRefresh(asyncResult);
            // A null result means nothing was retrieved. The error title names the node's own
            // DisplayName only for child nodes.
            if (null == result)
            {
                //
                // No data retrieved. Let's create an error view.
                //
                String sErrText = m_bAmRootNode ? ConsoleResourceMgr.GetString("tag_workgroupDiscovery_failureTitle") :
                    String.Format(ConsoleResourceMgr.GetString("tag_workgroupDiscovery_specificGroupFailureTitle"), DisplayName);
                String sReason = String.Format(ConsoleResourceMgr.GetString("tag_workgroupDiscovery_retrieveFailMessage"), ConsoleResourceMgr.GetString("tag_workgroupDiscovery_cannotRetrieve"));
                this.MakeErrorView(sErrText, sReason);
            }
            else
            {
                // The proxy's returned resource replaces the stored one, and the returned data
                // becomes this node's group data and children.
                m_netGroupData.NetResource = result.Resource;
                SetGroupDataAndChildNodes(result.Data, ConsoleConfig.AutoRecursivelyDiscoverNetworkNeighbours);
            }

            // This runs on both the error and success paths, closing the refresh begun in
            // RefreshNodeAndChildren.
            this.EndScopeNodeRefresh(ConsoleResourceMgr.GetString("tag_nd_retrievingFinished"));
        }

        private void DeleteCurrentChildren()
        {
            try
            {
                // Calls from other threads re-invoke the same method on the snap-in thread and
                // return, so children are only changed on that thread.
                if (SnapIn.InvokeRequired) //Are we outside of the main thread?
                {
                    SnapIn.Invoke(new System.Action(DeleteCurrentChildren));
                    return;
                }

                m_netGroupData.EmptyChildren();
                Children.Clear();
            }
            catch (ThreadAbortException)
            {
                m_tracer.Trace("NetNeighbourhoodScopeNode: Handled thread abort exception in delete current children");
            }
            catch (Exception ex)
            {
                m_tracer.Error("Got exception in DeleteCurrentChildren()", ex);
                throw;
            }
        }

        private void SetGroupDataAndChildNodes(NetNeighbourhoodGroupData newGroupData, bool bRediscoverChildren)
        {
            // Null data leaves the existing group data and children unchanged.
            if (null == newGroupData)
            {
                return;
            }

            try
            {
                if (SnapIn.InvokeRequired) //Are we outside of the main thread?
                {
                    // Re-runs with the same arguments on the snap-in thread; the else branch does
                    // the real work.
                    SnapIn.Invoke(new System.Action<NetNeighbourhoodGroupData, bool>(SetGroupDataAndChildNodes), new object[] { newGroupData, bRediscoverChildren });
                }
                else
                {
                    // The node's data and its Children collection are replaced under the shared
                    // refresh lock.
                    lock (m_refreshableScopeNodeSynchObj)
                    {
                        m_netGroupData = newGroupData;

                        foreach (SerializedGroupData currSGD in m_netGroupData.Groups)
                        {
                            m_tracer.Assert(currSGD.DisplayName != null && currSGD.DisplayName.Length > 0,
                                          "(null != currSGD.DisplayName) && (currSGD.DisplayName.Length > 0)");
                            // Groups with a missing or empty display name are skipped, so they
                            // produce no child node.
                            if (currSGD.DisplayName != null && currSGD.DisplayName.Length > 0)
                            {
                                m_tracer.Assert(currSGD is NetNeighbourhoodGroupData, "SetGroupDataAndChildNodes");
                                NetNeighbourhoodGroupData currNetGroupData = currSGD as NetNeighbourhoodGroupData;
                                // Passing this as the parent makes the child's path extend this
                                // node's path.
                                NetNeighbourhoodScopeNode currChildNode = new NetNeighbourhoodScopeNode(ServerNode, currNetGroupData, m_bEnableGroupAction, this);
                                Children.Add(currChildNode);

                                // When rediscovery is on, each child clears its data and queries
                                // the network itself. Otherwise the child is built from the nested
                                // group data already in hand, which recursively creates
                                // grandchildren down the whole returned tree without further
                                // requests.
                                if (bRediscoverChildren)
                                {
                                    currChildNode.OnRefresh(null);
                                }
                                else
                                {
                                    currChildNode.SetGroupDataAndChildNodes(currNetGroupData, bRediscoverChildren);
                                }
                            }
                        }
                    }
                }
            }
            catch (ThreadAbortException)
            {
                m_tracer.Trace("NetNeighbourhoodNode.SetGroupDataAndChildNodes: aborting thread");
            }
            catch (Exception ex)
            {
                m_tracer.Error("Got exception in SetGroupDataAndChildNodes()", ex);
                throw;
            }
        }

        private string GetPathOfNode(NetNeighbourhoodScopeNode parentNetNeighbourhoodNode)
        {
            if (null == parentNetNeighbourhoodNode)
            {
                return "Network";
            }

            return parentNetNeighbourhoodNode.m_pathOfNetNeighbourhoodNode + "/" + DisplayName;
        }

        /// <summary>
        /// Decides root-specific behaviour in labels, actions and error text.
        /// </summary>
        bool m_bAmRootNode;
        /// <summary>
        /// Passed unchanged to every child node this node creates.
        /// </summary>
        bool m_bEnableGroupAction;
        /// <summary>
        /// Null on the root until its first refresh; each child receives its own data from the
        /// parent's groups.
        /// </summary>
        NetNeighbourhoodGroupData m_netGroupData;
        /// <summary>
        /// Used to build this node's GroupId and as the prefix of its children's paths.
        /// </summary>
        String m_pathOfNetNeighbourhoodNode;
    }
}
