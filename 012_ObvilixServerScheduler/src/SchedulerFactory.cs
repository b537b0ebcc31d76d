using System;
using Obvilix.Console.SDK;

namespace Obvilix.Server.Scheduler
{
    /// <summary>
    /// Makes the events and actions to hand to Scheduler.ScheduleEvent.
    /// </summary>
    public class SchedulerFactory
    {
        /// <summary>
        /// An event of the calendar for a task, firing by the trigger; not scheduled yet.
        /// </summary>
        public EventDefinition CreateEvent(string name, Calendar calendar, ScheduledTriggerInfo triggerInfo, string productId, TaskId taskId)
        {
            return new EventDefinition(name, calendar, triggerInfo, productId, taskId);
        }

        /// <summary>
        /// An action of the event, to add with EventDefinition.AddAction. With NoRelativeTime, the
        /// only kind there is, the action fires at its event's time and relativeTime and
        /// parameters play no part.
        /// </summary>
        public ActionDefinition CreateAction(string name, EventDefinition ownerEvent, TimeSpan relativeTime, string parameters, RelativeTimeType relativeTimeType)
        {
            return new ActionDefinition(name, ownerEvent);
        }
    }
}
