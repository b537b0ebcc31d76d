using System;
using System.Collections.Generic;
using Microsoft.ManagementConsole;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// A date node under the History tense node (yesterday, earlier this week, last week, all
    /// previous dates): the finished tasks whose finish time lies in [LowerBound, UpperBound),
    /// newest first, shown in the history summary view.
    /// </summary>
    internal class TaskHistoryNode : ConsoleScopeNode
    {
        #region Construction

        private TaskHistoryNode(CoreServerNode serverNode, string displayName)
            : base(ConsoleNode.PastTasks, serverNode, "ConsoleUI", true)
        {
            DisplayName = displayName;
            ImageIndex = SelectedImageIndex = (int)ConsoleImage.Log;

            MmcListViewDescription taskSummaryView = new MmcListViewDescription();
            taskSummaryView.DisplayName = "History Tasks";
            taskSummaryView.LanguageIndependentName = taskSummaryView.DisplayName + Id.ToString();
            taskSummaryView.Options = MmcListViewOptions.ExcludeHeadersFromSave | MmcListViewOptions.AuthorMode;
            taskSummaryView.ViewType = typeof(HistoryTasksSummaryView);
            ViewDescriptions.Add(taskSummaryView);
            ViewDescriptions.DefaultIndex = 0;
        }

        /// <summary>
        /// A date node named for its range; the caller sets the bounds.
        /// </summary>
        public static TaskHistoryNode CreateHistoryNode(EHistoryNodeType nodeType, CoreServerNode serverNode)
        {
            string nameTag;
            switch (nodeType)
            {
                case EHistoryNodeType.today:
                    nameTag = "tag_thn_dateNodeToday";
                    break;
                case EHistoryNodeType.yesterday:
                    nameTag = "tag_thn_dateNodeYesterday";
                    break;
                case EHistoryNodeType.earlierThisWeek:
                    nameTag = "tag_thn_dateNodeEarlierThisWeek";
                    break;
                case EHistoryNodeType.lastWeek:
                    nameTag = "tag_thn_dateNodeLastWeek";
                    break;
                default:
                    nameTag = "tag_thn_dateNodeAllPrevious";
                    break;
            }
            return new TaskHistoryNode(serverNode, ConsoleResourceMgr.GetString(nameTag));
        }

        #endregion

        #region Properties

        /// <summary>The earliest finish time of the node's tasks.</summary>
        public DateTime LowerBound { get; set; }

        /// <summary>The finish time the node's tasks lie before.</summary>
        public DateTime UpperBound { get; set; }

        #endregion

        #region Methods

        public bool TaskBelongsUnderNode(TaskNode taskNode)
        {
            DateTime finishTime = taskNode.TaskStatus.ProcessFinishTime;
            return finishTime >= LowerBound && finishTime < UpperBound;
        }

        /// <summary>
        /// Adds the task among the node's tasks, newest first.
        /// </summary>
        public void AddTaskNode(TaskNode taskNode)
        {
            DateTime finishTime = taskNode.TaskStatus.ProcessFinishTime;
            int index = 0;
            foreach (ScopeNode child in Children)
            {
                TaskNode existing = child as TaskNode;
                if (existing != null && finishTime > existing.TaskStatus.ProcessFinishTime)
                {
                    break;
                }
                index++;
            }
            Children.Insert(index, taskNode);
        }

        /// <summary>
        /// Moves the node's tasks into the list.
        /// </summary>
        public void RemoveAllTasksToList(List<TaskNode> tasks)
        {
            foreach (ScopeNode child in Children.ToArray())
            {
                TaskNode taskNode = child as TaskNode;
                if (taskNode != null)
                {
                    tasks.Add(taskNode);
                    Children.Remove(taskNode);
                }
            }
        }

        #endregion
    }
}
