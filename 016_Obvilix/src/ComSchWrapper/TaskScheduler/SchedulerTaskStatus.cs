/*
 * Lists scheduler task states as fixed numeric codes, declared out of numeric order, so each state
 * is identified by its value.
 */
namespace ComSchWrapper.TaskScheduler
{
    public enum SchedulerTaskStatus
    {
        Ready = 0x00041300,
        Running = 0x00041301,
        NotScheduled = 0x00041305,
        NeverRun = 0x00041303,
        Disabled = 0x00041302,
        NoMoreRuns = 0x00041304,
        Terminated = 0x00041306,
        NoTriggers = 0x00041307,
        NoTriggerTime = 0x00041308
    }
}
