/*
 * Drives the wizard step that collects the core console administrator's name and password. Next
 * validates the text boxes, stores them in CoreAdminName and Password and moves on to the
 * apply-settings step, unless the step is skipped. GetExecution passes them, with the database
 * connection step's admin credentials, to CoreAdministratorExecution.
 * PopulateConfigurationComplete adds the membership database and the administrator to the summary.
 */
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Obvilix.Common.Loadins;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using System;
using System.Drawing;

namespace Obvilix.Console.MMC
{
    public class CoreAdministratorControl : CoreSetupStateBase
    {
        private IContainer components;
        private TextBox textBoxConfirmPassword;
        private Label labelConfirmPassword;
        private TextBox textBoxPassword;
        private Label labelPassword;
        private TextBox textBoxCoreAdministrator;
        private Label label4;
        private Label label3;
        private LinkLabel linkLabelLearnMore;
        private Label label2;
        private Label label1;

        /// <summary>
        /// Core Console Administrator Name
        /// </summary>
        public string CoreAdminName { get; private set; }
        /// <summary>
        /// Core Console Administrator Password
        /// </summary>
        public string Password { get; private set; }
        
        public CoreAdministratorControl(CoreSetupStepsNames name, CoreSetupForm setup)
            : base(name, setup)
        {
            InitializeComponent();
            StepDisplayName = this.label1.Text;
        }
        /// <summary>
        /// No execution is created when the database connection step is among the failed
        /// configurations; otherwise the execution gets that step's AdminAuthInfo.
        /// </summary>
        public override SetupPageExecution GetExecution()
        {
            if (Setup.FailedConfigurations.Contains(Setup.DatabaseConnectionState))
            {
                return null;
            }
            Tracer.Trace("About to create a Membership Database");
            return new CoreAdministratorExecution(this, CoreAdminName, Password, Setup.CoreSrvNode.CoreService,
                Setup.DatabaseConnectionState.AdminAuthInfo);
        }

        /// <summary>
        /// Appends "FCCMembership" to an existing database-name entry, so "Core" becomes "Core,
        /// FCCMembership", or adds the entry if absent; this is skipped when the step is skipped.
        /// The administrator rows use Dictionary.Add, which throws if a key with the same text
        /// already exists. The password shows only when settings.ShowPassword is already true.
        /// </summary>
        public override void PopulateConfigurationComplete(System.Collections.Generic.Dictionary<string, string> items, ConfigurationCompleteSettings settings)
        {
            string strDatabases = null;
            items.TryGetValue(ConsoleResourceMgr.GetString("tag_cs_SqlDatabaseName"), out strDatabases);
            if (!Setup.SkipStepList.Contains(CoreSetupStepsNames.CoreAdministrator))
            {
                if (strDatabases == null)
                {
                    items.Add(ConsoleResourceMgr.GetString("tag_cs_SqlDatabaseName"), "FCCMembership");
                }
                else
                {
                    strDatabases = strDatabases + ", FCCMembership";
                    items[ConsoleResourceMgr.GetString("tag_cs_SqlDatabaseName")] = strDatabases;
                }
            }
            items.Add(ConsoleResourceMgr.GetString("tag_cs_ObvilixCoreAdminUser"), Setup.CoreAdministratorState.CoreAdminName);
            settings.ShowButton = true;
            settings.ShowCheckbox = true;
            string strPassword = String.Empty;
            if (settings.ShowPassword)
            {
                strPassword = Setup.CoreAdministratorState.Password;
            }
            else
            {
                strPassword = ConsoleResourceMgr.GetString("tag_cs_Hidden");
            }
            items.Add(ConsoleResourceMgr.GetString("tag_cs_ObvilixCoreAdminPassword"), strPassword);
        }

        /// <summary>
        /// A skipped step moves to apply settings without validation. A failed validation leaves
        /// the wizard on this page; otherwise base.Next runs before the selections are stored.
        /// </summary>
        public override void Next()
        {
            Tracer.Trace("In CoreAdministratorControl::Next");
            if (Setup.SkipStepList.Contains(CoreSetupStepsNames.CoreAdministrator))
            {
                Setup.CurrentState = Setup.ApplySettingsControl;
                return;
            }
            
            if (ValidateUserInput())
            {
                base.Next();
                StoreUserSelection();
                Setup.CurrentState = Setup.ApplySettingsControl;
            }
        }

        /// <summary>
        /// An empty password is kept as null rather than an empty string.
        /// </summary>
        private void StoreUserSelection()
        {
            CoreAdminName = textBoxCoreAdministrator.Text;
            Password = textBoxPassword.Text;
            if (Password == string.Empty)
            {
                Password = null;
            }
        }

