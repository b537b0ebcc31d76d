namespace Obvilix.Console.MMC {
    partial class CreateEditUserDlg {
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CreateEditUserDlg));
            this.textBox_User = new System.Windows.Forms.TextBox();
            this.label_User = new System.Windows.Forms.Label();
            this.textBox_UserEmail = new System.Windows.Forms.TextBox();
            this.label_Email = new System.Windows.Forms.Label();
            this.textBox_Password1 = new System.Windows.Forms.TextBox();
            this.label_Password = new System.Windows.Forms.Label();
            this.label_ReenterPassword = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.button_Cancel = new System.Windows.Forms.Button();
            this.button_Apply = new System.Windows.Forms.Button();
            this.label_AdditionalRoles = new System.Windows.Forms.Label();
            this.textBox_Password2 = new System.Windows.Forms.TextBox();
            this.button_OK = new System.Windows.Forms.Button();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.label_FccRole = new System.Windows.Forms.Label();
            this.comboBox_FccRoles = new System.Windows.Forms.ComboBox();
            this.button_Create = new System.Windows.Forms.Button();
            this.button_Close = new System.Windows.Forms.Button();
            this.treeView_ProductRolesAndPriveleges = new Obvilix.Console.MMC.RadioButtonTreeView();
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.SuspendLayout();
            // 
            // textBox_User
            // 
            resources.ApplyResources(this.textBox_User, "textBox_User");
            this.textBox_User.Name = "textBox_User";
            this.textBox_User.TextChanged += new System.EventHandler(this.enable_Apply);
            this.textBox_User.Enter += new System.EventHandler(this.textBox_User_Enter);
            // 
            // label_User
            // 
            resources.ApplyResources(this.label_User, "label_User");
            this.label_User.Name = "label_User";
            // 
            // textBox_UserEmail
            // 
            resources.ApplyResources(this.textBox_UserEmail, "textBox_UserEmail");
            this.textBox_UserEmail.Name = "textBox_UserEmail";
            this.textBox_UserEmail.TextChanged += new System.EventHandler(this.enable_Apply);
            this.textBox_UserEmail.Enter += new System.EventHandler(this.textBox_UserEmail_Enter);
            // 
            // label_Email
            // 
            resources.ApplyResources(this.label_Email, "label_Email");
            this.label_Email.Name = "label_Email";
            // 
            // textBox_Password1
            // 
            resources.ApplyResources(this.textBox_Password1, "textBox_Password1");
            this.textBox_Password1.Name = "textBox_Password1";
            this.textBox_Password1.UseSystemPasswordChar = true;
            this.textBox_Password1.TextChanged += new System.EventHandler(this.textBox_Password_TextChanged);
            this.textBox_Password1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBox_Password_KeyDown);
            this.textBox_Password1.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBox_Password_KeyPress);
            this.textBox_Password1.Enter += new System.EventHandler(this.textBox_Password1_Enter);
            // 
            // label_Password
            // 
            resources.ApplyResources(this.label_Password, "label_Password");
            this.label_Password.Name = "label_Password";
            // 
            // label_ReenterPassword
            // 
            resources.ApplyResources(this.label_ReenterPassword, "label_ReenterPassword");
            this.label_ReenterPassword.Name = "label_ReenterPassword";
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // button_Cancel
            // 
            resources.ApplyResources(this.button_Cancel, "button_Cancel");
            this.button_Cancel.Name = "button_Cancel";
            this.button_Cancel.UseVisualStyleBackColor = true;
            this.button_Cancel.Click += new System.EventHandler(this.button_Cancel_Click);
            // 
            // button_Apply
            // 
            resources.ApplyResources(this.button_Apply, "button_Apply");
            this.button_Apply.Name = "button_Apply";
            this.button_Apply.UseVisualStyleBackColor = true;
            this.button_Apply.Click += new System.EventHandler(this.button_Apply_Click);
            // 
            // label_AdditionalRoles
            // 
            resources.ApplyResources(this.label_AdditionalRoles, "label_AdditionalRoles");
            this.label_AdditionalRoles.Name = "label_AdditionalRoles";
            // 
            // textBox_Password2
            // 
            resources.ApplyResources(this.textBox_Password2, "textBox_Password2");
            this.textBox_Password2.Name = "textBox_Password2";
            this.textBox_Password2.UseSystemPasswordChar = true;
            this.textBox_Password2.TextChanged += new System.EventHandler(this.textBox_Password_TextChanged);
            this.textBox_Password2.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBox_Password_KeyDown);
            this.textBox_Password2.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBox_Password_KeyPress);
            this.textBox_Password2.Enter += new System.EventHandler(this.textBox_Password2_Enter);
            // 
            // button_OK
            // 
            resources.ApplyResources(this.button_OK, "button_OK");
            this.button_OK.Name = "button_OK";
            this.button_OK.UseVisualStyleBackColor = true;
            this.button_OK.Click += new System.EventHandler(this.button_OK_Click);
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "deselectedRadioButton.ico");
            this.imageList1.Images.SetKeyName(1, "selectedRadioButton.ico");
            this.imageList1.Images.SetKeyName(2, "task.ico");
            // 
            // label_FccRole
            // 
            resources.ApplyResources(this.label_FccRole, "label_FccRole");
            this.label_FccRole.Name = "label_FccRole";
            // 
            // comboBox_FccRoles
            // 
            this.comboBox_FccRoles.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_FccRoles.FormattingEnabled = true;
            this.comboBox_FccRoles.Items.AddRange(new object[] {
            resources.GetString("comboBox_FccRoles.Items"),
            resources.GetString("comboBox_FccRoles.Items1"),
            resources.GetString("comboBox_FccRoles.Items2"),
            resources.GetString("comboBox_FccRoles.Items3")});
            resources.ApplyResources(this.comboBox_FccRoles, "comboBox_FccRoles");
            this.comboBox_FccRoles.Name = "comboBox_FccRoles";
            this.comboBox_FccRoles.SelectedValueChanged += new System.EventHandler(this.comboBox_FccRoles_SelectedValueChanged);
            // 
            // button_Create
            // 
            resources.ApplyResources(this.button_Create, "button_Create");
            this.button_Create.Name = "button_Create";
            this.button_Create.UseVisualStyleBackColor = true;
            this.button_Create.Click += new System.EventHandler(this.button_Create_Click);
            // 
            // button_Close
            // 
            resources.ApplyResources(this.button_Close, "button_Close");
            this.button_Close.Name = "button_Close";
            this.button_Close.UseVisualStyleBackColor = true;
            this.button_Close.Click += new System.EventHandler(this.button_Close_Click);
            // 
            // treeView_ProductRolesAndPriveleges
            // 
            this.treeView_ProductRolesAndPriveleges.DrawMode = System.Windows.Forms.TreeViewDrawMode.OwnerDrawText;
            resources.ApplyResources(this.treeView_ProductRolesAndPriveleges, "treeView_ProductRolesAndPriveleges");
            this.treeView_ProductRolesAndPriveleges.ImageList = this.imageList1;
            this.treeView_ProductRolesAndPriveleges.Name = "treeView_ProductRolesAndPriveleges";
            this.treeView_ProductRolesAndPriveleges.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {
            ((System.Windows.Forms.TreeNode)(resources.GetObject("treeView_ProductRolesAndPriveleges.Nodes"))),
            ((System.Windows.Forms.TreeNode)(resources.GetObject("treeView_ProductRolesAndPriveleges.Nodes1"))),
            ((System.Windows.Forms.TreeNode)(resources.GetObject("treeView_ProductRolesAndPriveleges.Nodes2"))),
            ((System.Windows.Forms.TreeNode)(resources.GetObject("treeView_ProductRolesAndPriveleges.Nodes3")))});
            this.treeView_ProductRolesAndPriveleges.ShowNodeToolTips = true;
            this.treeView_ProductRolesAndPriveleges.UseCustomImageList = false;
            this.treeView_ProductRolesAndPriveleges.BeforeCheck += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeView_ProductRolesAndPriveleges_BeforeCheck);
            // 
            // linkLabel1
            // 
            resources.ApplyResources(this.linkLabel1, "linkLabel1");
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.TabStop = true;
            this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            // 
            // CreateEditUserDlg
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.linkLabel1);
            this.Controls.Add(this.button_Close);
            this.Controls.Add(this.button_Create);
            this.Controls.Add(this.comboBox_FccRoles);
            this.Controls.Add(this.label_FccRole);
            this.Controls.Add(this.treeView_ProductRolesAndPriveleges);
            this.Controls.Add(this.button_OK);
            this.Controls.Add(this.textBox_Password2);
            this.Controls.Add(this.label_AdditionalRoles);
            this.Controls.Add(this.button_Apply);
            this.Controls.Add(this.button_Cancel);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.label_ReenterPassword);
            this.Controls.Add(this.textBox_Password1);
            this.Controls.Add(this.label_Password);
            this.Controls.Add(this.textBox_UserEmail);
            this.Controls.Add(this.label_Email);
            this.Controls.Add(this.textBox_User);
            this.Controls.Add(this.label_User);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CreateEditUserDlg";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Load += new System.EventHandler(this.CreateEditUserDlg_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TextBox textBox_User;
        private System.Windows.Forms.Label label_User;
        private System.Windows.Forms.TextBox textBox_UserEmail;
        private System.Windows.Forms.Label label_Email;
        private System.Windows.Forms.TextBox textBox_Password1;
        private System.Windows.Forms.Label label_Password;
        private System.Windows.Forms.Label label_ReenterPassword;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button button_Cancel;
        private System.Windows.Forms.Button button_Apply;
        private System.Windows.Forms.Label label_AdditionalRoles;
        private System.Windows.Forms.TextBox textBox_Password2;
        private System.Windows.Forms.Button button_OK;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.Label label_FccRole;
        private System.Windows.Forms.ComboBox comboBox_FccRoles;
        private RadioButtonTreeView treeView_ProductRolesAndPriveleges;
        private System.Windows.Forms.Button button_Create;
        private System.Windows.Forms.Button button_Close;
        private System.Windows.Forms.LinkLabel linkLabel1;
    }
}
