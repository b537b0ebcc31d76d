using System.IO;

namespace Obvilix.Server.Common
{
    /// <summary>
    /// The folders of the load-in auto-install: installers dropped into AutoInstallDirectoryPath
    /// are installed, and the updater leaves a file of the same name in
    /// AutoInstallErrorDirectoryPath for each one that failed. Both lie in the server's data
    /// folder and are created when asked for.
    /// </summary>
    public class AutoInstallConfig : ServerConfigXmlBase
    {
        public string AutoInstallDirectoryPath
        {
            get { return Directory.CreateDirectory(ServerConstants.ServerConfigPath + "AutoInstall").FullName; }
        }

        public string AutoInstallErrorDirectoryPath
        {
            get { return Directory.CreateDirectory(ServerConstants.ServerConfigPath + "AutoInstallErrors").FullName; }
        }
    }
}
