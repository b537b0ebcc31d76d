using System;
using System.Windows.Forms;
using System.ServiceModel;

using Obvilix.Common;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.DataStore;

using Rsrc = Obvilix.Console.Common.ConsoleResourceMgr;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// Given the information needed to create a sql server database connection, 
    /// performs all the tests and returns an AuthenticationInfo.
    /// 
    /// If SQL can be opened, check if user has DB permission
    ///   If the user is dbcreator, create the database.
    ///   Otherwise, prompt for dbcreator information and use that information 
    ///   to create the database.
    /// </summary>
    class DatabaseConnectionExecution : SetupPageExecution
    {
        /// <summary>
        /// Snap-in used for the connection-test message boxes. The admin prompt in AskAuthAsDbAdmin
        /// goes through CoreClient instead.
        /// </summary>
        ConsoleSnapin m_ConsoleSnapin;
        internal CoreServiceClient CoreClient { get; private set; }
        internal CoreServerNode CoreNode { get; private set; }
        bool m_UseWindowsAuthetication;
        string m_LoginId;
        string m_Password;
        string m_DBServerInstance;
        Tracing m_Tracer = new Tracing("CoreSetup", "DatabaseConnectionExecution");
        SqlConfiguration Configuration { get; set; }

        /// <summary>
        /// Authentication information for creating core database.
        /// 
        /// We need to encapsulate this information because the
        /// task might dynamically assume administrative priviledge
        /// if check for authenticated login has some Sql Server issue.
        /// </summary>
        public AuthenticationInfo AdminAuthInfo { get; private set; }

        /// <summary>
        /// Class constructor; also sets the region title.
        /// </summary>
        internal DatabaseConnectionExecution(
            ConsoleSnapin consoleSnapin,
            CoreServerNode coreSrvNode,
            CoreSetupStateBase page,
            bool useWindowsAuthetication,
            string loginId,
            string password,
            string dbServerInstance,
            AuthenticationInfo adminAuthInfo = null)
            : base(page)
        {
            m_ConsoleSnapin = consoleSnapin;
            CoreClient = coreSrvNode.CoreService;
            CoreNode = coreSrvNode;
            m_UseWindowsAuthetication = useWindowsAuthetication;
            m_LoginId = loginId;
            m_Password = password;
            m_DBServerInstance = dbServerInstance;
            AdminAuthInfo = adminAuthInfo;

            // A null DataStoreConfig is traced and replaced with an empty SqlConfiguration, so
            // Configuration is never null after construction.
            SqlConfiguration config = CoreClient.Configuration.DataStoreConfig;

            if (null == config)
            {
                m_Tracer.Error("Cannot retrieve Datastore configuration information");
                Configuration = new SqlConfiguration();
            }
            else
            {
                Configuration = config;
            }

            // Title to be shown in UI.
            Text = "Create and configure database";
        }

        /// <summary>
        /// Perform connection tests snf setup connection as necessary,
        /// creating the database in the process.
        /// </summary>
        public override bool ApplySettings()
        {
            // This call shows no success message, but it does show the failure message box.
            // ApplySettings stops before Commit when the test fails.
            bool bNeedDbAdminAuth = false;
            bool bUserMustVerifyLoginFailed = true;
            if (!TestConnection(bNeedDbAdminAuth, bUserMustVerifyLoginFailed))
            {
                return false;
            }
            if (!Commit())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Verifies if the user has priviledge to create a core database (dbcreator).
        /// If not, ask for dbcreator login.
        /// </summary>
        /// <returns>True if connection is successful.</returns>
        public bool TestConnection(out bool neededAdminRoleCredential, out AuthenticationInfo adminAuthInfo)
        {
            bool bShowSuccessMessage = false;
            bool bUserMustVerifyLoginFailed = false;
            neededAdminRoleCredential = false;
            adminAuthInfo = null;
            // No success message here. A failed connection still shows its message box and returns
            // false with neededAdminRoleCredential left false.
            if (TestConnection(bShowSuccessMessage, bUserMustVerifyLoginFailed))
            {
                string hostName;
                string instanceName;
                if (!SplitServerInstance(out hostName, out instanceName))
                {
                    return false;
                }
                
                var loginAuthInfo = MakeAuthInfo(CoreClient.DatabaseManager, hostName);
                // Only a sysadmin login is accepted as is. Any other login makes the user either
                // supply admin credentials or see the check fail.
                if (!CoreClient.DatabaseManager.IsUserSysAdmin(hostName, instanceName, loginAuthInfo))
                {
                    // Set before the prompt, so callers learn admin rights were needed even when
                    // the user declines or cancels.
                    neededAdminRoleCredential = true;
                    // In this function, don't continue unless we have got a sysadmin authentication info from the user.
                    bool bHasDbAdminAuth = AskAuthAsDbAdmin();
                    if (bHasDbAdminAuth)
                    {
                        AuthenticationInfo dbAdminAuthInfo;
                        if (GetDbAdminAuthInfo(hostName, instanceName, out dbAdminAuthInfo))
                        {
                            adminAuthInfo = dbAdminAuthInfo;
                            // Save new credential.
                            return true;
                        }
                    }
                    return false;
                }
                // The login itself is sysadmin, so its own credentials are handed back as the
                // admin credentials.
                adminAuthInfo = loginAuthInfo;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Test connection to SQL server.
        /// </summary>
        /// <returns>True if the test is successful.</returns>
        public bool TestConnection(bool bShowSuccessMessage, bool bUserMustVerifyLoginFailed)
        {
            bool bSuccess = false;

            string hostName;
            string instanceName;
            // A malformed instance string makes the test fail without showing any message box.
            if (!SplitServerInstance(out hostName, out instanceName))
            {
                return false;
            }
            AuthenticationInfo authInfo = MakeAuthInfo(CoreClient.DatabaseManager, hostName);

            // The wait cursor stays up for the duration of the blocking service call. If
            // TestConnection throws, the saved cursor is not restored.
            var saveCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;

            TestConnectionResult res = CoreClient.DatabaseManager.TestConnection(hostName, instanceName, authInfo);

            Cursor.Current = saveCursor;

            if (res == TestConnectionResult.Success)
            {
                if (bShowSuccessMessage)
                {
                    string szSuccessMsg = Rsrc.GetString("tag_dpc_SuccessfulDBConnect");
                    m_ConsoleSnapin.ShowMessageBox(szSuccessMsg, Rsrc.GetString("tag_dpc_ConnectionSucceededDlgTitle"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                bSuccess = true;
            }
            else 
            {
                string szFailMsg = Rsrc.GetString("tag_cs_ConnectionToDBServerFailed");
                m_ConsoleSnapin.ShowMessageBox(szFailMsg, Rsrc.GetString("tag_cs_ObvilixCoreSetupTitle"), System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Information);
            }
            return bSuccess;
        }

        /// <summary>
        /// Produce an authetication info to create core database.
        /// </summary>
        AuthenticationInfo MakeAuthInfo(DatabaseManager dbMan, string hostName)
        {
            AuthenticationInfo authInfo = new AuthenticationInfo();
            // With Windows authentication the SQL user id and password are blanked. UserName holds
            // the account the server side will connect as.
            if (m_UseWindowsAuthetication)
            {
                authInfo.UseSqlAuth = false;
                authInfo.UserId = string.Empty;
                authInfo.Password = string.Empty;
                try
                {
                    authInfo.UserName = (dbMan as DatabaseManagerProxyClient).GetNtAuthorityUserName(hostName);
                }
                catch (Exception e) 
                {
                    m_Tracer.Trace("Cannot obtain remote name for Local Service.", e);
                    System.Security.Principal.SecurityIdentifier sid = new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.LocalSystemSid, null);
                    authInfo.UserName = sid.Translate(typeof(System.Security.Principal.NTAccount)).Value;
                }
            }
            else
            {
                authInfo.UseSqlAuth = true;
                authInfo.UserId = m_LoginId;
                authInfo.Password = m_Password;
            }
            return authInfo;
        }

        /// <summary>
        /// Splits server instance name into host name and instance name.
        /// </summary>
        /// <param name="hostName">Host name of the server.</param>
        /// <param name="instanceName">Instance name of the server.</param>
        /// <returns>Return <c>true</c> if the spliting is successful,
        /// <c>false</c> otherwise.</returns>
        public bool SplitServerInstance(out string hostName, out string instanceName)
        {
            bool bSuccess = false;

            char[] delim = { '\\' };
            // Expects "host" or "host\instance". For example "db01\SQLEXPRESS" gives host "db01"
            // and instance "SQLEXPRESS". "a\b\c" gives 3 tokens and fails with both outputs empty.
            string[] tokens = this.m_DBServerInstance.Split(delim);
            if (1 == tokens.Length)
            {
                hostName = (string) tokens.GetValue(0);
                instanceName = string.Empty;
                // A space anywhere in the host or instance rejects the name. An empty string
                // yields an empty host and still succeeds.
                bSuccess = !hostName.Contains(" ");
            }
            else if (2 == tokens.Length)
            {
                hostName = (string) tokens.GetValue(0);
                instanceName = (string) tokens.GetValue(1);
                bSuccess = !hostName.Contains(" ") && !instanceName.Contains(" ");
            }
            else
            {
                m_Tracer.Trace(string.Format("Could not parse SQL Server instance name.  Length = {0}.", tokens.Length));
                hostName = string.Empty;
                instanceName = string.Empty;
            }

            return bSuccess;
        }

        /// <summary>
        /// Create core database and schema.  Also create core_user and grant the
        /// necessary priviledges.
        /// </summary>
        /// <returns>True if the database and schema creation is successful.</returns>
        bool Commit()
        {
            string hostName;
            string instanceName;
            if (!SplitServerInstance(out hostName, out instanceName))
            {
                m_Tracer.Error("Could not parse SQL Server instance name.");
                return false;
            }

            if (!CreateCoreDatabase(hostName, instanceName))
            {
                m_Tracer.Warning("Could not create database.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Save database configuration states
        /// </summary>
        private void SaveDatabaseConfiguration(string hostName, string instanceName)
        {
            m_Tracer.Trace("About to save DB configuration: HostName,InstanceName: " + hostName + "," + instanceName);
            Configuration.HostName = hostName;
            Configuration.InstanceName = instanceName;
            // Login id and password are stored only for SQL authentication. With Windows
            // authentication any values already in Configuration are left as they were.
            Configuration.UseSqlAuthentication = !m_UseWindowsAuthetication;
            if (Configuration.UseSqlAuthentication)
            {
                Configuration.UserId = m_LoginId;
                Configuration.Password = m_Password;
            }
            // Assigning the property back is what pushes the changed settings to the service.
            // Changing Configuration alone is not enough.
            CoreClient.Configuration.DataStoreConfig = Configuration;
            m_Tracer.Trace("Saved DB configuration");
        }
        
        /// <summary>
        /// Create core database and schema.  Also create core_user and grant the
        /// necessary priviledges.
        /// </summary>
        /// <returns>True if the database and schema creation is successful.</returns>
        bool CreateCoreDatabase(string hostName, string instanceName)
        {
            AuthenticationInfo loginAuthInfo = MakeAuthInfo(CoreClient.DatabaseManager, hostName);
            // Credentials already gathered by TestConnection are preferred. Otherwise the login's
            // own credentials are used, cloned so that later swaps of authInfo never touch
            // loginAuthInfo.
            AuthenticationInfo authInfo = AdminAuthInfo ?? loginAuthInfo.Clone();

            InitializeDatabaseResult res = InitializeDatabaseResult.FailedRetry;
            DatabaseManager dbMan = CoreClient.DatabaseManager;
            bool bConfigSaved = false;
            // Only FailedRetry repeats the attempt. The loop keeps going as long as the user keeps
            // agreeing to give admin credentials, even if the dialog is cancelled.
            while (InitializeDatabaseResult.FailedRetry == res)
            {
                // The begin/end pair is called back to back, so this blocks just like a
                // synchronous call.
                var ar = (dbMan as DatabaseManagerProxyClient).BeginInitializeDatabase(hostName, instanceName, loginAuthInfo, authInfo);
                res = (dbMan as DatabaseManagerProxyClient).EndInitializeDatabase(ar);

                // Regardless or database creation result, try to save the config, if the databse was created.
                try 
                {
                    // The configuration is saved after every attempt, whatever the result. A save
                    // error is traced and makes the method report failure.
                    SaveDatabaseConfiguration(hostName, instanceName);
                    bConfigSaved = true;
                }
                catch (Exception e)
                {
                    bConfigSaved = false;
                    m_Tracer.Trace("The database was created, but cannot save the configuration.", e);
                }

                
                if (InitializeDatabaseResult.FailedRetry == res)
                {
                    if (AskAuthAsDbAdmin())
                    {
                        AuthenticationInfo dbAdminAuthInfo = null;
                        if (GetDbAdminAuthInfo(hostName, instanceName, out dbAdminAuthInfo))
                        {
                            // The next iteration retries with these admin credentials.
                            // loginAuthInfo is still passed as the first credential set.
                            authInfo = dbAdminAuthInfo;
                        }
                        else
                        {
                            // On cancel, authInfo is left unchanged and the loop retries with the
                            // same credentials. Only answering No to the prompt ends the loop.
                            Text = Rsrc.GetString("tag_dpc_CantUpdateDBPropWithoutPermission");
                        }
                    }
                    else
                    {
                        Text = Rsrc.GetString("tag_dpc_CantUpdateDBPropWithoutPermission");
                        // Declining returns straight away, skipping the result switch and the
                        // trace of the result below.
                        return false;
                    }
                }
            }

            // Set region text based on the result of the database creation.
            switch (res)
            {
                case InitializeDatabaseResult.Fail:
                    Text = Rsrc.GetString("tag_dpc_ConnectionToDBServerFailedWithUnrecognizedError");
                    break;
                case InitializeDatabaseResult.FailedRetry:
                    Text = Rsrc.GetString("tag_dpc_CantUpdateDBPropWithoutPermission");
                    break;
                case InitializeDatabaseResult.FailedRestartSqlServer:
                    Text = Rsrc.GetString("tag_dpc_SqlServerServiceRestart");
                    break;
                case InitializeDatabaseResult.FailedCanNotCreateOrAccessDatabase:
                    Text = Rsrc.GetString("tag_dpc_DatabaseCanNotBeCreated");
                    break;
                case InitializeDatabaseResult.FailedAddDatabaseAccessWithUnrecognizedError:
                    Text = Rsrc.GetString("tag_cs_AddDatabaseAccessFailedWithUnrecognizedError");
                    break;
                case InitializeDatabaseResult.FailedAddDatabaseAccessWithServerPrincipalExistsError:
                    Text = Rsrc.GetString("tag_cs_AddDatabaseAccessFailedWithServerPrincipalExistsError");
                    break;
                case InitializeDatabaseResult.FailedAddDatabaseAccessWithWindowsPrincipalNotFoundError:
                    Text = Rsrc.GetString("tag_cs_AddDatabaseAccessFailedWithWindowsPrincipalNotFoundError");
                    break;
                case InitializeDatabaseResult.FailedAddDatabaseAccessWithPasswordPolicyError:
                    Text = Rsrc.GetString("tag_cs_AddDatabaseAccessFailedWithPasswordPolicyError");
                    break;
                case InitializeDatabaseResult.FailedAddDatabaseAccessWithWindowsAuthOnlyError:
                    Text = Rsrc.GetString("tag_cs_AddDatabaseAccessFailedWithWindowsAuthOnlyError");
                    break;
                case InitializeDatabaseResult.FailedAddDatabaseAccessWithUserExistsButCouldNotAddRoleError:
                    Text = Rsrc.GetString("tag_cs_AddDatabaseAccessFailedWithUserExistsButCouldNotAddRoleError");
                    break;
                case InitializeDatabaseResult.DowngradeNotSupported:
                    Text = Rsrc.GetString("tag_ConsoleInitFailed_DatabaseDowngradeNotSupported");
                    break;
                case InitializeDatabaseResult.UpgradeFailed:
                    Text = Rsrc.GetString("tag_ConsoleInitFailed_DatabaseUpgradeFailed");
                    break;                
                case InitializeDatabaseResult.Success:
                    break;
                default:
                    // Any result not listed here, including values added later, gets a generic
                    // cannot-create message.
                    Text = Rsrc.GetString("tag_ConsoleInitFailed_DatabaseCanNotBeCreated");
                    break;
            }

            m_Tracer.Trace("Initialize database result: " + res.ToString());

            // Indicate Success or Failure.
            return (InitializeDatabaseResult.Success == res) && bConfigSaved;
        }

        /// <summary>
        /// Asks the user if they would like to specify a DB user account with DB
        /// creation privileges.
        /// </summary>
        /// <returns>True if the user wants to specify a DB admin account.</returns>
        bool AskAuthAsDbAdmin()
        {
            // Ask user for dbcreator login
            string szPromptDbCreatorLogin = Rsrc.GetString("tag_cs_AskForAuthDBAdmin");
            string szPromptDialogTitle = Rsrc.GetString("tag_cs_ObvilixCoreSetupTitle");

            // This prompt goes through CoreClient, while connection results are shown through the
            // snap-in.
            var result = this.CoreClient.ShowMessageBox(szPromptDbCreatorLogin, szPromptDialogTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question);

            return (DialogResult.Yes == result);
        }

        /// <summary>
        /// Matches GetAuthenticationInfoFromUser so that it can be marshalled through Invoke.
        /// </summary>
        delegate AuthenticationInfo GetAuthenticationDelegate(string hostname, string instanceName);

        /// <summary>
        /// Gets the database administrator account's credentials from the user.
        /// </summary>
        /// <returns>True if the user specified the credentials.</returns>
        bool GetDbAdminAuthInfo(string hostName, string instanceName, out AuthenticationInfo dbAdminAuthInfo)
        {
            bool bSuccess = false;

            dbAdminAuthInfo = GetAuthenticationInfoFromUser(hostName, instanceName);

            if (dbAdminAuthInfo == null)
            {
                // User cancelled the authentication.
                m_Tracer.Trace("Request for db admin/creator authentication information cancelled");
            }
            else
            {
                // Only the user id is traced. The password is left out of the trace.
                m_Tracer.Trace("New db creation priviledges - user '" + dbAdminAuthInfo.UserId + "'");
                bSuccess = true;
            }

            return bSuccess;
        }

        // Called directly, and through Invoke when not on the UI thread.
        AuthenticationInfo GetAuthenticationInfoFromUser(string hostname, string instanceName)
        {
            AuthenticationInfo authInfo = null;
            // The dialog must be created and shown on the UI thread. From any other thread the
            // method calls itself through a synchronous Invoke and returns the dialog's result.
            if (CoreClient.InvokeRequired)
            {
                // Synchronous invoke.
                authInfo = (AuthenticationInfo)CoreClient.Invoke(new GetAuthenticationDelegate(GetAuthenticationInfoFromUser), new string[]{ hostname, instanceName});
            }
            else
            {
                using (DatabaseAdminAccountDlg dlg = new DatabaseAdminAccountDlg(CoreClient, hostname, instanceName))
                {
                    // Any result other than OK returns null, which GetDbAdminAuthInfo treats as a
                    // cancel.
                    if (CoreClient.ShowDialog(dlg) == DialogResult.OK)
                    {
                        authInfo = dlg.DatabaseAdminAuthInfo;
                    }
                }
            }
            return authInfo;
        }
    }
}
