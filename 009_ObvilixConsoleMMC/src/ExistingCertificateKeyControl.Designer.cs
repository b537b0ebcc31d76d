namespace Obvilix.Console.MMC
{
    partial class ExistingCertificateKeyControl
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExistingCertificateKeyControl));
            this.openFileDlg = new System.Windows.Forms.OpenFileDialog();
            this.savePublicKeyFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.buttonBrowseCerFile = new System.Windows.Forms.Button();
            this.textBoxPathToCerFile = new System.Windows.Forms.TextBox();
            this.checkBoxExportPublicKey = new System.Windows.Forms.CheckBox();
            this.textBoxPassword = new System.Windows.Forms.TextBox();
            this.labelCertificatePassword = new System.Windows.Forms.Label();
            this.buttonBrowsePfxFile = new System.Windows.Forms.Button();
            this.textBoxPathToPfxFile = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.labelExistingCertificarteKey = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // openFileDlg
            // 
            resources.ApplyResources(this.openFileDlg, "openFileDlg");
            // 
            // savePublicKeyFileDialog
            // 
            resources.ApplyResources(this.savePublicKeyFileDialog, "savePublicKeyFileDialog");
            // 
            // buttonBrowseCerFile
            // 
            resources.ApplyResources(this.buttonBrowseCerFile, "buttonBrowseCerFile");
            this.buttonBrowseCerFile.Name = "buttonBrowseCerFile";
            this.buttonBrowseCerFile.UseVisualStyleBackColor = true;
            this.buttonBrowseCerFile.Click += new System.EventHandler(this.buttonBrowseCerFile_Click);
            // 
            // textBoxPathToCerFile
            // 
            resources.ApplyResources(this.textBoxPathToCerFile, "textBoxPathToCerFile");
            this.textBoxPathToCerFile.Name = "textBoxPathToCerFile";
            // 
            // checkBoxExportPublicKey
            // 
            resources.ApplyResources(this.checkBoxExportPublicKey, "checkBoxExportPublicKey");
            this.checkBoxExportPublicKey.Checked = true;
            this.checkBoxExportPublicKey.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxExportPublicKey.Name = "checkBoxExportPublicKey";
            this.checkBoxExportPublicKey.UseVisualStyleBackColor = true;
            this.checkBoxExportPublicKey.CheckedChanged += new System.EventHandler(this.checkBoxExportPublicKey_CheckedChanged);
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
            this.buttonBrowsePfxFile.Click += new System.EventHandler(this.buttonBrowsePfxFile_Click);
            // 
            // textBoxPathToPfxFile
            // 
            resources.ApplyResources(this.textBoxPathToPfxFile, "textBoxPathToPfxFile");
            this.textBoxPathToPfxFile.Name = "textBoxPathToPfxFile";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // linkLabel1
            // 
            resources.ApplyResources(this.linkLabel1, "linkLabel1");
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.TabStop = true;
            this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelLearnMore_LinkClicked);
            // 
            // textBox1
            // 
            resources.ApplyResources(this.textBox1, "textBox1");
            this.textBox1.BackColor = System.Drawing.SystemColors.Control;
            this.textBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBox1.Name = "textBox1";
            this.textBox1.ReadOnly = true;
            this.textBox1.TabStop = false;
            // 
            // labelExistingCertificarteKey
            // 
            resources.ApplyResources(this.labelExistingCertificarteKey, "labelExistingCertificarteKey");
            this.labelExistingCertificarteKey.Name = "labelExistingCertificarteKey";
            // 
            // ExistingCertificateKeyControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.buttonBrowseCerFile);
            this.Controls.Add(this.textBoxPathToCerFile);
            this.Controls.Add(this.checkBoxExportPublicKey);
            this.Controls.Add(this.textBoxPassword);
            this.Controls.Add(this.labelCertificatePassword);
            this.Controls.Add(this.buttonBrowsePfxFile);
            this.Controls.Add(this.textBoxPathToPfxFile);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.linkLabel1);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.labelExistingCertificarteKey);
            this.Name = "ExistingCertificateKeyControl";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.OpenFileDialog openFileDlg;
        private System.Windows.Forms.SaveFileDialog savePublicKeyFileDialog;
        private System.Windows.Forms.Button buttonBrowseCerFile;
        private System.Windows.Forms.TextBox textBoxPathToCerFile;
        private System.Windows.Forms.CheckBox checkBoxExportPublicKey;
        private System.Windows.Forms.TextBox textBoxPassword;
        private System.Windows.Forms.Label labelCertificatePassword;
        private System.Windows.Forms.Button buttonBrowsePfxFile;
        private System.Windows.Forms.TextBox textBoxPathToPfxFile;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.LinkLabel linkLabel1;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.Label labelExistingCertificarteKey;
    }
}
