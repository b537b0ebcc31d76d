/*
 * Scope node for one report, driving its lifecycle in the console. DisplayGeneratingReportMessage
 * shows a message view and a progress bar. UpdateReportStatus moves the percentage shown in the
 * node title. DisplayHtmlReport completes the progress, switches to an HTML view of the report
 * file and fires RefreshView so the open view reloads. Delete, print and rename each start on a
 * new thread. Deletion asks first, signals ReportCancelled if generation is running, removes the
 * manager entry and temp directory, then detaches the node. m_bGenerationIsInProgress and
 * m_percentComplete decide the title, the delete prompt and when actions are rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Web;

using Microsoft.ManagementConsole;

using System.Windows.Forms;

using Obvilix.Console.Common;
using System.Security.Permissions;
using Microsoft.Win32;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
    // Node that represents reports
    // Leaf node; holds no children
    // Contains a reportID to uniquely identify a report
    // Has some functionality to aid Report Generation
    // The report is not stored in memory, but in temp files saved to disk.
    //
    // The fundamental attribute of a report is the temp working dir to which it extracts stuff.
    internal class ReportNode : ConsoleScopeNodeBase, IImplementsRefreshView
    {
        /// <summary>
        /// Handlers are kept in m_refreshEvent; the refreshable views subscribe here in
        /// OnInitialize, and DisplayHtmlReport fires it.
        /// </summary>
        public event EventHandler RefreshView
        {
            add
            {
                m_refreshEvent.Handlers += value;
            }

            remove
            {
                m_refreshEvent.Handlers -= value;
            }
        }

        #region Private Data

        /// <summary>
        /// Null after the parameterless constructor. ReportId, ReportName, RefreshDisplayName and
        /// RefreshNodeActions all dereference it, so the ReportInfo setter must run before they are
        /// used.
        /// </summary>
        private ReportInfo m_reportInfo;

        private const string c_displayNamePrefix = "HtmlView ";

        private List<ActionsPaneItem> m_ActionToRestore = new List<ActionsPaneItem>();

        //
        // Tracks the fact whether generation is in progress or done.
        // Updated by UpdateReportStatus
        //
        private bool m_bGenerationIsInProgress;
        private EventManager m_refreshEvent = new EventManager();

        //
        // Tracks the percentage of the report completeness.
        // Updated by UpdateReportStatus
        //
        private int m_percentComplete;

        //
        // Tracks any UI progress we have going.
        //
        private CustomStatus m_statusProgressBar;

        #endregion

        #region Public and Private Properties

        //
        // The event handler for the Report cancel event
        //
        public event ReportCancelledHandler ReportCancelled
        {
            add
            {
                m_ReportCancelled += value;
            }
            remove
            {
                m_ReportCancelled -= value;
            }
        }
        /// <summary>
        /// Raised only by DeleteReportExecute, and only while generation is in progress.
        /// </summary>
        private event ReportCancelledHandler m_ReportCancelled;

        //
        // ReportId
        //
        public ReportId ReportId
        {
            get
            {
                return m_reportInfo.ReportId;
            }
        }

        //
        // ReportName
        //
        public string ReportName
        {
            get
            {
                return m_reportInfo.DisplayName;
            }
            // Changes only the stored name. The node title keeps its old text until
            // RefreshDisplayName or a rename sets DisplayName.
            set
            {
                m_reportInfo.DisplayName = value;
            }
        }

        //
        // ReportInfo
        //
        public ReportInfo ReportInfo
        {
            get
            {
                return m_reportInfo;
            }
            set
            {
                m_reportInfo = value;
            }
        }

        #endregion Public and Private Properties

        #region Constructors
        //
        // Constructor that takes the details required to make the node visually distinguishable
        //
        public ReportNode()
            : base(ConsoleNode.ConsoleReportNode, "reportnode", true)
        {
            SetupReportNode(null);
        }

        //
        // Constructor that accepts a ReportInfo.
        //
        public ReportNode(ReportInfo reportInfo)
            : base(ConsoleNode.ConsoleReportNode, "reportnode", true)
        {
            SetupReportNode(reportInfo);
        }

        //
        // This private method initializes the Report node.
        //
        void SetupReportNode(ReportInfo reportInfo)
        {
            // Node title, tag and verbs are set only when a ReportInfo is supplied. With null, the
            // node keeps base defaults, and Print and Rename stay off.
            m_reportInfo = reportInfo;

            // Initialise node appearance properties
            ImageIndex = (int)ObvilixCoreIconIndices.HTMLReport;
            SelectedImageIndex = (int)ObvilixCoreIconIndices.HTMLReport;

            m_bGenerationIsInProgress = false;
            m_percentComplete = 0;

            if (reportInfo != null)
            {
                // assign the display name for the node.
                DisplayName = reportInfo.DisplayName;

                // assign the guid (ReportId) for the node
                Tag = reportInfo.ReportId;

                // based on the specified action, enable print report button
                if (reportInfo.Actions != null
                    && reportInfo.Actions.Contains(ObvilixCoreConstants.printReportActionId)) // from loadin detemines the actions
                {
                    // Print is enabled only when the loadin listed the print action id in the
                    // report's actions. Rename is enabled for every report with info.
                    this.EnabledStandardVerbs |= StandardVerbs.Print;
                }
 
                EnabledStandardVerbs |= StandardVerbs.Rename;
            }
        }

        #endregion // Constructors

        #region Public Methods

        //
        // Calls other routines to display the Report as it is being generated
        //
        public void DisplayGeneratingReportMessage(String initialViewTitle, String initialViewMessage)
        {
            // The flag is set first so RefreshDisplayName adds the generating suffix and a delete
            // asks to cancel rather than delete.
            m_bGenerationIsInProgress = true;

            MessageViewIcon icon = MessageViewIcon.Information;
            // Replaces any current view with a message view of the given title and text. Delete is
            // enabled here so a running generation can be cancelled through the delete verb.
            RefreshableMessageView.SetAsView(initialViewTitle, initialViewMessage, icon, this);
            StartProgressBar();
            SetDeleteVerbEnabled(true);

            RefreshNodeActions();
            RefreshDisplayName();
        }

        //
        // Updates Report status info in the UI
        //
        public void UpdateReportStatus(int percentDone)
        {
            // No clamping or range check. For example, 40 on a report named Sales gives "Sales -
            // <generating suffix> (40%)" and moves the progress bar to 40 of 100. After generation
            // ends, only the plain name shows.
            m_percentComplete = percentDone;

            RefreshDisplayName();
        }

        //
        // Displays HtmlReport
        //
        // THIS FUNCTION IS NOT THREAD SAFE
        //
        public void DisplayHtmlReport()
        {
            // Update status
            m_percentComplete = 100;
            // The bar exists only if StartProgressBar ran, for example through
            // DisplayGeneratingReportMessage.
            if (m_statusProgressBar != null)
            {
                m_statusProgressBar.Complete(ConsoleResourceMgr.GetString("tag_rn_ReportComplete"), true);
            }

            // Cleared before RefreshDisplayName, so the title becomes the plain name and node
            // actions are rebuilt for the finished report.
            m_bGenerationIsInProgress = false;

            // Update Ui
            RefreshDisplayName();
            // The report's HTML file becomes the node's only view description, replacing the
            // message view.
            SetHtmlView(this.m_reportInfo.BaseHtmlFilepath);

            // Fired after the view description changes, so a subscribed view reselects the node
            // and the console shows the new HTML view.
            m_refreshEvent.FireEvent(this);
        }

        #endregion Public Methods

        #region Overrides

        protected override void OnDelete(SyncStatus status)
        {
            // We just call ReportNode.DeleteReport and do nothing
            Thread t;
            // OnDelete returns at once. Confirmation and deletion happen on this thread, so the
            // node may still be present right after the verb.
            t = new Thread(new ThreadStart(this.DeleteReport));
            t.Start();
        }

        protected override void OnPrint(SyncStatus status)
        {
            try
            {
                Thread t = new Thread(new ThreadStart(this.PrintCurrentReportImpl));
                // The worker gets the caller's CurrentCulture (not CurrentUICulture) as its UI
                // culture, which affects culture-sensitive formatting on that thread.
                t.CurrentUICulture = CultureInfo.CurrentCulture;
                t.Start();
            }
            catch (Exception e)
            {
                // This only catches failures creating or starting the thread.
                // PrintCurrentReportImpl catches its own errors.
                m_tracer.Error("ReportNode::OnPrint - Got exception in OnPrint().", e);
            }
        }

        protected override void OnRename(String newText, SyncStatus status)
        {
            // Rename runs on a new thread, so validation messages and the new node title appear
            // after OnRename has returned.
            new Thread(() =>
            {
                RenameReport(newText);
            }).Start();
        }

        // Thread Proc that prints the report.
        private delegate void PrintCurrentReport();
        private void PrintCurrentReportImpl()
        {
            try
            {
                // WebBrowser needs a single-threaded apartment thread, so a call from the worker
                // re-enters through SnapIn.Invoke. That second call sees InvokeRequired false and
                // does the work.
                if (SnapIn.InvokeRequired == true)
                {
                    SnapIn.Invoke(new PrintCurrentReport(PrintCurrentReportImpl));
                    return;
                }
                // If the key is missing, GetValue on null throws. The catch below logs it and
                // nothing is printed, even when the nag dialog is off.
                RegistryKey ieKey = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Internet Explorer");
                string strIEVersion = (string)ieKey.GetValue("Version", null);

                if (ConsoleConfig.ShowIE6VersionNagDlg)
                {
                    // A version such as "6.0.2900" or "5.5" shows the nag dialog. Printing
                    // continues after it closes.
                    if (strIEVersion.StartsWith("6") || strIEVersion.StartsWith("5"))
                    {
                        //popup a dialog box
                        IEVersionNagDlg nagDlg = new IEVersionNagDlg();
                        SnapIn.ShowDialog(nagDlg);
                    }
                }

                // Printing waits for DocumentCompleted. Navigation only starts loading the file,
                // and the print dialog needs the loaded document.
                System.Windows.Forms.WebBrowser webBrowser = new System.Windows.Forms.WebBrowser();
                webBrowser.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(PrintHtmlDocument);
                webBrowser.Navigate(this.m_reportInfo.BaseHtmlFilepath);
            }
            catch (Exception e)
            {
                m_tracer.Error("ReportNode::PrintCurrentReportImpl - Got exception in PrintCurrentReportImpl().", e);
            }
        }

        private void PrintHtmlDocument(object sender,
            System.Windows.Forms.WebBrowserDocumentCompletedEventArgs e)
        {
            try
            {
                System.Windows.Forms.WebBrowser webBrowser = (System.Windows.Forms.WebBrowser)sender;
                // Dispose follows the print dialog, so each print creates and frees its own
                // browser.
                webBrowser.ShowPrintDialog();
                webBrowser.Dispose();
            }
            catch (Exception ex)
            {
                m_tracer.Error("ReportNode::PrintHtmlDocument - Got exception in PrintHtmlDocument()", ex);
            }
        }


        protected override void OnAction(Microsoft.ManagementConsole.Action action, AsyncStatus status)
        {
            // Only an "emailReport" string tag or a loadin scope-node action is handled here.
            // Every other action, or one whose tag fails both tests, goes to the base class.
            bool bActionHandled = false;
            CoreConsoleActionTag tag = (CoreConsoleActionTag)action.Tag;

            if ((tag.IsString) && (tag.String == "emailReport"))
            {
                bActionHandled = true;
                EmailReport();
            }
            else if ((tag.IsLoadinAction) && (tag.IsLoadinScopeNodeAction))
            {
                ActionInfo action2Call = tag.ActionInfo;

                bActionHandled = true;
                // The loadin owning the action's product id gets the action id and this report's
                // info. The console does no more than route the call.
                SnapIn.LoadinManager.FindLoadin(action2Call.ProductId).HandleReportAction(action2Call.ActionId, m_reportInfo);
            }

            if (!bActionHandled)
            {
                base.OnAction(action, status);
            }
        }

        #endregion // Overrides

        #region Private Methods

        //
        // Calls the actual deletion.
        // 
        private void DeleteReport()
        {
            // A running report asks to cancel rather than delete. Either way, a Yes runs the same
            // DeleteReportExecute.
            String displayMsg = null;
            if (m_bGenerationIsInProgress)
                displayMsg = ConsoleResourceMgr.GetString("tag_rn_AskUserCancelSelectedReport");
            else
                displayMsg = ConsoleResourceMgr.GetString("tag_rn_AskUserDeleteSelectedRept");

            // Button2 (No) is the default, so pressing Enter keeps the report.
            DialogResult result = SnapIn.ShowMessageBox(displayMsg,
                ConsoleResourceMgr.GetString("tag_rn_AskUserDeleteSelectedReptTitle"), MessageBoxButtons.YesNo,
                MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);

            if (result == DialogResult.Yes)
            {
                DeleteReportExecute();
            }
        }

        /// <summary>
        /// Null or empty names are rejected. Otherwise every other report's name is compared using
        /// current-culture, case-insensitive rules. For example, renaming to "weekly" fails when
        /// another report is "Weekly", while changing only the case of this report's own name
        /// succeeds because its own id is skipped.
        /// </summary>
        private void RenameReport(string newReportName)
        {
            if (string.IsNullOrEmpty(newReportName))
            {
                SnapIn.ShowMessageBox(ConsoleResourceMgr.GetString("tag_rn_ReportNameIsInvalid"), ConsoleResourceMgr.GetString("tag_pp_TitleErrorMsg"),
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            IReportManager reportManager = SnapIn.ReportManager;
            bool change = true;
            foreach (var report in reportManager.Reports)
            {
                if (!report.Key.Equals(this.ReportId))
                {
                    if (report.Value.DisplayName.Equals(newReportName, StringComparison.CurrentCultureIgnoreCase))
                    {
                        change = false;
                        var str = string.Format(ConsoleResourceMgr.GetString("tag_rn_ReportNameAlreadyExists"), newReportName);
                        SnapIn.ShowMessageBox(str, ConsoleResourceMgr.GetString("tag_pp_TitleErrorMsg"),
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        break;
                    }
                }
            }
            if (change)
            {
                // The stored info and node title change together, and then the manager persists
                // them. While generating, the title loses its progress suffix until the next
                // RefreshDisplayName.
                ReportInfo.DisplayName = newReportName;
                DisplayName = newReportName;
                reportManager.UpdateReportInfo(this.ReportInfo);
            }
        }

        //
        // This routine actually deletes the report as "Yes" has been selected by the user!
        //
        internal void DeleteReportExecute()
        {
            // Cancellation is signalled only if generation is running and someone subscribed. The
            // event args carry a new ReportId built from this report's id.
            if ((m_bGenerationIsInProgress) && (m_ReportCancelled != null))
            {
                // Signal cancellation to stop generation.
                ReportCancelledEventArgs rce = new ReportCancelledEventArgs();
                rce.m_ReportId = new ReportId(this.m_reportInfo.ReportId);

                m_ReportCancelled(this, rce);
            }

            // remove report entry in valuefile
            SnapIn.ReportManager.DeleteReport(this.m_reportInfo.ReportId);

            // Remove it from the extracted report directory...
            bool bDeletedDirectory = false;

            // At most 5 attempts, with a 500 ms sleep after each failure (about 2.5 s of waiting
            // at worst). A null, empty or missing TempDir counts as success at once. After the
            // last failure the node is still removed.
            int iAttemptDeleteReport = 0;
            while ((!bDeletedDirectory) && (iAttemptDeleteReport < 5))
            {
                try
                {
                    if ((!string.IsNullOrEmpty(m_reportInfo.TempDir)) && (Directory.Exists(m_reportInfo.TempDir)))
                    {
                        Directory.Delete(m_reportInfo.TempDir, true);
                    }
                    bDeletedDirectory = true;
                }
                catch (Exception deleteDirectory)
                {
                    m_tracer.Trace("\r\n#####******Error deleting extracted report directory.#####******", deleteDirectory);
                    Thread.Sleep(500);
                }

                ++iAttemptDeleteReport;
            }

            //
            // Now remove its entry from the console...
            //
            if (Parent.Children.Contains(this))
            {
                Parent.Children.Remove(this);
            }
        }

        //
        // Updates the Report Display Name to reflect the status of the report, if being generated
        //
        public void RefreshDisplayName()
        {
            // Example for a report named Sales while generating: at 0% the title is "Sales -
            // <ellipsis suffix>"; at 35% it is "Sales - <suffix> (35%)", and the bar shows 35 of
            // 100. When not generating, the title is the plain name and actions are rebuilt.
            string strTitle = "";

            if (m_bGenerationIsInProgress)
            {
                if (m_percentComplete == 0)
                {
                    strTitle = String.Format("{0} - {1}", m_reportInfo.DisplayName,
                                ConsoleResourceMgr.GetString("tag_rn_GeneratingReport_NodeSuffixEllipsis"));
                }
                else
                {
                    strTitle = String.Format("{0} - {1} ({2}%)", m_reportInfo.DisplayName,
                                ConsoleResourceMgr.GetString("tag_rn_GeneratingReport_NodeSuffix"), m_percentComplete);
                }

                if (m_statusProgressBar != null)
                {
                    m_statusProgressBar.ReportProgress(m_percentComplete, 100, ConsoleResourceMgr.GetString("tag_rn_GeneratingReport_NodeSuffixEllipsis"));
                }
            }
            else
            {
                strTitle = m_reportInfo.DisplayName;
                RefreshNodeActions();
            }

            DisplayName = strTitle;
        }

        //
        // Enables or disables delete button
        //
        private void SetDeleteVerbEnabled(bool enableDelete)
        {
            // Setting or clearing only the Delete bit leaves the other enabled verbs as they are.
            if (enableDelete)
            {
                EnabledStandardVerbs |= StandardVerbs.Delete;
            }
            else
            {
                EnabledStandardVerbs &= (~StandardVerbs.Delete);
            }
        }

        //
        // Update the action in the action pane
        //
        protected override void RefreshNodeActions()
        {
            // Actions are cleared and rebuilt, not merged. Email appears only if the loadin
            // allowed it. Loadin actions are added only once ReportState is complete. Subscription
            // runs last so it covers every item added above.
            ClearNodeActions();

            // Add email report action
            if (m_reportInfo.Actions != null
                && m_reportInfo.Actions.Contains(ObvilixCoreConstants.emailReportActionId))
            {
                ActionsPaneItems.Add(new Microsoft.ManagementConsole.Action(
                                        ConsoleResourceMgr.GetString("tag_rn_EmailReport"),
                                        ConsoleResourceMgr.GetString("tag_rn_EmailReportDescr"),
                                        (int)ObvilixCoreIconIndices.mail,
                                        new CoreConsoleActionTag("emailReport")));
            }

            // Get actions from all Loadins
            if (m_reportInfo.ReportState == EReportState.EReportComplete)
            {
                ActionsManager.PopulateScopeNodeActionCollection(ActionsPaneItems, ConsoleNode.ConsoleReportNode, m_reportInfo.Actions);
            }

            // Subscribe to all action events
            ActionsManager.SubscribeActionInfoEvents(ActionsPaneItems);
        }

        //
        // Designed to start the Progress Bar In the UI, also changes the title fields
        //
        private void StartProgressBar()
        {
            // An existing bar is reused. Each call sets a title with the report name and restarts
            // it on this node.
            if (null == m_statusProgressBar)
            {
                m_statusProgressBar = new CustomStatus();
            }

            string statusBarTitle = string.Format(ConsoleResourceMgr.GetString("tag_rn_GeneratingReport_Status_Title"), m_reportInfo.DisplayName);
            m_statusProgressBar.Title = statusBarTitle;
            m_statusProgressBar.Start(this);
        }

        //
        // Shows the report's html file in the node's view
        //
        private void SetHtmlView(String fullHtmlFilePath)
        {
            SetDeleteVerbEnabled(true);
            // The view's display name is the prefix plus the report name, such as "HtmlView
            // Sales"; the file path goes only into the view's Url.
            RefreshableHtmlView.SetAsView(GetHtmlViewDisplayNameFromHtmlFilePath(this.ReportName), fullHtmlFilePath, this);
        }

        private string GetHtmlViewDisplayNameFromHtmlFilePath(string htmlFilePath)
        {
            return c_displayNamePrefix + htmlFilePath;
        }

        //
        // Finds the loadin that owns the given product
        //
        private Loadin GetOwnerLoadinForReportType(ProductId productId, ActionId actionId)
        {
            // Returns the first loadin whose product id matches, or null when none matches.
            Loadin ownerLoadin = null;

            foreach (Loadin loadin in SnapIn.Loadins)
            {
                if (loadin.ProductInfo.ProductId.Equals(productId))
                {
                    ownerLoadin = loadin;
                    break;
                }
            }

            return ownerLoadin;
        }

        private void EmailReport()
        {
            // Get report path
            string reportPath = SnapIn.ReportManager.GetReportPathForAttachment(ReportId);
            // A null or empty attachment path shows an error with the report name and id, writes a
            // trace entry and sends nothing.
            if (string.IsNullOrEmpty(reportPath))
            {
                String errorMsg = String.Format(ConsoleResourceMgr.GetString("tag_rn_CannotFindReportMessage"), this.ReportName, this.ReportId);
                SnapIn.ShowMessageBox(errorMsg, ConsoleResourceMgr.GetString("tag_rn_CannotFindReportTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                m_tracer.Error("ReportNode::EmailReport - Unable to find report for attachment. ReportId:" + this.ReportId);
                return;
            }

            // create an email object that will be sent, along with the attachment
            IEmailManager emailManager = SnapIn.EmailManager;
            EmailMessage emailObj = emailManager.CreateEmailMessage();

            // Exactly one attachment: the report file from the report manager.
            emailObj.Attachments = new EmailAttachment[1];

            // create an attachment... in this case, the Report
            EmailAttachment attachment = emailManager.CreateEmailAttachment();
            attachment.FilePath = reportPath;
            // PromptUser hands the message to the email manager to be shown to the user rather
            // than sent silently.
            emailObj.Attachments[0] = attachment;

            // OK, let the loadin send the email for the report
            emailManager.SendEmailMessage(emailObj, SendMethod.PromptUser);
        }

        #endregion // Private Methods
    }
}
