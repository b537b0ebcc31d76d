/*
 * Keeps a list of subscriptions, each made of a subscriber, an optional task id and an event mask,
 * and delivers task events to the entries whose task and mask match. The incoming flags are ANDed
 * with each entry's mask, and that subscriber is called only when the result is non-empty. The
 * generic argument chooses between two subscriber interfaces. One receives the event with a null
 * status. The other receives either a plain update or one that includes a status, and its
 * subscription is removed once its channel fails. AdvancedTaskEventObserver wraps delivery so that
 * subscriptions added or removed during a notification are queued and applied afterward, and
 * notifications that arrive during delivery are ignored.
 */
using System;
using System.ServiceModel;

using Obvilix.Console.Common;
using Obvilix.Common.Services;
using System.Collections.Generic;
using Obvilix.Console.SDK;

namespace Obvilix.Server.TaskProcessor
{
    internal partial class TaskEventObserver<TSubscriber>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public TaskEventObserver(Tracing ownersTracer)
        {
            m_tracer = ownersTracer;
            // NotifySubscribers dispatches by comparing TSubscriber with exactly these two types.
            // Any other type argument would match neither branch and deliver nothing.
            m_tracer.Assert(typeof(TSubscriber).Equals(typeof(ITaskEventSubscriber)) || typeof(TSubscriber).Equals(typeof(ITaskProcessorServiceCallbackContract)), "TaskEventObserver");
        }

        /// <summary>
        /// Returns current subscription count
        /// </summary>
        public int CurrentSubscriptionCount
        {
            get { return m_subscriptions.Count; }
        }

        /// <summary>
        /// Add a subscriber of of specific type
        /// </summary>
        /// <param name="tid"></param>
        /// <param name="eventMask"></param>
        /// <param name="subscriber"></param>
        public virtual void AddSubscription(TaskId tid, ETaskEventType eventMask, TSubscriber subscriber)
        {
            // The trace identifies the subscriber only by its hash code. It prints <null> for a
            // subscription that covers every task.
            m_tracer.Trace(String.Format("In AddSubscription() >>> Module:{0}, subscriber:{1} subscribed to taskId:{2} with mask: {3}", m_tracer.ModuleTag, subscriber.GetHashCode(), null != tid ? tid.ToString() : "<null>", eventMask.ToString()));
            lock (m_listSyncObj)
            {
                // An entry counts as a duplicate only when subscriber, task id and mask all match
                // exactly. For example, adding State and then State|ListChanged for the same task
                // keeps two entries, and a later State event calls that subscriber twice.
                if (!IsAlreadySubscribed(subscriber, tid, eventMask))
                {
                    m_subscriptions.Add(new SubscriberInfo(subscriber, tid, eventMask));
                }
            }
        }

        /// <summary>
        /// Notify subscribers of a taskId
        /// </summary>
        /// <param name="tid"></param>
        /// <param name="eventFlags"></param>
        public virtual void NotifySubscribers(TaskId tid, ETaskEventType eventFlags)
        {
            NotifySubscribers(tid, eventFlags, null);
        }

