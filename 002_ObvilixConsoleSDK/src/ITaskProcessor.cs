using System;
using System.Collections.Generic;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// The task processor as load-ins and the console use it: the server's engine in the Core
    /// Server, its WCF helper in the console.
    /// </summary>
    public interface ITaskProcessor
    {
        TaskFactory Factory { get; }

        void EnqueueTask(Task task);

        TaskStatus GetTaskStatus(TaskId tid);

        IEnumerable<TaskStatus> GetTaskStatus();

        TaskWorkstations GetTaskWorkstationsStatus(TaskId tid);

        void CancelTask(TaskId tid);

        void DeleteTask(TaskId tid);

        /// <summary>
        /// Events of the task (all tasks for a null id) whose type shares a flag with eventType
        /// are passed to the subscriber.
        /// </summary>
        void SubscribeToTaskEvents(TaskId taskId, ETaskEventType eventType, ITaskEventSubscriber subscriber);

        void UnsubscribeFromTaskEvents(TaskId taskId, ITaskEventSubscriber subscriber);
    }

    /// <summary>
    /// Receives task events; taskEventType holds the flags that the subscription asked for.
    /// </summary>
    public interface ITaskEventSubscriber
    {
        void OnTaskEvent(TaskId taskId, Task task, ETaskEventType taskEventType);
    }
}
