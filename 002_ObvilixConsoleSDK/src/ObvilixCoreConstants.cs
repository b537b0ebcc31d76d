using System;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Fixed values of the core load-in: its product id, its privileges, actions and status items
    /// that the console refers to by name.
    /// </summary>
    public static class ObvilixCoreConstants
    {
        /// <summary>
        /// The product id of the core load-in (workstation status, the agent, reports).
        /// </summary>
        public static readonly ProductId CoreLoadinProductId = new ProductId("{b6267655-c0de-4057-b801-f9ff8612a9c9}");

        /// <summary>
        /// The console action "add a sub-organization"; like every console action tag it carries
        /// the console's product id (ConsoleConstants.ConsoleProductId).
        /// </summary>
        public const string AddSubOrg = "{68ff6b32-cce5-474d-8adc-5539dcd5eb9d}:AddSubOrg";

        /// <summary>
        /// The core privilege to configure agents and organizations.
        /// </summary>
        public const string ConfigAgent = "canConfigAgent";

        /// <summary>
        /// Name of the core status item that holds the workstation's machine name.
        /// </summary>
        public const string MachineNameCaption = "MachineName";

        /// <summary>
        /// Marks an action that is valid without a workstation selection (console side).
        /// </summary>
        public const ActionAttributes NonSelectionValidAction_MMC = ActionAttributes.ValidWithoutSelection;

        public static readonly ActionId printReportActionId = new ActionId(CoreLoadinProductId, "PrintReport");
        public static readonly ActionId emailReportActionId = new ActionId(CoreLoadinProductId, "EmailReport");
    }
}
