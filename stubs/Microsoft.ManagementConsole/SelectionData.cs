// Stand-in for the MMC 3.0 framework (Microsoft.ManagementConsole.dll): selection data, shared
// (clipboard) data, status objects and enumerations.

using System;
using System.Collections.Generic;

namespace Microsoft.ManagementConsole
{
    /// <summary>
    /// What a list view publishes about its selection: the actions, help actions and standard
    /// verbs shown for it in the actions pane, and the shared data that Copy and Cut take.
    /// </summary>
    public class SelectionData
    {
        #region Fields

        internal bool m_active;
        internal object m_selectionObject;
        internal WritableSharedData m_sharedData;
        private StandardVerbs m_enabledStandardVerbs;
        private readonly ActionsPaneItemCollection m_actionsPaneItems = new ActionsPaneItemCollection();
        private readonly ActionsPaneItemCollection m_actionsPaneHelpItems = new ActionsPaneItemCollection();

        #endregion

        internal SelectionData()
        {
        }

        #region Properties

        public ActionsPaneItemCollection ActionsPaneItems
        {
            get { return m_actionsPaneItems; }
        }

        public ActionsPaneItemCollection ActionsPaneHelpItems
        {
            get { return m_actionsPaneHelpItems; }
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

        public string HelpTopic { get; set; }

        #endregion

        #region Methods

        public void BeginUpdates()
        {
        }

        public void EndUpdates()
        {
            ConsoleWindow.Request(ConsoleWindow.PaneFlag);
        }

        /// <summary>Withdraws the selection from the actions pane; verbs and actions stay as set.</summary>
        public void Clear()
        {
            m_active = false;
            m_selectionObject = null;
            m_sharedData = null;
            ConsoleWindow.Request(ConsoleWindow.PaneFlag);
        }

        /// <summary>
        /// The stand-in pastes onto scope nodes only, so the formats a selection accepts are not
        /// needed.
        /// </summary>
        public void SetAllowedClipboardFormatIdsForPaste(string[] formatIds)
        {
        }

        /// <summary>Publishes the selection (its object and shared data) to the actions pane.</summary>
        public void Update(object selectionObject, bool multiSelection, object nodeTypes, WritableSharedData sharedData)
        {
            m_active = true;
            m_selectionObject = selectionObject;
            m_sharedData = sharedData;
            ConsoleWindow.Request(ConsoleWindow.PaneFlag);
        }

        #endregion
    }

    /// <summary>
    /// Clipboard data handed to OnPaste. A reader adds a SharedDataItem for each format it
    /// wants; GetItem then returns it with the source's data (null when the source has none).
    /// </summary>
    public class SharedData
    {
        private readonly Dictionary<string, byte[]> m_source;
        private readonly Dictionary<string, SharedDataItem> m_items = new Dictionary<string, SharedDataItem>();

        internal SharedData(Dictionary<string, byte[]> source)
        {
            m_source = source;
        }

        public void Add(SharedDataItem item)
        {
            byte[] data;
            m_source.TryGetValue(item.ClipboardFormatId, out data);
            item.m_data = data;
            m_items[item.ClipboardFormatId] = item;
        }

        public SharedDataItem GetItem(string clipboardFormatId)
        {
            SharedDataItem item;
            m_items.TryGetValue(clipboardFormatId, out item);
            return item;
        }

        public void Remove(string clipboardFormatId)
        {
            m_items.Remove(clipboardFormatId);
        }
    }

    /// <summary>One clipboard format of a SharedData.</summary>
    public class SharedDataItem
    {
        internal byte[] m_data;

        public SharedDataItem(string clipboardFormatId)
        {
            ClipboardFormatId = clipboardFormatId;
        }

        internal string ClipboardFormatId { get; private set; }

        public byte[] GetData()
        {
            return m_data;
        }
    }

    /// <summary>The clipboard data that a selection offers to Copy and Cut.</summary>
    public class WritableSharedData
    {
        private readonly List<WritableSharedDataItem> m_items = new List<WritableSharedDataItem>();

        public WritableSharedData()
        {
        }

