using System;
using System.Collections.Generic;
using Microsoft.ManagementConsole;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// A list of the tasks of a tense node, one row per task. While shown, the view follows the
    /// task events it subscribes to (PopulateViewAndSubscribeToEvents, AddNodeSubscription); the
    /// derived view decides which events add, remove or update a row and fills the row's columns
    /// (UpdateTaskStatus). Events are handled on the snap-in's thread.
    /// </summary>
    internal abstract class BaseTaskSummaryView : RefreshableListView, ITaskEventSubscriber
    {
        #region Fields

        private delegate void TaskEventDelegate(TaskId taskId, ETaskEventType eventType);

        /// <summary>The rows by task.</summary>
        protected Dictionary<TaskId, ResultNode> m_map = new Dictionary<TaskId, ResultNode>();

        protected ITaskProcessor m_taskProcessor;

        protected Tracing m_Tracer = new Tracing("CoreConsole", "MMC3Snapin");

        #endregion

        #region Properties

        public new ConsoleScopeNode ScopeNode
        {
            get { return (ConsoleScopeNode)base.ScopeNode; }
        }

        #endregion

        #region View overrides

        protected override void OnInitialize(AsyncStatus status)
        {
            base.OnInitialize(status);
            m_taskProcessor = ScopeNode.CoreClient.TaskProcessor;
            Mode = MmcListViewMode.Report;
            InitializeColumns();
        }

        protected override void OnShow()
        {
            base.OnShow();
            ClearView();
            PopulateViewAndSubscribeToEvents();
        }

        protected override void OnHide()
        {
            ClearView();
            base.OnHide();
        }

        protected override void OnShutdown(SyncStatus status)
        {
            ClearView();
            base.OnShutdown(status);
        }

        #endregion

        #region For the derived views

        /// <summary>
        /// Subscribes to the events that bring new tasks and adds a row for each task shown now.
        /// </summary>
        protected abstract void PopulateViewAndSubscribeToEvents();

        protected abstract void InitializeColumns();

        /// <summary>
        /// Subscribes to the events of a task that has a row.
        /// </summary>
        protected abstract void AddNodeSubscription(TaskId task);

        /// <summary>
        /// Fills the task's row.
        /// </summary>
        protected abstract void UpdateTaskStatus(String taskName, ResultNode node, TaskStatus taskStatus);

        /// <summary>
        /// Whether the event adds a row: only for a task that exists.
        /// </summary>
        protected virtual bool IsAddTaskEvent(ETaskEventType eventType, TaskStatus status)
        {
            return status != null;
        }

        /// <summary>
        /// Whether the event removes the task's row: the task is gone or deleted.
        /// </summary>
        protected virtual bool IsRemoveTaskEvent(ETaskEventType eventType, TaskStatus status)
        {
            return status == null || HasEventMask(eventType, ETaskEventType.TASK_DELETED);
        }

        /// <summary>
        /// Whether the event changes the task's row: any event of an existing task.
        /// </summary>
        protected virtual bool IsUpdateTaskEvent(ETaskEventType eventType, TaskStatus status)
        {
            return status != null;
        }

        protected static bool HasEventMask(ETaskEventType eventType, ETaskEventType mask)
        {
            return (eventType & mask) != 0;
        }

        /// <summary>
        /// Adds a row for the task, unless it has one, and follows its events.
        /// </summary>
        protected void AddNode(TaskStatus taskStatus)
        {
            if (taskStatus == null || m_map.ContainsKey(taskStatus.Id))
            {
                return;
            }
            ResultNode node = new ResultNode();
            node.Tag = taskStatus.Id;
            for (int column = 1; column < Columns.Count; column++)
            {
                node.SubItemDisplayNames.Add(String.Empty);
            }
            UpdateTaskStatus(taskStatus.Name, node, taskStatus);
            m_map[taskStatus.Id] = node;
            ResultNodes.Add(node);
            AddNodeSubscription(taskStatus.Id);
        }

        /// <summary>
        /// Adds a row for each task node under the scope node.
        /// </summary>
        protected void AddTaskNodeRows()
        {
            foreach (ScopeNode child in ScopeNode.Children)
            {
                TaskNode taskNode = child as TaskNode;
                if (taskNode != null)
                {
                    AddNode(m_taskProcessor.GetTaskStatus(taskNode.TaskId));
                }
            }
        }

        /// <summary>
        /// Whether the scope node shows the task (has its task node).
        /// </summary>
        protected bool HasTaskNode(TaskId taskId)
        {
            foreach (ScopeNode child in ScopeNode.Children)
            {
                TaskNode taskNode = child as TaskNode;
                if (taskNode != null && taskNode.TaskId == taskId)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// "System task" for a task a load-in owns, "User task" otherwise.
        /// </summary>
        protected static string GetOwnerTypeText(TaskStatus taskStatus)
        {
            return ConsoleResourceMgr.GetString(taskStatus.Owner is LoadinUser ? "tag_tn_SystemTaskDisplayName" : "tag_tn_UserTaskDisplayName");
        }

        /// <summary>
        /// The date and time, or "-" when it is not set.
        /// </summary>
        protected static string FormatTime(DateTime time)
        {
            return time.Ticks > 0 ? time.ToString("g") : "-";
        }

        #endregion

        #region ITaskEventSubscriber

        public void OnTaskEvent(TaskId taskId, Task task, ETaskEventType taskEventType)
        {
            SnapIn.BeginInvoke(new TaskEventDelegate(HandleTaskEvent), taskId, taskEventType);
        }

        #endregion

        #region Private methods

        private void HandleTaskEvent(TaskId taskId, ETaskEventType eventType)
        {
            try
            {
                TaskStatus status = m_taskProcessor.GetTaskStatus(taskId);
                ResultNode node;
                bool shown = m_map.TryGetValue(taskId, out node);
                if (IsRemoveTaskEvent(eventType, status))
                {
                    if (shown)
                    {
                        m_map.Remove(taskId);
                        ResultNodes.Remove(node);
                        m_taskProcessor.UnsubscribeFromTaskEvents(taskId, this);
                    }
                }
                else if (shown)
                {
                    if (IsUpdateTaskEvent(eventType, status) || IsAddTaskEvent(eventType, status))
                    {
                        UpdateTaskStatus(status.Name, node, status);
                    }
                }
                else if (IsAddTaskEvent(eventType, status))
                {
                    AddNode(status);
                }
            }
            catch (Exception e)
            {
                m_Tracer.Error("Got exception in BaseTaskSummaryView.HandleTaskEvent()", e);
            }
        }

        /// <summary>
        /// Drops the rows and every task subscription of the view.
        /// </summary>
        private void ClearView()
        {
            if (m_taskProcessor != null)
            {
                m_taskProcessor.UnsubscribeFromTaskEvents(null, this);
            }
            m_map.Clear();
            ResultNodes.Clear();
        }

        #endregion
    }
}
