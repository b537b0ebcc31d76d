/*
 * Dialog that asks for a group name, shows the caller's message and, on OK, returns the trimmed
 * name in TextResult. Validation is delegated to the ValidateName callback passed in. It runs on
 * every keystroke to enable or disable OK and to show its message under the box, and it runs again
 * on OK with the trimmed text. When SettingGroupName is set and a core service client is present,
 * OK first checks that the current user may modify groups, and it cancels the dialog if not.
 */
namespace Obvilix.Console.MMC {
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;
    using Obvilix.Console.Common;
    using Obvilix.Console.SDK;

    public class SetGroupName : CoreForm {
        #region Constructors (2)

        /// <summary>
        /// Chains to the other constructor first, so the validator is assigned before setting Text
        /// raises TextChanged and calls it. The text is then selected so that typing replaces it.
        /// </summary>
        public SetGroupName(string currentName, string dialogTitle, string message, ConsoleSnapin snapin, CoreServiceClient coreServiceClient, ValidateName nameValidator) : this(dialogTitle, message, snapin, coreServiceClient, nameValidator) {
            this.textBox_NewGroupName.Text = currentName;
            this.textBox_NewGroupName.SelectAll();
            this.SettingGroupName = true;
        }

        public SetGroupName(string dialogTitle, string message, ConsoleSnapin snapin, CoreServiceClient coreServiceClient, ValidateName nameValidator) {
            this.InitializeComponent();

            this.Icon = Common.ConsoleResourceMgr.GetIcon("ObvilixCoreConsole16");

            this.Text = dialogTitle;
            this.label1.Text = message;
            // labelNotify starts empty and only shows the validator's message for text that fails.
            this.labelNotify.Text = null;

            // Input is capped at 255 characters in the text box.
            this.textBox_NewGroupName.MaxLength = 255;
            // TextResult stays empty unless OK succeeds, so a cancelled dialog leaves it as an
            // empty string.
            this.TextResult = string.Empty;
            this.SnapIn = snapin;

            IsNameOK = nameValidator;

            this.CoreServiceClient = coreServiceClient;
            // Both constructors set SettingGroupName to true, so the permission check on OK
            // applies unless a caller clears it.
            this.SettingGroupName = true;
        }

        #endregion Constructors

        #region Properties (4)

        /// <summary>
        /// Gets or sets delegate to validate name.
        /// </summary>
        /// <value>Delegate to validate name</value>
        private ValidateName IsNameOK { get; set; }

        /// <summary>
        /// Gets or sets snapin.
        /// </summary>
        /// <value>snapin</value>
        private ConsoleSnapin SnapIn { get; set; }