        public void Add(WritableSharedDataItem item)
        {
            lock (m_items)
            {
                m_items.Add(item);
            }
        }

        /// <summary>The formats and their data as they are now.</summary>
        internal Dictionary<string, byte[]> Snapshot()
        {
            Dictionary<string, byte[]> data = new Dictionary<string, byte[]>();
            lock (m_items)
            {
                m_items.ForEach(item => data[item.ClipboardFormatId] = item.m_data);
            }
            return data;
        }
    }

    /// <summary>One clipboard format of a WritableSharedData.</summary>
    public class WritableSharedDataItem
    {
        internal byte[] m_data;

        public WritableSharedDataItem(string clipboardFormatId, bool requiresCallback)
        {
            ClipboardFormatId = clipboardFormatId;
        }

        internal string ClipboardFormatId { get; private set; }

        public void SetData(byte[] data)
        {
            m_data = data;
        }
    }

    /// <summary>
    /// Status of an asynchronous request, shown in the console's status bar. The request ends
    /// when its handler returns unless EnableManualCompletion was called; then Complete ends it.
    /// </summary>
    public class AsyncStatus
    {
        private bool m_manual;
        private bool m_completed;

        internal AsyncStatus()
        {
        }

        public string Title { get; set; }

        public void EnableManualCompletion()
        {
            m_manual = true;
        }

        public void ReportProgress(int workProcessed, int totalWork, string statusText)
        {
            ConsoleWindow.ShowStatus(this, Title, workProcessed, totalWork, statusText);
        }

        public void Complete(string message, bool succeeded)
        {
            m_completed = true;
            ConsoleWindow.EndStatus(this, message, succeeded);
        }

        internal void Finish()
        {
            if (!m_manual && !m_completed)
            {
                Complete(null, true);
            }
        }
    }

    /// <summary>
    /// Status of a synchronous request.
    /// </summary>
    public class SyncStatus
    {
        internal SyncStatus()
        {
        }
    }

    /// <summary>
    /// Status of a snap-in's own long operation on a node, shown in the console's status bar
    /// from Start until Complete.
    /// </summary>
    public class CustomStatus
    {
        public CustomStatus()
        {
        }

        public string Title { get; set; }

        public void Start(Node node)
        {
            ConsoleWindow.ShowStatus(this, Title, 0, 0, node == null ? null : node.DisplayName);
        }

        public void ReportProgress(int workProcessed, int totalWork, string statusText)
        {
            ConsoleWindow.ShowStatus(this, Title, workProcessed, totalWork, statusText);
        }

        public void Complete(string message, bool succeeded)
        {
            ConsoleWindow.EndStatus(this, message, succeeded);
        }
    }

    #region Enumerations

    /// <summary>The standard verbs of the actions pane.</summary>
    [Flags]
    public enum StandardVerbs
    {
        None = 0,
        Cut = 1,
        Copy = 2,
        Paste = 4,
        Delete = 8,
        Properties = 16,
        Rename = 32,
        Refresh = 64,
        Print = 128
    }

    /// <summary>Options of an MmcListView; lists are multi-select unless SingleSelect is set.</summary>
    [Flags]
    public enum MmcListViewOptions
    {
        None = 0,
        SingleSelect = 1,
        ExcludeScopeNodes = 4,
        MultiSelect = 16,
        AuthorMode = 32,
        ExcludeHeadersFromSave = 64
    }

    /// <summary>How pasted items arrive: copied (None), or moved after a cut (Move, also named Cut).</summary>
    public enum DragAndDropVerb
    {
        None = 0,
        Move = 1,
        Cut = Move
    }

    /// <summary>The icon of a MessageView.</summary>
    public enum MessageViewIcon
    {
        None = 0,
        Error = 1,
        Information = 2
    }

    /// <summary>The display mode of an MmcListView.</summary>
    public enum MmcListViewMode
    {
        Report = 0
    }

    /// <summary>The alignment of an MmcListView column.</summary>
    public enum MmcListViewColumnFormat
    {
        Left = 0
    }

    #endregion
}
