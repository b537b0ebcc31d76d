using System;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// The kinds of console nodes and pages; an action lists the ones it is offered on, and help
    /// contexts are looked up by them.
    /// </summary>
    [Serializable]
    public enum ConsoleNode
    {
        Invalid = 0,
        MMCRoot = 1,
        FixedNode = MMCRoot,
        ServerNode = 2,
        OrgNode = 3,
        Group = 4,
        WorkstationGroup = Group,
        ProductGroup = 5,
        DiscoveredOrgNode,
        ManagedWorkstationsNode,
        WorkstationsNode,
        YourWorkstationsNode,
        WorkstationGroupsNode,
        WorkstationsSelected,
        WorkstationsPluralSelected,
        NetworkWorkstations,
        InstallCoreAgent,
        LdapConnections,
        LDAPConnectionsScopeNode,
        LdapConnectionNode,
        Tasks,
        Task,
        ActiveTasks,
        ScheduledTasks,
        PastTasks,
        JobManagement,
        ActionsNode,
        Action_ExecuteNow,
        Action_ScheduleTask,
        Action_ManageSession,
        Action_PowerManagement,
        Reports,
        ReportsNode,
        ConsoleReportNode,
        Report_ResultFlags,
        Report_NoResultFlags,
        Report_StatusFlags,
        Report_NoStatusFlags,
        Report_Channels,
        ResultsNode,
        ChannelsRootNode,
        Channels_Results_All,
        Channels_Results_GreenOnly,
        Channels_Results_YellowOnly,
        Channels_Results_RedOnly,
        StatusNode,
        Alerts,
        AlertsByAge,
        AlertsByCategory,
        AlertsByProduct,
        AlertsBySeverity,
        ALERT_STATUS,
        SecurityPolicyActionStatus,
        EditUser,
        CoreSetupProcess
    }
}
