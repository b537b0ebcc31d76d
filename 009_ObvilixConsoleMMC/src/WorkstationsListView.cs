/*
 * Shows workstations as rows of an MMC report-view result pane, with one column for each accepted
 * status item of every loaded loadin, and keeps three things in step: those rows, a map from
 * workstation id to node, and a cache of each workstation's agent state. OnInitialize creates the
 * filtered data store, builds the columns and sets up the action mapping. Data-store change
 * notifications, scope refreshes and finished actions all lead to Refresh, which asks the derived
 * class which workstations belong in the view and hands that list to UrpRefresh to add, update or
 * remove nodes. A selection change combines the agent states of the selected rows, then rebuilds
 * the selection pane's actions, verbs, help and clipboard data. Wherever both locks are taken,
 * m_lock_SyncCacheWksAgentState is held outside m_lockNodesCollections, and calls from other
 * threads are handed to the snap-in thread before they touch nodes.
 */
using ComSchWrapper.TaskScheduler;
using Obvilix.Common.Loadins;
using Obvilix.Console.Common;
using Obvilix.Console.DataStore;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.SDK.Groups;
using Microsoft.ManagementConsole;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// Abstract base for workstation list views. Derived classes must supply
    /// LvGetWorkstationsToRefresh and OnLksDeletion, and can override the column filter, action
    /// hooks, refresh behaviour and row icon.
    /// </summary>
    abstract class WorkstationsListView : RefreshableListView
    {
        protected Tracing m_tracer = new Tracing("CoreConsole", "MMC3Snapin");

        /// <summary>
        /// Filled lazily by OnUpdateResultPaneWithDeletions, so repeated calls from other threads
        /// reuse one delegate instance for SnapIn.Invoke.
        /// </summary>
        protected UpdateResultPaneWithDeletionsDelegate m_UpdateResultPaneWithDeletionsDelegate;

        /// <summary>
        /// Created in OnInitialize and set back to null in OnShutdown. Status reads and workstation
        /// removal go through it, so those paths need a view that is initialized and not yet shut
        /// down.
        /// </summary>
        protected ConsoleDataStoreAccessEx_Filter m_dataStoreAccessEx;
        /// <summary>
        /// Taken from CoreClient in OnInitialize. The agent-state calls cast it to WksManagement,
        /// so any other runtime type would make those casts throw InvalidCastException.
        /// </summary>
        protected WorkstationManager m_wksManagementHelper;
        /// <summary>
        /// Set by OnShow and OnHide. While it is false, AddOrUpdateNodeBatch makes no node changes.
        /// </summary>
        protected bool m_bAmShowing = false ;

        #region UI Constants

        /// <summary>
        /// Status items backing the columns, in column order. Entry 0 fills a node's DisplayName
        /// and entry i fills SubItemDisplayNames[i - 1], so this list must stay aligned with the
        /// columns the nodes were built with.
        /// </summary>
        private List<StatusItemInfo> m_currColumns;

        #endregion

        #region Caching variables

        /// <summary>
        /// Outer lock. It serializes refresh, selection handling, clipboard writes and node
        /// add/remove. C# lock is reentrant, so WriteClipboardData can take it again while
        /// OnSelectionChanged already holds it.
        /// </summary>
        protected object m_lock_SyncCacheWksAgentState = new object();

        protected object m_syncObj = new object();

        /// <summary>
        /// Inner lock. It guards each change to ResultNodes, m_currNodesMap and m_cachedWksAgtState
        /// together, so the three collections stay consistent with each other.
        /// </summary>
        protected object m_lockNodesCollections = new object();

        /// <summary>
        /// Keys are the WorkstationIds stored in each node's Tag. Its Count is the total that
        /// UpdateDescriptionBar reports.
        /// </summary>
        protected Dictionary<WorkstationId, ResultNode> m_currNodesMap = new Dictionary<WorkstationId, ResultNode>();

        // If a change to the multi-selected workstations causes the clipboard to change, it will grab the selected nodes from this cache
        protected Dictionary<WorkstationId, AgentState> m_cachedWksAgtState;

        #endregion

        #region Demo variables

        /// <summary>
        /// Zero means the index has not been found yet; see IpAddressesColumnIndex.
        /// </summary>
        int m_ipAddressesColumnIndex = 0;

        #endregion

        #region Selection pane stuff

        /// <summary>
        /// Created in InitializeLoadinActionMapping. It fills the selection pane's action items
        /// from loadin action data.
        /// </summary>
        private SelectionActionsPrefab m_actionsPrefab;
        private StatusItemId m_sidWksCoreStatusFlags = new StatusItemId(ObvilixCoreConstants.CoreLoadinProductId, "StatusFlags");

        List<WorkstationId> m_cachedListOfWks;
        List<WorkstationId> m_ListOfManagedWks;
        List<WorkstationId> m_ListOfUnManagedAndOtherWks;
        /// <summary>
        /// Set by LvAddSelectionActions and read by GetSelectedWorkstationsString, which leaves the
        /// core server out of the selected-workstation count.
        /// </summary>
        bool m_SelectionContainsCoreServer;
        /// <summary>
        /// Once this is true, SetupSelectionHelp only reuses the cached topics and actions; loadins
        /// added later are not picked up.
        /// </summary>
        bool m_bHelpOptionsCached = false;
        string m_singleSelHelpTopic;
        string m_multiSelHelpTopic;
        /// <summary>
        /// Null when no non-core loadins exist, in which case SetupSelectionHelp adds no help items
        /// to the actions pane.
        /// </summary>
        List<Microsoft.ManagementConsole.Action> m_singleSelHelpPaneActions;
        List<Microsoft.ManagementConsole.Action> m_multiSelHelpPaneActions;

        /// <summary>
        /// Used by AddOrUpdateNodeBatch to repost itself to the snap-in thread with BeginInvoke.
        /// </summary>
        protected delegate void AddOrUpdateNodeBatchDelegate(Dictionary<WorkstationId, WorkstationStatus> wksStatuses, Dictionary<WorkstationId, AgentState> wksAgtStates, Dictionary<WorkstationId, int> imageIndexes);

        /// <summary>
        /// Used by AddOrUpdateNode to repost a single-node update to the snap-in thread.
        /// </summary>
        protected delegate void AddOrUpdateNodeDelegate(WorkstationId wksId, WorkstationStatus wksStatus, AgentState wksAgentState, int imageIndex);

        #endregion

        #region Event subscription / callback variables

        /// <summary>
        /// Built once in the constructor so that OnShutdown can pass the same delegate instance to
        /// UnsubscribeFromNotifications.
        /// </summary>
        protected DataStoreAccessHelper.DBChanged m_LksUpdateDelegate;

        protected DataStoreAccessHelper.DBChanged m_LksDeleteDelegate;

        #endregion

        #region Properties

        /// <summary>
        /// Scans m_currColumns for the Ips status item and returns its position minus one, because
        /// column 0 is the node's DisplayName and SubItemDisplayNames start at column 1. Example:
        /// if Ips is the fourth column (i = 3), the result is 2, meaning SubItemDisplayNames[2].
        /// Until a match is stored the value stays 0, so the scan runs again on every get.
        /// </summary>
        protected int IpAddressesColumnIndex
        {
            get
            {
                if (m_ipAddressesColumnIndex == 0)
                {
                    // First get the index of the corresponding column
                    for (int i = 0; i < m_currColumns.Count; i++)
                    {

                        if (m_currColumns[i].StatusItemId.Equals((StatusItemIdConstants.Ips)))
                        {
                            // The Ips item is expected never to be the first, display-name column;
                            // there it would have no sub-item index.
                            m_tracer.Assert(i > 0, "IpAddressesColumnIndex");
                            m_ipAddressesColumnIndex = i - 1;
                            break;
                        }
                    }
                }
                return m_ipAddressesColumnIndex;
            }
        }

        /// <summary>
        /// Both properties cast ScopeNode to ConsoleScopeNode, so the view must be attached to a
        /// scope node of that type.
        /// </summary>
        protected CoreServiceClient CoreClient { get { return ((ConsoleScopeNode)ScopeNode).CoreClient; } }
        protected CoreServerNode ServerNode { get { return ((ConsoleScopeNode)ScopeNode).ServerNode; } }

        #endregion Properties

        #region constructors
        /// <summary>
        /// Only creates the change-notification delegates. All data-store and column setup waits
        /// for OnInitialize, when ScopeNode and CoreClient are available.
        /// </summary>
        public WorkstationsListView()
            : base()
        {
            m_tracer.Trace("Entered WorkstationsListView() ctor");

            // Create the Delegates to hold the subscriptions to CoreDataStore modifications Event.
            m_LksUpdateDelegate = new DataStoreAccessHelper.DBChanged(OnLksUpdated);
            m_LksDeleteDelegate = new DataStoreAccessHelper.DBChanged(OnLksDeletion);

            m_tracer.Trace("Leaving WorkstationsListView() ctor");
            m_SelectionContainsCoreServer = false;
        }

        #endregion constructors

        #region OnInitialize, OnShutdown

        /// <summary>
        /// Clean up any references / subscriptions that we can.
        /// </summary>
        protected override void OnShutdown(Microsoft.ManagementConsole.SyncStatus status)
        {
            // The base shutdown runs first. Both delegates are unsubscribed before Dispose so that
            // no notification arrives on a disposed store. The null check lets a second shutdown
            // pass through without doing anything.
            base.OnShutdown(status);
            if (m_dataStoreAccessEx != null)
            {
                m_dataStoreAccessEx.UnsubscribeFromNotifications(m_LksUpdateDelegate);
                m_dataStoreAccessEx.UnsubscribeFromNotifications(m_LksDeleteDelegate);
                m_dataStoreAccessEx.Dispose();
                m_dataStoreAccessEx = null;
            }
        }

        /// <summary>
        /// Subscribe to appopriate events to keep workstation data fresh in Workstation Lists related views.
        /// </summary>
        protected override void OnInitialize(Microsoft.ManagementConsole.AsyncStatus status)
        {
            m_tracer.Trace("Entered WorkstationListView.OnInitialize()");

            base.OnInitialize(status);

            // Each view gets its own filtered data store.
            m_dataStoreAccessEx = CoreClient.CreateFilteredDataStore();
            m_tracer.Assert(m_dataStoreAccessEx != null, "OnInitialize");


            // Now WksManagement has a exact copy of interfaces in DataStoreAccessEx
            m_wksManagementHelper = CoreClient.WorkstationManager;

            // Must run before any node is created, because node creation and update read cells
            // from m_currColumns.
            InitializeColumns();

            Mode = Microsoft.ManagementConsole.MmcListViewMode.Report;

            // Calls the LvAddActions hook and creates the selection action prefab.
            InitializeLoadinActionMapping();

            // These collections only exist after OnInitialize. Selection or refresh code that runs
            // earlier would find m_cachedWksAgtState null.
            m_cachedWksAgtState = new Dictionary<WorkstationId, AgentState>();

            m_cachedListOfWks = new List<WorkstationId>();

            m_ListOfUnManagedAndOtherWks = new List<WorkstationId>();

            m_ListOfManagedWks = new List<WorkstationId>();

            m_tracer.Trace("Leaving WorkstationListView.OnInitialize()");
        }

        /// <summary>
        /// Walks every loadin's status items in order and keeps those accepted by AddStatusColumn.
        /// The first accepted item renames the existing column 0; each later one adds a column.
        /// Sorters are keyed by m_currColumns.Count before the item is appended, so each key equals
        /// the position of the column being added. Example: the third accepted item is registered
        /// under key 2 and added as the third column.
        /// </summary>
        protected virtual void InitializeColumns()
        {
            m_currColumns = new List<StatusItemInfo>();
            m_currColumns.Clear();

            List<Loadin> loadins = this.CoreClient.Loadins;

            string coreVersionLabel = ConsoleResourceMgr.GetString("tag_cl_CoreWksAgentVersion");

            // Becomes true once column 0 has been taken by the first accepted status item.
            bool bFirst = false;

            foreach (Loadin loadin in loadins)
            {
                // A bracketed product label is added only to columns from non-core loadins, and
                // only when non-core loadins exist.
                bool bUsePidInColumnHeader = (loadin != CoreClient.LoadinManager.CoreLoadin)
                                             && (CoreClient.LoadinManager.HasNonCoreLoadins);

                // Is this ScopeNode either not a ProductSpecificScopeNode, 
                bool bScopeIsForAllProducts = !(ScopeNode is ProductSpecificScopeNode);

                // or does it have a null ProductId,
                bScopeIsForAllProducts = bScopeIsForAllProducts || ((ProductSpecificScopeNode)ScopeNode).ProductId == null;

                // or do their ProductIds match?
                bScopeIsForAllProducts = bScopeIsForAllProducts || ((ProductSpecificScopeNode)ScopeNode).ProductId.Equals(loadin.ProductInfo.ProductId);

                // Or, is this the CoreWks loadin? which holds Core level status Data
                bScopeIsForAllProducts = bScopeIsForAllProducts || loadin.Equals(CoreClient.LoadinManager.CoreLoadin);   // To show hidden status always in all nodes

                foreach (StatusItemInfo statusItemInfo in loadin.StatusInfo)
                {
                    if (AddStatusColumn(statusItemInfo))
                    {
                        if (!bFirst)
                        {
                            // Column 0 already exists in the MMC list view, so the first accepted
                            // item reuses it instead of adding a new one; its visibility and
                            // product label are not changed.
                            Columns[0].Title = statusItemInfo.DisplayName;
                            Columns[0].SetWidth(statusItemInfo.DefaultMmcColumnWidth);

                            // m_currColumns is still empty here, so this registers the
                            // alphanumeric sorter for column 0.
                            Sorter[m_currColumns.Count] = MMCListViewSorter.AlphaNumericComparer;

                            bFirst = true;
                        }
                        else
                        {
                            // Builds a header such as "Name [id]" from the display name and the
                            // loadin's ObvilixLabsId, or the plain display name otherwise.
                            string strDisplayString = bUsePidInColumnHeader ?
                                                      String.Format("{0} [{1}]", statusItemInfo.DisplayName, loadin.ProductInfo.ObvilixLabsId)
                                                      : statusItemInfo.DisplayName;

                            // HiddenByDefault wins over the product-scope result: such a column is
                            // added invisible even when the scope covers this loadin.
                            if (IsColumnHiddenByDefault(statusItemInfo))
                            {
                                Columns.Add(new MmcListViewColumn(strDisplayString,
                                                              statusItemInfo.DefaultMmcColumnWidth,
                                                              MmcListViewColumnFormat.Left,
                                                              false));                                
                            }
                            else
                            {
                                Columns.Add(new MmcListViewColumn(strDisplayString,
                                                                  statusItemInfo.DefaultMmcColumnWidth,
                                                                  MmcListViewColumnFormat.Left,
                                                                  bScopeIsForAllProducts));
                            }

                            // Items flagged Hidden get no sorter. Among the others, Text items get
                            // one only when they are the core IP address item.
                            if ((StatusItemOptions.Hidden != ((statusItemInfo.Options) & (StatusItemOptions.Hidden))))   // Not hidden, hence sortable
                            {
                                switch (statusItemInfo.ItemType)
                                {
                                    case StatusItemType.Text:
                                        {
                                            StatusItemId ipAddressesItemId = new StatusItemId(
                                                                                                ObvilixCoreConstants.CoreLoadinProductId,
                                                                                                "IpAddresses");
                                            // Only the core loadin's IpAddresses item gets the
                                            // IP-aware comparer; other text columns get no sorter
                                            // here.
                                            if (statusItemInfo.StatusItemId == ipAddressesItemId)
                                            {
                                                Sorter[m_currColumns.Count] = MMCListViewSorter.IpAddressComparer;
                                            }
                                            break;
                                        }

                                    // Boolean and Integer columns share the integer comparer.
                                    case StatusItemType.Boolean:
                                    case StatusItemType.Integer:
                                        {
                                            Sorter[m_currColumns.Count] = MMCListViewSorter.IntegerComparer;
                                            break;
                                        }

                                    // DateTime columns get the date/time comparer.
                                    case StatusItemType.DateTime:
                                        {
                                            Sorter[m_currColumns.Count] = MMCListViewSorter.DateTimeComparer;
                                            break;
                                        }

                                    default:
                                        {
                                            // Ignore
                                            break;
                                        }
                                }
                            }

                        }

                        // Appended after the sorter is registered, which keeps sorter keys, column
                        // positions and m_currColumns indexes in step.
                        m_currColumns.Add(statusItemInfo);
                    }
                }
            }
        }

        /// <summary>
        /// True only when the HiddenByDefault bit is set in the item's Options.
        /// </summary>
        private bool IsColumnHiddenByDefault(StatusItemInfo statusItemInfo)
        {
            return (statusItemInfo.Options & StatusItemOptions.HiddenByDefault) == StatusItemOptions.HiddenByDefault;
        }

        /// <summary>
        /// By default only items with the Visible option get a column. Derived views can override
        /// this to accept other items.
        /// </summary>
        protected virtual bool AddStatusColumn(StatusItemInfo statusItemInfo)
        {
            return (statusItemInfo.Options & StatusItemOptions.Visible) == StatusItemOptions.Visible;
        }

        /// <summary>
        /// LvAddActions runs before the prefab exists, so an override must not rely on
        /// m_actionsPrefab.
        /// </summary>
        protected void InitializeLoadinActionMapping()
        {
            LvAddActions();
            // The prefab takes the snap-in's loadin image lookup as its callback for action icons.
            m_actionsPrefab = new SelectionActionsPrefab(CoreClient, new SelectionActionsPrefab.GetLoadinImageIndexCallback(SnapIn.GetLoadinImageIndex));
        }

        #endregion OnInitialize, OnShutdown

        #region Actions and selection

        /// <summary>
        /// We always register to receive notification when our Context menu "Refresh" action is selected on our ScopeNode.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void OnScopeRefreshCompleted(object sender, EventArgs e)
        {
            // A refresh of the scope node rebuilds the result pane through the same path as
            // data-store notifications.
            Refresh();
        }

        /// <summary>
        /// This method should be overridden in the derived class, in order to get the desired behaviors for this custom implementation of WorkstationsListView
        /// </summary>
        protected virtual void Refresh()
        {
            // Holds the outer lock from fetching the derived class's workstation list through the
            // pane update, so concurrent refreshes and selection handling cannot interleave. A
            // ManagementException is only checked to be NotFound; any other exception is traced
            // and swallowed.
            lock (m_lock_SyncCacheWksAgentState)
            {
                List<WorkstationId> lstWksToRefresh = LvGetWorkstationsToRefresh();
                try
                {
                    UpdateResultPane(UpdateAction.Refresh, lstWksToRefresh);
                }
                catch (ManagementException e)
                {
                    m_tracer.Assert(e.ErrorCode == ManagementStatus.NotFound);
                }
                catch (Exception e)
                {
                    m_tracer.Error("Exception in method Refresh()", e);

                    return;
                }
            }
        }

        /// <summary>
        /// The returned list is the complete set to show. UrpRefresh removes every existing node
        /// the tracker reports as untouched, which includes those missing from this list.
        /// </summary>
        protected abstract List<WorkstationId> LvGetWorkstationsToRefresh();

        /// <summary>
        /// Registered through m_LksDeleteDelegate; the derived class decides how deletions reach
        /// the pane.
        /// </summary>
        protected abstract void OnLksDeletion(object sender, ChangeEventArgs arg);

        /// <summary>
        /// Empty by default; derived views add their own actions here during initialization.
        /// </summary>
        protected virtual void LvAddActions()
        {

        }

        /// <summary>
        /// This event gets triggered whenever the user selects one or more of the nodes in the result pane.
        /// 
        /// In fact, it gets triggered even when the user simply clicks on an empty portion of the result pane (it elects to de-select items from the result pane).
        /// In this case, the Nodes.Count will be 0.
        /// </summary>
        /// <param name="status"></param>
        protected override void OnSelectionChanged(Microsoft.ManagementConsole.SyncStatus status)
        {
            // Holds the outer lock for the whole handler. The inner lock is also held around the
            // cache reads and refills.
            lock (m_lock_SyncCacheWksAgentState)
            {
                if (SelectedNodes != null && SelectedNodes.Count > 0)
                {
                    // If the first selected node carries no Tag, the handler returns without
                    // touching the selection pane or the description bar.
                    if (SelectedNodes[0].Tag == null)
                    {
                        return;
                    }
                }

                List<WorkstationId> selectedWorkstations = new List<WorkstationId>();
                List<WorkstationId> wksToFetchStatesFor = new List<WorkstationId>();
                // The selected workstations' states are OR-ed together. Example: one Managed and
                // one Unmanaged workstation give Managed | Unmanaged, which equals neither value
                // alone, so HandleSelectionChanged treats the selection as mixed.
                AgentState selectionContains = AgentState.None;
                if (SelectedNodes.Count > 0)
                {
                    // This accessing of m_cachedWksAgtState is already within a lock()
                    lock (m_lockNodesCollections)
                    {
                        foreach (ResultNode selectedNode in SelectedNodes)
                        {
                            WorkstationId selectedWksId = (WorkstationId)selectedNode.Tag;
                            selectedWorkstations.Add(selectedWksId);
                            AgentState selectedWksAgtState;
                            // This block uses the nodes cache instead of calling CoreDataStore.GetAgentStates(), for every single item in the currently selected list of workstations.
                            if (m_cachedWksAgtState.TryGetValue(selectedWksId, out selectedWksAgtState))
                            {
                                selectionContains |= selectedWksAgtState;
                            }
                            else
                            {
                                wksToFetchStatesFor.Add(selectedWksId);
                            }
                        }
                        
                        if (wksToFetchStatesFor.Count > 0)
                        {
                            // This call might take a little bit more time, but is necessary to ensure that we make forward progress in the OnSelectionChanged event, 
                            // even if the m_cachedWksAgtState hasn't been filled yet by GetAllWorkstations(). This case should like not apply for most LVs
                            Dictionary<WorkstationId, AgentState> lstSelectedWksToCacheState = ((WksManagement)m_wksManagementHelper).GetAgentState(wksToFetchStatesFor);
                            foreach (WorkstationId asdfWksId in wksToFetchStatesFor)
                            {
                                // Workstations missing from the batch result stay out of the cache
                                // and are only traced.
                                if (lstSelectedWksToCacheState.ContainsKey(asdfWksId))
                                {
                                    m_cachedWksAgtState[asdfWksId] = lstSelectedWksToCacheState[asdfWksId];
                                    m_tracer.Trace("Re-Added missing WksAgtState in cache for Workstation with ID: " + asdfWksId);
                                }
                                else
                                {
                                    m_tracer.Trace("Workstation: " + asdfWksId + " is not found.  Cannot cache agent state.");
                                }
                            }
                        }
                    }
                }

                // Actually, it's not in this method that we modify the state of the "Selection" pane.
                // So, we capture the returns of this method and move the appropriate code into HandleSelectionChanged().
                // Essentially it is doing the same thing as this method. Except that this code needs to modify the "Selection" pane, which is a SharedData for Advanced MMC Mode NodeViews.
                // Whereas LVs have no such data attribute.
                try
                {
                    // SelectionData can throw InvalidOperationException while being rebuilt; it is
                    // traced here so the selection event still completes.
                    HandleSelectionChanged(status, selectionContains, selectedWorkstations);
                }
                catch (InvalidOperationException e)
                {
                    m_tracer.Error("In WorkstationListView.OnselectionChanged():<1>: InvalidOperationException occurred while manipulating SelectionData inside HandleSelectionChanged()",
                                    e);
                }
            }
        }

        /// <summary>
        /// Sets up help first, then either clears the selection pane (empty selection) or rebuilds
        /// its actions, verbs and clipboard data inside BeginUpdates/EndUpdates. The description
        /// bar is updated last in both cases.
        /// </summary>
        protected virtual void HandleSelectionChanged(Microsoft.ManagementConsole.SyncStatus status, AgentState selectionContains, List<WorkstationId> selectedWorkstations)
        {
            SetupSelectionHelp();

            if (SelectedNodes.Count == 0)
            {
                SelectionData.BeginUpdates();
                SelectionData.Clear();

                SelectionData.ActionsPaneItems.Clear();
                SelectionData.EndUpdates();
            }
            else
            {
                {
                    SelectionData.BeginUpdates();
                    // The second argument marks a multiple selection.
                    SelectionData.Update(null, SelectedNodes.Count > 1, null, null);
                    SelectionData.ActionsPaneItems.Clear();

                    #region query Loadins
                    List<Loadin> loadins = this.CoreClient.Loadins;
                    #endregion

                    // The cast keeps the numeric flag bits, so AgentState bits are read as
                    // ManagementState bits inside LvAddSelectionActions.
                    LvAddSelectionActions((ManagementState)selectionContains, selectedWorkstations);

                    LvAddRemoveFromGroupAction();

                    // True only when every selected workstation is Managed; any mix makes the
                    // combined value differ.
                    bool bManaged = ((selectionContains)== AgentState.Managed);

                    LvSetSelectionStandardVerbs(bManaged);

                    // Clipboard data is offered only for a uniform Managed, Unmanaged or Undefined
                    // selection. Example: Managed | Unmanaged matches none of the three, so no
                    // WritableSharedData is attached.
                    if (bManaged
                        || ((selectionContains) == AgentState.Unmanaged)
                        || ((selectionContains) == AgentState.Undefined))   // When a status update may be pending
                    {
                        // Flag the SelectionPane to run our callback WriteData() when
                        // any of the ClipBoard operations send a query to the SelectionPane (represented by our SelectionData object in m_pane)
                        WritableSharedData writableSharedData = new WritableSharedData();

                        // SelectionData is updated a second time, now with the writable shared
                        // data attached, so clipboard operations can read what WriteClipboardData
                        // writes.
                        SelectionData.Update(null, SelectedNodes.Count > 1, null, writableSharedData);
                        // Here we achieve the callback using the Virtual method (lightweight delegate) WriteClipBoardData()
                        WriteClipboardData(writableSharedData);
                    }

                    SelectionData.EndUpdates();
                }

            }

            UpdateDescriptionBar();
        }

        /// <summary>
        /// Empty by default; only views that support removal from a group add that action here.
        /// </summary>
        protected virtual void LvAddRemoveFromGroupAction()
        {
            // The WorkstationsListview will not have the RemoveFromGroup option listed when you call these methods.
            // The GroupsListView' is the only LV that will here.
        }

        /// <summary>
        /// Fetches status data for the selection, builds the visible-action flags, records whether
        /// the core server is selected, then repopulates the pane's actions through the prefab.
        /// </summary>
        protected void LvAddSelectionActions(Obvilix.Console.Common.ManagementState selectionContains, List<WorkstationId> selectedWorkstations)
        {
            StatusDataResult selectedWorkstationStatuses = m_dataStoreAccessEx.GetStatusData(selectedWorkstations);

            // SelectionWorkstationActions is always included. WorkstationsSelectionManaged is
            // added when the Managed bit is set, and WorkstationsSelectionUnmanaged when any bit
            // of ManagementState.Any is set.
            VisibleActionFlags visibleActionFlags = VisibleActionFlags.SelectionWorkstationActions
                                                      | ((selectionContains & Obvilix.Console.Common.ManagementState.Managed) != 0 ? VisibleActionFlags.WorkstationsSelectionManaged : 0) | ((selectionContains & Obvilix.Console.Common.ManagementState.Any) != 0 ? VisibleActionFlags.WorkstationsSelectionUnmanaged : 0);

            // A selected status is the core server when IsCoreServer matches it against the
            // configured core.
            m_SelectionContainsCoreServer = selectedWorkstationStatuses.Data.Values
                                                .Where(status => status.IsCoreServer(CoreClient.Configuration.Core))
                                                .Any();

            // Handlers on the previous action items are dropped before the collection is refilled,
            // and are then attached to the new items.
            m_actionsPrefab.UnsubscribeActionInfoEvents();
            m_actionsPrefab.PopulateSelectionActionCollection(SelectionData.ActionsPaneItems, visibleActionFlags, selectedWorkstationStatuses, null, null);
            m_actionsPrefab.SubscribeActionInfoEvents(SelectionData.ActionsPaneItems);

        }

        /// <summary>
        /// Compares counts only. An empty view with an empty selection also returns true.
        /// </summary>
        protected bool IsAllWorkstationsSelected()
        {
            return SelectedNodes.Count == ResultNodes.Count;
        }

        /// <summary>
        /// Writes the group id (only for a group scope node), the all-workstations flag and the
        /// selected workstation ids into the shared clipboard data. Any exception is traced and
        /// swallowed so the selection update is not interrupted.
        /// </summary>
        protected virtual void WriteClipboardData(WritableSharedData writableSharedData)
        {
            lock (m_lock_SyncCacheWksAgentState)
            {
                try
                {
                    if (ScopeNode is GroupActionConsoleScopeNode)
                    {
                        GroupId groupId = ((GroupActionConsoleScopeNode)ScopeNode).GroupId;
                        SelectionData.WriteGroupId(writableSharedData, groupId);
                    }
                    SelectionData.WriteAllWorkstationsFlag(writableSharedData, IsAllWorkstationsSelected());

                    {
                        // Every selected node's Tag is cast to WorkstationId. The sequence is lazy
                        // and is enumerated inside WriteWorkstations.
                        IEnumerable<WorkstationId> selectedWorks = SelectedNodes.OfType<Node>().Select(resultNode => (WorkstationId)resultNode.Tag);
                        SelectionData.WriteWorkstations(writableSharedData, selectedWorks, m_wksManagementHelper);
                    }

                }
                catch (Exception e)
                {
                    m_tracer.Error("Method: WriteClipboardData", e);
                }
            }
        }

        /// <summary>
        /// The Properties verb is on only for an all-Managed selection and is cleared by bit mask
        /// in every other case.
        /// </summary>
        protected virtual void LvSetSelectionStandardVerbs(bool bManaged)
        {
            if (bManaged)
            {
                SelectionData.EnabledStandardVerbs |= StandardVerbs.Properties;
            }
            else
            {
                SelectionData.EnabledStandardVerbs &= ~StandardVerbs.Properties;
            }
        }

        #endregion Actions and selection

        /// <summary>
        /// Handles the developer test actions.
        /// </summary>
        protected override void OnAction(Microsoft.ManagementConsole.Action action, Microsoft.ManagementConsole.AsyncStatus status)
        {
            // Every action reaching this view must carry a CoreConsoleActionTag; any other tag
            // makes this cast throw.
            CoreConsoleActionTag t = (CoreConsoleActionTag)action.Tag;

            // Deletes every scheduled console task listed for the core loadin's product id.
            if ((t.IsString) && (t.String == "devtest"))
            {
                using (ScheduledTasks m_taskScheduler = new ScheduledTasks())
                {
                    string[] taskNames = m_taskScheduler.GetScheduledConsoleTaskNames(ObvilixCoreConstants.CoreLoadinProductId.ToString());
                    foreach (string taskName in taskNames)
                    {
                        m_taskScheduler.DeleteTask(taskName);
                    }
                }
            }

            if (t.IsString && (t.String == "ToggleVersionVisibility"))
            {
                // Always works on column 1. The pane is first refreshed with an empty list, so no
                // node is touched. The column is then rebuilt from the core loadin's second status
                // item with its visibility flipped, and a full Refresh fills the rows again.
                int iVersionLabelIndex = 1;
                bool bVersionColumnVisibility = Columns[iVersionLabelIndex].Visible;
                UpdateResultPane(UpdateAction.Refresh, new List<WorkstationId>());
                Columns.RemoveAt(iVersionLabelIndex);
                StatusItemInfo siInfo = CoreClient.LoadinManager.CoreLoadin.StatusInfo[iVersionLabelIndex];
                Columns.Insert(iVersionLabelIndex, new MmcListViewColumn(siInfo.DisplayName, siInfo.DefaultMmcColumnWidth) { Visible = !bVersionColumnVisibility });
                Refresh();
            }

            // The base handler runs for every action, including the two handled above.
            base.OnAction(action, status);
        }

        /// <summary>
        /// Collects the WorkstationId Tags of all result nodes under the outer lock. Nodes whose
        /// Tag is not a WorkstationId are skipped, and a null ResultNodes gives an empty list.
        /// </summary>
        protected List<WorkstationId> GetAllWorkstations()
        {
            lock (m_lock_SyncCacheWksAgentState)
            {
                List<WorkstationId> lstWks = new List<WorkstationId>();
                if (ResultNodes != null)
                {
                    foreach (ResultNode node in ResultNodes)
                    {
                        WorkstationId wksid = node.Tag as WorkstationId;
                        if (wksid != null)
                        {
                            lstWks.Add(wksid);
                        }
                    }
                }
                return lstWks;
            }

        }

        #region Event subscription / callback Methods

        protected override void OnShow()
        {
            try
            {
                // The flag is set before the base call so that batch updates during showing are
                // applied. Exceptions are traced and rethrown.
                m_bAmShowing = true;
                base.OnShow();
            }
            catch (Exception e)
            {
                m_tracer.Error("Got exception in WorkstationsListView.OnShow()", e);
                throw;
            }
        }

        protected override void OnHide()
        {
            try
            {
                // Cleared before the base call, so batch updates stop once hiding begins.
                m_bAmShowing = false;
                base.OnHide();
            }
            catch (Exception e)
            {
                m_tracer.Error("Got exception in WorkstationsListView.OnHide()", e);
                throw;
            }
        }

        public delegate void RefreshDelegate();

        /// <summary>
        /// A data-store update notification may arrive on another thread. Invoke runs Refresh on
        /// the snap-in thread and waits for it to finish.
        /// </summary>
        protected virtual void OnLksUpdated(object sender, ChangeEventArgs arg)
        {
            try
            {
                if ((SnapIn).InvokeRequired)
                {
                    SnapIn.Invoke(new RefreshDelegate(Refresh));
                }
                else
                {
                    Refresh();
                }

            }
            catch (Exception e)
            {
                m_tracer.Error("Got Exception in WorkstationsListView.OnLksUpdated().", e);
                throw e;
            }
        }

        /// <summary>
        /// This method is a Delegate, and a callback invoked by our spawned thread.
        /// Instead of being a callback for an event being raised, this callback is called by a thread because it needs to alter the data in our result pane.
        /// </summary>
        protected void OnUpdateResultPaneWithDeletions(List<WorkstationId> deletedWorkstations)
        {
            // On a worker thread this method Invokes itself on the snap-in thread, where
            // InvokeRequired is false, so the second pass performs the Delete update.
            try
            {
                if ((SnapIn).InvokeRequired)
                {
                    if (m_UpdateResultPaneWithDeletionsDelegate == null)
                    {
                        m_UpdateResultPaneWithDeletionsDelegate = OnUpdateResultPaneWithDeletions;
                    }
                    SnapIn.Invoke(m_UpdateResultPaneWithDeletionsDelegate, deletedWorkstations);
                }
                else
                {
                    UpdateResultPane(UpdateAction.Delete, deletedWorkstations); // the "Delete" action means that you should delete the wksIds from the result pane
                }

            }
            catch (Exception e)
            {
                m_tracer.Error("Got Exception in WorkstationListView.OnUpdateResultPaneWithDeletions().", e);
                throw e;
            }
        }

        protected delegate void UpdateResultPaneWithDeletionsDelegate(List<WorkstationId> deletedWorkstations);

        protected delegate void UpdateResultPaneWithInsertsUpdatesDelegate();
        #endregion

        #region Selection pane actions and Helpers

        /// <summary>
        /// The selection is captured as WorkstationInfo values before the action runs.
        /// </summary>
        protected override void OnSelectionAction(Microsoft.ManagementConsole.Action action, Microsoft.ManagementConsole.AsyncStatus status)
        {
            List<WorkstationInfo> selectedWorkstations = ListSelectedWorkstations();

            ProcessAction(action, selectedWorkstations);
        }

        /// <summary>
        /// Dispatches by tag kind: help topics, console actions by name, and loadin actions as
        /// either reports or workstation tasks. Any other tag is only traced. When
        /// ShowDialogsViaConsole is set, the view is refreshed afterwards whatever the action was.
        /// </summary>
        protected void ProcessAction(Microsoft.ManagementConsole.Action action, List<WorkstationInfo> selectedWorkstations)
        {
            CoreConsoleActionTag t = (CoreConsoleActionTag)action.Tag;

            if (t.IsHelpAction)
            {
                SnapIn.ShowHelp(t.String);
            }
            else if (t.IsConsoleAction)
            {
                HandleConsoleSelectedAction(t.String, selectedWorkstations);
            }

            else if (t.IsLoadinAction)
            {
                // If no loadin matches the product id, the failure is asserted and the action is
                // skipped.
                Loadin loadin = CoreClient.LoadinManager.FindLoadin(t.ActionInfo.ProductId);
                m_tracer.Assert(loadin != null, "loadin!=null for loadin to handle action with productId " + t.ActionInfo.ProductId);
                if (loadin != null)
                {
                    if (t.ActionInfo.ActionMenu == ActionMenu.Reports)
                    {
                        loadin.GenerateReport(t.ActionInfo.ActionId, selectedWorkstations);
                    }
                    else
                    {
                        // A scheduled action is passed as a future task; any other action runs
                        // now.
                        ETaskTense taskTense = (t.IsScheduledAction) ? ETaskTense.Future : ETaskTense.Present;
                        TaskWorkstations _taskWks = new TaskWorkstations(selectedWorkstations);
                        loadin.HandleWorkstationAction(t.ActionInfo, _taskWks, taskTense);
                    }
                }
            }
            else
            {
                m_tracer.Error("Invalid action tag in WorkstationListView.ProcessAction()");
            }

            if (ConsoleConfig.ShowDialogsViaConsole)
            {
                Refresh();
            }

            
            
        }

        /// <summary>
        /// Action names are compared exactly. An unknown name only triggers an assert.
        /// </summary>
        protected virtual void HandleConsoleSelectedAction(string actionName, List<WorkstationInfo> selectedWorkstations)
        {
            if (actionName == "RemoveFromDatabase")
            {
                HandleRemoveWksFromDatabaseAction(selectedWorkstations);
            }
            else if (actionName == "SendWOLEmail")
            {
                HandleSendWOLEmailAction(selectedWorkstations);
            }
            else if (actionName == "RemoveFromGroup")
            {
                HandleRemoveWksFromGroup(selectedWorkstations);
            }
            else
            {
                m_tracer.Assert(false, "Invalid ActionTag in OnSelectionAction(): " + actionName);
            }
        }

        /// <summary>
        /// Only checks that something is selected. The overridable RemoveWksFromGroup receives no
        /// arguments and works from the view's own state.
        /// </summary>
        private void HandleRemoveWksFromGroup(List<WorkstationInfo> selectedWksToDeleteFromGroup)
        {
            if (selectedWksToDeleteFromGroup != null && selectedWksToDeleteFromGroup.Count > 0)
            {
                RemoveWksFromGroup();
            }
        }

        /// <summary>
        /// Unless IgnoreDefaultMailClientReg is set, looks for a mail client under the HKCR mailto
        /// open command, then under HKLM Software\Clients\Mail. It aborts with a message if the
        /// key's default value is null, empty or whitespace. If neither key exists, it only traces
        /// and continues to the reminder dialog.
        /// </summary>
        private void HandleSendWOLEmailAction(List<WorkstationInfo> selectedWks)
        {
            m_tracer.Trace("HandleSendWOLEmailAction request called. IgnoreDefaultMailClientReg set to " + ConsoleConfig.IgnoreDefaultMailClientReg.ToString());
            if (ConsoleConfig.IgnoreDefaultMailClientReg == false)
            {
                RegistryKey defaultMailClientRegKey = Registry.ClassesRoot.OpenSubKey("mailto\\shell\\open\\command");

                m_tracer.Trace("RegistryKey location: HKLM: Software\\Clients\\Mail");
                if (defaultMailClientRegKey == null)
                {
                    defaultMailClientRegKey = Registry.LocalMachine.OpenSubKey("Software\\Clients\\Mail");
                }
                // Both lookups returned null; this path does not abort.
                if (defaultMailClientRegKey == null)
                {
                    m_tracer.Trace("defaultMailClientRegKey is NULL");
                }
                if (defaultMailClientRegKey != null)
                {
                    // Passing an empty name reads the key's default value.
                    string defaultMailClient = (string)defaultMailClientRegKey.GetValue("");
                    m_tracer.Trace("returned value for defaultMailClientKey is: " + defaultMailClient);
                    if (defaultMailClient != null)
                    {
                        // A value of only whitespace counts as empty after Trim.
                        if (defaultMailClient.Trim().Equals(string.Empty))
                        {
                            m_tracer.Trace("There is no default e-mail client configured.");
                            string lpText = ConsoleResourceMgr.GetString("tag_wlv_errorNoDefaultMailClientConfiguredMsg");
                            string capTion = ConsoleResourceMgr.GetString("tag_wlv_errorNoDefaultMailClientConfiguredTitle");

                            SnapIn.ShowMessageBox(lpText,
                                        capTion,
                                        MessageBoxButtons.OK,
                                        MessageBoxIcon.Information,
                                        MessageBoxDefaultButton.Button1);

                            m_tracer.Trace("Aborting creation of WOLReminder E-mail. ");
                            return;
                        }
                        else
                        {
                            m_tracer.Trace("defaultMailClientRegKey isn't empty, assume there is a default mail client.");
                        }
                    }
                    else
                    {
                        m_tracer.Trace("defaultMailClientRegKey doesn't exist. ");
                        string lpText = ConsoleResourceMgr.GetString("tag_wlv_errorNoDefaultMailClientConfiguredMsg");
                        string capTion = ConsoleResourceMgr.GetString("tag_wlv_errorNoDefaultMailClientConfiguredTitle");

                        SnapIn.ShowMessageBox(lpText,
                                    capTion,
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Information,
                                    MessageBoxDefaultButton.Button1);

                        m_tracer.Trace("Aborting creation of WOLReminder E-mail. ");
                        return;
                    }
                }
            }

            // The error message below covers failures from both the dialog and the process launch.
            try
            {
                WOLReminderEmail reminderEmail = new WOLReminderEmail(selectedWks, CoreClient);
                if (DialogResult.OK == SnapIn.ShowDialog(reminderEmail))
                {
                    // The dialog's m_sMessage is a mailto link: the shell opens it on Windows,
                    // elsewhere xdg-open does (Mono's Process.Start opens no link).
                    Process.Start(PlatformID.Unix != Environment.OSVersion.Platform ? new ProcessStartInfo(reminderEmail.m_sMessage) : new ProcessStartInfo("xdg-open", "\"" + reminderEmail.m_sMessage + "\"") { UseShellExecute = false });
                }
            }
            catch (Exception)
            {
                SnapIn.ShowMessageBox(ConsoleResourceMgr.GetString("tag_wol_FailedSendWOL"),
                                                   ConsoleResourceMgr.GetString("tag_ErrorMsgBoxTitle"),
                                                    MessageBoxButtons.OK,
                                                    MessageBoxIcon.Error,
                                                    MessageBoxDefaultButton.Button2);
            }
        }

        /// <summary>
        /// Asks with a singular or plural prompt depending on the count, with No (Button2) as the
        /// default. Yes removes the workstations; No only refreshes when ShowDialogsViaConsole is
        /// set. An empty or null list does nothing.
        /// </summary>
        private void HandleRemoveWksFromDatabaseAction(List<WorkstationInfo> selectedWorkstationsToDelete)
        {
            if (selectedWorkstationsToDelete != null && selectedWorkstationsToDelete.Count > 0)
            {
                string strDeleteQueryMsg;
                string strDeleteQueryTitle;
                if (selectedWorkstationsToDelete.Count == 1)
                {
                    strDeleteQueryMsg = ConsoleResourceMgr.GetString("tag_wlv_PermantDeleteFromDbQuery");
                    strDeleteQueryTitle = ConsoleResourceMgr.GetString("tag_wlv_PermantDeleteFromDbQueryTitle");
                }
                else
                {
                    strDeleteQueryMsg = ConsoleResourceMgr.GetString("tag_wlv_PermanentDeleteWorkstationsMsg");
                    strDeleteQueryTitle = ConsoleResourceMgr.GetString("tag_wlv_PermanentDeleteWorkstationsTitle");
                }

                if (DialogResult.Yes == SnapIn.ShowMessageBox(strDeleteQueryMsg,
                                                         strDeleteQueryTitle,
                                                         MessageBoxButtons.YesNo,
                                                         MessageBoxIcon.Question,
                                                         MessageBoxDefaultButton.Button2))
                {
                    RemoveWkssFromDatabase(selectedWorkstationsToDelete);
                }

                else
                {
                    if (ConsoleConfig.ShowDialogsViaConsole)
                    {
                        Refresh();
                    }
                }
            }
        }

        /// <summary>
        /// Empty by default; see LvAddRemoveFromGroupAction.
        /// </summary>
        protected virtual void RemoveWksFromGroup()
        {
            // The WorkstationsListview will not have the RemoveFromGroup option listed when you call these methods.
            // The GroupsListView' is the only LV that will here.
        }

        /// <summary>
        /// For each group that contains any of the workstations, locks the group. If the group has
        /// a Parent, the ids are removed from its filter and the group is saved before it is
        /// unlocked. Groups whose lock returns null are skipped, and groups without a Parent are
        /// left unchanged. The workstations are removed from the data store only after all groups
        /// have been processed.
        /// </summary>
        protected virtual void RemoveWkssFromDatabase(List<WorkstationInfo> selectedWorkstationsToDelete)
        {
            List<WorkstationId> selectedWksToDelete = selectedWorkstationsToDelete.Select(workstationInfo => workstationInfo.Id).ToList();

            // Asks the groups manager for the groups related to the ids being deleted.
            List<GroupId> affectedGroupIds = CoreClient.GroupsManager.GetAllGroups(selectedWksToDelete);
            foreach (GroupId affectedGroup in affectedGroupIds)
            {
                LockId lockId = CoreClient.GroupsManager.Lock(affectedGroup);
                if (lockId != null)
                {
                    try
                    {
                        GroupInfo groupInfo = CoreClient.GroupsManager.GetGroupInfo(affectedGroup);
                        if (groupInfo != null)
                        {
                            // if it's a group created by user 
                            if (groupInfo.Parent != null)
                            {
                                // The group's filter is edited in memory; SetGroupInfo then saves
                                // it under the lock that is held.
                                groupInfo.Filter.RemoveWorkstations(selectedWksToDelete);
                                CoreClient.GroupsManager.SetGroupInfo(lockId, affectedGroup, groupInfo);
                                m_tracer.Trace("%%%%%%%%%%%%%%% User defined Group " + groupInfo.Name);
                            }
                            else
                                m_tracer.Trace("############## Not a user defined Group " + groupInfo.Name);
                        }
                    }
                    finally
                    {
                        // The group is unlocked even if reading or saving it throws.
                        CoreClient.GroupsManager.Unlock(lockId, affectedGroup);
                    }
                }




            }

            // The data store removal runs once for the whole list.
            m_dataStoreAccessEx.RemoveWorkstation(selectedWksToDelete);
        }

        /// <summary>
        /// Pairs each selected node's Tag, cast to WorkstationId, with its DisplayName, which is
        /// the text of the first column.
        /// </summary>
        private List<WorkstationInfo> ListSelectedWorkstations()
        {
            List<WorkstationInfo> wksInfos = new List<WorkstationInfo>();

            for (int i = 0; i < SelectedNodes.Count; i++)
            {
                wksInfos.Add(new WorkstationInfo((WorkstationId)SelectedNodes[i].Tag, SelectedNodes[i].DisplayName));
            }

            return wksInfos;
        }

        #endregion Selection pane actions and Helpers

        #region Misc Helper Methods

        /// <summary>
        /// Builds the help topics and help pane actions once. With only the core loadin present, it
        /// stores the topics and leaves the action lists null. Otherwise it creates a core help
        /// entry and one entry per non-core loadin that has HelpContexts, for both single and
        /// multiple selections. Each call then applies the set that matches the current selection
        /// count.
        /// </summary>
        private void SetupSelectionHelp()
        {
            if (!m_bHelpOptionsCached)
            {
                if (!CoreClient.LoadinManager.HasNonCoreLoadins)
                {
                    m_singleSelHelpTopic = CoreClient.LoadinManager.CoreLoadin.HelpContexts.GetHelpContext(ConsoleNode.WorkstationsSelected);
                    m_multiSelHelpTopic = CoreClient.LoadinManager.CoreLoadin.HelpContexts.GetHelpContext(ConsoleNode.WorkstationsPluralSelected);
                    m_singleSelHelpPaneActions = null;
                    m_multiSelHelpPaneActions = null;
                }
                else
                {
                    m_singleSelHelpPaneActions = new List<Microsoft.ManagementConsole.Action>();
                    m_multiSelHelpPaneActions = new List<Microsoft.ManagementConsole.Action>();
                    m_singleSelHelpTopic = CoreClient.LoadinManager.CoreLoadin.HelpContexts.GetHelpContext(ConsoleNode.WorkstationsSelected);
                    Microsoft.ManagementConsole.Action action = new Microsoft.ManagementConsole.Action("Obvilix Core",
                                                                                                       String.Empty,
                                                                                                       -1,
                                                                                                       new CoreConsoleActionTag(m_singleSelHelpTopic, EActionFlags.Help));
                    m_singleSelHelpPaneActions.Add(action);
                    m_multiSelHelpTopic = CoreClient.LoadinManager.CoreLoadin.HelpContexts.GetHelpContext(ConsoleNode.WorkstationsPluralSelected);
                    action = new Microsoft.ManagementConsole.Action("Obvilix Core", String.Empty, -1, new CoreConsoleActionTag(m_multiSelHelpTopic, EActionFlags.Help));
                    m_multiSelHelpPaneActions.Add(action);
                    foreach (Loadin loadin in CoreClient.Loadins)
                    {
                        if (loadin != CoreClient.LoadinManager.CoreLoadin && loadin.HelpContexts != null)
                        {
                            string helpTopic1 = loadin.HelpContexts.GetHelpContext(ConsoleNode.WorkstationsSelected);
                            action = new Microsoft.ManagementConsole.Action(loadin.ProductInfo.DisplayName, String.Empty, -1, new CoreConsoleActionTag(helpTopic1, EActionFlags.Help));
                            m_singleSelHelpPaneActions.Add(action);
                            string helpTopic2 = loadin.HelpContexts.GetHelpContext(ConsoleNode.WorkstationsPluralSelected);
                            action = new Microsoft.ManagementConsole.Action(loadin.ProductInfo.DisplayName, String.Empty, -1, new CoreConsoleActionTag(helpTopic2, EActionFlags.Help));
                            m_multiSelHelpPaneActions.Add(action);
                        }
                    }
                }
                m_bHelpOptionsCached = true;
            }
            // Only exactly one selected node uses the single-selection help; a count of zero falls
            // to the multi-selection branch.
            if (SelectedNodes.Count == 1)
            {
                SelectionData.HelpTopic = m_singleSelHelpTopic;
                SelectionData.ActionsPaneHelpItems.Clear();
                if (m_singleSelHelpPaneActions != null)
                {
                    foreach (Microsoft.ManagementConsole.Action ai in m_singleSelHelpPaneActions)
                    {
                        SelectionData.ActionsPaneHelpItems.SafeAdd(ai);
                    }
                }
            }
            else
            {
                SelectionData.HelpTopic = m_multiSelHelpTopic;
                SelectionData.ActionsPaneHelpItems.Clear();
                if (m_multiSelHelpPaneActions != null)
                {
                    foreach (Microsoft.ManagementConsole.Action action in m_multiSelHelpPaneActions)
                    {
                        SelectionData.ActionsPaneHelpItems.SafeAdd(action);
                    }
                }
            }
        }

        /// <summary>
        /// Invalid is zero, so a default-initialized value is rejected by UpdateResultPane.
        /// </summary>
        protected enum UpdateAction
        {
            Invalid = 0,
            Refresh,
            Delete
        }

        /// <summary>
        /// Refresh reconciles the pane with the given list, and Delete removes exactly the given
        /// ids. Any other value asserts and throws. The description bar is updated after both valid
        /// actions.
        /// </summary>
        protected void UpdateResultPane(UpdateAction updateAction, List<WorkstationId> workstationsOfInterest)
        {
            if (updateAction == UpdateAction.Refresh)
            {
                UrpRefresh(workstationsOfInterest);
            }
            else if (updateAction == UpdateAction.Delete)
            {
                m_tracer.Assert(workstationsOfInterest != null);
                RemoveWorkstationsFromNode(workstationsOfInterest);
            }
            else
            {
                m_tracer.Assert(false, "WorkstationsListView.UpdateResultPane was called with unrecognized / unimplemented UpdateAction");
                throw new Exception("WorkstationsListView.UpdateResultPane was called with unrecognized / unimplemented UpdateAction.");
            }

            UpdateDescriptionBar();
        }

        /// <summary>
        /// Fetches statuses and agent states for the list. Each id that has a status is touched,
        /// then updated if it is already in the map or created and added otherwise. At the end
        /// every node the tracker reports as untouched is removed. Example: list {A, B} with a
        /// status only for A: A is touched and updated or added, and B is not touched.
        /// </summary>
        protected virtual void UrpRefresh(List<WorkstationId> workstationsOfInterest)
        {
            lock (m_lock_SyncCacheWksAgentState)
            {
                NodeTouchedTracker nodesTouchedByStatusData = new NodeTouchedTracker(m_currNodesMap);


                {
                    #region - UpdateResultPaneFromStatusData - START -
                    Dictionary<WorkstationId, WorkstationStatus> wksStatuses = UrpGetStatusesForRefresh(workstationsOfInterest);

                    // Every id that has a status must also have an agent-state entry here, or the
                    // indexer below throws KeyNotFoundException.
                    Dictionary<WorkstationId, AgentState> wksAgtStates = ((WksManagement)m_wksManagementHelper).GetAgentState(workstationsOfInterest);
                    foreach (WorkstationId wksId in workstationsOfInterest)
                    {
                        if (wksStatuses.ContainsKey(wksId))
                        {
                            if (nodesTouchedByStatusData != null)
                            {
                                nodesTouchedByStatusData.TouchNode(wksId);
                            }

                            WorkstationStatus wksStatus = wksStatuses[wksId];

                            if (m_currNodesMap.ContainsKey(wksId))
                            {
                                lock (m_lockNodesCollections)
                                {
                                    UpdateWorkstationListviewResultNode(m_currNodesMap[wksId], wksStatus);
                                    m_cachedWksAgtState[wksId] = wksAgtStates[wksId];
                                }
                            }
                            else
                            {
                                lock (m_lockNodesCollections)
                                {
                                    ResultNode newNode = CreateWorkstationListviewResultNode(wksStatus);
                                    // The node is added to ResultNodes and the map inside one
                                    // inner lock, so the map and the pane never disagree.
                                    ResultNodes.Add(newNode);
                                    m_currNodesMap.Add(wksId, newNode);
                                    m_cachedWksAgtState[wksId] = wksAgtStates[wksId];
                                }
                            }
                        }
                    }
                    #endregion - UpdateResultPaneFromStatusData - END -
                }

                #region - ProcessResultNodesNotTouchedRecently - START -
                List<WorkstationId> wksToDelete = nodesTouchedByStatusData.GetUntouchedNodes();

                RemoveWorkstationsFromNode(wksToDelete);
                #endregion - ProcessResultNodesNotTouchedRecently - END -
            }
        }

        /// <summary>
        /// Returns only the Data dictionary; workstations the store does not know are simply absent
        /// from it.
        /// </summary>
        protected Dictionary<WorkstationId, WorkstationStatus> UrpGetStatusesForRefresh(List<WorkstationId> workstationsOfInterest)
        {
            return m_dataStoreAccessEx.GetStatusData(workstationsOfInterest).Data;
        }

        /// <summary>
        /// Called from a worker thread, it posts itself to the snap-in thread with BeginInvoke and
        /// returns at once. On the snap-in thread it adds or updates every node while the view is
        /// showing. Each status key must have matching entries in wksAgtStates and imageIndexes.
        /// The description bar is updated even while the view is hidden.
        /// </summary>
        protected void AddOrUpdateNodeBatch(Dictionary<WorkstationId, WorkstationStatus> wksStatuses,
                                            Dictionary<WorkstationId, AgentState> wksAgtStates,
                                            Dictionary<WorkstationId, int> imageIndexes)
        {
            lock (m_lock_SyncCacheWksAgentState)
            {
                try
                {
                    if (SnapIn.InvokeRequired)
                    {
                        SnapIn.BeginInvoke(new AddOrUpdateNodeBatchDelegate(AddOrUpdateNodeBatch), wksStatuses, wksAgtStates, imageIndexes);
                        return;
                    }

                    if (m_bAmShowing)
                    {
                        foreach (WorkstationId wksId in wksStatuses.Keys)
                        {
                            if (m_currNodesMap.ContainsKey(wksId))
                            {
                                lock (m_lockNodesCollections)
                                {
                                    UpdateWorkstationListviewResultNode(m_currNodesMap[wksId], wksStatuses[wksId], imageIndexes[wksId]);
                                    m_cachedWksAgtState[wksId] = wksAgtStates[wksId];
                                }
                            }
                            else
                            {
                                ResultNode newNode = CreateWorkstationListviewResultNode(wksStatuses[wksId], imageIndexes[wksId]);

                                {
                                    lock (m_lockNodesCollections)
                                    {
                                        ResultNodes.Add(newNode);
                                        m_currNodesMap.Add(wksId, newNode);
                                        m_cachedWksAgtState[wksId] = wksAgtStates[wksId];
                                    }
                                }
                            }
                        }
                    }
                    UpdateDescriptionBar();
                }
                catch (Exception e)
                {
                    m_tracer.Error("Got exception in AddOrUpdateNodeBatch(). Message: " + e.Message, e);
                    throw;
                }
            }
        }

        /// <summary>
        /// Updates the description bar to include information about the count of Selected worksttions.
        /// </summary>
        protected virtual void UpdateDescriptionBar()
        {
            int count = m_currNodesMap.Count;
            // The singular form is used only when the count is exactly 1; zero uses the plural
            // form.
            string workstationsString = (count == 1) ? ConsoleResourceMgr.GetString("tag_msrd_SingularWorkstation") : ConsoleResourceMgr.GetString("tag_msrd_PluralWorkstation");

            if (SelectedNodes.Count > 0)
            {
                DescriptionBarText = String.Format("{0} {1} {2}", count, workstationsString, GetSelectedWorkstationsString());
            }
            else
            {
                DescriptionBarText = String.Format("{0} {1}", count, workstationsString);
            }
        }
        /// <summary>
        /// Helper method to update the DescriptionBarText to include information about how many workstations are selected.
        /// </summary>
        /// <returns></returns>
        private string GetSelectedWorkstationsString()
        {
            string sReturn; 

            int iSelectedWks = SelectedNodes.Count - (m_SelectionContainsCoreServer ? 1 : 0);
            if (m_SelectionContainsCoreServer && iSelectedWks > 0)
            {
                string workstationsString = (iSelectedWks == 1) ? ConsoleResourceMgr.GetString("tag_msrd_SingularWorkstation") : ConsoleResourceMgr.GetString("tag_msrd_PluralWorkstation");
                sReturn = String.Format(ConsoleResourceMgr.GetString("tag_wlv_CoreServerAndSelected"), iSelectedWks, workstationsString);
            }
            else if (m_SelectionContainsCoreServer)
            {
                sReturn = String.Format(ConsoleResourceMgr.GetString("tag_wlv_Selected"), ConsoleResourceMgr.GetString("tag_sc_CoreServerProductName"));
            }
            else
            {
                 sReturn = String.Format(ConsoleResourceMgr.GetString("tag_wlv_Selected"), iSelectedWks);
            }

            return sReturn;
        }
        

        /// <summary>
        /// Single-node form of AddOrUpdateNodeBatch without the showing check. Calls from other
        /// threads are posted with BeginInvoke and return before the node changes.
        /// </summary>
        protected void AddOrUpdateNode(WorkstationId wksId,
            WorkstationStatus wksStatus,
            AgentState wksAgentState,
            int imageIndex)
        {
                lock (m_lock_SyncCacheWksAgentState)
                {
                    try
                    {
                        if ((SnapIn).InvokeRequired)
                        {
                            (SnapIn).BeginInvoke(new AddOrUpdateNodeDelegate(AddOrUpdateNode), new object[] { wksId, wksStatus, wksAgentState, imageIndex });

                            // If this invocation couldn't be done in the main thread then we couldn't update the UI so we simply return
                            return;
                        }

                        if (m_currNodesMap.ContainsKey(wksId))
                        {
                            lock (m_lockNodesCollections)
                            {
                                UpdateWorkstationListviewResultNode(m_currNodesMap[wksId], wksStatus, imageIndex);
                                m_cachedWksAgtState[wksId] = wksAgentState;
                            }
                        }
                        else
                        {
                            // The node is built outside the inner lock and only inserted under it.
                            ResultNode newNode = CreateWorkstationListviewResultNode(wksStatus, imageIndex);
                            lock (m_lockNodesCollections)
                            {
                                ResultNodes.Add(newNode);
                                m_currNodesMap.Add(wksId, newNode);
                                m_cachedWksAgtState[wksId] = wksAgentState;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        m_tracer.Error("Got exception in AddOrUpdateNode().", e);
                        throw e;
                    }
                }
        }
            
        /// <summary>
        /// Computes the icon from the status and delegates to the three-argument overload.
        /// </summary>
        protected void UpdateWorkstationListviewResultNode(ResultNode resultNode, WorkstationStatus workstationStatus)
        {
            int newImageIndex = GetResultNodeIconFromStatus(workstationStatus);
            UpdateWorkstationListviewResultNode(resultNode, workstationStatus, newImageIndex);
        }

        /// <summary>
        /// Walks m_currColumns with subItemIndex starting at -1, so the first column writes
        /// DisplayName and column k writes SubItemDisplayNames[k - 1]. Values are written only when
        /// they differ. Example: columns [Name, Version, Ips] map to DisplayName, SubItem[0] and
        /// SubItem[1]. The node must have been created with the same column list, or the sub-item
        /// index can go out of range.
        /// </summary>
        protected void UpdateWorkstationListviewResultNode(ResultNode resultNode, WorkstationStatus workstationStatus, int newImageIndex)
        {
            
            int subItemIndex = -1;      // NOTE: -1 indicates that we are updating the first column in the MMC ResultsNode

            string dataValue;
            // The icon is assigned only when it has changed.
            if (resultNode.ImageIndex != newImageIndex)
            {
                resultNode.ImageIndex = newImageIndex;
            }

            foreach (StatusItemInfo columnInfo in m_currColumns)
            {
                dataValue = ServerNode.GetColumnDisplayString(columnInfo.StatusItemId, columnInfo, workstationStatus);
                if (subItemIndex == -1)
                {
                    if (resultNode.DisplayName != dataValue)
                    {
                        resultNode.DisplayName = dataValue;
                    }
                }
                else if (resultNode.SubItemDisplayNames[subItemIndex] != dataValue)
                {
                    resultNode.SubItemDisplayNames[subItemIndex] = dataValue;
                }
                subItemIndex++;
            }
        }

        protected ResultNode CreateWorkstationListviewResultNode(WorkstationStatus workstationStatus)
        {
            int newImageIndex = GetResultNodeIconFromStatus(workstationStatus);

            return CreateWorkstationListviewResultNode(workstationStatus, newImageIndex);
        }

        /// <summary>
        /// The Tag is set to the WorkstationId, which selection, clipboard and GetAllWorkstations
        /// read back. Cells are filled in m_currColumns order, with one sub-item appended for each
        /// column after the first.
        /// </summary>
        protected ResultNode CreateWorkstationListviewResultNode(WorkstationStatus workstationStatus, int newImageIndex)
        {
            ResultNode resultNode = new ResultNode();
            resultNode.Tag = workstationStatus.WorkstationId;
            resultNode.ImageIndex = newImageIndex;

            bool bFirstColumn = true;
            string dataValue;
            foreach (StatusItemInfo siInfo in m_currColumns)
            {
                dataValue = ServerNode.GetColumnDisplayString(siInfo.StatusItemId, siInfo, workstationStatus);

                if (bFirstColumn)
                {
                    resultNode.DisplayName = dataValue;
                    bFirstColumn = false;
                }
                else
                {
                    resultNode.SubItemDisplayNames.Add(dataValue);
                }
            }

            return resultNode;
        }

        /// <summary>
        /// Default icon index for every row; derived views override it to choose an icon from the
        /// status.
        /// </summary>
        protected virtual int GetResultNodeIconFromStatus(WorkstationStatus workstationStatus)
        {
            return 49;
        }

        /// <summary>
        /// Removes nodes without any progress reporting.
        /// </summary>
        protected void RemoveWorkstationsFromNode(IEnumerable<WorkstationId> wksToDelete)
        {
            int statusCurrentProgress = 0;
            RemoveWorkstationsFromNode(wksToDelete, null, 0, ref statusCurrentProgress);
        }

        /// <summary>
        /// For each id, reports progress at the current count (when a status is given) and then
        /// increments it. Because the counter is passed by ref, a caller can keep counting across
        /// calls: starting at 5 with 3 ids reports 5, 6 and 7, and leaves 8. Ids not in the map are
        /// ignored. An exception on one id is traced and the loop continues with the next.
        /// </summary>
        protected void RemoveWorkstationsFromNode(IEnumerable<WorkstationId> wksToDelete, CustomStatus customStatus, int statusMaxProgress, ref int statusCurrentProgress)
        {
            lock (m_lock_SyncCacheWksAgentState)
            {
                string strRemovingWks = ConsoleResourceMgr.GetString("tag_wlv_deletingWorkstations");

                foreach (WorkstationId wksIdDeleted in wksToDelete)
                {
                    if (customStatus != null)
                    {
                        customStatus.ReportProgress(statusCurrentProgress, statusMaxProgress, strRemovingWks);
                    }
                    statusCurrentProgress++;

                    try
                    {
                        lock (m_lockNodesCollections)
                        {
                            if (m_currNodesMap.ContainsKey(wksIdDeleted))
                            {
                                ResultNode node = m_currNodesMap[wksIdDeleted];
                                // Checked first, in case the node has already left ResultNodes
                                // while the map still holds it.
                                if (ResultNodes.Contains(node))
                                {
                                    ResultNodes.Remove(node);
                                }
                                m_currNodesMap.Remove(wksIdDeleted);
                                // The cached agent state is dropped with the node, so a later
                                // selection cannot read a stale state for a removed workstation.
                                m_cachedWksAgtState.Remove(wksIdDeleted);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Deliberately Ignore these exceptions.
                        m_tracer.Error("In RemoveWorkstationsFromNode()", e);
                    }
                }
            }
        }


        #endregion Misc Helper Methods
    }
}
