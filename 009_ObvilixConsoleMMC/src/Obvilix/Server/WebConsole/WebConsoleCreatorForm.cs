/*
 * Modal dialog that installs the IIS components the web console needs and reports progress. On
 * load it lists the required packages. Install subscribes UpdateUI to the configuration service's
 * result event and starts ConfigureIIS. UpdateUI moves itself onto the UI thread, records which
 * managers succeeded, and once the IIS manager succeeds starts either the web console or the
 * wakeup service set-up. Package manager failures, IIS or web failures, and full success each
 * unsubscribe UpdateUI; failures re-enable Cancel, and success swaps Cancel for OK.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using BN = Obvilix.Console.Common.ConsoleResourceMgr;
using Obvilix.Common.Services;
using Obvilix.Console.MMC;

namespace Obvilix.Server.WebConsole
{
    public class WebConsoleCreatorForm : Console.SDK.CoreForm
    {
        private CoreServiceClient CoreClient { get; set; }

        private WebConsoleConfiguration Configuration { get; set; }
        private int PortNumber { get { return Configuration.PortNumber; } }

        private readonly object formLock = new object();

        /// <summary>
        /// Set by UpdateUI from IIS manager and web manager results. Success is shown only once
        /// both are true, whatever order the results arrive in.
        /// </summary>
        private bool IISManagerInstalled;
        private bool WebSiteManagerInstalled;
        /// <summary>
        /// Chooses the set-up that runs after IIS succeeds: the wakeup service when true, the web
        /// console otherwise.
        /// </summary>
        private bool IsWakeupServiceEnabled;

        /// <summary>
        /// Status strings are loaded once when the form is created. installationFailed is passed to
        /// string.Format with the log folder path.
        /// </summary>
        private string startMsg = BN.GetString("tag_lhpp_WOL_Web_Service_StartMsg");
        private string progressMsg = BN.GetString("tag_lhpp_WOL_Web_Service_ProgressMsg");
        private string finishedOKMsg = BN.GetString("tag_lhpp_WOL_Web_Service_FinishedOKMsg");
        private string installationFailed = BN.GetString("tag_lhpp_WOL_Web_Service_InstallationFailed");
        private string installationFailed2 = BN.GetString("tag_lhpp_WOL_Web_Service_InstallationFailed2");
        private string cancelledMsg = BN.GetString("tag_lhpp_WOL_Web_Service_CancelledMsg");
        private string cannotFindFile = BN.GetString("tag_lhpp_WOL_Web_Service_CannotFindPackMan");

        private Obvilix.Console.Common.Tracing m_tracer;

        public WebConsoleCreatorForm(CoreServiceClient coreClient, WebConsoleConfiguration configuration, bool isWakeupServiceEnabled)
        {
            m_tracer = new Obvilix.Console.Common.Tracing("ConsoleSnapin", "WebConsoleCreatorForm");
            InitializeComponent();

            Configuration = configuration;
            CoreClient = coreClient;
            IsWakeupServiceEnabled = isWakeupServiceEnabled;

            // Initial state: only the start message and the Install and Cancel buttons are
            // visible.
            this.progressBarCmdProcess.Visible = false;
            this.textBoxInstallInProgress.Text = startMsg;
            this.linkLabelLogFile.Visible = false;
            this.buttonOK.Visible = false;
            // The shield message only draws on a button with system flat style, so this must be
            // set first. Reading Handle also creates the button's window handle if it doesn't
            // exist yet.
            this.buttonInstall.FlatStyle = FlatStyle.System;
            // Show the UAC shield on the install button
            SendMessage(new HandleRef(this.buttonInstall, buttonInstall.Handle), 0x160C, new IntPtr(0x0), new IntPtr(1));
        }

        private void buttonInstall_Click(object sender, EventArgs e)
        {
            // Install is hidden and Cancel disabled, so while the set-up runs the dialog has no
            // button to close it or start it again.
            buttonInstall.Visible = false;
            buttonCancel.Enabled = false;
            textBoxInstallInProgress.Text = progressMsg;
            progressBarCmdProcess.Visible = true;
            // The handler is attached before ConfigureIIS is called, so no result is missed.
            CoreClient.Configuration.OnWebWolInitializationResult += UpdateUI;
            CoreClient.Configuration.ConfigureIIS();
        }

        protected string GetMissingFile()
        {
            // Returns the chosen path to PkgMgr.exe, or null when the dialog is dismissed.
            string missingFile = null;
            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.Title = "Find 'PkgMgr.exe'";
            fileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.System);
            fileDialog.Filter = "PkgMgr|PkgMgr.exe";
            if (fileDialog.ShowDialog() == DialogResult.OK)
            {
                missingFile = fileDialog.FileName;
            }
            return missingFile;
        }

        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The link text is the log folder that UpdateUI sets on failure, so Explorer opens
            // that folder.
            System.Diagnostics.Process.Start("explorer.exe", linkLabelLogFile.Text);
        }

        private void ShowWebCreatorIcon(PictureBox box, string iconName)
        {
            // When the icon isn't found, the picture box is left as it was.
            Icon icon = BN.GetIcon(iconName);
            if (icon != null)
            {
                box.Image = icon.ToBitmap();
                box.Visible = true;
            }
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            List<string> requiredPackages = CoreClient.Configuration.GetIISPackagesRequiredForWebConsole();

            // The box takes its items while it can select: Mono selects the first item of a new
            // data source, which a box that selects nothing refuses.
            this.listBoxPackages.DataSource = requiredPackages;
            this.listBoxPackages.SelectionMode = SelectionMode.None;

            // Finds the index of the longest package name, and ties keep the first because the
            // test is strict. For ["Web", "IIS-Mgmt", "Ftp-Svc1"], j ends at 1. The list must not
            // be empty, since Items[j] is read with j starting at 0.
            int j = 0;
            int max = 0;

            for (int i = 0; i < requiredPackages.Count; i++)
            {
                if (max < requiredPackages[i].Length)
                {
                    max = requiredPackages[i].Length;
                    j = i;
                }
            }

            // Every column in the multi-column list is made as wide as the longest name, measured
            // in the list's font.
            int cWidth = (int)(listBoxPackages.CreateGraphics().MeasureString(listBoxPackages.Items[j].ToString(), listBoxPackages.Font).Width);
            listBoxPackages.ColumnWidth = cWidth;
        }

        private void Form1_Shown(object sender, EventArgs e)
        {
            this.buttonInstall.Focus();
        }

        private void Form1_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyPreview is on, so the form sees Alt+F4 before its controls do and marks it
            // handled.
            if (e.Alt && e.KeyCode == Keys.F4)
                e.Handled = true;
        }

        /// <summary>
        /// After a failure Cancel is the only button that closes the dialog, since OK appears only
        /// on success.
        /// </summary>
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.Close();
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            DialogResult = System.Windows.Forms.DialogResult.OK;
            this.Close();
        }

        private void UpdateUI(WebConsoleInstallResult result)
        {
            // Results can be raised off the UI thread. The call re-posts itself with BeginInvoke
            // and returns, so the control updates below run on the UI thread.
            if (InvokeRequired)
            {
                BeginInvoke(new Action<WebConsoleInstallResult>(UpdateUI), result);
                return;
            }
            bool failInstall = false;

            // Package manager results only change the status text. A failure also ends the set-up
            // for this form and enables Cancel; they never set an installed flag or reach the
            // failure block.
            if (result.Module == EModuleType.PackageManager)
            {
                if (result.Succeeded)
                {
                    textBoxInstallInProgress.Text = progressMsg;
                }
                else
                {
                    CoreClient.Configuration.OnWebWolInitializationResult -= UpdateUI;
                    this.buttonCancel.Enabled = true;
                    if (result.ManagerError == EPackageManagerErrorCodes.CannotFindFile)
                    {
                        textBoxInstallInProgress.Text = cannotFindFile;
                        return;
                    }
                    if (result.ManagerError == EPackageManagerErrorCodes.SomethingWentWrong)
                    {
                        textBoxInstallInProgress.Text = installationFailed2;
                        return;
                    }
                    else
                    {
                        textBoxInstallInProgress.Text = installationFailed2;
                        return;
                    }
                }
            }

            if (result.Module == EModuleType.IISManager)
            {
                if (result.Succeeded)
                {
                    IISManagerInstalled = true;
                    // The second stage is started only after the IIS manager reports success.
                    if (!IsWakeupServiceEnabled)
                    {
                        CoreClient.Configuration.InitializeWebWolConsole(Configuration);
                    }
                    else
                    {
                        CoreClient.Configuration.InitializeWakeupService(Configuration);
                    }
                }
                else
                {
                    IISManagerInstalled = false;
                    failInstall = true;
                }
            }

            if (result.Module == EModuleType.WebManager)
            {
                if (result.Succeeded)
                {
                    WebSiteManagerInstalled = true;
                }
                else
                {
                    WebSiteManagerInstalled = false;
                    failInstall = true;
                }
            }

            // A failure from either the IIS manager or the web manager ends the set-up here.
            if (failInstall == true)
            {
                CoreClient.Configuration.OnWebWolInitializationResult -= UpdateUI;
                    // The log folder is %SystemRoot%\Logs\Cbs, shown in the message and as the
                    // clickable link.
                    var logFileLocation = Environment.GetEnvironmentVariable("SystemRoot") + @"\Logs\Cbs";
                var failMsg = string.Format(installationFailed, logFileLocation);
                this.textBoxInstallInProgress.Text = failMsg;
                this.linkLabelLogFile.Text = logFileLocation;
                this.linkLabelLogFile.Visible = true;
                this.buttonCancel.Enabled = true;
                // A speed of 0 stops the marquee animation, so the bar no longer suggests
                // progress.
                progressBarCmdProcess.Value = 1;
                progressBarCmdProcess.MarqueeAnimationSpeed = 0;
                m_tracer.Error("IIS configuration failed. Manager code: " + result.ManagerError.ToString() + "; Exe process code: " + result.ExeProcessError.ToString());
                return;
            }

            if (IISManagerInstalled && WebSiteManagerInstalled)
            {
                // Unsubscribing leaves a later set-up's results to its own form.
                CoreClient.Configuration.OnWebWolInitializationResult -= UpdateUI;
                textBoxInstallInProgress.Text = finishedOKMsg;
                progressBarCmdProcess.Style = ProgressBarStyle.Continuous;
                // Minimum 1, maximum 2 and value 2 draw a full continuous bar.
                progressBarCmdProcess.Minimum = 1;
                progressBarCmdProcess.Maximum = 2;
                progressBarCmdProcess.Step = 1;
                progressBarCmdProcess.Value = 2;
                // OK replaces Cancel as the way to close with a success result.
                buttonCancel.Visible = false;
                buttonOK.Visible = true;
                m_tracer.Trace("IIS configuration succeeded. Manager code: " + result.ManagerError.ToString() + "; Exe process code: " + result.ExeProcessError.ToString());
            }
        }

        private IContainer components;
        private Button buttonInstall;
        private ProgressBar progressBarCmdProcess;
        private LinkLabel linkLabelLogFile;
        private TextBox textBoxInstallInProgress;
        private Label label1;
        private ListBox listBoxPackages;
        private Button buttonCancel;
        private Label label2;
        private ListBox listBox1;
        private Button buttonOK;
        private FlowLayoutPanel flowLayoutPanel1;
        private PictureBox pictureBox1;
        private TextBox textBoxDescription;

        /// <summary>
        /// Disposes the designer's component container along with the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Win32 SendMessage, used only by the constructor to put the shield on the Install button.
        /// </summary>
        [DllImport("user32.dll")]
        static extern IntPtr SendMessage(HandleRef hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WebConsoleCreatorForm));

            this.buttonInstall = new System.Windows.Forms.Button();
            this.progressBarCmdProcess = new System.Windows.Forms.ProgressBar();
            this.linkLabelLogFile = new System.Windows.Forms.LinkLabel();
            this.textBoxInstallInProgress = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.listBoxPackages = new System.Windows.Forms.ListBox();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.listBox1 = new System.Windows.Forms.ListBox();
            this.buttonOK = new System.Windows.Forms.Button();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.textBoxDescription = new System.Windows.Forms.TextBox();
            this.flowLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // buttonInstall
            // 
            resources.ApplyResources(this.buttonInstall, "buttonInstall");
            this.buttonInstall.Name = "buttonInstall";
            this.buttonInstall.UseVisualStyleBackColor = true;
            this.buttonInstall.Click += new System.EventHandler(this.buttonInstall_Click);
            // 
            // progressBarCmdProcess
            // 
            resources.ApplyResources(this.progressBarCmdProcess, "progressBarCmdProcess");
            this.progressBarCmdProcess.MarqueeAnimationSpeed = 50;
            this.progressBarCmdProcess.Name = "progressBarCmdProcess";
            this.progressBarCmdProcess.Step = 15;
            this.progressBarCmdProcess.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            // 
            // linkLabelLogFile
            // 
            resources.ApplyResources(this.linkLabelLogFile, "linkLabelLogFile");
            this.linkLabelLogFile.Name = "linkLabelLogFile";
            this.linkLabelLogFile.TabStop = true;
            this.linkLabelLogFile.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            // 
            // textBoxInstallInProgress
            // 
            this.textBoxInstallInProgress.BackColor = System.Drawing.SystemColors.Control;
            this.textBoxInstallInProgress.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(this.textBoxInstallInProgress, "textBoxInstallInProgress");
            this.textBoxInstallInProgress.Name = "textBoxInstallInProgress";
            this.textBoxInstallInProgress.ReadOnly = true;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // listBoxPackages
            // 
            this.listBoxPackages.FormattingEnabled = true;
            resources.ApplyResources(this.listBoxPackages, "listBoxPackages");
            this.listBoxPackages.MultiColumn = true;
            this.listBoxPackages.Name = "listBoxPackages";
            this.listBoxPackages.TabStop = false;
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.buttonCancel, "buttonCancel");
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // listBox1
            // 
            this.listBox1.FormattingEnabled = true;
            this.listBox1.Items.AddRange(new object[] {
            resources.GetString("listBox1.Items"),
            resources.GetString("listBox1.Items1"),
            resources.GetString("listBox1.Items2"),
            resources.GetString("listBox1.Items3"),
            resources.GetString("listBox1.Items4"),
            resources.GetString("listBox1.Items5")});
            resources.ApplyResources(this.listBox1, "listBox1");
            this.listBox1.Name = "listBox1";
            this.listBox1.SelectionMode = System.Windows.Forms.SelectionMode.None;
            this.listBox1.TabStop = false;
            // 
            // buttonOK
            // 
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            resources.ApplyResources(this.buttonOK, "buttonOK");
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // flowLayoutPanel1
            // 
            resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
            this.flowLayoutPanel1.Controls.Add(this.buttonCancel);
            this.flowLayoutPanel1.Controls.Add(this.buttonOK);
            this.flowLayoutPanel1.Controls.Add(this.buttonInstall);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            // 
            // pictureBox1
            // 
            this.pictureBox1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // textBoxDescription
            // 
            this.textBoxDescription.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBoxDescription.Cursor = System.Windows.Forms.Cursors.Default;
            resources.ApplyResources(this.textBoxDescription, "textBoxDescription");
            this.textBoxDescription.Name = "textBoxDescription";
            this.textBoxDescription.ReadOnly = true;
            this.textBoxDescription.TabStop = false;
            // 
            // WebConsoleCreatorForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ControlBox = false;
            this.Controls.Add(this.textBoxDescription);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.flowLayoutPanel1);
            this.Controls.Add(this.listBox1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.listBoxPackages);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.textBoxInstallInProgress);
            this.Controls.Add(this.linkLabelLogFile);
            this.Controls.Add(this.progressBarCmdProcess);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.KeyPreview = true;
            this.Name = "WebConsoleCreatorForm";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.Form1_Load);
            this.Shown += new System.EventHandler(this.Form1_Shown);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Form1_KeyDown);
            this.flowLayoutPanel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
