/*
 * Reads one workstation's "OsInfo" status item through the data store helper and parses it into an
 * OS type and bitness. It also carries the integer outcome of a loadin task action. WksInfoHelper
 * fetches the string under a fixed product id, splits it on '-', and picks a parser from the
 * version prefix in field 0, which is compared without regard to case. That parser fills a
 * WksOsInfo by ref, and any missing or unrecognised part leaves InvalidOSType or InvalidOSBits.
 * DFLoadinActionResult stores a DFLoadinActionFailureCode as an int, treats two codes as success,
 * and turns a code into a message through the member's Description resource key.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Obvilix.Console.Common;
using System.ComponentModel;
using System.Reflection;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// Each field is set on its own, so a recognised OS type can come with InvalidOSBits when the
    /// bitness field is neither "32" nor "64".
    /// </summary>
    public struct WksOsInfo
    {
        public OsType OsType;
        public OsBits OsBits;

        internal WksOsInfo(OsType i_OsType, OsBits i_OsBits)
        {
            OsType = i_OsType;
            OsBits = i_OsBits;
        }
    }
    class WksInfoHelper
    {
        public Obvilix.Console.SDK.Datastore.DataStoreAccessHelper m_objDataStoreAccessHelper;

        private Obvilix.Console.Common.Tracing m_Tracer;

        public WksInfoHelper(Obvilix.Console.SDK.Datastore.DataStoreAccessHelper i_DBHelper)
        {
            m_Tracer = new Obvilix.Console.Common.Tracing("DFLoadin", "OSInformation");
            this.m_objDataStoreAccessHelper = i_DBHelper;
        }

        /// <summary>
        /// Returns InvalidOSType and InvalidOSBits when the store has no non-null "OsInfo" item for
        /// the workstation. Otherwise it returns whatever GetOsInfoFromString can parse.
        /// </summary>
        public WksOsInfo GetWorkstationOsInfo(WorkstationId i_WorkstationId)
        {
            WksOsInfo oOsInfo = new WksOsInfo(OsType.InvalidOSType, OsBits.InvalidOSBits);
            
            ProductId productId = new ProductId(new Guid("{B6267655-C0DE-4057-B801-F9FF8612A9C9}"));
            string statusItemValue = GetStatusItemValue(i_WorkstationId, productId, "OsInfo");
            
            // GetStatusItemValue returns "" rather than null when nothing matches, so this test is
            // what keeps the invalid defaults.
            if (!String.IsNullOrEmpty(statusItemValue))
            {
                oOsInfo = GetOsInfoFromString(statusItemValue);
            }

            return oOsInfo;
        }

        /// <summary>
        /// Field 0 selects the format. "v1" needs field 1 to be "T" and reads the Windows fields
        /// from index 2. "v2" and "v3" need "T" and then "Win" in field 2, and read from index 3.
        /// Example: "v2-T-Win-6-1-7100-0-0-0-0-1-64" splits into 12 fields and yields Win7RC1 with
        /// Bit64.
        /// </summary>
        private WksOsInfo GetOsInfoFromString(string OsInfoString)
        {
            WksOsInfo oOsInfo = new WksOsInfo(OsType.InvalidOSType, OsBits.InvalidOSBits);
            String[] oSeperatedString = OsInfoString.Split(new char[] { '-' });
           
            // A string with no '-' gives a single field and returns the invalid defaults here.
            if (oSeperatedString == null || oSeperatedString.Length < 2)
            {
                return oOsInfo;
            }
          
            // All three prefix tests look at the same field, so at most one parser runs, and an
            // unknown prefix returns the defaults.
            if (String.Compare(oSeperatedString[0], "v1", true) == 0)
            {
                GetV1OsInfoFromDisplayString(oSeperatedString, ref oOsInfo , 1 );
            }
            if (String.Compare(oSeperatedString[0], "v2", true) == 0)
            {
                GetV2OsInfoFromDisplayString(oSeperatedString, ref oOsInfo , 1);
            }
            if (String.Compare(oSeperatedString[0], "v3", true) == 0)
            {
                GetV3InfoDisplayString(oSeperatedString, ref oOsInfo, 1);
            }
            return oOsInfo;
        }

        /// <summary>
        /// v3 strings are parsed exactly as v2, with b = 1 as the index of the "T" flag.
        /// </summary>
        private void GetV3InfoDisplayString(string[] osInfoItems, ref WksOsInfo i_osInfo, int b)
        {          
            GetV2OsInfoFromDisplayString(osInfoItems, ref i_osInfo, b);
        }

        /// <summary>
        /// Queries status for a one-element workstation list. It returns the value text of the
        /// first item whose id text equals statusItemId (ordinal, case-sensitive) and whose value
        /// is non-null, or "" when none does, so a later duplicate id is ignored.
        /// </summary>
        private string GetStatusItemValue(WorkstationId i_WorkstationId, ProductId productId, string statusItemId)
        {
            List<WorkstationId> workstations = new List<WorkstationId>();
            workstations.Add(i_WorkstationId);
            SDK.Datastore.StatusDataResult statusDataResult = m_objDataStoreAccessHelper.GetStatusData(productId, workstations);
            // Extract the result
            SDK.WorkstationStatus workStationStatus = new SDK.WorkstationStatus(i_WorkstationId);
            // The out argument replaces the instance created above, and the null test below guards
            // a workstation with no entry.
            statusDataResult.Data.TryGetValue(i_WorkstationId, out workStationStatus);
            String strStatusItemValue = "";
            if (workStationStatus != null)
            {
                foreach (SDK.StatusItem statusItem in workStationStatus.StatusItems)
                {
                    if (statusItem.StatusItemId.ToString().Equals(statusItemId) && statusItem.Value != null)
                    {
                        strStatusItemValue = statusItem.Value.ToString();
                        break;
                    }
                }
            }
            return strStatusItemValue;
        }

        /// <summary>
        /// Requires field b to be "T", then reads the Windows fields from the fixed index 2. Once
        /// an OS is recognised, index 10 is read, so the array needs at least 11 fields.
        /// </summary>
        private void GetV1OsInfoFromDisplayString(String[] osInfoItems, ref WksOsInfo osInfo, int b)
        {
            if (osInfoItems == null || osInfoItems.Length < 2)
            {
                return ;
            }       
            if(String.Compare(osInfoItems[b], "T", true) != 0)
            {
                return ;
            }
            GetOsInfoForWindows(osInfoItems, ref osInfo , 2 );
        }

        /// <summary>
        /// Any platform text other than "Win" in field b + 1 leaves osInfo unchanged.
        /// </summary>
        private void GetV2OsInfoFromDisplayString(String[] osInfoItems, ref WksOsInfo osInfo, int b)
        {
            if (osInfoItems == null || osInfoItems.Length < 2)
            {
                return ;
            }
            
            if (String.Compare(osInfoItems[b], "T", true) != 0)
            {
                return ;
            }
            if (String.Compare(osInfoItems[b + 1], "Win", true) == 0)
            {
               GetOsInfoForWindows(osInfoItems, ref osInfo , 3);
            }
           
        }

        /// <summary>
        /// Classifies from field b, then b + 1 and b + 7, and in some branches b + 2 or b + 8. It
        /// writes OsType only for recognised combinations and sets bitness only after a match. Once
        /// a match occurs, field b + 8 is read, so the array needs at least b + 9 items. The struct
        /// is both updated by ref and returned, and the callers use only the ref update.
        /// </summary>
        private WksOsInfo GetOsInfoForWindows(String[] osInfoItems, ref WksOsInfo osInfo, int b)
        {
            bool bFound = false;

            if (osInfoItems[b].Equals("6"))
            {
                // Under "6", a b + 1 of "1" splits on field b + 7, and "0" gives WinVista when b +
                // 7 is "1" and WinServer2008 otherwise. Any other b + 1 leaves bFound false.
                if (osInfoItems[b + 1].Equals("1"))
                {
                    if (osInfoItems[b + 7].Equals("1"))
                    {
                        // Field b + 2 is read only here: "7100" picks Win7RC1, and any other value
                        // picks Win7.
                        if (osInfoItems[b + 2].Equals("7100"))
                        {
                            osInfo.OsType = OsType.Win7RC1;
                        }
                        else
                        {
                            osInfo.OsType = OsType.Win7;
                        }
                        bFound = true;
                    }
                    else
                    {
                        osInfo.OsType = OsType.WinServer2008R2;
                        bFound = true;
                    }
                }
                else if (osInfoItems[b + 1].Equals("0"))
                {
                    if (osInfoItems[b + 7].Equals("1"))
                    {
                        osInfo.OsType = OsType.WinVista;
                    }
                    else
                    {
                        osInfo.OsType = OsType.WinServer2008;
                    }
                    bFound = true;
                }
            }
            else if (osInfoItems[b].Equals("5"))
            {
                // Under "5" with "2", field b + 8 decides the type before the bitness step. "64"
                // with b + 7 equal to "1" gives WinXp, and every other combination gives
                // WinServer2003. Example: b + 8 = "32" gives WinServer2003 with Bit32.
                if (osInfoItems[b + 1].Equals("2"))
                {
                    if (osInfoItems[b + 8].Equals("64"))
                    {
                        if (osInfoItems[b + 7].Equals("1"))
                        {
                            osInfo.OsType = OsType.WinXp;
                            bFound = true;
                        }
                        else
                        {
                            osInfo.OsType = OsType.WinServer2003;
                            bFound = true;
                        }
                    }
                    else
                    {
                        osInfo.OsType = OsType.WinServer2003;
                        bFound = true;
                    }
                }
                else if (osInfoItems[b + 1].Equals("1"))
                {
                    osInfo.OsType = OsType.WinXp;
                    bFound = true;
                }
                else if (osInfoItems[b + 1].Equals("0"))
                {
                    osInfo.OsType = OsType.Win2K;
                    bFound = true;
                }
            }

            // An unrecognised combination returns osInfo as passed in, so bitness stays
            // InvalidOSBits even if field b + 8 holds "32" or "64".
            if (!bFound)
            {
                return osInfo;
            }

            // Bitness is read from index b + 8, the field after the edition flag.
            if (osInfoItems[b + 8].Equals("32"))
            {
                // Any text other than "32" or "64" leaves OsBits at its incoming value, which
                // these callers set to InvalidOSBits.
                osInfo.OsBits = OsBits.Bit32;
            }
            if (osInfoItems[b + 8].Equals("64"))
            {
                osInfo.OsBits = OsBits.Bit64;
            }
           return osInfo;
        }
    }
    [Serializable]
    public class DFLoadinActionResult : Obvilix.Console.SDK.TaskActionResult
    {
        int m_resultCode;
        Tracing m_tracer = new Tracing("DeepFreezeLoadin", "DFLoadinActionResult");
        /// <summary>
        /// Leaves code 0, which is below MinFSPLoadinActionFailureCode (7999) and names no member.
        /// Succeeded is therefore false, and FailureMessage returns "0".
        /// </summary>
        public DFLoadinActionResult()
        {
            m_resultCode = 0;
        }

        public DFLoadinActionResult(DFLoadinActionFailureCode resultCode)
        {
            m_resultCode = (int)resultCode;
        }

        public DFLoadinActionResult(DFLoadinActionResult src)
        {
            m_resultCode = src.ResultCode;
        }
        public override bool Succeeded
        {
            // Success covers exactly no_failure (8001) and UpgradeInitiationSucceed (8051), and
            // every other code counts as failure.
            get { return m_resultCode == (int)DFLoadinActionFailureCode.no_failure || m_resultCode == (int)DFLoadinActionFailureCode.UpgradeInitiationSucceed; }
        }

        /// <summary>
        /// Finds the enum field with the member's name and passes its Description text to
        /// DFLoadinResourceMgr.GetString as a resource key. Without a Description it returns the
        /// member name. Example: 8051 maps to UpgradeInitiationSucceed and looks up
        /// "tag_wlv_DFAction_UpgradeInitiationSucceed", while 8055 has no Description and returns
        /// "MaxFSPLoadinActionFailureCode".
        /// </summary>
        public override string FailureMessage
        {
            get
            {
                DFLoadinActionFailureCode mappedResultCode = (DFLoadinActionFailureCode)m_resultCode;
                // When m_resultCode is not a named member, ToString gives a number, GetField
                // returns null, and that number is returned.
                FieldInfo fieldInfo = mappedResultCode.GetType().GetField(mappedResultCode.ToString());
                if (fieldInfo == null)
                {
                    return mappedResultCode.ToString();
                }
                DescriptionAttribute[] attributes =
                    (DescriptionAttribute[])(fieldInfo.GetCustomAttributes(typeof(DescriptionAttribute), false));
                string strDes = attributes.Length > 0 ? DFLoadinResourceMgr.GetString(attributes[0].Description) : mappedResultCode.ToString();
                return strDes;
            }
        }

        public override Obvilix.Console.SDK.TaskActionResult Clone()
        {
            // The copy constructor carries over only the result code, and the clone builds its own
            // tracer.
            return new DFLoadinActionResult(this);
        }

        public override int ResultCode
        {
            get { return m_resultCode; }
        }
    }

    /// <summary>
    /// Values run consecutively from 7999, with no_failure at 8001 and
    /// MaxFSPLoadinActionFailureCode at 8055. Results store these ints, so inserting or reordering
    /// a member changes every later code and what a stored number reports. Each Description is a
    /// resource key, not display text.
    /// </summary>
    [Serializable]
    public enum DFLoadinActionFailureCode
    {
        //LoadinActions
        MinFSPLoadinActionFailureCode = 7999,
        [Description("tag_wlv_Install_SingleWks_Warning_Msg")]
        SingleWksWarngMsg,
        [Description("tag_tar_no_failure")]
        no_failure,
        [Description("tag_tar_failed")]
        failed,
        [Description("tag_wlv_UnInstall_NotInstalled_SingleWks_Msg")]
        DFNotInstalledOnWorkstaion,
        [Description("tag_wlv_UnInstall_InvalidVersionMSg_SngWks")]
        DFUninstallInvalidVersionMSg,
        [Description("tag_wlv_Upgrade_Wks_DFWarng_Msg")]
        DFUpgradeNotInstalledOnWks,
        [Description("tag_wlv_Upgrade_DFWarng_Msg")]
        DFUpgradeWarngMSg,
        [Description("tag_wlv_DFAction_ExpiryMessage")]
        DFActionExpiryMessage,
        [Description("tag_wlv_DFAction_MaintenanceMsg")]
        DFActionMaintenanceModeMSg,
        [Description("tag_wlv_DFAction_MaintenanceUpgrade")]
        DFActionMaintenanceModeUpgrade,
        [Description("tag_wlv_DFAction_MaintenanceFrozen")]
        DFActionMaintenanceModeFrozen,
        [Description("tag_wlv_DFAction_SeedModeMsg")]
        DFActionSeedModeMessage,
        [Description("tag_wlv_DFAction_WksLowerVersion")]
         DFActionLowerVersionFound,
        [Description("tag_wlv_DFAction_SeedUpgradeFailed")]
        DFActionUpgradeSeedInstallerFail,
        [Description("tag_wlv_Uninstall_ThawedLocked_Msg")]
        DFActionThawedAndLockedModeMSg,

        //////////////////////////////////////////////////////////////////
        //Error codes for client based activities
        [Description("tag_clar_uninstallError_WmiError")]
        uninstallError_WmiError,
        [Description("tag_clar_installError_SameVersionFound")]
        installError_SameVersionFound,
        [Description("tag_clar_installError_SendFileFailed")]
        installError_SendFileFailed,
        [Description("tag_clar_installError_WmiError")]
        installError_WmiError,
        [Description("tag_clar_installError_Exception")]
        installError_Exception,
        [Description("tag_clar_installError_MsiError1603")]
        installError_MsiError1603,
        [Description("tag_clar_installError_MethodFailed")]
        installError_MethodFailed,
        [Description("tag_clar_installError_NoFilesToUpload")]
        installError_NoFilesToUpload,
        [Description("tag_clar_installError_OsTypeNotSupported")]
        installError_OsTypeNotSupported,

        //FSP Loadin reported messages
        [Description("tag_tar_DFNotFoundOnTarget")]
        FSPNotFoundOnTarget,
        [Description("tag_tar_Exception")]
        Exception,

        //Table - Failure messages for Freeze unfreeze
        [Description("tag_DF_InvalidCustomizationCode")]
        InvalidCustomizationCode,
        [Description("tag_DF_WBEM_callFailed")]
        InternalWbemCallFailed,
        [Description("tag_DF_callFailed")]
        InternalDFCallFailed,
        [Description("tag_DF_InitializationError")]
        DFInitializationError,
        [Description("tag_DF_Computer_AlreadyThawed_Mode")]
        DFComputerAlreadyThawed,
        [Description("tag_DF_Computer_AlreadyFrozen_Mode")]
        DFComputerAlreadyFrozen,
        [Description("tag_DF_InvalidTimeStamp")]
        InvalidTimeStamp,
        [Description("tag_DF_EncryptionFailed")]
        EnryptionFailed,
        [Description("tag_DF_DecryptionFailed")]
        DecryptionFailed,

        [Description("tag_wlv_Uninstall_FrozenWarng_msg_snglWks")]
        UninstallWksFrozenWarng,
        [Description("tag_wlv_KeyBoard_MouseLocked_msg")]
        KeyBoardMouseLocked,
        [Description("tag_wlv_KeyBoard_MouseUnLocked_msg")]
        KeyBoardMouseUnlocked,
        [Description("tag_wlv_ThawedLockedKeyboard_msg")]
        UnlockThawedLocked,
        [Description("tag_wlv_Wks_AlreadyThawedAndLocked_msg")]
        WksAlreadyThawedAndLocked,
        

        //License Failure codes
        [Description("tag_wlv_Wks_DFLicenseKeyInvalid_msg")]
        DFLicenseKeyIsInvalid,
        [Description("tag_wlv_Wks_DFLicenseKeyExpired_msg")]
        DFLicenseKeyIsExpired,
        [Description("tag_wlv_Wks_DFLicenseKeySame_msg")]
        DFLicenseKeySame,
        [Description("tag_wlv_Wks_DFLicenseKeyIsInferior_msg")]
        DFLicenseKeyIsInferior,
        [Description("tag_wlv_Error_InstallNotAllowed_msg")]
        Error_InstallNotAllowed,

        [Description("tag_wlv_InvalidFilePath_ErrorMsg")]
        InvalidFilePath,
        [Description("tag_wlv_FileNotAccess_ErrorMsg")]
        FileNotAccess,
        [Description("tag_wlv_FileNotFound_ErrorMsg")]
        FileNotFound,
        [Description("tag_wlv_OldFileVersion_ErrorMsg")]
        OldFileVersion,
        /// <summary>
        /// Uses the same resource key as DFActionUpgradeSeedInstallerFail, so both codes show the
        /// same message.
        /// </summary>
        [Description("tag_wlv_DFAction_SeedUpgradeFailed")]
        SeedUpgradeFailed,
        [Description("tag_wlv_DFAction_upgradeOnWksFailedMsg")]
        UpgradeOnWksFailed,
        [Description("tag_wlv_DFAction_UpgradeInitiationSucceed")]
        UpgradeInitiationSucceed,
        [Description("tag_wlv_CurrentVerionNotAllow_ErrorMsg")]
        CurrentVersionIsNotAllow,

        [Description("tag_wlv_UnInstall_LowerVersionFound_Msg")]
        DFNotLowerVersionWksFound,
        [Description("tag_DFInstallerNotSupport_MSg")]
        DFInstallerNotSupportedMessage,
        /// <summary>
        /// Has no Description, so FailureMessage returns its name. Together with
        /// MinFSPLoadinActionFailureCode it bounds the range 7999 to 8055.
        /// </summary>
        MaxFSPLoadinActionFailureCode,
    };
}
