using Obvilix.Common.Services;

namespace Obvilix.Server.Common
{
    /// <summary>
    /// Settings of the data store: the SQL Server that holds it and the state in which the server
    /// last found its databases.
    /// </summary>
    public class SqlConfig : ServerConfigXmlBase
    {
        public SqlConfig() : this(null, 0)
        {
        }

        public SqlConfig(string dataSource, int commandTimeout)
        {
            DataSource = dataSource;
            CommandTimeout = commandTimeout;
            CoreDatabaseVersion = EDatabaseVersion.Unknown;
            EnterpriseDatabaseStatus = EDatabaseStatus.Unknown;
            ReportingDatabaseStatus = EDatabaseStatus.Unknown;
            MembershipDatabaseStatus = EDatabaseStatus.Unknown;
        }

        /// <summary>
        /// The SQL Server instance.
        /// </summary>
        public string DataSource { get; set; }

        /// <summary>
        /// Seconds a database command may take.
        /// </summary>
        public int CommandTimeout { get; set; }

        /// <summary>
        /// Set once the data store's connection has been set up.
        /// </summary>
        public bool Configured { get; set; }

        public EDatabaseVersion CoreDatabaseVersion { get; set; }

        public EDatabaseStatus EnterpriseDatabaseStatus { get; set; }

        public EDatabaseStatus ReportingDatabaseStatus { get; set; }

        public EDatabaseStatus MembershipDatabaseStatus { get; set; }
    }
}
