using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;

namespace Obvilix.Common.ServiceInfrastructure
{
    /// <summary>
    /// Part of the service binding (WcfObjectFactory.CreateBinding). Under Mono a service that
    /// calls a two-way callback operation (ILockableCallback.KeepAlive) from its own thread waits
    /// for the reply by receiving on the session channel, in competition with the dispatcher,
    /// which then takes the reply as a request (and the callback a client's next request). Under
    /// Mono this element therefore reads each service session channel itself and hands replies
    /// (messages that relate to a request) to Receive, which the callback uses, and everything
    /// else to TryReceive, which the dispatcher uses. It also sends the messages of all the
    /// sessions of one service one at a time: Mono's TCP channels of one listener share one
    /// binary encoder, on which each session sets its own dictionary session while it writes a
    /// message, so messages written at once by two sessions took each other's dictionary strings
    /// and the other end could not read them ("XmlDictionaryString ID n not defined"): a reply or
    /// callback lost. A client's session channel is read the same way, all messages going to
    /// TryReceive and Receive, so that the end of the session (the server stopped) aborts the
    /// channel: Mono's channel only answers "no message" then, its duplex client asks again at
    /// once, and the calls made on it waited out their time-out instead of failing at once.
    /// Elsewhere it adds nothing.
    /// </summary>
    internal class CallbackReplyBindingElement : BindingElement
    {
        #region Fields

        private static readonly bool s_isMono = null != Type.GetType("Mono.Runtime");

        /// <summary>
        /// The longest time-out Mono's TCP channel can take: it hands a receive time-out to its
        /// socket as an int of milliseconds (TimeSpan.MaxValue became negative on x86-64 and the
        /// socket refused it, so every session ended as it opened).
        /// </summary>
        internal static readonly TimeSpan Longest = TimeSpan.FromMilliseconds(Int32.MaxValue);

        #endregion

        #region Properties

        /// <summary>
        /// The binding's time-outs, kept for the listener: Mono's binding context does not carry
        /// them, and its dispatcher closes a session that sends nothing for the listener's receive
        /// time-out (by default ten minutes: an idle console lost its sessions).
        /// </summary>
        public IDefaultCommunicationTimeouts Timeouts { get; set; }

        #endregion

        #region BindingElement

        public override BindingElement Clone()
        {
            return new CallbackReplyBindingElement { Timeouts = Timeouts };
        }

        public override T GetProperty<T>(BindingContext context)
        {
            return context.GetInnerProperty<T>();
        }

        public override bool CanBuildChannelFactory<TChannel>(BindingContext context)
        {
            return context.CanBuildInnerChannelFactory<TChannel>();
        }

        public override IChannelFactory<TChannel> BuildChannelFactory<TChannel>(BindingContext context)
        {
            IChannelFactory<TChannel> inner = context.BuildInnerChannelFactory<TChannel>();
            if (s_isMono && typeof(TChannel) == typeof(IDuplexSessionChannel))
            {
                return (IChannelFactory<TChannel>)(object)new Factory((IChannelFactory<IDuplexSessionChannel>)inner);
            }
            return inner;
        }

        public override bool CanBuildChannelListener<TChannel>(BindingContext context)
        {
            return context.CanBuildInnerChannelListener<TChannel>();
        }

        public override IChannelListener<TChannel> BuildChannelListener<TChannel>(BindingContext context)
        {
            IChannelListener<TChannel> inner = context.BuildInnerChannelListener<TChannel>();
            if (s_isMono && typeof(TChannel) == typeof(IDuplexSessionChannel))
            {
                return (IChannelListener<TChannel>)(object)new Listener((IChannelListener<IDuplexSessionChannel>)inner, Timeouts);
            }
            return inner;
        }

        #endregion

        #region Listener

        /// <summary>
        /// Gives the dispatcher the binding's time-outs (Mono's ChannelListenerBase&lt;T&gt; answers its
        /// defaults whatever time-outs it is given).
        /// </summary>
        private class Listener : ChannelListenerBase<IDuplexSessionChannel>, IDefaultCommunicationTimeouts
        {
            private readonly IChannelListener<IDuplexSessionChannel> m_inner;
            private readonly IDefaultCommunicationTimeouts m_timeouts;
            private readonly object m_sends = new object();

