/*
 * Provides a modal dialog that asks for a .pfx destination path and a password, has the core
 * service build a server certificate, and writes it to disk. The Export button runs
 * ValidateUserInput first, which checks the path, adds the .pfx extension, asks before
 * overwriting, and checks password strength and confirmation. Only then does ExportCertificate
 * call CreateServerCertificate, copy the download byte by byte into the file, and finally remove
 * the server-side copy. Errors are traced or shown through the snap-in's message box, and the
 * dialog closes with OK only after a successful export.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Obvilix.Console.SDK;
using Obvilix.Console.Common;
using System.Text.RegularExpressions;

namespace Obvilix.Console.MMC.InternalClasses
{
    public class ExportCertificateDialog : CoreForm
    {
        /// <summary>
        /// Service client used to create, download and remove the server certificate.
        /// </summary>
        CoreServiceClient m_CoreServiceClient;
        /// <summary>
        /// Snap-in through which every message box in this dialog is shown.
        /// </summary>
        ConsoleSnapin m_ConsoleSnapin;
        Tracing m_trace;
              
        /// <summary>
        /// Takes the service client and snap-in, and pre-fills the path box with a default file
        /// name in the user's home folder.
        /// </summary>
        public ExportCertificateDialog(CoreServiceClient coreServiceClient, ConsoleSnapin consoleSnapin)
        {
            InitializeComponent();
            m_trace = new Tracing("CoreConsole", "ExportCertificateDialog");
            m_CoreServiceClient = coreServiceClient;
            m_ConsoleSnapin = consoleSnapin;
            
           // If HOMEDRIVE or HOMEPATH is undefined, the %...% text stays in the path unexpanded.
           // For example, "C:" + "\Users\x" gives "C:\Users\x\ObvilixCore.pfx".
           string fileExportdefaultPath = Environment.ExpandEnvironmentVariables(@"%HOMEDRIVE%%HOMEPATH%");
		   string fileExportdefaultName = @"ObvilixCore.pfx";
		    textBoxPfxFilePath.Text = Path.Combine(fileExportdefaultPath, fileExportdefaultName);
        }

        /// <summary>
        /// Validates the typed path before opening the save dialog, because the dialog's folder and
        /// file name are derived from it; a path that fails to parse shows an error and leaves the
        /// box unchanged.
        /// </summary>
        private void buttonPfxBrowseFolders_Click(object sender, EventArgs e)
        {
            savePrivateKeyFileDialog.Title = ConsoleResourceMgr.GetString("tag_cs_InitialWizardPrivateKeyFolder");
            savePrivateKeyFileDialog.DefaultExt = "pfx";
                        
            if (!ValidateFileName(textBoxPfxFilePath.Text))
            {
                string PathNotExistMessage = ConsoleResourceMgr.GetString("tag_cs_InvalidCertificateNameFormat");
                string msgBoxTitle = ConsoleResourceMgr.GetString("tag_ErrorMsgBoxTitle");
                m_ConsoleSnapin.ShowMessageBox(PathNotExistMessage, msgBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // The starting folder comes from CertificateKeysExecution.GetPathFromCertName, and the
            // name is shown without extension because DefaultExt supplies pfx when the user types
            // none.
            savePrivateKeyFileDialog.InitialDirectory = CertificateKeysExecution.GetPathFromCertName(textBoxPfxFilePath.Text);
            savePrivateKeyFileDialog.FileName = Path.GetFileNameWithoutExtension(textBoxPfxFilePath.Text);

            if (savePrivateKeyFileDialog.ShowDialog() == DialogResult.OK)
            {
                // Only an OK result replaces the path; cancelling keeps the typed text.
                textBoxPfxFilePath.Text = savePrivateKeyFileDialog.FileName;
            }
        }

        /// <summary>
        /// Closes with OK only when validation and export both succeed; on any failure the dialog
        /// stays open so the user can correct the input.
        /// </summary>
        private void button_Export_Click(object sender, EventArgs e)
        {
            if (!ValidateUserInput())
                return;

            if (ExportCertificate())
            {
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        private void button_Cancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Returns true once the certificate file is written, and false if the service returns no
        /// file id or the transfer throws. The password text goes straight to
        /// CreateServerCertificate; button_Export_Click validates it beforehand.
        /// </summary>
        private bool ExportCertificate()
        {
            FileId serverCertFileId = m_CoreServiceClient.CreateServerCertificate(textBoxPassword.Text);

            // A null id means no certificate was produced, so nothing is downloaded or removed.
            if (serverCertFileId != null)
            {
                System.IO.Stream fileStream = null;
                System.IO.Stream certStream = null;

                try
                {
                    fileStream = m_CoreServiceClient.DownloadServerCertificate(serverCertFileId);
                    // ChangeExtension forces .pfx, and FileMode.Create truncates an existing file,
                    // which ValidateUserInput has already had the user confirm.
                    certStream = System.IO.File.Open(Path.ChangeExtension(textBoxPfxFilePath.Text, "pfx"), FileMode.Create);
                    // Transfer bytes from the input file to the output file
                    int b = fileStream.ReadByte();

                    // ReadByte returns -1 at end of stream, which ends the loop; values 0 to 255
                    // are all copied.
                    while (b >= 0)
                    {
                        certStream.WriteByte((byte)b);
                        b = fileStream.ReadByte();
                    }
                }
                catch (Exception ex)
                {
                    // A failure while opening, reading or writing is traced and reported, and the
                    // finally block still runs before false is returned.
                    string errMsg = ConsoleResourceMgr.GetString("tag_cpc_ServerCertExportFailed");
                    m_trace.Error(errMsg, ex);
                    m_ConsoleSnapin.ShowMessageBox(errMsg, ConsoleResourceMgr.GetString("tag_ErrorMsgBoxTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                finally
                {
                    // Both streams are disposed whether or not the copy finished, so the output
                    // file is closed even when the copy stops part way.
                    if (null != fileStream) fileStream.Dispose();
                    if (null != certStream) certStream.Dispose();

                    // The server-side certificate is removed on success and on failure alike, once
                    // its id is known.
                    m_CoreServiceClient.RemoveServerCertificate(serverCertFileId);

                } // finally
            } // if
            else
            {
                string errMsg = ConsoleResourceMgr.GetString("tag_cpc_ServerCertRetrieveFailed");
                m_ConsoleSnapin.ShowMessageBox(errMsg, ConsoleResourceMgr.GetString("tag_ErrorMsgBoxTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error); 
                return false;
            } // else

            return true;
        }

        /// <summary>
        /// Checks in order that the path parses, that it has a file name, that it carries a .pfx
        /// extension, that any overwrite is confirmed, that the password is strong enough and that
        /// the confirmation matches; the first failure shows a message and returns false.
        /// </summary>
        private bool ValidateUserInput()
        {
            string validationMessage = String.Empty;
            string msgBoxTitle = ConsoleResourceMgr.GetString("tag_ErrorMsgBoxTitle");

            // The trimmed text is what gets validated; the box keeps the untrimmed text until it
            // is rewritten below.
            string pfxFileName = textBoxPfxFilePath.Text.Trim();
            if (!ValidateFileName(pfxFileName))
            {
                validationMessage = ConsoleResourceMgr.GetString("tag_cs_InvalidCertificateNameFormat");
                m_ConsoleSnapin.ShowMessageBox(validationMessage, msgBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // A path ending in a separator, such as C:\certs\, has an empty file name and is
            // rejected.
            if (String.IsNullOrEmpty(Path.GetFileName(pfxFileName)))
            {
                validationMessage = ConsoleResourceMgr.GetString("tag_cs_MissingPrivateKeyFile");
                m_ConsoleSnapin.ShowMessageBox(validationMessage, msgBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // making sure .pfx extension is always saved
            pfxFileName = CertificateKeysExecution.AddExtension(pfxFileName, ".pfx");
            // Writing the result back makes the overwrite check and ExportCertificate use the same
            // trimmed path with its extension.
            textBoxPfxFilePath.Text = pfxFileName;

            // if file exists, verify if we need to overwrite it
            if (File.Exists(pfxFileName))
            {
                string fileName = Path.GetFileName(pfxFileName);
                string msg = String.Format(ConsoleResourceMgr.GetString("tag_cs_OverwriteFile"), fileName);
                // Answering No cancels the export and leaves the dialog open.
                if (m_ConsoleSnapin.ShowMessageBox(msg, msgBoxTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                {
                    return false; // cancel export of cert
                }
            } // if

            // The pattern accepts 8 to 15 non-whitespace characters with at least one letter and
            // at least one digit or non-word character; for example abcdefg1 passes while abcdefgh
            // fails.
            Regex regex = new Regex("^(?=.*[0-9(.*\\W)])(?=.*[a-zA-Z])\\S{8,15}$");
            string pwdStrengthMsg = ConsoleResourceMgr.GetString("tag_cs_PswStrength");
            if (!regex.IsMatch(textBoxPassword.Text))
            {
                m_ConsoleSnapin.ShowMessageBox(pwdStrengthMsg, msgBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // The confirmation must match exactly under current-culture comparison; a mismatch
            // shows the same strength message.
            if (!textBoxConfirmPassword.Text.Equals(textBoxPassword.Text, StringComparison.CurrentCulture))
            {
                m_ConsoleSnapin.ShowMessageBox(pwdStrengthMsg, msgBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Treats a path as valid when neither Path.GetFileName nor the FileInfo constructor throws
        /// on it; whether the file exists is not checked.
        /// </summary>
        private bool ValidateFileName(string filePath)
        {
            bool fileValid = true;
            try
            {
                string newFile = Path.GetFileName(filePath);
                var file = new FileInfo(filePath);
            }
            catch (Exception)
            {
                fileValid = false;
            }
            return fileValid;
        }  
    #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows  Designer generated code

        
        /// <summary>
        /// Creates the controls, applies localized layout and text from the form's resources, and
        /// wires the browse, export and cancel buttons to their handlers.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExportCertificateDialog));
            this.label_ExportCertificate = new System.Windows.Forms.Label();
            this.richTextBoxPasswordStrength = new System.Windows.Forms.RichTextBox();
            this.textBoxPassword = new System.Windows.Forms.TextBox();
            this.textBoxConfirmPassword = new System.Windows.Forms.TextBox();
            this.labelConfirmPassword = new System.Windows.Forms.Label();
            this.labelPassword = new System.Windows.Forms.Label();
            this.buttonPfxBrowseFolders = new System.Windows.Forms.Button();
            this.textBoxPfxFilePath = new System.Windows.Forms.TextBox();
            this.savePrivateKeyFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.button_Cancel = new System.Windows.Forms.Button();
            this.button_Export = new System.Windows.Forms.Button();
            this.lblExportCert = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label_ExportCertificate
            // 
            resources.ApplyResources(this.label_ExportCertificate, "label_ExportCertificate");
            this.label_ExportCertificate.Name = "label_ExportCertificate";
            // 
            // richTextBoxPasswordStrength
            // 
            resources.ApplyResources(this.richTextBoxPasswordStrength, "richTextBoxPasswordStrength");
            this.richTextBoxPasswordStrength.BackColor = System.Drawing.SystemColors.Control;
            this.richTextBoxPasswordStrength.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.richTextBoxPasswordStrength.ForeColor = System.Drawing.Color.Gray;
            this.richTextBoxPasswordStrength.Name = "richTextBoxPasswordStrength";
            this.richTextBoxPasswordStrength.ReadOnly = true;
            // 
            // textBoxPassword
            // 
            resources.ApplyResources(this.textBoxPassword, "textBoxPassword");
            this.textBoxPassword.Name = "textBoxPassword";
            // 
            // textBoxConfirmPassword
            // 
            resources.ApplyResources(this.textBoxConfirmPassword, "textBoxConfirmPassword");
            this.textBoxConfirmPassword.Name = "textBoxConfirmPassword";
            // 
            // labelConfirmPassword
            // 
            resources.ApplyResources(this.labelConfirmPassword, "labelConfirmPassword");
            this.labelConfirmPassword.Name = "labelConfirmPassword";
            // 
            // labelPassword
            // 
            resources.ApplyResources(this.labelPassword, "labelPassword");
            this.labelPassword.Name = "labelPassword";
            // 
            // buttonPfxBrowseFolders
            // 
            resources.ApplyResources(this.buttonPfxBrowseFolders, "buttonPfxBrowseFolders");
            this.buttonPfxBrowseFolders.Name = "buttonPfxBrowseFolders";
            this.buttonPfxBrowseFolders.UseVisualStyleBackColor = true;
            this.buttonPfxBrowseFolders.Click += new System.EventHandler(this.buttonPfxBrowseFolders_Click);
            // 
            // textBoxPfxFilePath
            // 
            resources.ApplyResources(this.textBoxPfxFilePath, "textBoxPfxFilePath");
            this.textBoxPfxFilePath.Name = "textBoxPfxFilePath";
            // 
            // savePrivateKeyFileDialog
            // 
            resources.ApplyResources(this.savePrivateKeyFileDialog, "savePrivateKeyFileDialog");
            // 
            // button_Cancel
            // 
            resources.ApplyResources(this.button_Cancel, "button_Cancel");
            this.button_Cancel.Name = "button_Cancel";
            this.button_Cancel.UseVisualStyleBackColor = true;
            this.button_Cancel.Click += new System.EventHandler(this.button_Cancel_Click);
            // 
            // button_Export
            // 
            resources.ApplyResources(this.button_Export, "button_Export");
            this.button_Export.Name = "button_Export";
            this.button_Export.UseVisualStyleBackColor = true;
            this.button_Export.Click += new System.EventHandler(this.button_Export_Click);
            // 
            // lblExportCert
            // 
            resources.ApplyResources(this.lblExportCert, "lblExportCert");
            this.lblExportCert.Name = "lblExportCert";
            // 
            // ExportCertificateDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lblExportCert);
            this.Controls.Add(this.button_Cancel);
            this.Controls.Add(this.button_Export);
            this.Controls.Add(this.richTextBoxPasswordStrength);
            this.Controls.Add(this.textBoxPassword);
            this.Controls.Add(this.textBoxConfirmPassword);
            this.Controls.Add(this.labelConfirmPassword);
            this.Controls.Add(this.labelPassword);
            this.Controls.Add(this.buttonPfxBrowseFolders);
            this.Controls.Add(this.textBoxPfxFilePath);
            this.Controls.Add(this.label_ExportCertificate);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ExportCertificateDialog";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label_ExportCertificate;
        /// <summary>
        /// Read-only, borderless gray text box on the control background, so it reads like a label.
        /// </summary>
        private System.Windows.Forms.RichTextBox richTextBoxPasswordStrength;
        private System.Windows.Forms.TextBox textBoxPassword;
        private System.Windows.Forms.TextBox textBoxConfirmPassword;
        private System.Windows.Forms.Label labelConfirmPassword;
        private System.Windows.Forms.Label labelPassword;
        private System.Windows.Forms.Button buttonPfxBrowseFolders;
        private System.Windows.Forms.TextBox textBoxPfxFilePath;
        /// <summary>
        /// Save dialog reused by the browse button; its title and default extension are set again
        /// on each click.
        /// </summary>
        private System.Windows.Forms.SaveFileDialog savePrivateKeyFileDialog;
        private System.Windows.Forms.Button button_Cancel;
        private System.Windows.Forms.Button button_Export;
        private System.Windows.Forms.Label lblExportCert;

        #endregion
    }
}
