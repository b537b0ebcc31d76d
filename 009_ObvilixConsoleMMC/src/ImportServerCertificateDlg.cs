/*
 * Shows the name and thumbprint of a certificate the caller requires and lets the user pick a .cer
 * file. The file is installed into LocalMachine\TrustedPeople only when its name and thumbprint
 * exactly match the ones shown. The Import click reads the file through GenerateCertificateInfo
 * into two fields, and IsCertificateValid compares those fields with the read-only text boxes.
 * ImportCertificate then stores the file, and success closes the dialog with OK.
 */
using Obvilix.Common.CertificateManager;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;

namespace Obvilix.Console.MMC
{
    public class ImportServerCertificateDlg : CoreForm
    {
        private IContainer components;
        private Button button_Import;
        private TextBox textBoxCertificate;
        private Label label1;
        private Label label2;
        public TextBox textBoxThumbprint;
        private Label label4;
        private Button button_Cancel;
        private Label label3;
        private Label label5;

        /// <summary>
        /// The required values fill read-only text boxes, which become the reference for
        /// IsCertificateValid.
        /// </summary>
        public ImportServerCertificateDlg(string reqCertName, string reqCertThumb)
        {
            InitializeComponent();
            this.textBoxCertificate.Text = reqCertName;
            this.textBoxThumbprint.Text = reqCertThumb;
        }

