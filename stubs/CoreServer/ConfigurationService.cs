// Stand-in Core Server (CoreServer.exe): its configuration service (CoreConfiguration.svc), which
// stands in for the Core Server's own. The settings are kept in memory as the core load-in's
// server configuration; the data store's server name and the set-up state are the server's
// settings (ServerConfig.xml).

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.Text;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Server.Common;

namespace Obvilix.Server.CoreServer
{
    /// <summary>
    /// The server's settings as the consoles edit them, its certificate, the files it makes for
    /// consoles, and the web console set-up, which this machine cannot do (it has no IIS): each
    /// part reports its failure. Subscribed consoles hear of every product's changed settings.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    internal class ConfigurationService : ICoreConfigContract
    {
        #region Fields

        private readonly Subscribers<ICoreConfigCallbackContract> m_subscribers = new Subscribers<ICoreConfigCallbackContract>();
        private readonly Loadin m_coreLoadin;
        private CertificateConfiguration m_certificate = new CertificateConfiguration();

        #endregion

        #region Construction

        public ConfigurationService(Loadin coreLoadin)
        {
            ServerConfig config = ServerConfig.Instance;
            string host = Dns.GetHostName();
            m_coreLoadin = coreLoadin;
            m_coreLoadin.ServerConfiguration = new CoreConfiguration
            {
                Product = ObvilixCoreConstants.CoreLoadinProductId,
                HostName = host,
                IpAddresses = Addresses(host),
                WorkstationPort = 7725,
                EventReceiverPort = 7724,
                AddressingMode = config.AddressMode,
                LogEventsHistoryExpiryDays = config.LogEventsExpiry.Days,
                TaskHistoryExpiryDays = 7,
                ServerVersion = config.Version,
                OSVersion = Environment.OSVersion.Version,
                DataStore = new SqlConfiguration { HostName = config.DataStore.DataSource },
                WebConsole = new WebConsoleConfiguration(),
                Alerts = new AlertsConfiguration(),
                SmtpServer = new SmtpServerConfiguration()
            };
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
        /// Reports a failed part of the web console set-up to the console that asked.
        /// </summary>
        private static void ReportNoIIS(EModuleType module, EPackageManagerErrorCodes error)
        {
            WebConsoleInstallResult result = new WebConsoleInstallResult { Module = module, Succeeded = false, ManagerError = error };
            Subscribers<ICoreConfigCallbackContract>.NotifyCaller(callback => callback.OnInitializeWebWolResult(result));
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
        /// Keeps the settings; the data store's server is the one the settings name.
        /// </summary>
        public void SetCoreConfiguration(CoreConfiguration configuration)
        {
            lock (m_subscribers)
            {
                configuration.Product = ObvilixCoreConstants.CoreLoadinProductId;
                m_coreLoadin.ServerConfiguration = configuration;
                if (null != configuration.DataStore)
                {
                    ServerConfig.Instance.DataStore.DataSource = configuration.DataStore.ServerName;
                    ServerConfig.Save();
                }
            }
            NotifyChanged(ObvilixCoreConstants.CoreLoadinProductId);
        }

        public CertificateConfiguration GetCertificateConfiguration()
        {
            return m_certificate;
        }

        public void SetCertificateConfiguration(CertificateConfiguration configuration)
        {
            m_certificate = configuration;
            ServerConfig.Instance.DefaultCertificate.Configured = true;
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
        /// Exports the certificate of the settings from the machine's Personal store; null when
        /// the store has no such certificate.
        /// </summary>
        public FileId CreateServerCertificate(string password)
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadOnly);
            try
            {
                X509Certificate2Collection found = store.Certificates.Find(X509FindType.FindByThumbprint, m_certificate.Thumbprint ?? String.Empty, false);
                return 0 == found.Count ? null : FileService.Instance.Keep(found[0].Export(X509ContentType.Pfx, password));
            }
            finally
            {
                store.Close();
            }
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

        public List<string> GetIISPackagesRequiredForWebConsole()
        {
            return new List<string>();
        }

        public void ConfigureIIS()
        {
            ReportNoIIS(EModuleType.PackageManager, EPackageManagerErrorCodes.CannotFindFile);
        }

        public void InitializeWebWolConsole(WebConsoleConfiguration configuration)
        {
            ReportNoIIS(EModuleType.WebManager, EPackageManagerErrorCodes.None);
        }

        public void InitializeWakeupService(WebConsoleConfiguration configuration)
        {
            ReportNoIIS(EModuleType.WebManager, EPackageManagerErrorCodes.None);
        }

        #endregion
    }
}
