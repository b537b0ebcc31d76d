/*
 * Builds and runs the root scope node of the management console snap-in. It creates the reports
 * child, offers a Connect action, runs a setup wizard against the local service, and keeps the
 * list of server connections between sessions. Server nodes are held both in ServerNodes and in
 * the tree's Children, and the ServerNodes instance is the lock that keeps the two in step. Saving
 * writes a binary file of CoreServerData records whose passwords are protected for the current
 * Windows user; loading reconnects saved servers on thread-pool threads while a watcher thread
 * waits for them. The intro page is generated locally from the loaded loadins through an XSL
 * transform, and when automatic update checks are on, a background thread posts the installed
 * products and swaps in a downloaded HTML page.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Diagnostics;
using System.Xml;
using System.Xml.Xsl;
using System.Security.Cryptography.X509Certificates;
using Microsoft.ManagementConsole;
using System.Collections;
using System.Collections.Generic;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Common.Services;
using System.Security.AccessControl;

using System.Security.Cryptography;
using System.Text;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.ServiceModel;
using System.Runtime.Serialization;
using System.Linq;
using Action = Microsoft.ManagementConsole.Action;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// Root node for the PC console.  This node does not contain any actions or property pages, however it is the key node because it initializes the
    /// whole PC console tree and contains all other nodes.
    /// </summary>
    internal class ConsoleRootNode : ConsoleScopeNodeBase, IImplementsRefreshView 
    {
        #region Members

        /// <summary>
        /// Null until AddRootNodeChildren creates it. AddCoreServerNode reads it through the
        /// ReportsNode property for initialized nodes, and server nodes are inserted in front of it
        /// so it stays the last child.
        /// </summary>
        private ReportsNode m_reports = null;

        /// <summary>
        /// Most recent background thread started by RefreshHtmlIntoPage to fetch the update page;
        /// each new download replaces the reference.
        /// </summary>
        private Thread m_downloadUpdatesHtmlThread = null;
        /// <summary>
        /// Static, so one flag is shared by every instance of this node. While it is true,
        /// RefreshHtmlIntoPage starts no further download; it is set under m_webQueryLock before
        /// the thread starts and cleared in that thread's finally block.
        /// </summary>
        private static bool m_webQueryInProgress = false;
        /// <summary>
        /// Static lock guarding m_webQueryInProgress, shared across instances for the same reason
        /// as the flag.
        /// </summary>
        private static readonly object m_webQueryLock = new object();
        /// <summary>
        /// True when the constructor received a null or empty failure reason; it gates adding
        /// children and enabling the Rename and Properties verbs.
        /// </summary>
        private bool m_bCreateSnapinSucceeded;

        /// <summary>
        /// Holds the RefreshView subscribers, which are raised each time an HTML intro page is set
        /// as this node's view.
        /// </summary>
        EventManager m_refreshEvent = new EventManager();

        /// <summary>
        /// Servers whose silent reconnect reported a loadin version mismatch. LoadCoreServerNodes
        /// creates it anew, LoadinVersionMismatchHandler fills it under its SyncRoot, and the
        /// update dialog receives it once all restores finish.
        /// </summary>
        private Dictionary<CoreServerNode, LoadinVersionMismatchException> m_serverLoadinVersionExceptionDict; 
        /// <summary>
        /// RestoreServer's work item removes each node when its connect attempt ends, and
        /// CheckAllCoreServerNodesProcessingFinishedThread polls until the list is empty.
        /// </summary>
        private List<CoreServerNode> m_restoreCoreServersList; // List of CoreServerNodes that are restoring

        #endregion

        #region Properties

        /// <summary>
        /// Gets the report node beneath the root node.
        /// </summary>
        public ReportsNode ReportsNode
        {
            // Returns null before AddRootNodeChildren has run, and always after a failed snap-in
            // creation.
            get
            {
                return m_reports;
            }
        }

        /// <summary>
        /// Subscribers live in m_refreshEvent instead of a field-like event and are raised after
        /// DisplayHtmlIntroPage or RefreshHtmlIntoPage sets an HTML view.
        /// </summary>
        public event EventHandler RefreshView
        {
            add
            {
                m_refreshEvent.Handlers += value; 
            }
            remove
            {
                m_refreshEvent.Handlers -= value; 
            }
        }

        /// <summary>
        /// Server nodes in insertion order. This list is what SaveCoreServerNodes persists, and the
        /// instance itself is the lock used whenever it and Children change together.
        /// </summary>
        public List<CoreServerNode> ServerNodes
        {
            get;
            private set;
        }

        #endregion

        #region Constructor and Initialization

        /// <summary>
        /// Equivalent to a successful creation, because an empty reason marks success.
        /// </summary>
        public ConsoleRootNode()
            : this(string.Empty)
        {
        }

        /// <summary>
        /// A null or empty reason means creation succeeded: the local intro page is shown and
        /// Rename and Properties are enabled. Any other text replaces all views with an error
        /// message and leaves those verbs off.
        /// </summary>
        public ConsoleRootNode(string snapinCreateFailureReason)
            : base(Obvilix.Console.SDK.ConsoleNode.FixedNode, "ConsoleUI")
        {
            m_bCreateSnapinSucceeded = string.IsNullOrEmpty(snapinCreateFailureReason);
            ServerNodes = new List<CoreServerNode>();

            DisplayName = ConsoleResourceMgr.GetString("tag_trn_DisplayName");
            ImageIndex = 19;
            SelectedImageIndex = 19;

            if (!m_bCreateSnapinSucceeded)
            {
                AddErrorView(snapinCreateFailureReason);
            }

            else
            {
                // Passing true shows the locally generated page at once, before any downloaded
                // page can replace it.
                RefreshHtmlIntoPage(true /* show local page initially */ );

                EnabledStandardVerbs |= StandardVerbs.Rename | StandardVerbs.Properties;
            }
        }

        /// <summary>
        /// Saves before disconnecting because each CoreServerData takes Connected from the live
        /// client state. Disconnecting first would record every server as not connected, so none
        /// would be reconnected on the next load.
        /// </summary>
        public void Shutdown()
        {
            //save the connected servers
            SaveCoreServerNodes();

            // Only initialized nodes are disconnected; nodes that never finished connecting are
            // left alone.
            foreach (CoreServerNode node in ServerNodes)
            {
                if (node.Initialized)
                {
                    node.Disconnect();
                }
            }
        }

        /// <summary>
        /// Adds an error view indicating that the snapin failed to initialize.
        /// </summary>
        /// <param name="snapinCreateFailureReason"></param>
        public void AddErrorView(string snapinCreateFailureReason)
        {
            // Add error message view
            const MessageViewIcon icon = MessageViewIcon.Error;
            // The failure reason becomes the message body under a title looked up from resources,
            // shown through a RefreshableMessageView.
            MessageViewDescription messageViewDescription = new MessageViewDescription(
                ConsoleResourceMgr.GetString("tag_SnapinInitFailureTitle"),
                snapinCreateFailureReason,
                icon);
            messageViewDescription.DisplayName = "Snapin Initialization Failed";
            messageViewDescription.ViewType = typeof(RefreshableMessageView);
            // Appending Id keeps the language-independent view name distinct for each node
            // instance.
            messageViewDescription.LanguageIndependentName = messageViewDescription.DisplayName + Id.ToString();

            // Add the new view
            ViewDescriptions.Clear();
            // Clearing first makes the error view the only view, so DefaultIndex 0 selects it.
            ViewDescriptions.Add(messageViewDescription);

            // Set the first view to be shown
            ViewDescriptions.DefaultIndex = 0;
        }

        /// <summary>
        /// The order matters. The reports node comes first because AddCoreServerNode inserts
        /// servers at Children.Count - 1, in front of the last child. RunWizard then queues its
        /// background work, and saved servers are loaded synchronously on this thread.
        /// </summary>
        public void AddRootNodeChildren()
        {
            // If this is called after a failed creation, an assertion is recorded and nothing is
            // added.
            m_tracer.Assert(m_bCreateSnapinSucceeded, "AddRootNodeChildren");

            // Add the report node 
            if (m_bCreateSnapinSucceeded)
            {
                m_reports = new ReportsNode();
                m_reports.RestoreReports();
                Children.Add(m_reports);

                // RunWizard only queues its work to the thread pool and returns, so loading the
                // saved servers below is not held up by the wizard's delayed connection attempts.
                RunWizard();

                //add persisted server nodes
                LoadCoreServerNodes();
            }
        }

        /// <summary>
        /// Updates the intro page based on the installed products and then launches a thread to download and display new products
        /// html data.
        /// </summary>
        public void RefreshHtmlIntoPage(bool displayLocalInitially)
        {
            // Refresh is turned off while the page is rebuilt. It comes back at the end when no
            // update check runs, or through the download thread's finally block otherwise. If a
            // download is already running, the verb stays off until that thread finishes.
            EnabledStandardVerbs &= (~StandardVerbs.Refresh);

            // The local page is regenerated from the current loadins on every call, overwriting
            // the previous file.
            CreateDefaultHtmlIntroPage(SnapIn.Loadins);

            m_tracer.Assert(File.Exists(ConsoleConfig.LocalHtmlIntroPageUri), "RefreshHtmlIntoPage");

            // With automatic checks off, the local page is always shown. With them on, it is shown
            // only when the caller asks, because OnRefresh expects the downloaded page to become
            // the view.
            if (displayLocalInitially || !ConsoleConfig.AutoCheckForUpdates)
            {
                if (File.Exists(ConsoleConfig.LocalHtmlIntroPageUri))
                {
                    RefreshableHtmlView.SetAsView(ConsoleResourceMgr.GetString("tag_ipv_Refreshing"), ConsoleConfig.LocalHtmlIntroPageUri, this);

                    m_refreshEvent.FireEvent(this);
                }
            }

            if (ConsoleConfig.AutoCheckForUpdates)
            {
                // The flag is tested and set under the static lock, so quick repeated refreshes,
                // or two nodes, start at most one download at a time.
                lock (m_webQueryLock)
                {
                    if (!m_webQueryInProgress)
                    {
                        // The product list is built here on the calling thread and passed as the
                        // thread's start argument, so the download thread never enumerates
                        // SnapIn.Loadins itself.
                        List<ProductInfo> productInfoForInstalledProducts = new List<ProductInfo>();

                        foreach (Loadin loadin in SnapIn.Loadins)
                        {
                            productInfoForInstalledProducts.Add(new ProductInfo(loadin.ProductInfo));
                        }

                        m_webQueryInProgress = true;

                        // Launch thread to download
                        m_downloadUpdatesHtmlThread = new Thread(DownloadUpdatesHtmlThreadProc);
                        // DownloadUpdatesHtmlThreadProc receives the list as object and casts it
                        // back to List<ProductInfo>.
                        m_downloadUpdatesHtmlThread.Start(productInfoForInstalledProducts);
                    }
                }
            }

            else
            {
                // With update checks off, no background thread will turn Refresh back on, so it is
                // enabled here.
                EnabledStandardVerbs |= StandardVerbs.Refresh;
            }
        }

        /// <summary>
        /// Can be reached from the wizard's thread-pool thread, so it first re-enters itself on the
        /// UI thread through SnapIn.Invoke. The node is added and the connection list saved only
        /// when the interactive Connect returns true.
        /// </summary>
        private void ShowConnectDlgWithNoCredentials()
        {
            if (SnapIn.InvokeRequired)
            {
                SnapIn.Invoke(new System.Action(ShowConnectDlgWithNoCredentials));
                return;
            }

            CoreServerNode node = new CoreServerNode(this);
            if (node.Connect())
            {                
                AddCoreServerNode(node);
                SaveCoreServerNodes();
            }            
        }

        /// <summary>
        /// Signature the download thread uses to marshal DisplayHtmlIntroPage onto the UI thread.
        /// </summary>
        public delegate void DisplayHtmlIntroPageDelegate(string displayName, string htmlPageFilepath);
        /// <summary>
        /// Makes the given HTML file this node's view, then raises RefreshView so subscribers can
        /// update what the page shows.
        /// </summary>
        public void DisplayHtmlIntroPage(string displayName, string htmlPageFilepath)
        {
            RefreshableHtmlView.SetAsView(displayName, htmlPageFilepath, this);

            // Show the version and registration status right in the middle of the home page
            m_refreshEvent.FireEvent(this);
        }

        internal void RemoveCoreServerNode(CoreServerNode serverNode)
        {
            // The node leaves the tree and ServerNodes under one lock, so the two never disagree.
            lock (ServerNodes)
            {
                Children.Remove(serverNode);
                ServerNodes.Remove(serverNode);
            }

            // Saving writes nothing for no servers, so the last server's record goes with the file.
            if (ServerNodes.Count == 0)
            {
                File.Delete(ConsoleConfig.CoreServerConnectionsFile);
            }
            // With servers left, this rewrites the file without the removed one. With none, the
            // save returns immediately after the delete above.
            SaveCoreServerNodes();
        }

        #endregion

        #region Overriden OnXXXX functions.

        /// <summary>
        /// Handles only the console action tagged "Connect", which RefreshNodeActions creates.
        /// Other console actions record an assertion, and non-console actions go to the base class.
        /// The cast expects every action on this node to carry a CoreConsoleActionTag.
        /// </summary>
        protected override void OnAction(Action action, AsyncStatus status)
        {
            CoreConsoleActionTag tag = (CoreConsoleActionTag)action.Tag;

            if (tag.IsConsoleAction)
            {
                if (tag.String == "Connect")
                {
                    CoreServerNode node = new CoreServerNode(this);
                    if (node.Connect())
                    {
                        AddCoreServerNode(node);
                    }

                    // Runs whether or not the connection succeeded. A failed attempt adds no node,
                    // so the file just reflects the existing list, and an empty list leaves the
                    // file untouched.
                    SaveCoreServerNodes();
                }
                else
                {
                    m_tracer.Assert(false, "Action not supported: " + tag.String);
                }
            }

            else
            {
                base.OnAction(action, status);
            }
        }

        /// <summary>
        /// Adds only pages that require neither edit nor view privileges. A page requiring either
        /// one records an assertion and is skipped without an error.
        /// </summary>
        private void AddPropertyPageInCollection(PropertyPageCollection propertyPageCollection, CorePropertyPage propertyPage)
        {
            m_tracer.Assert((propertyPage.RequiredEditPrivileges == null) && (propertyPage.RequiredViewPrivileges == null));

            if ((propertyPage.RequiredEditPrivileges == null) &&
                (propertyPage.RequiredViewPrivileges == null))
            {
                propertyPageCollection.Add(propertyPage);
            }
        }

        /// <summary>
        /// Each loaded loadin contributes its console property pages, and the foreach casts every
        /// element to CoreConsolePropertyPage. The about page is added after all loadin pages, so
        /// it always comes last.
        /// </summary>
        protected override void OnAddPropertyPages(PropertyPageCollection propertyPageCollection)
        {
            foreach (Loadin loadin in SnapIn.LoadinManager.Loadins)
            {
                foreach (CoreConsolePropertyPage propertyPage in loadin.ConsolePropertyPages)
                {
                    AddPropertyPageInCollection(propertyPageCollection, propertyPage);
                }
            }

            // Add the 'about box' property page that is always present.
            propertyPageCollection.Add(
                new AboutProperties(
                    this,
                    SnapIn.LoadinManager,
                    ConsoleResourceMgr.GetString("tag_cc_CoreConsoleProductName"),
                    ConsoleConfig.AssemblyVersion
                )
            );
        }

        /// <summary>
        /// The base refresh runs first, so the children are refreshed before the intro page is
        /// rebuilt.
        /// </summary>
        protected override void OnRefresh(AsyncStatus status)
        {
            // Call the base class to enumerate and refresh all the snapins children.
            base.OnRefresh(status);

            // With automatic checks off, passing false still shows the local page, because
            // RefreshHtmlIntoPage displays it whenever checks are disabled.
            RefreshHtmlIntoPage(false /* new downloaded data will be present, don't need to draw local HTML page */);
        }

        /// <summary>
        /// Left empty, so calls through the virtual ClearNodeActions do nothing for this node;
        /// RefreshNodeActions clears the pane itself through the base version.
        /// </summary>
        protected override void ClearNodeActions()
        {
        }

        /// <summary>
        /// Rebuilds the actions pane by clearing it, adding the single Connect action with no image
        /// (-1), and then letting the base class add its own actions.
        /// </summary>
        protected override void RefreshNodeActions()
        {
            base.ClearNodeActions();

            string strActionName = ConsoleResourceMgr.GetString("tag_crn_ConnectToServerAction");
            string strActionDescription = ConsoleResourceMgr.GetString("tag_crn_ConnectToServerDescription");

            // OnAction dispatches on the "Connect" string and the ConsoleAction flag.
            ActionsPaneItems.Add(new Action(strActionName, strActionDescription, -1, new CoreConsoleActionTag("Connect", EActionFlags.ConsoleAction)));

            base.RefreshNodeActions();
        }
        #endregion

        #region Core Server Loading and Saving

        /// <summary>
        /// For an initialized node, the reports are customized for that server's loadins and the
        /// actions are rebuilt before the node is inserted. This needs the reports node created by
        /// AddRootNodeChildren.
        /// </summary>
        public void AddCoreServerNode(CoreServerNode node)
        {
            if (node.Initialized)
            {
                // refresh the loadins, so the server associated with this node has all the required reports availavle
                ReportsNode.CustomizeForLoadins(node.CoreService.LoadinManager);

                //reload the Node List
                RefreshNodeActions();
            }

            //insert before the last child
            lock (ServerNodes)
            {
                ServerNodes.Add(node);
                // Inserting at Count - 1 places each server before the last child, the reports
                // node. With children [Reports], the first server goes to index 0, giving
                // [Server1, Reports]; the next goes to index 1, giving [Server1, Server2,
                // Reports].
                Children.Insert(Children.Count - 1, node);
            }

            // Runs outside the lock, after the node is already in the tree.
            node.TryShowDiscoveryNode();
        }

        /// <summary>
        /// Saves list of sites to a file.  If no sites are known then doesn't do anything.
        /// </summary>
        internal void SaveCoreServerNodes()
        {
            // The whole write happens under the ServerNodes lock, so no node can be added or
            // removed mid-save. Only nodes with SaveCredentials set are written; if none qualify,
            // an empty list is still serialized over the file.
            lock (ServerNodes)
            {
                // Only save the list if there are connected core servers.
                if (ServerNodes.Count == 0)
                {
                    return;
                }

                // save the core server connections to the connections file
                try
                {
                    // Always recreate the folder, in case it somehow got deleted.
                    if (!Directory.Exists(Path.GetDirectoryName(ConsoleConfig.CoreServerConnectionsFile)))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(ConsoleConfig.CoreServerConnectionsFile));
                    }

                    // File.Create truncates any existing file, so the file holds exactly the nodes
                    // written in this call.
                    using (FileStream fileStream = File.Create(ConsoleConfig.CoreServerConnectionsFile))
                    {
                        List<CoreServerData> serverDatas = new List<CoreServerData>();

                        foreach (CoreServerNode node in ServerNodes)
                        {
                            if (node.SaveCredentials)
                            {
                                // Each record captures host, user name, certificate name,
                                // connected state and the encrypted password as they are right
                                // now.
                                serverDatas.Add(new CoreServerData(node));
                            } 
                        }
                        
                        BinaryFormatter formatter = new BinaryFormatter();
                        // Serializes the whole List<CoreServerData>, which LoadCoreServerNodes
                        // casts back to exactly that type.
                        formatter.Serialize(fileStream, serverDatas);
                    }
                }
                catch (Exception e)
                {
                    // Any failure, including a folder that cannot be created, is logged and not
                    // rethrown.
                    m_tracer.Error("Cannot save server connections.", e);
                }
            }
        }

        /// <summary>
        /// restores the list of sites from a file.  If no file exists then nothing happens.
        /// </summary>
        private void LoadCoreServerNodes()
        {
            // A missing file means nothing was saved, or the last server was removed.
            if (!File.Exists(ConsoleConfig.CoreServerConnectionsFile))
            {
                return;
            }

            // The whole load runs under the ServerNodes lock. AddCoreServerNode takes the same
            // lock again, which Monitor allows because it is re-entrant on the same thread.
            lock (ServerNodes)
            {
                try
                {
                    // initialize the list for populating it later on
                    m_serverLoadinVersionExceptionDict = new Dictionary<CoreServerNode, LoadinVersionMismatchException>();
                    using (FileStream fileStream = File.OpenRead(ConsoleConfig.CoreServerConnectionsFile))
                    {
                        BinaryFormatter formatter = new BinaryFormatter();
                        // The binder checks every type name in the stream before the formatter
                        // resolves it. An unexpected type throws and lands in the catch below,
                        // which deletes the file.
                        formatter.Binder = new CoreServerDataBinder();
                        List<CoreServerData> serverDatas = (List<CoreServerData>)formatter.Deserialize(fileStream);

                        // create new list for server nodes which are formerly connected.
                        m_restoreCoreServersList = new List<CoreServerNode>();

                        foreach (CoreServerData serverData in serverDatas)
                        {                            
                            // CreateClient reads the password. If it cannot be decrypted with
                            // either form of the GUID, the exception ends this loop and the file
                            // is deleted, but nodes already added stay in the tree.
                            CoreServiceClient client = serverData.CreateClient(SnapIn);
                            CoreServerNode node = new CoreServerNode(this, client);
                            // Every saved server appears in the tree whether it was connected or
                            // not; only those saved as connected are reconnected.
                            AddCoreServerNode(node);
                            
                            if (serverData.Connected)
                            {
                                // Add for detecting loadin version mismatch & showing message if user is logged in as admin
                                node.LoadinVersionMismatchEvent += LoadinVersionMismatchHandler;
                                // Add in list - until node is done restoring
                                lock (((ICollection)m_restoreCoreServersList).SyncRoot)
                                {
                                    // The node is added before RestoreServer queues its work item
                                    // because that item's finally removes it. Adding it afterwards
                                    // could let a fast failure remove it first, leaving it in the
                                    // list so the watcher never finishes.
                                    m_restoreCoreServersList.Add(node);
                                }
                                RestoreServer(node, client);
                            }
                        }

                        // Wait on another thread until all restoring nodes are done
                        Thread checkThread = new Thread(new ThreadStart(CheckAllCoreServerNodesProcessingFinishedThread));
                        // The watcher runs on its own thread, so this method, and the UI thread
                        // that calls it, does not wait for reconnects.
                        checkThread.Start();
                    }
                }
                catch (Exception e)
                {
                    m_tracer.Warning("Could not restore core server list: " + e.Message + ".  Deleting saved core server list.");
                    // Any failure during load, including a failed decrypt or a rejected type,
                    // deletes the file, so the next start begins with no saved servers.
                    File.Delete(ConsoleConfig.CoreServerConnectionsFile);
                }
            }
        }

        /// <summary>
        /// Restricts deserialization of the saved server connections to the types written to the file.
        /// </summary>
        private sealed class CoreServerDataBinder : SerializationBinder
        {
            /// <summary>
            /// Returning null after the check lets the formatter load the type as it would without
            /// a binder, so this binder only rejects. It accepts the CoreServerData name, its
            /// array, a generic List of it (matched by the list's name prefix up to the element's
            /// comma), and any type from the assembly that defines VersionNumber, the type of
            /// FCCVersion.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                string dataTypeName = typeof(CoreServerData).FullName;
                string sdkAssemblyName = typeof(VersionNumber).Assembly.GetName().Name;

                bool allowed = typeName == dataTypeName ||
                               typeName == dataTypeName + "[]" ||
                               typeName.StartsWith("System.Collections.Generic.List`1[[" + dataTypeName + ",", StringComparison.Ordinal) ||
                               new AssemblyName(assemblyName).Name == sdkAssemblyName;

                if (!allowed)
                {
                    // Caught by LoadCoreServerNodes, which then deletes the file.
                    throw new SerializationException("Unexpected type in saved server connections: " + typeName);
                }

                return null;
            }
        }

        /// <summary>
        /// Polls every two seconds until each restoring node's work item has removed it, then
        /// checks once whether any mismatch was recorded and, if so, shows the dialog. When no
        /// saved server was marked connected, the list starts empty and the loop ends on its first
        /// pass.
        /// </summary>
        private void CheckAllCoreServerNodesProcessingFinishedThread()
        {
            // Wait for all server nodes to finish processing
            bool finished = false;
            while (!finished)
            {
                lock (((ICollection)m_restoreCoreServersList).SyncRoot)
                {
                    if (m_restoreCoreServersList.Count == 0)
                    {
                        finished = true;
                    }
                }

                if (!finished)
                {
                    Thread.Sleep(2000);
                }
            }

            bool bLoadinMismatchExceptionFound = false;
            lock (((ICollection)m_serverLoadinVersionExceptionDict).SyncRoot)
            {
                bLoadinMismatchExceptionFound = m_serverLoadinVersionExceptionDict.Count > 0;
            }

            // Check if list contains node with loadin version mismatch
            if (bLoadinMismatchExceptionFound)
            {
                // Show warning - if user is logged in as administrator
                ShowLoadinVersionUpdatedDialog();
            }
        }

        private delegate void ShowLoadinVersionUpdatedDialogDelegate();
        /// <summary>
        /// First called on the watcher thread. BeginInvoke queues a second call on the UI thread
        /// and returns without waiting, and that second call shows the dialog.
        /// </summary>
        private void ShowLoadinVersionUpdatedDialog()
        {
            if (SnapIn.InvokeRequired)
            {
                ShowLoadinVersionUpdatedDialogDelegate dlg = new ShowLoadinVersionUpdatedDialogDelegate(ShowLoadinVersionUpdatedDialog);
                SnapIn.BeginInvoke(dlg);
                return;
            }

            Dictionary<CoreServerNode, LoadinVersionMismatchException> serverLoadinVersionExceptionDictCopy = null;
            // Synchronize
            lock (((ICollection)m_serverLoadinVersionExceptionDict).SyncRoot)
            {
                // Copy reference of the dictionary
                serverLoadinVersionExceptionDictCopy = m_serverLoadinVersionExceptionDict;
            }

            // Show loadin update dialog -> will give backup option api checks as well
            if (serverLoadinVersionExceptionDictCopy != null)
            {
                // The dialog receives this node and every server-to-exception pair recorded during
                // the restore.
                LoadinVersionUpdatedDiaolg dlg = new LoadinVersionUpdatedDiaolg(this, serverLoadinVersionExceptionDictCopy);
                SnapIn.ShowDialog(dlg);
            }
        }

        /// <summary>
        /// Raised from each restoring node. Unsubscribing after the first report means each node
        /// adds at most one entry, which matters because Dictionary.Add throws on a second entry
        /// for the same key.
        /// </summary>
        private void LoadinVersionMismatchHandler(CoreServerNode coreServerNode, LoadinVersionMismatchException loadinVersionMismatchException)
        {
            // Add event operation is atomic
            lock (((ICollection)m_serverLoadinVersionExceptionDict).SyncRoot)
            {
                m_serverLoadinVersionExceptionDict.Add(coreServerNode, loadinVersionMismatchException);

                // Un-Register event                
                coreServerNode.LoadinVersionMismatchEvent -= LoadinVersionMismatchHandler;
            }
        }

        /// <summary>
        /// Queues the silent connect to the thread pool and returns at once. The finally removes
        /// the node from the restore list whether the connect succeeds, fails or is aborted. The
        /// null check covers calls made before any load has created the list.
        /// </summary>
        public void RestoreServer(CoreServerNode node, CoreServiceClient client)
        {
            ThreadPool.QueueUserWorkItem(
                state => 
                { 
                    try
                    {
                        node.SilentConnect(client);    
                    }
                    catch (ThreadAbortException)
                    {
                        m_tracer.Trace("Connection thread aborted");    
                    }
                    finally
                    {                        
                        if (m_restoreCoreServersList != null)
                        {
                            // Remove from list once done trying to connect
                            lock (((ICollection)m_restoreCoreServersList).SyncRoot)
                            {
                                if (m_restoreCoreServersList.Contains(node))
                                {
                                    m_restoreCoreServersList.Remove(node);
                                }
                            }
                        }
                    }
                } 
            );
        }

        #endregion

        #region Html Intro Page Information Collection

        /// <summary>
        /// Loads the XSL stylesheet, feeds it the XML built from the loadins, and writes the result
        /// to the local intro page path using the stylesheet's own output settings.
        /// </summary>
        private void CreateDefaultHtmlIntroPage(List<Loadin> currLoadins)
        {
            XslCompiledTransform transform = new XslCompiledTransform();
            transform.Load(ConsoleConfig.HtmlIntroXslTransformUri);

            // Compile stylesheet for transformation
            using (Stream infoXmlStream = CreateLoadinInfoDoc(currLoadins))
            {
                using (XmlReader infoReader = XmlReader.Create(infoXmlStream))
                {
                    using (XmlWriter intoHtmlWriter = XmlWriter.Create(ConsoleConfig.LocalHtmlIntroPageUri, transform.OutputSettings))
                    {
                        transform.Transform(infoReader, intoHtmlWriter);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a root element with filever 1.0 and one ProductLoadinInfo per loadin holding
        /// Name, Version, an optional Motto, one Description per non-empty sentence, and ImagePath,
        /// each value in a value attribute. The stream is rewound so the caller reads from the
        /// start, and the caller disposes it.
        /// </summary>
        private Stream CreateLoadinInfoDoc(List<Loadin> currLoadins)
        {
            MemoryStream returnStream = new MemoryStream();

            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.IndentChars = "   ";
            // UTF-16 matches the encoding named in the processing instruction written below.
            settings.Encoding = Encoding.Unicode;
            settings.NewLineChars = "\r\n";

            using (XmlWriter infoXml = XmlWriter.Create(returnStream, settings))
            {
                infoXml.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-16'");
                infoXml.WriteStartElement("ObvilixConsoleLoadins");
                infoXml.WriteAttributeString("filever", "1.0");
                foreach (Loadin pLoadin in currLoadins)
                {
                    infoXml.WriteStartElement("ProductLoadinInfo");
                    WriteElementWithAttributeValue(infoXml, "Name", pLoadin.ProductInfo.DisplayName);
                    WriteElementWithAttributeValue(infoXml, "Version", pLoadin.ProductInfo.Version.ToString());
                    if (pLoadin.ProductInfo.Motto != null && pLoadin.ProductInfo.Motto.Length > 0)
                    {
                        WriteElementWithAttributeValue(infoXml, "Motto", pLoadin.ProductInfo.Motto);
                    }

                    foreach (string descrLine in pLoadin.ProductInfo.GetDescriptionSentences())
                    {
                        if (descrLine != null && descrLine.Length > 0)
                        {
                            WriteElementWithAttributeValue(infoXml, "Description", descrLine);
                        }
                    }
                    WriteElementWithAttributeValue(infoXml, "ImagePath", pLoadin.ProductInfo.ImagePath);

                    infoXml.WriteEndElement();
                }

                infoXml.WriteEndElement();
                // CloseOutput keeps its default of false, so closing the writer flushes all output
                // into returnStream without closing it.
                infoXml.Close();
            }

            returnStream.Seek(0, SeekOrigin.Begin);

            return returnStream;
        }

        /// <summary>
        /// A null value becomes an empty attribute, so every element is written even when a product
        /// field is missing.
        /// </summary>
        private void WriteElementWithAttributeValue(XmlWriter xmlWriter, string elementName, string attributeValue)
        {
            if (attributeValue == null)
            {
                attributeValue = "";
            }

            xmlWriter.WriteStartElement(elementName);
            xmlWriter.WriteAttributeString("value", attributeValue);
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Completion callback for BeginGetResponse. It only signals the AutoResetEvent passed as
        /// state, which wakes the wait loop; the response itself is collected there with
        /// EndGetResponse.
        /// </summary>
        private void WebRequestResponseHandler(IAsyncResult info)
        {
            (info.AsyncState as AutoResetEvent).Set();
        }

        /// <summary>
        /// Runs on its own thread. It posts the product list, waits up to thirty seconds, saves an
        /// HTML reply to the web intro page file and shows it on the UI thread. Every exception is
        /// swallowed, and the finally always clears the in-progress flag and turns Refresh back on.
        /// </summary>
        private void DownloadUpdatesHtmlThreadProc(object currProductListAsObject)
        {
            try
            {
                List<ProductInfo> currProductsList = (List<ProductInfo>)currProductListAsObject;

                // Create web request and send it to the update server
                WebRequest request = WebRequest.Create("https://upd.example/CheckFileXml.aspx");
                request.Method = "POST";
                // Encoding.Unicode used below is UTF-16 little-endian, matching this charset and
                // the declaration in the request body.
                request.ContentType = "text/xml; charset=utf-16";

                // Create XML writer to write the xml request to the asynchronous request stream associated with request stream
                XmlWriterSettings cs = new XmlWriterSettings();
                cs.Encoding = Encoding.Unicode;
                cs.Indent = false;

                StreamWriter reqWriter = new StreamWriter(request.GetRequestStream(), Encoding.Unicode);

                // First, create the xml doc, which will also write the response out to the port
                CreateCheckUpdatesXmlDoc(currProductsList, reqWriter);

                // Define a nonblocking response object
                AutoResetEvent waitObject = new AutoResetEvent(false);
                IAsyncResult asyncResult = request.BeginGetResponse(WebRequestResponseHandler, waitObject);
                bool success = false;
                // Thirty one-second waits make a thirty-second limit. A response at 12.4 s ends
                // the loop during the wait with i = 12; with no response, all 30 waits time out,
                // success stays false, and nothing is displayed.
                for (int i = 0; !success && i < 30; i++)
                {
                    // Wait for 30 seconds for a response from server
                    success = waitObject.WaitOne(1000);
                }

                if (success)
                {
                    // We got a response from the server for webupdate
                    WebResponse response = request.EndGetResponse(asyncResult);

                    // Insure the file returned was an html file.
                    if (response != null && response.ContentType.Contains("text/html"))
                    {
                        Encoding currEncoding;
                        // For example, "text/html; charset=utf-16" is read as UTF-16, while
                        // "text/html" or "text/html; charset=utf-8" is read as UTF-8.
                        if (response.ContentType.Contains("charset=utf-16"))
                        {
                            currEncoding = Encoding.Unicode;
                        }
                        else
                        {
                            currEncoding = Encoding.UTF8;
                        }

                        using (StreamReader sr = new StreamReader(response.GetResponseStream(), currEncoding))
                        {
                            using (FileStream fs = new FileStream(ConsoleConfig.WebHtmlIntroPageUri, FileMode.Create, FileAccess.Write, FileShare.None))
                            {
                                // A StreamWriter created without an encoding writes UTF-8,
                                // whatever charset the response used.
                                using (StreamWriter sw = new StreamWriter(fs))
                                {
                                    // Write the response to the web intro page file
                                    string products = sr.ReadToEnd();
                                    // The whole body is read into memory and written out before
                                    // the view switches, so the page file is complete when it is
                                    // displayed.
                                    sw.Write(products);
                                    sw.Close();
                                    fs.Close();
                                    // After the streams are closed, the display is marshalled to
                                    // the UI thread with the web page path.
                                    sr.Close();

                                    // Display web HTML
                                    SnapIn.Invoke(new DisplayHtmlIntroPageDelegate(DisplayHtmlIntroPage), new object[] { ConsoleResourceMgr.GetString("tag_ObvilixCoreConsole"), ConsoleConfig.WebHtmlIntroPageUri });
                                }
                            }
                        }
                    }
                }
            }

            catch (Exception)
            {
            }

            finally
            {
                // Signal that webdownload in progress is now done
                lock (m_webQueryLock)
                {
                    // Cleared under the lock so that a later RefreshHtmlIntoPage can start a new
                    // download.
                    m_webQueryInProgress = false;
                }

                // Runs on every exit path, including timeouts and swallowed exceptions.
                EnabledStandardVerbs |= StandardVerbs.Refresh;
            }
        }

        // writer is the request stream opened for write for the asynchronous web request
        private void CreateCheckUpdatesXmlDoc(List<ProductInfo> productInfoForInstalledProducts, StreamWriter writer)
        {
            // Writes the update request as raw text lines. Header values come from the configured
            // request settings, followed by one product block per installed product, and the
            // writer is closed at the end.
            string responseType = (ConsoleConfig.GarteLixXmlRequestSettings.responseType).ToString();
            string testCode = (ConsoleConfig.GarteLixXmlRequestSettings.testingCode).ToString();
            string sendingEmail = ConsoleConfig.GarteLixXmlRequestSettings.emailAddressForErrors;
            string language = ConsoleConfig.GarteLixXmlRequestSettings.languageOverride;
            // A language override is used only when it is exactly two characters. For example,
            // "fr" is sent as is, while null, "" or "fra" fall back to the lower-cased two-letter
            // UI language.
            if (language == null || language.Length != 2)
            {
                language = ConsoleResourceMgr.TwoLetterLanguageName.ToLower();
            }

            writer.WriteLine("<?xml version='1.0' encoding='utf-16'?>");
            writer.WriteLine("<obvilixupdate version='1'>");
            writer.WriteLine(string.Format("<response>{0}</response>", responseType));
            writer.WriteLine(string.Format("<testing>{0}</testing>", testCode));
            writer.WriteLine(string.Format("<email>{0}</email>", sendingEmail));
            writer.WriteLine(string.Format("<language>{0}</language>", language));

            foreach (ProductInfo currProductInfo in productInfoForInstalledProducts)
            {
                writer.WriteLine("<product>");
                    writer.WriteLine(string.Format("<productcode>{0}</productcode>", currProductInfo.ObvilixLabsId));
                    writer.WriteLine(string.Format("<releasetype>{0}</releasetype>", GetGarteLixReleaseTypeString(currProductInfo.ReleaseType)));
                    writer.WriteLine(string.Format("<majorversion>{0}</majorversion>", currProductInfo.Version.Major));
                    writer.WriteLine(string.Format("<minorversion>{0}</minorversion>", currProductInfo.Version.Minor));
                    writer.WriteLine(string.Format("<hotfixversion>{0}</hotfixversion>", currProductInfo.Version.Hotfix));
                    writer.WriteLine(string.Format("<build>{0}</build>", currProductInfo.Version.Build));
                    writer.WriteLine(string.Format("<versionnumber>{0}</versionnumber>", currProductInfo.Version.ToString()));
                    // Evaluation releases send "e" in place of the day count; all other releases
                    // send DaysUntilExpiry.
                    if (currProductInfo.ReleaseType == EReleaseType.EvaluationRelease)
                    {
                        writer.WriteLine(string.Format("<daysremain>{0}</daysremain>", "e"));
                    }
                    else
                    {
                        writer.WriteLine(string.Format("<daysremain>{0}</daysremain>", currProductInfo.DaysUntilExpiry));
                    }
                writer.WriteLine("</product>");
            }

            writer.WriteLine("</obvilixupdate>");
            // Closing the writer also closes the request stream it wraps.
            writer.Close();
        }


        /// <summary>
        /// Maps a release type to the request's code: "beta", "full" or "eval". Any other value
        /// yields "invalid" and logs an error.
        /// </summary>
        private string GetGarteLixReleaseTypeString(EReleaseType eReleaseType)
        {
            string returnString = "invalid";
            switch (eReleaseType)
            {
                case EReleaseType.BetaRelease:
                    returnString = "beta";
                    break;

                case EReleaseType.FullRelease:
                    returnString = "full";
                    break;

                case EReleaseType.EvaluationRelease:
                    returnString = "eval";
                    break;

                default:
                    m_tracer.Error("got invalid release type in GetGarteLixReleaseTypeString()");
                    break;
            }

            return returnString;
        }

        /// <summary>
        /// Builds the same request through an XmlWriter, which escapes element text. Unlike the
        /// text version, it always uses the UI language and always sends the numeric day count,
        /// even for evaluation releases.
        /// </summary>
        private void CreateCheckUpdatesXmlDoc(List<ProductInfo> productInfoForInstalledProducts, XmlWriter writer)
        {
            string responseType = (ConsoleConfig.GarteLixXmlRequestSettings.responseType).ToString();
            string testCode = (ConsoleConfig.GarteLixXmlRequestSettings.testingCode).ToString();
            string sendingEmail = ConsoleConfig.GarteLixXmlRequestSettings.emailAddressForErrors;
            string language = ConsoleResourceMgr.TwoLetterLanguageName.ToLower();

            writer.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-16'");
            writer.WriteStartElement("obvilixupdate");
            writer.WriteAttributeString("version", "1");

            writer.WriteElementString("response", responseType);
            writer.WriteElementString("testing", testCode);
            writer.WriteElementString("email", sendingEmail);
            writer.WriteElementString("language", language);
                          
            foreach (ProductInfo currProductInfo in productInfoForInstalledProducts)
            {
                writer.WriteStartElement("product");

                writer.WriteElementString("productcode", currProductInfo.ObvilixLabsId);
                writer.WriteElementString("releasetype", GetGarteLixReleaseTypeString(currProductInfo.ReleaseType));
                writer.WriteElementString("majorversion", currProductInfo.Version.Major.ToString());
                writer.WriteElementString("minorversion", currProductInfo.Version.Minor.ToString());
                writer.WriteElementString("hotfixversion", currProductInfo.Version.Hotfix.ToString());
                writer.WriteElementString("build", currProductInfo.Version.Build.ToString());
                writer.WriteElementString("versionnumber", currProductInfo.Version.ToString());
                writer.WriteElementString("daysremain", currProductInfo.DaysUntilExpiry.ToString());

                writer.WriteEndElement();
            }

            writer.WriteEndElement();
            writer.WriteEndDocument();
            writer.Close();
        }

        #endregion

        #region Wizard Handling

        /// <summary>
        /// Creates a temporary node for the local service and, on a thread-pool thread, tries up to
        /// three times to connect silently and run ShowWizard, waiting
        /// ConsoleConstants.InitializationWizardInitialDelayMs before each try. This node is never
        /// added to ServerNodes. Afterwards, if ServerNodes is still empty, the interactive connect
        /// dialog opens.
        /// </summary>
        public void RunWizard()
        {
            CoreServerNode localServer = new CoreServerNode(this);
            
            // Retry a few times, the local service may not be ready yet.
            ThreadPool.QueueUserWorkItem(state =>
                {
                    int maxAttempts = 3;
                    for (int attempt = 0; attempt < maxAttempts; attempt++)
                    {
                        try
                        {
                            Thread.Sleep(ConsoleConstants.InitializationWizardInitialDelayMs);
                            m_tracer.Trace(string.Format("Attempt {0} to launch wizard", attempt+1));
                            UICoreServiceClient client = new UICoreServiceClient(SnapIn);
                            localServer.SilentConnectWithExceptions(client, new CoreServiceConnectStatus());
                            ShowWizard(localServer);
                        }
                        catch(ThreadAbortException)
                        {
                            m_tracer.Trace("Ignoring thread abort exception while adding named pipe server node");
                            continue;
                        }
                        catch (CommunicationException ex)
                        {
                            m_tracer.Trace("Communication exception while adding NetNamedPipe server node: " + ex.Message);
                            continue;
                        }
                        catch (LoadinVersionMismatchException)
                        {
                            m_tracer.Trace("Loadin version mismatch while adding NetNamedPipe server node");
                        }
                        catch (ConsoleCommunicationException ex)
                        {
                            m_tracer.Trace("Received ConsoleCommunicationException while adding NetNamedPipe server node: " + ex.Message);
                        }
                        catch (Exception e)
                        {
                            m_tracer.Error("Got exception while trying to add default core server node", e);
                            continue;
                        }
                        // Reached after a success, a loadin version mismatch or a
                        // ConsoleCommunicationException, each of which stops the attempts. The
                        // other catches continue to the next attempt.
                        break;
                    }

                    // Checked only after the attempts end. For example, if the wizard was not
                    // needed and no saved server was added, the user is asked to connect.
                    if (!ServerNodes.Any())
                    {
                        ShowConnectDlgWithNoCredentials();
                    }
                });
        }
         
        /// <summary>
        /// Runs on the wizard's thread-pool thread and asks the connected local service what is
        /// already configured. If nothing is needed, the temporary node is disconnected on the UI
        /// thread; otherwise the wizard is shown on the UI thread with the steps to skip.
        /// </summary>
        private void ShowWizard(CoreServerNode serverNode)
        {
            List<CoreSetupStepsNames> skipStepList = new List<CoreSetupStepsNames>();
            
            bool configurationNeeded;
            skipStepList = GetConfiguredItems(serverNode.CoreService, out configurationNeeded);

            if(!configurationNeeded)
            {
                //core is already configured when the console is initialized. No wizard is needed.
                SnapIn.Invoke(new System.Action(() => { serverNode.Disconnect(); }));

                return;
            }

            // Invoke runs ShowWizardThread on the UI thread, with the arguments passed as an
            // object array in parameter order.
            SnapIn.Invoke(new Action<CoreServerNode, List<CoreSetupStepsNames>>(ShowWizardThread), new object[] { serverNode, skipStepList });
        }

        /// <summary>
        /// Runs on the UI thread, whatever its name says. OK connects with the new administrator
        /// credentials; any other result makes the node report an initialization failure. The
        /// finally always disconnects the temporary node, including after a logged exception.
        /// </summary>
        private void ShowWizardThread(CoreServerNode node, List<CoreSetupStepsNames> skipStepList)
        {
            try
            {
                // Shows the Wizard
                using (CoreSetupForm wizard = new CoreSetupForm(SnapIn, node, skipStepList))
                {
                    if (SnapIn.ShowDialog(wizard) == DialogResult.OK)
                    {
                        string username = wizard.CoreAdministratorState.CoreAdminName;
                        string password = wizard.CoreAdministratorState.Password;
                        // The status from the temporary node's service supplies the certificate
                        // name and port that the follow-up connection needs.
                        ConnectAfterWizard(node.CoreService.ServerStatus, username, password);
                    }
                    else
                    {
                        string initFailureMessage = ConsoleResourceMgr.GetString("tag_cs_InitWizardAborted");
                        node.HandleServerNodeInitializationFailed(initFailureMessage);
                    }
                }
            }
            catch (Exception e)
            {
                m_tracer.Error("Unhandled exception during setup wizard", e);               
            }
            finally
            {
                node.Disconnect();
            }
        }

        /// <summary>
        /// This is what happens when the "core" is configured through the config wizard, in this case we connect
        /// to the core with the admin user that we just configured.
        /// </summary>
        /// <param name="serverStatus"></param>
        private void ConnectAfterWizard(CoreStatus serverStatus, string username, string password)
        {
            // Matches any server whose remote host contains "localhost" in any letter case, e.g.
            // "LocalHost:8080".
            var localConnections = from n in ServerNodes
                                   where n.CoreService.RemoteHost.ToLower().Contains("localhost")
                                   select n;
                
            //there should really only ever be one here
            if (localConnections.Any())
            {
                foreach (var node in localConnections)
                {
                    //if the user does not end up configuring the admin for some reason
                    if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
                    {
                        // Credentials are replaced only when both name and password are non-empty;
                        // otherwise the node keeps its current ones.
                        node.CoreService.SetCredentials(username, password, serverStatus.CertificateName);
                    }

                    //if the silent connect fails, bring up the connect form
                    if (!node.SilentConnect(node.CoreService))
                    {
                        // Falls back to the interactive dialog when the silent connect with the
                        // current credentials returns false.
                        node.Connect();
                    }
                }
            }

            //if there is no local connection, we'll open the connect form, and that will do a query for a ServerNode
            else
            {
                // Reached when no server in the tree points at localhost.
                ShowConnectDlg(serverStatus, username, password);
            }
        }
        
        /// <summary>
        /// Without complete credentials, the user connects interactively. With them, a client to
        /// localhost on the service's port is built, and the node is added and saved only if its
        /// silent connect succeeds, so a failure leaves the tree unchanged.
        /// </summary>
        private void ShowConnectDlg(CoreStatus serverStatus, string username, string password)
        {
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
            {
                ShowConnectDlgWithNoCredentials();
            }

            else
            {
                UICoreServiceClient client = new UICoreServiceClient(SnapIn, "localhost", serverStatus.ServicePortNo);
                client.SetCredentials(username, password, serverStatus.CertificateName);

                CoreServerNode node = new CoreServerNode(this, client);
                if (node.SilentConnect(node.CoreService))
                {
                    AddCoreServerNode(node);
                    SaveCoreServerNodes();
                }
            }
        }

        /// <summary>
        /// ObvilixCore stays in the skip list only if the certificate and all three databases are
        /// configured. For example, with only the reporting database unconfigured, the list holds
        /// the four certificate steps, DatabaseConnection and CoreAdministrator, and
        /// configurationNeeded is true.
        /// </summary>
        private List<CoreSetupStepsNames> GetConfiguredItems(CoreServiceClient coreService, out bool configurationNeeded)
        {
            // Each unconfigured item drops ObvilixCore and sets configurationNeeded. List.Remove
            // on a value already removed does nothing, so several unconfigured items are handled
            // the same as one.
            configurationNeeded = false;
            List<CoreSetupStepsNames> skipStepList = new List<CoreSetupStepsNames>();

            skipStepList.Add(CoreSetupStepsNames.ObvilixCore);
            
            CoreStatus serverStatus = coreService.ServerStatus;
            if (serverStatus.IsCertificateInitialized)
            {
                skipStepList.Add(CoreSetupStepsNames.Certificate);
                skipStepList.Add(CoreSetupStepsNames.CreateNewCertificate);
                skipStepList.Add(CoreSetupStepsNames.CertificateKeys);
                skipStepList.Add(CoreSetupStepsNames.ExistingCertificateKey);
            }
            else
            {
                skipStepList.Remove(CoreSetupStepsNames.ObvilixCore);
                configurationNeeded = true;
            }

            if (serverStatus.EnterpriceDatabaseStatus == EDatabaseStatus.Configured)
            {
                skipStepList.Add(CoreSetupStepsNames.DatabaseConnection);
            }
            else
            {
                skipStepList.Remove(CoreSetupStepsNames.ObvilixCore);
                configurationNeeded = true;
            }

            if (serverStatus.ReportingDatabaseStatus == EDatabaseStatus.Configured)
            {
                skipStepList.Add(CoreSetupStepsNames.ReportingDatabase);
            }
            else
            {
                skipStepList.Remove(CoreSetupStepsNames.ObvilixCore);                
                configurationNeeded = true;
            }

            if (serverStatus.MembershipDatabaseStatus == EDatabaseStatus.Configured)
            {
                skipStepList.Add(CoreSetupStepsNames.CoreAdministrator);
            }
            else
            {
                skipStepList.Remove(CoreSetupStepsNames.ObvilixCore);
                configurationNeeded = true;
            }

            // Pending products force configuration even when everything else is set up. With all
            // four items configured and two products, the list holds eight entries including
            // ObvilixCore, and configurationNeeded is true.
            List<UpdateManagerProduct> products = coreService.UpdateManager.GetProducts();
            if (products.Count == 0)
            {
                m_tracer.Trace("There are no products to install.");
            }
            else
            {
                m_tracer.Trace("There are " + products.Count.ToString() + " products to install.");
                configurationNeeded = true;
            }

            return skipStepList;
        }

        #endregion

        #region CoreServerData
        /// <summary>
        /// Serializable record of one saved connection. BinaryFormatter stores its fields,
        /// including the backing fields of the auto-properties and the encrypted password bytes.
        /// </summary>
        [Serializable]
        internal class CoreServerData
        {
            #region Properties

            public bool Connected
            {
                get;
                set;
            }

            public string HostAddress
            {
                get;
                set;
            }

            public string CertificateName
            {
                get;
                set;
            }

            public string UserName
            {
                get;
                set;
            }

            public bool SavedUsingUnicode
            {
                get;
                set;
            }

            public VersionNumber FCCVersion
            {
                get;
                set;
            }

            /// <summary>
            /// Password bytes protected by ProtectedData; the plain password is not kept in the
            /// record.
            /// </summary>
            private byte[] m_Password;

            /// <summary>
            /// The getter picks the text encoding, then unprotects with the machine GUID as
            /// entropy. If that throws CryptographicException, it retries once with the GUID in
            /// braces, and a second failure propagates to the caller.
            /// </summary>
            public string Passsword
            {
                get
                {
                    new Tracing("CoreConsole", "ServerNode").Trace("***### In CoreServerData.Passsword, SavedUsingUnicode: " + SavedUsingUnicode.ToString() + ", FccVersion: " + (FCCVersion == null ? "NULL" : FCCVersion.ToString()) + ", m_Passsword.Length: " + m_Password.Length.ToString());

                    string result;
                    // Local copy, so the length check below can switch to Unicode decoding without
                    // changing the stored flag.
                    bool saveUsingUnicode = SavedUsingUnicode;

                    // Applies only to records never written by this setter, since the setter sets
                    // SavedUsingUnicode to true and FCCVersion to a value.
                    if ((SavedUsingUnicode == false) && (FCCVersion == null))
                    {
                        // Special case: passwords saved by an older console version were encrypted using the Unicode
                        // encoding without recording it, so decrypting them with the ASCII encoding would give a wrong password.
                        // Those passwords are recognized by their encrypted length.

                        int recognizedFixedLength = 246;
                        int recognized4_7_2_307_Length = 162;

                        if ((m_Password.Length == recognizedFixedLength) || (m_Password.Length == recognized4_7_2_307_Length))
                        {
                            saveUsingUnicode = true;
                        }
                    }

                    try
                    {
                        byte[] passwordAsAscii = ProtectedData.Unprotect(m_Password, GetThisMachineGuid(), DataProtectionScope.CurrentUser);
                        if (saveUsingUnicode == false)
                        {
                            // ASCII decoding is used only for records without the Unicode flag
                            // whose length did not match the recognized ones.
                            result = ASCIIEncoding.ASCII.GetString(passwordAsAscii);
                        }
                        else
                        {
                            result = UnicodeEncoding.Unicode.GetString(passwordAsAscii);
                        }
                    }
                    catch (CryptographicException)
                    {
                        // allow decryption of the password when the GUID was supplied as {...}
                        byte[] passwordAsAscii = ProtectedData.Unprotect(m_Password, GetThisMachineGuid(true), DataProtectionScope.CurrentUser);
                        if (saveUsingUnicode == false)
                        {
                            result = ASCIIEncoding.ASCII.GetString(passwordAsAscii);
                        }
                        else
                        {
                            result = UnicodeEncoding.Unicode.GetString(passwordAsAscii);
                        }
                    }

                    return result;
                }

                // Always encodes as UTF-16, protects the bytes for the current Windows user with
                // the machine GUID as entropy, and stamps the record as Unicode with the current
                // loadin assembly version, which sends it down the Unicode path in the getter.
                set
                {
                    byte[] passwordAsUnicode = UnicodeEncoding.Unicode.GetBytes(value);
                    m_Password = ProtectedData.Protect(passwordAsUnicode, GetThisMachineGuid(), DataProtectionScope.CurrentUser);
                    SavedUsingUnicode = true;
                    FCCVersion = new VersionNumber(CoreLoadinConstants.AssemblyVersion);
                }
            }
            #endregion

            #region Constructors
            /// <summary>
            /// Captures the node's client state. Connected is true for a connected or faulted
            /// client, but false after a disconnect caused by a loadin version mismatch, so such a
            /// server is listed but not reconnected on load.
            /// </summary>
            public CoreServerData(CoreServerNode node)
            {
                CoreServiceClient coreService = node.CoreService;

                HostAddress = coreService.RemoteHost;
                UserName = coreService.Credentials.UserName;
                // Setting the password also sets SavedUsingUnicode and FCCVersion.
                Passsword = coreService.Credentials.Password;
                Connected = coreService.Connected || node.Faulted;
                if (node.DisconnectDuetoLoadinVersionMismatch)
                {
                    Connected = false;
                }
                CertificateName = coreService.Credentials.CertificateName;
            }

            /// <summary>
            /// Rebuilds a client for the saved host with the saved credentials. Reading Passsword
            /// here decrypts the password and can throw.
            /// </summary>
            public CoreServiceClient CreateClient(ConsoleSnapin snapin)
            {
                UICoreServiceClient client = new UICoreServiceClient(snapin, HostAddress);
                client.SetCredentials(UserName, Passsword, CertificateName);

                return client;
            }

            #endregion

            #region Encryption

            /// <summary>
            /// Entropy for ProtectedData: the console GUID's text as ASCII bytes. With the flag
            /// set, text lacking both braces is wrapped, e.g. "abc" becomes "{abc}", while text
            /// that already has either brace is left unchanged.
            /// </summary>
            private byte[] GetThisMachineGuid(bool bAddCurlyBracketsToId = false)
            {
                string id = ConsoleConfig.ConsoleGuid.ToString();
                if (bAddCurlyBracketsToId)
                {
                    if (!id.StartsWith("{") && !id.EndsWith("}"))
                    {
                        id = "{" + id + "}";
                    }
                }
                return ASCIIEncoding.ASCII.GetBytes(id);
            }
            #endregion
        }
        #endregion
    }
}
