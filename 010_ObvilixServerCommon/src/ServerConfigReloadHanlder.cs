namespace Obvilix.Server.Common
{
    /// <summary>
    /// Called after ServerConfig has reloaded ServerConfig.xml, whether or not anything changed.
    /// </summary>
    public delegate void ServerConfigReloadHanlder();
}
