using System.Xml.Serialization;

namespace Obvilix.Server.Common
{
    /// <summary>
    /// Run-time state of the server that is kept with its settings but never written to the file.
    /// </summary>
    public partial class ServerConfig
    {
        /// <summary>
        /// Consoles subscribed to the server's update manager.
        /// </summary>
        [XmlIgnore]
        public int NumberOfConnectedConsoles { get; set; }
    }
}
