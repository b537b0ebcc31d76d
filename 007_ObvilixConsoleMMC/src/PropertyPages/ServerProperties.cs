/*
 * Backs a console property page where an enterprise key, a server license key and a customization
 * code are edited, and writes them into the shared configuration object on OK or Apply. Key values
 * are encrypted before they are stored. When a key is stored, two more steps follow. The license
 * group's filter is rebuilt from the plain keys, and one license-setting task is queued for the
 * group members that qualify. The order matters: the task reads the newly encrypted keys back from
 * m_DFConfigData and decrypts them. The modified flags, set from outside through the public
 * properties, decide which saves run.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;

using Obvilix.Console.SDK;
using Obvilix.Console.Common;

using Obvilix.Console.SDK.Groups;
using Obvilix.Console.SDK.Datastore;
namespace Obvilix.Console.MMC.PropertyPages
{
    public class ServerProperties : CoreServerPropertyPage
    {
       
        /// <summary>
        /// Taken from the base class's ConfigurationData after construction. Stored keys here are
        /// encrypted, and every save goes through the console's SaveConfiguration.
        /// </summary>
        private DFLoadinServerConfiguration m_DFConfigData;
        private ICoreConsole m_ownerConsole;
        private ServerPropertiesControl m_ServerControl;
        /// <summary>
        /// Read by SaveLicenseKey. While false, no key is saved, no group is updated and no task is
        /// queued.
        /// </summary>
        private bool m_bIsLicenseApplied = false;
        private bool m_bIsCustCodeApplied = false;

        public ServerProperties(ICoreConsole i_ownerConsole, string i_strVersion, DFLoadinServerConfiguration i_ConfigData, List<Privilege> viewPrivs, List<Privilege> editPrivs)
            : base(i_ConfigData)
        {
            m_DFConfigData = (DFLoadinServerConfiguration)ConfigurationData;
            Title = DFLoadinResourceMgr.GetString("tag_wlv_ProductName");
            m_ownerConsole = i_ownerConsole;
            // The control receives this page and the same configuration instance, so the page and
            // the control read and write one shared object.
            m_ServerControl = new ServerPropertiesControl(i_ownerConsole, this, i_strVersion, m_DFConfigData);
            
            Control = m_ServerControl;
            
            m_requiredEditPrivileges = editPrivs;
            m_requiredViewPrivileges = viewPrivs;
        }

        #region Overriden methods

        /// <summary>
        /// Keeps the displayed values in step when the configuration object changes under the page.
        /// </summary>
        protected override void ConfigChanged()
        {
            if (m_ServerControl != null)
            {
                m_ServerControl.RefreshData(true);
            }
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
        }

        /// <summary>
        /// License follow-up runs only when SaveLicenseKey stored at least one key. The
        /// customization code is saved independently, and Apply always reports success.
        /// </summary>
        protected override bool OnApply()
        {
            if (SaveLicenseKey())
            {
                UpdateLicenseGroupFilter();
                EnqueueSetLicenseTakRequired();
            }
            SaveCustomizationCode();
            return true;
        }

        /// <summary>
        /// The value is copied from the control as it stands, with no encryption here.
        /// GetDecryptedCode later treats the stored value as encrypted.
        /// </summary>
        private void SaveCustomizationCode()
        {
            if (CustomizationCodeModified)
            {
                m_DFConfigData.CustmizationCode = m_ServerControl.CustomizationCode;
                m_ownerConsole.SaveConfiguration(m_DFConfigData);
            }
        }
        /// <summary>
        /// Returns silently if the license group is not found under the loadin group or has no
        /// workstations. Otherwise it hands the group members to EnqueueAutoLicenseTaskOnWks.
        /// </summary>
        public void EnqueueSetLicenseTakRequired()
        {
          
            IWorkstationGroupsManager groupManager = m_ownerConsole.GroupsManager;
            GroupId licenseGroupId;
            if (!IsGroupExist(groupManager, DFLoadInConstants.DFLicenseGroupName, out licenseGroupId))
                return;
            GroupContents content = groupManager.GetGroupContents(licenseGroupId);
            
            if (content != null && content.Workstations.Count > 0)
            {
                EnqueueAutoLicenseTaskOnWks(content.Workstations);
            }

           
        }

        /// <summary>
        /// Narrows the list to workstations that can take a license and queues one immediate task
        /// for all of them. A workstation is skipped when its last-event status parses as an int
        /// equal to ACTIVE_GROUP_LOG or STNadaNotMaintained. A missing, null, DBNull or non-numeric
        /// status does not skip it. Any exception ends the method without queuing anything.
        /// </summary>
        private void EnqueueAutoLicenseTaskOnWks(List<WorkstationId> wksIdList)
        {
            try
            {
                if (wksIdList.Count < 1) 
                    return;
                TaskActionParams param = null;

                DFLicenseKeyActionParam dfAutoLicenseParam = null;
                WksInfoHelper wksInfoHelper = new WksInfoHelper(m_ownerConsole.CreateDataStoreAccessHelper());
                ////prepare all wksLists which are not in group-log mode
                List<WorkstationId> wksEnterpriseLicenseList = new List<WorkstationId>();
                DataStoreAccessHelper datastoreAccess = m_ownerConsole.CreateDataStoreAccessHelper();
                 StatusDataResult statusResult = datastoreAccess.GetStatusData(wksIdList);
                
                foreach (WorkstationId wksId in wksIdList)
                {
                    bool bGroupLogMode = false;
                    StatusItem item = statusResult.Data[wksId][DFLoadInConstants.m_sidDFLastEvent];
                    if ((item != null) && (item.Value != null) && !(item.Value is DBNull))
                    {
                        int nStatus = -1;
                        if (int.TryParse(item.Value.ToString(), out nStatus))
                        {
                            if (nStatus == (int)DFStatus.ACTIVE_GROUP_LOG || nStatus == (int)DFStatus.STNadaNotMaintained)
                                bGroupLogMode = true;
                        }
                    }
                    if (!bGroupLogMode)
                    {
                        // Server OS machines need a stored server key, and all others need a
                        // stored enterprise key. Example: only the enterprise key is set and the
                        // status is missing. A desktop machine is kept, while a server machine is
                        // dropped.
                        if (IsWorkstationOSIsServer(wksId, wksInfoHelper))
                        {
                            if (!string.IsNullOrEmpty(m_DFConfigData.DFServerLicenseKey))
                                wksEnterpriseLicenseList.Add(wksId);
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(m_DFConfigData.DFEnterpriseLicenseKey))
                                wksEnterpriseLicenseList.Add(wksId);
                        }
                    }
                }
                // All kept workstations share one task. If AutoLicenseDFClient produces no
                // parameters, nothing is queued.
                if (wksEnterpriseLicenseList.Count >= 1)
                {
                    TaskWorkstations wks = m_ownerConsole.TaskProcessor.Factory.CreateTaskWorkstations(wksEnterpriseLicenseList);
                    //need to check if autolicense key exists
                    if (AutoLicenseDFClient(wks.WorkstationIds, ref dfAutoLicenseParam))
                    {
                        param = dfAutoLicenseParam;
                        param.TaskName = "SetLicenseKey";

                        Task autoLicenseTask = m_ownerConsole.TaskProcessor.Factory.CreateTask(param, wks, ETaskTense.Immediate);

                        if (autoLicenseTask != null)
                        {

                            m_ownerConsole.TaskProcessor.EnqueueTask(autoLicenseTask);

                        }

                    }
                }

            }
            catch (Exception)
            {
               
            }
        }

        /// <summary>
        /// Returns true only for the three server OS types listed. A null id or InvalidOSType gives
        /// false.
        /// </summary>
        private bool IsWorkstationOSIsServer(WorkstationId i_wksId, WksInfoHelper i_wksInfoHelper)
        {
            bool b = false;

            if (i_wksId == null)
                return b;

            WksOsInfo wksOsInfo = i_wksInfoHelper.GetWorkstationOsInfo(i_wksId);
            if (wksOsInfo.OsType != OsType.InvalidOSType)
            {
                if (wksOsInfo.OsType == OsType.WinServer2003 || wksOsInfo.OsType == OsType.WinServer2008 || wksOsInfo.OsType == OsType.WinServer2008R2)
                {
                    b = true;
                }
            }
            return b;
        }

        /// <summary>
        /// Decrypts both stored keys and builds the task parameters from the plain keys and the
        /// decrypted customization code. Returns false and leaves o_param untouched when both
        /// stored keys are empty or both decrypt to empty strings.
        /// </summary>
        private bool AutoLicenseDFClient(List<WorkstationId> selectedWorkstations, ref DFLicenseKeyActionParam o_param)
        {
            bool b = false;


            if (!string.IsNullOrEmpty(m_DFConfigData.DFServerLicenseKey) || !string.IsNullOrEmpty(m_DFConfigData.DFEnterpriseLicenseKey))
            {
                string strEnterpriseKey = "";
                string strServerKey = "";
                MsiHelper.DecryptString(m_DFConfigData.DFEnterpriseLicenseKey, ref strEnterpriseKey);
                MsiHelper.DecryptString(m_DFConfigData.DFServerLicenseKey, ref strServerKey);

                if (!string.IsNullOrEmpty(strEnterpriseKey) || !string.IsNullOrEmpty(strServerKey))
                {
                     o_param = new DFLicenseKeyActionParam(DFLoadInConstants.SetDFLicenseActionId, strEnterpriseKey, strServerKey, GetDecryptedCode());
                    b = true;

                }
            }
            
            return b;
        }

        /// <summary>
        /// Both paths return originalCode. With no stored code this is the empty string; otherwise
        /// it is whatever DecryptString left in the ref argument.
        /// </summary>
        private string GetDecryptedCode()
        {
            string originalCode = "";
            if (!string.IsNullOrEmpty(m_DFConfigData.CustmizationCode))
            {
                if (MsiHelper.DecryptString(m_DFConfigData.CustmizationCode, ref originalCode))
                {
                    return originalCode;
                }
            }
            return originalCode;
        }

        /// <summary>
        /// Encrypts each non-empty key from the control and stores it. An empty field leaves the
        /// stored key as it was, so a key is never cleared here. The configuration is saved once if
        /// anything was stored. Example: enterprise filled, server blank, encryption succeeds gives
        /// only DFEnterpriseLicenseKey changed and true returned.
        /// </summary>
        private bool SaveLicenseKey()
        {
            if (!LicenseKeyModified)
                return false;

            bool bLicenseUpdated = false;
            string strEncryptedResult = "";
            string strEncryptedResultServer = "";

            if (!string.IsNullOrEmpty(m_ServerControl.EnterPriseLicenseKey))
            {
                if (MsiHelper.EncryptString(m_ServerControl.EnterPriseLicenseKey, ref strEncryptedResult))
                {
                    m_DFConfigData.DFEnterpriseLicenseKey = strEncryptedResult;
                    bLicenseUpdated = true;
                }
            }
            if (!string.IsNullOrEmpty(m_ServerControl.ServerLicenseKey))
            {
                if (MsiHelper.EncryptString(m_ServerControl.ServerLicenseKey, ref strEncryptedResultServer))
                {
                    m_DFConfigData.DFServerLicenseKey = strEncryptedResultServer;
                    bLicenseUpdated = true;
                }
            }
            if (bLicenseUpdated)
            {
                m_ownerConsole.SaveConfiguration(m_DFConfigData);
            }
            return bLicenseUpdated;

        }

        /// <summary>
        /// Follows the same steps as OnApply but only when the page is dirty. Closing is allowed
        /// either way.
        /// </summary>
        protected override bool OnOK()
        {
            if (ApplyEnabled)
            {
                if (SaveLicenseKey())
                {
                    UpdateLicenseGroupFilter();
                    EnqueueSetLicenseTakRequired();
                }
                SaveCustomizationCode();
                return true;
            }
            return true;
        }
        /// <summary>
        /// Replaces the license group's filter with two rules and writes the group back under a
        /// lock. Both rules test a version below a fixed threshold and the wiped status. The first
        /// rule also compares the workstation's key with each plain key from the control. The
        /// second rule tests for a null key instead.
        /// </summary>
        public void UpdateLicenseGroupFilter()
        {
            IWorkstationGroupsManager groupManager = m_ownerConsole.GroupsManager;
            GroupId licenseGroupId ;
            if (!IsGroupExist(groupManager, DFLoadInConstants.DFLicenseGroupName, out licenseGroupId))
                return;

            GroupInfo licenseGroup = groupManager.GetGroupInfo(licenseGroupId);
            licenseGroup.Filter = groupManager.Factory.CreateFilter();
            
            Rule eachWipedWksRule = groupManager.Factory.CreateRule();
            Rule missingLicenseKey = groupManager.Factory.CreateRule();
            
            // Keys come from the control, not the configuration object, so the filter uses the
            // plain values the user entered.
            string strEnterpriseKey = m_ServerControl.EnterPriseLicenseKey;
            string strServerKey = m_ServerControl.ServerLicenseKey;
            if (!string.IsNullOrEmpty(strEnterpriseKey))
            {
                // Dashes are removed before a case-insensitive comparison with the workstation's
                // key, e.g. "AB-CD" becomes "ABCD".
                strEnterpriseKey = strEnterpriseKey.Replace("-", "");
            }
            if (!string.IsNullOrEmpty(strServerKey))
            {
                strServerKey = strServerKey.Replace("-", "");
            }

            VersionNumber version = new VersionNumber("7.19.220.3180");
            eachWipedWksRule.Add(groupManager.Factory.CreateVersionClause(DFLoadInConstants.m_sidDFVersion, EClauseOperations.Less, version));

            licenseGroup.Filter.AddRule(eachWipedWksRule);
          
            eachWipedWksRule.Add(groupManager.Factory.CreateStringClause(DFLoadInConstants.m_sidDFLicenseKey, EClauseOperations.Equals,
                                                                         strEnterpriseKey, EStringCompareOptions.CaseInsensitive));
            licenseGroup.Filter.AddRule(eachWipedWksRule);
            eachWipedWksRule.Add(groupManager.Factory.CreateStringClause(DFLoadInConstants.m_sidDFLicenseKey, EClauseOperations.Equals,
                                                                         strServerKey, EStringCompareOptions.CaseInsensitive));
            licenseGroup.Filter.AddRule(eachWipedWksRule);
            eachWipedWksRule.Add(groupManager.Factory.CreateIntClause(DFLoadInConstants.m_sidDFStatus, EClauseOperations.Equals, (long)DFStatus.PAPAWipedNotMaintained));
            licenseGroup.Filter.AddRule(eachWipedWksRule);


            missingLicenseKey.Add(groupManager.Factory.CreateVersionClause(DFLoadInConstants.m_sidDFVersion, EClauseOperations.Less, version));
            licenseGroup.Filter.AddRule(missingLicenseKey);

            missingLicenseKey.Add(groupManager.Factory.CreateStringClause(DFLoadInConstants.m_sidDFLicenseKey, EClauseOperations.IsNull, string.Empty, EStringCompareOptions.CaseInsensitive));
            licenseGroup.Filter.AddRule(missingLicenseKey);
            missingLicenseKey.Add(groupManager.Factory.CreateIntClause(DFLoadInConstants.m_sidDFStatus, EClauseOperations.Equals, (long)DFStatus.PAPAWipedNotMaintained));
            licenseGroup.Filter.AddRule(missingLicenseKey);


            // The lock id from Lock is needed for both SetGroupInfo and Unlock, so the calls must
            // stay in this order.
            LockId lockId = groupManager.Lock(licenseGroup.Id);
            groupManager.SetGroupInfo(lockId, licenseGroup.Id, licenseGroup); 
            groupManager.Unlock(lockId, licenseGroup.Id);
        }

        /// <summary>
        /// Searches only the direct children of the loadin group, with a case-sensitive name match,
        /// and the first match wins. With no match, groupId is null and the result is false.
        /// </summary>
        public bool IsGroupExist(IWorkstationGroupsManager groupManager, string groupName, out GroupId groupId)
        {
            groupId = null;
            bool b = false;
            
            IList<GroupId> subGroups= groupManager.GetGroupChildren(DFLoadInConstants.DFLoadinGroupId);
            foreach (var sgId in subGroups)
            {
                GroupInfo subgroupInfo = groupManager.GetGroupInfo(sgId);
                if (subgroupInfo.Name.Equals(groupName))
                {
                    groupId = sgId;
                    b = true;
                    break;
                }
            }
            return b;
        }

        /// <summary>
        /// Cancel is never vetoed, and OnCancel saves nothing.
        /// </summary>
        protected override bool QueryCancel()
        {
            return true;

        }

        protected override void OnCancel()
        {
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
         
        }

        /// <summary>
        /// Set from outside the class; only SaveLicenseKey reads it.
        /// </summary>
        public bool LicenseKeyModified
        {
            get
            {
                return m_bIsLicenseApplied;
            }
            set
            {
                m_bIsLicenseApplied = value;
            }
        }
        public bool CustomizationCodeModified
        {
            get
            {
                return m_bIsCustCodeApplied;
            }
            set
            {
                m_bIsCustCodeApplied = value;
            }
        }
        #endregion

        /// <summary>
        /// Wraps the base Dirty flag; OnOK uses it to skip every save when nothing changed.
        /// </summary>
        public bool ApplyEnabled
        {
            get
            {
                return Dirty;
            }
            set
            {
                Dirty = value;
            }
        }
    }
}