            public Listener(IChannelListener<IDuplexSessionChannel> inner, IDefaultCommunicationTimeouts timeouts)
            {
                m_inner = inner;
                m_timeouts = timeouts;
            }

            TimeSpan IDefaultCommunicationTimeouts.CloseTimeout
            {
                get { return m_timeouts.CloseTimeout; }
            }

            TimeSpan IDefaultCommunicationTimeouts.OpenTimeout
            {
                get { return m_timeouts.OpenTimeout; }
            }

            TimeSpan IDefaultCommunicationTimeouts.ReceiveTimeout
            {
                get { return m_timeouts.ReceiveTimeout; }
            }

            TimeSpan IDefaultCommunicationTimeouts.SendTimeout
            {
                get { return m_timeouts.SendTimeout; }
            }

            public override Uri Uri
            {
                get { return m_inner.Uri; }
            }

            public override T GetProperty<T>()
            {
                return m_inner.GetProperty<T>();
            }

            private IDuplexSessionChannel Wrap(IDuplexSessionChannel channel)
            {
                return null == channel ? null : new Channel(this, channel, m_sends, true);
            }

            protected override IDuplexSessionChannel OnAcceptChannel(TimeSpan timeout)
            {
                return Wrap(m_inner.AcceptChannel(timeout));
            }

            protected override IAsyncResult OnBeginAcceptChannel(TimeSpan timeout, AsyncCallback callback, object state)
            {
                return m_inner.BeginAcceptChannel(timeout, callback, state);
            }

            protected override IDuplexSessionChannel OnEndAcceptChannel(IAsyncResult result)
            {
                return Wrap(m_inner.EndAcceptChannel(result));
            }

            protected override bool OnWaitForChannel(TimeSpan timeout)
            {
                return m_inner.WaitForChannel(timeout);
            }

            protected override IAsyncResult OnBeginWaitForChannel(TimeSpan timeout, AsyncCallback callback, object state)
            {
                return m_inner.BeginWaitForChannel(timeout, callback, state);
            }

            protected override bool OnEndWaitForChannel(IAsyncResult result)
            {
                return m_inner.EndWaitForChannel(result);
            }

            protected override void OnOpen(TimeSpan timeout)
            {
                m_inner.Open(timeout);
            }

            protected override IAsyncResult OnBeginOpen(TimeSpan timeout, AsyncCallback callback, object state)
            {
                return m_inner.BeginOpen(timeout, callback, state);
            }

            protected override void OnEndOpen(IAsyncResult result)
            {
                m_inner.EndOpen(result);
            }

            protected override void OnClose(TimeSpan timeout)
            {
                m_inner.Close(timeout);
            }

            protected override IAsyncResult OnBeginClose(TimeSpan timeout, AsyncCallback callback, object state)
            {
                return m_inner.BeginClose(timeout, callback, state);
            }

            protected override void OnEndClose(IAsyncResult result)
            {
                m_inner.EndClose(result);
            }

            protected override void OnAbort()
            {
                m_inner.Abort();
            }
        }

        #endregion

        #region Factory

        private class Factory : ChannelFactoryBase<IDuplexSessionChannel>
        {
            private readonly IChannelFactory<IDuplexSessionChannel> m_inner;
            private readonly object m_sends = new object();

            public Factory(IChannelFactory<IDuplexSessionChannel> inner)
            {
                m_inner = inner;
            }

            public override T GetProperty<T>()
            {
                return m_inner.GetProperty<T>();
            }

            protected override IDuplexSessionChannel OnCreateChannel(EndpointAddress address, Uri via)
            {
                return new Channel(this, m_inner.CreateChannel(address, via), m_sends, false);
            }

            protected override void OnOpen(TimeSpan timeout)
            {
                m_inner.Open(timeout);
            }

            protected override IAsyncResult OnBeginOpen(TimeSpan timeout, AsyncCallback callback, object state)
            {
                return m_inner.BeginOpen(timeout, callback, state);
            }

