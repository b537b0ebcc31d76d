/*
 * Lets the user pick a .pfx file and its password, installs that certificate into the local
 * machine's My and TrustedPeople stores, and saves its name and thumbprint as the core service
 * client's certificate configuration. The Import click runs ValidateUserInput first and
 * CheckPreconditions second, and calls ImportCertificate only if both return true. Validation
 * rejects a missing file, a wrong password, or the certificate the server already reports as its
 * own. The preconditions step may ask the user to confirm. On success the result properties are
 * filled and the dialog closes with OK; on failure it shows an error and stays open.
 */
using Obvilix.Common;
using Obvilix.Common.CertificateManager;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.DataStore;
using Obvilix.Console.SDK;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

namespace Obvilix.Console.MMC
{
    public class ImportCertificateDialog : CoreForm
    {
        /// <summary>
        /// Set only by ImportCertificate, and only after both stores accepted the certificate; read
        /// it after the dialog returns OK.
        /// </summary>
        public string CertificateName
        {
            get;
            private set;
        }

        public string CertificateThumbprint
        {
            get;
            private set;
        }

        /// <summary>
        /// Written on every import attempt, so it is false after a failed attempt even if the
        /// dialog stays open.
        /// </summary>
        public bool CertificateImportSuccessfully
        {
            get;
            private set;
        }

        private CoreServiceClient m_CoreServiceClient;
        private ConsoleSnapin m_ConsoleSnapin;
        Tracing m_trace;

        private IContainer components;
        private TextBox textBoxPassword;
        private Label labelCertificatePassword;
        private Button buttonBrowsePfxFile;
        private TextBox textBoxPathToPfxFile;
        private Label labelImportCertificate;
        private Button button_Cancel;
        private Button button_Import;

        /// <summary>
        /// Reads and writes go straight through to the client's Configuration.Certificate, so
        /// assigning here replaces the whole certificate configuration object.
        /// </summary>
        private CertificateConfiguration CertificateConfiguration
        {
            get { return m_CoreServiceClient.Configuration.Certificate; }
            set { m_CoreServiceClient.Configuration.Certificate = value; }
        }

        public ImportCertificateDialog(CoreServiceClient coreServiceClient, ConsoleSnapin consoleSnapin)
        {
            InitializeComponent();
            m_trace = new Tracing("CoreConsole", "ExportCertificateDialog");
            m_CoreServiceClient = coreServiceClient;
            m_ConsoleSnapin = consoleSnapin;
        }

        #region handlers

        /// <summary>
        /// The text box changes only when the user confirms a file, so cancelling keeps the earlier
        /// path.
        /// </summary>
        private void buttonBrowsePfxFile_Click(object sender, EventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "Certificate files (*.pfx)|*.pfx";
            ofd.RestoreDirectory = true;
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                this.textBoxPathToPfxFile.Text = ofd.FileName;
            }
        }

