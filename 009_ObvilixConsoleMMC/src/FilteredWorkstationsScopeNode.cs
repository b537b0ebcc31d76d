/*
 * Abstract MMC scope node for a set of workstations chosen by a filter, and it runs group actions,
 * refresh and online-status checks against that set. SetupScopeNode sets the display name, one
 * list view and the standard verbs, and subscribes to group-content updates;
 * OnCoreServerDisconnected removes that subscription. Group actions and reports turn the filter
 * into workstation id/name pairs through a FilteredDataStoreAccess and pass them to the loadin
 * named by the action tag. Refresh queues thread-pool work that marks managed workstations pending
 * in the data store and enqueues an immediate status-check task for those not already being
 * checked, while FilterChanged is raised at once on the calling thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Obvilix.Console.Common;
using Obvilix.Console.DataStore;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.SDK.Groups;
using Obvilix.Server.TaskProcessor;
using Microsoft.ManagementConsole;

namespace Obvilix.Console.MMC
{
    internal abstract class FilteredWorkstationsScopeNode : GroupActionConsoleScopeNode
    {
        protected object m_lockObj = new object();

        public FilteredWorkstationsScopeNode(ConsoleNode nodeType, CoreServerNode serverNode, string moduleName, bool bHidePlus, bool bEnableGroupActions)
            : base(nodeType, serverNode, moduleName, bHidePlus, bEnableGroupActions)
        {
        }

        /// <summary>
        /// Replaces any existing view descriptions with a single list view of listType, which
        /// becomes the default; a null listType leaves the views as they are. The group-event
        /// subscription made here is what OnCoreServerDisconnected removes.
        /// </summary>
        protected void SetupScopeNode(string sName, Type listType, StandardVerbs sv, bool overrideStandardVerbs)
        {
            m_tracer.Trace("Setting up ScopeNode: " + sName);
            DisplayName = sName;
            if (listType != null)
            {
                MmcListViewDescription lvDesc = new MmcListViewDescription();
                lvDesc.DisplayName = DisplayName;
                // Appending the node Id keeps the language-independent name distinct between nodes
                // that share a display name.
                lvDesc.LanguageIndependentName = DisplayName + Id.ToString();
                lvDesc.Options = (MmcListViewOptions)20;
                lvDesc.ViewType = listType;
                ViewDescriptions.Clear();
                ViewDescriptions.Add(lvDesc);
                ViewDescriptions.DefaultIndex = 0;
            }
            // True replaces the enabled verb set with sv; false ORs sv into whatever verbs are
            // already enabled.
            if (overrideStandardVerbs)
            {
                EnabledStandardVerbs = sv;
            }
            else
            {
                EnabledStandardVerbs |= sv;
            }
            CoreClient.GroupsManager.SubscribeGroupEvents(EWorkstationGroupsEvents.GroupContentsUpdated, OnGroupEvent);
        }

        protected override void OnCoreServerDisconnected()
        {
            // Unsubscribes before base handling so group-content events stop reaching this node
            // once the server connection is gone.
            CoreClient.GroupsManager.UnsubscribeGroupEvents(OnGroupEvent);
            base.OnCoreServerDisconnected();
        }

        protected void SetupIcon(int iconIndex, int iconIndexSel)
        {
            ImageIndex = iconIndex;
            SelectedImageIndex = iconIndexSel;
        }
        public abstract Dictionary<FilterMatchReason, int> GetIcons();

        protected FilteredWorkstationsScopeNode m_parentNode;
        protected WorkstationFilter m_filter;
        /// <summary>
        /// Created lazily on first read from the groups manager factory, so a node never given a
        /// filter still returns one; setting null makes the next read create a fresh filter.
        /// </summary>
        public virtual WorkstationFilter Filter
        {
            get
            {
                if (m_filter == null)
                {
                    m_filter = CoreClient.GroupsManager.Factory.CreateFilter();
                }
                return m_filter;
            }
            internal set { m_filter = value; }
        }

        /// <summary>
        /// A node with no parent is the root; RootNode follows m_parentNode recursively, so
        /// grandchild to child to root returns the root.
        /// </summary>
        protected bool IsRootNode
        {
            get { return m_parentNode == null; }
        }

        public ConsoleScopeNode RootNode
        {
            get
            {
                if (m_parentNode != null)
                {
                    return m_parentNode.RootNode;
                }
                return this;
            }
        }

        public delegate void FilterChangedEventDelegate(object sender, FilterChangedEventArgs e);
        public event FilterChangedEventDelegate FilterChanged;
        /// <summary>
        /// Raises FilterChanged synchronously on the caller's thread and does nothing when there
        /// are no subscribers.
        /// </summary>
        protected virtual void PublishFilterChangedEvent(FilterChangedEventArgs e)
        {
            if (FilterChanged != null)
            {
                FilterChanged(this, e);
            }
        }

        /// <summary>
        /// Only GroupContentsUpdated is subscribed; events for other groups are ignored, and a
        /// match is reported to listeners as a membership change.
        /// </summary>
        private void OnGroupEvent(object sender, GroupEventArgs args)
        {
            if (args.AffectedGroup == GroupId)
            {
                PublishFilterChangedEvent(new FilterChangedEventArgs(FilterChangeType.WorkstationMembershipChanged));
            }
        }

        /// <summary>
        /// The action covers every workstation the filter selects: the id-to-name dictionary
        /// becomes WorkstationInfo entries, and the data store is disposed only after
        /// ProcessGroupAction returns.
        /// </summary>
        protected override void OnGroupAction(Microsoft.ManagementConsole.Action action, AsyncStatus status)
        {
            using (FilteredDataStoreAccess dataStore = CoreClient.CreateFilteredDataStore())
            {
                dataStore.Filter = this.Filter;
                Dictionary<WorkstationId, string> wksDictionary = dataStore.GetAllWksNames();
                List<WorkstationInfo> workstations = new List<WorkstationInfo>();
                foreach (WorkstationId wksId in wksDictionary.Keys)
                {
                    workstations.Add(new WorkstationInfo(wksId, wksDictionary[wksId]));
                }
                ProcessGroupAction(action, workstations);
            }
        }

        /// <summary>
        /// Dispatches on the tag: help tags open help, tags containing the console product id are
        /// asserted unreachable, and loadin tags go to the loadin found by product id. Report
        /// actions ignore selectedWorkstations and re-read the filter's full set; other loadin
        /// actions wrap selectedWorkstations with this node's group id.
        /// </summary>
        protected void ProcessGroupAction(Microsoft.ManagementConsole.Action action, List<WorkstationInfo> selectedWorkstations)
        {
            GroupId groupId = m_groupId;
            if (action.Tag is CoreConsoleActionTag)
            {
                CoreConsoleActionTag tag = (CoreConsoleActionTag)action.Tag;
                if (tag.IsHelpAction)
                {
                    // For help tags the tag string is the help context passed to the snap-in.
                    SnapIn.ShowHelp(tag.String);
                }
                else if (tag.IsString && tag.String.Contains(ConsoleConstants.ConsoleProductId.ToString()))
                {
                    m_tracer.Assert(false, "'Console actions' should not be available to group actions");
                }
                else if (tag.IsLoadinAction)
                {
                    Loadin loadin = CoreClient.LoadinManager.FindLoadin(tag.ActionInfo.ProductId);
                    if (tag.ActionInfo.ActionMenu == ActionMenu.Report)
                    {
                        using (FilteredDataStoreAccess dataStore = CoreClient.CreateFilteredDataStore())
                        {
                            dataStore.Filter = this.Filter;
                            Dictionary<WorkstationId, string> wksDictionary = dataStore.GetAllWksNames();
                            List<WorkstationInfo> workstations = new List<WorkstationInfo>();
                            foreach (WorkstationId wksId in wksDictionary.Keys)
                            {
                                workstations.Add(new WorkstationInfo(wksId, wksDictionary[wksId]));
                            }
                            loadin.GenerateReport(tag.ActionInfo.ActionId, workstations);
                        }
                    }
                    else
                    {
                        // The tag decides whether the loadin runs the action now or schedules it.
                        ETaskTense tense = (tag.IsScheduledAction ? ETaskTense.Scheduled : ETaskTense.Immediate);
                        TaskWorkstations selectedWorkstationsTaskWorkstations = new TaskWorkstations(selectedWorkstations) { GroupId = groupId };
                        loadin.HandleWorkstationAction(tag.ActionInfo, selectedWorkstationsTaskWorkstations, tense);
                    }
                }
            }
            else
            {
                m_tracer.Error("Invalid action tag type in FilteredWorkstationsScopeNode: " + action.Tag.GetType());
            }
        }

        /// <summary>
        /// Status work runs on the thread pool so the console thread is not blocked; because the
        /// event is raised immediately, listeners may reload before new status arrives.
        /// </summary>
        protected override void OnRefresh(AsyncStatus status)
        {
            ThreadPool.QueueUserWorkItem(RefreshWorkstationData);
            PublishFilterChangedEvent(new FilterChangedEventArgs(FilterChangeType.WorkstationMembershipChanged));
        }

        private void RefreshWorkstationData(object status)
        {
            CreateWorkstationStatusTask();
            ServerNode.RefreshWorkstationData();
        }

        /// <summary>
        /// Scopes a filtered store to this node's filter, hands all its workstations to
        /// UpdateWksOnlineStatus, and disposes the store afterwards.
        /// </summary>
        private void CreateWorkstationStatusTask()
        {
            using (FilteredDataStoreAccess dataStore = CoreClient.CreateFilteredDataStore())
            {
                dataStore.Filter = this.Filter;

                // get online/offline status
                var workstations = dataStore.GetAllWorkstations();
                UpdateWksOnlineStatus(dataStore, workstations);
            }
        }

        /// <summary>
        /// Managed means reported and not only discovered; the result is a lazy query, evaluated
        /// again on each enumeration.
        /// </summary>
        private IEnumerable<WorkstationId> GetManagedWorkstations(IEnumerable<WorkstationId> workstations)
        {
            return workstations.Where(workstation => CoreClient.WorkstationManager.IsReportedWks(workstation) && !CoreClient.WorkstationManager.IsDiscoveredWks(workstation));
        }

        /// <summary>
        /// Drops workstations already covered by an immediate task that is either the online-status
        /// check or has active time enabled, where the workstation's state is Taking or Taken.
        /// Given {A, B} with a running check on A in Taking state, the result is {B}. An empty
        /// input skips the task-status query entirely.
        /// </summary>
        private IEnumerable<WorkstationId> GetRefreshableWorkstations(IEnumerable<WorkstationId> workstations)
        {
            if (workstations.Any())
            {
                var taskStatuses = CoreClient.TaskProcessorHelper.GetTaskStatus();

                // get checkWksOnlineStatus and clear free disk space task status
                // list.
                var onlineOfflineTaskStatus =
                    taskStatuses.Where(
                        taskStatus =>
                        taskStatus.Tense == ETaskTense.Immediate &&
                        (taskStatus.TaskActionParams.ActionId.Equals(CoreLoadinConstants.checkWksOnlineStatusActionId) || taskStatus.Behaviour.EnableActiveTime))
                        .Select(taskStatus => CoreClient.TaskProcessorHelper.GetTaskWorkstationsStatus(taskStatus.Id))
                        .Where(taskWorkstations => taskWorkstations != null)
                        .Select(taskWorkstations => taskWorkstations.All);

                // get all workstations refreshing
                var refreshingWorkstations =
                    new HashSet<WorkstationId>(
                    onlineOfflineTaskStatus.SelectMany(
                        taskWorkstations =>
                        taskWorkstations.Where(action => action.WksState == EWksState.Taking || action.WksState == EWksState.Taken)
                            .Select(action => action.WorkstationId)));

                // update workstations which are NOT already being refreshed
                workstations = workstations.Where(workstation => !refreshingWorkstations.Contains(workstation));
            }

            return workstations;
        }

        /// <summary>
        /// Every managed workstation is marked PendingRefresh first, including ones already being
        /// checked; the check task is then created only for those not already covered, and no task
        /// is created when none remain.
        /// </summary>
        internal void UpdateWksOnlineStatus(DataStoreAccessHelper datastore, IEnumerable<WorkstationId> workstations)
        {
            // get all managed workstations
            var managedWorkstations = GetManagedWorkstations(workstations);

            // get status for managed workstations only
            foreach (WorkstationId wksId in managedWorkstations)
            {
                this.SetWorkstationStatusPending(datastore, wksId);
            }

            workstations = GetRefreshableWorkstations(managedWorkstations);
            if (workstations.Any())
            {
                TaskActionParams actionParams = CheckWksStatusActionProcessor.GetActionParams();

                TaskWorkstations selectedWorkstationsTaskWorkstations = CoreClient.TaskProcessor.Factory.CreateTaskWorkstations(workstations);

                Task taskPerform = CoreClient.TaskProcessor.Factory.CreateTask(actionParams, selectedWorkstationsTaskWorkstations, ETaskTense.Immediate);
                // Configuration decides whether the status task runs quietly or asks for the
                // user's attention.
                taskPerform.DisplayOptions = ConsoleConfig.HideWorkstationStatusRefreshTask ? EDisplayOptions.Quiet : EDisplayOptions.RequiresAttention;
                CoreClient.TaskProcessor.EnqueueTask(taskPerform);
            }
        }

        /// <summary>
        /// A null data store means no pending mark is written; the update carries only the
        /// online/offline item, set to the PendingRefresh value.
        /// </summary>
        private void SetWorkstationStatusPending(DataStoreAccessHelper dataStoreAccessEx, WorkstationId wksId)
        {
            if (dataStoreAccessEx != null)
            {
                var onlineOfflineStatus = new StatusItem(WorkstationStatusExtensions.StatusItems.onlineOfflineStatusItemId, StatusItemType.Image, (int)EWksOnlineStatus.PendingRefresh);
                var wksStatus = new WorkstationStatus(wksId, new List<StatusItem>() { onlineOfflineStatus });

                dataStoreAccessEx.UpdateStatus(wksStatus);
            }
        }

        /// <summary>
        /// Public entry point that deletes this node through DeleteThisNodeMethod.
        /// </summary>
        public void RemoveThisNode()
        {
            DeleteThisNodeMethod();
        }
    }
}
