namespace Obvilix.Console.MMC
{
    partial class ImportCertificatePropertiesControl
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ImportCertificatePropertiesControl));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.btnBrowseImport = new System.Windows.Forms.Button();
            this.lblWrongPassword = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.textBoxPassword = new System.Windows.Forms.TextBox();
            this.textBoxImportFilePath = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.lblImportedFileErr = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.lblExportedFileErr = new System.Windows.Forms.Label();
            this.btnBrowseExport = new System.Windows.Forms.Button();
            this.textBoxExportFilepath = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.checkBoxExportPublicKey = new System.Windows.Forms.CheckBox();
            this.openFileDlg = new System.Windows.Forms.OpenFileDialog();
            this.savePublicKeyFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.AccessibleDescription = null;
            this.groupBox1.AccessibleName = null;
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.BackgroundImage = null;
            this.groupBox1.Controls.Add(this.btnBrowseImport);
            this.groupBox1.Controls.Add(this.lblWrongPassword);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.textBoxPassword);
            this.groupBox1.Controls.Add(this.textBoxImportFilePath);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.lblImportedFileErr);
            this.groupBox1.Font = null;
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // btnBrowseImport
            // 
            this.btnBrowseImport.AccessibleDescription = null;
            this.btnBrowseImport.AccessibleName = null;
            resources.ApplyResources(this.btnBrowseImport, "btnBrowseImport");
            this.btnBrowseImport.BackgroundImage = null;
            this.btnBrowseImport.Font = null;
            this.btnBrowseImport.Name = "btnBrowseImport";
            this.btnBrowseImport.UseVisualStyleBackColor = true;
            this.btnBrowseImport.Click += new System.EventHandler(this.btnBrowseImport_Click);
            // 
            // lblWrongPassword
            // 
            this.lblWrongPassword.AccessibleDescription = null;
            this.lblWrongPassword.AccessibleName = null;
            resources.ApplyResources(this.lblWrongPassword, "lblWrongPassword");
            this.lblWrongPassword.Font = null;
            this.lblWrongPassword.ForeColor = System.Drawing.Color.Red;
            this.lblWrongPassword.Name = "lblWrongPassword";
            // 
            // label2
            // 
            this.label2.AccessibleDescription = null;
            this.label2.AccessibleName = null;
            resources.ApplyResources(this.label2, "label2");
            this.label2.Font = null;
            this.label2.Name = "label2";
            // 
            // textBoxPassword
            // 
            this.textBoxPassword.AccessibleDescription = null;
            this.textBoxPassword.AccessibleName = null;
            resources.ApplyResources(this.textBoxPassword, "textBoxPassword");
            this.textBoxPassword.BackgroundImage = null;
            this.textBoxPassword.Font = null;
            this.textBoxPassword.Name = "textBoxPassword";
            this.textBoxPassword.Validating += new System.ComponentModel.CancelEventHandler(this.textBoxPassword_Validating);
            // 
            // textBoxImportFilePath
            // 
            this.textBoxImportFilePath.AccessibleDescription = null;
            this.textBoxImportFilePath.AccessibleName = null;
            resources.ApplyResources(this.textBoxImportFilePath, "textBoxImportFilePath");
            this.textBoxImportFilePath.BackgroundImage = null;
            this.textBoxImportFilePath.Font = null;
            this.textBoxImportFilePath.Name = "textBoxImportFilePath";
            this.textBoxImportFilePath.Validating += new System.ComponentModel.CancelEventHandler(this.textBoxImportFilePath_Validating);
            // 
            // label1
            // 
            this.label1.AccessibleDescription = null;
            this.label1.AccessibleName = null;
            resources.ApplyResources(this.label1, "label1");
            this.label1.Font = null;
            this.label1.Name = "label1";
            // 
            // lblImportedFileErr
            // 
            this.lblImportedFileErr.AccessibleDescription = null;
            this.lblImportedFileErr.AccessibleName = null;
            resources.ApplyResources(this.lblImportedFileErr, "lblImportedFileErr");
            this.lblImportedFileErr.Font = null;
            this.lblImportedFileErr.ForeColor = System.Drawing.Color.Red;
            this.lblImportedFileErr.Name = "lblImportedFileErr";
            // 
            // groupBox2
            // 
            this.groupBox2.AccessibleDescription = null;
            this.groupBox2.AccessibleName = null;
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.BackgroundImage = null;
            this.groupBox2.Controls.Add(this.lblExportedFileErr);
            this.groupBox2.Controls.Add(this.btnBrowseExport);
            this.groupBox2.Controls.Add(this.textBoxExportFilepath);
            this.groupBox2.Controls.Add(this.label3);
            this.groupBox2.Controls.Add(this.checkBoxExportPublicKey);
            this.groupBox2.Font = null;
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // lblExportedFileErr
            // 
            this.lblExportedFileErr.AccessibleDescription = null;
            this.lblExportedFileErr.AccessibleName = null;
            resources.ApplyResources(this.lblExportedFileErr, "lblExportedFileErr");
            this.lblExportedFileErr.Font = null;
            this.lblExportedFileErr.ForeColor = System.Drawing.Color.Red;
            this.lblExportedFileErr.Name = "lblExportedFileErr";
            // 
            // btnBrowseExport
            // 
            this.btnBrowseExport.AccessibleDescription = null;
            this.btnBrowseExport.AccessibleName = null;
            resources.ApplyResources(this.btnBrowseExport, "btnBrowseExport");
            this.btnBrowseExport.BackgroundImage = null;
            this.btnBrowseExport.Font = null;
            this.btnBrowseExport.Name = "btnBrowseExport";
            this.btnBrowseExport.UseVisualStyleBackColor = true;
            this.btnBrowseExport.Click += new System.EventHandler(this.btnBrowseExport_Click_1);
            // 
            // textBoxExportFilepath
            // 
            this.textBoxExportFilepath.AccessibleDescription = null;
            this.textBoxExportFilepath.AccessibleName = null;
            resources.ApplyResources(this.textBoxExportFilepath, "textBoxExportFilepath");
            this.textBoxExportFilepath.BackgroundImage = null;
            this.textBoxExportFilepath.Font = null;
            this.textBoxExportFilepath.Name = "textBoxExportFilepath";
            this.textBoxExportFilepath.Validating += new System.ComponentModel.CancelEventHandler(this.textBoxExportFilepath_Validating);
            // 
            // label3
            // 
            this.label3.AccessibleDescription = null;
            this.label3.AccessibleName = null;
            resources.ApplyResources(this.label3, "label3");
            this.label3.Font = null;
            this.label3.Name = "label3";
            // 
            // checkBoxExportPublicKey
            // 
            this.checkBoxExportPublicKey.AccessibleDescription = null;
            this.checkBoxExportPublicKey.AccessibleName = null;
            resources.ApplyResources(this.checkBoxExportPublicKey, "checkBoxExportPublicKey");
            this.checkBoxExportPublicKey.BackgroundImage = null;
            this.checkBoxExportPublicKey.Checked = true;
            this.checkBoxExportPublicKey.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxExportPublicKey.Font = null;
            this.checkBoxExportPublicKey.Name = "checkBoxExportPublicKey";
            this.checkBoxExportPublicKey.UseVisualStyleBackColor = true;
            this.checkBoxExportPublicKey.CheckedChanged += new System.EventHandler(this.checkBoxExportPublicKey_CheckedChanged);
            // 
            // openFileDlg
            // 
            resources.ApplyResources(this.openFileDlg, "openFileDlg");
            // 
            // savePublicKeyFileDialog
            // 
            resources.ApplyResources(this.savePublicKeyFileDialog, "savePublicKeyFileDialog");
            // 
            // ImportCertificatePropertiesControl
            // 
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = null;
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Font = null;
            this.Name = "ImportCertificatePropertiesControl";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.TextBox textBoxPassword;
        private System.Windows.Forms.Button btnBrowseImport;
        private System.Windows.Forms.TextBox textBoxImportFilePath;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.CheckBox checkBoxExportPublicKey;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button btnBrowseExport;
        private System.Windows.Forms.TextBox textBoxExportFilepath;
        private System.Windows.Forms.Label lblImportedFileErr;
        private System.Windows.Forms.Label lblExportedFileErr;
        private System.Windows.Forms.Label lblWrongPassword;
        private System.Windows.Forms.OpenFileDialog openFileDlg;
        private System.Windows.Forms.SaveFileDialog savePublicKeyFileDialog;
    }
}
