using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// When a scheduled task fires: its triggers. The task processor registers the first
    /// trigger with its scheduler.
    /// </summary>
    [Serializable]
    public abstract class TaskSchedule
    {
        #region Fields

        private List<Trigger> m_triggers = new List<Trigger>();

        #endregion

        #region Properties

        public int Count
        {
            get { return m_triggers.Count; }
        }

        public Trigger this[int index]
        {
            get { return m_triggers[index]; }
            set { m_triggers[index] = value; }
        }

        /// <summary>Whether the task fires more than once.</summary>
        public bool Recurrent
        {
            get { return m_triggers.Any(t => !(t is OneTimeTrigger)); }
        }

        /// <summary>
        /// The shortest time between two firings of the recurring triggers.
        /// </summary>
        public TimeSpan MinimumRecurrenceInterval
        {
            get
            {
                TimeSpan result = TimeSpan.MaxValue;
                foreach (Trigger trigger in m_triggers)
                {
                    TimeSpan interval = trigger.RecurrenceInterval;
                    if (interval < result)
                    {
                        result = interval;
                    }
                }
                return result;
            }
        }

        #endregion

        #region Methods

        public void Add(Trigger trigger)
        {
            m_triggers.Add(trigger);
        }

        /// <summary>
        /// The next time the task fires; false when it will not fire again.
        /// </summary>
        public abstract bool GetNextRunTime(out DateTime dateTime);

        public static void SerializeToFile(Dictionary<TaskId, TaskSchedule> schedules, string path)
        {
            using (Stream stream = File.Open(path, FileMode.Create))
            {
                new BinaryFormatter().Serialize(stream, schedules);
            }
        }

        public static Dictionary<TaskId, TaskSchedule> DeserializeFromFile(string path)
        {
            using (Stream stream = File.Open(path, FileMode.Open))
            {
                return (Dictionary<TaskId, TaskSchedule>)new BinaryFormatter().Deserialize(stream);
            }
        }

        #endregion
    }

    /// <summary>
    /// One rule of a schedule; FireTime is the first firing, and its time of day is the time of
    /// every later firing.
    /// </summary>
    [Serializable]
    public abstract class Trigger
    {
        protected Trigger(DateTime fireTime)
        {
            FireTime = fireTime;
        }

        public DateTime FireTime { get; set; }

        /// <summary>The shortest time between two firings; MaxValue when it fires once.</summary>
        internal abstract TimeSpan RecurrenceInterval { get; }
    }

    [Serializable]
    public class OneTimeTrigger : Trigger
    {
        public OneTimeTrigger(DateTime fireTime)
            : base(fireTime)
        {
        }

        internal override TimeSpan RecurrenceInterval
        {
            get { return TimeSpan.MaxValue; }
        }
    }

    /// <summary>Fires every DaysInterval days.</summary>
    [Serializable]
    public class DailyTrigger : Trigger
    {
        public DailyTrigger(DateTime fireTime, short daysInterval)
            : base(fireTime)
        {
            DaysInterval = daysInterval;
        }

        public short DaysInterval { get; set; }

        internal override TimeSpan RecurrenceInterval
        {
            get { return TimeSpan.FromDays(DaysInterval); }
        }
    }

    /// <summary>Fires on the given days of every WeeklyInterval-th week.</summary>
    [Serializable]
    public class WeeklyTrigger : Trigger
    {
        public WeeklyTrigger(DateTime fireTime, DaysOfTheWeek weekDays, short weeklyInterval)
            : base(fireTime)
        {
            WeekDays = weekDays;
            WeeklyInterval = weeklyInterval;
        }

        public DaysOfTheWeek WeekDays { get; set; }

        public short WeeklyInterval { get; set; }

        internal override TimeSpan RecurrenceInterval
        {
            get { return TimeSpan.FromDays(IsSingleFlag((int)WeekDays) ? 7 * WeeklyInterval : 1); }
        }

        internal static bool IsSingleFlag(int flags)
        {
            return 0 == (flags & (flags - 1));
        }
    }

    /// <summary>Fires on the given days of the given months.</summary>
    [Serializable]
    public class MonthlyTrigger : Trigger
    {
        public MonthlyTrigger(DateTime fireTime, int[] days, MonthsOfTheYear months)
            : base(fireTime)
        {
            Days = days;
            Months = months;
        }

        public int[] Days { get; set; }

        public MonthsOfTheYear Months { get; set; }

        internal override TimeSpan RecurrenceInterval
        {
            get { return TimeSpan.FromDays(Days.Length > 1 ? 1 : 28); }
        }
    }

    /// <summary>Fires on the given days of the given weeks of the given months.</summary>
    [Serializable]
    public class MonthlyDayOfTheWeekTrigger : Trigger
    {
        public MonthlyDayOfTheWeekTrigger(DateTime fireTime, WhichWeek whichWeeks, DaysOfTheWeek weekDays, MonthsOfTheYear months)
            : base(fireTime)
        {
            WhichWeeks = whichWeeks;
            WeekDays = weekDays;
            Months = months;
        }

        public WhichWeek WhichWeeks { get; set; }

        public DaysOfTheWeek WeekDays { get; set; }

        public MonthsOfTheYear Months { get; set; }

        internal override TimeSpan RecurrenceInterval
        {
            get
            {
                if (!WeeklyTrigger.IsSingleFlag((int)WeekDays))
                {
                    return TimeSpan.FromDays(1);
                }
                return TimeSpan.FromDays(WeeklyTrigger.IsSingleFlag((int)WhichWeeks) ? 28 : 7);
            }
        }
    }

    /// <summary>Days of the week, named as System.DayOfWeek names them.</summary>
    [Flags]
    [Serializable]
    public enum DaysOfTheWeek
    {
        Sunday = 0x1,
        Monday = 0x2,
        Tuesday = 0x4,
        Wednesday = 0x8,
        Thursday = 0x10,
        Friday = 0x20,
        Saturday = 0x40,
        AllDays = 0x7F
    }

    /// <summary>Weeks of a month: days 1-7, 8-14, ... and the last seven days.</summary>
    [Flags]
    [Serializable]
    public enum WhichWeek
    {
        First = 0x1,
        Second = 0x2,
        Third = 0x4,
        Fourth = 0x8,
        Fifth = 0x10,
        Last = 0x20,
        AllWeeks = 0x3F
    }

    /// <summary>Months, named by their English names.</summary>
    [Flags]
    [Serializable]
    public enum MonthsOfTheYear
    {
        January = 0x1,
        February = 0x2,
        March = 0x4,
        April = 0x8,
        May = 0x10,
        June = 0x20,
        July = 0x40,
        August = 0x80,
        September = 0x100,
        October = 0x200,
        November = 0x400,
        December = 0x800,
        AllMonths = 0xFFF
    }
}
