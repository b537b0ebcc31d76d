/*
 * Setup step that asks the core service to initialize the reporting database and turns the outcome
 * into a status text. ApplySettings calls Commit, which calls CreateReportingDatabase. That method
 * starts the initialization and at once waits on its End call, so the step blocks until the server
 * answers. Each listed failure result maps to its own resource string and unknown results to a
 * generic one; only Success returns true. MakeAuthInfo and SplitServerInstance are separate
 * helpers for building SQL login details and parsing a host\instance name.
 */
using System;
using System.Linq;
using System.Text;
using Obvilix.Common.Services;
using System.Management;

namespace Obvilix.Console.MMC
{
    // create reporting database
    class ReportingDatabaseExecution : SetupPageExecution
    {
        Common.Tracing m_Tracer = new Common.Tracing("CoreSetup", "ReportingDatabaseExecution");

        ConsoleSnapin m_ConsoleSnapin;

        internal CoreServiceClient CoreClient { get; private set; }

        internal ReportingDatabaseExecution(ConsoleSnapin consoleSnapin, CoreServerNode coreSrvNode, CoreSetupStateBase page)
            : base(page)
        {
            m_ConsoleSnapin = consoleSnapin;
            CoreClient = coreSrvNode.CoreService;

            // This literal stays as the step text after a successful run, because the Success case
            // does not set Text.
            Text = "Configure Obvilix Reporting Database";
        }

        override public bool ApplySettings()
        {
            // ApplySettings and Commit only pass the boolean through; Commit also logs a trace
            // warning when it is false.
            if (!Commit())
            {
                return false;
            }

            return true;
        }

        bool Commit()
        {
            if (!CreateReportingDatabase())
            {
                m_Tracer.Warning("Could not create database.");
                return false;
            }

            return true;
        }

        // Create Reporting database
        bool CreateReportingDatabase()
        {
            // Passing no callback and calling End straight away makes the call synchronous, so
            // this thread waits for the result.
            var job = CoreClient.DatabaseManager.BeginInitializeReportingDatabase(null);
            InitializeDatabaseResult initializeDatabaseResult = CoreClient.DatabaseManager.EndInitializeReportingDatabase(job);
            switch (initializeDatabaseResult)
            {
                case InitializeDatabaseResult.ConnectionToDBServerFailedWithUnrecognizedError:
                    Text = Common.ConsoleResourceMgr.GetString("tag_dpc_ConnectionToDBServerFailedWithUnrecognizedError");
                    break;

                case InitializeDatabaseResult.CantUpdateDBPropWithoutPermissionError:
                    Text = Common.ConsoleResourceMgr.GetString("tag_dpc_CantUpdateDBPropWithoutPermission");
                    break;

                case InitializeDatabaseResult.SqlServerServiceNeedsRestart:
                    Text = Common.ConsoleResourceMgr.GetString("tag_dpc_SqlServerServiceRestart");
                    break;

                case InitializeDatabaseResult.DatabaseCanNotBeCreatedError:
                    Text = Common.ConsoleResourceMgr.GetString("tag_dpc_DatabaseCanNotBeCreated");
                    break;

                case InitializeDatabaseResult.AddDatabaseAccessFailedWithUnrecognizedError:
                    Text = Common.ConsoleResourceMgr.GetString("tag_cs_AddDatabaseAccessFailedWithUnrecognizedError");
                    break;

                case InitializeDatabaseResult.AddDatabaseAccessFailedWithServerPrincipalExistsError:
                    Text = Common.ConsoleResourceMgr.GetString("tag_cs_AddDatabaseAccessFailedWithServerPrincipalExistsError");
                    break;

                case InitializeDatabaseResult.AddDatabaseAccessFailedWithWindowsPrincipalNotFoundError:
                    Text = Common.ConsoleResourceMgr.GetString("tag_cs_AddDatabaseAccessFailedWithWindowsPrincipalNotFoundError");
                    break;

                case InitializeDatabaseResult.AddDatabaseAccessFailedWithPasswordPolicyError:
                    Text = Common.ConsoleResourceMgr.GetString("tag_cs_AddDatabaseAccessFailedWithPasswordPolicyError");
                    break;

                case InitializeDatabaseResult.AddDatabaseAccessFailedWithWindowsAuthOnlyError:
                    Text = Common.ConsoleResourceMgr.GetString("tag_cs_AddDatabaseAccessFailedWithWindowsAuthOnlyError");
                    break;

                case InitializeDatabaseResult.AddDatabaseAccessFailedWithUserExistsButCouldNotAddRoleError:
                    Text = Common.ConsoleResourceMgr.GetString("tag_cs_AddDatabaseAccessFailedWithUserExistsButCouldNotAddRoleError");
                    break;

                case InitializeDatabaseResult.DatabaseDowngradeNotSupported:
                    Text = Common.ConsoleResourceMgr.GetString("tag_ConsoleInitFailed_DatabaseDowngradeNotSupported");
                    break;

                case InitializeDatabaseResult.DatabaseUpgradeFailed:
                    Text = Common.ConsoleResourceMgr.GetString("tag_ConsoleInitFailed_DatabaseUpgradeFailed");
                    break;

                // Success leaves Text unchanged, so the page keeps its earlier text.
                case InitializeDatabaseResult.Success:
                    break;

                // Any result value not listed above gets a generic message and counts as failure.
                default:
                    Text = Common.ConsoleResourceMgr.GetString("tag_ConsoleInitFailed_DatabaseCanNotBeCreated");
                    break;
            }

            // The raw result is traced for every outcome, including Success.
            m_Tracer.Trace("Initialize database result: " + initializeDatabaseResult.ToString());
            return initializeDatabaseResult == InitializeDatabaseResult.Success;
        }

