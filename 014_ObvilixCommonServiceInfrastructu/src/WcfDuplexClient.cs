using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Remoting;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
using Tracing = Obvilix.Console.Common.Tracing;

namespace Obvilix.Common.ServiceInfrastructure
{
    /// <summary>
    /// A WcfClient whose service calls back: the derived class implements the callback
    /// contract, and its callback methods hand their arguments to InvokeCallback. OnCallback then
    /// runs for each, one at a time and in arrival order, on a worker thread, so that the
    /// service's callback returns at once. When the channel had to be opened again,
    /// ResetSubscriptions renews what the lost session had subscribed.
    /// </summary>
    public class WcfDuplexClient<I> : WcfClient<I>
    {
        #region Fields

        private readonly Queue<object> m_callbacks = new Queue<object>();
        private bool m_callbackWorkerRunning;
        private InstanceContext m_context;

        #endregion

        #region Construction

        public WcfDuplexClient(WcfObjectFactory factory, string objectName, Tracing tracer)
            : base(factory, objectName, tracer)
        {
        }

        #endregion

        #region Properties

        internal override InstanceContext CallbackContext
        {
            get
            {
                if (null == m_context)
                {
                    m_context = new InstanceContext(this);
                }
                return m_context;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Queues one callback's state for OnCallback.
        /// </summary>
        protected void InvokeCallback(object state)
        {
            lock (m_callbacks)
            {
                m_callbacks.Enqueue(state);
                if (!m_callbackWorkerRunning)
                {
                    m_callbackWorkerRunning = true;
                    ThreadPool.QueueUserWorkItem(RunCallbacks);
                }
            }
        }

        /// <summary>
        /// Handles one callback's state.
        /// </summary>
        protected virtual void OnCallback(object state)
        {
        }

        /// <summary>
        /// Renews the subscriptions after the channel was opened again.
        /// </summary>
        protected virtual void ResetSubscriptions()
        {
        }

        internal override void OnReconnected()
        {
            ResetSubscriptions();
        }

        /// <summary>
        /// Mono gives the callback operations of a duplex channel its default formatter and leaves
        /// out the operation behaviours that the callback contract declares (such as
        /// NetDataContractFormat); this applies them to the channel's callback operations.
        /// </summary>
        internal override void OnChannelCreated(ChannelFactory<I> factory, I channel)
        {
            if (null == Type.GetType("Mono.Runtime") || !RemotingServices.IsTransparentProxy(channel))
            {
                return;
            }
            object runtimeChannel = GetMember(RemotingServices.GetRealProxy(channel), "channel");
            ClientRuntime runtime = GetMember(runtimeChannel, "Runtime") as ClientRuntime;
            if (null == runtime || null == runtime.CallbackDispatchRuntime)
            {
                return;
            }
            foreach (DispatchOperation dispatch in runtime.CallbackDispatchRuntime.Operations)
            {
                foreach (OperationDescription operation in factory.Endpoint.Contract.Operations)
                {
                    if (operation.Name != dispatch.Name || operation.Messages[0].Action != dispatch.Action)
                    {
                        continue;
                    }
                    foreach (IOperationBehavior behavior in operation.Behaviors)
                    {
                        if (behavior.GetType().Assembly != typeof(IOperationBehavior).Assembly)
                        {
                            behavior.ApplyDispatchBehavior(operation, dispatch);
                        }
                    }
                }
            }
        }

        private static object GetMember(object target, string name)
        {
            for (Type type = null == target ? null : target.GetType(); null != type; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (null != field)
                {
                    return field.GetValue(target);
                }
                PropertyInfo property = type.GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (null != property)
                {
                    return property.GetValue(target, null);
                }
            }
            return null;
        }

        private void RunCallbacks(object unused)
        {
            while (true)
            {
                object state;
                lock (m_callbacks)
                {
                    if (0 == m_callbacks.Count)
                    {
                        m_callbackWorkerRunning = false;
                        return;
                    }
                    state = m_callbacks.Dequeue();
                }
                try
                {
                    OnCallback(state);
                }
                catch (Exception e)
                {
                    Tracer.Error("Exception while handling a callback.", e);
                }
            }
        }

        #endregion
    }
}
