using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Common.Services
{
    /// <summary>
    /// The console's side of the server's configuration service ("CoreConfiguration.svc"). A
    /// getter or query that fails is logged and answers null (or false); a setter that fails is
    /// logged and throws, so that the caller can undo what it did. The parts of the core
    /// configuration (DataStoreConfig, WebConsole, SmtpServer, Alerts) are read and written
    /// through the whole of it. The server's callbacks raise the events on a worker thread.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class CoreConfigurationClient : WcfDuplexClient<ICoreConfigContract>, ICoreConfigCallbackContract
    {
        #region Fields

        private readonly object m_lock = new object();
        private readonly FileManagerClient m_fileManager;
        private Action<ProductId> m_loadinConfigurationChanged;
        private bool m_subscribed;

        #endregion

        #region Construction

        public CoreConfigurationClient(WcfObjectFactory factory)
            : base(factory, "CoreConfiguration.svc", new Tracing("CoreServiceClient", "CoreConfiguration"))
        {
            m_fileManager = new FileManagerClient(factory);
        }

        #endregion

        #region Events

        /// <summary>
        /// A product's configuration changed on the server. The first handler subscribes this
        /// console to the server's notifications.
        /// </summary>
        public event Action<ProductId> OnLoadinConfigurationChanged
        {
            add
            {
                lock (m_lock)
                {
                    m_loadinConfigurationChanged += value;
                    if (!m_subscribed)
                    {
                        m_subscribed = Call(contract => { contract.Subscribe(); return true; }, false);
                    }
                }
            }
            remove
            {
                lock (m_lock)
                {
                    m_loadinConfigurationChanged -= value;
                }
            }
        }

        /// <summary>
        /// One part of the web console set-up (ConfigureIIS, InitializeWebWolConsole,
        /// InitializeWakeupService) has finished.
        /// </summary>
        public event Action<WebConsoleInstallResult> OnWebWolInitializationResult;

        #endregion

        #region Properties

        public CoreConfiguration Core
        {
            get { return Call(contract => contract.GetCoreConfiguration(), null); }
            set { Set(contract => contract.SetCoreConfiguration(value)); }
        }

        public SqlConfiguration DataStoreConfig
        {
            get { return Part(core => core.DataStore); }
            set { SetPart(core => core.DataStore = value); }
        }

        public WebConsoleConfiguration WebConsole
        {
            get { return Part(core => core.WebConsole); }
            set { SetPart(core => core.WebConsole = value); }
        }

        public SmtpServerConfiguration SmtpServer
        {
            get { return Part(core => core.SmtpServer); }
            set { SetPart(core => core.SmtpServer = value); }
        }

        public AlertsConfiguration Alerts
        {
            get { return Part(core => core.Alerts); }
            set { SetPart(core => core.Alerts = value); }
        }

        public CertificateConfiguration Certificate
        {
            get { return Call(contract => contract.GetCertificateConfiguration(), null); }
            set { Set(contract => contract.SetCertificateConfiguration(value)); }
        }

        #endregion

        #region Methods

        public bool BackupServerConfig()
        {
            return Call(contract => contract.BackupServerConfig(), false);
        }

        public FileId CreateWorkstationInstaller(AgentConfig agentConfig)
        {
            return Call(contract => contract.CreateWorkstationInstaller(agentConfig.ToXml(false)), null);
        }

        public Stream DownloadWorkstationInstaller(FileId file)
        {
            return m_fileManager.DownloadFile(file);
        }

        public bool RemoveWorkstationInstaller(FileId file)
        {
            return m_fileManager.RemoveFile(file);
        }

        public FileId CreateServerCertificate(string password)
        {
            return Call(contract => contract.CreateServerCertificate(password), null);
        }

        public bool IsPortAvailable(int port)
        {
            return Call(contract => contract.IsPortAvailable(port), false);
        }

        public bool IsIISInstalled()
        {
            return Call(contract => contract.IsIISInstalled(), false);
        }

        public List<string> GetIISPackagesRequiredForWebConsole()
        {
            return Call(contract => contract.GetIISPackagesRequiredForWebConsole(), new List<string>());
        }

        public void ConfigureIIS()
        {
            Call(contract => { contract.ConfigureIIS(); return true; }, false);
        }

        public void InitializeWebWolConsole(WebConsoleConfiguration configuration)
        {
            Call(contract => { contract.InitializeWebWolConsole(configuration); return true; }, false);
        }

        public void InitializeWakeupService(WebConsoleConfiguration configuration)
        {
            Call(contract => { contract.InitializeWakeupService(configuration); return true; }, false);
        }

        public void OnConfigurationChanged(ProductId product)
        {
            InvokeCallback(product);
        }

        public void OnInitializeWebWolResult(WebConsoleInstallResult result)
        {
            InvokeCallback(result);
        }

        public bool KeepAlive()
        {
            return true;
        }

        protected override void OnCallback(object state)
        {
            Action<ProductId> configurationChanged = m_loadinConfigurationChanged;
            Action<WebConsoleInstallResult> webWolResult = OnWebWolInitializationResult;
            if (state is ProductId && null != configurationChanged)
            {
                configurationChanged((ProductId)state);
            }
            else if (state is WebConsoleInstallResult && null != webWolResult)
            {
                webWolResult((WebConsoleInstallResult)state);
            }
        }

        protected override void ResetSubscriptions()
        {
            if (m_subscribed)
            {
                Call(contract => { contract.Subscribe(); return true; }, false);
            }
        }

        private T Call<T>(Func<ICoreConfigContract, T> call, T failed)
        {
            try
            {
                return call(Contract);
            }
            catch (Exception e)
            {
                HandleError(e);
                return failed;
            }
        }

        private void Set(Action<ICoreConfigContract> set)
        {
            try
            {
                set(Contract);
            }
            catch (Exception e)
            {
                HandleError(e);
                throw;
            }
        }

        private T Part<T>(Func<CoreConfiguration, T> part) where T : class
        {
            CoreConfiguration core = Core;
            return null == core ? null : part(core);
        }

        /// <summary>
        /// Writes one part back with the rest of the server's current core configuration.
        /// </summary>
        private void SetPart(Action<CoreConfiguration> setPart)
        {
            CoreConfiguration core = Call(contract => contract.GetCoreConfiguration(), null);
            if (null == core)
            {
                throw new CommunicationException("The server's configuration could not be read.");
            }
            setPart(core);
            Core = core;
        }

        #endregion
    }
}
