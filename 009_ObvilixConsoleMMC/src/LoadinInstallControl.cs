/*
 * Setup step that installs one update-manager product. GetExecution hands the work to a
 * LoadinInstallExecution bound to the setup's core service client. PopulateConfigurationComplete
 * adds a summary row labelled with the product name.
 */
using System;
using System.Collections.Generic;
using Obvilix.Common.Services;

namespace Obvilix.Console.MMC
{
    class LoadinInstallControl : CoreSetupStateBase
    {
        private UpdateManagerProduct Product { get; set; }

        public LoadinInstallControl(CoreSetupForm setup, UpdateManagerProduct product) : base(CoreSetupStepsNames.LoadinInstall, setup)
        {
            Product = product;
        }

        public override SetupPageExecution GetExecution()
        {
            Tracer.Trace(
                $"About to create a loadin install execution for {this.Product.Name}"
            );
            return new LoadinInstallExecution(Setup.CoreSrvNode.CoreService, Product);
        }

        public override void PopulateConfigurationComplete(Dictionary<string, string> items, ConfigurationCompleteSettings settings)
        {
            string label = string.Format(Common.ConsoleResourceMgr.GetString("tag_coresetup_loadin_install"), Product.Name);
            string value = Common.ConsoleResourceMgr.GetString("tag_um_ResultSuccess");

            // The value is the success text no matter what the execution returned, and
            // Dictionary.Add throws if the same label is already present.
            items.Add(label, value);
        }
    }
}