        /// <summary>
        /// The name must be one or more word characters, so "core_admin1" passes and "core admin"
        /// fails. The password must be 8 to 15 non-space characters with an ASCII letter and a
        /// digit or non-word character, and the confirmation must match exactly. Each failure shows
        /// an error box and returns false.
        /// </summary>
        private bool ValidateUserInput()
        {
            String strLogMessage = ConsoleResourceMgr.GetString("tag_cs_CoreAdminUserInvalid");
            String strLogMessageForPasswordStrength = ConsoleResourceMgr.GetString("tag_cs_PswStrength");

            Regex administratorPattern = new Regex("^\\w+$");
            if (!administratorPattern.IsMatch(textBoxCoreAdministrator.Text))
            {
                Setup.OwnerSnapin.ShowMessageBox(strLogMessage, "Obvilix Core Setup", MessageBoxButtons.OK, MessageBoxIcon.Error);

                return false;
            }

            Regex passwordPattern = new Regex("^(?=.*[0-9(.*\\W)])(?=.*[a-zA-Z])\\S{8,15}$");
            bool isMatch = passwordPattern.IsMatch(textBoxPassword.Text);
            if (!isMatch)
            {
                Setup.OwnerSnapin.ShowMessageBox(strLogMessageForPasswordStrength, "Obvilix Core Setup", MessageBoxButtons.OK, MessageBoxIcon.Error);

                return false;
            }

            if ((textBoxConfirmPassword.Text.Equals(textBoxPassword.Text, StringComparison.CurrentCulture)) == false)
            {
                Setup.OwnerSnapin.ShowMessageBox(strLogMessageForPasswordStrength, "Obvilix Core Setup", MessageBoxButtons.OK, MessageBoxIcon.Error);

                return false;
            }

            return true;
        }

        /// <summary>
        /// Opens help for the context the core loadin maps to the MMC root node.
        /// </summary>
        private void linkLabelLearnMore_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            CoreServiceClient coreSrvCli = Setup.CoreSrvNode.CoreService;

            string context  = coreSrvCli.LoadinManager.CoreLoadin.HelpContexts.GetHelpContext(ConsoleNode.MMCRoot);
            coreSrvCli.ShowHelp(context);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Both password boxes mask input with the system password character.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(CoreAdministratorControl));
            textBoxConfirmPassword = new TextBox();
            labelConfirmPassword = new Label();
            textBoxPassword = new TextBox();
            labelPassword = new Label();
            textBoxCoreAdministrator = new TextBox();
            label4 = new Label();
            label3 = new Label();
            linkLabelLearnMore = new LinkLabel();
            label2 = new Label();
            label1 = new Label();
            SuspendLayout();

            // textBoxConfirmPassword
            resources.ApplyResources(textBoxConfirmPassword, "textBoxConfirmPassword");
            textBoxConfirmPassword.Name = "textBoxConfirmPassword";
            textBoxConfirmPassword.UseSystemPasswordChar = true;

            // labelConfirmPassword
            resources.ApplyResources(labelConfirmPassword, "labelConfirmPassword");
            labelConfirmPassword.Name = "labelConfirmPassword";

            // textBoxPassword
            resources.ApplyResources(textBoxPassword, "textBoxPassword");
            textBoxPassword.Name = "textBoxPassword";
            textBoxPassword.UseSystemPasswordChar = true;

            // labelPassword
            resources.ApplyResources(labelPassword, "labelPassword");
            labelPassword.Name = "labelPassword";

            // textBoxCoreAdministrator
            resources.ApplyResources(textBoxCoreAdministrator, "textBoxCoreAdministrator");
            textBoxCoreAdministrator.Name = "textBoxCoreAdministrator";

            // label4
            resources.ApplyResources(label4, "label4");
            label4.Name = "label4";

            // label3
            resources.ApplyResources(label3, "label3");
            label3.ForeColor = Color.Gray;
            label3.Name = "label3";

            // linkLabelLearnMore
            resources.ApplyResources(linkLabelLearnMore, "linkLabelLearnMore");
            linkLabelLearnMore.Name = "linkLabelLearnMore";
            linkLabelLearnMore.TabStop = true;
            linkLabelLearnMore.LinkClicked += linkLabelLearnMore_LinkClicked;

            // label2
            resources.ApplyResources(label2, "label2");
            label2.Name = "label2";

            // label1
            resources.ApplyResources(label1, "label1");
            label1.Name = "label1";

            // CoreAdministratorControl
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Controls.Add(textBoxConfirmPassword);
            Controls.Add(labelConfirmPassword);
            Controls.Add(textBoxPassword);
            Controls.Add(labelPassword);
            Controls.Add(textBoxCoreAdministrator);
            Controls.Add(label4);
            Controls.Add(label3);
            Controls.Add(linkLabelLearnMore);
            Controls.Add(label2);
            Controls.Add(label1);
            Name = "CoreAdministratorControl";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
