/*
 * Keeps a single process-wide server configuration that is loaded from an XML file at type
 * initialization, watched for edits on disk and saved back on request. The static constructor
 * builds the singleton, fills defaults, loads the file with retries, applies version upgrades and
 * takes a snapshot copy. When the file changes, the singleton reloads it and compares itself with
 * that snapshot. Property-change notifications raised during the comparison are queued and run
 * only after the shared lock is released. Subscribers register per watchable enum value, which
 * maps through an attribute to property names. Two helpers also copy files into web site folders.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using System.Drawing;

namespace Obvilix.Server.Common
{
    public partial class ServerConfig : ServerConfigXmlBase, IDisposable
    {
        /// <summary>
        /// Guards the singleton reference, file reads and writes, and the reload comparison.
        /// Instance, SaveToXml, LoadFromXml and OnFileChangedEvent all take it.
        /// </summary>
        static readonly object m_AccessLock = new object();

        /// <summary>
        /// Raised after every successful reload of the file, before any per-property notifications
        /// run.
        /// </summary>
        public static event ServerConfigReloadHanlder OnReload;
        /// <summary>
        /// Collects the deferred notifications queued by NotifyPropertyChange during one reload. It
        /// is cleared and read under m_AccessLock, then invoked outside it.
        /// </summary>
        event Action OnPropertyChanged;
        /// <summary>
        /// Schema version of the file. A loaded UpgradeVersion below this value triggers
        /// ApplyUpdates in the static constructor.
        /// </summary>
        const int FileVersion = 1;

        SqlConfig m_SqlConfig;
        SoapConfig m_SoapConfig;
        DiscoveryGroupsConfig m_DiscoveryGroupsConfig;
        CertificateConfig m_DefaultCertificate;

        /// <summary>
        /// The singleton returned by Instance. It is the only instance that enables its file
        /// watcher and the only one SaveToXml will write.
        /// </summary>
        static ServerConfig m_CoreServerConfig;
        /// <summary>
        /// Snapshot of the last known configuration, kept as the baseline for the comparison on
        /// each reload. It is disposed straight after creation, so it owns no live watcher.
        /// </summary>
        static ServerConfig m_LastConfig;
        private bool Disposed { get; set; }

        [XmlIgnore]
        internal static Tracing Tracer { get; set; }

        /// <summary>
        /// Checks that each member of EWatchableServerProperties has exactly one WatchableAttribute
        /// and that every name it lists matches a public instance property of ServerConfig. It only
        /// logs errors and never throws, so a bad mapping surfaces later in GetWatchedProperties or
        /// at subscription time.
        /// </summary>
        static void ValidateWatchables()
        {
            var watchables = typeof(EWatchableServerProperties);
            var attributeType = typeof(WatchableAttribute);
            var bindingFlags = BindingFlags.Static | BindingFlags.Public | BindingFlags.GetField;

            Type myType = typeof(ServerConfig);
            BindingFlags flags = BindingFlags.Public | BindingFlags.Instance;

            PropertyInfo[] myPropInfo = myType.GetProperties(flags);

            // Public static fields of an enum type are its members, so this walks each enum value
            // once.
            foreach (var watchable in watchables.GetFields(bindingFlags))
            {
                var watchableAttributes = watchable.GetCustomAttributes(attributeType, true) as WatchableAttribute[];
                if (watchableAttributes != null)
                {
                    // Any count other than one is logged. The name check below runs only when
                    // there is exactly one attribute.
                    if (watchableAttributes.Length != 1)
                    {
                        Tracer.Error("Multiple WatchableAttributes for EWatchableServerProperties." + watchable.Name);
                    }
                    else
                    {
                        // Function to test for property.
                        bool IsPropertyExist = true;
                        // The check stops at the first unmatched name. For names {"Missing",
                        // "DataStore"}, the flag turns false on "Missing" and "DataStore" is never
                        // tested, so one error is logged for the whole member.
                        foreach (string watchableName in watchableAttributes[0].Names)
                        {
                            if (IsPropertyExist == true)
                            {
                                IsPropertyExist = false;
                                foreach (PropertyInfo pi in myPropInfo)
                                {
                                    if (watchableName.Equals(pi.Name))
                                    {
                                        IsPropertyExist = true;
                                    }
                                }
                            }
                        }
                        // Reached with the flag still true only when every listed name matched
                        // some property.
                        if (!IsPropertyExist)
                        {
                            Tracer.Error("Invalid list of watchable names for EWatchableServerProperties." + watchable.Name);
                        }
                    }
                }
                else
                {
                    Tracer.Error("EWatchable does not have WatchableAttribute: EWatchableServerProperties." + watchable.Name);
                }
            }
        }

        /// <summary>
        /// Maps an enum value to the property names in its WatchableAttribute by matching the field
        /// name to Enum.GetName of the value. The first attribute is used.
        /// </summary>
        static IEnumerable<string> GetWatchedProperties(EWatchableServerProperties watchable)
        {
            var watchables = typeof(EWatchableServerProperties);
            var attributeType = typeof(WatchableAttribute);
            var bindingFlags = BindingFlags.Static | BindingFlags.Public | BindingFlags.GetField;

            foreach (var e in watchables.GetFields(bindingFlags))
            {
                // Enum.GetName returns null for a value that is not a defined member, so no field
                // matches and the method throws below.
                if (e.Name.Equals(Enum.GetName(watchables, watchable)))
                {
                    var attributes = e.GetCustomAttributes(attributeType, true) as WatchableAttribute[];
                    return attributes[0].Names;
                }
            }
            // Reached for undefined enum values. Subscribe and Unsubscribe let this exception
            // propagate to their caller.
            throw new InvalidOperationException("No watchable properties for the given watchable: " + watchable);
        }

        /// <summary>
        /// Registers the same handler on the singleton once for each property name mapped to the
        /// watchable. Unsubscribe must be called with the same handler instance to undo it.
        /// </summary>
        public static void Subscribe(EWatchableServerProperties watchable, PropertyValueChangedHandler handler)
        {
            foreach (var propertyName in GetWatchedProperties(watchable))
            {
                ServerConfig.Instance.SubscribeToPropertyChangedEvent(propertyName, handler);
            }
        }

        public static void Unsubscribe(EWatchableServerProperties watchable, PropertyValueChangedHandler handler)
        {
            foreach (var propertyName in GetWatchedProperties(watchable))
            {
                ServerConfig.Instance.UnsubscribeFromPropertyChangedEvent(propertyName, handler);
            }
        }

        /// <summary>
        /// Returns true for any property, so this override excludes none from the base class's
        /// evaluation.
        /// </summary>
        protected override bool EvaluateProperty(PropertyInfo property)
        {
            return true;
        }

        /// <summary>
        /// The lock ensures a reader gets a fully published reference. The shown code assigns
        /// m_CoreServerConfig only in the static constructor.
        /// </summary>
        public static ServerConfig Instance
        {
            get
            {
                ServerConfig serverConfig;
                lock (m_AccessLock)
                {
                    serverConfig = m_CoreServerConfig;
                }
                return serverConfig;
            }
        }

        /// <summary>
        /// The order matters. Tracer must exist before anything traces. Defaults are set before the
        /// load, so values absent from the file keep them. The watcher is enabled only after the
        /// first load, so that load raises no reload event.
        /// </summary>
        static ServerConfig()
        {
            Tracer = new Tracing("CoreServer", "ServerConfig");
            Tracer.Trace("Initializing ServerConfig");

            // Instance is still null while this object is built, so the constructor skips
            // CopyFrom. Every later ServerConfig starts as a copy of this one.
            m_CoreServerConfig = new ServerConfig();
            m_CoreServerConfig.SetupDefaultValues();
            // Throws if every retry fails, which makes the type initializer fail. A missing file
            // leaves the defaults in place and counts as loaded.
            m_CoreServerConfig.LoadFromXmlWithRetry();
            m_CoreServerConfig.FileWatcher.EnableRaisingEvents = true;

            // A file without a version attribute loads as version 0. With FileVersion 1, the
            // stored version is raised to 1 and every upgrade newer than 0 is applied.
            if (m_CoreServerConfig.UpgradeVersion < FileVersion)
            {
                int l_OldVersion = m_CoreServerConfig.UpgradeVersion;
                m_CoreServerConfig.UpgradeVersion = FileVersion;
                m_CoreServerConfig.ApplyUpdates(l_OldVersion);
            }

            // The constructor first copies from the now-live singleton, then DeepCopyFrom makes an
            // independent snapshot to compare against on reload.
            m_LastConfig = new ServerConfig();
            m_LastConfig.DeepCopyFrom(m_CoreServerConfig);
            m_LastConfig.Dispose();

            // Runs last, so mapping problems are logged without blocking initialization.
            ValidateWatchables();
        }

        /// <summary>
        /// The directory must exist before the FileSystemWatcher is built, because its constructor
        /// rejects a missing path. The watcher is created disabled. Only the singleton turns it on
        /// in the static constructor.
        /// </summary>
        private ServerConfig()
        {
            EnsureServerDirectoryExists();
            var l_ConfigFile = new FileInfo(FileFullName);
            FileWatcher = new FileSystemWatcher(l_ConfigFile.Directory.FullName, l_ConfigFile.Name);
            // Only last-write changes raise Changed. A rename or delete of the file alone does not
            // trigger a reload.
            FileWatcher.NotifyFilter = NotifyFilters.LastWrite;
            FileWatcher.Changed += OnFileChangedEvent;
            Disposed = false;

            // Seeds every instance created after the singleton with its current values, including
            // the deserialization temporary in LoadFromXml and the snapshot.
            if (Instance != null)
                CopyFrom(Instance);
        }
        public static void Save()
        {
            // this is safe to suppress event recursion on file watcher, since only m_CoreServerConfig writes to this file.
            m_CoreServerConfig.SaveToXmlWithRetry();
        }

        /// <summary>
        /// Passes false, which the Dispose(bool) override ignores. A finalized instance does not
        /// touch its watcher.
        /// </summary>
        ~ServerConfig()
        {
            Dispose(false);
        }

        #region IDisposable Members
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the watcher only on an explicit Dispose. Repeat calls are no-ops because
        /// Disposed is set on the first one.
        /// </summary>
        protected virtual void Dispose(bool isDisposing)
        {
            if (!Disposed)
            {
                if (isDisposing)
                {
                    FileWatcher.Dispose();
                    Disposed = true;
                }
            }
        }
        #endregion

        /// <summary>
        /// Creates the web console's Wol folder tree under the common application data folder for
        /// the configured site name, then copies resources, pages, assemblies and images into it.
        /// Unretried File.Copy calls throw on a missing source and abort the remaining steps.
        /// </summary>
        public static void EnsureWebWolFilesExists()
        {
            string l_SiteName = Instance.WebConsole.SiteName;
            // The site name is read from the singleton, so WebConsole must already be populated.
            string l_CommonAppDataDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            string l_SiteNameDir = l_CommonAppDataDir + @"\Obvilix\Obvilix Core 3\Server\" + l_SiteName;
            string l_WebConsoleSiteDir = l_SiteNameDir + @"\ObvilixCoreWebConsole";

            if (!Directory.Exists(l_WebConsoleSiteDir))
            {
                Directory.CreateDirectory(l_WebConsoleSiteDir);
            }

            var wolDir = l_WebConsoleSiteDir + @"\Wol\";
            if (!Directory.Exists(wolDir + @"App_Data"))
            {
                Directory.CreateDirectory(wolDir + @"App_Data");
            }
            string l_AppLocalResourcesDir = wolDir + @"App_LocalResources";
            if (!Directory.Exists(l_AppLocalResourcesDir))
            {
                Directory.CreateDirectory(l_AppLocalResourcesDir);
            }
            if (!Directory.Exists(wolDir + @"Images"))
            {
                Directory.CreateDirectory(wolDir + @"Images");
            }
            // Ajax contains references to all language folders, so please use this logic
            var l_WebSiteBinDir = wolDir + @"bin\";
            if (!Directory.Exists(l_WebSiteBinDir + @"de"))
            {
                Directory.CreateDirectory(l_WebSiteBinDir + @"de");
            }
            if (!Directory.Exists(l_WebSiteBinDir + @"es"))
            {
                Directory.CreateDirectory(l_WebSiteBinDir + @"es");
            }
            if (!Directory.Exists(l_WebSiteBinDir + @"fr"))
            {
                Directory.CreateDirectory(l_WebSiteBinDir + @"fr");
            }
            if (!Directory.Exists(l_WebSiteBinDir + @"ja"))
            {
                Directory.CreateDirectory(l_WebSiteBinDir + @"ja");
            }
            if (!Directory.Exists(l_WebSiteBinDir + @"zh-chs"))
            {
                Directory.CreateDirectory(l_WebSiteBinDir + @"zh-chs");
            }

            // Each language folder receives its own copy of the satellite resource DLL from the
            // matching folder beside the running assembly.
            const string l_ResourceFile = @"ConsoleCommon.resources.dll";
            string[] l_ResourceFolderArray = new string[] { @"de", @"es", @"fr", @"ja", @"zh-chs" };
            string l_SolutionRoodDir = Obvilix.Console.Common.ConsoleConstants.SnapinDllExecutionDir();
            var l_WebSitesDir = l_SolutionRoodDir + @"WebSites\WebWol\";
            foreach (var l_Folder in l_ResourceFolderArray)
            {
                File.Copy(l_SolutionRoodDir + l_Folder + @"\" + l_ResourceFile, l_WebSiteBinDir + l_Folder + @"\" + l_ResourceFile, true);
            }
            const string l_AjaxFile = @"AjaxControlToolkit.dll";
            const string l_AjaxResourceFile = @"AjaxControlToolkit.resources.dll";
            // The main toolkit DLL is copied with overwrite on each pass, so it ends up in bin
            // once. Each pass also copies that language's resource DLL into its subfolder.
            foreach (var l_Folder in l_ResourceFolderArray)
            {
                File.Copy(l_WebSitesDir + @"Ajax\" + l_AjaxFile, l_WebSiteBinDir + l_AjaxFile, true);
                File.Copy(l_WebSitesDir + @"Ajax\" + l_Folder + @"\" + l_AjaxResourceFile, l_WebSiteBinDir + l_Folder + @"\" + l_AjaxResourceFile, true);
            }

            string[] l_WebFileArray = new string[] { @"Default.aspx", @"Global.asax", @"web.config" };
            foreach (var l_WebFile in l_WebFileArray)
            {
                File.Copy(l_WebSitesDir + l_WebFile, wolDir + "\\" + l_WebFile, true);
            }
            l_WebFileArray = new string[] { @"Default.aspx.de.resx", @"Default.aspx.es.resx", @"Default.aspx.fr.resx", @"Default.aspx.ja.resx", @"Default.aspx.resx", @"Default.aspx.zh-chs.resx" };
            foreach (var l_WebFile in l_WebFileArray)
            {
                File.Copy(l_WebSitesDir + @"App_LocalResources\" + l_WebFile, l_AppLocalResourcesDir + "\\" + l_WebFile, true);
            }
            // Added arbitratrily in hope that it will prevent the assemblies from not being copied on the next load
            l_WebFileArray = new string[] { @"CommonTypes.dll", @"ConsoleCommon.dll", @"ConsoleSDK.dll", @"CoreLoadin.dll", @"CoreServiceHost.dll", @"DataStoreAccess.dll", @"Obvilix.Core.WakeOnLan.dll", @"Obvilix.Core.Agent.dll", @"ServerCommon.dll", @"ServiceContracts.dll", @"ServiceInfrastructure.dll", @"TaskProcessor.dll", @"WebWOL.dll", @"SoapCommon.dll", @"WakeupApi.dll",@"GroupsManager.dll",@"LoadinManager.dll",@"WOL.dll"};
            // Each assembly gets three copy attempts, with sleeps of 150*i*i ms: 150, 600 and 1350
            // ms. The sleep also follows the third failure. After that, the file is skipped with
            // only the logged warnings and no exception.
            foreach (var l_WebFile in l_WebFileArray)
            {
                int retries = 3;
                string sourcePath = l_SolutionRoodDir + l_WebFile;
                string destinationPath = l_WebSiteBinDir + l_WebFile;
                bool isOverWritten = true;
                for (int i = 1; i <= retries; i++)
                {
                    try
                    {
                        File.Copy(sourcePath, destinationPath, isOverWritten);
                    }
                    catch (Exception)
                    {
                        Tracer.Warning("Unable to copy web site file to web site directory: " + sourcePath);
                        Thread.Sleep(150 * i * i);
                        continue;
                    }
                    break;
                }
            }

            //Client specific images
            l_WebFileArray = new string[] { @"Banner.jpg", @"BannerBackground.jpg", @"BannerLeft.jpg", @"BannerRight.jpg", @"FrameBottom.gif", @"FrameBottomRepeat.gif",
                @"FrameLeftBottom.gif", @"FrameLeftTop.gif", @"FrameRightBottom.gif", @"FrameRightTop.gif", @"FrameTop.gif", @"FrameTopRepeat.gif", @"IsNotRelay.gif",
            @"LeftSide.gif", @"Relay.jpg", @"RightSide.gif"};
            foreach (var l_WebFile in l_WebFileArray)
            {
                // Takes the text before the last dot as the resource name, for example
                // "Banner.jpg" gives "Banner". The saved file keeps the full name with its
                // extension.
                string imageName = l_WebFile.Substring(0, l_WebFile.LastIndexOf("."));
                object imageObject = ConsoleResourceMgr.GetObject(imageName);
                Tracer.Assert(null != imageObject, "EnsureWebWolFilesExists");
                // A missing resource is asserted and traced, then skipped, so the other images are
                // still written.
                if (null != imageObject)
                {
                    Bitmap imageBitmap = imageObject as Bitmap;
                    imageBitmap.Save(wolDir + @"Images\" + l_WebFile);
                }
            }

        }

        /// <summary>
        /// Same procedure as EnsureWebWolFilesExists for the WakeupApi service folder: create the
        /// bin and language folders, copy satellite resources, copy the service files, then copy
        /// assemblies with three retries each.
        /// </summary>
        public static void EnsureWakeupServiceFilesExists()
        {
            string l_WebServiceWakeupDir = "";
            string l_SiteName = Instance.WebConsole.SiteName;
            string l_CommonAppDataDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            string l_SiteNameDir = l_CommonAppDataDir + @"\Obvilix\Obvilix Core 3\Server\" + l_SiteName;
            string l_SolutionRoodDir = Obvilix.Console.Common.ConsoleConstants.SnapinDllExecutionDir();
            l_WebServiceWakeupDir = l_SolutionRoodDir + @"WebSites\WakeupApi\";
            string l_WakeupWebSiteDir = l_SiteNameDir + @"\WakeupApi";
            if (!Directory.Exists(l_WakeupWebSiteDir))
            {
                Directory.CreateDirectory(l_WakeupWebSiteDir);
            }
            string WakeupDir = l_WakeupWebSiteDir + @"\";
            if (!Directory.Exists(WakeupDir + @"App_Data"))
            {
                Directory.CreateDirectory(WakeupDir + @"App_Data");
            }
            // Ajax contains references to all language folders, so please use this logic
            var l_WebSiteBinDir = WakeupDir + @"bin\";
            if (!Directory.Exists(l_WebSiteBinDir + @"de"))
            {
                Directory.CreateDirectory(l_WebSiteBinDir + @"de");
            }
            if (!Directory.Exists(l_WebSiteBinDir + @"es"))
            {
                Directory.CreateDirectory(l_WebSiteBinDir + @"es");
            }
            if (!Directory.Exists(l_WebSiteBinDir + @"fr"))
            {
                Directory.CreateDirectory(l_WebSiteBinDir + @"fr");
            }
            if (!Directory.Exists(l_WebSiteBinDir + @"ja"))
            {
                Directory.CreateDirectory(l_WebSiteBinDir + @"ja");
            }
            if (!Directory.Exists(l_WebSiteBinDir + @"zh-chs"))
            {
                Directory.CreateDirectory(l_WebSiteBinDir + @"zh-chs");
            }

            const string l_ResourceFile = @"ConsoleCommon.resources.dll";
            string[] l_ResourceFolderArray = new string[] { @"de", @"es", @"fr", @"ja", @"zh-chs" };
            // These copies have no retry. A missing source throws and stops the method before the
            // assemblies are copied.
            foreach (var l_Folder in l_ResourceFolderArray)
            {
                File.Copy(l_SolutionRoodDir + l_Folder + @"\" + l_ResourceFile, l_WebSiteBinDir + l_Folder + @"\" + l_ResourceFile, true);
            }
            string[] l_WebFileArray = new string[] { @"WakeupApiService.svc", @"web.config" };
            foreach (var l_WebFile in l_WebFileArray)
            {
                File.Copy(l_WebServiceWakeupDir + l_WebFile, l_WakeupWebSiteDir + "\\" + l_WebFile, true);
            }
            // Added arbitratrily in hope that it will prevent the assemblies from not being copied on the next load
            l_WebFileArray = new string[] { @"CommonTypes.dll", @"ConsoleCommon.dll", @"ConsoleSDK.dll", @"CoreLoadin.dll", @"CoreServiceHost.dll", @"DataStoreAccess.dll", @"GroupsManager.dll", @"LoadinManager.dll", @"ServerCommon.dll", @"ServiceContracts.dll", @"ServiceInfrastructure.dll", @"SoapCommon.dll", @"TaskProcessor.dll", @"WakeupApi.dll", @"WakeupApiContract.dll", @"WakeupApiService.dll", @"Obvilix.Core.Agent.dll" };
            // Same retry pattern as above: 150, 600 and 1350 ms between attempts, then the file is
            // skipped after three failures.
            foreach (var l_WebFile in l_WebFileArray)
            {
                int retries = 3;
                string sourcePath = l_SolutionRoodDir + l_WebFile;
                string destinationPath = l_WebSiteBinDir + l_WebFile;
                bool isOverWritten = true;
                for (int i = 1; i <= retries; i++)
                {
                    try
                    {
                        File.Copy(sourcePath, destinationPath, isOverWritten);
                    }
                    catch (Exception)
                    {
                        Tracer.Warning("Unable to copy web site file to web site directory: " + sourcePath);
                        Thread.Sleep(150 * i * i);
                        continue;
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Sets the baseline values that any setting absent from the file keeps. It runs on the
        /// singleton before the first load.
        /// </summary>
        void SetupDefaultValues()
        {
            UpgradeVersion = FileVersion;
            ServicePortNumber = 7753;
            // While MachineId stays at this default GUID, Configured reports false.
            MachineId = ServerConstants.DefaultServerGuid;
            // Five days. RemoteLaunchFileTransferTimeout gets one hour and AutoRefreshWksDelay
            // five minutes.
            LogEventsExpiry = new TimeSpan(5, 0, 0, 0);// by default, 5 days
            RemoteLaunchFileTransferTimeout = new TimeSpan(1, 0, 0); // by default, 1 hour
            AutoRefreshWks = false; // by default we do not enable auto refresh workstation
            AutoRefreshWksDelay = new TimeSpan(0, 5, 0); // by default 5 miniutes
            // ConnectedUsers is XmlIgnore, so it is never persisted and starts empty on each run.
            ConnectedUsers = new List<string>();

            DataStore = new SqlConfig("344_Grendel.Q92", 360);
            TaskProcessor = new TaskProcessorConfig();
            CoreActions = new SynchronousCoreActionsConfig();
            SoapComm = new SoapConfig();
            AutoInstall = new AutoInstallConfig();
            ServiceConfig = new WcfServiceConfig();
            DiscoveryGroupsConfig = new DiscoveryGroupsConfig();
            m_DefaultCertificate = new CertificateConfig();
            GroupsManager = new GroupsManagerConfig();
            WebConsole = new WebConsoleConfig();
            Alerts = new AlertsConfig();
            SmtpServer = new SmtpServerConfig();
            WorkstationCommunication = new WorkstationCommunication();
            WorkstationNotifications = new WorkstationNotificationsConfig();
            UpdateWindows = new UpdateWindowsConfig();
            CoreEtl = new CoreEtlConfig();
            WorkstationOnlineStatusConfig = new CoreStatusColumnConfiguration();
            CoreAlerts = new CoreAlertsConfig();

            EnableCoreStatusService = true;
            EnabledNamedPipeConnections = true;
            AddressMode = EAddressMode.IPAddress;
            CoreStatusWebPageURL = "http://localhost/ObvilixCoreServer/";
            EnableCoreStatusWebPage = false;
        }

        /// <summary>
        /// UpgradeVersion and MachineId are marked XmlIgnore, so they travel as attributes on the
        /// root element, written before the base class writes the properties.
        /// </summary>
        protected override void SaveXml(XmlWriter writer)
        {
            writer.WriteAttributeString("version", UpgradeVersion.ToString());
            writer.WriteAttributeString("serverid", MachineId);
            base.SaveXml(writer);
        }

        protected override void LoadXml(XmlReader reader)
        {
            // A missing attribute reads as "0", which makes the static constructor apply every
            // upgrade. A non-numeric value makes int.Parse throw.
            UpgradeVersion = int.Parse(reader.GetAttribute("version") ?? "0");
            // A file without a server id falls back to the default GUID, which leaves Configured
            // false.
            MachineId = reader.GetAttribute("serverid") ?? ServerConstants.DefaultServerGuid;
            base.LoadXml(reader);
        }

        /// <summary>
        /// Special-cases WebConsole so a file holding the older WebWolConsoleConfig layout can
        /// still be read. All other properties go to the base reader.
        /// </summary>
        protected override void ReadProperty(XmlReader reader, PropertyInfo property)
        {
            if (property.Name == "WebConsole")
            {
                // Steps the reader past the property's own element onto its content, so the
                // serializer sees the inner element.
                reader.Read();
                try
                {
                    XmlSerializer l_XmlSerializer = new XmlSerializer(property.PropertyType);
                    object l_Value = l_XmlSerializer.Deserialize(reader);
                    property.SetValue(this, l_Value, null);
                }
                catch (InvalidOperationException)
                {
                    // XmlSerializer reports an unexpected root element as
                    // InvalidOperationException. The content is read as the older type and wrapped
                    // in a new WebConsoleConfig, so the property always ends up holding the
                    // current type.
                    Tracer.Trace("Handled InvalidOperationException while reading WebConsole property, trying to deserialize using the FC3.1 type.");
                    XmlSerializer l_OldXmlSerializer = new XmlSerializer(typeof(WebWolConsoleConfig));
                    WebWolConsoleConfig l_WebWolConsole = (WebWolConsoleConfig)l_OldXmlSerializer.Deserialize(reader);
                    WebConsoleConfig l_WebConsole = new WebConsoleConfig();
                    l_WebConsole.WebWolConsole = l_WebWolConsole;
                    property.SetValue(this, l_WebConsole, null);
                }
            }
            else
            {
                base.ReadProperty(reader, property);
            }
        }

        /// <summary>
        /// Applies, in list order, each upgrade whose version is newer than the version read from
        /// the file. For oldVersion 0, any upgrade numbered 1 or higher runs.
        /// </summary>
        void ApplyUpdates(int oldVersion)
        {
            foreach (ServerConfigUpgrades.Upgrade l_Upgrade in ServerConfigUpgrades.Upgrades)
            {
                if (l_Upgrade.Version > oldVersion)
                {
                    l_Upgrade.Apply(this);
                }
            }
        }

        /// <summary>
        /// Path.GetDirectoryName on a path ending in a separator returns that directory itself, so
        /// this creates the configuration folder.
        /// </summary>
        void EnsureServerDirectoryExists()
        {
            string l_Directory = Path.GetDirectoryName(FilePath);
            if (!Directory.Exists(l_Directory))
            {
                Directory.CreateDirectory(l_Directory);
            }
        }

        /// <summary>
        /// Builds a new ServerId from MachineId on each read. It is not persisted itself because
        /// MachineId is stored as an attribute.
        /// </summary>
        [XmlIgnore]
        public ServerId ServerId
        {
            get
            {
                return new ServerId(MachineId);
            }
        }

        /// <summary>
        /// Performs a DNS lookup on every read and returns the resolved host name, which may differ
        /// from the local machine name. The lookup can throw if resolution fails.
        /// </summary>
        [XmlIgnore]
        public string HostName
        {
            get
            {
                string l_HostName = Dns.GetHostName();
                IPHostEntry l_TempIPHostEntry = Dns.GetHostEntry(l_HostName);
                return l_TempIPHostEntry.HostName;
            }
        }

        /// <summary>
        /// True only when the certificate and data store are configured, the core database is at
        /// the current version, the enterprise, reporting and membership databases are all valid,
        /// and a real machine id has replaced the default.
        /// </summary>
        [XmlIgnore]
        public bool Configured
        {
            get
            {
                return DefaultCertificate.Configured &&
                       DataStore.Configured &&
                    DataStore.CoreDatabaseVersion == EDatabaseVersion.Current &&
                    DataStore.EnterpriseDatabaseStatus == EDatabaseStatus.Valid &&
                    DataStore.ReportingDatabaseStatus == EDatabaseStatus.Valid &&
                    DataStore.MembershipDatabaseStatus == EDatabaseStatus.Valid &&
                    MachineId != ServerConstants.DefaultServerGuid;
            }
        }

        [XmlIgnore]
        public string Version
        {
            get
            {
                return ServerConstants.AssemblyVersion;
            }
        }

        [XmlIgnore]
        public string ProductName
        {
            get
            {
                return ServerConstants.AssemblyProduct;
            }
        }

        public int ServicePortNumber { get; set; }

        /// <summary>
        /// Set only through SetupDefaultValues, LoadXml and the upgrade step in the static
        /// constructor.
        /// </summary>
        [XmlIgnore]
        public int UpgradeVersion { get; private set; }

        [XmlIgnore]
        private FileSystemWatcher FileWatcher { get; set; }

        [XmlIgnore]
        private string FileName { get { return "ServerConfig.xml"; } }

        [XmlIgnore]
        private string FilePath
        {
            get
            {
                return ServerConstants.ServerConfigPath;
            }
        }

        /// <summary>
        /// Joins the two strings with no separator, so ServerConstants.ServerConfigPath must end
        /// with a path separator.
        /// </summary>
        [XmlIgnore]
        private string FileFullName
        {
            get
            {
                return FilePath + FileName;
            }
        }

        [XmlIgnore]
        public List<string> ConnectedUsers { get; set; }

        public TimeSpan LogEventsExpiry { get; set; }

        [XmlIgnore]
        public string MachineId { get; set; }

        public string CoreStatusWebPageURL { get; set; }
        public bool EnabledNamedPipeConnections { get; set; }
        public bool EnableCoreStatusService { get; set; }
        public bool EnableCoreStatusWebPage
        {
            get { return false; }
            set { }
        }
        public EAddressMode AddressMode { get; set; }

        public TimeSpan RemoteLaunchFileTransferTimeout { get; set; }

        public bool AutoRefreshWks { get; set; } //for testing this should be set to false.

        public TimeSpan AutoRefreshWksDelay { get; set; }

        public AutoInstallConfig AutoInstall { get; set; }
        public WcfServiceConfig ServiceConfig { get; set; }
        public GroupsManagerConfig GroupsManager { get; set; }

        public SqlConfig DataStore
        {
            get { return m_SqlConfig; }
            set { m_SqlConfig = value; }
        }
        public TaskProcessorConfig TaskProcessor { get; set; }
        public SynchronousCoreActionsConfig CoreActions { get; set; }
        public SoapConfig SoapComm
        {
            get { return m_SoapConfig; }
            set { m_SoapConfig = value; }
        }
        public WorkstationCommunication WorkstationCommunication { get; set; }
        public WorkstationNotificationsConfig WorkstationNotifications { get; set; }
        public UpdateWindowsConfig UpdateWindows { get; set; }
        public DiscoveryGroupsConfig DiscoveryGroupsConfig
        {
            get { return m_DiscoveryGroupsConfig; }
            set { m_DiscoveryGroupsConfig = value; }
        }

        public CertificateConfig DefaultCertificate
        {
            get { return m_DefaultCertificate; }
            set { m_DefaultCertificate = value; }
        }

        public WebConsoleConfig WebConsole { get; set; }
        public AlertsConfig Alerts { get; set; }

        public SmtpServerConfig SmtpServer { get; set; }
        public CoreEtlConfig CoreEtl { get; set; }

        public CoreStatusColumnConfiguration WorkstationOnlineStatusConfig { get; set; }
        // These are the alerts that we need to automatically run at certain intervals, eg
        // - WorkstationHealth.
        public CoreAlertsConfig CoreAlerts {get; set;}

        protected override string FileDescription
        {
            get
            {
                string l_Description = "\r\n";
                l_Description += "Server configuration.  The server will automatically reload this file when the stored contents change.\r\n";
                l_Description += "NOTE: On Vista, all manual edits to this file will be ignored unless you first elevate your privileges to 'Administrator'\r\n";
                return l_Description;
            }
        }

        /// <summary>
        /// Watch the server config file for modifications
        /// </summary>
        void OnFileChangedEvent(object sender, FileSystemEventArgs fileChanged)
        {
            // Runs on the watcher's thread for the singleton. It reloads, raises OnReload,
            // compares against the snapshot under the lock, then runs the queued property
            // notifications after releasing it.
            try
            {
                FileWatcher.EnableRaisingEvents = false; // Suppress the event while the file is loaded
                Tracer.Trace("ServerConfig::OnFileChangedEvent");
                LoadFromXmlWithRetry();

                // Copying the event to a local keeps the null check and the call on the same
                // delegate.
                var handler = OnReload;
                if (null != handler)
                {
                    handler();
                }

                Action handleChanges = null;
                lock (m_AccessLock)
                {
                    // Clears notifications left from a previous reload, so only changes found in
                    // this comparison are delivered.
                    OnPropertyChanged = null;
                    // Notifications raised during the comparison are only queued by the
                    // NotifyPropertyChange override, not delivered here. When the comparison
                    // returns false, the snapshot is refreshed from the live singleton so the next
                    // reload compares against these values.
                    if (!ServerConfig.Instance.EvaluatePropertyChanges(m_LastConfig))
                    {
                        m_LastConfig.DeepCopyFrom(ServerConfig.Instance);
                        Tracer.Trace("Server config changed");
                    }

                    handleChanges = OnPropertyChanged;
                }
                // Handlers run outside m_AccessLock, so a handler that reads Instance or saves the
                // configuration does not run while this thread holds the lock.
                if (handleChanges != null)
                {
                    handleChanges();
                }
            }
            catch (Exception l_E)
            {
                Tracer.Trace("Unhandled exception while reloading server config", l_E);
            }
            finally
            {
                // Re-enabled even after a failed reload, so later edits to the file are still
                // picked up.
                FileWatcher.EnableRaisingEvents = true;
            }
        }

        /// <summary>
        /// Defers the notification by capturing the property and both values in a closure appended
        /// to OnPropertyChanged. OnFileChangedEvent invokes the closures after it leaves the lock.
        /// </summary>
        protected override void NotifyPropertyChange(PropertyInfo property, object oldValue, object newValue)
        {
            OnPropertyChanged += () => NotifyChanges(property, oldValue, newValue);
        }

        /// <summary>
        /// Each queued notification catches its own exception. A throwing subscriber is logged as a
        /// warning and does not stop the notifications queued after it.
        /// </summary>
        void NotifyChanges(PropertyInfo property, object oldValue, object newValue)
        {
            try
            {
                base.NotifyPropertyChange(property, oldValue, newValue);
            }
            catch (Exception e)
            {
                Tracer.Warning(string.Format("Unhandled exception while notifying subscribers that {0} changed", property.Name), e);
            }
        }

        /// <summary>
        /// Retries SaveToXml until it succeeds or the next sleep would push the total past 25
        /// seconds. Unlike the load path, a final failure is only logged and nothing is thrown to
        /// the caller.
        /// </summary>
        void SaveToXmlWithRetry()
        {
            int l_Delay = 250;//ms
            int l_TotalDelay = 0;//ms max = 25 seconds
            bool l_Saved = false;
            Exception l_LastException = null;

            for (int i = 1; true; ++i) // while (true), but w/o compiler warning
            {
                try
                {
                    SaveToXml();
                    l_Saved = true;
                }
                catch (IOException io)
                {
                    Tracer.Trace("IO exception while saving server config xml.  Attempt " + i + " at ~" + l_TotalDelay + "ms.");
                    l_Saved = false;
                    l_LastException = io;
                }
                catch (Exception l_E)
                {
                    Tracer.Trace("Exception while saving server config xml.  Attempt " + i + " at ~" + l_TotalDelay + "ms.");
                    l_Saved = false;
                    l_LastException = l_E;
                }

                // The delay doubles after every fourth attempt: 250 ms for sleeps 1 to 3, then
                // 500, 1000, 2000 and 4000. Sleeps total 750, 2750, 6750, 14750, 18750 and 22750
                // ms, then attempt 18 stops because 22750 + 4000 reaches 25000.
                if (i % 4 == 0)
                {
                    l_Delay *= 2;
                }

                if (l_Saved || l_TotalDelay + l_Delay >= 25000)
                {
                    break;
                }
                System.Threading.Thread.Sleep(l_Delay);
                l_TotalDelay += l_Delay;
            }

            if (!l_Saved)
            {
                Tracer.Error("Cannot save " + FileName + " file after " + l_TotalDelay + "ms.  No changes were made. ");
                if (l_LastException != null)
                {
                    Tracer.Error("Exception while saving file: ", l_LastException);
                }
            }
        }

        /// <summary>
        /// Only the singleton writes the file. Any other instance, such as the snapshot, returns
        /// without error, which the retry loop treats as a successful save.
        /// </summary>
        void SaveToXml()
        {
            if (!ReferenceEquals(this, Instance))
            {
                Tracer.Trace("Save skipped - we are not the singleton instance");
                return;
            }

            lock (m_AccessLock)
            {
                try
                {
                    // File.Create truncates the existing file. The write raises a Changed event on
                    // the singleton's watcher, which reloads the file that was just written.
                    using (FileStream fs = File.Create(FileFullName))
                    {
                        Tracer.Trace("ServerConfig::SaveToXml - file lock entered");
                        XmlSerializer l_XmlSerializer = new XmlSerializer(GetType());
                        l_XmlSerializer.Serialize(fs, this);
                        Tracer.Trace("ServerConfig::SaveToXml - file lock exited");
                    }
                }
                catch (Exception l_E)
                {
                    Tracer.Trace("Error while trying to save server configuration, re-throwing", l_E);
                    throw;
                }
            }
            Tracer.Trace("Server config saved successfully");
        }

        /// <summary>
        /// Retries LoadFromXml on the same schedule as the save path: up to 18 attempts and about
        /// 22.75 seconds of sleep. If every attempt fails, it rethrows the last exception so the
        /// caller sees the failure.
        /// </summary>
        void LoadFromXmlWithRetry()
        {
            Tracer.Trace("ServerConfig::LoadFromXmlWithRetry called from " + Process.GetCurrentProcess().ProcessName);

            int l_Delay = 250;//ms
            int l_TotalDelay = 0;//ms max = 25 seconds
            bool l_Loaded = false;
            Exception l_LastException = null;

            for (int i = 1; true; ++i) // while (true), but w/o compiler warning
            {
                try
                {
                    LoadFromXml();
                    l_Loaded = true;
                }
                catch (IOException io)
                {
                    Tracer.Trace("IO exception while reading server config xml.  Attempt " + i + " at ~" + l_TotalDelay + "ms.");
                    l_Loaded = false;
                    l_LastException = io;
                }
                catch (Exception l_E)
                {
                    Tracer.Trace("Exception while reading server config xml.  Attempt " + i + " at ~" + l_TotalDelay + "ms.");
                    l_Loaded = false;
                    l_LastException = l_E;
                }

                if (i % 4 == 0)
                {
                    l_Delay *= 2;
                }

                if (l_Loaded || l_TotalDelay + l_Delay >= 25000)
                {
                    break;
                }
                System.Threading.Thread.Sleep(l_Delay);
                l_TotalDelay += l_Delay;
            }

            // The loop ends unloaded only after a caught exception, so l_LastException is set
            // whenever this branch runs.
            if (!l_Loaded)
            {
                Tracer.Error("Cannot read " + FileName + " file after " + l_TotalDelay + "ms.  Giving up. ");
                if (l_LastException != null)
                {
                    Tracer.Error("Exception while reading file: ", l_LastException);
                    throw l_LastException;
                }
            }
        }

        /// <summary>
        /// Reads the file into a temporary instance and copies its values into the singleton, even
        /// when called on a different instance. Returning without an exception counts as success in
        /// the retry loop.
        /// </summary>
        void LoadFromXml()
        {
            try
            {
                lock (m_AccessLock)
                {
                    // A missing file is not an error. The current values stay as they are and the
                    // retry loop stops.
                    if (!File.Exists(FileFullName))
                    {
                        return;
                    }
                    using (FileStream fs = File.OpenRead(FileFullName))
                    {
                        Tracer.Trace("ServerConfig::LoadFromXml - file lock entered");
                        XmlSerializer l_XmlSerializer = new XmlSerializer(GetType());
                        // The temporary is disposed once its values are copied, releasing the
                        // watcher its constructor created.
                        using (var l_Temp = (ServerConfig)l_XmlSerializer.Deserialize(fs))
                        {
                            m_CoreServerConfig.CopyFrom(l_Temp);
                        }
                        Tracer.Trace("ServerConfig::LoadFromXml - file lock exited");
                    }
                }
                Tracer.Trace("Done loading server config file");
            }
            catch (Exception l_SE) when (l_SE is System.Runtime.Serialization.SerializationException || l_SE is InvalidOperationException)
            {
                // XmlSerializer reports an unreadable file as InvalidOperationException. The file is
                // deleted and the method returns normally, so the retry loop counts the load as done
                // and the in-memory values remain. The next Save recreates the file.
                Tracer.Error("Serialization exception loading server config xml. Deleting file.", l_SE);
                File.Delete(FileFullName);
            }
            catch (IOException io)
            {
                // IO errors, such as the file being held open by another writer, are rethrown so
                // LoadFromXmlWithRetry waits and tries again.
                Tracer.Trace("IO exception loading server config xml.  Re-throwing.", io);
                throw;
            }
            catch (Exception e)
            {
                Tracer.Trace("Exception loading server config xml.  Re-throwing.", e);
                throw;
            }
        }
    }
}
