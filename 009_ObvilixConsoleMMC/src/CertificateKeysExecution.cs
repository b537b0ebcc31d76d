/*
 * Runs the certificate step of core setup: it creates or reuses a self-signed machine certificate,
 * or imports one from a password-protected private key file, then records its name and thumbprint
 * in the core service configuration. The constructor used fixes which path ApplySettings takes:
 * the first sets create mode and always exports the public key, the second sets import mode. New
 * and imported certificates are installed into the LocalMachine My and TrustedPeople stores
 * through CertificateManager. On an exception each path rolls back the store entries or key files
 * that its own flags record, traces the error, sets a failure message in Text and returns false.
 * The static helpers check names, passwords, paths and store contents.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Obvilix.Common.CertificateManager;
using Obvilix.Common.Services;
using Obvilix.Console.Common;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// Saves the Certificate public and private key
    /// </summary>
    internal class CertificateKeysExecution:SetupPageExecution
    {
        #region Properties
        /// <summary>
        /// True only when built by the first constructor; ApplySettings then creates or reuses a
        /// certificate instead of importing one.
        /// </summary>
        private bool m_bCreateNewcertificate;

        /// <summary>
        /// Gives access to the core service whose configuration receives the certificate name and
        /// thumbprint, so it must be set before ApplySettings runs.
        /// </summary>
        internal CoreServerNode CoreNode
        {
            get;
            private set;
        }
        private readonly Tracing m_tracer = new Tracing("CoreSetup","CertificateKeysExecution");

        /// <summary>
        /// Common name used for the store lookup in both modes, and in create mode also for the new
        /// subject ('cn=' plus the name) and the recorded name.
        /// </summary>
        private String CertificateName
        {
            get;
            set;
        }

        /// <summary>
        /// Protects the private key file, both when it is exported in create mode and when it is
        /// opened for import.
        /// </summary>
        private String CertificatePassword
        {
            get;
            set;
        }

        /// <summary>
        /// Set only by the first constructor; the second leaves it false, so no private key is
        /// written in import mode.
        /// </summary>
        private Boolean ExportPrivateKey
        {
            get;
            set;
        }

		/// <summary>
		/// Destination of the private key export in create mode, and the source file read by
		/// ImportCertificate and the parameterless ExportPublicKey in import mode.
		/// </summary>
		private String PrivateKeyFile
		{
			get;
			set;
		}

        /// <summary>
        /// Always true in create mode; in import mode it comes from the caller.
        /// </summary>
        private Boolean IsExportPublicKey
        {
            get;
            set;
        }

		private String PublicKeyFile
		{
			get;
			set;
		}

        /// <summary>
        /// Reads and writes go straight to the core service configuration. Each success path
        /// assigns a new object here only after its key exports, so a failure before that leaves
        /// the previous configuration in place.
        /// </summary>
        private CertificateConfiguration CertificateConfiguration
        {
            get
            {
                return this.CoreNode.CoreService.Configuration.Certificate;
            }
            set
            {
                this.CoreNode.CoreService.Configuration.Certificate = value;
            }
        }

        #endregion

        #region Constructor
        /// <summary>
        /// Create-mode constructor: public key export is forced on, and Text shows the create
        /// message until ApplySettings replaces it.
        /// </summary>
        internal CertificateKeysExecution(CoreServerNode coreSrvNode, CoreSetupStateBase page, String certificateName, String certificatePassword, Boolean bExportPrivateKey,String privateKeyFile,String publicKeyFile)
                                        : base(page)
        {
            this.CoreNode = coreSrvNode;
            this.CertificateName=certificateName;
            this.CertificatePassword = certificatePassword;
            this.ExportPrivateKey = bExportPrivateKey;
            this.PrivateKeyFile = privateKeyFile;
            this.IsExportPublicKey=true;
            this.PublicKeyFile=publicKeyFile;
            this.m_bCreateNewcertificate=true;
            this.Text = ConsoleResourceMgr.GetString("tag_coresetup_create_config_certificate");
        }

        /// <summary>
        /// Import-mode constructor: the private key file is read rather than written, and public
        /// key export is optional.
        /// </summary>
        internal CertificateKeysExecution(CoreServerNode coreSrvNode, CoreSetupStateBase page, String certificateName, String certificatePassword, String privateKeyFile, Boolean bExportPublicKey, String publicKeyFile)
                                        : base(page)
        {
            this.CoreNode = coreSrvNode;
            this.CertificateName=certificateName;
            this.CertificatePassword = certificatePassword;
            this.PrivateKeyFile = privateKeyFile;
            this.IsExportPublicKey=bExportPublicKey;
            this.PublicKeyFile=publicKeyFile;
            this.m_bCreateNewcertificate=false;
            this.Text = ConsoleResourceMgr.GetString("tag_coresetup_config_certificate");  
        }

        #endregion

        #region Overrides
        /// <summary>
        /// The LocalMachine My store is searched first. A match needs the same simple name and a
        /// private key, and GetExistingCertifcate then fetches the first certificate with that
        /// name. In create mode a found certificate is reused and nothing is generated; otherwise a
        /// new one is created. Import mode imports from PrivateKeyFile whatever the lookup found.
        /// </summary>
        public override bool ApplySettings()
        {
            bool bSuccess=false;
            bool bExistsInCertStore=false;
            X509Certificate2 existingCertificate=null;
            if(CheckCertificateNameExistsInCertificateStore(CertificateName, StoreName.My))
            {
                existingCertificate = this.GetExistingCertifcate(this.CertificateName, StoreName.My);
                if(null != existingCertificate)
                {
                    bExistsInCertStore=true;
                }
            }

            if (m_bCreateNewcertificate)
            {
                if(bExistsInCertStore && null != existingCertificate)
                {
                    bSuccess = this.UseExistingCertificate(existingCertificate);
                }
                else
                {
                    bSuccess = this.CreateNewCertificate();
                }
            }
            else
            {
                bSuccess = this.ImportExistingCertificate();
            }
            return bSuccess;
        }
        #endregion

        #region Private functions
        /// <summary>
        /// Reuses a certificate already in the store, so nothing is installed here. The two flags
        /// record which files this call wrote, so a failure deletes only those and leaves the store
        /// untouched.
        /// </summary>
        private bool UseExistingCertificate(X509Certificate2 certificate)
        {
            var bSuccess = true;
            bool bPrivateKeyBackedup=false;
            bool bPublicKeyExported=false;
            try
            {
                // Progress moves through 10, 50 and 80 as the export and configuration steps
                // finish.
                Progress = 10;
                if (this.ExportPrivateKey)
                {
                    bPrivateKeyBackedup=this.BackupPrivateKey(certificate,this.PrivateKeyFile,this.CertificatePassword);
                }
                
                Progress = 50;
                if (this.IsExportPublicKey)
                {
                    bPublicKeyExported=this.ExportPublicKey(certificate,this.PublicKeyFile);
                }


                Progress = 80;
                this.CertificateConfiguration = new CertificateConfiguration { Name = this.CertificateName, Thumbprint = certificate.Thumbprint };
                
                Text = ConsoleResourceMgr.GetString("tag_coresetup_certificate_success_config");
                bSuccess = true;
            }
            catch(Exception ex)
            {
                if(bPrivateKeyBackedup)
                {
                     File.Delete(PrivateKeyFile);
                }
                if(bPublicKeyExported)
                {
                    File.Delete(PublicKeyFile);
                }
                m_tracer.Error(ex);
                bSuccess = false;
                Text = ConsoleResourceMgr.GetString("tag_cs_InitWizardStepFailed");
            }
            return bSuccess;
        }
        /// <summary>
        /// Each flag is set only after its step returns, so the catch block removes exactly the
        /// completed work. CreateCertificate has already installed the certificate in both stores
        /// by the time bCertificateCreated becomes true.
        /// </summary>
        private bool CreateNewCertificate()
        {
            var bSuccess = true;
            X509Certificate2 certificate=null;
            bool bCertificateCreated=false;
            bool bPrivateKeyBackedup = false;
            bool bPublicKeyExported = false;
            try
            {
                Progress = 10;
                certificate =CreateCertificate(this.CertificateName);
                bCertificateCreated = true;
                

                Progress = 50;
                if (this.ExportPrivateKey)
                {
                    bPrivateKeyBackedup=this.BackupPrivateKey(certificate, this.PrivateKeyFile,this.CertificatePassword);
                }
                if (this.IsExportPublicKey)
                {
                     bPublicKeyExported=this.ExportPublicKey(certificate,this.PublicKeyFile);
                }


                Progress = 80;
                // Name is the requested name that also formed the 'cn=' subject, and the
                // thumbprint is taken from the generated certificate.
                this.CertificateConfiguration = new CertificateConfiguration { Name = this.CertificateName, Thumbprint = certificate.Thumbprint };
                Text = ConsoleResourceMgr.GetString("tag_coresetup_certificate_success_create");
                bSuccess = true;
            }
            catch(Exception ex)
            {
                if (bCertificateCreated)
                {
                    this.RemoveCertificate(certificate);
                }
                if (bPrivateKeyBackedup)
                {
                    File.Delete(PrivateKeyFile);
                }
                if (bPublicKeyExported)
                {
                    File.Delete(PublicKeyFile);
                }
                m_tracer.Error(ex);
                bSuccess = false;
                Text = ConsoleResourceMgr.GetString("tag_cs_InitWizardStepFailed");
              
            }
            return bSuccess;
        }

        /// <summary>
        /// Installs the certificate from the private key file, optionally writes the public key,
        /// then records the name and thumbprint reported by CertificateManager instead of
        /// CertificateName. On failure only the store entries are rolled back, and only if the
        /// import step had completed.
        /// </summary>
        private bool ImportExistingCertificate()
        {
            CertificateManager certManager = null;
            bool bCertificateImported=false;
            try
            {
                certManager = this.ImportCertificate();
                bCertificateImported = true;
                if(IsExportPublicKey)
                {
                    // Reopens PrivateKeyFile with the password rather than reusing certManager.
                    this.ExportPublicKey();
                }

                this.CertificateConfiguration = new CertificateConfiguration
                {
                    Name = certManager.CertificateName,
                    Thumbprint = certManager.CertificateThumbPrint
                };
                Text = ConsoleResourceMgr.GetString("tag_coresetup_certificate_success_config");
                return true;
                
            }
            catch(Exception ex)
            {
                if (bCertificateImported && certManager!=null)
                {
                    RemoveCertificate(certManager.Certificate);
                }
                m_tracer.Error(ex);
                Text = ConsoleResourceMgr.GetString("tag_cs_InitWizardStepFailed");
                return false;
            }
           
        }
        #endregion

        #region Certificate private functions

        /// <summary>
        /// A null or empty name is rejected before any key work. The CryptContext is opened and
        /// disposed around the creation, and the subject is 'cn=' plus the name, for example
        /// 'cn=Core'. The certificate is installed before it is returned, so callers receive one
        /// already present in both stores.
        /// </summary>
        private X509Certificate2 CreateCertificate(string certificateName)
        {
            if (string.IsNullOrEmpty(certificateName))
            {
                throw new Exception("Invalid certificate name.");
            }
            //Create all the stuff needed for rsa key creation.
            using (CryptContext context = new CryptContext())
            {
                SelfSignedCertProperties status = new SelfSignedCertProperties();
                status.Name = new X500DistinguishedName("cn=" + certificateName);
                context.Open();
                //Create self signed certificate
                X509Certificate2 cert = context.CreateSelfSignedCertificate(status);
                WorkaroundInstallCertificate(cert);
                return cert;
            }
        }

        /// <summary>
        /// Installs a freshly generated certificate by round-tripping it through a temporary PFX
        /// file. The private key is exported with a one-off GUID password and loaded back through
        /// CertificateManager. It is then stored in the LocalMachine My and TrustedPeople stores,
        /// and the file is deleted.
        /// </summary>
        private void WorkaroundInstallCertificate(X509Certificate2 cert)
        {
            String filePath = System.IO.Path.GetTempFileName();
            filePath = System.IO.Path.ChangeExtension(filePath, "pfx");
            string password = Guid.NewGuid().ToString();
            //Export certifcate to the destfile
            BackupPrivateKey(cert, filePath, password);

            //Create certificatemanager helper funciton to install the certificate in the
            //software store
            CertificateManager manager = new CertificateManager(filePath, password, true);
            manager.StoreCertificate(StoreName.My, StoreLocation.LocalMachine);
            manager.StoreCertificate(StoreName.TrustedPeople, StoreLocation.LocalMachine);
            File.Delete(filePath);
        }

        /// <summary>
        /// Writes cert with its private key to destFile under password. It returns true whenever no
        /// exception is thrown, so the callers' rollback flags mean the file exists.
        /// </summary>
        private Boolean BackupPrivateKey(X509Certificate2 cert, string destFile, string password)
        {
            //Create certificatemanager helper funciton to ensurepermissions to the machine keys and export
            //them
            CertificateManager manager = new CertificateManager(cert, true);
            manager.ExportPrivateKey(destFile, password);
            return true;
        }

        /// <summary>
        /// Import a certificate into the certificate store
        /// </summary>
        /// <returns></returns>
        private CertificateManager ImportCertificate()
        {
            //Create certificatemanager helper funciton to import the private key and install 
            //it into the machine key container with proper permissions
            CertificateManager manager = new CertificateManager(PrivateKeyFile, CertificatePassword, true);
            // Installs into both LocalMachine stores; the manager is returned so the caller can
            // read the imported name, thumbprint and certificate.
            manager.StoreCertificate(StoreName.My, StoreLocation.LocalMachine);
            manager.StoreCertificate(StoreName.TrustedPeople, StoreLocation.LocalMachine);
            return manager;
        }

        /// <summary>
        /// Import-mode export: loads the certificate again from PrivateKeyFile and writes its
        /// public key to PublicKeyFile.
        /// </summary>
        private void ExportPublicKey()
        {
            CertificateManager manager = new CertificateManager(PrivateKeyFile, CertificatePassword, true);
            manager.ExportPublicKey(PublicKeyFile);
        }
        /// <summary>
        /// Create-mode export from a certificate object; it returns true once the file is written,
        /// which sets the caller's rollback flag.
        /// </summary>
        private bool ExportPublicKey(X509Certificate2 cert, string destFile)
        {
            CertificateManager manager = new CertificateManager(cert, true);
            manager.ExportPublicKey(destFile);
            return true;
        }

        /// <summary>
        /// Used only in rollback. It removes cert from the same two stores the install paths write
        /// to, with the manager built with its flag set to false.
        /// </summary>
        private void RemoveCertificate(X509Certificate2 cert)
        {
            CertificateManager certManager = new CertificateManager(cert, false);

            //remove from certifcate stores

            certManager.RemoveCertificate(cert, StoreName.My, StoreLocation.LocalMachine);
            certManager.RemoveCertificate(cert, StoreName.TrustedPeople, StoreLocation.LocalMachine);
        }

        #endregion

        #region Static functions
        /// <summary>
        /// Returns the directory name
        /// </summary>
        /// <param name="certName"></param>
        /// <returns></returns>
        public static string GetPathFromCertName(String certName)
        {
            String certificatePath = string.Empty;
            // A rooted path yields its directory, so C:\certs\core.pfx gives C:\certs. Any
            // relative name falls back to the Programs special folder.
            if (Path.IsPathRooted(certName))
            {
                certificatePath = Path.GetDirectoryName(certName);
            }
            else
            {
                certificatePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Programs);
            }
            return certificatePath;
        }

        /// <summary>
        /// Validates the certificate public key or private key name
        /// </summary>
        /// <param name="certificateName"></param>
        /// <returns></returns>
        public static Boolean ValidateCertificateName(String certificateName)
        {
            bool bSuccess=false;
            // Expects a non-null name, since Trim runs before the empty check. Whitespace-only
            // names, and any character invalid in a file name, fail before the distinguished-name
            // parse is tried.
            if (string.IsNullOrEmpty(certificateName.Trim()) || -1 != certificateName.IndexOfAny(Path.GetInvalidFileNameChars()))
            {
                bSuccess = false;
            }
            else
            {
                try
                {
                    // Only whether 'cn=' plus the name parses matters; a parse exception leaves
                    // bSuccess false.
                    var certName = new X500DistinguishedName("cn=" + certificateName);
                    bSuccess = true;
                }
                catch (Exception)
                {
                    // Dont raise exception.
                }
            }
            return bSuccess;
        }


        /// <summary>
        /// Adds the extension to the file if the requested extension is not present
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="extension"></param>
        /// <returns></returns>
        public static String AddExtension(String filePath, String extension)
        {
            // Null or empty inputs come back as given. The match is case-insensitive on the raw
            // extension text, so ('key.PFX', 'pfx') and also ('keypfx', 'pfx') are returned
            // unchanged, while ('key', 'pfx') becomes 'key.pfx'.
            if (string.IsNullOrEmpty(filePath) || string.IsNullOrEmpty(extension))
            {
                return filePath;
            }
            if (filePath.ToLower().EndsWith(extension.ToLower()))
            {
                return filePath;
            }
            if (!extension.StartsWith("."))
            {
                extension = "." + extension;
            }
            filePath +=extension;
            return filePath;
        }

        /// <summary>
        /// Returns true/false if the certificatename exists
        /// </summary>
        /// <param name="certificateName"></param>
        /// <returns></returns>
        public static Boolean CheckCertificateNameExistsInCertificateStore(String certificateName,StoreName storeName)
        {
            bool bFound=false;
            X509Store certStore = new X509Store(storeName, StoreLocation.LocalMachine);
            certStore.Open(OpenFlags.ReadOnly);
            foreach (X509Certificate2 certificate in certStore.Certificates)
            {
                // Simple names are compared case-sensitively under the current culture, and only
                // certificates that carry a private key count.
                if (certificate.GetNameInfo(X509NameType.SimpleName, false).Equals(certificateName, StringComparison.CurrentCulture))
                {
                    if (certificate.HasPrivateKey)
                    {
                        bFound = true;
                        break;
                    }
                }
            }
            certStore.Close();
            return bFound;
        }

        /// <summary>
        /// Reports whether the file opens with the password; any exception while opening yields
        /// false.
        /// </summary>
        public static Boolean ValidateCertificatePassword(String certificateFilePath, String password)
        {
            try
            {
                CertificateManager manager = new CertificateManager(certificateFilePath, password, true);
                return true;
            }
            catch (Exception)
            {
                //supress the exception.
            }
            return false;
        }


        /// <summary>
        /// Unlike the check above, it returns the first name match whether or not it has a private
        /// key, or null when nothing matches.
        /// </summary>
        X509Certificate2 GetExistingCertifcate(string certificateName,StoreName storeName)
        { 
            X509Certificate2 existingCertifcate =null;
            X509Store certStore = new X509Store(storeName, StoreLocation.LocalMachine);
            certStore.Open(OpenFlags.ReadOnly);
            foreach (X509Certificate2 certificate in certStore.Certificates)
            {
                if (certificate.GetNameInfo(X509NameType.SimpleName,false).Equals(certificateName, StringComparison.CurrentCulture))
                {
                    existingCertifcate = certificate;
                    break;
                }
            }
            certStore.Close();
            return existingCertifcate;
        }
        #endregion
    }
}
