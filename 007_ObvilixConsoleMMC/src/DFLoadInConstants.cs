/*
 * Gathers the fixed values shared by the Deep Freeze load-in: action, group and status-item ids
 * built from DeepFreezeLoadIn.ProductId, file and folder names, event codes and workstation status
 * bit flags. Group names carry the running assembly's version, read when the type is first
 * initialized. Two native entry points in DfShl.dll are declared for encrypting and decrypting
 * byte buffers with a customization code.
 */
using System;
using System.Reflection;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;
using System.Runtime.InteropServices;

namespace Obvilix.Console.MMC
{
    class DFLoadInConstants
    {
        public const String tagWorkstationProductName = "Obvilix Deep Freeze Workstation";
        public const String FDFImagesDir = "\\Images\\";
        public const String FDFImg_ProdLogo = "DeepFreeze_Logo.GIF";
        public const String FDFLoadinHelpfileName = "DFLoadinHelp.chm";
        
        public const String tagProduct = "DeepFreezeLoadin";
        public const String methodRebootThawed = "RebootThawed";

        /// <summary>
        /// Each action id pairs the load-in's product id with a fixed name, so the name alone does
        /// not identify the action without DeepFreezeLoadIn.ProductId.
        /// </summary>
        public static ActionId RebootFrozenActionId = new ActionId(DeepFreezeLoadIn.ProductId, "RebootFrozen");
        public static ActionId RebootThawedActionId = new ActionId(DeepFreezeLoadIn.ProductId, "RebootThawed");
        public static ActionId UpgradeFCAgentActionId = new ActionId(DeepFreezeLoadIn.ProductId, "UpgradeObvilixCoreAgent");
        public static ActionId UninstallFCAgentActionId = new ActionId(DeepFreezeLoadIn.ProductId, "UninstallObvilixCoreAgent");

        public static ActionId DeepFreezeActionId = new ActionId(DeepFreezeLoadIn.ProductId, "DeepFreeze");

        public static ActionId InstallWksDFClientActionId = new ActionId(DeepFreezeLoadIn.ProductId, "InstallUpgradeWksDFClient");
        public static ActionId SetDFLicenseActionId = new ActionId(DeepFreezeLoadIn.ProductId, "SetDFLicense");
        public static ActionId RebootThawedAndLockedActionId = new ActionId(DeepFreezeLoadIn.ProductId, "RebootThawedAndLocked");
        public static ActionId LockActionId = new ActionId(DeepFreezeLoadIn.ProductId, "Locked");
        public static ActionId UnlockActionId = new ActionId(DeepFreezeLoadIn.ProductId, "UnLocked");
        public static ActionId UninstallWksDFClientActionId = new ActionId(DeepFreezeLoadIn.ProductId, "UninstallWksDFClient");
        public static ActionId UpgradeWksDFClientActionId = new ActionId(DeepFreezeLoadIn.ProductId, "UpgradeWksDFClient");

        public static String DFInstalledGroupName = "DFInstalledGroup-" + AssemblyVersion;
        public static String DFLicenseGroupName = "DFLoadinLicense-" + AssemblyVersion;
        /// <summary>
        /// The group id reuses the Guid of the product id rather than a separate value.
        /// </summary>
        public static GroupId DFLoadinGroupId = new GroupId(DeepFreezeLoadIn.ProductId.Guid);

        /// <summary>
        /// Status item ids are keyed to the same product id as the actions.
        /// </summary>
        public static StatusItemId m_sidDFStatus = new StatusItemId(DeepFreezeLoadIn.ProductId, "DFStatus");
        public static StatusItemId m_sidDFVersion = new StatusItemId(DeepFreezeLoadIn.ProductId, "Version");
        public static StatusItemId m_sidDFInstallFileName = new StatusItemId(DeepFreezeLoadIn.ProductId, "DFInstallationFilename");
        public static StatusItemId m_sidDFStatusFalg = new StatusItemId(DeepFreezeLoadIn.ProductId, "StatusFlags");
        public static StatusItemId m_sidDFConfiguration = new StatusItemId(DeepFreezeLoadIn.ProductId, "LastDFConfigUpdate");
        public static StatusItemId m_sidDFExpiry = new StatusItemId(DeepFreezeLoadIn.ProductId, "LicenseExpiryDate");
        public static StatusItemId m_sidDFLicenseKey = new StatusItemId(DeepFreezeLoadIn.ProductId, "DFLicenseKey");
        public static StatusItemId m_sidDFLastEvent = new StatusItemId(DeepFreezeLoadIn.ProductId, "LastEventID");

