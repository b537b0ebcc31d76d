/*
 * Dialog that collects a server host, port and credentials, tests the connection and connects a
 * CoreServerNode. Connect copies the fields into properties and then runs a progress form. Its
 * work step tests whether the server is reachable, reads the server's certificate name and
 * thumbprint, sets the credentials, checks for an existing connection to the same server and calls
 * SilentConnect. Progress updates read a shared CoreServiceConnectStatus, and Cancel signals it.
 * After the progress form returns, a success closes this dialog with the chosen result. A security
 * negotiation failure offers to import the server certificate if the local store does not have it.
 */
using System;
using System.ComponentModel;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using Obvilix.Console.Common;
using Obvilix.Console.MMC;
using Obvilix.Console.SDK;
using Microsoft.ManagementConsole;
using Obvilix.Common.Loadins;

namespace Obvilix.Console.MMC
{
    internal class CoreServerConnect : Obvilix.Console.SDK.CoreForm
    {
        /// <summary>
        /// The certificate name and thumbprint reported by the server during the last Connect.
        /// HandleCertificate and HasReqCert reuse them.
        /// </summary>
        string m_ReqCertName;
        string m_ReqCertThumb;
        #region Properties
        Tracing Tracer { get; set; }
        public ConsoleSnapin Console { get { return ServerNode.SnapIn; } }
        public CoreServerNode ServerNode { get; set; }

        public String UserName { get; set; }
        public String Password { get; set; }
        public String ServerName { get; set; }
        public String CertificateName { get; set; }
        public int PortNumber { get; set; }
        public bool SaveCredentials { get; set; }
        #endregion

        #region Constructors
        protected CoreServerConnect()
        {
            InitializeComponent();

            Icon = ConsoleResourceMgr.GetIcon("ObvilixCoreConsole16");

            Tracer = new Tracing("CoreConsole", "ConnectDlg");

            // Defaults that the constructors taking a server node may replace. The port set here
            // overrides the value set by the designer.
            comboBox_ServerName.Text = "localhost";
            numeric_PortNumber.Value = 7753;
        }
        public CoreServerConnect(CoreServerNode serverNode)
            : this()
        {
            ServerNode = serverNode;

            if (null != serverNode.CoreService)
            {
                // RemoteHost is expected in host:port form. The first part fills the server name
                // and the second part the port.
                var address = serverNode.CoreService.RemoteHost.Split(':');
                Tracer.Assert(2 == address.Length, "Invalid address");

                comboBox_ServerName.Text = address[0];
                numeric_PortNumber.Value = int.Parse(address[1]);

                // Prefills the saved credentials from the existing service and ticks the save box.
                textBox_UserName.Text = serverNode.CoreService.Credentials.UserName;
                textBox_Password.Text = serverNode.CoreService.Credentials.Password;
                checkBox_SaveConnection.Checked = true;
            }
        }

        public CoreServerConnect(CoreServerNode serverNode, string userName, string password)
            : this()
        {
            ServerNode = serverNode;

            if (null != serverNode.CoreService)
            {
                var address = serverNode.CoreService.RemoteHost.Split(':');
                Tracer.Assert(2 == address.Length, "Invalid address");

                comboBox_ServerName.Text = address[0];
                numeric_PortNumber.Value = int.Parse(address[1]);
            }

            // Explicit credentials take precedence over saved ones, and they are filled in even
            // when the node has no service yet.
            textBox_UserName.Text = userName;
            textBox_Password.Text = password;
            checkBox_SaveConnection.Checked = true;
        }


        #endregion

        #region UI Elements Calls

        void UpdateState()
        {
            UserName = textBox_UserName.Text;
            Password = textBox_Password.Text;
            ServerName = comboBox_ServerName.Text;
            // The NumericUpDown value is a decimal. It is converted to int through its string
            // form, so 1024m becomes 1024.
            PortNumber = int.Parse(numeric_PortNumber.Value.ToString());

            SaveCredentials = checkBox_SaveConnection.Checked;
            // Written to the node here, and again after a successful connect, because the
            // duplicate check may swap ServerNode for another node.
            ServerNode.SaveCredentials = SaveCredentials;
        }

