namespace Obvilix.Console.MMC {
    partial class DatabasePropertiesControl {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DatabasePropertiesControl));
            this.groupBox_Authentication = new System.Windows.Forms.GroupBox();
            this.radioButton_AuthWindows = new System.Windows.Forms.RadioButton();
            this.radioButton_AuthSqlServer = new System.Windows.Forms.RadioButton();
            this.label_UserName = new System.Windows.Forms.Label();
            this.textBox_DbAccountUsername = new System.Windows.Forms.TextBox();
            this.checkBox_ConnectToDbWithoutCredentials = new System.Windows.Forms.CheckBox();
            this.label_Password = new System.Windows.Forms.Label();
            this.textBox_DbAccountPassword = new System.Windows.Forms.TextBox();
            this.button_TestConnection = new System.Windows.Forms.Button();
            this.groupBox_Server = new System.Windows.Forms.GroupBox();
            this.label_ServerInstance = new System.Windows.Forms.Label();
            this.comboBox_ServerInstance = new System.Windows.Forms.ComboBox();
            this.button_Configure = new System.Windows.Forms.Button();
            this.groupBox_Authentication.SuspendLayout();
            this.groupBox_Server.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox_Authentication
            // 
            this.groupBox_Authentication.Controls.Add(this.textBox_DbAccountPassword);
            this.groupBox_Authentication.Controls.Add(this.label_Password);
            this.groupBox_Authentication.Controls.Add(this.checkBox_ConnectToDbWithoutCredentials);
            this.groupBox_Authentication.Controls.Add(this.textBox_DbAccountUsername);
            this.groupBox_Authentication.Controls.Add(this.label_UserName);
            this.groupBox_Authentication.Controls.Add(this.radioButton_AuthSqlServer);
            this.groupBox_Authentication.Controls.Add(this.radioButton_AuthWindows);
            resources.ApplyResources(this.groupBox_Authentication, "groupBox_Authentication");
            this.groupBox_Authentication.Name = "groupBox_Authentication";
            this.groupBox_Authentication.TabStop = false;
            // 
            // radioButton_AuthWindows
            // 
            resources.ApplyResources(this.radioButton_AuthWindows, "radioButton_AuthWindows");
            this.radioButton_AuthWindows.Checked = true;
            this.radioButton_AuthWindows.Name = "radioButton_AuthWindows";
            this.radioButton_AuthWindows.TabStop = true;
            this.radioButton_AuthWindows.UseVisualStyleBackColor = true;
            this.radioButton_AuthWindows.CheckedChanged += new System.EventHandler(this.radioButton_AuthWindows_CheckedChanged);
            // 
            // radioButton_AuthSqlServer
            // 
            resources.ApplyResources(this.radioButton_AuthSqlServer, "radioButton_AuthSqlServer");
            this.radioButton_AuthSqlServer.Name = "radioButton_AuthSqlServer";
            this.radioButton_AuthSqlServer.TabStop = true;
            this.radioButton_AuthSqlServer.UseVisualStyleBackColor = true;
            this.radioButton_AuthSqlServer.CheckedChanged += new System.EventHandler(this.radioButton_AuthSqlServer_CheckedChanged);
            // 
            // label_UserName
            // 
            resources.ApplyResources(this.label_UserName, "label_UserName");
            this.label_UserName.Name = "label_UserName";
            // 
            // textBox_DbAccountUsername
            // 
            resources.ApplyResources(this.textBox_DbAccountUsername, "textBox_DbAccountUsername");
            this.textBox_DbAccountUsername.Name = "textBox_DbAccountUsername";
            this.textBox_DbAccountUsername.TextChanged += new System.EventHandler(this.textBox_DbAccountUsername_TextChanged);
            // 
            // checkBox_ConnectToDbWithoutCredentials
            // 
            resources.ApplyResources(this.checkBox_ConnectToDbWithoutCredentials, "checkBox_ConnectToDbWithoutCredentials");
            this.checkBox_ConnectToDbWithoutCredentials.Checked = true;
            this.checkBox_ConnectToDbWithoutCredentials.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBox_ConnectToDbWithoutCredentials.Name = "checkBox_ConnectToDbWithoutCredentials";
            this.checkBox_ConnectToDbWithoutCredentials.TabStop = false;
            this.checkBox_ConnectToDbWithoutCredentials.UseVisualStyleBackColor = true;
            this.checkBox_ConnectToDbWithoutCredentials.CheckedChanged += new System.EventHandler(this.checkBox_ConnectToDbWithoutCredentials_CheckedChanged);
            // 
            // label_Password
            // 
            resources.ApplyResources(this.label_Password, "label_Password");
            this.label_Password.Name = "label_Password";
            // 
            // textBox_DbAccountPassword
            // 
            resources.ApplyResources(this.textBox_DbAccountPassword, "textBox_DbAccountPassword");
            this.textBox_DbAccountPassword.Name = "textBox_DbAccountPassword";
            this.textBox_DbAccountPassword.UseSystemPasswordChar = true;
            this.textBox_DbAccountPassword.TextChanged += new System.EventHandler(this.textBox_DbAccountPassword_TextChanged);
            // 
            // button_TestConnection
            // 
            resources.ApplyResources(this.button_TestConnection, "button_TestConnection");
            this.button_TestConnection.Name = "button_TestConnection";
            this.button_TestConnection.UseVisualStyleBackColor = true;
            this.button_TestConnection.Click += new System.EventHandler(this.button_TestConnection_Click);
            // 
            // groupBox_Server
            // 
            this.groupBox_Server.Controls.Add(this.comboBox_ServerInstance);
            this.groupBox_Server.Controls.Add(this.label_ServerInstance);
            resources.ApplyResources(this.groupBox_Server, "groupBox_Server");
            this.groupBox_Server.Name = "groupBox_Server";
            this.groupBox_Server.TabStop = false;
            // 
            // label_ServerInstance
            // 
            resources.ApplyResources(this.label_ServerInstance, "label_ServerInstance");
            this.label_ServerInstance.Name = "label_ServerInstance";
            // 
            // comboBox_ServerInstance
            // 
            this.comboBox_ServerInstance.FormattingEnabled = true;
            resources.ApplyResources(this.comboBox_ServerInstance, "comboBox_ServerInstance");
            this.comboBox_ServerInstance.Name = "comboBox_ServerInstance";
            this.comboBox_ServerInstance.SelectedIndexChanged += new System.EventHandler(this.comboBox_ServerInstance_SelectedIndexChanged);
            this.comboBox_ServerInstance.TextChanged += new System.EventHandler(this.comboBox_ServerInstance_TextChanged);
            // 
            // button_Configure
            // 
            resources.ApplyResources(this.button_Configure, "button_Configure");
            this.button_Configure.Name = "button_Configure";
            this.button_Configure.UseVisualStyleBackColor = true;
            this.button_Configure.Click += new System.EventHandler(this.button_Configure_Click);
            // 
            // DatabasePropertiesControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.button_Configure);
            this.Controls.Add(this.groupBox_Server);
            this.Controls.Add(this.button_TestConnection);
            this.Controls.Add(this.groupBox_Authentication);
            this.Name = "DatabasePropertiesControl";
            this.Load += new System.EventHandler(this.DatabasePropertiesControl_Load);
            this.groupBox_Authentication.ResumeLayout(false);
            this.groupBox_Authentication.PerformLayout();
            this.groupBox_Server.ResumeLayout(false);
            this.groupBox_Server.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

        private System.Windows.Forms.GroupBox groupBox_Authentication;
        private System.Windows.Forms.TextBox textBox_DbAccountPassword;
        private System.Windows.Forms.Label label_Password;
        private System.Windows.Forms.CheckBox checkBox_ConnectToDbWithoutCredentials;
        private System.Windows.Forms.TextBox textBox_DbAccountUsername;
        private System.Windows.Forms.Label label_UserName;
        private System.Windows.Forms.RadioButton radioButton_AuthSqlServer;
        private System.Windows.Forms.RadioButton radioButton_AuthWindows;
        private System.Windows.Forms.Button button_TestConnection;
        private System.Windows.Forms.GroupBox groupBox_Server;
        private System.Windows.Forms.ComboBox comboBox_ServerInstance;
        private System.Windows.Forms.Label label_ServerInstance;
        private System.Windows.Forms.Button button_Configure;
    }
}
