using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Xml;

namespace Obvilix.Common.Services
{
    /// <summary>
    /// Makes an operation write its parameters and result with the NetDataContractSerializer,
    /// which records the .NET type of every object, so that derived classes of the declared types
    /// (task parameters, results, statuses) cross without being declared as known types. Both
    /// ends use the same contract, so both read and write this form.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class NetDataContractFormatAttribute : Attribute, IOperationBehavior
    {
        #region IOperationBehavior

        public void AddBindingParameters(OperationDescription description, BindingParameterCollection parameters)
        {
        }

        public void ApplyClientBehavior(OperationDescription description, ClientOperation proxy)
        {
            proxy.Formatter = new Formatter(description);
        }

        public void ApplyDispatchBehavior(OperationDescription description, DispatchOperation dispatch)
        {
            dispatch.Formatter = new Formatter(description);
        }

        public void Validate(OperationDescription description)
        {
        }

        #endregion

        #region Formatter

        /// <summary>
        /// Writes a message body as an element named after the message that holds one element per
        /// parameter (for a reply: the result, then the out parameters).
        /// </summary>
        private class Formatter : IClientMessageFormatter, IDispatchMessageFormatter
        {
            private readonly OperationDescription m_operation;

            public Formatter(OperationDescription operation)
            {
                m_operation = operation;
            }

            private MessageDescription Request
            {
                get { return m_operation.Messages[0]; }
            }

            private MessageDescription Reply
            {
                get { return m_operation.Messages[1]; }
            }

            public Message SerializeRequest(MessageVersion messageVersion, object[] parameters)
            {
                return Create(messageVersion, Request, parameters);
            }

            public object DeserializeReply(Message message, object[] parameters)
            {
                object[] values = Read(message, Reply);
                Array.Copy(values, 1, parameters, 0, Math.Min(parameters.Length, values.Length - 1));
                return values[0];
            }

            public void DeserializeRequest(Message message, object[] parameters)
            {
                object[] values = Read(message, Request);
                Array.Copy(values, parameters, Math.Min(parameters.Length, values.Length));
            }

            public Message SerializeReply(MessageVersion messageVersion, object[] parameters, object result)
            {
                object[] values = new object[parameters.Length + 1];
                values[0] = result;
                Array.Copy(parameters, 0, values, 1, parameters.Length);
                return Create(messageVersion, Reply, values);
            }

            private static Message Create(MessageVersion version, MessageDescription description, object[] values)
            {
                return Message.CreateMessage(version, description.Action, new Body(description, values));
            }

            private static object[] Read(Message message, MessageDescription description)
            {
                List<object> values = new List<object>();
                using (XmlDictionaryReader reader = message.GetReaderAtBodyContents())
                {
                    reader.ReadStartElement();
                    reader.MoveToContent();
                    while (reader.NodeType == XmlNodeType.Element)
                    {
                        values.Add(new NetDataContractSerializer().ReadObject(reader, false));
                        reader.MoveToContent();
                    }
                }
                return values.ToArray();
            }

            private class Body : BodyWriter
            {
                private readonly MessageDescription m_description;
                private readonly object[] m_values;

                public Body(MessageDescription description, object[] values)
                    : base(true)
                {
                    m_description = description;
                    m_values = values;
                }

                protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
                {
                    writer.WriteStartElement(m_description.Body.WrapperName ?? "Body", m_description.Body.WrapperNamespace ?? String.Empty);
                    for (int i = 0; i < m_values.Length; i++)
                    {
                        new NetDataContractSerializer("p" + i, String.Empty).WriteObject(writer, m_values[i]);
                    }
                    writer.WriteEndElement();
                }
            }
        }

        #endregion
    }
}
