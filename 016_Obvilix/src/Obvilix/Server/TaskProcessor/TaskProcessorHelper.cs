/*
 * Wraps the remote task processor client for the console. It keeps a per-task cache of status and
 * workstation lists, and it shows the scheduling, info and behaviour dialogs around enqueueing and
 * editing tasks. Status and workstation reads use the cache first; on a miss they call the base
 * class and store the result. Workstation edits, and callbacks that carry no status, mark an entry
 * dirty so that the next read goes back to the server. Every cache access takes
 * m_lockTaskStatusCache; during resynchronization the server reads and subscriber notifications
 * happen outside that lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using System.Windows.Forms;

using System.Runtime.InteropServices;


using Obvilix.Common.ServiceInfrastructure;

using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;


namespace Obvilix.Server.TaskProcessor
{
    public class TaskProcessorHelper : TaskProcessorProxyClient, ITaskProcessor
    {
        /// <summary>
        /// Per-task cache keyed by TaskId. An entry can hold a status, a workstation list or both,
        /// and its dirty flag decides whether reads may trust it.
        /// </summary>
        private Dictionary<TaskId, TaskStatusCacheEntry> m_TaskStatusCache = new Dictionary<TaskId, TaskStatusCacheEntry>();
        /// <summary>
        /// Guards every read and write of m_TaskStatusCache. Monitor locks are reentrant, so
        /// OnCallback can call MarkCacheDirty while already holding this lock.
        /// </summary>
        private object m_lockTaskStatusCache = new object();
        /// <summary>
        /// When null, dialogs and message boxes are shown standalone rather than through the
        /// console.
        /// </summary>
        private ICoreConsole m_OwnerConsole = null;
        /// <summary>
        /// Passed to the scheduler dialogs. It stays null until SetHelpContexts is called.
        /// </summary>
        private HelpContexts m_coreHelpContexts = null;

        private readonly Tracing m_tracer = new Tracing("CoreConsole", "TProcHelper");

        /// <summary>
        /// One cache slot. A slot built from a status is clean; an empty slot is dirty, so a status
        /// read always refetches it even when it already holds workstations.
        /// </summary>
        class TaskStatusCacheEntry
        {
            public TaskStatus taskStatus;
            public TaskWorkstations taskWorkstations;

            /// <summary>
            /// When true, GetTaskStatus ignores the slot and asks the server.
            /// GetTaskWorkstationsStatus also ignores the workstations stored in it.
            /// </summary>
            public bool bDirty;

            /// <summary>
            /// Placeholder used by MarkCacheDirty and GetTaskWorkstationsStatus when no slot exists
            /// yet. It starts dirty so that no status is served from it.
            /// </summary>
            public TaskStatusCacheEntry()
            {
                bDirty = true;
            }


            /// <summary>
            /// Wraps the server status in a ConsoleTaskStatus bound to this processor, so cached
            /// statuses call back through this helper. taskWorkstations stays null, so replacing a
            /// slot with this constructor drops any cached workstation list.
            /// </summary>
            public TaskStatusCacheEntry(TaskStatus ts, ITaskProcessor taskProcessor)
            {
                taskStatus = new ConsoleTaskStatus(ts, taskProcessor);
                bDirty = false;
            }
        }


        protected TaskProcessorHelper(WcfObjectFactory wcfServiceFactory, ICoreConsole console)
            : base(wcfServiceFactory)
        {
            m_OwnerConsole = console;
            // Default factory. Subclasses can swap it through the protected setter, and Factory
            // returns whatever is set.
            RealTaskFactory = new TaskFactoryBase();

        }

        protected TaskFactoryBase RealTaskFactory { get; set; }

        public virtual TaskFactory Factory
        {
            get { return RealTaskFactory; }
        }

        public void SetHelpContexts(HelpContexts coreHelpContexts)
        {
            m_coreHelpContexts = coreHelpContexts;
        }

        /// <summary>
        /// Opens the schedule editor for an existing scheduled task. The task must exist, be
        /// SCHEDULED and have a schedule; otherwise the method logs and returns without locking
        /// anything.
        /// </summary>
        public void EditScheduledTask(Task task)
        {
            m_tracer.Assert(null != task, "Task to edit schedule is null");
            if (task == null)
                return;

            TaskStatus taskStatus = GetTaskStatus(task.Id);

            if (taskStatus == null)
            {
                m_tracer.Error("Attempted to edit a task that doesn't exist");
                return;
            }
            // check that the task is scheduled
            if (taskStatus.Tense != ETaskTense.SCHEDULED)
            {
                m_tracer.Error("Task is not scheduled");
                return;
            }

            // check that the schedule is valid
            if (taskStatus.Schedule == null)
            {
                m_tracer.Error("Scheduled task has a null schedule");
                return;
            }

            // A null LockId means the server refused the lock. In that case the user gets a
            // message and nothing is edited.
            LockId lockId = Lock(task.Id);
            try
            {
                // check if already being edited
                if (lockId == null)
                {
                    var message = string.Format(ConsoleResourceMgr.GetString("tag_tn_TaskInUseMessage"), taskStatus.Name);
                    var title = ConsoleResourceMgr.GetString("tag_tn_TaskInUseMessageTitle");
                    m_OwnerConsole.ShowMessageBox(message, title,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                    m_tracer.Warning("Cannot edit scheduled task with id: " + task.Id + " because someone else is already editing that task");
                    return;
                }

                // The dialog starts from the server-side status schedule, not from task.Schedule,
                // and shows the task's current configured name.
                using (TaskSchedulerDlg dlg = new TaskSchedulerDlg(m_OwnerConsole, taskStatus.Schedule, task.Configuration.TaskName, m_coreHelpContexts))
                {
                    DialogResult result = (m_OwnerConsole != null) ? m_OwnerConsole.ShowDialog(dlg) : dlg.ShowDialog();
                    if (result == DialogResult.OK)
                    {
                        // Schedule and name change on the local Task only after OK. UpdateTask
                        // then sends them under the held lock.
                        task.Schedule = dlg.GetSchedule();
                        task.Configuration.TaskName = dlg.GetTaskName();
                        UpdateTask(lockId, task);
                    }
                }
            }
            catch (Exception ex)
            {
                m_tracer.Error("In TaskProcessorHelper.EnqueueTask(): Editing scheduled task", ex);
            }
            finally
            {
                // Releases the lock only if this call acquired it. This runs after success, cancel
                // or an exception alike.
                if (null != lockId)
                    Unlock(lockId, task.Id);
            }
        }

        /// <summary>
        /// Scheduled tasks get a unique name, an optional schedule dialog and a name-conflict retry
        /// loop. Immediate tasks go straight to the server, with an optional info dialog first.
        /// </summary>
        public virtual void EnqueueTask(Task task)
        {
            m_tracer.Assert(null != task, "Task to enqueue is null");
            if (task == null)
                return;

            // very nasty way of getting around the Task deserialization that doesn't copy the name!!!
            if (task.Tense == ETaskTense.SCHEDULED)
            {
                // Kept so that each conflict retry derives the next unique name from the name the
                // caller gave, not from a name already rejected.
                string originalName = task.Configuration.TaskName;
                string finalName = task.Configuration.TaskName;
                // get unique task name
                finalName = GetUniqueTaskName(task.Configuration.TaskName);
                // popup the dlg only if the task is not already scheduled
                if (!task.IsScheduled)
                {
                    using (TaskSchedulerDlg dlg = new TaskSchedulerDlg(m_OwnerConsole, finalName, m_coreHelpContexts))
                    {
                        var r = ((m_OwnerConsole != null) ? m_OwnerConsole.ShowDialog(dlg) : dlg.ShowDialog());
                        if (DialogResult.OK == r)
                        {
                            finalName = dlg.GetTaskName();
                            task.Schedule = dlg.GetSchedule();
                        }
                        else
                        {
                            // user cancelled: don't schedule the task
                            return;
                        }
                    }
                }
                // end of very nasty way

                // at that point we're qui suppose to have a Task name to set
                // giving the task a name!
                task.Configuration.TaskName = finalName;

                // check if we also need to popup the behaviour dlg
                if (task.Behaviour.EnableCustomActionBehaviour && ConsoleConfig.NagScheduledTaskInfoDlg)
                {
                    var infoDlg = new InfoDlg(false);
                    if (m_OwnerConsole == null)
                        infoDlg.ShowDialog();
                    else
                        m_OwnerConsole.ShowDialog(infoDlg);
                }

                // While the server rejects the enqueue, the user is asked to accept a new unique
                // name. Answering No leaves confirm not Yes, so the next pass breaks out with the
                // task not enqueued.
                bool result = EnqueueNewTask(task);
                DialogResult confirm = DialogResult.Yes;
                while (result == false)
                {
                    if (confirm != DialogResult.Yes)
                        break;
                    // Another task with the same name was found, rename.
                    string uniqueTaskName = GetUniqueTaskName(originalName);
                    string message = string.Format(ConsoleResourceMgr.GetString("tag_tph_ScheduledTaskNameConflictPrompt"), task.Name, uniqueTaskName);
                    string title = ConsoleResourceMgr.GetString("tag_tph_ScheduledTaskNameConflictTitle");
                    // Like the dialogs above, this call is shown standalone when there is no
                    // m_OwnerConsole.
                    confirm = (m_OwnerConsole != null) ? m_OwnerConsole.ShowMessageBox(message, title, MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk) : MessageBox.Show(message, title, MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk);
                    if (confirm == DialogResult.Yes)
                    {
                        task.Configuration.TaskName = uniqueTaskName;
                        result = EnqueueNewTask(task);
                    }
                }
            }
            else
            {
                // check if we need to popup the behaviour dlg (also used by web WOL)
                if (task.Owner.Name != "Obvilix Web WOL" && task.Behaviour.EnableCustomActionBehaviour && ConsoleConfig.NagImmediateTaskInfoDlg)
                {
                    var infoDlg = new InfoDlg(true);
                    if (m_OwnerConsole == null)
                        infoDlg.ShowDialog();
                    else
                        m_OwnerConsole.ShowDialog(infoDlg);
                }
                // The result is ignored for immediate tasks; there is no rename loop here.
                EnqueueNewTask(task);
            }
        }

        /// <summary>
        /// Serves the cached status unless the slot is missing, null or dirty. In that case it
        /// fetches from the server while holding the cache lock and replaces the slot. A null
        /// server result leaves the cache untouched and returns null.
        /// </summary>
        public override TaskStatus GetTaskStatus(TaskId tid)
        {
            TaskStatus statusToReturn = null;
            TaskStatusCacheEntry status;

            lock (m_lockTaskStatusCache)
            {
                if (!m_TaskStatusCache.ContainsKey(tid) || m_TaskStatusCache[tid] == null || m_TaskStatusCache[tid].bDirty)
                {
                    // no local status retrieve it from the server
                    m_tracer.Trace("in TaskProcessorHelper::GetTaskStatus: cache is not valid, retrieving status remotely");
                    statusToReturn = base.GetTaskStatus(tid);
                    if (statusToReturn != null)
                    {
                        status = new TaskStatusCacheEntry(statusToReturn, this);
                        m_TaskStatusCache[tid] = status;
                        // Returns the wrapped ConsoleTaskStatus stored in the cache, not the raw
                        // server object.
                        statusToReturn = status.taskStatus;
                    }
                }
                else
                {
                    m_tracer.Trace("in TaskProcessorHelper::GetTaskStatus: cache is valid, retrieving local status");
                    // we have a valid local cache
                    statusToReturn = m_TaskStatusCache[tid].taskStatus;
                }
            }
            return statusToReturn;
        }

        /// <summary>
        /// Returns the cached workstation list only from a clean slot. A missing list, or a dirty
        /// slot, triggers a server fetch whose result is stored in the same slot.
        /// </summary>
        public override TaskWorkstations GetTaskWorkstationsStatus(TaskId tid)
        {
            TaskWorkstations taskWks = null;
            lock (m_lockTaskStatusCache)
            {
                TaskStatusCacheEntry status = null;
                if (m_TaskStatusCache.TryGetValue(tid, out status) && !status.bDirty)
                {
                    m_tracer.Trace("Found task workstations in the cache");
                    taskWks = status.taskWorkstations;
                }

                if (null == taskWks)
                {
                    m_tracer.Trace("Could not find task workstations in the cache, retrieving them from the server");
                    taskWks = base.GetTaskWorkstationsStatus(tid);
                    if (taskWks != null)
                    {
                        // A dirty slot found above is reused and keeps its dirty flag. Example:
                        // after MarkCacheDirty, each workstation read fetches again until a status
                        // read or callback makes the slot clean.
                        if (status == null)
                        {
                            status = new TaskStatusCacheEntry();
                            m_TaskStatusCache[tid] = status;
                        }
                        status.taskWorkstations = taskWks;
                    }
                }
            }
            return taskWks;
        }
        /// <summary>
        /// LINQ defers the query. Each enumeration lists the task ids again and calls GetTaskStatus
        /// per id, so cache state is read at enumeration time.
        /// </summary>
        public virtual IEnumerable<TaskStatus> GetTaskStatus()
        {
            var query = from TaskId taskId in GetTaskStatusList()
                        select GetTaskStatus(taskId);
            return query;
        }

        public virtual IEnumerable<TaskStatus> GetTaskStatus(WorkstationId workstation)
        {
            var query = from TaskId taskId in GetTaskStatusList(workstation)
                        select GetTaskStatus(taskId);
            return query;
        }

        public virtual IEnumerable<TaskStatus> GetTaskStatus(ActionId action)
        {
            var query = from TaskId taskId in GetTaskStatusList(action)
                        select GetTaskStatus(taskId);
            return query;
        }

        /// <summary>
        /// Resolves the id to a Task through the server and defers to the overload that does the
        /// locking and dialog. An unknown id only logs.
        /// </summary>
        public void EditScheduledTask(TaskId taskId)
        {
            Task t = GetTask(taskId);
            if (null == t)
            {
                m_tracer.Error("In TaskProcessorHerlp.EditScheduledTask(): There is no task associated with task Id: " + taskId + ".");
                return;
            }
            EditScheduledTask(t);

        }

        public override void AddWorkstationsToTask(TaskId taskId, List<WorkstationInfo> newWksInfoList)
        {
            // Invalidates before the remote change, so a read that follows sees a dirty slot and
            // refetches.
            MarkCacheDirty(taskId);
            base.AddWorkstationsToTask(taskId, newWksInfoList);
        }

        public override void RemoveWorkstationsFromTask(TaskId taskId, List<WorkstationInfo> removeWksInfoList)
        {
            MarkCacheDirty(taskId);
            base.RemoveWorkstationsFromTask(taskId, removeWksInfoList);
        }

        /// <summary>
        /// Server notification for one task. A status in the callback replaces the slot as clean;
        /// no status only marks it dirty. The base handler runs after the cache is updated and
        /// outside the lock.
        /// </summary>
        protected override void OnCallback(object state)
        {
            PostCallbackDelegateState stateToPass = (PostCallbackDelegateState)state;

            lock (m_lockTaskStatusCache)
            {
                if (stateToPass.Status == null)
                {
                    MarkCacheDirty(stateToPass.Tid);
                }
                else
                {
                    m_TaskStatusCache[stateToPass.Tid] = new TaskStatusCacheEntry(stateToPass.Status, this);
                }
            }

            base.OnCallback(state);
        }

        protected override void ResetSubscriptions()
        {
            base.ResetSubscriptions();

            // After reconnecting or a server restart, the whole cache is rebuilt and subscribers
            // are told about every task, with the configured pause between notifications.
            SynchronizeTaskCache(ConsoleConfig.DelayBetweenSynchronizeNotification);
        }

        /// <summary>
        /// For each current task, it reads the server status outside the lock, updates the cache
        /// under the lock, then notifies outside the lock. Tasks that are gone or hidden by
        /// ShouldNotifyTask are reported as Deleted and stay in the cache unchanged.
        /// </summary>
        protected virtual void SynchronizeTaskCache(int delayBetweenNotifications)
        {
            try
            {
                // handles both the situation when the server is restarted and when the client becomes disconnected
                List<TaskId> tids = GetCurrentTasks();
                Tracer.Trace(string.Format("in SynchronizeTaskList(), there are {0} existing tasks", tids.Count));

                TaskStatus status;
                TaskStatusCacheEntry statusCacheEntry;

                foreach (TaskId id in tids)
                {
                    status = base.GetTaskStatus(id);
                    ETaskEventType eventType = 0;

                    lock (m_lockTaskStatusCache)
                    {
                        if (status == null || !ShouldNotifyTask(status))
                        {
                            eventType = ETaskEventType.Deleted;
                        }
                        else if (m_TaskStatusCache.TryGetValue(id, out statusCacheEntry))
                        {
                            // A task already cached is reported as Modified plus Added.
                            // ForkingDone is added when the finish time differs and TenseChanged
                            // when the tense differs. Example: a cached SCHEDULED task now
                            // IMMEDIATE with the same finish time yields Modified, TenseChanged
                            // and Added.
                            eventType |= ETaskEventType.Modified;
                            if (statusCacheEntry.taskStatus != null)
                            {
                                if (status.ProcessFinishTime != statusCacheEntry.taskStatus.ProcessFinishTime)
                                {
                                    eventType |= ETaskEventType.ForkingDone;
                                }
                                if (status.Tense != statusCacheEntry.taskStatus.Tense)
                                {
                                    eventType |= ETaskEventType.TenseChanged;
                                }
                            }
                            // m_TaskStatusCache is written here under m_lockTaskStatusCache, like
                            // the other writers.
                            m_TaskStatusCache[id] = new TaskStatusCacheEntry(status, this); // update the cache
                            eventType |= ETaskEventType.Added;
                        }
                        else
                        {
                            m_TaskStatusCache[id] = new TaskStatusCacheEntry(status, this); // update the cache
                            eventType = ETaskEventType.Added;
                        }
                    }
                    Tracer.Trace("SynchronizeTaskList() Notifying " + id + ": " + eventType);
                    OnTaskStatusUpdate(id, eventType);

                    // The pause follows every notification, including the last one; zero or
                    // negative skips it.
                    if (delayBetweenNotifications > 0)
                    {
                        System.Threading.Thread.Sleep(delayBetweenNotifications);
                    }
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
                Tracer.Trace("Task synchronization thread was aborted");
                // normal closure
            }
            catch (Exception ex)
            {
                // Any other failure stops the pass at the current task. Tasks not yet handled are
                // neither cached nor notified.
                HandleError(ex);
            }
        }

        /// <summary>
        /// Tells the console's subscribers of every current task again, as the cache
        /// synchronization does, so that views built after the tasks were created show them.
        /// </summary>
        public void SendFakeTaskEvents()
        {
            // Zero delay sends every notification back to back.
            SynchronizeTaskCache(0);
        }

        /// <summary>
        /// Maps each tense to the display flag that hides it. IMMEDIATE, SCREENSAVER and SCHEDULED
        /// are shown when their disable flag is clear, History when ShowInHistoryTasksNode is
        /// clear. Any other tense, or a null status, is never notified.
        /// </summary>
        protected virtual bool ShouldNotifyTask(TaskStatus status)
        {
            if (status == null)
            {
                return false;
            }
            switch (status.Tense)
            {
                case ETaskTense.IMMEDIATE:
                    return (status.DisplayOptions & EDisplayOptions.DisableJobMonitor) == 0;
                case ETaskTense.SCREENSAVER:
                    return (status.DisplayOptions & EDisplayOptions.DisableScreenSaverMonitor) == 0;
                case ETaskTense.SCHEDULED:
                    return (status.DisplayOptions & EDisplayOptions.DisableScheduledTask) == 0;
                case ETaskTense.History:
                    return (status.DisplayOptions & EDisplayOptions.ShowInHistoryTasksNode) == 0;
                default:
                    return false;
            }
        }



        /// <summary>
        /// Creates a placeholder slot when needed so that the dirty flag has somewhere to live. Any
        /// cached workstations in an existing slot are kept but are ignored while it is dirty.
        /// </summary>
        public void MarkCacheDirty(TaskId taskId)
        {
            lock (m_lockTaskStatusCache)
            {
                if (!m_TaskStatusCache.ContainsKey(taskId))
                    m_TaskStatusCache[taskId] = new TaskStatusCacheEntry();
                // invalidate cache for that task
                m_TaskStatusCache[taskId].bDirty = true;
            }
        }

        /// <summary>
        /// Caches the task's local status as clean before the remote enqueue. That slot stays even
        /// when Enqueue returns false, so a renamed retry in EnqueueTask simply overwrites it.
        /// </summary>
        private bool EnqueueNewTask(Task task)
        {
            lock (m_lockTaskStatusCache)
            {
                // update cache
                m_TaskStatusCache[task.Id] = new TaskStatusCacheEntry(task.Status, this);
            }
            // enqueue the task remotely
            return base.Enqueue(task);
        }

        /// <summary>
        /// Recurrent schedules cap active time at their shortest recurrence interval; one-off
        /// schedules are uncapped. Example: a recurrence with a 30-minute minimum interval gives 30
        /// minutes.
        /// </summary>
        private TimeSpan ComputeMaxActiveTime(TaskSchedule schedule)
        {
            TimeSpan maxActiveTime = TimeSpan.MaxValue;
            if (schedule.Recurrent)
            {
                maxActiveTime = schedule.MinimumRecurrenceInterval;
            }
            return maxActiveTime;
        }

        /// <summary>
        /// With active time enabled in the console, it starts from the product's stored behaviour
        /// for the action and may let the user edit it. Returns null when the user cancels that
        /// dialog. Without active time, it returns a plain behaviour with custom behaviour off.
        /// </summary>
        private ActionBehaviour GetTaskActionBehaviour(ActionId action,
                                                       ETaskTense tense,
                                                       TimeSpan maxActiveTime)
        {
            ActionBehaviour behaviour;
            if (ConsoleConstants.EnableActiveTime)
            {
                ProductActionBehaviourCollection productActionBehaviourCollection = GetProductActionBehaviours();
                ActionInfo actionInfo = null;
                if (productActionBehaviourCollection.ActionBehaviour.ContainsKey(action))
                {
                    actionInfo = productActionBehaviourCollection.ActionInfo[action];
                    behaviour = new ActionBehaviour(productActionBehaviourCollection[action]);
                }
                else
                {
                    behaviour = new ActionBehaviour();
                    behaviour.EnableCustomActionBehaviour = false;
                }
                // The prompt appears only for actions the product collection knows, and only if
                // the behaviour asks to be shown every time and allows configuration.
                if ((actionInfo != null) && behaviour.AlwaysShowBehaviourPrompt && behaviour.EnableBehaviourConfiguration)
                {
                    m_tracer.Assert(null != m_OwnerConsole, "null != m_OwnerConsole");
                    EditActionBehaviour dlg = new EditActionBehaviour(m_OwnerConsole, actionInfo, behaviour, false, maxActiveTime);
                    DialogResult result = (m_OwnerConsole != null) ? m_OwnerConsole.ShowDialog(dlg) : dlg.ShowDialog();
                    if (result == DialogResult.Cancel)
                    {
                        behaviour = null;
                    }
                    else
                    {
                        behaviour.CopySettingsFrom(dlg.Behaviour);
                        // Accepted edits are copied back into the shared product collection and
                        // saved through SetActionBehaviour, so later tasks start from them.
                        productActionBehaviourCollection.ActionBehaviour[action].CopySettingsFrom(behaviour);
                        SetActionBehaviour(action, behaviour);
                    }
                }
                // When active time is switched off for the behaviour, its duration is forced to
                // zero so that no limit is applied.
                if ((behaviour != null) && !behaviour.EnableActiveTime)
                {
                    behaviour.ActiveTime = new TimeSpan(0);
                }
            }
            else
            {
                behaviour = new ActionBehaviour();
                behaviour.EnableCustomActionBehaviour = false;
            }
            return behaviour;
        }

        private ActionBehaviour GetTaskActionBehaviour(ActionId action, Task task, TimeSpan maxActiveTime)
        {
            // A task keeps its own behaviour unless it asks for configuration. When active time is
            // disabled globally, the lookup returns a plain default instead.
            if (task.Behaviour.EnableBehaviourConfiguration || !ConsoleConstants.EnableActiveTime)
            {
                return GetTaskActionBehaviour(action, task.Tense, maxActiveTime);
            }
            return task.Behaviour;
        }

        public ActionBehaviour GetTaskActionBehaviour(ActionId action, ETaskTense tense)
        {
            // No schedule cap here: TimeSpan.MaxValue is passed as the maximum active time.
            return GetTaskActionBehaviour(action, tense, TimeSpan.MaxValue);
        }

        public override List<TaskStatus> GetTasksAssociatedWithGroup(GroupId groupId)
        {
            return base.GetTasksAssociatedWithGroup(groupId);
        }

        /// <summary>
        /// Returns null either when the task is already locked or when checking or locking throws.
        /// Callers cannot tell these cases apart.
        /// </summary>
        public LockId LockTask(TaskId taskId)
        {
            LockId lockId = null;
            try
            {
                // Check if already being edited:
                if (IsLocked(taskId))
                {
                    m_tracer.Warning("Cannot edit scheduled task with id: " + taskId + " because someone else is already editing that task");
                    return null;
                }
                lockId = Lock(taskId);
            }
            catch (Exception)
            {
            }
            return lockId;
        }

        /// <summary>
        /// Failures while unlocking are swallowed, so a caller's cleanup path does not throw from
        /// here.
        /// </summary>
        public void UnlockTask(LockId lockId, TaskId taskId)
        {
            try
            {
                Unlock(lockId, taskId);
            }
            catch (Exception) 
            {
            }
        }
    }
}
