/*
 * Provides the console-tree scope node for one task tense (scheduled, active or history). The node
 * attaches a matching summary list view and builds its action pane. For the history tense it also
 * splits finished tasks into date bucket child nodes (yesterday, earlier this week, last week,
 * previous dates); which buckets exist depends on today's weekday and the configured history
 * expiry days. When that setting changes, the node pulls every task node out, recreates the
 * buckets and re-sorts the tasks into them. Delete-all actions gather task ids from the server
 * node's scheduled or history node, then lock, delete and unlock each task, reporting skipped ones
 * in message boxes. The show-system-task toggle is saved to the loadin configuration, and its
 * check mark follows configuration-changed handlers, which do nothing until RefreshNodeActions has
 * created the action.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Collections;
using Microsoft.ManagementConsole;

using Obvilix.Console.SDK;
using Obvilix.Console.Common;
using Obvilix.Server.TaskProcessor;
using CompletedTaskInfo = Obvilix.Console.SDK.TaskStatus;
using SnapIn = Obvilix.Console.MMC.ConsoleSnapin;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// A MMC scope node to represent Task Tense nodes in the console tree.
    /// <para>Scheduled, Active and History nodes are Task Tense Nodes.</para>
    /// </summary>
    /// <returns>Returns a TaskTenseNode object</returns>
    /// <remarks>Should be a singletone for each task tense - Active, History and Scheduled</remarks>
    class TaskTenseNode : ConsoleScopeNode
    {
        /// <summary>
        /// Task Tense.
        /// </summary>
        /// <value>the associated task tense: schedule, active or history</value>
        internal ETaskTense Tense
        {
            get
            {
                return m_eNodeTense;
            }
        }

        #region Constructor
        /// <summary>
        /// C'tor.
        /// </summary>
        /// <param name="nodeType"> node type (as defined in enum) </param>
        /// <param name="serverNode">
        /// the serverNode who is an ancextor of this node.
        /// server node is the root node for all task tense nodes.
        /// </param>
        /// <param name="tense">task tense</param>
        /// <param name="manualSection">corresponding help section for this node</param>
        /// <remarks>
        /// If any resources are created, use scopeNode.Dispose() to dispose them
        /// </remarks>
        public TaskTenseNode(ConsoleNode nodeType, CoreServerNode serverNode, ETaskTense tense, String manualSection)
            : base(nodeType, serverNode, "ConsoleUI", CHidePlusSignByDefault)
        {
            // The bucket fields start null. Only a History-tense node fills them, and each one
            // stays null if its bucket is not created for the current weekday and expiry setting.
            m_NodeYesterday = null;
            m_NodeEarlierThisWeek = null;
            m_NodeLastWeek = null;
            m_NodePreviousDates = null;

            m_eNodeTense = tense;
            // Every tense subscribes, so any node whose actions have been built keeps its
            // show-system-task check mark in step with changes to the core loadin product's
            // configuration.
            SnapIn.OnConfigurationChanged +=
                new ConfigurationChangedHandler(SnapIn_OnConfigurationChanged);

            if (m_eNodeTense == ETaskTense.History)
            {
                // The buckets are built before the expiry value is cached.
                // LoadinConfigurationChangeEvent compares against this cached value to decide
                // whether a rebuild is needed.
                AddTaskHistoryNodes();
                m_HistoryExpiryDays = CoreClient.Configuration.Core.TaskHistoryExpiryDays;
                // Only the History node listens for loadin configuration changes, because only it
                // has children that depend on the expiry setting.
                CoreClient.Configuration.OnLoadinConfigurationChanged += LoadinConfigurationChangeEvent;
                MmcListViewDescription taskSummaryView = new MmcListViewDescription();
                taskSummaryView.DisplayName = "History Tasks";
                // Appending the node Id gives each node instance a distinct language-independent
                // view name.
                taskSummaryView.LanguageIndependentName = taskSummaryView.DisplayName + base.Id.ToString();
                // will override MmcListViewOptions.ExcludeHeadersFromSave - to avoid InvalidCastException
                taskSummaryView.Options = MmcListViewOptions.ExcludeHeadersFromSave |
                    MmcListViewOptions.AuthorMode;
                // This is like this temporarily because of design limitation.  MMC design issue: bug119743
                taskSummaryView.ViewType = typeof(HistoryTasksSummaryView);
                ViewDescriptions.Add(taskSummaryView);
                // The single view sits at index 0, so it opens by default when the node is
                // selected; the Active and Scheduled branches below do the same with their own
                // view types.
                ViewDescriptions.DefaultIndex = 0;
            }
            if (m_eNodeTense == ETaskTense.Active)
            {
                MmcListViewDescription taskSummaryView = new MmcListViewDescription();
                taskSummaryView.DisplayName = "Active Tasks";
                taskSummaryView.LanguageIndependentName = taskSummaryView.DisplayName + base.Id.ToString();

                // will override MmcListViewOptions.ExcludeHeadersFromSave - to avoid InvalidCastException
                taskSummaryView.Options = MmcListViewOptions.ExcludeHeadersFromSave |
                    MmcListViewOptions.AuthorMode;
                // This is like this temporarily because of design limitation.  MMC design issue: bug119743
                taskSummaryView.ViewType = typeof(ActiveTasksSummaryView);
                ViewDescriptions.Add(taskSummaryView);
                ViewDescriptions.DefaultIndex = 0;
            }
            if (m_eNodeTense == ETaskTense.Scheduled)
            {
                MmcListViewDescription taskSummaryView = new MmcListViewDescription();
                taskSummaryView.DisplayName = "Scheduled Tasks";
                taskSummaryView.LanguageIndependentName = taskSummaryView.DisplayName + base.Id.ToString();

                // will override MmcListViewOptions.ExcludeHeadersFromSave - to avoid InvalidCastException
                taskSummaryView.Options = MmcListViewOptions.ExcludeHeadersFromSave |
                    MmcListViewOptions.AuthorMode;
                // This is like this temporarily because of design limitation.  MMC design issue: bug119743
                taskSummaryView.ViewType = typeof(ScheduledTasksSummaryView);
                ViewDescriptions.Add(taskSummaryView);
                ViewDescriptions.DefaultIndex = 0;
            }

        }
        #endregion
        
        #region Event Handler, OnShowSystemTaskChanged
        /// <summary>
        /// Updates the current state of the Show System Task Action if the event occurs
        /// for the current product.
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="args">configuration changed event Arguments</param>
        private void SnapIn_OnConfigurationChanged(
            object sender,
            ConfigurationChangedEventArgs args)
        {
            // Events for other products are ignored.
            if (args.Product == ObvilixCoreConstants.CoreLoadinProductId)
            {
                CoreLoadinConsoleConfiguration loadinConfiguration =
                    (CoreLoadinConsoleConfiguration)this.ServerNode.SnapIn.GetConsoleLoadinConfiguration(
                    ObvilixCoreConstants.CoreLoadinProductId);
                // The action exists only after RefreshNodeActions has run. Before that, the event
                // has nothing to update.
                if (m_ShowSystemTaskAction != null) 
                {
                    m_ShowSystemTaskAction.Checked = loadinConfiguration.DisplayLoadinOwnedTasks;
                }
            }
        }
        #endregion

        /// <summary>
        /// Rebuilds the date buckets under this node from today's date and the current expiry days,
        /// read fresh from configuration rather than from m_HistoryExpiryDays. Buckets are added to
        /// Children in order: yesterday, earlier this week, last week, previous dates.
        /// </summary>
        private void AddTaskHistoryNodes()
        {
            DateTime today = DateTime.Today;
            
            // DayOfWeek runs from Sunday = 0 to Saturday = 6, so this value is today's index plus
            // one, from 1 to 7 (Saturday gives 7, past the named values). The value minus one is
            // the number of days back to the most recent Sunday. Example: Wednesday gives 4, and
            // Sunday is 3 days back.
            System.DayOfWeek firstDayOfWeek = today.DayOfWeek + 1;
            int historyExpirayDays = CoreClient.Configuration.Core.TaskHistoryExpiryDays;

            // The fields are cleared first so that a rebuild does not keep references to buckets
            // that DeleteTaskHistoryNodes has removed.
            m_NodePreviousDates = null;
            m_NodeLastWeek = null;
            m_NodeEarlierThisWeek = null;
            m_NodeYesterday = null;

            // Yesterday is created only when history is kept more than one day and today is not
            // Sunday (value above 1). It spans from midnight yesterday to midnight today.
            if (historyExpirayDays > 1 && firstDayOfWeek > DayOfWeek.Monday)
            {
                m_NodeYesterday = TaskHistoryNode.CreateHistoryNode (
                    EHistoryNodeType.yesterday, this.ServerNode);
                m_NodeYesterday.LowerBound = today.Date - new System.TimeSpan(1,0,0,0);
                m_NodeYesterday.UpperBound = today.Date - new System.TimeSpan(0,0,0,0);
                Children.Add(m_NodeYesterday);
            }
            // Earlier this week needs today to be Wednesday or later. On Wednesday (value 4) it
            // spans today−3 (Sunday midnight) to today−1 (Tuesday midnight), ending where the
            // yesterday bucket begins.
            if (historyExpirayDays > 2 && firstDayOfWeek > DayOfWeek.Tuesday)
            {
                m_NodeEarlierThisWeek = TaskHistoryNode.CreateHistoryNode (
                    EHistoryNodeType.earlierThisWeek, this.ServerNode);
                m_NodeEarlierThisWeek.LowerBound = today.Date - 
                    new System.TimeSpan((int)firstDayOfWeek - 1, 0,0,0);
                m_NodeEarlierThisWeek.UpperBound = today.Date - new System.TimeSpan(1,0,0,0);
                Children.Add(m_NodeEarlierThisWeek);
            }
            // Last week is the seven days ending at the most recent Sunday midnight. On Wednesday
            // with more than 4 expiry days it spans today−10 to today−3. On Sunday (value 1) it
            // spans today−7 to today, which covers the days the yesterday and earlier-this-week
            // buckets hold on other weekdays.
            if (historyExpirayDays > (int)firstDayOfWeek)
            {
                m_NodeLastWeek = TaskHistoryNode.CreateHistoryNode (
                    EHistoryNodeType.lastWeek, this.ServerNode);
                m_NodeLastWeek.LowerBound = today.Date - 
                    new System.TimeSpan((int)firstDayOfWeek - 1 + 7,0,0,0);
                m_NodeLastWeek.UpperBound = today.Date - 
                    new System.TimeSpan((int)firstDayOfWeek - 1,0,0,0);
                Children.Add(m_NodeLastWeek);
            }
            // Previous dates starts at DateTime tick 0 and ends where last week begins. It is
            // created only when the expiry days exceed the weekday value plus 7, for example more
            // than 11 on a Wednesday.
            if (historyExpirayDays > (int)firstDayOfWeek + 7 )
            {
                m_NodePreviousDates = TaskHistoryNode.CreateHistoryNode (
                    EHistoryNodeType.allPreviousDates, this.ServerNode);
                m_NodePreviousDates.LowerBound = new DateTime(0);
                m_NodePreviousDates.UpperBound = today.Date - 
                    new System.TimeSpan((int)firstDayOfWeek - 1 + 7,0,0,0);
                Children.Add(m_NodePreviousDates);
            }
        }

        /// <summary>
        /// Removes every direct child whose exact type is TaskHistoryNode; subclasses are not
        /// matched. Each pass removes the first match and restarts the scan, so RemoveAt never
        /// shifts an index the loop still uses, and the loop ends after a pass that finds none.
        /// Tasks under those buckets go with them, so callers must move them out first, as
        /// OnTaskHistoryExpiryChanged does.
        /// </summary>
        private void DeleteTaskHistoryNodes()
        {
            bool wasAllHistoryNodesDeleted = false;

            do
            {
                wasAllHistoryNodesDeleted = true;
                for (int i = 0; i < Children.Count; i++)
                {
                    if (Children[i].GetType() == typeof(TaskHistoryNode))
                    {
                        Children.RemoveAt(i);
                        wasAllHistoryNodesDeleted = false;
                        break;
                    }
                }
            } while (wasAllHistoryNodesDeleted == false);
        }

        /// <summary>
        /// refreshes all actions for this node.
        /// <para>also creates help with the correct text and section</para>
        /// </summary>
        protected override void RefreshNodeActions()
        {
            // if the user is authorized to perform the "delete all tasks" action
            string userName = CoreClient.MembershipManagerProxy.GetLoggedInServiceUserName();
            bool userActive = CoreClient.MembershipManagerProxy.IsActive(userName);
            // Both the privilege and the account's active state are required. An inactive user
            // gets no delete-all action even with canCreateTask.
            if (CoreClient.DoesCurrentUserHaveCorePrivilege("canCreateTask") && userActive)
            {
                // Scheduled Tasks Node
                if (Tense == ETaskTense.Scheduled)
                {
                    // Delete-all is offered only on Scheduled and History nodes; Active nodes get
                    // none. Its tag string is what IsDeleteAction and OnAction match on.
                    this.ActionsPaneItems.Add(new Microsoft.ManagementConsole.Action(
                        ConsoleResourceMgr.GetString("tag_tn_DeleteAllTasksActionDisplayNameScheduled"),
                        ConsoleResourceMgr.GetString("tag_tn_DeleteScheduledDescription"),
                        17,
                        new CoreConsoleActionTag(
                        "DeleteAllTasksFromScheduled",
                        EActionFlags.ConsoleAction)));
                }
                // History Tasks Node
                if (Tense == ETaskTense.History)
                {
                    this.ActionsPaneItems.Add(new Microsoft.ManagementConsole.Action(
                        ConsoleResourceMgr.GetString("tag_tn_DeleteAllTasksActionDisplayName"),
                        ConsoleResourceMgr.GetString("tag_tn_DeleteAllTasksActionDescription"),
                        17,
                        new CoreConsoleActionTag(
                        "DeleteAllTasksFromHistory",
                        EActionFlags.ConsoleAction)));
                }
            }

            // The configuration is read here only to set the initial check mark of the toggle
            // below.
            CoreLoadinConsoleConfiguration loadinConfiguration =
                (CoreLoadinConsoleConfiguration)this.ServerNode.SnapIn.GetConsoleLoadinConfiguration(
                ObvilixCoreConstants.CoreLoadinProductId);
            // The action is kept in a field so the configuration-changed handlers can later change
            // its check mark without rebuilding the pane.
            m_ShowSystemTaskAction = new Microsoft.ManagementConsole.Action(
                ConsoleResourceMgr.GetString("tag_tn_ShowSystemTasksActionDisplayName"),
                ConsoleResourceMgr.GetString("tag_tn_ShowSystemTasksActionDescription"),
                61,
                new CoreConsoleActionTag(
                "ShowSystemTask",
                EActionFlags.ConsoleAction));
            m_ShowSystemTaskAction.Checked = loadinConfiguration.DisplayLoadinOwnedTasks;
            this.ActionsPaneItems.Add(m_ShowSystemTaskAction);

            // The base class actions are appended after this node's own actions.
            base.RefreshNodeActions();
            
        }

        /// <summary>
        /// Handles all the actions for this node
        /// <para>This action is the method that must get called when an action gets fired.</para>
        /// </summary>
        /// <param name="action">The action that must be handled.</param>
        /// <param name="status">the status object</param>
        protected override void OnAction(Microsoft.ManagementConsole.Action action, AsyncStatus status)
        {
            // Every action reaching this node must carry a CoreConsoleActionTag; the direct cast
            // throws InvalidCastException for a tag of another type.
            CoreConsoleActionTag tag = (CoreConsoleActionTag)action.Tag;
            if (IsDeleteAction(tag))
            {
                string msg = ConsoleResourceMgr.GetString("tag_ttn_DeleteAllTasksQuery");
                string title = ConsoleResourceMgr.GetString("tag_ttn_DeleteAllTasksQueryTitle");

                // Button2 makes No the default, so pressing Enter cancels the delete.
                if (
                    SnapIn.ShowMessageBox(
                        msg, title,
                        MessageBoxButtons.YesNo,
                        MessageBoxIcon.Question,
                        MessageBoxDefaultButton.Button2)
                    == DialogResult.Yes)
                {
                    // Yes, continue with the DeleteAllTasks operation
                    String taskName = tag.String;
                    // The tag string picks the category. DeleteAllTasks then resolves the matching
                    // node from ServerNode, which is not necessarily this node.
                    switch(taskName) 
                    {
                    case "DeleteAllTasksFromHistory":
                        DeleteAllTasks("history");
                        break;
                    case "DeleteAllTasksFromScheduled":
                        DeleteAllTasks("scheduled");
                        break;
            
                    default:
                        String TaskNotRecognizedErrorMessage =
                            ConsoleResourceMgr.GetString("tag_tn_taskActionNotRecognizedEr");
                        // The status is completed as unsuccessful so the console reports the error
                        // for an unrecognised tag string.
                        status.Complete(TaskNotRecognizedErrorMessage, false);
                        m_tracer.Error(string.Format(
                            "Console Task action error: No handler for action {0}.",
                            tag.String));
                        break;
                    }
                }
                else
                {
                    // No, dont continue to delete all tasks
                    string cancelledMessage = ConsoleResourceMgr.GetString(
                        "tag_wlv_cancelled");
                    // Cancelling completes the status as unsuccessful, with the cancelled message.
                    status.Complete(cancelledMessage, false);
                }
            }
            else if (tag.IsConsoleAction && 
                tag.IsString && 
                tag.String == "ShowSystemTask")
            {
                // The saved value is the opposite of the current check mark. Checked itself is not
                // changed here; it changes only through SnapIn_OnConfigurationChanged,
                // OnShowSystemTaskChanged or a rebuild in RefreshNodeActions.
                SaveShowSystemTaskSetting(!action.Checked);
            }
            else
            {
                // Any other action is left to the base class.
                base.OnAction(action, status);
            }
        }

        /// <summary>
        /// Sets the flag on the configuration object returned by the snap-in, then saves that
        /// object while holding a lock on it.
        /// </summary>
        private void SaveShowSystemTaskSetting(bool bShowLoadinOwnedTask)
        {
            CoreLoadinConsoleConfiguration loadinConfiguration =
                (CoreLoadinConsoleConfiguration)this.ServerNode.SnapIn.GetConsoleLoadinConfiguration(
                ObvilixCoreConstants.CoreLoadinProductId);
            loadinConfiguration.DisplayLoadinOwnedTasks = bShowLoadinOwnedTask;
            LockId configLock = ServerNode.SnapIn.Lock(loadinConfiguration);
            try
            {
                ServerNode.SnapIn.SaveConfiguration(configLock, loadinConfiguration);
            }
            finally
            {
                // Unlock runs in finally, so the lock is released even if the save throws.
                ServerNode.SnapIn.Unlock(configLock, loadinConfiguration);
            }
        }

        /// <summary>
        /// Updates the state of Show System Task action if the snapin configuration changed.
        /// </summary>
        /// <param name="bShowLoadinOwnedTask">true if the new configuration is to display all
        /// tasks otherwise false.</param>
        public void OnShowSystemTaskChanged(bool bShowLoadinOwnedTask)
        {
            // The tracer assertion flags a call made before RefreshNodeActions. The null check
            // below still makes such a call do nothing.
            m_tracer.Assert(m_ShowSystemTaskAction != null,
                "m_ShowSystemTaskAction cannot be null for node: " + this.DisplayName);
            if (m_ShowSystemTaskAction != null)
            {
                m_ShowSystemTaskAction.Checked = bShowLoadinOwnedTask;
            }
        }

        private static bool IsDeleteAction(CoreConsoleActionTag actionTag)
        {
            // True only for console actions with a string tag that names one of the two delete-all
            // actions attached in RefreshNodeActions.
            return actionTag.IsConsoleAction && actionTag.IsString &&
                (actionTag.String == "DeleteAllTasksFromHistory" ||
                actionTag.String == "DeleteAllTasksFromScheduled");
        }
        
        /// <summary>
        /// Deletes task(s) in this node according to the specified task category.
        /// </summary>
        /// <param name="taskCategory">Can be "history" or "scheduled"</param>
        protected void DeleteAllTasks(string taskCategory)
        {
            TaskTenseNode taskTenseNode = null;
            // Any category other than "history" or "scheduled" leaves the node null, and the
            // method returns without doing anything.
            switch (taskCategory)
            {
                case "history":
                    taskTenseNode = ServerNode.HistoryNode;
                    break;

                case "scheduled":
                    taskTenseNode = ServerNode.ScheduledNode;
                    break;
                    
                default:
                    taskTenseNode = null;
                    break;
            }

            if (taskTenseNode == null)
                return;

            // build a list of task id's to delete
            List<TaskId> taskIds = new List<TaskId>();

            // Walks direct children through this class's GetEnumerator. Direct TaskNode children
            // are taken as they are, and TaskHistoryNode buckets are searched one level down.
            // Exact type checks skip subclasses of either type. Each id is rebuilt from the node's
            // Tag string.
            foreach (ScopeNode scopeNode in taskTenseNode)
            {
                if (scopeNode.GetType() == typeof(TaskNode))
                {
                    TaskId TaskId = new TaskId(scopeNode.Tag.ToString());
                    taskIds.Add(TaskId);
                }
                else if (scopeNode.GetType() == typeof(TaskHistoryNode))
                {
                    // if scope node is a TaskHistoryNode, then traverse deeper to find the task nodes
                    foreach (ScopeNode historyScopeNode in ((TaskHistoryNode)scopeNode))
                    {
                        if (historyScopeNode.GetType() == typeof(TaskNode))
                        {
                            TaskId TaskId = new TaskId(historyScopeNode.Tag.ToString());
                            taskIds.Add(TaskId);
                        }
                    }
                }
            }

            // delete the tasks
            ITaskProcessor taskProcessor = CoreClient.TaskProcessor;
            List<String> lockedTasks = new List<String>();
            String loggedInUserName = CoreClient.MembershipManagerProxy.GetLoggedInServiceUserName();
            List<String> tasksOwnedByOtherUsers = new List<String>();
            string sMessage = string.Empty;
            string sTitle = string.Empty;
            // Tasks are handled one at a time. A task that is skipped, either because another user
            // owns it or because it is locked, does not stop the rest from being deleted.
            foreach (TaskId currTaskId in taskIds)
            {
                // Without canModifyTask, a user may delete only tasks they own. Owner names are
                // compared ignoring case, and other owners' tasks are skipped and collected by
                // name for one message at the end.
                if (!CoreClient.DoesCurrentUserHaveCorePrivilege("canModifyTask"))
                {
                    CompletedTaskInfo currTci = CoreClient.TaskProcessor.GetTaskStatus(currTaskId);
                    if (!loggedInUserName.Equals(currTci.Owner.Name, StringComparison.CurrentCultureIgnoreCase))
                    {
                        tasksOwnedByOtherUsers.Add(currTci.Name);
                        continue;
                    }
                }

                // A null lock means the task could not be locked. The task is left in place and
                // its name reported. A task that was locked is unlocked right after it is deleted.
                LockId currTaskLock = CoreClient.TaskProcessorHelper.LockTask(currTaskId);
                if (currTaskLock != null)
                {
                    taskProcessor.DeleteTask(currTaskId);
                    CoreClient.TaskProcessorHelper.UnlockTask(currTaskLock, currTaskId);
                }
                else
                {
                    // currTaskId is locked, ignore it
                    CompletedTaskInfo lockedTaskInfo = taskProcessor.GetTaskStatus(currTaskId);
                    // A locked task whose status lookup returns null is left out of the report.
                    if (lockedTaskInfo != null)
                    {
                        lockedTasks.Add(lockedTaskInfo.Name);
                    }
                }
            }

            // Up to two error boxes can appear: first one for tasks owned by others, then one for
            // locked tasks.
            if(tasksOwnedByOtherUsers.Count > 0)
            {
                // Joining from index 0 with the full count covers the whole list. For example,
                // ["A","B"] gives "A,B", which fills the placeholder in the resource string.
                sMessage = string.Join(",", tasksOwnedByOtherUsers.ToArray(), 0,
                    tasksOwnedByOtherUsers.Count);
                sMessage = string.Format(ConsoleResourceMgr.GetString("tag_tn_CannotDeleteOtherUsersTasks"), sMessage);
                sTitle = ConsoleResourceMgr.GetString("tag_tn_AskUserDeleteTasksTitle");
                SnapIn.ShowMessageBox(sMessage, sTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            if (lockedTasks != null && lockedTasks.Count > 0)
            {
                string sTasks = string.Join(",", lockedTasks.ToArray());
                // The singular or plural resource string is chosen by the number of locked tasks.
                if (lockedTasks.Count == 1)
                {
                    sMessage = string.Format(
                        ConsoleResourceMgr.GetString("tag_tn_CannotDeleteLockedTask"), sTasks);
                }
                else
                {
                    sMessage = string.Format(
                        ConsoleResourceMgr.GetString("tag_tn_CannotDeleteLockedTasks"), sTasks);
                }
                sTitle = ConsoleResourceMgr.GetString("tag_tn_AskUserDeleteTasksTitle");
                SnapIn.ShowMessageBox(sMessage, sTitle,
                   MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Returns an enumerator that can iterate through the collection.
        /// </summary>
        /// <returns> An IEnumerator for this collection.</returns>
        public new IEnumerator GetEnumerator()
        {
            // This hides the base enumerator rather than overriding it, so it is used only where
            // the node is typed as TaskTenseNode, as in DeleteAllTasks.
            return new Enumerator(this);
        }

        /// <summary>
        /// Enumerates the child nodes of a TaskTenseNode.
        /// </summary>
        private class Enumerator : IEnumerator
        {
            /// <summary>
            /// The enumerator reads outer.Children on every call and keeps no snapshot, so changes
            /// made to Children during iteration show up in later steps.
            /// </summary>
            private TaskTenseNode outer;

            internal Enumerator(TaskTenseNode outer)
            {
                this.outer = outer;
                // Reset puts the index before the first child, so the first MoveNext lands on
                // index 0.
                this.Reset();
            }

            // IEnumerator methods

            public bool MoveNext()
            {
                // The index is incremented before the compare. With 3 children, calls return true
                // for indexes 0, 1 and 2, and false at 3.
                return ++currentIndex < outer.Children.Count;
            }

            public void Reset()
            {
                currentIndex = -1;
            }

            public Object Current
            {
                get
                {
                    return outer.Children[currentIndex];
                }
            }

            /// <summary>
            /// Index of the current child; it is -1 before the first MoveNext.
            /// </summary>
            int currentIndex;
        }

        private void LoadinConfigurationChangeEvent(ProductId product)
        {
            // The buckets are rebuilt only when the core loadin product's configuration changed
            // and the expiry days differ from the cached value. Any other change leaves the tree
            // untouched.
            if (product == ObvilixCoreConstants.CoreLoadinProductId)
            {
                if (m_HistoryExpiryDays != CoreClient.Configuration.Core.TaskHistoryExpiryDays)
                {
                    m_HistoryExpiryDays = CoreClient.Configuration.Core.TaskHistoryExpiryDays;
                    OnTaskHistoryExpiryChanged();
                }
            }
        }

        /// <summary>
        /// Only a History node does anything here. Tasks are first moved out of this node and all
        /// existing buckets into one list, so they are not lost when the buckets are removed. The
        /// buckets are then deleted and recreated for today and the current expiry days, and the
        /// tasks are re-sorted into the new bucket fields. Changing this order would drop tasks or
        /// sort them against stale buckets.
        /// </summary>
        internal void OnTaskHistoryExpiryChanged()
        {
            if (m_eNodeTense == ETaskTense.History)
            {
                List<TaskNode> historyTasks = new List<TaskNode>();

                historyTasks.Clear();
                //gather all task nodes
                RemoveAllTasksToList(historyTasks);
                // The buckets are emptied through their own fields, which still point at the old
                // nodes until AddTaskHistoryNodes replaces them. A null field means that bucket
                // was never created.
                if (m_NodePreviousDates != null)
                {
                    m_NodePreviousDates.RemoveAllTasksToList(historyTasks);
                }
                if (m_NodeLastWeek != null)
                {
                    m_NodeLastWeek.RemoveAllTasksToList(historyTasks);
                }
                if (m_NodeEarlierThisWeek != null)
                {
                    m_NodeEarlierThisWeek.RemoveAllTasksToList(historyTasks);
                }
                if (m_NodeYesterday != null)
                {
                    m_NodeYesterday.RemoveAllTasksToList(historyTasks);
                }
                //delete all history nodes
                DeleteTaskHistoryNodes();
                //add new history nodes
                AddTaskHistoryNodes();
                //sort tasks in history nodes
                SortTasksIntoHistoryNodes (historyTasks);
            }
        }

        /// <summary>
        /// Puts each task into the first bucket it belongs under, checking the oldest range first:
        /// previous dates, last week, earlier this week, yesterday, then finished today. A task
        /// that matches none of these is not added back to the tree.
        /// </summary>
        private void SortTasksIntoHistoryNodes(List<TaskNode> allHistoryTasks)
        {
            if (m_eNodeTense == ETaskTense.History)
            {
                List<TaskNode> previousDatesTasks = new List<TaskNode>();
                List<TaskNode> lastWeekTasks = new List<TaskNode>();
                List<TaskNode> earlierThisWeekTasks = new List<TaskNode>();
                List<TaskNode> yesterdayTasks = new List<TaskNode>();
                List<TaskNode> todayTask = new List<TaskNode>();

                foreach (TaskNode currTaskNode in allHistoryTasks)
                {
                    // A null field means the bucket does not exist today, so its range is not
                    // tested.
                    if (m_NodePreviousDates != null &&
                        m_NodePreviousDates.TaskBelongsUnderNode(currTaskNode))
                    {
                        previousDatesTasks.Add(currTaskNode);
                    }
                    else if (m_NodeLastWeek != null &&
                        m_NodeLastWeek.TaskBelongsUnderNode(currTaskNode))
                    {
                        lastWeekTasks.Add(currTaskNode);
                    }
                    else if (m_NodeEarlierThisWeek != null &&
                        m_NodeEarlierThisWeek.TaskBelongsUnderNode(currTaskNode))
                    {
                        earlierThisWeekTasks.Add(currTaskNode);
                    }
                    else if (m_NodeYesterday != null &&
                        m_NodeYesterday.TaskBelongsUnderNode(currTaskNode))
                    {
                        yesterdayTasks.Add(currTaskNode);
                    }
                    else if (TaskCompletedToday(currTaskNode))
                    {
                        todayTask.Add(currTaskNode);
                    }
                }

                // Sorts by newest finish time first. A task finished at 12:00 comes before one
                // finished at 10:00, and equal times compare as 0.
                Comparison<TaskNode> taskFinishTimeComparix =
                    delegate(TaskNode n, TaskNode m)
                    {
                        return n.TaskStatus.ProcessFinishTime >
                            m.TaskStatus.ProcessFinishTime ? -1 :
                            m.TaskStatus.ProcessFinishTime >
                            n.TaskStatus.ProcessFinishTime ? 1 : 0;
                    };

                previousDatesTasks.Sort(taskFinishTimeComparix);
                lastWeekTasks.Sort(taskFinishTimeComparix);
                earlierThisWeekTasks.Sort(taskFinishTimeComparix);
                yesterdayTasks.Sort(taskFinishTimeComparix);
                todayTask.Sort(taskFinishTimeComparix);

                // A bucket list can be non-empty only if its field was non-null during matching,
                // so the field is set wherever AddRange is reached.
                if (previousDatesTasks.Count > 0)
                {
                    TaskNode[] previousDates = previousDatesTasks.ToArray();
                    m_NodePreviousDates.Children.AddRange(previousDates);
                }
                if (lastWeekTasks.Count > 0)
                {
                    TaskNode[] lastWeek = lastWeekTasks.ToArray();
                    m_NodeLastWeek.Children.AddRange(lastWeek);
                }
                if (earlierThisWeekTasks.Count > 0)
                {
                    TaskNode[] earlierThisWeek = earlierThisWeekTasks.ToArray();
                    m_NodeEarlierThisWeek.Children.AddRange(earlierThisWeek);
                }
                if (yesterdayTasks.Count > 0)
                {
                    TaskNode[] yesterday = yesterdayTasks.ToArray();
                    m_NodeYesterday.Children.AddRange(yesterday);
                }
                if (todayTask.Count > 0)
                {
                    // Today's tasks go at the top of this node, ahead of the buckets. Reversing
                    // and then inserting each task at index 0 keeps newest-first order: [12:00,
                    // 10:00] reversed is [10:00, 12:00], and inserting 10:00 then 12:00 at index 0
                    // leaves 12:00, 10:00.
                    todayTask.Reverse();
                    foreach (TaskNode currNode in todayTask)
                    {
                        this.Children.Insert(0, currNode);
                    }
                }
            }
        }

        private bool TaskCompletedToday(TaskNode currTaskNode)
        {
            TaskId currTaskId = currTaskNode.TaskId;
            // The finish time comes from a fresh status lookup on the task processor, not from the
            // node's TaskStatus property that the sort comparison uses. Only the calendar date is
            // compared with today's.
            TaskStatus currTaskStatus = CoreClient.TaskProcessor.GetTaskStatus(currTaskId);
            return currTaskStatus.ProcessFinishTime.Date == DateTime.Today.Date;
        }

        /// <summary>
        /// Moves every direct child whose exact type is TaskNode into the list, in child order, and
        /// removes each from this node; bucket nodes stay. It uses the same
        /// restart-after-each-removal scan as DeleteTaskHistoryNodes, so removing a child never
        /// disturbs the loop index.
        /// </summary>
        private void RemoveAllTasksToList(List<TaskNode> historyTasks)
        {
            bool wasAllChildrenRemoved = false;

            do
            {
                wasAllChildrenRemoved = true;
                for (int i = 0; i < Children.Count; i++)
                {
                    if (Children[i].GetType() == typeof(TaskNode))
                    {
                        historyTasks.Add((TaskNode)Children[i]);

                        Children.RemoveAt(i);
                        wasAllChildrenRemoved = false;
                        break;
                    }
                }
            } while (wasAllChildrenRemoved == false);
        }


        /// <summary>
        /// Set once in the constructor. It decides which view, delete action and history behaviour
        /// the node has.
        /// </summary>
        private ETaskTense m_eNodeTense;

        /// <summary>
        /// Bucket for yesterday's tasks. It is null on Sundays, when expiry is one day or less, and
        /// on non-History nodes.
        /// </summary>
        private TaskHistoryNode m_NodeYesterday;

        /// <summary>
        /// Bucket for the days from the most recent Sunday up to yesterday. It is null before
        /// Wednesday or when expiry is two days or less.
        /// </summary>
        private TaskHistoryNode m_NodeEarlierThisWeek;

        /// <summary>
        /// Bucket for the seven days before the most recent Sunday. It is null when the expiry days
        /// do not exceed the weekday value.
        /// </summary>
        private TaskHistoryNode m_NodeLastWeek;

        /// <summary>
        /// Bucket reaching back to DateTime tick 0. It is null when the expiry setting does not
        /// reach past last week.
        /// </summary>
        private TaskHistoryNode m_NodePreviousDates;

        /// <summary>
        /// Null until RefreshNodeActions runs; both change handlers check for that.
        /// </summary>
        private Microsoft.ManagementConsole.Action m_ShowSystemTaskAction;

        // number of history days since last TaskHistoryNode creation or since last check.
        private int m_HistoryExpiryDays;

        /// <summary>
        /// Passed to the base constructor for every TaskTenseNode.
        /// </summary>
        private const bool CHidePlusSignByDefault = true;
    }
}
