/*
 * Manages one core server connection in the MMC tree. It connects a CoreServiceClient, builds the
 * child scope nodes once connected, and offers the server's actions and property pages. Connect
 * connects named-pipe clients silently and shows a connect dialog otherwise; SilentConnect routes
 * each failure to HandleServerNodeInitializationFailed, which marks the node faulted and shows an
 * error view. Initialize connects the client, subscribes to Faulted and Closed, and usually ends
 * in FinishInitialization, which rebuilds children, view and actions on the UI thread according to
 * Initialized. A fault disconnects the node and starts ReconnectInThread; a progress dialog then
 * retries TryAutoConnect until success, cancel, a security error or the attempt limit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.ServiceModel;
using System.ServiceModel.Security;
using System.Windows.Forms;

using Microsoft.ManagementConsole;

using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Common.Services;
using Obvilix.Common.Loadins;
using Obvilix.Common;

using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.DataStore;
using Obvilix.Common.CertificateManager;
using Obvilix.Console.MMC.InternalClasses;

namespace Obvilix.Console.MMC
{
    using EStatusInfoOption = Obvilix.Console.SDK.StatusItemOptions;
    using Action = Microsoft.ManagementConsole.Action;


    internal class CoreServerNode : ConsoleScopeNodeBase, IImplementsRefreshView
    {
        /// <summary>
        /// SilentConnect itself returns only Success, SecurityNegotiationError or UnspecifiedError;
        /// Reconnect also checks for Cancelled.
        /// </summary>
        public enum ConnectResultCodes
        {
            Success,
            SecurityNegotiationError,
            UnspecifiedError,
            Cancelled
        }

        /// <summary>
        /// Serializes HandleCoreServiceFault. When faults arrive concurrently, the first one
        /// disconnects and starts reconnecting; a later one finds Initialized false and returns.
        /// </summary>
        object m_Sync;


        // get info about the core server!
        public CoreServiceClient CoreService
        {
            get
            {
                return m_CoreService;
            }
        }



        /// <summary>
        /// m_tasks is created by AddRootNodeChildren, so this and ScheduledNode throw
        /// NullReferenceException before the first successful connection.
        /// </summary>
        public TaskTenseNode HistoryNode
        {
            get { return m_tasks.History; }
        }
        public TaskTenseNode ScheduledNode
        {
            get { return m_tasks.Scheduled; }
        }

        public ConsoleRootNode RootNode
        {
            get { return m_RootNode; }
        }

        /// <summary>
        /// Set true by HandleServerNodeInitializationFailed and HandleCoreServiceFault, and cleared
        /// by Disconnect.
        /// </summary>
        public bool Faulted { get; private set; }
        /// <summary>
        /// True only when CoreService.Connect left the client connected. It decides which layout
        /// FinishInitialization builds and which actions RefreshNodeActions adds.
        /// </summary>
        public bool Initialized { get; private set; }

        /// <summary>
        /// Not null only while a reconnect runs: IsReconnecting tests it, and ShowReconnectDialog
        /// clears it in its finally block.
        /// </summary>
        private Action StopReconnectAction { get; set; }

        /// <summary>
        /// When true, connection failures also show message boxes and loadin mismatch dialogs.
        /// Connect turns it on only for its own duration.
        /// </summary>
        private bool ShowErrorDialogDuringInitialize { get; set; }


        string m_ActivePropertyPageTitle;
        public string ActivePropertyPageTitle
        {
            get { return m_ActivePropertyPageTitle; }
            set { m_ActivePropertyPageTitle = value; }
        }

        /// <summary>
        /// Bit flags that OnAddPropertyPages tests one by one. All is
        /// 0x01|0x02|0x08|0x10|0x20|0x40|0x80, which is 0xFB.
        /// </summary>
        [Flags]
        public enum PropertyPageCategories
        {
            None            = 0x00000000,
            Server          = 0x00000001,
            Database        = 0x00000002,
            Wol             = 0x00000008,
            Loadins         = 0x00000010,
            About           = 0x00000020,
            Alerts          = 0x00000040,
            Certificates    = 0x00000080,
            All             = Server | Database | Wol | Loadins | About | Alerts | Certificates
        }

        /// <summary>
        /// AddRootNodeChildren sets this to All on every successful connect.
        /// </summary>
        PropertyPageCategories m_ShowableProperties;
        public PropertyPageCategories ShowableProperties
        {
            get { return m_ShowableProperties; }
            set { m_ShowableProperties = value; }
        }

        /// <summary>
        /// Replaced by every UpdateView call and passed to RefreshView handlers.
        /// ConsoleOrgScopeNode also reads and replaces its StatusItemToSubNodeDictionary.
        /// </summary>
        internal CoreServerRefreshEventArgs LastViewRefreshArgs { get; set; }

        /// <summary>
        /// The root-only constructor runs first and has already called FinishInitialization with no
        /// client. The client is stored afterwards, the label is computed, and credential saving is
        /// turned on.
        /// </summary>
        public CoreServerNode(ConsoleRootNode root, CoreServiceClient coreClient)
            : this(root)
        {
            m_CoreService = coreClient;
            RefreshServerNodeName();
            SaveCredentials = true;
            DisconnectDuetoLoadinVersionMismatch = false;
        }
        private EventManager m_refreshEvent = new EventManager();
        /// <summary>
        /// Builds a node in the disconnected state with empty DisplayName and credential saving
        /// off.
        /// </summary>
        public CoreServerNode(ConsoleRootNode root)
            : base(ConsoleNode.ServerNode, "ServerNode")
        {
            m_RootNode = root;
            m_Sync = new object();

            DisplayName = "";
            SaveCredentials = false;
            DisconnectDuetoLoadinVersionMismatch = false;
            m_ConnectionFaultedHandler = (object sender, ConnectionEventArgs args) =>
                                            {
                                                HandleCoreServiceFault(args);
                                            };

            ShowErrorDialogDuringInitialize = false;
            Initialized = false;

            // Initialized is false here, so this installs the disconnected view, icon and Connect
            // action, posted to the UI thread when needed.
            FinishInitialization();
        }

        /// <summary>
        /// Runs on the finalizer thread; it disconnects the client only if the node is still
        /// initialized.
        /// </summary>
        ~CoreServerNode()
        {
            if (Initialized)
            {
                m_tracer.Assert(CoreService != null && CoreService.Connected, "~CoreServerNode()");
                CoreService.Disconnect();
            }
        }

        public event System.EventHandler RefreshView;
    
        public bool Connect()
        {
            bool connected = false;

            // Error dialogs are enabled only for this user-driven call, then reset below whatever
            // the outcome, provided no exception escapes.
            ShowErrorDialogDuringInitialize = true;
            if (CoreService != null && CoreService.EnableNamedPipeBinding)
            {
                connected = SilentConnect(CoreService);
            }
            else
            {
                using (CoreServerConnect connectDialog = new CoreServerConnect(this))
                {
                    // The dialog returning OK counts as connected.
                    connected = SnapIn.ShowDialog(connectDialog) == DialogResult.OK;
                }
            }

            ShowErrorDialogDuringInitialize = false;

            return connected;
        }

        /// <summary>
        /// Uses a fresh status object and calledByUser false, so a security negotiation failure
        /// also produces the certificate error message.
        /// </summary>
        public bool SilentConnect(CoreServiceClient client)
        {
            CoreServiceConnectStatus connectStatus = new CoreServiceConnectStatus();
            if (ConnectResultCodes.Success != SilentConnect(client, connectStatus, false))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Connection errors do not escape: each known exception maps to a localized message passed
        /// to HandleServerNodeInitializationFailed. The result stays UnspecifiedError unless the
        /// connect succeeds or security negotiation fails.
        /// </summary>
        public ConnectResultCodes SilentConnect(CoreServiceClient client, CoreServiceConnectStatus status, bool calledByUser)
        {
            ConnectResultCodes temp = ConnectResultCodes.UnspecifiedError;

            try
            {
                SilentConnectWithExceptions(client, status);
                // Initialize can return without throwing yet leave the client unconnected, so the
                // result is read from Initialized.
                temp = Initialized ? ConnectResultCodes.Success : ConnectResultCodes.UnspecifiedError;
            }
            catch (EndpointNotFoundException endPointNotFoundExc)
            {
                // Formats the message with CoreService.RemoteHost, which by now is the client just
                // passed in, because SilentConnectWithExceptions stored it.
                HandleServerNodeInitializationFailed(
                    string.Format(ConsoleResourceMgr.GetString("tag_coreServerNode_connectErrorCannotFindServer"), CoreService.RemoteHost), endPointNotFoundExc);
            }
            catch (MessageSecurityException msgSecurityExc)
            {
                HandleServerNodeInitializationFailed(
                    string.Format(ConsoleResourceMgr.GetString("tag_coreServerNode_connectErrorInvalidLogin"), CoreService.RemoteHost), msgSecurityExc);
            }
            catch (ServerVersionMismatchException svmd)
            {
                HandleServerNodeInitializationFailed(svmd.Message);
            }
            catch (LoadinVersionMismatchException loadinVersionMismatchException)
            {                
                // When the console needs an upgrade and dialogs are on, the updated-loadin dialog
                // is posted to the UI thread and handles the failure there. Otherwise
                // LoadinVersionMismatchEvent subscribers are told, and the node is failed at once.
                if (loadinVersionMismatchException.ConsoleNeedsUpgrade)
                {
                    if (ShowErrorDialogDuringInitialize)
                    {
                        SnapIn.BeginInvoke(new ShowLoadinVersionUpdatedDialogDelegate(ShowLoadinVersionUpdatedDialog), loadinVersionMismatchException);
                    }
                    else
                    {
                        if (null != LoadinVersionMismatchEvent)
                        {
                            LoadinVersionMismatchEvent(this, loadinVersionMismatchException);
                        }
                        HandleServerNodeInitializationFailed(ConsoleResourceMgr.GetString("tag_lvmd_MisMatchDetailsTitle"));
                    }
                }
                else if (loadinVersionMismatchException.ServerNeedsUpgrade)
                {
                    // Posted asynchronously; ShowLoadinVersionMismatchDlgThread shows the dialog
                    // only if error dialogs are still enabled when it runs.
                    SnapIn.BeginInvoke(new ShowLoadinVersionMismatchDlgDelegate(ShowLoadinVersionMismatchDlgThread), loadinVersionMismatchException);
                }
            }
            catch (ServerNotConfiguredException svmd)
            {
                HandleServerNodeInitializationFailed(svmd.Message);
            }
            catch (ServerNotInitializedException sne)
            {
                HandleServerNodeInitializationFailed(sne.Message);
            }
            catch (ServerNotAvailableException)
            {
                // Names the host from the client argument.
                string errorMessage = String.Format(ConsoleResourceMgr.GetString("tag_csn_ServerExceedsNoOfConnections"), client.RemoteHost);
                HandleServerNodeInitializationFailed(errorMessage);
            }
            catch (ConsoleCommunicationException cce)
            {
                HandleServerNodeInitializationFailed(cce.Message, cce);
            }
            catch (SecurityNegotiationException securityNegotiationException)
            {
                m_tracer.Error("Exception while initializing the core server node", securityNegotiationException);
                // For a user-started attempt (calledByUser true), no message is shown here and the
                // caller receives SecurityNegotiationError. Automatic attempts report the server
                // name, certificate name and thumbprint.
                if (!calledByUser)
                {
                    // Cuts the name at the first '(', which removes the user name that
                    // RefreshServerNodeName may append. Example: "srv01(admin)" gives "srv01";
                    // with no '(' the whole name is kept.
                    var posOfCloseParenthesis = client.CoreServerNodeName.IndexOf('(');
                    var rawCoreServerName = posOfCloseParenthesis >= 0
                        ? client.CoreServerNodeName.Substring(0, posOfCloseParenthesis)
                        : client.CoreServerNodeName;
                    var certificateName = client.ServerStatus.CertificateName;
                    var thumbPrint = client.ServerStatus.CertificateThumbprint;

                    var message = String.Format(ConsoleResourceMgr.GetString("tag_sncex_SecurityNegotiationException"), rawCoreServerName, certificateName, thumbPrint);
                    HandleServerNodeInitializationFailed(message);
                }
                // Set in both branches, so Reconnect stops retrying after this error.
                temp = ConnectResultCodes.SecurityNegotiationError;
            }
            catch (Exception ex)
            {
                m_tracer.Error("Exception while initializing the core server node", ex);
                HandleServerNodeInitializationFailed(ex.Message, ex);
            }

            return temp;
        }

        /// <summary>
        /// Runs on the UI thread through BeginInvoke. After the dialog, failure handling runs with
        /// error dialogs off so no extra message box appears; the setting is then restored, and the
        /// node is added to the root's server list if it is not a duplicate.
        /// </summary>
        private void ShowLoadinVersionUpdatedDialog(LoadinVersionMismatchException loadinVersionMismatchException)
        {
            var mismatchDict = new Dictionary<CoreServerNode, LoadinVersionMismatchException>();
            mismatchDict.Add(this, loadinVersionMismatchException);
            if (mismatchDict != null)
            {
                var dialog = new LoadinVersionUpdatedDiaolg(this.RootNode, mismatchDict);
                SnapIn.ShowDialog(dialog);                
                var oldValue = this.ShowErrorDialogDuringInitialize;
                this.ShowErrorDialogDuringInitialize = false;
                HandleServerNodeInitializationFailed(ConsoleResourceMgr.GetString("tag_lvmd_MisMatchDetailsTitle"));
                this.ShowErrorDialogDuringInitialize = oldValue;
                ForcefullyAddCoreServerNode(this);
            }
        }

        /// <summary>
        /// Shows the mismatch dialog only when error dialogs are on, then turns them off so the
        /// failure adds just the error view. The message comes from GenerateErrorMessage even when
        /// the dialog was never displayed, and the old setting is restored at the end.
        /// </summary>
        private void ShowLoadinVersionMismatchDlgThread(LoadinVersionMismatchException ex)
        {
            using (LoadinVersionMismatchDialog mismatchDialog = new LoadinVersionMismatchDialog(this, ex))
            {
                var oldValue = this.ShowErrorDialogDuringInitialize;
                if (this.ShowErrorDialogDuringInitialize)
                {
                    SnapIn.ShowDialog(mismatchDialog);
                    this.ShowErrorDialogDuringInitialize = false;
                }
                string errorMessage = mismatchDialog.GenerateErrorMessage();
                HandleServerNodeInitializationFailed(errorMessage);
                this.ShowErrorDialogDuringInitialize = oldValue;
            }
        }

        /// <summary>
        /// Raised only when the console needs an upgrade while error dialogs are off, so
        /// non-interactive callers can collect mismatches.
        /// </summary>
        public event LoadinVersionMismatchHandler LoadinVersionMismatchEvent;
        public delegate void LoadinVersionMismatchHandler(CoreServerNode coreServerNode, LoadinVersionMismatchException loadinVersionMismatchException);
        private delegate void ShowLoadinVersionMismatchDlgDelegate(LoadinVersionMismatchException ex);
        private delegate void ShowLoadinVersionUpdatedDialogDelegate(LoadinVersionMismatchException ex);

        public bool SaveCredentials { get; set; }
        public bool DisconnectDuetoLoadinVersionMismatch { get; set; }

        /// <summary>
        /// The duplicate check and the add happen under one lock on the root's ServerNodes. The
        /// node goes in before the root's last child, so with 3 children it lands at index 2, and
        /// the list is then saved.
        /// </summary>
        private void ForcefullyAddCoreServerNode(CoreServerNode node)
        {
            lock (this.RootNode.ServerNodes)
            {
                if (IsDuplicateConnection(node.CoreService) == false)
                {
                    this.RootNode.ServerNodes.Add(node);
                    this.RootNode.Children.Insert(RootNode.Children.Count - 1, node);
                    this.RootNode.SaveCoreServerNodes();
                }
            }
        }

        /// <summary>
        /// Compares ServerId with every listed node's client. A node already in the list therefore
        /// counts as a duplicate of itself.
        /// </summary>
        private bool IsDuplicateConnection(CoreServiceClient client)
        {
            bool duplicate = false;

            ServerId newCoreServerId = client.ServerStatus.ServerId;
            foreach (CoreServerNode server in RootNode.ServerNodes)
            {
                CoreServiceClient existingClient = server.CoreService;
                if (newCoreServerId == existingClient.ServerStatus.ServerId)
                {
                    duplicate = true;
                    break;
                }
            }

            return duplicate;
        }

        /// <summary>
        /// Installs the client and recomputes the label before connecting. Any exception forces
        /// Initialized false and is rethrown for SilentConnect to map.
        /// </summary>
        public void SilentConnectWithExceptions(CoreServiceClient client, CoreServiceConnectStatus status)
        {
            // Expects a node that is not yet connected.
            m_tracer.Assert(!Initialized, "SilentConnectWithExceptions");

            m_CoreService = client;
            RefreshServerNodeName();

            try
            {
                Initialize(status);
            }
            catch (Exception)
            {
                Initialized = false;
                throw;
            }
        }

        public void ManagedUsersAndRoles()
        {
            if (m_CoreService == null)
            {
                m_tracer.Error("Core Service Client has not been initialized.");
                return;
            }

            // Without the canManageUsers privilege, the user gets a permission-denied box instead
            // of the dialog.
            if (CoreService.DoesCurrentUserHaveCorePrivilege("canManageUsers"))
            {
                ManageUsersDlg manageUsersDialog = new ManageUsersDlg(CoreService);
                SnapIn.ShowDialog(manageUsersDialog);
            }
            else
            {
                SnapIn.ShowMessageBox(ConsoleResourceMgr.GetString("tag_csn_PermissionDenied"), ConsoleResourceMgr.GetString("tag_ErrorMsgBoxTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

        }

        private void ChangePassword()
        {
            ChangePasswordDlg changePasswordDialog = new ChangePasswordDlg(CoreService);
            SnapIn.ShowDialog(changePasswordDialog);
        }

        /// <summary>
        /// Unsubscribes Closed first, so closing the client here does not re-enter Disconnect
        /// through CoreService_Closed.
        /// </summary>
        public void Disconnect()
        {
            CoreService.Closed -= CoreService_Closed;

            // Asserts the node was initialized; the flags are cleared regardless.
            m_tracer.Assert(Initialized, "Initialized is false");

            Initialized = false;
            Faulted = false;

            // Skips the client call when the client is already down, as after a fault.
            if (CoreService.Connected)
            {
                CoreService.Disconnect();
            }

            // Rebuilds the node in its disconnected form: children cleared, fault handler
            // detached, Connect action added.
            FinishInitialization();
        }

        /// <summary>
        /// Walks every loadin on the server. Non-core loadins are added to mapLoadins as display
        /// name to product id. Each selectable status item info with a non-empty display name maps
        /// to its loadin's ObvilixLabsId, or to an empty string for the core loadin.
        /// </summary>
        public Dictionary<StatusItemInfo, String> GetStatusItemInfoList(ref Dictionary<String, String> mapLoadins)
        {
            var siInfoDict = new Dictionary<StatusItemInfo, String>();

            // Dictionary.Add throws on a repeated key, so mapLoadins must not already hold a
            // loadin's display name, and two status infos must not be equal keys.
            foreach (Loadin loadin in CoreService.Loadins)
            {
                if (!CoreService.LoadinManager.IsCoreLoadin(loadin))
                {
                    mapLoadins.Add(loadin.ProductInfo.DisplayName, loadin.ProductInfo.ProductId.ToString());
                }
                foreach (StatusItemInfo siInfo in loadin.GetSortedStatusInfo())
                {
                    if ((siInfo.DisplayName.Length > 0) && (siInfo.Options & EStatusInfoOption.Selectable) == EStatusInfoOption.Selectable)
                    {
                        siInfoDict.Add(siInfo, (ObvilixCoreConstants.CoreLoadinProductId.Equals(loadin.ProductInfo.ProductId)) ? "" : loadin.ProductInfo.ObvilixLabsId);
                    }
                }
            }

            return siInfoDict;
        }

        /// <summary>
        /// Returns an empty string when the workstation has no item for siId or no loadin handles
        /// its product. Config-setting columns are rendered by the loadin; other columns use the
        /// value's ToString, or the column's NoValueDisplayString when the value is null or DBNull.
        /// </summary>
        public string GetColumnDisplayString(StatusItemId siId, StatusItemInfo columnInfo, WorkstationStatus workstationStatus)
        {
            string displayString = string.Empty;

            StatusItem statusInfo = workstationStatus[siId];
            if (statusInfo == null)
            {
                // We used to throw but we're now handling defensively since there are cases where
                // we aren't returning the proper status in the client
                new StatusItemId(ObvilixCoreConstants.CoreLoadinProductId, "MachineName");
                return displayString;
            }

            Loadin handlerLoadin = CoreService.LoadinManager.FindLoadin(siId.ProductId);


            if (handlerLoadin != null)
            {
                // If we don't have the status item info, then let's look it up
                if (columnInfo == null)
                {
                    // Without a passed column, the handling loadin's status info is searched for a
                    // matching id. If none matches, the item is treated as an ordinary value, and
                    // a null value gives an empty string.
                    foreach (StatusItemInfo info in handlerLoadin.StatusInfo)
                    {
                        if (info.StatusItemId.Equals(siId))
                        {
                            columnInfo = info;
                            break;
                        }
                    }

                    m_tracer.Assert(columnInfo != null);
                }

                // Only a known column with the ConfigSetting option bit set goes to the loadin for
                // rendering.
                if ((columnInfo != null) && ((columnInfo.Options & EStatusInfoOption.ConfigSetting) == EStatusInfoOption.ConfigSetting))
                {
                    try
                    {
                        // The Column is a config setting because the StatusInfo type is ConfigurableSetting
                        displayString = handlerLoadin.GetStatusItemDisplayString(columnInfo, workstationStatus);
                    }
                    catch (System.NullReferenceException nre)
                    {
                        m_tracer.Error("Got NullReferenceException calling handlerLoadin.GetStatusItemDisplayString()", nre);
                        displayString = string.Empty;
                    }
                }
                else
                {
                    // ordinary StstusItem, not a configSetting
                    if ((statusInfo.Value == null) || (statusInfo.Value is System.DBNull))
                    {
                        displayString = (columnInfo != null) ? columnInfo.NoValueDisplayString : string.Empty;
                    }
                    else
                    {
                        displayString = statusInfo.Value.ToString();
                    }
                }
            }

            return displayString;
        }



        public void RefreshWorkstationData()
        {
            CoreServiceConnectStatus status = new CoreServiceConnectStatus();

            CoreService.RefreshWorkstationData(status);
        }

        /// <summary>
        /// Does nothing without a client or for a named-pipe client. The label starts as
        /// RemoteHost, so "srv01:9000" becomes "srv01" unless the port is configured to show. The
        /// user name is then appended as "srv01(admin)".
        /// </summary>
        public void RefreshServerNodeName()
        {
            if ((CoreService != null) && !CoreService.EnableNamedPipeBinding)                    
            {
                string serverNodeDisplayName = string.Empty;
                if (ConsoleConfig.DisplayServerPortInConnectionLabel)
                {
                    serverNodeDisplayName = CoreService.RemoteHost;
                }
                else
                {
                    // CoreService.RemoteHost will return ServerName:ServerPort. For displayName, need to split this by ':'
                    serverNodeDisplayName = CoreService.RemoteHost.Split(':')[0];
                }

                // The user name part is added only when configured and not empty.
                if (ConsoleConfig.DisplayUserNameInConnectionLabel)
                {                    
                    string userName = CoreService.Credentials.UserName;
                    // When the membership proxy exists, the logged-in service user name replaces
                    // the credential user name.
                    if (CoreService.MembershipManagerProxy != null)
                        userName = CoreService.MembershipManagerProxy.GetLoggedInServiceUserName();

                    if (!String.IsNullOrEmpty(userName))
                    {
                        serverNodeDisplayName = String.Format("{0}({1})", serverNodeDisplayName, userName);
                    }
                }

                // A UICoreServiceClient stores the label before the reconnecting suffix is added.
                // SecurityNegotiationException handling later strips the user part from that
                // stored name.
                if (CoreService is Obvilix.Console.MMC.UICoreServiceClient)
                {
                    ((UICoreServiceClient)CoreService).ServerNodeName = serverNodeDisplayName;
                }

                // The reconnecting suffix goes only on DisplayName, e.g. "srv01(admin)
                // (Reconnecting)" if that is the resource text.
                if (IsReconnecting)
                {
                    serverNodeDisplayName = String.Format("{0} ({1})", serverNodeDisplayName, ConsoleResourceMgr.GetString("tag_csn_Reconnecting"));
                }

                DisplayName = serverNodeDisplayName;
            }
        }

        /// <summary>
        /// Selects the discovered-workstations node when the server has no managed workstations, so
        /// a new server opens on discovery.
        /// </summary>
        public void TryShowDiscoveryNode()
        {
            if (this.m_discoveredOrgScopeNode != null)
            {
                if (this.CoreService.WorkstationManager != null && !this.CoreService.WorkstationManager.GetAllManagedWorkstations().Any())
                {
                    this.m_discoveredOrgScopeNode.Select();
                }
            }
        }
        /// <summary>
        /// Builds the child tree: a workstations node holding the managed, discovered and
        /// user-group nodes, plus tasks and alerts at the top level. The network neighbourhood and
        /// LDAP nodes exist only when the database is configured; otherwise they stay null, which
        /// InitializeDiscoveredWorkstationsNodes checks.
        /// </summary>
        private void AddRootNodeChildren()
        {
            m_tracer.Assert(Initialized);

            if (Initialized)
            {
                // Every property page group becomes showable again on each connect.
                m_ShowableProperties = PropertyPageCategories.All;

                SetupHelp();

                m_workstationsOrgScopeNode = new ConsoleOrgScopeNode(ConsoleResourceMgr.GetString("tag_crn_WorkstationsOrgNodeName"), ConsoleNode.OrgNode, this, 21, 21);
                m_tasks = new TasksNode(this);
                m_managedWorkstations = new ManagedWorkstationsScopeNode(ConsoleNode.ManagedWorkstationsNode, this);
                m_discoveredOrgScopeNode = new ConsoleOrgScopeNodeWithDiscoveredDescendants(ConsoleResourceMgr.GetString("tag_crn_DiscoveredWorkstationsOrgNodeName"), ConsoleNode.DiscoveredOrgNode, this, 25, 25);
                m_userGroupsNode = new UserGroupNode(this);

                // Only with a configured database does the discovered node get its network
                // neighbourhood and LDAP children.
                if (CoreService.DatabaseManager.IsConfigured())
                {
                    m_netNeighbourhoodNode = new NetNeighbourhoodScopeNode(this, true);
                    m_discoveredOrgScopeNode.Children.Add(m_netNeighbourhoodNode);
                    m_ldapConnectionsScopeNode = new LdapConnectionsScopeNode(this);
                    m_discoveredOrgScopeNode.Children.Add(m_ldapConnectionsScopeNode);
                }

                m_workstationsOrgScopeNode.Children.Add(m_managedWorkstations);
                m_workstationsOrgScopeNode.Children.Add(m_discoveredOrgScopeNode);
                m_workstationsOrgScopeNode.Children.Add(m_userGroupsNode);

                m_alertsScopeNode = new AlertsScopeNode(this);
                // The alerts node gets InitNodeAfterMemberInit after construction and before it
                // joins the tree.
                m_alertsScopeNode.InitNodeAfterMemberInit();

                // Loadin customization runs once the managed workstations and tasks nodes exist,
                // before they are added as children.
                m_managedWorkstations.CustomizeForLoadins(CoreService.LoadinManager);
                m_tasks.CustomizeForLoadins(CoreService.LoadinManager);

                Children.Add(m_workstationsOrgScopeNode);
                Children.Add(m_tasks);
                Children.Add(m_alertsScopeNode);
            }
        }

        /// <summary>
        /// Network neighbours are rediscovered at startup only if configured; saved LDAP
        /// connections are restored whenever the LDAP node exists.
        /// </summary>
        private void InitializeDiscoveredWorkstationsNodes()
        {
            if (m_netNeighbourhoodNode != null && ConsoleConfig.AutoRediscoverNetworkNeighboursOnStartup)
            {
                m_netNeighbourhoodNode.RefreshNodeAndChildren(null);
            }

            if (m_ldapConnectionsScopeNode != null)
            {
                m_ldapConnectionsScopeNode.RestoreLdapConnections();
            }

            TryShowDiscoveryNode();
        }

        /// <summary>
        /// Posts itself to the UI thread when called from another thread, so all tree, view and
        /// action changes happen there. Children are cleared on every call, so each call rebuilds
        /// purely from Initialized: connected nodes get the full tree, the connected view and icon
        /// 34; others get icon 35.
        /// </summary>
        private void FinishInitialization()
        {
            if (SnapIn.InvokeRequired)
            {
                SnapIn.BeginInvoke(new System.Action(FinishInitialization));
            }
            else
            {
                // Clearing first means a reconnect never leaves two sets of child nodes.
                Children.Clear();

                RefreshServerNodeName();
                if (Initialized)
                {
                    m_tracer.Trace("CoreServerNode Finishing initialization");

                    AddRootNodeChildren();
                    InitializeDiscoveredWorkstationsNodes();

                    // These calls run after AddRootNodeChildren, so the newly built child nodes
                    // exist when they run.
                    CoreService.TaskProcessorHelper.SendFakeTaskEvents();
                    CoreService.GroupsManagerReal.SendFakeGroupEvents();

                    ImageIndex = 34;
                    SelectedImageIndex = ImageIndex;

                    SetupDefaultConnectedView();
                }
                else
                {
                    if (CoreService != null)
                    {
                        // Detaching here keeps a failed or disconnected client from calling
                        // HandleCoreServiceFault.
                        CoreService.Faulted -= m_ConnectionFaultedHandler;
                    }

                    m_tracer.Trace("CoreServerNode initialization failed, finishing anyway");

                    // The disconnected message is installed only when no view exists yet, so an
                    // error view set earlier keeps its description.
                    if (ViewDescriptions.Count == 0)
                    {
                        SetupDefaultDisconnectedView();
                    }

                    ImageIndex = 35;
                    SelectedImageIndex = ImageIndex;
                }

                // Properties, Rename and Delete are enabled in both states.
                EnabledStandardVerbs |= StandardVerbs.Properties | StandardVerbs.Rename | StandardVerbs.Delete;

                // Actions are rebuilt while holding the actions pane's SyncRoot.
                lock (this.ActionsPaneItems.SyncRoot)
                {
                    RefreshNodeActions();
                }
            }
        }

        /// <summary>
        /// Shows a connecting view that carries the status object, connects, and records the result
        /// in Initialized. The fault handler is attached even if the connect failed.
        /// </summary>
        private void Initialize(CoreServiceConnectStatus status)
        {
            SnapIn.SetThreadCulture();

            string title = string.Format(ConsoleResourceMgr.GetString("tag_coreServerConnect_title"), CoreService.RemoteHost);
            UpdateView(title, title, MessageViewIcon.Information, status);

            CoreService.Connect(status);
            // Initialized mirrors the client's connected state right after Connect.
            Initialized = CoreService.Connected;
            CoreService.Faulted += m_ConnectionFaultedHandler;

            if (CoreService.Connected)
            {
                CoreService.Closed += CoreService_Closed;
                // A connected named-pipe client returns here, so loadin merging and
                // FinishInitialization are skipped for it.
                if (CoreService.EnableNamedPipeBinding)
                {
                    // Need a bunch of tasks to be done below in WCF, not Named Pipe binding
                    return;
                }

                // Union the Loadins from Client LoadinManager and Server LoadinManager
                IList<Loadin> loadins = SnapIn.LoadinManager.UnionLoadinInfo(SnapIn, CoreService.LoadinManager);
                // Icons and the HTML page are refreshed only when the union yields at least one
                // loadin.
                if (loadins.Any())
                {
                    SnapIn.SetupSmallIconsForLoadins(loadins);
                    RootNode.RefreshHtmlIntoPage(false);
                }

                // Registry paths are set up for every connected non-named-pipe client, whether or
                // not the union had loadins.
                SnapIn.SetupMmcSnapinPathsInRegistry(CoreService.LoadinManager);

            }

            FinishInitialization();
        }

        /// <summary>
        /// Overload without an exception, so no stack trace is written.
        /// </summary>
        internal void HandleServerNodeInitializationFailed(string errorMessage)
        {
            HandleServerNodeInitializationFailed(errorMessage, null);
        }

        /// <summary>
        /// Marks the node faulted and not initialized and puts the message in the error view. A
        /// message box is added only while error dialogs are enabled, and an exception is traced
        /// with its message and stack.
        /// </summary>
        private void HandleServerNodeInitializationFailed(string errorMessage, Exception ex)
        {
            Faulted = true;
            Initialized = false;

            AddErrorView(errorMessage);

            if (ShowErrorDialogDuringInitialize)
            {
                string title = ConsoleResourceMgr.GetString("tag_coreServerNode_connectErrorTitle");
                CoreService.ShowMessageBox(errorMessage, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            if (ex != null)
            {
                m_tracer.Trace(string.Format("Console could not connect to core server. Error message: '{0}'. Exception message: {1}. Exception stacktrace: {2}",
                    errorMessage, ex.Message, ex.StackTrace));
            }
        }

        private void AddErrorView(string scopeNodeCreateFailureReason)
        {
            string title = ConsoleResourceMgr.GetString("tag_coreServerNode_connectErrorTitle");

            UpdateView(title, scopeNodeCreateFailureReason, MessageViewIcon.Error);
        }

        private bool IsReconnecting
        {
            get
            {
                return StopReconnectAction != null;
            }
        }

        private void ReconnectInThread()
        {
            // Refuses to start a second reconnect, or to reconnect a client that is still
            // connected.
            if (IsReconnecting || CoreService.Connected)
            {
                m_tracer.Trace(string.Format("Cannot reconnect at this time (isReconnecting: {0}, connected: {1})", IsReconnecting, CoreService.Connected));
                return;
            }

            // Shared with the stop callback: setting it ends Reconnect's current wait at once.
            ManualResetEvent pauseEvent = new ManualResetEvent(false);

            CoreServiceConnectStatus connectStatus = new CoreServiceConnectStatus();

            String title = ConsoleResourceMgr.GetString("tag_csn_StopReconnectActionName");
            String description = ConsoleResourceMgr.GetString("tag_csn_StopReconnectActionDescription");

            // The stop callback both cancels any connect in progress and wakes the wait, so
            // stopping takes effect between or during attempts.
            CallbackConsoleActionTag actionTag = new CallbackConsoleActionTag("StopReconnecting", EActionFlags.ConsoleAction, () =>
            {
                connectStatus.Cancel();
                pauseEvent.Set();
            });

            // From here on IsReconnecting is true, and RefreshServerNodeName adds the suffix.
            StopReconnectAction = new Action(title, description, -1, actionTag);

            // The dialog is posted from a pool thread through BeginInvoke, so the fault handler
            // that called this returns without waiting on the UI.
            ThreadPool.QueueUserWorkItem(state =>
            {
                SnapIn.BeginInvoke(new System.Action(() =>
                {
                    ShowReconnectDialog(connectStatus, pauseEvent);
                }));
            });
        }

        /// <summary>
        /// Runs on the UI thread. It adds the stop action, turns error dialogs off, shows the
        /// reconnecting label, and runs Reconnect as the progress form's long-running work. The
        /// finally block restores the dialog setting, clears StopReconnectAction, and refreshes the
        /// label and actions, which removes every trace of reconnecting.
        /// </summary>
        private void ShowReconnectDialog(CoreServiceConnectStatus connectStatus, ManualResetEvent ev)
        {
            bool oldShowErrorDialogDuringInitialize = ShowErrorDialogDuringInitialize;

            try
            {
                m_tracer.Trace("Showing reconnecting dialog");

                // Makes the stop action available in the actions pane while the dialog is open.
                ActionsPaneItems.SafeAdd(StopReconnectAction);
                ShowErrorDialogDuringInitialize = false;
                RefreshServerNodeName();
                string title = string.Format(ConsoleResourceMgr.GetString("tag_coreServerConnect_title"), CoreService.RemoteHost);
                string message = string.Format(ConsoleResourceMgr.GetString("tag_coreServer_lostConnection_Reconnecting"),
                                                        CoreService.RemoteHost);
                int completionMilliseconds = 1000;
                using (ProgressForm progressDlg = new ProgressForm(title, message, completionMilliseconds, true))
                {
                    progressDlg.ShowInTaskbar = false;
                    // Reconnect runs as the progress form's long-running work.
                    progressDlg.LongThread = (sender, args) =>
                    {
                        Reconnect(connectStatus, ev);
                    };
                    // Cancel on the form goes through OnAction, which runs the callback tag and so
                    // cancels and wakes Reconnect.
                    progressDlg.OnCancel += (sender, args) =>
                    {
                        OnAction(StopReconnectAction, null);
                    };

                    // The form closes itself when the long-running work completes.
                    progressDlg.Completed = (sender, args) =>
                    {
                        progressDlg.Close();
                    };

                    SnapIn.ShowDialog(progressDlg);
                }
            }
            catch (Exception ex)
            {
                m_tracer.Trace("Exception in CoreServerNode::ReconnectThreadProc", ex);
            }
            finally
            {
                m_tracer.Trace("Finished reconnecting, cleaning up state");

                ShowErrorDialogDuringInitialize = oldShowErrorDialogDuringInitialize;
                StopReconnectAction = null;
                RefreshServerNodeName();
                RefreshNodeActions();
            }
        }


        // this is executed on a different thread from the main ui
        // don't do too much synchronously with the main ui
        private void Reconnect(CoreServiceConnectStatus connectStatus, ManualResetEvent ev)
        {
            // Each attempt first waits DelayBetweenAutoReconnectMS on the event, so a stop request
            // ends the loop before the next try. Example with 3 attempts and 5000 ms: tries start
            // after about 5, 10 and 15 seconds plus connect time.
            int maxReconnectAttempts = ConsoleConfig.MaxAutoReconnectAttempts;
            int milliSecondsToSearch = ConsoleConfig.DelayBetweenAutoReconnectMS;

            for (int attempt = 0; attempt < maxReconnectAttempts; attempt++)
            {
                if (ev.WaitOne(milliSecondsToSearch))
                {
                    break;
                }

                ConnectResultCodes connected = ConnectResultCodes.UnspecifiedError;
                m_tracer.Trace(string.Format("Attempting reconnect {0}", attempt));

                // TryAutoConnect connects a fresh client; on success it becomes CoreService.
                connected = TryAutoConnect(this, connectStatus);
                if (connected == ConnectResultCodes.Success)
                {
                    m_tracer.Trace(string.Format("Reconnect succeeded at attempt {0}", attempt));
                    // Saves the server list on success.
                    RootNode.SaveCoreServerNodes();
                    return;
                }
                // A security negotiation error would repeat on every attempt, so the loop stops.
                if (connected == ConnectResultCodes.SecurityNegotiationError)
                {
                    break;
                }

                // Cancel through the status or the result shows the disconnected view and ends the
                // attempts.
                if (connectStatus.Cancelled || (ConnectResultCodes.Cancelled == connected))
                {
                    SetupDefaultDisconnectedView();
                    return;
                }
            }
        }

        /// <summary>
        /// Builds a new UICoreServiceClient for the same host with the old user name and password
        /// and tests the connection first. Only after a passing test does it connect through
        /// SilentConnect with calledByUser false; a successful connect replaces CoreService with
        /// the new client.
        /// </summary>
        private ConnectResultCodes TryAutoConnect(CoreServerNode serverNode, CoreServiceConnectStatus status)
        {
            String userName = serverNode.CoreService.Credentials.UserName;
            String password = serverNode.CoreService.Credentials.Password;
            CoreServiceClient client = new UICoreServiceClient(this.SnapIn, serverNode.CoreService.RemoteHost);

            ConnectResultCodes result = ConnectResultCodes.UnspecifiedError;

            String temp = string.Empty;
            // A failed test is only traced and returns UnspecifiedError, so Reconnect keeps
            // trying.
            if (!client.TestConnection(out temp, true))
            {
                m_tracer.Trace("Client.TestConnection() Failed.... Reason: " + temp);
            }
            else
            {
                String certificateThumbprint = client.ServerStatus.CertificateName;
                client.SetCredentials(userName, password, certificateThumbprint);
                result = SilentConnect(client, status, false);
            }
            return result;
        } //TryAutoConnect

        // Don't synchronously update the ui
        private void HandleCoreServiceFault(ConnectionEventArgs error)
         {
             // Holds m_Sync and returns when the node is no longer initialized, so only the first
             // fault acts. Disconnect must come before ReconnectInThread, which refuses while
             // CoreService.Connected is true.
             lock (m_Sync)
             {
                if (false == Initialized)
                {
                    return;
                }

                this.Disconnect();
                this.ReconnectInThread();

                // Set after Disconnect, which clears Faulted.
                Faulted = true;

                string errMessage = string.Format(ConsoleResourceMgr.GetString("tag_coreServerNode_connectErrorLost"), DisplayName);

                // The lost-connection message names the node by its current DisplayName.
                AddErrorView(errMessage);

                m_tracer.Error(errMessage, error.Exception);
            }
        }

        /// <summary>
        /// Disconnects a live connection, then removes the node from the root's list.
        /// </summary>
        protected override void OnDelete(SyncStatus status)
        {
            base.OnDelete(status);

            if (Initialized)
            {
                Disconnect();
            }
            RootNode.RemoveCoreServerNode(this);
        }

        /// <summary>
        /// Left empty; RefreshNodeActions clears through the base call.
        /// </summary>
        protected override void ClearNodeActions()
        {
            // this is always handled in RefreshNodeActions();
        }

        // do not change the "button" text, since is this is used to identify the right thing to do.
        protected override void RefreshNodeActions()
        {
            // A connected node always gets Disconnect and Change Password. It also gets Manage
            // Users, Create Agent, Export Certificate and Import Certificate when the user holds
            // the matching privilege. A disconnected node gets Connect, disabled with Stop
            // Reconnect beside it while reconnecting.
            base.ClearNodeActions();
            if (Initialized)
            {
                m_tracer.Trace("Server is connected, adding standard actions");
                ActionsPaneItems.SafeAdd(new Action(ConsoleResourceMgr.GetString("tag_csn_DisconnectActionName"),
                                            ConsoleResourceMgr.GetString("tag_csn_DisconnectActionDescription"), -1,
                                            new CoreConsoleActionTag("Disconnect", EActionFlags.ConsoleAction)));

                // For named-pipe connections the Properties verb bit is cleared.
                if (CoreService.EnableNamedPipeBinding)
                {
                    EnabledStandardVerbs &= ~(StandardVerbs.Properties);
                }

                if (CoreService.DoesCurrentUserHaveCorePrivilege("canManageUsers"))
                {
                    ActionsPaneItems.SafeAdd(new Action(ConsoleResourceMgr.GetString("tag_csn_ManageUsersActionName"),
                                                ConsoleResourceMgr.GetString("tag_csn_ManageUsersActionDescription"), -1,
                                                new CoreConsoleActionTag("Membership", EActionFlags.ConsoleAction)));
                }
                ActionsPaneItems.SafeAdd(new Action(ConsoleResourceMgr.GetString("tag_csn_ChangePasswordActionName"),
                                            ConsoleResourceMgr.GetString("tag_csn_ChangePasswordActionDescription"), -1,
                                            new CoreConsoleActionTag("ChangePassword", EActionFlags.ConsoleAction)));
                if (CoreService.DoesCurrentUserHaveCorePrivilege("configAgent"))
                {
                    ActionsPaneItems.SafeAdd(new Action(ConsoleResourceMgr.GetString("tag_csn_CreateAgentActionName"),
                                            ConsoleResourceMgr.GetString("tag_csn_CreateAgentActionDescription"), -1,
                                            new CoreConsoleActionTag("CreateAgentInstaller", EActionFlags.ConsoleAction)));
                }

                if (CoreService.DoesCurrentUserHaveCorePrivilege("canExportCertificate"))
                {
                    ActionsPaneItems.SafeAdd(new Action(ConsoleResourceMgr.GetString("tag_csn_ExportCertificateActionName"),
                                            ConsoleResourceMgr.GetString("tag_csn_ExportCertificateActionDescription"), -1,
                                            new CoreConsoleActionTag("ExportCertificate", EActionFlags.ConsoleAction)));
                }
                // Created before the privilege check so that it can be disabled below.
                var importCertificateAction = new Action(ConsoleResourceMgr.GetString("tag_csn_ImportCertificateActionName"),
                                            ConsoleResourceMgr.GetString("tag_csn_ImportCertificateActionDescription"), -1,
                                            new CoreConsoleActionTag("ImportCertificate", EActionFlags.ConsoleAction));

                if (CoreService.DoesCurrentUserHaveCorePrivilege("canImportCertificate"))
                {
                    ActionsPaneItems.SafeAdd(importCertificateAction);
                }
                // Import stays greyed out unless IsLocalFCS matches this machine to the server's
                // host name.
                if (!IsLocalFCS())
                {
                    importCertificateAction.Enabled = false;
                }
            }
            else
            {
                m_tracer.Trace("Adding connect actions");

                Action connectAction = new Action(ConsoleResourceMgr.GetString("tag_csn_ConnectActionName"),
                    ConsoleResourceMgr.GetString("tag_csn_ConnectActionDescription"), -1,
                    new CoreConsoleActionTag("Connect", EActionFlags.ConsoleAction));

                ActionsPaneItems.SafeAdd(connectAction);

                // Connect is disabled while a reconnect runs, so the two cannot overlap.
                if (IsReconnecting)
                {
                    m_tracer.Trace("Still reconnecting, add stop connect action and disable connect");
                    ActionsPaneItems.SafeAdd(StopReconnectAction);
                    (connectAction).Enabled = false;
                }
            }

            base.RefreshNodeActions();
        }

        /// <summary>
        /// Compares the server's configured host name, cut at its first dot, with this machine's
        /// name, ignoring case. For example, "SRV01.corp.local" becomes "SRV01" and matches a
        /// machine named "srv01". An empty host name gives false.
        /// </summary>
        private bool IsLocalFCS()
        {
            string localMachineName = Environment.MachineName;
            string localMachineHostName = string.Empty;
            bool isLocalFCS = false;
            string serverName = CoreService.Configuration.Core.HostName;

            if (!string.IsNullOrEmpty(serverName))
            {
                if (serverName.Contains("."))
                {
                    serverName = serverName.Substring(0, serverName.IndexOf("."));
                }

                isLocalFCS = (localMachineName.Equals(serverName, StringComparison.InvariantCultureIgnoreCase));

                // Only when the first match fails and the short name is longer than 15 characters
                // is the DNS host name of this machine compared, cut the same way.
                if (!isLocalFCS && (serverName.Length > 15))
                {
                    try
                    {
                        // DNS errors are logged and leave the result false.
                        localMachineHostName = Dns.GetHostEntry(Dns.GetHostName()).HostName;

                        if (!string.IsNullOrEmpty(localMachineHostName))
                        {
                            if (localMachineHostName.Contains("."))
                            {
                                localMachineHostName = localMachineHostName.Substring(0, localMachineHostName.IndexOf("."));
                            }

                            isLocalFCS = (localMachineHostName.Equals(serverName, StringComparison.InvariantCultureIgnoreCase));
                        }
                    }
                    catch (Exception hostException)
                    {
                        m_tracer.Error("Got exception in CoreServerNode.IsLocalFCS", hostException);
                    }
                }
            }

            m_tracer.Trace(string.Format("***### In CoreServerNode.IsLocalFCS, localMachineName: {0}, localMachineHostName: {1}, serverName: {2}, result: {3}",
                localMachineName, localMachineHostName, serverName, isLocalFCS));

            return isLocalFCS;
        }

        /// <summary>
        /// Callback tags run their delegate directly; this is how Stop Reconnect and the progress
        /// form's cancel reach the cancel logic.
        /// </summary>
        protected override void OnAction(Action action, AsyncStatus status)
        {
            CallbackConsoleActionTag callbackActionTag = action.Tag as CallbackConsoleActionTag;
            if (callbackActionTag != null)
            {
                callbackActionTag.Execute();
                return;
            }

            // Every other tag is cast, so a tag that is not a CoreConsoleActionTag throws
            // InvalidCastException.
            CoreConsoleActionTag actionTag = (CoreConsoleActionTag)action.Tag;
            if (actionTag.IsConsoleAction)
            {
                switch (actionTag.String)
                {
                    case "Connect":
                        try
                        {
                            // The server list is saved only after a successful connect. Exceptions
                            // are logged and reported with a generic error box.
                            if (Connect())
                            {
                                RootNode.SaveCoreServerNodes();
                            }
                        }
                        catch (Exception ex2)
                        {
                            m_tracer.Error("Got exception in CoreServerNode.OnAction(), Connect:", ex2);
                            SnapIn.ShowMessageBox(ConsoleResourceMgr.GetString("tag_coreServerNode_connectErrorTitle"),
                                                  ConsoleResourceMgr.GetString("tag_coreServerNode_connectErrorTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        break;

                    case "Disconnect":
                        Disconnect();
                        // The disconnected view is set explicitly because FinishInitialization
                        // keeps any view that already exists.
                        SetupDefaultDisconnectedView();
                        RootNode.SaveCoreServerNodes();
                        break;

                    case "Membership":
                        ManagedUsersAndRoles();
                        break;

                    case "ChangePassword":
                        ChangePassword();
                        break;

                    case "CreateAgentInstaller":
                        CreateAgentInstaller();
                        break;

                    case "ExportCertificate":
                        ExportServerCertificate();
                        break;

                    case "ImportCertificate":
                        ImportCertificate();
                        break;

                    default:
                        // An unrecognised console action string throws.
                        throw new NotImplementedException();
                }
            }
            else
            {
                base.OnAction(action, status);
            }
        }

        /// <summary>
        /// Credentials are reset only after an OK dialog that reports success; they keep the same
        /// user name and password and use the imported certificate name.
        /// </summary>
        private void ImportCertificate()
        {
            var importCertificateDialog = new ImportCertificateDialog(this.CoreService, this.SnapIn);
            if(this.SnapIn.ShowDialog(importCertificateDialog) == DialogResult.OK && importCertificateDialog.CertificateImportSuccessfully)
                this.CoreService.SetCredentials(this.CoreService.Credentials.UserName, this.CoreService.Credentials.Password, 
                                                importCertificateDialog.CertificateName);            
        }

        private void ExportServerCertificate()
        {
            ExportCertificateDialog exportCertificateDialog = new ExportCertificateDialog(CoreService, this.SnapIn);
            SnapIn.ShowDialog(exportCertificateDialog);
        }

        /// <summary>
        /// Disables the direct child controls of the page's Control.
        /// </summary>
        private void DisableAllPropertyPageControls(CoreServerPropertyPage propertyPage)
        {            
            foreach(Control control in propertyPage.Control.Controls)
            {
                control.Enabled = false;
            }
        }

        /// <summary>
        /// Pages with no privilege lists are always added. Otherwise an edit privilege adds the
        /// page as it is, a view privilege adds it with its controls disabled, and a user with
        /// neither gets no page.
        /// </summary>
        private void AddPropertyPageInCollection(PropertyPageCollection propertyPageCollection, CoreServerPropertyPage propertyPage)
        {
            if (propertyPage.RequiredEditPrivileges == null && propertyPage.RequiredViewPrivileges == null)
            {
                propertyPageCollection.Add(propertyPage);
                return;
            }

            String userName = CoreService.MembershipManagerProxy.GetLoggedInServiceUserName();

            if (propertyPage.RequiredEditPrivileges != null &&  
                CoreService.DoesUserHavePrivilege(userName, propertyPage.RequiredEditPrivileges) == true)
            {
                propertyPageCollection.Add(propertyPage);
            }
            else if(propertyPage.RequiredViewPrivileges != null && 
                CoreService.DoesUserHavePrivilege(userName, propertyPage.RequiredViewPrivileges) == true)
            {
                DisableAllPropertyPageControls(propertyPage);
                propertyPageCollection.Add(propertyPage);
            }
        }

        /// <summary>
        /// Adds nothing until the node is connected and a core configuration is available; each
        /// page group is gated by one bit in m_ShowableProperties.
        /// </summary>
        protected override void OnAddPropertyPages(PropertyPageCollection propertyPageCollection)
        {
            if (!Initialized) return;

            CoreConfiguration config = CoreService.Configuration.Core;
            if (null == config) return;

            if ((m_ShowableProperties & PropertyPageCategories.Server) != PropertyPageCategories.None)
            {
                // SingleOrDefault throws if two privileges share the name and yields null if none
                // does. In the null case the list holds one null entry, so it is not null and
                // still takes the privilege path in AddPropertyPageInCollection.
                List<Privilege> canViewPropertiesServer = new List<Privilege>() { CoreService.LoadinManager.CoreLoadin.ProductPrivileges.SingleOrDefault((Privilege item) => item.Name == "canViewPropertiesServer") };
                List<Privilege> canEditPropertiesServer = new List<Privilege>() { CoreService.LoadinManager.CoreLoadin.ProductPrivileges.SingleOrDefault((Privilege item) => item.Name == "canEditPropertiesServer") };

                ServerProperties sp = new ServerProperties(this, config, canViewPropertiesServer, canEditPropertiesServer);
                AddPropertyPageInCollection(propertyPageCollection, sp);
            }

            if ((m_ShowableProperties & PropertyPageCategories.Database) != PropertyPageCategories.None)
            {
                List<Privilege> canViewPropertiesDatabase = new List<Privilege>() { CoreService.LoadinManager.CoreLoadin.ProductPrivileges.SingleOrDefault((Privilege item) => item.Name == "canViewPropertiesDatabase") };
                List<Privilege> canEditPropertiesDatabase = new List<Privilege>() { CoreService.LoadinManager.CoreLoadin.ProductPrivileges.SingleOrDefault((Privilege item) => item.Name == "canEditPropertiesDatabase") };
                
                DatabaseProperties dp = new DatabaseProperties(this, config, false, canViewPropertiesDatabase, canEditPropertiesDatabase);
                AddPropertyPageInCollection(propertyPageCollection, dp);
            }

            // The Wol page also needs config.OSVersion.Major above 5, so major version 6 and
            // later.
            if (((m_ShowableProperties & PropertyPageCategories.Wol) != PropertyPageCategories.None)
                &&
                (config.OSVersion.Major > 5)
                )
            {                
                List<Privilege> canViewPropertiesWol = new List<Privilege>() { CoreService.LoadinManager.CoreLoadin.ProductPrivileges.SingleOrDefault((Privilege item) => item.Name == "canViewPropertiesWol") };
                List<Privilege> canEditPropertiesWol = new List<Privilege>() { CoreService.LoadinManager.CoreLoadin.ProductPrivileges.SingleOrDefault((Privilege item) => item.Name == "canEditPropertiesWol") };
                
                WOLWebServiceProperties wws = new WOLWebServiceProperties(this, config, canViewPropertiesWol, canEditPropertiesWol);
                AddPropertyPageInCollection(propertyPageCollection, wws);
            }


            if ((m_ShowableProperties & PropertyPageCategories.Loadins) != PropertyPageCategories.None)
            {
                m_tracer.Trace("Processing Loadins+++++++++++++++++++++++++++++++++++++++++");
                // Loadin pages go through the same privilege filter as the built-in pages.
                foreach (var loadin in CoreService.Loadins)
                {
                    m_tracer.Trace("Processing Loadin '" + loadin.ProductInfo.DisplayName + "'");
                    foreach (var propertyPage in loadin.ServerPropertyPages)
                    {
                        AddPropertyPageInCollection(propertyPageCollection, propertyPage);
                    }
                }
            }

            if ((m_ShowableProperties & PropertyPageCategories.About) != PropertyPageCategories.None)
            {
                // The About page is added without the privilege filter.
                propertyPageCollection.Add(new AboutProperties(this, CoreService.LoadinManager, ConsoleResourceMgr.GetString("tag_sc_CoreServerProductName"), config.ServerVersion));
            }
        }


        /// <summary>
        /// Requires an active account and the configAgent privilege, found by name, before showing
        /// the agent configuration dialog prefilled from the server's core configuration. Only OK
        /// with valid settings leads to the save dialog. The result is true only when the installer
        /// was written.
        /// </summary>
        private bool CreateAgentInstaller()
        {
            var loggedInUsername = m_CoreService.MembershipManagerProxy.GetLoggedInServiceUserName();
            // The account must be both active and privileged; either check failing gives the
            // permission-denied box.
            var isActive = m_CoreService.MembershipManagerProxy.IsActive(loggedInUsername);
            var hasPrivilege = false;

            // If no privilege has that name, hasPrivilege stays false and access is refused.
            var configAgentPrivilege = CoreService.LoadinManager.CoreLoadin.ProductPrivileges.SingleOrDefault(i => i.Name == "configAgent");
            if (configAgentPrivilege != null)
            {
                hasPrivilege = CoreService.DoesUserHavePrivilege(loggedInUsername, new Privilege[] { configAgentPrivilege });                
            }

            if (!hasPrivilege || !isActive)
            {
                SnapIn.ShowMessageBox(ConsoleResourceMgr.GetString("tag_csn_PermissionDenied"),
                        ConsoleResourceMgr.GetString("tag_ErrorMsgBoxTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            AgentConfig agentConfig = null;
            bool continueAgentCreation = false;

            SimpleCoreAgentConfigDlg configAgent = new SimpleCoreAgentConfigDlg(ConsoleResourceMgr.GetString("tag_csn_CreateAgentActionName"),
                                                                                            false);
            var config = CoreService.Configuration.Core;
            configAgent.SetDialog(config.WorkstationPort, config.IpAddresses, config.HostName, config.EventReceiverPort,
                                  (config.AddressingMode == EAddressMode.IP), 30,
                                  60, false); // No Crypto
            DialogResult result = SnapIn.ShowDialog(configAgent);
            
            switch (result)
            {
                case (DialogResult.OK):
                    agentConfig = configAgent.GetDialogSettings();
                    if (agentConfig != null)
                    {
                        continueAgentCreation = true;
                    }
                    else
                    {
                        m_tracer.Warning(
                            "CoreServerNode.CreateAgentInstaller(): Invalid agent configuration settings. Aborting agent creation. ");
                        continueAgentCreation = false;
                    }
                    break;
                case (DialogResult.Cancel):
                default:
                    continueAgentCreation = false;
                    break;

            }

            if (continueAgentCreation)
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog();

                saveFileDialog.AddExtension = true;

                saveFileDialog.Filter = "*.msi|*.msi|*.*|*.*";
                saveFileDialog.FilterIndex = 0;
                saveFileDialog.OverwritePrompt = true;

                saveFileDialog.CheckFileExists = false;
                saveFileDialog.CheckPathExists = false;
                saveFileDialog.CreatePrompt = false;
                saveFileDialog.DefaultExt = ".msi";
                saveFileDialog.FileName = "Obvilix Core Agent.msi";
                saveFileDialog.ValidateNames = true;

                // The FileOk handler can reject the chosen path before the dialog closes.
                saveFileDialog.FileOk += new System.ComponentModel.CancelEventHandler(saveFileDialog_FileOk);
                saveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                // InitialDirectory ends up as the documents folder with the default file name
                // appended.
                saveFileDialog.InitialDirectory = saveFileDialog.InitialDirectory + "\\" + saveFileDialog.FileName;

                DialogResult fileDialogResult = SnapIn.ShowCommonDialog(saveFileDialog);

                switch (fileDialogResult)
                {
                    case DialogResult.OK:
                        // The stream is opened and disposed here, so the helper only writes to it.
                        using (Stream fileStream = saveFileDialog.OpenFile())
                        {
                            continueAgentCreation = CreateAgentInstaller_Helper(agentConfig, fileStream);
                        }
                        break;
                    case DialogResult.Cancel:
                    default:
                        continueAgentCreation = false;
                        break;
                }
            }

            return continueAgentCreation;
        }

        /// <summary>
        /// Keeps the save dialog open, after a warning naming the file, when the chosen file's
        /// folder does not exist.
        /// </summary>
        private void saveFileDialog_FileOk(object sender, System.ComponentModel.CancelEventArgs e)
        {
            SaveFileDialog dialog = sender as SaveFileDialog;
            if (dialog == null) return;

            if (!Directory.Exists(Path.GetDirectoryName(dialog.FileName)))
            {
                // Lays out the file name and the two messages on separate lines, in that order.
                string temp = String.Format("{1}{0}{2}{0}{3}", Environment.NewLine, dialog.FileName,
                    ConsoleResourceMgr.GetString("tag_csn_PathNotExist"),
                    ConsoleResourceMgr.GetString("tag_csn_CheckPathAndTryAgain"));

                SnapIn.ShowMessageBox(temp, ConsoleResourceMgr.GetString("tag_csn_SaveAs"), MessageBoxButtons.OK,
                                           MessageBoxIcon.Warning);
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Asks the server to build an installer for agentConfig, copies the download into the
        /// caller's stream, then asks the server to remove the temporary file. Returns false when
        /// either server call yields null.
        /// </summary>
        private bool CreateAgentInstaller_Helper(AgentConfig agentConfig, Stream streamToWriteTo)
        {
            if (null == agentConfig)
            {
                throw new ArgumentNullException(
                    "In CoreServerNode.CreateAgentInstaller_Helper(): 'agentConfig' parameter cannot be null");
            }
            if (null == streamToWriteTo)
            {
                throw new ArgumentNullException(
                    "In CoreServerNode.CreateAgentInstaller_Helper(): 'streamToWriteTo' parameter cannot be null");
            }

            // The server creates the installer and returns an id that both the download and the
            // removal use.
            FileId tempFile = CoreService.Configuration.CreateWorkstationInstaller(agentConfig);

            if (null == tempFile)
            {
                m_tracer.Error(
                    "In CoreServerNode.CreateAgentInstaller_Helper(): FileId is null -- Workstation Installer cannot be created and/or accessed.");
                return false;
            }

            using (Stream remoteFileStream = CoreService.Configuration.DownloadWorkstationInstaller(tempFile))
            {
                if (null == remoteFileStream)
                {
                    m_tracer.Error("In CoreServerNode.CreateAgentInstaller_Helper(): Remote file copying stream is null. ");
                    return false;
                }

                // ReadByte returns -1 at end of stream, which ends the byte-by-byte copy.
                int data = remoteFileStream.ReadByte();
                while (data >= 0)
                {
                    streamToWriteTo.WriteByte((byte)data);
                    data = remoteFileStream.ReadByte();
                }
            }

            // we've got the agent installer, let's get rid of the temp file on the server
            if (tempFile != null)
            {
                CoreService.Configuration.RemoveWorkstationInstaller(tempFile);
            }

            return true;
        }

        /// <summary>
        /// The message includes the Connect action's name so the text can refer to it.
        /// </summary>
        private void SetupDefaultDisconnectedView()
        {
            string title = ConsoleResourceMgr.GetString("tag_coreServerNode_disconnectedViewTitle");
            string message = string.Format(ConsoleResourceMgr.GetString("tag_coreServerNode_disconnectedViewMessage"), 
                ConsoleResourceMgr.GetString("tag_csn_ConnectActionName"));
            UpdateView(title, message, MessageViewIcon.Information);
        }

        private void SetupDefaultConnectedView()
        {
            string title = string.Format(ConsoleResourceMgr.GetString("tag_coreServerNode_connectedViewTitle"), CoreService.RemoteHost);
            string message = string.Format(ConsoleResourceMgr.GetString("tag_coreServerNode_ConnectedToMessage"), CoreService.RemoteHost);
            UpdateView(title, message, MessageViewIcon.None);
        }

        /// <summary>
        /// Replaces LastViewRefreshArgs first, every time. The first call on a node adds a single
        /// CoreServerNodeView description with a fixed not-initialized title and message; the given
        /// text reaches the view only through RefreshView subscribers.
        /// </summary>
        private void UpdateView(string title, string message, MessageViewIcon icon, CoreServiceConnectStatus status)
        {
            LastViewRefreshArgs = new CoreServerRefreshEventArgs(title, message, icon, status);

            lock (ViewDescriptions)
            {
                if (ViewDescriptions.Count == 0)
                {
                    // default (first) message for the right-hand pane
                    title = ConsoleResourceMgr.GetString("tag_coreServerNode_notInitializedViewTitle");
                    message = ConsoleResourceMgr.GetString("tag_coreServerNode_notInitializedViewMessage");
                    MessageViewDescription firstVD = new MessageViewDescription(title, message, MessageViewIcon.Information);
                    firstVD.ViewType = typeof(CoreServerNodeView);
                    firstVD.DisplayName = title;
                    // Appending the node Id keeps each server node's view name distinct.
                    firstVD.LanguageIndependentName = title + Id.ToString();
                    ViewDescriptions.Add(firstVD);
                    ViewDescriptions.DefaultIndex = 0;
                }
            }

            // The event is raised only when there are subscribers.
            if (RefreshView != null)
            {
                RefreshView(this, LastViewRefreshArgs);
            }
        }
        private void UpdateView(string title, string message, MessageViewIcon icon)
        {
            UpdateView(title, message, icon, null);
        }

        /// <summary>
        /// A closed client moves the node to the disconnected state through Disconnect, which also
        /// unsubscribes this handler.
        /// </summary>
        private void CoreService_Closed(object sender, ConnectionEventArgs args)
        {
            Disconnect();
        }

        /// <summary>
        /// These child nodes are created by AddRootNodeChildren on each successful connect and stay
        /// null before the first one; the network neighbourhood and LDAP nodes also stay null
        /// without a configured database.
        /// </summary>
        private ConsoleOrgScopeNode m_workstationsOrgScopeNode;
        private ConsoleOrgScopeNodeWithDiscoveredDescendants m_discoveredOrgScopeNode;
        private NetNeighbourhoodScopeNode m_netNeighbourhoodNode;
        private LdapConnectionsScopeNode m_ldapConnectionsScopeNode;
        private UserGroupNode m_userGroupsNode;
        private ManagedWorkstationsScopeNode m_managedWorkstations;
        private TasksNode m_tasks;
        private AlertsScopeNode m_alertsScopeNode;
        private CoreServiceClient m_CoreService;
        private ConsoleRootNode m_RootNode;
        /// <summary>
        /// Created once in the constructor, so the same delegate instance can be added to and
        /// removed from CoreService.Faulted.
        /// </summary>
        private ConnectionChangedDelegate m_ConnectionFaultedHandler;
    }
}
