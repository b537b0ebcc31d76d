/*
 * Keeps an MMC list view of scheduled tasks in step with the task processor.
 * PopulateViewAndSubscribeToEvents subscribes to add and schedule-change events, then builds a row
 * for each child task node. AddNodeSubscription adds per-task subscriptions for completion,
 * unscheduling, statistics and action changes. The three Is...Event predicates decide whether a
 * notification adds, removes or updates a row, and UpdateTaskStatus fills a row's columns from a
 * TaskStatus. OnShow resolves group names again for rows already in m_map each time the view is
 * shown.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;

using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;
using Obvilix.Server.TaskProcessor;

using Microsoft.ManagementConsole;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// Displays a summary of the scheduled tasks.
    /// 
    /// We subscribe to event notifications for the scheduled tasks. Depending
    /// on the type of event, we add, remove or update the task in the view.
    /// </summary>
    internal class ScheduledTasksSummaryView : BaseTaskSummaryView
    {
        /// <summary>
        /// Resolved once per view instance and shown in the Last Run column when a last run time
        /// does not apply.
        /// </summary>
        private readonly string NotApplicable = ConsoleResourceMgr.GetString(
            "tag_mmc_activeTaskSummaryView_na");

        #region Column Definition
        /// <summary>
        /// Column indexes in the order InitializeColumns creates them. Index 0 is the row's
        /// DisplayName, so every other column is stored at SubItemDisplayNames[col - 1]; for
        /// example colGrp (3) lives at SubItemDisplayNames[2].
        /// </summary>
        const int colTask = 0;
        const int colOwner = 1;
        const int colWks = 2;
        const int colGrp = 3;
        const int colNextRun = 4;
        const int colFreq = 5;
        const int colLastRun = 6;
        #endregion Column Definition

        protected override void OnShow()
        {
            try
            {
                base.OnShow();

                // Loop through the current tasks in the core and update the group name.
                // This is a one time operation that shows the group name when the
                // Summary view is refreshed.
                if (Columns[colGrp].Visible)
                {
                    // This loop runs only when the Group column is visible, so a hidden column
                    // costs no group lookups. Each row's status is fetched fresh from the task
                    // processor rather than read back from the row.
                    foreach (KeyValuePair<TaskId, ResultNode> pair in m_map)
                    {
                        TaskStatus status = m_taskProcessor.GetTaskStatus(pair.Key);

                        // Non group task status won't have group ID populated.
                        if (status.WorkstationsSummary.GroupId == null)
                            continue;

                        GroupId gid = status.WorkstationsSummary.GroupId;
                        // The fallback text stays in place if the lookup below throws
                        // InvalidOperationException, which is taken to mean the group cannot be
                        // found.
                        string sGroupName = ConsoleResourceMgr.GetString(
                            "tag_crn_GroupNotFound");
                        try
                        {
                            sGroupName = ScopeNode.CoreClient.GroupsManager.GetGroupInfo(gid).Name;
                        }
                        catch (InvalidOperationException)
                        {
                            m_Tracer.Warning("In ScheduledTasksSummaryView.OnShow(): " +
                                "ConsoleRootNode cannot find a GroupName for the given Group ID: \"" + gid + "\"");
                        }

                        // Writes only when the name differs, so unchanged rows are left as they
                        // are.
                        if (sGroupName != pair.Value.SubItemDisplayNames[colGrp - 1])
                        {
                            pair.Value.SubItemDisplayNames[colGrp - 1] = sGroupName;
                        }
                    } // for
                }
            }
            catch (Exception ex)
            {
                m_Tracer.Error("Got exception in ScheduledTasksSummaryView.OnShow()", ex);

                // The exception is logged and then rethrown unchanged, so the failure still
                // reaches the caller.
                throw;
            }
        }

        /// <summary>
        /// The event subscription passes no task ID, so it is not tied to one task; existing rows
        /// are then built from the scope node's children.
        /// </summary>
        protected override void PopulateViewAndSubscribeToEvents()
        {
            // Subscribe to new task added and task schedule changed events.
            m_taskProcessor.SubscribeToTaskEvents(
                null,
                ETaskEventType.OnTaskAddedByClient | ETaskEventType.OnTaskScheduleChanged,
                this);

            // Iterate scheduled tasks only.
            foreach (object obj in ScopeNode.Children)
            {
                // Every child of the scope node is assumed to be a TaskNode; any other child type
                // makes this cast throw InvalidCastException.
                TaskNode node = (TaskNode)(ScopeNode)obj;
                TaskStatus taskStatus = m_taskProcessor.GetTaskStatus(node.TaskId);
                AddNode(taskStatus);
            }
        }

        protected override void InitializeColumns()
        {
            // Column 0 already exists, so it is retitled rather than added. Each Add below must
            // follow the order of the column constants so the indexes match.
            Columns[colTask].Title = ConsoleResourceMgr.GetString("tag_mmc_scheduledTaskSummary_column_task");
            Columns[colTask].SetWidth(160);

            Columns.Add(new MmcListViewColumn(ConsoleResourceMgr.GetString("tag_tslv_owner")));
            Columns.Add(new MmcListViewColumn(ConsoleResourceMgr.GetString("tag_mmc_scheduledTaskSummary_column_workstations")));

            Columns.Add(new MmcListViewColumn(ConsoleResourceMgr.GetString("tag_mmc_scheduledTaskSummary_column_group")));
            Columns[colGrp].SetWidth(100);
            Columns.Add(new MmcListViewColumn(ConsoleResourceMgr.GetString("tag_mmc_scheduledTaskSummary_column_nextrun")));
            Columns[colNextRun].SetWidth(140);
            Columns.Add(new MmcListViewColumn(ConsoleResourceMgr.GetString("tag_mmc_scheduledTaskSummary_column_frequency")));

            Columns.Add(new MmcListViewColumn(ConsoleResourceMgr.GetString("tag_mmc_scheduledTaskSummary_column_lastrun")));
            Columns[colLastRun].SetWidth(140);

            // General Sorting
            Sorter[colTask] = MMCListViewSorter.AlphaNumericComparer;
            // Owner and Frequency get no sorter here.
            Sorter[colGrp] = MMCListViewSorter.AlphaNumericComparer;
            Sorter[colWks] = MMCListViewSorter.IntegerComparer;
            Sorter[colNextRun] = MMCListViewSorter.DateTimeComparer;
            Sorter[colLastRun] = MMCListViewSorter.DateTimeComparer;
        }

        /// <summary>
        /// Subscribes to notifications from specified scheduled task.
        /// </summary>
        /// <param name="task"></param>
        protected override void AddNodeSubscription(TaskId task)
        {
            // These events cover changes to a task already in the view; additions arrive through
            // the subscription made in PopulateViewAndSubscribeToEvents.
            ETaskEventType interestEvents =

                ETaskEventType.OnTaskScheduleChanged |
                ETaskEventType.OnTaskCompleted |
                ETaskEventType.OnTaskUnscheduled |
                ETaskEventType.OnParticularTaskStatistics | ETaskEventType.OnTaskActionModified;

            m_taskProcessor.SubscribeToTaskEvents(task, interestEvents, this);
        }

        protected override void UpdateTaskStatus(String taskName, ResultNode node, TaskStatus taskStatus)
        {
            bool sRemovedGroupID = false;

            // A non-recurrent schedule marks a run-once task; this flag drives the Last Run text
            // and the row icon.
            bool bRunOnce = !taskStatus.Schedule.Recurrent;

            node.DisplayName = taskName;

            bool groupIDisValid = (null != taskStatus.WorkstationsSummary.GroupId);
            GroupId _gid = taskStatus.WorkstationsSummary.GroupId;
            string groupName = null;

            try
            {
                // Tasks without a group show "-" in the Group column.
                groupName = groupIDisValid ? ScopeNode.CoreClient.GroupsManager.GetGroupInfo(_gid).Name : "-";
            }
            catch (InvalidOperationException)
            {
                m_Tracer.Warning("In ScheduledTasksSummaryView.UpdateTaskStatus(): " +
                    "ConsoleRootNode cannot find a GroupName for the given Group ID: \"" + _gid + "\"");
                groupName = ConsoleResourceMgr.GetString("tag_crn_GroupNotFound");
                // Set only inside the catch, and the catch is reachable only when a group ID
                // exists, so this flag being true implies groupIDisValid.
                sRemovedGroupID = true;
            }

            // Three outcomes: a failed lookup shows the not-found text; a group task shows a fixed
            // message instead of a workstation count; a task without a group shows
            // TotalWorkstations, for example "12".
            if (groupIDisValid & sRemovedGroupID == true)
            {
                node.SubItemDisplayNames[colWks - 1] = ConsoleResourceMgr.GetString("tag_crn_GroupNotFound");
            }
            else
            {
                node.SubItemDisplayNames[colWks - 1] = groupIDisValid ? ConsoleResourceMgr.GetString("tag_tsslv_NoNumberSummariesForGroupActionTasks") : taskStatus.WorkstationsSummary.TotalWorkstations.ToString();
            }

            node.SubItemDisplayNames[colOwner - 1] = taskStatus.Owner.Name;
            node.SubItemDisplayNames[colGrp - 1] = groupName;

            DateTime nextRunTime;
            // GetNextRunTime returns false when there is no next run, and the not-scheduled text
            // is shown instead.
            node.SubItemDisplayNames[colNextRun - 1] = taskStatus.Schedule.GetNextRunTime(out nextRunTime) ?
                nextRunTime.ToString() : ConsoleResourceMgr.GetString("tag_tssl_NotScheduleToRun");

            // Year 1 is DateTime's default value, read here as the task never having finished.
            // Run-once tasks always show NotApplicable.
            node.SubItemDisplayNames[colLastRun - 1] = (!bRunOnce && taskStatus.ProcessFinishTime.Year != 1) ?
                taskStatus.ProcessFinishTime.ToString() : NotApplicable;

            // Only the first trigger decides Frequency. Both monthly trigger kinds show as
            // monthly, and any trigger that is not monthly, weekly or daily shows as once.
            if (taskStatus.Schedule[0] is MonthlyDayOfTheWeekTrigger || taskStatus.Schedule[0] is MonthlyTrigger)
                node.SubItemDisplayNames[colFreq - 1] = ConsoleResourceMgr.
                    GetString("tag_mmc_scheduledTaskSummary_monthly");
            else
                if (taskStatus.Schedule[0] is WeeklyTrigger)
                    node.SubItemDisplayNames[colFreq - 1] = ConsoleResourceMgr.
                        GetString("tag_mmc_scheduledTaskSummary_weekly");
                else
                    if (taskStatus.Schedule[0] is DailyTrigger)
                        node.SubItemDisplayNames[colFreq - 1] = ConsoleResourceMgr.
                            GetString("tag_mmc_scheduledTaskSummary_daily");
                    else
                        node.SubItemDisplayNames[colFreq - 1] = ConsoleResourceMgr.
                            GetString("tag_mmc_scheduledTaskSummary_once");

            node.ImageIndex = bRunOnce ?
                GroupImageIndex.ScheduledTask :
                GroupImageIndex.RecurentTask;
        }

        /// <summary>
        /// Checks run in order: base rejection or the Hidden flag, then tense, then event kind. For
        /// example, a scheduled task arriving only with OnTaskCompleted passes the first two tests
        /// but fails the last.
        /// </summary>
        protected override bool IsAddTaskEvent(ETaskEventType eventType, TaskStatus status)
        {
            // if it's hidden, then don't add it
            // Don't add tasks that have the DisplayOption Hidden set
            if (!base.IsAddTaskEvent(eventType, status)
            || (status.DisplayOptions & Obvilix.Console.SDK.EDisplayOptions.Hidden) > 0)
                return false;

            // Only add tasks in the scheduled tense.
            if (status.Tense != ETaskTense.SCHEDULED)
                return false;

            // Only handle Add and Modified task events.
            if (!(HasEventMask(eventType, ETaskEventType.OnTaskAddedByClient))
                && !(HasEventMask(eventType, ETaskEventType.OnTaskScheduleChanged)))
                return false;

            return true;
        }

        /// <summary>
        /// Adds two removal cases to the base rule: a schedule change that leaves the task outside
        /// the SCHEDULED tense, and any unscheduled event.
        /// </summary>
        protected override bool IsRemoveTaskEvent(ETaskEventType eventType, TaskStatus status)
        {
            // A task whose schedule changed out of the scheduled tense, or that
            // was unscheduled, is removed from the Summary.
            return base.IsRemoveTaskEvent(eventType, status)
                || (HasEventMask(eventType, ETaskEventType.OnTaskScheduleChanged) && status.Tense != ETaskTense.SCHEDULED)
                || HasEventMask(eventType, ETaskEventType.OnTaskUnscheduled);
        }

        protected override bool IsUpdateTaskEvent(ETaskEventType eventType, TaskStatus status)
        {
            // True when the mask holds any of the three update events. Unlike the other
            // predicates, it does not consult the base class or the task status.
            return (eventType & (ETaskEventType.OnTaskCompleted | ETaskEventType.OnParticularTaskStatistics | ETaskEventType.OnTaskActionModified)) != 0;
        }
    }
}
