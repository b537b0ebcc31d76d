namespace Obvilix.Server.Common
{
    /// <summary>
    /// Settings of the server's certificate.
    /// </summary>
    public class CertificateConfig : ServerConfigXmlBase
    {
        /// <summary>
        /// Set once the server has its certificate.
        /// </summary>
        public bool Configured { get; set; }
    }
}
