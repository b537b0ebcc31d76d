namespace Obvilix.Server.Common
{
    /// <summary>
    /// Groups of ServerConfig properties that a component can watch with ServerConfig.Subscribe.
    /// </summary>
    public enum EWatchableServerProperties
    {
        /// <summary>
        /// What decides whether the data store can run: the data store settings, the certificate
        /// and the server id (see ServerConfig.Configured).
        /// </summary>
        [Watchable("DataStore", "DefaultCertificate", "MachineId")]
        Lks
    }
}
