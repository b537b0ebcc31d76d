using System;
using System.Globalization;
using System.Runtime.Serialization;
using Obvilix.Console.SDK;

namespace Obvilix.Server.Scheduler
{
    /// <summary>
    /// When a scheduled event runs: from its start time on, at the start's time of day, on the days
    /// the trigger kind allows. NextRunTime is the coming run, DateTime.MinValue when there is none.
    /// </summary>
    [DataContract(Namespace = "Obvilix.Server.Scheduler")]
    [KnownType(typeof(FixedTimeTriggerInfo))]
    [KnownType(typeof(DailyTriggerInfo))]
    [KnownType(typeof(WeeklyTriggerInfo))]
    [KnownType(typeof(MonthlyTriggerInfo))]
    public abstract class ScheduledTriggerInfo
    {
        /// <summary>
        /// How far ahead the next run is looked for: eight years hold every date there is,
        /// 29 February included.
        /// </summary>
        const int SearchDays = 366 * 8;

        [DataMember(Name = "StartTime")]
        private DateTime m_StartTime;

        [DataMember(Name = "NextRunTime")]
        private DateTime m_NextRunTime;

        protected ScheduledTriggerInfo(DateTime startTime)
        {
            m_StartTime = startTime;
        }

        public DateTime StartTime
        {
            get { return m_StartTime; }
        }

        public DateTime NextRunTime
        {
            get { return m_NextRunTime; }
            internal set { m_NextRunTime = value; }
        }

        /// <summary>
        /// The first run of a newly scheduled event: the first one from now on, runs before now
        /// being left out.
        /// </summary>
        internal virtual DateTime GetFirstRunTime(DateTime now)
        {
            return GetNextRunTime(now > m_StartTime ? now : m_StartTime.AddTicks(-1));
        }

        /// <summary>
        /// The first run after the given time, DateTime.MinValue when there is none.
        /// </summary>
        internal DateTime GetNextRunTime(DateTime after)
        {
            DateTime l_Day = (after > m_StartTime ? after : m_StartTime).Date;
            for (int i = 0; i <= SearchDays; i++, l_Day = l_Day.AddDays(1))
            {
                DateTime l_Run = l_Day + m_StartTime.TimeOfDay;
                if (l_Run > after && l_Run >= m_StartTime && RunsOn(l_Day))
                {
                    return l_Run;
                }
            }
            return DateTime.MinValue;
        }

        /// <summary>
        /// Whether the trigger runs on the day.
        /// </summary>
        protected abstract bool RunsOn(DateTime day);

        /// <summary>
        /// Whether the flags, a value of the flag enum type, hold its member of the given name.
        /// </summary>
        protected static bool Includes(int flags, Type flagType, string name)
        {
            return (flags & Convert.ToInt32(Enum.Parse(flagType, name))) != 0;
        }
    }

    /// <summary>
    /// Runs once, at the given time.
    /// </summary>
    [DataContract(Namespace = "Obvilix.Server.Scheduler")]
    public class FixedTimeTriggerInfo : ScheduledTriggerInfo
    {
        public FixedTimeTriggerInfo(DateTime fireTime) : base(fireTime)
        {
        }

        /// <summary>
        /// Its time, even when that has passed: a late one-time event runs at once.
        /// </summary>
        internal override DateTime GetFirstRunTime(DateTime now)
        {
            return StartTime;
        }

        protected override bool RunsOn(DateTime day)
        {
            return day == StartTime.Date;
        }
    }

    /// <summary>
    /// Runs every so many days.
    /// </summary>
    [DataContract(Namespace = "Obvilix.Server.Scheduler")]
    public class DailyTriggerInfo : ScheduledTriggerInfo
    {
        [DataMember(Name = "DaysInterval")]
        private int m_DaysInterval;

        public DailyTriggerInfo(int daysInterval, DateTime fireTime) : base(fireTime)
        {
            m_DaysInterval = Math.Max(1, daysInterval);
        }

        protected override bool RunsOn(DateTime day)
        {
            return (day - StartTime.Date).Days % m_DaysInterval == 0;
        }
    }

    /// <summary>
    /// Runs on the given days of every so many weeks, counted from the week of the start (weeks
    /// begin on Sunday).
    /// </summary>
    [DataContract(Namespace = "Obvilix.Server.Scheduler")]
    public class WeeklyTriggerInfo : ScheduledTriggerInfo
    {
        [DataMember(Name = "WeekDays")]
        private int m_WeekDays;

        [DataMember(Name = "WeeksInterval")]
        private int m_WeeksInterval;

        public WeeklyTriggerInfo(DaysOfTheWeek weekDays, int weeksInterval, DateTime fireTime) : base(fireTime)
        {
            m_WeekDays = Convert.ToInt32(weekDays);
            m_WeeksInterval = Math.Max(1, weeksInterval);
        }

        protected override bool RunsOn(DateTime day)
        {
            DateTime l_FirstWeek = StartTime.Date.AddDays(-(int)StartTime.DayOfWeek);
            return (day - l_FirstWeek).Days / 7 % m_WeeksInterval == 0 &&
                Includes(m_WeekDays, typeof(DaysOfTheWeek), day.DayOfWeek.ToString());
        }
    }

    /// <summary>
    /// Runs in the given months, either on one day of the month or on the given days of the week
    /// in the given weeks of the month (First to Fifth: days 1-7, 8-14, ...; Last: the last seven
    /// days).
    /// </summary>
    [DataContract(Namespace = "Obvilix.Server.Scheduler")]
    public class MonthlyTriggerInfo : ScheduledTriggerInfo
    {
        static readonly string[] m_WeekNames = { "First", "Second", "Third", "Fourth", "Fifth" };

        /// <summary>
        /// The day of the month; 0 when the trigger goes by days of the week.
        /// </summary>
        [DataMember(Name = "Day")]
        private int m_Day;

        [DataMember(Name = "WhichWeeks")]
        private int m_WhichWeeks;

        [DataMember(Name = "WeekDays")]
        private int m_WeekDays;

        [DataMember(Name = "Months")]
        private int m_Months;

        public MonthlyTriggerInfo(int day, MonthsOfTheYear months, DateTime fireTime) : base(fireTime)
        {
            m_Day = day;
            m_Months = Convert.ToInt32(months);
        }

        public MonthlyTriggerInfo(WhichWeek whichWeeks, DaysOfTheWeek weekDays, MonthsOfTheYear months, DateTime fireTime) : base(fireTime)
        {
            m_WhichWeeks = Convert.ToInt32(whichWeeks);
            m_WeekDays = Convert.ToInt32(weekDays);
            m_Months = Convert.ToInt32(months);
        }

        protected override bool RunsOn(DateTime day)
        {
            if (!Includes(m_Months, typeof(MonthsOfTheYear), CultureInfo.InvariantCulture.DateTimeFormat.GetMonthName(day.Month)))
            {
                return false;
            }
            if (m_Day > 0)
            {
                return day.Day == m_Day;
            }
            return Includes(m_WeekDays, typeof(DaysOfTheWeek), day.DayOfWeek.ToString()) &&
                (Includes(m_WhichWeeks, typeof(WhichWeek), m_WeekNames[(day.Day - 1) / 7]) ||
                 day.AddDays(7).Month != day.Month && Includes(m_WhichWeeks, typeof(WhichWeek), "Last"));
        }
    }
}
