// Stand-in for the MMC 3.0 host: the console window that plays MMC (scope tree, result view,
// actions pane, status bar) and runs the snap-in's handlers on its UI thread.

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace Microsoft.ManagementConsole
{
    /// <summary>
    /// The console window. The scope tree is on the left (expanding or selecting a node runs
    /// its OnExpand once; selecting shows its default view), the view in the middle and the
    /// actions pane on the right: the node's actions, its view's actions and enabled verbs, then
    /// the list selection's actions and verbs. Model objects report changes from any thread
    /// through Request; the window redraws once per message-loop turn.
    /// </summary>
    internal sealed class ConsoleWindow : Form
    {
        #region Constants and shared state

        internal const int TreeFlag = 1;
        internal const int PaneFlag = 2;
        internal const int ViewFlag = 4;
        internal const int ListFlag = 8;
        internal const int ImagesFlag = 16;

        private static volatile ConsoleWindow s_instance;
        private static Dictionary<string, byte[]> s_clipboard;
        private static DragAndDropVerb s_clipboardVerb;

        private static readonly StandardVerbs[] s_scopeVerbs = { StandardVerbs.Refresh, StandardVerbs.Delete, StandardVerbs.Rename, StandardVerbs.Properties, StandardVerbs.Paste, StandardVerbs.Print };
        private static readonly StandardVerbs[] s_selectionVerbs = { StandardVerbs.Copy, StandardVerbs.Cut, StandardVerbs.Delete };

        private delegate void ItemHandler(Action action);

        private delegate void StatusHandler(AsyncStatus status);

        #endregion

        #region Fields

        private SnapIn m_snapIn;
        private readonly TreeView m_tree = new TreeView();
        private readonly Label m_header = new Label();
        private readonly Panel m_viewHost = new Panel();
        private readonly FlowLayoutPanel m_pane = new FlowLayoutPanel();
        private readonly SplitContainer m_outer = new SplitContainer();
        private readonly SplitContainer m_inner = new SplitContainer();
        private readonly ToolStripStatusLabel m_statusText = new ToolStripStatusLabel();
        private readonly ToolStripProgressBar m_progress = new ToolStripProgressBar();
        private readonly ImageList m_images = new ImageList();
        private readonly ToolTip m_toolTip = new ToolTip();
        private readonly Dictionary<ScopeNode, TreeNode> m_treeNodes = new Dictionary<ScopeNode, TreeNode>();
        private volatile ScopeNode m_selected;
        private volatile View m_view;
        private ViewDescription m_shownDescription;
        private Control m_viewControl;
        private object m_statusOwner;
        private int m_queued;

        #endregion

        private ConsoleWindow()
        {
            Text = "Console";
            Size = new Size(1100, 720);
            m_images.ColorDepth = ColorDepth.Depth32Bit;
            m_images.ImageSize = new Size(16, 16);

            m_tree.Dock = DockStyle.Fill;
            m_tree.HideSelection = false;
            m_tree.ImageList = m_images;
            m_tree.BeforeExpand += OnTreeBeforeExpand;
            m_tree.AfterSelect += (sender, e) => ShowNode(e.Node == null ? null : e.Node.Tag as ScopeNode, false);

            m_header.Dock = DockStyle.Top;
            m_header.Height = 26;
            m_header.TextAlign = ContentAlignment.MiddleLeft;
            m_header.BackColor = Color.FromArgb(214, 222, 236);
            m_header.Font = new Font(Font, FontStyle.Bold);
            m_viewHost.Dock = DockStyle.Fill;

            m_pane.Dock = DockStyle.Fill;
            m_pane.FlowDirection = FlowDirection.TopDown;
            m_pane.WrapContents = false;
            m_pane.AutoScroll = true;
            m_pane.Resize += (sender, e) => Queue(PaneFlag);

            m_outer.Dock = DockStyle.Fill;
            m_outer.FixedPanel = FixedPanel.Panel1;
            m_outer.Panel1.Controls.Add(m_tree);
            m_outer.Panel2.Controls.Add(m_inner);
            m_inner.Dock = DockStyle.Fill;
            m_inner.FixedPanel = FixedPanel.Panel2;
            m_inner.Panel1.Controls.Add(m_viewHost);
            m_inner.Panel1.Controls.Add(m_header);
            m_inner.Panel2.Controls.Add(m_pane);

            StatusStrip status = new StatusStrip();
            m_statusText.Spring = true;
            m_statusText.Font = Font;
            m_statusText.TextAlign = ContentAlignment.MiddleLeft;
            m_progress.Visible = false;
            status.Items.AddRange(new ToolStripItem[] { m_statusText, m_progress });

            Controls.Add(m_outer);
            Controls.Add(status);
            CreateHandle();
        }

        #region Host

        internal static ConsoleWindow Instance
        {
            get { return s_instance; }
        }

        /// <summary>
        /// Opens the console on a new instance of the snap-in type: OnInitialize when the window
        /// loads, OnShutdown when it closes. An exception that a handler of the snap-in's dialogs
        /// lets out is shown like MMC does, and the console goes on.
        /// </summary>
        internal static void Run(Type snapInType)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            ConsoleWindow window = new ConsoleWindow();
            s_instance = window;
            window.m_snapIn = (SnapIn)Activator.CreateInstance(snapInType, true);
            ThreadExceptionEventHandler report = (sender, e) => ShowError(e.Exception);
            ClickFocus clickFocus = new ClickFocus();
            Application.ThreadException += report;
            Application.AddMessageFilter(clickFocus);
            try
            {
                Application.Run(window);
            }
            finally
            {
                Application.RemoveMessageFilter(clickFocus);
                Application.ThreadException -= report;
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            m_outer.SplitterDistance = 250;
            m_inner.SplitterDistance = Math.Max(100, m_inner.Width - 240);
            Guard(m_snapIn.DoInitialize);
            Flush();
            ScopeNode root = m_snapIn.RootNode;
            TreeNode item;
            if (root != null && m_treeNodes.TryGetValue(root, out item))
            {
                item.Expand();
                m_tree.SelectedNode = item;
            }
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            ShowNode(null, false);
            AsyncStatus status = new AsyncStatus();
            Guard(() => m_snapIn.DoShutdown(status));
            s_instance = null;
            base.OnFormClosed(e);
        }

        /// <summary>
        /// Mono gives a dialog the focus back, once a dialog it opened has closed, only through a
        /// window manager; where none runs (Xvfb), a click on its controls leaves it without the
        /// focus (a list then selects a row that it hides, as a list without the focus does). A
        /// click gives the form under it the focus, as a window manager would.
        /// </summary>
        private sealed class ClickFocus : IMessageFilter
        {
            private const int WM_LBUTTONDOWN = 0x201;

            public bool PreFilterMessage(ref Message m)
            {
                Control control = WM_LBUTTONDOWN == m.Msg ? Control.FromHandle(m.HWnd) : null;
                Form form = control == null ? null : control.FindForm();
                if (form != null && !form.ContainsFocus)
                {
                    form.Focus();
                }
                return false;
            }
        }

        #endregion

        #region Threading and change requests

        /// <summary>True on a thread other than the window's while the window is open.</summary>
        internal static bool IsOtherThread
        {
            get
            {
                ConsoleWindow window = s_instance;
                return window != null && window.IsHandleCreated && window.InvokeRequired;
            }
        }

        internal static ImageList Images
        {
            get
            {
                ConsoleWindow window = s_instance;
                return window == null ? null : window.m_images;
            }
        }

        /// <summary>Queues a method to the UI thread; without a window it is dropped.</summary>
        internal static void Post(MethodInvoker method)
        {
            ConsoleWindow window = s_instance;
            if (window != null && window.IsHandleCreated && !window.IsDisposed)
            {
                try
                {
                    window.BeginInvoke(method);
                }
                catch (InvalidOperationException)
                {
                    // The window closed meanwhile.
                }
            }
        }

        /// <summary>Asks for a redraw of the parts named by the flags.</summary>
        internal static void Request(int flags)
        {
            ConsoleWindow window = s_instance;
            if (window != null)
            {
                window.Queue(flags);
            }
        }

        internal static void ListChanged(MmcListView view)
        {
            ConsoleWindow window = s_instance;
            if (window != null && window.m_view == view)
            {
                window.Queue(ListFlag);
            }
        }

        internal static void ViewsChanged(ScopeNode node)
        {
            ConsoleWindow window = s_instance;
            if (window != null && window.m_selected == node)
            {
                window.Queue(ViewFlag);
            }
        }

        internal static void SelectNode(ScopeNode node)
        {
            Post(() =>
            {
                ConsoleWindow window = s_instance;
                if (window != null && node != null)
                {
                    window.Select(node);
                }
            });
        }

        private void Queue(int flags)
        {
            int old;
            do
            {
                old = m_queued;
                if ((old | flags) == old)
                {
                    return;
                }
            }
            while (Interlocked.CompareExchange(ref m_queued, old | flags, old) != old);
            if (old == 0)
            {
                Post(Flush);
            }
        }

        private void Flush()
        {
            int flags = Interlocked.Exchange(ref m_queued, 0);
            if (IsDisposed)
            {
                return;
            }
            if ((flags & ImagesFlag) != 0)
            {
                m_images.Images.Clear();
                m_images.Images.AddRange(m_snapIn.SmallImages.ToArray());
                m_tree.Refresh();
            }
            if ((flags & TreeFlag) != 0)
            {
                SyncTree();
            }
            ScopeNode selected = m_selected;
            if ((flags & ViewFlag) != 0 && selected != null && selected.ViewDescriptions.DefaultDescription != m_shownDescription)
            {
                ShowNode(selected, true);
            }
            else if ((flags & (ListFlag | TreeFlag | ImagesFlag)) != 0 && m_view is MmcListView)
            {
                ((MmcListView)m_view).RefreshList();
            }
            if ((flags & (PaneFlag | TreeFlag)) != 0)
            {
                RebuildPane();
            }
        }

        #endregion

        #region Scope tree

        private void SyncTree()
        {
            ScopeNode root = m_snapIn.RootNode;
            // The shown node's tree ancestors, to fall back on if the node leaves the tree.
            List<TreeNode> ancestors = new List<TreeNode>();
            TreeNode item;
            if (m_selected != null && m_treeNodes.TryGetValue(m_selected, out item))
            {
                for (item = item.Parent; item != null; item = item.Parent)
                {
                    ancestors.Add(item);
                }
            }
            m_tree.BeginUpdate();
            try
            {
                SyncLevel(m_tree.Nodes, root == null ? new ScopeNode[0] : new ScopeNode[] { root });
            }
            finally
            {
                m_tree.EndUpdate();
                m_tree.Invalidate();
            }
            Text = root == null ? "Console" : root.DisplayName + " - Console";
            m_header.Text = m_selected == null ? string.Empty : m_selected.DisplayName;
            if (m_selected != null && !m_treeNodes.ContainsKey(m_selected))
            {
                item = ancestors.FirstOrDefault(ancestor => m_treeNodes.ContainsValue(ancestor));
                if (item != null)
                {
                    m_tree.SelectedNode = item;
                }
                ShowNode(item == null ? null : (ScopeNode)item.Tag, false);
            }
        }

        /// <summary>Makes the tree items match the nodes, reusing each node's item.</summary>
        private void SyncLevel(TreeNodeCollection items, ScopeNode[] nodes)
        {
            for (int i = 0; i < nodes.Length; i++)
            {
                ScopeNode node = nodes[i];
                TreeNode item;
                if (!m_treeNodes.TryGetValue(node, out item))
                {
                    item = new TreeNode();
                    item.Tag = node;
                    m_treeNodes[node] = item;
                }
                if (i >= items.Count || items[i] != item)
                {
                    if (item.TreeView != null)
                    {
                        item.Remove();
                    }
                    items.Insert(i, item);
                }
                if (item.Text != (node.DisplayName ?? string.Empty))
                {
                    item.Text = node.DisplayName ?? string.Empty;
                }
                item.ImageIndex = node.ImageIndex;
                item.SelectedImageIndex = node.SelectedImageIndex;

                ScopeNode[] children = node.Children.ToArray();
                if (children.Length == 0 && !node.m_expanded && !node.m_hideExpandIcon)
                {
                    // A placeholder shows the expand icon until OnExpand has run.
                    if (item.Nodes.Count != 1 || item.Nodes[0].Tag != null)
                    {
                        SyncLevel(item.Nodes, children);
                        item.Nodes.Add(new TreeNode());
                    }
                }
                else
                {
                    SyncLevel(item.Nodes, children);
                }
            }
            while (items.Count > nodes.Length)
            {
                Forget(items[nodes.Length]);
                items.RemoveAt(nodes.Length);
            }
        }

        private void Forget(TreeNode item)
        {
            ScopeNode node = item.Tag as ScopeNode;
            TreeNode known;
            if (node != null && m_treeNodes.TryGetValue(node, out known) && known == item)
            {
                m_treeNodes.Remove(node);
            }
            foreach (TreeNode child in item.Nodes)
            {
                Forget(child);
            }
        }

        private void OnTreeBeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            ScopeNode node = e.Node.Tag as ScopeNode;
            if (node != null && !node.m_expanded)
            {
                Expand(node);
            }
        }

        private void Expand(ScopeNode node)
        {
            RunAsync(node.DoExpand);
            SyncTree();
        }

        private void Select(ScopeNode node)
        {
            SyncTree();
            TreeNode item;
            if (!m_treeNodes.TryGetValue(node, out item))
            {
                return;
            }
            if (m_tree.SelectedNode == item)
            {
                ShowNode(node, true);
            }
            else
            {
                item.EnsureVisible();
                m_tree.SelectedNode = item;
            }
        }

        #endregion

        #region Result view

        /// <summary>Shows the node's default view (reload: even if the node is shown already).</summary>
        private void ShowNode(ScopeNode node, bool reload)
        {
            if (node == m_selected && !reload)
            {
                return;
            }
            CloseView();
            ScopeNode previous = m_selected;
            m_selected = node;
            if (previous != null && previous != node)
            {
                Guard(() => previous.RaiseActionsActivated(false));
            }
            if (node != null)
            {
                if (!node.m_expanded)
                {
                    Expand(node);
                }
                if (previous != node)
                {
                    Guard(() => node.RaiseActionsActivated(true));
                }
                OpenView(node);
            }
            m_header.Text = node == null ? string.Empty : node.DisplayName;
            RebuildPane();
        }

        private void OpenView(ScopeNode node)
        {
            ViewDescription description = node.ViewDescriptions.DefaultDescription;
            m_shownDescription = description;
            try
            {
                View view = description == null ? new MmcListView() : (View)Activator.CreateInstance(description.ViewType ?? description.DefaultViewType, true);
                view.m_scopeNode = node;
                view.Setup(description);
                m_view = view;
                RunAsync(view.DoInitialize);
                m_viewControl = view.CreateControl();
                m_viewControl.Dock = DockStyle.Fill;
                m_viewHost.Controls.Add(m_viewControl);
                view.DoShow();
            }
            catch (Exception e)
            {
                ShowError(e);
            }
        }

        private void CloseView()
        {
            View view = m_view;
            m_view = null;
            if (view != null)
            {
                Guard(view.DoHide);
                Guard(view.DoShutdown);
            }
            if (m_viewControl != null)
            {
                m_viewHost.Controls.Remove(m_viewControl);
                m_viewControl.Dispose();
                m_viewControl = null;
            }
        }

        #endregion

        #region Actions pane

        private void RebuildPane()
        {
            m_pane.SuspendLayout();
            foreach (Control control in m_pane.Controls.Cast<Control>().ToArray())
            {
                control.Dispose();
            }
            ScopeNode node = m_selected;
            View view = m_view;
            if (node != null)
            {
                AddHeader(node.DisplayName);
                AddItems(node.ActionsPaneItems.ToArray(), 0, action => RunAsync(status => node.DoAction(action, status)));
                if (view != null)
                {
                    AddItems(view.ActionsPaneItems.ToArray(), 0, action => RunAsync(status => view.DoAction(action, status)));
                }
                AddVerbs(node.EnabledStandardVerbs, s_scopeVerbs, verb => NodeVerb(node, verb));
                AddHelp(node.HelpTopic);
                AddItems(node.ActionsPaneHelpItems.ToArray(), 0, action => RunAsync(status => node.DoAction(action, status)));
            }
            MmcListView list = view as MmcListView;
            if (list != null && list.SelectionData.m_active && list.SelectedNodes.Count > 0)
            {
                SelectionData data = list.SelectionData;
                AddHeader(list.SelectedNodes.Count == 1 ? list.SelectedNodes[0].DisplayName : list.SelectedNodes.Count + " items selected");
                AddItems(data.ActionsPaneItems.ToArray(), 0, action => RunAsync(status => list.DoSelectionAction(action, status)));
                AddVerbs(data.EnabledStandardVerbs, s_selectionVerbs, verb => SelectionVerb(list, verb));
                AddHelp(data.HelpTopic);
                AddItems(data.ActionsPaneHelpItems.ToArray(), 0, action => RunAsync(status => list.DoSelectionAction(action, status)));
            }
            m_pane.ResumeLayout();
        }

        private void AddItems(ActionsPaneItem[] items, int depth, ItemHandler handler)
        {
            foreach (ActionsPaneItem item in items)
            {
                Action action = item as Action;
                ActionGroup group = item as ActionGroup;
                if (action != null)
                {
                    string prefix = action.Checked ? "\u2713 " : action.Bulleted ? "\u2022 " : string.Empty;
                    Button button = AddButton(prefix + action.DisplayName, depth, () => handler(action));
                    button.Enabled = action.Enabled;
                    m_toolTip.SetToolTip(button, action.Description);
                    if (action.ImageIndex >= 0 && action.ImageIndex < m_images.Images.Count)
                    {
                        button.Image = m_images.Images[action.ImageIndex];
                    }
                }
                else if (group != null)
                {
                    AddButton(group.DisplayName + " \u25B8", depth, null).Enabled = false;
                    AddItems(group.Items.ToArray(), depth + 1, handler);
                }
                else
                {
                    Label line = new Label();
                    line.BorderStyle = BorderStyle.Fixed3D;
                    line.Size = new Size(m_pane.ClientSize.Width - 30, 2);
                    line.Margin = new Padding(12, 3, 3, 3);
                    m_pane.Controls.Add(line);
                }
            }
        }

        private void AddVerbs(StandardVerbs enabled, StandardVerbs[] verbs, Action<StandardVerbs> handler)
        {
            foreach (StandardVerbs verb in verbs)
            {
                if ((enabled & verb) != 0 && (verb != StandardVerbs.Paste || s_clipboard != null))
                {
                    AddButton(verb.ToString(), 0, () => handler(verb));
                }
            }
        }

        /// <summary>
        /// MMC's Help for a node or selection with a help topic: the system's viewer opens the
        /// topic (elsewhere than Windows, xdg-open).
        /// </summary>
        private void AddHelp(string helpTopic)
        {
            if (!string.IsNullOrEmpty(helpTopic))
            {
                AddButton("Help", 0, () =>
                {
                    if (PlatformID.Unix != Environment.OSVersion.Platform)
                    {
                        Help.ShowHelp(this, helpTopic);
                        return;
                    }
                    Process.Start(new ProcessStartInfo("xdg-open", "\"" + helpTopic + "\"") { UseShellExecute = false }).Dispose();
                });
            }
        }

        private void AddHeader(string text)
        {
            Label header = new Label();
            header.Text = text;
            header.Font = m_header.Font;
            header.BackColor = m_header.BackColor;
            header.TextAlign = ContentAlignment.MiddleLeft;
            header.Size = new Size(m_pane.ClientSize.Width - 8, 22);
            header.Margin = new Padding(2, 6, 2, 2);
            m_pane.Controls.Add(header);
        }

        /// <summary>A pane button; its click is posted so that the pane can be rebuilt meanwhile.</summary>
        private Button AddButton(string text, int depth, MethodInvoker click)
        {
            Button button = new Button();
            button.Text = text;
            button.FlatStyle = FlatStyle.Flat;
            button.FlatAppearance.BorderSize = 0;
            button.TextAlign = ContentAlignment.MiddleLeft;
            button.ImageAlign = ContentAlignment.MiddleLeft;
            button.TextImageRelation = TextImageRelation.ImageBeforeText;
            button.AutoEllipsis = true;
            button.Margin = new Padding(10 + 14 * depth, 0, 2, 0);
            button.Size = new Size(Math.Max(60, m_pane.ClientSize.Width - 30 - 14 * depth), 22);
            if (click != null)
            {
                button.Click += (sender, e) => Post(() => Guard(click));
            }
            m_pane.Controls.Add(button);
            return button;
        }

        private static void RunAsync(StatusHandler handler)
        {
            AsyncStatus status = new AsyncStatus();
            Guard(() => handler(status));
            status.Finish();
        }

        private void NodeVerb(ScopeNode node, StandardVerbs verb)
        {
            switch (verb)
            {
                case StandardVerbs.Refresh:
                    RunAsync(node.DoRefresh);
                    break;
                case StandardVerbs.Delete:
                    node.DoDelete();
                    break;
                case StandardVerbs.Rename:
                    string name = Prompt("Rename", node.DisplayName);
                    if (name != null)
                    {
                        node.DoRename(name);
                    }
                    break;
                case StandardVerbs.Properties:
                    node.ShowPropertySheet(node.DisplayName + " Properties");
                    break;
                case StandardVerbs.Paste:
                    Dictionary<string, byte[]> data = s_clipboard;
                    DragAndDropVerb pasteType = s_clipboardVerb;
                    if (data != null && node.DoPaste(new SharedData(data), pasteType) && pasteType == DragAndDropVerb.Move)
                    {
                        s_clipboard = null;
                        Queue(PaneFlag);
                    }
                    break;
                case StandardVerbs.Print:
                    node.DoPrint();
                    break;
            }
        }

        private void SelectionVerb(MmcListView list, StandardVerbs verb)
        {
            switch (verb)
            {
                case StandardVerbs.Copy:
                    SetClipboard(list.SelectionData.m_sharedData, DragAndDropVerb.None);
                    break;
                case StandardVerbs.Cut:
                    RunAsync(list.DoCut);
                    break;
                case StandardVerbs.Delete:
                    list.DoDelete();
                    break;
            }
        }

        internal static void SetClipboard(WritableSharedData data, DragAndDropVerb verb)
        {
            s_clipboard = data == null ? new Dictionary<string, byte[]>() : data.Snapshot();
            s_clipboardVerb = verb;
            Request(PaneFlag);
        }

        private string Prompt(string title, string text)
        {
            using (Form form = new Form())
            {
                form.Text = title;
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.StartPosition = FormStartPosition.CenterParent;
                form.MinimizeBox = false;
                form.MaximizeBox = false;
                form.ShowInTaskbar = false;
                form.ClientSize = new Size(360, 80);
                TextBox box = new TextBox();
                box.Text = text;
                box.SetBounds(10, 10, 340, 22);
                Button ok = new Button();
                ok.Text = "OK";
                ok.DialogResult = DialogResult.OK;
                ok.SetBounds(190, 44, 75, 26);
                Button cancel = new Button();
                cancel.Text = "Cancel";
                cancel.DialogResult = DialogResult.Cancel;
                cancel.SetBounds(275, 44, 75, 26);
                form.Controls.AddRange(new Control[] { box, ok, cancel });
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                return form.ShowDialog(this) == DialogResult.OK ? box.Text : null;
            }
        }

        #endregion

        #region Status bar, dialogs and errors

        internal static void ShowStatus(object owner, string title, int workProcessed, int totalWork, string text)
        {
            string line = string.Join(": ", new string[] { title, text }.Where(part => !string.IsNullOrEmpty(part)));
            int percent = totalWork > 0 ? Math.Max(0, Math.Min(100, workProcessed * 100 / totalWork)) : -1;
            Post(() =>
            {
                ConsoleWindow window = s_instance;
                if (window != null)
                {
                    window.m_statusOwner = owner;
                    window.m_statusText.Text = line;
                    window.m_progress.Visible = percent >= 0;
                    window.m_progress.Value = Math.Max(0, percent);
                }
            });
        }

        internal static void EndStatus(object owner, string message, bool succeeded)
        {
            Post(() =>
            {
                ConsoleWindow window = s_instance;
                if (window != null && (owner == window.m_statusOwner || !string.IsNullOrEmpty(message)))
                {
                    window.m_statusOwner = null;
                    window.m_progress.Visible = false;
                    window.m_statusText.Text = message;
                }
            });
        }

        /// <summary>Shows a dialog modally over the owner (default: the window), on the UI thread.</summary>
        internal static DialogResult ShowModal(Func<IWin32Window, DialogResult> show, IWin32Window owner)
        {
            ConsoleWindow window = s_instance;
            if (window != null && window.IsHandleCreated && window.InvokeRequired)
            {
                return (DialogResult)window.Invoke(new Func<DialogResult>(() => show(owner ?? window)));
            }
            return show(owner ?? (window != null && window.Visible ? window : null));
        }

        /// <summary>Runs a snap-in handler; an exception is reported like MMC does, not rethrown.</summary>
        internal static void Guard(MethodInvoker method)
        {
            try
            {
                method();
            }
            catch (Exception e)
            {
                ShowError(e);
            }
        }

        internal static bool Guard(Func<bool> method)
        {
            try
            {
                return method();
            }
            catch (Exception e)
            {
                ShowError(e);
                return false;
            }
        }

        private static void ShowError(Exception e)
        {
            Trace(e);
            Exception shown = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
            ShowModal(owner => MessageBox.Show(owner, shown.Message, "Snap-in error", MessageBoxButtons.OK, MessageBoxIcon.Error), null);
        }

        internal static void Trace(Exception e)
        {
            System.Console.Error.WriteLine("mmc: " + e);
        }

        #endregion
    }
}