        /// <summary>
        /// Notify subscribers with a specific TaskStatus included in callback
        /// </summary>
        public virtual void NotifySubscribers(TaskId tid, ETaskEventType eventFlags, TaskStatus includedTaskStatus)
        {
            // Faulted callback subscribers are collected here and removed only after the loops.
            // Removing from m_subscriptions inside its own foreach would invalidate the
            // enumerator.
            List<ITaskProcessorServiceCallbackContract> faultedSubscribers = null;
            m_tracer.Assert(typeof(TSubscriber).Equals(typeof(ITaskEventSubscriber)) || typeof(TSubscriber).Equals(typeof(ITaskProcessorServiceCallbackContract)));
            lock (m_listSyncObj)
            {
                ETaskEventType maskedEvents;
                // This branch does not catch exceptions thrown by OnTaskEvent. They leave the
                // loop, skip the remaining subscribers and reach the caller;
                // DelayedTaskEventObserver catches and logs them.
                if (typeof(TSubscriber).Equals(typeof(ITaskEventSubscriber)))
                {
                    // 新的回调函数
                    foreach (SubscriberInfo m in m_subscriptions)
                    {
                        maskedEvents = m.eventMask & eventFlags;
                        // A null stored taskId matches every task; a non-null one is compared with
                        // Equals, which a null tid never matches.
                        if (null == m.taskId || m.taskId.Equals(tid))                // 通知所有任务，或者指定任务TaskID上的相关通知
                        {
                            // For example, a mask of State with incoming flags of ListChanged
                            // gives None, so that subscriber is skipped.
                            if (maskedEvents != ETaskEventType.None)
                            {
                                m_tracer.Trace(String.Format("In NotifySubscribers(ITaskEventSubscriber) >>> Module:{0}, subscriber:{1} subscribed to taskId:{2} with event: {3}", m_tracer.ModuleTag, m.subscriber.GetHashCode(), null != tid ? tid.ToString() : "<null>", maskedEvents.ToString()));
                                ((ITaskEventSubscriber)m.subscriber).OnTaskEvent(tid, null, maskedEvents);
                            }
                        }
                    }
                }
                if (typeof(TSubscriber).Equals(typeof(ITaskProcessorServiceCallbackContract)))
                {
                    // 老的回调函数
                    m_tracer.Trace("in NotifySubscribers(), notifying this many ServiceCallbackContract subs: " + m_subscriptions.Count);
                    foreach (SubscriberInfo m in m_subscriptions)
                    {
                        maskedEvents = m.eventMask & eventFlags;
                        // Unlike the branch above, this one compares task ids with the TaskId ==
                        // operator rather than Equals.
                        if (null == m.taskId || tid == m.taskId)
                        {
                            if (maskedEvents != ETaskEventType.None)
                            {
                                // 只有当任务真正有相关事件时，才执行回调
                                try
                                {
                                    // Without a status, the plain update callback is used. With a
                                    // status, the Incl callback passes it on to the subscriber.
                                    if (includedTaskStatus == null)
                                    {
                                        m_tracer.Trace(String.Format("In NotifySubscribers(ITaskProcessorServiceCallbackContract)[1] >>> Module:{0}, subscriber:{1} subscribed to taskId:{2} with event: {3}", m_tracer.ModuleTag, m.subscriber.GetHashCode(), null != tid ? tid.ToString() : "<null>", maskedEvents.ToString()));
                                        ((ITaskProcessorServiceCallbackContract)m.subscriber).OnTaskStatusUpdate(tid, maskedEvents);
                                    }
                                    else
                                    {
                                        m_tracer.Trace(String.Format("In NotifySubscribers(ITaskProcessorServiceCallbackContract)[2] >>> Module:{0}, subscriber:{1} subscribed to taskId:{2} with event: {3}", m_tracer.ModuleTag, m.subscriber.GetHashCode(), null != tid ? tid.ToString() : "<null>", maskedEvents.ToString()));
                                        ((ITaskProcessorServiceCallbackContract)m.subscriber).OnTaskStatusUpdateIncl(tid, maskedEvents, includedTaskStatus);
                                    }
                                }
                                catch (CommunicationException)
                                {
                                    // subscriber has faulted and we can't communicate with it anymore
                                    if (faultedSubscribers == null)
                                    {
                                        // The list is created only on the first failure, so a
                                        // delivery with no failures allocates nothing.
                                        faultedSubscribers = new List<ITaskProcessorServiceCallbackContract>();
                                    }

                                    // A subscriber with several matching entries can be added here
                                    // more than once, and each addition leads to its own
                                    // RemoveSubscription call.
                                    faultedSubscribers.Add((ITaskProcessorServiceCallbackContract)m.subscriber);
                                }
                                catch (TimeoutException)
                                {
                                    // subscriber has faulted and we can't communicate with it anymore
                                    if (faultedSubscribers == null)
                                    {
                                        faultedSubscribers = new List<ITaskProcessorServiceCallbackContract>();
                                    }

                                    faultedSubscribers.Add((ITaskProcessorServiceCallbackContract)m.subscriber);
                                }
                                catch (ObjectDisposedException)
                                {
                                    // subscriber channel has been disposed and we can't communicate with it anymore
                                    if (faultedSubscribers == null)
                                    {
                                        faultedSubscribers = new List<ITaskProcessorServiceCallbackContract>();
                                    }

                                    faultedSubscribers.Add((ITaskProcessorServiceCallbackContract)m.subscriber);
                                }
                            }
                        }
                    }
                }
                if (faultedSubscribers != null)
                {
                    m_tracer.Trace("in NotifySubscribers(), removing this many faulted ServiceCallbackContract subs: " + faultedSubscribers.Count);
                    // remove all faulted that we found
                    foreach (ITaskProcessorServiceCallbackContract s in faultedSubscribers)
                    {
                        // RemoveSubscription is virtual. In AdvancedTaskEventObserver, which has
                        // its notifying flag set during this call, the removal is queued and
                        // applied after delivery finishes.
                        RemoveSubscription(null, (TSubscriber)s);
                    }
                }
            }
        }

        #region private members
        /// <summary>
        /// Protected so that derived observers can hold pending subscriptions in the same shape.
        /// The matching code treats a null taskId as covering every task.
        /// </summary>
        protected class SubscriberInfo
        {
            public TSubscriber subscriber;
            public TaskId taskId;
            public ETaskEventType eventMask;

            public SubscriberInfo(TSubscriber s, TaskId t, ETaskEventType e)
            {
                subscriber = s;
                taskId = t;
                eventMask = e;
            }
        }

        private List<SubscriberInfo> m_subscriptions = new List<SubscriberInfo>();
        protected Tracing m_tracer;
        /// <summary>
        /// Guards m_subscriptions in AddSubscription and NotifySubscribers. As a Monitor lock it is
        /// reentrant, so a subscriber that calls back into this observer on the same thread is not
        /// blocked.
        /// </summary>
        private object m_listSyncObj = new object();

