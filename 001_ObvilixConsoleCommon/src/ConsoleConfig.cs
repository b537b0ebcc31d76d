using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;

namespace Obvilix.Console.Common
{
    /// <summary>
    /// The console's settings and files. The settings come from ConsoleConfig.xml in the
    /// console's data folder (&lt;Setting name="..." value="..."/&gt; elements; a missing
    /// setting keeps its default), and the settings the console changes are written back there.
    /// </summary>
    public static class ConsoleConfig
    {
        #region Fields

        private static readonly object s_lock = new object();
        private static readonly Tracing s_tracer = new Tracing("CoreConsole", "ConsoleConfig");
        private static Dictionary<string, string> s_settings;

        #endregion

        #region Files and folders

        /// <summary>
        /// The console's data folder under the user's application data, with a trailing
        /// separator.
        /// </summary>
        public static string ConsoleDataDir
        {
            get
            {
                return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Obvilix"), "Console")
                    + Path.DirectorySeparatorChar;
            }
        }

        private static string SettingsFile
        {
            get { return ConsoleDataDir + "ConsoleConfig.xml"; }
        }

        /// <summary>
        /// The saved Core Server connections, restored at start.
        /// </summary>
        public static string CoreServerConnectionsFile
        {
            get { return ConsoleDataDir + "CoreServerConnections.dat"; }
        }

        /// <summary>
        /// The home page made from the installed load-ins.
        /// </summary>
        public static string LocalHtmlIntroPageUri
        {
            get { return ConsoleDataDir + "IntroPage.htm"; }
        }

        /// <summary>
        /// The home page as the product-updates web service returned it.
        /// </summary>
        public static string WebHtmlIntroPageUri
        {
            get { return ConsoleDataDir + "IntroPageWeb.htm"; }
        }

        /// <summary>
        /// The style sheet that turns the load-in list into the home page; it ships with the
        /// snap-in.
        /// </summary>
        public static string HtmlIntroXslTransformUri
        {
            get { return Path.Combine(Path.Combine(ConsoleConstants.SnapinDllExecutionDir(), "Webs"), "IntroPage.xsl"); }
        }

        /// <summary>
        /// The text of the last Wake-on-LAN reminder e-mail.
        /// </summary>
        public static string WOLReminderFile
        {
            get { return ConsoleDataDir + "WOLReminder.txt"; }
        }

        #endregion

        #region Product

        public static string AssemblyVersion
        {
            get { return typeof(ConsoleConfig).Assembly.GetName().Version.ToString(); }
        }

        public static string AssemblyCompany
        {
            get
            {
                AssemblyCompanyAttribute attribute = (AssemblyCompanyAttribute)Attribute.GetCustomAttribute(typeof(ConsoleConfig).Assembly, typeof(AssemblyCompanyAttribute));
                return null == attribute ? String.Empty : attribute.Company;
            }
        }

        public static string AssemblyCopyright
        {
            get
            {
                AssemblyCopyrightAttribute attribute = (AssemblyCopyrightAttribute)Attribute.GetCustomAttribute(typeof(ConsoleConfig).Assembly, typeof(AssemblyCopyrightAttribute));
                return null == attribute ? String.Empty : attribute.Copyright;
            }
        }

        /// <summary>
        /// Identifies this console installation; made and saved at the first use.
        /// </summary>
        public static Guid ConsoleGuid
        {
            get
            {
                lock (s_lock)
                {
                    string value = Get("ConsoleGuid", null);
                    Guid guid;
                    if (null == value || !Guid.TryParse(value, out guid))
                    {
                        guid = Guid.NewGuid();
                        Set("ConsoleGuid", guid.ToString());
                    }
                    return guid;
                }
            }
        }

        #endregion

        #region Settings

        /// <summary>
        /// The request settings of the product-updates web service (home page).
        /// </summary>
        public static SGarteLixXmlRequestSettings GarteLixXmlRequestSettings
        {
            get
            {
                SGarteLixXmlRequestSettings settings = new SGarteLixXmlRequestSettings();
                settings.SetResponseType(Get("UpdatesResponseType", EUpdatesResponseType.HTML.ToString()));
                settings.SetTestingCode(Get("UpdatesTestingCode", EUpdatesTestingCode.live.ToString()));
                settings.emailAddressForErrors = Get("UpdatesEmailAddressForErrors", String.Empty);
                settings.languageOverride = Get("UpdatesLanguageOverride", null);
                return settings;
            }
        }

        /// <summary>
        /// Whether the home page asks the product-updates web service; off unless configured.
        /// </summary>
        public static bool AutoCheckForUpdates
        {
            get { return GetBool("AutoCheckForUpdates", false); }
        }

        public static bool EnableWorkstationViewRefresh
        {
            get { return GetBool("EnableWorkstationViewRefresh", true); }
        }

        /// <summary>
        /// Up to this many load-ins their actions are listed together; with more, each
        /// load-in's actions go into a submenu of its own. From this many on (the core and one
        /// product by default), each product has its nodes under the managed workstations.
        /// </summary>
        public static int MinNumLoadinsForAutoProductSubmenus
        {
            get { return GetInt("MinNumLoadinsForAutoProductSubmenus", 2); }
        }

        public static bool UseLoadinProductSubmenus(int loadinCount)
        {
            return loadinCount > MinNumLoadinsForAutoProductSubmenus;
        }

        public static bool ShowLoadinOwnedTasks
        {
            get { return GetBool("ShowLoadinOwnedTasks", false); }
            set { Set("ShowLoadinOwnedTasks", value.ToString()); }
        }

