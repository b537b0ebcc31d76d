using System;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// The core load-in's status items that the task processor reads to reach a workstation's
    /// agent.
    /// </summary>
    public static class StatusItemIdConstants
    {
        /// <summary>The workstation's machine name (string).</summary>
        public static readonly StatusItemId Name = new StatusItemId(ObvilixCoreConstants.CoreLoadinProductId, ObvilixCoreConstants.MachineNameCaption);

        /// <summary>True for a workstation found by discovery that has no agent report yet (bool).</summary>
        public static readonly StatusItemId IsDiscovered = new StatusItemId(ObvilixCoreConstants.CoreLoadinProductId, "IsDiscovered");

        /// <summary>The last event the agent reported (ECoreAgentEvent as int).</summary>
        public static readonly StatusItemId WksAgentLastEvent = new StatusItemId(ObvilixCoreConstants.CoreLoadinProductId, "WksAgentLastEvent");

        /// <summary>The port the agent listens on (int).</summary>
        public static readonly StatusItemId WksPortNo = new StatusItemId(ObvilixCoreConstants.CoreLoadinProductId, "WksPortNo");

        /// <summary>The network adapters as "ip/mac;ip/mac" (string).</summary>
        public static readonly StatusItemId IpAdapters = new StatusItemId(ObvilixCoreConstants.CoreLoadinProductId, "IpAdapters");

        /// <summary>The workstation's IP addresses for display (string).</summary>
        public static readonly StatusItemId Ips = new StatusItemId(ObvilixCoreConstants.CoreLoadinProductId, "Ips");
    }

    /// <summary>
    /// Events that a workstation's agent reports about itself.
    /// </summary>
    [Serializable]
    public enum ECoreAgentEvent
    {
        /// <summary>No event is known.</summary>
        Unknown = 0,

        /// <summary>The agent reported that its state is unknown; it is not taken as managed.</summary>
        WksAgentUnknownEvent = 3
    }
}
