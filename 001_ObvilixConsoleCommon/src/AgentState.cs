using System;

namespace Obvilix.Console.Common
{
    /// <summary>
    /// The state of a workstation's agent as the console sees it. The states that a selection
    /// shares with <see cref="ManagementState"/> have its values (Undefined is its Unknown), so
    /// the combined state of a selection converts to a ManagementState by a cast.
    /// </summary>
    [Flags]
    [Serializable]
    public enum AgentState
    {
        None = 0,

        /// <summary>No status is known yet (a status update may be pending).</summary>
        Undefined = 0x01,

        /// <summary>The agent reports to this server.</summary>
        Managed = 0x02,

        IsUnmanaged = 0x04,
        UnManaged = 0x08,

        /// <summary>No agent reports: the workstation was only discovered, or never reported.</summary>
        Unmanaged = IsUnmanaged | UnManaged,

        /// <summary>An agent was installed but has not reported yet.</summary>
        Deployed = 0x10,

        /// <summary>The agent reported that it was disabled.</summary>
        IsAgentDisabled = 0x20,

        /// <summary>The workstation is the Core Server's own machine.</summary>
        IsCore = 0x40,

        ManagedMask = Managed | Deployed
    }
}
