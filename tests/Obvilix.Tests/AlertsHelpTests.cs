using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.ManagementConsole;
using Obvilix.Console.Common;
using Obvilix.Console.MMC;
using Xunit;

namespace Obvilix.Tests
{
    /// <summary>
    /// The core's alert settings (J44) and context help (J50), through the console against the
    /// Core Server stand-in.
    /// </summary>
    public class AlertsHelpTests : IDisposable
    {
        private readonly Server m_server = new Server();

        public void Dispose()
        {
            m_server.Dispose();
        }

        [Fact]
        public void J44_TheCoreTabOfConfigureAlertsKeepsARecipientPerAlertOverAServerRestart()
        {
            using (Mmc l_Mmc = new Mmc())
            {
                l_Mmc.Connect(l_Mmc.FirstConnectDialog(), m_server, Server.Password);
                ConfigureAlertsForm l_Form = OpenConfigureAlerts(l_Mmc);
                TextBox l_LowDisk = CoreAlertBoxes(l_Mmc, l_Form).Single(box => box.Name == "txtAlertEmail_Low disk space");
                l_Mmc.Do(l_Form, () => l_LowDisk.Text = "ops@example.com");
                l_Mmc.Click(l_Form, "btnOk");
                l_Mmc.When(() => !l_Form.Visible, "the dialog closed");

                l_Mmc.Restart(m_server, l_Mmc.Connected());
                l_Form = OpenConfigureAlerts(l_Mmc);
                l_LowDisk = CoreAlertBoxes(l_Mmc, l_Form).Single(box => box.Name == "txtAlertEmail_Low disk space");
                Assert.Equal("ops@example.com", l_Mmc.Ui(() => l_LowDisk.Text));
                l_Mmc.Click(l_Form, "btnCancel");
            }
        }

        [Fact]
        public void J50_TheHelpItemOfTheWorkstationsNodeOpensTheCoresHelpPageAtItsSection()
        {
            Uri l_Topic;
            using (Mmc l_Mmc = new Mmc())
            {
                l_Mmc.Connect(l_Mmc.FirstConnectDialog(), m_server, Server.Password);
                l_Mmc.Select(l_Mmc.Connected().Children[0]);
                l_Topic = new Uri(l_Mmc.Opened(() => l_Mmc.ClickPane("Obvilix Core")));
            }

            Assert.Equal(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ObvilixCoreHelp.htm"), l_Topic.LocalPath);
            string l_Heading = "<h2 id=\"" + l_Topic.Fragment.Substring(1) + "\">" + ConsoleResourceMgr.GetString("tag_crn_WorkstationsOrgNodeName") + "</h2>";
            Assert.Contains(l_Heading, File.ReadAllText(l_Topic.LocalPath));
        }

        [Fact]
        public void J50_MmcsHelpOnTheRootTheServerAndReportsOpensTheCoresHelpPageAtTheirSections()
        {
            using (Mmc l_Mmc = new Mmc())
            {
                l_Mmc.Connect(l_Mmc.FirstConnectDialog(), m_server, Server.Password);
                string[] l_Fragments = new ScopeNode[] { l_Mmc.Root, l_Mmc.Connected(), l_Mmc.Root.ReportsNode }.Select(node =>
                {
                    l_Mmc.Select(node);
                    Uri l_Topic = new Uri(l_Mmc.Opened(() => l_Mmc.ClickPane(node.DisplayName, "Help")));
                    Assert.Equal(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ObvilixCoreHelp.htm"), l_Topic.LocalPath);
                    return l_Topic.Fragment;
                }).ToArray();

                Assert.Equal(new[] { "#console", "#server", "#reports" }, l_Fragments);
            }
        }

        /// <summary>Configure Alerts, opened from the Alerts node of the connected server.</summary>
        private static ConfigureAlertsForm OpenConfigureAlerts(Mmc mmc)
        {
            mmc.Select(mmc.Connected().Children[2]);
            mmc.ClickPane(ConsoleResourceMgr.GetString("tag_asn_ActionName_ConfigureAlerts"));
            return mmc.Dialog<ConfigureAlertsForm>();
        }

        /// <summary>The e-mail boxes of the "Obvilix Core" tab: one for each core alert.</summary>
        private static TextBox[] CoreAlertBoxes(Mmc mmc, ConfigureAlertsForm form)
        {
            return mmc.Ui(() =>
            {
                TabPage l_Core = form.Controls.OfType<TabControl>().Single().TabPages.Cast<TabPage>().Single(tab => tab.Text == "Obvilix Core");
                TextBox[] l_Boxes = Mmc.Controls(l_Core).OfType<TextBox>().ToArray();
                Assert.Equal(new[] { "txtAlertEmail_Agent disabled", "txtAlertEmail_Low disk space" }, l_Boxes.Select(box => box.Name).OrderBy(name => name));
                return l_Boxes;
            });
        }
    }
}
