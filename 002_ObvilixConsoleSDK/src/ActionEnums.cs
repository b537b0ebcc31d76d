using System;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// What an action needs and where the console offers it.
    /// </summary>
    [Flags]
    [Serializable]
    public enum ActionAttributes
    {
        None = 0,

        /// <summary>The action may be queued for a workstation that is offline.</summary>
        CanBeDisconnected = 0x1,
        CanBeSentToHandheld = 0x2,
        /// <summary>The workstation's user is told before the action runs.</summary>
        CoreAnnouncement = 0x4,

        /// <summary>
        /// The bits of PerformReboot and ShowMSCComponent of their own, so that every value of
        /// the attributes has names and travels to the consoles.
        /// </summary>
        PerformRebootFlag = 0x8,
        ShowMSCComponentFlag = 0x10,

        /// <summary>
        /// The action restarts the workstation through its agent; the console offers it for
        /// workstations with an agent, one or several.
        /// </summary>
        PerformReboot = PerformRebootFlag | ShowForManaged,
        RebootRequired = PerformReboot,

        /// <summary>The console offers the action for workstations with an agent, one or several.</summary>
        ShowMSCComponent = ShowMSCComponentFlag | ShowForManaged,
        DisableOnSafeMode = 0x20,
        /// <summary>The action may run on a workstation whose protection is on (frozen).</summary>
        FrozenTargetFriendly = 0x40,
        RequiresUnprotectedCoreUsingStandardWin32APIs = 0x80,
        RequiresUnprotectedCoreUsingNonWin32Native = 0x100,

        /// <summary>
        /// The console places a selection's actions that have it, in their load-in's submenu
        /// when there is one: every action has it.
        /// </summary>
        SeparateLoadinActions = 0,
        BeginGroup = 0x400,
        EndGroup = 0x800,

        /// <summary>Offered for a selection of several workstations.</summary>
        WorkstationGroup = 0x1000,
        /// <summary>Offered for a single selected workstation.</summary>
        WorkstationSelectedSingle = 0x2000,
        /// <summary>Offered for workstations with an agent.</summary>
        WorkstationManaged = 0x4000,
        /// <summary>Offered for workstations without an agent.</summary>
        WorkstationUnmanaged = 0x8000,
        ShowAlways = 0x10000,
        /// <summary>Offered while no workstation is selected.</summary>
        ValidWithoutSelection = 0x20000,

        /// <summary>Offered for workstations with an agent, one or several.</summary>
        ShowForManaged = ShowAlways | WorkstationGroup | WorkstationSelectedSingle | WorkstationManaged,

        /// <summary>Offered wherever workstations are selected, with or without an agent.</summary>
        AlwaysAvailable = ShowAlways | WorkstationGroup | WorkstationSelectedSingle | WorkstationManaged | WorkstationUnmanaged
    }

    /// <summary>
    /// The console menu an action belongs to.
    /// </summary>
    [Serializable]
    public enum ActionMenu
    {
        /// <summary>Actions on the selected managed workstations.</summary>
        ManagedSelectedWorkstationAction = 0,
        ScopeMenu = ManagedSelectedWorkstationAction,

        /// <summary>Tasks on managed workstations (install, upgrade...).</summary>
        ManagedWorkstationAction = 1,
        TaskMenu = ManagedWorkstationAction,

        ConfigurationAction = 2,
        ManagedSingleWorkstationAdvancedConfigurationAction = 3,

        ReportAction = 4,
        Report = ReportAction,
        Reports = ReportAction,

        UnmanagedWorkstationAction = 5
    }

    /// <summary>
    /// How a report action runs across servers.
    /// </summary>
    [Flags]
    [Serializable]
    public enum ReportAttributes
    {
        None = 0,
        MultipleSingleServerAction = 0x1
    }
}