        /// <summary>
        /// With Windows authentication, the SQL user id and password are cleared and UserName comes
        /// from the server for hostName. With SQL authentication, loginId and password are copied
        /// and UserName is left unset.
        /// </summary>
        protected AuthenticationInfo MakeAuthInfo(DatabaseManager dbManager, string hostName, bool useWindowsAuthetication, string loginId, string password)
        {
            AuthenticationInfo authInfo = new AuthenticationInfo();

            if (useWindowsAuthetication)
            {
                authInfo.UseSqlAuth = false;
                authInfo.UserId     = string.Empty;
                authInfo.Password   = string.Empty;

                try
                {
                    authInfo.UserName = dbManager.GetNtAuthorityUserName(hostName);
                }
                catch (Exception ex)
                {
                    // Any exception from the lookup falls back to the LocalSystem SID translated
                    // to an account name on this machine, instead of aborting.
                    m_Tracer.Trace("Cannot obtain remote name for Local Service.", ex);

                    System.Security.Principal.SecurityIdentifier localSystemSID = new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.LocalSystemSid, null);
                    authInfo.UserName = localSystemSID.Translate(typeof(System.Security.Principal.NTAccount)).Value;
                }
            }
            else
            {
                authInfo.UseSqlAuth = true;
                authInfo.UserId     = loginId;
                authInfo.Password   = password;
            }
            return authInfo;
        }

        /// <summary>
        /// Splits on backslash. "HOST" gives HOST and an empty instance; "HOST\INST" gives HOST and
        /// INST; "HOST\" gives an empty instance and true. Three or more parts give empty strings
        /// and false. A space in any part makes the result false, but the parts are still returned.
        /// An empty input yields one empty host and returns true.
        /// </summary>
        public bool SplitServerInstance(string fullInstaceName, out string hostName, out string instanceName)
        {
            bool bSuccess = false;
            char[] delimiter = new char[] { '\\' };
            string[] splittedInstanceName = fullInstaceName.Split(delimiter);

            if (1 == splittedInstanceName.Length)
            {
                hostName = splittedInstanceName[0];
                instanceName = string.Empty;
                bSuccess = hostName.Contains(" ") ? false : true;
            }
            else if (2 == splittedInstanceName.Length)
            {
                hostName = splittedInstanceName[0];
                instanceName = splittedInstanceName[1];
                bSuccess = (hostName.Contains(" ") || instanceName.Contains(" ")) ? false : true;
            }
            else
            {
                m_Tracer.Trace(string.Format("Could not parse SQL Server instance name.  Length = {0}.", splittedInstanceName.Length));
                hostName = string.Empty;
                instanceName = string.Empty;
            }
            return bSuccess;
        }
    }
}