        /// <summary>
        /// A mismatch shows only the invalid-certificate message. A matching file that fails to
        /// store shows the import error first and then the invalid-certificate message, because
        /// success stays false.
        /// </summary>
        private void button_Import_Click(object sender, EventArgs e)
        {
            bool success = false;

            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "Certificate files (*.cer)|*.cer";
            ofd.RestoreDirectory = true;
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                string certFile = ofd.FileName;
                try
                {
                    GenerateCertificateInfo(certFile);
                }
                catch (Exception)
                {
                    // Clearing both fields makes the comparison fail, because Equals against null
                    // is false.
                    m_ImportedCertName = null;
                    m_ImportedThumbprint = null;
                }
                if (IsCertificateValid())
                {
                    success = ImportCertificate(certFile);

                    if (!success)
                    {
                        string errorMessage = String.Format(ConsoleResourceMgr.GetString("tag_cs_ImportCertificateRrror"), certFile);
                        string errorTitle = ConsoleResourceMgr.GetString("tag_cs_ImportCertificateErrorCaption");
                        MessageBox.Show(errorMessage, errorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }

                if (success)
                {
                    this.DialogResult = DialogResult.OK;
                    this.Close();
                }
                else
                {
                    string message = ConsoleResourceMgr.GetString("tag_cs_InvalidCertificateError");
                    string title = ConsoleResourceMgr.GetString("tag_cs_ImportCertificateErrorCaption");
                    MessageBox.Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private string m_ImportedThumbprint;
        private string m_ImportedCertName;

        private void GenerateCertificateInfo(string certFile)
        {
            // An empty path leaves the fields holding values from the previous file.
            if (certFile != null && certFile != String.Empty)
            {
                // A null password is passed because a .cer file holds no private key.
                CertificateManager certMgr = new CertificateManager(certFile, null, false);
                m_ImportedCertName = certMgr.CertificateName;
                m_ImportedThumbprint = certMgr.CertificateThumbPrint;
            }
        }

        private bool IsCertificateValid()
        {
            // string.Equals is ordinal and case-sensitive, so a thumbprint of "ab12" does not
            // match "AB12".
            if (this.textBoxCertificate.Text.Equals(m_ImportedCertName) && this.textBoxThumbprint.Text.Equals(m_ImportedThumbprint))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Loads the file a second time rather than reusing the earlier manager; any exception
        /// becomes false.
        /// </summary>
        private bool ImportCertificate(string certFile)
        {
            try
            {
                CertificateManager certMgr = new CertificateManager(certFile, null, false);
                certMgr.StoreCertificate(StoreName.TrustedPeople, StoreLocation.LocalMachine);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void button_Cancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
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
        /// Both text boxes are read-only and out of the tab order, so the user cannot edit the
        /// required values.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ImportServerCertificateDlg));
            this.button_Import = new Button();
            this.textBoxCertificate = new TextBox();
            this.textBoxThumbprint = new TextBox();
            this.label1 = new Label();
            this.label2 = new Label();
            this.label4 = new Label();
            this.button_Cancel = new Button();
            this.label3 = new Label();
            this.label5 = new Label();
            this.SuspendLayout();
            // 
            // button_Import
            // 
            this.button_Import.AccessibleDescription = null;
            this.button_Import.AccessibleName = null;
            resources.ApplyResources(this.button_Import, "button_Import");
            this.button_Import.BackgroundImage = null;
            this.button_Import.Font = null;
            this.button_Import.Name = "button_Import";
            this.button_Import.UseVisualStyleBackColor = true;
            this.button_Import.Click += new EventHandler(this.button_Import_Click);
            // 
            // textBoxCertificate
            // 
            this.textBoxCertificate.AccessibleDescription = null;
            this.textBoxCertificate.AccessibleName = null;
            resources.ApplyResources(this.textBoxCertificate, "textBoxCertificate");
            this.textBoxCertificate.BackgroundImage = null;
            this.textBoxCertificate.Font = null;
            this.textBoxCertificate.Name = "textBoxCertificate";
            this.textBoxCertificate.ReadOnly = true;
            this.textBoxCertificate.TabStop = false;
            // 
            // textBoxThumbprint
            // 
            this.textBoxThumbprint.AccessibleDescription = null;
            this.textBoxThumbprint.AccessibleName = null;
            resources.ApplyResources(this.textBoxThumbprint, "textBoxThumbprint");
            this.textBoxThumbprint.BackgroundImage = null;
            this.textBoxThumbprint.Font = null;
            this.textBoxThumbprint.Name = "textBoxThumbprint";
            this.textBoxThumbprint.ReadOnly = true;
            this.textBoxThumbprint.TabStop = false;
            // 
            // label1
            // 
            this.label1.AccessibleDescription = null;
            this.label1.AccessibleName = null;
            resources.ApplyResources(this.label1, "label1");
            this.label1.Font = null;
            this.label1.Name = "label1";
            // 
            // label2
            // 
            this.label2.AccessibleDescription = null;
            this.label2.AccessibleName = null;
            resources.ApplyResources(this.label2, "label2");
            this.label2.Font = null;
            this.label2.Name = "label2";
            // 
            // label4
            // 
            this.label4.AccessibleDescription = null;
            this.label4.AccessibleName = null;
            resources.ApplyResources(this.label4, "label4");
            this.label4.Font = null;
            this.label4.Name = "label4";
            // 
            // button_Cancel
            // 
            this.button_Cancel.AccessibleDescription = null;
            this.button_Cancel.AccessibleName = null;
            resources.ApplyResources(this.button_Cancel, "button_Cancel");
            this.button_Cancel.BackgroundImage = null;
            this.button_Cancel.Font = null;
            this.button_Cancel.Name = "button_Cancel";
            this.button_Cancel.UseVisualStyleBackColor = true;
            this.button_Cancel.Click += new EventHandler(this.button_Cancel_Click);
            // 
            // label3
            // 
            this.label3.AccessibleDescription = null;
            this.label3.AccessibleName = null;
            resources.ApplyResources(this.label3, "label3");
            this.label3.Font = null;
            this.label3.Name = "label3";
            // 
            // label5
            // 
            this.label5.AccessibleDescription = null;
            this.label5.AccessibleName = null;
            resources.ApplyResources(this.label5, "label5");
            this.label5.Font = null;
            this.label5.Name = "label5";
            // 
            // ImportServerCertificateDlg
            // 
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackgroundImage = null;
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.button_Cancel);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.button_Import);
            this.Controls.Add(this.textBoxCertificate);
            this.Controls.Add(this.textBoxThumbprint);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Font = null;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ImportServerCertificateDlg";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
