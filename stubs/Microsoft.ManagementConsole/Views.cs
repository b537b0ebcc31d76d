// Stand-in for the MMC 3.0 framework (Microsoft.ManagementConsole.dll): the views of the result
// pane, their columns and the view descriptions that the console window creates them from.

using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Microsoft.ManagementConsole
{
    /// <summary>
    /// Base of the result pane's views. The console window creates a view from the selected
    /// scope node's default view description, calls OnInitialize and OnShow, and OnHide and
    /// OnShutdown when another node is selected or the view is reloaded.
    /// </summary>
    public abstract class View
    {
        internal ScopeNode m_scopeNode;
        private readonly ActionsPaneItemCollection m_actionsPaneItems = new ActionsPaneItemCollection();

        internal View()
        {
        }

        #region Properties

        public SnapIn SnapIn
        {
            get { return SnapInBase.s_current as SnapIn; }
        }

        public ScopeNode ScopeNode
        {
            get { return m_scopeNode; }
        }

        public ActionsPaneItemCollection ActionsPaneItems
        {
            get { return m_actionsPaneItems; }
        }

        #endregion

        /// <summary>Selects the node in the scope tree; selecting the shown node reloads its view.</summary>
        public void SelectScopeNode(ScopeNode node)
        {
            ConsoleWindow.SelectNode(node);
        }

        #region Overridables

        protected virtual void OnInitialize(AsyncStatus status)
        {
        }

        protected virtual void OnShutdown(SyncStatus status)
        {
        }

        protected virtual void OnShow()
        {
        }

        protected virtual void OnHide()
        {
        }

        protected virtual void OnAction(Action action, AsyncStatus status)
        {
        }

        #endregion

        #region Calls from the console window

        internal virtual void Setup(ViewDescription description)
        {
        }

        internal abstract Control CreateControl();

        internal void DoInitialize(AsyncStatus status)
        {
            OnInitialize(status);
        }

        internal void DoShutdown()
        {
            OnShutdown(new SyncStatus());
        }

        internal void DoShow()
        {
            OnShow();
        }

        internal void DoHide()
        {
            OnHide();
        }

        internal void DoAction(Action action, AsyncStatus status)
        {
            OnAction(action, status);
        }

        #endregion
    }

    /// <summary>
    /// Compares result nodes by the column given last to SetColumnIndex; a list view's Sorter
    /// that implements it sorts the columns the user clicks.
    /// </summary>
    public interface IResultNodeComparer : IComparer
    {
        void SetColumnIndex(int index);
    }

    /// <summary>
    /// A list of result nodes (and, unless excluded, the scope node's children) in columns.
    /// Selecting items calls OnSelectionChanged; the selection's actions and verbs come from
    /// SelectionData.
    /// </summary>
    public class MmcListView : View
    {
        #region Fields

        private readonly MmcListViewColumnCollection m_columns;
        private readonly ResultNodeCollection m_resultNodes;
        private readonly SelectedNodeCollection m_selectedNodes = new SelectedNodeCollection();
        private readonly SelectionData m_selectionData = new SelectionData();
        private MmcListViewOptions m_options;
        private string m_descriptionBarText;

        private Label m_bar;
        private ListView m_list;
        private int[] m_visibleColumns = new int[0];
        private string m_columnSignature;
        private int m_sortColumn = -1;
        private bool m_sortDescending;
        private bool m_filling;
        private bool m_checkQueued;

        #endregion

        public MmcListView()
        {
            m_columns = new MmcListViewColumnCollection(this);
            m_resultNodes = new ResultNodeCollection(this);
        }

        #region Properties

        public SelectionData SelectionData
        {
            get { return m_selectionData; }
        }

        public MmcListViewColumnCollection Columns
        {
            get { return m_columns; }
        }

        public ResultNodeCollection ResultNodes
        {
            get { return m_resultNodes; }
        }

        public SelectedNodeCollection SelectedNodes
        {
            get { return m_selectedNodes; }
        }

        public MmcListViewMode Mode { get; set; }

        public string DescriptionBarText
        {
            get { return m_descriptionBarText; }
            set
            {
                m_descriptionBarText = value;
                NotifyListChanged();
            }
        }

        public IComparer Sorter { get; set; }

        #endregion

        #region Overridables

        protected virtual void OnSelectionChanged(SyncStatus status)
        {
        }

        protected virtual void OnSelectionAction(Action action, AsyncStatus status)
        {
        }

        /// <summary>Puts the selection's shared data on the console's clipboard, to be moved by Paste.</summary>
        protected virtual void OnCut(object selectionObject, AsyncStatus status)
        {
            ConsoleWindow.SetClipboard(m_selectionData.m_sharedData, DragAndDropVerb.Move);
        }

        protected virtual void OnDelete(SyncStatus status)
        {
        }

        internal void DoSelectionAction(Action action, AsyncStatus status)
        {
            OnSelectionAction(action, status);
        }

        internal void DoCut(AsyncStatus status)
        {
            OnCut(m_selectionData.m_selectionObject, status);
        }

        internal void DoDelete()
        {
            OnDelete(new SyncStatus());
        }

        #endregion

        #region List control

        internal override void Setup(ViewDescription description)
        {
            MmcListViewDescription listDescription = description as MmcListViewDescription;
            if (listDescription != null)
            {
                m_options = listDescription.Options;
            }
        }

        internal void NotifyListChanged()
        {
            ConsoleWindow.ListChanged(this);
        }

        internal override Control CreateControl()
        {
            Panel panel = new Panel();
            m_bar = new Label();
            m_bar.Dock = DockStyle.Top;
            m_bar.Height = 20;
            m_bar.TextAlign = ContentAlignment.MiddleLeft;
            m_list = new ListView();
            m_list.Dock = DockStyle.Fill;
            m_list.View = System.Windows.Forms.View.Details;
            m_list.FullRowSelect = true;
            m_list.HideSelection = false;
            m_list.MultiSelect = (m_options & MmcListViewOptions.SingleSelect) == 0;
            m_list.SmallImageList = ConsoleWindow.Images;
            m_list.SelectedIndexChanged += (sender, e) =>
            {
                if (!m_filling)
                {
                    QueueSelectionCheck();
                }
            };
            m_list.ColumnClick += (sender, e) => SortBy(m_visibleColumns[e.Column]);
            m_list.DoubleClick += (sender, e) =>
            {
                ListViewItem item = m_list.FocusedItem;
                if (item != null && item.Tag is ScopeNode)
                {
                    SelectScopeNode((ScopeNode)item.Tag);
                }
            };
            panel.Controls.Add(m_list);
            panel.Controls.Add(m_bar);
            RefreshList();
            return panel;
        }

        /// <summary>Redraws columns and items from the model, keeping the selection. UI thread only.</summary>
        internal void RefreshList()
        {
            if (m_list == null || m_list.IsDisposed)
            {
                return;
            }
            m_bar.Text = m_descriptionBarText;
            m_bar.Visible = !string.IsNullOrEmpty(m_descriptionBarText);

            MmcListViewColumn[] columns = m_columns.ToArray();
            if (columns.Length == 0)
            {
                columns = new MmcListViewColumn[] { new MmcListViewColumn("Name", 250) };
            }
            m_visibleColumns = Enumerable.Range(0, columns.Length).Where(i => columns[i].Visible).ToArray();
            string signature = string.Join("|", m_visibleColumns.Select(i => columns[i].Title + "/" + columns[i].Width));
            if (signature != m_columnSignature)
            {
                m_columnSignature = signature;
                m_list.Columns.Clear();
                foreach (int i in m_visibleColumns)
                {
                    m_list.Columns.Add(columns[i].Title, columns[i].Width);
                }
            }

            List<Node> nodes = new List<Node>();
            if ((m_options & MmcListViewOptions.ExcludeScopeNodes) == 0 && ScopeNode != null)
            {
                nodes.AddRange(ScopeNode.Children.ToArray());
            }
            nodes.AddRange(Sorted(m_resultNodes.ToArray()));

            HashSet<Node> selected = new HashSet<Node>(m_selectedNodes.Nodes);
            m_filling = true;
            m_list.BeginUpdate();
            try
            {
                m_list.Items.Clear();
                foreach (Node node in nodes)
                {
                    ListViewItem item = new ListViewItem(m_visibleColumns.Select(i => CellText(node, i)).ToArray());
                    item.Tag = node;
                    item.ImageIndex = node.ImageIndex;
                    m_list.Items.Add(item);
                    item.Selected = selected.Contains(node);
                }
            }
            finally
            {
                m_list.EndUpdate();
                m_filling = false;
            }
            QueueSelectionCheck();
        }

        private static string CellText(Node node, int column)
        {
            return (column == 0 ? node.DisplayName : node.SubItemDisplayNames.TextAt(column - 1)) ?? string.Empty;
        }

        private void SortBy(int column)
        {
            m_sortDescending = column == m_sortColumn && !m_sortDescending;
            m_sortColumn = column;
            RefreshList();
        }

        private ResultNode[] Sorted(ResultNode[] nodes)
        {
            int column = m_sortColumn;
            if (column < 0)
            {
                return nodes;
            }
            IComparer sorter = Sorter;
            IResultNodeComparer columnSorter = sorter as IResultNodeComparer;
            if (columnSorter != null)
            {
                columnSorter.SetColumnIndex(column);
            }
            Comparison<ResultNode> comparison;
            if (sorter != null)
            {
                comparison = (a, b) => sorter.Compare(a, b);
            }
            else
            {
                comparison = (a, b) => string.Compare(CellText(a, column), CellText(b, column), StringComparison.CurrentCultureIgnoreCase);
            }
            IComparer<ResultNode> comparer = Comparer<ResultNode>.Create(comparison);
            try
            {
                return (m_sortDescending ? nodes.OrderByDescending(n => n, comparer) : nodes.OrderBy(n => n, comparer)).ToArray();
            }
            catch (Exception e)
            {
                ConsoleWindow.Trace(e);
                return nodes;
            }
        }

        private void QueueSelectionCheck()
        {
            if (!m_checkQueued)
            {
                m_checkQueued = true;
                ConsoleWindow.Post(CheckSelection);
            }
        }

        /// <summary>Publishes a changed selection to SelectedNodes and OnSelectionChanged.</summary>
        private void CheckSelection()
        {
            m_checkQueued = false;
            if (m_list == null || m_list.IsDisposed)
            {
                return;
            }
            Node[] nodes = m_list.SelectedItems.Cast<ListViewItem>().Select(item => (Node)item.Tag).ToArray();
            if (nodes.SequenceEqual(m_selectedNodes.Nodes))
            {
                return;
            }
            m_selectedNodes.Nodes = nodes;
            ConsoleWindow.Guard(() => OnSelectionChanged(new SyncStatus()));
            ConsoleWindow.Request(ConsoleWindow.PaneFlag);
        }

        #endregion
    }

    /// <summary>
    /// A column of an MmcListView; column 0 shows DisplayName, column n SubItemDisplayNames[n-1].
    /// </summary>
    public class MmcListViewColumn
    {
        #region Fields

        internal MmcListView m_owner;
        private string m_title;
        private int m_width;
        private bool m_visible;

        #endregion

        public MmcListViewColumn(string title) : this(title, 150)
        {
        }

        public MmcListViewColumn(string title, int width) : this(title, width, MmcListViewColumnFormat.Left, true)
        {
        }

        public MmcListViewColumn(string title, int width, MmcListViewColumnFormat format, bool visible)
        {
            m_title = title;
            m_width = width;
            m_visible = visible;
        }

        public string Title
        {
            get { return m_title; }
            set { m_title = value; Changed(); }
        }

        public bool Visible
        {
            get { return m_visible; }
            set { m_visible = value; Changed(); }
        }

        internal int Width
        {
            get { return m_width; }
        }

        public void SetWidth(int width)
        {
            m_width = width;
            Changed();
        }

        private void Changed()
        {
            if (m_owner != null)
            {
                m_owner.NotifyListChanged();
            }
        }
    }

    /// <summary>
    /// The columns of an MmcListView.
    /// </summary>
    public class MmcListViewColumnCollection
    {
        private readonly MmcListView m_owner;
        private readonly List<MmcListViewColumn> m_columns = new List<MmcListViewColumn>();

        internal MmcListViewColumnCollection(MmcListView owner)
        {
            m_owner = owner;
            // As in MMC, a list view starts with its name column (index 0).
            m_columns.Add(new MmcListViewColumn(string.Empty) { m_owner = owner });
        }

        public int Count
        {
            get
            {
                lock (m_columns)
                {
                    return m_columns.Count;
                }
            }
        }

        public MmcListViewColumn this[int index]
        {
            get
            {
                lock (m_columns)
                {
                    return m_columns[index];
                }
            }
        }

        public void Add(MmcListViewColumn column)
        {
            Insert(-1, column);
        }

        public void Insert(int index, MmcListViewColumn column)
        {
            lock (m_columns)
            {
                m_columns.Insert(index < 0 ? m_columns.Count : index, column);
            }
            column.m_owner = m_owner;
            m_owner.NotifyListChanged();
        }

        public void RemoveAt(int index)
        {
            lock (m_columns)
            {
                m_columns.RemoveAt(index);
            }
            m_owner.NotifyListChanged();
        }

        internal MmcListViewColumn[] ToArray()
        {
            lock (m_columns)
            {
                return m_columns.ToArray();
            }
        }
    }

    /// <summary>
    /// A view that hosts a Windows Forms control made from FormViewDescription.ControlType.
    /// </summary>
    public class FormView : View
    {
        private Control m_control;

        public FormView()
        {
        }

        public Control Control
        {
            get { return m_control; }
        }

        internal override void Setup(ViewDescription description)
        {
            FormViewDescription formDescription = description as FormViewDescription;
            if (formDescription != null && formDescription.ControlType != null)
            {
                m_control = (Control)Activator.CreateInstance(formDescription.ControlType, true);
            }
        }

        internal override Control CreateControl()
        {
            return m_control ?? new Panel();
        }
    }

    /// <summary>
    /// A view of an HTML page, shown as its plain text (the stand-in has no browser).
    /// </summary>
    public class HtmlView : View
    {
        private Uri m_url;

        public HtmlView()
        {
        }

        internal override void Setup(ViewDescription description)
        {
            HtmlViewDescription htmlDescription = description as HtmlViewDescription;
            if (htmlDescription != null)
            {
                m_url = htmlDescription.Url;
            }
        }

        internal override Control CreateControl()
        {
            TextBox text = new TextBox();
            text.Multiline = true;
            text.ReadOnly = true;
            text.ScrollBars = ScrollBars.Vertical;
            text.BackColor = SystemColors.Window;
            text.Text = PageText(m_url);
            return text;
        }

        private static string PageText(Uri url)
        {
            if (url == null)
            {
                return string.Empty;
            }
            if (!url.IsFile || !File.Exists(url.LocalPath))
            {
                return url.ToString();
            }
            string html = File.ReadAllText(url.LocalPath);
            html = Regex.Replace(html, @"<(script|style|head)[^>]*>.*?</\1\s*>", string.Empty, RegexOptions.Singleline | RegexOptions.IgnoreCase);
            html = Regex.Replace(html, @"\s+", " ");
            html = Regex.Replace(html, @"\s*<(br|/?p|/?div|/tr|/li|/?h\d|/title)\b[^>]*>\s*", "\r\n", RegexOptions.IgnoreCase);
            html = WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]*>", string.Empty));
            return Regex.Replace(html, @"(\r\n\s*){3,}", "\r\n\r\n").Trim();
        }
    }

    /// <summary>
    /// A view with an icon, a title and a body text.
    /// </summary>
    public class MessageView : View
    {
        #region Fields

        private string m_title;
        private string m_bodyText;
        private MessageViewIcon m_iconId;
        private PictureBox m_icon;
        private Label m_titleLabel;
        private Label m_bodyLabel;

        #endregion

        public MessageView()
        {
        }

        public string Title
        {
            get { return m_title; }
        }

        public MessageViewIcon IconId
        {
            get { return m_iconId; }
        }

        public void Update(string title, string bodyText, MessageViewIcon iconId)
        {
            m_title = title;
            m_bodyText = bodyText;
            m_iconId = iconId;
            ConsoleWindow.Post(ShowText);
        }

        internal override void Setup(ViewDescription description)
        {
            MessageViewDescription messageDescription = description as MessageViewDescription;
            if (messageDescription != null)
            {
                m_title = messageDescription.Title;
                m_bodyText = messageDescription.BodyText;
                m_iconId = messageDescription.IconId;
            }
        }

        internal override Control CreateControl()
        {
            Panel panel = new Panel();
            panel.BackColor = SystemColors.Window;
            m_icon = new PictureBox();
            m_icon.SetBounds(12, 12, 32, 32);
            m_titleLabel = new Label();
            m_titleLabel.Font = new Font(panel.Font.FontFamily, 12, FontStyle.Bold);
            m_titleLabel.SetBounds(56, 12, 600, 28);
            m_titleLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            m_bodyLabel = new Label();
            m_bodyLabel.SetBounds(56, 48, 600, 400);
            m_bodyLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom;
            panel.Controls.AddRange(new Control[] { m_icon, m_titleLabel, m_bodyLabel });
            ShowText();
            return panel;
        }

        private void ShowText()
        {
            if (m_titleLabel == null || m_titleLabel.IsDisposed)
            {
                return;
            }
            m_titleLabel.Text = m_title;
            m_bodyLabel.Text = m_bodyText;
            Icon icon = m_iconId == MessageViewIcon.Error ? SystemIcons.Error : m_iconId == MessageViewIcon.Information ? SystemIcons.Information : null;
            m_icon.Image = icon == null ? null : icon.ToBitmap();
        }
    }

    /// <summary>
    /// Describes a view that the console window creates for a scope node.
    /// </summary>
    public abstract class ViewDescription
    {
        internal ViewDescription()
        {
        }

        public string DisplayName { get; set; }

        public Type ViewType { get; set; }

        public string LanguageIndependentName { get; set; }

        internal abstract Type DefaultViewType { get; }
    }

    /// <summary>Describes an MmcListView.</summary>
    public class MmcListViewDescription : ViewDescription
    {
        public MmcListViewDescription()
        {
        }

        public MmcListViewOptions Options { get; set; }

        internal override Type DefaultViewType
        {
            get { return typeof(MmcListView); }
        }
    }

    /// <summary>Describes a FormView and the type of its control.</summary>
    public class FormViewDescription : ViewDescription
    {
        public FormViewDescription()
        {
        }

        public Type ControlType { get; set; }

        internal override Type DefaultViewType
        {
            get { return typeof(FormView); }
        }
    }

    /// <summary>Describes an HtmlView and its page.</summary>
    public class HtmlViewDescription : ViewDescription
    {
        public HtmlViewDescription()
        {
        }

        public Uri Url { get; set; }

        internal override Type DefaultViewType
        {
            get { return typeof(HtmlView); }
        }
    }

    /// <summary>Describes a MessageView and its texts.</summary>
    public class MessageViewDescription : ViewDescription
    {
        public MessageViewDescription()
        {
        }

        public MessageViewDescription(string title, string bodyText, MessageViewIcon iconId)
        {
            Title = title;
            BodyText = bodyText;
            IconId = iconId;
        }

        public string Title { get; set; }

        public string BodyText { get; set; }

        public MessageViewIcon IconId { get; set; }

        internal override Type DefaultViewType
        {
            get { return typeof(MessageView); }
        }
    }

    /// <summary>
    /// A scope node's view descriptions; the console window shows the one at DefaultIndex and
    /// reloads the view when the shown node's descriptions change.
    /// </summary>
    public class ViewDescriptionCollection
    {
        private readonly ScopeNode m_owner;
        private readonly List<ViewDescription> m_items = new List<ViewDescription>();
        private int m_defaultIndex;

        internal ViewDescriptionCollection(ScopeNode owner)
        {
            m_owner = owner;
        }

        public int Count
        {
            get
            {
                lock (m_items)
                {
                    return m_items.Count;
                }
            }
        }

        public ViewDescription this[int index]
        {
            get
            {
                lock (m_items)
                {
                    return m_items[index];
                }
            }
        }

        public int DefaultIndex
        {
            get { return m_defaultIndex; }
            set
            {
                m_defaultIndex = value;
                ConsoleWindow.ViewsChanged(m_owner);
            }
        }

        public void Add(ViewDescription description)
        {
            lock (m_items)
            {
                m_items.Add(description);
            }
            ConsoleWindow.ViewsChanged(m_owner);
        }

        public void Clear()
        {
            lock (m_items)
            {
                m_items.Clear();
            }
            ConsoleWindow.ViewsChanged(m_owner);
        }

        internal ViewDescription DefaultDescription
        {
            get
            {
                lock (m_items)
                {
                    if (m_items.Count == 0)
                    {
                        return null;
                    }
                    return m_items[m_defaultIndex >= 0 && m_defaultIndex < m_items.Count ? m_defaultIndex : 0];
                }
            }
        }
    }
}
