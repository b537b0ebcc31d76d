namespace Obvilix.Console.MMC
{
    /// <summary>
    /// What the setup wizard's summary page offers besides the settings the pages list: the
    /// pages ask for the show-passwords check box, the save button and the warning to keep the
    /// exported certificate safe; ShowPassword is the check box's state.
    /// </summary>
    public class ConfigurationCompleteSettings
    {
        public bool ShowPassword { get; set; }

        public bool ShowCheckbox { get; set; }

        public bool ShowButton { get; set; }

        public bool ShowExportCertificateWarning { get; set; }
    }
}
