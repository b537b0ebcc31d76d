namespace Obvilix.Common.Services
{
    /// <summary>
    /// What the server found when it tried to log in to a SQL Server. Names that different parts
    /// give the same result share its value.
    /// </summary>
    public enum TestConnectionResult
    {
        Success = 0,
        OK = Success,
        ConnectionSuccess = Success,

        /// <summary>
        /// The SQL Server could not be reached or refused the login.
        /// </summary>
        Failed = 1
    }
}
