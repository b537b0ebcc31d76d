using System;
using System.Threading;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Server.Scheduler;
using Xunit;

namespace Obvilix.Tests
{
    /// <summary>
    /// S4: the scheduler that fires scheduled tasks, keeping its events in the data folder.
    /// </summary>
    public class SchedulerTests
    {
        private static readonly Tracing m_Tracer = new Tracing("Tests", "Scheduler");

        /// <summary>
        /// Schedules an event with one action for the task, as the task processor does.
        /// </summary>
        private static EventDefinition Schedule(Scheduler scheduler, ScheduledTriggerInfo trigger, TaskId taskId)
        {
            SchedulerFactory l_Factory = scheduler.GetSchedulerFactory();
            EventDefinition l_Event = l_Factory.CreateEvent("Task " + taskId, scheduler.GetDefaultCalendar(), trigger, "{product}", taskId);
            l_Event.AddAction(l_Factory.CreateAction(l_Event.Name, l_Event, TimeSpan.Zero, string.Empty, RelativeTimeType.NoRelativeTime));
            int l_Conflicts = 0;
            scheduler.ScheduleEvent(l_Event, ref l_Conflicts);
            return l_Event;
        }

        /// <summary>
        /// Waits for the task's event to fire; the handler deletes the event where it can, as the
        /// task processor's does.
        /// </summary>
        private static SchedulerEventArgs WaitForFiring(Scheduler scheduler, TaskId taskId)
        {
            var l_Fired = new ManualResetEvent(false);
            SchedulerEventArgs l_Firing = null;
            scheduler.OnFireEvent += (productId, args) =>
            {
                if (args.ActionDefinition.TaskId.Equals(taskId))
                {
                    scheduler.DeleteThisEventIfPossible(args.ActionInstance, args.ActionDefinition.OwnerEvent);
                    l_Firing = args;
                    l_Fired.Set();
                }
                return true;
            };
            Assert.True(l_Fired.WaitOne(15000));
            return l_Firing;
        }

        [Fact]
        public void AOneTimeEventFiresAtItsTimeAndIsThenDeleted()
        {
            var l_TaskId = new TaskId();
            DateTime l_FireTime = DateTime.Now.AddSeconds(2);
            using (var l_Scheduler = new Scheduler(m_Tracer))
            {
                Schedule(l_Scheduler, new FixedTimeTriggerInfo(l_FireTime), l_TaskId);

                SchedulerEventArgs l_Firing = WaitForFiring(l_Scheduler, l_TaskId);
                Assert.True(DateTime.Now >= l_FireTime);
                Assert.Equal(l_FireTime, l_Firing.ActionInstance);
                Assert.Null(l_Scheduler.GetEventDefinition(l_TaskId));
            }
        }

        [Fact]
        public void ARecurringEventOutlivesARestartAndKeepsFiring()
        {
            var l_TaskId = new TaskId();
            DateTime l_Start = DateTime.Now.AddSeconds(2);
            using (var l_Scheduler = new Scheduler(m_Tracer))
            {
                Schedule(l_Scheduler, new DailyTriggerInfo(1, l_Start), l_TaskId);
            }

            using (var l_Scheduler = new Scheduler(m_Tracer))
            {
                Assert.Equal(l_Start, l_Scheduler.GetEventDefinition(l_TaskId).TriggerInfo.NextRunTime);

                WaitForFiring(l_Scheduler, l_TaskId);
                EventDefinition l_Event = l_Scheduler.GetEventDefinition(l_TaskId);
                Assert.Equal(l_Start.AddDays(1), l_Event.TriggerInfo.NextRunTime);
                l_Scheduler.RemoveEvent(l_Event, null);
            }
        }

        [Fact]
        public void AMonthlyEventOnTheLastFridayStartsOnTheLastFridayOfAChosenMonth()
        {
            var l_TaskId = new TaskId();
            DateTime l_Start = DateTime.Today.AddHours(1);
            using (var l_Scheduler = new Scheduler(m_Tracer))
            {
                EventDefinition l_Event = Schedule(l_Scheduler,
                    new MonthlyTriggerInfo(WhichWeek.Last, DaysOfTheWeek.Friday, MonthsOfTheYear.January | MonthsOfTheYear.July, l_Start), l_TaskId);
                l_Scheduler.RemoveEvent(l_Event, null);

                DateTime l_Run = l_Event.TriggerInfo.NextRunTime;
                Assert.True(l_Run > DateTime.Now);
                Assert.Contains(l_Run.Month, new[] { 1, 7 });
                Assert.Equal(DayOfWeek.Friday, l_Run.DayOfWeek);
                Assert.NotEqual(l_Run.Month, l_Run.AddDays(7).Month);
                Assert.Equal(l_Start.TimeOfDay, l_Run.TimeOfDay);
            }
        }

        [Fact]
        public void AFortnightlyEventSkipsTheWeekBetween()
        {
            // Starts on a Tuesday: the Monday of the start week lies before the start and the
            // next week is skipped, so the first run is on the Monday two weeks on.
            var l_TaskId = new TaskId();
            DateTime l_Tuesday = DateTime.Today.AddDays(1).AddHours(9);
            while (l_Tuesday.DayOfWeek != DayOfWeek.Tuesday)
            {
                l_Tuesday = l_Tuesday.AddDays(1);
            }
            using (var l_Scheduler = new Scheduler(m_Tracer))
            {
                EventDefinition l_Event = Schedule(l_Scheduler, new WeeklyTriggerInfo(DaysOfTheWeek.Monday, 2, l_Tuesday), l_TaskId);
                l_Scheduler.RemoveEvent(l_Event, null);

                Assert.Equal(l_Tuesday.AddDays(13), l_Event.TriggerInfo.NextRunTime);
            }
        }
    }
}
