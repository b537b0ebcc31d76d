// Stand-in Core Server (CoreServer.exe): the Core Server as its parts and load-ins see it
// (ICoreServer), and the hosting of every service on loopback. The first commit's own service
// classes (TaskProcessorServer with LoadinManagerServer, UpdateManagerServer,
// DataStoreAccessServerComplete) are hosted as they are; the other services are the plain
// stand-ins of this folder.

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using Obvilix.Common.Loadins;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.DataStore;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.SDK.Groups;
using Obvilix.Server.Common;
using Obvilix.Server.Core;
using Obvilix.Server.TaskProcessor;

namespace Obvilix.Server.CoreServer
{
    /// <summary>
    /// The running server: its load-ins, task processor and services, and their hosts at
    /// net.tcp://localhost:port/&lt;Name&gt;.svc.
    /// </summary>
    internal class CoreServer : ICoreServer
    {
        #region Fields

        private readonly List<ServiceHost> m_hosts = new List<ServiceHost>();
        private readonly ServicePort m_port;
        private readonly object m_settingsLock = new object();

        #endregion

        #region Construction

        public CoreServer(int port)
        {
            Port = port;
            m_port = new ServicePort(port);
            Groups = new GroupsService();
            Loadins = new LoadinManagerServer(this);
            foreach (Loadin loadin in Loadins.Loadins)
            {
                loadin.ServerConfiguration = KeptConfiguration(loadin.ProductInfo.ProductId) ?? loadin.ServerConfiguration;
            }
            Groups.AddProductGroups(Loadins);
            AlertsService.Instance.AddModels(Loadins.Loadins.SelectMany(loadin => loadin.AlertModels));
            TaskProcessor = new TaskProcessorServer(this, Loadins);
            Configuration = new ConfigurationService(this);
        }

        #endregion

        #region Properties

        public int Port { get; private set; }

        public LoadinManagerServer Loadins { get; private set; }

        public TaskProcessorServer TaskProcessor { get; private set; }

        public GroupsService Groups { get; private set; }

        public ConfigurationService Configuration { get; private set; }

        /// <summary>Set while the services are open.</summary>
        public bool Online { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Starts the task processor and opens every service.
        /// </summary>
        public void Start()
        {
            TaskProcessor.StartProcessingTasks();
            Host(TaskProcessor, typeof(ITaskProcessorServiceContract), "TaskProcessor.svc");
            Host(Loadins, typeof(ILoadinManagerContract), "LoadinManager.svc");
            Host(new UpdateManagerServer(), typeof(IUpdateManagerContract), "UpdateManager.svc");
            Host(typeof(DataStoreAccessServerComplete), typeof(IDataStoreAccessContract), "DataStoreAccess.svc");
            Host(new StatusService(this), typeof(ICoreStatusContract), "CoreStatus.svc");
            SecurityService security = new SecurityService(this);
            Host(security, typeof(IMembershipManagerContract), "MembershipManager.svc", typeof(IRoleManagerContract), "RoleManager.svc");
            Host(Configuration, typeof(ICoreConfigContract), "CoreConfiguration.svc");
            Host(new DatabaseService(), typeof(IDatabaseManagerContract), "DatabaseManager.svc");
            Host(FileService.Instance, typeof(IFileManagerContract), "FileManager.svc");
            Host(Groups, typeof(IGroupsManagerContract), "GroupsManager.svc");
            Host(AlertsService.Instance, typeof(IAlertsManagerContract), "AlertsManager.svc");
            NetNeighbourhoodService network = new NetNeighbourhoodService(Groups);
            Host(network, typeof(INetNeighbourhoodManagerContract), "NetNeighbourhoodManager.svc");
            Host(new LdapService(network), typeof(ILdapGroupsManagerContract), "LdapGroupsManager.svc");
            m_port.Start();
            Online = true;
        }

        /// <summary>
        /// Closes the services and shuts the task processor down.
        /// </summary>
        public void Stop()
        {
            Online = false;
            m_port.Stop();
            foreach (ServiceHost host in m_hosts)
            {
                host.Abort();
            }
            TaskProcessor.Shutdown();
        }

        /// <summary>
        /// The file of the data folder that keeps a product's load-in settings.
        /// </summary>
        private static string SettingsFile(ProductId product)
        {
            return ServerConstants.ServerConfigPath + "Loadin" + product + ".xml";
        }

        /// <summary>
        /// The load-in settings that the server kept for the product; null when it kept none.
        /// </summary>
        private static ServerLoadinConfiguration KeptConfiguration(ProductId product)
        {
            if (!File.Exists(SettingsFile(product)))
            {
                return null;
            }
            using (FileStream file = File.OpenRead(SettingsFile(product)))
            {
                return (ServerLoadinConfiguration)new NetDataContractSerializer().ReadObject(file);
            }
        }

        /// <summary>
        /// Opens one service (an instance, or a type made per session) at its endpoints: pairs
        /// of contract type and name. Each endpoint listens on a loopback port of its own, which
        /// the service port passes its connections on to. Mono's default throttle (10 sessions a
        /// service) would hold up every console's connection after a few. A free port found for
        /// an endpoint may be taken by another connection before the service opens: the service
        /// then opens on other ports.
        /// </summary>
        private void Host(object service, params object[] endpoints)
        {
            for (int attempt = 1; ; attempt++)
            {
                ServiceHost host = service is Type ? new ServiceHost((Type)service) : new ServiceHost(service);
                host.Description.Behaviors.Add(new System.ServiceModel.Description.ServiceThrottlingBehavior { MaxConcurrentCalls = 1000, MaxConcurrentSessions = 1000, MaxConcurrentInstances = 1000 });
                for (int i = 0; i < endpoints.Length; i += 2)
                {
                    string name = (string)endpoints[i + 1];
                    host.AddServiceEndpoint((Type)endpoints[i], WcfObjectFactory.CreateBinding(), "net.tcp://localhost:" + Port + "/" + name,
                                            new Uri("net.tcp://127.0.0.1:" + m_port.Add("/" + name) + "/" + name));
                }
                try
                {
                    host.Open();
                    m_hosts.Add(host);
                    return;
                }
                catch (System.Net.Sockets.SocketException) when (attempt < 5)
                {
                    host.Abort();
                }
            }
        }

        #endregion

        #region ICoreServer

        ITaskProcessor ICoreBase.TaskProcessor
        {
            get { return TaskProcessor; }
        }

        IWorkstationGroupsManager ICoreBase.GroupsManager
        {
            get { return Groups; }
        }

        public DataStoreAccessHelper CreateDataStoreAccessHelper()
        {
            return new DataStoreAccessServer(true);
        }

        public DataStoreAccessHelper CreateDataStoreAccessHelper(bool enableNotification)
        {
            return new DataStoreAccessServer(enableNotification);
        }

        /// <summary>
        /// Keeps the load-in's settings in the data folder, so that a restart keeps them; the
        /// consoles hear that they changed.
        /// </summary>
        public void SaveConfiguration(ServerLoadinConfiguration configuration)
        {
            Loadin owner = Loadins.Loadins.FirstOrDefault(loadin => ReferenceEquals(loadin.ServerConfiguration, configuration));
            ProductId product = null != owner ? owner.ProductInfo.ProductId : configuration.Product;
            lock (m_settingsLock)
            {
                using (FileStream file = File.Create(SettingsFile(product)))
                {
                    new NetDataContractSerializer().WriteObject(file, configuration);
                }
            }
            Configuration.NotifyChanged(product);
        }

        #endregion
    }
}
