/*
 * A wizard step that picks a SQL Server instance and an authentication mode for the core database.
 * PopulateControls clears earlier input and enumerates instances on a worker under a timed
 * progress dialog. It then fills the combo box and picks a default entry; in Express mode the page
 * may hide itself and auto-select the single local instance. Next copies the controls into the
 * public properties, validates them if the page is visible, and tests the connection. On success
 * it records whether admin credentials are needed, may add CoreAdministrator to the skip list, and
 * moves on. GetExecution and the summary page read only the stored properties, so they reflect the
 * last Next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using Obvilix.Common.Services;
using Obvilix.Console.DataStore;
using System.Threading;
using System.ComponentModel;

namespace Obvilix.Console.MMC
{
    public class DatabaseConnectionControl : CoreSetupStateBase
    {
        #region User Action Private Data
        /// <summary>
        /// These four values are written only by StoreUserSelection and read by GetExecution,
        /// PopulateConfigurationComplete and the connection test in Next.
        /// </summary>
        public bool UseWindowsAuthetication { get; private set; }
        public string LoginId { get; private set; }
        public string Password { get; private set; }
        public string DBServerInstance { get; private set; }
        #endregion

        /// <summary>
        /// Reads through CoreClient, which stays null until PopulateControls assigns it, so
        /// Load_ServerInstances must run only after that assignment.
        /// </summary>
        private SqlConfiguration Configuration
        {
            get
            {
                return CoreClient.Configuration.DataStoreConfig;
            }
        }

        private CoreServiceClient CoreClient { get; set; }

        /// <summary>
        /// Set from the TestConnection result in Next, then overwritten on failure according to
        /// setup mode. PopulateControls reads it to decide whether Express mode keeps the page
        /// visible.
        /// </summary>
        public bool NeededAdminRoleCredentials { get; private set; }
        /// <summary>
        /// Admin credentials returned by TestConnection. Cleared on each PopulateControls, then
        /// passed to GetDatabaseStatus and to the execution built by GetExecution.
        /// </summary>
        public AuthenticationInfo AdminAuthInfo { get; private set; }

        public DatabaseConnectionControl(CoreSetupStepsNames name, CoreSetupForm setup)
            : base(name, setup)
        {
            InitializeComponent();
            StepDisplayName = label1.Text;
        }

        #region Override functions
        public override SetupPageExecution GetExecution()
        {
            Tracer.Trace("About to create an Operational Database");
            // Built from the stored properties, not the current control text, so edits made after
            // the last Next are not used.
            return new DatabaseConnectionExecution(Setup.OwnerSnapin, Setup.CoreSrvNode, this, UseWindowsAuthetication, LoginId, Password, DBServerInstance, AdminAuthInfo);
        }

        public override void PopulateConfigurationComplete(Dictionary<string, string> items, ConfigurationCompleteSettings settings)
        {
            // Instance and login are read through Setup.DatabaseConnectionState, while the auth
            // mode uses this object's own property. The database name row is a fixed literal, and
            // the password is never added.
            items.Add(Obvilix.Console.Common.ConsoleResourceMgr.GetString("tag_cs_SqlServer_Instance"), Setup.DatabaseConnectionState.DBServerInstance);
            items.Add(Obvilix.Console.Common.ConsoleResourceMgr.GetString("tag_cs_SqlDatabaseName"), "ObvilixCore"); 
            if (UseWindowsAuthetication == true)
            {
                items.Add(Obvilix.Console.Common.ConsoleResourceMgr.GetString("tag_cs_SqlAuthInstance"), Obvilix.Console.Common.ConsoleResourceMgr.GetString("tag_cs_WindowsAuth"));
            }
            else
            {
                items.Add(Obvilix.Console.Common.ConsoleResourceMgr.GetString("tag_cs_SqlAuthInstance"), Obvilix.Console.Common.ConsoleResourceMgr.GetString("tag_cs_SqlServerAuth"));
                items.Add(Obvilix.Console.Common.ConsoleResourceMgr.GetString("tag_cs_LoginId"), Setup.DatabaseConnectionState.LoginId);
            }
        }

        //When enter the page, populate the DB information into the controls
        public override void PopulateControls()
        {
            // Every entry to the page starts blank, and clearing AdminAuthInfo keeps credentials
            // from an earlier pass from reaching the next execution.
            LoginId = string.Empty;
            textBoxLoginID.Text = LoginId;
            Password = string.Empty;
            textBoxPassword.Text = Password;
            comboBoxSqlServers.Text = string.Empty;
            AdminAuthInfo = null;

            // Visible is still false while Load_ServerInstances runs. In Express mode that takes
            // its hidden-page path, which narrows the list to instances on this machine.
            Visible = false;
            Refresh();

            CoreClient = Setup.CoreSrvNode.CoreService;

            Load_ServerInstances(Setup);

            Visible = true;

            if (CoreSetupModes.Express == Setup.SetupMode)
            {
                // Remove SQL server list by default if there is no admin credential needed
                // But needs to show SQL server list if the credential is needed (local admin or SQL admin)
                // OR // There will be more than one SQL instance running on LOCAL computer
                if (NeededAdminRoleCredentials == true || (comboBoxSqlServers.Items.Count - 1) == 0 || (comboBoxSqlServers.Items.Count - 1) > 1)
                {
                    Visible = true;
                }
                else
                {
                    Visible = false;
                    // Fills the form and the stored properties, so a hidden page can go through
                    // Next without form validation.
                    InitExpressModeConfigurations();
                }
            }
        }

        public override void Next()
        {
            Tracer.Trace("In DatabaseConnectionControl::Next");

            if (Setup.SkipStepList.Contains(CoreSetupStepsNames.DatabaseConnection))
            {
                Setup.CurrentState = Setup.CoreAdministratorState;
                return;
            }
            // Stored before validation, so the properties hold the current control values even
            // when validation fails.
            StoreUserSelection();

            // A hidden page was filled by InitExpressModeConfigurations, so only the connection
            // test runs.
            if (Visible)
            {
                if (ValidateFormInput())
                {
                    ValidateExpressAndCustomModeForDBCreation();
                }
            }
            else
            {
                ValidateExpressAndCustomModeForDBCreation();
            }
        }
        #endregion

        private void ValidateExpressAndCustomModeForDBCreation()
        {
            // Tests the stored selection with no admin credentials passed in. TestConnection
            // reports through out parameters whether admin credentials are needed and which to
            // use.
            bool neededAdminRoleCredentials = false;
            AuthenticationInfo localAdminAuthInfo = null;
            DatabaseConnectionExecution execution = null;
            execution = new DatabaseConnectionExecution(Setup.OwnerSnapin, Setup.CoreSrvNode, this, UseWindowsAuthetication, LoginId, Password, DBServerInstance, null);
            bool success = execution.TestConnection( out neededAdminRoleCredentials, out localAdminAuthInfo);

            NeededAdminRoleCredentials = neededAdminRoleCredentials;
            AdminAuthInfo = localAdminAuthInfo;
            if (success)
            {
                // Steps to Determine to skip Core Administrator Step
                //
                // 1.) If credentials are correct in DBConnection page
                // 2.) If DB exists on the instance
                // 3.) If DB does not have any user's data

                string sqlServer = string.Empty;
                string sqlInstance = string.Empty;
                if (execution != null)
                {
                    // Splits the stored server\instance text into the server and instance names
                    // that the status query needs.
                    execution.SplitServerInstance(out sqlServer, out sqlInstance);
                }
                // If the membership database exists but holds no user data, the core administrator
                // step is queued to be skipped. Nothing here removes it again.
                if (EDatabaseStatus.powerOnWithoutData == Setup.CoreSrvNode.CoreService.DatabaseManager.GetDatabaseStatus("FCCMembership", sqlServer, sqlInstance, AdminAuthInfo))
                {
                    Setup.SkipStepList.Add(CoreSetupStepsNames.CoreAdministrator);
                }

                // A hidden Express page moves to the next state without calling base.Next().
                if (Visible)
                {
                    base.Next();
                }
                Setup.CurrentState = Setup.CoreAdministratorState;

            }
            else
            {
                // On failure the current state is unchanged, and the flag from TestConnection is
                // replaced: false in Custom mode, true otherwise. In Express mode, true keeps the
                // page visible the next time it is populated.
                if (CoreSetupModes.Custom == Setup.SetupMode)
                {
                    NeededAdminRoleCredentials = false;
                }
                else
                {
                    NeededAdminRoleCredentials = true;
                }
            }
        }

        //record User choicec in the current state
        private void StoreUserSelection()
        {
            // Only the instance name is trimmed; the login and password are stored exactly as
            // typed.
            UseWindowsAuthetication = radioButtonWindowsAuthentication.Checked == true ? true : false;
            LoginId = textBoxLoginID.Text;
            Password = textBoxPassword.Text;
            DBServerInstance = comboBoxSqlServers.Text.Trim();
        }

        /// <summary>
        /// Reads the controls directly, not the stored properties, and is shared by Next, the Test
        /// button and TestDatabaseConnection. Checks run in this order: a non-blank instance, a
        /// name that SplitServerInstance accepts, then a login and a password, the last two only
        /// for SQL authentication.
        /// </summary>
        private bool ValidateFormInput()
        {
            // Validate User input if any of the control is visible.
            if (  string.IsNullOrEmpty(comboBoxSqlServers.Text.Trim())  )
            {
                Tracer.Assert(Setup.OwnerSnapin != null, "ValidateFormInput 1");

                Setup.OwnerSnapin.ShowMessageBox(Obvilix.Console.Common.ConsoleResourceMgr.GetString("tag_dpc_PromptForServerInstance"),
                    Obvilix.Console.Common.ConsoleResourceMgr.GetString("tag_dpc_ValidationErrorDlgTitle"),
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }

            DatabaseConnectionExecution execution = new DatabaseConnectionExecution(Setup.OwnerSnapin, 
                                                                                    Setup.CoreSrvNode, 
                                                                                    this, 
                                                                                    radioButtonWindowsAuthentication.Checked, 
                                                                                    textBoxLoginID.Text, 
                                                                                    textBoxPassword.Text, 
                                                                                    comboBoxSqlServers.Text, 
                                                                                    null);
            string strSQLServerName, strSQLInstanceName;

            // A name that cannot be split fails without a message box from this method.
            if (false == execution.SplitServerInstance(out strSQLServerName, out strSQLInstanceName))
            {
                return false;
            }

            // Compared untrimmed with string.Empty, so a login made only of spaces passes.
            if (radioButtonSQLAuthentication.Checked && string.Empty == textBoxLoginID.Text)
            {
                Tracer.Assert(Setup.OwnerSnapin != null, "ValidateFormInput 2");

                Setup.OwnerSnapin.ShowMessageBox(Obvilix.Console.Common.ConsoleResourceMgr.GetString("tag_dpc_PromptEnterUserName"),
                    Obvilix.Console.Common.ConsoleResourceMgr.GetString("tag_dpc_ValidationErrorDlgTitle"),
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }

            if (radioButtonSQLAuthentication.Checked && string.Empty == textBoxPassword.Text)
            {
                Tracer.Assert(Setup.OwnerSnapin != null, "ValidateFormInput 3");

                Setup.OwnerSnapin.ShowMessageBox(Obvilix.Console.Common.ConsoleResourceMgr.GetString("tag_dpc_PromptEnterPassword"),
                    Obvilix.Console.Common.ConsoleResourceMgr.GetString("tag_dpc_ValidationErrorDlgTitle"),
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }
            return true;
        }

        // Load_ServerInstances -- Re-scans and displays the list of available SQL Server instances.
        private void Load_ServerInstances(CoreSetupForm setup)
        {
            // Rebuilds the list from scratch: clear, append the enumerated servers, add the
            // configured server if it is missing, optionally filter and preselect, then append the
            // browse entry. Both branches end in EndUpdate, which balances this BeginUpdate.
            comboBoxSqlServers.BeginUpdate();
            comboBoxSqlServers.Items.Clear();

            // enumerate the SQL instances on CoreSrv machine and populate the DBInstances dropdown
            AddDbServers(Setup);

            bool bCoreConfigured = Configuration.Configured;

            // Make sure the configured server, if any, shows up in the dropdown list.
            if (bCoreConfigured && -1 == comboBoxSqlServers.FindStringExact(Configuration.ServerName))
            {
                // FindStringExact ignores case, so the configured server is added, in upper case
                // at the top, only when no entry matches it in any casing.
                comboBoxSqlServers.Items.Insert(0, Configuration.ServerName.ToUpper());
            }

            // Show all SQL Server instances available according to the lookup mode
            if (comboBoxSqlServers.Items.Count > 0 && CoreSetupModes.Express == Setup.SetupMode)
            {
                // The items are copied into a list of strings so the query below can run over
                // them.
                List<string> slist = new List<string>();
                foreach (string s in comboBoxSqlServers.Items)
                {
                    slist.Add(s);
                }

                // Keeps entries whose text before the first backslash equals the machine name
                // exactly and case-sensitively, sorted. Example on machine HOST1:
                // "HOST1\SQLEXPRESS" and "HOST1" are kept, "host1\A" and "OTHER\B" are dropped.
                IEnumerable<string> q = from server in slist
                                            where server.Split(new char[] { '\\' })[0] == Environment.MachineName
                                            orderby server
                                            select server;

                                // A visible page means a rescan chosen from the browse entry. With
                                // zero or several local matches it keeps the full list and
                                // preselects an entry; with exactly one match the list shrinks to
                                // it. A hidden page, as on first load, is always narrowed to local
                                // matches, which may be none.
                                if (Visible == true)
                                {
                    if ((q.Count() == 0) || (q.Count() > 1))
                    {
                        //Use configured value of SQL server instance if some value is stored in the configuration
                        if (bCoreConfigured)
                        {
                            // Tries the configured server first, else the first entry starting
                            // with the machine name (FindString is a case-insensitive prefix
                            // match), else index 0.
                            comboBoxSqlServers.SelectedIndex = comboBoxSqlServers.FindStringExact(Configuration.ServerName);
                        }
                        else
                        {
                            comboBoxSqlServers.SelectedIndex = comboBoxSqlServers.FindString(Environment.MachineName);
                        }
                        if (comboBoxSqlServers.SelectedIndex < 0)
                        {
                            // Otherwise default to the first server instance on the list.
                            comboBoxSqlServers.SelectedIndex = 0;
                        }
                    }
                    else
                    {
                        comboBoxSqlServers.Items.Clear();
                        comboBoxSqlServers.Items.AddRange(q.ToArray());
                    }
                }
                else
                {
                    // The narrowed list gets no SelectedIndex, so the combo text stays as
                    // PopulateControls cleared it unless something else selects an entry.
                    comboBoxSqlServers.Items.Clear();
                    comboBoxSqlServers.Items.AddRange(q.ToArray());
                }
                // The browse entry is always appended last, which is why callers subtract one from
                // Items.Count.
                comboBoxSqlServers.Items.Add(Obvilix.Console.Common.ConsoleResourceMgr.GetString("tag_cpc_DbBrowseForServers"));
                comboBoxSqlServers.EndUpdate();
            }
            else
            {
                // Use the configured SQL server instance name by defaullt
                if (comboBoxSqlServers.Items.Count > 0)
                {
                    // Custom mode, or an empty list in Express mode; the same configured,
                    // machine-prefix, then first-entry preference applies.
                    if (bCoreConfigured)
                    {
                        comboBoxSqlServers.SelectedIndex = comboBoxSqlServers.FindStringExact(Configuration.ServerName);
                    }
                    else
                    {
                        comboBoxSqlServers.SelectedIndex = comboBoxSqlServers.FindString(Environment.MachineName);
                    }
                    if (comboBoxSqlServers.SelectedIndex < 0)
                    {
                        comboBoxSqlServers.SelectedIndex = 0;
                    }
                }
                // With no servers found, the browse entry is the only item.
                comboBoxSqlServers.Items.Add(Obvilix.Console.Common.ConsoleResourceMgr.GetString("tag_cpc_DbBrowseForServers"));
                comboBoxSqlServers.EndUpdate();
            }

            // The hidden placeholder label's text is the format pattern, and it gets the server
            // count without the browse entry.
            labelComboCaption.Text = string.Format(labelPlaceholder.Text, (comboBoxSqlServers.Items.Count - 1));
        }
        // Remote CoreSvr and find out all the DB server instances
        protected void AddDbServers(CoreSetupForm setup)
        {
            // Runs GetInstalledServerNames on the ProgressForm worker, with a timeout taken from
            // ConsoleConfig. ShowDialog blocks until Completed closes the form or Timed disposes
            // it, and results are added only from Completed.
            string title = Obvilix.Console.Common.ConsoleResourceMgr.GetString("tag_cs_CreateDBConnection");
            string messageText = Obvilix.Console.Common.ConsoleResourceMgr.GetString("tag_cs_LookingForDBServers");
            Thread serverEnumThread = null;

            int timeoutSec = Obvilix.Console.Common.ConsoleConfig.EnumSqlServersGuiTimeoutSeconds;
            ProgressForm tmpForm = new ProgressForm(title, messageText, timeoutSec, false);

            tmpForm.LongThread = delegate(object senderObj, DoWorkEventArgs workArg)
            {
                // The worker thread is captured so the Timed handler can abort it.
                serverEnumThread = Thread.CurrentThread;

                BackgroundWorker backWorker = (BackgroundWorker)senderObj;

                try
                {
                    //The server enumeration method will use a different CoreSrv, in case the currently connected one responds too slowly.
                    List<string> servers = Setup.CoreSrvNode.CoreService.DatabaseManager.GetInstalledServerNames();
                    workArg.Result = servers;
                }
                catch (ThreadAbortException e)
                {
                    Tracer.Trace(@"Warning: In DatabasePropertiesControl.AddDbServers(): Thread aborted when discovering DB server instances. Message: " + e.Message);
                }
            };

            // On timeout the enumeration thread is aborted if it has started, and the buttons are
            // disabled. Disposing the form ends ShowDialog, and any later result is ignored.
            tmpForm.Timed += delegate(object senderObj, EventArgs evArg)
            {
                // Abort the server name enumeration thread
                if (null != serverEnumThread)
                {
                    serverEnumThread.Abort();
                }

                tmpForm.SetButtons(false, false);

                // ignore whatever the ProgressForm might have gotten from the second thread
                tmpForm.Dispose();
            };

            tmpForm.Completed = delegate(object senderObj, RunWorkerCompletedEventArgs complArg)
            {
                // Don't verify cancelled here, because we get here if the thread is virtually killed by Timeout.
                if (null == complArg.Error && null != complArg.Result)
                {
                    List<string> servers = (List<string>)complArg.Result;
                    if (servers != null)
                    {
                        // Sorted with the default string comparer before being appended after the
                        // cleared list.
                        servers.Sort();
                        comboBoxSqlServers.Items.AddRange(servers.ToArray());
                    }
                }
                tmpForm.Close();
            };

            tmpForm.ShowDialog();
        }
        #region Component Designer generated code

        private void buttonTest_Click(object sender, EventArgs e)
        {
            // Tests what is on screen with a success message, without changing the stored
            // properties or the flags that Next sets.
            if (ValidateFormInput())
            {
                // "True" to show 'Connection Successful' message.
                bool bShowSuccessMessage = true;
                bool userMustVerifyLoginFailed = false;
                DatabaseConnectionExecution execution = new DatabaseConnectionExecution(Setup.OwnerSnapin, Setup.CoreSrvNode, this, radioButtonWindowsAuthentication.Checked, textBoxLoginID.Text, textBoxPassword.Text, comboBoxSqlServers.Text, null);

                execution.TestConnection(bShowSuccessMessage, userMustVerifyLoginFailed);
            }
        }

        // Test Database connection and report errors
        public bool TestDatabaseConnection(bool bShowSuccessMessage, bool userMustVerifyLoginFailed)
        {
            // Returns false without testing when the form is invalid; otherwise returns the result
            // of the connection test.
            if (ValidateFormInput())
            {
                bool shouldUserVerifyLoginFailed = userMustVerifyLoginFailed;
                DatabaseConnectionExecution execution = new DatabaseConnectionExecution(Setup.OwnerSnapin,
                                                                                        Setup.CoreSrvNode, this,
                                                                                        radioButtonWindowsAuthentication.Checked,
                                                                                        textBoxLoginID.Text, textBoxPassword.Text,
                                                                                        comboBoxSqlServers.Text, null);

                return execution.TestConnection(bShowSuccessMessage, shouldUserVerifyLoginFailed);
            }
            return false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        // Initialize Database connection configurations with default value for EXPRESS Mode
        public void InitExpressModeConfigurations()
        {
            // Use Windows authentication
            radioButtonWindowsAuthentication.Checked = true;

            // Should contain only one instance *AND* a line saying "Browse for more"
            Tracer.Assert(2 == comboBoxSqlServers.Items.Count, "There should be exact one SQL Server instance available and a text 'Browse for more...'.");

            // Takes the first item that is not the browse entry; for the expected [instance,
            // browse entry] list this is the single instance. Checking Windows authentication
            // above also fires its CheckedChanged handler.
            foreach (string str in comboBoxSqlServers.Items)
            {
                if (str != Obvilix.Console.Common.ConsoleResourceMgr.GetString("tag_cpc_DbBrowseForServers"))
                {
                    comboBoxSqlServers.Text = str;
                    Tracer.Trace("Used isnatnce name: " + str);
                    break;
                }
            }

            StoreUserSelection();
        }

        private void radioButtonSQLAuthentication_Click(object sender, EventArgs e)
        {
            // Wired to this radio button's CheckedChanged in InitializeComponent, so it runs both
            // when the button becomes checked and when it becomes unchecked.
            textBoxLoginID.Enabled = textBoxPassword.Enabled = true;
        }

        private void radioButtonWindowsAuthentication_Click(object sender, EventArgs e)
        {
            textBoxLoginID.Enabled = textBoxPassword.Enabled = false;
        }

        // Re-scan the SQL Server instances when the "Browse for more" entry is chosen
        private void comboBoxSqlServers_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Compared ignoring case in the current culture. The rescan sets SelectedIndex again,
            // which raises this event again, but the text is then a server name, so it does not
            // loop.
            if (comboBoxSqlServers.Text.Equals(Obvilix.Console.Common.ConsoleResourceMgr.GetString("tag_cpc_DbBrowseForServers"), StringComparison.CurrentCultureIgnoreCase))
            {
                Load_ServerInstances(Setup);
            }
        }

        /// <summary>
        /// Windows authentication starts checked, and the radio handlers are attached to
        /// CheckedChanged rather than Click.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DatabaseConnectionControl));
            this.buttonTest = new System.Windows.Forms.Button();
            this.textBoxPassword = new System.Windows.Forms.TextBox();
            this.labelPassword = new System.Windows.Forms.Label();
            this.textBoxLoginID = new System.Windows.Forms.TextBox();
            this.labelLoginID = new System.Windows.Forms.Label();
            this.radioButtonSQLAuthentication = new System.Windows.Forms.RadioButton();
            this.radioButtonWindowsAuthentication = new System.Windows.Forms.RadioButton();
            this.label3 = new System.Windows.Forms.Label();
            this.comboBoxSqlServers = new System.Windows.Forms.ComboBox();
            this.labelPlaceholder = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.labelComboCaption = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // buttonTest
            // 
            resources.ApplyResources(this.buttonTest, "buttonTest");
            this.buttonTest.Name = "buttonTest";
            this.buttonTest.UseVisualStyleBackColor = true;
            this.buttonTest.Click += new System.EventHandler(this.buttonTest_Click);
            // 
            // textBoxPassword
            // 
            resources.ApplyResources(this.textBoxPassword, "textBoxPassword");
            this.textBoxPassword.Name = "textBoxPassword";
            // 
            // labelPassword
            // 
            resources.ApplyResources(this.labelPassword, "labelPassword");
            this.labelPassword.Name = "labelPassword";
            // 
            // textBoxLoginID
            // 
            resources.ApplyResources(this.textBoxLoginID, "textBoxLoginID");
            this.textBoxLoginID.Name = "textBoxLoginID";
            // 
            // labelLoginID
            // 
            resources.ApplyResources(this.labelLoginID, "labelLoginID");
            this.labelLoginID.Name = "labelLoginID";
            // 
            // radioButtonSQLAuthentication
            // 
            resources.ApplyResources(this.radioButtonSQLAuthentication, "radioButtonSQLAuthentication");
            this.radioButtonSQLAuthentication.Name = "radioButtonSQLAuthentication";
            this.radioButtonSQLAuthentication.TabStop = true;
            this.radioButtonSQLAuthentication.UseVisualStyleBackColor = true;
            this.radioButtonSQLAuthentication.CheckedChanged += new System.EventHandler(this.radioButtonSQLAuthentication_Click);
            // 
            // radioButtonWindowsAuthentication
            // 
            resources.ApplyResources(this.radioButtonWindowsAuthentication, "radioButtonWindowsAuthentication");
            this.radioButtonWindowsAuthentication.Checked = true;
            this.radioButtonWindowsAuthentication.Name = "radioButtonWindowsAuthentication";
            this.radioButtonWindowsAuthentication.TabStop = true;
            this.radioButtonWindowsAuthentication.UseVisualStyleBackColor = true;
            this.radioButtonWindowsAuthentication.CheckedChanged += new System.EventHandler(this.radioButtonWindowsAuthentication_Click);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // comboBoxSqlServers
            // 
            resources.ApplyResources(this.comboBoxSqlServers, "comboBoxSqlServers");
            this.comboBoxSqlServers.FormattingEnabled = true;
            this.comboBoxSqlServers.Name = "comboBoxSqlServers";
            this.comboBoxSqlServers.SelectedIndexChanged += new System.EventHandler(this.comboBoxSqlServers_SelectedIndexChanged);
            // 
            // labelPlaceholder
            // 
            resources.ApplyResources(this.labelPlaceholder, "labelPlaceholder");
            this.labelPlaceholder.Name = "labelPlaceholder";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // labelComboCaption
            // 
            resources.ApplyResources(this.labelComboCaption, "labelComboCaption");
            this.labelComboCaption.Name = "labelComboCaption";
            // 
            // DatabaseConnectionControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.labelComboCaption);
            this.Controls.Add(this.buttonTest);
            this.Controls.Add(this.textBoxPassword);
            this.Controls.Add(this.labelPassword);
            this.Controls.Add(this.textBoxLoginID);
            this.Controls.Add(this.labelLoginID);
            this.Controls.Add(this.radioButtonSQLAuthentication);
            this.Controls.Add(this.radioButtonWindowsAuthentication);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.comboBoxSqlServers);
            this.Controls.Add(this.labelPlaceholder);
            this.Controls.Add(this.label1);
            this.Name = "DatabaseConnectionControl";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Button buttonTest;
        private System.Windows.Forms.TextBox textBoxPassword;
        private System.Windows.Forms.Label labelPassword;
        private System.Windows.Forms.TextBox textBoxLoginID;
        private System.Windows.Forms.Label labelLoginID;
        private System.Windows.Forms.RadioButton radioButtonSQLAuthentication;
        private System.Windows.Forms.RadioButton radioButtonWindowsAuthentication;
        private System.Windows.Forms.Label label3;
        /// <summary>
        /// After each load its last item is the browse entry, which triggers a rescan when chosen.
        /// </summary>
        private System.Windows.Forms.ComboBox comboBoxSqlServers;
        /// <summary>
        /// Its Text is used only as the string.Format pattern for labelComboCaption.
        /// </summary>
        private System.Windows.Forms.Label labelPlaceholder;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label labelComboCaption;
        #endregion
    }
}
