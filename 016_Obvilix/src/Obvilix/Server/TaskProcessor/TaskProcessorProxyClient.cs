using System;
using System.Collections.Generic;
using System.ServiceModel;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;
using System.Threading;

namespace Obvilix.Server.TaskProcessor
{
    /// <summary>
    /// Every method in this class catches exceptions raised by the service call
    /// and passes them to HandleError.
    /// 
    /// If the called method has a return value, a default value is returned in this case. Otherwise, it simply returns.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Reentrant, UseSynchronizationContext = false)]
    public class TaskProcessorProxyClient : WcfDuplexClient<ITaskProcessorServiceContract>, ITaskProcessorServiceCallbackContract, ILockableCallback
    {
        private static readonly Tracing g_Tracer = new Tracing("CoreServiceClient", "TaskProcessorProxy");

        private ITaskProcessorServiceContract TaskProcessorServer
        {
            get { return Contract; }
        }

        private TaskEventObserver<ITaskEventSubscriber> m_TaskEventManager;

        protected TaskProcessorProxyClient(WcfObjectFactory wcfServiceFactory)
            : base(wcfServiceFactory, "TaskProcessor.svc", g_Tracer)
        {
            m_TaskEventManager = new AdvancedTaskEventObserver<ITaskEventSubscriber>(g_Tracer);
        }

        #region callback methods

        ///<summary>
        ///ITaskProcessorServiceCallbackContract method
        ///</summary>
        /// <exclude/>
        public void OnTaskStatusUpdate(TaskId tid, ETaskEventType eEventType)
        {
            Tracer.Trace("===> Entering TaskProcessorClient::OnTaskStatusUpdate()");

            // The event is packed into a state value and handed to InvokeCallback so that
            // OnCallback does the work of notifying subscribers.
            PostCallbackDelegateState state = new PostCallbackDelegateState(tid, eEventType);

            InvokeCallback(state);

            Tracer.Trace("<=== Leaving TaskProcessorClient::OnTaskStatusUpdate()");
        }

        ///<summary>
        ///ITaskProcessorServiceCallbackContract method
        ///</summary>
        /// <exclude/>
        public void OnTaskStatusUpdateIncl(TaskId tid, ETaskEventType eEventType, TaskStatus taskStatus)
        {
            Tracer.Trace("===> Entering TaskProcessorClient::OnTaskStatusUpdateIncl()");

            PostCallbackDelegateState state = new PostCallbackDelegateState(tid, eEventType, taskStatus);

            InvokeCallback(state);

            Tracer.Trace("<=== Leaving TaskProcessorClient::OnTaskStatusUpdateIncl()");
        }

        /// <summary>
        /// Carries one callback's arguments through the untyped state object of InvokeCallback;
        /// Status stays null for OnTaskStatusUpdate events.
        /// </summary>
        internal struct PostCallbackDelegateState
        {
            public TaskId Tid;
            public ETaskEventType EventType;
            public TaskStatus Status;

            public PostCallbackDelegateState(TaskId ti, ETaskEventType eTET)
            {
                Tid = ti;
                EventType = eTET;
                Status = null;
            }

            public PostCallbackDelegateState(TaskId ti, ETaskEventType eTET, TaskStatus status)
            {
                Tid = ti;
                EventType = eTET;
                Status = status;
            }
        }

        /// <summary>
        /// Runs for both callback forms, but only the task id and event type reach subscribers; any
        /// TaskStatus sent with OnTaskStatusUpdateIncl is dropped here.
        /// </summary>
        protected override void OnCallback(Object state)
        {
            // This unboxing cast throws unless the state came from OnTaskStatusUpdate or
            // OnTaskStatusUpdateIncl.
            PostCallbackDelegateState parms = (PostCallbackDelegateState)state;
            m_TaskEventManager.NotifySubscribers(parms.Tid, parms.EventType);
        }

        /// <summary>Implemented to keep the callback connection alive.</summary>
        /// <exclude/>
        public bool KeepAlive()
        {
            return true;
        }

        #endregion

        /// <summary>
        /// After the connection is re-established, the single server subscription is renewed only
        /// if local subscribers still exist, so they keep receiving events.
        /// </summary>
        protected override void ResetSubscriptions()
        {
            // Only the total count is checked because the server subscription always covers every
            // task and event type.
            if (m_TaskEventManager.CurrentSubscriptionCount > 0)
            {
                SubscribeToProxy();
            }
        }

        /// <summary>
        /// Notifies local subscribers directly, without a round trip to the service, so derived
        /// clients can raise events for changes they make themselves.
        /// </summary>
        protected void SendTaskEvent(TaskId tid, ETaskEventType type)
        {
            Tracer.Trace(String.Format("Sending {0} for task {1}", type, tid));
            m_TaskEventManager.NotifySubscribers(tid, type);
        }

        #region non-locking methods

        /// <summary>Submits the task for processing.  Call is ignored if an error occurs.</summary>
        public virtual bool Enqueue(Task task)
        {
            try
            {
                // If the call fails, false is returned, which the caller cannot tell apart from
                // the service rejecting the task.
                return TaskProcessorServer.Enqueue(task);
            }
            catch (Exception e)
            {
                HandleError(e);
                return false;
            }
        }

