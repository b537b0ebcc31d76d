using System;
using System.Collections.Generic;
using System.IO;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// The console half of the core load-in: the core's columns of the workstation lists, its
    /// console settings, icon, help and alert models.
    /// </summary>
    public partial class CoreLoadin
    {
        #region Fields

        /// <summary>The core's help page, shipped beside the program.</summary>
        private static readonly string s_helpFilepath = Path.Combine(ConsoleConstants.SnapinDllExecutionDir(), "ObvilixCoreHelp.htm");

        private readonly HelpContexts m_helpContexts = CoreHelpContexts();
        private ConsoleLoadinConfiguration m_consoleConfiguration = new CoreLoadinConsoleConfiguration();
        private List<StatusItemInfo> m_statusInfo;
        private static readonly string[] s_onlineStatusTexts = { "Offline", "Online", "Pending" };

        #endregion

        #region Loadin

        public override ConsoleLoadinConfiguration ConsoleConfiguration
        {
            get { return m_consoleConfiguration; }
            set { m_consoleConfiguration = value; }
        }

        public override HelpContexts HelpContexts
        {
            get { return m_helpContexts; }
        }

        public override string HelpFilepath
        {
            get { return s_helpFilepath; }
        }

        /// <summary>
        /// The alerts the core's agents raise, each mailed to the recipients set for it.
        /// </summary>
        public override IList<AlertModel> AlertModels
        {
            get
            {
                return new List<AlertModel>
                {
                    CoreAlertModel("Agent disabled", "The agent of a workstation was disabled", AlertModel.ESeverity.Critical),
                    CoreAlertModel("Low disk space", "A workstation's disk has little free space left", AlertModel.ESeverity.Warning)
                };
            }
        }

        public override IEnumerable<IconInfo> ProductIcons
        {
            get
            {
                IconInfo icon = new IconInfo();
                icon.icon = ConsoleResourceMgr.GetIcon("ObvilixCoreConsole16");
                icon.tag = "16x16";
                return new IconInfo[] { icon };
            }
        }

        /// <summary>
        /// The core's columns: the machine name first (the list's name column), the agent's
        /// version second, then the rest; the items the console only reads are hidden.
        /// </summary>
        public override IList<StatusItemInfo> StatusInfo
        {
            get
            {
                if (null == m_statusInfo)
                {
                    StatusItemOptions shown = StatusItemOptions.Visible | StatusItemOptions.Selectable;
                    m_statusInfo = new List<StatusItemInfo>
                    {
                        new StatusItemInfo(StatusItemIdConstants.Name, shown, "Name", String.Empty, "The workstation's machine name", StatusItemType.Text, 64),
                        new StatusItemInfo(WorkstationStatusExtensions.StatusItems.versionStatusItemId, shown, ConsoleResourceMgr.GetString("tag_cl_CoreWksAgentVersion"), String.Empty, "The version of the workstation's agent", StatusItemType.Text, 32),
                        new StatusItemInfo(WorkstationStatusExtensions.StatusItems.onlineOfflineStatusItemId, shown | StatusItemOptions.ConfigSetting, "Online Status", String.Empty, "Whether the agent answers", StatusItemType.Image, 32),
                        new StatusItemInfo(StatusItemIdConstants.Ips, shown, "IP Address", String.Empty, "The workstation's IP addresses", StatusItemType.Text, 128),
                        new StatusItemInfo(WorkstationStatusExtensions.StatusItems.lastCoreEventStatusItemId, StatusItemOptions.Hidden, "Last Event", String.Empty, "The last event the agent reported", StatusItemType.Int, 10),
                        new StatusItemInfo(StatusItemIdConstants.IsDiscovered, StatusItemOptions.Hidden, "Discovered", String.Empty, "Found by discovery, no agent report yet", StatusItemType.Boolean, 1),
                        new StatusItemInfo(StatusItemIdConstants.WksPortNo, StatusItemOptions.Hidden, "Agent Port", String.Empty, "The port the agent listens on", StatusItemType.Int, 5),
                        new StatusItemInfo(StatusItemIdConstants.IpAdapters, StatusItemOptions.Hidden, "Network Adapters", String.Empty, "The network adapters as ip/mac pairs", StatusItemType.Text, 256)
                    };
                }
                return m_statusInfo;
            }
        }

        /// <summary>The online status, an image item, as the state it shows.</summary>
        public override string GetStatusItemDisplayString(StatusItemInfo columnInfo, WorkstationStatus workstationStatus)
        {
            StatusItem item = workstationStatus[columnInfo.StatusItemId];
            if (StatusItemType.Image != columnInfo.ItemType || null == item || item.IsNull())
            {
                return base.GetStatusItemDisplayString(columnInfo, workstationStatus);
            }
            return s_onlineStatusTexts[Convert.ToInt32(item.Value)];
        }

        #endregion

        #region Methods

        /// <summary>
        /// The core's help topics: the sections of its help page for the core's nodes and dialogs.
        /// </summary>
        private static HelpContexts CoreHelpContexts()
        {
            HelpContexts contexts = new HelpContexts();
            Dictionary<string, ConsoleNode[]> sections = new Dictionary<string, ConsoleNode[]>
            {
                { "console", new[] { ConsoleNode.MMCRoot } },
                { "setup", new[] { ConsoleNode.CoreSetupProcess } },
                { "server", new[] { ConsoleNode.ServerNode } },
                { "users", new[] { ConsoleNode.EditUser } },
                { "workstations", new[] { ConsoleNode.OrgNode } },
                { "managed-workstations", new[] { ConsoleNode.ManagedWorkstationsNode } },
                { "workstation-actions", new[] { ConsoleNode.WorkstationsSelected, ConsoleNode.WorkstationsPluralSelected } },
                { "discovered-workstations", new[] { ConsoleNode.DiscoveredOrgNode, ConsoleNode.NetworkWorkstations } },
                { "groups", new[] { ConsoleNode.Group, ConsoleNode.ProductGroup } },
                { "ldap", new[] { ConsoleNode.LdapConnections, ConsoleNode.LDAPConnectionsScopeNode, ConsoleNode.LdapConnectionNode } },
                { "install-agent", new[] { ConsoleNode.InstallCoreAgent } },
                { "tasks", new[] { ConsoleNode.Tasks, ConsoleNode.Task, ConsoleNode.ActiveTasks, ConsoleNode.PastTasks } },
                { "scheduled-tasks", new[] { ConsoleNode.ScheduledTasks, ConsoleNode.Action_ScheduleTask } },
                { "alerts", new[] { ConsoleNode.Alerts, ConsoleNode.AlertsByAge, ConsoleNode.AlertsByCategory, ConsoleNode.AlertsByProduct, ConsoleNode.AlertsBySeverity, ConsoleNode.ALERT_STATUS } },
                { "reports", new[] { ConsoleNode.Reports, ConsoleNode.ConsoleReportNode } }
            };
            string page = new Uri(s_helpFilepath).AbsoluteUri + "#";
            foreach (KeyValuePair<string, ConsoleNode[]> section in sections)
            {
                foreach (ConsoleNode node in section.Value)
                {
                    contexts.ContextMap[node] = page + section.Key;
                }
            }
            return contexts;
        }

        private static AlertModel CoreAlertModel(string name, string description, AlertModel.ESeverity severity)
        {
            // The e-mail action, with no recipient yet.
            AlertBehaviour mail = new AlertBehaviour();
            mail.AddAction(AlertBehaviour.EActionType.SendEmailNotification, String.Empty);
            return new AlertModel(new AlertModelId(ObvilixCoreConstants.CoreLoadinProductId, name), name, description, severity, mail);
        }

        #endregion
    }
}
