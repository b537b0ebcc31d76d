using System;
using System.Collections.Generic;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Creates tasks and their parts. The task processor's factory decides the owner, the
    /// behaviour, the schedule type and the workstations' names.
    /// </summary>
    public abstract class TaskFactory
    {
        /// <summary>
        /// Gives the current user's name; the owner of a new task when the factory has no better
        /// source.
        /// </summary>
        public delegate string GetCurrentUserDelegate();

        protected GetCurrentUserDelegate m_getCurrentUserDelegate = null;

        public abstract TaskSchedule CreateTaskSchedule();

        public abstract TaskWorkstations CreateTaskWorkstations(IEnumerable<WorkstationId> workstations);

        public virtual Task CreateTask(TaskActionParams configuration, TaskWorkstations workstations, ETaskTense tense)
        {
            return new Task(configuration, workstations, tense);
        }

        public abstract Task CreateTask(TaskActionParams configuration, TaskWorkstations workstations, ETaskTense tense, ActionBehaviour taskActionBehaviour);
    }
}
