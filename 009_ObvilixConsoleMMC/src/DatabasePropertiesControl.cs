/*
 * Lets the user pick the SQL Server instance and authentication mode for the core data store, test
 * the connection, create or upgrade the databases, and save the result into the service
 * configuration. It runs in two modes. The property-page constructor takes a DatabaseProperties
 * owner, disables the input groups, hides Test Connection and marks the owner dirty on edits. The
 * snap-in constructor has no owner and leaves the inputs live. Saving runs ApplyChanges, which
 * calls ValidateFormInput, TestConnection and Commit in that order, and Commit calls
 * CreateCoreDatabaseOnThread before writing the configuration. Server discovery and database
 * creation run under modal ProgressForm dialogs whose timeouts abort the worker thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Management;
using System.Net;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.DataStore;
using Obvilix.Console.SDK;
using Microsoft.ManagementConsole;

namespace Obvilix.Console.MMC {
    internal partial class DatabasePropertiesControl : UserControl {
        /// <summary>
        /// Matches the signature of GetAuthenticationInfoFromUser, so that method can marshal
        /// itself onto CoreClient's thread through Invoke.
        /// </summary>
        private delegate AuthenticationInfo GetAuthenticationDelegate(string hostname, String instanceName);

        /// <summary>
        /// Owning property page, or null when the snap-in constructor built the control; every
        /// Dirty update and the Configuration lookup check for null first.
        /// </summary>
        private DatabaseProperties m_owner = null;
        private ConsoleSnapin m_consoleSnapin = null;
        private Tracing m_tracer = new Tracing("CoreConsole", "MMC3Snapin");

        /// <summary>
        /// Both constructors set this to true, and only a successful server lookup in AddDbServers
        /// clears it.
        /// </summary>
        public Boolean IsRefreshRequired {
            get;
            set;
        }

        /// <summary>
        /// Returns the owner's Configuration when there is an owner, else the service's
        /// DataStoreConfig. If that is null, an error is traced and a new SqlConfiguration is
        /// created on each read.
        /// </summary>
        SqlConfiguration Configuration {
            get {
                SqlConfiguration dataStoreConfiguration;

                if (null != m_owner) {
                    dataStoreConfiguration = m_owner.Configuration;
                } else {
                    dataStoreConfiguration = CoreClient.Configuration.DataStoreConfig;
                }

                if (null == dataStoreConfiguration) {
                    m_tracer.Error("Cannot retrieve Datastore configuration information");
                    dataStoreConfiguration = new SqlConfiguration();
                }

                return dataStoreConfiguration;
            }
        }

        /// <summary>
        /// Raised at the end of RefreshData with the same loadServers flag, after the controls have
        /// been reloaded.
        /// </summary>
        internal event RefreshHandler OnRefresh;

        /// <summary>
        /// Service client behind every database call, dialog marshalling and configuration write
        /// here; it is set only in the public constructors.
        /// </summary>
        internal CoreServiceClient CoreClient {
            get;
            private set;
        }
        internal CoreServerNode CoreNode {
            get;
            private set;
        }

        /// <summary>
        /// Reaching this constructor trips a debug assertion, and InitializeComponent is never
        /// called, so it has no child controls.
        /// </summary>
        private DatabasePropertiesControl() {
            /// Set a debug assertion as this call should be prohibited
            m_tracer.Assert(false, "Private constructor is prohibited.");
        }

        /// <summary>
        /// In snap-in mode the list keeps insertion order, so Load_ServerInstances can put the
        /// configured server first and the browse entry last; the Configure button is hidden.
        /// </summary>
        internal DatabasePropertiesControl(ConsoleSnapin consoleSnapin, CoreServerNode coreSrvNode) {
            InitializeComponent();

            comboBox_ServerInstance.Sorted = false;
            IsRefreshRequired = true;
            button_Configure.Hide();

            m_consoleSnapin = consoleSnapin;
            CoreClient = coreSrvNode.CoreService;
            CoreNode = coreSrvNode;
        }

        /// <summary>
        /// In property-page mode the input groups are disabled and Test Connection is hidden.
        /// CoreNode is assigned before SetConfigureButton runs because that method reads it.
        /// </summary>
        public DatabasePropertiesControl(DatabaseProperties ownerPropertyPage) {
            InitializeComponent();

            IsRefreshRequired = true;

            groupBox_Authentication.Enabled = false;
            groupBox_Server.Enabled = false;
            button_TestConnection.Visible = false;

            m_owner = ownerPropertyPage;
            m_consoleSnapin = m_owner.ConsoleSnapin;
            CoreClient = m_owner.CoreServerNode.CoreService;
            CoreNode = m_owner.CoreServerNode;

            SetConfigureButton();
        }

        /// <summary>
        /// RefreshData - called by DatabasePropertiesControl
        /// </summary>
        /// <param name="loadServers"></param>
        public void RefreshData(Boolean loadServers) {
            // With loadServers the list is rebuilt by discovery under a modal progress dialog.
            // Otherwise it holds only the configured server in upper case plus the browse entry,
            // with the server selected, and it stays empty when nothing is configured.
            if (loadServers) {
                Load_ServerInstances();
            } else {
                comboBox_ServerInstance.Items.Clear();
                if (Configuration.Configured) {
                    comboBox_ServerInstance.Items.Add(Configuration.ServerName.ToUpper());
                    comboBox_ServerInstance.Items.Add(ConsoleResourceMgr.GetString("tag_cpc_DbBrowseForServers"));
                    comboBox_ServerInstance.SelectedIndex = 0;
                }
            }
            // When this changes the value, the SQL radio button's CheckedChanged handler clears
            // both text boxes, so the user name is filled in afterwards. The password is never
            // shown back.
            radioButton_AuthSqlServer.Checked = Configuration.UseSqlAuthentication;

            if (radioButton_AuthSqlServer.Checked) {
                textBox_DbAccountUsername.Text = Configuration.UserId;
                textBox_DbAccountPassword.Text = String.Empty;
            }

            //lastly, refresh the server configuration
            if (OnRefresh != null) {
                OnRefresh(loadServers);
            }

            // Reloading the controls fires the handlers that set Dirty, so the flag is reset last
            // to leave a freshly loaded page clean.
            if(null != m_owner) {
                m_owner.Dirty = false;
            }
        }

        /// <summary>
        /// Builds the list from the discovered servers, inserts the configured server at index 0 if
        /// discovery did not return it, and appends the browse entry last. Example: configured
        /// "DB1\SQL" and discovered "HOST\A" and "HOST\B" give DB1\SQL, HOST\A, HOST\B, browse,
        /// with DB1\SQL selected.
        /// </summary>
        private void Load_ServerInstances() {
            // BeginUpdate and EndUpdate bracket the rebuild so the box is not redrawn after each
            // change.
            comboBox_ServerInstance.BeginUpdate();
            comboBox_ServerInstance.Items.Clear();

            AddDbServers();

            Boolean configured = Configuration.Configured;
            // FindStringExact ignores case, so a discovered name that differs only in case counts
            // as present and is not added again.
            if (configured && -1 == comboBox_ServerInstance.FindStringExact(Configuration.ServerName)) {
                comboBox_ServerInstance.Items.Insert(0, Configuration.ServerName.ToUpper());
            }

            // The selection prefers the configured server, then the first entry starting with the
            // local machine name, then index 0. The browse entry is appended after this step, so
            // it is never chosen by default.
            if (comboBox_ServerInstance.Items.Count > 0) {
                if (configured) {
                    comboBox_ServerInstance.SelectedIndex = comboBox_ServerInstance.FindStringExact(Configuration.ServerName);
                } else {
                    comboBox_ServerInstance.SelectedIndex = comboBox_ServerInstance.FindString(Environment.MachineName);
                }
                if (-1 == comboBox_ServerInstance.SelectedIndex) {
                    comboBox_ServerInstance.SelectedIndex = 0;
                }
            }

            comboBox_ServerInstance.Items.Add(ConsoleResourceMgr.GetString("tag_cpc_DbBrowseForServers"));
            comboBox_ServerInstance.EndUpdate();
        }

        /// <summary>
        /// Asks CoreClient.DatabaseManager for the installed server names on a ProgressForm worker
        /// and blocks in ShowDialog until the worker completes or the timeout fires. Names are
        /// added only in the Completed callback, and only when there was no error, no cancellation
        /// and a non-null list.
        /// </summary>
        protected void AddDbServers() {
            String strTitle = ConsoleResourceMgr.GetString("tag_cs_CreateDBConnection");
            String strMessage = ConsoleResourceMgr.GetString("tag_cs_LookingForDBServers");

            Thread serverEnumThread = null;

            //create the progress form for reading in the SQL servers
            var timeoutSeconds = Obvilix.Console.Common.ConsoleConfig.EnumSqlServersGuiTimeoutSeconds;
            ProgressForm progressForm = new ProgressForm(strTitle, strMessage, timeoutSeconds, false);

            progressForm.LongThread = new ProgressForm.RunLongThread(delegate (Object senderObj, DoWorkEventArgs workArg) {
                // The worker records its own thread so the timeout callback has something to
                // abort.
                serverEnumThread = Thread.CurrentThread;
                BackgroundWorker backgroundWorker = (BackgroundWorker)senderObj;

                try {
                    List<String> servers = CoreClient.DatabaseManager.GetInstalledServerNames();
                    workArg.Result = servers;
                    // The flag is cleared only after the lookup returns, so a failed or aborted
                    // discovery leaves it set.
                    IsRefreshRequired = false;
                }
                catch (ThreadAbortException abortException) {
                    // An abort from the timeout is caught here without setting Result, so
                    // Completed adds no names.
                    m_tracer.Trace("Warning: In DatabasePropertiesControl.AddDbServers(): Thread aborted when discovering DB server instances. Message: " + abortException.Message);
                }
            });

            // On timeout the worker thread is aborted, the dialog's buttons are turned off and the
            // dialog is disposed; no servers are added on this path.
            progressForm.Timed = new ProgressForm.RunWhenTimeout(delegate (Object senderObj, EventArgs evArg) {
                if (null != serverEnumThread) {
                    serverEnumThread.Abort();
                }
                progressForm.SetButtons(false, false);
                progressForm.Dispose();
            });

            progressForm.Completed = new ProgressForm.RunWhenCompleted(delegate (Object senderObj, RunWorkerCompletedEventArgs complArg) {
                if (null == complArg.Error && !complArg.Cancelled && null != complArg.Result) {
                    List<String> servers = (List<String>)complArg.Result;

                    //add the available servers to the server instance combo box
                    if (null != servers) {
                        comboBox_ServerInstance.Items.AddRange(servers.ToArray());
                    }
                }
                progressForm.Close();
            });

            progressForm.ShowDialog();
        }

        /// <summary>
        /// Copies the server text and authentication choice from another instance of this control,
        /// then runs the full validate, test and commit path on this one. Windows mode copies no
        /// credentials. The result also becomes the owner's Dirty flag when there is an owner.
        /// </summary>
        internal bool ApplyChanges(DatabasePropertiesControl dpc) {
            comboBox_ServerInstance.Text = dpc.comboBox_ServerInstance.Text;

            if (dpc.radioButton_AuthSqlServer.Checked) {
                radioButton_AuthSqlServer.Checked = true;
                radioButton_AuthWindows.Checked = false;
                textBox_DbAccountUsername.Text = dpc.textBox_DbAccountUsername.Text;
                textBox_DbAccountPassword.Text = dpc.textBox_DbAccountPassword.Text;
            } else {
                radioButton_AuthSqlServer.Checked = false;
                radioButton_AuthWindows.Checked = true;
            }

            Boolean retVal = ApplyChanges();
            if(null != m_owner) {
                m_owner.Dirty = retVal;
            }

            return retVal;
        }

        /// <summary>
        /// Checks the core and the security database on the chosen server with the current
        /// credentials. If both are OK it returns true. If either has an invalid schema or is
        /// missing, the user is asked Yes or No and Yes returns true. If either has an invalid
        /// server version, a warning is shown and it returns false. These are tested in that order;
        /// any other status returns false.
        /// </summary>
        private Boolean CanChangeDatabase() {
            // Ask if they really want to do this and inform them of the caveats
            //
            if (ValidateFormInput()) {
                String hostname;
                String instanceName;

                if (!SplitServerInstance(out hostname, out instanceName)) {
                    return false;
                }

                DatabaseManager dbMan = CoreClient.DatabaseManager;
                AuthenticationInfo authInfo = MakeAuthInfo(dbMan, hostname);
                EDatabaseStatus status = dbMan.GetDatabaseStatus(dbMan.CoreDatabaseName, hostname, instanceName, authInfo);
                EDatabaseStatus statusSecurity = dbMan.GetDatabaseStatus(dbMan.SecurityDatabaseName, hostname, instanceName, authInfo);

                if (EDatabaseStatus.Status_OK == status && EDatabaseStatus.Status_OK == statusSecurity) {
                    // OK to create or update
                    return true;
                } else if (EDatabaseStatus.Status_InvalidSchema == status || EDatabaseStatus.Status_InvalidSchema == statusSecurity ||
                           EDatabaseStatus.Status_NotFound == status || EDatabaseStatus.Status_NotFound == statusSecurity) {
                    String caption = ConsoleResourceMgr.GetString("tag_dpc_WizardMustBeRunTitle");
                    String text = ConsoleResourceMgr.GetString("tag_dpc_WizardMustBeRunMessage");
                    if (DialogResult.Yes != m_consoleSnapin.ShowMessageBox(text, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Error)) {
                        return false;
                    }
                    // OK to create or update
                    return true;
                } else if (EDatabaseStatus.Status_InvalidServerVersion == status || EDatabaseStatus.Status_InvalidServerVersion == statusSecurity) {
                    String caption = ConsoleResourceMgr.GetString("tag_dpc_ServerStatusUnknwonTitle");
                    String text = ConsoleResourceMgr.GetString("tag_dpc_ServerStatusUnknwonMessage");
                    m_consoleSnapin.ShowMessageBox(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Stops with false at the first failing step: input validation, then a connection test
        /// with the entered credentials that shows a message only on failure, then Commit, which
        /// creates or upgrades the databases and saves the configuration.
        /// </summary>
        internal Boolean ApplyChanges() {
            Boolean updated = false;

            if (!ValidateFormInput()) {
                return updated;
            }

            Boolean noMessage = false;
            Boolean verifyLogin = true;
            if (!TestConnection(noMessage, verifyLogin)) {
                return false;
            }

            if (!Commit()) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Each check runs only if the earlier ones passed. An empty server, user name or password
        /// shows a message. A server name that does not split fails without a message.
        /// </summary>
        private Boolean ValidateFormInput() {
            Boolean bret = true;

            if (bret) {
                // The empty case is checked here because SplitServerInstance would accept empty
                // text as a host with no instance.
                if (String.Empty == comboBox_ServerInstance.Text) {
                    m_tracer.Assert(null != m_consoleSnapin, "ValidateFormInput 1");
                    m_consoleSnapin.ShowMessageBox(ConsoleResourceMgr.GetString("tag_dpc_PromptForServerInstance"),
                        ConsoleResourceMgr.GetString("tag_dpc_ValidationErrorDlgTitle"), MessageBoxButtons.OK, MessageBoxIcon.Information);

                    bret = false;
                }
            }

            // only split if we know we have a value
            string hostname, instanceName;
            bret = bret && SplitServerInstance(out hostname, out instanceName);

            // With SQL authentication the trimmed credentials are written into the Configuration
            // object before the empty-field checks, so validation changes those settings even when
            // it then fails.
            if (bret && radioButton_AuthSqlServer.Checked) {
                Configuration.UseSqlAuthentication = true;
                Configuration.UserId = textBox_DbAccountUsername.Text.Trim();
                Configuration.Password = textBox_DbAccountPassword.Text.Trim();
                if (String.Empty == textBox_DbAccountUsername.Text) {
                    m_tracer.Assert(null != m_consoleSnapin, "ValidateFormInput 2");
                    m_consoleSnapin.ShowMessageBox(ConsoleResourceMgr.GetString("tag_dpc_PromptEnterUserName"),
                        ConsoleResourceMgr.GetString("tag_dpc_ValidationErrorDlgTitle"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    bret = false;
                }
            }

            if (bret && radioButton_AuthSqlServer.Checked) {
                if (String.Empty == textBox_DbAccountPassword.Text) {
                    m_tracer.Assert(null != m_consoleSnapin, "ValidateFormInput 3");
                    m_consoleSnapin.ShowMessageBox(ConsoleResourceMgr.GetString("tag_dpc_PromptEnterPassword"),
                        ConsoleResourceMgr.GetString("tag_dpc_ValidationErrorDlgTitle"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    bret = false;
                }
            }

            return bret;
        }

        /// <summary>
        /// Splits the combo text on backslashes. "HOST" gives host HOST and an empty instance, and
        /// "HOST\SQL" gives HOST and SQL. A space in either part fails. Three or more parts, such
        /// as "A\B\C", fail with a trace and empty outputs.
        /// </summary>
        private Boolean SplitServerInstance(out String hostName, out String instanceName) {
            Boolean bReturn = false;
            String[] splits = comboBox_ServerInstance.Text.Split('\\');
            if (1 == splits.Length) {
                hostName = splits[0];
                instanceName = string.Empty;
                bReturn = !hostName.Contains(" ");
            } else if (2 == splits.Length) {
                hostName = splits[0];
                instanceName = splits[1];
                bReturn = !(hostName.Contains(" ") || instanceName.Contains(" "));
            } else {
                m_tracer.Trace(string.Format("Could not parse SQL Server instance name.  Length = {0}.", splits.Length));
                hostName = String.Empty;
                instanceName = String.Empty;
            }

            return bReturn;
        }

        /// <summary>
        /// Runs database creation first and writes host, instance and authentication into the
        /// configuration only if it succeeded. Credentials are stored untrimmed here. The last
        /// assignment hands the configuration object to the service.
        /// </summary>
        private Boolean Commit() {
            String hostname = null;
            String instanceName = null;
            if (!SplitServerInstance(out hostname, out instanceName)) {
                m_tracer.Error("Could not parse SQL Server instance name.");
                return false;
            }

            Boolean commitOk = false;
            Cursor prev = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;

            commitOk = CreateCoreDatabaseOnThread(hostname, instanceName);

            Cursor.Current = prev;
            if (!commitOk) {
                m_tracer.Warning("Could not create database.");
                return false;
            }

            m_tracer.Trace("About to save DB configuration: HostName,InstanceName: " + hostname + "," + instanceName);

            Configuration.HostName = hostname;
            Configuration.InstanceName = instanceName;
            Configuration.UseSqlAuthentication = radioButton_AuthSqlServer.Checked;
            if (Configuration.UseSqlAuthentication) {
                Configuration.UserId = textBox_DbAccountUsername.Text;
                Configuration.Password = textBox_DbAccountPassword.Text;
            }

            // update the server configuration
            CoreClient.Configuration.DataStoreConfig = Configuration;

            m_tracer.Trace("Saved DB configuration");
            return true;
        }


        /// <summary>
        /// Runs database initialization under a modal progress dialog with a 300-second timeout and
        /// repeats while the result is Error. After each Error the user may enter database
        /// administrator credentials for the next try; declining either prompt shows a permission
        /// message and returns false. Any other result ends the loop and shows its matching
        /// message, and only Ok returns true.
        /// </summary>
        private Boolean CreateCoreDatabaseOnThread(String hostName, String instanceName) {
            AuthenticationInfo authInfo = MakeAuthInfo(CoreClient.DatabaseManager, hostName);
            // The administrator credentials start as a clone of the connection credentials, so the
            // first attempt uses the same account in both roles.
            AuthenticationInfo dbAdminAuthInfo = authInfo.Clone();

            // loop if we are just retrying
            InitializeDatabaseResult initDbResult = InitializeDatabaseResult.Error;

            // initDbResult starts at Error so the body runs at least once. Each pass builds a new
            // dialog and delegates, which read the current dbAdminAuthInfo.
            while (InitializeDatabaseResult.Error == initDbResult) {
                Thread dbCreationThread = null;
                ProgressForm progress = new ProgressForm(ConsoleResourceMgr.GetString("tag_cs_CreateCoreDatabaseCaption"), ConsoleResourceMgr.GetString("tag_cs_CreateCoreDatabaseMessage"), 300, false);
                progress.SetButtons(false, false);
                progress.LongThread = new ProgressForm.RunLongThread(delegate(Object sender, DoWorkEventArgs args) {
                    try {
                        dbCreationThread = Thread.CurrentThread;
                        args.Result = CreateDatabase(hostName, instanceName, authInfo, dbAdminAuthInfo);
                    } catch (ThreadAbortException) {
                        m_tracer.Trace("The CreateDatabase thread has been aborted successfully.");
                        // An abort caused by the timeout is reported as DbCreationError in the
                        // worker's result.
                        args.Result = InitializeDatabaseResult.DbCreationError;
                    }
                });
                progress.Timed = new ProgressForm.RunWhenTimeout(delegate(Object sender, EventArgs args) {
                    if (progress.Visible) { progress.Close(); }
                    if (!progress.IsDisposed) { progress.Dispose(); }

                    if (null != dbCreationThread) { dbCreationThread.Abort(); }
                    m_tracer.Warning("Create core database thread timed out.");
                });
                // An exception or cancellation becomes DbCreationError, and a non-null result is
                // taken as the outcome. A null result leaves initDbResult at Error, which leads to
                // the administrator prompt.
                progress.Completed = new ProgressForm.RunWhenCompleted(delegate(Object sender, RunWorkerCompletedEventArgs args) {
                    if (null != args.Error || args.Cancelled || null != args.Result) {
                        if (null != args.Error) {
                            m_tracer.Trace("Error in Core Databse Creation :" + args.Error.Message);
                            initDbResult = InitializeDatabaseResult.DbCreationError;
                            progress.Close();
                            progress.Dispose();
                            return;
                        }

                        if(args.Cancelled) {
                            initDbResult = InitializeDatabaseResult.DbCreationError;
                            progress.Close();
                            progress.Dispose();
                            return;
                        }

                        initDbResult = (InitializeDatabaseResult)args.Result;
                        progress.Close();
                        progress.Dispose();
                    } else {
                        progress.Close();
                        progress.Dispose();
                    }
                });

                m_tracer.Trace("About to start 'progress.LongThread' - core database creation.");
                // ShowDialog blocks until a callback closes or disposes the form, so initDbResult
                // is read below only after the attempt has ended.
                progress.ShowDialog();

                // Error is the only result that leads to the administrator prompt; every other
                // value, including Ok, ends the loop.
                if (InitializeDatabaseResult.Error == initDbResult) {
                    // ask auth as db admin, yes or no
                    if (AskAuthAsDbAdmin()) {
                        // ask for admin name and password
                        AuthenticationInfo _dbAdminAuthInfo;
                        if (GetDbAdminAuthInfo(hostName, instanceName, out _dbAdminAuthInfo)) {
                            dbAdminAuthInfo = _dbAdminAuthInfo;
                            // retry create db
                        } else {
                            m_consoleSnapin.ShowMessageBox(ConsoleResourceMgr.GetString("tag_dpc_CantUpdateDBPropWithoutPermission"),
                                ConsoleResourceMgr.GetString("tag_dpc_CantCreateDBDlgTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                            // initDbResult is still Error here, so this returns false.
                            return InitializeDatabaseResult.Ok == initDbResult;
                        }
                    } else {
                        m_consoleSnapin.ShowMessageBox(ConsoleResourceMgr.GetString("tag_dpc_CantUpdateDBPropWithoutPermission"),
                            ConsoleResourceMgr.GetString("tag_dpc_CantCreateDBDlgTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return InitializeDatabaseResult.Ok == initDbResult;
                    }
                }
            }

            // Each failure result maps to its own message; values not listed get the generic
            // cannot-be-created message.
            switch(initDbResult) {
                case InitializeDatabaseResult.UnknownError:
                    m_consoleSnapin.ShowMessageBox(ConsoleResourceMgr.GetString("tag_dpc_ConnectionToDBServerFailedWithUnrecognizedError"),
                        ConsoleResourceMgr.GetString("tag_dpc_CantCreateDBDlgTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                case InitializeDatabaseResult.Error:
                    m_consoleSnapin.ShowMessageBox(ConsoleResourceMgr.GetString("tag_dpc_CantUpdateDBPropWithoutPermission"),
                        ConsoleResourceMgr.GetString("tag_dpc_CantCreateDBDlgTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                case InitializeDatabaseResult.SqlServerServiceMustBeRestarted:
                    m_consoleSnapin.ShowMessageBox(ConsoleResourceMgr.GetString("tag_dpc_SqlServerServiceRestart"),
                        ConsoleResourceMgr.GetString("tag_dpc_CantCreateDBDlgTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                case InitializeDatabaseResult.DbCreationError:
                    m_consoleSnapin.ShowMessageBox(ConsoleResourceMgr.GetString("tag_dpc_DatabaseCanNotBeCreated"),
                        ConsoleResourceMgr.GetString("tag_dpc_CantCreateDBDlgTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                case InitializeDatabaseResult.AddDatabaseAccessFailed:
                    m_consoleSnapin.ShowMessageBox(ConsoleResourceMgr.GetString("tag_cs_AddDatabaseAccessFailedWithUnrecognizedError"),
                        ConsoleResourceMgr.GetString("tag_dpc_CantCreateDBDlgTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                case InitializeDatabaseResult.AddDatabaseAccessFailedWithServerPrincipalExistsError:
                    m_consoleSnapin.ShowMessageBox(ConsoleResourceMgr.GetString("tag_cs_AddDatabaseAccessFailedWithServerPrincipalExistsError"),
                        ConsoleResourceMgr.GetString("tag_dpc_CantCreateDBDlgTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                case InitializeDatabaseResult.AddDatabaseAccessFailedWithWindowsPrincipalNotFoundError:
                    m_consoleSnapin.ShowMessageBox(ConsoleResourceMgr.GetString("tag_cs_AddDatabaseAccessFailedWithWindowsPrincipalNotFoundError"),
                        ConsoleResourceMgr.GetString("tag_dpc_CantCreateDBDlgTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                case InitializeDatabaseResult.AddDatabaseAccessFailedWithPasswordPolicyError:
                    m_consoleSnapin.ShowMessageBox(ConsoleResourceMgr.GetString("tag_cs_AddDatabaseAccessFailedWithPasswordPolicyError"),
                        ConsoleResourceMgr.GetString("tag_dpc_CantCreateDBDlgTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                case InitializeDatabaseResult.AddDatabaseAccessFailedWithWindowsAuthOnlyError:
                    m_consoleSnapin.ShowMessageBox(ConsoleResourceMgr.GetString("tag_cs_AddDatabaseAccessFailedWithWindowsAuthOnlyError"),
                        ConsoleResourceMgr.GetString("tag_dpc_CantCreateDBDlgTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                case InitializeDatabaseResult.AddDatabaseAccessFailedWithUserExistsButCouldNotAddRoleError:
                    m_consoleSnapin.ShowMessageBox(ConsoleResourceMgr.GetString("tag_cs_AddDatabaseAccessFailedWithUserExistsButCouldNotAddRoleError"),
                        ConsoleResourceMgr.GetString("tag_dpc_CantCreateDBDlgTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                case InitializeDatabaseResult.DatabaseDowngradeNotSupported:
                    m_consoleSnapin.ShowMessageBox(ConsoleResourceMgr.GetString("tag_ConsoleInitFailed_DatabaseDowngradeNotSupported"),
                        ConsoleResourceMgr.GetString("tag_dpc_CantCreateDBDlgTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                case InitializeDatabaseResult.DatabaseUpgradeFailed:
                    m_consoleSnapin.ShowMessageBox(ConsoleResourceMgr.GetString("tag_ConsoleInitFailed_DatabaseUpgradeFailed"), 
                        ConsoleResourceMgr.GetString("tag_dpc_CantCreateDBDlgTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                case InitializeDatabaseResult.Ok: // do nothing, no error
                    break;
                default:
                    m_consoleSnapin.ShowMessageBox(ConsoleResourceMgr.GetString("tag_ConsoleInitFailed_DatabaseCanNotBeCreated"),
                        ConsoleResourceMgr.GetString("tag_dpc_CantCreateDBDlgTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
            }

            return InitializeDatabaseResult.Ok == initDbResult;
        }
        /// <summary>
        /// Display dialog to ask if want to login as new db admin to initialize datbase
        /// </summary>
        /// <returns></returns>
        private Boolean AskAuthAsDbAdmin() {
            String text = ConsoleResourceMgr.GetString("tag_cs_AskForAuthDBAdmin");
            String caption = ConsoleResourceMgr.GetString("tag_cs_CantAccessDBServerDlgTitle");

           
            // The prompt goes through CoreClient instead of m_consoleSnapin, and any answer but
            // Yes counts as a refusal.
            DialogResult result = CoreClient.ShowMessageBox(text, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            return DialogResult.Yes == result;
        }

        /// <summary>
        /// Returns true only when the user confirmed the administrator dialog; on cancel the out
        /// value is null.
        /// </summary>
        private Boolean GetDbAdminAuthInfo(String hostName, String instanceName, out AuthenticationInfo dbAdminAuthInfo) {
            Boolean bRet = false;
            dbAdminAuthInfo = GetAuthenticationInfoFromUser(hostName, instanceName);
            if (null == dbAdminAuthInfo) {
                m_tracer.Trace("Request for db admin/creator authentication information cancelled");
            } else {
                m_tracer.Trace("New db creation priviledges - user '" + dbAdminAuthInfo.UserId + "'");
                bRet = true;
            }
            return bRet;
        }

        /// <summary>
        /// Can be reached from a worker thread. When CoreClient reports InvokeRequired, the method
        /// re-runs itself on that thread through Invoke with the same two strings. There it shows
        /// DatabaseAdminAccountDlg modally and returns its credentials only on OK, otherwise null.
        /// </summary>
        private AuthenticationInfo GetAuthenticationInfoFromUser(String hostname, String instanceName) {
            AuthenticationInfo dbAdminAuthInfo = null;

            if (CoreClient.InvokeRequired) {
                dbAdminAuthInfo = (AuthenticationInfo)CoreClient.Invoke(new GetAuthenticationDelegate(GetAuthenticationInfoFromUser), new String[] {hostname, instanceName});
            } else {
                using (var dlg = new DatabaseAdminAccountDlg(CoreClient, hostname, instanceName)) {
                    DialogResult resultCancel = CoreClient.ShowDialog(dlg);
                    if (DialogResult.OK == resultCancel) {
                        dbAdminAuthInfo = dlg.DatabaseAdminAuthInfo;
                    }
                }
            }

            return dbAdminAuthInfo;
        }

        /// <summary>
        /// Calls End right after Begin, so it blocks the calling progress worker until
        /// initialization finishes and returns that result.
        /// </summary>
        private InitializeDatabaseResult CreateDatabase(String hostName, String instanceName, AuthenticationInfo authInfo, AuthenticationInfo dbAdminAuthInfo) {
            DatabaseManager dbMan = CoreClient.DatabaseManager;
            IAsyncResult asyncResult = dbMan.BeginInitializeDatabase(hostName, instanceName, authInfo, dbAdminAuthInfo);
            InitializeDatabaseResult initDbResult = dbMan.EndInitializeDatabase(asyncResult);
            return initDbResult;
        }

        /// <summary>
        /// Splits the server name, builds credentials with MakeAuthInfo and calls
        /// DatabaseManager.TestConnection under a wait cursor. Any result other than OK shows a
        /// failure message and returns false. A success message appears only when
        /// bShowSuccessMessage is true.
        /// </summary>
        private Boolean TestConnection(Boolean bShowSuccessMessage, Boolean bUserMustVerifyLoginFailed) {
            Boolean testOk = false;

            String hostname;
            String instanceName;
            if (!SplitServerInstance(out hostname, out instanceName)) {
                return false;
            }

            AuthenticationInfo authInfo = MakeAuthInfo(CoreClient.DatabaseManager, hostname);

            Cursor prev = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            TestConnectionResult testResult = CoreClient.DatabaseManager.TestConnection(hostname, instanceName, authInfo);
            Cursor.Current = prev;

            if (TestConnectionResult.OK == testResult) {
                if (bShowSuccessMessage) {
                    String strMessage = ConsoleResourceMgr.GetString("tag_dpc_SuccessfulDBConnect");
                    m_consoleSnapin.ShowMessageBox(strMessage,
                        ConsoleResourceMgr.GetString("tag_dpc_ConnectionSucceededDlgTitle"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                testOk = true;
            } else {
                String text = ConsoleResourceMgr.GetString("tag_cs_ConnectionToDBServerFailed");
                m_consoleSnapin.ShowMessageBox(text,
                    ConsoleResourceMgr.GetString("tag_dpc_ConnectionFailedDlgTitle"), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }

            return testOk;
        }

        /// <summary>
        /// SQL mode passes the untrimmed user and password from the text boxes. Windows mode sends
        /// empty credentials and sets UserName to the name GetNtAuthorityUserName returns for the
        /// host. If that call throws, the local LocalSystem SID translated to an account name is
        /// used instead.
        /// </summary>
        private AuthenticationInfo MakeAuthInfo(DatabaseManager dbMan, String hostName) {
            AuthenticationInfo authInfo = new AuthenticationInfo();
            if (radioButton_AuthSqlServer.Checked) {
                authInfo.UseSqlAuth = true;
                authInfo.UserId = textBox_DbAccountUsername.Text;
                authInfo.Password = textBox_DbAccountPassword.Text;
            } else {
                authInfo.UseSqlAuth = false;
                authInfo.UserId = String.Empty;
                authInfo.Password = String.Empty;

                // get the nt authority\system using service client

                try {
                    authInfo.UserName = dbMan.GetNtAuthorityUserName(hostName);
                } catch(Exception e) {
                    m_tracer.Trace("Cannot obtain remote name for Local Service.", e);

                    // fallback to local machine account
                    SecurityIdentifier localSystem = new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null);
                    authInfo.UserName = localSystem.Translate(typeof(NTAccount)).Value;

                }
            }

            return authInfo;
        }

        /// <summary>
        /// Validates the input, then tests it, showing a message whether the test succeeds or
        /// fails.
        /// </summary>
        private void button_TestConnection_Click(object sender, System.EventArgs e) {
            if (ValidateFormInput()) {
                Boolean noMessage = true;
                Boolean noShyAboutCauseOfFailure = false;
                TestConnection(noMessage, noShyAboutCauseOfFailure);
            }
        }

        private void checkBox_ConnectToDbWithoutCredentials_CheckedChanged(object sender, EventArgs e) {
            if(null != m_owner) { m_owner.Dirty = true; }
        }

        /// <summary>
        /// Picking the browse entry starts a new discovery. The rebuild selects a real server,
        /// since Load_ServerInstances never selects the browse entry.
        /// </summary>
        private void comboBox_ServerInstance_SelectedIndexChanged(object sender, EventArgs e) {
            if(null != m_owner) { m_owner.Dirty = true; }

            if (comboBox_ServerInstance.Text == ConsoleResourceMgr.GetString("tag_cpc_DbBrowseForServers")) {
                Load_ServerInstances();
            }
        }

        private void comboBox_ServerInstance_TextChanged(object sender, EventArgs e) {
            if (null != m_owner) { m_owner.Dirty = true; }
        }

        /// <summary>
        /// checkBox_ConnectToDbWithoutCredentials follows the Windows radio button, and changing it
        /// raises that checkbox's own handler, which also marks the owner dirty.
        /// </summary>
        private void radioButton_AuthWindows_CheckedChanged(object sender, EventArgs e) {
            checkBox_ConnectToDbWithoutCredentials.Checked = radioButton_AuthWindows.Checked;
            if(null != m_owner) { m_owner.Dirty = true; }
        }

        /// <summary>
        /// Switching mode in either direction clears both credential boxes, and the user and
        /// password fields are enabled only for SQL authentication. Clearing the text also raises
        /// their TextChanged handlers.
        /// </summary>
        private void radioButton_AuthSqlServer_CheckedChanged(object sender, EventArgs e) {
            if (radioButton_AuthSqlServer.Checked) {
                textBox_DbAccountUsername.Text = String.Empty;
                textBox_DbAccountPassword.Text = String.Empty;
            } else {
                textBox_DbAccountUsername.Text = String.Empty;
                textBox_DbAccountPassword.Text = String.Empty;
            }

            label_UserName.Enabled = radioButton_AuthSqlServer.Checked;
            textBox_DbAccountUsername.Enabled = radioButton_AuthSqlServer.Checked;
            label_Password.Enabled = radioButton_AuthSqlServer.Checked;
            textBox_DbAccountPassword.Enabled = radioButton_AuthSqlServer.Checked;
            if(null != m_owner) { m_owner.Dirty = true; }
        }

        private void textBox_DbAccountUsername_TextChanged(object sender, EventArgs e) {
            if(null != m_owner) { m_owner.Dirty = true; }
        }

        private void textBox_DbAccountPassword_TextChanged(object sender, EventArgs e) {
            if(null != m_owner) { m_owner.Dirty = true; }
        }

        /// <summary>
        /// After a Yes/No warning, the server configuration is backed up first.
        /// EditDatabaseProperties opens with this control only if the backup succeeded; otherwise
        /// an error message is shown and no dialog opens.
        /// </summary>
        private void button_Configure_Click(object sender, EventArgs e) {
            String msg = ConsoleResourceMgr.GetString("tag_cpc_ChangeDatabaseMessage");
            String caption = ConsoleResourceMgr.GetString("tag_cpc_ChangeDatabaseTitle");
            DialogResult result = m_consoleSnapin.ShowMessageBox(msg, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Warning); 

            if (result == DialogResult.Yes) {
                // make sure we have a backup!
                if (CoreClient.Configuration.BackupServerConfig()) {
                    var form = new EditDatabaseProperties(m_consoleSnapin, this);
                    form.ShowDialog(this);
                } else {
                    msg = ConsoleResourceMgr.GetString("tag_cpc_BackupFailedMessage");
                    caption = ConsoleResourceMgr.GetString("tag_cpc_BackupFailedTitle");
                    m_consoleSnapin.ShowMessageBox(msg, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Hides Configure unless the core service's configured host name equals this machine's DNS
        /// host name, ignoring case. Example: configured "hosta" against a local entry "HOSTA"
        /// keeps the button, while "hostb" hides it.
        /// </summary>
        private void SetConfigureButton() {
            String hostname = CoreNode.CoreService.Configuration.Core.HostName;

            if (!Dns.GetHostEntry(Dns.GetHostName()).HostName.Equals(hostname, StringComparison.CurrentCultureIgnoreCase)) {
                button_Configure.Hide();
            }
        }

        /// <summary>
        /// Adds tooltips for the two authentication modes that appear after half a second, stay for
        /// ten seconds, and show even when the form is not active.
        /// </summary>
        private void DatabasePropertiesControl_Load(object sender, EventArgs e) {
            // Toolip
            ToolTip tt = new ToolTip();
            tt.AutoPopDelay = 10000;
            tt.InitialDelay = 500;
            tt.ReshowDelay = 500;
            tt.ShowAlways = true;

            tt.SetToolTip(radioButton_AuthWindows,
                          ConsoleResourceMgr.GetString("tag_dbpc_WindowsAuthTooltip"));
            tt.SetToolTip(radioButton_AuthSqlServer,
                          ConsoleResourceMgr.GetString("tag_dbpc_SqlServerAuthTooltip"));
        }
    }
}
