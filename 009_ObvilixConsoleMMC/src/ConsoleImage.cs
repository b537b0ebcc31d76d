using System;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// The console's small images in the order of the snap-in's image list, so that an image's
    /// value is its index; each names its icon in the assembly resources. The load-ins' icons
    /// follow them in the list.
    /// </summary>
    public enum ConsoleImage
    {
        [IconResourceName("blank")] blank,
        [IconResourceName("groups")] groups,
        [IconResourceName("folderClosed")] folderClosed,
        [IconResourceName("folderOpen")] folderOpen,
        [IconResourceName("folderClosedFilter")] folderClosedFilter,
        [IconResourceName("folderOpenFilter")] folderOpenFilter,
        [IconResourceName("workstation")] workstation,
        [IconResourceName("workstation_offline")] workstation_offline,
        [IconResourceName("workstation_static")] workstation_static,
        [IconResourceName("workstation_offline_static")] workstation_offline_static,
        [IconResourceName("workstation_pending")] workstation_pending,
        [IconResourceName("calendar")] calendar,
        [IconResourceName("clock")] clock,
        [IconResourceName("laptop")] laptop,
        [IconResourceName("laptop_offline")] laptop_offline,
        [IconResourceName("laptop_static")] laptop_static,
        [IconResourceName("laptop_offline_static")] laptop_offline_static,
        [IconResourceName("obvilix")] obvilix,
        [IconResourceName("ObvilixCoreConsole")] ObvilixCoreConsole,
        [IconResourceName("ObvilixCoreConsole16x16")] ObvilixCoreConsole16x16,
        [IconResourceName("ObvilixCoreConsole48322416")] ObvilixCoreConsole48322416,
        [IconResourceName("workstations")] workstations,
        [IconResourceName("managedWorkstations")] managedWorkstations,
        [IconResourceName("tasks")] tasks,
        [IconResourceName("task")] task,
        [IconResourceName("discoveredWorkstations")] discoveredWorkstations,
        [IconResourceName("networkNeighborhood")] networkNeighborhood,
        [IconResourceName("discoveredDomain")] discoveredDomain,
        [IconResourceName("LDAP_Connections")] LDAP_Connections,
        [IconResourceName("userGroupWorkstation_Static")] userGroupWorkstation_Static,
        [IconResourceName("userGroupWorkstation_Dynamic")] userGroupWorkstation_Dynamic,
        [IconResourceName("userGroupWorkstation_StaticDynamic")] userGroupWorkstation_StaticDynamic,
        [IconResourceName("LDAP_Connection")] LDAP_Connection,
        [IconResourceName("refreshing")] refreshing,
        [IconResourceName("CoreServer_Connected")] CoreServer_Connected,
        [IconResourceName("CoreServer_Disconnected")] CoreServer_Disconnected,
        [IconResourceName("workstation_server")] workstation_server,
        [IconResourceName("workstation_server_offline")] workstation_server_offline,
        [IconResourceName("workstation_server_static")] workstation_server_static,
        [IconResourceName("workstation_server_offline_static")] workstation_server_offline_static,
        [IconResourceName("reports")] reports,
        [IconResourceName("EmailReport")] EmailReport,
        [IconResourceName("alerts")] alerts,
        [IconResourceName("alertStatusNew")] alertStatusNew,
        [IconResourceName("alertStatusAcknowledged")] alertStatusAcknowledged,
        [IconResourceName("alertStatusClosed")] alertStatusClosed,
        [IconResourceName("alertSeverityLow")] alertSeverityLow,
        [IconResourceName("alertSeverityMedium")] alertSeverityMedium,
        [IconResourceName("alertSeverityHigh")] alertSeverityHigh,
        [IconResourceName("taskStatus_Failed_Red")] taskStatus_Failed_Red,
        [IconResourceName("taskStatus_All")] taskStatus_All,
        [IconResourceName("taskStatus_Pending")] taskStatus_Pending,
        [IconResourceName("taskStatus_Active")] taskStatus_Active,
        [IconResourceName("taskStatus_Success")] taskStatus_Success,
        [IconResourceName("taskStatus_Failed")] taskStatus_Failed,
        [IconResourceName("history")] history,
        [IconResourceName("active")] active,
        [IconResourceName("actionOnce")] actionOnce,
        [IconResourceName("actionRepeat")] actionRepeat,
        [IconResourceName("scheduleAction")] scheduleAction,
        [IconResourceName("configure")] configure,
        [IconResourceName("deleteAll")] deleteAll,
        [IconResourceName("deleteFromDatabase")] deleteFromDatabase,
        [IconResourceName("wakeup")] wakeup,

        ActionsP0 = tasks,
        ActiveTasks = active,
        ScheduledTasks = actionOnce,
        ScheduledRepeatingTasks = actionRepeat,
        Log = history,
        Reports = reports,
        Delete = deleteAll,
        ShowSystemTasks = configure
    }

    /// <summary>Images of the report nodes.</summary>
    public enum ObvilixCoreIconIndices
    {
        HTMLReport = ConsoleImage.reports,
        mail = ConsoleImage.EmailReport
    }

    /// <summary>Images of the LDAP nodes.</summary>
    public enum ImageResourceIndex
    {
        ImageIndexLdapGroup = ConsoleImage.LDAP_Connections
    }

    /// <summary>Images of the workstations of the product group lists.</summary>
    public static class ImageHelper
    {
        public const int computerGrey_WhiteCard = (int)ConsoleImage.workstation;
    }
}
