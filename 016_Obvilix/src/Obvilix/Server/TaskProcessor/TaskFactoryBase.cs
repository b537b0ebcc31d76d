/*
 * Creates tasks, schedules and workstation lists for the task processor on top of the base task
 * factory. Data store access, action behaviour and task owner come from delegates that the host
 * injects through three setters. Task creation runs through three CreateTask overloads: the public
 * ones resolve the owner, and the internal one resolves the behaviour and builds the task. When a
 * needed delegate is unset, the factory traces the problem and returns an empty workstation list
 * or a null task instead of throwing.
 */
using System;
using System.Collections.Generic;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.Common;

namespace Obvilix.Server.TaskProcessor
{
    public class TaskFactoryBase : TaskFactory
    {
        public delegate DataStoreAccessHelper GetDataStoreAccessDelegate();
        public delegate ActionBehaviour GetActionBehaviourDelegate(ActionId action, ETaskTense tense);
        public delegate User ImprovedGetCurrentUserDelegate(ActionId action);

        /// <summary>
        /// These three delegates stay null until their setter is called, and each setter overwrites
        /// the previous value, including with null.
        /// </summary>
        private GetDataStoreAccessDelegate m_getDataStoreAccessDelegate = null;
        private GetActionBehaviourDelegate m_getActionBehaviourDelegate = null;
        private ImprovedGetCurrentUserDelegate m_improvedGetCurrentUserDelegate = null;

        private Tracing m_tracer = new Tracing("CoreServer", "TaskProcessor");


        public override TaskSchedule CreateTaskSchedule()
        {
            // The next run time is now, so the schedule reports a run time straight away.
            return new WindowsSchedulerTaskSchedule(DateTime.Now);
        }
        public override TaskWorkstations CreateTaskWorkstations(IEnumerable<WorkstationId> workstations)
        {
            if (null == m_getDataStoreAccessDelegate)
            {
                // Without a data store there are no names to look up, so no workstation can be
                // listed.
                m_tracer.Error("Error creating task worksktations, there is no datastore!  Returning empty workstation list.");
                
                return new TaskWorkstations(new List<WorkstationInfo>());
            }

            List<WorkstationInfo> infoList = new List<WorkstationInfo>();
            // The helper is created on each call and disposed when the block ends. All names are
            // fetched in one call rather than once per workstation.
            using (DataStoreAccessHelper helper = m_getDataStoreAccessDelegate())
            {
                Dictionary<WorkstationId, string> names = helper.GetAllWksNames();
                
                string name;
                foreach (WorkstationId id in workstations)
                {
                    // Workstations without a known name are traced and left out, so the result can
                    // be shorter than the input. For example, three ids with names for only two
                    // give a two-entry list, and the trace below reports 2.
                    if (names.TryGetValue(id, out name))
                    {
                        infoList.Add(new WorkstationInfo(id, name));
                    }
                    else
                    {
                        m_tracer.Trace("Could not find name for workstation " + id);
                    }
                }
            }
            m_tracer.Trace(string.Format("Generated workstation list for {0} workstations.", infoList.Count));

            return new TaskWorkstations(infoList);
        }

        /// <summary>
        /// Create a scheduled action task.
        /// </summary>
        /// <param name="configuration">The task configuration.  This class is action-specific.</param>
        /// <param name="workstations">The list of workstations for the task.</param>
        /// <param name="tense">Immediate or scheduled task?</param>
        /// <returns>A scheduled task.</returns>
        public override Task CreateTask(TaskActionParams configuration, TaskWorkstations workstations, ETaskTense tense)
        {
            return CreateTask(configuration, workstations, tense, null);
        }

        /// <summary>
        /// Create a scheduled action task.
        /// </summary>
        /// <param name="configuration">The task configuration.  This class is action-specific.</param>
        /// <param name="workstations">The list of workstations for the task.</param>
        /// <param name="tense">Immediate or scheduled task?</param>
        /// <param name="taskActionBehaviour">The task-specific action behaviour.  Null to use defaults.</param>
        /// <returns>A scheduled task.</returns>
        public override Task CreateTask(TaskActionParams configuration, TaskWorkstations workstations, ETaskTense tense, ActionBehaviour taskActionBehaviour)
        {
            // The owner is resolved from the action first; the internal overload looks up a
            // behaviour only when none is passed.
            User taskOwner = GetTaskOwner(configuration.ActionId);
            return CreateTask(configuration, workstations, tense, taskActionBehaviour, taskOwner);
        }

        /// <summary>
        /// INTERNAL method to create a action task.
        /// </summary>
        /// <param name="configuration">The task configuration.  This class is action-specific.</param>
        /// <param name="workstations">The list of workstations for the task.</param>
        /// <param name="tense">Immediate or scheduled task?</param>
        /// <param name="taskActionBehaviour">The task-specific action behaviour.  Null to use defaults.</param>
        /// <param name="taskOwner">This task's owner.</param>
        /// <returns></returns>
        internal Task CreateTask(TaskActionParams configuration, TaskWorkstations workstations, ETaskTense tense, ActionBehaviour taskActionBehaviour, User taskOwner)
        {
            Task retVal = null;

            if (null == taskActionBehaviour)
            {
                // The Assert only traces; the null check below still decides whether the lookup
                // happens.
                m_tracer.Assert(null != m_getActionBehaviourDelegate, "null != m_getActionBehaviourDelegate 1");

                if (null != m_getActionBehaviourDelegate)
                {
                    taskActionBehaviour = m_getActionBehaviourDelegate(configuration.ActionId, tense);
                }
            }

            // If no behaviour was passed or found, no task is built and the method returns null.
            if (null != taskActionBehaviour)
            {
                retVal = base.CreateTask(configuration, workstations, tense);

                m_tracer.Assert(null != taskOwner, "CreateTask");
                // Owner is assigned only when one was resolved.
                if (null != taskOwner)
                {
                    retVal.Owner = taskOwner;
                }

                retVal.Behaviour = taskActionBehaviour;
            }
            return retVal;
        }

        private User GetTaskOwner(ActionId action)
        {
            User taskOwner = null;

            // The per-action delegate takes precedence. Without it, the owner is built from the
            // user id string returned by the inherited current-user getter. The owner stays null
            // if that getter is also unset.
            if (null == m_improvedGetCurrentUserDelegate)
            {
                m_tracer.Assert(null != m_getCurrentUserDelegate, "m_getCurrentUserDelegate should not be null");

                if (null != m_getCurrentUserDelegate)
                {
                    string userId = m_getCurrentUserDelegate();
                    taskOwner = new User(userId);
                }
            }
            else
            {
                taskOwner = m_improvedGetCurrentUserDelegate(action);
            }

            return taskOwner;
        }

        public void SetImprovedGetCurrentUser(ImprovedGetCurrentUserDelegate improvedGetCurrentUser)
        {
            m_improvedGetCurrentUserDelegate = improvedGetCurrentUser;
        }

        public void SetTaskActionBehaviourGetter(GetActionBehaviourDelegate getActionBehaviourDelegate)
        {
            m_getActionBehaviourDelegate = getActionBehaviourDelegate;
        }

        public void SetDataStoreAccessCreator(GetDataStoreAccessDelegate getDataStoreAccessDelegate)
        {
            m_getDataStoreAccessDelegate = getDataStoreAccessDelegate;
        }
    }
}
