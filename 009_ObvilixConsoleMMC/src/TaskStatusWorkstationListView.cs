/*
 * Shows the workstations of one task in an MMC result view, narrowed by the task node's type (all,
 * pending, active, succeeded or failed), and keeps the displayed result nodes in step with the
 * task processor's current statuses. OnInitialize stores the task id, processor and node type,
 * then fills the list unless the task is a future group action; for that case InitializeColumns
 * shows a single node naming the group instead of status columns. OnShow refreshes and subscribes
 * to Activation and RequeueAfterDelay events, OnHide unsubscribes, and each event queues
 * UpdateTaskStatus onto the snap-in thread. Deleting runs on a worker thread that checks rights
 * and locks the task, then invokes the confirmation and removal on the snap-in thread and unlocks
 * afterwards. m_currentlyDisplayedWorkstations, m_currNodesMap and ResultNodes are changed
 * together so they describe the same set of workstations.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Management;
using System.Text;
using System.Threading;

using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.SDK.Groups;
using Obvilix.Server.TaskProcessor;
using Microsoft.ManagementConsole;
using System.Windows.Forms;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// Implements ITaskEventSubscriber so the task processor can call OnTaskEvent; the instance is
    /// registered in OnShow and removed in OnHide.
    /// </summary>
    internal class TaskStatusWorkstationListview : WorkstationsListView, ITaskEventSubscriber
    {
        /// <summary>
        /// Signature matches UpdateTaskStatus so it can be queued through SnapIn.BeginInvoke with
        /// the task id as its single argument.
        /// </summary>
        private delegate void UpdateDelegate(TaskId taskId);
        /// <summary>
        /// Used with SnapIn.Invoke to run DeleteSelectedWorkstations on the snap-in thread from the
        /// delete worker thread.
        /// </summary>
        private delegate void DeleteSelectedWorkstationsDelegate();

        /// <summary>
        /// Set once in OnInitialize; OnTaskEvent asserts it is non-null before queuing it.
        /// </summary>
        private UpdateDelegate m_updateDel;

        /// <summary>
        /// Maps each workstation currently shown to its result node and a mark-and-sweep flag;
        /// UpdateTaskStatus diffs the desired list against it, and the add and delete helpers keep
        /// it in step with m_currNodesMap and ResultNodes.
        /// </summary>
        private Dictionary<WorkstationId, ResultNodeInfo> m_currentlyDisplayedWorkstations;
        /// <summary>
        /// Pairs a displayed node with bTouchedFlag, which UpdateTaskStatus clears on every pass
        /// and sets for each workstation still in the desired list; entries left false are removed.
        /// </summary>
        private class ResultNodeInfo
        {
            public ResultNodeInfo(ResultNode rn, bool tf)
            {
                resultNode = rn;
                bTouchedFlag = tf;
            }
            public ResultNode resultNode;
            public bool bTouchedFlag;
        }

        //to store that if task is group action and user is user group.
        bool isGroupActionTaskOnUserGroup = false;
        /// <summary>
        /// Group of a scheduled group action, assigned in InitializeColumns and read again by
        /// OnShow.
        /// </summary>
        GroupId m_GroupId;

        protected TaskId m_taskId;
        protected TaskProcessorHelper m_consoleTaskProcessor;
        /// <summary>
        /// Selects which subset of the task's workstations this view shows and, in the add and
        /// update helpers, whether a failure message column is filled.
        /// </summary>
        protected ETaskNodeType m_eInfoType;
        private readonly Tracing m_Tracer = new Tracing("CoreConsole", "MMC3Snapin");

        #region --------------------------  CONTRUCTION  --------------------------
        /// <summary>
        /// The fields are assigned before base.OnInitialize because InitializeColumns reads
        /// m_taskId and m_consoleTaskProcessor, and the dictionary must exist before
        /// UpdateTaskStatus runs.
        /// </summary>
        protected override void OnInitialize(AsyncStatus status)
        {
            m_updateDel = UpdateTaskStatus;
            TaskNodeBase taskNode = (TaskNodeBase)ScopeNode;
            m_taskId = taskNode.TaskId;
            m_consoleTaskProcessor = taskNode.CoreClient.TaskProcessorHelper;
            m_eInfoType = taskNode.taskNodeType;
            m_currentlyDisplayedWorkstations = new Dictionary<WorkstationId, ResultNodeInfo>();

            base.OnInitialize(status);
            m_Tracer.Trace("In TaskStatusWorkstationListView.OnInitialize(): Status title = " + status.Title);

            // If this is a scheduled group action, don't update the workstation list as it will be out of date
            if (IsScheduledGroupAction() == false)
            {
                UpdateTaskStatus(m_taskId);
            }
        }

        /// <summary>
        /// True only when the task has a status, is in the future tense and its workstation summary
        /// carries a group id; a null task id or a missing status gives false. Example: a scheduled
        /// group action not yet run returns true, while the same task once running returns false.
        /// </summary>
        private bool IsScheduledGroupAction()
        {
            if (m_taskId != null)
            {
                TaskStatus taskStatus = m_consoleTaskProcessor.GetTaskStatus(m_taskId);
                if (taskStatus != null
                    && taskStatus.Tense == ETaskTense.Future //this line added for scheduled task
                    && taskStatus.WorkstationsSummary.GroupId != null)
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// For a scheduled group action the view gets no status or info columns; one node naming
        /// the group is added, column zero is widened to 400 and isGroupActionTaskOnUserGroup is
        /// set so later handlers skip their normal work. Otherwise, including when the task id is
        /// null, Status and Info columns are added.
        /// </summary>
        protected override void InitializeColumns()
        {
            TaskNodeBase taskNode = (TaskNodeBase)ScopeNode;
            Columns[0].Title = ConsoleResourceMgr.GetString("tag_tswl_ColumnWorkstation");
            Columns[0].SetWidth(125);
            if (m_taskId != null)
            {
                if (IsScheduledGroupAction())
                {
                    // IsScheduledGroupAction has just returned true, so the status and its group
                    // id were non-null on that call.
                    GroupId groupId = m_consoleTaskProcessor.GetTaskStatus(m_taskId).WorkstationsSummary.GroupId;

                    ResultNode redirectionNode = new ResultNode();

                    try
                    {
                        // An InvalidOperationException from the lookup is treated as an unknown
                        // group: a warning is traced and the node shows the "group not found" text
                        // instead of the formatted name.
                        string groupName = taskNode.CoreClient.GroupsManager.GetGroupInfo(groupId).Name;
                        redirectionNode.DisplayName = String.Format(ConsoleResourceMgr.GetString("tag_tswlv_GroupActionTask_RedirectToGroupAction"), groupName);
                    }
                    catch (System.InvalidOperationException)
                    {
                        m_tracer.Warning($"In TaskStatusWorkstationListView.GetGroupName(): ConsoleRootNode cannot find a GroupName for the given Group ID: \"{groupId}\"");
                        redirectionNode.DisplayName = ConsoleResourceMgr.GetString("tag_crn_GroupNotFound");
                    }

                    redirectionNode.ImageIndex = 29;
                    redirectionNode.Tag = m_GroupId;

                    // Result node collection changes are made under m_lockNodesCollections, as in
                    // the add and delete helpers.
                    lock (m_lockNodesCollections)
                    {
                        ResultNodes.Add(redirectionNode);
                    }

                    Columns[0].SetWidth(400);
                    // Checked by OnShow, OnHide and HandleSelectionChanged so this view skips task
                    // subscription and verb handling.
                    isGroupActionTaskOnUserGroup = true;
                    m_GroupId = groupId;
                }
                else
                {
                    Columns.Add(new MmcListViewColumn(ConsoleResourceMgr.GetString("tag_tswl_ColumnStatus"), 125));
                    Columns.Add(new MmcListViewColumn(ConsoleResourceMgr.GetString("tag_tswl_ColumnInfo"), 250));
                }
            }
            else
            {
                m_Tracer.Error("In TaskStatusWorkstationListView.OnInitialize(): Error getting the task Id from TaskStatusNode. ");
                Columns.Add(new MmcListViewColumn(ConsoleResourceMgr.GetString("tag_tswl_ColumnStatus"), 125));
                Columns.Add(new MmcListViewColumn(ConsoleResourceMgr.GetString("tag_tswl_ColumnInfo"), 250));
            }
        }

        /// <summary>
        /// Disposes m_dataStoreAccessEx after the base shutdown and clears it, so a second pass
        /// through here does nothing.
        /// </summary>
        protected override void OnShutdown(SyncStatus status)
        {
            base.OnShutdown(status);
            if (m_dataStoreAccessEx != null)
            {
                m_dataStoreAccessEx.Dispose();
                m_dataStoreAccessEx = null;
            }
        }

        /// <summary>
        /// For a group action view it only looks up the group name and returns, without
        /// subscribing. Otherwise it caches agent states for the workstations already in
        /// m_currNodesMap, refreshes, then subscribes so later activations and delayed requeues
        /// refresh the list; any exception is traced and rethrown.
        /// </summary>
        protected override void OnShow()
        {
            try
            {
                if (m_consoleTaskProcessor == null)
                {
                    m_Tracer.Error("About to use null m_consoleTaskManager");
                }
                else
                {
                    if (isGroupActionTaskOnUserGroup)
                    {
                        try
                        {
                            _ = ((ConsoleScopeNode)ScopeNode).CoreClient.GroupsManager.GetGroupInfo(m_GroupId).Name;
                        }
                        catch (System.InvalidOperationException)
                        {
                            m_Tracer.Warning($"In TaskStatusWorkstationListView.OnShow(): ConsoleRootNode cannot find a GroupName for the given Group ID: \"{m_GroupId}\"");
                            ConsoleResourceMgr.GetString("tag_crn_GroupNotFound");
                        }

                        return;
                    }
                    // Cache our list of WorksationIds
                    List<WorkstationId> WorkstationIds = new List<WorkstationId>();
                    // Keys are copied into a list because GetAgentState takes a List of ids.
                    foreach (WorkstationId key in m_currNodesMap.Keys)
                    {
                        WorkstationIds.Add(key);
                    }
                    m_cachedWksAgtState = m_wksManagementHelper.GetAgentState(WorkstationIds);

                    // Refreshing before subscribing means the list is current when events start to
                    // arrive.
                    UpdateTaskStatus(m_taskId);
                    m_consoleTaskProcessor.SubscribeToTaskEvents(m_taskId, ETaskEventType.Activation | ETaskEventType.RequeueAfterDelay,
                        this);
                    UpdateDescriptionBar();
                }
            }
            catch (Exception e)
            {
                m_Tracer.Error("Got exception in TaskStatusWorkstationsListview.OnShow()", e);
                throw e;
            }
        }

        /// <summary>
        /// Mirrors OnShow: group action views never subscribed, so they return early; other views
        /// unsubscribe this instance from the task's events.
        /// </summary>
        protected override void OnHide()
        {
            try
            {
                if (isGroupActionTaskOnUserGroup) return;//to avoid subscription of task and showing "TaskNotFoundException" on close the console.
                m_consoleTaskProcessor.UnsubscribeFromTaskEvents(m_taskId, this);
            }
            catch (Exception e)
            {
                m_Tracer.Error("Got exception in TaskStatusWorkstationsListview.OnHide()", e);
                throw e;
            }
        }
        #endregion



        #region --------------------------  UPDATE CURRENTLY DISPLAYED WORKSTATIONS  --------------------------

        //	update result nodes
        public void UpdateTaskStatus(TaskId taskId)
        {
            //	get the list of workstations to display
            IEnumerable<WorkstationTaskStatus> desiredListOfWorkstations = null;

            // Returns without changes if either the status or the workstation lists is null.
            // Otherwise it picks the subset for m_eInfoType, adds its ids to the datastore filter,
            // sorts each workstation into add, update or remove lists and applies them. It is
            // called from OnInitialize, OnShow, OnLksDeletion and, through BeginInvoke, from task
            // events.
            TaskStatus taskStatus = m_consoleTaskProcessor.GetTaskStatus(taskId);
            TaskWorkstations taskWorkstations = m_consoleTaskProcessor.GetTaskWorkstationsStatus(taskId);
            if (taskStatus == null || taskWorkstations == null)
            {
                return;
            }

            switch (m_eInfoType)
            {
                case ETaskNodeType.all:
                    {
                        desiredListOfWorkstations = taskWorkstations.All;
                        break;
                    }
                case ETaskNodeType.pending:
                    {
                        desiredListOfWorkstations = taskWorkstations.Pending;
                        break;
                    }
                case ETaskNodeType.active:
                    {
                        desiredListOfWorkstations = taskWorkstations.Active;
                        break;
                    }
                case ETaskNodeType.succeeded:
                    {
                        desiredListOfWorkstations = taskWorkstations.Succeeded;
                        break;
                    }
                case ETaskNodeType.failed:
                    {
                        // The failed view also shows workstations that cannot run; Union drops
                        // entries that compare equal, so an entry present in both lists appears
                        // once.
                        desiredListOfWorkstations = taskWorkstations.Failed.Union(taskWorkstations.CannotRun);
                        break;
                    }
                default:
                    {
                        m_Tracer.Error("bad node type");
                        break;
                    }
            }

            var workstationIDs = from workstation in desiredListOfWorkstations select workstation.WorkstationId;
            // Adds the workstation ids of the chosen subset to the datastore filter before the
            // filter is assigned back.
            m_dataStoreAccessEx.Filter.AddWorkstations(workstationIDs); 
            m_dataStoreAccessEx.Filter = m_dataStoreAccessEx.Filter; //to force the refresh

            List<WorkstationTaskStatus> workstationsToAdd = new List<WorkstationTaskStatus>();
            List<WorkstationTaskStatus> workstationsToUpdate = new List<WorkstationTaskStatus>();
            List<WorkstationId> workstationsToRemove = new List<WorkstationId>();

            // The whole diff and apply runs under m_lock_SyncCacheWksAgentState, and the node
            // changes take m_lockNodesCollections inside it.
            lock (m_lock_SyncCacheWksAgentState)
            {
                // Mark-and-sweep: clear every flag, set it for each workstation still wanted, then
                // collect those left false. Example: shown {A, B} and desired {B, C} gives remove
                // A, update B and add C.
                foreach (KeyValuePair<WorkstationId, ResultNodeInfo> entry in m_currentlyDisplayedWorkstations)
                {
                    entry.Value.bTouchedFlag = false;
                }
                foreach (WorkstationTaskStatus wrkstationTaskStatus in desiredListOfWorkstations)
                {
                    if (m_currentlyDisplayedWorkstations.ContainsKey(wrkstationTaskStatus.WorkstationId))
                    {
                        workstationsToUpdate.Add(wrkstationTaskStatus);
                    }
                    else
                    {
                        workstationsToAdd.Add(wrkstationTaskStatus);
                    }

                    // New workstations are not flagged here; AddNewResultNodes creates their
                    // entries with the flag false, and the next pass resets all flags anyway.
                    if (m_currentlyDisplayedWorkstations.ContainsKey(wrkstationTaskStatus.WorkstationId))
                    {
                        m_currentlyDisplayedWorkstations[wrkstationTaskStatus.WorkstationId].bTouchedFlag = true;
                    }
                }

                foreach (KeyValuePair<WorkstationId, ResultNodeInfo> entry in m_currentlyDisplayedWorkstations)
                {
                    if (entry.Value.bTouchedFlag == false)
                    {
                        workstationsToRemove.Add(entry.Key);
                    }
                }

                // Removals are applied before updates and additions, each only when its list is
                // non-empty.
                if (workstationsToRemove != null && (workstationsToRemove.Count > 0))
                {
                    DeleteOldResultNodes(workstationsToRemove);
                }
                if (workstationsToUpdate != null && (workstationsToUpdate.Count > 0))
                {
                    UpdateExistingResultNodes(workstationsToUpdate);
                }
                if (workstationsToAdd != null && (workstationsToAdd.Count > 0))
                {
                    AddNewResultNodes(workstationsToAdd);
                }
            }
            // Runs outside the lock, after the node set has changed.
            UpdateDescriptionBar();
        }
        #endregion


        #region --------------------------  MANAGE MENU  --------------------------
        /// <summary>
        /// Update Actions menu and Action toolbar
        /// </summary>
        protected override void LvSetSelectionStandardVerbs(bool bManaged)
        {
            // The cast on the next line relies on this scope node type.
            m_tracer.Assert(ScopeNode is TaskStatusNode, "ScopeNode must be of type TaskStatusNode");
            TaskId taskId = ((TaskStatusNode)ScopeNode).TaskId;

            // Check for Group Action Tasks.
            bool activateEnabled;
            bool pauseEnabled;
            // The verbs follow the task state, not the selected computers. Copy, Cut, Delete and
            // Properties go with "activate", and Paste goes with "pause".
            TaskStatus tStatus = ((ConsoleScopeNode)ScopeNode).CoreClient.TaskProcessorHelper.GetTaskStatus(m_taskId);
            // A task whose summary carries a group id gets neither set of verbs; for other tasks
            // Paste is allowed, and the activate group is allowed only while the task is still in
            // the future tense.
            Boolean bIsGroupActionTask = false;
            if(null != tStatus.WorkstationsSummary.GroupId)
            {
                bIsGroupActionTask = true;
            }
            //Disable activate and pause buttons for Group Action Tasks.

            //for scheduled group action.
            if (bIsGroupActionTask)
            {
                activateEnabled = false;
                pauseEnabled = false;
            }
            else
            {
                pauseEnabled = true;

                if (tStatus.Tense == ETaskTense.Future)
                {
                    activateEnabled = true;
                }
                else
                {
                    activateEnabled = false;
                }
            }


            //to stop deletion, activation, pausing of public tasks if current user is not admin.
            bool currentUserCanModifyTask = DoesCurrentUserCanModifyTask(m_taskId);
            // Both groups also need modify rights. With them, a future non-group task enables
            // Copy, Cut, Delete, Properties and Paste, and a running or finished one enables Paste
            // only; without them all five are cleared.
            if (activateEnabled && currentUserCanModifyTask)
            {
                SelectionData.EnabledStandardVerbs |= StandardVerbs.Copy | StandardVerbs.Cut | StandardVerbs.Delete;
                SelectionData.EnabledStandardVerbs |= StandardVerbs.Properties;
            }
            else
            {
                SelectionData.EnabledStandardVerbs &= ~(StandardVerbs.Copy | StandardVerbs.Cut | StandardVerbs.Delete);
                SelectionData.EnabledStandardVerbs &= ~StandardVerbs.Properties;
            }
            if (pauseEnabled && currentUserCanModifyTask)
            {
                SelectionData.EnabledStandardVerbs |= StandardVerbs.Paste;
            }
            else
            {
                SelectionData.EnabledStandardVerbs &= ~StandardVerbs.Paste;
            }
        }
        /// <summary>
        /// this function checks whether the current user may modify the task.
        /// </summary>
        /// <param name="taskId">requested task id.</param>
        /// <returns>true if user may modify the task.</returns>
        private bool DoesCurrentUserCanModifyTask(TaskId taskId)
        {
            // Users with the canModifyTask core privilege always pass. Others pass only if they
            // are active and their logged-in service user name matches the task owner's name,
            // ignoring case under the current culture. Example: an active user whose name differs
            // from the owner's only in letter case gets true.
            if (!CoreClient.DoesCurrentUserHaveCorePrivilege("canModifyTask"))
            {
                TaskStatus taskStatus = CoreClient.TaskProcessor.GetTaskStatus(taskId);
                string userName = this.CoreClient.MembershipManagerProxy.GetLoggedInServiceUserName();
                bool currentUserIsActiveWorkstationUser = CoreClient.MembershipManagerProxy.IsActive(userName);
                bool currentUserIsOwner = userName.Equals(taskStatus.Owner.Name, System.StringComparison.CurrentCultureIgnoreCase);

                if (!currentUserIsActiveWorkstationUser || !currentUserIsOwner)
                    return false;
            }
            return true;
        }


        #endregion


        #region --------------------------  MANAGE DISPLAYED WORKSTATIONS  --------------------------
        /// <summary>
        /// For each new workstation it builds a node with the state text as the first sub-item and,
        /// in the failed view or for failed entries in the all view, the failure message as the
        /// second. It then registers the node in m_currentlyDisplayedWorkstations, ResultNodes and
        /// m_currNodesMap. Callers pass only ids not already shown, since both maps use Add.
        /// </summary>
        private void AddNewResultNodes(System.Collections.Generic.List<WorkstationTaskStatus> workstationsToAdd)
        {
            foreach (WorkstationTaskStatus wts in workstationsToAdd)
            {
                //	create a result node
                ResultNode rn = new ResultNode();
                rn.DisplayName = wts.WorkstationDisplayName;
                // Compares the display name with the configured core host name, ignoring case, to
                // choose between two icon indices.
                if (wts.WorkstationDisplayName.Equals(CoreClient.Configuration.Core.HostName, System.StringComparison.InvariantCultureIgnoreCase))
                {
                    rn.ImageIndex = 36;
                }
                else
                {
                    rn.ImageIndex = 49;
                }
                rn.Tag = wts.WorkstationId;
                String wksStateStr = GetWksStateString(wts.WksState);
                rn.SubItemDisplayNames.Add(wksStateStr);
                // A failed row in the all view also gets the message; pending, active and
                // succeeded rows there keep a single sub-item.
                if (m_eInfoType == ETaskNodeType.failed
                    || (m_eInfoType == ETaskNodeType.all
                        && wts.WksState == EWksState.Failed))
                {
                    String strResult = wts.ActionResult.FailureMessage;
                    rn.SubItemDisplayNames.Add(strResult);
                }

                // Created with the flag false; UpdateTaskStatus clears all flags at the start of
                // each pass, so this initial value does not affect removal.
                ResultNodeInfo resultNodeInfo = new ResultNodeInfo(rn, false);

                m_currentlyDisplayedWorkstations.Add(wts.WorkstationId, resultNodeInfo);

                //	add it to the view
                lock (m_lockNodesCollections)
                {
                    this.ResultNodes.Add(rn);
                    m_currNodesMap.Add(wts.WorkstationId, rn);
                }
            }
        }


        /// <summary>
        /// Updates sub-items in place rather than replacing nodes. The state text goes in slot
        /// zero, and the failure message goes in slot one under the same condition as in
        /// AddNewResultNodes; each is appended when missing and written only when it differs.
        /// </summary>
        private void UpdateExistingResultNodes(System.Collections.Generic.List<WorkstationTaskStatus> workstationsToUpdate)
        {
            foreach (WorkstationTaskStatus wts in workstationsToUpdate)
            {
                ResultNode rn = m_currentlyDisplayedWorkstations[wts.WorkstationId].resultNode;

                String wksStateStr = GetWksStateString(wts.WksState);
                // The count is read before any append. Example: with no sub-items, slot zero is
                // added while sideItemCount stays 0, so the message check below appends slot one
                // and the two values land in the right order.
                int sideItemCount = rn.SubItemDisplayNames.Count;
                if (sideItemCount < 1)
                {
                    rn.SubItemDisplayNames.Add(wksStateStr);
                }
                else if (rn.SubItemDisplayNames[0] != wksStateStr)
                {
                    rn.SubItemDisplayNames[0] = wksStateStr;
                }

                if (m_eInfoType == ETaskNodeType.failed
                    || (m_eInfoType == ETaskNodeType.all
                        && wts.WksState == EWksState.Failed))
                {
                    String strResult = wts.ActionResult.FailureMessage;
                    if (sideItemCount < 2)
                    {
                        rn.SubItemDisplayNames.Add(strResult);
                    }
                    else if (rn.SubItemDisplayNames[1] != strResult)
                    {
                        rn.SubItemDisplayNames[1] = strResult;
                    }
                }
            }
        }

        /// <summary>
        /// Ignores ids not present in m_currentlyDisplayedWorkstations, and removes the tracking
        /// entry even when its node is null.
        /// </summary>
        private void DeleteOldResultNodes(System.Collections.Generic.List<WorkstationId> workstationsToRemove)
        {
            foreach (WorkstationId wid in workstationsToRemove)
            {
                if (m_currentlyDisplayedWorkstations.ContainsKey(wid))
                {
                    //	remove node for specified taskStatus from the list view
                    ResultNode currentResultNode = m_currentlyDisplayedWorkstations[wid].resultNode;
                    if (currentResultNode != null)
                    {
                        lock (m_lockNodesCollections)
                        {
                            //	remove node from list view
                            ResultNodes.Remove(currentResultNode);
                            //	and remove it from node map
                            m_currNodesMap.Remove(wid);
                        }
                    }

                    //	remove from our currently diplayed collection
                    m_currentlyDisplayedWorkstations.Remove(wid);

                }
            }
        }
        #endregion


        #region --------------------------  SUBSCRIPTION  --------------------------

        /// <summary>
        /// The refresh is queued to the snap-in thread with BeginInvoke rather than run in the
        /// caller's context, and the caller does not wait for it. Both subscribed event kinds
        /// trigger the same refresh, and any other value is traced.
        /// </summary>
        public void OnTaskEvent(TaskId taskId, Task task, ETaskEventType taskEventType)
        {
            //	refresh status for still running tasks
            m_Tracer.Assert(m_updateDel != null, "OnTaskEvent");
            // Flags are tested bitwise, so a value carrying Activation takes the first branch even
            // if other flags are set.
            if ((taskEventType & ETaskEventType.Activation) != 0)
            {
                SnapIn.BeginInvoke(m_updateDel, new object[] { taskId });
            }
            else if ((taskEventType & ETaskEventType.RequeueAfterDelay) != 0)
            {
                SnapIn.BeginInvoke(m_updateDel, new object[] { taskId });
            }
            else
            {
                m_Tracer.Error("Unexpected event in OnTaskEvent: " + taskEventType.ToString());
            }
        }
        #endregion


        #region --------------------------  TOOLS  --------------------------
        /// <summary>
        /// Maps each state to a resource tag and returns the localized text for it.
        /// </summary>
        private String GetWksStateString(EWksState wksState)
        {
            string tag = "";
            switch (wksState)
            {
                case EWksState.Invalid:
                    tag = "tag_ts_invalid";
                    break;
                case EWksState.Pending:
                    tag = "tag_ts_pending";
                    break;
                case EWksState.Active:
                    tag = "tag_ts_active";
                    break;
                case EWksState.Succeeded:
                    tag = "tag_ts_succeeded";
                    break;
                case EWksState.Failed:
                    tag = "tag_ts_failed";
                    break;
                case EWksState.CannotRun:
                    tag = "tag_ts_cannotRun";
                    break;
            }
            return (ConsoleResourceMgr.GetString(tag));
        }

        #endregion


        #region --------------------------  OVER-RIDEN EVENTS  --------------------------

        /// <summary>
        /// Group action views hold only the redirection node, so selection changes are not passed
        /// to the base handler.
        /// </summary>
        protected override void HandleSelectionChanged(SyncStatus status, AgentState selectionContains, List<WorkstationId> selectedWorkstations)
        {
            if (isGroupActionTaskOnUserGroup) return;//will not display verb menu for usergroup
            base.HandleSelectionChanged(status, selectionContains, selectedWorkstations);
        }

        /// <summary>
        /// Writes the task id, the all-workstations flag and the ids of the selected nodes, whose
        /// Tag holds the WorkstationId set in AddNewResultNodes. Failures are traced and not
        /// rethrown.
        /// </summary>
        protected override void WriteClipboardData(WritableSharedData writableSharedData)
        {
            try
            {
                //Write the TaskId
                SelectionData.WriteTaskId(writableSharedData, m_taskId);

                //Write all agents option
                SelectionData.WriteAllWorkstationsFlag(writableSharedData, IsAllWorkstationsSelected());

                //Write the selected workstations
                var selectedWorkstations = from resultNode in SelectedNodes.OfType<Node>() select (WorkstationId)resultNode.Tag;
                SelectionData.WriteWorkstations(writableSharedData, selectedWorkstations, ((TaskNodeBase)ScopeNode).CoreClient.WorkstationManager);
            }
            catch (System.Exception ex)
            {
                m_Tracer.Error("In TaskStatusWorkstationListview: Method: WriteClipboardData", ex);
            }
        }

        /// <summary>
        /// Cut is refused when every displayed node is selected, so the base cut runs only for a
        /// proper subset.
        /// </summary>
        protected override void OnCut(object selectionObject, AsyncStatus status)
        {
            //Don't enable "Cut" if all the workstations are selected
            if (SelectedNodes.Count == ResultNodes.Count)
            {
                return;
            }

            //Call the base OnCut only if we have to enable it
            base.OnCut(selectionObject, status);
        }

        /// <summary>
        /// The work moves to a new thread, so OnDelete returns at once; that thread locks the task
        /// and calls back into the snap-in thread.
        /// </summary>
        protected override void OnDelete(SyncStatus status)
        {

            Thread thread = new System.Threading.Thread(new ThreadStart(DeleteWorkstationNodeThreadProc));
            thread.Start();

        }

        /// <summary>
        /// Runs on its own thread, so MessageBox.Show blocks only that thread.
        /// </summary>
        private void TaskInUseErrorDelegate(object message)
        {
            string messageTitle = ConsoleResourceMgr.GetString("tag_tn_TaskInUseMessageTitle");
            MessageBox.Show(message.ToString(),
                            messageTitle,
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);

        }

        /// <summary>
        /// Uses the same title as the task-in-use message but is shown through the snap-in.
        /// </summary>
        private void DisplayTaskEditFailedMessageDelegate(object message)
        {
            string messageTitle = ConsoleResourceMgr.GetString("tag_tn_TaskInUseMessageTitle");
            SnapIn.ShowMessageBox(message.ToString(),
                                             messageTitle,
                                             MessageBoxButtons.OK,
                                             MessageBoxIcon.Error);

        }


        /// <summary>
        /// The order is the rights check, then the task lock, then the work on the snap-in thread,
        /// with the lock released in finally. If the user lacks rights, or LockTask returns null
        /// because the task is being edited, an error box is shown on a separate thread and nothing
        /// is deleted.
        /// </summary>
        private void DeleteWorkstationNodeThreadProc()
        {
            LockId taskLockId = null;
            try
            {
                //to stop deletion, activation, pausing of public tasks if current user is not admin.
                if (!DoesCurrentUserCanModifyTask(m_taskId))
                {
                    string message = ConsoleResourceMgr.GetString("tag_csn_PermissionDenied");
                    Thread thread = new System.Threading.Thread(new ParameterizedThreadStart(DisplayTaskEditFailedMessageDelegate));
                    thread.Start(message);
                    return;
                }

                TaskProcessorHelper taskProcessor = ((ConsoleScopeNode)ScopeNode).CoreClient.TaskProcessorHelper;
                taskLockId = CoreClient.TaskProcessorHelper.LockTask(m_taskId);
                if (taskLockId == null)//Task is being edited
                {
                    TaskStatus taskStatus = taskProcessor.GetTaskStatus(m_taskId);
                    string message = String.Format(ConsoleResourceMgr.GetString("tag_tn_TaskInUseMessage"), taskStatus.Name);

                    Thread thread = new System.Threading.Thread(new ParameterizedThreadStart(TaskInUseErrorDelegate));
                    thread.Start(message);
                    return;
                }
                //cal the function on UI thread of main console.
                if (SnapIn.InvokeRequired)
                {
                    // Invoke, unlike BeginInvoke, waits until DeleteSelectedWorkstations finishes,
                    // so the lock released in finally covers the whole deletion.
                    SnapIn.Invoke(new DeleteSelectedWorkstationsDelegate(DeleteSelectedWorkstations));
                }
                else
                {
                    DeleteSelectedWorkstations();
                }
            }
            catch (System.Exception ex)
            {
                m_tracer.Error("Got Exception in TaskStatusWorkstationListView.DeleteWorkstationNodeThreadProc.", ex);
                throw;
            }
            finally
            {
                if (taskLockId != null)
                {
                    CoreClient.TaskProcessorHelper.UnlockTask(taskLockId, m_taskId);
                }
            }
        }

        /// <summary>
        /// Runs on the snap-in thread while the task lock is held. If every workstation of the task
        /// is selected, the user is asked whether to delete the whole task; otherwise whether to
        /// remove only the selected ones. Both prompts default to the second button, No.
        /// </summary>
        private void DeleteSelectedWorkstations()
        {
            TaskProcessorHelper taskProcessor = ((ConsoleScopeNode)ScopeNode).CoreClient.TaskProcessorHelper;

            var status = new CustomStatus();
            status.Title = ConsoleResourceMgr.GetString("tag_tswlv_deleteWorkstationsAction");
            status.Start(ScopeNode);
            status.ReportProgress(0, 0, ConsoleResourceMgr.GetString("tag_tswlv_waitingForConfirmation"));

            if (SelectedNodes.Count > 0)
            {
                string deleteWksQueryMsg = ConsoleResourceMgr.GetString("tag_tswlv_DeleteWksQueryMsg");
                string deleteWksQueryTitle = ConsoleResourceMgr.GetString("tag_cl_EnterpriseConsoleCore");

                string message = ConsoleResourceMgr.GetString("tag_tswlv_DeleteAllWks_DeleteTask_QueryMsg");
                string title = ConsoleResourceMgr.GetString("tag_cl_EnterpriseConsoleCore");

                // Compares against TotalWorkstations from the task summary, not the nodes in this
                // view. Example: a failed view showing 3 of 10 workstations with all 3 selected
                // asks to remove those 3 rather than delete the task.
                if (SelectedNodes.Count == taskProcessor.GetTaskStatus(m_taskId).WorkstationsSummary.TotalWorkstations)
                {
                    DialogResult result = SnapIn.ShowMessageBox(message, title, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
                    if (DialogResult.No == result)
                    {
                        //Cancel selected
                        string cancelationText = ConsoleResourceMgr.GetString("tag_wlv_cancelled"); // "Cancelled";
                        status.Complete(cancelationText, false);
                        return;
                    }
                    //'Delete Task'
                    taskProcessor.DeleteTask(m_taskId);
                    return;
                }

                DialogResult result2 = SnapIn.ShowMessageBox(deleteWksQueryMsg, deleteWksQueryTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
                if (DialogResult.Yes == result2)
                {
                    int nStep = 0;
                    // Progress goes from 0 to nTotal-1 while the list is built; the removal call
                    // itself reports no progress.
                    int nTotal = SelectedNodes.Count;


                    List<WorkstationInfo> wksInfoList = new List<WorkstationInfo>();
                    foreach (ResultNode resultNode in SelectedNodes)
                    {
                        status.ReportProgress(nStep, nTotal, "");
                        nStep++;
                        WorkstationInfo workstationInfo = new WorkstationInfo((WorkstationId)resultNode.Tag, resultNode.DisplayName);
                        wksInfoList.Add(workstationInfo);
                    }
                    taskProcessor.RemoveWorkstationsFromTask(m_taskId, wksInfoList);
                    nStep += wksInfoList.Count;
                }
                else
                {
                    //Cancel selected
                    string cancelationText = ConsoleResourceMgr.GetString("tag_wlv_cancelled");
                    status.Complete(cancelationText, false);
                }
            }
            // Reached after removal, after declining the removal prompt, and when nothing is
            // selected.
            status.Complete("", true);
        }

        //implementation of refresher.
        protected override List<WorkstationId> LvGetWorkstationsToRefresh()
        {
            // Returns the ids of the subset for m_eInfoType, or an empty list when the workstation
            // lists are unavailable. Unlike UpdateTaskStatus, the failed view here uses only the
            // Failed list.
            List<WorkstationId> workstations = new List<WorkstationId>();

            WorkstationTaskStatus[] listOfWorkstations = null;
            TaskWorkstations taskWorkstations = m_consoleTaskProcessor.GetTaskWorkstationsStatus(m_taskId);
            TaskStatus taskStatus = m_consoleTaskProcessor.GetTaskStatus(m_taskId);
            if (taskWorkstations == null)
            {
                return workstations;
            }
            switch (m_eInfoType)
            {
                case ETaskNodeType.all:
                    {
                        listOfWorkstations = taskWorkstations.All;
                        break;
                    }
                case ETaskNodeType.pending:
                    {
                        listOfWorkstations = taskWorkstations.Pending;
                        break;
                    }
                case ETaskNodeType.active:
                    {
                        listOfWorkstations = taskWorkstations.Active;
                        break;
                    }
                case ETaskNodeType.succeeded:
                    {
                        listOfWorkstations = taskWorkstations.Succeeded;
                        break;
                    }
                case ETaskNodeType.failed:
                    {
                        listOfWorkstations = taskWorkstations.Failed;
                        break;
                    }
                default:
                    {
                        m_Tracer.Error("bad node type");
                        break;
                    }
            }

            foreach (WorkstationTaskStatus workstation in listOfWorkstations)
            {
                workstations.Add(workstation.WorkstationId);
            }

            return workstations;
        }

        protected override void OnLksDeletion(object sender, ChangeEventArgs arg)
        {
            // Rebuilds the displayed list through UpdateTaskStatus, with its usual diff, whenever
            // this deletion event fires.
            UpdateTaskStatus(m_taskId);
        }
        #endregion

    }
}