        /// <summary>A task updates itself so they don't have to call unlock and enqueue.</summary>
        public virtual bool UpdateTask(LockId key, Task task)
        {
            try
            {
                // This goes through Contract directly, which is the same object
                // TaskProcessorServer returns.
                return Contract.UpdateTask(key, task);
            }
            catch (Exception e)
            {
                HandleError(e);
                return false;
            }
        }

        /// <summary>Gets the status for the specified task.  Returns null if the specified task is not in the system.</summary>
        public virtual TaskStatus GetTaskStatus(TaskId tid)
        {
            try
            {
                return TaskProcessorServer.GetTaskStatus(tid);
            }
            catch (Exception e)
            {
                HandleError(e);
                return null;
            }
        }

        /// <summary>Gets the status of the specified task on all its workstations.  Returns null if the specified task is not in the system.</summary>
        public virtual TaskWorkstations GetTaskWorkstationsStatus(TaskId tid)
        {
            try
            {
                return TaskProcessorServer.GetTaskWorkstationsStatus(tid);
            }
            catch (Exception e)
            {
                HandleError(e);
                return null;
            }
        }

        /// <summary>Cancels the specified task.</summary>
        public virtual void CancelTask(TaskId tid)
        {
            try
            {
                TaskProcessorServer.CancelTask(tid);
            }
            catch (Exception e)
            {
                HandleError(e);
            }
        }

        /// <summary>Deletes the specified task.</summary>
        public virtual void DeleteTask(TaskId tid)
        {
            try
            {
                TaskProcessorServer.DeleteTask(tid);
            }
            catch (Exception e)
            {
                HandleError(e);
            }
        }

        /// <summary>Renames the specified task.</summary>
        public virtual bool RenameTask(TaskId tid, String newName)
        {
            try
            {
                return TaskProcessorServer.RenameTask(tid, newName);
            }
            catch (Exception e)
            {
                HandleError(e);
                return false;
            }
        }

        /// <summary>Use this method to guarantee unique task name.</summary>
        public virtual String GetUniqueTaskName(String suggestedName)
        {
            try
            {
                return TaskProcessorServer.GetUniqueTaskName(suggestedName);
            }
            catch (Exception e)
            {
                HandleError(e);
                // Callers receive null on failure, so the result must be checked before it is used
                // as a name.
                return null;
            }
        }

        /// <exclude/>
        public virtual List<TaskStatus> GetTasksAssociatedWithGroup(GroupId groupId)
        {
            try
            {
                return TaskProcessorServer.GetTasksAssociatedWithGroup(groupId);
            }
            catch (Exception e)
            {
                HandleError(e);
                // An empty list on failure looks the same as a group with no tasks.
                return new List<TaskStatus>();
            }
        }

        /// <summary>
        /// Wraps wcf interface functionality
        /// </summary>
        /// <exclude/>
        public virtual void AddWorkstationsToTask(TaskId taskId, List<WorkstationInfo> newWksInfoList)
        {
            try
            {
                TaskProcessorServer.AddWorkstationsToTask(taskId, newWksInfoList);
            }
            catch (Exception e)
            {
                HandleError(e);
            }
        }

        /// <summary>
        /// Wraps wcf interface functionality
        /// </summary>
        /// <exclude/>
        public virtual void RemoveWorkstationsFromTask(TaskId taskId, List<WorkstationInfo> removeWksInfoList)
        {
            try
            {
                TaskProcessorServer.RemoveWorkstationsFromTask(taskId, removeWksInfoList);
            }
            catch (Exception e)
            {
                HandleError(e);
            }
        }

        /// <summary>Wraps wcf interface functionality.</summary>
        /// <returns>A collection of the behaviours for all actions.</returns>
        public virtual ProductActionBehaviourCollection GetProductActionBehaviours()
        {
            try
            {
                // The service result is wrapped in the client-side collection type; on failure an
                // empty collection is returned instead.
                return new ProductActionBehaviourCollection(TaskProcessorServer.GetProductActionBehaviours());
            }
            catch (Exception e)
            {
                HandleError(e);
                return new ProductActionBehaviourCollection();
            }
        }

        /// <summary>Wraps wcf interface functionality.</summary>
        /// <param name="pab">The collection of product action behaviours to effect.</param>
        /// <returns>True if successful, else false.</returns>
        public virtual bool SetProductActionBehaviours(ProductActionBehaviourCollection pab)
        {
            try
            {
                // pab is dereferenced before the call, so a null argument throws
                // NullReferenceException; the catch turns that into a false return.
                return TaskProcessorServer.SetProductActionBehaviours(pab.ToWcfCollection());
            }
            catch (Exception e)
            {
                HandleError(e);
                return false;
            }
        }