            protected override void OnEndOpen(IAsyncResult result)
            {
                m_inner.EndOpen(result);
            }

            protected override void OnClose(TimeSpan timeout)
            {
                base.OnClose(timeout);
                m_inner.Close(timeout);
            }

            protected override void OnAbort()
            {
                base.OnAbort();
                m_inner.Abort();
            }
        }

        #endregion

        #region Channel

        private class Channel : ChannelBase, IDuplexSessionChannel
        {
            private readonly IDuplexSessionChannel m_inner;
            private readonly Queue<Message> m_requests = new Queue<Message>();
            private readonly Queue<Message> m_replies = new Queue<Message>();
            private readonly Func<TimeSpan, Message> m_receive;
            private readonly TryReceiveHandler m_tryReceive;
            private readonly Func<TimeSpan, bool> m_waitForMessage;
            private readonly Action<TimeSpan> m_open;
            private readonly Action<Message, TimeSpan> m_send;
            private readonly object m_sends;
            private readonly bool m_sortReplies;
            private bool m_ended;

            private delegate bool TryReceiveHandler(TimeSpan timeout, out Message message);

            public Channel(ChannelManagerBase manager, IDuplexSessionChannel inner, object sends, bool sortReplies)
                : base(manager)
            {
                m_inner = inner;
                m_sends = sends;
                m_sortReplies = sortReplies;
                m_send = Send;
                m_receive = Receive;
                m_tryReceive = TryReceive;
                m_waitForMessage = WaitForMessage;
                m_open = OnOpen;
            }

            public IDuplexSession Session
            {
                get { return m_inner.Session; }
            }

            public EndpointAddress LocalAddress
            {
                get { return m_inner.LocalAddress; }
            }

            public EndpointAddress RemoteAddress
            {
                get { return m_inner.RemoteAddress; }
            }

            public Uri Via
            {
                get { return m_inner.Via; }
            }

            public override T GetProperty<T>()
            {
                return m_inner.GetProperty<T>() ?? base.GetProperty<T>();
            }

            #region Reading

            /// <summary>
            /// Reads the session until it ends, sorting the messages into the two queues.
            /// </summary>
            private void Pump()
            {
                try
                {
                    while (true)
                    {
                        Message message;
                        if (!m_inner.TryReceive(Longest, out message) || null == message)
                        {
                            break;
                        }
                        lock (m_requests)
                        {
                            (m_sortReplies && null != message.Headers.RelatesTo ? m_replies : m_requests).Enqueue(message);
                            Monitor.PulseAll(m_requests);
                        }
                    }
                }
                catch (Exception)
                {
                    // The connection is gone; ending the session below says so.
                }
                lock (m_requests)
                {
                    m_ended = true;
                    Monitor.PulseAll(m_requests);
                }
                try
                {
                    Abort();
                }
                catch (Exception)
                {
                    // Mono's channel may fail to end a session whose socket is already shut; the
                    // session is over either way, and this thread must not end the process.
                }
            }

            /// <summary>
            /// Waits for a message of the queue; false when the time is up or the session ended.
            /// </summary>
            private bool Take(Queue<Message> queue, TimeSpan timeout, out Message message)
            {
                DateTime end = timeout == TimeSpan.MaxValue ? DateTime.MaxValue : DateTime.UtcNow + timeout;
                lock (m_requests)
                {
                    while (0 == queue.Count && !m_ended)
                    {
                        TimeSpan left = end == DateTime.MaxValue ? TimeSpan.FromMinutes(1) : end - DateTime.UtcNow;
                        if (left <= TimeSpan.Zero)
                        {
                            message = null;
                            return false;
                        }
                        Monitor.Wait(m_requests, left < TimeSpan.FromMinutes(1) ? left : TimeSpan.FromMinutes(1));
                    }
                    message = 0 == queue.Count ? null : queue.Dequeue();
                    return null != message;
                }
            }

            #endregion

            #region Requests (dispatcher)

