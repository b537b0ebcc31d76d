using System;
using Microsoft.ManagementConsole;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// The summary of the finished tasks under the History node or one of its date nodes: per
    /// task its owner, when it started and finished, how many of its workstations succeeded and
    /// failed, and the most common failure.
    /// </summary>
    internal class HistoryTasksSummaryView : BaseTaskSummaryView
    {
        #region Column Definition
        const int colTask = 0;
        const int colType = 1;
        const int colOwner = 2;
        const int colStarted = 3;
        const int colFinished = 4;
        const int colWks = 5;
        const int colSucceeded = 6;
        const int colFailed = 7;
        const int colFailure = 8;
        #endregion Column Definition

        protected override void InitializeColumns()
        {
            Columns[colTask].Title = ConsoleResourceMgr.GetString("tag_mmc_activeTaskSummaryView_column_task");
            Columns[colTask].SetWidth(160);
            Columns.Add(new MmcListViewColumn(ConsoleResourceMgr.GetString("tag_mmc_activeTaskSummaryView_clumn_ownertype")));
            Columns.Add(new MmcListViewColumn(ConsoleResourceMgr.GetString("tag_tslv_owner")));
            Columns.Add(new MmcListViewColumn(ConsoleResourceMgr.GetString("tag_tssl_StartedAt")));
            Columns.Add(new MmcListViewColumn(ConsoleResourceMgr.GetString("tag_tssl_FinishedAt")));
            Columns.Add(new MmcListViewColumn(ConsoleResourceMgr.GetString("tag_mmc_scheduledTaskSummary_column_workstations")));
            Columns.Add(new MmcListViewColumn(ConsoleResourceMgr.GetString("tag_tssl_Succeeded")));
            Columns.Add(new MmcListViewColumn(ConsoleResourceMgr.GetString("tag_tssl_Failed")));
            Columns.Add(new MmcListViewColumn(ConsoleResourceMgr.GetString("tag_tssl_MostCommonFailureReason"), 250));

            Sorter[colTask] = MMCListViewSorter.AlphaNumericComparer;
            Sorter[colStarted] = MMCListViewSorter.DateTimeComparer;
            Sorter[colFinished] = MMCListViewSorter.DateTimeComparer;
            Sorter[colWks] = MMCListViewSorter.IntegerComparer;
        }

        /// <summary>
        /// Tense changes and new tasks add the tasks that end up under the node.
        /// </summary>
        protected override void PopulateViewAndSubscribeToEvents()
        {
            m_taskProcessor.SubscribeToTaskEvents(null, ETaskEventType.TaskNew | ETaskEventType.TaskTenseChange, this);
            AddTaskNodeRows();
        }

        protected override void AddNodeSubscription(TaskId task)
        {
            m_taskProcessor.SubscribeToTaskEvents(task, ETaskEventType.TaskRename | ETaskEventType.TaskDelete, this);
        }

        protected override void UpdateTaskStatus(String taskName, ResultNode node, TaskStatus taskStatus)
        {
            TaskWorkstationsSummary summary = taskStatus.WorkstationsSummary;
            node.DisplayName = taskName;
            node.ImageIndex = (int)ConsoleImage.Log;
            node.SubItemDisplayNames[colType - 1] = GetOwnerTypeText(taskStatus);
            node.SubItemDisplayNames[colOwner - 1] = taskStatus.Owner.Name;
            node.SubItemDisplayNames[colStarted - 1] = FormatTime(taskStatus.ProcessStartTime);
            node.SubItemDisplayNames[colFinished - 1] = FormatTime(taskStatus.ProcessFinishTime);
            node.SubItemDisplayNames[colWks - 1] = summary.TotalWorkstations.ToString();
            node.SubItemDisplayNames[colSucceeded - 1] = summary.SucceededWorkstations.ToString();
            node.SubItemDisplayNames[colFailed - 1] = (summary.FailedWorkstations + summary.CannotRunWorkstations).ToString();
            node.SubItemDisplayNames[colFailure - 1] = summary.MostCommonFailureReason != null
                ? summary.MostCommonFailureReason.FailureMessage
                : ConsoleResourceMgr.GetString("tag_mmc_historyTaskSummary_noFailures");
        }

        /// <summary>
        /// Only finished tasks that the node shows.
        /// </summary>
        protected override bool IsAddTaskEvent(ETaskEventType eventType, TaskStatus status)
        {
            return base.IsAddTaskEvent(eventType, status) && status.Tense == ETaskTense.History && HasTaskNode(status.Id);
        }
    }
}
