using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using Obvilix.Common.CertificateManager;
using Xunit;

namespace Obvilix.Tests
{
    /// <summary>
    /// J9/J13/J14: the server's certificate is made self-signed, backed up as .pfx and .cer files
    /// and read back from them, as the setup wizard and the certificate dialogs do.
    /// </summary>
    public class CertificateManagerTests
    {
        private static bool ValidateCertificatePassword(string file, string password)
        {
            Type l_Type = typeof(CertificateManager).Assembly.GetType("Obvilix.Console.MMC.CertificateKeysExecution");
            return (bool)l_Type.GetMethod("ValidateCertificatePassword").Invoke(null, new object[] { file, password });
        }

        [Fact]
        public void ANewCertificateIsBackedUpAndReadBackOnlyWithItsPassword()
        {
            string l_Folder = Path.Combine(Path.GetTempPath(), "obvilix-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(l_Folder);
            string l_Pfx = Path.Combine(l_Folder, "ObvilixCore.pfx");
            string l_Cer = Path.Combine(l_Folder, "ObvilixCore.cer");

            X509Certificate2 l_Certificate;
            using (CryptContext l_Context = new CryptContext())
            {
                l_Context.Open();
                l_Certificate = l_Context.CreateSelfSignedCertificate(new SelfSignedCertProperties { Name = new X500DistinguishedName("cn=ObvilixCore") });
            }
            CertificateManager l_Manager = new CertificateManager(l_Certificate, true);
            Assert.Equal("ObvilixCore", l_Manager.CertificateName);
            Assert.True(l_Certificate.HasPrivateKey);
            l_Manager.ExportPrivateKey(l_Pfx, "Secret#1");
            l_Manager.ExportPublicKey(l_Cer);

            Assert.True(ValidateCertificatePassword(l_Pfx, "Secret#1"));
            Assert.False(ValidateCertificatePassword(l_Pfx, "Secret#2"));

            CertificateManager l_Imported = new CertificateManager(l_Pfx, "Secret#1", false);
            Assert.Equal(l_Manager.CertificateThumbPrint, l_Imported.CertificateThumbPrint);
            Assert.True(l_Imported.Certificate.HasPrivateKey);

            CertificateManager l_Public = new CertificateManager(l_Cer, null, false);
            Assert.Equal("ObvilixCore", l_Public.CertificateName);
            Assert.Equal(l_Manager.CertificateThumbPrint, l_Public.CertificateThumbPrint);
            Assert.False(l_Public.Certificate.HasPrivateKey);
        }

        /// <summary>
        /// J13: a certificate imported with its key (as Import Certificate stores it) is found in
        /// the store with its own key, so the server exports it with the key.
        /// </summary>
        [Fact]
        public void AStoredCertificateIsFoundWithItsPrivateKey()
        {
            X509Certificate2 l_Certificate;
            using (CryptContext l_Context = new CryptContext())
            {
                l_Context.Open();
                l_Certificate = l_Context.CreateSelfSignedCertificate(new SelfSignedCertProperties { Name = new X500DistinguishedName("cn=ObvilixImported") });
            }
            CertificateManager l_Manager = new CertificateManager(new X509Certificate2(l_Certificate.Export(X509ContentType.Pfx, "Secret#1"), "Secret#1", X509KeyStorageFlags.Exportable), true);
            l_Manager.StoreCertificate(StoreName.My, StoreLocation.CurrentUser);
            try
            {
                X509Certificate2 l_Stored = l_Manager.GetCertificateFromStore("ObvilixImported", l_Certificate.Thumbprint, StoreName.My, StoreLocation.CurrentUser);
                X509Certificate2 l_Exported = new X509Certificate2(l_Stored.Export(X509ContentType.Pfx, "Secret#2"), "Secret#2");
                Assert.True(l_Exported.HasPrivateKey);
                Assert.Equal(l_Certificate.GetRSAPublicKey().ExportParameters(false).Modulus, l_Exported.GetRSAPrivateKey().ExportParameters(false).Modulus);
            }
            finally
            {
                l_Manager.RemoveCertificate(l_Certificate, StoreName.My, StoreLocation.CurrentUser);
            }
        }
    }
}