        /// <summary>
        /// Gets or sets text entered.
        /// </summary>
        /// <value>String</value>
        public string TextResult { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [setting group name].
        /// </summary>
        /// <value><c>true</c> if [setting group name]; otherwise, <c>false</c>.</value>
        public bool SettingGroupName { get; set; }

        /// <summary>
        /// Gets or sets the CoreService client.
        /// </summary>
        /// <value>The CoreService client.</value>
        private CoreServiceClient CoreServiceClient { get; set; }

        #endregion Properties

        #region Methods (8)

        // Private Methods (6) 

        private void button_Cancel_Click(object sender, EventArgs e) {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void button_OK_Click(object sender, EventArgs e) {
            // The privilege check runs before validation. Without the privilege, the user sees an
            // error box and the dialog closes with Cancel, whatever was typed.
            if (this.CoreServiceClient != null && this.SettingGroupName) {
                bool permissionGranted = this.CoreServiceClient.DoesCurrentUserHaveCorePrivilege("canModifyGroup");

                if (!permissionGranted) {
                    string permissionDeniedError = Common.ConsoleResourceMgr.GetString("tag_csn_PermissionDenied");
                    string emailSettingsTitle = Common.ConsoleResourceMgr.GetString("tag_ErrorMsgBoxTitle");
                    this.SnapIn.ShowMessageBox(permissionDeniedError, emailSettingsTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    this.DialogResult = DialogResult.Cancel;
                    this.Close();
                    return;
                }
            }

            string errorString;
            // Only here is the text trimmed before validation, and the trimmed form is what lands
            // in TextResult. For example, " Lab " is checked and returned as "Lab".
            string value = this.textBox_NewGroupName.Text.Trim();
            bool isGroupNameCorrect = this.IsNameOK(value, out errorString);
            if (isGroupNameCorrect) {
                this.TextResult = value;
                this.DialogResult = DialogResult.OK;
                this.Close();
                return;
            } else {
                // On a rejected name the dialog stays open: DialogResult is reset to None, OK is
                // disabled until the text changes, and the text is reselected for retyping before
                // the error box appears.
                this.button_OK.Enabled = false;
                this.DialogResult = DialogResult.None;
                this.textBox_NewGroupName.Focus();
                this.textBox_NewGroupName.SelectAll();
                string title = Common.ConsoleResourceMgr.GetString("tag_ErrorMsgBoxTitle");
                this.SnapIn.ShowMessageBox(errorString, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void textBox_NewGroupName_TextChanged(object sender, EventArgs e) {
            string value = this.textBox_NewGroupName.Text;
            string notifyString;

            // Runs the validator on every edit, including the one caused when the first
            // constructor sets the current name.
            bool isNameOk = IsNameOK(value, out notifyString);
            if (isNameOk) {
                this.button_OK.Enabled = true;
                this.labelNotify.Text = null;
            } else {
                this.button_OK.Enabled = false;
                this.labelNotify.Text = notifyString;
            }
        }

        // Protected Methods (1) 

        protected override void Dispose(bool disposing) {
            if (disposing && (this.components != null)) {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        // Private Methods (1) 

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SetGroupName));
            this.textBox_NewGroupName = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.button_OK = new System.Windows.Forms.Button();
            this.button_Cancel = new System.Windows.Forms.Button();
            this.labelNotify = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // textBox_NewGroupName
            // 
            this.textBox_NewGroupName.AccessibleDescription = null;
            this.textBox_NewGroupName.AccessibleName = null;
            resources.ApplyResources(this.textBox_NewGroupName, "textBox_NewGroupName");
            this.textBox_NewGroupName.BackgroundImage = null;
            this.textBox_NewGroupName.Font = null;
            this.textBox_NewGroupName.Name = "textBox_NewGroupName";
            this.textBox_NewGroupName.TextChanged += new System.EventHandler(this.textBox_NewGroupName_TextChanged);
            // 
            // label1
            // 
            this.label1.AccessibleDescription = null;
            this.label1.AccessibleName = null;
            resources.ApplyResources(this.label1, "label1");
            this.label1.Font = null;
            this.label1.Name = "label1";
            // 
            // button_OK
            // 
            this.button_OK.AccessibleDescription = null;
            this.button_OK.AccessibleName = null;
            resources.ApplyResources(this.button_OK, "button_OK");
            this.button_OK.BackgroundImage = null;
            this.button_OK.Font = null;
            this.button_OK.Name = "button_OK";
            this.button_OK.UseVisualStyleBackColor = true;
            this.button_OK.Click += new System.EventHandler(this.button_OK_Click);
            // 
            // button_Cancel
            // 
            this.button_Cancel.AccessibleDescription = null;
            this.button_Cancel.AccessibleName = null;
            resources.ApplyResources(this.button_Cancel, "button_Cancel");
            this.button_Cancel.BackgroundImage = null;
            this.button_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button_Cancel.Font = null;
            this.button_Cancel.Name = "button_Cancel";
            this.button_Cancel.UseVisualStyleBackColor = true;
            this.button_Cancel.Click += new System.EventHandler(this.button_Cancel_Click);
            // 
            // labelNotify
            // 
            this.labelNotify.AccessibleDescription = null;
            this.labelNotify.AccessibleName = null;
            resources.ApplyResources(this.labelNotify, "labelNotify");
            this.labelNotify.ForeColor = System.Drawing.Color.Black;
            this.labelNotify.Name = "labelNotify";
            // 
            // SetGroupName
            // 
            this.AcceptButton = this.button_OK;
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = null;
            this.CancelButton = this.button_Cancel;
            this.Controls.Add(this.labelNotify);
            this.Controls.Add(this.button_Cancel);
            this.Controls.Add(this.button_OK);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.textBox_NewGroupName);
            this.Font = null;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SetGroupName";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion Methods

        #region Data Members (5)

        private IContainer components;

        /// <summary>
        /// Text box for the new group name.
        /// </summary>
        public TextBox textBox_NewGroupName;

        private Label label1;

        private Button button_OK;

        private Button button_Cancel;

        private Label labelNotify;

        #endregion Data Members
    }
}
