using System;
using System.Linq;
using Obvilix.Console.SDK.Groups;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// A snapshot of a task as the console shows it. Over WCF the workstation list is left out;
    /// WorkstationsSummary carries its counts.
    /// </summary>
    [Serializable]
    public class TaskStatus
    {
        #region Fields

        private TaskWorkstations m_workstations;

        #endregion

        #region Construction

        public TaskStatus(Task task)
        {
            Id = task.Id;
            Name = task.Name;
            Tense = task.Tense;
            Schedule = task.Schedule;
            Owner = task.Owner;
            TaskActionParams = task.Configuration;
            Behaviour = task.Behaviour;
            DisplayOptions = task.DisplayOptions;
            CreationTime = task.CreationTime;
            ProcessStartTime = task.TaskProcessStartTime;
            ProcessFinishTime = task.TaskProcessFinishTime;
            m_workstations = task.Workstations;
            WorkstationsSummary = new TaskWorkstationsSummary(task.Workstations);
        }

        public TaskStatus(TaskStatus src)
        {
            Id = src.Id;
            Name = src.Name;
            Tense = src.Tense;
            Schedule = src.Schedule;
            Owner = src.Owner;
            TaskActionParams = src.TaskActionParams;
            Behaviour = src.Behaviour;
            DisplayOptions = src.DisplayOptions;
            CreationTime = src.CreationTime;
            ProcessStartTime = src.ProcessStartTime;
            ProcessFinishTime = src.ProcessFinishTime;
            ProcessStatus = src.ProcessStatus;
            m_workstations = src.m_workstations;
            WorkstationsSummary = src.WorkstationsSummary;
        }

        #endregion

        #region Properties

        public TaskId Id { get; private set; }

        public string Name { get; private set; }

        public ETaskTense Tense { get; private set; }

        public TaskSchedule Schedule { get; private set; }

        public User Owner { get; private set; }

        public TaskActionParams TaskActionParams { get; private set; }

        public ActionBehaviour Behaviour { get; private set; }

        public EDisplayOptions DisplayOptions { get; private set; }

        public ETaskProcessStatus ProcessStatus { get; set; }

        public DateTime CreationTime { get; private set; }

        public DateTime ProcessStartTime { get; private set; }

        public DateTime ProcessFinishTime { get; private set; }

        /// <summary>When the task's active time runs out.</summary>
        public DateTime ExpiryTime
        {
            get { return ProcessStartTime + Behaviour.ActiveTime; }
        }

        public virtual TaskWorkstations Workstations
        {
            get { return m_workstations; }
            set { m_workstations = value; }
        }

        public TaskWorkstationsSummary WorkstationsSummary { get; private set; }

        #endregion
    }

    /// <summary>
    /// The counts of a task's workstations by state, taken with a status.
    /// </summary>
    [Serializable]
    public class TaskWorkstationsSummary
    {
        public TaskWorkstationsSummary(TaskWorkstations workstations)
        {
            GroupId = workstations.GroupId;
            TotalWorkstations = workstations.Count;
            PendingWorkstations = workstations.Pending.Length;
            ActiveWorkstations = workstations.Active.Length;
            SucceededWorkstations = workstations.Succeeded.Length;
            WorkstationTaskStatus[] failed = workstations.Failed;
            WorkstationTaskStatus[] cannotRun = workstations.CannotRun;
            FailedWorkstations = failed.Length;
            CannotRunWorkstations = cannotRun.Length;
            MostCommonFailureReason = failed.Concat(cannotRun)
                .Where(w => null != w.ActionResult)
                .GroupBy(w => w.ActionResult.ResultCode)
                .OrderByDescending(g => g.Count())
                .Select(g => g.First().ActionResult)
                .FirstOrDefault();
        }

        public GroupId GroupId { get; private set; }

        public int TotalWorkstations { get; private set; }

        public int PendingWorkstations { get; private set; }

        public int ActiveWorkstations { get; private set; }

        public int SucceededWorkstations { get; private set; }

        public int FailedWorkstations { get; private set; }

        public int CannotRunWorkstations { get; private set; }

        /// <summary>The result most of the failed workstations got, or null.</summary>
        public TaskActionResult MostCommonFailureReason { get; private set; }
    }
}
