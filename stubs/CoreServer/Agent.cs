// Stand-in for the workstations' agents (outside code, not in the first commit), run by the Core
// Server stand-in (CoreServer.exe): each machine of workstations.xml answers, at its address and
// port, the SOAP calls "InvokeMethod" (namespace urn:obvilix-agent) that SecureSoapCommProvider
// posts for the action processors: the core's methods and the 007 load-in's Deep Freeze methods.
// It changes the workstation's state and reports it through the data store's UpdateStatus, as an
// agent does. A machine without an agent answers only the push that installs one.

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using Obvilix.Console.Common;
using Obvilix.Console.DataStore;
using Obvilix.Console.MMC;
using Obvilix.Console.SDK;

namespace Obvilix.Server.CoreServer
{
    /// <summary>
    /// One machine of the network and its agent: the workstation's status (null while no agent is
    /// installed), its customization code, and the time stamp GetDFTime gave last. The 007 calls
    /// need GetDFTime first, with the customization code that ShlEncrypt (DfShl) made; the agent
    /// decrypts it with its own code through ShlDecrypt. The answers carry ResultCode: 0 for the
    /// core, a DFLoadinActionFailureCode for the 007 load-in. A method the agent does not have is
    /// answered with a SOAP fault.
    /// </summary>
    internal class Agent
    {
        #region Fields

        /// <summary>The class of the 007 load-in's agent methods.</summary>
        private const string DFClassPath = "root\\Obvilix|DeepFreeze|";
        private const string AgentNamespace = "urn:obvilix-agent";
        private const string SoapNamespace = "http://schemas.xmlsoap.org/soap/envelope/";

        /// <summary>How long a time stamp of GetDFTime holds for the call that follows.</summary>
        private static readonly TimeSpan DFTimeValidity = TimeSpan.FromMinutes(1);

        private readonly object m_lock = new object();
        private readonly string m_name;
        private readonly string m_address;
        private readonly string m_mac;
        private readonly string m_customizationCode;
        private WorkstationStatus m_status;
        private int m_port;
        private string m_dfTime;
        private DateTime m_dfTimeGiven;

        #endregion

        #region Construction

        public Agent(string name, string address, string mac, string customizationCode, WorkstationStatus status)
        {
            m_name = name;
            m_address = address;
            m_mac = mac;
            m_customizationCode = customizationCode;
            m_status = status;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Answers at the machine's address and the port; a port already taken is reported on
        /// the console and the machine does not answer.
        /// </summary>
        public void Listen(int port)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(String.Format(CultureInfo.InvariantCulture, "http://{0}:{1}/", m_address, port));
            try
            {
                listener.Start();
            }
            catch (Exception e) when (e is HttpListenerException || e is SocketException)
            {
                System.Console.Error.WriteLine("The agent of {0} cannot listen at {1}:{2} ({3}); skipped.", m_name, m_address, port, e.Message);
                return;
            }
            m_port = port;
            Thread thread = new Thread(() => Serve(listener)) { IsBackground = true, Name = "Agent " + m_name };
            thread.Start();
        }

        /// <summary>
        /// Reports the workstation's status into the data store, as the agent does at start and
        /// after each change.
        /// </summary>
        public void Report()
        {
            using (DataStoreAccessServer store = new DataStoreAccessServer(false))
            {
                store.UpdateStatus(m_status);
            }
        }

        /// <summary>
        /// The core status items that tell where the workstation and its agent are.
        /// </summary>
        public static List<StatusItem> CoreItems(string name, string address, string mac, int port)
        {
            return new List<StatusItem>
            {
                new StatusItem(StatusItemIdConstants.Name, StatusItemType.Text, name),
                new StatusItem(StatusItemIdConstants.Ips, StatusItemType.Text, address),
                new StatusItem(StatusItemIdConstants.IpAdapters, StatusItemType.Text, address + "/" + mac),
                new StatusItem(StatusItemIdConstants.WksPortNo, StatusItemType.Int, port),
                new StatusItem(StatusItemIdConstants.IsDiscovered, StatusItemType.Boolean, false)
            };
        }

        private void Serve(HttpListener listener)
        {
            while (true)
            {
                HttpListenerContext call = listener.GetContext();
                try
                {
                    Answer(call);
                }
                catch (Exception e)
                {
                    System.Console.Error.WriteLine("The agent of {0} could not answer a call: {1}", m_name, e.Message);
                    call.Response.Abort();
                }
            }
        }

