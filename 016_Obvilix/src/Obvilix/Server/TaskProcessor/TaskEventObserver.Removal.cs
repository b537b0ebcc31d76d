using System;

using Obvilix.Console.SDK;

namespace Obvilix.Server.TaskProcessor
{
    internal partial class TaskEventObserver<TSubscriber>
    {
        /// <summary>
        /// Removes the subscriber's subscriptions to the task, or every subscription of the
        /// subscriber for a null task id, whatever their event masks.
        /// </summary>
        public virtual void RemoveSubscription(TaskId tid, TSubscriber subscriber)
        {
            m_tracer.Trace(String.Format("In RemoveSubscription() >>> Module:{0}, subscriber:{1} unsubscribed from taskId:{2}", m_tracer.ModuleTag, subscriber.GetHashCode(), null != tid ? tid.ToString() : "<null>"));
            lock (m_listSyncObj)
            {
                m_subscriptions.RemoveAll(s => s.subscriber.Equals(subscriber) && (null == tid || tid.Equals(s.taskId)));
            }
        }
    }
}
