using System;
using System.Collections.Generic;
using System.Linq;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// An action to run on workstations: what to do (Configuration), where (Workstations), when
    /// (Tense, Schedule), how (Behaviour) and for whom (Owner), with the times of its run.
    /// </summary>
    [Serializable]
    public class Task
    {
        #region Fields

        private TaskId m_id;
        private TaskActionParams m_configuration;
        private TaskWorkstations m_workstations;
        private DateTime m_creationTime;
        private bool m_cancelled;

        #endregion

        #region Construction

        public Task(TaskActionParams configuration, TaskWorkstations workstations, ETaskTense tense)
        {
            m_id = new TaskId();
            m_configuration = configuration;
            m_workstations = workstations;
            m_creationTime = DateTime.Now;
            Tense = tense;
            Behaviour = new ActionBehaviour();
        }

        #endregion

        #region Properties

        public TaskId Id
        {
            get { return m_id; }
        }

        /// <summary>The task's name, kept in its configuration.</summary>
        public string Name
        {
            get { return m_configuration.TaskName; }
        }

        public ETaskTense Tense { get; set; }

        public TaskActionParams Configuration
        {
            get { return m_configuration; }
        }

        public TaskWorkstations Workstations
        {
            get { return m_workstations; }
        }

        public TaskSchedule Schedule { get; set; }

        /// <summary>Whether the task has a schedule with at least one trigger.</summary>
        public bool IsScheduled
        {
            get { return null != Schedule && Schedule.Count > 0; }
        }

        public User Owner { get; set; }

        public ActionBehaviour Behaviour { get; set; }

        public EDisplayOptions DisplayOptions { get; set; }

        public DateTime CreationTime
        {
            get { return m_creationTime; }
        }

        /// <summary>When the task started running; zero ticks until then.</summary>
        public DateTime TaskProcessStartTime { get; set; }

        /// <summary>When the task finished (for a recurring task: when it last fired).</summary>
        public DateTime TaskProcessFinishTime { get; set; }

        /// <summary>When the task's processing began on the server.</summary>
        public DateTime TaskActivationTime { get; set; }

        /// <summary>When the schedule fired this run.</summary>
        public DateTime TaskTriggerTime { get; set; }

        public bool TaskCancelled
        {
            get { return m_cancelled; }
        }

        /// <summary>A snapshot of the task for the console.</summary>
        public TaskStatus Status
        {
            get { return new TaskStatus(this); }
        }

        #endregion

        #region Methods

        public void CancelTask()
        {
            m_cancelled = true;
        }

        /// <summary>
        /// A new task (with its own id) that runs the same action on the same workstations, all
        /// of them pending again; a recurring schedule fires such a copy each time.
        /// </summary>
        public Task Clone()
        {
            TaskWorkstations workstations = new TaskWorkstations(
                m_workstations.All.Select(w => new WorkstationInfo(w.WorkstationId, w.WorkstationDisplayName)));
            workstations.GroupId = m_workstations.GroupId;

            Task clone = new Task(m_configuration.Clone(), workstations, Tense);
            clone.Schedule = Schedule;
            clone.Owner = Owner;
            clone.Behaviour = new ActionBehaviour(Behaviour);
            clone.DisplayOptions = DisplayOptions;
            clone.TaskProcessStartTime = TaskProcessStartTime;
            clone.TaskProcessFinishTime = TaskProcessFinishTime;
            clone.TaskTriggerTime = TaskTriggerTime;
            return clone;
        }

        public void addWorkstations(List<WorkstationInfo> workstations)
        {
            m_workstations.addWorkstations(workstations);
        }

        public void RemoveWorkstation(List<WorkstationInfo> workstations)
        {
            m_workstations.removeWorkstations(workstations.Select(w => w.Id));
        }

        #endregion
    }
}