            public bool TryReceive(TimeSpan timeout, out Message message)
            {
                if (!Take(m_requests, timeout, out message) && m_ended && !m_sortReplies)
                {
                    throw new CommunicationObjectAbortedException("The session has ended.");
                }
                return null != message;
            }

            public IAsyncResult BeginTryReceive(TimeSpan timeout, AsyncCallback callback, object state)
            {
                Message unused;
                return m_tryReceive.BeginInvoke(timeout, out unused, callback, state);
            }

            public bool EndTryReceive(IAsyncResult result, out Message message)
            {
                return m_tryReceive.EndInvoke(out message, result);
            }

            public bool WaitForMessage(TimeSpan timeout)
            {
                DateTime end = DateTime.UtcNow + timeout;
                lock (m_requests)
                {
                    while (0 == m_requests.Count && !m_ended && DateTime.UtcNow < end)
                    {
                        Monitor.Wait(m_requests, end - DateTime.UtcNow);
                    }
                    return 0 != m_requests.Count;
                }
            }

            public IAsyncResult BeginWaitForMessage(TimeSpan timeout, AsyncCallback callback, object state)
            {
                return m_waitForMessage.BeginInvoke(timeout, callback, state);
            }

            public bool EndWaitForMessage(IAsyncResult result)
            {
                return m_waitForMessage.EndInvoke(result);
            }

            #endregion

            #region Replies (callbacks)

            public Message Receive()
            {
                return Receive(DefaultReceiveTimeout);
            }

            public Message Receive(TimeSpan timeout)
            {
                Message message;
                if (!Take(m_sortReplies ? m_replies : m_requests, timeout, out message))
                {
                    if (m_ended)
                    {
                        throw new CommunicationObjectAbortedException("The session of the callback channel has ended.");
                    }
                    throw new TimeoutException("No reply to the callback arrived in time.");
                }
                return message;
            }

            public IAsyncResult BeginReceive(AsyncCallback callback, object state)
            {
                return BeginReceive(DefaultReceiveTimeout, callback, state);
            }

            public IAsyncResult BeginReceive(TimeSpan timeout, AsyncCallback callback, object state)
            {
                return m_receive.BeginInvoke(timeout, callback, state);
            }

            public Message EndReceive(IAsyncResult result)
            {
                return m_receive.EndInvoke(result);
            }

            #endregion

            #region Sending

            public void Send(Message message)
            {
                Send(message, DefaultSendTimeout);
            }

            public void Send(Message message, TimeSpan timeout)
            {
                if (m_ended)
                {
                    throw new CommunicationObjectAbortedException("The session has ended.");
                }
                lock (m_sends)
                {
                    m_inner.Send(message, timeout);
                }
            }

            public IAsyncResult BeginSend(Message message, AsyncCallback callback, object state)
            {
                return BeginSend(message, DefaultSendTimeout, callback, state);
            }

            public IAsyncResult BeginSend(Message message, TimeSpan timeout, AsyncCallback callback, object state)
            {
                return m_send.BeginInvoke(message, timeout, callback, state);
            }

            public void EndSend(IAsyncResult result)
            {
                m_send.EndInvoke(result);
            }

            #endregion

            #region Life cycle

            protected override void OnOpen(TimeSpan timeout)
            {
                m_inner.Open(timeout);
                Thread pump = new Thread(Pump);
                pump.IsBackground = true;
                pump.Start();
            }

            protected override IAsyncResult OnBeginOpen(TimeSpan timeout, AsyncCallback callback, object state)
            {
                return m_open.BeginInvoke(timeout, callback, state);
            }

            protected override void OnEndOpen(IAsyncResult result)
            {
                m_open.EndInvoke(result);
            }

            protected override void OnClose(TimeSpan timeout)
            {
                m_inner.Close(timeout);
            }

            protected override IAsyncResult OnBeginClose(TimeSpan timeout, AsyncCallback callback, object state)
            {
                return m_inner.BeginClose(timeout, callback, state);
            }

            protected override void OnEndClose(IAsyncResult result)
            {
                m_inner.EndClose(result);
            }

            protected override void OnAbort()
            {
                m_inner.Abort();
            }

            #endregion
        }

        #endregion
    }
}