        public static bool HideWorkstationStatusRefreshTask
        {
            get { return GetBool("HideWorkstationStatusRefreshTask", true); }
        }

        public static bool ShowDialogsViaConsole
        {
            get { return GetBool("ShowDialogsViaConsole", true); }
        }

        /// <summary>
        /// Whether the informational dialog is shown before a scheduled task with its own action
        /// behaviour; the dialog's "don't show again" clears it.
        /// </summary>
        public static bool NagScheduledTaskInfoDlg
        {
            get { return GetBool("NagScheduledTaskInfoDlg", true); }
            set { Set("NagScheduledTaskInfoDlg", value.ToString()); }
        }

        public static bool NagImmediateTaskInfoDlg
        {
            get { return GetBool("NagImmediateTaskInfoDlg", true); }
            set { Set("NagImmediateTaskInfoDlg", value.ToString()); }
        }

        public static bool ShowIE6VersionNagDlg
        {
            get { return GetBool("ShowIE6VersionNagDlg", true); }
        }

        /// <summary>
        /// Whether the Wake-on-LAN e-mail opens without checking that a default mail client is
        /// registered.
        /// </summary>
        public static bool IgnoreDefaultMailClientReg
        {
            get { return GetBool("IgnoreDefaultMailClientReg", false); }
        }

        public static int EnumSqlServersGuiTimeoutSeconds
        {
            get { return GetInt("EnumSqlServersGuiTimeoutSeconds", 30); }
        }

        public static bool AutoRediscoverNetworkNeighboursOnStartup
        {
            get { return GetBool("AutoRediscoverNetworkNeighboursOnStartup", false); }
        }

        public static bool AutoRecursivelyDiscoverNetworkNeighbours
        {
            get { return GetBool("AutoRecursivelyDiscoverNetworkNeighbours", false); }
        }

        public static EAlertsIndexingStyle AlertsIndexingStyle
        {
            get
            {
                EAlertsIndexingStyle style;
                return Enum.TryParse(Get("AlertsIndexingStyle", null), out style) ? style : EAlertsIndexingStyle.Date;
            }
            set { Set("AlertsIndexingStyle", value.ToString()); }
        }

        public static int MinimumTimeBetweenDatabaseNotificationsMS
        {
            get { return GetInt("MinimumTimeBetweenDatabaseNotificationsMS", 1000); }
        }

        public static int MaxAutoReconnectAttempts
        {
            get { return GetInt("MaxAutoReconnectAttempts", 10); }
        }

        public static int DelayBetweenAutoReconnectMS
        {
            get { return GetInt("DelayBetweenAutoReconnectMS", 5000); }
        }

        /// <summary>
        /// Pause between the task events sent while the task cache is brought up to date after
        /// a reconnection, in milliseconds.
        /// </summary>
        public static int DelayBetweenSynchronizeNotification
        {
            get { return GetInt("DelayBetweenSynchronizeNotification", 100); }
        }

        public static bool EnableMultipleConnectionsToOneServer
        {
            get { return GetBool("EnableMultipleConnectionsToOneServer", false); }
        }

        public static bool DisplayUserNameInConnectionLabel
        {
            get { return GetBool("DisplayUserNameInConnectionLabel", true); }
        }

        public static bool DisplayServerPortInConnectionLabel
        {
            get { return GetBool("DisplayServerPortInConnectionLabel", false); }
        }

        #endregion

        #region Reading and writing

        private static bool GetBool(string name, bool defaultValue)
        {
            bool value;
            return Boolean.TryParse(Get(name, null), out value) ? value : defaultValue;
        }

        private static int GetInt(string name, int defaultValue)
        {
            int value;
            return Int32.TryParse(Get(name, null), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        private static string Get(string name, string defaultValue)
        {
            lock (s_lock)
            {
                string value;
                return Settings.TryGetValue(name, out value) ? value : defaultValue;
            }
        }

        private static void Set(string name, string value)
        {
            lock (s_lock)
            {
                Settings[name] = value;
                try
                {
                    Directory.CreateDirectory(ConsoleDataDir);
                    XmlDocument doc = new XmlDocument();
                    XmlElement root = doc.CreateElement("ConsoleConfig");
                    doc.AppendChild(root);
                    foreach (KeyValuePair<string, string> setting in Settings)
                    {
                        XmlElement element = doc.CreateElement("Setting");
                        element.SetAttribute("name", setting.Key);
                        element.SetAttribute("value", setting.Value);
                        root.AppendChild(element);
                    }
                    doc.Save(SettingsFile);
                }
                catch (Exception e)
                {
                    s_tracer.Error("Cannot save the console settings to " + SettingsFile, e);
                }
            }
        }

        private static Dictionary<string, string> Settings
        {
            get
            {
                if (null == s_settings)
                {
                    s_settings = new Dictionary<string, string>();
                    if (File.Exists(SettingsFile))
                    {
                        try
                        {
                            XmlDocument doc = new XmlDocument();
                            doc.XmlResolver = null;
                            doc.Load(SettingsFile);
                            foreach (XmlElement element in doc.SelectNodes("/ConsoleConfig/Setting"))
                            {
                                s_settings[element.GetAttribute("name")] = element.GetAttribute("value");
                            }
                        }
                        catch (Exception e)
                        {
                            s_tracer.Error("Cannot read the console settings from " + SettingsFile, e);
                        }
                    }
                }
                return s_settings;
            }
        }

        #endregion
    }
}
