/*
 * A setup wizard step that asks for a certificate name, prefilled from a resource string. On Next,
 * if this step is in the skip list it moves straight to the database connection step. Otherwise it
 * checks the trimmed name: first its format, then that no certificate with that name is already in
 * the My or TrustedPeople store. A valid name is recorded in CertificateName and the wizard moves
 * to the certificate keys step; a failed check shows an error box and the wizard stays on this
 * step.
 */
using System;
using System.Windows.Forms;
using System.Security.Cryptography.X509Certificates;

namespace Obvilix.Console.MMC
{
    public class CreateNewCertificateControl : CoreSetupStateBase
    {
        /// <summary>
        /// Set only in Next after validation passes, and always trimmed; it stays null until then,
        /// and a skipped step leaves any earlier value unchanged.
        /// </summary>
        public string CertificateName { get; private set; }

        public CreateNewCertificateControl(CoreSetupStepsNames name, CoreSetupForm setup)
            : base(name, setup)
        {
            InitializeComponent();
            StepDisplayName = labelTitle.Text;
            this.textBoxCertificateName.Text = Obvilix.Console.Common.ConsoleResourceMgr.GetString("tag_cs_DefaultCertificateName");
        }

        public override void Next()
        {
            Tracer.Trace("In CreateNewCertificateControl::Next");

            // The skip check comes first, so a skipped step never validates, shows errors or
            // records a name.
            if (Setup.SkipStepList.Contains(CoreSetupStepsNames.CreateNewCertificate))
            {
                Setup.CurrentState = Setup.DatabaseConnectionState;
                // Return since we just need to skip this step
                return;
            }


            if (ValidateCertificateName())
            {
                base.Next();
                // Record user certificate name selection
                CertificateName = textBoxCertificateName.Text.Trim();

                Setup.CurrentState = Setup.CertificateKeysState;
            }
        }


        /// <summary>
        /// Stops at the first failing check, shows one error box and returns false. The store
        /// lookups run only for a well-formed name. A name found in either store counts as taken,
        /// so a name that is only in TrustedPeople is rejected too.
        /// </summary>
        private bool ValidateCertificateName()
        {
            string ErrorMessage = string.Empty;
            if (!CertificateKeysExecution.ValidateCertificateName(textBoxCertificateName.Text.Trim()))
            {
                ErrorMessage = Obvilix.Console.Common.ConsoleResourceMgr.GetString("tag_cs_InvalidCertificateNameFormat");
                Setup.OwnerSnapin.ShowMessageBox(ErrorMessage,
                                                 "Obvilix Core Setup",
                                                 MessageBoxButtons.OK,
                                                 MessageBoxIcon.Error);
                return false;
            }

            // Both lookups use the trimmed text, the same value that Next later stores.
            if (CertificateKeysExecution.CheckCertificateNameExistsInCertificateStore(
                textBoxCertificateName.Text.Trim(),
                StoreName.My) ||
                CertificateKeysExecution.CheckCertificateNameExistsInCertificateStore(
                textBoxCertificateName.Text.Trim(),
                StoreName.TrustedPeople))
            {
                ErrorMessage = Obvilix.Console.Common.ConsoleResourceMgr.GetString("tag_cs_CertificateNameAlreadyExists");
                Setup.OwnerSnapin.ShowMessageBox(ErrorMessage,
                                                 "Obvilix Core Setup",
                                                 MessageBoxButtons.OK,
                                                 MessageBoxIcon.Error);
                return false;
            }

            return true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private System.ComponentModel.IContainer components = null;

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CreateNewCertificateControl));
            this.textBoxCertificateName = new System.Windows.Forms.TextBox();
            this.labelCertificateName = new System.Windows.Forms.Label();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.labelTitle = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // textBoxCertificateName
            // 
            resources.ApplyResources(this.textBoxCertificateName, "textBoxCertificateName");
            this.textBoxCertificateName.Name = "textBoxCertificateName";
            // 
            // labelCertificateName
            // 
            resources.ApplyResources(this.labelCertificateName, "labelCertificateName");
            this.labelCertificateName.Name = "labelCertificateName";
            // 
            // textBox1
            // 
            this.textBox1.BackColor = System.Drawing.SystemColors.Control;
            this.textBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(this.textBox1, "textBox1");
            this.textBox1.Name = "textBox1";
            this.textBox1.ReadOnly = true;
            this.textBox1.TabStop = false;
            // 
            // labelTitle
            // 
            resources.ApplyResources(this.labelTitle, "labelTitle");
            this.labelTitle.Name = "labelTitle";
            // 
            // CreateNewCertificateControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.textBoxCertificateName);
            this.Controls.Add(this.labelCertificateName);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.labelTitle);
            this.Name = "CreateNewCertificateControl";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.TextBox textBoxCertificateName;
        private System.Windows.Forms.Label labelCertificateName;
        /// <summary>
        /// Read-only, borderless, painted in the control colour and skipped by Tab, so it shows as
        /// static text.
        /// </summary>
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.Label labelTitle;

        #endregion
    }
}
