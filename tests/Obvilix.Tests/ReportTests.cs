using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Microsoft.ManagementConsole;
using Obvilix.Console.Common;
using Obvilix.Console.MMC;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.SDK.Groups;
using Xunit;

namespace Obvilix.Tests
{
    /// <summary>
    /// The core load-in's report of workstations (J46, J47), generated through the console's
    /// actions pane against the Core Server stand-in and kept under the Reports node.
    /// </summary>
    public class ReportTests : IDisposable
    {
        private const string Report = "Workstation Status";

        /// <summary>LAB-PC02 and OFFICE-PC01 of the stand-in's workstations.xml.</summary>
        private static readonly WorkstationId[] LabPc02AndOfficePc01 = { new WorkstationId("6f1c2a10-0b3e-4d7a-9c61-1a2b3c4d5e02"), new WorkstationId("6f1c2a10-0b3e-4d7a-9c61-1a2b3c4d5e03") };

        private readonly Server m_server = new Server();

        public void Dispose()
        {
            m_server.Dispose();
        }

        /// <summary>
        /// The page of the newest report once it is shown, with the tags left out and a row a line.
        /// </summary>
        private static string NewestReport(Mmc mmc, int reports)
        {
            ReportNode l_Report = mmc.When(() => mmc.Root.ReportsNode.Children.Count == reports ? mmc.Root.ReportsNode.Children[0] as ReportNode : null, "report " + reports);
            string l_Page = mmc.When(() => l_Report.ReportInfo.BaseHtmlFilepath, "the page of " + l_Report.DisplayName);
            return File.ReadAllText(l_Page).Replace("</tr>", Environment.NewLine).Replace("</td>", " ").Replace("</th>", " ")
                .Split('<').Select(part => part.Substring(part.IndexOf('>') + 1)).Aggregate(string.Concat);
        }

        /// <summary>A workstation's row of a report page: name, agent version, online state, address.</summary>
        private static string Row(string name, string version, string address)
        {
            return name + " " + Regex.Escape(version) + @" \S* " + Regex.Escape(address) + " ";
        }

        [Fact]
        public void J46_AReportOfSelectedWorkstationsAndOfACustomGroupListsThemWithTheirStatusAndIsKept()
        {
            using (Mmc l_Mmc = new Mmc())
            {
                l_Mmc.Connect(l_Mmc.FirstConnectDialog(), m_server, Server.Password);
                CoreServerNode l_Node = l_Mmc.Connected();
                l_Mmc.Select(l_Mmc.Node<ManagedWorkstationsScopeNode>());
                l_Mmc.SelectRows("LAB-PC01", "LAB-PC02");
                l_Mmc.ClickPane("2 items selected", Report);

                string l_Selection = NewestReport(l_Mmc, 1);
                Assert.Matches(Row("LAB-PC01", "3.0.0.1", "127.0.0.1"), l_Selection);
                Assert.Matches(Row("LAB-PC02", "3.0.0.1", "127.0.0.2"), l_Selection);
                Assert.DoesNotContain("OFFICE-PC01", l_Selection);

                UserGroupNode l_Custom = l_Mmc.Node<UserGroupNode>();
                Assert.True(l_Mmc.Ui(() =>
                {
                    WorkstationFilter l_Filter = l_Node.CoreService.GroupsManager.Factory.CreateFilter();
                    l_Filter.AddWorkstations(LabPc02AndOfficePc01);
                    return l_Node.CoreService.GroupsManager.AddGroup(l_Node.CoreService.GroupsManagerReal.CreateGroup(l_Custom.GroupId, "Room 2", l_Filter));
                }));
                l_Mmc.Select(l_Mmc.When(() => l_Custom.Children.OfType<UserGroupNode>().SingleOrDefault(), "the group Room 2"));
                // A report's name carries the time to the second, and no name is taken twice.
                string l_FirstName = l_Mmc.Ui(() => l_Mmc.Root.ReportsNode.Children[0].DisplayName);
                while (l_FirstName.EndsWith(DateTime.Now.ToString("G")))
                {
                    Thread.Sleep(100);
                }
                l_Mmc.ClickPane(Report);

                string l_Group = NewestReport(l_Mmc, 2);
                Assert.Matches(Row("LAB-PC02", "3.0.0.1", "127.0.0.2"), l_Group);
                Assert.Matches(Row("OFFICE-PC01", "2.9.0.4", "127.0.0.3"), l_Group);
                Assert.DoesNotContain("LAB-PC01", l_Group);
            }

            // The reports are kept for the next start.
            using (Mmc l_Mmc = new Mmc())
            {
                Assert.Contains("LAB-PC02", NewestReport(l_Mmc, 2));
                Assert.All(l_Mmc.Ui(() => l_Mmc.Root.ReportsNode.Children.ToArray()), report => Assert.StartsWith(Report, report.DisplayName));
            }
        }

