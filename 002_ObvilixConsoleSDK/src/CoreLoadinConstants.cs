using System;
using System.Reflection;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// The actions of the core load-in, and where its agent methods are.
    /// </summary>
    public static class CoreLoadinConstants
    {
        /// <summary>Asks the agent to report the workstation's status now.</summary>
        public static readonly ActionId getStatusActionId = new ActionId(ObvilixCoreConstants.CoreLoadinProductId, "GetStatus");

        /// <summary>Checks whether the workstation's agent answers.</summary>
        public static readonly ActionId checkWksOnlineStatusActionId = new ActionId(ObvilixCoreConstants.CoreLoadinProductId, "CheckWksOnlineStatus");

        /// <summary>Wakes the workstation with Wake-on-LAN.</summary>
        public static readonly ActionId wakeupActionId = new ActionId(ObvilixCoreConstants.CoreLoadinProductId, "Wakeup");

        /// <summary>Installs the agent on a workstation found by discovery.</summary>
        public static readonly ActionId pushAgentActionId = new ActionId(ObvilixCoreConstants.CoreLoadinProductId, "PushAgent");

        /// <summary>Opens a remote session on the workstation.</summary>
        public static readonly ActionId remoteConnectActionId = new ActionId(ObvilixCoreConstants.CoreLoadinProductId, "RemoteConnect");

        /// <summary>Takes the workstation over from another Core Server.</summary>
        public static readonly ActionId takeOverWorkstationActionId = new ActionId(ObvilixCoreConstants.CoreLoadinProductId, "TakeOverWorkstation");

        /// <summary>The report of the workstations' core status.</summary>
        public static readonly ActionId workstationsReportActionId = new ActionId(ObvilixCoreConstants.CoreLoadinProductId, "WorkstationsReport");

        /// <summary>The class of the agent's core methods.</summary>
        public const string AgentClassPath = "root\\Obvilix|Core|";

        public static string AssemblyVersion
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }
    }
}
