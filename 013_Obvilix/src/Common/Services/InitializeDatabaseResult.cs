namespace Obvilix.Common.Services
{
    /// <summary>
    /// The outcome of creating or upgrading one of the server's databases. Names that different
    /// parts give the same outcome share its value.
    /// </summary>
    public enum InitializeDatabaseResult
    {
        Success = 0,
        Ok = Success,

        /// <summary>
        /// The SQL Server failed in a way the server does not recognise.
        /// </summary>
        Fail = 1,
        UnknownError = Fail,
        ConnectionToDBServerFailedWithUnrecognizedError = Fail,

        /// <summary>
        /// The login lacks the rights to create the database; a retry with an administrator's
        /// login may succeed.
        /// </summary>
        FailedRetry = 2,
        Error = FailedRetry,
        CantUpdateDBPropWithoutPermissionError = FailedRetry,

        FailedRestartSqlServer = 3,
        SqlServerServiceMustBeRestarted = FailedRestartSqlServer,
        SqlServerServiceNeedsRestart = FailedRestartSqlServer,

        FailedCanNotCreateOrAccessDatabase = 4,
        DbCreationError = FailedCanNotCreateOrAccessDatabase,
        DatabaseCanNotBeCreatedError = FailedCanNotCreateOrAccessDatabase,

        FailedAddDatabaseAccessWithUnrecognizedError = 5,
        AddDatabaseAccessFailed = FailedAddDatabaseAccessWithUnrecognizedError,
        AddDatabaseAccessFailedWithUnrecognizedError = FailedAddDatabaseAccessWithUnrecognizedError,

        FailedAddDatabaseAccessWithServerPrincipalExistsError = 6,
        AddDatabaseAccessFailedWithServerPrincipalExistsError = FailedAddDatabaseAccessWithServerPrincipalExistsError,

        FailedAddDatabaseAccessWithWindowsPrincipalNotFoundError = 7,
        AddDatabaseAccessFailedWithWindowsPrincipalNotFoundError = FailedAddDatabaseAccessWithWindowsPrincipalNotFoundError,

        FailedAddDatabaseAccessWithPasswordPolicyError = 8,
        AddDatabaseAccessFailedWithPasswordPolicyError = FailedAddDatabaseAccessWithPasswordPolicyError,

        FailedAddDatabaseAccessWithWindowsAuthOnlyError = 9,
        AddDatabaseAccessFailedWithWindowsAuthOnlyError = FailedAddDatabaseAccessWithWindowsAuthOnlyError,

        FailedAddDatabaseAccessWithUserExistsButCouldNotAddRoleError = 10,
        AddDatabaseAccessFailedWithUserExistsButCouldNotAddRoleError = FailedAddDatabaseAccessWithUserExistsButCouldNotAddRoleError,

        /// <summary>
        /// The database holds a newer version than the server's.
        /// </summary>
        DowngradeNotSupported = 11,
        DatabaseDowngradeNotSupported = DowngradeNotSupported,

        UpgradeFailed = 12,
        DatabaseUpgradeFailed = UpgradeFailed
    }
}
