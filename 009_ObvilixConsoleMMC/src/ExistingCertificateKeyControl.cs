/*
 * A setup-wizard step where the user picks an existing PFX certificate file and its password, and
 * can choose a .cer path to export the public key to. Next validates the input, copies the control
 * values into the public properties and moves Setup on to the database connection step.
 * GetExecution then passes those stored properties to CertificateKeysExecution, so they hold the
 * user's choices only after Next has succeeded. The browse handlers and the checkbox keep the .cer
 * path in step with the PFX path until m_bExportPublicKeyPathUpdated records that the .cer path
 * was set on its own.
 */
#region Using Directives
using Obvilix.Common.Loadins;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
#endregion

namespace Obvilix.Console.MMC
{
	public partial class ExistingCertificateKeyControl : CoreSetupStateBase
	{
	    #region Properties

        /// <summary>
        /// Set by StoreUserSelection to the PFX file name without its extension, so
        /// "C:\keys\core.pfx" gives "core".
        /// </summary>
        public string CertificateName { get; set; }

        public string CertificatePassword { get; set; }

        public string PrivateKeyFile { get; set; }

        public bool IsExportPublicKey { get; set; }

        public string PublicKeyFile { get; set; }
	    #endregion

        #region Fields
        Tracing m_tracer = new Tracing("MMC3Snapin : CoreSetUp", "ExistingCertificateKeyControl");
        /// <summary>
        /// Once true, choosing a new PFX file no longer rewrites the .cer path. It is set when the
        /// user picks a .cer path or confirms an overwrite, and the checkbox handler sets or clears
        /// it.
        /// </summary>
        bool m_bExportPublicKeyPathUpdated=false;
        #endregion

        public ExistingCertificateKeyControl(CoreSetupStepsNames name, CoreSetupForm setup)
            : base(name, setup)
        {
            InitializeComponent();
            // The step title comes from the label's text, which the resources supply.
            StepDisplayName = labelExistingCertificarteKey.Text;
        }

        #region Public Methods

        public override SetupPageExecution GetExecution()
        {
            // These are the values stored by StoreUserSelection; before a successful Next they are
            // still unset, null or false.
            return new CertificateKeysExecution(Setup.CoreSrvNode, this, CertificateName
                , CertificatePassword, PrivateKeyFile, IsExportPublicKey, PublicKeyFile);
        }

        /// <summary>
        /// Returns what should be shown to the user on the Configuration Complete dialog.
        /// </summary>
        public override void PopulateConfigurationComplete(Dictionary<string, string> items, ConfigurationCompleteSettings settings)
        {
            // The certificate name and private key location are always listed. The lines after
            // them read from Setup.ExistingCertificateKeyState, while the export test uses this
            // control's own IsExportPublicKey.
            settings.ShowExportCertificateWarning = true;
            settings.ShowButton = true;
            items[ConsoleResourceMgr.GetString("tag_cs_CertificateName")] = Setup.ExistingCertificateKeyState.CertificateName;
            items[ConsoleResourceMgr.GetString("tag_cs_PrivateKeyLocation")] = Setup.ExistingCertificateKeyState.PrivateKeyFile;


            if (IsExportPublicKey)
            {
                items[ConsoleResourceMgr.GetString("tag_cs_PublicKeyLocation")] = Setup.ExistingCertificateKeyState.PublicKeyFile;
                settings.ShowCheckbox = true;
                string strPassword = string.Empty;
                // The password appears in plain text only when the settings ask for it; otherwise
                // the "hidden" resource string stands in its place.
                if (settings.ShowPassword)
                {
                    strPassword = Setup.ExistingCertificateKeyState.CertificatePassword;
                }
                else
                {
                    strPassword = ConsoleResourceMgr.GetString("tag_cs_Hidden");
                }
                items[ConsoleResourceMgr.GetString("tag_cs_CertificatePassword")] = strPassword;
            }
        }
        #endregion


        #region Public Overridden Methods

