using System;
using Microsoft.SqlServer.Management.Smo;
using Obvilix.Console.Common;

namespace Obvilix.Common.Services
{
    using Server = Microsoft.SqlServer.Management.Smo.Server;

    /// <summary>
    /// Finds, opens and creates the server's databases on a SQL Server through SMO.
    /// </summary>
    public abstract partial class DatabaseManager
    {
        #region Fields

        private readonly Server m_server;
        private readonly Tracing m_tracer = new Tracing("CoreServer", "DatabaseManager");

        #endregion

        #region Construction

        public DatabaseManager(Server server)
        {
            m_server = server;
        }

        #endregion

        #region Methods

        /// <summary>
        /// DatabaseNotFound when the server has no such database, DatabaseIsCorrupt when it is
        /// marked suspect or has no tables, DatabaseExists otherwise, and DatabaseError when the
        /// server cannot be asked.
        /// </summary>
        public EDatabaseStatus GetDatabaseStatus(string databaseName)
        {
            try
            {
                m_server.Databases.Refresh();
                Database database = m_server.Databases[databaseName];
                if (database == null)
                {
                    return EDatabaseStatus.DatabaseNotFound;
                }
                if ((database.Status & (DatabaseStatus.Suspect | DatabaseStatus.EmergencyMode)) != 0 || database.Tables.Count == 0)
                {
                    return EDatabaseStatus.DatabaseIsCorrupt;
                }
                return EDatabaseStatus.DatabaseExists;
            }
            catch (Exception e)
            {
                m_tracer.Error("Cannot get the status of database " + databaseName, e);
                return EDatabaseStatus.DatabaseError;
            }
        }

        public Database OpenExistingDatabase(string databaseName)
        {
            return m_server.Databases[databaseName];
        }

        public Database CreateDatabase(string databaseName)
        {
            Database database = new Database(m_server, databaseName);
            database.Create();
            m_tracer.Trace("Created database " + databaseName);
            return database;
        }

        /// <summary>
        /// Sets how every data file of the database grows when it is full.
        /// </summary>
        public void SetDatabaseDataFileGrowthRate(Database database, FileGrowthType growthType, int growth)
        {
            foreach (FileGroup fileGroup in database.FileGroups)
            {
                foreach (DataFile dataFile in fileGroup.Files)
                {
                    dataFile.GrowthType = growthType;
                    dataFile.Growth = growth;
                    dataFile.Alter();
                }
            }
        }

        #endregion
    }
}
