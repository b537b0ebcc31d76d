/*
 * Callback contract through which the task processor pushes task status changes to a client,
 * one-way. The Incl variant also carries the TaskStatus, while the plain variant sends only the
 * task id and event type.
 */
using Obvilix.Console.Common;
using System.ServiceModel;
using Obvilix.Console.SDK;

namespace Obvilix.Common.Services
{
    [ServiceContract( Name = "CallbackContract", Namespace = "Obvilix.Services.TaskProcessor" )]
    public interface ITaskProcessorServiceCallbackContract : ILockableCallback
    {
        [OperationContract(Name = "OnTaskStatusUpdate", IsOneWay = true)]
        [NetDataContractFormatAttribute]
        void OnTaskStatusUpdate( TaskId tid, ETaskEventType eEventType );

        [OperationContract(Name = "OnTaskStatusUpdateIncl", IsOneWay = true)]
        [NetDataContractFormatAttribute]
        void OnTaskStatusUpdateIncl( TaskId tid, ETaskEventType eEventType, TaskStatus taskStatus );
    }
}
