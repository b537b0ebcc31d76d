namespace Obvilix.Server.Common
{
    /// <summary>
    /// Settings of the server's certificate: the simple name of its subject and its thumbprint.
    /// </summary>
    public class CertificateConfig : ServerConfigXmlBase
    {
        /// <summary>
        /// Set once the server has its certificate.
        /// </summary>
        public bool Configured { get; set; }

        public string Name { get; set; }

        public string Thumbprint { get; set; }
    }
}
