// Stand-in Core Server (CoreServer.exe): the workstations' agents, which report to the real Core
// Server, are stood in for by a file of their reports (workstations.xml beside the program),
// read at start. Its workstations and computers are also the network that the stand-in's
// discovery finds.

using System;
using System.Collections.Generic;
using System.Xml;
using Obvilix.Console.Common;
using Obvilix.Console.DataStore;
using Obvilix.Console.SDK;

namespace Obvilix.Server.CoreServer
{
    /// <summary>
    /// Reads the agents' reports and writes each workstation's status into the data store through
    /// UpdateStatus, the operation agents use. A Workstation element gives the workstation's id,
    /// machine name, address, MAC address, agent port and domain or workgroup (the core status
    /// items MachineName, Ips, IpAdapters, WksPortNo and IsDiscovered), Status elements give
    /// further status items (product, name, type, value) and Alert elements the alerts its agent
    /// raised. A Computer element is a machine on the network without an agent.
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

        public static void Report(string path)
        {
            Network = new List<Machine>();
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            using (DataStoreAccessServer store = new DataStoreAccessServer(false))
            {
                foreach (XmlElement machine in doc.DocumentElement.SelectNodes("Workstation|Computer"))
                {
                    Network.Add(new Machine { Name = machine.GetAttribute("name"), Address = machine.GetAttribute("address"), Domain = machine.GetAttribute("domain") });
                    if (machine.Name == "Workstation")
                    {
                        store.UpdateStatus(Status(machine));
                    }
                }
            }
        }

        private static WorkstationStatus Status(XmlElement machine)
        {
            WorkstationId id = new WorkstationId(machine.GetAttribute("id"));
            List<StatusItem> items = new List<StatusItem>
            {
                new StatusItem(StatusItemIdConstants.Name, StatusItemType.Text, machine.GetAttribute("name")),
                new StatusItem(StatusItemIdConstants.Ips, StatusItemType.Text, machine.GetAttribute("address")),
                new StatusItem(StatusItemIdConstants.IpAdapters, StatusItemType.Text, machine.GetAttribute("address") + "/" + machine.GetAttribute("mac")),
                new StatusItem(StatusItemIdConstants.WksPortNo, StatusItemType.Int, Int32.Parse(machine.GetAttribute("port"))),
                new StatusItem(StatusItemIdConstants.IsDiscovered, StatusItemType.Boolean, false)
            };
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
