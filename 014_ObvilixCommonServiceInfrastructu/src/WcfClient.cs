using System;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.ServiceModel;
using Tracing = Obvilix.Console.Common.Tracing;

namespace Obvilix.Common.ServiceInfrastructure
{
    /// <summary>
    /// Base of the console's proxies to one Core Server service. Contract opens the channel (with
    /// a channel factory of its own) on first use and again after the connection was lost; the
    /// proxy's methods catch every exception of a call and pass it to HandleError. The calls of
    /// one channel are made one at a time: Mono hands a channel's replies to its waiting calls in
    /// the order the calls were queued, without a lock, so calls of several threads at once (the
    /// UI's and the callbacks') took each other's replies or none and waited out their time-out,
    /// and two threads opening the same channel failed.
    /// </summary>
    public class WcfClient<I>
    {
        #region Fields

        private readonly object m_lock = new object();
        private readonly WcfObjectFactory m_factory;
        private readonly string m_objectName;
        private ChannelFactory<I> m_channelFactory;
        private I m_channel;
        private I m_calls;
        private bool m_hadChannel;

        #endregion

        #region Construction

        public WcfClient(WcfObjectFactory factory, string objectName, Tracing tracer)
        {
            m_factory = factory;
            m_objectName = objectName;
            Tracer = tracer;
        }

        #endregion

        #region Properties

        protected Tracing Tracer { get; private set; }

        /// <summary>
        /// The open channel to the service, made when there is none or the last one failed.
        /// </summary>
        protected I Contract
        {
            get
            {
                bool reopened = false;
                I channel;
                lock (m_lock)
                {
                    ICommunicationObject current = m_channel as ICommunicationObject;
                    if (null == current || current.State == CommunicationState.Faulted || current.State == CommunicationState.Closed)
                    {
                        DropChannel();
                        m_channelFactory = CreateObjectFactory(m_factory, m_objectName, CallbackContext);
                        if (null == m_channelFactory)
                        {
                            throw new ContractIsNullException();
                        }
                        m_channel = m_channelFactory.CreateChannel();
                        m_calls = (I)new OneCallAtATime(m_channel).GetTransparentProxy();
                        OnChannelCreated(m_channelFactory, m_channel);
                        reopened = m_hadChannel;
                        m_hadChannel = true;
                    }
                    channel = m_calls;
                }
                if (reopened)
                {
                    OnReconnected();
                }
                return channel;
            }
        }

        /// <summary>
        /// The object that takes the service's callbacks; none for a one-way client.
        /// </summary>
        internal virtual InstanceContext CallbackContext
        {
            get { return null; }
        }

        #endregion

        #region Methods

        protected virtual ChannelFactory<I> CreateObjectFactory(WcfObjectFactory factory, string objectName, InstanceContext context)
        {
            return factory.GetClientFactory<I>(objectName, context);
        }

        /// <summary>
        /// Logs a failed call. A lost connection (a communication error other than a fault the
        /// service sent, or a time-out) drops the channel, so that the next call opens a new one,
        /// and is reported to the factory.
        /// </summary>
        protected void HandleError(Exception error)
        {
            Tracer.Error("Call to " + m_objectName + " failed.", error);
            if ((error is CommunicationException && !(error is FaultException)) || error is TimeoutException)
            {
                lock (m_lock)
                {
                    DropChannel();
                }
                m_factory.OnClientError(error);
            }
        }

        /// <summary>
        /// Runs for each new channel, before it is used.
        /// </summary>
        internal virtual void OnChannelCreated(ChannelFactory<I> factory, I channel)
        {
        }

        /// <summary>
        /// Ends the service session at once by aborting the channel and its factory (under Mono a
        /// graceful close of these session channels waits out its whole time-out, 60 s); a later
        /// call opens new ones.
        /// </summary>
        protected internal void CloseChannel()
        {
            lock (m_lock)
            {
                DropChannel();
            }
        }

        /// <summary>
        /// Runs after a channel was opened again in place of a failed one.
        /// </summary>
        internal virtual void OnReconnected()
        {
        }

        private void DropChannel()
        {
            ICommunicationObject current = m_channel as ICommunicationObject;
            if (null != current)
            {
                current.Abort();
            }
            if (null != m_channelFactory)
            {
                m_channelFactory.Abort();
            }
            m_channel = default(I);
            m_calls = default(I);
            m_channelFactory = null;
        }

        #endregion

        #region OneCallAtATime

        /// <summary>
        /// Passes each call on to the channel once the channel's call before it has returned.
        /// </summary>
        private class OneCallAtATime : RealProxy
        {
            private readonly I m_channel;
            private readonly object m_gate = new object();

            public OneCallAtATime(I channel)
                : base(typeof(I))
            {
                m_channel = channel;
            }

            public override IMessage Invoke(IMessage message)
            {
                IMethodCallMessage call = (IMethodCallMessage)message;
                object[] arguments = call.Args;
                try
                {
                    object result;
                    lock (m_gate)
                    {
                        result = call.MethodBase.Invoke(m_channel, arguments);
                    }
                    return new ReturnMessage(result, arguments, arguments.Length, call.LogicalCallContext, call);
                }
                catch (TargetInvocationException e)
                {
                    return new ReturnMessage(e.InnerException, call);
                }
            }
        }

        #endregion
    }
}
