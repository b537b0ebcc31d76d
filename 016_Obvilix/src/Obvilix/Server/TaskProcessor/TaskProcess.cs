/*
 * Runs one task across its target workstations. StartProcessing creates a worker thread that runs
 * Main, which repeats scheduling passes and then blocks on a single AutoResetEvent. That event is
 * set by per-workstation threads, cancellation, pause, backoff entries and the active-time timer.
 * The processor keeps a queue per workstation that is shared by all tasks; unless queues are
 * skipped, a task starts a normal run on a workstation only while it heads that queue, and leaving
 * the queue hands the turn to the next task. Workstations that are offline or busy wait in a
 * backoff table until retry or a live-status notification. Done drains the running threads, gives
 * leftover workstations a result, sets the tense to past and notifies clients.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Threading;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Server.Common;
using Obvilix.Console.DataStore;

namespace Obvilix.Server.TaskProcessor
{
    /// <summary>
    /// Only m_task lacks [NonSerialized], so the Task is the only instance state written when this
    /// object is serialised; every thread, lock, timer and table is runtime-only.
    /// </summary>
    [Serializable]
    public class TaskProcess
    {
        #region default backoff algorithm

        /// <summary>
        /// Read once from the server configuration when the type is first used;
        /// DefaultBackOffAlgorithm never returns a longer delay than this.
        /// </summary>
        [NonSerialized]
        private static readonly TimeSpan MaxBackoffTimeSpan = ServerConfig.Instance.TaskProcessor.MaxNonResponseDelay;

        [NonSerialized]
        private static readonly TimeSpan InitialBackoffTimeSpan = ServerConfig.Instance.TaskProcessor.InitialNonResponseDelay;

        /// <summary>
        /// Returns the retry delay after failCount failures by starting at the initial delay and
        /// doubling it failCount-1 times, clamped at the maximum. With an initial delay of 10s and
        /// a maximum of 60s: failCount 1 gives 10s, 3 gives 20s then 40s, and 4 would reach 80s so
        /// it returns 60s. A failCount of zero or less skips the loop and also returns the initial
        /// delay.
        /// </summary>
        static private TimeSpan DefaultBackOffAlgorithm(int failCount)
        {
            TimeSpan backoff = InitialBackoffTimeSpan;
            // The first failure uses the initial delay unchanged, so only the failures after it
            // double the delay.
            failCount--;
            for (int i = 0; i < failCount; i++)
            {
                backoff = backoff.Add(backoff);
                // Once the doubled value passes the cap, further doubling cannot bring it back
                // under, so the loop stops at the cap.
                if (backoff.CompareTo(MaxBackoffTimeSpan) > 0)
                {
                    backoff = MaxBackoffTimeSpan;
                    break;
                }
            }
            return backoff;
        }
        #endregion

        /// <summary>
        /// Static and shared by all instances, created lazily through Tracer. The constructor
        /// traces through Tracer, so later direct uses of m_tracer run after it has been created.
        /// </summary>
        [NonSerialized]
        static private Obvilix.Console.Common.Tracing m_tracer;

        /// <summary>
        /// Guards m_thread in StartProcessing and Running, which can be reached from different
        /// threads.
        /// </summary>
        [NonSerialized]
        private object m_SyncObject = new object();
        /// <summary>
        /// The task being run; this object reads and updates its workstation states, times and
        /// tense in place.
        /// </summary>
        private Task m_task;
        [NonSerialized]
        private DataStoreAccessHelper m_dataStore = null;
        [NonSerialized]
        private Thread m_thread = null;
        [NonSerialized]
        private TaskProcessorBase m_taskProcessor;
        /// <summary>
        /// Shared wake-up event for Main and WaitForTasksToFinish. It is handed to every
        /// WorkstationTaskThread and BackoffInfo, and Cancel, Pause, Delete, HandleThreadFree,
        /// ActiveTimeExpired and NotifyWorkstationFinished set it. Being auto-reset, each Set
        /// releases one wait, so the waiting loop rescans threadPool after every wake-up.
        /// </summary>
        [NonSerialized]
        private AutoResetEvent m_waitHandle;
        /// <summary>
        /// Set on the first full, unpaused run of Done so that the completion steps and
        /// notifications happen once.
        /// </summary>
        [NonSerialized]
        private bool m_taskFinished;
        [NonSerialized]
        private bool m_active;            // true if the task is active. This is native NOT persisted.
        [NonSerialized]
        private bool m_paused;            // true if the task has been paused. This is NOT persisted.
        /// <summary>
        /// Set by NotifyWorkstationFinished when this task reaches the head of that workstation's
        /// queue; ProcessTasks tries it before the pending list and then clears it.
        /// </summary>
        [NonSerialized]
        private WorkstationId m_priorityWorkstation;

        /// <summary>
        /// ProcessTasks starts no new workstation thread while threadPool holds this many entries;
        /// a positive RecommendedParallelWorkstations replaces the configured value in the
        /// constructor.
        /// </summary>
        [NonSerialized]
        private int MaxThreads 
            = ServerConfig.Instance.TaskProcessor.MaxThreadsPerTask;

        /// <summary>
        /// Set by CheckPreconditions on a late scheduled start; it makes
        /// CheckWorkstationPreconditions fail every workstation with SCHEDULED_TASK_TOO_LATE
        /// instead of stopping the task outright.
        /// </summary>
        [NonSerialized]
        private bool m_ScheduledTaskTooLate;

        /// <summary>
        /// Workstations waiting to retry after an offline or busy result. An entry counts as
        /// attempted in AllWorkstationsAttempted and ProcessTasks even though the workstation's
        /// state is pending again.
        /// </summary>
        [NonSerialized]
        private Dictionary<WorkstationId, BackoffInfo> m_backOffTable;
           
        /// <summary>
        /// Running per-workstation threads keyed by workstation. An entry is added by
        /// StartWorkstationTask and removed only by HandleWorkstationSignal; the dictionary itself
        /// is the lock object.
        /// </summary>
        [NonSerialized]
        private Dictionary<WorkstationId, WorkstationTaskThread> m_threadPool;        

        /// <summary>
        /// Passed to every BackoffInfo this instance creates, so each entry computes its retry
        /// delays with it.
        /// </summary>
        [NonSerialized]
        private BackoffInfo.ComputeBackoff m_backoffAlgorithm;

        /// <summary>
        /// Makes COMPLETED_ALL_ONLINE_WORKSTATIONS go out at most once, from
        /// HandleWorkstationSignal.
        /// </summary>
        [NonSerialized]
        private bool m_completedOnlineWorkstationsNotification;

        /// <summary>
        /// Shared by ProcessTasks and Done so that TASK_FINISHED_AVAILABLE_WORKSTATIONS (and
        /// TASK_SUCCEEDED) is sent by whichever reaches it first and not again.
        /// </summary>
        [NonSerialized]
        private bool m_completedAvailableWorkstationsNotification;

        /// <summary>
        /// Non-null while the active-time window runs. Active treats a live timer as a reason to
        /// stay active after every workstation has been attempted, which is what keeps retries and
        /// late arrivals possible.
        /// </summary>
        [NonSerialized]
        private LongTimer m_activationTimer;

        #region Properties
        /// <summary>
        /// Created on demand because CleanupState sets the field to null; a later access gets a
        /// new, empty table.
        /// </summary>
        private Dictionary<WorkstationId, BackoffInfo> backOffTable
        {
            get
            {
                if (m_backOffTable == null)
                    m_backOffTable = new Dictionary<WorkstationId, BackoffInfo>();
                return m_backOffTable;
            }
        }

        /// <summary>
        /// Owned by the task processor and shared by every TaskProcess: for each workstation, a
        /// FIFO of tasks waiting to run there. Code here locks the table before a queue, never the
        /// other way round.
        /// </summary>
        private Dictionary<WorkstationId, Queue<TaskProcess>> workstationTasks
        {
            get { return this.tp.WorkstationSynchronizationQueues; }
        }
        private Obvilix.Console.Common.Tracing Tracer
        {
            get
            {
                if (m_tracer == null)
                {
                    m_tracer = new Obvilix.Console.Common.Tracing("CoreServer", "TaskProcess");
                }

                return m_tracer;
            }
        }
        /// <summary>
        /// Created lazily. On DataStoreException it traces the message of every exception in the
        /// inner chain and leaves the field null, so the next access tries to create it again.
        /// </summary>
        private DataStoreAccessHelper dataStore
        {
            get
            {
                if (m_dataStore == null)
                {
                    try
                    {
                        m_dataStore = new DataStoreAccessServer(true);
                    }
                    catch (DataStoreException ex)
                    {
                        m_dataStore = null;
                        // output the full inner exception chain to the trace-file.
                        for (Exception e = ex; e != null; e = e.InnerException)
                        {
                            this.Tracer.Warning("Exception in ProcessTasksThreadProc(): creating console data store access: " + e.Message);
                        }
                    }
                }
                return m_dataStore;
            }
        }
        private TaskProcessorBase tp
        {
            get
            {
                return this.m_taskProcessor;
            }
            set
            {
                this.m_taskProcessor = value;
            }
        }
        private AutoResetEvent waitHandle
        {
            get
            {
                return m_waitHandle;
            }
        }
        private Dictionary<WorkstationId, WorkstationTaskThread> threadPool
        {
            get
            {
                return m_threadPool;
            }
        }
        internal Task Task
        {
            get
            {
                return this.m_task;
            }
        }
        /// <summary>
        /// True when every workstation has succeeded, failed or been cancelled, or is waiting in
        /// the backoff table. Example: total 5, success 2, failed 1, two in backoff gives 5 == 5,
        /// so true; a workstation that is underway or still pending without a backoff entry keeps
        /// it false.
        /// </summary>
        internal bool AllWorkstationsAttempted                  //Task.Workstations.Pending was empty & backoffs queued
        {
            get
            {
                int total = 0, notAttempted = 0, underway = 0, success = 0, failed = 0, cancelled = 0;
                this.m_task.Workstations.GetSummary(ref total, ref notAttempted, ref underway, ref success, ref failed, ref cancelled);

                return total == success + failed + cancelled + backOffTable.Count;
            }
        }        
        internal bool CompletedAvailableWorkstations    // already responded
        {
            get { return m_completedAvailableWorkstationsNotification; }
            set { m_completedAvailableWorkstationsNotification = value; }
        }
        /// <summary>
        /// m_active alone is not enough: a worker thread must exist, the task must not be
        /// cancelled, its tense must be present, and either the active-time timer must still run or
        /// some workstation must remain unattempted. Clearing any of these ends Main's loop at its
        /// next check.
        /// </summary>
        public bool Active              // whether can execute on new workstation
        {
            get
            {
                return m_active && m_thread != null && !m_task.TaskCancelled && 
                    (m_activationTimer != null || !this.AllWorkstationsAttempted) && m_task.Tense == ETaskTense.present;
            }
            private set { m_active = value; }
        }
        public bool Paused
        {
            get { return m_paused; }
            private set { m_paused = value; }
        }
        /// <summary>
        /// Reads m_thread under the same lock StartProcessing uses to create it; on the paused path
        /// Done sets it back to null.
        /// </summary>
        public bool Running
        {
            get
            {
                bool result;
                lock (m_SyncObject) { result = null != m_thread; }
                return result;
            }
        }
        public string Name
        {
            get { return this.m_task.Name; }
        }
        public ETaskTense Tense
        {
            get { return this.m_task.Tense; }
        }
        #endregion

        /// <summary>
        /// Uses DefaultBackOffAlgorithm for retry delays.
        /// </summary>
        public TaskProcess(Task task, TaskProcessorBase taskProcessor)
            : this(task, taskProcessor, new BackoffInfo.ComputeBackoff(DefaultBackOffAlgorithm))
        {
        }

        /// <summary>
        /// Lets a caller supply its own backoff function. All flags start false, and the per-task
        /// parallelism only overrides the configured MaxThreads when it is positive.
        /// </summary>
        internal TaskProcess(Task task, TaskProcessorBase taskProcessor, BackoffInfo.ComputeBackoff backoff)
        {
            this.m_task = task;
            this.m_taskProcessor = taskProcessor;
            this.m_priorityWorkstation = null;
            this.m_waitHandle = new AutoResetEvent(false);
            this.m_threadPool = new Dictionary<WorkstationId, WorkstationTaskThread>();
            this.m_ScheduledTaskTooLate = false;
            this.m_taskFinished = false;
            this.m_active = false;
            this.m_paused = false;
            this.m_completedOnlineWorkstationsNotification = false;
            this.m_completedAvailableWorkstationsNotification = false;
            this.m_backoffAlgorithm = backoff;

            if (task.Behaviour.RecommendedParallelWorkstations > 0)
            {
                MaxThreads = task.Behaviour.RecommendedParallelWorkstations;
            }

            Tracer.Trace(String.Format("{0}: Task created with ActiveTime: {1}",this,task.Behaviour.ActiveTime.ToString()));
        }

        /// <summary>
        /// The task id is used as the prefix of this class's trace lines.
        /// </summary>
        public override string ToString()
        {
            return Task.Id.ToString();
        }

        /// <summary>
        /// Only a task in the present tense can be cancelled. The steps run in order: clear Active,
        /// mark the Task cancelled, wake Main so its loop sees the change, ask running workstation
        /// threads to stop, then tell clients.
        /// </summary>
        public void Cancel()
        {
            if (Task.Tense != ETaskTense.present)
            {
                Tracer.Trace(ToString() + ": Tried to cancel a task whose tense is not 'present'. Ignoring the cancel request");
                return;
            }

            Active = false;
            Task.CancelTask();
            Tracer.Trace(string.Format("In TaskProcess::Cancel() this.TaskId {0}: this.Active: {1}", ToString(), Active));
            waitHandle.Set();

            CancelActiveWorkstations();
            tp.NotifyClientsOfTaskStatus(Task, ETaskEventType.TASK_CANCELED);
        }

        /// <summary>
        /// The status is taken before anything changes so that clients get the state the task had
        /// when it was deleted. Running workstation threads are not cancelled here; clearing Active
        /// and waking Main lets the loop end, and Done then waits for them.
        /// </summary>
        public void Delete()
        {
            TaskStatus status = GetTaskStatusClone();   // hold old status so that deleted tasks can be notified
            Active = false;
            waitHandle.Set();
            tp.NotifyClientsOfTaskStatus(Task, ETaskEventType.TASK_DELETED, status);
        }

        /// <summary>
        /// A null name fails the assert and returns false. For a scheduled task the scheduler event
        /// is renamed first; if that fails the task keeps its old name and clients are not
        /// notified.
        /// </summary>
        public bool Rename(string newName)
        {
            Tracer.Assert(null != newName, "Task rename failed.  Received null for a new name.");

            if (newName == null)
            {
                return false;
            }

            if (Task.IsScheduled && !tp.CoreScheduler.RenameEvent(Task.Id, newName, true))
            {
                return false;
            }

            Task.Configuration.TaskName = newName;
            tp.NotifyClientsOfTaskStatus(Task, ETaskEventType.TASK_CHANGED);
            return true;
        }

        public TaskStatus GetTaskStatusClone()
        {
            return Task.Status;
        }

        /// <summary>
        /// Pause stops new work and cancels running threads. Main's loop then exits and Done takes
        /// its paused path, which clears m_thread and keeps the queues, so a later StartProcessing
        /// resumes instead of starting over.
        /// </summary>
        public void Pause()
        {
            Tracer.Trace(this + ": PAUSE");
            Paused = true;
            Active = false;
            waitHandle.Set();
            CancelActiveWorkstations();

            // A cancelled task will not run again, so its unattempted workstations are given their
            // final result now.
            if (Task.TaskCancelled)     // insure unaccessed workstations handled
            {
                HandleRemainingWorkstations();
            }
        }

        /// <summary>
        /// Wakes Main so that it runs another scheduling pass, for example after thread capacity
        /// has been freed elsewhere.
        /// </summary>
        internal void HandleThreadFree()
        {
            waitHandle.Set();
        }

        /// <summary>
        /// Returns the Task instance to run for a schedule trigger at fireTime, or null if the task
        /// has no schedule. A non-recurrent task returns itself, changed in place. A recurrent task
        /// returns a clone while the original records the finish time and stays scheduled for the
        /// next trigger.
        /// </summary>
        internal Task Fire(DateTime fireTime)
        {
            Task result = Task;
            if (!result.IsScheduled)
            {
                Tracer.Error("Error in Task.Fire: cannot fire a task with no schedule, task id: " + result.Id);
                return null;
            }
            if (Task.Schedule.Recurrent)
            {
                result = Task.Clone();
                Task.TaskProcessFinishTime = fireTime;
                tp.NotifyClientsOfTaskStatus(Task, ETaskEventType.TASK_CHANGED | ETaskEventType.TASK_RESULT_CHANGED);
                // A default DateTime has Ticks == 0, which StartActiveTime reads as "not started
                // yet", so the clone gets a full active-time window.
                result.TaskProcessStartTime = new DateTime();
            }

            // Settings defined for the action id take precedence; otherwise the task's own
            // behaviour is copied.
            if (tp.ProductActionBehaviours.ActionBehaviour.ContainsKey(Task.Configuration.ActionId))
            {
                result.Behaviour.CopySettingsFrom(tp.ProductActionBehaviours[Task.Configuration.ActionId]);
            }
            else
            {
                result.Behaviour.CopySettingsFrom(this.Task.Behaviour);
            }
            
            result.TaskTriggerTime = fireTime;
            // Turns behaviour configuration off on the instance that is about to run.
            result.Behaviour.EnableBehaviourConfiguration = false;
            return result;
        }

        /// <summary>
        /// Returns the task to the present tense so it can run. A recurrent instance is handed back
        /// to the processor's queue; a non-recurrent one is announced and then run by id.
        /// </summary>
        internal void UnlockAndFire(Task task)
        {
            if (!task.IsScheduled)
            {
                Tracer.Error("Error unlocking and firing a task with a null schedule, task id: " + task.Id);
                return;
            }

            if (task.Schedule.Recurrent)
            {
                // Need to unlock the task, it might have been locked and needs to be restored 
                // back to present for the next time
                task.Tense = ETaskTense.present;
                this.tp.EnqueueTask(task);
            }
            else
            {
                task.Tense = ETaskTense.present;
                tp.NotifyClientsOfTaskStatus(task, ETaskEventType.TASK_RESULT_CHANGED);
                tp.RunTask(task.Id);
            }
        }

        /// <summary>
        /// The thread is created under m_SyncObject so Running sees it at once. Resume or
        /// StartFresh then sets Active before the thread starts, because Main's loop stops
        /// immediately if Active is false. Any exception is traced and not rethrown.
        /// </summary>
        internal void StartProcessing()
        {
            try
            {
                lock (m_SyncObject)
                {
                    Tracer.Assert(m_thread == null, "Attempted to start a running task");
                    m_thread = new Thread(Main);
                }
                if (Paused)
                {
                    Resume();
                }
                else
                {
                    StartFresh();
                }

                // If there is no thread to run, Done completes the task inline.
                if (m_thread == null)
                {
                    Done();
                }
                else
                {
                    m_thread.Start();
                }
            }
            catch (Exception ex)
            {
                Tracer.Error("Error in StartProcessing(): " + Task.Id, ex);
            }
        }

        /// <summary>
        /// On a first start the method records the start time and uses the full ActiveTime. If a
        /// start time already exists, the task is treated as resuming: Paused is set so
        /// StartProcessing calls Resume, and only the remaining time is used. Example: ActiveTime
        /// 2h, started 90 min ago gives 30 min; started 3h ago gives zero.
        /// </summary>
        internal void StartActiveTime()
        {
            TimeSpan ActivationTimeSpan;
            if (Task.TaskProcessStartTime.Ticks == 0) // If taskStartTime hasn't been set.
            {
                Task.TaskProcessStartTime = DateTime.Now;   // should really set ActivationTime for console user mode synchronization
                Tracer.Trace(String.Format("{0}: TaskProcess started at {1}", this, Task.TaskProcessStartTime));
                ActivationTimeSpan = Task.Behaviour.ActiveTime;
            }
            else
            {
                Paused = true;
                if (Task.TaskProcessStartTime.Add(Task.Behaviour.ActiveTime) > DateTime.Now)
                    ActivationTimeSpan = (Task.TaskProcessStartTime.Add(Task.Behaviour.ActiveTime)).Subtract(DateTime.Now);
                else
                    ActivationTimeSpan = new TimeSpan(0);
            }

            // The timer exists only when custom action behaviour and active time are both enabled.
            // When it fires, ActiveTimeExpired runs.
            if (Task.Behaviour.EnableCustomActionBehaviour && Task.Behaviour.EnableActiveTime)
            {
                m_activationTimer = new LongTimer(ActiveTimeExpired, null, ActivationTimeSpan, ActivationTimeSpan);
            }
        }

        /// <summary>
        /// The queue is looked up or created under the table lock, then changed under its own lock.
        /// The task is added only once, and only while this workstation is still pending for it.
        /// </summary>
        private void EnqueueWorkstationTask(WorkstationId workstation)
        {
            Queue<TaskProcess> queue;
            lock (workstationTasks)
            {
                if (!workstationTasks.ContainsKey(workstation))
                {
                    workstationTasks.Add(workstation, new Queue<TaskProcess>());
                }

                queue = workstationTasks[workstation];
            }
            lock (queue)
            {
                if (!queue.Contains(this) && Task.Workstations[workstation].WksState == EWksState.pending)
                {
                    queue.Enqueue(this);
                }
            }
        }
       
        /// <summary>
        /// Takes this task out of the workstation's queue. If it is at the head and other tasks
        /// wait, it is dequeued and the new head is woken with this workstation as its priority.
        /// Otherwise it is removed from wherever it stands. A queue left empty is then dropped from
        /// the table.
        /// </summary>
        private void DequeueWorkstationTask(WorkstationId workstation)
        {
            Queue<TaskProcess> queue;
            lock (workstationTasks)
            {
                if (!workstationTasks.ContainsKey(workstation))
                {
                    return;
                }
                queue = workstationTasks[workstation];
            }

            lock (queue)
            {
                // A head that is alone in its queue falls through to the rebuild branch instead,
                // which leaves the queue empty for the cleanup step below.
                if (queue.Count > 1 && this == queue.Peek())
                {
                    queue.Dequeue();
                    queue.Peek().NotifyWorkstationFinished(workstation);
                }
                else if (queue.Contains(this))
                {
                    // Queue has no remove-by-value, so the contents are copied and the other tasks
                    // are re-added in their original order.
                    TaskProcess[] contents = queue.ToArray();
                    queue.Clear();
                    foreach (TaskProcess t in contents)
                    {
                        if (t != this)
                        {
                            queue.Enqueue(t);
                        }
                    }
                }

            }

            // The table is locked before the queue here, the same order as the other paths, so
            // the two locks cannot wait on each other.
            lock (workstationTasks)
            {
                lock (queue)
                {
                    // The identity check keeps a new queue that another task may have put in the
                    // table between the two lock blocks from being removed.
                    if (queue.Count == 0 && workstationTasks.ContainsKey(workstation) && workstationTasks[workstation] == queue)
                    {
                        workstationTasks.Remove(workstation);
                    }
                }
            }
        }

        /// <summary>
        /// With SkipWorkstationQueue set, no queue entries are made and HaveLock always returns
        /// true, so runs on a workstation are not serialised with other tasks. Holding the table
        /// lock across the loop is fine because EnqueueWorkstationTask takes the same lock again on
        /// the same thread, and C# locks allow that.
        /// </summary>
        private void SetupTaskQueues()
        {
            if (Task.Behaviour.SkipWorkstationQueue)
                {
                Tracer.Trace(String.Format("{0} Skipping task queues for {1} workstation(s) due to ActionBehaviour", this, Task.Workstations.Count));
                return;
            }

            lock (workstationTasks)
            {
                Tracer.Trace(String.Format("{0} Setting up task queues for {1} workstation(s)",this,Task.Workstations.Count));

                foreach (WorkstationId workstation in Task.Workstations.WorkstationIds)
                {
                    EnqueueWorkstationTask(workstation);
                }
            }
        }

        /// <summary>
        /// Run once from Done on the final path; each workstation passes to the next waiting task,
        /// if there is one.
        /// </summary>
        private void CleanupTaskQueues()
        {
            Tracer.Trace(String.Format("{0} Clean up task queues", this));
            foreach (WorkstationId workstation in Task.Workstations.WorkstationIds)
            {
                DequeueWorkstationTask(workstation);
            }
        }

        /// <summary>
        /// True when queues are skipped or this task heads the workstation's queue. A workstation
        /// with no queue yields false.
        /// </summary>
        private bool HaveLock(WorkstationId workstation)
        {
            bool haveLock = false;
            Queue<TaskProcess> workstationQueue = null;

            if (Task.Behaviour.SkipWorkstationQueue)
            {
                return true;
            }

            lock (workstationTasks)
            {
                if (workstationTasks.ContainsKey(workstation))
                {
                    workstationQueue = workstationTasks[workstation];
                }
            }

            if (workstationQueue != null)
            {
                lock (workstationQueue)
                {
                    haveLock = (workstationQueue.Peek() == this);
                }
            }

            return haveLock;
        }

        /// <summary>
        /// Wakes whichever task heads this workstation's queue, which then tries the workstation
        /// first on its next pass.
        /// </summary>
        private void WorkstationIsResponding(WorkstationId workstation)
        {
            Queue<TaskProcess> workstationQueue;
            lock (workstationTasks)
            {
                if (workstationTasks.ContainsKey(workstation))
                {
                    workstationQueue = workstationTasks[workstation];
                    workstationQueue.Peek().NotifyWorkstationFinished(workstation);
                }
            }
        }

        /// <summary>
        /// Records the workstation for ProcessTasks to try first, then wakes Main.
        /// </summary>
        private void NotifyWorkstationFinished(WorkstationId workstation)
        {
            Tracer.Trace(String.Format("Workstation:{0}, notifying task {1} that it is ready", workstation.guid, ToString()));
            m_priorityWorkstation = workstation;
            waitHandle.Set();
        }

        /// <summary>
        /// Only asks each thread to cancel. The entries stay in threadPool until their finish is
        /// handled through HandleWorkstationSignal.
        /// </summary>
        private void CancelActiveWorkstations()
        {
            lock (threadPool)
            {
                foreach (WorkstationTaskThread val in threadPool.Values)
                {
                    val.Cancel();
                }
            }
        }

        /// <summary>
        /// Turns a group target into concrete workstations. If the group has a filter, the filter
        /// is run against all workstation status data, and the current list is replaced by the
        /// matching workstations that have a name entry; those without a name are dropped. If the
        /// group or its filter is missing, the list is emptied and the group id cleared, which
        /// leaves the task with no workstations.
        /// </summary>
        private void UpdateWorkstationsList()
        {
            GroupId gid = Task.Workstations.GroupId;
            if (gid != null)
            {
                GroupInfo info = tp.GroupsManager.GetGroupInfo(gid);
                if (info != null && info.Filter != null)
                {
                    WorkstationFilter filter = info.Filter;
                    StatusDataResult statusdata = dataStore.GetStatusDataAll();
                    List<WorkstationStatus> stati = filter.Evaluate(statusdata.Data.Values);
                    List<WorkstationId> oldlist = Task.Workstations.WorkstationIds;
                    Task.Workstations.removeWorkstations(oldlist);

                    Dictionary<WorkstationId, string> nameLookup = dataStore.GetAllWksNames();

                    List<WorkstationInfo> newlist = new List<WorkstationInfo>();
                    foreach (WorkstationStatus status in stati)
                    {
                        if (status == null)
                        {
                            continue;
                        }
                        string name = "";
                        if (nameLookup.TryGetValue(status.WorkstationId, out name))
                        {
                            newlist.Add(new WorkstationInfo(status.WorkstationId, name));
                        }
                    }

                    Task.Workstations.addWorkstations(newlist);
                }
                else
                {
                    dataStore.GetAllWksNames();
                    List<WorkstationId> oldlist = Task.Workstations.WorkstationIds;
                    Task.Workstations.removeWorkstations(oldlist);

                    Task.Workstations.GroupId = null;
                }
            }
        }

        /// <summary>
        /// The activation time is recorded before CheckPreconditions, which compares it with the
        /// trigger time. If the privilege check fails, Active stays false, Main's loop never runs,
        /// and Done finishes the task with each workstation already marked preconditionFailed.
        /// Clients are told the task is processing either way.
        /// </summary>
        private void StartFresh()
        {
            Tracer.Assert(!Paused, "Cannot start a paused thread, please call Resume() instead");
            Task.TaskActivationTime = DateTime.Now;

            //Convert Group to Workstation Ids
            if (null != Task.Workstations.GroupId)
            {
                UpdateWorkstationsList();
            }

            if (CheckPreconditions(false))
            {
                SetupTaskQueues();
                Active = true;
                Paused = false;
            }
            tp.NotifyClientsOfTaskStatus(Task, ETaskEventType.TASK_PROCESSING);
        }

        /// <summary>
        /// Passing true skips the too-late check. A failed privilege check still marks workstations
        /// preconditionFailed, but Active is set either way.
        /// </summary>
        private void Resume()
        {
            Tracer.Trace(this + ": RESUME");
            CheckPreconditions(true);
            SetupTaskQueues();

            Active = true;
            Paused = false;
        }

        /// <summary>
        /// Runs on the timer's callback. Clearing the timer removes Active's reason to keep going
        /// after all workstations are attempted. If no worker thread exists, Done runs here;
        /// otherwise the wake-up lets Main's loop exit and run Done itself.
        /// </summary>
        private void ActiveTimeExpired(object nullValue)
        {
            Tracer.Trace(String.Format("{0}: Active time expired",this));
            m_activationTimer = null;
            tp.NotifyClientsOfTaskStatus(Task, ETaskEventType.TASK_HALT_BECAUSE_ACTIVATIONTIME_EXPIRED);

            Active = false;
            if(!Running)
                Done();
            waitHandle.Set();
        }

        /// <summary>
        /// Called from Main's finally, StartProcessing and ActiveTimeExpired. Backoff timers are
        /// cancelled, leftover workstations get a result (which can start threads), and all threads
        /// are waited for before anything else. A repeat call stops after that wait. A paused task
        /// stops with its queues and tense kept, so it can be resumed.
        /// </summary>
        private void Done()
        {
            Active = false;
            CleanupBackoffTable();
            HandleRemainingWorkstations();
            WaitForTasksToFinish();

            if (m_taskFinished)
            {
                return;
            }

            if (Paused)
            {
                m_thread = null;
                return;
            }

            m_taskFinished = true;
            CleanupTaskQueues();

            Task.Tense = ETaskTense.past;
            Task.TaskProcessFinishTime = DateTime.Now;

            ETaskEventType notification = ETaskEventType.TASK_PROCESSING_FINISHED | ETaskEventType.TASK_RESULT_CHANGED;

            // A recurrent scheduled task is not reported as completed, because its schedule fires
            // again.
            if (!Task.IsScheduled || !Task.Schedule.Recurrent)
            {
                notification |= ETaskEventType.TASK_COMPLETED;
            }

            // This runs only if ProcessTasks never sent the available-workstations notification.
            // Success also requires that no workstation failed, was cancelled or was left
            // unattempted.
            if (!CompletedAvailableWorkstations)
            {
                CompletedAvailableWorkstations = true;
                notification |= ETaskEventType.TASK_FINISHED_AVAILABLE_WORKSTATIONS;
                int total = 0, notAttempted = 0, underway = 0, success = 0, failed = 0, cancelled = 0;
                Task.Workstations.GetSummary(ref total, ref notAttempted, ref underway, ref success, ref failed, ref cancelled);
                if (failed + cancelled + notAttempted == 0)
                {
                    notification |= ETaskEventType.TASK_SUCCEEDED;
                }
            }

            // State is released before the processor learns the task has finished, so nothing here
            // is used after HandleTaskProcessFinish.
            CleanupState();
            tp.NotifyClientsOfTaskStatus(Task, notification);
            tp.HandleTaskProcessFinish(Task.Id);
            Tracer.Trace(String.Format("{0}: Task Process finished", Task.Id));
        }

        /// <summary>
        /// Returns true when the workstation was dealt with on this pass (a thread started, or one
        /// already running) and false when it must stay pending. A failed precondition is recorded
        /// even without the queue lock, so a blocked workstation can still fail at once. A normal
        /// run needs the lock, a backoff entry that reports Ready (or no entry at all), and the
        /// thread manager's consent.
        /// </summary>
        private bool ExecuteTask(WorkstationId workstation, bool haveLock)
        {
            // check Preconditions
            TaskActionResult error = CheckWorkstationPreconditions(workstation);
            // inform Web Client of status
            if (error != null)
            {
                Tracer.Trace(String.Format("{0}: precondition failed on workstation {1} with reason {2}", this, workstation, error.FailureMessage));
                try
                {
                    Task.Workstations[workstation].ActionResult = error;
                    Task.Workstations[workstation].WksState = EWksState.preconditionFailed;
                }
                catch (Exception tracer)
                {
                    Tracer.Error("Got unexpected exception looking up workstation in 'ExecuteTask' (null != rs)", tracer);

                    throw;
                }
                // The failed workstation enters threadPool like any other run, and its entry is
                // removed later through HandleWorkstationSignal.
                StartWorkstationTask(workstation);
                return true;
            }

            if (!haveLock)
            {
                return false;
            }

            lock (threadPool)
            {
                if (threadPool.ContainsKey(workstation))
                {
                    Tracer.Trace(String.Format("{0}: Already executing on workstation: {1}; skipping TASK EXECUTE.", this, workstation));
                    return true;
                }
            }
            // Despite its name, InBackOffTable holds whether the workstation may start now.
            bool InBackOffTable;
            lock (backOffTable)
            {
                InBackOffTable = (!backOffTable.ContainsKey(workstation) || backOffTable[workstation].Ready) && tp.ThreadManager.CanCreateThread(this);
            }
            if (InBackOffTable)
            {
                Tracer.Trace(String.Format("{0}: TASK EXECUTE on Workstation: {1}", this, workstation));
                StartWorkstationTask(workstation);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Replaces any existing pool entry for the workstation. The thread shares waitHandle, so
        /// its completion wakes whoever is waiting.
        /// </summary>
        private void StartWorkstationTask(WorkstationId workstation)
        {
            WorkstationTaskThread info = new WorkstationTaskThread(waitHandle, tp, Task, workstation, dataStore);
            lock (threadPool) { threadPool[workstation] = info; }
            info.Start(Tracer);
        }
       
        /// <summary>
        /// One scheduling pass: the priority workstation first, then every pending one. pending
        /// counts the workstations not started because the pool is full or ExecuteTask refused.
        /// oldpending counts those held back by another task's queue, which count as attempted in
        /// the check below. Example: total 4, success 2, one in backoff, one behind another task
        /// gives 4 == 4, so the available-workstations notification is sent.
        /// </summary>
        private int ProcessTasks()
        {
            int pending = 0;
            int oldpending = 0;
            bool haveLock;
            if (null != m_priorityWorkstation)
            {
                haveLock = HaveLock(m_priorityWorkstation);
                if (!haveLock)
                {
                    oldpending++;
                }
                // The pool-size test short-circuits, so with a full pool ExecuteTask, and its
                // precondition check, is skipped for this workstation on this pass.
                if (threadPool.Count >= MaxThreads ||       // No more room for another thread OR
                    !ExecuteTask(m_priorityWorkstation, haveLock))   // unable to spawn a new thread on this workstation
                {
                    pending++;                              // 1 more pending task
                }
                m_priorityWorkstation = null;
            }

            foreach (WorkstationTaskStatus wts in Task.Workstations.Pending)
            {
                haveLock = HaveLock(wts.WorkstationId);
                if (!haveLock)
                {
                    oldpending++;
                }
                if (threadPool.Count >= MaxThreads ||
                    !ExecuteTask(wts.WorkstationId, haveLock))
                {
                    pending++;
                }
            }

            ETaskEventType notification = ETaskEventType.TASK_PROCESSING;
            if (CompletedAvailableWorkstations == false)
            {
                int total = 0, notAttempted = 0, underway = 0, success = 0, failed = 0, cancelled = 0;
                Task.Workstations.GetSummary(ref total, ref notAttempted, ref underway, ref success, ref failed, ref cancelled);
                if (total == success + failed + cancelled + backOffTable.Count + oldpending)
                {
                    CompletedAvailableWorkstations = true;
                    notification |= ETaskEventType.TASK_FINISHED_AVAILABLE_WORKSTATIONS;
                    if (failed + cancelled + notAttempted == 0) {
                        notification |= ETaskEventType.TASK_SUCCEEDED;
                    }

                    // Without active time nothing will be retried, so the loop ends. Done then
                    // waits for running threads and gives the held-back workstations their result.
                    if (!Task.Behaviour.EnableCustomActionBehaviour || !Task.Behaviour.EnableActiveTime)
                    {
                        Active = false;     // 'Watch the action perform and finish' 
                                            // If ActiveTime not checked we don't need to sit around and wait
                        waitHandle.Set();
                    }
                }
            }

            tp.NotifyClientsOfTaskStatus(Task, notification);
            return pending;
        }
      
        /// <summary>
        /// Returns the first finished thread's workstation, or null if none has finished.
        /// </summary>
        private WorkstationId GetSignaledWorkstation()
        {
            lock (threadPool)
            {
                foreach (KeyValuePair<WorkstationId, WorkstationTaskThread> p in threadPool)
                {
                    if (p.Value.Finished)
                    {
                        return p.Key;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Checks before blocking, because the Set from a thread that has already finished may have
        /// been used up by an earlier wait. After waking it checks again, and it can still return
        /// null when the wake-up came from a cancel, pause, backoff entry or notification.
        /// </summary>
        private WorkstationId WaitForWorkstationSignal()
        {
            WorkstationId result = GetSignaledWorkstation();
            if (result != null)
            {
                return result;
            }

            waitHandle.WaitOne();
            result = GetSignaledWorkstation();
            return result;
        }

        /// <summary>
        /// Worker thread body. It subscribes to live-status notifications and registers with the
        /// thread manager, then loops: schedule a pass, wait, and handle one finished workstation
        /// under the pool lock. The finally block always unsubscribes, unregisters and runs Done;
        /// if that fails, the task is still forced to the past tense and reported completed.
        /// </summary>
        private void Main()
        {
            try
            {
                try
                {
                    dataStore.SubscribeToLksNotifications(this.HandleWorkstationOnlineNotification, EnterpiseNotification.WorkstationLiveStatus);
                    tp.ThreadManager.TaskStarted(this);

                    int pending = Task.Workstations.Pending.Length;

                    {
                        bool haveWorkstationsWithTransientErrors = false;

                        // The loop ends when the task is paused or inactive, or when nothing is
                        // pending and the last handled workstation was not kept for a retry.
                        while (!Paused && Active && (pending > 0 || haveWorkstationsWithTransientErrors == true))
                        {
                            pending = ProcessTasks();
                            WorkstationId workstation = WaitForWorkstationSignal();
                            Tracer.Trace(String.Format("{0}: has tasks pending: {1}", this, pending));
                            if (workstation != null)
                            {
                                lock (threadPool)
                                {
                                    // HandleWorkstationSignal returns false when the workstation
                                    // stays in the backoff table, which keeps the loop alive even
                                    // with zero pending.
                                    haveWorkstationsWithTransientErrors = !HandleWorkstationSignal(workstation, true);
                                }
                            }
                            else
                            {
                                Tracer.Trace("Received task handle signal");
                            }

                            // Running threads still count as pending: with 3 threads and 1
                            // unstarted workstation, pending becomes 3, so the loop keeps waiting
                            // for them.
                            int newpending = threadPool.Count > pending ? threadPool.Count : pending;

                            pending = newpending;
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    Tracer.Trace("Aborting Task Processor for task: " + Task.Id);
                }
                catch (Exception ex)
                {
                    Tracer.Error("Error while processing task " + Task.Id, ex);
                }
            }
            finally
            {
                // making sure we always update the status of the task in the finally block
                try
                {
                    dataStore.UnsubscribeFromNotifications(this.HandleWorkstationOnlineNotification);
                    tp.ThreadManager.TaskFinished(this);
                    Done();
                }
                catch (Exception ex)
                {
                    Tracer.Error("Error finishing task " + Task.Id, ex);
                    Task.Tense = ETaskTense.past;
                    tp.NotifyClientsOfTaskStatus(Task, ETaskEventType.TASK_COMPLETED | ETaskEventType.TASK_RESULT_CHANGED);
                }
            }
        }

        /// <summary>
        /// Blocks until threadPool is empty. Each finished thread is handled with backoff
        /// disallowed, so offline and busy results become final.
        /// </summary>
        private void WaitForTasksToFinish()
        {
            Tracer.Trace(String.Format("{0} waiting for {1} tasks to complete", this, threadPool.Count));
            while (threadPool.Count > 0)
            {
                WorkstationId workstation = WaitForWorkstationSignal();
                if (workstation != null)
                {
                    lock (threadPool)
                    {
                        HandleWorkstationSignal(workstation, false);
                    }
                }
            }

            Tracer.Trace(String.Format("{0} done waiting", this));
        }
        /// <summary>
        /// Gives every unfinished workstation a final outcome. When paused, underway runs are
        /// aborted, disposed, marked ACTIONTHREAD_ABORTED and put through a preconditionFailed run.
        /// Otherwise, pending and preconditionFailed workstations get TASK_CANCELLED on a cancelled
        /// task. On a live task they get PREVIOUS_ACTION_NOT_FINISHED when they lack a result and
        /// the queue lock, then a preconditionFailed run.
        /// </summary>
        private void HandleRemainingWorkstations()
        {
            foreach (KeyValuePair<WorkstationId, WorkstationTaskStatus> workstation in Task.Workstations)
            {
                WorkstationTaskStatus task = workstation.Value;
                if (Paused)
                {
                    if (task.WksState == EWksState.underway)
                    {
                        WorkstationTaskThread info;

                        if (threadPool.TryGetValue(task.WorkstationId, out info))
                        { 
                            info.ActionThread.Abort();
                            info.Dispose();
                        }
                        task.ActionResult = new TaskManagerActionResult(ETaskManagerActionFailureCode.ACTIONTHREAD_ABORTED);
                        Task.Workstations.UpdateStatus(workstation.Key, EWksState.preconditionFailed);
                        // StartWorkstationTask overwrites the aborted entry, so the pool now holds
                        // the new thread for this workstation.
                        StartWorkstationTask(workstation.Key);
                    }
                }
                else if (task.WksState == EWksState.pending || task.WksState == EWksState.preconditionFailed)
                {
                    if (Task.TaskCancelled)
                    {
                        task.ActionResult = new TaskManagerActionResult(ETaskManagerActionFailureCode.TASK_CANCELLED);
                    }
                    else
                    {
                        if (null == task.ActionResult && !HaveLock(workstation.Key))
                        {
                            task.ActionResult = new TaskManagerActionResult(ETaskManagerActionFailureCode.PREVIOUS_ACTION_NOT_FINISHED);
                        }

                        Task.Workstations.UpdateStatus(workstation.Key, EWksState.preconditionFailed);
                        StartWorkstationTask(workstation.Key);
                    }
                }
            }
        }

        /// <summary>
        /// The too-late check applies only to a fresh start of a scheduled task whose trigger and
        /// activation times are set. Example: with a 10-minute window, activating 15 minutes after
        /// the trigger marks it too late. Only the privilege check returns false; it copies its
        /// failure into every workstation first.
        /// </summary>
        private bool CheckPreconditions(bool resume)
        {
            if (!resume && Task.IsScheduled && Task.TaskTriggerTime.Ticks > 0 && //not too early
                Task.TaskActivationTime.Ticks > 0 && Task.TaskActivationTime - Task.TaskTriggerTime > ServerConfig.Instance.TaskProcessor.ScheduledTaskActivationWindow)
            {
                Tracer.Trace(String.Format("{0}: Scheduled task too late!",this));
                m_ScheduledTaskTooLate = true;
            }

            TaskProcessorActionResult result = m_taskProcessor.CheckCreatorPrivilegeToRunTask(Task); // access rights
            if (result.Failed)
            {
                foreach (KeyValuePair<WorkstationId, WorkstationTaskStatus> p in Task.Workstations)
                {
                    p.Value.ActionResult = new TaskProcessorActionResult(result);
                    p.Value.WksState = EWksState.preconditionFailed;
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns null when the workstation may run, or the first failure in this order: too late,
        /// not in status data for an action that needs a managed workstation, task cancelled, or
        /// refusal by OkToProcessAction when load-in permission is required. Any exception becomes
        /// an ERROR_LAST_SCHEDULE_INFO result.
        /// </summary>
        private TaskActionResult CheckWorkstationPreconditions(WorkstationId workstation)
        {
            TaskActionResult result = null;
            try
            {
                StatusDataResult statusData = dataStore.GetStatusData(new List<WorkstationId>() { workstation });

                if (m_ScheduledTaskTooLate)
                {
                    result = new TaskManagerActionResult(ETaskManagerActionFailureCode.SCHEDULED_TASK_TOO_LATE);
                }
                else if (!statusData.Data.ContainsKey(workstation) && tp.IsManagedWorkstationAction(Task))
                {
                    result = new TaskManagerActionResult(ETaskManagerActionFailureCode.WORKSTATION_NOT_MANAGED);
                }
                else if (Task.TaskCancelled)
                {
                    result = new TaskManagerActionResult(ETaskManagerActionFailureCode.TASK_CANCELLED);
                }
                else if( Task.Behaviour.RequireLoadinPermission)
                {
                    Tracer.Trace(String.Format("{0} Testing Loadin OK to Process for {1}", Task,workstation));
                    result = tp.OkToProcessAction(Task, workstation, statusData.Data[workstation]);
                }
                else
                {
                    Tracer.Trace(String.Format("{0} Workstation preconditions passed for {1}", Task, workstation));
                }
            }
            catch (Exception tracer)
            {
                m_tracer.Error("Exception in CheckWorkstationPreconditions()", tracer);
                result = new TaskManagerActionResult(ETaskManagerActionFailureCode.ERROR_LAST_SCHEDULE_INFO);
            }
            
            return result;
        }
        /// <summary>
        /// The caller holds the threadPool lock. The entry is removed first, then the result is
        /// sorted: a timeout aborts and frees the queue; endpoint-not-found or a try-later code
        /// goes to backoff when allowed; anything else is final and frees the queue. Returns false
        /// only when the workstation stays in backoff. In that case this task keeps its place at
        /// the head of the queue.
        /// </summary>
        private bool HandleWorkstationSignal(WorkstationId w, bool allowBackoff)
        {
            bool removeFromBackoff = true;
            WorkstationTaskThread info = threadPool[w];
            // Without active time there is no window in which to retry, so offline and busy
            // results are treated as final.
            allowBackoff = allowBackoff && Task.Behaviour.EnableActiveTime;
            threadPool.Remove(w);

            if (info.ThreadExpiredError)
            {
                HandleWorkstationThreadTimeout(w, info);
                DequeueWorkstationTask(w);
            }
            else if (IsEndpointNotFoundError(info.ThreadProcInfo.ThreadProcResult) && allowBackoff != false)
            {
                if (Task.TaskCancelled)
                {
                    Task.Workstations[w].ActionResult = new TaskManagerActionResult(ETaskManagerActionFailureCode.TASK_CANCELLED);
                }
                else
                {
                    HandleWorkstationOffline(w, info);
                }
                removeFromBackoff = false;
            }
            else if (IsWorkstationComingOnline(info.ThreadProcInfo.ThreadProcResult.ResultCode) && allowBackoff != false)
            {
                removeFromBackoff = HandleWorkstationComingOnline(w, info);
            }
            else
            {
                FinishWorkstationTask(w, info);
                DequeueWorkstationTask(w);
            }
            info.Dispose();

            lock (backOffTable)
            {
                if (removeFromBackoff && backOffTable.ContainsKey(w))
                {
                    backOffTable.Remove(w);
                }
            }
            // Sent once, as soon as every workstation has a final result or a backoff entry.
            if (!m_completedOnlineWorkstationsNotification && this.AllWorkstationsAttempted)
            {
                Tracer.Trace(this + ": sending AllOnlineWorkstations notification");
                m_completedOnlineWorkstationsNotification = true;
                tp.NotifyClientsOfTaskStatus(Task, ETaskEventType.COMPLETED_ALL_ONLINE_WORKSTATIONS);
            }
            return removeFromBackoff;
        }

        /// <summary>
        /// Copies the thread's result onto the workstation and tells clients that workstation's
        /// status changed.
        /// </summary>
        private void FinishWorkstationTask(WorkstationId workstation, WorkstationTaskThread info)
        {
            Tracer.Trace(String.Format("{0}: A thread has finished! Workstation = {1}", this, workstation));
            Task.Workstations[workstation].ActionResult = info.ThreadProcInfo.ThreadProcResult;
            tp.NotifyClientsOfTaskStatus(Task, ETaskEventType.TASK_WORKSTATION_STATUS_CHANGED);
        }

        /// <summary>
        /// The first failure creates a backoff entry, given waitHandle and the backoff function;
        /// later failures call Fail on the existing entry. With automatic wake-on-LAN, a separate
        /// wake-up task thread is started for the workstation; it shares waitHandle but is not
        /// added to threadPool. While the task is active or paused, the workstation goes back to
        /// pending so a later pass can retry it.
        /// </summary>
        private void HandleWorkstationOffline(WorkstationId workstation, WorkstationTaskThread info)
        {
            lock (backOffTable)
            {
                if (!backOffTable.ContainsKey(workstation))
                {
                    backOffTable.Add(workstation, new BackoffInfo(waitHandle, m_backoffAlgorithm));
                }
                else
                {
                    backOffTable[workstation].Fail();
                }

                if (Task.Behaviour.EnableAutomaticWOL && Task.Behaviour.EnableCustomActionBehaviour && Task.Behaviour.EnableActiveTime)
                {
                    List<WorkstationInfo> target = new List<WorkstationInfo>();
                    target.Add(new WorkstationInfo(workstation, ""));
                    TaskActionParams wakeup = new WakeupActionParams(CoreLoadinConstants.wakeupActionId);
                    Task wakeupTask = ((TaskFactoryBase)m_taskProcessor.Factory).CreateTask(wakeup, new TaskWorkstations(target), ETaskTense.present, new ActionBehaviour(), Task.Owner);
                    wakeupTask.DisplayOptions |= EDisplayOptions.TASKPAD;
                    wakeupTask.DisplayOptions |= EDisplayOptions.MONITOR;
                    wakeupTask.Behaviour.EnableBehaviourConfiguration = false;
                    WorkstationTaskThread wakeupInfo = new WorkstationTaskThread(waitHandle, tp, wakeupTask, workstation, dataStore);
                    wakeupInfo.Start(m_tracer);
                    m_tracer.Trace(this + ": Sending AutomaticWOL to " + workstation);
                }

                Task.Workstations[workstation].ActionResult = info.ThreadProcInfo.ThreadProcResult;
                if (Active || Paused)
                {
                    Tracer.Assert(backOffTable.ContainsKey(workstation), "backOffTable.ContainsKey(workstation)");
                    if (backOffTable.ContainsKey(workstation))
                    {
                        Tracer.Trace(String.Format("{0}: NON-RESPONSIVE: Setting timer on non-responsive workstation {1} with delay: {2}", this, workstation, backOffTable[workstation].RetryDelay));
                    }
                    Task.Workstations.UpdateStatus(workstation, EWksState.pending);
                }
            }
        }

        /// <summary>
        /// A first try-later result creates an entry with the code; after that,
        /// FailCoreAgentNotStarted decides whether to keep retrying. The workstation is marked
        /// warning either way. While retrying and active or paused, it goes back to pending. If
        /// retries are exhausted it stays at warning, and true is returned so the caller drops the
        /// backoff entry.
        /// </summary>
        private bool HandleWorkstationComingOnline(WorkstationId workstation, WorkstationTaskThread info)
        {
            bool returnVal;
            lock (backOffTable)
            {
                returnVal = true;
                if (!backOffTable.ContainsKey(workstation))
                {
                    backOffTable.Add(workstation, new BackoffInfo(waitHandle, m_backoffAlgorithm, info.ThreadProcInfo.ThreadProcResult.ResultCode));
                }
                else
                {
                    returnVal = backOffTable[workstation].FailCoreAgentNotStarted(info.ThreadProcInfo.ThreadProcResult.ResultCode);
                }

                Task.Workstations.UpdateStatus(workstation, EWksState.warning);
                if (returnVal)
                {
                    Task.Workstations[workstation].ActionResult = info.ThreadProcInfo.ThreadProcResult;
                    if (Active || Paused)
                    {
                        Tracer.Trace(String.Format("{0}: CORE-AGENT-NOT-ACTIVE: Got result {1}, setting timer on non-responsive workstation {2} with delay: {3}",
                            this,info.ThreadProcInfo.ThreadProcResult.ResultCode,workstation, backOffTable[workstation].RetryDelay));
                        Task.Workstations.UpdateStatus(workstation, EWksState.pending);
                    }
                    else
                    {
                        Tracer.Trace(String.Format("{0}: Task is not Paused nor Active, failing workstation {1}",this,workstation));
                    }
                }
                else
                {
                    Tracer.Trace(String.Format("{0}: Received too many CORE-AGENT-NOT-ACTIVE, failing workstation {1}",this,workstation));
                }

                // removeFromBackoff is FALSE iff FailCoreAgentNotStarted() returned TRUE;
                return !returnVal;
            }
        }
       
        /// <summary>
        /// Data store callback, run on a thread outside Main. Every recently reported workstation
        /// that is in backoff has its entry cancelled and removed, so a later pass can start it at
        /// once. The task heading that workstation's queue is woken to try it first.
        /// </summary>
        private void HandleWorkstationOnlineNotification(object sender, ChangeEventArgs arg)
        {
            StatusDataResult result = dataStore.GetStatusDataRecent();
            m_tracer.Trace(String.Format("{0}: Received DataStore events, processing data for {1} workstations", this, result.Data.Keys.Count));

            lock (backOffTable)
            {
                foreach (WorkstationId wks in result.Data.Keys)
                {
                    if (backOffTable.ContainsKey(wks))
                    {
                        backOffTable[wks].Cancel();
                        backOffTable.Remove(wks);

                        WorkstationIsResponding(wks);
                    }
                }
            }
        }
       
        #region cleanup
        /// <summary>
        /// Only cancels the entries; the table is dropped later in CleanupState. The field is
        /// checked directly so that no empty table is created just to be cleared.
        /// </summary>
        private void CleanupBackoffTable()
        {
            if (m_backOffTable != null)
            {
                lock (backOffTable)
                {
                    foreach (BackoffInfo val in backOffTable.Values)
                    {
                        val.Cancel();
                    }
                }
            }
        }

        /// <summary>
        /// Releases the timer, data store access, backoff table and thread entries once the task
        /// has finished. Later uses of backOffTable or dataStore would create new instances.
        /// </summary>
        private void CleanupState()
        {
            if (m_activationTimer != null)
            {
                m_activationTimer.Dispose();
                m_activationTimer = null;
            }
            if (m_dataStore != null)        // shouldn't invoke "Get.." since we want to 'free' the dataStore, but don't
            {
                m_dataStore.Dispose();      // want to create one just to 'destroy' it. 
                m_dataStore = null;
            }
            m_backOffTable = null;
            m_threadPool.Clear();
        }
        
        #endregion

        /// <summary>
        /// The thread has passed its expiry time, so it is aborted and the workstation is left at
        /// warning with a timed-out result.
        /// </summary>
        private void HandleWorkstationThreadTimeout(WorkstationId workstation, WorkstationTaskThread info)
        {
            Tracer.Trace(String.Format("{0}: ABORT !  Workstation {1} has not responded within {2}.", this, workstation, info.TaskExpiryTime));
            info.ActionThread.Abort();

            Task.Workstations[workstation].ActionResult = new TaskManagerActionResult(ETaskManagerActionFailureCode.WORKSTATION_RESPONSE_TIMED_OUT);
            Task.Workstations.UpdateStatus(workstation, EWksState.warning);
        }

        /// <summary>
        /// Deletes the named job through the scheduler wrapper, then disposes the wrapper.
        /// </summary>
        private void HandleDeleteTaskFile(string name)
        {
            ComSchWrapper.TaskScheduler.ScheduledTasks jobFactory = new ComSchWrapper.TaskScheduler.ScheduledTasks();
            jobFactory.DeleteTask(name);
            jobFactory.Dispose();
        }

        /// <summary>
        /// Only a TaskProcessorActionResult carries this code; a null result or any other result
        /// type counts as not found.
        /// </summary>
        private bool IsEndpointNotFoundError(TaskActionResult result)
        {
            TaskProcessorActionResult tpar = result as TaskProcessorActionResult;
            if (tpar == null) return false;
            return tpar.ResultCode == (int)ETaskProcessorActionFailureCode.ERROR_ENDPOINT_NOT_FOUND;
        }

        /// <summary>
        /// These codes mean the agent or connection is busy, limited or briefly unreachable, so the
        /// workstation goes to backoff and is retried. Any other code is treated as a final result.
        /// </summary>
        private bool IsWorkstationComingOnline(int error)
        {
            bool retVal = false;
            // Try Later error codes
            retVal |= error == (int)ETaskProcessorActionFailureCode.AGENT_BUSY;
            retVal |= error == (int)E_CLIENTSERVER_ERROR_CODES.ERROR_INVALID_HANDLE;
            retVal |= error == (int)E_CLIENTSERVER_ERROR_CODES.ERROR_BUSY;
            retVal |= error == (int)E_CLIENTSERVER_ERROR_CODES.ERROR_PROXY_SESSION_BUSY;
            retVal |= error == (int)E_CLIENTSERVER_ERROR_CODES.ERROR_MAX_SESSIONS_REACHED;
            retVal |= error == (int)E_CLIENTSERVER_ERROR_CODES.ERROR_SESSION_BUSY;
            retVal |= error == (int)E_CLIENTSERVER_ERROR_CODES.IResponsePipe_WaitForClose_ERROR_FAILED_INTERNAL;
            retVal |= error == (int)E_CLIENTSERVER_ERROR_CODES.IResponsePipe_WaitForClose_ERROR_TIMEOUT;
            retVal |= error == (int)E_CLIENTSERVER_ERROR_CODES.ERROR_REQUEST_CANCELLED;
            retVal |= error == (int)ETaskManagerActionFailureCode.PROCESSING_TIMEOUT;

            // Download error codes
            retVal |= error == (int)ReturnCodes.LIB_RESULT_IO_ERROR;
            retVal |= error == (int)ReturnCodes.LIB_RESULT_INTERNET_CANNOT_CONNECT;
            retVal |= error == (int)ReturnCodes.LIB_RESULT_INTERNET_OPEN_URL_FAILED;
            retVal |= error == (int)ReturnCodes.LIB_RESULT_CONNECTION_ERROR;

            return retVal;
        }
    }
}
