using System;
using System.Linq;
using System.Windows.Forms;
using Microsoft.ManagementConsole;
using Obvilix.Console.Common;
using Obvilix.Console.MMC;
using Xunit;

namespace Obvilix.Tests
{
    /// <summary>
    /// The console's connections to a Core Server (J1, J3-J6, J8), as the console joins them: the
    /// stand-in MMC window on ConsoleSnapin, driven through its tree, its actions pane and the
    /// console's own dialogs, against the Core Server stand-in.
    /// </summary>
    public class ConnectionTests : IDisposable
    {
        private const string Password = Server.Password;

        /// <summary>A server of its own for each test: no earlier test's console lingers in it.</summary>
        private readonly Server m_server = new Server();

        public void Dispose()
        {
            m_server.Dispose();
        }

        [Fact]
        public void J1_TheConnectDialogConnectsAndTheServerNodeShowsWorkstationsTasksAndAlerts()
        {
            using (Mmc l_Mmc = new Mmc())
            {
                l_Mmc.Connect(l_Mmc.FirstConnectDialog(), m_server, Password);

                CoreServerNode l_Node = l_Mmc.Connected();
                l_Mmc.Ui(() =>
                {
                    Assert.Equal(new[] { l_Node }, l_Mmc.Root.ServerNodes);
                    Assert.Equal(m_server.Address, l_Node.CoreService.RemoteHost);
                    Assert.Collection(l_Node.Children.ToArray(),
                        workstations => Assert.Contains(workstations.Children.ToArray(), child => child is ManagedWorkstationsScopeNode),
                        tasks => Assert.IsType<TasksNode>(tasks),
                        alerts => Assert.IsType<AlertsScopeNode>(alerts));
                    Assert.True(Mmc.Offers(l_Node, "tag_csn_DisconnectActionName"));
                    return true;
                });
            }
        }

        [Fact]
        public void J1_AWrongPasswordIsRefusedWithTheConsolesMessageAndAddsNoServer()
        {
            using (Mmc l_Mmc = new Mmc())
            {
                l_Mmc.Click(l_Mmc.FirstConnectDialog(), "button_Cancel");
                l_Mmc.ClickPane(ConsoleResourceMgr.GetString("tag_crn_ConnectToServerAction"));
                CoreServerConnect l_Dialog = l_Mmc.Dialog<CoreServerConnect>();
                l_Mmc.Connect(l_Dialog, m_server, "wrong");

                string l_Title = ConsoleResourceMgr.GetString("tag_coreServerNode_connectErrorTitle");
                Form l_Message = l_Mmc.Dialog<Form>(form => form.Text == l_Title);
                string l_Refusal = string.Format(ConsoleResourceMgr.GetString("tag_coreServerNode_connectErrorInvalidLogin"), m_server.Address);
                Assert.Equal(l_Refusal, l_Mmc.Ui(() => l_Dialog.ServerNode.LastViewRefreshArgs.Message));
                l_Mmc.Do(l_Message, () => l_Message.DialogResult = DialogResult.OK);

                // The dialog stays for another try; the user gives up.
                l_Mmc.When(() => l_Dialog.Visible && !Application.OpenForms.OfType<Form>().Any(form => form != l_Mmc.Window && form != l_Dialog && form.Visible), "the connect dialog again");
                l_Mmc.Click(l_Dialog, "button_Cancel");
                l_Mmc.When(() => !l_Dialog.Visible, "the connect dialog closed");
                Assert.Empty(l_Mmc.Ui(() => l_Mmc.Root.ServerNodes.ToArray()));
            }
        }

        [Fact]
        public void J3_DisconnectLeavesTheNodeDisconnectedWithTheConnectAction()
        {
            using (Mmc l_Mmc = new Mmc())
            {
                l_Mmc.Connect(l_Mmc.FirstConnectDialog(), m_server, Password);
                CoreServerNode l_Node = l_Mmc.Connected();
                l_Mmc.Select(l_Node);

                l_Mmc.ClickPane(ConsoleResourceMgr.GetString("tag_csn_DisconnectActionName"));

                l_Mmc.When(() => !l_Node.Initialized && Mmc.Offers(l_Node, "tag_csn_ConnectActionName"), "the disconnected node");
                l_Mmc.Ui(() =>
                {
                    Assert.False(l_Node.CoreService.Connected);
                    Assert.Equal(0, l_Node.Children.Count);
                    Assert.Equal(new[] { l_Node }, l_Mmc.Root.ServerNodes);
                    return true;
                });
            }
        }

        [Fact]
        public void J4_TheDeleteVerbRemovesTheServerFromTheConsoleForGood()
        {
            using (Mmc l_Mmc = new Mmc())
            {
                l_Mmc.Connect(l_Mmc.FirstConnectDialog(), m_server, Password);
                CoreServerNode l_Node = l_Mmc.Connected();
                l_Mmc.Select(l_Node);

                l_Mmc.ClickPane(StandardVerbs.Delete.ToString());

                l_Mmc.When(() => !l_Mmc.Root.ServerNodes.Any() && !l_Mmc.Root.Children.Contains(l_Node), "the server node removed");
                Assert.False(l_Mmc.Ui(() => l_Node.CoreService.Connected));
            }
            // At the next start no connection comes back.
            using (Mmc l_Mmc = new Mmc())
            {
                l_Mmc.Click(l_Mmc.FirstConnectDialog(), "button_Cancel");
                Assert.Empty(l_Mmc.Ui(() => l_Mmc.Root.ServerNodes.ToArray()));
            }
        }

        [Fact]
        public void J5_TheConnectionIsRestoredAtTheNextStart()
        {
            using (Mmc l_Mmc = new Mmc())
            {
                l_Mmc.Connect(l_Mmc.FirstConnectDialog(), m_server, Password);
                l_Mmc.Connected();
            }

            using (Mmc l_Mmc = new Mmc())
            {
                CoreServerNode l_Node = l_Mmc.Connected();
                l_Mmc.Ui(() =>
                {
                    Assert.Equal(new[] { l_Node }, l_Mmc.Root.ServerNodes);
                    Assert.Equal(m_server.Address, l_Node.CoreService.RemoteHost);
                    Assert.Equal("admin", l_Node.CoreService.Credentials.UserName);
                    return true;
                });
            }
        }

        [Fact]
        public void J6_WhenTheServerRestartsTheNodeReconnectsAndOffersStopReconnectingMeanwhile()
        {
            using (Mmc l_Mmc = new Mmc())
            {
                l_Mmc.Connect(l_Mmc.FirstConnectDialog(), m_server, Password);
                l_Mmc.Restart(m_server, l_Mmc.Connected());
            }
        }

        [Fact]
        public void J8_TheRenameVerbRenamesTheServerNode()
        {
            using (Mmc l_Mmc = new Mmc())
            {
                l_Mmc.Connect(l_Mmc.FirstConnectDialog(), m_server, Password);
                CoreServerNode l_Node = l_Mmc.Connected();
                l_Mmc.Select(l_Node);

                l_Mmc.ClickPane(StandardVerbs.Rename.ToString());
                Form l_Prompt = l_Mmc.Dialog<Form>(form => form.Text == StandardVerbs.Rename.ToString());
                l_Mmc.Do(l_Prompt, () =>
                {
                    l_Prompt.Controls.OfType<TextBox>().Single().Text = "Lab server";
                    ((Button)l_Prompt.AcceptButton).PerformClick();
                });

                l_Mmc.When(() => l_Node.DisplayName == "Lab server", "the renamed node");
            }
        }
    }
}
