/*
 * Buffers task events per task and delivers them in batches. Each notification ORs its flags into
 * a per-task entry and keeps the latest status. It then either flushes everything at once or
 * starts a one-shot timer that flushes after the configured delay. Flags in the skip mask bypass
 * the wait and send that task's pending events immediately. A flush hands each pending entry to
 * the AdvancedTaskEventObserver delivery, logs any exception instead of rethrowing it, and clears
 * the entry. The pending table, the timer and the last flush time are all used under one lock, and
 * subscribers are called while that lock is held.
 */
using System;
using System.Collections.Generic;

using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Server.TaskProcessor
{
    internal class DelayedTaskEventObserver<TSubscriber> : AdvancedTaskEventObserver<TSubscriber>
    {
        private object sync;
        private TimeSpan timeout;
        private DateTime lastNotifyTime;
        private System.Threading.Timer timer;
        private bool m_disable;
        private Dictionary<TaskId, NotifyObject> notifications;

        internal bool DisableDelay
        {
            get { return m_disable; }
            set { m_disable = value; }
        }

        private class NotifyObject
        {
            public TaskStatus Status { get; set; }
            public ETaskEventType EventType { get; set; }
            public void Clear()
            {
                EventType = ETaskEventType.None;
                Status = null;
            }
            public bool ShouldSend
            {
                get { return !(EventType == ETaskEventType.None); }
            }
        }

        private ETaskEventType SkipDelayEventMask { get; set; }

        public DelayedTaskEventObserver(TimeSpan delay, Tracing tracer)
            : this(delay, tracer, ETaskEventType.None)
        {
        }

        public DelayedTaskEventObserver(TimeSpan delay, Tracing tracer, ETaskEventType skipMask)
            : base(tracer)
        {
            sync = new object();
            // Starting at the minimum date means the first event after construction flushes
            // immediately, because no timer is pending yet and the elapsed time exceeds the delay.
            lastNotifyTime = new DateTime(DateTime.MinValue.Ticks);
            timeout = delay;
            notifications = new Dictionary<TaskId, NotifyObject>();
            m_disable = false;
            SkipDelayEventMask = skipMask;
        }

        /// <summary>
        /// faked fall-back call to default NotifySubscribers()
        /// </summary>
        public override void NotifySubscribers(TaskId tid, ETaskEventType eventFlags)
        {
            Notify(tid, eventFlags, null);
        }

        public override void NotifySubscribers(TaskId tid, ETaskEventType eventFlags, TaskStatus includedTaskStatus)
        {
            Notify(tid, eventFlags, includedTaskStatus);
        }

        private void Notify(TaskId task, ETaskEventType type, TaskStatus lastStatus)
        {
            lock (sync)
            {
                if (!notifications.ContainsKey(task))
                {
                    notifications.Add(task, new NotifyObject());
                }
                notifications[task].EventType |= type;
                // The status is overwritten, not merged. A later call without a status leaves null
                // here even if an earlier call supplied one.
                notifications[task].Status = lastStatus;
            }
            // A skipped type sends only this task's accumulated flags now. The entry is cleared
            // but stays in the table, and a later flush passes over it because ShouldSend is
            // false.
            if ((type & SkipDelayEventMask) != 0)
            {
                lock (sync)
                {
                    ProcessEventsForTask(task);
                }
                return;
            }
            lock (sync)
            {
                // Flush at once when delaying is disabled, when the delay is zero, or when no
                // timer is pending and more than one delay has passed since the last flush. For
                // example, with a 500 ms delay, an event 2 s after the last flush goes out now,
                // while one 100 ms after it waits for the timer.
                if (DisableDelay || (timeout.Ticks == 0) || (timer == null && DateTime.Now.Subtract(lastNotifyTime) > timeout))
                {
                    ProcessEvents();
                }
                else if (timer == null)
                {
                    // A period of -1 ms disables repeating, so the timer fires once. OnTimer then
                    // sets the field back to null so the next event can start a new timer.
                    timer = new System.Threading.Timer(new System.Threading.TimerCallback(OnTimer), null, timeout, new TimeSpan(0, 0, 0, 0, -1));
                }
            }
        }

        private void OnTimer(object none)
        {
            lock (sync)
            {
                timer.Dispose();
                ProcessEvents();
                timer = null;
            }
        }

        private void ProcessEvents()
        {
            lock (sync)
            {
                lastNotifyTime = DateTime.Now;
                foreach (KeyValuePair<TaskId, NotifyObject> pair in notifications)
                {
                    ProcessEventsForTask(pair.Key);
                }
                notifications.Clear();
            }
        }

        private void ProcessEventsForTask(TaskId task)
        {
            if (notifications.ContainsKey(task))
            {
                NotifyObject obj = notifications[task];
                if (obj.ShouldSend)
                {
                    try
                    {
                        base.NotifySubscribers(task, obj.EventType, obj.Status);
                    }
                    catch (Exception e)
                    {
                        m_tracer.Error("Unhandled exception while processing delayed task events", e);
                    }
                    finally
                    {
                        // Clearing in finally means a delivery that threw is not sent again by a
                        // later flush.
                        obj.Clear();
                    }
                }
            }
        }
    }
}
