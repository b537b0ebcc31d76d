// Stand-in Core Server (CoreServer.exe): the workstations' agents, which report to the real Core
// Server, are stood in for by a file of their reports (workstations.xml beside the program, or
// the file --workstations names), read at start, and by the agents of Agent.cs. Its workstations
// and computers are also the network that the stand-in's discovery finds.

using System;
using System.Collections.Generic;
using System.Xml;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Server.CoreServer
{
    /// <summary>
    /// Reads the agents' reports and writes each workstation's status into the data store through
    /// UpdateStatus, the operation agents use. A Workstation element gives the workstation's id,
    /// machine name, address, MAC address, agent port and domain or workgroup (the core status
    /// items MachineName, Ips, IpAdapters, WksPortNo and IsDiscovered), Status elements give
    /// further status items (product, name, type, value) and Alert elements the alerts its agent
    /// raised; its customizationCode is the 007 customization code on the workstation. Each
    /// machine's agent answers at its address and agent port unless the workstation is offline
    /// (OnlineStatus 0). A Computer element is a machine on the network without an agent: it
    /// answers the push of an agent at the port the server gives new agents.
    /// </summary>
    internal static class AgentReports
    {
        #region Types

        /// <summary>A machine on the network: its name, address and domain or workgroup.</summary>
        public class Machine
        {
            public string Name;
            public string Address;
            public string Domain;
        }

        #endregion

        #region Properties

        /// <summary>The machines of the file, in its order.</summary>
        public static List<Machine> Network { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Reads the file, reports its workstations and starts the machines' agents; newAgentPort
        /// is the port the server gives new agents.
        /// </summary>
        public static void Report(string path, int newAgentPort)
        {
            Network = new List<Machine>();
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            foreach (XmlElement machine in doc.DocumentElement.SelectNodes("Workstation|Computer"))
            {
                Network.Add(new Machine { Name = machine.GetAttribute("name"), Address = machine.GetAttribute("address"), Domain = machine.GetAttribute("domain") });
                WorkstationStatus status = machine.Name == "Workstation" ? Status(machine) : null;
                Agent agent = new Agent(machine.GetAttribute("name"), machine.GetAttribute("address"), machine.GetAttribute("mac"), machine.GetAttribute("customizationCode"), status);
                if (null == status)
                {
                    agent.Listen(newAgentPort);
                    continue;
                }
                agent.Report();
                StatusItem online = status[WorkstationStatusExtensions.StatusItems.onlineOfflineStatusItemId];
                if (null == online || (int)EWksOnlineStatus.Offline != Convert.ToInt32(online.Value))
                {
                    agent.Listen(Int32.Parse(machine.GetAttribute("port")));
                }
            }
        }

        private static WorkstationStatus Status(XmlElement machine)
        {
            WorkstationId id = new WorkstationId(machine.GetAttribute("id"));
            List<StatusItem> items = Agent.CoreItems(machine.GetAttribute("name"), machine.GetAttribute("address"), machine.GetAttribute("mac"), Int32.Parse(machine.GetAttribute("port")));
            foreach (XmlElement status in machine.SelectNodes("Status"))
            {
                ProductId product = status.HasAttribute("product") ? new ProductId(status.GetAttribute("product")) : ObvilixCoreConstants.CoreLoadinProductId;
                StatusItemType type = (StatusItemType)Enum.Parse(typeof(StatusItemType), status.GetAttribute("type"));
                items.Add(new StatusItem(new StatusItemId(product, status.GetAttribute("name")), type, Value(type, status.InnerText)));
            }
            foreach (XmlElement alert in machine.SelectNodes("Alert"))
            {
                ProductId product = alert.HasAttribute("product") ? new ProductId(alert.GetAttribute("product")) : ObvilixCoreConstants.CoreLoadinProductId;
                AlertModel.ESeverity severity = (AlertModel.ESeverity)Enum.Parse(typeof(AlertModel.ESeverity), alert.GetAttribute("severity"));
                AlertsService.Instance.Raise(new AlertModelId(product, alert.GetAttribute("name")), alert.GetAttribute("name"), severity,
                                             new AlertInfo(new AlertModelId(product, alert.GetAttribute("name")), id, alert.InnerText));
            }
            return new WorkstationStatus(id, items);
        }

        private static object Value(StatusItemType type, string text)
        {
            switch (type)
            {
                case StatusItemType.Boolean:
                    return Boolean.Parse(text);
                case StatusItemType.DateTime:
                    return DateTime.Parse(text);
                case StatusItemType.Text:
                case StatusItemType.String_NotAnIndex:
                    return text;
                default:
                    return Int32.Parse(text);
            }
        }

        #endregion
    }
}