        private void Answer(HttpListenerContext call)
        {
            XmlDocument request = new XmlDocument();
            request.Load(call.Request.InputStream);
            Dictionary<string, string> inParams = request.SelectNodes("//*[local-name()='Param']").Cast<XmlElement>()
                .ToDictionary(param => param.GetAttribute("name"), param => param.InnerText);
            string classPath = Text(request, "ClassPath");
            string method = Text(request, "Method");
            List<object> outParams;
            lock (m_lock)
            {
                outParams = Invoke(new WorkstationId(Text(request, "WorkstationId")), classPath, method, inParams);
            }

            StringBuilder text = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                writer.WriteStartElement("s", "Envelope", SoapNamespace);
                writer.WriteStartElement("Body", SoapNamespace);
                if (null == outParams)
                {
                    call.Response.StatusCode = (int)HttpStatusCode.InternalServerError;
                    writer.WriteStartElement("Fault", SoapNamespace);
                    writer.WriteElementString("faultcode", "s:Client");
                    writer.WriteElementString("faultstring", "No method " + method + " of " + classPath + " on " + m_name);
                }
                else
                {
                    writer.WriteStartElement("InvokeMethodResponse", AgentNamespace);
                    for (int i = 0; i + 2 < outParams.Count; i += 3)
                    {
                        writer.WriteStartElement("Param", AgentNamespace);
                        writer.WriteAttributeString("name", (string)outParams[i]);
                        writer.WriteAttributeString("type", (string)outParams[i + 1]);
                        writer.WriteString(Convert.ToString(outParams[i + 2], CultureInfo.InvariantCulture));
                        writer.WriteEndElement();
                    }
                }
            }
            byte[] body = Encoding.UTF8.GetBytes(text.ToString());
            call.Response.ContentType = "text/xml; charset=utf-8";
            call.Response.ContentLength64 = body.Length;
            call.Response.OutputStream.Write(body, 0, body.Length);
            call.Response.Close();
        }

        /// <summary>
        /// Runs the method: its out parameters as (name, type, value) triples, or null when the
        /// agent has no such method.
        /// </summary>
        private List<object> Invoke(WorkstationId workstationId, string classPath, string method, Dictionary<string, string> inParams)
        {
            bool core = CoreLoadinConstants.AgentClassPath == classPath;
            if (null == m_status)
            {
                return core && CoreLoadinConstants.pushAgentActionId.ToString() == method ? Install(workstationId) : null;
            }
            if (core)
            {
                return Core(method);
            }
            return DFClassPath == classPath ? DeepFreeze(method, inParams) : null;
        }

        /// <summary>
        /// The push of the agent onto this machine: the agent starts at the port it was reached
        /// on and reports the workstation under the id the server gave it.
        /// </summary>
        private List<object> Install(WorkstationId workstationId)
        {
            List<StatusItem> items = CoreItems(m_name, m_address, m_mac, m_port);
            items.Add(new StatusItem(WorkstationStatusExtensions.StatusItems.versionStatusItemId, StatusItemType.Text, CoreLoadinConstants.AssemblyVersion));
            items.Add(new StatusItem(StatusItemIdConstants.WksAgentLastEvent, StatusItemType.Int, (int)ECoreAgentEvent.Unknown));
            items.Add(new StatusItem(WorkstationStatusExtensions.StatusItems.onlineOfflineStatusItemId, StatusItemType.Image, (int)EWksOnlineStatus.Online));
            m_status = new WorkstationStatus(workstationId, items);
            Report();
            return Result(0);
        }

        private List<object> Core(string method)
        {
            if (CoreLoadinConstants.getStatusActionId.ToString() == method || CoreLoadinConstants.takeOverWorkstationActionId.ToString() == method
                || CoreLoadinConstants.pushAgentActionId.ToString() == method)
            {
                Report();
            }
            else if (CoreLoadinConstants.checkWksOnlineStatusActionId.ToString() != method && CoreLoadinConstants.remoteConnectActionId.ToString() != method)
            {
                return null;
            }
            return Result(0);
        }

