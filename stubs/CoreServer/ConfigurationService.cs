// Stand-in Core Server (CoreServer.exe): its configuration service (CoreConfiguration.svc), which
// stands in for the Core Server's own. The settings are the core load-in's server configuration,
// which the server keeps in its data folder; the address mode, the events' expiry, the data
// store's server, the certificate and the set-up state are the server's settings
// (ServerConfig.xml). IIS cannot be had: the web console's set-up is taken as done.

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.Text;
using Obvilix.Common.CertificateManager;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Server.Common;

namespace Obvilix.Server.CoreServer
{
    /// <summary>
    /// The server's settings as the consoles edit them, its certificate, the files it makes for
    /// consoles, and the web console set-up: without a web server here, the set-up keeps the
    /// settings and reports each part done. Subscribed consoles hear of every product's changed
    /// settings.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    internal class ConfigurationService : ICoreConfigContract
    {
        #region Fields

        private readonly Subscribers<ICoreConfigCallbackContract> m_subscribers = new Subscribers<ICoreConfigCallbackContract>();
        private readonly CoreServer m_server;
        private readonly Loadin m_coreLoadin;

        #endregion

        #region Construction

        /// <summary>
        /// The settings the server kept (the core load-in's), or the first ones; the machine and
        /// ServerConfig.xml give the parts they hold.
        /// </summary>
        public ConfigurationService(CoreServer server)
        {
            ServerConfig config = ServerConfig.Instance;
            string host = Dns.GetHostName();
            m_server = server;
            m_coreLoadin = server.Loadins.CoreLoadin;
            CoreConfiguration core = m_coreLoadin.ServerConfiguration as CoreConfiguration ?? new CoreConfiguration
            {
                Product = ObvilixCoreConstants.CoreLoadinProductId,
                WorkstationPort = 7725,
                EventReceiverPort = 7724,
                TaskHistoryExpiryDays = 7,
                WebConsole = new WebConsoleConfiguration { PortNumber = 8080 },
                Alerts = new AlertsConfiguration(),
                SmtpServer = new SmtpServerConfiguration()
            };
            core.HostName = host;
            core.IpAddresses = Addresses(host);
            core.AddressingMode = config.AddressMode;
            core.LogEventsHistoryExpiryDays = config.LogEventsExpiry.Days;
            core.ServerVersion = config.Version;
            core.OSVersion = Environment.OSVersion.Version;
            core.DataStore = new SqlConfiguration { HostName = config.DataStore.DataSource };
            m_coreLoadin.ServerConfiguration = core;
        }

        #endregion

        #region Properties

        /// <summary>The certificate the server made for itself.</summary>
        private static string CertificateFile
        {
            get { return ServerConstants.ServerConfigPath + "ServerCertificate.pfx"; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Tells the subscribed consoles that a product's settings changed.
        /// </summary>
        public void NotifyChanged(ProductId product)
        {
            m_subscribers.Notify(callback => callback.OnConfigurationChanged(product));
        }

        private static List<string> Addresses(string host)
        {
            try
            {
                return Dns.GetHostAddresses(host).Where(address => address.AddressFamily == AddressFamily.InterNetwork).Select(address => address.ToString()).ToList();
            }
            catch (SocketException)
            {
                return new List<string>();
            }
        }

        /// <summary>
        /// Reports the parts of the web console set-up as done to the console that asked, in
        /// their order.
        /// </summary>
        private void ReportDone(params EModuleType[] modules)
        {
            m_subscribers.NotifyCaller(callback =>
            {
                foreach (EModuleType module in modules)
                {
                    callback.OnInitializeWebWolResult(new WebConsoleInstallResult { Module = module, Succeeded = true });
                }
            });
        }

        /// <summary>
        /// Keeps the web console's settings as set up (the site created at the port they name),
        /// with the changes of the part set up, and reports it done.
        /// </summary>
        private void SetUpWebConsole(WebConsoleConfiguration configuration, Action<WebConsoleConfiguration, string> part)
        {
            CoreConfiguration core = GetCoreConfiguration();
            if (null != core.WebConsole)
            {
                // What an earlier set-up made, and the parts that are on, stay: the console's copy
                // may predate it (switching a part off is Apply's).
                configuration.Mapped |= core.WebConsole.Mapped;
                configuration.Enable |= core.WebConsole.Enable;
                configuration.WakeupApiEnabled |= core.WebConsole.WakeupApiEnabled;
                configuration.URL = configuration.URL ?? core.WebConsole.URL;
                configuration.WakeupApiMapped |= core.WebConsole.WakeupApiMapped;
                configuration.WakeupApiURL = configuration.WakeupApiURL ?? core.WebConsole.WakeupApiURL;
            }
            configuration.Created = true;
            configuration.AspNetEnabled = true;
            part(configuration, "http://" + core.HostName + ":" + configuration.PortNumber + "/");
            core.WebConsole = configuration;
            SetCoreConfiguration(core);
            ReportDone(EModuleType.WebManager);
        }

        /// <summary>
        /// Sets up the server's certificate as the setup wizard does, unless it has one: a new
        /// self-signed certificate named ObvilixCore, kept with its private key in the data folder
        /// (protected by the server's id), and its name and thumbprint in the settings.
        /// </summary>
        public static void SetUpCertificate()
        {
            CertificateConfig settings = ServerConfig.Instance.DefaultCertificate;
            if (settings.Configured && !String.IsNullOrEmpty(settings.Thumbprint))
            {
                return;
            }
            using (CryptContext context = new CryptContext())
            {
                context.Open();
                X509Certificate2 certificate = context.CreateSelfSignedCertificate(new SelfSignedCertProperties { Name = new X500DistinguishedName("cn=ObvilixCore") });
                new CertificateManager(certificate, true).ExportPrivateKey(CertificateFile, ServerConfig.Instance.MachineId);
                settings.Name = "ObvilixCore";
                settings.Thumbprint = certificate.Thumbprint;
                settings.Configured = true;
            }
        }

        #endregion

        #region ICoreConfigContract

        public void Subscribe()
        {
            m_subscribers.Add();
        }

        public CoreConfiguration GetCoreConfiguration()
        {
            lock (m_subscribers)
            {
                CoreConfiguration core = (CoreConfiguration)m_coreLoadin.ServerConfiguration;
                core.DataStore.Configured = ServerConfig.Instance.DataStore.Configured;
                return core;
            }
        }

        /// <summary>
        /// Keeps the settings as the core load-in's (the server keeps them in its data folder);
        /// ServerConfig.xml keeps the address mode, the events' expiry and the data store's
        /// server.
        /// </summary>
        public void SetCoreConfiguration(CoreConfiguration configuration)
        {
            lock (m_subscribers)
            {
                configuration.Product = ObvilixCoreConstants.CoreLoadinProductId;
                m_coreLoadin.ServerConfiguration = configuration;
                ServerConfig.Instance.AddressMode = configuration.AddressingMode;
                ServerConfig.Instance.LogEventsExpiry = TimeSpan.FromDays(configuration.LogEventsHistoryExpiryDays);
                if (null != configuration.DataStore)
                {
                    ServerConfig.Instance.DataStore.DataSource = configuration.DataStore.ServerName;
                }
                if (null != configuration.WebConsole)
                {
                    // The web console's addresses follow its port, which its page may change after the set-up.
                    configuration.WebConsole.URL = AtPort(configuration.WebConsole.URL, configuration.WebConsole.PortNumber);
                    configuration.WebConsole.WakeupApiURL = AtPort(configuration.WebConsole.WakeupApiURL, configuration.WebConsole.PortNumber);
                }
                ServerConfig.Save();
            }
            m_server.SaveConfiguration(configuration);
        }

        /// <summary>
        /// The address at the port; none stays none.
        /// </summary>
        private static string AtPort(string address, int port)
        {
            return String.IsNullOrEmpty(address) ? address : new UriBuilder(address) { Port = port }.Uri.ToString();
        }

        public CertificateConfiguration GetCertificateConfiguration()
        {
            CertificateConfig settings = ServerConfig.Instance.DefaultCertificate;
            return new CertificateConfiguration { Name = settings.Name, Thumbprint = settings.Thumbprint };
        }

        /// <summary>
        /// The server's certificate is the machine's that the settings name (ServerConfig.xml).
        /// </summary>
        public void SetCertificateConfiguration(CertificateConfiguration configuration)
        {
            CertificateConfig settings = ServerConfig.Instance.DefaultCertificate;
            settings.Name = configuration.Name;
            settings.Thumbprint = configuration.Thumbprint;
            settings.Configured = true;
            ServerConfig.Save();
        }

        public bool BackupServerConfig()
        {
            try
            {
                string file = ServerConstants.ServerConfigPath + "ServerConfig.xml";
                File.Copy(file, file + ".bak", true);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }

        /// <summary>
        /// The stand-in builds no installer package: the file it keeps is the product
        /// configuration document that an installer would carry.
        /// </summary>
        public FileId CreateWorkstationInstaller(string productConfigXml)
        {
            return FileService.Instance.Keep(Encoding.UTF8.GetBytes(productConfigXml));
        }

        /// <summary>
        /// Exports the certificate of the settings with its private key: the one the server made
        /// for itself, or the one of the machine's Personal store; null when neither is there.
        /// </summary>
        public FileId CreateServerCertificate(string password)
        {
            CertificateConfig settings = ServerConfig.Instance.DefaultCertificate;
            X509Certificate2 certificate = File.Exists(CertificateFile) ? new X509Certificate2(CertificateFile, ServerConfig.Instance.MachineId, X509KeyStorageFlags.Exportable) : null;
            if (null == certificate || certificate.Thumbprint != settings.Thumbprint)
            {
                certificate = new CertificateManager(settings.Name).GetCertificateFromStore(settings.Name, settings.Thumbprint ?? String.Empty, StoreName.My, StoreLocation.LocalMachine);
            }
            return null == certificate ? null : FileService.Instance.Keep(certificate.Export(X509ContentType.Pfx, password));
        }

        public bool IsPortAvailable(int port)
        {
            TcpListener listener = new TcpListener(IPAddress.Any, port);
            try
            {
                listener.Start();
                listener.Stop();
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        public bool IsIISInstalled()
        {
            return false;
        }

        /// <summary>
        /// The features of the web server that the web console needs.
        /// </summary>
        public List<string> GetIISPackagesRequiredForWebConsole()
        {
            return new List<string> { "IIS-WebServerRole", "IIS-WebServer", "IIS-StaticContent", "IIS-DefaultDocument", "IIS-ASPNET", "IIS-NetFxExtensibility", "IIS-ISAPIExtensions", "IIS-ISAPIFilter" };
        }

        public void ConfigureIIS()
        {
            ReportDone(EModuleType.PackageManager, EModuleType.IISManager);
        }

        public void InitializeWebWolConsole(WebConsoleConfiguration configuration)
        {
            SetUpWebConsole(configuration, (web, site) =>
            {
                web.Mapped = true;
                web.Enable = true;
                web.URL = site + "ObvilixCoreWebConsole/Wol/";
            });
        }

        public void InitializeWakeupService(WebConsoleConfiguration configuration)
        {
            SetUpWebConsole(configuration, (web, site) =>
            {
                web.WakeupApiMapped = true;
                web.WakeupApiEnabled = true;
                web.WakeupApiURL = site + "WakeupApi/WakeupApiService.svc";
            });
        }

        #endregion
    }
}
