using System;
using Microsoft.ManagementConsole;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// The summary of the running tasks under the Active Tasks node: per task its owner, when it
    /// started and how many of its workstations wait, run, succeeded and failed. A row goes when
    /// its task ends or is deleted.
    /// </summary>
    internal class ActiveTasksSummaryView : BaseTaskSummaryView
    {
        #region Column Definition
        const int colTask = 0;
        const int colType = 1;
        const int colOwner = 2;
        const int colStarted = 3;
        const int colWks = 4;
        const int colPending = 5;
        const int colActive = 6;
        const int colSucceeded = 7;
        const int colFailed = 8;
        #endregion Column Definition

        /// <summary>
        /// Whether a view of this kind is showing (shared by every instance).
        /// </summary>
        private static bool m_isVisible;
        public static bool IsVisible { get { return m_isVisible; } }

        protected override void OnInitialize(AsyncStatus status)
        {
            m_isVisible = false;
            base.OnInitialize(status);
        }

        protected override void OnShow()
        {
            m_isVisible = true;
            base.OnShow();
        }

        protected override void OnHide()
        {
            m_isVisible = false;
            base.OnHide();
        }

        protected override void OnShutdown(SyncStatus status)
        {
            m_isVisible = false;
            base.OnShutdown(status);
        }

        protected override void InitializeColumns()
        {
            Columns[colTask].Title = ConsoleResourceMgr.GetString("tag_mmc_activeTaskSummaryView_column_task");
            Columns[colTask].SetWidth(160);
            Columns.Add(new MmcListViewColumn(ConsoleResourceMgr.GetString("tag_mmc_activeTaskSummaryView_clumn_ownertype")));
            Columns.Add(new MmcListViewColumn(ConsoleResourceMgr.GetString("tag_tslv_owner")));
            Columns.Add(new MmcListViewColumn(ConsoleResourceMgr.GetString("tag_tssl_StartedAt")));
            Columns.Add(new MmcListViewColumn(ConsoleResourceMgr.GetString("tag_mmc_scheduledTaskSummary_column_workstations")));
            Columns.Add(new MmcListViewColumn(ConsoleResourceMgr.GetString("tag_tssl_Pending")));
            Columns.Add(new MmcListViewColumn(ConsoleResourceMgr.GetString("tag_tssl_Active")));
            Columns.Add(new MmcListViewColumn(ConsoleResourceMgr.GetString("tag_tssl_Succeeded")));
            Columns.Add(new MmcListViewColumn(ConsoleResourceMgr.GetString("tag_tssl_Failed")));

            Sorter[colTask] = MMCListViewSorter.AlphaNumericComparer;
            Sorter[colStarted] = MMCListViewSorter.DateTimeComparer;
            Sorter[colWks] = MMCListViewSorter.IntegerComparer;
        }

        /// <summary>
        /// New tasks and tense changes add the tasks that start to run.
        /// </summary>
        protected override void PopulateViewAndSubscribeToEvents()
        {
            m_taskProcessor.SubscribeToTaskEvents(null, ETaskEventType.TaskNew | ETaskEventType.TaskTenseChange, this);
            AddTaskNodeRows();
        }

        protected override void AddNodeSubscription(TaskId task)
        {
            m_taskProcessor.SubscribeToTaskEvents(task,
                ETaskEventType.OnParticularTaskStatistics | ETaskEventType.TASK_PROCESSING | ETaskEventType.OnTaskCompleted
                | ETaskEventType.TaskWorkstationsUpdated | ETaskEventType.TaskRename | ETaskEventType.TaskDelete,
                this);
        }

        protected override void UpdateTaskStatus(String taskName, ResultNode node, TaskStatus taskStatus)
        {
            TaskWorkstationsSummary summary = taskStatus.WorkstationsSummary;
            node.DisplayName = taskName;
            node.ImageIndex = (int)ConsoleImage.ActiveTasks;
            node.SubItemDisplayNames[colType - 1] = GetOwnerTypeText(taskStatus);
            node.SubItemDisplayNames[colOwner - 1] = taskStatus.Owner.Name;
            node.SubItemDisplayNames[colStarted - 1] = FormatTime(taskStatus.ProcessStartTime);
            node.SubItemDisplayNames[colWks - 1] = summary.TotalWorkstations.ToString();
            node.SubItemDisplayNames[colPending - 1] = summary.PendingWorkstations.ToString();
            node.SubItemDisplayNames[colActive - 1] = summary.ActiveWorkstations.ToString();
            node.SubItemDisplayNames[colSucceeded - 1] = summary.SucceededWorkstations.ToString();
            node.SubItemDisplayNames[colFailed - 1] = (summary.FailedWorkstations + summary.CannotRunWorkstations).ToString();
        }

        /// <summary>
        /// Only running tasks that the node shows.
        /// </summary>
        protected override bool IsAddTaskEvent(ETaskEventType eventType, TaskStatus status)
        {
            return base.IsAddTaskEvent(eventType, status) && status.Tense == ETaskTense.Active && HasTaskNode(status.Id);
        }

        protected override bool IsRemoveTaskEvent(ETaskEventType eventType, TaskStatus status)
        {
            return base.IsRemoveTaskEvent(eventType, status) || status.Tense != ETaskTense.Active;
        }
    }
}
