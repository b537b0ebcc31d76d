using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Obvilix.Console.SDK;
using TaskSchedulerInterop;

namespace ComSchWrapper.TaskScheduler
{
    /// <summary>
    /// The triggers of a Windows Task Scheduler job, read when the list is made.
    /// </summary>
    public class TriggerList : IDisposable
    {
        private List<ComTrigger> m_triggers = new List<ComTrigger>();

        internal TriggerList(ITask task)
        {
            ushort count;
            task.GetTriggerCount(out count);
            for (ushort i = 0; i < count; i++)
            {
                ITaskTrigger trigger;
                task.GetTrigger(i, out trigger);
                TaskTrigger data = new TaskTrigger();
                data.TriggerSize = (ushort)Marshal.SizeOf(typeof(TaskTrigger));
                trigger.GetTrigger(ref data);
                Marshal.ReleaseComObject(trigger);
                m_triggers.Add(new ComTrigger(data));
            }
        }

        public int Count
        {
            get { return m_triggers.Count; }
        }

        public ComTrigger this[int index]
        {
            get { return m_triggers[index]; }
        }

        public void Dispose()
        {
            m_triggers.Clear();
        }
    }

    /// <summary>
    /// One trigger of a Windows Task Scheduler job, and its conversion to a task trigger.
    /// </summary>
    public class ComTrigger
    {
        internal TaskTrigger taskTrigger;

        internal ComTrigger(TaskTrigger trigger)
        {
            taskTrigger = trigger;
        }

        /// <summary>
        /// The task trigger that fires like the job's trigger, or null for a trigger that is not
        /// time based (idle, start-up, logon). Task Scheduler day and month flags are those of
        /// DaysOfTheWeek and MonthsOfTheYear.
        /// </summary>
        internal static Trigger CreateTrigger(TaskFactory factory, TaskTrigger trigger)
        {
            DateTime fireTime = new DateTime(trigger.BeginYear, trigger.BeginMonth, trigger.BeginDay, trigger.StartHour, trigger.StartMinute, 0);
            switch (trigger.Type)
            {
                case TaskTriggerType.TIME_TRIGGER_ONCE:
                    return new OneTimeTrigger(fireTime);
                case TaskTriggerType.TIME_TRIGGER_DAILY:
                    return new DailyTrigger(fireTime, (short)trigger.Data.daily.DaysInterval);
                case TaskTriggerType.TIME_TRIGGER_WEEKLY:
                    return new WeeklyTrigger(fireTime, (DaysOfTheWeek)trigger.Data.weekly.DaysOfTheWeek, (short)trigger.Data.weekly.WeeksInterval);
                case TaskTriggerType.TIME_TRIGGER_MONTHLYDATE:
                    List<int> days = new List<int>();
                    for (int day = 1; day <= 31; day++)
                    {
                        if (0 != (trigger.Data.monthlyDate.Days & (1u << (day - 1))))
                        {
                            days.Add(day);
                        }
                    }
                    return new MonthlyTrigger(fireTime, days.ToArray(), (MonthsOfTheYear)trigger.Data.monthlyDate.Months);
                case TaskTriggerType.TIME_TRIGGER_MONTHLYDOW:
                    WhichWeek[] weeks = { WhichWeek.First, WhichWeek.Second, WhichWeek.Third, WhichWeek.Fourth, WhichWeek.Last };
                    return new MonthlyDayOfTheWeekTrigger(fireTime, weeks[Math.Max(1, Math.Min(5, (int)trigger.Data.monthlyDOW.WhichWeek)) - 1],
                        (DaysOfTheWeek)trigger.Data.monthlyDOW.DaysOfTheWeek, (MonthsOfTheYear)trigger.Data.monthlyDOW.Months);
                default:
                    return null;
            }
        }
    }
}
