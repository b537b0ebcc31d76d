using System;
using System.Collections.Generic;

namespace Obvilix.Common.Services
{
    /// <summary>
    /// The console's half: what the console asks of the server's database manager. The
    /// Begin/End pairs return at once and wait for the server's result.
    /// </summary>
    public abstract partial class DatabaseManager
    {
        #region Construction

        protected DatabaseManager()
        {
        }

        #endregion

        #region Properties

        public string CoreDatabaseName
        {
            get { return "ObvilixCore"; }
        }

        public string SecurityDatabaseName
        {
            get { return "FCCMembership"; }
        }

        #endregion

        #region Methods

        public abstract bool IsConfigured();

        public abstract List<string> GetInstalledServerNames();

        public abstract EDatabaseStatus GetDatabaseStatus(string databaseName, string hostName, string instanceName, AuthenticationInfo authInfo);

        public abstract TestConnectionResult TestConnection(string hostName, string instanceName, AuthenticationInfo authInfo);

        public abstract bool IsUserSysAdmin(string hostName, string instanceName, AuthenticationInfo authInfo);

        public abstract string GetNtAuthorityUserName(string hostName);

        public abstract IAsyncResult BeginInitializeDatabase(string hostName, string instanceName, AuthenticationInfo authInfo, AuthenticationInfo adminAuthInfo);

        public abstract InitializeDatabaseResult EndInitializeDatabase(IAsyncResult asyncResult);

        public abstract IAsyncResult BeginInitializeSecurityDatabase(List<string> coreRoles, string topLevelAdminGroupName, string adminName,
                                                                     string password, string email, AuthenticationInfo adminAuthInfo);

        public abstract InitializeDatabaseResult EndInitializeSecurityDatabase(IAsyncResult asyncResult);

        public abstract IAsyncResult BeginInitializeReportingDatabase(AuthenticationInfo adminAuthInfo);

        public abstract InitializeDatabaseResult EndInitializeReportingDatabase(IAsyncResult asyncResult);

        #endregion
    }
}