        private void button_Import_Click(object sender, EventArgs e)
        {
            // Because && short-circuits, the confirmation prompt in CheckPreconditions appears
            // only for input that passed validation.
            if (ValidateUserInput() && CheckPreconditions())
            {
                string title = string.Empty;
                string message = string.Empty;

                CertificateImportSuccessfully = ImportCertificate(textBoxPathToPfxFile.Text, textBoxPassword.Text);
                if (CertificateImportSuccessfully)
                {
                    message = ConsoleResourceMgr.GetString("tag_ic_ImportCertificateSuccessfully");
                    title = this.Text;
                    MessageBox.Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    // Setting DialogResult to OK is what tells the caller to read CertificateName
                    // and CertificateThumbprint.
                    this.DialogResult = DialogResult.OK;
                    this.Close();
                }
                else
                {
                    message = ConsoleResourceMgr.GetString("tag_cs_InvalidCertificateError");
                    title = ConsoleResourceMgr.GetString("tag_cs_ImportCertificateErrorCaption");
                    MessageBox.Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        #endregion

        private string m_CertFileName = string.Empty;

        /// <summary>
        /// Any exception makes this return false. The catch removes the certificate from both
        /// stores only when success is already true, meaning both stores were written and the
        /// configuration update then failed. An exception from loading or storing leaves success
        /// false, so nothing is removed.
        /// </summary>
        private bool ImportCertificate(string certFile, string password)
        {
            CertificateManager certificateMgr = null;
            bool success = false;
            try
            {
                certificateMgr = new CertificateManager(certFile, password, false);
                certificateMgr.StoreCertificate(StoreName.My, StoreLocation.LocalMachine);
                certificateMgr.StoreCertificate(StoreName.TrustedPeople, StoreLocation.LocalMachine);

                // Set here, between storing and the configuration write, so the catch can tell a
                // store failure from a configuration failure.
                success = true;

                // The new configuration carries only the name and thumbprint; any other settings
                // of the previous certificate configuration are not copied over.
                CertificateConfiguration certConfig = new CertificateConfiguration();
                CertificateName = certConfig.Name = certificateMgr.CertificateName;
                CertificateThumbprint = certConfig.Thumbprint = certificateMgr.CertificateThumbPrint;
                CertificateConfiguration = certConfig;
            }
            catch (Exception)
            {
                if (success && certificateMgr != null)
                {
                    CertificateManager certificateMgrInner = new CertificateManager(certificateMgr.Certificate, false);
                    certificateMgrInner.RemoveCertificate(certificateMgr.Certificate, StoreName.My, StoreLocation.LocalMachine);
                    certificateMgrInner.RemoveCertificate(certificateMgr.Certificate, StoreName.TrustedPeople, StoreLocation.LocalMachine);
                    success = false;
                }
            }
            return success;
        }

        /// <summary>
        /// Runs three checks in order and stops at the first failure with an error box. For
        /// example, a path of "C:\certs\" gives an empty file name and fails the first check before
        /// File.Exists is asked.
        /// </summary>
        private bool ValidateUserInput()
        {
            string message = string.Empty;
            string title = ConsoleResourceMgr.GetString("tag_cs_ImportCertificateErrorCaption");

            if (String.IsNullOrEmpty(Path.GetFileName(textBoxPathToPfxFile.Text)) || !File.Exists(textBoxPathToPfxFile.Text))
            {
                MessageBox.Show(ConsoleResourceMgr.GetString("tag_cs_MissingImportCertificateFile"), title, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            if (!CertificateKeysExecution.ValidateCertificatePassword(textBoxPathToPfxFile.Text, textBoxPassword.Text))
            {
                MessageBox.Show(ConsoleResourceMgr.GetString("tag_cs_IncorrectCertificatePassword"), title, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // The certificate is rejected as a duplicate only when it is in LocalMachine\My and
            // both its name and its thumbprint equal the server's current ones. A stored
            // certificate that is not the server's passes.
            CertificateManager certMgr = new CertificateManager(textBoxPathToPfxFile.Text, textBoxPassword.Text, false);
            if (certMgr.Certificate != null &&
                certMgr.GetCertificateFromStore(certMgr.CertificateName, certMgr.CertificateThumbPrint, StoreName.My, StoreLocation.LocalMachine) != null &&
                certMgr.CertificateName.Equals(m_CoreServiceClient.ServerStatus.CertificateName) &&
                certMgr.CertificateThumbPrint.Equals(m_CoreServiceClient.ServerStatus.CertificateThumbprint))
            {
                MessageBox.Show(ConsoleResourceMgr.GetString("tag_ic_ImportCertificateExists"), title, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds at most one warning from two conditions and asks once. With both conditions the
        /// text is "A\n\nB\n\n" followed by the continue question. With neither, it returns true
        /// without a prompt.
        /// </summary>
        private bool CheckPreconditions()
        {
            string warning = string.Empty;
            string title = this.Text;
            bool result = true;

            List<WorkstationId> managedWorkstations = ((WksManagement)m_CoreServiceClient.WorkstationManager).GetAllManagedWorkstations();
            if (managedWorkstations != null && managedWorkstations.Count > 0)
            {
                warning = ConsoleResourceMgr.GetString("tag_ic_ManagedWksDetected") + "\n";
            }

            if (m_CoreServiceClient.GetNumberOfConnectedConsoles() > 1)
            {
                // Adds a blank line between the two warnings only when the first one is present.
                if (!string.IsNullOrEmpty(warning))
                {
                    warning += "\n";
                }
                warning += ConsoleResourceMgr.GetString("tag_ic_NumberOfConnectedConsoles") + "\n";
            }

            if (!string.IsNullOrEmpty(warning))
            {
                warning += "\n" + ConsoleResourceMgr.GetString("tag_ic_ContinueToImportCertificate");
                result = (MessageBox.Show(warning, title, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes);
            }

            return result;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Only Browse and Import have click handlers; Cancel closes the dialog through its
        /// DialogResult.Cancel.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ImportCertificateDialog));
            this.textBoxPassword = new TextBox();
            this.labelCertificatePassword = new Label();
            this.buttonBrowsePfxFile = new Button();
            this.textBoxPathToPfxFile = new TextBox();
            this.labelImportCertificate = new Label();
            this.button_Cancel = new Button();
            this.button_Import = new Button();
            this.SuspendLayout();
            // 
            // textBoxPassword
            // 
            resources.ApplyResources(this.textBoxPassword, "textBoxPassword");
            this.textBoxPassword.Name = "textBoxPassword";
            // 
            // labelCertificatePassword
            // 
            resources.ApplyResources(this.labelCertificatePassword, "labelCertificatePassword");
            this.labelCertificatePassword.Name = "labelCertificatePassword";
            // 
            // buttonBrowsePfxFile
            // 
            resources.ApplyResources(this.buttonBrowsePfxFile, "buttonBrowsePfxFile");
            this.buttonBrowsePfxFile.Name = "buttonBrowsePfxFile";
            this.buttonBrowsePfxFile.UseVisualStyleBackColor = true;
            this.buttonBrowsePfxFile.Click += new EventHandler(this.buttonBrowsePfxFile_Click);
            // 
            // textBoxPathToPfxFile
            // 
            resources.ApplyResources(this.textBoxPathToPfxFile, "textBoxPathToPfxFile");
            this.textBoxPathToPfxFile.Name = "textBoxPathToPfxFile";
            // 
            // labelImportCertificate
            // 
            resources.ApplyResources(this.labelImportCertificate, "labelImportCertificate");
            this.labelImportCertificate.Name = "labelImportCertificate";
            // 
            // button_Cancel
            // 
            resources.ApplyResources(this.button_Cancel, "button_Cancel");
            this.button_Cancel.DialogResult = DialogResult.Cancel;
            this.button_Cancel.Name = "button_Cancel";
            this.button_Cancel.UseVisualStyleBackColor = true;
            // 
            // button_Import
            // 
            resources.ApplyResources(this.button_Import, "button_Import");
            this.button_Import.Name = "button_Import";
            this.button_Import.UseVisualStyleBackColor = true;
            this.button_Import.Click += new EventHandler(this.button_Import_Click);
            // 
            // ImportCertificateDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.button_Cancel);
            this.Controls.Add(this.button_Import);
            this.Controls.Add(this.textBoxPassword);
            this.Controls.Add(this.labelCertificatePassword);
            this.Controls.Add(this.buttonBrowsePfxFile);
            this.Controls.Add(this.textBoxPathToPfxFile);
            this.Controls.Add(this.labelImportCertificate);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ImportCertificateDialog";
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
