using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Obvilix.Console.Common;
using Obvilix.Console.SDK.Groups;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// The state of one workstation within a task and the result its action gave.
    /// </summary>
    [Serializable]
    public class WorkstationTaskStatus
    {
        #region Fields

        private TaskActionResult m_actionResult;

        #endregion

        #region Construction

        public WorkstationTaskStatus(WorkstationInfo workstation)
        {
            WorkstationId = workstation.Id;
            WorkstationDisplayName = workstation.DisplayName;
            WksState = EWksState.pending;
        }

        #endregion

        #region Properties

        public WorkstationId WorkstationId { get; private set; }

        public string WorkstationDisplayName { get; private set; }

        public EWksState WksState { get; set; }

        /// <summary>
        /// Setting a result also sets the state to Succeeded or Failed; callers that mean another
        /// state set it afterwards.
        /// </summary>
        public TaskActionResult ActionResult
        {
            get { return m_actionResult; }
            set
            {
                m_actionResult = value;
                if (null != value)
                {
                    WksState = value.Succeeded ? EWksState.Succeeded : EWksState.Failed;
                }
            }
        }

        /// <summary>
        /// Whether the workstation failed because the task was cancelled.
        /// </summary>
        internal bool Cancelled
        {
            get
            {
                return m_actionResult is TaskManagerActionResult
                    && m_actionResult.ResultCode == (int)ETaskManagerActionFailureCode.TASK_CANCELLED;
            }
        }

        #endregion
    }

    /// <summary>
    /// The workstations a task runs on, each with its state, and the group they came from when
    /// the task targets a group (the group is evaluated again when the task runs).
    /// </summary>
    [Serializable]
    public class TaskWorkstations : IEnumerable<KeyValuePair<WorkstationId, WorkstationTaskStatus>>
    {
        #region Fields

        private readonly List<WorkstationTaskStatus> m_workstations = new List<WorkstationTaskStatus>();

        #endregion

        #region Construction

        public TaskWorkstations(IEnumerable<WorkstationInfo> workstations)
        {
            addWorkstations(workstations);
        }

        #endregion

        #region Properties

        /// <summary>The group the task targets, or null.</summary>
        public GroupId GroupId { get; set; }

        public int Count
        {
            get { lock (m_workstations) { return m_workstations.Count; } }
        }

        public List<WorkstationId> WorkstationIds
        {
            get { return Snapshot().Select(w => w.WorkstationId).ToList(); }
        }

        public WorkstationTaskStatus this[WorkstationId workstation]
        {
            get
            {
                WorkstationTaskStatus status = Find(workstation);
                if (null == status)
                {
                    throw new KeyNotFoundException("The task has no workstation " + workstation);
                }
                return status;
            }
        }

        public WorkstationTaskStatus[] All
        {
            get { return Snapshot(); }
        }

        public WorkstationTaskStatus[] Pending
        {
            get { return InState(EWksState.pending); }
        }

        public WorkstationTaskStatus[] Active
        {
            get { return InState(EWksState.Executing, EWksState.Finishing); }
        }

        public WorkstationTaskStatus[] Succeeded
        {
            get { return InState(EWksState.Succeeded); }
        }

        public WorkstationTaskStatus[] Failed
        {
            get { return InState(EWksState.Failed, EWksState.warning); }
        }

        public WorkstationTaskStatus[] CannotRun
        {
            get { return InState(EWksState.preconditionFailed); }
        }

        #endregion

        #region Methods

        public bool ContainsWorkstation(WorkstationId workstation)
        {
            return null != Find(workstation);
        }

        public void UpdateStatus(WorkstationId workstation, EWksState state)
        {
            this[workstation].WksState = state;
        }

        /// <summary>
        /// Adds the workstations that the task does not hold yet, as pending.
        /// </summary>
        public void addWorkstations(IEnumerable<WorkstationInfo> workstations)
        {
            lock (m_workstations)
            {
                foreach (WorkstationInfo info in workstations)
                {
                    if (!m_workstations.Any(w => w.WorkstationId.Equals(info.Id)))
                    {
                        m_workstations.Add(new WorkstationTaskStatus(info));
                    }
                }
            }
        }

        public void removeWorkstations(IEnumerable<WorkstationId> workstations)
        {
            HashSet<WorkstationId> remove = new HashSet<WorkstationId>(workstations);
            lock (m_workstations)
            {
                m_workstations.RemoveAll(w => remove.Contains(w.WorkstationId));
            }
        }

        /// <summary>
        /// Counts the workstations: not attempted (pending), underway (running or reporting),
        /// succeeded, failed (failed, timed out or not run) and cancelled (not run because the
        /// task was cancelled).
        /// </summary>
        public void GetSummary(ref int total, ref int notAttempted, ref int underway, ref int success, ref int failed, ref int cancelled)
        {
            WorkstationTaskStatus[] all = Snapshot();
            total = all.Length;
            notAttempted = underway = success = failed = cancelled = 0;
            foreach (WorkstationTaskStatus status in all)
            {
                switch (status.WksState)
                {
                    case EWksState.pending:
                        notAttempted++;
                        break;
                    case EWksState.Executing:
                    case EWksState.Finishing:
                        underway++;
                        break;
                    case EWksState.Succeeded:
                        success++;
                        break;
                    default:
                        if (status.Cancelled)
                        {
                            cancelled++;
                        }
                        else
                        {
                            failed++;
                        }
                        break;
                }
            }
        }

        public IEnumerator<KeyValuePair<WorkstationId, WorkstationTaskStatus>> GetEnumerator()
        {
            return Snapshot().Select(w => new KeyValuePair<WorkstationId, WorkstationTaskStatus>(w.WorkstationId, w)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private WorkstationTaskStatus Find(WorkstationId workstation)
        {
            lock (m_workstations)
            {
                return m_workstations.FirstOrDefault(w => w.WorkstationId.Equals(workstation));
            }
        }

        private WorkstationTaskStatus[] Snapshot()
        {
            lock (m_workstations)
            {
                return m_workstations.ToArray();
            }
        }

        private WorkstationTaskStatus[] InState(params EWksState[] states)
        {
            return Snapshot().Where(w => states.Contains(w.WksState)).ToArray();
        }

        #endregion
    }
}
