namespace Obvilix.Common.Services
{
    /// <summary>
    /// The state in which the server found one of its databases. Names that different parts give
    /// the same state share its value.
    /// </summary>
    public enum EDatabaseStatus
    {
        Unknown = 0,

        /// <summary>
        /// The database is there with the tables of this version.
        /// </summary>
        Valid = 1,
        Configured = Valid,
        Status_OK = Valid,
        DatabaseExists = Valid,

        DoesNotExist = 2,
        Status_NotFound = DoesNotExist,
        DatabaseNotFound = DoesNotExist,

        /// <summary>
        /// The database holds the tables of another version.
        /// </summary>
        MismatchedVersion = 3,

        /// <summary>
        /// The database is there but its tables are missing or damaged.
        /// </summary>
        Status_InvalidSchema = 4,
        DatabaseIsCorrupt = Status_InvalidSchema,

        /// <summary>
        /// The database is there and holds no data.
        /// </summary>
        Empty = 5,
        powerOnWithoutData = Empty,

        /// <summary>
        /// The SQL Server is of a version the server cannot use.
        /// </summary>
        Status_InvalidServerVersion = 6,

        /// <summary>
        /// The SQL Server could not be asked.
        /// </summary>
        DatabaseError = 7,
    }
}
