using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Obvilix.Common.CertificateManager
{
    /// <summary>
    /// One certificate, read from a .pfx (with its private key) or .cer file or given, that is
    /// put into or taken out of the machine's certificate stores and written to files. A
    /// private key read from a file is kept as a persisted machine key, so that the server's
    /// service can use it; it can be exported again only when the manager was made exportable.
    /// </summary>
    public class CertificateManager
    {
        #region Fields

        private readonly string m_certificateName;

        #endregion

        #region Construction

        /// <summary>
        /// A manager of the certificate of that name, to look for it in the stores.
        /// </summary>
        public CertificateManager(string certificateName)
        {
            m_certificateName = certificateName;
        }

        /// <param name="password">The .pfx file's password; null for a .cer file.</param>
        /// <exception cref="System.Security.Cryptography.CryptographicException">The file is no
        /// certificate or the password is wrong.</exception>
        public CertificateManager(string certificateFile, string password, bool exportable)
        {
            X509KeyStorageFlags flags = X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet;
            if (exportable)
            {
                flags |= X509KeyStorageFlags.Exportable;
            }
            Certificate = new X509Certificate2(certificateFile, password, flags);
        }

        /// <param name="exportable">Whether the certificate's key is to be exported; it is
        /// exportable when the certificate was read or made so.</param>
        public CertificateManager(X509Certificate2 certificate, bool exportable)
        {
            Certificate = certificate;
        }

        #endregion

        #region Properties

        public X509Certificate2 Certificate { get; private set; }

        /// <summary>
        /// The subject's simple name, e.g. "ObvilixCore" for "CN=ObvilixCore".
        /// </summary>
        public string CertificateName
        {
            get { return null == Certificate ? m_certificateName : Certificate.GetNameInfo(X509NameType.SimpleName, false); }
        }

        public string CertificateThumbPrint
        {
            get { return Certificate.Thumbprint; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Puts the certificate into the store, with its private key when it has one: Mono's
        /// stores keep only the certificate, so the key goes into the key container of the
        /// store's location that the certificate's thumbprint names.
        /// </summary>
        public void StoreCertificate(StoreName storeName, StoreLocation storeLocation)
        {
            X509Store store = new X509Store(storeName, storeLocation);
            store.Open(OpenFlags.ReadWrite);
            try
            {
                store.Add(Certificate);
            }
            finally
            {
                store.Close();
            }
            if (Certificate.HasPrivateKey)
            {
                using (RSACryptoServiceProvider key = new RSACryptoServiceProvider(KeyContainer(Certificate.Thumbprint, storeLocation, false)))
                {
                    key.ImportParameters(Certificate.GetRSAPrivateKey().ExportParameters(true));
                    key.PersistKeyInCsp = true;
                }
            }
        }

        private static CspParameters KeyContainer(string thumbprint, StoreLocation storeLocation, bool existing)
        {
            CspParameters container = new CspParameters { KeyContainerName = thumbprint };
            if (StoreLocation.LocalMachine == storeLocation)
            {
                container.Flags |= CspProviderFlags.UseMachineKeyStore;
            }
            if (existing)
            {
                container.Flags |= CspProviderFlags.UseExistingKey;
            }
            return container;
        }

        public void RemoveCertificate(X509Certificate2 certificate, StoreName storeName, StoreLocation storeLocation)
        {
            X509Store store = new X509Store(storeName, storeLocation);
            store.Open(OpenFlags.ReadWrite);
            try
            {
                store.Remove(certificate);
            }
            finally
            {
                store.Close();
            }
        }

        /// <summary>
        /// The stored certificate with this thumbprint and simple name, or null; with its private
        /// key when StoreCertificate kept one.
        /// </summary>
        public X509Certificate2 GetCertificateFromStore(string certificateName, string thumbprint, StoreName storeName, StoreLocation storeLocation)
        {
            X509Store store = new X509Store(storeName, storeLocation);
            store.Open(OpenFlags.ReadOnly);
            try
            {
                foreach (X509Certificate2 certificate in store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false))
                {
                    if (certificate.GetNameInfo(X509NameType.SimpleName, false) == certificateName)
                    {
                        return certificate.HasPrivateKey ? certificate : WithKey(certificate, storeLocation);
                    }
                }
                return null;
            }
            finally
            {
                store.Close();
            }
        }

        private static X509Certificate2 WithKey(X509Certificate2 certificate, StoreLocation storeLocation)
        {
            try
            {
                return certificate.CopyWithPrivateKey(new RSACryptoServiceProvider(KeyContainer(certificate.Thumbprint, storeLocation, true)));
            }
            catch (CryptographicException)
            {
                // No key was kept for it.
                return certificate;
            }
        }

        /// <summary>
        /// Writes the certificate with its private key as a .pfx file protected by password.
        /// </summary>
        public void ExportPrivateKey(string file, string password)
        {
            File.WriteAllBytes(file, Certificate.Export(X509ContentType.Pfx, password));
        }

        /// <summary>
        /// Writes the certificate without its private key as a .cer file.
        /// </summary>
        public void ExportPublicKey(string file)
        {
            File.WriteAllBytes(file, Certificate.Export(X509ContentType.Cert));
        }

        #endregion
    }
}
