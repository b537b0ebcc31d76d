using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace Obvilix.Common.CertificateManager
{
    /// <summary>
    /// Makes self-signed certificates (BouncyCastle, which both .NET Framework and Mono run): a
    /// new 2048-bit RSA key, signed with SHA-256, valid from a day ago for ten years. Open it
    /// before use.
    /// </summary>
    public class CryptContext : IDisposable
    {
        #region Fields

        private SecureRandom m_random;

        #endregion

        #region Methods

        public void Open()
        {
            m_random = new SecureRandom();
        }

        /// <summary>
        /// The new certificate with its private key, exportable, as a persisted machine key.
        /// </summary>
        public X509Certificate2 CreateSelfSignedCertificate(SelfSignedCertProperties properties)
        {
            if (null == m_random)
            {
                throw new InvalidOperationException("The context is not open.");
            }

            RsaKeyPairGenerator keyGenerator = new RsaKeyPairGenerator();
            keyGenerator.Init(new KeyGenerationParameters(m_random, 2048));
            // Mono writes a key into a .pfx with its numbers cut to their significant bytes, and
            // its import of such a file then drops the key: a key whose numbers do not fill their
            // full length is drawn again, so that the certificate's .pfx can be read back with it.
            AsymmetricCipherKeyPair keys;
            do
            {
                keys = keyGenerator.GenerateKeyPair();
            }
            while (!FillsItsLength((RsaPrivateCrtKeyParameters)keys.Private));

            X509Name name = X509Name.GetInstance(Asn1Object.FromByteArray(properties.Name.RawData));
            X509V3CertificateGenerator generator = new X509V3CertificateGenerator();
            generator.SetSerialNumber(new BigInteger(64, m_random).Add(BigInteger.One));
            generator.SetIssuerDN(name);
            generator.SetSubjectDN(name);
            generator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            generator.SetNotAfter(DateTime.UtcNow.AddYears(10));
            generator.SetPublicKey(keys.Public);
            Org.BouncyCastle.X509.X509Certificate certificate = generator.Generate(new Asn1SignatureFactory("SHA256WITHRSA", keys.Private, m_random));

            // The key travels into the .NET certificate through a .pfx in memory.
            Pkcs12Store store = new Pkcs12StoreBuilder().Build();
            store.SetKeyEntry("certificate", new AsymmetricKeyEntry(keys.Private), new X509CertificateEntry[] { new X509CertificateEntry(certificate) });
            string password = Guid.NewGuid().ToString();
            using (MemoryStream pfx = new MemoryStream())
            {
                store.Save(pfx, password.ToCharArray(), m_random);
                return new X509Certificate2(pfx.ToArray(), password,
                    X509KeyStorageFlags.Exportable | X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet);
            }
        }

        private static bool FillsItsLength(RsaPrivateCrtKeyParameters key)
        {
            int half = key.Modulus.BitLength / 2;
            return key.Exponent.BitLength > 2 * half - 8 && new[] { key.P, key.Q, key.DP, key.DQ, key.QInv }.All(number => number.BitLength > half - 8);
        }

        public void Dispose()
        {
            m_random = null;
        }

        #endregion
    }
}
