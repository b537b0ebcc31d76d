/*
 * Runs the task processor as a single WCF service object that accepts concurrent calls, with
 * per-task event subscriptions and console-facing views on top of the base processor. The
 * constructor creates the event observer and then calls RestoreTasks. The status list queries
 * reduce task statuses to their ids. Notifications go first to subscribers registered here, then
 * to the base class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Obvilix.Common;
using Obvilix.Common.Loadins;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Server.Common;

namespace Obvilix.Server.TaskProcessor
{
    /// <summary>
    /// One instance with ConcurrencyMode.Multiple means every caller shares this object in
    /// parallel, so any state touched by these methods must tolerate concurrent access.
    /// </summary>
    [ServiceBehavior(UseSynchronizationContext = false, InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class TaskProcessorServer : TaskProcessorBase, ITaskProcessorServiceContract, ILockableContract<TaskId>
    {
        TaskEventObserver<ITaskEventSubscriber>                         m_taskEventManager;

        public TaskProcessorServer(ICoreServer coreServer, LoadinManagerServer loadinManager)
            :base(coreServer, loadinManager)
        {
            // The observer is assigned before RestoreTasks runs, so any notification reaching
            // NotifyClientsOfTaskStatus during that call finds it set.
            m_taskEventManager           = new AdvancedTaskEventObserver<ITaskEventSubscriber>(m_tracer);
            RestoreTasks();
        }

        public override TaskStatus GetTaskStatus(TaskId tid)
        {
            TaskStatus taskStatus = base.GetTaskStatus(tid);
            // remove extra stuff for console.
            if (taskStatus != null && OperationContext.Current != null)
            {
                taskStatus = new ConsoleTaskStatus(taskStatus, this);
                // Workstations is cleared on the wrapper, not on the status returned by the base
                // class.
                taskStatus.Workstations = null;
            }

            return taskStatus;
        }

        public WcfActionBehaviourCollection GetProductActionBehaviours()
        {
            return ProductActionBehaviours.ToWcfCollection();
        }

        public bool SetProductActionBehaviours(WcfActionBehaviourCollection behaviourCollection)
        {
            ProductActionBehaviours = new ProductActionBehaviourCollection(behaviourCollection);
            // The wake-up parallel limit from config is applied after replacement and before
            // ToFile, so the saved collection includes it.
            ProductActionBehaviours.UpdateWolParallelWorkstations(ServerConfig.Instance.TaskProcessor.MaxSimultWakeupTaskThreads);
            ProductActionBehaviours.ToFile();
            return true;
        }

        public override void SubscribeToTaskEvents(TaskId taskId, ETaskEventType eventType, ITaskEventSubscriber subscriber)
        {
            m_taskEventManager.AddSubscription(taskId, eventType, subscriber);
        }

        public override void UnsubscribeFromTaskEvents(TaskId taskId, ITaskEventSubscriber subscriber)
        {
            m_taskEventManager.RemoveSubscription(taskId, subscriber);
        }

        public List<TaskId> GetTaskStatusList()
        {
            // Each status becomes its Id, and no statuses gives an empty list.
            List<TaskId> list = new List<TaskId>(GetTaskStatus().Select(taskStatus => taskStatus.Id));
            return list;
        }

        public List<TaskId> GetTaskStatusListByWorkstation(WorkstationId workstation)
        {
            List<TaskId> list = new List<TaskId>(GetTaskStatus(workstation).Select(taskStatus => taskStatus.Id));
            return list;
        }

        public List<TaskId> GetTaskStatusListByActionId(ActionId action)
        {
            List<TaskId> list = new List<TaskId>(GetTaskStatus(action).Select(taskStatus => taskStatus.Id));
            return list;
        }


        internal override void NotifyClientsOfTaskStatus(Task task, ETaskEventType eEventType, TaskStatus includedStatus)
        {
            // Subscribers registered here are notified before the base class handling runs.
            m_taskEventManager.NotifySubscribers(task.Id, eEventType, includedStatus);

            base.NotifyClientsOfTaskStatus(task, eEventType, includedStatus);
        }
    }
}
