using System.Collections.Generic;
using System.ServiceModel;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;

namespace Obvilix.Common.Services
{
    /// <summary>
    /// The Core Server's task processor service (endpoint TaskProcessor.svc). Tasks and their
    /// parameters and results are classes of the load-ins, so every operation travels with the
    /// NetDataContractSerializer. Task events come back through the callback to the subscribed
    /// consoles.
    /// </summary>
    [ServiceContract(Name = "TaskProcessorContract", Namespace = "Obvilix.Services.TaskProcessor", CallbackContract = typeof(ITaskProcessorServiceCallbackContract))]
    public interface ITaskProcessorServiceContract : ILockableContract<TaskId>
    {
        [OperationContract]
        [NetDataContractFormat]
        bool Enqueue(Task task);

        [OperationContract]
        [NetDataContractFormat]
        bool UpdateTask(LockId key, Task task);

        [OperationContract]
        [NetDataContractFormat]
        TaskStatus GetTaskStatus(TaskId tid);

        [OperationContract]
        [NetDataContractFormat]
        TaskWorkstations GetTaskWorkstationsStatus(TaskId tid);

        [OperationContract]
        [NetDataContractFormat]
        void CancelTask(TaskId tid);

        [OperationContract]
        [NetDataContractFormat]
        void DeleteTask(TaskId tid);

        [OperationContract]
        [NetDataContractFormat]
        bool RenameTask(TaskId tid, string newTaskName);

        [OperationContract]
        [NetDataContractFormat]
        string GetUniqueTaskName(string suggestedName);

        [OperationContract]
        [NetDataContractFormat]
        List<TaskStatus> GetTasksAssociatedWithGroup(GroupId groupId);

        [OperationContract]
        [NetDataContractFormat]
        void AddWorkstationsToTask(TaskId taskId, List<WorkstationInfo> newWksInfoList);

        [OperationContract]
        [NetDataContractFormat]
        void RemoveWorkstationsFromTask(TaskId taskId, List<WorkstationInfo> removeWksInfoList);

        [OperationContract]
        [NetDataContractFormat]
        WcfActionBehaviourCollection GetProductActionBehaviours();

        [OperationContract]
        [NetDataContractFormat]
        bool SetProductActionBehaviours(WcfActionBehaviourCollection behaviourCollection);

        [OperationContract]
        [NetDataContractFormat]
        bool SetActionBehaviour(ActionId action, ActionBehaviour behaviour);

        /// <summary>
        /// Subscribes the caller's callback to the events of the task (of every task for a null
        /// id) that share a flag with eventType.
        /// </summary>
        [OperationContract]
        [NetDataContractFormat]
        void SubscribeToTaskEvents(TaskId taskId, ETaskEventType eventType);

        /// <summary>
        /// Ends the caller's subscriptions to the task (all of them for a null id).
        /// </summary>
        [OperationContract]
        [NetDataContractFormat]
        void UnsubscribeFromTaskEvents(TaskId taskId);

        [OperationContract]
        [NetDataContractFormat]
        List<TaskId> GetTaskStatusList();

        [OperationContract]
        [NetDataContractFormat]
        List<TaskId> GetTaskStatusListByWorkstation(WorkstationId workstation);

        [OperationContract]
        [NetDataContractFormat]
        List<TaskId> GetTaskStatusListByActionId(ActionId action);

        /// <summary>Scheduled, active and past tasks, in that order.</summary>
        [OperationContract]
        [NetDataContractFormat]
        List<TaskId> GetCurrentTasks();

        [OperationContract]
        [NetDataContractFormat]
        Task GetTask(TaskId taskId);
    }
}