        private List<object> DeepFreeze(string method, Dictionary<string, string> inParams)
        {
            StatusItem version = m_status[DFLoadInConstants.m_sidDFVersion];
            int dfStatus = DFStatus();
            int frozen = DFLoadInConstants.DF_WRKSTATION_STATUS_FROZEN;
            if ("InstallUpgradeWksDFClient" == method)
            {
                string installer = inParams["InstallerFileVersion"];
                return null != version && installer == Convert.ToString(version.Value) ? DFResult(DFLoadinActionFailureCode.installError_SameVersionFound)
                    : Change(DF(DFLoadInConstants.m_sidDFVersion, installer), DF(DFLoadInConstants.m_sidDFStatus, frozen),
                             DF(DFLoadInConstants.m_sidDFLastEvent, DFLoadInConstants.DF_INSTALL_SUCCESS_EVENT));
            }
            if (null == version || version.IsNull())
            {
                return DFResult(DFLoadinActionFailureCode.FSPNotFoundOnTarget);
            }
            if ("GetDFTime" == method)
            {
                if (Decrypt(inParams["CustCode"]) != m_customizationCode)
                {
                    return DFResult(DFLoadinActionFailureCode.InvalidCustomizationCode);
                }
                m_dfTime = DateTime.UtcNow.Ticks.ToString(CultureInfo.InvariantCulture);
                m_dfTimeGiven = DateTime.UtcNow;
                List<object> answer = DFResult(DFLoadinActionFailureCode.no_failure);
                answer.AddRange(new object[] { "DFTime", "string", m_dfTime });
                return answer;
            }
            string dfTime;
            if (!inParams.TryGetValue("DFTime", out dfTime) || dfTime != m_dfTime || DateTime.UtcNow - m_dfTimeGiven > DFTimeValidity)
            {
                return DFResult(DFLoadinActionFailureCode.InvalidTimeStamp);
            }
            m_dfTime = null;

            int thawed = DFLoadInConstants.DF_WRKSTATION_STATUS_THAWED;
            int locked = DFLoadInConstants.DF_WRKSTATION_STATUS_LOCKED;
            int thawedLocked = thawed | DFLoadInConstants.DF_WRKSTATION_STATUS_THAWED_LOCKED;
            switch (method)
            {
                case "RebootFrozen":
                    return (dfStatus & frozen) != 0 ? DFResult(DFLoadinActionFailureCode.DFComputerAlreadyFrozen) : Change(DF(DFLoadInConstants.m_sidDFStatus, frozen));
                case "RebootThawed":
                    return thawed == dfStatus ? DFResult(DFLoadinActionFailureCode.DFComputerAlreadyThawed) : Change(DF(DFLoadInConstants.m_sidDFStatus, thawed));
                case "RebootThawedAndLocked":
                    return thawedLocked == dfStatus ? DFResult(DFLoadinActionFailureCode.WksAlreadyThawedAndLocked) : Change(DF(DFLoadInConstants.m_sidDFStatus, thawedLocked));
                case "Locked":
                    return (dfStatus & locked) != 0 ? DFResult(DFLoadinActionFailureCode.KeyBoardMouseLocked) : Change(DF(DFLoadInConstants.m_sidDFStatus, dfStatus | locked));
                case "UnLocked":
                    if ((dfStatus & DFLoadInConstants.DF_WRKSTATION_STATUS_THAWED_LOCKED) != 0)
                    {
                        return DFResult(DFLoadinActionFailureCode.UnlockThawedLocked);
                    }
                    return (dfStatus & locked) == 0 ? DFResult(DFLoadinActionFailureCode.KeyBoardMouseUnlocked) : Change(DF(DFLoadInConstants.m_sidDFStatus, dfStatus & ~locked));
                case "UninstallWksDFClient":
                    return (dfStatus & frozen) != 0 ? DFResult(DFLoadinActionFailureCode.UninstallWksFrozenWarng)
                        : Change(DF(DFLoadInConstants.m_sidDFVersion, null), DF(DFLoadInConstants.m_sidDFStatus, null),
                                 DF(DFLoadInConstants.m_sidDFLastEvent, DFLoadInConstants.DF_UNINSTALL_SUCCESS_EVENT));
                case "UpgradeWksDFClient":
                    return Change(DF(DFLoadInConstants.m_sidDFVersion, inParams["ProductVersion"]), DF(DFLoadInConstants.m_sidDFLastEvent, DFLoadInConstants.DF_UPGRADE_SUCCESS_EVENT));
                case "SetDFLicense":
                    // No licence library can be had here: no key is valid.
                    return DFResult(DFLoadinActionFailureCode.DFLicenseKeyIsInvalid);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Sets the workstation's status items, reports the status and answers success.
        /// </summary>
        private List<object> Change(params StatusItem[] items)
        {
            foreach (StatusItem item in items)
            {
                m_status.StatusItems.RemoveAll(known => known.StatusItemId == item.StatusItemId);
                m_status.StatusItems.Add(item);
            }
            Report();
            return DFResult(DFLoadinActionFailureCode.no_failure);
        }

        /// <summary>A Deep Freeze status item: the version is text, the others numbers.</summary>
        private static StatusItem DF(StatusItemId id, object value)
        {
            return new StatusItem(id, id == DFLoadInConstants.m_sidDFVersion ? StatusItemType.Text : StatusItemType.Int, value);
        }

        private int DFStatus()
        {
            StatusItem item = m_status[DFLoadInConstants.m_sidDFStatus];
            return null == item || item.IsNull() ? 0 : Convert.ToInt32(item.Value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The customization code that the encrypted text holds for this workstation's own code,
        /// or null when it is no text of ShlEncrypt.
        /// </summary>
        private string Decrypt(string encrypted)
        {
            byte[] text = Encoding.ASCII.GetBytes(encrypted + "\0");
            byte[] code = new byte[text.Length];
            int length = DFLoadInConstants.ShlDecrypt(m_customizationCode, text, code);
            return length < 0 ? null : Encoding.ASCII.GetString(code, 0, length);
        }

        private static List<object> Result(int resultCode)
        {
            return new List<object> { "ResultCode", "int", resultCode };
        }

        private static List<object> DFResult(DFLoadinActionFailureCode resultCode)
        {
            return Result((int)resultCode);
        }

        private static string Text(XmlDocument request, string name)
        {
            XmlNode node = request.SelectSingleNode("//*[local-name()='" + name + "']");
            return null == node ? String.Empty : node.InnerText;
        }

        #endregion
    }
}
