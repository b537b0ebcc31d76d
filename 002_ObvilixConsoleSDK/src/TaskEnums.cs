using System;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// When a task runs. The server, the console and the load-ins name the same tenses
    /// differently, so each tense carries every spelling its callers use.
    /// </summary>
    [Serializable]
    public enum ETaskTense
    {
        #region Past: the task has run (history)

        past = 1,
        History = past,
        RunLater = past,
        ETense_Past = past,

        #endregion

        #region Present: the task runs now (active)

        present = 2,
        Present = present,
        RunNow = present,
        Active = present,
        Immediate = present,
        IMMEDIATE = present,
        ETense_Now = present,

        #endregion

        #region Future: the task waits for its schedule

        future = 3,
        Future = future,
        RunAtScheduledTime = future,
        Scheduled = future,
        SCHEDULED = future,
        ETense_Scheduled = future,

        #endregion

        #region Idle: the task runs when a workstation is idle

        Idle = 4,
        SCREENSAVER = Idle

        #endregion
    }

    /// <summary>
    /// Flags of a task event. The task processor raises the upper-case and Task* names; the
    /// console's views subscribe with their own names for the same events.
    /// </summary>
    [Flags]
    [Serializable]
    public enum ETaskEventType
    {
        None = 0,

        /// <summary>A task was added to the task processor.</summary>
        TaskStarted = 0x1,
        TaskNew = TaskStarted,
        Added = TaskStarted,
        OnTaskAddedByClient = TaskStarted,

        /// <summary>The task started processing or went through a processing round.</summary>
        TASK_PROCESSING = 0x2,
        taskStarted = TASK_PROCESSING,
        Activation = TASK_PROCESSING,

        /// <summary>A workstation of the task got its result.</summary>
        TASK_WORKSTATION_STATUS_CHANGED = 0x4,
        WorkstationSucceeded = TASK_WORKSTATION_STATUS_CHANGED,
        WorkstationFailed = TASK_WORKSTATION_STATUS_CHANGED,
        statusChanged = TASK_WORKSTATION_STATUS_CHANGED,
        RequeueAfterDelay = TASK_WORKSTATION_STATUS_CHANGED,
        OnParticularTaskStatistics = TASK_WORKSTATION_STATUS_CHANGED,

        /// <summary>The task has completed and will not run again.</summary>
        TASK_COMPLETED = 0x8,
        taskCompleted = TASK_COMPLETED,
        OnTaskCompleted = TASK_COMPLETED,

        /// <summary>The task's processing thread has finished.</summary>
        TASK_PROCESSING_FINISHED = 0x10,

        /// <summary>The task's tense changed (scheduled to active, active to history).</summary>
        TASK_RESULT_CHANGED = 0x20,
        TaskTenseChange = TASK_RESULT_CHANGED,
        TenseChanged = TASK_RESULT_CHANGED,

        /// <summary>The task was renamed or otherwise changed.</summary>
        TASK_CHANGED = 0x40,
        TaskRename = TASK_CHANGED,
        Modified = TASK_CHANGED,
        OnTaskActionModified = TASK_CHANGED,

        /// <summary>The task was deleted.</summary>
        TASK_DELETED = 0x80,
        TaskDelete = TASK_DELETED,
        Deleted = TASK_DELETED,
        OnTaskUnscheduled = TASK_DELETED,

        /// <summary>The task was cancelled.</summary>
        TASK_CANCELED = 0x100,

        /// <summary>The task was replaced by an edited copy (its schedule may have changed).</summary>
        TaskUpdated = 0x200,
        TaskScheduleChange = TaskUpdated,
        /// <summary>The scheduled tasks' view's name: also a change of tense, as when a one-time task fires.</summary>
        OnTaskScheduleChanged = TaskUpdated | TASK_RESULT_CHANGED,

        /// <summary>Workstations were added to or removed from the task: a change of its workstations' states, which the task's views follow.</summary>
        TaskWorkstationsUpdated = TASK_WORKSTATION_STATUS_CHANGED,

        /// <summary>Every workstation that could be reached has been handled.</summary>
        TASK_FINISHED_AVAILABLE_WORKSTATIONS = 0x800,

        /// <summary>Every workstation succeeded.</summary>
        TASK_SUCCEEDED = 0x1000,

        /// <summary>The task stopped because its active time ran out.</summary>
        TASK_HALT_BECAUSE_ACTIVATIONTIME_EXPIRED = 0x2000,

        /// <summary>Every workstation that was online has been attempted.</summary>
        COMPLETED_ALL_ONLINE_WORKSTATIONS = 0x4000,

        /// <summary>A recurring task fired a new run.</summary>
        ForkingDone = 0x8000,

        /// <summary>A change of the task's run state.</summary>
        State = 0x10000,

        /// <summary>A change of the list of tasks.</summary>
        ListChanged = 0x20000,

        ALLMASK = 0x3FFFF
    }

    /// <summary>
    /// Where a task's processing stands.
    /// </summary>
    [Serializable]
    public enum ETaskProcessStatus
    {
        Unknown = 0,
        Running = 1,
        Paused = 2,
        Stopped = 3,
        Complete = 4,
        NotConnected = 5
    }

    /// <summary>
    /// The state of one workstation within a task.
    /// </summary>
    [Serializable]
    public enum EWksState
    {
        Invalid = 0,

        /// <summary>Waiting for its turn; a workstation in this state may still be run.</summary>
        pending = 1,
        Pending = pending,
        Alive = pending,
        Taking = pending,

        /// <summary>The action is running on the workstation.</summary>
        Executing = 2,
        Active = Executing,
        underway = Executing,
        Taken = Executing,

        Succeeded = 3,
        Failed = 4,

        /// <summary>A precondition failed, so the action was not run.</summary>
        preconditionFailed = 5,
        CannotRun = preconditionFailed,

        /// <summary>The workstation did not answer in time or asked to be retried.</summary>
        warning = 6,

        /// <summary>The result is being reported without running the action.</summary>
        Finishing = 7
    }

    /// <summary>
    /// Where a task is shown. The Show*/Disable*/Hidden flags keep a task out of a view.
    /// </summary>
    [Flags]
    [Serializable]
    public enum EDisplayOptions
    {
        None = 0,
        TASKPAD = 0x1,
        MONITOR = 0x2,
        RequiresAttention = 0x4,

        DisableJobMonitor = 0x10,
        ShowInActiveTasksNode = DisableJobMonitor,

        DisableScheduledTask = 0x20,
        ShowInScheduledTasksNode = DisableScheduledTask,

        DisableScreenSaverMonitor = 0x40,

        ShowInHistoryTasksNode = 0x80,

        /// <summary>Kept out of every view.</summary>
        Quiet = DisableJobMonitor | DisableScheduledTask | DisableScreenSaverMonitor | ShowInHistoryTasksNode,
        Hidden = Quiet
    }
}
