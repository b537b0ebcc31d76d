using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Microsoft.ManagementConsole;
using Obvilix.Console.Common;
using Obvilix.Console.MMC;
using Obvilix.Server.Common;
using Xunit;
using Action = Microsoft.ManagementConsole.Action;

namespace Obvilix.Tests
{
    /// <summary>
    /// The console's connections to a Core Server (J1, J3-J6, J8), as the console joins them: the
    /// stand-in MMC window on ConsoleSnapin, driven through its tree, its actions pane and the
    /// console's own dialogs, against the Core Server stand-in.
    /// </summary>
    public class ConnectionTests : IDisposable
    {
        private const string Password = "secret";
        private const int TimeoutMs = 120000;

        /// <summary>A server of its own for each test: no earlier test's console lingers in it.</summary>
        private readonly Server m_server = new Server();

        public void Dispose()
        {
            m_server.Dispose();
        }

        #region Fixture

        /// <summary>
        /// CoreServer.exe, set up with the administrator admin, on a free loopback port with a
        /// data folder of its own; it can be stopped and started again on the same port and data.
        /// The console's data folder (under the user's local application data) is a temp folder
        /// meanwhile.
        /// </summary>
        private sealed class Server : IDisposable
        {
            private readonly string m_folder = Path.Combine(Path.GetTempPath(), "obvilix-tests", Guid.NewGuid().ToString("N"));
            private readonly string m_localData = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            private Process m_process;

            public Server()
            {
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(m_folder, "console"));
                TcpListener l_Probe = new TcpListener(IPAddress.Loopback, 0);
                l_Probe.Start();
                Port = ((IPEndPoint)l_Probe.LocalEndpoint).Port;
                l_Probe.Stop();
                Start();
            }

            public int Port { get; private set; }

            public string Address
            {
                get { return "localhost:" + Port; }
            }

