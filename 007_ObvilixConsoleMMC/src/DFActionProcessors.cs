using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// Runs one of the load-in's actions on a workstation through its agent's Deep Freeze class,
    /// as DFThawedActionProcessor does: with the customization code, the agent first gives a time
    /// stamp (GetDFTime) that the action's own call (the action's name) then carries. The agent's
    /// ResultCode is a DFLoadinActionFailureCode.
    /// </summary>
    internal abstract class DFAgentActionProcessor : ActionProcessor
    {
        #region Fields

        private const string DFClassPath = "root\\Obvilix|DeepFreeze|";

        private ActionId m_thisActionId;

        protected Tracing m_tracer;

        #endregion

        #region Construction

        protected DFAgentActionProcessor(ActionId actionId, INetworkCommunication netComm, ICoreServer i_coreServer)
            : base(netComm)
        {
            m_thisActionId = actionId;
            m_tracer = new Tracing("DFLoadin", GetType().Name);
        }

        #endregion

        #region Public Methods

        public override ActionId ActionId
        {
            get { return m_thisActionId; }
        }

        public override void ProcessActionThreadProc(object actionThreadProcInfoObj)
        {
            ActionThreadProcInfo actionInfo = (ActionThreadProcInfo)actionThreadProcInfoObj;
            TaskActionResult result;
            try
            {
                result = Process(actionInfo, GetStatusValue(actionInfo, DFLoadInConstants.m_sidDFStatus));
            }
            catch (Exception e) when (!(e is System.ServiceModel.EndpointNotFoundException))
            {
                // An agent that cannot be reached is left to the task processor, which retries it
                // while the task is active.
                m_tracer.Trace("Exception in " + ActionId + ": " + e.Message);
                result = new DFLoadinActionResult(DFLoadinActionFailureCode.Exception);
            }
            actionInfo.Done(result);
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Runs the action on the workstation whose Deep Freeze status is given (-1 when it
        /// reported none).
        /// </summary>
        protected abstract TaskActionResult Process(ActionThreadProcInfo actionInfo, int dfStatus);

        /// <summary>
        /// The workstation's status item as text, or null when it has none.
        /// </summary>
        protected static string GetStatusText(ActionThreadProcInfo actionInfo, StatusItemId statusItemId)
        {
            WorkstationStatus status;
            actionInfo.DataStore.GetStatusData(new List<WorkstationId> { actionInfo.WorkstationId }).Data.TryGetValue(actionInfo.WorkstationId, out status);
            StatusItem item = null == status ? null : status[statusItemId];
            return null == item || null == item.Value || item.Value is DBNull ? null : item.Value.ToString();
        }

        /// <summary>
        /// The workstation's status item as a number, or -1.
        /// </summary>
        protected static int GetStatusValue(ActionThreadProcInfo actionInfo, StatusItemId statusItemId)
        {
            int value;
            return Int32.TryParse(GetStatusText(actionInfo, statusItemId), out value) ? value : -1;
        }

        /// <summary>
        /// Whether the workstation's last event says Deep Freeze was uninstalled (seed left or
        /// not).
        /// </summary>
        protected static bool IsUninstalled(ActionThreadProcInfo actionInfo)
        {
            int lastEvent = GetStatusValue(actionInfo, DFLoadInConstants.m_sidDFLastEvent);
            return DFLoadInConstants.DF_UNINSTALL_SUCCESS_EVENT == lastEvent || DFLoadInConstants.DF_UNINSTALL_LEAVE_SEED_SUCCESS == lastEvent;
        }

        protected static bool IsSet(int dfStatus, int flag)
        {
            return dfStatus > 0 && (dfStatus & flag) != 0;
        }

        /// <summary>
        /// Why a restart cannot run (seed only, licence expired, maintenance), or null.
        /// </summary>
        protected static TaskActionResult CheckRebootState(int dfStatus, DFLoadinActionFailureCode maintenanceCode)
        {
            if (DFLoadInConstants.DF_RULE_CLAUSE_FOR_SEED == dfStatus)
            {
                return new DFLoadinActionResult(DFLoadinActionFailureCode.DFActionSeedModeMessage);
            }
            if (IsSet(dfStatus, DFLoadInConstants.DF_WRKSTATION_STATUS_THAWED_LICENSE_EXP))
            {
                return new DFLoadinActionResult(DFLoadinActionFailureCode.DFActionExpiryMessage);
            }
            if (IsSet(dfStatus, DFLoadInConstants.DF_WRKSTATION_STATUS_THAWED_IN_MNTNC))
            {
                return new DFLoadinActionResult(maintenanceCode);
            }
            return null;
        }

        /// <summary>
        /// Calls the agent's method: a failed call gives its communication result, an answer its
        /// ResultCode (a code that is no DFLoadinActionFailureCode gives "failed").
        /// </summary>
        protected TaskActionResult Invoke(ActionThreadProcInfo actionInfo, string methodName, object[] inParams, out object[] outParams)
        {
            CommunicationResult retVal = NetComm.InvokeRemoteMethod(actionInfo.WorkstationId, actionInfo.ConnectionInfo, DFClassPath, methodName, inParams, out outParams);
            if (retVal.Failed)
            {
                return TaskActionResult.CreateTaskCommunicationResult(retVal);
            }
            int resultCode = null == outParams ? 0 : Convert.ToInt32(NetComm.RetrieveParamValue(outParams, "ResultCode"));
            bool known = resultCode > (int)DFLoadinActionFailureCode.MinFSPLoadinActionFailureCode && resultCode < (int)DFLoadinActionFailureCode.MaxFSPLoadinActionFailureCode;
            return new DFLoadinActionResult(known ? (DFLoadinActionFailureCode)resultCode : DFLoadinActionFailureCode.failed);
        }

        /// <summary>
        /// Calls the agent's method with the time stamp that GetDFTime gives for the customization
        /// code, followed by the method's own parameters.
        /// </summary>
        protected TaskActionResult InvokeWithDFTime(ActionThreadProcInfo actionInfo, string customizationCode, string methodName, params object[] inParams)
        {
            string encryptedCustCode = null;
            try
            {
                byte[] bOutput = new byte[500];
                int bOutputLen = DFLoadInConstants.ShlEncrypt(customizationCode, customizationCode, bOutput);
                encryptedCustCode = Encoding.ASCII.GetString(bOutput, 0, bOutputLen);
            }
            catch (Exception e)
            {
                m_tracer.Trace("Exception Caught: " + e.Message + " Looks like DFShl.dll is deleted.");
            }
            if (String.IsNullOrEmpty(encryptedCustCode))
            {
                return new DFLoadinActionResult(DFLoadinActionFailureCode.InvalidCustomizationCode);
            }
            object[] outParams;
            TaskActionResult result = Invoke(actionInfo, "GetDFTime", new object[] { "CustCode", "string", encryptedCustCode }, out outParams);
            if (result.ResultCode != (int)DFLoadinActionFailureCode.no_failure)
            {
                return result;
            }
            string strTimeStamp = (string)NetComm.RetrieveParamValue(outParams, "DFTime");
            if (String.IsNullOrEmpty(strTimeStamp))
            {
                return new DFLoadinActionResult(DFLoadinActionFailureCode.failed);
            }
            object[] callParams = new object[] { "DFTime", "string", strTimeStamp }.Concat(inParams).ToArray();
            return Invoke(actionInfo, methodName, callParams, out outParams);
        }

        #endregion
    }

    /// <summary>
    /// Restarts a workstation Frozen.
    /// </summary>
    internal class DFFrozenActionProcessor : DFAgentActionProcessor
    {
        public DFFrozenActionProcessor(ActionId actionId, INetworkCommunication wmiHelper, ICoreServer i_coreServer)
            : base(actionId, wmiHelper, i_coreServer)
        {
        }

        protected override TaskActionResult Process(ActionThreadProcInfo actionInfo, int dfStatus)
        {
            return CheckRebootState(dfStatus, DFLoadinActionFailureCode.DFActionMaintenanceModeFrozen)
                ?? InvokeWithDFTime(actionInfo, ((FrozenActionParams)actionInfo.TaskActionParams).strCustomizationCode, ActionId.ToString());
        }
    }

    /// <summary>
    /// Restarts a workstation Thawed and Locked, or locks or unlocks its keyboard and mouse; the
    /// action id tells which.
    /// </summary>
    internal class DFGenericLockedActionProcessor : DFAgentActionProcessor
    {
        public DFGenericLockedActionProcessor(ActionId actionId, INetworkCommunication wmiHelper, ICoreServer i_coreServer)
            : base(actionId, wmiHelper, i_coreServer)
        {
        }

        protected override TaskActionResult Process(ActionThreadProcInfo actionInfo, int dfStatus)
        {
            TaskActionResult refusal = ActionId.Equals(DFLoadInConstants.RebootThawedAndLockedActionId)
                ? CheckRebootState(dfStatus, DFLoadinActionFailureCode.DFActionMaintenanceModeMSg) : null;
            return refusal ?? InvokeWithDFTime(actionInfo, ((LockedActionParams)actionInfo.TaskActionParams).strCustomizationCode, ActionId.ToString());
        }
    }

    /// <summary>
    /// Installs Deep Freeze from an uploaded installer on a workstation that does not have it;
    /// the agent fetches the file and waits for the installation's events.
    /// </summary>
    internal class UpgradeInstallActionProcessor : DFAgentActionProcessor
    {
        public UpgradeInstallActionProcessor(ActionId actionId, INetworkCommunication wmiHelper, ICoreServer i_coreServer)
            : base(actionId, wmiHelper, i_coreServer)
        {
        }

        protected override TaskActionResult Process(ActionThreadProcInfo actionInfo, int dfStatus)
        {
            if (dfStatus >= 0 && DFLoadInConstants.DF_RULE_CLAUSE_FOR_SEED != dfStatus
                && null != GetStatusText(actionInfo, DFLoadInConstants.m_sidDFVersion) && !IsUninstalled(actionInfo))
            {
                return new DFLoadinActionResult(DFLoadinActionFailureCode.SingleWksWarngMsg);
            }
            InstallActionParams thisParams = (InstallActionParams)actionInfo.TaskActionParams;
            object[] outParams;
            return Invoke(actionInfo, ActionId.ToString(), new object[]
                {
                    "FileId", "string", thisParams.FileID.ToString(),
                    "FileName", "string", thisParams.FileName,
                    "InstallerFileVersion", "string", thisParams.InstallerFileVersion,
                    "CheckEventLoopCount", "int", thisParams.CheckEventLoopCount
                }, out outParams);
        }
    }

    /// <summary>
    /// Uninstalls Deep Freeze from a workstation that has it and is not Thawed and Locked.
    /// </summary>
    internal class UnInstallActionProcessor : DFAgentActionProcessor
    {
        public UnInstallActionProcessor(ActionId actionId, INetworkCommunication wmiHelper, ICoreServer i_coreServer)
            : base(actionId, wmiHelper, i_coreServer)
        {
        }

        protected override TaskActionResult Process(ActionThreadProcInfo actionInfo, int dfStatus)
        {
            if (dfStatus < 0 || IsUninstalled(actionInfo))
            {
                return new DFLoadinActionResult(DFLoadinActionFailureCode.DFNotInstalledOnWorkstaion);
            }
            if (IsSet(dfStatus, DFLoadInConstants.DF_WRKSTATION_STATUS_THAWED)
                && IsSet(dfStatus, DFLoadInConstants.DF_WRKSTATION_STATUS_THAWED_LOCKED | DFLoadInConstants.DF_WRKSTATION_STATUS_LOCKED))
            {
                return new DFLoadinActionResult(DFLoadinActionFailureCode.DFActionThawedAndLockedModeMSg);
            }
            UnInstallActionParams thisParams = (UnInstallActionParams)actionInfo.TaskActionParams;
            return InvokeWithDFTime(actionInfo, thisParams.CustomizationCode, ActionId.ToString(),
                "CheckEventLoopCount", "int", thisParams.CheckEventLoopCount);
        }
    }

    /// <summary>
    /// Upgrades Deep Freeze from an uploaded installer on a workstation that has an older
    /// version and is not in maintenance.
    /// </summary>
    internal class UpgradeActionProcessor : DFAgentActionProcessor
    {
        public UpgradeActionProcessor(ActionId actionId, INetworkCommunication wmiHelper, ICoreServer i_coreServer)
            : base(actionId, wmiHelper, i_coreServer)
        {
        }

        protected override TaskActionResult Process(ActionThreadProcInfo actionInfo, int dfStatus)
        {
            Version wksVersion, installerVersion;
            if (!Version.TryParse(GetStatusText(actionInfo, DFLoadInConstants.m_sidDFVersion) ?? "", out wksVersion)
                || IsUninstalled(actionInfo) || DFLoadInConstants.DF_RULE_CLAUSE_FOR_SEED == dfStatus)
            {
                return new DFLoadinActionResult(DFLoadinActionFailureCode.DFUpgradeNotInstalledOnWks);
            }
            UpgradeActionParams thisParams = (UpgradeActionParams)actionInfo.TaskActionParams;
            if (Version.TryParse(thisParams.ProductVersion ?? "", out installerVersion) && wksVersion >= installerVersion)
            {
                return new DFLoadinActionResult(DFLoadinActionFailureCode.DFUpgradeWarngMSg);
            }
            if (IsSet(dfStatus, DFLoadInConstants.DF_WRKSTATION_STATUS_THAWED_IN_MNTNC))
            {
                return new DFLoadinActionResult(DFLoadinActionFailureCode.DFActionMaintenanceModeUpgrade);
            }
            return InvokeWithDFTime(actionInfo, thisParams.strCustomizationCode, ActionId.ToString(),
                "FileId", "string", thisParams.FileID.ToString(),
                "FileName", "string", thisParams.FileName,
                "ProductVersion", "string", thisParams.ProductVersion,
                "CheckEventLoopCount", "int", thisParams.CheckEventLoopCount,
                "SleepTimeOut", "int", thisParams.SleepTimeOut,
                "LogHistoryTimeWindow", "int", thisParams.LogHistoryTimeWindow);
        }
    }

    /// <summary>
    /// Sends the licence keys to a workstation; its agent applies the key that fits it.
    /// </summary>
    internal class DFUpdateLicenseKey : DFAgentActionProcessor
    {
        public DFUpdateLicenseKey(ActionId actionId, INetworkCommunication wmiHelper, ICoreServer i_coreServer)
            : base(actionId, wmiHelper, i_coreServer)
        {
        }

        protected override TaskActionResult Process(ActionThreadProcInfo actionInfo, int dfStatus)
        {
            DFLicenseKeyActionParam thisParams = (DFLicenseKeyActionParam)actionInfo.TaskActionParams;
            return InvokeWithDFTime(actionInfo, thisParams.strCustomizationCode, ActionId.ToString(),
                "EnterpriseLicenseKey", "string", thisParams.EnterpriseLicenseKey,
                "ServerLicenseKey", "string", thisParams.ServerLicenseKey);
        }
    }
}
