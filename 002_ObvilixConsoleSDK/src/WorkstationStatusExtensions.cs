using System;
using Obvilix.Common.Services;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// The values of the core load-in's online status item, an image item.
    /// </summary>
    public enum EWksOnlineStatus
    {
        Offline = 0,
        Online = 1,

        /// <summary>A check of the workstation is queued or running.</summary>
        PendingRefresh = 2
    }

    /// <summary>
    /// Reads what the core load-in's status items tell of a workstation. A workstation is
    /// reported once its agent sent the core status (the core "Version" item has a value); it is
    /// managed when it is reported, not merely discovered, and its agent's last core event is not
    /// AgentDisabledEvent.
    /// </summary>
    public static class WorkstationStatusExtensions
    {
        /// <summary>The last core event of an agent that was disabled.</summary>
        public const int AgentDisabledEvent = 1302;

        /// <summary>
        /// The core load-in's status items that the console reads and writes.
        /// </summary>
        public static class StatusItems
        {
            public static readonly StatusItemId onlineOfflineStatusItemId = new StatusItemId(ObvilixCoreConstants.CoreLoadinProductId, "OnlineStatus");
            public static readonly StatusItemId versionStatusItemId = new StatusItemId(ObvilixCoreConstants.CoreLoadinProductId, "Version");
            public static readonly StatusItemId lastCoreEventStatusItemId = new StatusItemId(ObvilixCoreConstants.CoreLoadinProductId, "LastCoreEvent");
        }

        public static bool IsReported(this WorkstationStatus status)
        {
            return HasValue(status, StatusItems.versionStatusItemId);
        }

        public static bool IsDiscovered(this WorkstationStatus status)
        {
            StatusItem item = status[StatusItemIdConstants.IsDiscovered];
            return null != item && !item.IsNull() && Convert.ToBoolean(item.Value);
        }

        public static bool IsAgentDisabled(this WorkstationStatus status)
        {
            StatusItem item = status[StatusItems.lastCoreEventStatusItemId];
            return null != item && !item.IsNull() && Convert.ToInt32(item.Value) == AgentDisabledEvent;
        }

        public static bool IsManaged(this WorkstationStatus status)
        {
            return status.IsReported() && !status.IsDiscovered() && !status.IsAgentDisabled();
        }

        /// <summary>
        /// The agent state the status shows: Managed, IsAgentDisabled, or Unmanaged.
        /// </summary>
        public static AgentState GetAgentState(this WorkstationStatus status)
        {
            if (status.IsManaged())
            {
                return AgentState.Managed;
            }
            return status.IsReported() && !status.IsDiscovered() ? AgentState.IsAgentDisabled : AgentState.Unmanaged;
        }

        /// <summary>
        /// True when the workstation is the Core Server's machine: its machine name is the
        /// configured host name, or that name's first label.
        /// </summary>
        public static bool IsCoreServer(this WorkstationStatus status, CoreConfiguration core)
        {
            StatusItem name = status[StatusItemIdConstants.Name];
            if (null == core || String.IsNullOrEmpty(core.HostName) || null == name || name.IsNull())
            {
                return false;
            }
            string machine = name.ToString();
            return String.Equals(machine, core.HostName, StringComparison.OrdinalIgnoreCase)
                || String.Equals(machine, core.HostName.Split('.')[0], StringComparison.OrdinalIgnoreCase);
        }

        private static bool HasValue(WorkstationStatus status, StatusItemId id)
        {
            StatusItem item = status[id];
            return null != item && !item.IsNull();
        }
    }
}
