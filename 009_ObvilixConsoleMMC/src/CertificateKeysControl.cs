/*
 * Drives one setup wizard step that chooses where the certificate's private key (.pfx, optional,
 * password-protected) and public key (.cer) are written. PopulateControls fills default paths in
 * the user's home folder when the page is shown. Next validates the entries, copies them into the
 * public properties and moves the wizard to the database connection step. GetExecution hands those
 * properties to CertificateKeysExecution, and PopulateConfigurationComplete lists them on the
 * summary page. Two flags record paths the user has chosen or confirmed, so later calls to
 * PopulateControls leave those paths alone.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Obvilix.Common.Loadins;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
    public class CertificateKeysControl : CoreSetupStateBase
    {
        /// <summary>
        /// Default .pfx path last computed by PopulateControls; the check box handler puts it back
        /// into the text box when private-key export is turned on again.
        /// </summary>
        private string m_DefaultPrivateKeyPath = String.Empty;
        private string m_DefaultPublicKeyPath = String.Empty;
        /// <summary>
        /// Set when the user picks a path with a browse dialog or agrees to overwrite an existing
        /// file; while set, PopulateControls no longer replaces that path with the default.
        /// </summary>
        private bool m_bPrivateKeyPathUpdated;
        private bool m_bPublicKeyPathUpdated;

        private IContainer components;
        private SaveFileDialog savePrivateKeyFileDialog;
        private SaveFileDialog savePublicKeyFileDialog;
        private Button buttonCerBrowseFolders;
        private TextBox textBoxCerFilePath;
        private TextBox textBoxExportCer;
        private RichTextBox richTextBoxPasswordStrength;
        private TextBox textBoxPassword;
        private TextBox textBoxConfirmPassword;
        private Label labelConfirmPassword;
        private Label labelPassword;
        private Button buttonPfxBrowseFolders;
        private TextBox textBoxPfxFilePath;
        private CheckBox checkBoxBckPrivateKey;
        private LinkLabel linkLabelLearnMore;
        private TextBox textBox1;
        private Label labelTitle;

        public string CertificateName { get; set; }

        public string CertificatePassword { get; set; }

        public bool ExportPrivateKey { get; set; }

        public string PrivateKeyFile { get; set; }

        public string PublicKeyFile { get; set; }

        public CertificateKeysControl(CoreSetupStepsNames name, CoreSetupForm setup)
            : base(name, setup)
        {
            InitializeComponent();
            StepDisplayName = labelTitle.Text;
        }

        /// <summary>
        /// Values come from Setup.CertificateKeysState, but the private key location and password
        /// rows are added only when this instance's ExportPrivateKey is set. Indexer assignment
        /// replaces any entry with the same key. The password appears only if settings.ShowPassword
        /// is already true; otherwise the localized hidden text is shown.
        /// </summary>
        public override void PopulateConfigurationComplete(Dictionary<string, string> items, ConfigurationCompleteSettings settings)
        {
            settings.ShowExportCertificateWarning = true;
            settings.ShowButton = true;
            items[ConsoleResourceMgr.GetString("tag_cs_CertificateName")] = Setup.CertificateKeysState.CertificateName;
            if (ExportPrivateKey)
            {
                items[ConsoleResourceMgr.GetString("tag_cs_PrivateKeyLocation")] = Setup.CertificateKeysState.PrivateKeyFile;
            }
            items[ConsoleResourceMgr.GetString("tag_cs_PublicKeyLocation")] = Setup.CertificateKeysState.PublicKeyFile;

            if (ExportPrivateKey)
            {
                settings.ShowCheckbox = true;
                string strPassword = String.Empty;
                if (settings.ShowPassword)
                {
                    strPassword = Setup.CertificateKeysState.CertificatePassword;
                }
                else
                {
                    strPassword = ConsoleResourceMgr.GetString("tag_cs_Hidden");
                }
                items[ConsoleResourceMgr.GetString("tag_cs_CertificatePassword")] = strPassword;
            }
        }

        /// <summary>
        /// Passes the values captured by StoreUserSelection, so it reflects the page only after
        /// Next has succeeded here.
        /// </summary>
        public override SetupPageExecution GetExecution()
        {
            return new CertificateKeysExecution(Setup.CoreSrvNode, this, CertificateName, CertificatePassword,
                ExportPrivateKey, PrivateKeyFile, PublicKeyFile);
        }

        public override void PopulateControls()
        {
            // Express mode resets the name to "ObvilixCore" and the password to empty before the
            // name may be replaced by the one from the new-certificate step.
            if (Setup.SetupMode == CoreSetupModes.Express)
            {
                InitExpressModeConfigurations();
            }

            if (Setup.WalkedSteps.Contains(Setup.CreateNewCertificateState))
            {
                CertificateName = Setup.CreateNewCertificateState.CertificateName;
            }

            // Default files go in the user's home folder. For example, HOMEDRIVE "C:", HOMEPATH
            // "\Users\admin" and name "ObvilixCore" give "C:\Users\admin\ObvilixCore.pfx" and
            // "C:\Users\admin\ObvilixCore.cer".
            string strHomePath = Environment.ExpandEnvironmentVariables("%HOMEDRIVE%%HOMEPATH%");

            if (!m_bPrivateKeyPathUpdated)
            {
                if (checkBoxBckPrivateKey.Checked)
                {
                    m_DefaultPrivateKeyPath = Path.Combine(strHomePath, CertificateName + ".pfx");
                    textBoxPfxFilePath.Text = m_DefaultPrivateKeyPath;

                    // In express mode an existing default .pfx turns export off; unchecking fires
                    // checkBoxBckPrivateKey_CheckedChanged, which disables and clears the private
                    // key fields.
                    if (Setup.SetupMode == CoreSetupModes.Express && File.Exists(m_DefaultPrivateKeyPath))
                    {
                        checkBoxBckPrivateKey.Checked = false;
                    }
                }
            }

            if (!m_bPublicKeyPathUpdated)
            {
                // Unlike the .pfx path, the .cer default is computed whatever the check box state,
                // because the public key path is always validated and stored.
                m_DefaultPublicKeyPath = Path.Combine(strHomePath, CertificateName + ".cer");
                textBoxCerFilePath.Text = m_DefaultPublicKeyPath;
            }
        }

        public void InitExpressModeConfigurations()
        {
            CertificateName = "ObvilixCore";
            CertificatePassword = string.Empty;
        }

        /// <summary>
        /// A skipped step jumps straight to the database connection step without validating or
        /// storing anything. A failed validation returns with the wizard left on this page;
        /// otherwise base.Next runs, then the selections are stored and the wizard moves on.
        /// </summary>
        public override void Next()
        {
            Tracer.Trace("In CertificateKeysControl::Next");
            if (Setup.SkipStepList.Contains(CoreSetupStepsNames.CertificateKeys))
            {
                Setup.CurrentState = Setup.DatabaseConnectionState;
                return;
            }

            if (ValidateUserInput())
            {
                base.Next();
            }
            else
            {
                return;
            }

            StoreUserSelection();
            Setup.CurrentState = Setup.DatabaseConnectionState;
        }

        private void StoreUserSelection()
        {
            CertificateName = CertificateName;
            CertificatePassword = textBoxPassword.Text;
            ExportPrivateKey = checkBoxBckPrivateKey.Checked;
            PrivateKeyFile = textBoxPfxFilePath.Text;
            PublicKeyFile = textBoxCerFilePath.Text;
        }

        /// <summary>
        /// Checks run in order and stop at the first failure after showing an error box: with
        /// export on, password strength, matching confirmation, .pfx file name, its folder, then an
        /// overwrite prompt; then the same path checks for the .cer. The password must be 8 to 15
        /// non-space characters with at least one ASCII letter and at least one digit or non-word
        /// character, so "secret12" passes and "secretpw" fails. The path boxes are rewritten with
        /// the extension added.
        /// </summary>
        private bool ValidateUserInput()
        {
            string strMsg = String.Empty;
            string strPfxFilePath;
            string strCerFilePath;
            string strLogMessage;

            if (checkBoxBckPrivateKey.Checked)
            {
                Regex pattern = new Regex("^(?=.*[0-9(.*\\W)])(?=.*[a-zA-Z])\\S{8,15}$");
                strLogMessage = ConsoleResourceMgr.GetString("tag_cs_PswStrength");
                bool isMatch = pattern.IsMatch(textBoxPassword.Text);
                if (!isMatch)
                {
                    Setup.OwnerSnapin.ShowMessageBox(strLogMessage, "Obvilix Core Setup", MessageBoxButtons.OK, MessageBoxIcon.Error);

                    return false;
                }

                if ((textBoxConfirmPassword.Text.Equals(textBoxPassword.Text, StringComparison.CurrentCulture)) == false)
                {
                    Setup.OwnerSnapin.ShowMessageBox(strLogMessage, "Obvilix Core Setup", MessageBoxButtons.OK, MessageBoxIcon.Error);

                    return false;
                }

                strPfxFilePath = textBoxPfxFilePath.Text;

                // Check for a missing file name.
                if (String.IsNullOrEmpty(Path.GetFileName(strPfxFilePath)))
                {
                    strMsg = ConsoleResourceMgr.GetString("tag_cs_MissingPrivateKeyFile");
                    Setup.OwnerSnapin.ShowMessageBox(strMsg, "Obvilix Core Setup", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                // If the entire path is provided, check that the path exists.
                if (!Directory.Exists(Path.GetDirectoryName(strPfxFilePath)))
                {
                    strMsg = ConsoleResourceMgr.GetString("tag_csn_CheckPathAndTryAgain");
                    Setup.OwnerSnapin.ShowMessageBox(strMsg, "Obvilix Core Setup", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                // Always, add the .pfx file extension if it is not provided.
                string privateKey = CertificateKeysExecution.AddExtension(textBoxPfxFilePath.Text, ".pfx");
                textBoxPfxFilePath.Text = privateKey;

                // Confirming an overwrite sets the flag so the confirmed path survives the next
                // PopulateControls call.
                if (File.Exists(privateKey) == true)
                {
                    if (OverwriteFile(privateKey, Setup.SetupMode == CoreSetupModes.Express) == false)
                    {
                        return false;
                    }

                    m_bPrivateKeyPathUpdated = true;
                }
            }

            // Check for a missing file name.
            strCerFilePath = textBoxCerFilePath.Text;
            if (String.IsNullOrEmpty(Path.GetFileName(strCerFilePath)))
            {
                strMsg = ConsoleResourceMgr.GetString("tag_cs_MissingPublicKeyFile");
                Setup.OwnerSnapin.ShowMessageBox(strMsg, "Obvilix Core Setup", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // If the entire path is provided, check that the path exists.
            if (!Directory.Exists(Path.GetDirectoryName(strCerFilePath)))
            {
                strMsg = ConsoleResourceMgr.GetString("tag_csn_CheckPathAndTryAgain");
                Setup.OwnerSnapin.ShowMessageBox(strMsg, "Obvilix Core Setup", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // Always, add the .cer file extension if it is not provided.
            string publicKey = CertificateKeysExecution.AddExtension(textBoxCerFilePath.Text, ".cer");
            textBoxCerFilePath.Text = publicKey;

            // An existing .cer prompts for overwrite only in custom mode; in express mode it
            // passes without a question.
            if (Setup.SetupMode == CoreSetupModes.Custom && File.Exists(publicKey) == true)
            {
                if (OverwriteFile(publicKey, false) == false)
                {
                    return false;
                }

                m_bPublicKeyPathUpdated = true;
            }

            return true;
        }

        /// <summary>
        /// Returns true only when the user answers Yes. The flag selects a different message
        /// resource, which ValidateUserInput requests for the .pfx in express mode; both messages
        /// are formatted with the file name only, not the full path.
        /// </summary>
        private bool OverwriteFile(string filePath, bool bShowExpressModePfxMsg = false)
        {
            string fileName = Path.GetFileName(filePath);
            string strmsg = String.Empty;
            if (bShowExpressModePfxMsg)
            {
                strmsg = string.Format(ConsoleResourceMgr.GetString("tag_cs_OverwritePfxFile"), fileName);
            }
            else
            {
                strmsg = string.Format(ConsoleResourceMgr.GetString("tag_cs_OverwriteFile"), fileName);
            }
            return Setup.OwnerSnapin.ShowMessageBox(strmsg, "Obvilix Core Setup", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
        }

        private bool FileExists(string fileFullName)
        {
            if (Setup.SetupMode == CoreSetupModes.Express)
            {
                return false;
            }

            return File.Exists(fileFullName);
        }

        /// <summary>
        /// Enabling follows the check box. Turning it off clears the path and both password boxes;
        /// turning it on restores the last default path rather than any path typed or browsed
        /// before.
        /// </summary>
        private void checkBoxBckPrivateKey_CheckedChanged(object sender, EventArgs e)
        {
            textBoxPfxFilePath.Enabled = checkBoxBckPrivateKey.Checked;
            buttonPfxBrowseFolders.Enabled = checkBoxBckPrivateKey.Checked;
            textBoxPassword.Enabled = checkBoxBckPrivateKey.Checked;
            textBoxConfirmPassword.Enabled = checkBoxBckPrivateKey.Checked;
            if (!checkBoxBckPrivateKey.Checked)
            {
                textBoxPfxFilePath.Clear();
                textBoxPassword.Clear();
                textBoxConfirmPassword.Clear();
            }
            else
            {
                textBoxPfxFilePath.Text = m_DefaultPrivateKeyPath;
            }
        }

        /// <summary>
        /// The dialog opens at the folder and base name of the current text; on OK the chosen file
        /// replaces the text and marks the path as user-set.
        /// </summary>
        private void buttonPfxBrowseFolders_Click(object sender, EventArgs e)
        {
            savePrivateKeyFileDialog.Title = ConsoleResourceMgr.GetString("tag_cs_InitialWizardPrivateKeyFolder");
            savePrivateKeyFileDialog.DefaultExt = "pfx";
            savePrivateKeyFileDialog.InitialDirectory = CertificateKeysExecution.GetPathFromCertName(textBoxPfxFilePath.Text);
            savePrivateKeyFileDialog.FileName = Path.GetFileNameWithoutExtension(textBoxPfxFilePath.Text);

            if (savePrivateKeyFileDialog.ShowDialog() == DialogResult.OK)
            {
                textBoxPfxFilePath.Text = savePrivateKeyFileDialog.FileName;
                m_bPrivateKeyPathUpdated = true;
            }
        }

        /// <summary>
        /// Works like the .pfx browse handler, for the .cer path and its flag.
        /// </summary>
        private void buttonCerBrowseFolders_Click(object sender, EventArgs e)
        {
            savePublicKeyFileDialog.Title = ConsoleResourceMgr.GetString("tag_cs_InitialWizardPublicKeyFolder");
            savePublicKeyFileDialog.DefaultExt = "cer";
            savePublicKeyFileDialog.InitialDirectory = CertificateKeysExecution.GetPathFromCertName(textBoxCerFilePath.Text);
            savePublicKeyFileDialog.FileName = Path.GetFileNameWithoutExtension(textBoxCerFilePath.Text);

            if (savePublicKeyFileDialog.ShowDialog() == DialogResult.OK)
            {
                textBoxCerFilePath.Text = savePublicKeyFileDialog.FileName;
                m_bPublicKeyPathUpdated = true;
            }
        }

        /// <summary>
        /// Opens help for the context the core loadin maps to the MMC root node.
        /// </summary>
        private void linkLabelLearnMore_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            CoreServiceClient coreSrvCli = Setup.CoreSrvNode.CoreService;

            string context  = coreSrvCli.LoadinManager.CoreLoadin.HelpContexts.GetHelpContext(ConsoleNode.MMCRoot);
            coreSrvCli.ShowHelp(context);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The export check box starts checked, so on first display PopulateControls fills the
        /// default .pfx path and the private key fields start enabled.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(CertificateKeysControl));
            savePrivateKeyFileDialog = new SaveFileDialog();
            savePublicKeyFileDialog = new SaveFileDialog();
            buttonCerBrowseFolders = new Button();
            textBoxCerFilePath = new TextBox();
            textBoxExportCer = new TextBox();
            richTextBoxPasswordStrength = new RichTextBox();
            textBoxPassword = new TextBox();
            textBoxConfirmPassword = new TextBox();
            labelConfirmPassword = new Label();
            labelPassword = new Label();
            buttonPfxBrowseFolders = new Button();
            textBoxPfxFilePath = new TextBox();
            checkBoxBckPrivateKey = new CheckBox();
            linkLabelLearnMore = new LinkLabel();
            textBox1 = new TextBox();
            labelTitle = new Label();
            SuspendLayout();

            // savePrivateKeyFileDialog
            resources.ApplyResources(savePrivateKeyFileDialog, "savePrivateKeyFileDialog");

            // savePublicKeyFileDialog
            resources.ApplyResources(savePublicKeyFileDialog, "savePublicKeyFileDialog");

            // buttonCerBrowseFolders
            resources.ApplyResources(buttonCerBrowseFolders, "buttonCerBrowseFolders");
            buttonCerBrowseFolders.Name = "buttonCerBrowseFolders";
            buttonCerBrowseFolders.UseVisualStyleBackColor = true;
            buttonCerBrowseFolders.Click += buttonCerBrowseFolders_Click;

            // textBoxCerFilePath
            resources.ApplyResources(textBoxCerFilePath, "textBoxCerFilePath");
            textBoxCerFilePath.Name = "textBoxCerFilePath";

            // textBoxExportCer
            resources.ApplyResources(textBoxExportCer, "textBoxExportCer");
            textBoxExportCer.BackColor = SystemColors.Control;
            textBoxExportCer.BorderStyle = BorderStyle.None;
            textBoxExportCer.Name = "textBoxExportCer";
            textBoxExportCer.TabStop = false;

            // richTextBoxPasswordStrength
            resources.ApplyResources(richTextBoxPasswordStrength, "richTextBoxPasswordStrength");
            richTextBoxPasswordStrength.BackColor = SystemColors.Control;
            richTextBoxPasswordStrength.BorderStyle = BorderStyle.None;
            richTextBoxPasswordStrength.ForeColor = Color.Gray;
            richTextBoxPasswordStrength.Name = "richTextBoxPasswordStrength";
            richTextBoxPasswordStrength.ReadOnly = true;

            // textBoxPassword
            resources.ApplyResources(textBoxPassword, "textBoxPassword");
            textBoxPassword.Name = "textBoxPassword";

            // textBoxConfirmPassword
            resources.ApplyResources(textBoxConfirmPassword, "textBoxConfirmPassword");
            textBoxConfirmPassword.Name = "textBoxConfirmPassword";

            // labelConfirmPassword
            resources.ApplyResources(labelConfirmPassword, "labelConfirmPassword");
            labelConfirmPassword.Name = "labelConfirmPassword";

            // labelPassword
            resources.ApplyResources(labelPassword, "labelPassword");
            labelPassword.Name = "labelPassword";

            // buttonPfxBrowseFolders
            resources.ApplyResources(buttonPfxBrowseFolders, "buttonPfxBrowseFolders");
            buttonPfxBrowseFolders.Name = "buttonPfxBrowseFolders";
            buttonPfxBrowseFolders.UseVisualStyleBackColor = true;
            buttonPfxBrowseFolders.Click += buttonPfxBrowseFolders_Click;

            // textBoxPfxFilePath
            resources.ApplyResources(textBoxPfxFilePath, "textBoxPfxFilePath");
            textBoxPfxFilePath.Name = "textBoxPfxFilePath";

            // checkBoxBckPrivateKey
            resources.ApplyResources(checkBoxBckPrivateKey, "checkBoxBckPrivateKey");
            checkBoxBckPrivateKey.Checked = true;
            checkBoxBckPrivateKey.CheckState = CheckState.Checked;
            checkBoxBckPrivateKey.Name = "checkBoxBckPrivateKey";
            checkBoxBckPrivateKey.UseVisualStyleBackColor = true;
            checkBoxBckPrivateKey.CheckedChanged += checkBoxBckPrivateKey_CheckedChanged;

            // linkLabelLearnMore
            resources.ApplyResources(linkLabelLearnMore, "linkLabelLearnMore");
            linkLabelLearnMore.Name = "linkLabelLearnMore";
            linkLabelLearnMore.TabStop = true;
            linkLabelLearnMore.LinkClicked += linkLabelLearnMore_LinkClicked;

            // textBox1
            resources.ApplyResources(textBox1, "textBox1");
            textBox1.BackColor = SystemColors.Control;
            textBox1.BorderStyle = BorderStyle.None;
            textBox1.Name = "textBox1";
            textBox1.ReadOnly = true;
            textBox1.TabStop = false;

            // labelTitle
            resources.ApplyResources(labelTitle, "labelTitle");
            labelTitle.Name = "labelTitle";

            // CertificateKeysControl
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Controls.Add(buttonCerBrowseFolders);
            Controls.Add(textBoxCerFilePath);
            Controls.Add(textBoxExportCer);
            Controls.Add(richTextBoxPasswordStrength);
            Controls.Add(textBoxPassword);
            Controls.Add(textBoxConfirmPassword);
            Controls.Add(labelConfirmPassword);
            Controls.Add(labelPassword);
            Controls.Add(buttonPfxBrowseFolders);
            Controls.Add(textBoxPfxFilePath);
            Controls.Add(checkBoxBckPrivateKey);
            Controls.Add(linkLabelLearnMore);
            Controls.Add(textBox1);
            Controls.Add(labelTitle);
            Name = "CertificateKeysControl";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
