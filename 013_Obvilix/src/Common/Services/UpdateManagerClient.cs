using System;
using System.Collections.Generic;
using System.Linq;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Console.SDK.UpdateManager;
using Tracing = Obvilix.Console.Common.Tracing;

namespace Obvilix.Common.Services
{
    /// <summary>
    /// The console's side of the server's update manager ("UpdateManager.svc"): it offers the
    /// waiting installers as products, has the server install them, and keeps each installer's
    /// status as the server's callbacks report it. One install run installs every waiting
    /// installer, so a product of a running or finished run is not installed again.
    /// </summary>
    public class UpdateManagerClient : WcfDuplexClient<IUpdateManagerContract>, IUpdateManagerCallbackContract
    {
        #region Fields

        private readonly Dictionary<string, InstallationStatus> m_statuses = new Dictionary<string, InstallationStatus>();
        private bool m_subscribed;

        #endregion

        #region Construction

        public UpdateManagerClient(WcfObjectFactory factory, Tracing tracer)
            : base(factory, "UpdateManager.svc", tracer)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// The products waiting to be installed; none when the server cannot be asked.
        /// </summary>
        public List<UpdateManagerProduct> GetProducts()
        {
            try
            {
                return Contract.GetLoadinInstallers().Select(name => new UpdateManagerProduct(name)).ToList();
            }
            catch (Exception e)
            {
                HandleError(e);
                return new List<UpdateManagerProduct>();
            }
        }

        /// <summary>
        /// Starts the install run that installs the product with every other waiting installer.
        /// </summary>
        /// <exception cref="InvalidOperationException">A run without this product is in progress.</exception>
        /// <exception cref="ArgumentException">The product's installer is no longer waiting.</exception>
        public void InstallProduct(UpdateManagerProduct product)
        {
            lock (m_statuses)
            {
                if (m_statuses.ContainsKey(product.Name))
                {
                    return;
                }
                if (m_statuses.ContainsValue(InstallationStatus.InProgress))
                {
                    throw new InvalidOperationException("An install is in progress.");
                }
            }
            try
            {
                if (!m_subscribed)
                {
                    Contract.Subscribe();
                    m_subscribed = true;
                }
                List<string> installers = Contract.GetLoadinInstallers();
                if (!installers.Contains(product.Name))
                {
                    throw new ArgumentException("No installer " + product.Name + " in the auto-install folder.");
                }
                lock (m_statuses)
                {
                    installers.ForEach(name => m_statuses[name] = InstallationStatus.InProgress);
                }
                Contract.InstallLoadins();
            }
            catch (ArgumentException)
            {
                throw;
            }
            catch (Exception e)
            {
                HandleError(e);
                lock (m_statuses)
                {
                    m_statuses[product.Name] = InstallationStatus.Failure;
                }
            }
        }

        /// <summary>
        /// InProgress until the server reported the product's result; Pending for a product not
        /// installed through this client.
        /// </summary>
        public InstallationStatus GetInstallStatus(UpdateManagerProduct product)
        {
            lock (m_statuses)
            {
                InstallationStatus status;
                return m_statuses.TryGetValue(product.Name, out status) ? status : InstallationStatus.Pending;
            }
        }

        public void OnLoadinStatusUpdate(UpdateManagerResult result)
        {
            InvokeCallback(result);
        }

        protected override void OnCallback(object state)
        {
            UpdateManagerResult result = (UpdateManagerResult)state;
            Tracer.Trace("Installer " + result.InstallerName + ": " + result.InstallationStatus);
            lock (m_statuses)
            {
                m_statuses[result.InstallerName] = result.InstallationStatus;
            }
        }

        protected override void ResetSubscriptions()
        {
            if (m_subscribed)
            {
                try
                {
                    Contract.Subscribe();
                }
                catch (Exception e)
                {
                    HandleError(e);
                }
            }
        }

        #endregion
    }
}