        public override void Next()
        {
            Tracer.Trace(@"In ExistingCertificateKeyControl::Next");

            // A skipped step jumps straight to the database connection step without validating or
            // storing anything, so the properties keep whatever values they had before.
            if (Setup.SkipStepList.Contains(CoreSetupStepsNames.ExistingCertificateKey))
            {
                Setup.CurrentState = Setup.DatabaseConnectionState;
                return;
            }
            if (ValidateUserInput())
            {
                // The state moves on only after base.Next and StoreUserSelection have both run,
                // and only when validation passes.
                base.Next();
                StoreUserSelection();
                Setup.CurrentState = Setup.DatabaseConnectionState;
            }
        }
        #endregion

        private void StoreUserSelection()
        {
            CertificateName = Path.GetFileNameWithoutExtension(textBoxPathToPfxFile.Text);
            CertificatePassword = textBoxPassword.Text;
            PrivateKeyFile = textBoxPathToPfxFile.Text;
            IsExportPublicKey = checkBoxExportPublicKey.Checked;
            PublicKeyFile = textBoxPathToCerFile.Text;
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // The designer components are disposed only on an explicit Dispose, not from a
            // finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Private Methods

        private bool ValidateUserInput()
        {
            var strMessage = string.Empty;
            // GetFileName returns empty for "" or for a path ending in a separator, such as
            // "C:\keys\", so a bare folder is rejected before File.Exists is called.
            if (string.IsNullOrEmpty(Path.GetFileName(textBoxPathToPfxFile.Text)) || !File.Exists(textBoxPathToPfxFile.Text))
            {
                strMessage = ConsoleResourceMgr.GetString("tag_cs_MissingImportCertificateFile");
                Setup.OwnerSnapin.ShowMessageBox(strMessage, "Obvilix Core Setup"
                                                                    , MessageBoxButtons.OK
                                                                    , MessageBoxIcon.Error);
                return false;
            }

            // The password is checked against the selected PFX file itself, so a wrong password
            // stops the wizard here rather than at execution.
            if (!CertificateKeysExecution.ValidateCertificatePassword(textBoxPathToPfxFile.Text, textBoxPassword.Text))
            {
                strMessage = ConsoleResourceMgr.GetString("tag_cs_IncorrectCertificatePassword");
                Setup.OwnerSnapin.ShowMessageBox(strMessage, "Obvilix Core Setup"
                                                                    , MessageBoxButtons.OK
                                                                    , MessageBoxIcon.Error);
                return false;
            }

            if (checkBoxExportPublicKey.Checked)
            {
                // The .cer path is checked only when exporting; an unchecked box skips every check
                // below.
                if (string.IsNullOrEmpty(Path.GetFileName(textBoxPathToCerFile.Text)))
                {
                    strMessage = ConsoleResourceMgr.GetString("tag_cs_MissingExportPublicKeyFile");
                    Setup.OwnerSnapin.ShowMessageBox(strMessage, "Obvilix Core Setup"
                                                        , MessageBoxButtons.OK
                                                        , MessageBoxIcon.Error);
                    return false;
                }

                // The result is written back to the text box so StoreUserSelection later reads the
                // same path that was checked here.
                var strCerFile = CertificateKeysExecution.AddExtension(textBoxPathToCerFile.Text, ".cer");

                textBoxPathToCerFile.Text = strCerFile;

                if (File.Exists(strCerFile))  // if CER file already exists, then gives option to overwrite
                {
                    // Declining the overwrite keeps the user on this page.
                    if (!OverwriteFile(strCerFile))
                    {
                        return false;
                    }

                    // The cer file is new generated one, we need to rebind user specified one to textbox, or the package will use old one generated automatically
                    m_bExportPublicKeyPathUpdated = true;
                }
            }

            return true;
        }

        private bool OverwriteFile(String filePath)
        {
            string file = Path.GetFileName(filePath);
            string message = string.Format(ConsoleResourceMgr.GetString("tag_cs_OverwriteFile"),file);
            // Only a Yes answer counts; No returns false.
            bool flag=(Setup.OwnerSnapin.ShowMessageBox(message,"Obvilix Core Setup", MessageBoxButtons.YesNo, MessageBoxIcon.Question)==DialogResult.Yes ?true:false);
            return flag;
        }


        #region Events
        private void buttonBrowsePfxFile_Click(object sender, EventArgs e)
        {
            openFileDlg.Multiselect = false;
            openFileDlg.DefaultExt = "pfx";
            // The dialog opens in a folder derived from the current PFX path text.
            openFileDlg.InitialDirectory = CertificateKeysExecution.GetPathFromCertName(textBoxPathToPfxFile.Text);

            if (openFileDlg.ShowDialog() == DialogResult.OK)
            {
                textBoxPathToPfxFile.Text = openFileDlg.FileName;
                textBoxPathToPfxFile.Focus();
                if (!m_bExportPublicKeyPathUpdated)
                {
                    // For "C:\keys\core.pfx" this builds "C:\keys" + separator + "core", giving
                    // "C:\keys\core" before the .cer extension is added.
                    string strDir = Path.GetDirectoryName(textBoxPathToPfxFile.Text) + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(textBoxPathToPfxFile.Text);
                    textBoxPathToCerFile.Text = CertificateKeysExecution.AddExtension(strDir, ".cer");
                }
            }
        }

        private void buttonBrowseCerFile_Click(object sender, EventArgs e)
        {
            savePublicKeyFileDialog.DefaultExt = "cer";

            // The suggested name is the PFX base name, and DefaultExt supplies "cer" when no
            // extension is typed.
            string strCertName = Path.GetFileNameWithoutExtension(textBoxPathToPfxFile.Text);
            savePublicKeyFileDialog.FileName = strCertName;
            savePublicKeyFileDialog.InitialDirectory = CertificateKeysExecution.GetPathFromCertName(textBoxPathToPfxFile.Text);

            if (savePublicKeyFileDialog.ShowDialog() == DialogResult.OK)
            {
                textBoxPathToCerFile.Text = savePublicKeyFileDialog.FileName;
                // An explicit choice here stops later PFX selections from replacing this path.
                m_bExportPublicKeyPathUpdated = true;
                textBoxPathToCerFile.Focus();
            }
        }

        private void checkBoxExportPublicKey_CheckedChanged(object sender, EventArgs e)
        {
            textBoxPathToCerFile.Enabled = checkBoxExportPublicKey.Checked;
            buttonBrowseCerFile.Enabled = checkBoxExportPublicKey.Checked;

            if (checkBoxExportPublicKey.Checked)
            {

                // An empty path is filled from the PFX path. Replace is case-sensitive, so
                // "core.PFX" stays unchanged and then matches the PFX path in the test below.
                if (string.IsNullOrEmpty(textBoxPathToCerFile.Text.Trim()))
                {
                    textBoxPathToCerFile.Text = textBoxPathToPfxFile.Text;
                    textBoxPathToCerFile.Text = textBoxPathToCerFile.Text.Replace(".pfx", ".cer");
                }

                // The comparison ignores case. A path that differs from the PFX path counts as the
                // user's own, while an identical one leaves the flag false so the next PFX browse
                // derives a fresh .cer path.
                if (!textBoxPathToCerFile.Text.Equals(textBoxPathToPfxFile.Text, StringComparison.CurrentCultureIgnoreCase))  //If the public and private key is different
                {
                    m_bExportPublicKeyPathUpdated = true;
                    return;
                }

                m_bExportPublicKeyPathUpdated = false;
                return;
            }

            // Unchecking the box clears the path, so a later check starts again from the PFX path.
            textBoxPathToCerFile.Text = string.Empty;
        }



        private void linkLabelLearnMore_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            var coreService = Setup.CoreSrvNode.CoreService;
            var loadin = coreService.LoadinManager.CoreLoadin;
            // The help key is looked up for the core setup process context in the core loadin's
            // help contexts and then opened through the core service.
            string key = loadin.HelpContexts.GetHelpContext(ConsoleNode.CoreSetupProcess);
            coreService.ShowHelp(key);
        }

        #endregion

        #endregion
    }
}
