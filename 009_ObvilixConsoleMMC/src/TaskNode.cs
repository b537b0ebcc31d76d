using System;
using System.Windows.Forms;
using Microsoft.ManagementConsole;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// The parts of a task node that belong to a task that has not ended: ViewPane its pending
    /// and active status nodes, TaskPad its actions.
    /// </summary>
    [Flags]
    internal enum SelectionDataObject
    {
        None = 0,
        ViewPane = 0x1,
        TaskPad = 0x2
    }

    /// <summary>
    /// One task under a tense node (Scheduled, Active, History or a history date node). Its view
    /// is the task's summary; its children are the task's workstations by state: all (every
    /// tense), pending and active (while it runs), succeeded and failed (once it runs). Their
    /// counts follow the task's events. A scheduled task can be renamed and rescheduled; the
    /// Delete verb, which TasksNode enables, deletes the task on the server. TasksNode moves,
    /// renames and removes the node when the server reports the change.
    /// </summary>
    internal class TaskNode : TaskNodeBase, ITaskEventSubscriber
    {
        #region Fields

        private const string c_ActionTag_EditSchedule = "editSchedule";
        private const ETaskEventType c_StatusEvents = ETaskEventType.TASK_PROCESSING | ETaskEventType.TASK_WORKSTATION_STATUS_CHANGED
            | ETaskEventType.TASK_COMPLETED | ETaskEventType.TaskWorkstationsUpdated | ETaskEventType.TASK_DELETED;

        private delegate void UpdateStatusNodesDelegate();

        private TaskStatus m_taskStatus;
        private TaskStatusNode m_pendingNode;
        private TaskStatusNode m_activeNode;
        private TaskStatusNode m_succeededNode;
        private TaskStatusNode m_failedNode;
        private bool m_subscribed;

        #endregion

        #region Construction

        public TaskNode(CoreServerNode serverNode, TaskStatus taskStatus)
            : base(serverNode)
        {
            m_taskStatus = taskStatus;
            m_nodeType = ETaskNodeType.summary;
            TaskId = taskStatus.Id;
            Tag = taskStatus.Id;
            DisplayName = taskStatus.Name;

            int image = (int)ConsoleImage.Log;
            if (taskStatus.Tense == ETaskTense.Scheduled)
            {
                image = taskStatus.Schedule != null && taskStatus.Schedule.Recurrent ? (int)ConsoleImage.ScheduledRepeatingTasks : (int)ConsoleImage.ScheduledTasks;
                if (CanCurrentUserModifyTask())
                {
                    EnabledStandardVerbs |= StandardVerbs.Rename;
                }
            }
            else if (taskStatus.Tense == ETaskTense.Active)
            {
                image = (int)ConsoleImage.ActiveTasks;
            }
            ImageIndex = SelectedImageIndex = image;

            MmcListViewDescription viewDescription = new MmcListViewDescription();
            viewDescription.DisplayName = ConsoleResourceMgr.GetString("tag_tssl_Summary");
            viewDescription.LanguageIndependentName = viewDescription.DisplayName + Id.ToString();
            viewDescription.Options = MmcListViewOptions.ExcludeScopeNodes | MmcListViewOptions.SingleSelect;
            viewDescription.ViewType = typeof(TaskStatusSummaryListview);
            ViewDescriptions.Add(viewDescription);
            ViewDescriptions.DefaultIndex = 0;

            Children.Add(NewStatusNode("tag_tn_AllWorkstations", ConsoleSnapin.SmallIcon.taskStatusAll, ETaskNodeType.all, String.Empty));
            if (taskStatus.Tense == ETaskTense.Active)
            {
                AddNodes(0);
            }
            else if (taskStatus.Tense == ETaskTense.History)
            {
                AddResultNodes(String.Empty);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// The task's status as the server reports it now; the last one known once the task is
        /// gone.
        /// </summary>
        public TaskStatus TaskStatus
        {
            get
            {
                TaskStatus current = CoreClient.TaskProcessor.GetTaskStatus(TaskId);
                if (current != null)
                {
                    m_taskStatus = current;
                }
                return m_taskStatus;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Adds the status nodes of a task that runs (pending, active, succeeded, failed), those
        /// that are missing; manualSection is their help section.
        /// </summary>
        public void AddNodes(int manualSection)
        {
            string section = manualSection.ToString();
            if (m_pendingNode == null)
            {
                m_pendingNode = NewStatusNode("tag_tn_Pending", ConsoleSnapin.SmallIcon.taskStatusPending, ETaskNodeType.pending, section);
                Children.Add(m_pendingNode);
            }
            if (m_activeNode == null)
            {
                m_activeNode = NewStatusNode("tag_tn_Active", ConsoleSnapin.SmallIcon.taskStatusActive, ETaskNodeType.active, section);
                Children.Add(m_activeNode);
            }
            AddResultNodes(section);
            if (!m_subscribed)
            {
                CoreClient.TaskProcessor.SubscribeToTaskEvents(TaskId, c_StatusEvents, this);
                m_subscribed = true;
            }
        }

        /// <summary>
        /// Removes what only a task that has not ended has: ViewPane its pending and active
        /// status nodes, TaskPad its actions.
        /// </summary>
        public void RemoveNodes(SelectionDataObject parts)
        {
            if ((parts & SelectionDataObject.ViewPane) != 0)
            {
                if (m_pendingNode != null)
                {
                    Children.Remove(m_pendingNode);
                    m_pendingNode = null;
                }
                if (m_activeNode != null)
                {
                    Children.Remove(m_activeNode);
                    m_activeNode = null;
                }
            }
            if ((parts & SelectionDataObject.TaskPad) != 0)
            {
                ActionsPaneItems.Clear();
            }
            UpdateStatusNodes();
        }

        #endregion

        #region Overrides

        protected override void RefreshNodeActions()
        {
            TaskStatus status = TaskStatus;
            if (status != null && status.Tense == ETaskTense.Scheduled && CanCurrentUserModifyTask())
            {
                ActionsPaneItems.Add(new Microsoft.ManagementConsole.Action(
                    ConsoleResourceMgr.GetString("tag_tssl_Schedule"),
                    ConsoleResourceMgr.GetString("tag_tssl_Schedule"),
                    -1,
                    new CoreConsoleActionTag(c_ActionTag_EditSchedule, EActionFlags.ConsoleAction)));
            }
            base.RefreshNodeActions();
        }

        protected override void OnAction(Microsoft.ManagementConsole.Action action, AsyncStatus status)
        {
            CoreConsoleActionTag tag = (CoreConsoleActionTag)action.Tag;
            if (tag.IsString && tag.String == c_ActionTag_EditSchedule)
            {
                CoreClient.TaskProcessorHelper.EditScheduledTask(TaskId);
                return;
            }
            base.OnAction(action, status);
        }

        /// <summary>
        /// Renames the task on the server while holding its lock.
        /// </summary>
        protected override void OnRename(string newText, SyncStatus status)
        {
            if (string.IsNullOrEmpty(newText) || newText == DisplayName)
            {
                return;
            }
            LockId lockId = CoreClient.TaskProcessorHelper.LockTask(TaskId);
            if (lockId == null)
            {
                ShowTaskInUseMessage();
                return;
            }
            try
            {
                if (CoreClient.TaskProcessorHelper.RenameTask(TaskId, newText))
                {
                    DisplayName = newText;
                }
            }
            finally
            {
                CoreClient.TaskProcessorHelper.UnlockTask(lockId, TaskId);
            }
        }

        /// <summary>
        /// Deletes the task on the server while holding its lock; TasksNode removes the node when
        /// the server reports the deletion.
        /// </summary>
        protected override void OnDelete(SyncStatus status)
        {
            if (SnapIn.ShowMessageBox(ConsoleResourceMgr.GetString("tag_ttn_DeleteAllTasksQuery"),
                    ConsoleResourceMgr.GetString("tag_tn_AskUserDeleteTasksTitle"),
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
            {
                return;
            }
            LockId lockId = CoreClient.TaskProcessorHelper.LockTask(TaskId);
            if (lockId == null)
            {
                ShowTaskInUseMessage();
                return;
            }
            try
            {
                CoreClient.TaskProcessor.DeleteTask(TaskId);
            }
            finally
            {
                CoreClient.TaskProcessorHelper.UnlockTask(lockId, TaskId);
            }
        }

        protected override void OnCoreServerDisconnected()
        {
            Unsubscribe();
            base.OnCoreServerDisconnected();
        }

        #endregion

        #region ITaskEventSubscriber

        /// <summary>
        /// Updates the status nodes' counts and actions on the snap-in's thread; a deleted task
        /// is no longer followed.
        /// </summary>
        public void OnTaskEvent(TaskId taskId, Task task, ETaskEventType taskEventType)
        {
            if ((taskEventType & ETaskEventType.TASK_DELETED) != 0)
            {
                Unsubscribe();
                return;
            }
            SnapIn.BeginInvoke(new UpdateStatusNodesDelegate(UpdateStatusNodes));
        }

        #endregion

        #region Private methods

        private TaskStatusNode NewStatusNode(string nameTag, ConsoleSnapin.SmallIcon icon, ETaskNodeType nodeType, string manualSection)
        {
            return new TaskStatusNode(ServerNode, ConsoleResourceMgr.GetString(nameTag), icon, TaskId, nodeType, manualSection);
        }

        private void AddResultNodes(string manualSection)
        {
            if (m_succeededNode == null)
            {
                m_succeededNode = NewStatusNode("tag_tn_Succeeded", ConsoleSnapin.SmallIcon.taskStatusSuccess, ETaskNodeType.succeeded, manualSection);
                Children.Add(m_succeededNode);
            }
            if (m_failedNode == null)
            {
                m_failedNode = NewStatusNode("tag_tn_Failed", ConsoleSnapin.SmallIcon.taskStatusFailed, ETaskNodeType.failed, manualSection);
                Children.Add(m_failedNode);
            }
        }

        private void UpdateStatusNodes()
        {
            try
            {
                foreach (ScopeNode child in Children)
                {
                    TaskStatusNode statusNode = child as TaskStatusNode;
                    if (statusNode != null)
                    {
                        statusNode.UpdateActions();
                    }
                }
            }
            catch (Exception e)
            {
                m_tracer.Error("Got exception in TaskNode.UpdateStatusNodes()", e);
            }
        }

        private void Unsubscribe()
        {
            if (m_subscribed)
            {
                m_subscribed = false;
                CoreClient.TaskProcessor.UnsubscribeFromTaskEvents(TaskId, this);
            }
        }

        private void ShowTaskInUseMessage()
        {
            SnapIn.ShowMessageBox(String.Format(ConsoleResourceMgr.GetString("tag_tn_TaskInUseMessage"), DisplayName),
                ConsoleResourceMgr.GetString("tag_tn_TaskInUseMessageTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Holders of canModifyTask may change any task; other users only their own, while
        /// their account is active.
        /// </summary>
        private bool CanCurrentUserModifyTask()
        {
            if (CoreClient.DoesCurrentUserHaveCorePrivilege("canModifyTask"))
            {
                return true;
            }
            string loggedInUser = CoreClient.MembershipManagerProxy.GetLoggedInServiceUserName();
            return CoreClient.MembershipManagerProxy.IsActive(loggedInUser)
                && m_taskStatus.Owner != null
                && loggedInUser.Equals(m_taskStatus.Owner.Name, StringComparison.CurrentCultureIgnoreCase);
        }

        #endregion
    }
}