        [Fact]
        public void J47_AReportOverTwoServersListsTheWorkstationsOfBoth()
        {
            using (Server l_Second = new Server())
            using (Mmc l_Mmc = new Mmc())
            {
                l_Mmc.Connect(l_Mmc.FirstConnectDialog(), m_server, Server.Password);
                l_Mmc.Connected();
                l_Mmc.ClickPane(ConsoleResourceMgr.GetString("tag_crn_ConnectToServerAction"));
                l_Mmc.Connect(l_Mmc.Dialog<CoreServerConnect>(), l_Second, Server.Password);
                CoreServerNode l_SecondNode = l_Mmc.When(() => l_Mmc.Root.ServerNodes.SingleOrDefault(node => node.Initialized && node.Children.Count == 3 && node.CoreService.RemoteHost == l_Second.Address), "the second server");
                // A workstation that only the second server knows, as its agent reports it.
                l_Mmc.Ui(() =>
                {
                    using (DataStoreAccessHelper l_Store = l_SecondNode.CoreService.CreateDataStoreAccessHelper())
                    {
                        return l_Store.UpdateStatus(new WorkstationStatus(new WorkstationId(Guid.NewGuid()), new List<StatusItem>
                        {
                            new StatusItem(StatusItemIdConstants.Name, StatusItemType.Text, "LAB-PC09"),
                            new StatusItem(StatusItemIdConstants.Ips, StatusItemType.Text, "127.0.0.9"),
                            new StatusItem(StatusItemIdConstants.IsDiscovered, StatusItemType.Boolean, false),
                            new StatusItem(WorkstationStatusExtensions.StatusItems.versionStatusItemId, StatusItemType.Text, "3.0.0.9")
                        }));
                    }
                });

                l_Mmc.Select(l_Mmc.Root.ReportsNode);
                l_Mmc.ClickPane(Report);
                MultiServerReportDialog l_Dialog = l_Mmc.Dialog<MultiServerReportDialog>();
                Assert.Equal(new[] { m_server.Address, l_Second.Address }.Select(address => "localhost(admin) - " + address).OrderBy(item => item),
                    l_Mmc.Ui(() => l_Dialog.Controls.OfType<CheckedListBox>().Single().CheckedItems.Cast<string>().OrderBy(item => item).ToArray()));
                l_Mmc.Do(l_Dialog, ((Button)l_Dialog.AcceptButton).PerformClick);

                string l_Page = NewestReport(l_Mmc, 1);
                Assert.Matches(Row("LAB-PC01", "3.0.0.1", "127.0.0.1"), l_Page);
                Assert.Matches(Row("OFFICE-PC01", "2.9.0.4", "127.0.0.3"), l_Page);
                Assert.Matches(Row("LAB-PC09", "3.0.0.9", "127.0.0.9"), l_Page);
                Assert.Equal(1, l_Page.Split(new[] { "LAB-PC02" }, StringSplitOptions.None).Length - 1);
            }
        }
    }
}
