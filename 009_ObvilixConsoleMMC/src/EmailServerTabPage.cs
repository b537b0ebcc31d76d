/*
 * Edits the SMTP settings of the core configuration: server, port, SSL flag, user and password.
 * RefreshData copies the configuration into the controls, and any edit sets Dirty. OnApply then
 * validates the fields and writes them back through ApplyChanges, which also stores them on the
 * core service client's configuration. The Test button checks the same fields and sends a test
 * email on a worker thread behind a ProgressForm, then shows the result or a timeout message.
 * Cancel and configuration changes throw away edits by reloading from the configuration.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using Microsoft.ManagementConsole;

using Obvilix.Common.Services;
using Obvilix.Console.SDK;
using Obvilix.Console.Common;

namespace Obvilix.Console.MMC
{
    public class EmailServerTabPage : BaseTabPage
    {
        /// <summary>
        /// The cast requires Configuration to be a CoreConfiguration. It is read fresh on every
        /// access, so ApplyChanges writes straight into that object.
        /// </summary>
        internal SmtpServerConfiguration SmtpConfiguration
        {
            get { return ((CoreConfiguration)this.Configuration).SmtpServer; }
        }
        private ConsoleSnapin ConsoleSnapin
        {
            get { return this.ServerNode.SnapIn; }
        }

        public EmailServerTabPage(ScopeNode serverNode, LoadinConfiguration configuration)
            :
            base(serverNode, configuration)
        {
            // InitializeComponent must run first so the controls exist when RefreshData fills
            // them.
            InitializeComponent();
            this.RefreshData();
        }

        public override bool OnApply()
        {
            if (this.Dirty)
            {
                // When every text box is empty, validation is skipped and the empty values are
                // still applied. With an empty port, TryParse fails and the stored port becomes 0.
                if ((!this.IsAllEmptyInputTab()) && (!this.ValidateTabInput()))
                {
                    return false;
                }
                this.ApplyChanges();
            }
            // This line is also reached when nothing was dirty, so an untouched tab returns true.
            this.Dirty = false;
            return true;
        }

        public override bool OnOk()
        {
            return this.OnApply();
        }

        public override void OnCancel()
        {
            this.RefreshData();
        }

        protected override void ConfigChanged()
        {
            this.RefreshData();
        }

        protected override void RefreshData()
        {
            this.txtSmtpServer.Text = this.SmtpConfiguration.SmtpServerName;
            this.txtSmtpPort.Text = this.SmtpConfiguration.SmtpPort.ToString();
            this.chbUseSsl.Checked = this.SmtpConfiguration.UseSSL;
            this.txtSmtpUser.Text = this.SmtpConfiguration.SmtpUser;
            this.txtSmtpPassword.Text = this.SmtpConfiguration.SmtpPassword;

            // Setting Text and Checked above fires the change handlers, which set Dirty to true.
            // Resetting it here stops a fresh load from counting as an edit.
            this.Dirty = false;
        }

        private void ApplyChanges()
        {
            // Server and port are trimmed, but the user name and password are stored as typed,
            // even though validation checked the trimmed user name.
            this.SmtpConfiguration.SmtpServerName = this.txtSmtpServer.Text.Trim();
            int iTmp = 0;
            // The TryParse result is ignored, so text that cannot be parsed gives 0. For example,
            // "25a" would be stored as port 0; validation rejects such text unless all fields were
            // empty.
            Int32.TryParse(this.txtSmtpPort.Text.Trim(), out iTmp);
            this.SmtpConfiguration.SmtpPort = iTmp;
            this.SmtpConfiguration.UseSSL = this.chbUseSsl.Checked;
            this.SmtpConfiguration.SmtpUser = this.txtSmtpUser.Text;
            this.SmtpConfiguration.SmtpPassword = this.txtSmtpPassword.Text;

            // Puts the same SmtpServerConfiguration object back on the core client's configuration
            // after its fields were updated.
            this.CoreClient.Configuration.SmtpServer = this.SmtpConfiguration;
        }

        private bool ValidateTabInput()
        {
            // Checks run in field order and stop at the first failure, so the user sees one
            // message box per attempt.
            if (string.IsNullOrEmpty(this.txtSmtpServer.Text.Trim()))
            {
                this.ConsoleSnapin.ShowMessageBox(ConsoleResourceMgr.GetString("tag_est_PromptEnterSmtpServerName"),
                                                        ConsoleResourceMgr.GetString("tag_est_ValidationErrorDlgTitle"),
                                                        MessageBoxButtons.OK,
                                                        MessageBoxIcon.Information);
                return false;
            }
            int iTmp = 0;
            // There is no range check, so 0 or -5 passes here. SmtpClient then rejects a
            // non-positive port during the test, and that exception becomes the failure message.
            if ((string.IsNullOrEmpty(this.txtSmtpPort.Text.Trim())) || (!Int32.TryParse(this.txtSmtpPort.Text, out iTmp)))
            {
                this.ConsoleSnapin.ShowMessageBox(ConsoleResourceMgr.GetString("tag_est_PromptEnterSmtpServerPort"),
                                                        ConsoleResourceMgr.GetString("tag_est_ValidationErrorDlgTitle"),
                                                        MessageBoxButtons.OK,
                                                        MessageBoxIcon.Information);
                return false;
            }
            // The user name must look like an email address because the test message is sent to
            // it.
            if ((string.IsNullOrEmpty(this.txtSmtpUser.Text.Trim())) || (!this.IsValidEmail(this.txtSmtpUser.Text.Trim())))
            {
                this.ConsoleSnapin.ShowMessageBox(ConsoleResourceMgr.GetString("tag_est_PromptEnterSmtpUserName"),
                                                        ConsoleResourceMgr.GetString("tag_est_ValidationErrorDlgTitle"),
                                                        MessageBoxButtons.OK,
                                                        MessageBoxIcon.Information);
                return false;
            }
            // The password is not trimmed, so a single space counts as entered.
            if (string.IsNullOrEmpty(this.txtSmtpPassword.Text))
            {
                this.ConsoleSnapin.ShowMessageBox(ConsoleResourceMgr.GetString("tag_est_PromptEnterSmtpPassword"),
                                                        ConsoleResourceMgr.GetString("tag_est_ValidationErrorDlgTitle"),
                                                        MessageBoxButtons.OK,
                                                        MessageBoxIcon.Information);
                return false;
            }
            return true;
        }

        private bool IsAllEmptyInputTab()
        {
            // Uses untrimmed text, so whitespace in any box makes the tab non-empty and forces
            // full validation. The SSL checkbox is not considered.
            if ((string.IsNullOrEmpty(this.txtSmtpServer.Text)) &&
                (string.IsNullOrEmpty(this.txtSmtpPort.Text)) &&
                (string.IsNullOrEmpty(this.txtSmtpUser.Text)) &&
                (string.IsNullOrEmpty(this.txtSmtpPassword.Text)))
            {
                return true;
            }

            return false;
        }

        private void txtSmtpServer_TextChanged(object sender, EventArgs e)
        {
            this.Dirty = true;
        }

        private void txtSmtpPort_TextChanged(object sender, EventArgs e)
        {
            this.Dirty = true;
        }

        private void chbUseSsl_CheckedChanged(object sender, EventArgs e)
        {
            this.Dirty = true;
        }

        private void txtSmtpUser_TextChanged(object sender, EventArgs e)
        {
            this.Dirty = true;
        }

        private void txtSmtpPassword_TextChanged(object sender, EventArgs e)
        {
            this.Dirty = true;
        }

        private void btnTest_Click(object sender, EventArgs e)
        {
            if (!this.ValidateTabInput())
                return;
            this.TestSmtpConnection();
        }
        
        /// <summary>
        /// ShowDialog blocks until one of three handlers closes the progress form. Completed stores
        /// the worker's result, and Timed stores a timeout message and aborts the worker thread.
        /// OnCancel sets canceled so that no result is shown.
        /// </summary>
        private void TestSmtpConnection()
        {
            var message = string.Empty;
            System.Threading.Thread testSmtpThread = null;
            bool canceled = false;

            ProgressForm progress = new ProgressForm(ConsoleResourceMgr.GetString("tag_est_ValidateSMTPCaption"), ConsoleResourceMgr.GetString("tag_est_ValidateSMTPMessage"), 60, true);
            progress.SetButtons(false, true);

            progress.LongThread = delegate(object sender, System.ComponentModel.DoWorkEventArgs args)
            {
                // The worker saves its own thread so the Timed handler can abort it.
                testSmtpThread = System.Threading.Thread.CurrentThread;

                args.Result = this.ValidateSMTPConnection();
            };
            progress.Timed = delegate(object sender, EventArgs args)
            {
                message = ConsoleResourceMgr.GetString("tag_est_TestEmailSentTimeOut");
                if (progress.Visible)
                    progress.Close();

                if (!progress.IsDisposed)
                    progress.Dispose();

                if (testSmtpThread != null)
                    testSmtpThread.Abort();
            };
            progress.Completed = delegate(object sender, System.ComponentModel.RunWorkerCompletedEventArgs args)
            {
                if (args.Result != null)
                    message = args.Result.ToString();

                progress.Close();
                progress.Dispose();
                progress = null;
            };
            progress.OnCancel += new ProgressForm.CancelThreadDelegate(
            delegate(object sender, EventArgs args)
            {
                progress.Close();
                progress.Dispose();
                canceled = true;
            });
            progress.ShowDialog();

            // A canceled test shows nothing. Otherwise message holds the worker's result, or the
            // timeout text if Timed ran.
            if (canceled)
                return;
            this.ConsoleSnapin.ShowMessageBox(message,
                                            ConsoleResourceMgr.GetString("tag_est_EmailServerSetup"),
                                            MessageBoxButtons.OK,
                                            MessageBoxIcon.Information);


        }

        /// <summary>
        /// Any exception raised in the try block, whether from port parsing, client setup or
        /// sending, is caught and returned as the formatted failure text with the exception
        /// message.
        /// </summary>
        private string ValidateSMTPConnection()
        {
            try
            {
                System.Net.Mail.SmtpClient client = new System.Net.Mail.SmtpClient();
                client.Host = this.txtSmtpServer.Text.Trim();
                client.Port = Int32.Parse(this.txtSmtpPort.Text.Trim());
                client.EnableSsl = this.chbUseSsl.Checked;
                System.Net.NetworkCredential theCredential = new System.Net.NetworkCredential();
                theCredential.UserName = this.txtSmtpUser.Text.Trim();
                theCredential.Password = this.txtSmtpPassword.Text;
                client.Credentials = theCredential;

                var emailManager = new EmailManager();
                emailManager.ConfigureSmtpServerInfo(client);
                
                var recipient = emailManager.CreateEmailRecipient();
                // The test message is addressed to the SMTP user name itself.
                recipient.RecipientAddress = txtSmtpUser.Text.Trim();
                
                var coreMessage = emailManager.CreateEmailMessage();
                coreMessage.Subject = "Obvilix Core test";
                coreMessage.Body = "Obvilix Core has sent you a test email via SMTP.";
                coreMessage.Recipients = new EmailRecipient[]{recipient};

                emailManager.SendEmailMessage(coreMessage, SendMethod.SMTP);
            }
            catch (Exception exp)
            {
                return string.Format(ConsoleResourceMgr.GetString("tag_est_TestEmailSentFailed"), exp.Message.Trim());
            }
            return ConsoleResourceMgr.GetString("tag_est_TestEmailSentSuceessfully");
        }

        private bool IsValidEmail(string email)
        {
            Regex re = new Regex(@"^(?!\.)(""([^""\r\\]|\\[""\r\\])*""|([-a-z0-9!#$%&'*+/=?^_`{|}~]|(?<!\.)\.)*)(?<!\.)@[a-z0-9][\w\.-]*[a-z0-9]\.[a-z][a-z\.]*[a-z]$", RegexOptions.IgnoreCase);
            return re.IsMatch(email);
        }

        #region Dispose
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EmailServerTabPage));
            this.lblSmtpServer = new System.Windows.Forms.Label();
            this.txtSmtpServer = new System.Windows.Forms.TextBox();
            this.txtSmtpPort = new System.Windows.Forms.TextBox();
            this.lblSmtpPort = new System.Windows.Forms.Label();
            this.chbUseSsl = new System.Windows.Forms.CheckBox();
            this.txtSmtpPassword = new System.Windows.Forms.TextBox();
            this.lblSmtpPassword = new System.Windows.Forms.Label();
            this.txtSmtpUser = new System.Windows.Forms.TextBox();
            this.lblSmtpUser = new System.Windows.Forms.Label();
            this.btnTest = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblSmtpServer
            // 
            resources.ApplyResources(this.lblSmtpServer, "lblSmtpServer");
            this.lblSmtpServer.Name = "lblSmtpServer";
            // 
            // txtSmtpServer
            // 
            resources.ApplyResources(this.txtSmtpServer, "txtSmtpServer");
            this.txtSmtpServer.Name = "txtSmtpServer";
            this.txtSmtpServer.TextChanged += new System.EventHandler(this.txtSmtpServer_TextChanged);
            // 
            // txtSmtpPort
            // 
            resources.ApplyResources(this.txtSmtpPort, "txtSmtpPort");
            this.txtSmtpPort.Name = "txtSmtpPort";
            this.txtSmtpPort.TextChanged += new System.EventHandler(this.txtSmtpPort_TextChanged);
            // 
            // lblSmtpPort
            // 
            resources.ApplyResources(this.lblSmtpPort, "lblSmtpPort");
            this.lblSmtpPort.Name = "lblSmtpPort";
            // 
            // chbUseSsl
            // 
            resources.ApplyResources(this.chbUseSsl, "chbUseSsl");
            this.chbUseSsl.Name = "chbUseSsl";
            this.chbUseSsl.UseVisualStyleBackColor = true;
            this.chbUseSsl.CheckedChanged += new System.EventHandler(this.chbUseSsl_CheckedChanged);
            // 
            // txtSmtpPassword
            // 
            resources.ApplyResources(this.txtSmtpPassword, "txtSmtpPassword");
            this.txtSmtpPassword.Name = "txtSmtpPassword";
            this.txtSmtpPassword.TextChanged += new System.EventHandler(this.txtSmtpPassword_TextChanged);
            // 
            // lblSmtpPassword
            // 
            resources.ApplyResources(this.lblSmtpPassword, "lblSmtpPassword");
            this.lblSmtpPassword.Name = "lblSmtpPassword";
            // 
            // txtSmtpUser
            // 
            resources.ApplyResources(this.txtSmtpUser, "txtSmtpUser");
            this.txtSmtpUser.Name = "txtSmtpUser";
            this.txtSmtpUser.TextChanged += new System.EventHandler(this.txtSmtpUser_TextChanged);
            // 
            // lblSmtpUser
            // 
            resources.ApplyResources(this.lblSmtpUser, "lblSmtpUser");
            this.lblSmtpUser.Name = "lblSmtpUser";
            // 
            // btnTest
            // 
            resources.ApplyResources(this.btnTest, "btnTest");
            this.btnTest.Name = "btnTest";
            this.btnTest.UseVisualStyleBackColor = true;
            this.btnTest.Click += new System.EventHandler(this.btnTest_Click);
            // 
            // EmailServerTabPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.btnTest);
            this.Controls.Add(this.txtSmtpPassword);
            this.Controls.Add(this.lblSmtpPassword);
            this.Controls.Add(this.txtSmtpUser);
            this.Controls.Add(this.lblSmtpUser);
            this.Controls.Add(this.chbUseSsl);
            this.Controls.Add(this.txtSmtpPort);
            this.Controls.Add(this.lblSmtpPort);
            this.Controls.Add(this.txtSmtpServer);
            this.Controls.Add(this.lblSmtpServer);
            this.Name = "EmailServerTabPage";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.ComponentModel.IContainer components;
        private Label lblSmtpServer;
        private TextBox txtSmtpServer;
        private TextBox txtSmtpPort;
        private Label lblSmtpPort;
        private CheckBox chbUseSsl;
        private TextBox txtSmtpPassword;
        private Label lblSmtpPassword;
        private TextBox txtSmtpUser;
        private Label lblSmtpUser;
        private Button btnTest;

        #endregion
    }
}