        /// <summary>
        /// 这条订阅信息是否已经存在
        /// </summary>
        /// <param name="subscriber"></param>
        /// <param name="tid"></param>
        /// <param name="eventMask"></param>
        /// <returns></returns>
        private bool IsAlreadySubscribed(TSubscriber subscriber, TaskId tid, ETaskEventType eventMask)
        {
            bool result = false;
            m_tracer.Assert(!(null == subscriber));
            m_tracer.Assert(!(ETaskEventType.None == eventMask));
            foreach (SubscriberInfo s in m_subscriptions)
            {
                bool idsMatch = false;
                // Null ids match only each other, and a non-null stored id never matches a null
                // argument. This keeps an all-tasks entry and a per-task entry for the same
                // subscriber apart.
                if (null == s.taskId)
                {
                    idsMatch = (null == tid);
                }
                else if (null != tid)
                {
                    idsMatch = s.taskId.Equals(tid);
                }
                if (idsMatch && s.subscriber.Equals(subscriber) && s.eventMask.Equals(eventMask))
                {
                    result = true;
                    break;
                }
            }
            return result;
        }
        #endregion
    }

    /// <summary>
    /// 处理任务GBE事件的联动
    /// </summary>
    /// <typeparam name="TSubscriber"></typeparam>
    internal class AdvancedTaskEventObserver<TSubscriber> : TaskEventObserver<TSubscriber>
    {
        public AdvancedTaskEventObserver(Tracing tracer)
            : base(tracer)
        {
        }

        public override void AddSubscription(TaskId tid, ETaskEventType eventMask, TSubscriber subscriber)
        {
            // During a delivery, additions are queued instead of changing the list that the base
            // NotifySubscribers is enumerating. The queue is drained in the finally block of
            // NotifySubscribers.
            if (notifying)
            {
                m_toAdd.Add(new SubscriberInfo(subscriber, tid, eventMask));
                return;
            }
            base.AddSubscription(tid, eventMask, subscriber);
        }

        public override void RemoveSubscription(TaskId tid, TSubscriber subscriber)
        {
            // Removals are queued the same way. This also covers the faulted-subscriber cleanup
            // that the base delivery calls from inside itself.
            if (notifying)
            {
                m_toRemove.Add(new SubscriberToRemove(subscriber, tid));
                return;
            }
            base.RemoveSubscription(tid, subscriber);
        }

        /// <summary>
        /// 处理所有联动事件
        /// </summary>
        /// <param name="tid">任务ID</param>
        /// <param name="eventFlags">事件类型</param>
        /// <param name="includedTaskStatus"></param>
        public override void NotifySubscribers(TaskId tid, ETaskEventType eventFlags, TaskStatus includedTaskStatus)
        {
            lock (sync)
            {
                // An event that carries both the State and ListChanged flags is dropped entirely,
                // even for a subscriber that wants only one of them.
                if ((eventFlags & ETaskEventType.State) != 0  // 任务运行状态
                    && (eventFlags & ETaskEventType.ListChanged) != 0)   // 任务列表改变
                {
                    return;
                }
                // Other threads wait on the lock, so only a nested call on the same thread, made
                // from inside a subscriber callback, reaches this check. That nested event is
                // returned from here and never delivered.
                if (notifying)
                {
                    return;
                }
                // If the base call throws, queued changes are still applied and notifying is reset.
                notifying = true;
                try
                {
                    base.NotifySubscribers(tid, eventFlags, includedTaskStatus);
                }
                finally
                {
                    // Queued additions go through base.AddSubscription, so duplicates are still
                    // filtered. All queued additions are applied before any queued removals.
                    foreach (SubscriberInfo s in m_toAdd)
                    {
                        base.AddSubscription(s.taskId, s.eventMask, s.subscriber);
                    }
                    m_toAdd.Clear();
                    foreach (SubscriberToRemove s in m_toRemove)
                    {
                        base.RemoveSubscription(s.taskId, s.subscriber);
                    }
                    m_toRemove.Clear();
                    notifying = false;
                }
            }
        }

        #region private members
        private class SubscriberToRemove
        {
            public TSubscriber subscriber;
            public TaskId taskId;
            public SubscriberToRemove(TSubscriber s,TaskId t)
            {
	            subscriber = s;
                taskId = t;
            }
        }

        /// <summary>
        /// True only while the lock is held and the base delivery is running. The Add and Remove
        /// overrides read it to decide whether to queue.
        /// </summary>
        private bool notifying;
        private List<SubscriberToRemove> m_toRemove = new List<SubscriberToRemove>();
        private List<SubscriberInfo> m_toAdd = new List<SubscriberInfo>();
        /// <summary>
        /// Separate from the base class's list lock. It serializes whole deliveries, including the
        /// queued changes applied after each one.
        /// </summary>
        private object sync = new object();
        #endregion
    }
}
