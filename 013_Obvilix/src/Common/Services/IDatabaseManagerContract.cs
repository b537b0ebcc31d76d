using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace Obvilix.Common.Services
{
    /// <summary>
    /// The server's database manager ("DatabaseManager.svc"): it tests SQL Server logins and
    /// creates the server's databases. The long operations are one-way; the server reports their
    /// end through <see cref="IDatabaseManagerContractCallback"/> to the console that asked.
    /// </summary>
    [ServiceContract(Namespace = "Obvilix.Services.DatabaseManager", SessionMode = SessionMode.Required,
                     CallbackContract = typeof(IDatabaseManagerContractCallback))]
    public interface IDatabaseManagerContract
    {
        /// <summary>
        /// Whether the server's data store settings name a database it can use.
        /// </summary>
        [OperationContract]
        bool IsConfigured();

        /// <summary>
        /// Looks for the SQL Server instances the server can see; ends with OnEndDiscoverServerNames.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void DiscoverServerNames();

        [OperationContract]
        EDatabaseStatus GetDatabaseStatus(string databaseName, string hostName, string instanceName, AuthenticationInfo authInfo);

        [OperationContract]
        TestConnectionResult TestConnection(string hostName, string instanceName, AuthenticationInfo authInfo);

        [OperationContract]
        bool IsUserSysAdmin(string hostName, string instanceName, AuthenticationInfo authInfo);

        /// <summary>
        /// The account name, as the SQL Server on hostName knows it, under which the server's
        /// service logs in with Windows authentication.
        /// </summary>
        [OperationContract]
        string GetNtAuthorityUserName(string hostName);

        /// <summary>
        /// Creates or upgrades the core database with adminAuthInfo and gives the server's login
        /// (authInfo) access to it; ends with OnEndInitializeDatabase.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void InitializeDatabase(string hostName, string instanceName, AuthenticationInfo authInfo, AuthenticationInfo adminAuthInfo);

        /// <summary>
        /// Creates the membership database with one role per entry of coreRoles and the first
        /// administrator, a member of topLevelAdminGroupName; ends with OnEndInitializeSecurityDatabase.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void InitializeSecurityDatabase(List<string> coreRoles, string topLevelAdminGroupName, string adminName,
                                        string password, string email, AuthenticationInfo adminAuthInfo);

        /// <summary>
        /// Creates the reporting database on the configured SQL Server.
        /// </summary>
        [OperationContract]
        InitializeDatabaseResult InitializeReportingDatabase(AuthenticationInfo adminAuthInfo);
    }
}
