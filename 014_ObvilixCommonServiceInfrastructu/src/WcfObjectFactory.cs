using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Obvilix.Common.ServiceInfrastructure
{
    /// <summary>
    /// Makes the channel factories of the WCF clients of one Core Server:
    /// net.tcp://host:port/&lt;name&gt; over TCP without security (CreateBinding). The secure
    /// factories put the user name and password into a "Credentials" message header on every
    /// call, where the service reads them back (CallerUserName, CallerPassword).
    /// </summary>
    public class WcfObjectFactory
    {
        #region Constants

        private const string CredentialsHeaderName = "Credentials";
        private const string CredentialsHeaderNamespace = "Obvilix.Services.Security";

        #endregion

        #region Construction

        public WcfObjectFactory(string host, int port)
        {
            Host = host;
            Port = port;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The Core Server's host name or address.
        /// </summary>
        public string Host { get; protected set; }

        public int Port { get; protected set; }

        /// <summary>
        /// The user that every secure call carries; may change between calls.
        /// </summary>
        protected string UserName { get; set; }

        protected string Password { get; set; }

        /// <summary>
        /// Within a service operation: the user name that the caller's credentials header names,
        /// or null when the call has none.
        /// </summary>
        public static string CallerUserName
        {
            get { return ReadCallerCredentials()[0]; }
        }

        public static string CallerPassword
        {
            get { return ReadCallerCredentials()[1]; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The binding of both ends: TCP with binary messages (the NetTcpBinding's transport and
        /// encoding) without security, large messages (data sets, files) and the longest idle
        /// time-out that Mono takes (about 24 days), so that duplex sessions stay open while the
        /// console waits for events.
        /// </summary>
        public static Binding CreateBinding()
        {
            BinaryMessageEncodingBindingElement encoding = new BinaryMessageEncodingBindingElement();
            encoding.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
            TcpTransportBindingElement transport = new TcpTransportBindingElement();
            transport.MaxReceivedMessageSize = Int32.MaxValue;
            transport.MaxBufferSize = Int32.MaxValue;
            CallbackReplyBindingElement callbacks = new CallbackReplyBindingElement();
            CustomBinding binding = new CustomBinding(callbacks, encoding, transport);
            callbacks.Timeouts = binding;
            binding.ReceiveTimeout = CallbackReplyBindingElement.Longest;
            return binding;
        }

        public EndpointAddress GetEndpointAddress(string objectName)
        {
            return new EndpointAddress(String.Format("net.tcp://{0}:{1}/{2}", Host, Port, objectName));
        }

        /// <summary>
        /// A factory for the named service whose calls carry the credentials; with a context,
        /// a duplex factory whose callbacks go to the context's object.
        /// </summary>
        public ChannelFactory<I> GetClientFactory<I>(string objectName, InstanceContext context)
        {
            ChannelFactory<I> factory = GetOneWayNonSecureClientFactory<I>(objectName, context);
            factory.Endpoint.Behaviors.Add(new CredentialsBehavior(this));
            return factory;
        }

        /// <summary>
        /// A factory for the named service whose calls carry no credentials and take no
        /// callbacks.
        /// </summary>
        public ChannelFactory<I> GetOneWayNonSecureClientFactory<I>(string objectName)
        {
            return GetOneWayNonSecureClientFactory<I>(objectName, null);
        }

        private ChannelFactory<I> GetOneWayNonSecureClientFactory<I>(string objectName, InstanceContext context)
        {
            if (null == context)
            {
                return new ChannelFactory<I>(CreateBinding(), GetEndpointAddress(objectName));
            }
            return new DuplexChannelFactory<I>(context, CreateBinding(), GetEndpointAddress(objectName));
        }

        /// <summary>
        /// Called by the clients of this factory when a call failed (after the client logged it
        /// and dropped its channel); a derived connection can note the loss here.
        /// </summary>
        protected internal virtual void OnClientError(Exception error)
        {
        }

        private static string[] ReadCallerCredentials()
        {
            OperationContext context = OperationContext.Current;
            if (null != context)
            {
                int index = context.IncomingMessageHeaders.FindHeader(CredentialsHeaderName, CredentialsHeaderNamespace);
                if (index >= 0)
                {
                    return context.IncomingMessageHeaders.GetHeader<string[]>(index);
                }
            }
            return new string[2];
        }

        #endregion

        #region CredentialsBehavior

        /// <summary>
        /// Adds the factory's current user name and password to each outgoing request.
        /// </summary>
        private class CredentialsBehavior : IEndpointBehavior, IClientMessageInspector
        {
            private readonly WcfObjectFactory m_owner;

            public CredentialsBehavior(WcfObjectFactory owner)
            {
                m_owner = owner;
            }

            public object BeforeSendRequest(ref Message request, IClientChannel channel)
            {
                request.Headers.Add(MessageHeader.CreateHeader(CredentialsHeaderName, CredentialsHeaderNamespace,
                    new string[] { m_owner.UserName, m_owner.Password }));
                return null;
            }

            public void AfterReceiveReply(ref Message reply, object correlationState)
            {
            }

            public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
            {
                clientRuntime.MessageInspectors.Add(this);
            }

            public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
            {
            }

            public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
            {
            }

            public void Validate(ServiceEndpoint endpoint)
            {
            }
        }

        #endregion
    }
}