            public void Start()
            {
                var l_Info = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CoreServer.exe"),
                    "--port " + Port + " --admin admin --password " + Password)
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true
                };
                l_Info.EnvironmentVariables[ServerConstants.DataFolderSetting] = Path.Combine(m_folder, "server");
                l_Info.EnvironmentVariables["MONO_IOMAP"] = "all";
                m_process = Process.Start(l_Info);
                // The server writes its first line once every service is open.
                Assert.StartsWith("Core Server at", m_process.StandardOutput.ReadLine());
            }

            public void Stop()
            {
                m_process.Kill();
                m_process.WaitForExit();
                m_process.Dispose();
            }

            public void Dispose()
            {
                Stop();
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", m_localData);
            }
        }

        /// <summary>
        /// The synchronization context of a console's UI thread. Mono's Windows Forms context posts
        /// to the thread that made the first one, so on a later console's thread a BackgroundWorker
        /// (the progress dialogs) would never complete.
        /// </summary>
        private sealed class UiContext : SynchronizationContext
        {
            private readonly Control m_target = new Control();

            public UiContext()
            {
                m_target.CreateControl();
            }

            public override void Post(SendOrPostCallback callback, object state)
            {
                m_target.BeginInvoke(callback, state);
            }

            public override void Send(SendOrPostCallback callback, object state)
            {
                m_target.Invoke(callback, state);
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }

        /// <summary>
        /// The console as mmc.exe opens it, on a UI thread of its own, and its user: the user
        /// answers the 007 load-in's customization-code question with Cancel whenever it comes.
        /// </summary>
        private sealed class Mmc : IDisposable
        {
            private readonly bool m_autoInstall = WindowsFormsSynchronizationContext.AutoInstall;
            private readonly Thread m_thread;
            private readonly System.Threading.Timer m_user;

            public Mmc()
            {
                Assert.Null(ConsoleWindow.Instance);
                WindowsFormsSynchronizationContext.AutoInstall = false;
                m_thread = new Thread(() =>
                {
                    SynchronizationContext.SetSynchronizationContext(new UiContext());
                    ConsoleWindow.Run(typeof(ConsoleSnapin));
                });
                m_thread.SetApartmentState(ApartmentState.STA);
                m_thread.IsBackground = true;
                m_thread.Start();
                Window = Until(() => ConsoleWindow.Instance, "the console window");
                Root = Until(() => Ui(() => null == SnapInBase.s_current ? null : ((ConsoleSnapin)SnapInBase.s_current).ConsoleRootNode), "the root node");
                m_user = new System.Threading.Timer(state => Cancel<CustomizationCodeDlg>(), null, 200, 200);
            }

            public Form Window { get; private set; }

            internal ConsoleRootNode Root { get; private set; }

            /// <summary>Runs the function on the UI thread.</summary>
            public T Ui<T>(Func<T> function)
            {
                IAsyncResult l_Call = Window.BeginInvoke(function);
                l_Call.AsyncWaitHandle.WaitOne(TimeoutMs);
                Assert.True(l_Call.IsCompleted, "The console's UI thread does not answer.");
                return (T)Window.EndInvoke(l_Call);
            }

            /// <summary>Waits until the value, read on the UI thread, is there.</summary>
            public T When<T>(Func<T> value, string what) where T : class
            {
                return Until(() => Ui(value), what);
            }

            public void When(Func<bool> condition, string what)
            {
                Until(() => Ui(condition) ? what : null, what);
            }

            /// <summary>A dialog of the console, as soon as it shows.</summary>
            public T Dialog<T>(Func<T, bool> which = null) where T : Form
            {
                return When(() => Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible && (null == which || which(f))), "a " + typeof(T).Name);
            }

            /// <summary>Does what the user does on the form, on the form's own thread.</summary>
            public void Do(Form form, MethodInvoker action)
            {
                form.BeginInvoke(action);
            }

            public void Click(Form form, string buttonName)
            {
                Do(form, () => ((Button)form.Controls.Find(buttonName, true).Single()).PerformClick());
            }

            /// <summary>Fills the connect dialog with the server and the account, and connects.</summary>
            public void Connect(CoreServerConnect dialog, Server server, string password)
            {
                Do(dialog, () =>
                {
                    dialog.Controls.Find("comboBox_ServerName", true).Single().Text = "localhost";
                    ((NumericUpDown)dialog.Controls.Find("numeric_PortNumber", true).Single()).Value = server.Port;
                    dialog.Controls.Find("textBox_UserName", true).Single().Text = "admin";
                    dialog.Controls.Find("textBox_Password", true).Single().Text = password;
                });
                Click(dialog, "button_Connect");
            }

            /// <summary>Selects the node in the scope tree, as a click on it does.</summary>
            public void Select(ScopeNode node)
            {
                Ui(() =>
                {
                    TreeView l_Tree = Controls(Window).OfType<TreeView>().Single();
                    l_Tree.SelectedNode = Items(l_Tree.Nodes).Single(item => item.Tag == node);
                    return true;
                });
                When(() => Buttons().Any(), "the actions pane");
            }

            /// <summary>Clicks the item of the actions pane (an action or a verb) that shows the text.</summary>
            public void ClickPane(string text)
            {
                Button l_Button = When(() => Buttons().FirstOrDefault(button => button.Text == text && button.Enabled), "the pane item " + text);
                Do(Window, l_Button.PerformClick);
            }

            /// <summary>The server node that shows the connection, connected, with its children.</summary>
            internal CoreServerNode Connected()
            {
                return When(() => Root.ServerNodes.FirstOrDefault(node => node.Initialized && node.Children.Count == 3), "a connected server node");
            }

            /// <summary>
            /// The first connect dialog comes by itself: no Core Server runs at the local default
            /// port and no connection was restored.
            /// </summary>
            public CoreServerConnect FirstConnectDialog()
            {
                return Dialog<CoreServerConnect>();
            }

            /// <summary>
            /// Closes the console once no dialog of it is open (closed meanwhile, the window would
            /// leave its message loop running); a dialog that a failed test left open is cancelled.
            /// </summary>
            public void Dispose()
            {
                m_user.Dispose();
                Stopwatch l_Watch = Stopwatch.StartNew();
                while (Ui(() => Application.OpenForms.OfType<Form>().Any(form => form != Window && form.Visible)) && l_Watch.ElapsedMilliseconds < TimeoutMs)
                {
                    Thread.Sleep(1000);
                    Cancel<Form>();
                }
                Do(Window, Window.Close);
                Assert.True(m_thread.Join(TimeoutMs), "The console does not close.");
                WindowsFormsSynchronizationContext.AutoInstall = m_autoInstall;
            }

            private void Cancel<T>() where T : Form
            {
                try
                {
                    Window.BeginInvoke((MethodInvoker)(() =>
                    {
                        foreach (T l_Form in Application.OpenForms.OfType<T>().Where(f => f != Window && f.Visible).ToArray())
                        {
                            Do(l_Form, () => l_Form.DialogResult = DialogResult.Cancel);
                        }
                    }));
                }
                catch (Exception)
                {
                    // The window closes.
                }
            }

            private Button[] Buttons()
            {
                return Controls(Window).OfType<Button>().Where(button => button.Visible).ToArray();
            }

            private static T Until<T>(Func<T> value, string what) where T : class
            {
                Stopwatch l_Watch = Stopwatch.StartNew();
                T l_Value;
                while (null == (l_Value = value()))
                {
                    Assert.True(l_Watch.ElapsedMilliseconds < TimeoutMs, "No " + what + " in " + TimeoutMs / 1000 + " s.");
                    Thread.Sleep(100);
                }
                return l_Value;
            }

            private static Control[] Controls(Control control)
            {
                return control.Controls.Cast<Control>().SelectMany(child => new[] { child }.Concat(Controls(child))).ToArray();
            }

            private static TreeNode[] Items(TreeNodeCollection items)
            {
                return items.Cast<TreeNode>().SelectMany(item => new[] { item }.Concat(Items(item.Nodes))).ToArray();
            }
        }

        #endregion

        private static bool Offers(ScopeNode node, string actionTag)
        {
            string l_Name = ConsoleResourceMgr.GetString(actionTag);
            return node.ActionsPaneItems.OfType<Action>().Any(action => action.DisplayName == l_Name);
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
                    Assert.True(Offers(l_Node, "tag_csn_DisconnectActionName"));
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

                l_Mmc.When(() => !l_Node.Initialized && Offers(l_Node, "tag_csn_ConnectActionName"), "the disconnected node");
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
                CoreServerNode l_Node = l_Mmc.Connected();

                m_server.Stop();
                try
                {
                    l_Mmc.When(() => Offers(l_Node, "tag_csn_StopReconnectActionName") && l_Node.DisplayName.Contains(ConsoleResourceMgr.GetString("tag_csn_Reconnecting")), "the reconnecting node");
                }
                finally
                {
                    m_server.Start();
                }

                Assert.Same(l_Node, l_Mmc.Connected());
                l_Mmc.When(() => !Offers(l_Node, "tag_csn_StopReconnectActionName") && !Application.OpenForms.OfType<ProgressForm>().Any(form => form.Visible), "the end of reconnecting");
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
