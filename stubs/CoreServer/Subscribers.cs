// Stand-in Core Server (CoreServer.exe): part of the plain services that stand in for the Core
// Server's own, which are not in the first commit.

using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Obvilix.Console.Common;

namespace Obvilix.Server.CoreServer
{
    /// <summary>
    /// The callbacks of the sessions that subscribed to a service's events, one per session. The
    /// events go out in order on a worker thread; a session whose callback fails or whose channel
    /// closes is dropped.
    /// </summary>
    internal class Subscribers<T> where T : class
    {
        #region Fields

        private static readonly Tracing s_tracer = new Tracing("CoreServer", "Subscribers");

        private readonly Dictionary<string, KeyValuePair<T, object>> m_callbacks = new Dictionary<string, KeyValuePair<T, object>>();
        private readonly Queue<Action> m_events = new Queue<Action>();
        private bool m_sending;

        #endregion

        #region Methods

        /// <summary>
        /// Within a service operation: the calling session hears of the events from now on; the
        /// tag (e.g. the kinds of events it wants) replaces the one it gave before.
        /// </summary>
        public void Add(object tag = null)
        {
            OperationContext context = OperationContext.Current;
            string session = SessionOf(context);
            lock (m_callbacks)
            {
                bool known = m_callbacks.ContainsKey(session);
                m_callbacks[session] = new KeyValuePair<T, object>(context.GetCallbackChannel<T>(), tag);
                if (known)
                {
                    return;
                }
            }
            context.Channel.Closed += (sender, args) => Remove(session);
            context.Channel.Faulted += (sender, args) => Remove(session);
        }

        /// <summary>
        /// Within a service operation: the calling session hears of no more events.
        /// </summary>
        public void Remove()
        {
            Remove(SessionOf(OperationContext.Current));
        }

        /// <summary>
        /// Queues the event for every subscribed session whose tag the filter takes (all when
        /// there is no filter).
        /// </summary>
        public void Notify(Action<T> send, Func<object, bool> wants = null)
        {
            Post(() => Send(send, wants ?? (tag => true)));
        }

        /// <summary>
        /// Queues an action to run on the worker thread, in order with the events.
        /// </summary>
        public void Post(Action action)
        {
            lock (m_events)
            {
                m_events.Enqueue(action);
                if (!m_sending)
                {
                    m_sending = true;
                    ThreadPool.QueueUserWorkItem(SendEvents);
                }
            }
        }

        /// <summary>
        /// Within a service operation: queues the event for the caller only, in order with the
        /// other events (sent beside them, a callback and an event on one session took each
        /// other's replies under Mono).
        /// </summary>
        public void NotifyCaller(Action<T> send)
        {
            T callback = OperationContext.Current.GetCallbackChannel<T>();
            Post(() =>
            {
                try
                {
                    send(callback);
                }
                catch (Exception e)
                {
                    s_tracer.Warning("A callback to a console failed.", e);
                }
            });
        }

        private static string SessionOf(OperationContext context)
        {
            return context.SessionId ?? context.Channel.GetHashCode().ToString();
        }

        private void Remove(string session)
        {
            lock (m_callbacks)
            {
                m_callbacks.Remove(session);
            }
        }

        private void Send(Action<T> send, Func<object, bool> wants)
        {
            List<KeyValuePair<string, KeyValuePair<T, object>>> callbacks;
            lock (m_callbacks)
            {
                callbacks = m_callbacks.Where(callback => wants(callback.Value.Value)).ToList();
            }
            foreach (KeyValuePair<string, KeyValuePair<T, object>> callback in callbacks)
            {
                try
                {
                    send(callback.Value.Key);
                }
                catch (Exception e)
                {
                    s_tracer.Warning("Dropping a console whose callback failed.", e);
                    Remove(callback.Key);
                }
            }
        }

        private void SendEvents(object unused)
        {
            while (true)
            {
                Action next;
                lock (m_events)
                {
                    if (0 == m_events.Count)
                    {
                        m_sending = false;
                        return;
                    }
                    next = m_events.Dequeue();
                }
                try
                {
                    next();
                }
                catch (Exception e)
                {
                    s_tracer.Error("A handler of a server event failed.", e);
                }
            }
        }

        #endregion
    }
}
