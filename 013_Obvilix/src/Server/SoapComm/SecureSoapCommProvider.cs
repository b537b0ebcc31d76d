using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Server.SoapComm
{
    /// <summary>
    /// Calls the methods of workstations' agents for the task processor's action processors: a
    /// SOAP 1.1 request "InvokeMethod" (namespace urn:obvilix-agent) posted to
    /// http://&lt;address&gt;:&lt;agent port&gt;/ObvilixAgent, where the address is the workstation's
    /// first IP address or else its name. Each parameter is a Param element with name and type
    /// attributes; the answer carries the out parameters the same way. A call that cannot reach
    /// the agent throws an EndpointNotFoundException, which the task processor retries while the
    /// task is active; a call that is refused or not answered in time gives a failed
    /// CommunicationResult with a code of ETaskManagerActionFailureCode.
    /// </summary>
    public class SecureSoapCommProvider : INetworkCommunication
    {
        #region Fields

        private const string AgentNamespace = "urn:obvilix-agent";
        private const string SoapNamespace = "http://schemas.xmlsoap.org/soap/envelope/";
        private const int RequestTimeoutMs = 30000;

        private Tracing m_tracer = new Tracing("CoreServer", "SoapComm");

        #endregion

        #region Methods

        public void Initialize()
        {
            m_tracer.Trace("Agent communication ready");
        }

        public CommunicationResult InvokeRemoteMethod(WorkstationId workstationId, ConnectionInfo connectionInfo, string classPath, string methodName, object[] inParams, out object[] outParams)
        {
            outParams = null;
            string address = null;
            if (null != connectionInfo)
            {
                address = connectionInfo.IpAddresses.Count > 0 ? connectionInfo.IpAddresses[0] : connectionInfo.WorkstationName;
            }
            if (String.IsNullOrEmpty(address) || null == connectionInfo || connectionInfo.WksPortNo <= 0)
            {
                return Failure(ETaskManagerActionFailureCode.wksAddressUnavailable, "No address of the agent of workstation " + workstationId + " is known");
            }

            string url = String.Format("http://{0}:{1}/ObvilixAgent", address, connectionInfo.WksPortNo);
            m_tracer.Trace("Calling " + methodName + " of " + classPath + " at " + url);
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.ContentType = "text/xml; charset=utf-8";
                request.Headers.Add("SOAPAction", "\"" + AgentNamespace + "/InvokeMethod\"");
                request.Timeout = RequestTimeoutMs;
                request.ReadWriteTimeout = RequestTimeoutMs;
                byte[] body = Encoding.UTF8.GetBytes(BuildRequest(workstationId, classPath, methodName, inParams));
                request.ContentLength = body.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    outParams = ReadParams(LoadXml(response));
                }
                return new CommunicationResult();
            }
            catch (WebException e)
            {
                return FromWebException(e);
            }
            catch (Exception e) when (e is XmlException || e is FormatException)
            {
                return Failure(ETaskManagerActionFailureCode.wksCommExceptionUnknown, "The agent's answer is not valid: " + e.Message);
            }
        }

        /// <summary>
        /// The value that follows the named parameter in a (name, type, value) array.
        /// </summary>
        public object RetrieveParamValue(object[] parameters, string name)
        {
            for (int i = 0; i + 2 < parameters.Length; i += 3)
            {
                if (name == (string)parameters[i])
                {
                    return parameters[i + 2];
                }
            }
            throw new ArgumentException("No parameter " + name + " in the agent's answer");
        }

        private CommunicationResult Failure(ETaskManagerActionFailureCode code, string message)
        {
            m_tracer.Warning(message);
            return new CommunicationResult((int)code, message);
        }

        private CommunicationResult FromWebException(WebException e)
        {
            HttpWebResponse response = e.Response as HttpWebResponse;
            if (null == response)
            {
                if (WebExceptionStatus.Timeout == e.Status)
                {
                    return Failure(ETaskManagerActionFailureCode.PROCESSING_TIMEOUT, "The agent did not answer in time: " + e.Message);
                }
                string unreachable = "The agent cannot be reached: " + e.Message;
                m_tracer.Warning(unreachable);
                throw new System.ServiceModel.EndpointNotFoundException(unreachable, e);
            }
            using (response)
            {
                if (HttpStatusCode.Unauthorized == response.StatusCode || HttpStatusCode.Forbidden == response.StatusCode)
                {
                    return Failure(ETaskManagerActionFailureCode.wksAccessDenied, "The agent refused the call: " + response.StatusDescription);
                }
                string fault = response.StatusDescription;
                try
                {
                    XmlNode faultString = LoadXml(response).SelectSingleNode("//*[local-name()='faultstring']");
                    if (null != faultString)
                    {
                        fault = faultString.InnerText;
                    }
                }
                catch (XmlException)
                {
                }
                return Failure(ETaskManagerActionFailureCode.wksITARemoteServiceError, "The agent failed the call: " + fault);
            }
        }

        private static string BuildRequest(WorkstationId workstationId, string classPath, string methodName, object[] inParams)
        {
            StringBuilder text = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                writer.WriteStartElement("s", "Envelope", SoapNamespace);
                writer.WriteStartElement("Body", SoapNamespace);
                writer.WriteStartElement("InvokeMethod", AgentNamespace);
                writer.WriteElementString("WorkstationId", AgentNamespace, workstationId.ToString());
                writer.WriteElementString("ClassPath", AgentNamespace, classPath);
                writer.WriteElementString("Method", AgentNamespace, methodName);
                for (int i = 0; null != inParams && i + 2 < inParams.Length; i += 3)
                {
                    writer.WriteStartElement("Param", AgentNamespace);
                    writer.WriteAttributeString("name", Convert.ToString(inParams[i], CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("type", Convert.ToString(inParams[i + 1], CultureInfo.InvariantCulture));
                    writer.WriteString(Convert.ToString(inParams[i + 2], CultureInfo.InvariantCulture));
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            return text.ToString();
        }

        private static XmlDocument LoadXml(HttpWebResponse response)
        {
            XmlDocument doc = new XmlDocument();
            using (Stream stream = response.GetResponseStream())
            {
                doc.Load(stream);
            }
            return doc;
        }

        /// <summary>
        /// The answer's Param elements as (name, type, value) triples; int and bool values are
        /// converted, any other type stays text.
        /// </summary>
        private static object[] ReadParams(XmlDocument answer)
        {
            List<object> result = new List<object>();
            foreach (XmlElement param in answer.SelectNodes("//*[local-name()='Param']"))
            {
                string type = param.GetAttribute("type");
                object value = param.InnerText;
                if ("int" == type)
                {
                    value = Int32.Parse(param.InnerText, CultureInfo.InvariantCulture);
                }
                else if ("bool" == type)
                {
                    value = Boolean.Parse(param.InnerText);
                }
                result.Add(param.GetAttribute("name"));
                result.Add(type);
                result.Add(value);
            }
            return result.ToArray();
        }

        #endregion
    }
}
