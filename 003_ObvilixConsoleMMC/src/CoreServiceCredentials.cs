using System;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// The user a console logs in to a Core Server as, and the name of the certificate the
    /// server answers with.
    /// </summary>
    public class CoreServiceCredentials
    {
        public CoreServiceCredentials(string userName, string password, string certificateName)
        {
            UserName = userName;
            Password = password;
            CertificateName = certificateName;
        }

        public string UserName { get; private set; }

        public string Password { get; private set; }

        public string CertificateName { get; private set; }
    }
}
