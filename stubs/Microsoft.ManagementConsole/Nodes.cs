// Stand-in for the MMC 3.0 framework (Microsoft.ManagementConsole.dll): scope nodes, result nodes
// and their collections.

using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace Microsoft.ManagementConsole
{
    /// <summary>
    /// Common base of scope and result nodes. Every change is reported to the console window,
    /// which redraws on its own thread.
    /// </summary>
    public abstract class Node
    {
        #region Fields

        private string m_displayName;
        private int m_imageIndex;
        private object m_tag;
        private StandardVerbs m_enabledStandardVerbs;
        private readonly ActionsPaneItemCollection m_actionsPaneItems = new ActionsPaneItemCollection();
        private readonly ActionsPaneItemCollection m_actionsPaneHelpItems = new ActionsPaneItemCollection();
        private readonly SubItemDisplayNameCollection m_subItemDisplayNames;

        #endregion

        internal Node()
        {
            m_subItemDisplayNames = new SubItemDisplayNameCollection(this);
        }

        #region Properties

        public string DisplayName
        {
            get { return m_displayName; }
            set
            {
                m_displayName = value;
                NotifyChanged();
            }
        }

        public int ImageIndex
        {
            get { return m_imageIndex; }
            set
            {
                m_imageIndex = value;
                NotifyChanged();
            }
        }

        public object Tag
        {
            get { return m_tag; }
            set { m_tag = value; }
        }

        public StandardVerbs EnabledStandardVerbs
        {
            get { return m_enabledStandardVerbs; }
            set
            {
                m_enabledStandardVerbs = value;
                ConsoleWindow.Request(ConsoleWindow.PaneFlag);
            }
        }

        public ActionsPaneItemCollection ActionsPaneItems
        {
            get { return m_actionsPaneItems; }
        }

        public ActionsPaneItemCollection ActionsPaneHelpItems
        {
            get { return m_actionsPaneHelpItems; }
        }

        public string HelpTopic { get; set; }

        public DragAndDropVerb DefaultDragAndDropVerb { get; set; }

        public SubItemDisplayNameCollection SubItemDisplayNames
        {
            get { return m_subItemDisplayNames; }
        }

        public SnapIn SnapIn
        {
            get { return SnapInBase.s_current as SnapIn; }
        }

        #endregion

        internal abstract void NotifyChanged();
    }

    /// <summary>
    /// The texts of a result node's columns after the first.
    /// </summary>
    public class SubItemDisplayNameCollection
    {
        private readonly Node m_owner;
        private readonly List<string> m_items = new List<string>();

        internal SubItemDisplayNameCollection(Node owner)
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

        public string this[int index]
        {
            get
            {
                lock (m_items)
                {
                    return m_items[index];
                }
            }
            set
            {
                lock (m_items)
                {
                    m_items[index] = value;
                }
                m_owner.NotifyChanged();
            }
        }

        public void Add(string text)
        {
            lock (m_items)
            {
                m_items.Add(text);
            }
            m_owner.NotifyChanged();
        }

        internal string TextAt(int index)
        {
            lock (m_items)
            {
                return index < m_items.Count ? m_items[index] : null;
            }
        }
    }

    /// <summary>
    /// A node of the scope tree. The console window calls its handlers: OnExpand on the first
    /// expansion or selection, the standard verbs, and the actions of its actions pane.
    /// </summary>
    public class ScopeNode : Node
    {
        #region Fields

        private static int s_lastId;

        private readonly int m_id = Interlocked.Increment(ref s_lastId);
        private readonly ScopeNodeCollection m_children;
        private readonly ViewDescriptionCollection m_viewDescriptions;
        private int m_selectedImageIndex;
        internal readonly bool m_hideExpandIcon;
        internal ScopeNode m_parent;
        internal bool m_expanded;

        #endregion

        public ScopeNode() : this(false)
        {
        }

        public ScopeNode(bool hideExpandIcon)
        {
            m_hideExpandIcon = hideExpandIcon;
            m_children = new ScopeNodeCollection(this);
            m_viewDescriptions = new ViewDescriptionCollection(this);
        }

        #region Properties and events

        public ScopeNodeCollection Children
        {
            get { return m_children; }
        }

        public ScopeNode Parent
        {
            get { return m_parent; }
        }

        public int SelectedImageIndex
        {
            get { return m_selectedImageIndex; }
            set
            {
                m_selectedImageIndex = value;
                NotifyChanged();
            }
        }

        public int Id
        {
            get { return m_id; }
        }

        public ViewDescriptionCollection ViewDescriptions
        {
            get { return m_viewDescriptions; }
        }

        public event EventHandler ActionsActivated;

        public event EventHandler ActionsDeactivated;

        #endregion

        /// <summary>
        /// Shows the node's property pages (from OnAddPropertyPages) as a modal sheet; false when
        /// the node adds no page.
        /// </summary>
        public bool ShowPropertySheet(string title)
        {
            PropertyPageCollection pages = new PropertyPageCollection();
            OnAddPropertyPages(pages);
            if (pages.Count == 0)
            {
                return false;
            }
            new PropertySheet(title, pages).Run();
            return true;
        }

        #region Overridables

        protected virtual void OnAction(Action action, AsyncStatus status)
        {
        }

        protected virtual void OnExpand(AsyncStatus status)
        {
        }

        protected virtual void OnRefresh(AsyncStatus status)
        {
        }

        protected virtual void OnDelete(SyncStatus status)
        {
        }

        /// <summary>Changes the name of the node (the Rename verb).</summary>
        protected virtual void OnRename(string newText, SyncStatus status)
        {
            DisplayName = newText;
        }

        protected virtual void OnPrint(SyncStatus status)
        {
        }

        protected virtual bool OnPaste(SharedData data, DragAndDropVerb pasteType, SyncStatus status)
        {
            return false;
        }

        protected virtual void OnAddPropertyPages(PropertyPageCollection propertyPageCollection)
        {
        }

        #endregion

        #region Calls from the console window

        internal void DoAction(Action action, AsyncStatus status)
        {
            OnAction(action, status);
        }

        internal void DoExpand(AsyncStatus status)
        {
            m_expanded = true;
            OnExpand(status);
        }

        internal void DoRefresh(AsyncStatus status)
        {
            OnRefresh(status);
        }

        internal void DoDelete()
        {
            OnDelete(new SyncStatus());
        }

        internal void DoRename(string newText)
        {
            OnRename(newText, new SyncStatus());
        }

        internal void DoPrint()
        {
            OnPrint(new SyncStatus());
        }

        internal bool DoPaste(SharedData data, DragAndDropVerb pasteType)
        {
            return OnPaste(data, pasteType, new SyncStatus());
        }

        internal void RaiseActionsActivated(bool activated)
        {
            EventHandler handler = activated ? ActionsActivated : ActionsDeactivated;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        internal override void NotifyChanged()
        {
            ConsoleWindow.Request(ConsoleWindow.TreeFlag | ConsoleWindow.PaneFlag);
        }

        #endregion
    }

    /// <summary>
    /// The children of a scope node; adding sets the child's Parent, removing clears it.
    /// </summary>
    public class ScopeNodeCollection : CollectionBase
    {
        private readonly ScopeNode m_owner;

        internal ScopeNodeCollection(ScopeNode owner)
        {
            m_owner = owner;
        }

        public ScopeNode this[int index]
        {
            get { return (ScopeNode)InnerList[index]; }
        }

        public void Add(ScopeNode node)
        {
            List.Add(node);
        }

        public void AddRange(ScopeNode[] nodes)
        {
            foreach (ScopeNode node in nodes)
            {
                List.Add(node);
            }
        }

        public void Insert(int index, ScopeNode node)
        {
            List.Insert(index, node);
        }

        public void Remove(ScopeNode node)
        {
            if (InnerList.Contains(node))
            {
                List.Remove(node);
            }
        }

        public bool Contains(ScopeNode node)
        {
            return InnerList.Contains(node);
        }

        public ScopeNode[] ToArray()
        {
            return (ScopeNode[])InnerList.ToArray(typeof(ScopeNode));
        }

        #region CollectionBase hooks

        protected override void OnValidate(object value)
        {
            if (!(value is ScopeNode))
            {
                throw new ArgumentException("Only scope nodes can be children of a scope node.");
            }
        }

        protected override void OnInsertComplete(int index, object value)
        {
            ((ScopeNode)value).m_parent = m_owner;
            m_owner.NotifyChanged();
        }

        protected override void OnRemoveComplete(int index, object value)
        {
            ((ScopeNode)value).m_parent = null;
            m_owner.NotifyChanged();
        }

        protected override void OnClear()
        {
            foreach (ScopeNode node in InnerList)
            {
                node.m_parent = null;
            }
        }

        protected override void OnClearComplete()
        {
            m_owner.NotifyChanged();
        }

        #endregion
    }

    /// <summary>
    /// An item of an MmcListView: DisplayName in the first column, SubItemDisplayNames after it.
    /// </summary>
    public class ResultNode : Node
    {
        internal MmcListView m_owner;

        public ResultNode()
        {
        }

        internal override void NotifyChanged()
        {
            MmcListView owner = m_owner;
            if (owner != null)
            {
                owner.NotifyListChanged();
            }
        }
    }

    /// <summary>
    /// The result nodes of an MmcListView, in display order.
    /// </summary>
    public class ResultNodeCollection : IEnumerable
    {
        private readonly MmcListView m_owner;
        private readonly List<ResultNode> m_nodes = new List<ResultNode>();

        internal ResultNodeCollection(MmcListView owner)
        {
            m_owner = owner;
        }

        public int Count
        {
            get
            {
                lock (m_nodes)
                {
                    return m_nodes.Count;
                }
            }
        }

        public ResultNode this[int index]
        {
            get
            {
                lock (m_nodes)
                {
                    return m_nodes[index];
                }
            }
        }

        public void Add(ResultNode node)
        {
            lock (m_nodes)
            {
                m_nodes.Add(node);
            }
            node.m_owner = m_owner;
            m_owner.NotifyListChanged();
        }

        public void Remove(ResultNode node)
        {
            lock (m_nodes)
            {
                m_nodes.Remove(node);
            }
            node.m_owner = null;
            m_owner.NotifyListChanged();
        }

        public void Clear()
        {
            lock (m_nodes)
            {
                m_nodes.ForEach(node => node.m_owner = null);
                m_nodes.Clear();
            }
            m_owner.NotifyListChanged();
        }

        public bool Contains(ResultNode node)
        {
            lock (m_nodes)
            {
                return m_nodes.Contains(node);
            }
        }

        public IEnumerator GetEnumerator()
        {
            return ToArray().GetEnumerator();
        }

        internal ResultNode[] ToArray()
        {
            lock (m_nodes)
            {
                return m_nodes.ToArray();
            }
        }
    }

    /// <summary>
    /// The nodes selected in an MmcListView (result nodes and listed scope nodes).
    /// </summary>
    public class SelectedNodeCollection : IEnumerable
    {
        private Node[] m_nodes = new Node[0];

        internal SelectedNodeCollection()
        {
        }

        public int Count
        {
            get { return m_nodes.Length; }
        }

        public Node this[int index]
        {
            get { return m_nodes[index]; }
        }

        public IEnumerator GetEnumerator()
        {
            return m_nodes.GetEnumerator();
        }

        internal Node[] Nodes
        {
            get { return m_nodes; }
            set { m_nodes = value; }
        }
    }
}
