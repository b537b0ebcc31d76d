/*
 * Builds the Tasks node of the console tree with child nodes for scheduled, active and past tasks,
 * and keeps those children in step with task events that the core task processor pushes. The
 * constructor creates the three children and subscribes for new, tense-change, delete, rename and
 * schedule-change events. OnTaskEvent sends each flag to a handler, and tense moves are passed to
 * the snap-in thread through BeginInvoke. New nodes must pass IsTaskVisible and a permission
 * check; active nodes are then sorted by start time, and past nodes by finish time or into history
 * grouping nodes. UpdateNodeLabel recounts active tasks to relabel the nodes and to swap the
 * Active node between a list view and a message view, while a Show System Tasks action toggles a
 * saved configuration flag.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using Obvilix.Console.Common;
using Obvilix.Console.SDK;

using Microsoft.ManagementConsole;

using Action = Microsoft.ManagementConsole.Action;
using TaskStatus = Obvilix.Console.SDK.TaskStatus;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// Serves both as the Tasks node and as the subscriber for the core's task events, so the event
    /// callback and the UI handlers work on the same three tense child nodes.
    /// </summary>
    internal class TasksNode : ConsoleScopeNode, ITaskEventSubscriber
    {
        #region private popertys........................................................

        /// <summary>
        /// The three tense children are created once in the constructor. Every lookup, move and
        /// label update below works only under these nodes.
        /// </summary>
        private TaskTenseNode m_pastTasks;
        private TaskTenseNode m_currentTasks;
        private TaskTenseNode m_scheduledTasks;

        /// <summary>
        /// Brings back information about pastTasks nodes
        /// </summary>
        public TaskTenseNode History
        {
            get
            {
                return m_pastTasks;
            }
        }

        /// <summary>
        /// Brings back information about scheduledTasks nodes
        /// </summary>
        public TaskTenseNode Scheduled
        {
            get
            {
                return m_scheduledTasks;
            }
        }

        /// <summary>
        /// Recreated on each RefreshNodeActions call and null until the first one, which is why the
        /// configuration-change handler checks it before use.
        /// </summary>
        private Action m_ShowSystemTaskAction = null;

        #endregion private popertys......................................................

        #region Constructors........................................................

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="serverNode">CoreServerNode.</param>
        public TasksNode(CoreServerNode serverNode)
            : base(ConsoleNode.Tasks, serverNode, "ConsoleUI")
        {
            DisplayName = ConsoleResourceMgr.GetString("tag_tn_NodeDisplayName");
            ImageIndex = SelectedImageIndex = (int)ConsoleImage.ActionsP0;

            // Children are added in Scheduled, Active, History order, which sets their order under
            // this node; the Active and History nodes share one help page name.
            m_scheduledTasks = new TaskTenseNode(ConsoleNode.ScheduledTasks, serverNode, ETaskTense.Scheduled, "SchedulingActions.html");
            m_scheduledTasks.DisplayName = ConsoleResourceMgr.GetString("tag_tn_ScheduledTasksNodeName");
            m_scheduledTasks.ImageIndex = (int)ConsoleImage.ScheduledTasks;
            m_scheduledTasks.SelectedImageIndex = (int)ConsoleImage.ScheduledTasks;
            Children.Add(m_scheduledTasks);

            m_currentTasks = new TaskTenseNode(ConsoleNode.ActiveTasks, serverNode, ETaskTense.Active, "ActionStatus.html");
            m_currentTasks.DisplayName = ConsoleResourceMgr.GetString("tag_tn_ActiveTasksNodeName");
            m_currentTasks.ImageIndex = (int)ConsoleImage.ActiveTasks;
            m_currentTasks.SelectedImageIndex = (int)ConsoleImage.ActiveTasks;
            Children.Add(m_currentTasks);

            m_pastTasks = new TaskTenseNode(ConsoleNode.PastTasks, serverNode, ETaskTense.History, "ActionStatus.html");
            m_pastTasks.DisplayName = ConsoleResourceMgr.GetString("tag_tn_HistoryTasksNodeName");
            m_pastTasks.ImageIndex = (int)ConsoleImage.Log;
            m_pastTasks.SelectedImageIndex = (int)ConsoleImage.Log;
            Children.Add(m_pastTasks);

            // The task-event subscription is undone in OnCoreServerDisconnected. Its mask lists
            // the five flags that OnTaskEvent has branches for.
            SnapIn.OnConfigurationChanged += new ConfigurationChangedHandler(SnapIn_OnConfigurationChanged);
            CoreClient.TaskProcessor.SubscribeToTaskEvents(null,
                ETaskEventType.TaskNew
                | ETaskEventType.TaskTenseChange
                | ETaskEventType.TaskDelete
                | ETaskEventType.TaskRename
                | ETaskEventType.TaskScheduleChange,
                this);
        }

        private void SnapIn_OnConfigurationChanged(object sender, ConfigurationChangedEventArgs args)
        {
            // Only changes to the core loadin's configuration matter here. The stored
            // configuration is read back, so the check mark mirrors DisplayLoadinOwnedTasks,
            // including after SaveShowSystemTaskSetting writes it.
            if (args.Product == ObvilixCoreConstants.CoreLoadinProductId)
            {
                CoreLoadinConsoleConfiguration config = (CoreLoadinConsoleConfiguration)ServerNode.SnapIn.GetConsoleLoadinConfiguration(ObvilixCoreConstants.CoreLoadinProductId);
                if (m_ShowSystemTaskAction != null)
                {
                    m_ShowSystemTaskAction.Checked = config.DisplayLoadinOwnedTasks;
                }
            }
        }

        private void OnShowSystemTaskChanged(bool bShowLoadinOwnedTask)
        {
            m_tracer.Assert(m_ShowSystemTaskAction != null, "m_ShowSystemTaskAction cannot be null for node: " + DisplayName);
            if (m_ShowSystemTaskAction != null)
            {
                m_ShowSystemTaskAction.Checked = bShowLoadinOwnedTask;
            }
        }

        private void SaveShowSystemTaskSetting(bool bShowLoadinOwnedTask)
        {
            // Reads the current configuration, changes the one flag and writes it back under a
            // lock. The finally block releases the lock even when SaveConfiguration throws, so a
            // failed save does not leave the configuration locked.
            CoreLoadinConsoleConfiguration config = (CoreLoadinConsoleConfiguration)ServerNode.SnapIn.GetConsoleLoadinConfiguration(ObvilixCoreConstants.CoreLoadinProductId);
            config.DisplayLoadinOwnedTasks = bShowLoadinOwnedTask;

            LockId lockId = ServerNode.SnapIn.Lock(config);
            try
            {
                ServerNode.SnapIn.SaveConfiguration(lockId, config);
            }
            finally
            {
                ServerNode.SnapIn.Unlock(lockId, config);
            }
        }
        #endregion Constructors.......................................................

        #region Protected methods........................................................
        /// <summary>
        /// Undoes the task-event subscription made in the constructor once the server connection
        /// ends.
        /// </summary>
        protected override void OnCoreServerDisconnected()
        {
            CoreClient.TaskProcessor.UnsubscribeFromTaskEvents(null, this);
        }

        /// <summary>
        /// Refreshes actions of the node.
        /// </summary>
        protected override void RefreshNodeActions()
        {
            // Builds a new Show System Tasks action on every refresh, with its check state taken
            // from the stored configuration. It is kept in m_ShowSystemTaskAction so that later
            // configuration changes update this same instance, and it is added before the base
            // refresh runs.
            CoreLoadinConsoleConfiguration config = (CoreLoadinConsoleConfiguration)ServerNode.SnapIn.GetConsoleLoadinConfiguration(ObvilixCoreConstants.CoreLoadinProductId);

            m_ShowSystemTaskAction = new Action(ConsoleResourceMgr.GetString("tag_tn_ShowSystemTasksActionDisplayName"), ConsoleResourceMgr.GetString("tag_tn_ShowSystemTasksActionDescription"), (int)ConsoleImage.ShowSystemTasks, new CoreConsoleActionTag("ShowSystemTask", EActionFlags.ConsoleAction));

            m_ShowSystemTaskAction.Checked = config.DisplayLoadinOwnedTasks;

            ActionsPaneItems.Add(m_ShowSystemTaskAction);

            base.RefreshNodeActions();
        }

        protected override void OnAction(Microsoft.ManagementConsole.Action action, AsyncStatus status)
        {
            // The tag is cast without a type check, so every action that reaches this node is
            // expected to carry a CoreConsoleActionTag.
            CoreConsoleActionTag tag = (CoreConsoleActionTag)action.Tag;

            if (tag.IsConsoleAction
                && tag.IsString
                && tag.String == "ShowSystemTask")
            {
                // Saves the opposite of the current check state, which toggles the setting. The
                // check mark is not changed here; SnapIn_OnConfigurationChanged sets it when a
                // configuration change for the core product is reported. All other actions go to
                // the base handler.
                SaveShowSystemTaskSetting(action.Checked == false);
                return;
            }

            base.OnAction(action, status);
        }
        private class TaskNodeInfo
        {
            public TaskId TaskId { get; private set; }
            public ConsoleSnapin SnapIn { get; private set; }
            public TaskTenseNode ParentNode { get; private set; }

            public TaskNodeInfo(ConsoleSnapin snapIn, TaskTenseNode parentNode, TaskId taskId)
            {
                TaskId = taskId;
                SnapIn = snapIn;
                ParentNode = parentNode;
            }
        }
        #endregion protected methods.....................................................

        #region ITaskEventSubscriber members........................................................

        /// <summary>
        /// OnNotify
        /// </summary>
        /// <param name="taskId">TaskId taskId.</param>
        /// <param name="task">task.</param>
        /// <param name="taskEventType">ETaskEventType taskEventType.</param>
        void ITaskEventSubscriber.OnTaskEvent(TaskId taskId, Task task, ETaskEventType taskEventType)
        {
            // The status is fetched once and reused by every branch. The event type is a flag set,
            // so one call can carry several events, and each set flag runs its handler in the
            // order below. Any exception is traced and swallowed, so none propagates back to the
            // caller that delivered the event.
            try
            {
                bool fHandledEvent = false;
                TaskStatus taskStatus = CoreClient.TaskProcessor.GetTaskStatus(taskId);

                if ((taskEventType & (ETaskEventType.TaskNew | ETaskEventType.TaskTenseChange)) != 0)
                {
                    // Recounts active tasks from the core's status list whenever a task appears or
                    // changes tense, so the node labels and the Active node's view follow the
                    // counts.
                    UpdateNodeLabel();
                }
                if ((taskEventType & ETaskEventType.TaskNew) != 0)
                {
                    if (taskStatus != null)
                        HandleNewTask(taskStatus);
                    else
                        m_tracer.Trace("Received newTask event with a null task status");

                    fHandledEvent = true;
                }
                if ((taskEventType & ETaskEventType.TaskTenseChange) != 0)
                {
                    // Only queues the move to the snap-in thread; the node has not moved yet when
                    // this call returns.
                    HandleTaskTenseChange(taskId);
                    fHandledEvent = true;
                }
                if ((taskEventType & ETaskEventType.TaskDelete) != 0)
                {
                    HandleDeleteTask(taskId);
                    fHandledEvent = true;
                }
                if ((taskEventType & ETaskEventType.TaskRename) != 0)
                {
                    // Rename and schedule changes need a status with a non-null name. Without one
                    // the event still counts as handled, but nothing in the tree changes.
                    m_tracer.Assert(null != taskId, "OnTaskEvent 1");
                    if (null != taskId
                        && taskStatus != null
                        && taskStatus.Name != null)
                        HandleRenameTask(taskId, taskStatus.Name);
                    fHandledEvent = true;
                }
                if ((taskEventType & ETaskEventType.TaskScheduleChange) != 0)
                {
                    m_tracer.Assert(null != taskId, "OnTaskEvent 2");
                    if (null != taskId
                        && taskStatus != null
                        && taskStatus.Name != null)
                        HandleTaskScheduleChange(taskId, taskStatus.Schedule);
                    fHandledEvent = true;
                }
                // Reached only when none of the five handled flags is set, for example for an
                // event value of zero.
                if (!fHandledEvent)
                {
                    m_tracer.Error("Unexpected event in OnTaskEvent: " + taskEventType.ToString());
                }
            }
            catch (Exception e)
            {
                m_tracer.Error("Got exception in OnTaskEvent()", e);
            }
        }

        #endregion ITaskEventSubscriber members.....................................................

        #region Private methods........................................................

        /// <summary>
        /// UpdateNodeLabel
        /// </summary>
        private void UpdateNodeLabel()
        {
            // Keeps the core tasks whose tense is Active and that pass IsValidActiveTask, then
            // splits them by owner: a LoadinUser owner counts as a system task and any other owner
            // as a user task. For example, three valid active tasks with one LoadinUser owner give
            // systemTaskCount 1 and userTaskCount 2, which selects the both-kinds label and no
            // screen message.
            List<TaskStatus> activeTaskStatusList = CoreClient.TaskProcessor.GetTaskStatus().Where((task) => task.Tense == ETaskTense.Active && IsValidActiveTask(task)).ToList();
            int totalTaskCount = activeTaskStatusList.Count();
            int systemTaskCount = 0;
            int userTaskCount = 0;
            int bShowActiveTaskScreenMessage = 0;

            if (totalTaskCount > 0)
            {
                systemTaskCount = activeTaskStatusList.Where(task => task.Owner is LoadinUser).Count();
                userTaskCount = totalTaskCount - systemTaskCount;

                string scopeTreeViewName = ConsoleResourceMgr.GetString("tag_tn_NodeDisplayName");
                string activeTasks = ConsoleResourceMgr.GetString("tag_tn_ActiveTasksNodeName");
                DisplayName = string.Format("{0} ({1} {2})", scopeTreeViewName, totalTaskCount, activeTasks);

                string obvilixSystemTaskNode = ConsoleResourceMgr.GetString("tag_tn_ActiveTasksNodeName");
                string userTask = ConsoleResourceMgr.GetString("tag_tn_UserTaskDisplayName");
                string systemTask = ConsoleResourceMgr.GetString("tag_tn_SystemTaskDisplayName");

                // Exactly one of these three branches runs, because totalTaskCount is above zero
                // here and the two counts add up to it. Each branch rewrites the Active child's
                // label with the matching counts.
                if ((userTaskCount == 0) && (systemTaskCount > 0))
                {
                    // there are only system tasks
                    m_currentTasks.DisplayName = string.Format("{0} ({1} {2})", obvilixSystemTaskNode, systemTaskCount, systemTask);
                }
                else if ((userTaskCount > 0) && (systemTaskCount == 0))
                {
                    // there are only user tasks
                    m_currentTasks.DisplayName = string.Format("{0} ({1} {2})", obvilixSystemTaskNode, userTaskCount, userTask);
                }
                else if ((userTaskCount > 0) && (systemTaskCount > 0))
                {
                    // there are both user and system tasks
                    m_currentTasks.DisplayName = string.Format("{0} ({1} {2}, {3} {4})", obvilixSystemTaskNode, userTaskCount, userTask, systemTaskCount, systemTask);
                }

                // verify if there are only system tasks and not "show system task option" is disabled
                if ((userTaskCount == 0) && (systemTaskCount > 0) && (ConsoleConfig.ShowLoadinOwnedTasks == false))
                    bShowActiveTaskScreenMessage = 0x1;
            }
            else
            {
                // With no valid active tasks both labels lose their counts, and the flag stays 0,
                // so a message view is switched back to the summary list below.
                DisplayName = ConsoleResourceMgr.GetString("tag_tn_NodeDisplayName");
                m_currentTasks.DisplayName = ConsoleResourceMgr.GetString("tag_tn_ActiveTasksNodeName");
            }

            //
            // Change the node view, to screen message and vice-versa
            //

            var isCurrentTasksNodeDetailsPaneSummaryView = m_currentTasks.ViewDescriptions[0].DisplayName.Equals("Active Tasks");

            // if there are only system tasks and NOT getting displayed, change view to show screen message
            if ((bShowActiveTaskScreenMessage == 0x1) && isCurrentTasksNodeDetailsPaneSummaryView)
            {
                // The current view is recognised by the first view description's DisplayName
                // equalling the literal Active Tasks set in SetActiveTaskNodeView, so the check
                // and that literal must change together, and the node must hold at least one view
                // description. The view is switched only when the wanted view differs from the
                // current one.
                SetActiveTaskNodeView(true);
                return;
            }

            // if there are other active tasks to show, change view from screen message to summary view
            if ((bShowActiveTaskScreenMessage == 0) && !isCurrentTasksNodeDetailsPaneSummaryView)
            {
                // Returns to the summary list when user tasks exist, when no active tasks remain,
                // or when system tasks are being shown.
                SetActiveTaskNodeView(false);
            }
        }

        private bool IsValidActiveTask(TaskStatus taskStatus)
        {
            // Starts as valid and is cleared by any of three checks: the core now reports the task
            // as History, its ShowInActiveTasksNode display bit is set, or its process status is
            // NotConnected. When the fresh lookup returns null, only the NotConnected check
            // applies.
            bool validActiveTask = true;

            // Verify that the task tense is OK.  We compare against the core
            // to make sure that they agree. 
            TaskStatus freshTaskStatus = CoreClient.TaskProcessor.GetTaskStatus(taskStatus.Id);
            if (freshTaskStatus != null)
            {
                if (freshTaskStatus.Tense == ETaskTense.History)
                {
                    // If the task has already ended (but we don't know it yet
                    // as we haven't processed all the right task events)
                    validActiveTask = false;
                }
                else if ((taskStatus.DisplayOptions & EDisplayOptions.ShowInActiveTasksNode) != 0)
                {
                    validActiveTask = false; // not a valid active task
                }
            }

            // Filter out the tasks at Not Connected state.
            if (taskStatus.ProcessStatus == ETaskProcessStatus.NotConnected)
                validActiveTask = false;

            return validActiveTask;
        }

        /// <summary>
        /// Changes the view of the Active Tasks node to provide the screen message to the default summary view and vice-versa
        /// </summary>
        /// <param name="bSetMessageView">bSetMessageView flag indicates if message view has to be set/removed</param>
        private void SetActiveTaskNodeView(bool bSetMessageView)
        {
            // Read before the descriptions are replaced, to know whether the details pane was
            // showing one of this node's views and needs rebuilding.
            bool bIsActiveView = ActiveTasksSummaryView.IsVisible || ActiveTaskMessageView.IsVisible;
            if (!bSetMessageView)
            {
                // Each branch replaces all of the Active node's view descriptions with a single
                // one and makes it the default; the language-independent name includes this node's
                // Id.
                MmcListViewDescription dvActiveTasksNode = new MmcListViewDescription();
                dvActiveTasksNode.DisplayName = "Active Tasks";
                dvActiveTasksNode.LanguageIndependentName = dvActiveTasksNode.DisplayName + Id;
                dvActiveTasksNode.Options = MmcListViewOptions.ExcludeScopeNodes | MmcListViewOptions.MultiSelect;
                dvActiveTasksNode.ViewType = typeof(ActiveTasksSummaryView);

                m_currentTasks.ViewDescriptions.Clear();
                m_currentTasks.ViewDescriptions.Add(dvActiveTasksNode);
                m_currentTasks.ViewDescriptions.DefaultIndex = 0;
            }
            else
            {
                string scopeTreeViewName = ConsoleResourceMgr.GetString("tag_tn_ActiveTasksNodeName");
                string showSystemTask = ConsoleResourceMgr.GetString("tag_ttn_ShowObvilixSystemTasks");

                
                // The message view shows the resource text as its body. Its DisplayName differs
                // from Active Tasks, which is how UpdateNodeLabel tells the two views apart.
                MessageViewDescription dvActiveTasksNode = new MessageViewDescription();
                dvActiveTasksNode.ViewType = typeof(ActiveTaskMessageView);
                dvActiveTasksNode.DisplayName = "Obvilix System Active Tasks";
                dvActiveTasksNode.BodyText = showSystemTask;
                dvActiveTasksNode.IconId = MessageViewIcon.Information;
                dvActiveTasksNode.LanguageIndependentName = dvActiveTasksNode.DisplayName + Id;
                m_currentTasks.ViewDescriptions.Clear();
                m_currentTasks.ViewDescriptions.Add(dvActiveTasksNode);
                m_currentTasks.ViewDescriptions.DefaultIndex = 0;

            }

            //Making sure to refresh the details pane when the node is currently selected
            if (bIsActiveView)
            {
                // Reselecting the Active node makes the console show the new default view at once,
                // but only when one of its views was visible.
                var dp = SnapIn;
                if (dp != null)
                {
                    dp.SelectScopeNode(m_currentTasks);
                }
            }
        }
        /// <summary>
        /// Handle find task.
        /// </summary>
        /// <param name="taskId">TaskId taskId.</param>
        /// <returns>TaskNode.</returns>
        private TaskNode FindTaskNode(TaskId taskId)
        {
            // Searches Scheduled, then Active, then History, and returns the first match or null;
            // HandleNewTask uses a non-null result to skip duplicates.
            TaskNode tn = null;

            tn = FindTaskNode(taskId, m_scheduledTasks);
            if (null == tn)
            {
                tn = FindTaskNode(taskId, m_currentTasks);
            }
            if (null == tn)
            {
                tn = FindTaskNode(taskId, m_pastTasks);
            }

            return tn;
        }

        /// <summary>
        /// Handle find task.
        /// </summary>
        /// <param name="taskId">TaskId taskId.</param>
        /// <param name="tenseNode">ScopeNode tenseNode.</param>
        /// <returns>TaskNode.</returns>
        private TaskNode FindTaskNode(TaskId taskId, ScopeNode tenseNode)
        {
            // Checks direct TaskNode children by TaskId and searches TaskHistoryNode children
            // recursively; other node kinds are skipped. A direct match returns at once, while a
            // match found inside a history node ends the loop on the next pass.
            TaskNode tn = null;

            //Iterate over children of the tense node.
            foreach (ScopeNode currentScopeNode in tenseNode.Children)
            {
                //If task is found, exit loop
                if (null != tn)
                {
                    break;
                }

                TaskNode taskNode = currentScopeNode as TaskNode;
                if (taskNode != null && taskNode.TaskId == taskId)
                {
                    return taskNode;
                }

                //Get child history nodes
                TaskHistoryNode thn = currentScopeNode as TaskHistoryNode;
                if (thn != null)
                {
                    tn = FindTaskNode(taskId, thn);
                }
            }

            return tn;
        }

        /// <summary>
        /// Check for Permission to modify task.
        /// </summary>
        /// <returns>True if the current user may modify the task.</returns>
        private bool DoesCurrentUserCanModifyTask(TaskId taskId)
        {
            // Holders of the canModifyTask core privilege may always modify the task. Otherwise
            // the logged-in service user must be active and must own the task, compared by name
            // ignoring case in the current culture. A task whose status cannot be found counts as
            // not owned, so the result is false.
            if (!(CoreClient.DoesCurrentUserHaveCorePrivilege("canModifyTask")))
            {
                //Check permissions
                TaskStatus taskStatus = CoreClient.TaskProcessor.GetTaskStatus(taskId);
                string strLoggedInUser = CoreClient.MembershipManagerProxy.GetLoggedInServiceUserName();
                bool bActiveLoggedInUser = CoreClient.MembershipManagerProxy.IsActive(strLoggedInUser);
                bool bLoggedInUserOwnsTask = taskStatus != null && strLoggedInUser.Equals(taskStatus.Owner.Name, StringComparison.CurrentCultureIgnoreCase);
                if (!bActiveLoggedInUser || !bLoggedInUserOwnsTask)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Handle new task.
        /// </summary>
        /// <param name="taskStatus">TaskStatus taskStatus.</param>
        private void HandleNewTask(TaskStatus taskStatus)
        {
            // Events for a task that already has a node anywhere under the three tense nodes are
            // ignored, so repeated new-task events do not create a second node.
            if (null != FindTaskNode(taskStatus.Id))
            {
                Tracing.Trace("Already have node for task: " + taskStatus.Id);
                return;
            }
            // Each tense has its own add method, and each one first applies IsTaskVisible, so a
            // hidden task gets no node.
            switch (taskStatus.Tense)
            {

                case ETaskTense.Scheduled:
                    AddFutureTask(taskStatus);
                    break;
                case ETaskTense.Active:
                    AddPresentTask(taskStatus);
                    break;
                case ETaskTense.History:
                    AddPastTask(taskStatus);
                    break;
                default:
                    m_tracer.Error("Bad Task Tense");
                    break;
            }
        }

        /// <summary>
        /// Handle change in tense.
        /// </summary>
        /// <param name="taskId">TaskId taskId.</param>
        private void HandleTaskTenseChange(TaskId taskId)
        {
            // UpdateTaskTense runs later through the snap-in's BeginInvoke, so the tree is changed
            // on the snap-in thread rather than on the thread that delivered the event.
            TasksNode.UpdateTaskTenseDelegate del = new UpdateTaskTenseDelegate(UpdateTaskTense);


            SnapIn.BeginInvoke(del, new object[1] { taskId });

        }

        /// <summary>
        /// Handle delete task.
        /// </summary>
        /// <param name="taskId">TaskId taskId.</param>
        private void HandleDeleteTask(TaskId taskId)
        {
            //Find task node by iterating through all 3 tense nodes.

            foreach (ScopeNode node in Children)
            {
                // Walks the children of each tense node. History grouping nodes are searched one
                // level down, and other children are matched by the TaskId stored in their Tag.
                // Every removal is followed at once by break, so the changed collection is not
                // enumerated further; the outer loop still visits the remaining tense nodes.
                foreach (ScopeNode child in node.Children)
                {
                    if (child.GetType() == typeof(TaskHistoryNode))
                    {
                        // TaskHistoryNodes should be looked at as a special case.
                        // Because TaskHistoryNodes can logically belong anywhere
                        TaskHistoryNode historyNode = (TaskHistoryNode)child;
                        foreach (ScopeNode childInHistoryNode in historyNode.Children)
                        {
                            TaskId tempTaskId = (TaskId)childInHistoryNode.Tag;
                            m_tracer.Assert(tempTaskId != null, "HandleDeleteTask 1");
                            if (tempTaskId != null
                                && tempTaskId.Equals(taskId))
                            {
                                childInHistoryNode.Parent.Children.Remove(childInHistoryNode);
                                break;
                            }
                        }
                        // After a grouping node has been searched, the walk moves on to the next
                        // child even if the task was found inside it.
                        continue;
                    }

                    TaskId tempTId = (TaskId)child.Tag;
                    m_tracer.Assert(tempTId != null, "HandleDeleteTask 2");
                    if (tempTId != null
                        && tempTId.Equals(taskId))
                    {
                        child.Parent.Children.Remove(child);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Handle rename task.
        /// </summary>
        /// <param name="tid">TaskId tid.</param>
        /// <param name="newTaskName">New task name.</param>
        private void HandleRenameTask(TaskId tid, string newTaskName)
        {
            //Find task node by iterating through all 3 tense nodes.

            foreach (ScopeNode node in Children)
            {
                // Uses the same walk as HandleDeleteTask, but renames the matching node instead of
                // removing it.
                foreach (ScopeNode child in node.Children)
                {
                    if (child.GetType() == typeof(TaskHistoryNode))
                    {
                        // TaskHistoryNodes should be looked at as a special case.
                        // Because TaskHistoryNodes can logically belong anywhere
                        TaskHistoryNode historyNode = (TaskHistoryNode)child;
                        foreach (ScopeNode childInHistoryNode in historyNode.Children)
                        {
                            TaskId tempTaskId = (TaskId)childInHistoryNode.Tag;
                            m_tracer.Assert(tempTaskId != null, "HandleRenameTask 1");
                            if (tempTaskId != null
                                && tempTaskId.Equals(tid))
                            {
                                childInHistoryNode.DisplayName = newTaskName;
                                break;
                            }
                        }
                        continue;
                    }

                    TaskId tempTId = (TaskId)child.Tag;
                    m_tracer.Assert(tempTId != null, "HandleRenameTask 2");
                    if (tempTId != null
                        && tempTId.Equals(tid))
                    {
                        child.DisplayName = newTaskName;
                        break;
                    }
                }
            }
            return;
        }

        /// <summary>
        /// Handle schedule change.
        /// </summary>
        /// <param name="taskID">TaskId taskID.</param>
        /// <param name="schedule">TaskSchedule schedule.</param>
        private void HandleTaskScheduleChange(TaskId taskID, TaskSchedule schedule)
        {
            // A null schedule is logged as a warning and ignored, and the icons stay unchanged.
            if (null == schedule)
            {
                string message = "In TaskNode.HandleTaskScheduleChange(): Scheduled task change has an unexpected value. " +
                    "null schedule received.";
                m_tracer.Warning(message);
                return;
            }

            // Matches nodes by the TaskId in each Tag. A recurrent schedule gets the repeating
            // icon, any other schedule the plain scheduled icon, and the first match ends the
            // loop.
            foreach (ScopeNode node in m_scheduledTasks)
            {
                TaskId tempTId = (TaskId)node.Tag;
                m_tracer.Assert(tempTId != null);
                if (tempTId != null
                    && tempTId.Equals(taskID))
                {
                    if (schedule.Recurrent)
                    {
                        node.ImageIndex = (int)ConsoleImage.ScheduledRepeatingTasks;
                        node.SelectedImageIndex = (int)ConsoleImage.ScheduledRepeatingTasks;
                    }
                    else
                    {
                        node.ImageIndex = (int)ConsoleImage.ScheduledTasks;
                        node.SelectedImageIndex = (int)ConsoleImage.ScheduledTasks;
                    }
                    break;
                }
            }
        }

        private delegate void UpdateTaskTenseDelegate(TaskId taskId);
        /// <summary>
        /// Detaches the task's node from Scheduled or Active, then reattaches it according to the
        /// tense the core now reports. Nodes already under History are not searched, so a task
        /// leaving History is left where it is. If the node or the fresh status is missing, nothing
        /// is reattached, and a detached node that reaches no branch drops out of the tree.
        /// </summary>
        private void UpdateTaskTense(TaskId taskId)
        {

            TaskNode nodeToUpdate = null;

            //Extract node and remove it from previous location.
            foreach (ScopeNode child in m_scheduledTasks.Children)
            {
                // Tag is compared with Equals, so every child of these two nodes needs a non-null
                // Tag. Breaking right after the removal stops the enumeration of the changed
                // collection.
                if (child.Tag.Equals(taskId))
                {
                    nodeToUpdate = child as TaskNode;
                    m_scheduledTasks.Children.Remove(child);
                    break;
                }
            }
            if (null == nodeToUpdate)
            {
                foreach (ScopeNode child in m_currentTasks.Children)
                {
                    if (child.Tag.Equals(taskId))
                    {
                        nodeToUpdate = child as TaskNode;
                        m_currentTasks.Children.Remove(child);
                        break;
                    }
                }
            }


            // Permission and status are read once, after the node has been detached, and both
            // serve the whole switch.
            bool fCanModifyTask = DoesCurrentUserCanModifyTask(taskId);
            TaskStatus toStatus = CoreClient.TaskProcessor.GetTaskStatus(taskId);
            if (nodeToUpdate != null && toStatus != null)
            {
                switch (toStatus.Tense)
                {

                    // An active task loses the Delete and Rename verbs and is appended at the end
                    // of the Active node, not placed by start time as in AddPresentTask.
                    case ETaskTense.Active:
                        //Remove pause/end verbs as task is already ended.
                        nodeToUpdate.EnabledStandardVerbs &= ~StandardVerbs.Delete;
                        nodeToUpdate.EnabledStandardVerbs &= ~StandardVerbs.Rename;

                        //Add node to current tasks, assume its the most recent task
                        m_tracer.Assert(nodeToUpdate != null, "nodeToMove is TaskNode");
                        nodeToUpdate.AddNodes(120);
                        m_currentTasks.Children.Add(nodeToUpdate);
                        break;
                    // A finished task gains Delete only for users allowed to modify it, and it
                    // loses Rename. If IsTaskVisible rejects it, the break leaves the node
                    // detached, so it disappears from the tree.
                    case ETaskTense.History:
                        if (fCanModifyTask)
                        {
                            nodeToUpdate.EnabledStandardVerbs |= StandardVerbs.Delete;
                        }

                        nodeToUpdate.EnabledStandardVerbs &= ~StandardVerbs.Rename;

                        //If task is invisible to view, dont add it.
                        //This is done only when tasks are moved as they 
                        //can belong to hidden categories.
                        //New tasks are already checked for being visible 
                        //when they arrive.
                        if (IsTaskVisible(toStatus) == false)
                        {
                            break;
                        }

                        //Remove untill task.
                        nodeToUpdate.RemoveNodes(SelectionDataObject.ViewPane
                            | SelectionDataObject.TaskPad);

                        // Places the node among today's finished tasks or into a history grouping
                        // node, depending on its finish time.
                        AddPastTask(nodeToUpdate, toStatus);
                        break;
                    // A node whose task is still reported as Scheduled goes back at the end of the
                    // Scheduled node.
                    case ETaskTense.Scheduled:
                        //A recurring task stays scheduled when it fires (a clone of it runs).
                        m_scheduledTasks.Children.Add(nodeToUpdate);
                        break;
                    default:
                        m_tracer.Error("should not be here");
                        break;
                }
            }
        }
        /// <summary>
        /// A task is visible when the display-option bit for its current tense is clear; a task
        /// owned by a LoadinUser also needs ShowLoadinOwnedTasks to be on. An unknown tense throws
        /// InvalidOperationException.
        /// </summary>
        private bool IsTaskVisible(TaskStatus taskStatus)
        {
            bool fVisible = true;
            switch (taskStatus.Tense)
            {

                case ETaskTense.Scheduled:
                    fVisible &= ((taskStatus.DisplayOptions & EDisplayOptions.ShowInScheduledTasksNode) == 0);
                    break;
                case ETaskTense.Active:
                    fVisible &= ((taskStatus.DisplayOptions & EDisplayOptions.ShowInActiveTasksNode) == 0);
                    break;
                case ETaskTense.History:
                    fVisible &= ((taskStatus.DisplayOptions & EDisplayOptions.ShowInHistoryTasksNode) == 0);
                    break;
                default:
                    throw new InvalidOperationException("Invalid task tense: " + taskStatus.Tense.ToString());
            }

            if (taskStatus.Owner is LoadinUser)
            {
                fVisible &= ConsoleConfig.ShowLoadinOwnedTasks;
            }

            return fVisible;
        }

        /// <summary>
        /// handles future events.
        /// </summary>
        /// <param name="taskStatus">TaskStatus taskStatus.</param>
        private void AddFutureTask(Obvilix.Console.SDK.TaskStatus taskStatus)
        {
            // Scheduled nodes are appended in arrival order, and Delete is enabled only for users
            // allowed to modify the task.
            if (IsTaskVisible(taskStatus))
            {
                TaskNode task = new TaskNode(ServerNode, taskStatus);

                if (DoesCurrentUserCanModifyTask(taskStatus.Id))
                {
                    task.EnabledStandardVerbs |= StandardVerbs.Delete;
                }

                m_scheduledTasks.Children.Add(task);
            }
        }

        /// <summary>
        /// handles current events.
        /// </summary>
        /// <param name="taskStatus">TaskStatus taskStatus.</param>
        private void AddPresentTask(TaskStatus taskStatus)
        {
            // Delete is cleared on every active task node created here.
            if (IsTaskVisible(taskStatus))
            {
                TaskNode task = new TaskNode(ServerNode, taskStatus);

                task.EnabledStandardVerbs &= ~StandardVerbs.Delete;

                // Keeps the Active node ordered with the newest start first: the index is the
                // number of leading children that started later. For example, children started at
                // 10:05, 10:03 and 10:01 and a new task started at 10:02 give index 2, and a task
                // with an equal start time goes after the existing one. Every child must be a
                // TaskNode for the cast.
                int index = m_currentTasks.ScopeNodeChildren
                    .TakeWhile(e => ((TaskNode)e).TaskStatus.ProcessStartTime > taskStatus.ProcessStartTime)
                    .Count();
                m_currentTasks.Children.Insert(index, task);
            }
        }

        /// <summary>
        /// Builds a node for a finished task, enables Delete for users allowed to modify it, and
        /// hands the node to the overload that picks its position.
        /// </summary>
        private void AddPastTask(TaskStatus taskStatus)
        {
            if (IsTaskVisible(taskStatus))
            {
                TaskNode task = new TaskNode(ServerNode, taskStatus);

                if (DoesCurrentUserCanModifyTask(taskStatus.Id))
                {
                    task.EnabledStandardVerbs |= StandardVerbs.Delete;
                }

                AddPastTask(task, taskStatus);
            }
        }

        private void AddPastTask(TaskNode tn, TaskStatus taskStatus)
        {
            // A task that finished before midnight today goes into the first history grouping node
            // that accepts it, and is not added if none does. A task that finished today sits at
            // the top of History, newest finish first, ahead of any grouping node.
            DateTime currentPeriodStartTime = DateTime.Today;
            if (taskStatus.ProcessFinishTime < currentPeriodStartTime)
            {
                foreach (ScopeNode e in m_pastTasks.Children)
                {
                    TaskHistoryNode thn = e as TaskHistoryNode;
                    if (thn != null
                        && thn.TaskBelongsUnderNode(tn))
                    {
                        thn.AddTaskNode(tn);
                        break;
                    }
                }
            }
            else
            {
                // Counts the leading TaskNodes that finished at or after this task and stops at
                // the first child that is not a TaskNode. For example, finish times 15:00 and
                // 12:00 followed by a grouping node put a task that finished at 13:00 at index 1.
                int insertIndex = 0;
                foreach (ScopeNode e in m_pastTasks.Children)
                {
                    TaskNode existingTN = e as TaskNode;
                    if (existingTN == null)
                    {
                        break; //No more tasks to iterate, endtasks always seperate
                    }
                    if (taskStatus.ProcessFinishTime > existingTN.TaskStatus.ProcessFinishTime)
                    {
                        break;
                    }
                    insertIndex++;
                }
                m_pastTasks.Children.Insert(insertIndex, tn);
            }
        }
        #endregion Private methods........................................................
    }
}
