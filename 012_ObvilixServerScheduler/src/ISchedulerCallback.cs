#region Using Directives
using System.ServiceModel;
#endregion

namespace Obvilix.Server.Scheduler
{
    /**
     * \class      ISchedulerCallback
     *
     * \brief	 Callback contract define for scheduler Notification
     *
     * \detail   Callback contract define for scheduler Notification
     *
     *
     *
     */
    [ServiceContract (Name = "CallbackContract", Namespace = "Obvilix.Server.Scheduler")]
    public interface ISchedulerCallback
    {
        /// <summary>
        /// One-way: the service does not wait for a reply, and the wire name OnTaskStatusUpdate,
        /// not Notify, must match what clients expect.
        /// </summary>
        [OperationContract(Name= "OnTaskStatusUpdate", IsOneWay = true)]
        void Notify(SchedulerEventArgs CallbackInfo);
    }
}