        public const String strInstallerFolderName = "TempDFLoadin";
        public const String DFInstallerComapnyName = "Obvilix Corporation";
        public const String DFProductName = "Deep Freeze";
        public const int DFInstallerVersion = 6;
        public const int MINOR_VERSION_DEVISENT = 10;

        public static String AssemblyVersion
        {
            get
            {
                // Version.ToString() yields all four parts, major.minor.build.revision, of the
                // assembly that holds this class, not of the caller.
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        /// <summary>
        /// Event codes run from 2001 to 2009; the first six alternate success and failure for
        /// uninstall, install and upgrade.
        /// </summary>
        public const int DF_UNINSTALL_SUCCESS_EVENT = 2001;
        public const int DF_UNINSTALL_FAILED_EVENT = 2002;
        public const int DF_INSTALL_SUCCESS_EVENT = 2003;
        public const int DF_INSTALL_FAILED_EVENT = 2004;
        public const int DF_UPGRADE_SUCCESS_EVENT = 2005;
        public const int DF_UPGRADE_FAILED_EVENT = 2006;

        public const int DF_UNINSTALL_LEAVE_SEED_SUCCESS = 2007;
        public const int DF_UNINSTALL_LEAVE_SEED_FAILED = 2008;
        public const int DF_WMI_EVENT_CANNOT_UPDATE_USING_SEED = 2009;

        /// <summary>
        /// Values 1 and 2 give the base frozen or thawed state, while the shifted values occupy
        /// bits 24 to 27, so several can be set together in one status flag.
        /// </summary>
        public const int DF_WRKSTATION_STATUS_FROZEN = 1;
        public const int DF_WRKSTATION_STATUS_THAWED = 2;
        public const int DF_WRKSTATION_STATUS_THAWED_IN_MNTNC = (1 << 24);
        public const int DF_WRKSTATION_STATUS_THAWED_LICENSE_EXP = (1 << 26);
        public const int DF_WRKSTATION_STATUS_THAWED_LOCKED = (1 << 27);
        public const int DF_WRKSTATION_STATUS_LOCKED = (1 << 25);
        /// <summary>
        /// Each rule clause ORs one condition bit with the thawed value 2: 0x8000002 is (1 &lt;&lt;
        /// 27) | 2, 0x2000002 is (1 &lt;&lt; 25) | 2, 0x1000002 is (1 &lt;&lt; 24) | 2 and
        /// 0x4000002 is (1 &lt;&lt; 26) | 2.
        /// </summary>
        public const int DF_RULE_CLAUSE_FOR_THAWED_AND_LOCKED = 0x8000002;
        public const int DF_RULE_CLAUSE_FOR_THAWED_LOCKED = 0x2000002;
        public const int DF_RULE_CLAUSE_FOR_SEED = 16;
        public const int DF_RULE_CLAUSE_FOR_MAINTENANCE = 0x1000002; //16777218
        public const int DF_RULE_CLAUSE_FOR_EXPIRED = 0x4000002;
        /// <summary>
        /// Same value as DF_RULE_CLAUSE_FOR_THAWED_LOCKED, the locked bit together with thawed.
        /// </summary>
        public const int DF_WRKSTATION_STATUS_LOCKEDTHAWED = 0x2000002; //33554434

        public static string GarteLixId
        {
            get
            {
                // Returns the same literal on every read.
                return "DFE";
            }
        }

        /// <summary>
        /// No buffer length is passed, so the caller must allocate encryptedData large enough for
        /// whatever the native code writes; the int result is handed straight back.
        /// </summary>
        [DllImport("DfShl.dll")]
        public static extern int ShlEncrypt(string customizationCode, string messageToEncrypt, [Out] byte[] encryptedData);
        /// <summary>
        /// As with encryption, decryptedData must be allocated by the caller beforehand, since
        /// [Out] marshals results back into the existing array.
        /// </summary>
        [DllImport("DfShl.dll")]
        public static extern int ShlDecrypt(string customizationCode, [In] byte[] messageToDecrypt, [Out] byte[] decryptedData);
    }
}
