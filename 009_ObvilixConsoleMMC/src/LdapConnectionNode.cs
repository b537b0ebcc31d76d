/*
 * Shows an LDAP connection and its nested groups as a tree of MMC scope nodes, and each node's
 * result view lists the workstations in that group. The root node has no parent and stands for the
 * connection; each child is built from LdapGroupData returned by the server. Expanding or
 * refreshing runs an asynchronous chain: StartRefreshing clears Children and calls
 * BeginGetChildren, HandleGetChildrenComplete adds child nodes on the snap-in thread and then
 * calls BeginGetContents, and HandleGetContentsComplete turns the returned workstations into an id
 * clause that becomes the node's filter. Edit and delete first take a server-side lock on the
 * group and release it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;

using Microsoft.ManagementConsole;

using Obvilix.Common.Groups;
using Obvilix.Common.Services;

using Obvilix.Console.Common;
using Obvilix.Console.DataStore;
using Obvilix.Console.MMC;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.SDK.Groups;

using Action = Microsoft.ManagementConsole.Action;
using System.Threading;
using System.IO;
using System.Linq.Expressions;

namespace Obvilix.Console.MMC
{
    internal class LdapConnectionNode : DiscoveredWorkstationsScopeNode
    {
        /// <summary>
        /// Group data for this node; UpdateConnectionInfo replaces it with the edited copy when the
        /// dialog returns OK.
        /// </summary>
        public LdapGroupData m_LdapGroupData;

        public bool IsRefeshing { get { return m_bAmRefreshing; } }

        /// <summary>
        /// True only for the root connection node, which was built without a parent; this decides
        /// the name, icon, path prefix, verbs, actions and refresh behaviour.
        /// </summary>
        private bool m_bServer;
        /// <summary>
        /// Holds the workstation ids that make up this node's filter; HandleGetContentsComplete
        /// rebuilds it and UpdateFilter swaps ids in it under m_lockObj.
        /// </summary>
        private DiscoveredWorkstationsClause m_WorkstationClause;
        private LdapConnectionNode m_parentLDAPNode;
        /// <summary>
        /// Slash-separated path from the connection down to this group; it is used to build
        /// m_groupId and forms the prefix of each child's path.
        /// </summary>
        private string m_pathOfLDAPNode;

        // Labels
        private string m_sUpdateLDAPConn = ConsoleResourceMgr.GetString("tag_ldap_UpdateConnInfo");

        public LdapConnectionNode(
            CoreServerNode serverNode,
            LdapGroupData groupData
        )
            : this(serverNode, groupData, null)
        {
        }

        public LdapConnectionNode(
            CoreServerNode serverNode,
            LdapGroupData groupData,
            LdapConnectionNode parentLDAPNode
        )
            : base(ConsoleNode.LdapConnectionNode, serverNode, ConsoleConstants.ConsoleUI, true, true)
        {
            // The fields are set in this order because GetPathOfLdapNode reads m_bServer and
            // DisplayName, and GroupId is built from the path it returns.
            m_LdapGroupData = groupData;

            m_bServer = (parentLDAPNode == null);

            m_parentLDAPNode = parentLDAPNode;

            m_WorkstationClause = new DiscoveredWorkstationsClause();

            // The root node takes its name from the connection and a child from its group's
            // display name; root and child nodes also get different icons.
            string name = (m_bServer ? m_LdapGroupData.Connection.GetNodeName() : m_LdapGroupData.DisplayName);
            int iconId = (m_bServer ? 22 : 29);

            StandardVerbs standardVerbs = StandardVerbs.None;

            if (m_bServer)
            {
                // Only the root node starts with Refresh; RefreshNodeActions later turns Refresh
                // on for child nodes that contain managed workstations.
                standardVerbs |= StandardVerbs.Refresh;
            }
            else
            {
                standardVerbs &= ~(StandardVerbs.Delete | StandardVerbs.Refresh); // turn off delete and refresh
            }

            // DisplayName must be set before GetPathOfLdapNode runs, because it becomes the last
            // segment of the path.
            DisplayName = name;

            m_pathOfLDAPNode = GetPathOfLdapNode(m_parentLDAPNode);

            m_groupId = new SDK.Groups.GroupId(m_pathOfLDAPNode, false);

            SetupIcon(iconId, iconId);
            SetupScopeNode(name, typeof(FilteredWorkstationsListView), standardVerbs, true);

            // An empty ScopeNode gives a node that can have children a child entry before it is
            // expanded; StartRefreshing clears Children and loads the real child nodes.
            if (m_LdapGroupData.HasChildren || m_bServer)
            {
                Children.Add(new ScopeNode());
            }
        }

        /// <summary>
        /// Turns the server's serialized workstations into DiscoveredWorkstation objects with name,
        /// domain and network address. The domain depends only on this node's connection, so every
        /// workstation in one call gets the same domain.
        /// </summary>
        private List<DiscoveredWorkstation> GetWorkstationsList(IEnumerable<SerializedWorkstationData> input)
        {
            List<DiscoveredWorkstation> discoveredWorkstations = new List<DiscoveredWorkstation>();

            foreach (SerializedWorkstationData data in input)
            {
                string sDisplayName = data.m_sName;

                string sDomain = m_LdapGroupData.Connection.m_sLdapDomain;

                // v9.06.08, defect fix, 647012. LDAP group was using the dns of ldap server as domain which is wrong when running internal MMC.
                // retrieve domain from targetOU
                string sTargetOU = m_LdapGroupData.Connection.m_sTargetOU;
                m_tracer.Trace(string.Format("In LdapConnectionNode::GetWorkstationsList, Domain: {0}, TargetOU: {1}.", sDomain, sTargetOU));
                // When no LDAP domain is set, the domain is taken from the DC= components of the
                // target OU. For example, "OU=PCs,DC=corp,DC=example,DC=com" is cut at the first
                // "DC=" to "DC=corp,DC=example,DC=com", "DC=" is removed to give
                // "corp,example,com", and the commas become dots, giving "corp.example.com".
                if (string.IsNullOrEmpty(sDomain) && !string.IsNullOrEmpty(sTargetOU))
                {
                    int index = sTargetOU.IndexOf("DC=");
                    if (index >= 0)
                    {
                        string sDomainPartName = sTargetOU.Substring(index);
                        if (!string.IsNullOrEmpty(sDomainPartName))
                        {
                            string sDomainName = sDomainPartName.Replace("DC=", "");
                            // If removing "DC=" leaves an empty string, sDomain stays empty.
                            if (!string.IsNullOrEmpty(sDomainName))
                            {
                                sDomain = sDomainName.Replace(',', '.');
                            }
                            m_tracer.Trace(string.Format("In LdapConnectionNode::GetWorkstationsList, After retrieve from targetOU, Domain: {0}, TargetOU: {1}.", sDomain, sTargetOU));
                        }
                    }
                }

                string sNetworkAddress = data.m_sNetworkAddress;

                DiscoveredWorkstation dws = new DiscoveredWorkstation(sDisplayName, sDomain, sNetworkAddress);

                discoveredWorkstations.Add(dws);
            }

            return discoveredWorkstations;
        }

        public override Dictionary<FilterMatchReason, int> GetIcons()
        {
            // All three match reasons map to the same icon index.
            return new Dictionary<FilterMatchReason, int>() {
                {FilterMatchReason.Workstation, 49}, 
                {FilterMatchReason.DomainOrWorkgroup, 49},
                {FilterMatchReason.Subnet, 49}
            };
        }

        /// <summary>
        /// Only starts the base scope-node refresh display, with "&lt;name&gt; refreshing" as the
        /// status text and a default text for retrieving network information; it does not itself
        /// request anything from the LDAP proxy.
        /// </summary>
        public void ClearFilterAndAddWorkstationsToThisNode()
        {
            string sParamString = DisplayName + " " + ConsoleResourceMgr.GetString("tag_nd_refreshing");
            string sDefaultString = ConsoleResourceMgr.GetString("tag_nd_retrievingNetworkInformation");

            BeginScopeNodeRefresh(null, sParamString, sDefaultString);
        }

        /// <summary>
        /// First step of the refresh chain. Clearing Children removes the placeholder entry and any
        /// earlier child nodes, and the request's callback loads the child groups and then this
        /// node's contents.
        /// </summary>
        public void StartRefreshing()
        {
            Children.Clear();
            CoreClient.LdapGroupsProxy.BeginGetChildren(m_LdapGroupData, HandleGetChildrenComplete, null);

            string sParamString = DisplayName + " " + ConsoleResourceMgr.GetString("tag_nd_refreshing");
            string sDefaultString = ConsoleResourceMgr.GetString("tag_nd_retrievingNetworkInformation");

            BeginScopeNodeRefresh(null, sParamString, sDefaultString); // make a wild guess that even though this view will inevitably get regenerated it will show that we are refreshing
        }

        /// <summary>
        /// Ends the refresh display on the snap-in thread, re-invoking itself there when it is
        /// called from another thread.
        /// </summary>
        public void StopRefreshingImmediately()
        {
            if (SnapIn.InvokeRequired)
            {
                SnapIn.Invoke(new System.Action(this.StopRefreshingImmediately));

                return;
            }

            EndScopeNodeRefresh(string.Empty);
        }

        /// <summary>
        /// Applies a map of workstation id replacements to this node and every descendant LDAP
        /// node. For each pair, each "to" id is removed from the clause, and the "from" id is added
        /// only if at least one of them was present. For example, clause {A, B} with the pair X
        /// -&gt; [B, C] becomes {A, X}; with X -&gt; [C] it stays {A, B}.
        /// </summary>
        public void UpdateFilter(Dictionary<WorkstationId, List<WorkstationId>> switchData)
        {
            lock (m_lockObj)
            {
                foreach (KeyValuePair<WorkstationId, List<WorkstationId>> switchPair in switchData)
                {
                    WorkstationId idFrom = switchPair.Key;
                    List<WorkstationId> toWorkstationIds = switchPair.Value;

                    bool bWasPresent = false;

                    if (toWorkstationIds != null)
                    {
                        foreach (WorkstationId idTo in toWorkstationIds)
                        {
                            if (m_WorkstationClause.Workstations.Remove(idTo))
                            {
                                bWasPresent = true;
                            }
                        }
                    }

                    // Note: idFrom may be null!
                    if (idFrom != null && bWasPresent)
                    {
                        m_WorkstationClause.Workstations.Add(idFrom);
                    }
                }

                // Recursion reaches every LdapConnectionNode below this one; other kinds of child
                // node are skipped.
                foreach (ScopeNode node in Children)
                {
                    LdapConnectionNode ldapNode = node as LdapConnectionNode;

                    if (ldapNode != null)
                    {
                        ldapNode.UpdateFilter(switchData);
                    }
                }
            }

            // The event is published after the lock is released; each child node also publishes
            // its own event from its own call.
            PublishFilterChangedEvent(new FilterChangedEventArgs(FilterChangeType.Addition));
        }

        /// <summary>
        /// Last step of the refresh chain, run as the BeginGetContents callback. It switches the
        /// result view to the workstation list, rebuilds the filter from the returned workstations,
        /// tells listeners the filter changed, and ends the refresh display.
        /// </summary>
        private void HandleGetContentsComplete(IAsyncResult asyncResult)
        {
            try
            {
                // The list view is set up before the results are read, so a CoreLdapException
                // thrown by EndGetContents can still replace it with the error view.
                MakeListView();

                IEnumerable<SerializedWorkstationData> input = CoreClient.LdapGroupsProxy.EndGetContents(asyncResult);

                List<DiscoveredWorkstation> workstationEc = GetWorkstationsList(input);

                // Without a GroupsManager no filter can be built, so the refresh display is ended
                // and the node keeps its earlier filter.
                if (CoreClient.GroupsManager == null)
                {
                    EndScopeNodeRefresh(string.Empty);
                    return;
                }

                // The old ids are cleared, the clause is put into a new rule and filter, and the
                // ids for the returned workstations are added after that.
                m_WorkstationClause.Workstations.Clear();
                WorkstationFilter filter = CoreClient.GroupsManager.Factory.CreateFilter();
                Rule rule = CoreClient.GroupsManager.Factory.CreateRule();
                rule.Add(m_WorkstationClause);
                filter.AddRule(rule);
                m_filter = filter;
                foreach (DiscoveredWorkstation workstation in workstationEc)
                {
                    // GetOrCreateWorkstationId turns each discovered workstation into an id, so
                    // workstations that are not in the store yet still get an id in the clause.
                    WorkstationId workstationId = CoreClient.WorkstationManager.GetOrCreateWorkstationId(workstation);
                    m_WorkstationClause.Workstations.Add(workstationId);
                }

                // just in case of race conditions...
                Thread.Sleep(ConsoleConfig.MinimumTimeBetweenDatabaseNotificationsMS);

                PublishFilterChangedEvent(new FilterChangedEventArgs(FilterChangeType.Addition));
                EndScopeNodeRefresh(string.Empty);

                if (!m_bServer)
                {
                    EnabledStandardVerbs &= ~StandardVerbs.Refresh;  // disable LEAF refresh

                    // Only workstations that are reported and not discovered have their online
                    // status updated here.
                    List<WorkstationId> listManagedWorkstations = GetLdapsManagedWks();

                    if (listManagedWorkstations != null && listManagedWorkstations.Count > 0)
                    {
                        using (DataStoreAccess dataStore = CoreClient.CreateDataStore(false))  // no need to filter here
                        {
                            UpdateWksOnlineStatus(dataStore, listManagedWorkstations);
                        }
                    }
                }
            }
            catch (ThreadAbortException)
            {
                m_tracer.Trace("Caught thread abort exception while populating LdapConnection node");
            }
            catch (CoreLdapException ex)
            {
                MakeErrorView(ex);
            }
            catch (Exception e)
            {
                m_tracer.Error("Unhandled exception in LdapNode.ClearFilterAndAddWorkstationsToThisNode.", e);
            }
        }

        /// <summary>
        /// Locks the group on the server, lets the user edit it in LdapGroupsDlg, and restarts the
        /// refresh chain with the edited data when the dialog returns OK. A null lock means another
        /// user is editing the group, so an in-use message is shown instead. Any exception is
        /// traced and reported in a message box, and the finally block calls Unlock on every exit
        /// path.
        /// </summary>
        private void UpdateConnectionInfo(LdapConnectionInfo connInfo)  // ##C9
        {
            LockId lockId = null;

            try
            {
                lockId = CoreClient.LdapGroupsProxy.Lock(m_LdapGroupData.Id);

                if (lockId != null)
                {
                    using (LdapGroupsDlg dlg = new LdapGroupsDlg(CoreClient, m_LdapGroupData, lockId))
                    {
                        if (CoreClient.ShowDialog(dlg) == DialogResult.OK)
                        {
                            m_LdapGroupData = dlg.GroupData;
                            StartRefreshing();
                        }
                    }
                }
                else
                {
                    string message = string.Format(ConsoleResourceMgr.GetString("tag_ugn_EditGroupInUse"), DisplayName);
                    string title = ConsoleResourceMgr.GetString("tag_ugn_EditGroupInUseTitle");

                    SnapIn.ShowMessageBox(message, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

            }
            catch (Exception ex)
            {
                m_tracer.Trace("Exception handled while editing ldap group", ex);

                string message = string.Format(ConsoleResourceMgr.GetString("tag_ldap_EditGroupFailed"), DisplayName);
                string title = ConsoleResourceMgr.GetString("tag_ugn_EditGroupInUseTitle");

                SnapIn.ShowMessageBox(message, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                CoreClient.LdapGroupsProxy.Unlock(lockId, m_LdapGroupData.Id);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread queued by OnDelete. It asks for confirmation with No as the
        /// default button and deletes only when the user chooses Yes.
        /// </summary>
        private void DeleteNodeTreadProc()
        {
            string message = string.Format(ConsoleResourceMgr.GetString("tag_ugn_DeleteGroupQuery"), DisplayName);
            string title = ConsoleResourceMgr.GetString("tag_ugn_DeleteGroupQueryTitle");

            if (SnapIn.ShowMessageBox(message, title, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
            {
                DeleteThisNode();
            }
        }

        /// <summary>
        /// Builds the node's path: the root is "LDAP/&lt;name&gt;" and each child adds
        /// "/&lt;name&gt;" to its parent's path. For example, root "dc01" with child "Sales" gives
        /// "LDAP/dc01/Sales". A non-root node without a parent throws ArgumentNullException.
        /// </summary>
        private string GetPathOfLdapNode(LdapConnectionNode parentLDAPNode)
        {
            string pathOfLDAP = null;
            if (m_bServer)
                pathOfLDAP = "LDAP/" + DisplayName;
            else
            {
                if (parentLDAPNode == null)
                {
                    throw new ArgumentNullException("For non-server LdapConnectionScopeNodes, parentNode cannot be null");
                }
                pathOfLDAP = parentLDAPNode.m_pathOfLDAPNode + "/" + DisplayName;
            }

            return pathOfLDAP;
        }

        /// <summary>
        /// Returns the ids under the node's current filter that are reported and not discovered. It
        /// returns null, not an empty list, when the filter matches no workstations, so callers
        /// check for both.
        /// </summary>
        private List<WorkstationId> GetLdapsManagedWks()   
        {
            List<WorkstationId> listManagedWorkstations = null;

            using (FilteredDataStoreAccess dataStore = CoreClient.CreateFilteredDataStore())
            {
                WorkstationManager wksManagementHelper = CoreClient.WorkstationManager;
                dataStore.Filter = Filter;
                List<WorkstationId> wksIdList = dataStore.GetAllWorkstations();

                if (wksIdList != null && wksIdList.Count > 0)
                {
                    listManagedWorkstations = wksIdList.Cast<WorkstationId>()
                        .Where(wksId => wksManagementHelper.IsReportedWks(wksId) && !wksManagementHelper.IsDiscoveredWks(wksId))
                        .ToList<WorkstationId>();
                }
            }

            return listManagedWorkstations;
        }

        /// <summary>
        /// For the root node, the edit action and the Delete verb are offered only to users with
        /// the canManageLdap privilege. For child nodes, Refresh is enabled only while the node has
        /// at least one managed workstation. The base method runs last, after the verbs have been
        /// set.
        /// </summary>
        protected override void RefreshNodeActions()
        {
            if (m_bServer)
            {
                if (CoreClient.DoesCurrentUserHaveCorePrivilege("canManageLdap"))
                {
                    ActionsPaneItems.Add(GenerateAction(m_sUpdateLDAPConn));
                    EnabledStandardVerbs |= StandardVerbs.Delete;
                }
                else
                {
                    EnabledStandardVerbs &= ~StandardVerbs.Delete;
                }
            }
            else
            {
                List<WorkstationId> listManagedWorkstations = GetLdapsManagedWks();

                if (listManagedWorkstations != null && listManagedWorkstations.Count > 0)
                {
                    EnabledStandardVerbs |= StandardVerbs.Refresh;
                }
                else
                {
                    EnabledStandardVerbs &= ~StandardVerbs.Refresh;
                }
            }

            base.RefreshNodeActions();
        }

        public override bool HasModifyPermission()
        {
            string userName = CoreClient.MembershipManagerProxy.GetLoggedInServiceUserName();
            // Both checks must pass: the logged-in service user must be active and must hold
            // canManageLdap.
            return CoreClient.MembershipManagerProxy.IsActive(userName) && CoreClient.DoesCurrentUserHaveCorePrivilege("canManageLdap");
        }

        protected override VisibleActionFlags GetGroupActionFlags(StatusDataResult data)
        {
            // Adds the managed and unmanaged action groups to whatever actions the base class
            // shows for this data.
            return base.GetGroupActionFlags(data) | VisibleActionFlags.ManagedActions | VisibleActionFlags.UnmanagedActions;
        }

        protected override void OnExpand(AsyncStatus status)
        {
            // Expanding always reloads the children and contents from the server.
            StartRefreshing();

            base.OnExpand(status);
        }

        protected override void OnAction(Action action, AsyncStatus status)
        {
            CoreConsoleActionTag tag = (CoreConsoleActionTag)action.Tag;

            // Only the root node handles the update action, recognized by its localized label; all
            // other actions go to the base class.
            if (tag.IsString && tag.String == m_sUpdateLDAPConn && m_bServer)
            {
                // Copies every connection field into a new LdapConnectionInfo before the edit is
                // started.
                LdapConnectionInfo connInfo = new LdapConnectionInfo(m_LdapGroupData.Connection.m_sServerName, m_LdapGroupData.Connection.m_sUsername, m_LdapGroupData.Connection.m_sPassword, m_LdapGroupData.Connection.m_sDomain, m_LdapGroupData.Connection.m_sTargetOU, m_LdapGroupData.Connection.m_bOnlyGroupsWithComputers, m_LdapGroupData.Connection.m_bWindows, m_LdapGroupData.Connection.m_userAuthentication, m_LdapGroupData.Connection.m_sDistinguishedName, m_LdapGroupData.Connection.m_sLdapDomain);

                UpdateConnectionInfo(connInfo);
            }
            else
            {
                base.OnAction(action, status);
            }
        }

        /// <summary>
        /// Deletes the group on the server under a lock. A null lock shows a locked-group message,
        /// any exception shows a delete-failed message, and the finally block always calls Unlock.
        /// </summary>
        protected override void DeleteThisNodeMethod()
        {
            LockId lockId = null;

            try
            {
                lockId = CoreClient.LdapGroupsProxy.Lock(m_LdapGroupData.Id);

                if (lockId != null)
                {
                    CoreClient.LdapGroupsProxy.DeleteGroup(lockId, m_LdapGroupData);
                }
                else
                {
                    string message = string.Format(ConsoleResourceMgr.GetString("tag_ugn_DeleteLockedGroup"), DisplayName);
                    string title = ConsoleResourceMgr.GetString("tag_ugn_DeleteLockedGroupTitle");

                    SnapIn.ShowMessageBox(message, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch
            {
                string message = string.Format(ConsoleResourceMgr.GetString("tag_ldap_DeleteGroupFailed"), DisplayName);
                string title = ConsoleResourceMgr.GetString("tag_ugn_DeleteGroupQueryTitle");

                SnapIn.ShowMessageBox(message, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                CoreClient.LdapGroupsProxy.Unlock(lockId, m_LdapGroupData.Id);
            }
        }

        /// <summary>
        /// A child node uses the base refresh, which updates online status and publishes an Update
        /// event. The root node asks the server to refresh its group and then reruns the whole
        /// refresh chain.
        /// </summary>
        protected override void OnRefresh(AsyncStatus status)
        {
            if (!m_bServer)
            {
                base.OnRefresh(status);
                return;
            }
            CoreClient.LdapGroupsProxy.RefreshGroup(m_LdapGroupData.Id);
            StartRefreshing();
        }

        /// <summary>
        /// The confirmation and the delete run on a thread-pool thread, so the OnDelete call
        /// returns right away; exceptions there are logged, not rethrown.
        /// </summary>
        protected override void OnDelete(SyncStatus status)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    DeleteNodeTreadProc();
                }
                catch (Exception ex)
                {
                    m_tracer.Error("Unhandled exception while deleted LDAP node", ex);
                }
            });
        }

        /// <summary>
        /// Second step of the refresh chain. It reads the child groups, adds a node for each one on
        /// the snap-in thread, and only then requests this node's contents. Only CoreLdapException
        /// is caught here, and it shows the error view.
        /// </summary>
        private void HandleGetChildrenComplete(IAsyncResult asyncResult)
        {
            try
            {
                IEnumerable<LdapGroupData> children = CoreClient.LdapGroupsProxy.EndGetChildren(asyncResult);

                // Children must be changed on the snap-in thread; each new node gets this node as
                // its parent, so its path and GroupId extend this node's path.
                SnapIn.Invoke(new System.Action(() =>
                {
                    foreach (var child in children)
                    {
                        LdapConnectionNode node = new LdapConnectionNode(ServerNode, child, this);
                        Children.Add(node);
                    }
                }));

                CoreClient.LdapGroupsProxy.BeginGetContents(m_LdapGroupData, HandleGetContentsComplete, null);
            }
            catch (CoreLdapException ex)
            {
                MakeErrorView(ex);
            }
        }

        /// <summary>
        /// Makes sure the node's only view is the workstation list view, switching to the snap-in
        /// thread when needed.
        /// </summary>
        private void MakeListView()
        {
            if (SnapIn.InvokeRequired)
            {
                SnapIn.Invoke(new System.Action(() => { MakeListView(); }));
                return;
            }

            // When the descriptions are empty or the first one is another view type, they are
            // replaced with a single list view that hides scope nodes and allows multi-select; the
            // node is then selected again so MMC shows it. If the list view is already first,
            // nothing changes.
            if (ViewDescriptions.Count == 0 || ViewDescriptions[0].ViewType != typeof(FilteredWorkstationsListView))
            {
                MmcListViewDescription view = new MmcListViewDescription();
                view.DisplayName = DisplayName;
                // DisplayName + Id keeps the language-independent view name different from node to
                // node.
                view.LanguageIndependentName = DisplayName + Id;
                view.Options = MmcListViewOptions.ExcludeScopeNodes | MmcListViewOptions.MultiSelect;
                view.ViewType = typeof(FilteredWorkstationsListView);

                ViewDescriptions.Clear();
                ViewDescriptions.Add(view);

                SnapIn.SelectScopeNode(this);
            }
        }

        /// <summary>
        /// Builds the LDAP error title from the group path and the message from the exception's
        /// result string, shows them as the error view, and ends the refresh display.
        /// </summary>
        private void MakeErrorView(CoreLdapException ex)
        {
            string title = string.Format(ConsoleResourceMgr.GetString("tag_ldap_failureTitle"), m_LdapGroupData.Path);
            string message = string.Format(ConsoleResourceMgr.GetString("tag_ldap_retrieveFailMessage"), ex.GetResultString());

            MakeErrorView(title, message);

            StopRefreshingImmediately();
        }
    }
}
