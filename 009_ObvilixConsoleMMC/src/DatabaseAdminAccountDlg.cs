/*
 * Shows a fixed-size dialog that collects a database administrator login, using either Windows or
 * SQL Server authentication, and checks it against the host and instance given to the constructor.
 * The OK and Test buttons both run ValidateForm. It checks the fields, qualifies a bare Windows
 * name with the local machine name, tests the connection through the core client's
 * DatabaseManager, and then requires sysadmin rights. Only a successful OK copies the fields into
 * m_authInfo and closes with DialogResult.OK, which callers read through DatabaseAdminAuthInfo.
 * Cancel closes without touching it.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using System.Resources;

namespace Obvilix.Console.MMC
{
    internal class DatabaseAdminAccountDlg : CoreForm
    {
        CoreServiceClient m_coreClient;
        private System.ComponentModel.IContainer components = null;
        private Button button_Ok;
        private Button button_Cancel;
        private Label label_UserName;
        private TextBox textBoxLoginID;
        private Label label_Password;
        private TextBox textBox_Password;
        private RadioButton radioButton_AuthWindows;
        private RadioButton radioButton_AuthSqlServer;
        private Label lblTitle;
        private Button btnTest;
        /// <summary>
        /// Stays a default-constructed instance unless OK passes validation, so after Cancel
        /// callers get an object with no user, password or SQL flag set.
        /// </summary>
        private Obvilix.Common.Services.AuthenticationInfo m_authInfo = new Obvilix.Common.Services.AuthenticationInfo();
        private string m_hostName = string.Empty;
        private string m_instanceName = string.Empty;
        Tracing m_tracer = new Tracing("CoreConsole", "MMC3Snapin");
        /// <summary>
        /// This constructor builds no controls and only raises a tracer assertion. Usable dialogs
        /// come from the three-argument constructor.
        /// </summary>
        private DatabaseAdminAccountDlg()
        {
            m_tracer.Assert(false, "DatabaseAdminAccountDlg");
        }
        public DatabaseAdminAccountDlg(CoreServiceClient client, string dbHostName, string dbInstanceName)
        {
            InitializeComponent();
            Text = ConsoleResourceMgr.GetString("tag_cs_ObvilixCoreSetupTitle");
            m_coreClient = client;
            m_hostName = dbHostName;
            m_instanceName = dbInstanceName;
        }

        public Obvilix.Common.Services.AuthenticationInfo DatabaseAdminAuthInfo
        {
            get { return m_authInfo; }
        }
        /// <summary>
        /// Repeats the default already set in InitializeComponent, so Windows authentication is
        /// selected each time the form loads.
        /// </summary>
        private void DatabaseAdminAccountDlg_Load(object sender, EventArgs e)
        {
            //Check windows by default
            radioButton_AuthWindows.Checked = true;
        }

        /// <summary>
        /// The argument is true for Test and false for OK. It controls whether a success message
        /// box appears, and the sysadmin failure box appears only when it is false. Checks stop at
        /// the first failure, so at most one validation message is shown before the connection
        /// test.
        /// </summary>
        private bool ValidateForm(bool bShowSuccessMessage)
        {
            bool bRes = true;
            if (radioButton_AuthSqlServer.Checked)
            {
                // The login must be non-blank after trimming. The password is not trimmed, so a
                // password made only of spaces passes this check.
                if (textBoxLoginID.Text == null || string.Empty == textBoxLoginID.Text.Trim())
                {
                    m_coreClient.ShowMessageBox(ConsoleResourceMgr.GetString("tag_dpc_PromptEnterUserName"), ConsoleResourceMgr.GetString("tag_daad_ValidationErrorDlgTitle"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    bRes = false;
                }
                if ((bRes) && (textBox_Password.Text == null || "" == textBox_Password.Text))
                {
                    m_coreClient.ShowMessageBox(ConsoleResourceMgr.GetString("tag_daad_PromptEnterPassword"), ConsoleResourceMgr.GetString("tag_daad_ValidationErrorDlgTitle"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    bRes = false;
                }
            }
            else if (radioButton_AuthWindows.Checked)
            {
                //if the new user name is <username>, make it <machinename>\\<username>
                char[] charArray = { '\\' };
                // Splitting on the backslash decides the format. "alice" gives one token and
                // becomes "MACHINE\alice". "DOMAIN\alice" gives two tokens and is kept. An empty
                // box, or "a\b\c" with three tokens, is rejected. "\alice" gives two tokens and is
                // kept.
                string[] tokenArray = textBoxLoginID.Text.Split(charArray);
                if (1 == tokenArray.Length && string.Empty != tokenArray[0])
                {
                    // The text box itself is rewritten, so the qualified name stays even if a
                    // later check fails. OK then reads this qualified value.
                    textBoxLoginID.Text = Environment.MachineName + "\\" + textBoxLoginID.Text;
                }
                else if (2 != tokenArray.Length)
                {
                    m_coreClient.ShowMessageBox(ConsoleResourceMgr.GetString("tag_daad_ReEnterWindowsUserNameFormat"),
                        ConsoleResourceMgr.GetString("tag_daad_ValidationErrorDlgTitle"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    bRes = false;
                }
                if (bRes)
                {
                    if (textBox_Password.Text == null || "" == textBox_Password.Text)
                    {
                        m_coreClient.ShowMessageBox(ConsoleResourceMgr.GetString("tag_daad_PromptEnterPassword"), ConsoleResourceMgr.GetString("tag_daad_ValidationErrorDlgTitle"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        bRes = false;
                    }
                }
            }

            if (bRes)
            {
                // A separate object is tested so that a failed attempt leaves m_authInfo
                // unchanged.
                Obvilix.Common.Services.AuthenticationInfo dbAdminAuthInfo = new Obvilix.Common.Services.AuthenticationInfo();
                dbAdminAuthInfo.UseSqlAuth = radioButton_AuthSqlServer.Checked;
                dbAdminAuthInfo.UserId = textBoxLoginID.Text.Trim();
                dbAdminAuthInfo.Password = textBox_Password.Text;
                // The wait cursor covers the blocking calls to the server, and the previous cursor
                // is put back afterwards.
                Cursor tmpCursor = Cursor.Current;
                Cursor.Current = Cursors.WaitCursor;
                Obvilix.Common.Services.TestConnectionResult rValue = m_coreClient.DatabaseManager.TestConnection(m_hostName, m_instanceName, dbAdminAuthInfo);
                Cursor.Current = tmpCursor;

                // Any result other than ConnectionSuccess counts as failure and is reported with
                // the same generic message.
                if (rValue == Obvilix.Common.Services.TestConnectionResult.ConnectionSuccess)
                {
                    if (bShowSuccessMessage)
                    {
                        string message = ConsoleResourceMgr.GetString("tag_dpc_SuccessfulDBConnect");
                        m_coreClient.ShowMessageBox(message, ConsoleResourceMgr.GetString("tag_dpc_ConnectionSucceededDlgTitle"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }

                    bRes = true;
                }
                else
                {
                    string message = ConsoleResourceMgr.GetString("tag_cs_ConnectionToDBServerFailed");
                    m_coreClient.ShowMessageBox(message, ConsoleResourceMgr.GetString("tag_cs_ObvilixCoreSetupTitle"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    bRes = false;
                }

                // Sysadmin rights are queried only after the connection has succeeded, using the
                // same credentials.
                if (bRes)
                {
                    //check sysadmin rigtht
                    if (false == m_coreClient.DatabaseManager.IsUserSysAdmin(m_hostName, m_instanceName, dbAdminAuthInfo))
                    {
                        string message = ConsoleResourceMgr.GetString("tag_cs_ErrorOfAuthDBAdmin");
                        string title = ConsoleResourceMgr.GetString("tag_cs_ObvilixCoreSetupTitle");

                        if (false == bShowSuccessMessage)
                        {
                            m_coreClient.ShowMessageBox(message, title, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        }
                        bRes = false;
                    }

                }
            }

            return bRes;
        }

        private void button_Ok_Click(object sender, EventArgs e)
        {
            // Passing false suppresses the success box but lets the sysadmin failure message
            // appear. The fields are read again here because validation may have added the machine
            // prefix to the login.
            if (ValidateForm(false))
            {
                m_authInfo.UseSqlAuth = radioButton_AuthSqlServer.Checked;
                m_authInfo.UserId = textBoxLoginID.Text.Trim();
                m_authInfo.Password = textBox_Password.Text;

                // Setting DialogResult before Close is what lets the caller see OK.
                this.DialogResult = System.Windows.Forms.DialogResult.OK;
                Close();
            }
        }

        private void button_Cancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            Close();
        }

        private void btnTest_Click(object sender, EventArgs e)
        {
            ValidateForm(true);
        }

        /// <summary>
        /// Disposes the designer container and then the base form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Control text, size and position come from the form's resources. Only names, events, the
        /// password mask and the default Windows choice are set in code.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(DatabaseAdminAccountDlg));
            this.button_Ok = new Button();
            this.button_Cancel = new Button();
            this.label_UserName = new Label();
            this.textBoxLoginID = new TextBox();
            this.label_Password = new Label();
            this.textBox_Password = new TextBox();
            this.radioButton_AuthWindows = new RadioButton();
            this.radioButton_AuthSqlServer = new RadioButton();
            this.lblTitle = new Label();
            this.btnTest = new Button();
            this.SuspendLayout();
            // 
            // button_Ok
            // 
            resources.ApplyResources(this.button_Ok, "button_Ok");
            this.button_Ok.Name = "button_Ok";
            this.button_Ok.UseVisualStyleBackColor = true;
            this.button_Ok.Click += new EventHandler(this.button_Ok_Click);
            // 
            // button_Cancel
            // 
            resources.ApplyResources(this.button_Cancel, "button_Cancel");
            this.button_Cancel.Name = "button_Cancel";
            this.button_Cancel.UseVisualStyleBackColor = true;
            this.button_Cancel.Click += new EventHandler(this.button_Cancel_Click);
            // 
            // label_UserName
            // 
            resources.ApplyResources(this.label_UserName, "label_UserName");
            this.label_UserName.Name = "label_UserName";
            // 
            // textBoxLoginID
            // 
            resources.ApplyResources(this.textBoxLoginID, "textBoxLoginID");
            this.textBoxLoginID.Name = "textBoxLoginID";
            // 
            // label_Password
            // 
            resources.ApplyResources(this.label_Password, "label_Password");
            this.label_Password.Name = "label_Password";
            // 
            // textBox_Password
            // 
            resources.ApplyResources(this.textBox_Password, "textBox_Password");
            this.textBox_Password.Name = "textBox_Password";
            this.textBox_Password.UseSystemPasswordChar = true;
            // 
            // radioButton_AuthWindows
            // 
            resources.ApplyResources(this.radioButton_AuthWindows, "radioButton_AuthWindows");
            this.radioButton_AuthWindows.Checked = true;
            this.radioButton_AuthWindows.Name = "radioButton_AuthWindows";
            this.radioButton_AuthWindows.TabStop = true;
            this.radioButton_AuthWindows.UseVisualStyleBackColor = true;
            // 
            // radioButton_AuthSqlServer
            // 
            resources.ApplyResources(this.radioButton_AuthSqlServer, "radioButton_AuthSqlServer");
            this.radioButton_AuthSqlServer.Name = "radioButton_AuthSqlServer";
            this.radioButton_AuthSqlServer.UseVisualStyleBackColor = true;
            // 
            // lblTitle
            // 
            resources.ApplyResources(this.lblTitle, "lblTitle");
            this.lblTitle.Name = "lblTitle";
            // 
            // btnTest
            // 
            resources.ApplyResources(this.btnTest, "btnTest");
            this.btnTest.Name = "btnTest";
            this.btnTest.UseVisualStyleBackColor = true;
            this.btnTest.Click += new EventHandler(this.btnTest_Click);
            // 
            // DatabaseAdminAccountDlg
            // 
            this.AcceptButton = this.button_Ok;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.btnTest);
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.radioButton_AuthSqlServer);
            this.Controls.Add(this.button_Cancel);
            this.Controls.Add(this.radioButton_AuthWindows);
            this.Controls.Add(this.textBox_Password);
            this.Controls.Add(this.button_Ok);
            this.Controls.Add(this.label_Password);
            this.Controls.Add(this.textBoxLoginID);
            this.Controls.Add(this.label_UserName);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DatabaseAdminAccountDlg";
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.Load += new EventHandler(this.DatabaseAdminAccountDlg_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
