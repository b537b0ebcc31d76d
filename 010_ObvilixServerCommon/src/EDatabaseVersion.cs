namespace Obvilix.Server.Common
{
    /// <summary>
    /// Schema version of the core database as the server last found it.
    /// </summary>
    public enum EDatabaseVersion
    {
        Unknown,
        Current
    }
}
