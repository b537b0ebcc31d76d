// Stand-in for the MMC 3.0 framework (Microsoft.ManagementConsole.dll): the items of the actions
// pane.

using System.Collections;
using System.Collections.Generic;

namespace Microsoft.ManagementConsole
{
    /// <summary>
    /// Base of the actions pane's items.
    /// </summary>
    public abstract class ActionsPaneItem
    {
        internal ActionsPaneItem()
        {
        }
    }

    /// <summary>
    /// An action: a click runs the OnAction (or OnSelectionAction) of the node or view whose
    /// collection holds it.
    /// </summary>
    public class Action : ActionsPaneItem
    {
        #region Fields

        private string m_displayName;
        private bool m_checked;
        private bool m_enabled = true;
        private bool m_bulleted;

        #endregion

        public Action(string displayName, string description, int imageIndex, object tag)
        {
            m_displayName = displayName;
            Description = description;
            ImageIndex = imageIndex;
            Tag = tag;
        }

        #region Properties

        public string DisplayName
        {
            get { return m_displayName; }
            set { m_displayName = value; Changed(); }
        }

        public object Tag { get; set; }

        public bool Checked
        {
            get { return m_checked; }
            set { m_checked = value; Changed(); }
        }

        public bool Enabled
        {
            get { return m_enabled; }
            set { m_enabled = value; Changed(); }
        }

        public bool Bulleted
        {
            get { return m_bulleted; }
            set { m_bulleted = value; Changed(); }
        }

        internal string Description { get; private set; }

        internal int ImageIndex { get; private set; }

        #endregion

        private static void Changed()
        {
            ConsoleWindow.Request(ConsoleWindow.PaneFlag);
        }
    }

    /// <summary>
    /// A named group of actions pane items.
    /// </summary>
    public class ActionGroup : ActionsPaneItem
    {
        private readonly ActionsPaneItemCollection m_items = new ActionsPaneItemCollection();

        public ActionGroup(string displayName, string description, int imageIndex) : this(displayName, description, imageIndex, null)
        {
        }

        public ActionGroup(string displayName, string description, int imageIndex, object tag)
        {
            DisplayName = displayName;
        }

        public string DisplayName { get; set; }

        public ActionsPaneItemCollection Items
        {
            get { return m_items; }
        }
    }

    /// <summary>
    /// A separator line in the actions pane.
    /// </summary>
    public class ActionSeparator : ActionsPaneItem
    {
        public ActionSeparator()
        {
        }
    }

    /// <summary>
    /// An ordered list of actions pane items. SyncRoot is a lock for callers only; the list
    /// guards itself with its own lock, so the console window never waits on a caller's lock.
    /// </summary>
    public class ActionsPaneItemCollection : IEnumerable
    {
        private readonly List<ActionsPaneItem> m_items = new List<ActionsPaneItem>();
        private readonly object m_syncRoot = new object();

        public ActionsPaneItemCollection()
        {
        }

        public object SyncRoot
        {
            get { return m_syncRoot; }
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

        public void Add(ActionsPaneItem item)
        {
            lock (m_items)
            {
                m_items.Add(item);
            }
            ConsoleWindow.Request(ConsoleWindow.PaneFlag);
        }

        public void AddRange(ActionsPaneItem[] items)
        {
            lock (m_items)
            {
                m_items.AddRange(items);
            }
            ConsoleWindow.Request(ConsoleWindow.PaneFlag);
        }

        public void Remove(ActionsPaneItem item)
        {
            lock (m_items)
            {
                m_items.Remove(item);
            }
            ConsoleWindow.Request(ConsoleWindow.PaneFlag);
        }

        public void Clear()
        {
            lock (m_items)
            {
                m_items.Clear();
            }
            ConsoleWindow.Request(ConsoleWindow.PaneFlag);
        }

        public bool Contains(ActionsPaneItem item)
        {
            lock (m_items)
            {
                return m_items.Contains(item);
            }
        }

        public ActionsPaneItem[] ToArray()
        {
            lock (m_items)
            {
                return m_items.ToArray();
            }
        }

        public IEnumerator GetEnumerator()
        {
            return ToArray().GetEnumerator();
        }
    }
}
