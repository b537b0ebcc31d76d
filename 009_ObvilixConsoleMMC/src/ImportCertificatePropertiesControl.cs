/*
 * Imports a certificate from a password-protected file into the local machine's My and
 * TrustedPeople stores, and can export its public key to a separate file. Each Validating handler
 * sets or clears one bit of m_validationMask and shows or hides a red error label. ApplyChanges
 * reruns validation and proceeds only when all three bits are set. After importing, it writes the
 * certificate's name and thumbprint into the core client's configuration, and it removes the
 * stored certificate if a later step throws. The export path follows the import path until the
 * user picks or types a different one.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Windows.Forms;
using Obvilix.Common.CertificateManager;
using System.Security.Cryptography.X509Certificates;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Common.Enums;

namespace Obvilix.Console.MMC
{
    public partial class ImportCertificatePropertiesControl : UserControl
    {
        /// <summary>
        /// Each bit marks one input as valid: 1 means the password opens the file, 2 means the
        /// import file exists, and 4 means the export target is acceptable or export is off. The
        /// value all is 7, the three combined.
        /// </summary>
        [FlagsAttribute] private enum ValidationFlag {psw = 0x0001, importCertPath = 0x0002, exportPublicKey = 0x0004, all = 0x0007 }

        private CoreServiceClient CoreClient { get; set; }
        private CertificateConfiguration CertificateConfiguration
        {
            // The setter assigns into CoreClient.Configuration, so ApplyChanges' result reaches
            // the client's configuration.
            get { return CoreClient.Configuration.Certificate; }
            set { CoreClient.Configuration.Certificate = value; }
        }
        private Tracing m_tracer = new Tracing("MMC3Snapin", "ImportCertificatePropertiesControl");

        /// <summary>
        /// Starts at zero, so ApplyChanges fails until each validator has set its bit.
        /// </summary>
        private ValidationFlag m_validationMask;

        /// <summary>
        /// Wizard migration UI constructor
        /// </summary>
        public ImportCertificatePropertiesControl(CoreServiceClient coreClient)
        {
            InitializeComponent();
            CoreClient = coreClient;
        }

        ImportCertificatePropertiesControl()
        {
        }
        /// <summary>
        /// While false, changes to the import path overwrite the export path. It becomes true when
        /// the browse dialog picks an export path or the export text differs from the import path.
        /// </summary>
        bool m_bExportPublicKeyPathUpdated = false;

        #region Public Methods
        internal bool ApplyChanges()
        {
            // Reruns the Validating handlers so the mask reflects the current text rather than
            // earlier edits.
            ValidateChildren();
            if ((m_validationMask & ValidationFlag.all) == ValidationFlag.all)
            {
                CertificateManager certManager = null;
                bool certStored = false;
                try
                {
                    certManager = ImportCertificate();
                    // Set only after ImportCertificate returns, so the catch block knows whether
                    // there is a stored certificate to roll back.
                    certStored = true;

                    if (checkBoxExportPublicKey.Checked)
                        ExportPublicKey();
                    // The new configuration carries only the name and thumbprint read from the
                    // imported certificate.
                    CertificateConfiguration c = new CertificateConfiguration();
                    c.Name = certManager.CertificateName;
                    c.Thumbprint = certManager.CertificateThumbPrint;
                    CertificateConfiguration = c;
                    return true;
                }
                catch (Exception ex)
                {
                    // If the export or the configuration update throws after the import, the
                    // certificate is removed from both stores. The error is then traced, a message
                    // is shown and false is returned.
                    if (certStored && certManager != null)
                        RemoveCertificate(certManager.Certificate);
                    m_tracer.Error(ex);
                    MessageBox.Show(ConsoleResourceMgr.GetString("tag_cs_InitWizardStepFailed"));

                }
            }
            return false;
        }

        private void RemoveCertificate(X509Certificate2 cert)
        {
            // Removes the certificate from the same two LocalMachine stores that ImportCertificate
            // writes to.
            CertificateManager certManager = new CertificateManager(cert, false);
            certManager.RemoveCertificate(cert, StoreName.My, StoreLocation.LocalMachine);
            certManager.RemoveCertificate(cert, StoreName.TrustedPeople, StoreLocation.LocalMachine);
        }
        #endregion

        #region UI Events
        private void textBoxImportFilePath_Validating(object sender, CancelEventArgs e)
        {
            // The file must exist and the text must end in a file name rather than a directory.
            if (File.Exists(textBoxImportFilePath.Text) && !string.IsNullOrEmpty(Path.GetFileName(textBoxImportFilePath.Text)))
            {
                if (!m_bExportPublicKeyPathUpdated)
                {
                    textBoxExportFilepath.Text = textBoxImportFilePath.Text;
                    // Only a lowercase ".pfx" is replaced, so C:\certs\a.pfx gives C:\certs\a.cer.
                    textBoxExportFilepath.Text = textBoxExportFilepath.Text.Replace(".pfx", ".cer");
                }
                m_validationMask |= ValidationFlag.importCertPath;
                lblImportedFileErr.Visible = false;
            }
            else
            {
                if (!m_bExportPublicKeyPathUpdated)
                    textBoxExportFilepath.Text = string.Empty;
                // An invalid import path also blanks the auto-filled export path, unless the user
                // chose one.
                m_validationMask &= ~ValidationFlag.importCertPath;

                lblImportedFileErr.Visible = true;
            }
        }


        private void textBoxPassword_Validating(object sender, CancelEventArgs e)
        {
            // The file is opened with the password only when the import path bit is set. Otherwise
            // the psw bit keeps its previous value and only the label is hidden.
            if ((m_validationMask & ValidationFlag.importCertPath) == ValidationFlag.importCertPath)
            {
                try
                {
                    // The constructor serves purely as a test and the object is discarded. If it
                    // throws, the password is shown as wrong and the psw bit is cleared.
                    CertificateManager certManager = new CertificateManager(textBoxImportFilePath.Text, textBoxPassword.Text, true);
                    m_validationMask |= ValidationFlag.psw;
                    lblWrongPassword.Visible = false;
                }
                catch (Exception ex)
                {
                    m_tracer.Error(ex);
                    m_validationMask &= ~ValidationFlag.psw;
                    lblWrongPassword.Visible = true;
                }
            }
            else
            {
                lblWrongPassword.Visible = false;
            }
        }
        private void textBoxExportFilepath_Validating(object sender, CancelEventArgs e)
        {
            if (checkBoxExportPublicKey.Checked)
            {
                if (string.IsNullOrEmpty(textBoxExportFilepath.Text))
                {
                    textBoxExportFilepath.Text = textBoxImportFilePath.Text;
                    textBoxExportFilepath.Text = textBoxExportFilepath.Text.Replace(".pfx", ".cer");
                }
                // Any export text that differs from the import path sets the flag, including text
                // just auto-filled from it with .cer. Once set, later import edits no longer
                // overwrite the export path.
                m_bExportPublicKeyPathUpdated =  !textBoxExportFilepath.Text.Equals(textBoxImportFilePath.Text, StringComparison.CurrentCultureIgnoreCase);
                if (string.IsNullOrEmpty(Path.GetFileName(textBoxExportFilepath.Text)))
                {
                    string err = ConsoleResourceMgr.GetString("tag_cs_WrongOrMissingFileName");
                    lblExportedFileErr.Text = err;
                    lblExportedFileErr.Visible = true;
                    m_validationMask &= ~ValidationFlag.exportPublicKey;
                }
                else if (File.Exists(textBoxExportFilepath.Text))
                {
                    string err = ConsoleResourceMgr.GetString("tag_cs_FileAlreadyExists");
                    lblExportedFileErr.Text = err;
                    lblExportedFileErr.Visible = true;
                    m_validationMask &= ~ValidationFlag.exportPublicKey;}
                else
                {
                    lblExportedFileErr.Visible = false;
                    m_validationMask |= ValidationFlag.exportPublicKey;
                }
            }
            else
            {
                // With export turned off, the bit is set so it does not block ApplyChanges.
                m_validationMask |= ValidationFlag.exportPublicKey;
                lblExportedFileErr.Visible = false;
            }
        }

        private void checkBoxExportPublicKey_CheckedChanged(object sender, EventArgs e)
        {
            textBoxExportFilepath.Enabled = checkBoxExportPublicKey.Checked;
            btnBrowseExport.Enabled = checkBoxExportPublicKey.Checked ;
            lblExportedFileErr.Visible = checkBoxExportPublicKey.Checked;
            
            // Unchecking clears the export bit. Checking reruns export validation to rebuild the
            // bit from the current path.
            if (!textBoxExportFilepath.Enabled)
                m_validationMask &= ~ValidationFlag.exportPublicKey;
            else
                textBoxExportFilepath_Validating(sender, (EventArgs.Empty as CancelEventArgs));
        }
        #endregion

        #region Helpers
        private CertificateManager ImportCertificate()
        {
            // Reloads the file from the current text box values instead of reusing the object
            // built during password validation.
            CertificateManager certManager = new CertificateManager(textBoxImportFilePath.Text, textBoxPassword.Text, true);
            certManager.StoreCertificate(StoreName.My, StoreLocation.LocalMachine);
            certManager.StoreCertificate(StoreName.TrustedPeople, StoreLocation.LocalMachine);
            return certManager;
        }

        private void ExportPublicKey()
        {
            // Opens the import file again with the same password and writes only its public key to
            // the export path.
            CertificateManager certManager = new CertificateManager(textBoxImportFilePath.Text, textBoxPassword.Text, true);
            certManager.ExportPublicKey(textBoxExportFilepath.Text);
        }


        private string GetPathFromCertName(string certName)
        {
            string path = string.Empty;
            // A rooted name gives its own directory, so C:\certs\a.pfx gives C:\certs. Relative or
            // empty text falls back to the current user's Start menu Programs folder.
            if (Path.IsPathRooted(certName))
            {
                path = Path.GetDirectoryName(certName);
            }
            else
            {
                path = Environment.GetFolderPath(Environment.SpecialFolder.Programs);
            }
            return path;
        }
        #endregion

        private void btnBrowseExport_Click_1(object sender, EventArgs e)
        {
            savePublicKeyFileDialog.DefaultExt = "cer";
            // Suggests the import file's base name; DefaultExt adds .cer when no extension is
            // typed.
            savePublicKeyFileDialog.FileName = Path.GetFileNameWithoutExtension(textBoxImportFilePath.Text);
            savePublicKeyFileDialog.InitialDirectory = GetPathFromCertName(textBoxImportFilePath.Text);
            if (savePublicKeyFileDialog.ShowDialog() == DialogResult.OK)
            {
                textBoxExportFilepath.Text = savePublicKeyFileDialog.FileName;
                // Pins the chosen path so later import edits leave it alone. Focusing the box lets
                // its Validating handler check the path when focus leaves.
                m_bExportPublicKeyPathUpdated = true;
                textBoxExportFilepath.Focus();
            }
        }


        private void btnBrowseImport_Click(object sender, EventArgs e)
        {
            openFileDlg.Multiselect = false;
            openFileDlg.DefaultExt = "pfx";
            openFileDlg.InitialDirectory = GetPathFromCertName(textBoxImportFilePath.Text);
            if (openFileDlg.ShowDialog() == DialogResult.OK)
            {
                textBoxImportFilePath.Text = openFileDlg.FileName;
                textBoxImportFilePath.Focus();
                // Replaces the export path only while the user has not chosen one.
                if (!m_bExportPublicKeyPathUpdated)
                    textBoxExportFilepath.Text = textBoxImportFilePath.Text.Replace(".pfx", ".cer");
            }
        }

    }
}
