using System;

namespace Obvilix.Server.Scheduler
{
    /// <summary>
    /// One firing of an action: the action and the time of the event it fired for.
    /// </summary>
    public class SchedulerEventArgs : EventArgs
    {
        public SchedulerEventArgs(ActionDefinition actionDefinition, DateTime actionInstance)
        {
            ActionDefinition = actionDefinition;
            ActionInstance = actionInstance;
        }

        public ActionDefinition ActionDefinition { get; private set; }

        /// <summary>
        /// The run time of the event that this firing is for.
        /// </summary>
        public DateTime ActionInstance { get; private set; }
    }
}
