/*
 * Holds a single next run time, set at construction and reported through GetNextRunTime.
 */
using System;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.Common;

namespace Obvilix.Server.TaskProcessor
{
    /// <summary>
    /// Used to serialize a task to a the Windows Task Scheduler.
    /// </summary>
    [Serializable]
    class WindowsSchedulerTaskSchedule : TaskSchedule
    {
        internal DateTime NextRunTime
        {
            get;
            set;
        }

        internal WindowsSchedulerTaskSchedule(DateTime nextRunTime)
        {
            NextRunTime = nextRunTime;
        }

        public override bool GetNextRunTime(out DateTime dateTime)
        {
            dateTime = NextRunTime;
            // DateTime.MinValue marks a schedule with no next run. The out value is still assigned
            // before the method returns false.
            if (NextRunTime == DateTime.MinValue)
            {
                return false;
            }
            return true;
        }
    }
}
