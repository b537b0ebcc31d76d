using System.Security.Cryptography.X509Certificates;

namespace Obvilix.Common.CertificateManager
{
    /// <summary>
    /// What CryptContext.CreateSelfSignedCertificate puts into a new certificate: its subject,
    /// which is also its issuer.
    /// </summary>
    public class SelfSignedCertProperties
    {
        public X500DistinguishedName Name { get; set; }
    }
}
