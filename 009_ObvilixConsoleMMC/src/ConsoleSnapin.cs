using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.ManagementConsole;
using Microsoft.Win32;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// The Obvilix console snap-in. At initialisation it starts the console's load-ins, fills the
    /// small image list (the console's images, then the load-ins' icons) and creates the root
    /// node with its children; when that fails the root node shows why. It shows the console's
    /// message boxes and dialogs, keeps the load-ins' console settings and closes the root node
    /// when the console shuts down.
    /// </summary>
    public class ConsoleSnapin : SnapIn
    {
        #region SmallIcon

        /// <summary>The images of the task status lists.</summary>
        public enum SmallIcon
        {
            blank = ConsoleImage.blank,
            groups = ConsoleImage.groups,
            clock = ConsoleImage.clock,
            task = ConsoleImage.task,
            alert = ConsoleImage.taskStatus_Failed_Red,
            yellowAlert = ConsoleImage.alertSeverityMedium,
            taskStatusAll = ConsoleImage.taskStatus_All,
            taskStatusPending = ConsoleImage.taskStatus_Pending,
            taskStatusActive = ConsoleImage.taskStatus_Active,
            taskStatusSuccess = ConsoleImage.taskStatus_Success,
            taskStatusFailed = ConsoleImage.taskStatus_Failed
        }

        #endregion

        #region Fields

        private readonly Tracing m_tracer = new Tracing("CoreConsole", "ConsoleSnapin");
        private readonly Dictionary<string, int> m_loadinImageIndices = new Dictionary<string, int>();
        private readonly LockManager<ProductId> m_configurationLocks = new LockManager<ProductId>();
        private DialogDisplayer m_dialogDisplayer;
        private LoadinManager m_loadinManager;
        private IReportManager m_reportManager;
        private IEmailManager m_emailManager;
        private ConsoleRootNode m_rootNode;
        private RefreshableHtmlView m_scopeNodeHtmlView;
        private int m_smallImageCount;

        #endregion

        #region Events

        /// <summary>Raised with the node the console's views are to show.</summary>
        public event EventHandler SelectScopeNodeEvent;

        /// <summary>Raised when a load-in's console settings were saved.</summary>
        public event ConfigurationChangedHandler OnConfigurationChanged;

        #endregion

        #region Properties

        internal ConsoleRootNode ConsoleRootNode
        {
            get { return m_rootNode; }
        }

        public LoadinManager LoadinManager
        {
            get { return m_loadinManager; }
        }

        /// <summary>The console's load-ins; none when they could not be started.</summary>
        public List<Loadin> Loadins
        {
            get { return null == m_loadinManager ? new List<Loadin>() : m_loadinManager.Loadins; }
        }

        public IReportManager ReportManager
        {
            get { return m_reportManager; }
        }

        public IEmailManager EmailManager
        {
            get { return m_emailManager; }
        }

        #endregion

        #region SnapIn

        protected override void OnInitialize()
        {
            string failureReason = String.Empty;
            try
            {
                SetThreadCulture();
                Directory.CreateDirectory(ConsoleConfig.ConsoleDataDir);
                m_dialogDisplayer = new DialogDisplayer(Console);
                foreach (FieldInfo field in typeof(ConsoleImage).GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    IconResourceNameAttribute icon = (IconResourceNameAttribute)Attribute.GetCustomAttribute(field, typeof(IconResourceNameAttribute));
                    if (null != icon)
                    {
                        SmallImages.Add(icon.Icon);
                        m_smallImageCount++;
                    }
                }
                m_loadinManager = new LoadinManager();
                SetupSmallIconsForLoadins(m_loadinManager.Loadins);
                m_reportManager = new ReportManager();
                m_emailManager = new EmailManager();
            }
            catch (Exception e)
            {
                m_tracer.Error("The console cannot start.", e);
                failureReason = e.Message;
            }

            if (String.IsNullOrEmpty(failureReason))
            {
                try
                {
                    m_rootNode = new ConsoleRootNode();
                }
                catch (Exception e)
                {
                    m_tracer.Error("The console's root node cannot start.", e);
                    failureReason = e.Message;
                }
            }
            if (!String.IsNullOrEmpty(failureReason))
            {
                m_rootNode = new ConsoleRootNode(failureReason);
            }
            RootNode = m_rootNode;

            if (String.IsNullOrEmpty(failureReason))
            {
                m_rootNode.AddRootNodeChildren();
            }
        }

        protected override void OnShutdown(AsyncStatus status)
        {
            if (null != m_rootNode)
            {
                m_rootNode.Shutdown();
            }
        }

        #endregion

        #region Dialogs

        public DialogResult ShowMessageBox(string message, string title, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return ShowMessageBox(message, title, buttons, icon, MessageBoxDefaultButton.Button1);
        }

        /// <summary>Shows the message box on the console's thread, whichever thread asks.</summary>
        public DialogResult ShowMessageBox(string message, string title, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            if (InvokeRequired)
            {
                return (DialogResult)Invoke(new Func<string, string, MessageBoxButtons, MessageBoxIcon, MessageBoxDefaultButton, DialogResult>(ShowMessageBox), message, title, buttons, icon, defaultButton);
            }
            return m_dialogDisplayer.ShowMessageBox(message, title, buttons, icon, defaultButton);
        }

        /// <summary>Shows the dialog on the console's thread, whichever thread asks.</summary>
        public DialogResult ShowDialog(Form form)
        {
            if (InvokeRequired)
            {
                return (DialogResult)Invoke(new Func<Form, DialogResult>(ShowDialog), form);
            }
            return m_dialogDisplayer.ShowDialog(form);
        }

        public DialogResult ShowCommonDialog(CommonDialog commonDialog)
        {
            return m_dialogDisplayer.ShowDialog(commonDialog);
        }

        /// <summary>
        /// Opens a help topic (a help file, or a file and a topic in it) with the system's viewer:
        /// Windows' help, elsewhere xdg-open. A viewer that does not open it is logged.
        /// </summary>
        public void ShowHelp(string helpTopic)
        {
            if (String.IsNullOrEmpty(helpTopic))
            {
                return;
            }
            try
            {
                if (PlatformID.Unix != Environment.OSVersion.Platform)
                {
                    Help.ShowHelp(null, helpTopic);
                    return;
                }
                Process viewer = Process.Start(new ProcessStartInfo("xdg-open", "\"" + helpTopic + "\"") { UseShellExecute = false });
                viewer.EnableRaisingEvents = true;
                viewer.Exited += (sender, e) =>
                {
                    if (0 != viewer.ExitCode)
                    {
                        m_tracer.Error("No viewer opened the help topic " + helpTopic + ": xdg-open ended with " + viewer.ExitCode);
                    }
                };
            }
            catch (Exception e)
            {
                m_tracer.Error("Cannot show the help topic " + helpTopic, e);
            }
        }

        #endregion

        #region Scope nodes and views

        /// <summary>Has the console's views show the node.</summary>
        public void SelectScopeNode(ScopeNode node)
        {
            EventHandler select = SelectScopeNodeEvent;
            if (null != select)
            {
                select(node, EventArgs.Empty);
            }
            else if (null != m_scopeNodeHtmlView)
            {
                m_scopeNodeHtmlView.SelectScopeNode(node);
            }
        }

        /// <summary>
        /// Keeps the home page's view, which selects a node when no other view can.
        /// </summary>
        internal void RegisterScopeNodeHtmlView(RefreshableHtmlView view)
        {
            m_scopeNodeHtmlView = view;
        }

        #endregion

        #region Load-ins

        /// <summary>
        /// Runs the calling thread in the console's culture, so that what it shows is in the
        /// console's language.
        /// </summary>
        public void SetThreadCulture()
        {
            Thread.CurrentThread.CurrentUICulture = ConsoleResourceMgr.CurrCulture;
            Thread.CurrentThread.CurrentCulture = ConsoleResourceMgr.CurrCulture;
        }

        /// <summary>
        /// Adds the load-ins' product icons ("&lt;product&gt;:&lt;size&gt;ProductIcon") and action
        /// icons ("&lt;product&gt;:&lt;tag&gt;") to the small images.
        /// </summary>
        public void SetupSmallIconsForLoadins(IList<Loadin> loadins)
        {
            lock (m_loadinImageIndices)
            {
                foreach (Loadin loadin in loadins)
                {
                    string product = loadin.ProductInfo.ProductId + ":";
                    foreach (IconInfo icon in loadin.ProductIcons)
                    {
                        AddLoadinImage(product + icon.tag + "ProductIcon", icon);
                    }
                    foreach (IconInfo icon in loadin.ActionIcons)
                    {
                        AddLoadinImage(product + icon.tag, icon);
                    }
                }
            }
        }

        /// <summary>
        /// The image of a load-in's icon by its normalized tag; the blank image for an icon that
        /// no load-in gave.
        /// </summary>
        public int GetLoadinImageIndex(string normalizedTag)
        {
            lock (m_loadinImageIndices)
            {
                int index;
                return m_loadinImageIndices.TryGetValue(normalizedTag, out index) ? index : (int)ConsoleImage.blank;
            }
        }

        public int GetLoadinImageIndex(ProductId productId, string tag)
        {
            return GetLoadinImageIndex(productId + ":" + tag);
        }

        /// <summary>
        /// Notes in the user's registry where the help of each load-in of a server is, under
        /// Software\Obvilix\Console\Loadins\&lt;product&gt;.
        /// </summary>
        public void SetupMmcSnapinPathsInRegistry(LoadinManager loadins)
        {
            try
            {
                foreach (Loadin loadin in loadins.Loadins)
                {
                    using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Obvilix\Console\Loadins\" + loadin.ProductInfo.ProductId))
                    {
                        key.SetValue("Path", ConsoleConstants.SnapinDllExecutionDir());
                        key.SetValue("HelpFile", loadin.HelpFilepath);
                    }
                }
            }
            catch (Exception e)
            {
                m_tracer.Error("Cannot note the load-ins in the registry.", e);
            }
        }

        /// <summary>Makes a task's workstations of the workstations of an earlier task.</summary>
        public TaskWorkstations GetWorkstationList(WorkstationTaskStatus[] workstations)
        {
            return new TaskWorkstations(workstations.Select(w => new WorkstationInfo(w.WorkstationId, w.WorkstationDisplayName)));
        }

        private void AddLoadinImage(string normalizedTag, IconInfo icon)
        {
            if (!m_loadinImageIndices.ContainsKey(normalizedTag) && null != icon.icon)
            {
                m_loadinImageIndices[normalizedTag] = m_smallImageCount;
                SmallImages.Add(icon.icon);
                m_smallImageCount++;
            }
        }

        #endregion

        #region Console settings of the load-ins

        public ConsoleLoadinConfiguration GetConsoleLoadinConfiguration(ProductId product)
        {
            return m_loadinManager.FindLoadin(product).ConsoleConfiguration;
        }

        /// <summary>Locks a load-in's console settings for a change.</summary>
        /// <exception cref="InvalidOperationException">Another change holds them.</exception>
        public LockId Lock(ConsoleLoadinConfiguration configuration)
        {
            lock (m_configurationLocks)
            {
                if (m_configurationLocks.IsAnyPartLocked(configuration.Product))
                {
                    throw new InvalidOperationException("The console settings of " + configuration.Product + " are being changed.");
                }
                LockId key = new LockId();
                m_configurationLocks.Lock(key, configuration.Product);
                return key;
            }
        }

        public void Unlock(LockId key, ConsoleLoadinConfiguration configuration)
        {
            m_configurationLocks.Unlock(key);
        }

        /// <summary>
        /// Gives the load-in its new console settings and tells the console's nodes.
        /// </summary>
        /// <exception cref="InvalidOperationException">The key does not lock the settings.</exception>
        public void SaveConfiguration(LockId key, LoadinConfiguration configuration)
        {
            if (!m_configurationLocks.IsEveryPartLocked(key, configuration.Product))
            {
                throw new InvalidOperationException("The console settings of " + configuration.Product + " are not locked for this change.");
            }
            m_loadinManager.FindLoadin(configuration.Product).ConsoleConfiguration = (ConsoleLoadinConfiguration)configuration;
            ConfigurationChangedHandler changed = OnConfigurationChanged;
            if (null != changed)
            {
                changed(this, new ConfigurationChangedEventArgs(configuration.Product));
            }
        }

        #endregion
    }
}