        void button_Cancel_Click(object sender, EventArgs e)
        {
            // Only hides the form. The designer gives this button DialogResult.Cancel, which a
            // modal caller receives.
            Hide();
        }

        void button_Connect_Click(object buttonSender, EventArgs e)
        {
            UpdateState();

            var client = new UICoreServiceClient(ServerNode.SnapIn, ServerName, PortNumber);
            var title = string.Format(ConsoleResourceMgr.GetString("tag_coreServerConnect_title"), ServerName);
            var description = "";
            var form = new ProgressForm(title, description, 30000, true);
            var status = new CoreServiceConnectStatus();

            // Stays UnspecifiedError unless SilentConnect runs.
            var connectionSucceeded = CoreServerNode.ConnectResultCodes.UnspecifiedError;
            var lastUpdateTime = DateTime.Now;
            var updateFrequency = new TimeSpan(0, 0, 2);
            var minimumTimeLeftDisplay = new TimeSpan(0, 0, 0);
            // MinValue means no time estimate has been read yet, which forces a read on the first
            // progress update.
            var timeLeft = TimeSpan.MinValue;
            var canceled = false;

            // Ignore from the duplicate check skips connecting. Yes or OK becomes this dialog's
            // result after a successful connect.
            var result = DialogResult.OK;
            form.LongThread = ((doWorkSender, doWorkEventArgs) =>
            {
                string message = string.Empty;
                // On failure the progress bar is reset, an empty message is replaced with a
                // default text, the error is shown and the work step ends.
                if (!client.TestConnection(out message, false))
                {
                    form.SetProgressBar(0);
                    if (string.IsNullOrEmpty(message))
                    {
                        message = ConsoleResourceMgr.GetString("tag_cs_ServerNotAccessible");
                    }
                    string caption = ConsoleResourceMgr.GetString("tag_crn_ConnectToServerDescription");
                    Console.ShowMessageBox(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                // Kept in fields so that the certificate dialog shown after a security negotiation
                // failure can name the exact certificate.
                m_ReqCertName = client.ServerStatus.CertificateName;
                m_ReqCertThumb = client.ServerStatus.CertificateThumbprint;

                client.SetCredentials(UserName, Password, m_ReqCertName);
                result = CheckForDuplicationConnection(form, client);
                if (result != DialogResult.Ignore)
                {
                    connectionSucceeded = ServerNode.SilentConnect(client, status, true);
                }
            });            

            form.Completed = ((sender, args) =>
            {
                form.Close();
            });

            // Cancel signals the shared status and records the cancel, so the code after
            // ShowDialog returns without touching this dialog.
            form.OnCancel += new ProgressForm.CancelThreadDelegate((sender, args) =>
            {
                status.Cancel();
                canceled = true;
            });

            form.OnProgressUpdate += new ProgressForm.UpdateProgressDelegate((sender, args) =>
            {
                // The time estimate is refreshed at most every two seconds. An estimate read at
                // time t is reused until an update arrives more than two seconds later.
                if (TimeSpan.MinValue == timeLeft || lastUpdateTime + updateFrequency < DateTime.Now)
                {
                    timeLeft = status.EstimatedTimeLeft;
                    lastUpdateTime = DateTime.Now;
                }

                string progressLabel;
                // The time left is shown only when the message is not empty and the estimate is
                // positive.
                if (status.Message.Length > 0 && timeLeft > minimumTimeLeftDisplay)
                {
                    progressLabel = string.Format(ConsoleResourceMgr.GetString("tag_coreServerConnect_connectionMessage"), 
                        new object[] { status.Message, timeLeft });
                }
                else
                {
                    progressLabel = status.Message;
                }

                form.SetProgressLabel(progressLabel);

                // Skipped while TotalWork is zero to avoid dividing by it. For example, 3 of 4
                // units gives 0.75.
                if (status.TotalWork > 0)
                {
                    form.SetProgressBar((double) status.WorkCompleted/status.TotalWork);
                }
            });

            this.Console.ShowDialog(form);
            if (canceled == true)
                return;

            // A result code of zero is treated as success.
            if( connectionSucceeded == 0 )
            {
                ServerNode.SaveCredentials = SaveCredentials;
                DialogResult = result;
                Close();
            }
            else
            {
                // Any other result leaves this dialog open, and this method shows no further
                // message.
                if (connectionSucceeded == CoreServerNode.ConnectResultCodes.SecurityNegotiationError)
                {
                    HandleCertificate(client);
                }
            }


        }

        void textBox_UserName_TextChanged(object sender, EventArgs e)
        {
            // Connect is enabled only while a user name is entered.
            button_Connect.Enabled = !string.IsNullOrEmpty(textBox_UserName.Text);
        }
        void HandleCertificate(CoreServiceClient client)
        {
            // The import dialog appears only when no matching certificate is in the local
            // machine's TrustedPeople store.
            if( !HasReqCert() )
            {
                var form = new ImportServerCertificateDlg(m_ReqCertName, m_ReqCertThumb);
                this.Console.ShowDialog(form);
            }
        }
        DialogResult CheckForDuplicationConnection( ProgressForm form, CoreServiceClient client )
        {
            // Returns OK, meaning connect normally, when multiple connections are allowed or the
            // credentials cannot be verified.
            if (ConsoleConfig.EnableMultipleConnectionsToOneServer)
                return DialogResult.OK;

            if (!client.TestConnectionCredentials())
                return DialogResult.OK;

            var newId = client.ServerStatus.ServerId;
            foreach (var node in this.Console.ConsoleRootNode.ServerNodes)
            {
                var temp = node.CoreService;
                // Only connected nodes with the same server id count as duplicates.
                if (temp.Connected && newId == temp.ServerStatus.ServerId)
                {

                    // User names are compared case-insensitively. The same user gets an
                    // information message and Ignore, so no second connection is made.
                    if( String.Equals( client.Credentials.UserName, temp.Credentials.UserName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        form.SetProgressBar(0);
                        var messageFormat = ConsoleResourceMgr.GetString("tag_coreServerConnect_ConnectionWithSameUserAlreadyExists");
                        var caption = ConsoleResourceMgr.GetString("tag_coreServerNode_connectErrorTitle");
                        this.Console.ShowMessageBox(string.Format(messageFormat, client.RemoteHost, temp.Credentials.UserName), caption,
                                            MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return DialogResult.Ignore;
                    }
                    else
                    {
                        var messageFormat = ConsoleResourceMgr.GetString("tag_coreServerConnect_ConnectionWithDifferentUserAlreadyExists");
                        var caption = ConsoleResourceMgr.GetString("tag_coreServerNode_connectErrorTitle");
                        if (this.Console.ShowMessageBox(string.Format(messageFormat, client.RemoteHost, temp.Credentials.UserName, client.Credentials.UserName), caption,
                                            MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                        {
                            // On Yes, the existing node is disconnected and becomes ServerNode, so
                            // SilentConnect reuses it with the new user.
                            node.Disconnect();
                            ServerNode = node;
                            return DialogResult.Yes;
                        }
                        else
                            return DialogResult.Ignore;

                    }
                }
            }

            return DialogResult.OK;
        }


        bool HasReqCert()
        {
            // Looks up the certificate by both name and thumbprint in LocalMachine TrustedPeople.
            // Any certificate found counts as present.
            var CertificateMgr = new Obvilix.Common.CertificateManager.CertificateManager(m_ReqCertName);
            var cert = CertificateMgr.GetCertificateFromStore(m_ReqCertName, m_ReqCertThumb, StoreName.TrustedPeople,
                                                  StoreLocation.LocalMachine);

            return ( cert == null ) ? false : true;
        }

        /// <summary>
        /// Selecting the existing text on focus lets typing replace it. The password box below does
        /// the same.
        /// </summary>
        void textBox_UserName_Enter(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(textBox_UserName.Text))
            {
                textBox_UserName.SelectAll();
            }
        }

        void textBox_Password_Enter(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(textBox_Password.Text))
            {
                textBox_Password.SelectAll();
            }
        }

        #endregion

        #region Auto generated code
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CoreServerConnect));
            this.button_Connect = new System.Windows.Forms.Button();
            this.button_Cancel = new System.Windows.Forms.Button();
            this.comboBox_ServerName = new System.Windows.Forms.ComboBox();
            this.textBox_UserName = new System.Windows.Forms.TextBox();
            this.textBox_Password = new System.Windows.Forms.TextBox();
            this.label_ServerName = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.numeric_PortNumber = new System.Windows.Forms.NumericUpDown();
            this.checkBox_SaveConnection = new System.Windows.Forms.CheckBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label3 = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            ((System.ComponentModel.ISupportInitialize)(this.numeric_PortNumber)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // button_Connect
            // 
            resources.ApplyResources(this.button_Connect, "button_Connect");
            this.button_Connect.Name = "button_Connect";
            this.button_Connect.UseVisualStyleBackColor = true;
            this.button_Connect.Click += new System.EventHandler(this.button_Connect_Click);
            // 
            // button_Cancel
            // 
            resources.ApplyResources(this.button_Cancel, "button_Cancel");
            this.button_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button_Cancel.Name = "button_Cancel";
            this.button_Cancel.UseVisualStyleBackColor = true;
            this.button_Cancel.Click += new System.EventHandler(this.button_Cancel_Click);
            // 
            // comboBox_ServerName
            // 
            resources.ApplyResources(this.comboBox_ServerName, "comboBox_ServerName");
            this.comboBox_ServerName.FormattingEnabled = true;
            this.comboBox_ServerName.Name = "comboBox_ServerName";
            // 
            // textBox_UserName
            // 
            resources.ApplyResources(this.textBox_UserName, "textBox_UserName");
            this.textBox_UserName.Name = "textBox_UserName";
            this.textBox_UserName.TextChanged += new System.EventHandler(this.textBox_UserName_TextChanged);
            this.textBox_UserName.Enter += new System.EventHandler(this.textBox_UserName_Enter);
            // 
            // textBox_Password
            // 
            resources.ApplyResources(this.textBox_Password, "textBox_Password");
            this.textBox_Password.Name = "textBox_Password";
            this.textBox_Password.UseSystemPasswordChar = true;
            this.textBox_Password.Enter += new System.EventHandler(this.textBox_Password_Enter);
            // 
            // label_ServerName
            // 
            resources.ApplyResources(this.label_ServerName, "label_ServerName");
            this.label_ServerName.Name = "label_ServerName";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // numeric_PortNumber
            // 
            resources.ApplyResources(this.numeric_PortNumber, "numeric_PortNumber");
            this.numeric_PortNumber.Maximum = new decimal(new int[] {
            65536,
            0,
            0,
            0});
            this.numeric_PortNumber.Minimum = new decimal(new int[] {
            1024,
            0,
            0,
            0});
            this.numeric_PortNumber.Name = "numeric_PortNumber";
            this.numeric_PortNumber.Value = new decimal(new int[] {
            1234,
            0,
            0,
            0});
            // 
            // checkBox_SaveConnection
            // 
            resources.ApplyResources(this.checkBox_SaveConnection, "checkBox_SaveConnection");
            this.checkBox_SaveConnection.Checked = true;
            this.checkBox_SaveConnection.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBox_SaveConnection.Name = "checkBox_SaveConnection";
            this.checkBox_SaveConnection.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Controls.Add(this.textBox_UserName);
            this.groupBox1.Controls.Add(this.textBox_Password);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // groupBox2
            // 
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Controls.Add(this.numeric_PortNumber);
            this.groupBox2.Controls.Add(this.label3);
            this.groupBox2.Controls.Add(this.comboBox_ServerName);
            this.groupBox2.Controls.Add(this.label_ServerName);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // CoreServerConnect
            // 
            this.AcceptButton = this.button_Connect;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.button_Cancel;
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.checkBox_SaveConnection);
            this.Controls.Add(this.button_Cancel);
            this.Controls.Add(this.button_Connect);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CoreServerConnect";
            ((System.ComponentModel.ISupportInitialize)(this.numeric_PortNumber)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button button_Connect;
        private System.Windows.Forms.Button button_Cancel;
        private System.Windows.Forms.ComboBox comboBox_ServerName;
        private System.Windows.Forms.TextBox textBox_UserName;
        private System.Windows.Forms.TextBox textBox_Password;
        private System.Windows.Forms.Label label_ServerName;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.NumericUpDown numeric_PortNumber;
        private System.Windows.Forms.CheckBox checkBox_SaveConnection;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.GroupBox groupBox2;
        #endregion

    }

}
