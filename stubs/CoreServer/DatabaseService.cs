// Stand-in Core Server (CoreServer.exe): its database manager (DatabaseManager.svc), which stands
// in for the Core Server's own. SQL Server cannot be had here: the data store is the data set of
// DataStoreAccessServer (005) on this machine, and "creating" a database marks it set up in the
// server's settings (ServerConfig.xml), the membership database being Membership.xml.

using System;
using System.Collections.Generic;
using System.ServiceModel;
using Obvilix.Common.Services;
using Obvilix.Server.Common;

namespace Obvilix.Server.CoreServer
{
    /// <summary>
    /// The databases of the server: the core (enterprise) database, the membership database and
    /// the reporting database, whose states the server's settings keep. The SQL Server the
    /// consoles name is this machine's data store, reachable with any login.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    internal class DatabaseService : IDatabaseManagerContract
    {
        #region Constants

        /// <summary>The names the consoles give the databases (DatabaseManager, 013).</summary>
        private const string CoreDatabaseName = "ObvilixCore";
        private const string SecurityDatabaseName = "FCCMembership";

        #endregion

        #region Fields

        private readonly Subscribers<IDatabaseManagerContractCallback> m_callers = new Subscribers<IDatabaseManagerContractCallback>();

        #endregion

        #region Methods

        /// <summary>
        /// Changes the data store's settings and writes them.
        /// </summary>
        private static void Configure(Action<SqlConfig> change)
        {
            lock (typeof(DatabaseService))
            {
                change(ServerConfig.Instance.DataStore);
                ServerConfig.Save();
            }
        }

        private static EDatabaseStatus Found(EDatabaseStatus status)
        {
            return EDatabaseStatus.Unknown == status ? EDatabaseStatus.DoesNotExist : status;
        }

        #endregion

        #region IDatabaseManagerContract

        public bool IsConfigured()
        {
            return ServerConfig.Instance.DataStore.Configured;
        }

        public void DiscoverServerNames()
        {
            List<string> names = new List<string> { Environment.MachineName };
            m_callers.NotifyCaller(callback => callback.OnEndDiscoverServerNames(names));
        }

        public EDatabaseStatus GetDatabaseStatus(string databaseName, string hostName, string instanceName, AuthenticationInfo authInfo)
        {
            SqlConfig store = ServerConfig.Instance.DataStore;
            switch (databaseName)
            {
                case CoreDatabaseName:
                    return Found(store.EnterpriseDatabaseStatus);
                case SecurityDatabaseName:
                    return Found(store.MembershipDatabaseStatus);
                default:
                    return EDatabaseStatus.DoesNotExist;
            }
        }

        public TestConnectionResult TestConnection(string hostName, string instanceName, AuthenticationInfo authInfo)
        {
            return TestConnectionResult.Success;
        }

        public bool IsUserSysAdmin(string hostName, string instanceName, AuthenticationInfo authInfo)
        {
            return true;
        }

        public string GetNtAuthorityUserName(string hostName)
        {
            return Environment.UserDomainName + "\\" + Environment.UserName;
        }

        public void InitializeDatabase(string hostName, string instanceName, AuthenticationInfo authInfo, AuthenticationInfo adminAuthInfo)
        {
            Configure(store =>
            {
                store.DataSource = String.IsNullOrEmpty(instanceName) ? hostName : hostName + "\\" + instanceName;
                store.Configured = true;
                store.CoreDatabaseVersion = EDatabaseVersion.Current;
                store.EnterpriseDatabaseStatus = EDatabaseStatus.Valid;
            });
            m_callers.NotifyCaller(callback => callback.OnEndInitializeDatabase(InitializeDatabaseResult.Success));
        }

        /// <summary>
        /// Makes the first administrator, a member of topLevelAdminGroupName.
        /// </summary>
        public void InitializeSecurityDatabase(List<string> coreRoles, string topLevelAdminGroupName, string adminName,
                                               string password, string email, AuthenticationInfo adminAuthInfo)
        {
            SecurityService.SetUpUser(adminName, password, email, topLevelAdminGroupName);
            Configure(store => store.MembershipDatabaseStatus = EDatabaseStatus.Valid);
            m_callers.NotifyCaller(callback => callback.OnEndInitializeSecurityDatabase(true));
        }

        public InitializeDatabaseResult InitializeReportingDatabase(AuthenticationInfo adminAuthInfo)
        {
            Configure(store => store.ReportingDatabaseStatus = EDatabaseStatus.Valid);
            return InitializeDatabaseResult.Success;
        }

        #endregion
    }
}