        /// <summary>Simply issues the subscription command to the server</summary>
        /// <exclude/>
        public virtual void SubscribeToTaskEvents(TaskId taskId, ETaskEventType eventType, ITaskEventSubscriber subscriber)
        {
            // The first local subscriber opens the one server-wide subscription. Checking before
            // adding means the count is still 0 for that first subscriber.
            if (m_TaskEventManager.CurrentSubscriptionCount == 0)
            {
                SubscribeToProxy();
            }

            // Filtering by task and event type happens locally; the server always sends every
            // event.
            m_TaskEventManager.AddSubscription(taskId, eventType, subscriber);
        }

        /// <summary>Simply issues the unsubscription command to the server</summary>
        /// <exclude/>
        public virtual void UnsubscribeFromTaskEvents(TaskId taskId, ITaskEventSubscriber subscriber)
        {
            // Removing before the count check lets the last subscriber's removal close the server
            // subscription.
            m_TaskEventManager.RemoveSubscription(taskId, subscriber);

            // If the server subscription failed and HandleError swallowed the error, local
            // subscriptions can still exist without any events arriving.
            if (m_TaskEventManager.CurrentSubscriptionCount == 0)
            {
                UnsubscribeFromProxy();
            }
        }

        /// <summary>
        /// Gets list of all the tasks in the system (requested, in progress, completed, failed).
        /// </summary>
        /// <exclude/>
        protected List<TaskId> GetTaskStatusList()
        {
            try
            {
                return TaskProcessorServer.GetTaskStatusList();
            }
            catch (Exception e)
            {
                HandleError(e);
                return new List<TaskId>();
            }
        }

        /// <summary>
        /// Gets list of the tasks handling the specified workstation.
        /// </summary>
        /// <exclude/>
        protected List<TaskId> GetTaskStatusList(WorkstationId workstation)
        {
            try
            {
                return TaskProcessorServer.GetTaskStatusListByWorkstation(workstation);
            }
            catch (Exception e)
            {
                HandleError(e);
                return new List<TaskId>();
            }
        }

        /// <summary>
        /// Gets list of the tasks handling specified action.
        /// </summary>
        /// <exclude/>
        protected List<TaskId> GetTaskStatusList(ActionId action)
        {
            try
            {
                return TaskProcessorServer.GetTaskStatusListByActionId(action);
            }
            catch (Exception e)
            {
                HandleError(e);
                return new List<TaskId>();
            }
        }

        protected List<TaskId> GetCurrentTasks()
        {
            try
            {
                return TaskProcessorServer.GetCurrentTasks();
            }
            catch (Exception e)
            {
                HandleError(e);
                return new List<TaskId>();
            }
        }

        #endregion

        #region locking methods

        /// <summary>
        /// True lock on the task. Blocks until the lock is obtained.  Lock permits a task
        /// to be updated or changed while in progress.
        /// After called the RunningTask thread will wait for callers to unlock the task via Unlock or by calling PutTask.
        /// </summary>
        /// <exclude/>
        protected virtual LockId Lock(TaskId tid)
        {
            try
            {
                // A null LockId means the lock was not obtained. Pass it to neither Unlock nor
                // UpdateTask.
                return TaskProcessorServer.Lock(tid);
            }
            catch (Exception e)
            {
                HandleError(e);
                return null;
            }
        }

        /// <exclude/>
        protected virtual bool IsLocked(TaskId task)
        {
            try
            {
                return Contract.IsLocked(task);
            }
            catch (Exception e)
            {
                HandleError(e);
                // False here also covers a failed call, so it does not prove the task is unlocked.
                return false;
            }
        }

        /// <exclude/>
        protected virtual bool Unlock(LockId key, TaskId tid)
        {
            try
            {
                return TaskProcessorServer.Unlock(key, tid);
            }
            catch (Exception e)
            {
                HandleError(e);
                return false;
            }
        }

        /// <exclude/>
        protected virtual Task GetTask(TaskId taskId)
        {
            try
            {
                return TaskProcessorServer.GetTask(taskId);
            }
            catch (Exception e)
            {
                HandleError(e);
                return null;
            }
        }

        #endregion

        /// <summary>Wraps wcf interface functionality.</summary>
        /// <exclude/>
        protected virtual bool SetActionBehaviour(ActionId action, ActionBehaviour behaviour)
        {
            try
            {
                return TaskProcessorServer.SetActionBehaviour(action, behaviour);
            }
            catch (Exception e)
            {
                HandleError(e);
                return false;
            }
        }

        /// <summary>
        /// Subscribes to all task events
        /// </summary>
        /// <exclude/>
        private void SubscribeToProxy()
        {
            try
            {
                // A null task id together with ALLMASK asks for every event of every task; the
                // local observer then routes them to subscribers.
                TaskProcessorServer.SubscribeToTaskEvents(null, ETaskEventType.ALLMASK);
            }
            catch (Exception e)
            {
                HandleError(e);
            }
        }

        /// <summary>
        /// Unsubscribes from all task events
        /// </summary>
        private void UnsubscribeFromProxy()
        {
            try
            {
                // A null task id drops the whole server subscription at once.
                TaskProcessorServer.UnsubscribeFromTaskEvents(null);
            }
            catch (Exception e)
            {
                HandleError(e);
            }
        }
    }
}
