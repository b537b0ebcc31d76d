/*
 * Enumerates twelve setup steps with implicit values counting up from 0, so inserting or
 * reordering members changes the numeric value of every later step.
 */
using System;

namespace Obvilix.Console.MMC
{
    public enum CoreSetupStepsNames
    {
        ObvilixCore,
        Certificate,
        CreateNewCertificate,
        CertificateKeys,
        ExistingCertificateKey,
        DatabaseConnection,
        CoreAdministrator,
        ApplySettings,
        LoadinInstall,
        ConfigurationComplete,
        ReportingDatabase,
        DBConfiguration
    }
}
