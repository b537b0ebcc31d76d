/*
 * Registers one product's icons, status columns, privileges, actions and workstation groups with
 * the core, and turns the user's action requests into tasks. The constructor builds product
 * metadata, privileges and the action table in a fixed order. Initialize(ICoreConsole) and
 * Initialize(ICoreServer) then add the lock actions when the platform needs them. The server
 * overload also imports license keys from the registry, creates filter-based groups and starts a
 * timer. Group events and that timer both feed workstations to EnqueueAutoLicenseTaskOnWks, which
 * enqueues license tasks. On the console, HandleWorkstationAction checks the selection, shows
 * dialogs and enqueues tasks, and GetStatusItemDisplayString turns raw status values into column
 * text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using System.IO;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.MMC.PropertyPages;
using Obvilix.Console.MMC;

using System.Globalization;
using System.Drawing;
using System.Diagnostics;
using System.Reflection;

using System.Windows.Forms;

using System.Net.NetworkInformation;
using System.Net.Sockets;

using Obvilix.Console.SDK.Datastore;
using Microsoft.Win32;
using Obvilix.Console.SDK.Groups;
using System.Linq;



namespace Obvilix.Console.MMC
{
    /// <summary>
    /// This the main entry point for our application. It is a plugin to the
    /// Core Console and it provides menu options, actions and 
    /// properties specific to the Deep Freeze Workstation product.
    /// </summary>
    public class DeepFreezeLoadIn : Loadin, IActionHandler
    {

        /// <summary>
        /// This is the list of Actions that are specific to the DeepFreeze product.
        /// They are not internal actions that can be used by other productions.
        /// </summary>
        private Dictionary<ActionId, ActionInfo> m_testActions;

        /// <summary>
        /// This is the list of ActionProcessors that are specific to this product.
        /// </summary>
        private Dictionary<ActionId, ActionProcessor> m_actions;

        /// <summary>
        /// This is the list of Privileges that are specific to the WLV product.
        /// This is the comprehensive list and only describes the test-specific privileges, 
        /// not ones that only apply to the core.
        /// This list contains privileges that the Core will use for enforcement.
        /// </summary>
        private List<Privilege> m_definedTestPrivileges;

        /// <summary>
        /// This is the list of Privlages that only to power user.
        /// </summary>
        private List<Privilege> m_powerUserPrivileges;

        /// <summary>
        /// This is the list of Privlages that only to AdminUser
        /// </summary>
        private List<Privilege> m_AdminUserPrivileges;



        /// <summary>
        /// This is the list of privilege groups that are specific to this product.
        /// This list is offered to the Core as the default privileges that should apply
        /// for the three predefined user privileges.
        /// </summary>
        private List<PrivilegeGroup> m_defaultPrivilegeGroups;

        /// <summary>
        /// This is the list of the product icons for all relevant sizes.
        /// </summary>
        private List<IconInfo> m_productIcons;

        /// <summary>
        /// This is the list of the action icons for all relevant sizes.
        /// </summary>
        private List<IconInfo> m_actionIcons;

        /// <summary>
        /// This is the list of the StateVariables to be displayed in the 
        /// Resulting Display pane (Right pane of the Console).
        /// </summary>
        private List<StatusItemInfo> m_StateVariables;

        /// <summary>
        /// List of all DF specific variables that could be returned as results from actions.
        /// </summary>
        public List<StatusItemInfo> m_DFStateVariables;

        /// <summary>
        /// Privilege that gates editing of the server properties page. It is listed in
        /// ProductPrivileges, granted to the Administrator group, and passed to the page built by
        /// PropertyPages. It stays null until InitializePrivileges runs.
        /// </summary>
        private Privilege m_privCanEditProperties;


        /// <summary>
        /// This is the information structure that describes this product.
        /// </summary>
        private ProductInfo m_productInfo;

        /// <summary>
        /// This is the list of context sensitive help contexts
        /// that should be used in calling help, as well
        /// as the file that contains the help information.
        /// </summary>
        private HelpContexts m_helpContexts;

        /// <summary>
        /// This is the Remote Communication Instance.
        /// </summary>
        private INetworkCommunication m_netComm;

        /// <summary>
        /// This the flag shows is it needed to show UI on board
        /// </summary>
        private bool m_bShowUI;

        /// <summary>
        /// Install action description kept from AddActions; it is the same object stored under
        /// InstallWksDFClientActionId in the action table.
        /// </summary>
        private ActionInfo m_DFInstallActionInfo;

        /// <summary>
        /// Holds the periodic timer created by StartWksSyncThreadProc. Keeping the reference in a
        /// field keeps the System.Threading.Timer reachable, so the garbage collector cannot
        /// collect it and end the callbacks.
        /// </summary>
        private System.Threading.Timer m_syncWksSettingsProcTimer;

        /// <summary>
        /// This the server Loadin Configuration which deals with Loading of the server side plugin.
        /// </summary>
        private DFLoadinServerConfiguration m_ServerConfiguration;

        /// <summary>
        /// This the console Loadin Configration which deals with Loading of the console side plugin.
        /// </summary>
        private DFLoadinConsoleConfiguration m_LoadinConfiguration;

        /// <summary>
        /// Hidden group created by CreateAutoLicenseDFCustomGroup. EnqueueSetLicenseProc later
        /// finds that group again by name through IsGroupExist rather than through this field.
        /// </summary>
        private GroupInfo m_grpInfoWks;

        /// <summary>
        /// Hidden group created by CreateInstalledLiceseSubGroup. GroupEventHandler compares each
        /// event's affected group with this group's id. The field stays null when that method finds
        /// an existing group and returns early.
        /// </summary>
        private GroupInfo m_InstalledgroupInfo;

        /// <summary>
        /// This the DataStoreAccessHelper which deals with Loading of the console data store object.
        /// </summary>
        private DataStoreAccessHelper m_Datastore;

        /// <summary>
        /// The console nodes on which the actions of this product are shown.
        /// </summary>
        private List<ConsoleNode> lst;

        /// <summary>
        /// Backing list for Groups. InitializeCustomGroups and CreateAutoLicenseDFCustomGroup each
        /// replace it with a new list, and InitializeCustomGroups then fills it with the five
        /// status groups.
        /// </summary>
        private List<GroupInfo> m_groupInfo;

        /// <summary>
        /// Gets or sets the Group info for the DF.
        /// </summary>
        /// <value>The Group info.</value>
        private List<GroupInfo> Groups
        {
            get { return m_groupInfo; }
            set { m_groupInfo = value; }
        }

        /// <summary>
        /// The data folder for the application is a subfolder of
        /// the Application Data folder for the All Users profile.
        /// Specifically, it is stored in this folder:
        ///     Obvilix (if not already present)
        ///     This program (if not already present)
        /// </summary>
        private string m_DFDataDir = "";

        //member variables to hold the file path for the global version and local/culture specific version of the help
        private string m_helpFilepath = "";

        /// <summary>
        /// One day (days, hours, minutes, seconds = 1, 0, 0, 0). It is passed to the
        /// ActionBehaviour constructors in AddActions and AddLockUnlockAction, except the license
        /// action's behaviour, which builds its own one-day TimeSpan.
        /// </summary>
        private TimeSpan ActionBehaviour_ActiveTime = new TimeSpan(1, 0, 0, 0);

        /// <summary>
        /// Constructor for this plugin. Here we setup all of the
        /// elements for the plugin (setting menu options, property
        /// pages, etc.)
        /// </summary>
        public DeepFreezeLoadIn(System.Globalization.CultureInfo localeToUse, bool allowUI): base (localeToUse, allowUI )
        {
            // Must run first: every later step of the constructor reads labels, icons or images
            // through DFLoadinResourceMgr, including InitializeLoadIn, InitializePrivileges and
            // AddActions.
            DFLoadinResourceMgr.Initialize("Obvilix.Console.MMC.DFLoadinResources", this.GetType().Assembly);

            // Setup the data directory for this plugin.
            m_DFDataDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                "\\Obvilix\\Obvilix Core 3\\Console\\DeepFreeze";

            // Setup the description of this product - this is stored in our localized resource file.
            string strProductDescription = DFLoadinResourceMgr.GetString("tag_DF_ProductDescription");
            // The product version comes from DFLoadInConstants.AssemblyVersion. PropertyPages
            // passes the same value to the server properties page, so both show the same version.
            VersionNumber vnVersion = new VersionNumber(DFLoadInConstants.AssemblyVersion);

            // Minimum core server version that this product declares to the core through
            // ProductInfo below.
            VersionNumber vnMinSupportedCoreServer = new VersionNumber(3, 1, 0, 0, 0);

            // Setup the Product Logo - this is a file that can be referenced from the data directory.
            string logoFile = m_DFDataDir + "\\Images\\DeepFreeze_Logo.GIF";
            // The logo is written to disk only when the file is missing and UI is allowed. Any
            // failure here, such as a directory error, a resource that is not an Image, or a
            // failed save, is traced and construction continues. logoFile is still handed to
            // ProductInfo whether or not the file now exists.
            try
            {
                if(!File.Exists(logoFile))
                {
                    if (allowUI)
                    {
                        // Directory.CreateDirectory creates any missing parent folders and returns
                        // without error when the folder already exists, so repeated construction
                        // does not fail here.
                        Directory.CreateDirectory(m_DFDataDir + "\\Images\\");
                        object dfLogoAsObject = DFLoadinResourceMgr.GetObject("DeepFreeze_Logo");
                        Image dfLogo = dfLogoAsObject as Image;
    
                        dfLogo.Save(logoFile);
                    }
                }
            }
            catch (Exception e)
            {
                Tracer.Trace("Exception in DeepFreezeLoadIn: " + e.Message);
            }
            // ProductInfo bundles the identity the core shows for this plugin: the static
            // ProductId, the localized name, the two version numbers above, the product code
            // constant from DFLoadInConstants, the description and the logo path.
            m_productInfo = new ProductInfo(ProductId, DFLoadinResourceMgr.GetString("tag_wlv_ProductName"),
                EReleaseType.Released, new DateTime(0), vnVersion, vnMinSupportedCoreServer, null,
                DFLoadInConstants.GarteLixId, strProductDescription, logoFile, "Obvilix Deep Freeze Workstation"
            );
            

            m_productInfo.SetMotto(DFLoadinResourceMgr.GetString("tag_productMotto"));
            
            // The console configuration is tagged with ProductId. The ConsoleConfiguration setter
            // may later replace this instance with one supplied by the core.
            m_LoadinConfiguration = new DFLoadinConsoleConfiguration();
            m_LoadinConfiguration.Product = ProductId;

            // Default server settings. EventCheckLoopCount goes into install, uninstall and
            // upgrade parameters, and SleepTimeOut and LogHistoryTimeWindow go into upgrade
            // parameters. The ServerConfiguration setter can replace the whole object, and
            // SaveRequiredConfigData later fills in the license keys and customization code.
            m_ServerConfiguration = new DFLoadinServerConfiguration();
            m_ServerConfiguration.EventCheckLoopCount = 45;  //15 Second * 45
            m_ServerConfiguration.SleepTimeOut = 5;
            m_ServerConfiguration.LogHistoryTimeWindow = 10;

  

            // Initialize the product-wide help contexts
            // Note:  the constructed HelpContexts object internally initializes
            // its HelContexts dictionary with an empty HelpContext for each value
            // in the ConsoleNode enumeration.
            m_helpContexts = new HelpContexts();

            //
            // Create a storage for the Product icons in 32x32 and 16x16 resolutions
            // Although these are only for 32 and 16, any list of icon sizes can be
            // provided.
            m_productIcons = new List<IconInfo>();

            // Create a storage for the Action icons in 32x32 resolution only (for now)
            m_actionIcons = new List<IconInfo>();

            // Let the core know which of the many workstation State Variables we would like to be left-in.
            // We will also need to define exactly how to display this variable and perhaps some variables that we provide 
            // but that we are not necessairly displaying.
            m_StateVariables = new List<StatusItemInfo>();

            m_actions = new Dictionary<ActionId, ActionProcessor>();

            // Action table filled by AddActions and AddLockUnlockAction, so it must exist before
            // either runs. Actions exposes its values to the core, and HandleWorkstationAction
            // uses its keys to recognize this plugin's action ids.
            m_testActions = new Dictionary<ActionId, ActionInfo>();

            // Order matters. InitializeLoadIn fills the icon lists and status items created above.
            // InitializePrivileges creates the power-user and admin privilege lists that
            // AddActions attaches to each ActionInfo, so running AddActions first would hand null
            // lists to every action.
            InitializeLoadIn();
            InitializePrivileges();
            AddActions();

            //
            // Find the Help Files and assign them to their Help Contexts
            m_bShowUI = allowUI;
            // Help files are looked up beside the executing assembly, in a subfolder named after
            // the locale's two-letter language code.
            string codeBase = System.Reflection.Assembly.GetExecutingAssembly().Location;
            string codeBaseFolder = Path.GetDirectoryName(codeBase);
            codeBaseFolder += "\\";

            // Example: a locale of de-DE gives 'de', so the path becomes the assembly folder plus
            // de\DFLoadinHelp.chm. Chinese locales give 'zh', which is mapped to the folder name
            // 'zh-chs' instead.
            string cultureAsTwoLetterString = localeToUse.TwoLetterISOLanguageName;
            if (cultureAsTwoLetterString.Equals("zh"))
            {
                cultureAsTwoLetterString = "zh-chs";
            }
   
            // HelpFilepath returns this path as built; whether the file exists is not checked.
            m_helpFilepath = codeBaseFolder + cultureAsTwoLetterString +  "\\DFLoadinHelp.chm";

            //assign the file path to a help context for DF system health
            m_helpContexts.ContextMap[ConsoleNode.ChannelsRootNode] = m_helpFilepath;
        }

        /// <summary>
        /// Initializes metadata from the Loadin. This method will initialise images
        /// and products names and other data.
        /// </summary>
        private void InitializeLoadIn()
        {
            // Any exception while loading icons is caught and dropped without tracing, so the
            // lists keep whatever was added before the failure. AddStatusItems below runs either
            // way.
            try
            {
                // The one product icon yields a 32x32 and a 16x16 entry. The Icon(Icon, int, int)
                // constructor picks the closest size contained in the source icon.
                Icon dfIcon = DFLoadinResourceMgr.GetIcon("DF");

                IconInfo dfIconInfo = new IconInfo();
                dfIconInfo.icon = new Icon(dfIcon, 32, 32);
                dfIconInfo.tag = "32x32";
                m_productIcons.Add(dfIconInfo);

                dfIconInfo.icon = new Icon(dfIcon, 16, 16);
                dfIconInfo.tag = "16x16";
                m_productIcons.Add(dfIconInfo);

                // Gets Product Action's Icon Resource.
                string[] wsIconTag = new string[] { "DF", "DF_FROZEN", "DF_THAWED", "Install", "Uninstall" ,"Upgrade"  ,"DF_MAINTENANCE" 
                        ,"DF_SEED","DF_THAWED_AND_LOCKED" ,"KeyboardMouseLocked","KeyboardMouseUnlocked2"};

                // These tags match the icon names passed to ActionInfo in AddActions and
                // AddLockUnlockAction and to GroupIconTag in InitializeCustomGroups. A new icon
                // name used in those places needs an entry in this array to get an image in
                // m_actionIcons.
                foreach (string sIcon in wsIconTag)
                {
                    IconInfo dfActionIcons = new IconInfo();
                    dfActionIcons.tag = sIcon;
                    dfActionIcons.icon = DFLoadinResourceMgr.GetIcon(sIcon);
                    m_actionIcons.Add(dfActionIcons);
                }
            }
            catch (Exception ex)
            {
                string strMessage = ex.Message;
            }

            //
            // Initialize Variable Columns
            AddStatusItems();
        }

        

        /// <summary>
        /// Sets up the privileges that WLV Plugin provides and assigns
        /// them to the different built-in privilege groups in the
        /// CoreMSC for the package - admin, power user, guest.
        /// </summary>
        private void InitializePrivileges()
        {
            // Fresh lists are created on each call. The same Privilege objects are shared between
            // m_definedTestPrivileges, the power-user and admin lists, and the ActionInfo objects
            // that AddActions builds from those lists.
            m_definedTestPrivileges = new List<Privilege>();
            m_powerUserPrivileges = new List<Privilege>();
            m_AdminUserPrivileges = new List<Privilege>();

            // Each privilege passes the same localized string for both name arguments, followed by
            // a separate localized description.
            Privilege privRebootFrozen = new Privilege(ProductId,
                DFLoadinResourceMgr.GetString("tag_wlv_DFAction_RebootFrozen"),
                DFLoadinResourceMgr.GetString("tag_wlv_DFAction_RebootFrozen"),
                DFLoadinResourceMgr.GetString("tag_wlv_DFAction_RebootFrozen_Description")
            );

            Privilege privRebootThawed = new Privilege(ProductId,
                DFLoadinResourceMgr.GetString("tag_wlv_DFAction_RebootThawed"),
                DFLoadinResourceMgr.GetString("tag_wlv_DFAction_RebootThawed"),
                DFLoadinResourceMgr.GetString("tag_wlv_DFAction_RebootThawed_Description")
            );

            Privilege privInstallDFClient = new Privilege(ProductId,
               DFLoadinResourceMgr.GetString("tag_wlv_DFAction_InstallDFClient"),
               DFLoadinResourceMgr.GetString("tag_wlv_DFAction_InstallDFClient"),
               DFLoadinResourceMgr.GetString("tag_wlv_schedule_Install_Description")
            );

            Privilege privUninstallDFClient = new Privilege(ProductId,
                 DFLoadinResourceMgr.GetString("tag_wlv_DFAction_UninstallDFClient"),
                 DFLoadinResourceMgr.GetString("tag_wlv_DFAction_UninstallDFClient"),
                 DFLoadinResourceMgr.GetString("tag_wlv_DFAction_UninstallDFClient_Description")
            );

            Privilege privUpgradeDFClient = new Privilege(ProductId,
                 DFLoadinResourceMgr.GetString("tag_wlv_DFAction_UpgradeDFClient"),
                 DFLoadinResourceMgr.GetString("tag_wlv_DFAction_UpgradeDFClient"),
                 DFLoadinResourceMgr.GetString("tag_wlv_DFAction_UpgradeDFClient_Description")
            );
            Privilege privThawedLocked = new Privilege(ProductId,
                DFLoadinResourceMgr.GetString("tag_wlv_DFAction_ThawedAndLockedClient"),
                DFLoadinResourceMgr.GetString("tag_wlv_DFAction_ThawedAndLockedClient"),
                DFLoadinResourceMgr.GetString("tag_wlv_DFAction_ThawedAndLocked_Description")
            );

            Privilege privLockUnlock = new Privilege(ProductId,
                DFLoadinResourceMgr.GetString("tag_wlv_DFAction_LockUnlockPriv"),
                DFLoadinResourceMgr.GetString("tag_wlv_DFAction_LockUnlockPriv"),
                DFLoadinResourceMgr.GetString("tag_wlv_DFAction_LockUnlockPriv_Description")
            );

            Privilege privSetLicenseKey = new Privilege(ProductId,
                DFLoadinResourceMgr.GetString("tag_wlv_DFAction_EnterLicenseKey"),
                DFLoadinResourceMgr.GetString("tag_wlv_DFAction_EnterLicenseKey"),
                DFLoadinResourceMgr.GetString("tag_wlv_DFAction_EnterLicenseKey_Description")
            );

            m_privCanEditProperties = new Privilege(ProductId,
                DFLoadinResourceMgr.GetString("tag_wlv_EditCustomization_Page"),
                DFLoadinResourceMgr.GetString("tag_wlv_EditCustomization_Page"),
                DFLoadinResourceMgr.GetString("tag_wlv_EditCustomization_Page_Description")
            );
            // ProductPrivileges returns these six privileges. privThawedLocked, privLockUnlock and
            // privSetLicenseKey reach the core only through the power-user and admin lists.
            m_definedTestPrivileges.Add(privRebootFrozen);
            m_definedTestPrivileges.Add(privRebootThawed);
            m_definedTestPrivileges.Add(privInstallDFClient);
            m_definedTestPrivileges.Add(privUninstallDFClient);
            m_definedTestPrivileges.Add(privUpgradeDFClient);
            m_definedTestPrivileges.Add(m_privCanEditProperties);

            m_defaultPrivilegeGroups = new List<PrivilegeGroup>();
            // Guest and User are built without a privilege list, so this method grants them no
            // privileges.
            PrivilegeGroup privGuestDefault =
                    new PrivilegeGroup("Guest", ProductId.ToString(),
                        DFLoadinResourceMgr.GetString("tag_ManagerPrevilage_Guest")
                    );
            PrivilegeGroup privUserDefault =
                    new PrivilegeGroup("User", ProductId.ToString(),
                        DFLoadinResourceMgr.GetString("tag_ManagerPrevilage_User")
                    );
            // Power users get the two restart privileges plus thawed-and-locked and lock/unlock.
            // This list is also the one every scope-menu action in AddActions and
            // AddLockUnlockAction requires, including the license action.
            m_powerUserPrivileges.Add(privRebootFrozen);
            m_powerUserPrivileges.Add(privRebootThawed);
            m_powerUserPrivileges.Add(privThawedLocked);
            m_powerUserPrivileges.Add(privLockUnlock);

            PrivilegeGroup privPowerUserDefault =
                    new PrivilegeGroup("PowerUser", ProductId.ToString(),
                         DFLoadinResourceMgr.GetString("tag_ManagerPrevilage_PowerUser"),
                        m_powerUserPrivileges
                 );

            // Each higher group absorbs the one below it. PowerUser gains User's privileges here,
            // and Administrator gains PowerUser's at the second AddRange, so Administrator holds
            // both the admin list and the power-user list.
            privPowerUserDefault.Privileges.AddRange(privUserDefault.Privileges);


            // Admin-only privileges: property editing, install, uninstall, upgrade and license
            // entry. The install, uninstall and upgrade actions in AddActions require this list.
            m_AdminUserPrivileges.Add(m_privCanEditProperties);
            m_AdminUserPrivileges.Add(privInstallDFClient);
            m_AdminUserPrivileges.Add(privUninstallDFClient);
            m_AdminUserPrivileges.Add(privUpgradeDFClient);
            m_AdminUserPrivileges.Add(privSetLicenseKey);

            PrivilegeGroup privAdminDefault =
                    new PrivilegeGroup("Administrator", ProductId.ToString(),
                        DFLoadinResourceMgr.GetString("tag_ad_Administrator")
                    ,
                        m_AdminUserPrivileges
                    );

            privAdminDefault.Privileges.AddRange(privPowerUserDefault.Privileges);

            // DefaultPrivilegeGroups reports the groups to the core in this order: Guest, User,
            // PowerUser, Administrator.
            m_defaultPrivilegeGroups.Add(privGuestDefault);
            m_defaultPrivilegeGroups.Add(privUserDefault);
            m_defaultPrivilegeGroups.Add(privPowerUserDefault);
            m_defaultPrivilegeGroups.Add(privAdminDefault);
            
        }
        /// <summary>
        /// Wraps the reflection probe so that a MissingMethodException counts as "not implemented"
        /// and gives false. Any other exception propagates to the caller.
        /// </summary>
        private bool DoesPlatformImplementsLockKbmImmediate(ICoreBase platform)
        {
            bool isLockKbmImplemented = false;
            try
            {
                isLockKbmImplemented = CheckPlatformImplementsLockKbm(platform);
            }
            catch (System.MissingMethodException)
            {
                isLockKbmImplemented = false;
            }
            return isLockKbmImplemented;   
        }

        /// <summary>
        /// Finds the platform's capabilities property getter by name through reflection, so no
        /// compile-time reference to the capability type is needed. The result must be an array
        /// whose runtime type name is Capability[]. Each element's Name and Value are read through
        /// reflection. The loop stops at the first element whose Name equals the
        /// lock-keyboard-and-mouse capability string and whose Value is boolean true. Any other
        /// shape returns false.
        /// </summary>
        private bool CheckPlatformImplementsLockKbm(ICoreBase platform)
        {
            bool implementsLockKbm = false;
            MethodInfo[] methods = platform.GetType().GetMethods();
            // GetMethods without binding flags returns only public methods, so a non-public getter
            // is not found and the result is false.
            MethodInfo methodInfo = methods.FirstOrDefault(m => m.Name == "get_ObvilixCoreCapabilities"); 
            if (methodInfo != null)
            {
                object result = methodInfo.Invoke(platform, null);
                if (result.GetType().Name == "Capability[]" && result is Array)
                {
                    foreach (object item in ((Array)result))
                    {
                        PropertyInfo nameProp = item.GetType().GetProperty("Name");
                        object nameValue = nameProp.GetValue(item, null);
                        PropertyInfo valueProp = item.GetType().GetProperty("Value");
                        object valueValue = valueProp.GetValue(item, null);
                        if ((nameValue is string && (string)nameValue == "IMPLEMENTS_LOCK_KEYBOARD_AND_MOUSE") &&
                           (valueValue is bool && ((bool)valueValue == true)))
                        {
                            implementsLockKbm = true;
                            break;
                        }
                    }
                }
            }
            return implementsLockKbm;
        }


        /// <summary>
        /// Resolves ActionAttributes.PerformReboot by name at run time. Each enum name is compared
        /// with "PerformReboot" and parsed when it matches. If the enum has no such member the
        /// property returns 0, which adds no bit when ORed into an attribute set.
        /// </summary>
        private ActionAttributes PerformRebootAttribute
        {
            get 
            {
                ActionAttributes actionAttributes = (ActionAttributes)0;
                string[] enumLabels = Enum.GetNames(typeof(ActionAttributes));
                foreach (string enumLabel in enumLabels)
                {
                    if ("PerformReboot".Equals(enumLabel))
                    {
                        actionAttributes = (ActionAttributes)Enum.Parse(typeof(ActionAttributes), enumLabel, true);
                    }
                }
                return actionAttributes; 
            }
        }

        /// <summary>
        /// Define the actions that this plugin provides.
        /// Each action is a combination of an Action Id, Action Category, Text for the action.
        /// Summary, scope, behaviour settings for the action.
        /// Description of the action (for tooltips and menu descriptions).
        /// Attributes (whether the action may be disconnected, may be sent to HH, 
        /// 	is a Product Maintenance Action, should use the Core Announcement Dialog, etc..).
        /// Other Relevant enablers (test face values, template types and image names)
        /// Who should be shown this action.
        /// </summary>
        private void AddActions()
        {
            // ReportAttributes of 0 means no report flags for any action added in this method.
            ReportAttributes repAttributes = (ReportAttributes)0;          

            // Every action shares this node list, including the lock and unlock actions that
            // AddLockUnlockAction adds later from this field. AddActions must therefore run before
            // either Initialize overload.
            lst = new List<ConsoleNode>();
            lst.Add(ConsoleNode.ChannelsRootNode);
            lst.Add(ConsoleNode.YourWorkstationsNode);
            lst.Add(ConsoleNode.WorkstationsNode);
            lst.Add(ConsoleNode.WorkstationGroupsNode);
            lst.Add(ConsoleNode.ActionsNode);
            lst.Add(ConsoleNode.Action_ExecuteNow);
            lst.Add(ConsoleNode.Action_ScheduleTask);
            lst.Add(ConsoleNode.Action_ManageSession);
            lst.Add(ConsoleNode.Action_PowerManagement);
            lst.Add(ConsoleNode.ReportsNode);
            lst.Add(ConsoleNode.Report_ResultFlags);
            lst.Add(ConsoleNode.Report_NoResultFlags);
            lst.Add(ConsoleNode.Report_StatusFlags);
            lst.Add(ConsoleNode.Report_NoStatusFlags);
            lst.Add(ConsoleNode.Report_Channels);
            lst.Add(ConsoleNode.ResultsNode);
            lst.Add(ConsoleNode.Channels_Results_All);
            lst.Add(ConsoleNode.Channels_Results_GreenOnly);
            lst.Add(ConsoleNode.Channels_Results_YellowOnly);
            lst.Add(ConsoleNode.Channels_Results_RedOnly);
            lst.Add(ConsoleNode.StatusNode);


            // Four behaviour variants follow. actBehWithActiveTime enables configuration, prompts,
            // active time and ShowAutomaticWOL, and allows custom behaviour. The reboot-thawed
            // variant shows the same options but sets EnableActiveTime to false.
            // actBehWithActiveTime2 keeps a one-day active time that cannot be edited.
            // actBehWithoutActiveTime hides active time and disables custom behaviour.
            ActionBehaviour actBehWithActiveTime = new ActionBehaviour(ActionBehaviour_ActiveTime);
            actBehWithActiveTime.EnableBehaviourConfiguration = true;
            actBehWithActiveTime.AlwaysShowBehaviourPrompt = true;
            actBehWithActiveTime.ShowAlwaysPrompt = true;
            actBehWithActiveTime.ShowActiveTime = true;
            actBehWithActiveTime.ActiveTime = new TimeSpan(1, 0, 0, 0);
            actBehWithActiveTime.ShowAutomaticWOL = true;
            actBehWithActiveTime.EnableCustomActionBehaviour = true;

            ActionBehaviour actBehWithActiveTimeForReboot = new ActionBehaviour(ActionBehaviour_ActiveTime);
            actBehWithActiveTimeForReboot.EnableBehaviourConfiguration = true;
            actBehWithActiveTimeForReboot.AlwaysShowBehaviourPrompt = true;
            actBehWithActiveTimeForReboot.ShowAlwaysPrompt = true;
            actBehWithActiveTimeForReboot.ShowActiveTime = true;
            actBehWithActiveTimeForReboot.ActiveTime = new TimeSpan(1, 0, 0, 0);
            actBehWithActiveTimeForReboot.ShowAutomaticWOL = true;
            actBehWithActiveTimeForReboot.EnableActiveTime = false;

            ActionBehaviour actBehWithActiveTime2 = new ActionBehaviour(ActionBehaviour_ActiveTime);
            actBehWithActiveTime2.EnableBehaviourConfiguration = true;
            actBehWithActiveTime2.ActiveTime = new TimeSpan(1, 0, 0, 0);
            actBehWithActiveTime2.IsActiveTimeEditable = false;

            ActionBehaviour actBehWithoutActiveTime = new ActionBehaviour(ActionBehaviour_ActiveTime);
            actBehWithoutActiveTime.EnableCustomActionBehaviour = false;
            actBehWithoutActiveTime.ShowActiveTime = false;
            
            ActionMenu me;

            string strLabel, strDescription;

            // The first four actions go to the scope menu and require the power-user list.
            // Install, uninstall and upgrade further down go to the task menu and require the
            // admin list.
            me = ActionMenu.ScopeMenu;
            strLabel = DFLoadinResourceMgr.GetString("tag_wlv_DFAction_RebootFrozen");
            strDescription = DFLoadinResourceMgr.GetString("tag_wlv_DFAction_RebootFrozen_Description");
            // PerformRebootAttribute is ORed in, so OkToProcessAction classes this action as a
            // reboot. As one of this product's own actions, it is still allowed on frozen
            // workstations.
            ActionAttributes actAttributes = (ActionAttributes)(ActionAttributes.CanBeDisconnected | ActionAttributes.CanBeSentToHandheld | ActionAttributes.CoreAnnouncement
                | PerformRebootAttribute);

            ActionInfo actStatusSetRebootFrozen = new ActionInfo(
                ProductId,//act
                DFLoadInConstants.RebootFrozenActionId,
                strLabel,
                strDescription,
                me,
                actAttributes,
                actBehWithActiveTime,
                lst,
                repAttributes,
                "DF_FROZEN",                
                m_powerUserPrivileges);
                this.TestActions.Add(DFLoadInConstants.RebootFrozenActionId, actStatusSetRebootFrozen);

            strLabel = DFLoadinResourceMgr.GetString("tag_wlv_DFAction_RebootThawed");            
            strDescription = DFLoadinResourceMgr.GetString("tag_wlv_DFAction_RebootThawed_Description");
            // AlwaysAvailable is set here and on the thawed-and-locked action, but not on the
            // reboot-frozen action above.
            actAttributes = (ActionAttributes)(ActionAttributes.CanBeDisconnected | ActionAttributes.CanBeSentToHandheld 
                | ActionAttributes.CoreAnnouncement  |  ActionAttributes.AlwaysAvailable |PerformRebootAttribute);

            ActionInfo actStatusRebootThawed = new ActionInfo(
                ProductId,
                DFLoadInConstants.RebootThawedActionId,
                strLabel,
                strDescription,
                me,
                actAttributes,
                actBehWithActiveTimeForReboot,
                lst,
                repAttributes,
                "DF_THAWED",
                m_powerUserPrivileges);
            this.TestActions.Add(DFLoadInConstants.RebootThawedActionId, actStatusRebootThawed);

            // The license action gets its own behaviour, with configuration and custom behaviour
            // turned off. Its attributes have neither PerformReboot nor DisableOnSafeMode, so
            // OkToProcessAction always lets it through.
            ActionBehaviour actBehWithoutActiveTime1 = new ActionBehaviour(new TimeSpan(1, 0, 0, 0));
            actBehWithoutActiveTime1.EnableBehaviourConfiguration = false;
            actBehWithoutActiveTime1.EnableCustomActionBehaviour = false;
            strLabel = DFLoadinResourceMgr.GetString("tag_wlv_DFAction_SetLicenseKey");
            strDescription = DFLoadinResourceMgr.GetString("tag_wlv_DFAction_SetLicenseKey_Description");
            actAttributes = (ActionAttributes)ActionAttributes.CanBeDisconnected | ActionAttributes.CanBeSentToHandheld
                | ActionAttributes.CoreAnnouncement ;
            actStatusRebootThawed = new ActionInfo(
                ProductId,
                DFLoadInConstants.SetDFLicenseActionId,
                strLabel,
                strDescription,
                me,
                actAttributes,
                actBehWithoutActiveTime1,
                lst,
                repAttributes,
                "DF_THAWED",
                m_powerUserPrivileges);
            this.TestActions.Add(DFLoadInConstants.SetDFLicenseActionId, actStatusRebootThawed);

            strLabel = DFLoadinResourceMgr.GetString("tag_wlv_DFAction_ThawedAndLockedClient");
            strDescription = DFLoadinResourceMgr.GetString("tag_wlv_DFAction_ThawedAndLocked_Description");
            actAttributes = (ActionAttributes)(ActionAttributes.CanBeDisconnected | ActionAttributes.CanBeSentToHandheld | ActionAttributes.CoreAnnouncement
                    | ActionAttributes.AlwaysAvailable| PerformRebootAttribute);

            ActionInfo actRebootThawedAndLocked = new ActionInfo(
                ProductId,
                DFLoadInConstants.RebootThawedAndLockedActionId,
                strLabel,
                strDescription,
                me,
                actAttributes,
                actBehWithoutActiveTime,
                lst,
                repAttributes,
                "DF_THAWED_AND_LOCKED",
                m_powerUserPrivileges);
            this.TestActions.Add(DFLoadInConstants.RebootThawedAndLockedActionId, actRebootThawedAndLocked);

            me = ActionMenu.TaskMenu;

            strLabel = DFLoadinResourceMgr.GetString("tag_wlv_DFAction_InstallDFClient");       
            strDescription = DFLoadinResourceMgr.GetString("tag_wlv_DFAction_InstallDFClient_Description");
            // Install sets PerformReboot directly rather than through PerformRebootAttribute.
            // OkToProcessAction excludes this action id from the own-action exception, so an
            // install is refused on a frozen workstation.
            actAttributes = (ActionAttributes.CanBeDisconnected | ActionAttributes.CanBeSentToHandheld | ActionAttributes.ShowMSCComponent | ActionAttributes.PerformReboot);

            // The install action is kept in m_DFInstallActionInfo as well as in the action table.
            m_DFInstallActionInfo = new ActionInfo(
                ProductId,
                DFLoadInConstants.InstallWksDFClientActionId,
                strLabel,
                strDescription,
                ActionMenu.TaskMenu,
                actAttributes,
                actBehWithActiveTime,
                lst,
                repAttributes,
                "Install",
                m_AdminUserPrivileges);
  


            this.TestActions.Add(DFLoadInConstants.InstallWksDFClientActionId, m_DFInstallActionInfo);

            strLabel = DFLoadinResourceMgr.GetString("tag_wlv_DFAction_UninstallDFClient");
            strDescription = DFLoadinResourceMgr.GetString("tag_wlv_DFAction_UninstallDFClient_Description");
            // Uninstall carries DisableOnSafeMode instead of PerformReboot. OkToProcessAction
            // still refuses it on a frozen workstation, because only actions with PerformReboot
            // count as own reboot actions.
            actAttributes = (ActionAttributes)(ActionAttributes.CanBeDisconnected | ActionAttributes.CanBeSentToHandheld | ActionAttributes.ShowMSCComponent | ActionAttributes.DisableOnSafeMode);

            ActionInfo actUninstallWksDFClient = new ActionInfo(
                ProductId,
                DFLoadInConstants.UninstallWksDFClientActionId,
                strLabel,
                strDescription,
                ActionMenu.TaskMenu,
                actAttributes,
                actBehWithActiveTime,
                lst,
                repAttributes,
                "Uninstall",
                m_AdminUserPrivileges);
            this.TestActions.Add(DFLoadInConstants.UninstallWksDFClientActionId, actUninstallWksDFClient);

            strLabel = DFLoadinResourceMgr.GetString("tag_wlv_DFAction_UpgradeDFClient");
            strDescription = DFLoadinResourceMgr.GetString("tag_wlv_DFAction_UpgradeDFClient_Description");
            // Upgrade uses actBehWithActiveTime2, whose one-day active time is shown but not
            // editable. With PerformReboot and this product's id, it is allowed on frozen
            // workstations.
            actAttributes = (ActionAttributes.CanBeDisconnected | ActionAttributes.CanBeSentToHandheld | ActionAttributes.PerformReboot);

            ActionInfo actUpgradeWksDFClient = new ActionInfo(
                ProductId,
                DFLoadInConstants.UpgradeWksDFClientActionId,
                strLabel,
                strDescription,
                ActionMenu.TaskMenu,
                actAttributes,
                actBehWithActiveTime2,
                lst,
                repAttributes,
                "Upgrade",
                m_AdminUserPrivileges);

            this.TestActions.Add(DFLoadInConstants.UpgradeWksDFClientActionId, actUpgradeWksDFClient);           
        }

            /// <summary>
            /// Adds the lock and unlock actions only when the platform does not report the
            /// lock-keyboard-and-mouse capability; a null core base adds nothing. Dictionary.Add
            /// throws ArgumentException for an id already present, so on any one instance this
            /// method must reach the adds at most once.
            /// </summary>
            private void AddLockUnlockAction(ICoreBase i_coreBase)
        {
            if (i_coreBase != null)
            {
                ReportAttributes repAttributes = (ReportAttributes)0;

                ActionMenu me = ActionMenu.ScopeMenu;

                if (!DoesPlatformImplementsLockKbmImmediate(i_coreBase))
                {
                    ActionBehaviour actBehWithoutActiveTime = new ActionBehaviour(ActionBehaviour_ActiveTime);
                    actBehWithoutActiveTime.EnableCustomActionBehaviour = false;
                    actBehWithoutActiveTime.ShowActiveTime = false;

                    string strLabel = DFLoadinResourceMgr.GetString("tag_wlv_DFAction_Lock");
                    string strDescription = DFLoadinResourceMgr.GetString("tag_wlv_DFAction_Lock_Description");
                    // Lock and unlock are AlwaysAvailable scope-menu actions without
                    // CanBeSentToHandheld or PerformReboot, so OkToProcessAction lets them through
                    // whatever the frozen state. Both share one behaviour object and require the
                    // power-user list.
                    ActionAttributes actAttributes = (ActionAttributes)(ActionAttributes.CanBeDisconnected | ActionAttributes.CoreAnnouncement | ActionAttributes.AlwaysAvailable);

                    ActionInfo actLock = new ActionInfo(
                        ProductId,
                        DFLoadInConstants.LockActionId,
                        strLabel,
                        strDescription,
                        me,
                        actAttributes,
                        actBehWithoutActiveTime,
                        lst,
                        repAttributes,
                        "KeyboardMouseLocked",
                        m_powerUserPrivileges);
                    this.TestActions.Add(DFLoadInConstants.LockActionId, actLock);  

                    strLabel = DFLoadinResourceMgr.GetString("tag_wlv_DFAction_UnLock");
                    strDescription = DFLoadinResourceMgr.GetString("tag_wlv_DFAction_UnLock_Description");
                    actAttributes = (ActionAttributes)(ActionAttributes.CanBeDisconnected | ActionAttributes.CoreAnnouncement | ActionAttributes.AlwaysAvailable);

                    ActionInfo actUnlock = new ActionInfo(
                        ProductId,
                        DFLoadInConstants.UnlockActionId,
                        strLabel,
                        strDescription,
                        me,
                        actAttributes,
                        actBehWithoutActiveTime,
                        lst,
                        repAttributes,
                        "KeyboardMouseUnlocked2",
                        m_powerUserPrivileges);
                    this.TestActions.Add(DFLoadInConstants.UnlockActionId, actUnlock);  
                }                
            }
        }


        /// <summary>
        /// Defines the eight status columns that StatusInfo returns. The first six are refreshed on
        /// demand and sortable by report flag, with localized headers. The license key item has no
        /// options and the last-event item is hidden, yet both are read across the plugin for
        /// license matching and for uninstall and seeding detection.
        /// </summary>
        private void AddStatusItems()
        {
            m_DFStateVariables = new List<StatusItemInfo>();



            // Single-state status column. GetDFStatus decodes its bits for display, and the custom
            // groups filter on its exact values.
            StatusItemInfo DFStatus = new StatusItemInfo(
                DFLoadInConstants.m_sidDFStatus,
                StatusItemOptions.RefreshOnDemand | StatusItemOptions.SortByReportFlag,
                DFLoadinResourceMgr.GetString("tag_wlv_DFStatus_Column"),
                "",
                "",

                StatusItemType.SingleState,
                4
            );

            StatusItemInfo DFVersion = new StatusItemInfo(
                DFLoadInConstants.m_sidDFVersion,
                StatusItemOptions.RefreshOnDemand | StatusItemOptions.SortByReportFlag,
                DFLoadinResourceMgr.GetString("tag_wlv_DFVersion_Column"),
                "",
                "",

                StatusItemType.String_NotAnIndex,
                512
            );
            StatusItemInfo DFInstallerFileName = new StatusItemInfo(
              DFLoadInConstants.m_sidDFInstallFileName,
              StatusItemOptions.RefreshOnDemand | StatusItemOptions.SortByReportFlag,
              DFLoadinResourceMgr.GetString("tag_wlv_DFInstallFileName_Column"),
              "",
              "",

              StatusItemType.String_NotAnIndex,
              512
            );
            // Integer flag column with the license header. GetLicenseStatus decodes its low four
            // bits. GetStatusItemDisplayString treats the exact value 0x40 as uninstalled, and
            // ChangeStatusInfo writes that value.
            StatusItemInfo DFStatusFalg = new StatusItemInfo(
               DFLoadInConstants.m_sidDFStatusFalg,
               StatusItemOptions.RefreshOnDemand | StatusItemOptions.SortByReportFlag,
               DFLoadinResourceMgr.GetString("tag_wlv_DFLicense_Column"),
               "",
               "",

               StatusItemType.Int,
               10
            );

            StatusItemInfo DFConfiguration = new StatusItemInfo(
                DFLoadInConstants.m_sidDFConfiguration,
               StatusItemOptions.RefreshOnDemand | StatusItemOptions.SortByReportFlag,
               DFLoadinResourceMgr.GetString("tag_wlv_DFConfigDateTime_Column"),
               "",
               "",

               StatusItemType.String_NotAnIndex,
               512
            );

            StatusItemInfo DFExpiry = new StatusItemInfo(
               DFLoadInConstants.m_sidDFExpiry,
               StatusItemOptions.RefreshOnDemand | StatusItemOptions.SortByReportFlag,
              DFLoadinResourceMgr.GetString("tag_wlv_DFExpiryDate_Column"),
               "",
               "",

               StatusItemType.String_NotAnIndex,
               512
            );
            StatusItemInfo DFLicenseKey = new StatusItemInfo(
                DFLoadInConstants.m_sidDFLicenseKey,
               StatusItemOptions.None ,
              "LicenseKey",
              "",
              "",
              StatusItemType.String_NotAnIndex,
              100
              );
            // Hidden last-event id. The values 2001 and 2007 steer the display (bUninstalled,
            // bSeeding), the install, upgrade and uninstall checks, HandleDatabaseChange, and the
            // skip rule in EnqueueAutoLicenseTaskOnWks.
            StatusItemInfo DFLastEvent = new StatusItemInfo(
                DFLoadInConstants.m_sidDFLastEvent,
                StatusItemOptions.NormalRefreshable | StatusItemOptions.Hidden,
              "LastEventID",
              "",
              "",
              StatusItemType.Int,
              10
              );

            m_DFStateVariables.Add(DFStatus);
            m_DFStateVariables.Add(DFVersion);
            m_DFStateVariables.Add(DFInstallerFileName);
            m_DFStateVariables.Add(DFStatusFalg);
            m_DFStateVariables.Add(DFConfiguration);
            m_DFStateVariables.Add(DFExpiry);
            m_DFStateVariables.Add(DFLicenseKey);
            m_DFStateVariables.Add(DFLastEvent);
        }

       

        /// <summary>
        /// Builds the hidden group whose joins trigger automatic licensing through
        /// GroupEventHandler. It first looks for a group with the localized name and returns
        /// without setting m_InstalledgroupInfo when one is found. Otherwise it creates the group
        /// under the DFLoadInConstants name. Failures are traced, not thrown.
        /// </summary>
        private void CreateInstalledLiceseSubGroup()
        {
            try
            {


                IWorkstationGroupsManager groupsManager = OwnerServer.GroupsManager;
                GroupId groupId;
                if (IsGroupExist(groupsManager, DFLoadinResourceMgr.GetString("tag_DFInstalledGroupName"), out groupId))
                {
                    return;
                }
                string decryptedSerLicVal = "";
                string decriptedEntLicVal = "";
                MsiHelper.DecryptString(m_ServerConfiguration.DFEnterpriseLicenseKey, ref decryptedSerLicVal);
                MsiHelper.DecryptString(m_ServerConfiguration.DFServerLicenseKey, ref decriptedEntLicVal);

                if (!String.IsNullOrEmpty(decryptedSerLicVal))
                {
                    decryptedSerLicVal = decryptedSerLicVal.Replace("-", "");
                }
                if (!String.IsNullOrEmpty(decriptedEntLicVal))
                {
                    decriptedEntLicVal = decriptedEntLicVal.Replace("-", "");
                }
                // One rule with four clauses on status columns: the version starts with an empty
                // string, the version is at or above a fixed minimum, the status flag equals 0x40,
                // and the status equals 0x10 (16, the value InitializeCustomGroups filters on for
                // its seed group).
                WorkstationFilter filter = groupsManager.Factory.CreateFilter();

                Rule rule = groupsManager.Factory.CreateRule();
                VersionNumber versionNumber = new VersionNumber("7.19.220.3180");
                rule.Add(groupsManager.Factory.CreateStringClause(DFLoadInConstants.m_sidDFVersion, EClauseOperations.StartsWith, string.Empty, EStringCompareOptions.JustContainsString));
                rule.Add(groupsManager.Factory.CreateVersionClause(DFLoadInConstants.m_sidDFVersion, EClauseOperations.GreaterThanOrEqual, versionNumber));
                rule.Add(groupsManager.Factory.CreateIntClause(DFLoadInConstants.m_sidDFStatusFalg, EClauseOperations.Equals, 0x40));
                rule.Add(groupsManager.Factory.CreateIntClause(DFLoadInConstants.m_sidDFStatus, EClauseOperations.Equals, 0x10));

                filter.AddRule(rule);
                // The group is created for this product, named, and marked not visible before it
                // is added.
                m_InstalledgroupInfo = groupsManager.Factory.CreateProductGroup(ProductId, DFLoadInConstants.DFInstalledGroupName, filter);
                m_InstalledgroupInfo.Name = DFLoadInConstants.DFInstalledGroupName;
                m_InstalledgroupInfo.Visible = false;
                groupsManager.AddGroup(m_InstalledgroupInfo);
            }
            catch (Exception ex)
            {
                Tracer.Trace("Exception in CreateInstalledLiceseSubGroup: " + ex.Message);
            }
        }

        // This function creates the hidden group of workstations that still need a license key.
        private void CreateAutoLicenseDFCustomGroup()
        {
            // Returns early when a group named DFLicenseGroupName already exists among this
            // plugin's groups. In that case this call does not subscribe GroupEventHandler.
            try
            {
                IWorkstationGroupsManager groupsManager = OwnerServer.GroupsManager;
                GroupId groupId;
                if (IsGroupExist(groupsManager, DFLoadInConstants.DFLicenseGroupName, out groupId))
                {
                    return;
                }                
                Groups = new List<GroupInfo>();

                WorkstationFilter filter = groupsManager.Factory.CreateFilter();


                Rule rule1 = groupsManager.Factory.CreateRule();
                Rule rule2 = groupsManager.Factory.CreateRule();

                // Both stored keys are decrypted and stripped of dashes before they go into string
                // clauses. A key written in dash-separated blocks becomes one unbroken string that
                // can match the workstation's license key column.
                string decryptedSerLicVal = "";
                string decriptedEntLicVal = "";
                MsiHelper.DecryptString(m_ServerConfiguration.DFEnterpriseLicenseKey, ref decryptedSerLicVal);
                MsiHelper.DecryptString(m_ServerConfiguration.DFServerLicenseKey, ref decriptedEntLicVal);

                if (!String.IsNullOrEmpty(decryptedSerLicVal))
                {
                    decryptedSerLicVal = decryptedSerLicVal.Replace("-", "");
                }
                if (!String.IsNullOrEmpty(decriptedEntLicVal))
                {
                    decriptedEntLicVal = decriptedEntLicVal.Replace("-", "");
                }
                // rule1 collects five clauses: the minimum version, the license key starting with
                // each decrypted key, the status flag not equal to 0x40, and the status equal to
                // 0x10. rule2 collects three: the minimum version, any non-empty license key, and
                // the status flag not equal to 0x40.
                VersionNumber versionNumber = new VersionNumber("7.19.220.3180");
                rule1.Add(groupsManager.Factory.CreateVersionClause(DFLoadInConstants.m_sidDFVersion, EClauseOperations.GreaterThanOrEqual, versionNumber));
                filter.AddRule(rule1);
                rule1.Add(groupsManager.Factory.CreateStringClause(DFLoadInConstants.m_sidDFLicenseKey, EClauseOperations.StartsWith, decryptedSerLicVal, EStringCompareOptions.JustContainsString));
                filter.AddRule(rule1);
                rule1.Add(groupsManager.Factory.CreateStringClause(DFLoadInConstants.m_sidDFLicenseKey, EClauseOperations.StartsWith, decriptedEntLicVal, EStringCompareOptions.JustContainsString));
                filter.AddRule(rule1);
                rule1.Add(groupsManager.Factory.CreateIntClause(DFLoadInConstants.m_sidDFStatusFalg, EClauseOperations.NotEqual, 0x40));
                filter.AddRule(rule1);
                rule1.Add(groupsManager.Factory.CreateIntClause(DFLoadInConstants.m_sidDFStatus, EClauseOperations.Equals,0x10));
                filter.AddRule(rule1);


                rule2.Add(groupsManager.Factory.CreateVersionClause(DFLoadInConstants.m_sidDFVersion, EClauseOperations.GreaterThanOrEqual, versionNumber));
                filter.AddRule(rule2);
                rule2.Add(groupsManager.Factory.CreateStringClause(DFLoadInConstants.m_sidDFLicenseKey, EClauseOperations.NotEqual, string.Empty, EStringCompareOptions.JustContainsString));
                filter.AddRule(rule2);
                rule2.Add(groupsManager.Factory.CreateIntClause(DFLoadInConstants.m_sidDFStatusFalg, EClauseOperations.NotEqual, 0x40));
                filter.AddRule(rule2);
                m_grpInfoWks = groupsManager.Factory.CreateProductGroup(ProductId, DFLoadInConstants.DFLicenseGroupName, filter);
                m_grpInfoWks.Name = DFLoadInConstants.DFLicenseGroupName;
                m_grpInfoWks.Visible = false;
                groupsManager.AddGroup(m_grpInfoWks);
                // Subscribes GroupEventHandler to group preference changes. The handler only acts
                // on events for m_InstalledgroupInfo, so CreateInstalledLiceseSubGroup must run
                // first, as Initialize(ICoreServer) arranges.
                groupsManager.SubscribeGroupEvents(EWorkstationGroupsEvents.PreferencesForGroupChanged, GroupEventHandler);
            }
            catch (Exception ex)
            {
                Tracer.Trace("Exception in CreateAutoLicenseDFCustomGroup: " + ex.Message);
            }

        }

        #region GroupEnvent
        /// <summary>
        /// Runs when the core reports a group change. When at least one workstation joins the
        /// hidden installed group, those workstations go to EnqueueAutoLicenseTaskOnWks. Any
        /// exception, including one raised when m_InstalledgroupInfo is null, is traced and
        /// swallowed.
        /// </summary>
        public void GroupEventHandler(object sender, GroupEventArgs args)
        {
            try
            {
                if (args.WorkstationsJoining.Count >= 1 &&
                    args.AffectedGroup.CompareTo(m_InstalledgroupInfo.Id) == 0)
                { 
                    EnqueueAutoLicenseTaskOnWks(args.WorkstationsJoining);
                }

            }
            catch (Exception e)
            {
                Tracer.Trace("Exception is in GroupEventHandler: " + e.Message);
            }
        }
 

        /// <summary>
        /// Called from GroupEventHandler and from the timer callback EnqueueSetLicenseProc, so it
        /// may run on a thread-pool thread. It narrows the list to workstations that do not already
        /// hold a configured key and whose OS class has a valid key. It then enqueues one immediate
        /// SetLicenseKey task for all of them.
        /// </summary>
        private void EnqueueAutoLicenseTaskOnWks(List<WorkstationId> wksIdList)
        {
            try
            {
                if (wksIdList.Count >= 1)
                {
                    TaskActionParams actParams = null;
                    DFLicenseKeyActionParam licenseParam = null;
                    WksInfoHelper wksInfoHelper = new WksInfoHelper((OwnerServer as ICoreBase).CreateDataStoreAccessHelper());
                    List<WorkstationId> licenselessWkstIdList = new List<WorkstationId>();
                    bool isServerLicenseValid = false;
                    bool isEntLicenseValid = false;
                    string serverLicenseValue = "";
                    string entLicenseValue = "";                    
                    // Each stored key is decrypted and validated once per call. Server keys are
                    // validated under the code "DSE". The enterprise key is tried under GarteLixId
                    // first and then "DFK".
                    if (!String.IsNullOrEmpty(m_ServerConfiguration.DFServerLicenseKey))
                    {
                        MsiHelper.DecryptString(m_ServerConfiguration.DFServerLicenseKey, ref serverLicenseValue);
                        isServerLicenseValid = IsLicenseKeyValid(serverLicenseValue, "DSE");
                    }
                    if (!String.IsNullOrEmpty(m_ServerConfiguration.DFEnterpriseLicenseKey))
                    {
                        MsiHelper.DecryptString(m_ServerConfiguration.DFEnterpriseLicenseKey, ref entLicenseValue);
                        isEntLicenseValid = IsLicenseKeyValid(entLicenseValue, DFLoadInConstants.GarteLixId);
                        if (!isEntLicenseValid)
                        {
                            isEntLicenseValid = IsLicenseKeyValid(entLicenseValue, "DFK");
                        }

                    }
                    // One status snapshot is read for the whole list in a single call; every check
                    // in the loop below reads from it.
                    DataStoreAccessHelper dataStoreHelper = (OwnerServer as ICoreBase).CreateDataStoreAccessHelper();
                    StatusDataResult resultStatusData = dataStoreHelper.GetStatusData(wksIdList);
                    foreach (WorkstationId wkstId in wksIdList)
                    {
                        // A workstation is skipped when its license key, with dashes removed,
                        // equals either configured key ignoring case. For example, a stored key
                        // "AB-CD" matches a reported "abcd". The last-event check below runs only
                        // when the license key item is present, and the events 2001, 2003 and 2007
                        // also skip the workstation.
                        if ((resultStatusData.Data[wkstId])[DFLoadInConstants.m_sidDFLicenseKey] != null)
                        {
                            if (!String.IsNullOrEmpty(((StatusItem)(resultStatusData.Data[wkstId])[DFLoadInConstants.m_sidDFLicenseKey]).ToString()))
                            {
                                string workstationLicense = ((StatusItem)(resultStatusData.Data[wkstId])[DFLoadInConstants.m_sidDFLicenseKey]).ToString().Replace("-", "");                                                 
                                string fullServerString= "";
                                string fullEntString = "";
                                if (!String.IsNullOrEmpty(entLicenseValue))
                                {
                                    fullEntString = entLicenseValue.Replace("-", "");
                                }
                                if (!String.IsNullOrEmpty(serverLicenseValue)) 
                                {
                                    fullServerString= serverLicenseValue.Replace("-", "");
                                }
                             
                                
                                if (workstationLicense.Equals(fullEntString, StringComparison.CurrentCultureIgnoreCase) || workstationLicense.Equals(fullServerString, StringComparison.CurrentCultureIgnoreCase))
                                {
                                    continue;
                                }
                            }
                            // Check for workstation last Event ID.
                            if ((resultStatusData.Data[wkstId])[DFLoadInConstants.m_sidDFLastEvent] != null)
                            {
                                if (((StatusItem)(resultStatusData.Data[wkstId])[DFLoadInConstants.m_sidDFLastEvent]).Value != null
                                    && !(((StatusItem)(resultStatusData.Data[wkstId])[DFLoadInConstants.m_sidDFLastEvent]).Value is System.DBNull))
                                {
                                    int eventId = -1;
                                    if (Int32.TryParse(((StatusItem)(resultStatusData.Data[wkstId])[DFLoadInConstants.m_sidDFLastEvent]).Value.ToString(), out eventId))
                                    {
                                        if (eventId == 2001 || eventId == 2003|| eventId == 2007 )
                                        {
                                            continue;
                                        }
                                    }
                                }
                            }


                        }
                        // Remaining workstations are split by OS. Server OS types need the server
                        // key to be configured and to have passed IsLicenseKeyValid; all others
                        // need the enterprise key. For example, a server whose key is configured
                        // but failed validation is left out.
                        if (IsWorkstationOSIsServer(wkstId, wksInfoHelper))
                        {
                            if (!String.IsNullOrEmpty(m_ServerConfiguration.DFServerLicenseKey))
                            {
                                if (isServerLicenseValid)
                                {
                                    licenselessWkstIdList.Add(wkstId);
                                }
                            }
                        }
                        else
                        {
                            if (!String.IsNullOrEmpty(m_ServerConfiguration.DFEnterpriseLicenseKey))
                            {
                                if (isEntLicenseValid)
                                {
                                    licenselessWkstIdList.Add(wkstId);
                                }
                            }
                        }
                    }
                    // One task covers every collected workstation. AutoLicenseDFClient decrypts
                    // the keys again and returns false, creating no task, when neither key
                    // decrypts to non-empty text.
                    if (licenselessWkstIdList.Count >= 1)
                    {
                        TaskWorkstations taskWorkstations = (OwnerServer as ICoreBase).TaskProcessor.Factory.CreateTaskWorkstations(licenselessWkstIdList);
                        if (AutoLicenseDFClient(taskWorkstations.WorkstationIds, ref licenseParam))
                        {

                            actParams = licenseParam;

                            actParams.TaskName = "SetLicenseKey";
                            // The server-side task always uses ETaskTense.Immediate, while console
                            // actions pass the tense the user chose. A null task is not enqueued.
                            Task licenseTask = (OwnerServer as ICoreBase).TaskProcessor.Factory.CreateTask(
                                actParams, taskWorkstations, ETaskTense.Immediate);
                            if (licenseTask != null)
                            {
                                (OwnerServer as ICoreBase).TaskProcessor.EnqueueTask(licenseTask);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.Trace("Exception is occured in EnqueueAutoLicenseTaskOnWks" + ex.Message);
            }
        }

        #endregion

        /// <summary>
        /// Returns true only for the three Windows Server types listed. A null id, an invalid OS
        /// type or any other OS counts as a workstation, which routes it to the enterprise key.
        /// </summary>
        private bool IsWorkstationOSIsServer(WorkstationId i_wksId,WksInfoHelper i_wksInfoHelper)
        {
            bool isServer = false;
            if (i_wksId == null)
                return isServer;
            
            WksOsInfo wksOsDetails= i_wksInfoHelper.GetWorkstationOsInfo(i_wksId);
            if (wksOsDetails.OsType != OsType.InvalidOSType)
            {
                if (wksOsDetails.OsType == OsType.WinServer2003 ||
                    wksOsDetails.OsType == OsType.WinServer2008 ||
                    wksOsDetails.OsType == OsType.WinServer2008R2)
                {
                    isServer = true;
                }
            }
            return isServer;
        }
        /// <summary>
        ///     This function sends the Auto license command if the license keys 
        ///     mentioned in the wms.exe.config are valid.
        /// </summary>
        /// <param name="selectedWorkstations"></param>
        /// <param name="o_param"></param>
        /// <returns></returns>
        private bool AutoLicenseDFClient(List<WorkstationId> selectedWorkstations, ref DFLicenseKeyActionParam o_param)
        {
            
            // An empty list sets o_param to null and returns false. When at least one encrypted
            // key is configured, both are decrypted; if either gives non-empty text, a
            // DFLicenseKeyActionParam is built with both keys and the code from GetDecryptedCode.
            // Exceptions are traced, and the method returns false.
            bool isSuccess = false;
            try
            {


            if (selectedWorkstations.Count <= 0)
            {
                o_param = null;
                return isSuccess;
            }
            // Check the license key in the loadin configuration.
            if (!String.IsNullOrEmpty(m_ServerConfiguration.DFServerLicenseKey)
                || !String.IsNullOrEmpty(m_ServerConfiguration.DFEnterpriseLicenseKey))
            {
                string decryptedSerLicVal = "";
                string decriptedEntLicVal = "";
                // The first string argument passed below holds the decrypted enterprise key and
                // the second holds the decrypted server key.
                MsiHelper.DecryptString(m_ServerConfiguration.DFEnterpriseLicenseKey, ref decryptedSerLicVal);
                MsiHelper.DecryptString(m_ServerConfiguration.DFServerLicenseKey, ref decriptedEntLicVal);
       
                    if (!String.IsNullOrEmpty(decryptedSerLicVal) ||
                        !String.IsNullOrEmpty(decriptedEntLicVal))
                    {
                        o_param = new DFLicenseKeyActionParam(DFLoadInConstants.SetDFLicenseActionId,
                                                                decryptedSerLicVal,
                                                                decriptedEntLicVal,
                                                                GetDecryptedCode());    
                            isSuccess = true;

                    }
                
                
                
            }

            }
            catch (Exception e)
            {
                Tracer.Trace("Exception in AutoLicenseDFClient: " + e.Message);
            }
            return isSuccess;

        }
        /// <summary>
        /// Creates five visible product groups. Each one filters the status column on exact values
        /// and carries an icon tag from m_actionIcons. Because matches are exact, a value such as
        /// 0x02000001 is not in the frozen group, which tests only for 1, even though GetDFStatus
        /// shows it with a frozen label.
        /// </summary>
        private void InitializeCustomGroups()
        {

            IWorkstationGroupsManager groupsManager = OwnerServer.GroupsManager;

            Groups = new List<GroupInfo>();

            WorkstationFilter filter = groupsManager.Factory.CreateFilter();
            Rule rule = groupsManager.Factory.CreateRule();

            rule.Add(groupsManager.Factory.CreateIntClause(DFLoadInConstants.m_sidDFStatus, EClauseOperations.Equals, 1));

            filter.AddRule(rule);

            GroupInfo grpInfoFrozen = null;
            grpInfoFrozen = groupsManager.Factory.CreateProductGroup(ProductId, DFLoadinResourceMgr.GetString("tag_wlv_Status_DFStatusFrozen"), filter);
            grpInfoFrozen.GroupIconTag = "DF_FROZEN";
            Groups.Add(grpInfoFrozen);

            filter = groupsManager.Factory.CreateFilter();
            rule = groupsManager.Factory.CreateRule();
            // Two rules in one filter: one for status 2, and one for 67108866 (0x04000002), which
            // GetDFStatus shows with the thawed-license-expired label.
            Rule rule1 = groupsManager.Factory.CreateRule();

            // It has no reboot protection
            rule.Add(groupsManager.Factory.CreateIntClause(DFLoadInConstants.m_sidDFStatus, EClauseOperations.Equals, 2));
            rule1.Add(groupsManager.Factory.CreateIntClause(DFLoadInConstants.m_sidDFStatus, EClauseOperations.Equals, 67108866));//  no reboot protection + License Exp

            filter.AddRule(rule);
            filter.AddRule(rule1);

            // Build a group and connect it to the filter
            GroupInfo grpInfoThawed = null;
            grpInfoThawed = groupsManager.Factory.CreateProductGroup(ProductId, DFLoadinResourceMgr.GetString("tag_wlv_Status_DFStatusThawed"), filter);
            grpInfoThawed.GroupIconTag = "DF_THAWED";
            Groups.Add(grpInfoThawed);



            filter = groupsManager.Factory.CreateFilter();
            rule = groupsManager.Factory.CreateRule();
            Rule rule2 = groupsManager.Factory.CreateRule();
            // 134217730 is 0x08000002 and 33554434 is 0x02000002. GetDFStatus decodes both with
            // the thawed-and-locked label, the same label this group uses.
            rule.Add(groupsManager.Factory.CreateIntClause(DFLoadInConstants.m_sidDFStatus, EClauseOperations.Equals, 134217730));// no reboot protection + User Lock
            rule2.Add(groupsManager.Factory.CreateIntClause(DFLoadInConstants.m_sidDFStatus, EClauseOperations.Equals, 33554434));//  no reboot protection + Deep Freeze Lock
            filter.AddRule(rule);
            filter.AddRule(rule2);

            GroupInfo grpInfo = null;
            grpInfo = groupsManager.Factory.CreateProductGroup(ProductId, DFLoadinResourceMgr.GetString("tag_wlv_Status_DFStatusThawedLocked"), filter);
            grpInfo.GroupIconTag = "DF_THAWED_AND_LOCKED";
            Groups.Add(grpInfo);


            filter = groupsManager.Factory.CreateFilter();
            rule = groupsManager.Factory.CreateRule();
            // 16777218 is 0x01000002: bit 0x02 plus the 0x01000000 bit that GetDFStatus and
            // IsWksInMaintenaceMode test for maintenance.
            rule.Add(groupsManager.Factory.CreateIntClause(DFLoadInConstants.m_sidDFStatus, EClauseOperations.Equals, 16777218));// Maintance Mode
            filter.AddRule(rule);

            GroupInfo grpInfoMainanceMode = null;
            grpInfoMainanceMode = groupsManager.Factory.CreateProductGroup(ProductId, DFLoadinResourceMgr.GetString("tag_wlv_Status_DFStatusMaintenanceMode"), filter);
            grpInfoMainanceMode.GroupIconTag = "DF_MAINTENANCE";
            Groups.Add(grpInfoMainanceMode);


            filter = groupsManager.Factory.CreateFilter();
            rule = groupsManager.Factory.CreateRule();
            // Exactly 16 (0x10). ChangeStatusInfoForSeed writes this value, and the install and
            // upgrade checks also test for status == 16.
            rule.Add(groupsManager.Factory.CreateIntClause(DFLoadInConstants.m_sidDFStatus, EClauseOperations.Equals, 16));// Seeding
            filter.AddRule(rule);

            GroupInfo grpInfoSeed = null;
            grpInfoSeed = groupsManager.Factory.CreateProductGroup(ProductId, DFLoadinResourceMgr.GetString("tag_wlv_Status_DFStatusSeed"), filter);
            grpInfoSeed.GroupIconTag = "DF_SEED";
            Groups.Add(grpInfoSeed);

            // Create the Groups within the Tree Structure
            foreach (GroupInfo currGroup in Groups)
            {
                // Groups are added only after all five are built. An exception while building
                // stops the method before any group is added, and the exception reaches the
                // caller.
                groupsManager.AddGroup(currGroup);
            }
        }

        /// <summary>
        /// This function returns the bool to tell if the groups are already created or not.
        /// </summary>
        /// <returns></returns>
        private bool IsGroupAlreadyCreated()
        {
            // Uses a registry key under HKEY_LOCAL_MACHINE as a one-time marker: the first call
            // creates the key and returns false, and later calls return true. CreateSubKey needs
            // write access to that hive and throws UnauthorizedAccessException without it.
            bool isGroupCreated = false;
            RegistryKey objRegKey = Registry.LocalMachine.OpenSubKey("Software\\GroupCreated");
            if (objRegKey != null)
            {
                isGroupCreated = true;
            }
            else
            {
                isGroupCreated = false;
                Registry.LocalMachine.CreateSubKey(@"Software\GroupCreated");
            }
            return isGroupCreated;
        }

        /// <summary>
        /// Called when the product has been uninstalled from a workstation.
        /// </summary>
        /// <param name="i_wksId"></param>
        public void ChangeStatusInfo(WorkstationId i_wksId)
        {


            // Overwrites two status columns for one workstation: status 0 and status flag 64
            // (0x40). GetStatusItemDisplayString then sees flag 0x40 and shows the workstation as
            // uninstalled. HandleDatabaseChange's flag != 64 test stops the same workstation from
            // being rewritten on the next notification. Errors are traced.
            try
            {

                DataStoreAccessHelper dStoreAccessHelper = OwnerConsole.CreateDataStoreAccessHelper();
                List<StatusItem> changingStatus = new List<StatusItem>();
                StatusItem sResultState_Frozen_Thwaw_Status = new StatusItem(DFLoadInConstants.m_sidDFStatus, StatusItemType.SingleState, 0);
                changingStatus.Add(sResultState_Frozen_Thwaw_Status);
                StatusItem sResultState_Frozen_Attributes = new StatusItem(DFLoadInConstants.m_sidDFStatusFalg, StatusItemType.Int, 64);

                changingStatus.Add(sResultState_Frozen_Attributes);


                WorkstationStatus changingWksStatus = new WorkstationStatus(i_wksId, changingStatus);


                dStoreAccessHelper.UpdateStatus(changingWksStatus);
            }
            catch (Exception e)
            {
                Tracer.Trace("Exception in ChangeStatusInfo: " + e.Message);
            }
                                  

            

        }


        public void ChangeStatusInfoForSeed(WorkstationId i_wksId)
        {

            // Same write as ChangeStatusInfo, but sets the status to 16, the value the seed group
            // filters on. The flag is also set to 64 so HandleDatabaseChange does not repeat the
            // write. The display still shows seeding, because GetStatusItemDisplayString checks
            // event 2007 before the flag.
            try
            {

                DataStoreAccessHelper dStoreAccessHelper = OwnerConsole.CreateDataStoreAccessHelper();
                List<StatusItem> changingStatus = new List<StatusItem>();
                StatusItem sResultState_Frozen_Thwaw_Status = new StatusItem(DFLoadInConstants.m_sidDFStatus, StatusItemType.SingleState, 16); // Sedding
                changingStatus.Add(sResultState_Frozen_Thwaw_Status);
                StatusItem sResultState_Frozen_Attributes = new StatusItem(DFLoadInConstants.m_sidDFStatusFalg, StatusItemType.Int, 64);

                changingStatus.Add(sResultState_Frozen_Attributes);


                WorkstationStatus changingWksStatus = new WorkstationStatus(i_wksId, changingStatus);


                dStoreAccessHelper.UpdateStatus(changingWksStatus);
            }
            catch (Exception e)
            {
                Tracer.Trace("Exception in ChangeStatusInfoForSeed: " + e.Message);
            }

        }


        /// <summary>
        /// Console-side handler subscribed in Initialize(ICoreConsole). It reads the recently
        /// changed status rows. For each workstation whose last event and status flag both parse as
        /// integers, event 2001 with a flag other than 64 calls ChangeStatusInfo, and event 2007
        /// with such a flag calls ChangeStatusInfoForSeed. Example: event 2001 with flag 3 is
        /// rewritten; the next notification sees flag 64 and does nothing.
        /// </summary>
        private void HandleDatabaseChange(object sender, ChangeEventArgs args)
        {
            StatusDataResult results = m_Datastore.GetStatusDataRecent();


            if (results.Data.Count > 0)
            {
                foreach (WorkstationId currWorkstation in results.Data.Keys)
                {
                    WorkstationStatus currWSStatus = results.Data[currWorkstation];
                    StatusItem lastEvent = currWSStatus[DFLoadInConstants.m_sidDFLastEvent];
                    StatusItem attFlag = currWSStatus[DFLoadInConstants.m_sidDFStatusFalg];
                    if (lastEvent != null && attFlag != null && lastEvent.Value != null && attFlag.Value != null
                        && !(lastEvent.Value is System.DBNull) && !(attFlag.Value is System.DBNull))
                    {
                        int eventid = -1; int flagid = -1;
                        if (Int32.TryParse((lastEvent.Value).ToString(), out eventid))
                        {
                            if (Int32.TryParse((attFlag.Value).ToString(), out flagid))
                            {
                                if (eventid == 2001 && flagid != 64)
                                {
                                    ChangeStatusInfo(currWorkstation);
                                }
                                else if (eventid == 2007 && flagid != 64)
                                {
                                    ChangeStatusInfoForSeed(currWorkstation);
                                }
                            }
                        }
                    }
                }
            }
          
        }

        #region ILoadin Members

        /// <summary>
        /// List of Actions that are specific to this product.
        /// This collection should not include actions defined in 
        /// other plugins that the DeepFreezeLoadIn provides (for example Core-wide Actions).
        /// </summary>
        /// 
        private Dictionary<ActionId, ActionInfo> TestActions
        {
            get { return m_testActions; }
        }


        /// <summary>
        /// This collection should not include actions defined in 
        /// other plugins that the DeepFreezeLoadIn provides (for example Core-wide Actions).
        /// </summary>
        public override ICollection<ActionInfo> Actions
        {
            // Returns the dictionary's live Values view, so actions added later by
            // AddLockUnlockAction appear without rebuilding the collection.
            get { return m_testActions.Values; }
        }
        #endregion

        #region ILoadin Members

        /// <summary>
        /// Client-side configuration of the WLV Plugin
        /// </summary>
        public override ConsoleLoadinConfiguration ConsoleConfiguration
        {
            get
            {
                return m_LoadinConfiguration;
            }
            set
            {
                // The cast throws InvalidCastException if the core supplies a configuration of
                // another type.
                m_LoadinConfiguration = (DFLoadinConsoleConfiguration)value;
            }
        }

        /// <summary>
        /// Server-side configuration of the WLV Plugin
        /// </summary>
        public override ServerLoadinConfiguration ServerConfiguration
        {
            get
            {
                return m_ServerConfiguration;
            }
            set
            {
                // A replacement configuration changes the keys, customization code and timing
                // values that licensing, GetDecryptedCode and HandleWorkstationAction read later.
                // The period of a timer already started is not changed.
                m_ServerConfiguration = (DFLoadinServerConfiguration)value;
            }

        }

        /// <summary>
        /// Maps each action id to a new processor built with the channel stored by
        /// Initialize(CultureInfo, INetworkCommunication) and with the owning server.
        /// Thawed-and-locked, lock and unlock share DFGenericLockedActionProcessor, and any other
        /// id returns null. If this runs before that Initialize, the processors receive a null
        /// channel.
        /// </summary>
        public ActionProcessor GetActionProcessor(ActionId actionId)
        {

            if (actionId.Equals(DFLoadInConstants.InstallWksDFClientActionId))
            {
                return new UpgradeInstallActionProcessor(actionId, m_netComm, OwnerServer);
            }
            if (actionId.Equals(DFLoadInConstants.UninstallWksDFClientActionId))
            {
                return new UnInstallActionProcessor(actionId, m_netComm, OwnerServer);
            }
            if (actionId.Equals(DFLoadInConstants.RebootThawedActionId))
            {
                return new DFThawedActionProcessor(actionId, m_netComm, OwnerServer);
            }
            if (actionId.Equals(DFLoadInConstants.RebootFrozenActionId))
            {
                return new DFFrozenActionProcessor(actionId, m_netComm, OwnerServer);
            }
            if (actionId.Equals(DFLoadInConstants.UpgradeWksDFClientActionId))
            {
                return new UpgradeActionProcessor(actionId, m_netComm, OwnerServer);
            }
            if (actionId.Equals(DFLoadInConstants.RebootThawedAndLockedActionId))
            {
                return new DFGenericLockedActionProcessor(actionId, m_netComm, OwnerServer);
            }
            if (actionId.Equals(DFLoadInConstants.LockActionId))
            {
                return new DFGenericLockedActionProcessor(actionId, m_netComm, OwnerServer);
            }
            if (actionId.Equals(DFLoadInConstants.UnlockActionId))
            {
                return new DFGenericLockedActionProcessor(actionId, m_netComm, OwnerServer);
            }
            if (actionId.Equals(DFLoadInConstants.SetDFLicenseActionId))
            {
                return new DFUpdateLicenseKey(actionId, m_netComm, OwnerServer);
            }
            return null;
        }

        public string GetTaskResultMessage(int taskResultCode)
        {
            // Every result code maps to this one fixed text.
            return "No message";
        }
        public void Initialize(System.Globalization.CultureInfo localeInfo, INetworkCommunication netComm)
        {
            // Only the communication channel is stored; localeInfo is not used here.
            m_netComm = netComm;
        }

        #region New

        /// <summary>
        ///   This function will save the required configuration data(License key, Customization code) to the Loadin.
        ///   Since we are reading the data directly from the registry at the time of install. 
        /// </summary>
        private void SaveRequiredConfigData()
        {
            // Imports values left in the console registry key. Each value found is validated or
            // length-checked and encrypted into m_ServerConfiguration. It is then deleted from the
            // registry whether or not it was accepted, so a rejected value is not retried. The
            // configuration is saved through OwnerServer only when at least one value was
            // accepted.
            if (this.OwnerServer != null)
            {
                bool confDataSaved = false;
                if (m_ServerConfiguration != null)
                {
                    // Blocks the calling thread for ten seconds before the registry is read.
                    // Initialize(ICoreServer) calls this method synchronously, so server
                    // initialization waits that long.
                    System.Threading.Thread.Sleep(10000);
                    // Opened writable because each value is deleted after use. OpenSubKey returns
                    // null when the key is missing, and each block below checks for that.
                    RegistryKey objRegKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Obvilix\Obvilix Core 3\Console",true);
                    if (objRegKey != null && objRegKey.GetValue("DFLicVal") != null)
                    {
                        string DFLicVal = objRegKey.GetValue("DFLicVal").ToString();                        
                        string EntEncryptedLic = "";                            
                        // The enterprise key is accepted under either GarteLixId or "DFK". The
                        // stored value is the encrypted key, not the plain registry text.
                        if (GetEntServerLicenseKey(DFLicVal, ref EntEncryptedLic, DFLoadInConstants.GarteLixId) 
                                || GetEntServerLicenseKey(DFLicVal, ref EntEncryptedLic, "DFK"))
                        {
                            m_ServerConfiguration.DFEnterpriseLicenseKey = EntEncryptedLic;
                            confDataSaved = true;
                        }                        
                        objRegKey.DeleteValue("DFLicVal");
                    }     
                    if (objRegKey != null && objRegKey.GetValue("DFServerLicVal") != null)
                    {
                        string DFServerLicVal = objRegKey.GetValue("DFServerLicVal").ToString();                      
                        string ServerEncryptedLic = "";
                        if (GetEntServerLicenseKey(DFServerLicVal, ref ServerEncryptedLic, "DSE"))
                        {
                            m_ServerConfiguration.DFServerLicenseKey = ServerEncryptedLic;
                            confDataSaved = true;

                        }                        
                        objRegKey.DeleteValue("DFServerLicVal");
                    }

                    if (objRegKey != null && objRegKey.GetValue("DFCustCode") != null)
                    {
                        string strCustCode = "";
                        // The customization code is accepted when it has at least 8 characters
                        // (see GetCustCode), and is stored encrypted.
                        string custCodeData = objRegKey.GetValue("DFCustCode").ToString();
                        if (GetCustCode(custCodeData, ref strCustCode))
                        {
                            m_ServerConfiguration.CustmizationCode = strCustCode;
                            confDataSaved = true;

                        }  
                         objRegKey.DeleteValue("DFCustCode");
                    }
                }
                if (confDataSaved)
                {
                    OwnerServer.SaveConfiguration(m_ServerConfiguration);
                }                
            }
        }
        #endregion
        /// <summary>  
        /// This function will get the customization code from the custom action data.
        /// It will first check whether the data key exists in the registry or not.
        /// If yes then customization code wiil be fetched otherwise false will get return.
        /// </summary>
        private bool GetCustCode(string i_strCustData, ref string o_strCustCode)
        {
            

            // Null or empty input returns false. Otherwise, text of 8 or more characters is
            // encrypted into o_strCustCode and true is returned. A 7-character value returns false
            // and leaves o_strCustCode as the caller passed it. The content is not checked
            // further.
            bool isProcessSuccessFull = false;
            if (String.IsNullOrEmpty(i_strCustData))
                return isProcessSuccessFull;

            if (i_strCustData.Length >= 8)
            {
                MsiHelper.EncryptString(i_strCustData, ref o_strCustCode);
                isProcessSuccessFull = true;
            }
            return isProcessSuccessFull;
        }
        private bool GetEntServerLicenseKey(string i_strLicData, ref string o_strEntEncryptedLic, string i_ProductId)
        {
            // Encrypts the plain key into o_strEntEncryptedLic only when IsLicenseKeyValid accepts
            // it under i_ProductId. Null, empty or invalid keys return false and leave the output
            // unchanged, so SaveRequiredConfigData can retry with a second product code and the
            // same output variable.
            bool isProcessSuccessFull = false;
            if (String.IsNullOrEmpty(i_strLicData))
                return isProcessSuccessFull;
            if (IsLicenseKeyValid(i_strLicData, i_ProductId))
            {
                MsiHelper.EncryptString(i_strLicData, ref o_strEntEncryptedLic);
                isProcessSuccessFull = true;
            }
            return isProcessSuccessFull;
        }

        private bool IsLicenseKeyValid(string i_strLisenceKey, string i_strProductCode)
        {
            // Checks a plain license key for one product code against this assembly's version and
            // yesterday's date. A null or empty key or code returns false. Any exception, such as
            // a major version too large for a byte, is traced and gives false.
            bool isLicValid = false;
            if (String.IsNullOrEmpty(i_strLisenceKey) || String.IsNullOrEmpty(i_strProductCode))
                return isLicValid;
            try
            {
                // Example: assembly version 8.35 gives a first number of 8 and a second of 35 / 10
                // = 3 (integer division). Both values must fit in a byte for the Convert.ToByte
                // calls below.
                Version versionNumber = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                string strFirstNumberStr = versionNumber.Major.ToString();
                string strSecondNumberStr = versionNumber.Minor.ToString();

                ObvilixLicenseHelper objObvilixLicenseHelper = null;
                if (!String.IsNullOrEmpty(i_strLisenceKey))
                {
                    int intSecondNumberVal = Convert.ToInt32(strSecondNumberStr);
                    intSecondNumberVal = intSecondNumberVal / 10;
                    // Yesterday as an OLE Automation date, which is a day count with the time of
                    // day as the fraction. Convert.ToInt64 rounds it to the nearest whole number,
                    // sending halves to the even number.
                    Int64 intToData = Convert.ToInt64(DateTime.Now.Subtract(new TimeSpan(1, 0, 0, 0)).ToOADate());

                    objObvilixLicenseHelper = new ObvilixLicenseHelper(i_strLisenceKey,
                                                                            Convert.ToByte(strFirstNumberStr),
                                                                            Convert.ToByte(intSecondNumberVal),
                                                                            i_strProductCode,
                                                                            intToData,
                                                                            1);

                    Lic_LicenseKeyType licenseKeyType = Lic_LicenseKeyType.Lic_LT_First;
                    string licenseDetails = "";
                    bool isExpired = false;
                    // A key passes only when the helper reports it valid and not expired. The key
                    // type and details the helper returns are ignored.
                    if (objObvilixLicenseHelper != null 
                        && objObvilixLicenseHelper.IsValidLicense(ref licenseKeyType, ref licenseDetails, ref isExpired)
                        && !isExpired)
                    {
                        isLicValid = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.Trace("Exception is in Initialize server IsLicenseKeyValid: " + ex.Message);
            }
            return isLicValid;
        }

        /// <summary>
        /// Performs initialization of the console-based portion of the Loadin.
        /// </summary>
        /// <param name="ownerConsole">
        /// An instance of the interface that allows the plugin to access core console products.
        /// </param>
        public override void Initialize(ICoreConsole ownerConsole)
        {
            // Does nothing beyond base initialization when the console is not connected. When the
            // server node name contains '(', it offers the customization dialog and subscribes
            // HandleDatabaseChange to workstation-group notifications. Any connected console then
            // gets the lock actions.
            base.Initialize(ownerConsole);
            if (ownerConsole.ConnectedToServer)
            {
                if (ownerConsole.CoreServerNodeName != null && ownerConsole.CoreServerNodeName.Contains("("))
                {                    
                    this.ShowCustomizationDialog(m_bShowUI, ownerConsole.CoreServerNodeName);
                    // The helper is kept in m_Datastore because HandleDatabaseChange reads recent
                    // status data through it on every notification.
                    m_Datastore = (OwnerConsole as ICoreBase).CreateDataStoreAccessHelper(true);
                    m_Datastore.SubscribeToLksNotifications(HandleDatabaseChange, EnterpiseNotification.WksGroupsChanged);
                    
                }
                AddLockUnlockAction(ownerConsole);
            }
        }
        /// <summary>
        /// Perform intialization of the server-based portion of the Loadin.
        /// </summary>
        /// <param name="ownerServer">
        /// Instance of the interface to access server based resources.
        /// </param>
        public override void Initialize(ICoreServer ownerServer)
        {
            // Order matters. SaveRequiredConfigData fills the keys and customization code that the
            // group builders and license tasks read. CreateInstalledLiceseSubGroup must set
            // m_InstalledgroupInfo before CreateAutoLicenseDFCustomGroup subscribes
            // GroupEventHandler. The timer starts last, so its first callback finds the license
            // group already created.
            base.Initialize(ownerServer);

            AddLockUnlockAction(ownerServer);
            SaveRequiredConfigData();
            InitializeCustomGroups();
            CreateInstalledLiceseSubGroup();
            CreateAutoLicenseDFCustomGroup();
            StartWksSyncThreadProc();
        }



        private void StartWksSyncThreadProc()
        {
            // The configured period is both the first delay and the repeat interval, so the first
            // callback fires one full period after start. A zero period makes
            // System.Threading.Timer fire once at once without repeating. A negative value other
            // than -1 ms makes the constructor throw ArgumentOutOfRangeException.
            TimeSpan interval = m_ServerConfiguration.SyncWksSettingsPeriod;
            System.Threading.TimerCallback syncWksSettingsProcTask = new System.Threading.TimerCallback(EnqueueSetLicenseProc);
            m_syncWksSettingsProcTimer = new System.Threading.Timer(syncWksSettingsProcTask, null, interval, interval);
        }




        /// <summary>
        /// Timer callback, run on a thread-pool thread; the state argument is ignored. It looks up
        /// the hidden license group by name and passes the group's workstations to
        /// EnqueueAutoLicenseTaskOnWks when it holds at least one. If the group does not exist, it
        /// does nothing.
        /// </summary>
        public void EnqueueSetLicenseProc(object SyncWksSettingsProcParam)
        {
            // Check for workstations that need sync settings.
            IWorkstationGroupsManager allGroupsManager = OwnerServer.GroupsManager;
            GroupId syncWksSettingsGrpId;
            if (!IsGroupExist(allGroupsManager, DFLoadInConstants.DFLicenseGroupName, out syncWksSettingsGrpId))
            {
                return;
            }
            GroupContents groupData = allGroupsManager.GetGroupContents(syncWksSettingsGrpId);
            if (groupData != null && groupData.Workstations.Count > 0)
            {
                EnqueueAutoLicenseTaskOnWks(groupData.Workstations);
            }
        }

        /// <summary>
        /// Searches only the direct children of DFLoadinGroupId, comparing names with
        /// String.Equals, which is ordinal and case-sensitive. The first match sets groupId and
        /// returns true; otherwise groupId is null and the result is false.
        /// </summary>
        public bool IsGroupExist(IWorkstationGroupsManager groupManager, string groupName, out GroupId groupId)
        {
            groupId = null;
            bool groupFound = false;
            foreach (GroupId currGroup in groupManager.GetGroupChildren(DFLoadInConstants.DFLoadinGroupId))
            {
                GroupInfo ppGroupInfo = groupManager.GetGroupInfo(currGroup);
                if (ppGroupInfo.Name.Equals(groupName))
                {
                    groupId = currGroup;
                    groupFound = true;
                    break;
                }
            }
            return groupFound;
        }


        #endregion

        #region Server-side members that relate the logic for the WLV

        /// <summary>
        /// This function checks the state of the workstations
        /// to maintain plugin privacy rules
        /// any action that requires workstation privacy off is disallowed if any of the selected workstations
        /// is running protected installers
        /// </summary>
        public bool OkToProcessAction(TaskActionParams taskActionParams, WorkstationId workstationId, WorkstationStatus workstationLKS, out TaskActionResult failureResult)
        {
            // Called per workstation with its status row. Actions with neither PerformReboot nor
            // DisableOnSafeMode pass at once. Example: uninstall on a workstation with status 1
            // has DisableOnSafeMode but not PerformReboot, so it is not an own reboot action and
            // fails with Error_InstallNotAllowed. Reboot-thawed on the same workstation passes.
            ActionAttributes actAttributes = taskActionParams.ActionInfo.Attributes;
            bool bPerformReboot = ((actAttributes & ActionAttributes.PerformReboot) == ActionAttributes.PerformReboot) ? true : false;
            //Is the workstation in frozen state? if yes then take proper actoion
            bool bIsDisableOnSafeMode = ((actAttributes & ActionAttributes.DisableOnSafeMode) == ActionAttributes.DisableOnSafeMode) ? true : false;
            if (!bPerformReboot && !bIsDisableOnSafeMode)
            {
                failureResult = null;
                return true;
            }

            bool frozen = IsWksFrozen(workstationLKS);
            if (frozen)
            {
                // isOwnRebootAction needs all three conditions: the PerformReboot bit, this
                // plugin's ProductId, and an action id other than install.
                bool isOwnRebootAction = bPerformReboot && taskActionParams.ActionInfo.ProductId.Equals(ProductId) && !taskActionParams.ActionInfo.ActionId.Equals(DFLoadInConstants.InstallWksDFClientActionId);
                // A frozen workstation refuses every reboot or safe-mode-disabled action except
                // this product's own restarts (Frozen, Thawed, Thawed and Locked) and upgrade,
                // whose processors handle the frozen state themselves.
                if (!isOwnRebootAction)
                {
                    if (bPerformReboot || bIsDisableOnSafeMode)
                    {
                        failureResult = new DFLoadinActionResult(DFLoadinActionFailureCode.Error_InstallNotAllowed);
                        return false;
                    }
                }
            }

            failureResult = null;
            return true;
        }

        private bool IsWksFrozen(WorkstationStatus workstationLKS)
        {
            // Decides from the first status item that has the status id. A missing, null or blank
            // value, or text that does not parse as Int32, counts as not frozen; otherwise bit
            // 0x01 decides. For example, 1 and 0x02000001 are frozen, while 2 and 16 are not.
            foreach (StatusItem item in workstationLKS.StatusItems)
            {
                if (item.StatusItemId.Equals(DFLoadInConstants.m_sidDFStatus))
                {
                    if (item.Value == null || String.IsNullOrEmpty(item.Value.ToString().Trim()))
                    {
                        return false;
                    }

                    int iStatus = -1;
                    if (!Int32.TryParse(item.Value.ToString(), out iStatus) || (iStatus & 1) == 0)
                    {
                        return false;
                    }

                    return true;
                }
            }

            return false;
        }
        #endregion

        #region ILoadin Members

        /// <summary>
        /// List of actions specific to this product.
        /// </summary>
        public override IEnumerable<IconInfo> ActionIcons
        {
            // Returns the list built in InitializeLoadIn itself, not a copy.
            get { return m_actionIcons; }
        }

        /// <summary>
        /// Returns the default Privilege Groups for this product.
        /// Supergroups are specified as a combination of the productid and the category for the group.
        /// The core will provide the same default groups for all of the loadins but the command of those
        /// groups will be defined by this list. The core always provides a predefined (built-in) Guest group which
        /// contains no privileges.
        /// </summary>
        public override IList<PrivilegeGroup> DefaultPrivilegeGroups
        {
            // Returns the four groups built in InitializePrivileges as the live list.
            get { return m_defaultPrivilegeGroups; }
        }

        #region IActionHandler Members

        /// <summary>
        /// This function is called by the console to generate a report.
        /// </summary>
        /// <param name="reportType">
        /// The report requested.
        /// </param>
        /// <param name="selectedWorkstations">
        /// The workstations that are selected.
        /// </param>
        public override void GenerateReport(ActionId reportType, List<WorkstationInfo> selectedWorkstations)
        {
            return;
        }

        /// <summary>
        /// Gets a localized description of the event by the event id.
        /// </summary>
        /// <param name="eventId">The event id.</param>
        /// <returns>An empty string.</returns>
        public override string GetEventDescription(int eventId)
        {
            return "";
        }

        /// <summary>
        /// Returns the actions that are available for a given scope node.
        /// </summary>
        /// <param name="nodeType"></param>
        /// <param name="requestedActions"></param>
        /// <returns></returns>
        public override IList<ActionInfo> GetScopeNodeActions(ConsoleNode nodeType, IList<ActionId> requestedActions)
        {
            // Returns null for every node and request, not an empty list.
            return null;
        }

        /// <summary>
        /// Gets a value that can be displayed for a given status item.
        /// </summary>
        /// <param name="columnInfo"></param>
        /// <param name="workstationStatus"></param>
        /// <returns></returns>
        public override string GetStatusItemDisplayString(StatusItemInfo columnInfo, WorkstationStatus workstationStatus)
        {
            // Works in three passes. First it classes the workstation as uninstalled or seeding
            // from the last event, the status flag and the status bits. Then those states override
            // the requested column. Finally it formats the column by its id. A column with no
            // stored item always shows columnInfo.NoValueDisplayString.
            StatusItem statusItem = null;
            statusItem = workstationStatus[columnInfo.StatusItemId];
            if (statusItem == null)
            {
                return columnInfo.NoValueDisplayString;
            }

            bool bUninstalled = false;
            bool bSeeding = false;

            
            StatusItem si = null;
            int eventType = 0;
            si = workstationStatus[DFLoadInConstants.m_sidDFLastEvent];

            // A last event of 2001 sets bUninstalled and 2007 sets bSeeding. Any other value, or
            // none, leaves both false.
            if (si != null && si.Value != null && !(si.Value is System.DBNull) && Int32.TryParse(si.Value.ToString(),out eventType))
            {
                if (eventType == 2001)
                {
                    bUninstalled = true;
                }
                else if (eventType == 2007) 
                {
                    bSeeding = true;
                }
            }

            // Only when the event set neither flag does the status flag count: exactly 0x40 (the
            // value ChangeStatusInfo writes) sets bUninstalled. A flag of 0x43 does not, because
            // this is an equality test, not a bit test.
            if (!bUninstalled && !bSeeding)
            {
                si = workstationStatus[DFLoadInConstants.m_sidDFStatusFalg];
                int iFlags = 0;
                if (si != null && si.Value != null && !(si.Value is System.DBNull) && Int32.TryParse(si.Value.ToString(), out iFlags))
                {
                    bUninstalled = (iFlags == 0x40);
                }
            }

            si = workstationStatus[DFLoadInConstants.m_sidDFStatus];
            int iStatus = 0;
            int iServerFlag = 0x10;
            bool isSeeding = false;
            // Unlike the seed group's exact match, this is a bit test: status 16 and status 18
            // (0x12) both have bit 0x10 set and set isSeeding.
            if (si != null && si.Value != null && !(si.Value is System.DBNull) && Int32.TryParse(si.Value.ToString(), out iStatus))
            {
                iStatus = iStatus & iServerFlag;
                isSeeding = (iStatus != 0);
            }

            statusItem = workstationStatus[columnInfo.StatusItemId];
            if (statusItem != null)
            {
                // Uninstalled wins over everything else. Only the version column shows text, the
                // uninstalled label; every other column shows the no-value string.
                if (bUninstalled)
                {
                    if (statusItem.StatusItemId.Equals(DFLoadInConstants.m_sidDFVersion))
                    {
                        return DFLoadinResourceMgr.GetString("tag_wlv_Status_DFStatusUnInstalled");
                    }
                    else
                    {
                        return columnInfo.NoValueDisplayString;
                    }
                }
                
                // Seeding replaces the status column with the seed label and shows no value for
                // expiry, status flag and configuration date. Version and installer file name
                // still show their stored values.
                if (isSeeding || bSeeding)
                {
                    if (statusItem.StatusItemId.Equals(DFLoadInConstants.m_sidDFStatus))
                    {
                        return DFLoadinResourceMgr.GetString("tag_wlv_Status_DFStatusSeed");
                    }
                    else if(statusItem.StatusItemId.Equals(DFLoadInConstants.m_sidDFExpiry)||
                         statusItem.StatusItemId.Equals(DFLoadInConstants.m_sidDFStatusFalg)|| statusItem.StatusItemId.Equals(DFLoadInConstants.m_sidDFConfiguration))
                    {
                        return columnInfo.NoValueDisplayString;
                    }
                }

                if (statusItem.StatusItemId.Equals(DFLoadInConstants.m_sidDFVersion) ||
                         statusItem.StatusItemId.Equals(DFLoadInConstants.m_sidDFInstallFileName))
                {
                    if (statusItem.Value != null && !(statusItem.Value is System.DBNull))
                    {
                        return (statusItem.Value).ToString();
                    }
                    return columnInfo.NoValueDisplayString;
                }
                else if (statusItem.StatusItemId.Equals(DFLoadInConstants.m_sidDFConfiguration))// Added to Change the date and time here
                {
                    if (statusItem.Value != null && !(statusItem.Value is System.DBNull))
                    {
                        // Configuration dates in or before 1971 show as empty text. Later dates
                        // show the long date followed by the long time converted to UTC, with the
                        // parsed value treated as local time.
                        DateTime configDate = Convert.ToDateTime(statusItem.Value.ToString());
                        if (configDate.Year <= 1971)
                            return "";
                        string configDateTime = configDate.ToLongDateString() + " " + (configDate.ToUniversalTime()).ToLongTimeString();
                        return configDateTime;
                    }
                }
                else if (statusItem.StatusItemId.Equals(DFLoadInConstants.m_sidDFStatus))
                {
                    if (statusItem.Value != null && !(statusItem.Value is System.DBNull))
                    {
                        return GetDFStatus((statusItem.Value).ToString());

                    }
                }
                else if (statusItem.StatusItemId.Equals(DFLoadInConstants.m_sidDFExpiry))
                {
                    if (statusItem.Value != null && !(statusItem.Value is System.DBNull))
                    {
                        DateTime expiryDate;
                        // Text that is not a date is shown as it is. A parsed date whose UTC year
                        // is 1971 or earlier shows the expired label; any other date shows as a
                        // long date.
                        if (!DateTime.TryParse((statusItem.Value).ToString(), out expiryDate))
                        {
                            return (statusItem.Value).ToString();
                        }
                        expiryDate = expiryDate.ToUniversalTime();
                        if (expiryDate.Year <= 1971)
                            return DFLoadinResourceMgr.GetString("tag_wlv_ExpiredResult");
                        string expiryDateStr = expiryDate.Date.ToLongDateString();
                        return expiryDateStr;

                    }

                }
                else if (statusItem.StatusItemId.Equals(DFLoadInConstants.m_sidDFStatusFalg))
                {
                    if (statusItem.Value != null && !(statusItem.Value is System.DBNull))
                    {
                        return GetLicenseStatus((statusItem.Value).ToString());
                    }
                }
            }

            return columnInfo.NoValueDisplayString;
        }

        /// <summary>
        /// Looks only at the low four bits, so 0x43 gives 3 (the full-license label) and 0x40 gives
        /// 0 (the license-not-required label). Any parsed integer, negatives included, masks to
        /// 0-15, which the cases cover. Text that does not parse returns an empty string.
        /// </summary>
        private string GetLicenseStatus(string i_strItemValue)
        {
            string strLicStatus = "";
            int iValue = -1;
            if (Int32.TryParse(i_strItemValue, out iValue))
            {
                switch (iValue & 0x0f)
                {
                    case 0:
                        {
                            strLicStatus = DFLoadinResourceMgr.GetString("tag_wlv_StatusLicense_LicenseNotReq");
                            break;
                        }
                    case 1:
                        {
                            strLicStatus = DFLoadinResourceMgr.GetString("tag_wlv_StatusLicense_LicenseReqButNotConfig");
                            break;
                        }
                    case 2:
                        {
                            strLicStatus = DFLoadinResourceMgr.GetString("tag_wlv_StatusLicense_LicenseEval");
                            break;
                        }
                    case 3:
                        {
                            strLicStatus = DFLoadinResourceMgr.GetString("tag_wlv_StatusLicense_LicenseFull");
                            break;
                        }
                    case 4:
                        {
                            strLicStatus = DFLoadinResourceMgr.GetString("tag_wlv_StatusLicense_LicenseReserved");
                            break;
                        }
                    case 5:
                        {
                            strLicStatus = DFLoadinResourceMgr.GetString("tag_wlv_StatusLicense_LicenseNotForSale");
                            break;
                        }
                    case 6:
                        {
                            strLicStatus = DFLoadinResourceMgr.GetString("tag_wlv_StatusLicense_LicenseReserved");
                            break;
                        }
                    case 7:
                        {
                            strLicStatus = DFLoadinResourceMgr.GetString("tag_wlv_StatusLicense_LicenseReserved");
                            break;
                        }
                    case 8:
                        {
                            strLicStatus = DFLoadinResourceMgr.GetString("tag_wlv_StatusLicense_LicenseReserved");
                            break;
                        }
                    case 9:
                        {
                            strLicStatus = DFLoadinResourceMgr.GetString("tag_wlv_StatusLicense_LicenseReserved");
                            break;
                        }
                    case 10:
                        {
                            strLicStatus = DFLoadinResourceMgr.GetString("tag_lt_SubscriptionEval");
                            break;
                        }
                    case 11:
                        {
                            strLicStatus = DFLoadinResourceMgr.GetString("tag_ahi_License_Subscription");

                            break;
                        }
                    case 12:
                        {
                            strLicStatus = DFLoadinResourceMgr.GetString("tag_wlv_StatusLicense_LicenseReserved");
                            break;
                        }
                    case 13:
                        {
                            strLicStatus = DFLoadinResourceMgr.GetString("tag_lt_SubscriptionNotForResale");
                            break;
                        }
                    case 14:
                        {
                            strLicStatus = DFLoadinResourceMgr.GetString("tag_wlv_StatusLicense_LicenseReserved");
                            break;
                        }
                    case 15:
                        {
                            strLicStatus = DFLoadinResourceMgr.GetString("tag_wlv_StatusLicense_LicenseReserved");
                            break;
                        }
                    default:
                        {

                            break;
                        }
                }
            }
            return strLicStatus;
        }

        /// <summary>
        /// Decodes status bits in priority order. Bit 0x01 selects a frozen label, and 0x02000000
        /// makes it frozen-locked. Otherwise bit 0x02 selects a thawed label, refined by 0x01000000
        /// (maintenance), then 0x04000000 (license expired), then 0x08000000 or 0x02000000
        /// (locked). Neither bit gives the unknown label. Example: 0x0C000002 shows license
        /// expired, since that check comes first. Negative or non-numeric text makes UInt32.Parse
        /// throw; that is traced and an empty string is returned.
        /// </summary>
        private string GetDFStatus(string i_strItemValue)
        {
            string retStatus = "";
            try
            {
                uint iStatus = UInt32.Parse(i_strItemValue);
                
                if ((iStatus & 0x01) != 0)
                {
                    if ((iStatus & 0x02000000) != 0)
                    {
                        retStatus = DFLoadinResourceMgr.GetString("tag_wlv_Status_DFStatusFrozenLocked");
                    }
                    else
                    {
                        retStatus = DFLoadinResourceMgr.GetString("tag_wlv_Status_DFStatusFrozen");
                    }
                }
                else if ((iStatus & 0x02) != 0)
                {
                    if ((iStatus & 0x01000000) != 0)
                    {
                        retStatus = DFLoadinResourceMgr.GetString("tag_wlv_Status_DFStatusMaintenanceMode");
                    }
                    else if ((iStatus & 0x04000000) != 0)
                    {
                        retStatus = DFLoadinResourceMgr.GetString("tag_wlv_Status_DFStatusThawedLicenseExp");
                    }
                    else if ((iStatus & 0x08000000) != 0)
                    {
                        retStatus = DFLoadinResourceMgr.GetString("tag_wlv_Status_DFStatusThawedLocked");
                    }
                    else if ((iStatus & 0x02000000) != 0)
                    {
                        retStatus = DFLoadinResourceMgr.GetString("tag_wlv_Status_DFStatusThawedLocked");
                    }
                    else
                    {
                        retStatus = DFLoadinResourceMgr.GetString("tag_wlv_Status_DFStatusThawed");
                    }
                }
                else
                {
                    retStatus = DFLoadinResourceMgr.GetString("tag_wlv_Status_DFStatusUnKnown");
                }
            }
            catch (Exception e)
            {
                Tracer.Trace("Exception in GetDFStatus: " + e.Message);
            }
            return retStatus;
        }

        /// <summary>
        /// This function is called to process actions that apply to the product as
        /// a whole (as opposed to Actions that apply to item further down the tree).
        /// </summary>
        /// <param name="actionId">
        /// The action requested.
        /// </param>
        public override void HandleProductAction(ActionId actionId)
        {
            return;
        }

        /// <summary>
        /// This function is called to process actions that apply to the items inside
        /// ReportsNode.
        /// </summary>
        /// <param name="actionId">
        /// The action requested.
        /// </param>
        public override void HandleReportAction(ActionId actionId, ReportInfo reportInfo)
        {
            return;
        }



        private Boolean WorkStationHaveHigherVersion(string i_strWksVersion, string i_strInstallerFileVersion)
        {
            // True when the workstation version is equal to or above the installer version,
            // compared field by field by System.Version. '8.0' vs '8.0' and '8.1' vs '8.0' give
            // true, while '7.9' vs '8.0' gives false. Empty input gives false, and so does text
            // System.Version rejects (a lone '8' needs major.minor); that error is traced.
            bool isHighVer = false;
            if (String.IsNullOrEmpty(i_strWksVersion) || String.IsNullOrEmpty(i_strInstallerFileVersion))
                return isHighVer;

            try
            {
                Version wksVersion = new Version(i_strWksVersion);
                Version installerFileVer = new Version(i_strInstallerFileVersion);

                int status = wksVersion.CompareTo(installerFileVer);
                if (status >= 0)
                {
                    isHighVer = true;
                }
            }
            catch (Exception e)
            {
                Tracer.Trace("Exception in WorkStationHaveHigherVersion: " + e.Message);
            }

            return isHighVer;
        }

        private Boolean IsVersionsAreSame(string i_strWksVersion, string i_strInstallerFileVersion)
        {
            // Returns true when the workstation version is equal to or below the installer
            // version; for example, '7.9' vs '8.0' and '8.0' vs '8.0' both give true. Empty or
            // unparseable input gives false.
            bool isSameVer = false;
            if (String.IsNullOrEmpty(i_strWksVersion) || String.IsNullOrEmpty(i_strInstallerFileVersion))
                return isSameVer;

            try
            {
                Version wksVersion = new Version(i_strWksVersion);
                Version installerFileVer = new Version(i_strInstallerFileVersion);

                int status = wksVersion.CompareTo(installerFileVer);
                if (status <= 0)
                {
                    isSameVer = true;
                }
            }
            catch (Exception e)
            {
                Tracer.Trace("Exception In IsVersionsAreSame: " + e.Message);
            }

            return isSameVer;
        }

        private Boolean IsWorkstationValidForUpdate(TaskWorkstations i_selectedWks, string i_strProductVersion)
        {
            // Removes from the caller's TaskWorkstations every workstation that should not be
            // upgraded, shows one warning, and returns whether any workstation remains.
            // HandleWorkstationAction calls it only for a single non-idle selection, after an
            // installer has been chosen, passing that installer's product version.
            bool retStatus = false;
            if (i_selectedWks.Count <= 0 || String.IsNullOrEmpty(i_strProductVersion))
                return retStatus;

            try
            {
                bool bAllWksHaveHigherVersion = false;
                bool bNoWksSelected = false;

                List<WorkstationId> removeWksList = new List<WorkstationId>();
                DataStoreAccessHelper dataStoreHelper = (OwnerConsole as ICoreBase).CreateDataStoreAccessHelper();
                StatusDataResult resultStatusData = dataStoreHelper.GetStatusData(i_selectedWks.WorkstationIds);
                //collect the Workstation info

                foreach (WorkstationStatus wksStatus in resultStatusData.Data.Values)
                {
                    foreach (StatusItem statusItem in wksStatus.StatusItems)
                    {
                        if (statusItem != null)
                        {
                            // A workstation is removed when its version is equal to or above the
                            // installer's, when it has no version value, when its last event is
                            // 2001 or 2007, or when its status is exactly 16. removeWksList avoids
                            // duplicates when several of these apply.
                            if (statusItem.StatusItemId.Equals(DFLoadInConstants.m_sidDFVersion))
                            {
                                if (statusItem.Value != null && !(statusItem.Value is System.DBNull))
                                {
                                    if (WorkStationHaveHigherVersion(statusItem.Value.ToString(), i_strProductVersion))
                                    {
                                        bAllWksHaveHigherVersion = true;

                                        if (!removeWksList.Contains(wksStatus.WorkstationId))
                                        {
                                            removeWksList.Add(wksStatus.WorkstationId);
                                        }
                                    }
                                }
                                else
                                {
                                    bNoWksSelected = true;

                                    if (!removeWksList.Contains(wksStatus.WorkstationId))
                                    {
                                        removeWksList.Add(wksStatus.WorkstationId);
                                    }

                                }
                            }
                        }

                        if (statusItem != null && statusItem.StatusItemId.Equals(DFLoadInConstants.m_sidDFLastEvent))
                        {
                            if (statusItem.Value != null && !(statusItem.Value is System.DBNull))
                            {
                                int iDfLastEvent = 0;
                                if (Int32.TryParse(statusItem.Value.ToString(), out iDfLastEvent) )
                                {
                                    if ( iDfLastEvent == 2001 || iDfLastEvent == 2007)
                                    {
                                        bNoWksSelected = true;
                                        if (!removeWksList.Contains(wksStatus.WorkstationId))
                                        {
                                            removeWksList.Add(wksStatus.WorkstationId);
                                        }
                                    }
                                }                                
                            }
                        }
                        if (statusItem != null && statusItem.StatusItemId.Equals(DFLoadInConstants.m_sidDFStatus))
                        {
                            if (statusItem.Value != null && !(statusItem.Value is System.DBNull))
                            {
                                int iDfLastStatus = 0;
                                if (Int32.TryParse(statusItem.Value.ToString(), out iDfLastStatus)
                                    && iDfLastStatus == 16)
                                {
                                    bNoWksSelected = true;
                                    if (!removeWksList.Contains(wksStatus.WorkstationId))
                                    {
                                        removeWksList.Add(wksStatus.WorkstationId);
                                    }
                                }
                            }
                        }
                    }
                }

                // When both kinds of problem occur, the bNoWksSelected message is shown rather
                // than the already-up-to-date one.
                if (bAllWksHaveHigherVersion || bNoWksSelected)
                {
                    if (bNoWksSelected)
                    {
                        OwnerConsole.ShowMessageBox(DFLoadinResourceMgr.GetString("tag_wlv_Upgrade_Wks_DFWarng_Msg"),
                                                             DFLoadinResourceMgr.GetString("tag_wlv_ProductMoto"),
                                                             MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    else if (bAllWksHaveHigherVersion)
                    {
                        OwnerConsole.ShowMessageBox(DFLoadinResourceMgr.GetString("tag_wlv_Upgrade_DFWarng_Msg"),
                                                                     DFLoadinResourceMgr.GetString("tag_wlv_ProductMoto"),
                                                                     MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }

                    // removeWorkstations changes the same selection object that the caller then
                    // passes to CreateTask.
                    i_selectedWks.removeWorkstations(removeWksList);
                }
            }
            catch (Exception e)
            {
                Tracer.Trace("Exception in IsWorkstationValidForUpdate:" + e.Message);
            }

            // This count check runs even after a traced exception, so the result is true whenever
            // workstations remain selected.
            if (i_selectedWks.Count < 1)
                return false;

            return true;
        }

        private Boolean IsWksValidForUninstall(TaskWorkstations i_selectedWks)
        {
            // Removes workstations that cannot be uninstalled and returns whether any remain. A
            // last event of 2001 removes the workstation with the not-installed message. For a
            // workstation checked while bSingleWksTaskError is still false, a missing status also
            // gives that message. A version below 7.0, or one System.Version cannot parse, gives
            // the lower-version message.
            bool isValid = false;
            if (i_selectedWks.Count <= 0)
                return isValid;

            try
            {
                bool bMultipleWkslessVersion = false;
                bool bSingleWksTaskError = false;
                bool bMultipleWksNotInstallWarning = false;


                List<WorkstationId> removeWksList = new List<WorkstationId>();
                DataStoreAccessHelper dataStoreHelper = (OwnerConsole as ICoreBase).CreateDataStoreAccessHelper();
                StatusDataResult resultStatusData = dataStoreHelper.GetStatusData(i_selectedWks.WorkstationIds);


                StatusItem dfStatusItem,dfLastEvent; 
                foreach (WorkstationStatus wksStatus in resultStatusData.Data.Values)
                {
                    dfLastEvent = wksStatus[DFLoadInConstants.m_sidDFLastEvent];

                    int iDFLastEvent = 0;
                    if (dfLastEvent.Value != null
                        && !(dfLastEvent.Value is System.DBNull)
                        && Int32.TryParse(dfLastEvent.Value.ToString(), out iDFLastEvent)
                        && iDFLastEvent == 2001)
                    {
                        bSingleWksTaskError = true;
                        if (!removeWksList.Contains(wksStatus.WorkstationId))
                        {
                            removeWksList.Add(wksStatus.WorkstationId);
                        }
                    }
                    if (!bSingleWksTaskError)
                    {
                        StatusItem dfVersionItem = wksStatus[DFLoadInConstants.m_sidDFVersion];
                        dfStatusItem = wksStatus[DFLoadInConstants.m_sidDFStatus];             
               
                       if(dfStatusItem.Value == null || dfStatusItem.Value is System.DBNull)
                       {
                            bSingleWksTaskError = true;
                            if (!removeWksList.Contains(wksStatus.WorkstationId))
                            {
                                removeWksList.Add(wksStatus.WorkstationId);
                            }
                        }
                        else if (!WorkStationHaveHigherVersion((dfVersionItem.Value).ToString(), "7.0"))
                        {
                            bMultipleWksNotInstallWarning = true;
                            if (!removeWksList.Contains(wksStatus.WorkstationId))
                            {
                                removeWksList.Add(wksStatus.WorkstationId);
                            }
                        }
                    }
                }

                // The not-installed message takes precedence over the lower-version message; only
                // one message box is shown per call.
                if (bMultipleWkslessVersion || bSingleWksTaskError || bMultipleWksNotInstallWarning)
                {
                    if (bSingleWksTaskError)
                    {
                        OwnerConsole.ShowMessageBox(DFLoadinResourceMgr.GetString("tag_wlv_UnInstall_NotInstalled_SingleWks_Msg"),
                                                             DFLoadinResourceMgr.GetString("tag_wlv_ProductMoto"),
                                                             MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    else if (bMultipleWkslessVersion)
                    {
                        OwnerConsole.ShowMessageBox(DFLoadinResourceMgr.GetString("tag_wlv_UnInstall_InvalidVersionMSg_SngWks"),
                                                                     DFLoadinResourceMgr.GetString("tag_wlv_ProductMoto"),
                                                                     MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    else if (bMultipleWksNotInstallWarning)
                    {
                        OwnerConsole.ShowMessageBox(DFLoadinResourceMgr.GetString("tag_wlv_UnInstall_LowerVersionFound_Msg"),
                                                                     DFLoadinResourceMgr.GetString("tag_wlv_ProductMoto"),
                                                                     MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    //Remove Extra WKS from the running task list.
                    i_selectedWks.removeWorkstations(removeWksList);
                }
            }
            catch (Exception e)
            {
                Tracer.Trace("Exception in IsWksValidForUninstall: " + e.Message);
            }

            if (i_selectedWks.Count < 1)
                return false;

            return true;
        }

        /// <summary>
        /// This funciton validates the wks available for the task 
        /// whether the wks can run the task is decided based upon the wks last Event(Here Installed,Freezed) 
        /// </summary>
        /// <param name="i_selectedWorkstations"></param>
        /// <returns></returns>
        private Boolean IsWorkstationValidForInstall(TaskWorkstations i_selectedWorkstations)
        {

            // Keeps workstations that look free of the product and removes the rest. Only
            // workstations reporting both a version and a status are examined. A status of exactly
            // 16 is left alone; any other status is removed unless the last event is 2001 or 2007.
            // Example: status 2 with event 2001 stays, while status 2 with no last event is
            // removed.
            try
            {
                if (i_selectedWorkstations.Count >= 1)
                {
                    bool bIsMultipleWksMessage = false;
                    bool bIsMaintenanceMode = false;


                    List<WorkstationId> removeWksList = new List<WorkstationId>();
                    DataStoreAccessHelper dataStoreHelper = (OwnerConsole as ICoreBase).CreateDataStoreAccessHelper();
                    StatusDataResult resultStatusData = dataStoreHelper.GetStatusData(i_selectedWorkstations.WorkstationIds);
                    //collect the Workstation info
                    foreach (WorkstationStatus wksStatus in resultStatusData.Data.Values)
                    {
                        StatusItem dfStatusItem = wksStatus[DFLoadInConstants.m_sidDFStatus];

                        StatusItem dfVersionItem = wksStatus[DFLoadInConstants.m_sidDFVersion];
                        StatusItem dfLastEvent = wksStatus[DFLoadInConstants.m_sidDFLastEvent];
                        if (dfVersionItem != null && dfStatusItem != null && dfVersionItem.Value != null && !(dfVersionItem.Value is System.DBNull)
                            && dfStatusItem.Value != null && !(dfStatusItem.Value is System.DBNull)
                            )
                        {
                            int iStatus = 0;
                            bool bSeedingStatus = false;
                            if (Int32.TryParse(dfStatusItem.Value.ToString(), out iStatus))
                            {
                                bSeedingStatus = (iStatus == 16);
                            }
                            if (!bSeedingStatus)
                            {
                                // Any examined workstation with bit 0x01000000 switches the
                                // warning to the maintenance text, even if that workstation was
                                // kept because of its last event.
                                iStatus &= 0x01000000;
                                if (iStatus != 0)
                                {
                                    bIsMaintenanceMode = true;
                                }

                                if (dfLastEvent.Value != null && !(dfLastEvent.Value is System.DBNull))
                                {
                                    int iDfLastEvent = 0;
                                    if (Int32.TryParse(dfLastEvent.Value.ToString(), out iDfLastEvent))
                                    {
                                        if (iDfLastEvent != 2001 && iDfLastEvent != 2007)
                                        {
                                            bIsMultipleWksMessage = true;
                                            removeWksList.Add(wksStatus.WorkstationId);
                                        }
                                    }
                                }
                                else
                                {
                                    bIsMultipleWksMessage = true;
                                    removeWksList.Add(wksStatus.WorkstationId);
                                }
                            }
                        }
                    }

                    if (bIsMultipleWksMessage)
                    {
                        if (bIsMaintenanceMode)
                        {
                            OwnerConsole.ShowMessageBox(DFLoadinResourceMgr.GetString("tag_wlv_DFAction_MaintenanceInstall"),
                                                    DFLoadinResourceMgr.GetString("tag_wlv_ProductMoto"), MessageBoxButtons.OK, MessageBoxIcon.Warning);

                        }
                        else if (!bIsMaintenanceMode)
                        {

                            OwnerConsole.ShowMessageBox(DFLoadinResourceMgr.GetString("tag_wlv_Install_SingleWks_Warning_Msg"),
                                                     DFLoadinResourceMgr.GetString("tag_wlv_ProductMoto"),
                                                     MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                        //Remove Extra WKS from the running task list.
                        i_selectedWorkstations.removeWorkstations(removeWksList);
                    }
                }
            }
            catch (Exception e)
            {
                Tracer.Trace("Exception in IsWorkstationValidForInstall:" + e.Message);
            }

            if (i_selectedWorkstations.Count < 1)
                return false;

            return true;
        }

        private Boolean IsWksInMaintenaceMode(TaskWorkstations i_selectedWorkstations)
        {
            // Removes workstations whose status has bit 0x01000000 set (for example 16777218,
            // which is 0x01000002) and shows one warning. It returns true when at least one
            // workstation remains. Missing or unparseable status values are kept.
            try
            {
                if (i_selectedWorkstations.Count >= 1)
                {
                    bool bMaintenanceMode = false;                    

                    List<WorkstationId> removeWksList = new List<WorkstationId>();
                    DataStoreAccessHelper dataStoreHelper = (OwnerConsole as ICoreBase).CreateDataStoreAccessHelper();
                    StatusDataResult resultStatusData = dataStoreHelper.GetStatusData(i_selectedWorkstations.WorkstationIds);
                    //collect the Workstation info
                    foreach (WorkstationStatus wksStatus in resultStatusData.Data.Values)
                    {
                        StatusItem dfStatusItem = wksStatus[DFLoadInConstants.m_sidDFStatus];

                        if (dfStatusItem != null && dfStatusItem.Value != null && !(dfStatusItem.Value is System.DBNull))
                        {
                            int iStatus = 0;
                            if (Int32.TryParse(dfStatusItem.Value.ToString(), out iStatus))
                            {
                                iStatus &= 0x01000000;
                                if (iStatus != 0)
                                {
                                    bMaintenanceMode = true;
                                    if (!removeWksList.Contains(wksStatus.WorkstationId))
                                    {
                                        removeWksList.Add(wksStatus.WorkstationId);
                                    }
                                }
                            }
                        }
                    }
                        
                    if (bMaintenanceMode)
                    {                        
                        OwnerConsole.ShowMessageBox(DFLoadinResourceMgr.GetString("tag_wlv_DFAction_MaintenanceUpgrade"),
                            DFLoadinResourceMgr.GetString("tag_wlv_ProductMoto"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        //Remove Extra WKS from the running task list.
                        i_selectedWorkstations.removeWorkstations(removeWksList);
                    }
                }
            }
            catch (Exception e)
            {
                Tracer.Trace("Exception in IsWksInMaintenaceMode: " + e.Message);
            }

            if (i_selectedWorkstations.Count < 1)
                return false;

            return true;
        }

        /// <summary>
        /// Executes an action on a workstation or group of workstations on the agent.
        /// This function also provides a hook for functions that should occur before
        /// and after the action is executed.
        /// </summary>
        /// <param name="actionInfo">
        /// The action requested.
        /// </param>
        /// <param name="selectedWorkstations">
        /// The workstations that are selected.
        /// </param>
        public override void HandleWorkstationAction(ActionInfo actionInfo, TaskWorkstations selectedWorkstations, ETaskTense tense)
        {
            // Builds and enqueues a console task for one of this plugin's actions, using the tense
            // the user chose. Install and uninstall first check a single non-idle selection.
            // Frozen, thawed, thawed-and-locked, lock and unlock create their task at once with
            // the decrypted customization code. Upgrade is handled in a separate block below.
            // Other ids create no task, and all exceptions are traced.
            Task taskAction = null;
            bool putOnProcessingQ = false;
            try
            {
                if (DFLoadInConstants.InstallWksDFClientActionId.Equals(actionInfo.ActionId))
                {
                    // The check runs only when the tense is not Idle and exactly one workstation
                    // is selected. With several workstations, or an idle task, the selection
                    // passes unchecked; for example, three selected workstations skip
                    // IsWorkstationValidForInstall entirely.
                    if (tense == ETaskTense.Idle || (selectedWorkstations.Count != 1 || IsWorkstationValidForInstall(selectedWorkstations)))
                    {
                        //
                        // Find out what file the user wants to upload.
                        DFBrowseNotifyDlg openDlg = new DFBrowseNotifyDlg();
                        // The user must accept both the file dialog and the confirmation below,
                        // whose default button is Cancel (Button2).
                        openDlg.StartPosition = FormStartPosition.CenterScreen;

                        // Find out if the user wants to upload it.
                        if (DialogResult.OK == OwnerConsole.ShowDialog(openDlg) &&
                            DialogResult.OK == OwnerConsole.ShowMessageBox(DFLoadinResourceMgr.GetString("tag_wlv_InstallInfoMessage"),
                                DFLoadinResourceMgr.GetString("tag_wlv_InstallInfoMessage_Title"), MessageBoxButtons.OKCancel, MessageBoxIcon.Information, MessageBoxDefaultButton.Button2))
                        {
                            Stream reader = null;
                            try
                            {
                                //
                                // Create the appropriate stream type using the Helper function that takes a file path.
                                reader = new FileStream(openDlg.FileName, FileMode.Open, FileAccess.Read, FileShare.Read);

                                if (reader != null)
                                {

                                    string strFileName = Path.GetFileName(openDlg.FileName);
                                    // Send the Stream to the core to be uploaded to the server. You get an Id that you can use to fetch this
                                    // file from the server later on when you are running on the server.
                                    FileId installerFile = OwnerConsole.FileManager.UploadFile(strFileName, EFileManagerLocation.DataStore, reader);
                                    // The stream is closed as soon as the upload returns. If
                                    // UploadFile returns null, no task is created and
                                    // putOnProcessingQ stays false.
                                    reader.Close();
                                    if (installerFile != null)
                                    {

                                        // Setup the parameters for the Install Product specific ActionProcessor - FileId, FileName and return code
                                        InstallActionParams updParams = new InstallActionParams(
                                            actionInfo.ActionId,
                                            installerFile,
                                            strFileName,
                                            openDlg.GetProductVersion,
                                            m_ServerConfiguration.EventCheckLoopCount
                                        );
                                        // The product version comes from the file dialog, and the
                                        // loop count from the current server configuration.
                                        updParams.TaskName = DFLoadinResourceMgr.GetString("tag_wlv_TaskName_DFInstallAction");

                                        // Create a new task that goes to all of the selected workstations & execute the action now.
                                        taskAction = OwnerConsole.TaskProcessor.Factory.CreateTask(
                                            updParams, selectedWorkstations, tense
                                        );
                                        putOnProcessingQ = true;
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                Tracer.Trace("Exception occured in HandleWorkstationAction: " + e.Message);
                                reader.Close();
                            }
                        }
                    }
                }
                else if (DFLoadInConstants.UninstallWksDFClientActionId.Equals(actionInfo.ActionId))
                {
                    if (tense == ETaskTense.Idle || (selectedWorkstations.Count != 1 || IsWksValidForUninstall(selectedWorkstations)))
                    {
                        if (DialogResult.OK == OwnerConsole.ShowMessageBox(DFLoadinResourceMgr.GetString("tag_wlv_UninstallInfoMessage"),
                            DFLoadinResourceMgr.GetString("tag_wlv_UninstallInfoMessage_Title"), MessageBoxButtons.OKCancel, MessageBoxIcon.Information, MessageBoxDefaultButton.Button2))
                        {
                            // Uninstall passes the decrypted customization code and
                            // EventCheckLoopCount. The confirmation above it also defaults to
                            // Cancel.
                            UnInstallActionParams uninstallParam = new UnInstallActionParams(actionInfo.ActionId, GetDecryptedCode(), m_ServerConfiguration.EventCheckLoopCount);
                            uninstallParam.TaskName = DFLoadinResourceMgr.GetString("tag_wlv_TaskName_DFUninstallAction");

                            // Create a new task that goes to all of the selected workstations & execute the action now.
                            taskAction = OwnerConsole.TaskProcessor.Factory.CreateTask(
                                uninstallParam, selectedWorkstations, tense
                            );
                            putOnProcessingQ = true;
                        }
                    }
                }
                else if (DFLoadInConstants.RebootFrozenActionId.Equals(actionInfo.ActionId))
                {
                    // Reboot-frozen and reboot-thawed both use FrozenActionParams; only the action
                    // id tells them apart.
                    FrozenActionParams frozenActionParams = new FrozenActionParams(actionInfo.ActionId, GetDecryptedCode());
                    frozenActionParams.TaskName = DFLoadinResourceMgr.GetString("tag_wlv_TaskName_DFRebootFrozenAction");

                    // Create a new task that goes to all of the selected workstations & execute the action now.
                    taskAction = OwnerConsole.TaskProcessor.Factory.CreateTask(
                        frozenActionParams, selectedWorkstations, tense
                    );

                    putOnProcessingQ = true;
                }
                else if (DFLoadInConstants.RebootThawedActionId.Equals(actionInfo.ActionId))
                {
                    FrozenActionParams thawedParams = new FrozenActionParams(actionInfo.ActionId, GetDecryptedCode());
                    thawedParams.TaskName = DFLoadinResourceMgr.GetString("tag_wlv_DFAction_RebootThawed");

                    // Create a new task that goes to all of the selected workstations & execute the action now.
                    taskAction = OwnerConsole.TaskProcessor.Factory.CreateTask(
                        thawedParams, selectedWorkstations, tense
                    );

                    putOnProcessingQ = true;
                }

                else if (DFLoadInConstants.RebootThawedAndLockedActionId.Equals(actionInfo.ActionId))
                {

                    // Thawed-and-locked, lock and unlock all use LockedActionParams, with the
                    // action id carrying the difference. GetActionProcessor sends all three to
                    // DFGenericLockedActionProcessor.
                    LockedActionParams lockedParams = new LockedActionParams(actionInfo.ActionId, GetDecryptedCode());
                    lockedParams.TaskName = DFLoadinResourceMgr.GetString("tag_wlv_DFAction_ThawedAndLockedClient");

                    // Create a new task that goes to all of the selected workstations & execute the action now.
                    taskAction = OwnerConsole.TaskProcessor.Factory.CreateTask(
                        lockedParams, selectedWorkstations, tense
                    );

                    putOnProcessingQ = true;
                }
                else if (DFLoadInConstants.LockActionId.Equals(actionInfo.ActionId))
                {
                    LockedActionParams lockActionParam = new LockedActionParams(actionInfo.ActionId, GetDecryptedCode());
                    lockActionParam.TaskName = DFLoadinResourceMgr.GetString("tag_wlv_DFAction_Lock");

                    // Create a new task that goes to all of the selected workstations & execute the action now.
                    taskAction = OwnerConsole.TaskProcessor.Factory.CreateTask(
                        lockActionParam, selectedWorkstations, tense
                    );

                    putOnProcessingQ = true;
                }
                else if (DFLoadInConstants.UnlockActionId.Equals(actionInfo.ActionId))
                {
                    LockedActionParams unlockActionParam = new LockedActionParams(actionInfo.ActionId, GetDecryptedCode());
                    unlockActionParam.TaskName = DFLoadinResourceMgr.GetString("tag_wlv_DFAction_UnLock");

                    // Create a new task that goes to all of the selected workstations & execute the action now.
                    taskAction = OwnerConsole.TaskProcessor.Factory.CreateTask(
                        unlockActionParam, selectedWorkstations, tense
                    );
                    putOnProcessingQ = true;
                }

                // Single enqueue point for the branches above. A cancelled dialog, or a failed
                // check or upload, leaves putOnProcessingQ false.
                if (putOnProcessingQ)
                { // Put this task on the Processing Q
                    OwnerConsole.TaskProcessor.EnqueueTask(taskAction);
                }

                // Upgrade runs only for ids in this plugin's action table. The maintenance check,
                // which can remove workstations, runs before the file dialog. The version check
                // runs after it, because it needs the installer's product version. Both checks
                // apply only to a single non-idle selection.
                if (m_testActions.ContainsKey(actionInfo.ActionId))
                {
                    Task taskActionTest = null;
                    if (DFLoadInConstants.UpgradeWksDFClientActionId.Equals(actionInfo.ActionId))
                    {
                        bool bThereAreNoProblem = false;
                        if (selectedWorkstations.Count == 1 && tense != ETaskTense.Idle)
                        {
                            bThereAreNoProblem = IsWksInMaintenaceMode(selectedWorkstations);
                        }
                        else
                        {
                            bThereAreNoProblem = true;
                        }
                        if (tense == ETaskTense.Idle || bThereAreNoProblem)
                        {
                            //
                            // Find out what file the user wants to upload.
                            DFBrowseNotifyDlg openDlg = new DFBrowseNotifyDlg();
                            openDlg.StartPosition = FormStartPosition.CenterScreen;

                            // Find out if the user wants to upload it.
                            if (DialogResult.OK == OwnerConsole.ShowDialog(openDlg))
                            {
                                if (tense == ETaskTense.Idle || (selectedWorkstations.Count != 1 || IsWorkstationValidForUpdate(selectedWorkstations, openDlg.GetProductVersion)))
                                {
                                    if (DialogResult.OK == OwnerConsole.ShowMessageBox(DFLoadinResourceMgr.GetString("tag_wlv_InstallInfoMessage"),
                                        DFLoadinResourceMgr.GetString("tag_wlv_InstallInfoMessage_Title"), MessageBoxButtons.OKCancel, MessageBoxIcon.Information, MessageBoxDefaultButton.Button2))
                                    {
                                        Stream reader = null;
                                        try
                                        {
                                            //
                                            // Create the appropriate stream type using the Helper function that takes a file path.
                                            reader = new FileStream(openDlg.FileName, FileMode.Open, FileAccess.Read, FileShare.Read);

                                            if (reader != null)
                                            {

                                                string strFileName = Path.GetFileName(openDlg.FileName);
                                                // Send the Stream to the core to be uploaded to the server. You get an Id that you can use to fetch this
                                                // file from the server later on when you are running on the server.
                                                FileId installerFile = OwnerConsole.FileManager.UploadFile(strFileName, EFileManagerLocation.DataStore, reader);
                                                reader.Close();
                                                if (installerFile != null)
                                                {
                                                    // Setup the parameters for the Install Product specific ActionProcessor - FileId, FileName and return code               
                                                    UpgradeActionParams upgradeParams = new UpgradeActionParams(
                                                        actionInfo.ActionId,
                                                        installerFile,
                                                        strFileName,
                                                        GetDecryptedCode(),                                                    
                                                        openDlg.GetProductVersion,
                                                        m_ServerConfiguration.EventCheckLoopCount,
                                                        m_ServerConfiguration.SleepTimeOut,
                                                        m_ServerConfiguration.LogHistoryTimeWindow
                                                    );
                                                    
                                                    // Upgrade parameters also carry the decrypted
                                                    // customization code, SleepTimeOut and
                                                    // LogHistoryTimeWindow. This task is enqueued here
                                                    // rather than at the shared enqueue point above.
                                                    upgradeParams.TaskName = DFLoadinResourceMgr.GetString("tag_wlv_TaskName_DFUpgradeAction");

                                                    // Create a new task that goes to all of the selected workstations & execute the action now.
                                                    taskActionTest = OwnerConsole.TaskProcessor.Factory.CreateTask(
                                                        upgradeParams, selectedWorkstations, tense
                                                    );
                                                    OwnerConsole.TaskProcessor.EnqueueTask(taskActionTest);
                                                }
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            Tracer.Trace("Excetpion in HandleWorkstationAction for upgrade Action: " + e.Message);
                                            reader.Close();
                                        }
                                    }
                                }
                            }
                        }
                    }

                }
            }
            catch (Exception e)
            {
                Tracer.Trace("Exception in HandleWorkstationAction : " + e.Message);
            }
        }


        /// <summary>
        /// Returns the decrypted customization code when one is configured and DecryptString
        /// succeeds. Otherwise it returns custCodeAsString as it stands after the attempt, starting
        /// from an empty string. Every task's parameters embed this result.
        /// </summary>
        private string GetDecryptedCode()
        {
            string custCodeAsString = "";
            if (!String.IsNullOrEmpty(m_ServerConfiguration.CustmizationCode) && MsiHelper.DecryptString(m_ServerConfiguration.CustmizationCode, ref custCodeAsString))
            {
                return custCodeAsString;
            }
            return custCodeAsString;
        }


        #endregion


        #endregion

        #region ILoadin Members

        /// <summary>
        /// Returns the context sensitive help information for this plugin.
        /// </summary>
        public override HelpContexts HelpContexts
        {
            get { return m_helpContexts; }
        }

        public override string HelpFilepath
        {
            get { return m_helpFilepath; }
        }

        /// <summary>
        /// Provides a list (in differing resolutions) of the icons for this product line.
        /// </summary>
        public override IEnumerable<IconInfo> ProductIcons
        {
            // Returns the 32x32 and 16x16 entries added in InitializeLoadIn.
            get { return m_productIcons; }
        }

        /// <summary>
        /// Provides a description of the product that this plugin provides.
        /// The Core combines this with Name and ProductId and Version for each Plugin that it 
        /// provides.s
        /// </summary>
        public override ProductInfo ProductInfo
        {
            get { return m_productInfo; }
        }

        /// <summary>
        /// A list of privileges that this product wants to define.
        /// </summary>
        public override IList<Privilege> ProductPrivileges
        {
            // Returns the six privileges collected in m_definedTestPrivileges.
            get { return m_definedTestPrivileges; }
        }

        /// <summary>
        /// Returns the list of console property pages for this product, which in turn
        /// may include startertest face subpages (Product and Server).
        /// </summary>
        protected override IList<CorePropertyPage> PropertyPages
        {
            get
            {
                // Builds a new list with one ServerProperties page on every read. The page
                // receives the live m_ServerConfiguration, an empty workstation-access list, and
                // the edit-properties privilege as its alert-processing list.
                List<CorePropertyPage> pages = new List<CorePropertyPage>();
                List<Privilege> workstationAccessPrivileges = new List<Privilege>();
                List<Privilege> alertProcessingPrivileges = new List<Privilege>();
                alertProcessingPrivileges.Add(m_privCanEditProperties);
                pages.Add(new MMC.PropertyPages.ServerProperties(OwnerConsole,DFLoadInConstants.AssemblyVersion.ToString(), m_ServerConfiguration, workstationAccessPrivileges, alertProcessingPrivileges));
                
                return pages;
            }
        }

        /// <summary>
        /// Called to about to shutdown the plugin.
        /// </summary>
        public override void Shutdown(int maxWaitMs)
        {
        }

        /// <summary>
        /// Returns an array of StatusItemInfo objects. Each StatusItemInfo object represents a column
        /// that Core is leaving in the left-in-value table (Workstation Status).
        /// This function works around bugs in the ShowColumnSelectionDialog function that blocks the predefined
        /// Core columns from being displayed together with columns from products that are sortable (LeftInValues that
        /// have been used in the pre-defined groups of the console).
        /// </summary>
        public override IList<StatusItemInfo> StatusInfo
        {
            // Returns m_DFStateVariables, the eight items from AddStatusItems, as the live list.
            get { return m_DFStateVariables; }
        }

        /// <summary>
        /// Shows the customization-code dialog only when no code is configured and UI is allowed;
        /// exceptions are dropped without tracing. iCount is incremented on every call that finds
        /// no code configured, whether or not the dialog was shown.
        /// </summary>
        private void ShowCustomizationDialog(bool i_bShowUI, string i_strServerName)
        {
            try
            {
                string CustomizationCode = m_ServerConfiguration.CustmizationCode;
                
                if (!String.IsNullOrEmpty(CustomizationCode))
                {
                    return;
                }
                if (i_bShowUI)
                {
                    CustomizationCodeDlg CustCode = new CustomizationCodeDlg(i_strServerName, m_ServerConfiguration, OwnerConsole);
                    OwnerConsole.ShowDialog(CustCode);
                }
               
            }
            catch (Exception e)
            {
                string strMessage = e.Message;
            }
            iCount++;
        }

        #endregion

        /// <summary>
        /// This is the Product identifier that allows the rest of the Core
        /// to associate this plugin with templates and people who have read access to
        /// this product.
        /// </summary>
        public static readonly ProductId ProductId = new ProductId(new Guid("{24638AAE-78E1-4e8f-97A2-E3D81A8768AA}"));

        //
        // This is our shared "global" Tracer. Other component-specific Tracers may be instantiated.
        internal static Tracing Tracer = new Tracing("DeepFreezeLoadin", "DeepFreezeLoadin");

        /// <summary>
        /// Static counter shared by all instances of this class and incremented by
        /// ShowCustomizationDialog.
        /// </summary>
        private static int iCount = 0;
    }
}
