using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.ManagementConsole;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Console.Common;
using Obvilix.Console.MMC;
using Obvilix.Console.SDK;
using Obvilix.Server.Common;
using Obvilix.Server.TaskProcessor;
using Xunit;
using Action = Microsoft.ManagementConsole.Action;

namespace Obvilix.Tests
{
    /// <summary>
    /// CoreServer.exe, set up with the administrator admin, on a free loopback port with a
    /// data folder of its own; it can be stopped and started again on the same port and data.
    /// The console's data folders (under the user's local application data, and its reports under
    /// the user's application data) are temp folders meanwhile. With ownNetwork its network is the
    /// shipped workstations.xml moved to loopback addresses of its own (127.a.b.1-4), where no
    /// other server's agents answer.
    /// </summary>
    internal sealed class Server : IDisposable
    {
        public const string Password = "secret";

        private readonly string m_folder = Path.Combine(Path.GetTempPath(), "obvilix-tests", Guid.NewGuid().ToString("N"));
        private readonly string m_localData = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        private readonly string m_roamingData = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        private readonly string m_arguments = String.Empty;
        private Process m_process;

        public Server(bool ownNetwork = false)
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(m_folder, "console"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(m_folder, "console-roaming"));
            if (ownNetwork)
            {
                Random l_Random = new Random();
                string l_Network = Path.Combine(m_folder, "workstations.xml");
                Directory.CreateDirectory(m_folder);
                File.WriteAllText(l_Network, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "workstations.xml"))
                    .Replace("address=\"127.0.0.", "address=\"127." + l_Random.Next(20, 250) + "." + l_Random.Next(1, 250) + "."));
                m_arguments = " --workstations " + l_Network;
            }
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

        /// <param name="setUp">Whether the server starts as set up, with the administrator admin;
        /// otherwise it starts as its data folder says.</param>
        public void Start(bool setUp = true)
        {
            var l_Info = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CoreServer.exe"),
                "--port " + Port + (setUp ? " --admin admin --password " + Password : "") + m_arguments)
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
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", m_roamingData);
        }

        /// <summary>A file of the server's data folder.</summary>
        public string DataFile(string name)
        {
            return Path.Combine(m_folder, "server", name);
        }
    }

    /// <summary>
    /// The console's connection to a server, signed in as its administrator.
    /// </summary>
    internal sealed class AdminConnection : WcfObjectFactory
    {
        public AdminConnection(Server server)
            : base("localhost", server.Port)
        {
            UserName = "admin";
            Password = Server.Password;
        }
    }

    /// <summary>
    /// The console's task processor client on the administrator's connection: runs an action
    /// on a workstation now, as the console enqueues it, and gives the workstation's result.
    /// </summary>
    internal sealed class ServerTasks : TaskProcessorProxyClient, ITaskEventSubscriber
    {
        private readonly AutoResetEvent m_completed = new AutoResetEvent(false);
        private TaskId m_running;

        public ServerTasks(Server server)
            : base(new AdminConnection(server))
        {
            SubscribeToTaskEvents(null, ETaskEventType.ALLMASK, this);
        }

        public TaskActionResult Run(TaskActionParams action, WorkstationId workstation)
        {
            Task l_Task = new Task(action, new TaskWorkstations(new[] { new WorkstationInfo(workstation, workstation.ToString()) }), ETaskTense.Immediate);
            m_running = l_Task.Id;
            Assert.True(Enqueue(l_Task));
            Assert.True(m_completed.WaitOne(Mmc.TimeoutMs), "The task did not end.");
            return GetTaskWorkstationsStatus(l_Task.Id)[workstation].ActionResult;
        }

        public void OnTaskEvent(TaskId taskId, Task task, ETaskEventType taskEventType)
        {
            if (taskId == m_running && (taskEventType & ETaskEventType.TASK_COMPLETED) != 0)
            {
                m_completed.Set();
            }
        }
    }

    /// <summary>
    /// The synchronization context of a console's UI thread. Mono's Windows Forms context posts
    /// to the thread that made the first one, so on a later console's thread a BackgroundWorker
    /// (the progress dialogs) would never complete.
    /// </summary>
    internal sealed class UiContext : SynchronizationContext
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
    /// answers the 007 load-in's customization-code question with CustomizationCode, or with
    /// Cancel while that is null, whenever it comes.
    /// </summary>
    internal sealed class Mmc : IDisposable
    {
        public const int TimeoutMs = 120000;

        private readonly bool m_autoInstall = WindowsFormsSynchronizationContext.AutoInstall;
        private readonly Thread m_thread;
        private readonly System.Threading.Timer m_user;
        private readonly HashSet<Form> m_prompts = new HashSet<Form>();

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
            m_user = new System.Threading.Timer(state => AnswerCustomizationCode(), null, 200, 200);
        }

        public Form Window { get; private set; }

        internal ConsoleRootNode Root { get; private set; }

        /// <summary>Whether the node's actions pane offers the action named by the resource tag.</summary>
        public static bool Offers(ScopeNode node, string actionTag)
        {
            string l_Name = ConsoleResourceMgr.GetString(actionTag);
            return node.ActionsPaneItems.OfType<Action>().Any(action => action.DisplayName == l_Name);
        }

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

        /// <summary>Clicks the form's control of that name: a button, a check box, ...</summary>
        public void Click(Form form, string name)
        {
            Do(form, () =>
            {
                Control l_Control = form.Controls.Find(name, true).Single();
                if (l_Control is IButtonControl)
                {
                    ((IButtonControl)l_Control).PerformClick();
                    return;
                }
                typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(l_Control, new object[] { EventArgs.Empty });
            });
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

        /// <summary>The first node of the type (that the condition picks) in the scope tree, as soon as it is there.</summary>
        internal T Node<T>(Func<T, bool> which = null) where T : ScopeNode
        {
            return When(() => Descendants(Root).OfType<T>().FirstOrDefault(node => null == which || which(node)), "a " + typeof(T).Name);
        }

        /// <summary>Waits until the shown list holds these names (its first column), in any order.</summary>
        public void Lists(params string[] names)
        {
            When(() => Controls(Window).OfType<ListView>().SelectMany(list => list.Items.Cast<ListViewItem>()).Select(item => item.Text)
                .OrderBy(name => name).SequenceEqual(names.OrderBy(name => name)), "the list " + string.Join(", ", names));
        }

        /// <summary>A message box of the console that shows the text (Mono's box keeps it in msgbox_text).</summary>
        public Form Message(string text)
        {
            return Dialog<Form>(form => text == form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(form) as string);
        }

        /// <summary>Selects the node in the scope tree, as a click on it does, once the tree shows it.</summary>
        public void Select(ScopeNode node)
        {
            When(() =>
            {
                TreeView l_Tree = Controls(Window).OfType<TreeView>().Single();
                l_Tree.SelectedNode = Items(l_Tree.Nodes).FirstOrDefault(item => item.Tag == node) ?? l_Tree.SelectedNode;
                return null != l_Tree.SelectedNode && l_Tree.SelectedNode.Tag == node;
            }, "the node " + node.DisplayName + " in the tree");
            When(() => Buttons().Any(), "the actions pane");
        }

        /// <summary>
        /// Waits until the shown list holds just the rows given, in any order; a row is given by
        /// its first cells, joined by " | ".
        /// </summary>
        public void WhenRows(params string[] rows)
        {
            When(() =>
            {
                string[] l_Shown = Controls(Window).OfType<ListView>().Single().Items.Cast<ListViewItem>()
                    .Select(row => string.Join(" | ", row.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(cell => cell.Text)) + " | ").ToArray();
                return l_Shown.Length == rows.Length && rows.All(row => l_Shown.Any(shown => shown.StartsWith(row + " | ")));
            }, "the rows " + string.Join(", ", rows));
        }

        /// <summary>The node and every node below it in the scope tree (on the UI thread).</summary>
        public static IEnumerable<ScopeNode> Descendants(ScopeNode node)
        {
            return new[] { node }.Concat(node.Children.Cast<ScopeNode>().SelectMany(Descendants));
        }

        /// <summary>
        /// Clicks the item of the actions pane (an action or a verb) that shows the last text; the
        /// texts before it name, in their order in the pane, what it follows: a header (such as
        /// the selection's), a submenu.
        /// </summary>
        public void ClickPane(params string[] path)
        {
            // Found and clicked at once: the pane may be rebuilt in between.
            When(() =>
            {
                Button l_Button = PaneItem(path);
                l_Button?.PerformClick();
                return null != l_Button;
            }, "the pane item " + string.Join(" > ", path));
        }

        /// <summary>
        /// Selects the rows of the shown list that show the names, as ctrl-clicks on them do, until
        /// the actions pane shows the selection's actions (a list filled again meanwhile, as when
        /// a workstation's status comes in, has lost the selection).
        /// </summary>
        public void SelectRows(params string[] names)
        {
            string l_Header = names.Length == 1 ? names[0] : names.Length + " items selected";
            When(() =>
            {
                ListViewItem[] l_Rows = Controls(Window).OfType<ListView>().Where(list => list.Visible)
                    .SelectMany(list => list.Items.Cast<ListViewItem>()).ToArray();
                Array.ForEach(l_Rows, row => row.Selected = names.Contains(row.Text));
                return l_Rows.Count(row => row.Selected) == names.Length && Controls(Window).OfType<Label>().Any(label => label.Visible && label.Text == l_Header);
            }, "the rows " + string.Join(", ", names) + " with the selection's actions");
        }

        /// <summary>The cells of the shown list's rows, first cell first; on the UI thread.</summary>
        public string[][] Rows()
        {
            return Controls(Window).OfType<ListView>().SelectMany(list => list.Items.Cast<ListViewItem>())
                .Select(item => item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(cell => cell.Text).ToArray()).ToArray();
        }

        /// <summary>The titles of the shown list's columns; on the UI thread.</summary>
        public string[] Columns()
        {
            return Controls(Window).OfType<ListView>().SelectMany(list => list.Columns.Cast<ColumnHeader>()).Select(column => column.Text).ToArray();
        }

        /// <summary>Whether the actions pane shows an item (an action or a verb) with the text; on the UI thread.</summary>
        public bool PaneOffers(string text)
        {
            return Buttons().Any(button => button.Text == text && button.Enabled);
        }

        /// <summary>The server node that shows the connection, connected, with its children.</summary>
        internal CoreServerNode Connected()
        {
            return When(() => Root.ServerNodes.FirstOrDefault(node => node.Initialized && node.Children.Count == 3), "a connected server node");
        }

        /// <summary>
        /// Restarts the server of the connected node: the node reconnects meanwhile, offering
        /// Stop Reconnecting, and is connected again once the server is back.
        /// </summary>
        internal void Restart(Server server, CoreServerNode node)
        {
            server.Stop();
            try
            {
                When(() => Offers(node, "tag_csn_StopReconnectActionName") && node.DisplayName.Contains(ConsoleResourceMgr.GetString("tag_csn_Reconnecting")), "the reconnecting node");
            }
            finally
            {
                server.Start();
            }

            Assert.Same(node, Connected());
            When(() => !Offers(node, "tag_csn_StopReconnectActionName") && !Application.OpenForms.OfType<ProgressForm>().Any(form => form.Visible), "the end of reconnecting");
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
        /// Closes the console once no dialog of it is open and its modal loop has ended (closed
        /// meanwhile, the window would leave its message loop running: Mono closes no window that
        /// a modal dialog disables); a dialog that a failed test left open is cancelled. A dialog
        /// closed by a posted click ends its loop only at the next message of a window (Mono runs
        /// posted calls within the wait for one): the window repaints meanwhile.
        /// </summary>
        public void Dispose()
        {
            m_user.Dispose();
            Stopwatch l_Watch = Stopwatch.StartNew();
            while (Ui(() => { Window.Invalidate(); return !Window.Enabled || Application.OpenForms.OfType<Form>().Any(form => form != Window && form.Visible); }) && l_Watch.ElapsedMilliseconds < TimeoutMs)
            {
                Thread.Sleep(1000);
                Cancel<Form>();
            }
            Do(Window, Window.Close);
            // A message loop that the console nests while it finishes a connection can take the
            // closed window's quit message, and Mono posts another only to the window, which is
            // gone: the window's thread is ended. A window that a dialog disabled meanwhile
            // refused to close: it is closed once more.
            l_Watch.Restart();
            while (!m_thread.Join(5000) && l_Watch.ElapsedMilliseconds < TimeoutMs)
            {
                if (Window.IsDisposed)
                {
                    m_thread.Abort();
                }
                else
                {
                    Cancel<Form>();
                    try
                    {
                        Do(Window, () => Window.Close());
                    }
                    catch (InvalidOperationException)
                    {
                        // Closed meanwhile.
                    }
                }
            }
            Assert.False(m_thread.IsAlive, "The console does not close: " + (Window.IsDisposed ? "closed" : Window.Enabled ? "enabled" : "disabled"));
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

        private Button PaneItem(string[] path)
        {
            Control[] l_Items = Controls(Window).Where(item => (item is Button || item is Label) && item.Visible).ToArray();
            int l_At = 0;
            foreach (string l_Text in path.Take(path.Length - 1))
            {
                l_At = 1 + Array.FindIndex(l_Items, l_At, item => item.Text == l_Text || item.Text == l_Text + " \u25B8");
                if (0 == l_At)
                {
                    return null;
                }
            }
            return l_Items.Skip(l_At).OfType<Button>().FirstOrDefault(button => button.Text == path.Last() && button.Enabled);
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
                if (l_Watch.ElapsedMilliseconds >= TimeoutMs)
                {
                    Assert.True(false, "No " + what + " in " + TimeoutMs / 1000 + " s. Shown: " + string.Join(" / ", Application.OpenForms.OfType<Form>().Where(form => form.Visible)
                        .Select(form => form.Text + ": " + string.Join(" ", Controls(form).OfType<Label>().Where(label => label.Visible).Select(label => label.Text)))));
                }
                Thread.Sleep(100);
            }
            return l_Value;
        }

        /// <summary>The control's controls, their controls and so on.</summary>
        public static Control[] Controls(Control control)
        {
            return control.Controls.Cast<Control>().SelectMany(child => new[] { child }.Concat(Controls(child))).ToArray();
        }

        private static TreeNode[] Items(TreeNodeCollection items)
        {
            return items.Cast<TreeNode>().SelectMany(item => new[] { item }.Concat(Items(item.Nodes))).ToArray();
        }

        /// <summary>The code the user answers the customization-code question with.</summary>
        public string CustomizationCode { get; set; }

        /// <summary>How often the customization-code question came while CustomizationCode was set.</summary>
        public int CustomizationPrompts
        {
            get { return m_prompts.Count; }
        }

        /// <summary>The form's control of that name.</summary>
        public static T Find<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true).Single();
        }

        /// <summary>The node's property sheet, on the tab of that title, once its Properties verb was clicked.</summary>
        public Form Sheet(ScopeNode node, string tab)
        {
            Form l_Sheet = Dialog<Form>(form => form.Text == node.DisplayName + " Properties");
            When(() =>
            {
                TabControl l_Tabs = l_Sheet.Controls.OfType<TabControl>().Single();
                l_Tabs.SelectedTab = l_Tabs.TabPages.Cast<TabPage>().Single(page => page.Text == tab);
                return true;
            }, "the tab " + tab);
            return l_Sheet;
        }

        /// <summary>Clicks the form's button that shows the text (OK, Cancel of a sheet), once it is enabled.</summary>
        public void Press(Form form, string text)
        {
            Do(form, When(() => Controls(form).OfType<Button>().FirstOrDefault(button => button.Text == text && button.Visible && button.Enabled), "the button " + text).PerformClick);
        }

        /// <summary>
        /// What the system's opener (xdg-open) is handed while the action runs: a script that
        /// notes it stands in for the opener.
        /// </summary>
        public string Opened(MethodInvoker action)
        {
            string l_Folder = Path.Combine(Path.GetTempPath(), "obvilix-tests", Guid.NewGuid().ToString("N"));
            string l_Opened = Path.Combine(l_Folder, "opened.txt");
            Directory.CreateDirectory(l_Folder);
            File.WriteAllText(Path.Combine(l_Folder, "xdg-open"), "#!/bin/sh\necho \"$1\" > " + l_Opened + ".new\nmv " + l_Opened + ".new " + l_Opened + "\n");
            Process.Start("chmod", "+x " + Path.Combine(l_Folder, "xdg-open")).WaitForExit();
            string l_Path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", l_Folder + ":" + l_Path);
            try
            {
                action();
                When(() => File.Exists(l_Opened), "the opener handed something");
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", l_Path);
            }
            return File.ReadAllText(l_Opened).Trim();
        }

        private void AnswerCustomizationCode()
        {
            if (null == CustomizationCode)
            {
                Cancel<CustomizationCodeDlg>();
                return;
            }
            try
            {
                Window.BeginInvoke((MethodInvoker)(() =>
                {
                    foreach (CustomizationCodeDlg l_Prompt in Application.OpenForms.OfType<CustomizationCodeDlg>().Where(f => f.Visible && m_prompts.Add(f)).ToArray())
                    {
                        Controls(l_Prompt).OfType<TextBox>().ToList().ForEach(box => box.Text = CustomizationCode);
                        Do(l_Prompt, ((Button)l_Prompt.AcceptButton).PerformClick);
                    }
                }));
            }
            catch (Exception)
            {
                // The window closes.
            }
        }
    }
}
