using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Security;
using System.Threading;
using System.Windows.Forms;
using Obvilix.Common.Loadins;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.DataStore;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.SDK.Groups;
using Obvilix.Console.SDK.LdapGroups;
using Obvilix.Console.SDK.WorkstationDiscovery;
using Obvilix.Server.TaskProcessor;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// The console's connection to one Core Server at net.tcp://host:port/&lt;service&gt;.svc:
    /// the status of the server, the user's credentials (carried by every call), and one client
    /// per service of the server, made anew at each Connect. It is the owner console of the
    /// load-ins it holds for the server. A failed call or keep-alive ends the connection with
    /// Faulted; Disconnect ends it with Closed.
    /// </summary>
    public abstract class CoreServiceClient : WcfObjectFactory, ICoreConsole
    {
        #region Constants

        private const string StatusObjectName = "CoreStatus.svc";

        /// <summary>
        /// How often a connected client asks for the server's status, so that a stopped server
        /// is noticed while the console makes no calls.
        /// </summary>
        private const int KeepAlivePeriodMs = 5000;

        #endregion

        #region Fields

        private readonly object m_lock = new object();
        private readonly Tracing m_tracer = new Tracing("CoreConsole", "CoreServiceClient");
        private readonly StatusClient m_statusClient;
        private readonly List<Action> m_channelClosers = new List<Action>();
        private volatile bool m_connected;
        private CoreStatus m_serverStatus;
        private System.Threading.Timer m_keepAliveTimer;

        private LoadinManagerClient m_loadinManagerClient;
        private LoadinManager m_loadinManager;
        private ConsoleTaskProcessorHelper m_taskProcessorHelper;
        private CoreConfigurationClient m_configuration;
        private DatabaseManagerProxyClient m_databaseManager;
        private UpdateManagerClient m_updateManager;
        private WorkstationManager m_workstationManager;
        private GroupsManager m_groupsManager;
        private AlertsManagerClient m_alertsManager;
        private NetNeighbourhoodProxy m_netNeighbourhoodProxy;
        private LdapGroupsProxy m_ldapGroupsProxy;
        private MembershipManagerProxy m_membershipManagerProxy;
        private RoleManagerProxy m_roleManagerProxy;
        private FileManagerClient m_fileManager;

        #endregion

        #region Construction

        protected CoreServiceClient(ConsoleSnapin snapin, string host, int port)
            : base(host, port)
        {
            SnapIn = snapin;
            Credentials = new CoreServiceCredentials(null, null, null);
            m_statusClient = new StatusClient(this, m_tracer);
        }

        #endregion

        #region Events

        /// <summary>The connection broke: a call or the keep-alive failed.</summary>
        public event ConnectionChangedDelegate Faulted;

        /// <summary>The connection was ended by Disconnect.</summary>
        public event ConnectionChangedDelegate Closed;

        #endregion

        #region Connection

        protected ConsoleSnapin SnapIn { get; private set; }

        /// <summary>"host:port" of the server.</summary>
        public string RemoteHost
        {
            get { return Host + ":" + Port; }
        }

        /// <summary>
        /// A connection to the local server for its setup: it connects without credentials, also
        /// to a server that is not configured yet.
        /// </summary>
        public bool EnableNamedPipeBinding { get; protected set; }

        public CoreServiceCredentials Credentials { get; private set; }

        public bool Connected
        {
            get { return m_connected; }
        }

        /// <summary>
        /// The status the server gave last (TestConnection, Connect, keep-alive); empty before
        /// the server answered.
        /// </summary>
        public CoreStatus ServerStatus
        {
            get { return m_serverStatus ?? new CoreStatus(); }
        }

        /// <summary>
        /// Asks the server for its status without logging in. A failure is logged as an error
        /// unless silent; its message is returned.
        /// </summary>
        public bool TestConnection(out string message, bool silent)
        {
            message = String.Empty;
            try
            {
                m_serverStatus = m_statusClient.Call(contract => contract.GetServerStatus());
                return true;
            }
            catch (EndpointNotFoundException)
            {
                message = String.Format(ConsoleResourceMgr.GetString("tag_coreServerNode_connectErrorCannotFindServer"), RemoteHost);
            }
            catch (Exception e)
            {
                message = e.Message;
            }
            if (silent)
            {
                m_tracer.Trace("Cannot reach " + RemoteHost + ": " + message);
            }
            else
            {
                m_tracer.Error("Cannot reach " + RemoteHost + ": " + message);
            }
            return false;
        }

        /// <summary>
        /// The user every later call carries; the certificate is the one the server answers with.
        /// </summary>
        public void SetCredentials(string userName, string password, string certificateName)
        {
            UserName = userName;
            Password = password;
            Credentials = new CoreServiceCredentials(userName, password, certificateName);
        }

        /// <summary>Whether the server takes the credentials; false when it cannot be asked.</summary>
        public bool TestConnectionCredentials()
        {
            try
            {
                return m_statusClient.Call(contract => contract.IsValidUser());
            }
            catch (Exception e)
            {
                m_tracer.Trace("Cannot check the credentials at " + RemoteHost + ": " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Logs in: checks the server's state and the credentials, opens the services, compares
        /// the load-ins of both sides and hands each load-in this connection.
        /// </summary>
        /// <exception cref="EndpointNotFoundException">No server answers.</exception>
        /// <exception cref="MessageSecurityException">The server rejects the credentials.</exception>
        /// <exception cref="ServerNotInitializedException">The server does not serve consoles yet.</exception>
        /// <exception cref="ServerNotConfiguredException">The server has not been set up.</exception>
        /// <exception cref="ServerVersionMismatchException">The server runs another core version.</exception>
        /// <exception cref="LoadinVersionMismatchException">A product's load-in versions differ.</exception>
        public void Connect(CoreServiceConnectStatus status)
        {
            const int steps = 4;
            try
            {
                lock (m_lock)
                {
                    status.ReportProgress(String.Format(ConsoleResourceMgr.GetString("tag_coreServerConnect_title"), RemoteHost), 0, steps);
                    m_serverStatus = m_statusClient.Call(contract => contract.GetServerStatus());
                    if (!m_serverStatus.IsOnline)
                    {
                        throw new ServerNotInitializedException(ConsoleResourceMgr.GetString("tag_coreServerNode_notInitializedViewMessage"));
                    }
                    if (!EnableNamedPipeBinding)
                    {
                        if (m_serverStatus.MembershipDatabaseStatus != EDatabaseStatus.Configured)
                        {
                            throw new ServerNotConfiguredException("The Core Server " + RemoteHost + " has not been set up yet.");
                        }
                        status.ReportProgress(Credentials.UserName, 1, steps);
                        if (!m_statusClient.Call(contract => contract.IsValidUser()))
                        {
                            throw new MessageSecurityException(String.Format(ConsoleResourceMgr.GetString("tag_coreServerNode_connectErrorInvalidLogin"), RemoteHost));
                        }
                    }

                    status.ReportProgress(String.Format(ConsoleResourceMgr.GetString("tag_coreServerConnect_title"), RemoteHost), 2, steps);
                    OpenServices();
                    List<LoadinInfo> serverLoadins = m_loadinManagerClient.AccessContract.GetLoadins();
                    CheckVersions(serverLoadins);
                    m_loadinManager = new LoadinManager(SnapIn.LoadinManager, serverLoadins);
                    m_taskProcessorHelper.SetHelpContexts(m_loadinManager.CoreLoadin.HelpContexts);
                    foreach (Loadin loadin in m_loadinManager.Loadins)
                    {
                        ServerLoadinConfiguration configuration = m_loadinManagerClient.AccessContract.GetConfiguration(loadin.ProductInfo.ProductId);
                        if (null != configuration)
                        {
                            loadin.ServerConfiguration = configuration;
                        }
                    }
                    if (!EnableNamedPipeBinding)
                    {
                        ConfigureEmail();
                        // The server tells of its settings' changes, the SMTP settings' among them.
                        m_configuration.OnLoadinConfigurationChanged += product => ConfigureEmail();
                    }
                    m_connected = true;
                    m_keepAliveTimer = new System.Threading.Timer(KeepAlive, null, KeepAlivePeriodMs, KeepAlivePeriodMs);
                }

                // A load-in may ask the user here, so the connection is not locked meanwhile.
                status.ReportProgress(String.Format(ConsoleResourceMgr.GetString("tag_coreServerConnect_title"), RemoteHost), 3, steps);
                foreach (Loadin loadin in m_loadinManager.Loadins)
                {
                    loadin.Initialize(this);
                }
                // The snap-in's core load-in makes the reports over several servers (ReportsNode).
                SnapIn.LoadinManager.CoreLoadin.Initialize(this);
                status.ReportProgress(String.Empty, steps, steps);
            }
            catch (Exception)
            {
                lock (m_lock)
                {
                    CloseServices();
                }
                throw;
            }
        }

        /// <summary>Logs out: closes the services and raises Closed.</summary>
        public void Disconnect()
        {
            lock (m_lock)
            {
                if (!m_connected)
                {
                    return;
                }
                CloseServices();
            }
            ConnectionChangedDelegate closed = Closed;
            if (null != closed)
            {
                closed(this, new ConnectionEventArgs(null));
            }
        }

        public int GetNumberOfConnectedConsoles()
        {
            try
            {
                return m_statusClient.Call(contract => contract.GetNumberOfConnectedConsoles());
            }
            catch (Exception e)
            {
                m_tracer.Trace("Cannot count the consoles of " + RemoteHost + ": " + e.Message);
                return 0;
            }
        }

        /// <summary>
        /// Asks the server for its state again, which also notices a lost connection.
        /// </summary>
        public void RefreshWorkstationData(CoreServiceConnectStatus status)
        {
            status.ReportProgress(String.Format(ConsoleResourceMgr.GetString("tag_coreServerConnect_title"), RemoteHost), 0, 1);
            string message;
            TestConnection(out message, true);
            status.ReportProgress(message, 1, 1);
        }

        /// <summary>
        /// A client of this connection lost its channel: the connection is broken.
        /// </summary>
        protected internal override void OnClientError(Exception error)
        {
            lock (m_lock)
            {
                if (!m_connected)
                {
                    return;
                }
                CloseServices();
            }
            m_tracer.Error("The connection to " + RemoteHost + " is lost.", error);
            ConnectionChangedDelegate faulted = Faulted;
            if (null != faulted)
            {
                ThreadPool.QueueUserWorkItem(state => faulted(this, new ConnectionEventArgs(error)));
            }
        }

        private void KeepAlive(object state)
        {
            try
            {
                m_serverStatus = m_statusClient.Call(contract => contract.GetServerStatus());
            }
            catch (Exception)
            {
                // The client reported the failure through OnClientError.
            }
        }

        /// <summary>
        /// The server must run the console's core; each product both sides have must have the
        /// same load-in version on both.
        /// </summary>
        private void CheckVersions(List<LoadinInfo> serverLoadins)
        {
            List<LoadinVersionMismatchException.LoadinVersionError> errors = new List<LoadinVersionMismatchException.LoadinVersionError>();
            foreach (LoadinInfo serverLoadin in serverLoadins)
            {
                LoadinInfo consoleLoadin = SnapIn.LoadinManager.FindLoadinInfo(serverLoadin.ProductId);
                if (null == consoleLoadin || consoleLoadin.Version == serverLoadin.Version)
                {
                    continue;
                }
                if (serverLoadin.IsCoreLoadin)
                {
                    throw new ServerVersionMismatchException("The Core Server " + RemoteHost + " runs version " + serverLoadin.Version
                        + " of the core; this console has version " + consoleLoadin.Version + ".");
                }
                errors.Add(new LoadinVersionMismatchException.LoadinVersionError(serverLoadin, consoleLoadin.Version, serverLoadin.Version));
            }
            if (errors.Count > 0)
            {
                throw new LoadinVersionMismatchException(errors);
            }
        }

        private void OpenServices()
        {
            m_loadinManagerClient = new LoadinManagerClient(this);
            m_taskProcessorHelper = new ConsoleTaskProcessorHelper(this);
            m_configuration = new CoreConfigurationClient(this);
            m_databaseManager = new DatabaseManagerProxyClient(this);
            m_updateManager = new UpdateManagerClient(this, m_tracer);
            m_workstationManager = new WksManagement(this);
            m_groupsManager = new GroupsManager(this);
            m_alertsManager = new AlertsManagerClient(this, m_tracer);
            m_netNeighbourhoodProxy = new NetNeighbourhoodProxy(this);
            m_ldapGroupsProxy = new LdapGroupsProxy(this);
            m_membershipManagerProxy = new MembershipManagerProxy(this);
            m_roleManagerProxy = new RoleManagerProxy(this);
            m_fileManager = new FileManagerClient(this);
            m_channelClosers.AddRange(new Action[]
            {
                m_loadinManagerClient.CloseChannel, m_taskProcessorHelper.CloseChannel, m_configuration.CloseChannel,
                m_updateManager.CloseChannel, m_groupsManager.CloseChannel, m_alertsManager.CloseChannel,
                m_netNeighbourhoodProxy.CloseChannel, m_ldapGroupsProxy.CloseChannel, m_membershipManagerProxy.CloseChannel,
                m_roleManagerProxy.CloseChannel, m_fileManager.CloseChannel, m_statusClient.CloseChannel
            });
        }

        /// <summary>Ends the sessions of the services; the caller holds m_lock.</summary>
        private void CloseServices()
        {
            m_connected = false;
            if (null != m_keepAliveTimer)
            {
                m_keepAliveTimer.Dispose();
                m_keepAliveTimer = null;
            }
            foreach (Action close in m_channelClosers)
            {
                close();
            }
            m_channelClosers.Clear();
        }

        /// <summary>The console sends its e-mail through the server's mail server.</summary>
        private void ConfigureEmail()
        {
            SmtpServerConfiguration smtp = m_configuration.SmtpServer;
            if (null == smtp || String.IsNullOrEmpty(smtp.SmtpServerName))
            {
                return;
            }
            SmtpClient client = new SmtpClient(smtp.SmtpServerName, smtp.SmtpPort);
            client.EnableSsl = smtp.UseSSL;
            if (!String.IsNullOrEmpty(smtp.SmtpUser))
            {
                client.Credentials = new NetworkCredential(smtp.SmtpUser, smtp.SmtpPassword);
            }
            SnapIn.EmailManager.ConfigureSmtpServerInfo(client);
        }

        #endregion

        #region Services

        /// <summary>The server's load-ins, as the console has them for this connection.</summary>
        public LoadinManager LoadinManager
        {
            get { return m_loadinManager; }
        }

        public List<Loadin> Loadins
        {
            get { return m_loadinManager.Loadins; }
        }

        public ITaskProcessor TaskProcessor
        {
            get { return m_taskProcessorHelper; }
        }

        public TaskProcessorHelper TaskProcessorHelper
        {
            get { return m_taskProcessorHelper; }
        }

        public CoreConfigurationClient Configuration
        {
            get { return m_configuration; }
        }

        public DatabaseManagerProxyClient DatabaseManager
        {
            get { return m_databaseManager; }
        }

        public UpdateManagerClient UpdateManager
        {
            get { return m_updateManager; }
        }

        public WorkstationManager WorkstationManager
        {
            get { return m_workstationManager; }
        }

        public GroupsManager GroupsManager
        {
            get { return m_groupsManager; }
        }

        public GroupsManager GroupsManagerReal
        {
            get { return m_groupsManager; }
        }

        IWorkstationGroupsManager ICoreBase.GroupsManager
        {
            get { return m_groupsManager; }
        }

        public AlertsManagerClient AlertsManager
        {
            get { return m_alertsManager; }
        }

        public NetNeighbourhoodProxy NetNeighbourhoodProxy
        {
            get { return m_netNeighbourhoodProxy; }
        }

        public LdapGroupsProxy LdapGroupsProxy
        {
            get { return m_ldapGroupsProxy; }
        }

        public MembershipManagerProxy MembershipManagerProxy
        {
            get { return m_membershipManagerProxy; }
        }

        public RoleManagerProxy RoleManagerProxy
        {
            get { return m_roleManagerProxy; }
        }

        public FileManagerClient FileManager
        {
            get { return m_fileManager; }
        }

        public DataStoreAccess CreateDataStore()
        {
            return new DataStoreAccess(this);
        }

        public DataStoreAccess CreateDataStore(bool enableNotification)
        {
            return new DataStoreAccess(this);
        }

        public ConsoleDataStoreAccessEx_Filter CreateFilteredDataStore()
        {
            return new ConsoleDataStoreAccessEx_Filter(this);
        }

        public DataStoreAccessHelper CreateDataStoreAccessHelper()
        {
            return new DataStoreAccess(this);
        }

        public DataStoreAccessHelper CreateDataStoreAccessHelper(bool enableNotification)
        {
            return new DataStoreAccess(this);
        }

        /// <summary>Has the server make its certificate into a file, protected by the password.</summary>
        public FileId CreateServerCertificate(string password)
        {
            return m_configuration.CreateServerCertificate(password);
        }

        public Stream DownloadServerCertificate(FileId file)
        {
            return m_fileManager.DownloadFile(file);
        }

        public bool RemoveServerCertificate(FileId file)
        {
            return m_fileManager.RemoveFile(file);
        }

        #endregion

        #region Privileges

        /// <summary>Every role of the load-ins, by the role name users hold it by.</summary>
        public Dictionary<string, PrivilegeGroup> AllDefaultPrivilegeGroups
        {
            get
            {
                Dictionary<string, PrivilegeGroup> groups = new Dictionary<string, PrivilegeGroup>();
                foreach (Loadin loadin in m_loadinManager.Loadins)
                {
                    foreach (PrivilegeGroup group in loadin.DefaultPrivilegeGroups)
                    {
                        groups[group.Identifier] = group;
                    }
                }
                return groups;
            }
        }

        /// <summary>Whether the logged-in user holds the core privilege of that name.</summary>
        public bool DoesCurrentUserHaveCorePrivilege(string privilegeName)
        {
            Privilege privilege = m_loadinManager.CoreLoadin.ProductPrivileges.SingleOrDefault(p => p.Name == privilegeName);
            return null != privilege && DoesUserHavePrivilege(Credentials.UserName, privilege);
        }

        public bool DoesUserHavePrivilege(string userName, Privilege privilege)
        {
            return DoesUserHavePrivilege(userName, new Privilege[] { privilege });
        }

        /// <summary>
        /// Whether the user is active and one of the user's roles holds one of the privileges, as
        /// the server decides when it runs a task.
        /// </summary>
        public bool DoesUserHavePrivilege(string userName, IEnumerable<Privilege> privileges)
        {
            if (!m_membershipManagerProxy.IsActive(userName))
            {
                return false;
            }
            string[] roles = m_roleManagerProxy.GetRolesForUser(userName) ?? new string[0];
            IEnumerable<Privilege> held = AllDefaultPrivilegeGroups.Values.Where(g => roles.Contains(g.Identifier)).SelectMany(g => g.Privileges);
            return privileges.Any(p => null != p && held.Contains(p));
        }

        #endregion

        #region ICoreConsole

        /// <summary>The name of the server node that shows this connection.</summary>
        public abstract string CoreServerNodeName { get; }

        bool ICoreConsole.ConnectedToServer
        {
            get { return m_connected; }
        }

        public abstract DialogResult ShowMessageBox(string message, string title, MessageBoxButtons buttons, MessageBoxIcon icon);

        public abstract DialogResult ShowMessageBox(string message, string title, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton);

        public abstract DialogResult ShowDialog(Form form);

        public abstract void ShowHelp(string helpTopic);

        public abstract bool InvokeRequired { get; }

        public abstract object Invoke(Delegate method, params object[] args);

        /// <summary>Sends a load-in's server settings to the server.</summary>
        public void SaveConfiguration(ServerLoadinConfiguration configuration)
        {
            Loadin loadin = m_loadinManager.Loadins.First(l => ReferenceEquals(l.ServerConfiguration, configuration));
            m_loadinManagerClient.AccessContract.SaveConfiguration(loadin.ProductInfo.ProductId, configuration);
        }

        /// <summary>The snap-in's store of reports.</summary>
        public IReportManager ReportManager
        {
            get { return SnapIn.ReportManager; }
        }

        public ReportId BeginNewReport(string reportName, ReportInfo reportInfo, string initialViewTitle, string initialViewMessage)
        {
            return SnapIn.ConsoleRootNode.ReportsNode.BeginNewReport(reportName, reportInfo, initialViewTitle, initialViewMessage);
        }

        public void UpdateReportStatus(ReportId reportId, int percentDone)
        {
            SnapIn.ConsoleRootNode.ReportsNode.UpdateReportStatus(reportId, percentDone);
        }

        public void FinalizeReport(ReportId reportId)
        {
            SnapIn.ConsoleRootNode.ReportsNode.FinalizeReport(reportId);
        }

        #endregion

        #region StatusClient

        /// <summary>The client of the server's status service.</summary>
        private class StatusClient : WcfClient<ICoreStatusContract>
        {
            public StatusClient(WcfObjectFactory factory, Tracing tracer)
                : base(factory, StatusObjectName, tracer)
            {
            }

            /// <summary>
            /// A call whose failure is handled and passed on; a server that refuses the
            /// connection is one that cannot be found.
            /// </summary>
            public T Call<T>(Func<ICoreStatusContract, T> call)
            {
                try
                {
                    return call(Contract);
                }
                catch (SocketException e)
                {
                    EndpointNotFoundException notFound = new EndpointNotFoundException(e.Message, e);
                    HandleError(notFound);
                    throw notFound;
                }
                catch (Exception e)
                {
                    HandleError(e);
                    throw;
                }
            }
        }

        #endregion

        #region ConsoleTaskProcessorHelper

        /// <summary>
        /// The task processor client of this connection; its task factory makes the tasks of the
        /// logged-in user, with the action's behaviour the server keeps.
        /// </summary>
        private class ConsoleTaskProcessorHelper : TaskProcessorHelper
        {
            public ConsoleTaskProcessorHelper(CoreServiceClient client)
                : base(client, client)
            {
                RealTaskFactory.SetDataStoreAccessCreator(client.CreateDataStoreAccessHelper);
                RealTaskFactory.SetImprovedGetCurrentUser(action => new User(client.MembershipManagerProxy.GetLoggedInServiceUserName()));
                RealTaskFactory.SetTaskActionBehaviourGetter(GetTaskActionBehaviour);
            }
        }

        #endregion
    }
}
