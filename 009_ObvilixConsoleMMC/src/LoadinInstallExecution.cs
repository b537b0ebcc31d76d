/*
 * Installs one product through the core service's update manager and blocks until it ends or times
 * out. ApplySettings disconnects the client, starts the install, then polls its status every 10
 * seconds for up to 3 minutes. It updates Text at each stage so the page can show progress. It
 * returns true only when success is reported; a refused start, a failure or a timeout returns
 * false.
 */
using System;
using System.Text;
using Obvilix.Common.Services;
using Obvilix.Console.SDK.UpdateManager;

namespace Obvilix.Console.MMC
{
    class LoadinInstallExecution : SetupPageExecution
    {
        UpdateManagerProduct Product { get; set; }
        CoreServiceClient Core { get; set; }

        Common.Tracing m_Tracer = new Common.Tracing("CoreSetup", "LoadinInstallExecution");

        static TimeSpan InstallTimeout
        {
            get { return TimeSpan.FromMinutes(3); }
        }

        static TimeSpan InstallLoopSleep
        {
            get { return TimeSpan.FromSeconds(10); }
        }

        public LoadinInstallExecution(CoreServiceClient coreClient, UpdateManagerProduct product)
            : base(null)
        {
            this.Core = coreClient;
            this.Product = product;
            Text = string.Format(Common.ConsoleResourceMgr.GetString("tag_coresetup_loadin_install"), Product.Name);
        }

        public override bool ApplySettings()
        {
            // Only these two exception types are turned into a false result with a message; any
            // other exception from starting the install propagates to the caller.
            try
            {
                Text = string.Format(Common.ConsoleResourceMgr.GetString("tag_coresetup_loadin_installing"), Product.Name);
                Core.Disconnect();
                Core.UpdateManager.InstallProduct(Product);
            }
            catch (InvalidOperationException)
            {
                Text = string.Format(Common.ConsoleResourceMgr.GetString("tag_coresetup_loadin_already_in_progress"), Product.Name);
                return false;
            }
            catch (ArgumentException)
            {
                Text = string.Format(Common.ConsoleResourceMgr.GetString("tag_coresetup_loadin_file_not_found"), Product.Name);
                return false;
            }

            InstallationStatus installStatus = InstallationStatus.InProgress;
            DateTime timeout = DateTime.Now + InstallTimeout;

            // It sleeps before the first poll, so even a fast install takes at least 10 seconds,
            // and about 18 polls fit in 3 minutes. The deadline is checked only before each sleep,
            // so the wait can overrun by up to one sleep plus the final status call.
            while (installStatus == InstallationStatus.InProgress && DateTime.Now < timeout)
            {
                System.Threading.Thread.Sleep(InstallLoopSleep);
                installStatus = Core.UpdateManager.GetInstallStatus(Product);
            }

            switch (installStatus)
            {
                case InstallationStatus.Success:
                    Text = string.Format(Common.ConsoleResourceMgr.GetString("tag_coresetup_loadin_install_success"), Product.Name);
                    break;

                case InstallationStatus.Failure:
                    Text = string.Format(Common.ConsoleResourceMgr.GetString("tag_coresetup_loadin_install_fail"), Product.Name);
                    break;

                // Still in progress after the loop means the deadline passed. The status is
                // rewritten to Failure so the method returns false, and the timeout span fills the
                // message's second format slot.
                case InstallationStatus.InProgress:
                    Text = string.Format(Common.ConsoleResourceMgr.GetString("tag_coresetup_loadin_install_timeout"), Product.Name, InstallTimeout);
                    installStatus = InstallationStatus.Failure;
                    break;

                default:
                    // Any status other than the three handled values throws instead of returning.
                    throw new ArgumentException("Unkown install status value: " + installStatus.ToString());
            }

            return installStatus == InstallationStatus.Success;
        }
    }
}
