using System;
using System.Collections.Generic;
using System.Globalization;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// The core load-in: the Obvilix Core product itself, with the core's actions on
    /// workstations (status, online check, wake-up, agent install, remote connection, take-over),
    /// the core privileges and the core roles. This part is the server half.
    /// </summary>
    public partial class CoreLoadin : Loadin, IActionHandler
    {
        #region Fields

        private readonly ProductInfo m_productInfo;
        private readonly List<Privilege> m_privileges = new List<Privilege>();
        private readonly List<PrivilegeGroup> m_privilegeGroups = new List<PrivilegeGroup>();
        private readonly List<ActionInfo> m_actions = new List<ActionInfo>();
        private ServerLoadinConfiguration m_serverConfiguration;
        private INetworkCommunication m_netComm;

        #endregion

        #region Construction

        public CoreLoadin()
        {
            ProductId core = ObvilixCoreConstants.CoreLoadinProductId;
            VersionNumber version = new VersionNumber(CoreLoadinConstants.AssemblyVersion);
            m_productInfo = new ProductInfo(core, "Obvilix Core", EReleaseType.FullRelease, new DateTime(0), version,
                version, null, String.Empty, "Manages workstations through their agents.", String.Empty, "Obvilix Core Agent");

            Privilege createTask = AddPrivilege("canCreateTask", "Run actions on workstations");
            Privilege modifyTask = AddPrivilege("canModifyTask", "Change and delete other users' tasks");
            Privilege modifyGroup = AddPrivilege("canModifyGroup", "Create, change and delete groups");
            Privilege removeFromDatabase = AddPrivilege("canRemoveFromDatabase", "Remove workstations from the database");
            Privilege modifyAlertState = AddPrivilege("canModifyAlertState", "Change the state of alerts");
            Privilege manageLdap = AddPrivilege("canManageLdap", "Manage LDAP connections");
            Privilege configAgent = AddPrivilege("configAgent", "Configure and install agents");
            Privilege manageUsers = AddPrivilege("canManageUsers", "Manage users and roles");
            Privilege viewServer = AddPrivilege("canViewPropertiesServer", "View the server's properties");
            Privilege editServer = AddPrivilege("canEditPropertiesServer", "Change the server's properties");
            Privilege viewDatabase = AddPrivilege("canViewPropertiesDatabase", "View the database properties");
            Privilege editDatabase = AddPrivilege("canEditPropertiesDatabase", "Change the database properties");
            Privilege viewWol = AddPrivilege("canViewPropertiesWol", "View the Wake-on-LAN web service properties");
            Privilege editWol = AddPrivilege("canEditPropertiesWol", "Change the Wake-on-LAN web service properties");
            Privilege exportCertificate = AddPrivilege("canExportCertificate", "Export the server certificate");
            Privilege importCertificate = AddPrivilege("canImportCertificate", "Import a server certificate");

            List<Privilege> user = new List<Privilege> { createTask, viewServer, viewDatabase, viewWol };
            List<Privilege> powerUser = new List<Privilege>(user) { modifyTask, modifyGroup, removeFromDatabase, modifyAlertState, manageLdap, configAgent };
            m_privilegeGroups.Add(new PrivilegeGroup("Guest", core.ToString(), "Guest"));
            m_privilegeGroups.Add(new PrivilegeGroup("User", core.ToString(), "User", user));
            m_privilegeGroups.Add(new PrivilegeGroup("PowerUser", core.ToString(), "Power User", powerUser));
            m_privilegeGroups.Add(new PrivilegeGroup("Administrator", core.ToString(), "Administrator", m_privileges));

            ActionAttributes managed = ActionAttributes.ShowAlways | ActionAttributes.WorkstationGroup | ActionAttributes.WorkstationSelectedSingle | ActionAttributes.WorkstationManaged;
            ActionBehaviour once = new ActionBehaviour();
            once.EnableCustomActionBehaviour = false;

            AddAction(CoreLoadinConstants.getStatusActionId, "Refresh status", "Asks the agents to report the workstations' status now.",
                ActionMenu.ManagedSelectedWorkstationAction, managed, once, createTask);
            AddAction(CoreLoadinConstants.checkWksOnlineStatusActionId, "Check online status", "Checks whether the workstations' agents answer.",
                ActionMenu.ManagedSelectedWorkstationAction, managed | ActionAttributes.FrozenTargetFriendly, once, createTask);
            AddAction(CoreLoadinConstants.wakeupActionId, "Wake up", "Wakes the workstations with Wake-on-LAN.",
                ActionMenu.ManagedSelectedWorkstationAction, ActionAttributes.AlwaysAvailable | ActionAttributes.CanBeDisconnected | ActionAttributes.FrozenTargetFriendly,
                new ActionBehaviour(), createTask);
            AddAction(CoreLoadinConstants.pushAgentActionId, "Install agent", "Installs the agent on the workstations.",
                ActionMenu.ManagedSelectedWorkstationAction, ActionAttributes.ShowAlways | ActionAttributes.WorkstationGroup | ActionAttributes.WorkstationSelectedSingle | ActionAttributes.WorkstationUnmanaged,
                once, configAgent);
            AddAction(CoreLoadinConstants.remoteConnectActionId, "Remote connect", "Opens a remote session on the workstation.",
                ActionMenu.ManagedSelectedWorkstationAction, ActionAttributes.ShowAlways | ActionAttributes.WorkstationSelectedSingle | ActionAttributes.WorkstationManaged,
                once, createTask);
            AddAction(CoreLoadinConstants.takeOverWorkstationActionId, "Take over workstation", "Makes this Core Server manage the workstations.",
                ActionMenu.ConfigurationAction, managed, new ActionBehaviour(), configAgent);
            AddAction(CoreLoadinConstants.workstationsReportActionId, "Workstation Status", "Lists the workstations with their address, online state and agent version.",
                ActionMenu.ReportAction, managed | ActionAttributes.SeparateLoadinActions, once, createTask);
        }

        #endregion

        #region Loadin

        public override ProductInfo ProductInfo
        {
            get { return m_productInfo; }
        }

        public override ICollection<ActionInfo> Actions
        {
            get { return m_actions; }
        }

        public override IList<Privilege> ProductPrivileges
        {
            get { return m_privileges; }
        }

        public override IList<PrivilegeGroup> DefaultPrivilegeGroups
        {
            get { return m_privilegeGroups; }
        }

        public override ServerLoadinConfiguration ServerConfiguration
        {
            get { return m_serverConfiguration; }
            set { m_serverConfiguration = value; }
        }

        #endregion

        #region IActionHandler

        public void Initialize(CultureInfo localeInfo, INetworkCommunication netComm)
        {
            m_netComm = netComm;
        }

        public ActionProcessor GetActionProcessor(ActionId actionId)
        {
            if (actionId.Equals(CoreLoadinConstants.checkWksOnlineStatusActionId))
            {
                return new CheckWksStatusActionProcessor(m_netComm);
            }
            if (actionId.Equals(CoreLoadinConstants.wakeupActionId))
            {
                return new WakeupActionProcessor(m_netComm);
            }
            if (actionId.Equals(CoreLoadinConstants.pushAgentActionId))
            {
                return new PushAgentActionProcessor(this, m_netComm);
            }
            if (null != GetActionInfo(actionId))
            {
                return new CoreAgentActionProcessor(actionId, m_netComm);
            }
            return null;
        }

        /// <summary>
        /// The core puts no condition on the actions of any product.
        /// </summary>
        public bool OkToProcessAction(TaskActionParams taskActionParams, WorkstationId workstationId, WorkstationStatus workstationStatus, out TaskActionResult failureResult)
        {
            failureResult = null;
            return true;
        }

        #endregion

        #region Methods

        private Privilege AddPrivilege(string name, string displayName)
        {
            Privilege privilege = new Privilege(ObvilixCoreConstants.CoreLoadinProductId, name, displayName, displayName);
            m_privileges.Add(privilege);
            return privilege;
        }

        private void AddAction(ActionId actionId, string displayName, string description, ActionMenu menu,
            ActionAttributes attributes, ActionBehaviour behaviour, Privilege privilege)
        {
            m_actions.Add(new ActionInfo(ObvilixCoreConstants.CoreLoadinProductId, actionId, displayName, description, menu,
                attributes, behaviour, new List<ConsoleNode>(), ReportAttributes.None, actionId.ToString(), privilege));
        }

        #endregion
    }
}
