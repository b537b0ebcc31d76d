/*
 * Shows a two-column MMC report view that summarises one task and offers re-run actions for
 * finished tasks. The summary covers the task's identity, workstation counts, timing, schedule and
 * action details. OnInitialize resolves the task and its action info. UpdateTaskStatus then
 * rebuilds every row from a fresh TaskStatus, both on show and whenever a subscribed task event is
 * sent back through SnapIn.BeginInvoke. A Timer calls UpdateTimes every 500 ms to refresh the
 * elapsed and remaining rows, and it shares m_currentTaskStatus and the timer itself under
 * m_syncObj. Selecting the total, succeeded or failed row of a past task adds a re-execute action
 * whose string tag OnSelectionAction reads to create and enqueue a new present-tense task.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Threading;
using System.ComponentModel;

using Microsoft.ManagementConsole;

using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;
using Obvilix.Console.Common;
using Obvilix.Common.Loadins;

namespace Obvilix.Console.MMC
{
    internal class TaskStatusSummaryListview : TaskStatusListview, ITaskEventSubscriber
    {
        /// <summary>
        /// Shown in place of a time or schedule when the task has none to display.
        /// </summary>
        private readonly string NotApplicable = ConsoleResourceMgr.GetString("tag_mmc_activeTaskSummaryView_na");

        /// <summary>
        /// Value rows that UpdateTimes refreshes; they are assigned only when a present-tense task
        /// is rendered, and AddResultNode returns them so their value can be rewritten in place.
        /// </summary>
        ResultNode m_elapsedTimeResultNode;
        ResultNode m_remainingTimeResultNode;

        Tracing m_Tracer = new Tracing("CoreConsole", "MMC3Snapin");
        /// <summary>
        /// Latest status read by UpdateTaskStatus, null when the task has gone; written and read
        /// only under m_syncObj because the timer callback reads it off the snap-in thread.
        /// </summary>
        TaskStatus m_currentTaskStatus = null;
        readonly object m_syncObj = new object();
        /// <summary>
        /// Refresh timer, null while hidden; replaced on every UpdateTimes call and disposed in
        /// OnHide.
        /// </summary>
        Timer m_updateTimes;
        readonly TimeSpan UpdateFrequency = TimeSpan.FromMilliseconds(500);
        /// <summary>
        /// Indexes of the label column and the single value column; each row's value is its
        /// sub-item 0, which shows under colValue.
        /// </summary>
        const Int32 colName = 0;
        const Int32 colValue = 1;
        ActionInfo m_ActionInfo;
        /// <summary>
        /// Looked up on each access from the scope node's core client rather than cached.
        /// </summary>
        ITaskProcessor TaskProcessor
        { 
            get
            {
                return ScopeNode.CoreClient.TaskProcessor;
            }
        }

        /// <summary>
        /// Hides the base property with a cast; OnInitialize also casts the same node to
        /// TaskNodeBase, so the node behind this view must be usable as both or the casts throw
        /// InvalidCastException.
        /// </summary>
        public new ConsoleScopeNode ScopeNode
        {
            get
            {
                return (ConsoleScopeNode)base.ScopeNode;
            }
        }

        protected override void OnInitialize(AsyncStatus status)
        {
            base.OnInitialize(status);
            var relatedNode = (TaskNodeBase)base.ScopeNode;
            // Task id and node type come from the TaskNodeBase this view is attached to.
            m_taskId = relatedNode.TaskId;
            m_eInfoType = relatedNode.taskNodeType; 
            // Reads the action id from the current task status and resolves its ActionInfo through
            // the loadin of the action's product; AddTaskInformationNodes depends on m_ActionInfo
            // for the description and product icon.
            ActionId actionId = TaskProcessor.GetTaskStatus(m_taskId).TaskActionParams.ActionId;
            m_ActionInfo = ScopeNode.CoreClient.LoadinManager.FindLoadin(actionId.ProductId).GetActionInfo(actionId);

            // Placeholder header; UpdateTaskStatus replaces it with a title naming the task.
            Columns[colName].Title = " ";

            // Adds the value column so that colValue exists before its width is set below.
            Columns.Add(new MmcListViewColumn(ConsoleResourceMgr.GetString("tag_tssl_ValueColumnTitle")));
            Columns[colName].SetWidth(200);
            Columns[colValue].SetWidth(400);

            this.Mode = MmcListViewMode.Report;
            // Fills the rows now; OnShow repeats this and then subscribes to task events.
            UpdateTaskStatus(m_taskId);
        }

        protected override void OnSelectionChanged(SyncStatus status)
        {
            // With nothing selected the actions pane is emptied; otherwise the selection data is
            // refreshed with a multi-selection flag and UpdateActions rebuilds its items.
            if (SelectedNodes.Count == 0)
            {
                SelectionData.Clear();
            }
            else
            {
                SelectionData.Update(null, SelectedNodes.Count > 1, null, null);
                UpdateActions();


            }
            base.OnSelectionChanged(status);
        }

        protected void UpdateActions()
        {
            // Re-execute actions are offered only for a finished task and a single selected row.
            // The row is identified by comparing its display name with the same resource strings
            // AddTaskWorkstationNodes used as labels, so renaming those labels changes which rows
            // get actions.
            TaskStatus taskStatus = TaskProcessor.GetTaskStatus(m_taskId);

            // Cleared first so rows without actions leave an empty pane rather than stale items.
            SelectionData.ActionsPaneItems.Clear();

            if (taskStatus.Tense.Equals(ETaskTense.past) && SelectedNodes.Count == 1)
            {
                if (SelectedNodes[0].DisplayName.Equals(ConsoleResourceMgr.GetString("tag_tssl_TotalWorsktations")))
                {
                    // The total row maps to summary, which GetReExecuteActions treats as
                    // re-running every workstation.
                    GetReExecuteActions(ETaskNodeType.summary, taskStatus);
                }
                else if (SelectedNodes[0].DisplayName.Equals(ConsoleResourceMgr.GetString("tag_tssl_Succeeded")))
                {
                    GetReExecuteActions(ETaskNodeType.succeeded, taskStatus);
                }
                else if (SelectedNodes[0].DisplayName.Equals(ConsoleResourceMgr.GetString("tag_tssl_Failed")))
                {
                    GetReExecuteActions(ETaskNodeType.failed, taskStatus);
                }
            }
        }
        protected override void OnShow()
        {
            try
            {
                // Rebuilds before subscribing; the subscription covers start, status change and
                // completion, which OnTaskEvent all handle the same way.
                base.OnShow();
                UpdateTaskStatus(m_taskId);
                TaskProcessor.SubscribeToTaskEvents(m_taskId, ETaskEventType.taskCompleted | ETaskEventType.taskStarted |
                                                              ETaskEventType.statusChanged, this);
            }
            catch (Exception e)
            {
                m_Tracer.Error("Got exception in TaskStatusSummaryListview.OnShow()", e);
                throw e;
            }
        }
        protected override void OnHide()
        {
            try
            {
                base.OnHide();
                // Stops event delivery and the refresh timer while hidden; the timer is disposed
                // under the same lock UpdateTimes holds while it replaces the timer.
                TaskProcessor.UnsubscribeFromTaskEvents(m_taskId, this);
                lock (m_syncObj)
                {
                    if (m_updateTimes != null)
                    {
                        m_updateTimes.Dispose();
                        m_updateTimes = null;
                    }
                }
            }
            catch(Exception e)
            {
                m_Tracer.Error("Got exception in TaskStatusSummaryListview.OnHide().", e);
                throw e;
            }
        }

        public void UpdateTaskStatus(TaskId taskId)
        {
            // Called from OnInitialize, from OnShow and, through BeginInvoke, from OnTaskEvent.
            TaskStatus taskStatus = TaskProcessor.GetTaskStatus(taskId);
            
            // Stored even when null so the timer callback stops writing times for a task that no
            // longer exists.
            lock (m_syncObj)
            {
                m_currentTaskStatus = taskStatus;
            }

            //The task could be removed between OnTaskEvent() and UpdateTaskStatus()
            if (taskStatus == null)
            {
                return;
            }

            // All rows are rebuilt from scratch in a fixed order (information, workstations,
            // timing, scheduling, details), with blank separator rows between the first four
            // groups.
            ResultNodes.Clear();

            // The resource string holds a format placeholder filled with the task name.
            this.Columns[colName].Title = string.Format(ConsoleResourceMgr.GetString("tag_tssl_TaskStatusFirstColumnTitle"), taskStatus.Name);
            AddTaskInformationNodes(taskStatus);
            AddBlankResultNode();
            AddTaskWorkstationNodes(taskStatus);
            AddBlankResultNode();
            AddTaskTimingNodes(taskStatus);
            AddBlankResultNode();
            AddTaskSchedulingNodes(taskStatus);
            AddTaskDetails(taskStatus);
            // Fills the elapsed and remaining times immediately and restarts the periodic timer.
            UpdateTimes(null);
        }

        private void AddTaskWorkstationNodes(TaskStatus taskStatus)
        {
            int totalWorkstationsRaw = taskStatus.WorkstationsSummary.TotalWorkstations;
            int pendingWorkstationsRaw = taskStatus.WorkstationsSummary.PendingWorkstations;
            int activeWorkstationsRaw = taskStatus.WorkstationsSummary.ActiveWorkstations;
            int succeedWorkstationsRaw = taskStatus.WorkstationsSummary.SucceededWorkstations;
            int failedWorkstationsRaw = taskStatus.WorkstationsSummary.FailedWorkstations;
            int cannotRunWorkstationsRaw = taskStatus.WorkstationsSummary.CannotRunWorkstations;
            // Workstations that could not run are counted as failed in this view, e.g. 2 failed
            // plus 1 cannot-run shows 3.
            failedWorkstationsRaw += cannotRunWorkstationsRaw;

            int succeedPercentageComplete = 0;
            int failedPercentageComplete = 0;

            // With no workstations both percentages stay 0, avoiding a division by zero. Division
            // is in float and then truncated: 3 succeeded of 7 gives 42.857 and shows 42, so the
            // shown percentages need not add up to 100.
            if (totalWorkstationsRaw > 0)
            {
                float totalWorkstationsFloat = totalWorkstationsRaw;
                succeedPercentageComplete = (int)(succeedWorkstationsRaw / totalWorkstationsFloat * 100);
                failedPercentageComplete = (int)(failedWorkstationsRaw / totalWorkstationsFloat * 100);
            }
            bool invalidGroupId = false;
            string groupDisplayName = string.Empty;
            bool showGroup;

            // A null group id means the task targets no group, and no group row is shown.
            GroupId groupId = taskStatus.WorkstationsSummary.GroupId;
            if (groupId == null)
            {
                showGroup = false;
            }
            else
            {
                showGroup = true;
                // An InvalidOperationException from the group lookup is treated as a missing
                // group: the name becomes the not-found text, and invalidGroupId marks it for the
                // future-task branch.
                try
                {
                    groupDisplayName = ScopeNode.CoreClient.GroupsManager.GetGroupInfo(groupId).Name;
                }
                catch (System.InvalidOperationException)
                {
                    // This can be normal if we have already deleted the group in the past
                    m_Tracer.Warning("In TaskStatusSummaryListview.UpdateTaskStatus(): ConsoleRootNode cannot find a GroupName for the given Group ID: \"" + groupId.ToString() + "\"");
                    groupDisplayName = ConsoleResourceMgr.GetString("tag_crn_GroupNotFound");
                    invalidGroupId = true;
                }
            }

            // A scheduled group task shows no counts; its total row instead names the group or
            // reports it missing, and the pending, active, succeeded and failed rows below are all
            // skipped for future tense.
            if (taskStatus.Tense == ETaskTense.future && showGroup)
            {
                String totalWorkstationText;
                if (invalidGroupId)
                {
                    totalWorkstationText = ConsoleResourceMgr.GetString("tag_crn_GroupNotFound");
                }
                else
                {
                    totalWorkstationText = String.Format(ConsoleResourceMgr.GetString("tag_tswlv_GroupActionTask_RedirectToGroupAction"),
                                                         groupDisplayName);
                }
                AddResultNode(
                    ConsoleResourceMgr.GetString("tag_tssl_TotalWorsktations"),
                    totalWorkstationText,
                    ConsoleSnapin.SmallIcon.groups
                );
            }
            else
            {
                if (showGroup)
                {
                    // For non-future group tasks the group gets its own row above the count.
                    AddResultNode(ConsoleResourceMgr.GetString("tag_mmc_scheduledTaskSummary_column_group"), groupDisplayName, ConsoleSnapin.SmallIcon.groups);
                }

                String totalWorkstationText;
                // A running task that has not yet reported any workstations shows a working text
                // instead of 0.
                if (taskStatus.Tense == ETaskTense.present && activeWorkstationsRaw == 0 && totalWorkstationsRaw == 0)
                {
                    totalWorkstationText = ConsoleResourceMgr.GetString("tag_task_view_Working");
                }
                else
                {
                    totalWorkstationText = String.Format("{0}", totalWorkstationsRaw.ToString());
                }
                AddResultNode(
                    ConsoleResourceMgr.GetString("tag_tssl_TotalWorsktations"),
                    totalWorkstationText,
                    ConsoleSnapin.SmallIcon.taskStatusAll
                );
            }
            // Pending and active rows appear only while the task runs, while succeeded and failed
            // rows appear for both present and past tense.
            if (taskStatus.Tense == ETaskTense.present)
            {
                AddResultNode(
                    ConsoleResourceMgr.GetString("tag_tssl_Pending"),
                    pendingWorkstationsRaw.ToString(),
                    ConsoleSnapin.SmallIcon.taskStatusPending
                );
                AddResultNode(
                    ConsoleResourceMgr.GetString("tag_tssl_Active"),
                    activeWorkstationsRaw.ToString(),
                    ConsoleSnapin.SmallIcon.taskStatusActive
                );
            }
            if (taskStatus.Tense != ETaskTense.future)
            {
                AddResultNode(
                    ConsoleResourceMgr.GetString("tag_tssl_Succeeded"),
                    String.Format("{0} ({1}%)", succeedWorkstationsRaw.ToString(), succeedPercentageComplete.ToString()),
                    ConsoleSnapin.SmallIcon.taskStatusSuccess
                );
                AddResultNode(
                    ConsoleResourceMgr.GetString("tag_tssl_Failed"),
                    String.Format("{0} ({1}%)", failedWorkstationsRaw.ToString(), failedPercentageComplete.ToString()),
                    ConsoleSnapin.SmallIcon.taskStatusFailed
                );
            }

            // The failure-reason row depends on the raw failed count, not on the total that
            // includes cannot-run workstations.
            if (taskStatus.WorkstationsSummary.FailedWorkstations > 0)
            {
                string commonFailureReason = GetMostCommonFailure(taskStatus);
                var icon = failedWorkstationsRaw > 0
                    ? ConsoleSnapin.SmallIcon.alert
                    : ConsoleSnapin.SmallIcon.yellowAlert;

                AddResultNode(ConsoleResourceMgr.GetString("tag_tssl_MostCommonFailureReason"), commonFailureReason, icon);
            }
        }

        private void AddTaskInformationNodes(TaskStatus taskStatus)
        {
            // Product icon index looked up from the loadin image list by product id.
            int index = SnapIn.GetLoadinImageIndex(m_ActionInfo.ProductId, "16x16ProductIcon");

            string productDisplayName = ScopeNode.CoreClient.LoadinManager.FindLoadin(m_ActionInfo.ProductId).ProductInfo.DisplayName;
            // An owner of type LoadinUser marks a system task and any other owner marks a user
            // task; the label is shown both after the task name and in its own row.
            string taskTypeString = taskStatus.Owner is LoadinUser ? ConsoleResourceMgr.GetString("tag_tn_SystemTaskDisplayName")
                                                                   : ConsoleResourceMgr.GetString("tag_tn_UserTaskDisplayName");

            string taskDisplayName = $"{taskStatus.Name} ({taskTypeString})";
            AddResultNode(ConsoleResourceMgr.GetString("tag_mmc_activeTaskSummaryView_column_task"), taskDisplayName);

            AddResultNode(ConsoleResourceMgr.GetString("tag_asn_ColumName_LongDescription"), m_ActionInfo.Description);
            AddResultNode(ConsoleResourceMgr.GetString("tag_asn_ColumName_Product"), productDisplayName, index);
            AddResultNode(ConsoleResourceMgr.GetString("tag_mmc_activeTaskSummaryView_clumn_ownertype"), taskTypeString);
            AddResultNode(ConsoleResourceMgr.GetString("tag_tssl_TaskOwner"), taskStatus.Owner.Name);
        }

        private void AddTaskTimingNodes(TaskStatus taskStatus)
        {
            String taskStartTimeString;
            // For a scheduled task the start row is labelled last run. It shows the previous
            // finish time only for a recurrent schedule whose finish time is set, since Year 1 is
            // DateTime's default value, and otherwise it shows the N/A text.
            if (taskStatus.Tense == ETaskTense.future)
            {
                taskStartTimeString = taskStatus.Schedule != null && taskStatus.Schedule.Recurrent && taskStatus.ProcessFinishTime.Year != 1 
                    ? taskStatus.ProcessFinishTime.ToString() 
                    : NotApplicable;
            }
            else
            {
                taskStartTimeString = FormatDateTimeString(taskStatus.ProcessStartTime);
            }

            string taskCreationTime = FormatDateTimeString(taskStatus.CreationTime);
            string taskFinishTime = FormatDateTimeString(taskStatus.ProcessFinishTime);

            AddResultNode(ConsoleResourceMgr.GetString("tag_tssl_CreatedAt"), taskCreationTime);
            if (taskStatus.Tense == ETaskTense.future)
            {
                AddResultNode(ConsoleResourceMgr.GetString("tag_mmc_scheduledTaskSummary_column_lastrun"),
                              taskStartTimeString);
            }
            else
            {
                AddResultNode(ConsoleResourceMgr.GetString("tag_tssl_StartedAt"), taskStartTimeString);
            }


            if (taskStatus.Tense == ETaskTense.present)
            {
                // Created with an empty value and kept so that UpdateTimes can fill it; the
                // remaining-time row exists only when the task's behaviour enables active time.
                m_elapsedTimeResultNode = AddResultNode(ConsoleResourceMgr.GetString("tag_tssl_ElapsedTime"),
                                                        string.Empty);
                if (taskStatus.Behaviour.EnableActiveTime)
                {
                    m_remainingTimeResultNode = AddResultNode(ConsoleResourceMgr.GetString("tag_tssl_RemainingTime"),
                                                              string.Empty);
                }
            }

            if (taskStatus.Tense == ETaskTense.past)
            {
                AddResultNode(ConsoleResourceMgr.GetString("tag_tssl_FinishedAt"), taskFinishTime);
                // Duration is finish minus start; e.g. a start of 10:00:00 and a finish of
                // 10:02:30 gives 2 minutes 30 seconds before ToShortString formats it.
                string elapsedTime = (taskStatus.ProcessFinishTime - taskStatus.ProcessStartTime).ToShortString();
                AddResultNode(ConsoleResourceMgr.GetString("tag_tssl_TaskDuration"), elapsedTime);
            }
        }

        private void AddTaskSchedulingNodes(TaskStatus taskStatus)
        {
            // Scheduling rows appear for a recurrent task in any tense and for every future task,
            // even one without a schedule.
            if ((taskStatus.Schedule != null && taskStatus.Schedule.Recurrent) ||
                taskStatus.Tense == ETaskTense.future)
            {
                // Defaults to the not-scheduled text, which is kept when there is no schedule or
                // when GetNextRunTime reports no further run.
                string nextRuntime = ConsoleResourceMgr.GetString("tag_tssl_NotScheduleToRun");
                if (taskStatus.Schedule != null)
                {
                    DateTime dateTime;
                    if (taskStatus.Schedule.GetNextRunTime(out dateTime))
                    {
                        nextRuntime = dateTime.ToString();
                    }
                }
                AddResultNode(ConsoleResourceMgr.GetString("tag_tssl_NextRuntime"), nextRuntime, ConsoleSnapin.SmallIcon.clock);

                var scheduleString = taskStatus.Schedule != null ? taskStatus.Schedule.GenerateString() : NotApplicable;
                AddResultNode(ConsoleResourceMgr.GetString("tag_tssl_Schedule"), scheduleString, ConsoleSnapin.SmallIcon.clock);

            }
        }

        private void AddTaskDetails(TaskStatus taskStatus)
        {
            // Each detail becomes one row labelled by its DisplayNameId, in the dictionary's
            // enumeration order; a null value is shown as an empty string.
            if (taskStatus.TaskActionParams.Details != null && taskStatus.TaskActionParams.Details.Count > 0)
            {
                foreach (KeyValuePair<string, DetailsInfo> detailsInfo in taskStatus.TaskActionParams.Details)
                {
                    var value = string.IsNullOrEmpty(detailsInfo.Value.Value) ? string.Empty : detailsInfo.Value.Value;
                    AddResultNode(detailsInfo.Value.DisplayNameId, value);
                }
            }
        }

        private void AddBlankResultNode()
        {
            // Separator row with only a blank icon, with no display name and no sub-item.
            ResultNode rn = new ResultNode
            {
                ImageIndex = (int)ConsoleSnapin.SmallIcon.blank
            };
            ResultNodes.Add(rn);
        }

        private ResultNode AddResultNode(string name, string value)
        {
            // Rows without an explicit icon get the generic task icon.
            return AddResultNode(name, value, ConsoleSnapin.SmallIcon.task);
        }

        private ResultNode AddResultNode(string name, string value, ConsoleSnapin.SmallIcon icon)
        {
            // The enum value serves as the index into the snap-in's small image list.
            return AddResultNode(name, value, (int) icon);
        }

        private ResultNode AddResultNode(string name, string value, int iconIndex)
        {
            ResultNode rn = new ResultNode
            {
                DisplayName = name
            };
            // The value is the node's only sub-item and shows under colValue; UpdateTimes rewrites
            // index 0 of this list.
            rn.SubItemDisplayNames.Add(value);
            rn.ImageIndex = iconIndex;

            // The node is returned so that callers can keep it for later updates.
            ResultNodes.Add(rn);

            return rn;
        }

        private void UpdateTimes(object ignore)
        {
            // Runs both directly from UpdateTaskStatus and as the Timer callback on a thread-pool
            // thread, so the whole body holds m_syncObj. Each call disposes the running timer and
            // starts a new one with a 500 ms due time and period, leaving one timer live after
            // each call.
            lock (m_syncObj)
            {
                if (m_updateTimes != null)
                {
                    m_updateTimes.Dispose();
                    m_updateTimes = null;
                }

                // One reading of now serves both rows: elapsed is now minus the start time, and
                // remaining is expiry minus now, e.g. an expiry of 12:10 read at 12:00 gives 10
                // minutes.
                DateTime now = DateTime.Now;
                if (m_elapsedTimeResultNode != null && m_currentTaskStatus != null)
                {
                    string elapsedTime = (now - m_currentTaskStatus.ProcessStartTime).ToShortString();
                    m_elapsedTimeResultNode.SubItemDisplayNames[0] = elapsedTime;
                }

                if (m_remainingTimeResultNode != null && m_currentTaskStatus != null)
                {
                    string remainingTime = (m_currentTaskStatus.ExpiryTime - now).ToShortString();
                    m_remainingTimeResultNode.SubItemDisplayNames[0] = remainingTime;
                }

                if (m_updateTimes != null)
                {
                    m_updateTimes.Dispose();
                }
                // The callback re-enters this method, which replaces this timer on its first tick.
                m_updateTimes = new Timer(this.UpdateTimes, null, UpdateFrequency, UpdateFrequency);
            }
        }

        private string FormatDateTimeString(DateTime date)
        {
            // Zero ticks is DateTime's default value, which is shown as a dash.
            string timeString = "-";
            if (date.Ticks > 0)
            {
                // If the DateTime is today, don't format it, otherwise, do format it.
                if (date.Date == DateTime.Today.Date)
                {
                    // Passing the culture's DateTimeFormatInfo as provider uses the general
                    // pattern with long time, so today's times keep their seconds, while other
                    // days use the short date and time pattern.
                    timeString = date.ToString(CultureInfo.CurrentCulture.DateTimeFormat);
                }
                else
                {
                    timeString = date.ToString("g"); // "g" is General DateTime pattern, ShortDate + ShortTime
                }
            }

            return timeString;
        }

        /// <summary>
        /// Matches UpdateTaskStatus so that it can be passed to SnapIn.BeginInvoke.
        /// </summary>
        private delegate void updateDelegate(TaskId taskId);

        public void OnTaskEvent(TaskId taskId, Task task, ETaskEventType taskEventType)
        {
            // Events are flags and may be combined. Each of the three subscribed kinds queues the
            // same full rebuild on the snap-in thread through BeginInvoke, which returns without
            // waiting, and any other value is only logged.
            if ((taskEventType & ETaskEventType.statusChanged) != 0)
            {
                updateDelegate doUpdateStatus = UpdateTaskStatus;
                this.SnapIn.BeginInvoke(doUpdateStatus, taskId);
            }
            else if ((taskEventType & ETaskEventType.taskStarted) != 0)
            {
                updateDelegate doUpdateStatus = UpdateTaskStatus;
                this.SnapIn.BeginInvoke(doUpdateStatus, taskId);
            }
            else if ((taskEventType & ETaskEventType.taskCompleted) != 0)
            {
                updateDelegate doUpdateStatus = UpdateTaskStatus;
                this.SnapIn.BeginInvoke(doUpdateStatus, taskId);
            }
            else
            {
                m_Tracer.Error("Unexpected event in OnTaskEvent: " + taskEventType.ToString());
            }
        }

        protected string GetNextRuntime(TaskId taskId)
        {
            // Returns the next run time as text, or the not-scheduled text when the task status is
            // missing or GetNextRunTime reports no run.
            TaskStatus taskStatus = TaskProcessor.GetTaskStatus(taskId);
            if (taskStatus == null)
            {
                m_Tracer.Warning("Tried to obtain the next runtime from an invalid task status");
                return ConsoleResourceMgr.GetString("tag_tssl_NotScheduleToRun");
            }

            DateTime nextRunTime;
            if (taskStatus.Schedule.GetNextRunTime(out nextRunTime))
            {
                return nextRunTime.ToString();
            }
            else
            {
                return ConsoleResourceMgr.GetString("tag_tssl_NotScheduleToRun");
            }
        }

        string GetMostCommonFailure(TaskStatus taskStatus)
        {
            string mostCommonFailureString;
            // Has three outcomes: a no-failures text when the failed count is zero, an
            // internal-error text when failures exist but no reason was recorded, and otherwise
            // the reason's FailureMessage.
            if (taskStatus.WorkstationsSummary.FailedWorkstations == 0)
            {
                mostCommonFailureString = ConsoleResourceMgr.GetString("tag_mmc_historyTaskSummary_noFailures");
            }
            else if (taskStatus.WorkstationsSummary.MostCommonFailureReason == null)
            {
                m_Tracer.Error("No most common failure reason but task does have failures");
                mostCommonFailureString = ConsoleResourceMgr.GetString("tag_tar_InternalError");
            }
            else
            {
                // If reading FailureMessage throws, the result code is logged and the
                // internal-error text is shown instead.
                try
                {
                    mostCommonFailureString = taskStatus.WorkstationsSummary.MostCommonFailureReason.FailureMessage;
                }
                catch (Exception e)
                {
                    m_Tracer.Error("got exception retrieving failure message for failure code: " +
                                   taskStatus.WorkstationsSummary.MostCommonFailureReason.ResultCode.ToString(), e);
                    mostCommonFailureString = ConsoleResourceMgr.GetString("tag_tar_InternalError");
                }
            }
            return mostCommonFailureString;
        }

        private bool DoesCurrentUserCanModifyTask(TaskId taskId)
        {
            // A user with the canModifyTask core privilege may always modify. Without it, the
            // logged-in service user must be active and own the task, with names compared ignoring
            // case under the current culture.
            if (!ScopeNode.CoreClient.DoesCurrentUserHaveCorePrivilege("canModifyTask"))
            {
                TaskStatus taskStatus = ScopeNode.CoreClient.TaskProcessor.GetTaskStatus(taskId);
                string loggedInUserName = ScopeNode.CoreClient.MembershipManagerProxy.GetLoggedInServiceUserName();
                bool isActiveUser = ScopeNode.CoreClient.MembershipManagerProxy.IsActive(loggedInUserName);
                bool isAuthenticatedTaskOwner = loggedInUserName.Equals(taskStatus.Owner.Name, StringComparison.CurrentCultureIgnoreCase);

                if (!isActiveUser || !isAuthenticatedTaskOwner)
                    return false;
            }
            return true;
        }

        

        void GetReExecuteActions(ETaskNodeType taskNodeType, TaskStatus taskStatus)
        {
            m_Tracer.Assert(taskStatus.Tense == ETaskTense.past, "ReExecuteActions can only be done on actions already performed.");

            int total = taskStatus.WorkstationsSummary.TotalWorkstations;
            int succeeded = taskStatus.WorkstationsSummary.SucceededWorkstations;
            int failed = taskStatus.WorkstationsSummary.FailedWorkstations;

            // The counts are read before the permission check; without permission, or with a zero
            // count for the chosen row, no action is added.
            if (!DoesCurrentUserCanModifyTask(taskStatus.Id))
            {
                return;
            }

            if (taskNodeType == ETaskNodeType.succeeded)
            {
                if (succeeded == 0)
                {
                    return;
                }
                // The label formats the workstation count into the re-execute text, and the
                // CoreConsoleActionTag string must match a case in OnSelectionAction's switch.
                string reExecuteTaskString = string.Format(ConsoleResourceMgr.GetString("tag_mmc_baseTaskSummaryView_reExecuteTaskAction"), succeeded);
                string retrySucceededDescriptionString = ConsoleResourceMgr.GetString("tag_mmc_baseTaskSummaryView_retrySucceededDescription");
                SelectionData.ActionsPaneItems.Add(new Microsoft.ManagementConsole.Action(reExecuteTaskString, retrySucceededDescriptionString, -1, new CoreConsoleActionTag("ReRunSuccess")));
            }
            else if (taskNodeType == ETaskNodeType.failed)
            {
                if (failed == 0)
                {
                    return;
                }
                string reExecuteTaskString = string.Format(ConsoleResourceMgr.GetString("tag_mmc_baseTaskSummaryView_reExecuteTaskAction"), failed);
                string retryFailedDescriptionString = ConsoleResourceMgr.GetString("tag_mmc_baseTaskSummaryView_retryFailedDescription");
                SelectionData.ActionsPaneItems.Add(new Microsoft.ManagementConsole.Action(reExecuteTaskString, retryFailedDescriptionString, -1, new CoreConsoleActionTag("ReRunFail")));
            }
            else if (taskNodeType == ETaskNodeType.summary || taskNodeType == ETaskNodeType.all)
            {
                // Summary and all both offer re-running every workstation.
                if (total == 0)
                {
                    return;
                }
                string reExecuteTaskString = string.Format(ConsoleResourceMgr.GetString("tag_mmc_baseTaskSummaryView_reExecuteTaskAction"), total);
                string retryAllDescriptionString = ConsoleResourceMgr.GetString("tag_mmc_baseTaskSummaryView_retryAllDescription");
                SelectionData.ActionsPaneItems.Add(new Microsoft.ManagementConsole.Action(reExecuteTaskString, retryAllDescriptionString, -1, new CoreConsoleActionTag("ReRunAll")));
            }
            else
            {
                // Any other node type is rejected; UpdateActions passes only summary, succeeded
                // and failed.
                throw new ArgumentException("GetReExecuteActions(): cannot be passed a task tense in the present, future, or is invalid");
            }

        }

        protected override void OnSelectionAction(Microsoft.ManagementConsole.Action action, AsyncStatus status)
        {
            // obtain a list of the workstations based on the selection
            TaskWorkstations allWorkstations = null;            

            // obtain the active task parameters to re-issue the task
            TaskStatus taskStatusInfo = null;
            // create a new task
            Task newTask = null;

            Server.TaskProcessor.TaskProcessorHelper taskHelper = ScopeNode.CoreClient.TaskProcessorHelper;
            // this workstation information may actually be stale: one or more workstations may have changed state since our last poll!
            taskHelper.MarkCacheDirty(m_taskId);
            TaskWorkstations allWorkstationsInfo = taskHelper.GetTaskWorkstationsStatus(m_taskId);

            // this task info may be stale as well, but it's important that we use the most up-to-date one to re-issue the task.
            taskStatusInfo = TaskProcessor.GetTaskStatus(m_taskId);


            // The tag set in GetReExecuteActions selects which workstation list is reused: all,
            // failed or succeeded. Each case clones the task's action parameters, builds a
            // present-tense task for those workstations and enqueues it only if the factory
            // returned one.
            CoreConsoleActionTag actionTag = (CoreConsoleActionTag)action.Tag;
            if (actionTag.IsString)
            {
                switch (actionTag.String)
                {
                    case "ReRunAll":
                        allWorkstations = SnapIn.GetWorkstationList(allWorkstationsInfo.All);
                        newTask = TaskProcessor.Factory.CreateTask(taskStatusInfo.TaskActionParams.Clone(), allWorkstations, ETaskTense.present);
                        if (newTask != null)
                        {
                            taskHelper.EnqueueTask(newTask);
                        }
                        break;
                    case "ReRunFail":
                        allWorkstations = SnapIn.GetWorkstationList(allWorkstationsInfo.Failed);
                        newTask = TaskProcessor.Factory.CreateTask(taskStatusInfo.TaskActionParams.Clone(), allWorkstations, ETaskTense.present);
                        if (newTask != null)
                        {
                            taskHelper.EnqueueTask(newTask);
                        }

                        break;

                    case "ReRunSuccess":
                        allWorkstations = SnapIn.GetWorkstationList(allWorkstationsInfo.Succeeded);
                        newTask = TaskProcessor.Factory.CreateTask(taskStatusInfo.TaskActionParams.Clone(), allWorkstations, ETaskTense.present);
                        if (newTask != null)
                        {
                            taskHelper.EnqueueTask(newTask);
                        }
                        break;
                    default:
                        m_Tracer.Error("In TaskStatusSummaryListview.OnSelectionAction(): Unknown Action Tag.");
                        break;
                }
            }
            else
            {
                // Non-string tags are not handled and are only logged.
                m_Tracer.Error("Invalid action tag in TaskStatusSummaryListView.OnSelectionAction()");
            }
        }
    }
}
