using System;
using System.IO;

namespace Obvilix.Server.Common
{
    /// <summary>
    /// Constants and well-known paths of the Core Server. Every path lies in the server's data
    /// folder, which the environment setting OBVILIX_SERVER_DATA can point anywhere; without it
    /// the folder is the Windows layout under the common application-data folder.
    /// </summary>
    public static class ServerConstants
    {
        #region Data folder

        /// <summary>
        /// Name of the environment setting that points the server's data folder elsewhere.
        /// </summary>
        public const string DataFolderSetting = "OBVILIX_SERVER_DATA";

        /// <summary>
        /// The server's data folder, ending with a directory separator.
        /// </summary>
        public static string ServerConfigPath
        {
            get
            {
                string l_Folder = Environment.GetEnvironmentVariable(DataFolderSetting);
                if (string.IsNullOrEmpty(l_Folder))
                {
                    l_Folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                        "Obvilix", "Obvilix Core 3", "Server");
                }
                Directory.CreateDirectory(l_Folder);
                return l_Folder.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            }
        }

        #endregion

        #region Scheduled tasks

        /// <summary>
        /// The file that TaskLauncher appends fired scheduled tasks to and the task processor reads.
        /// </summary>
        public static string ScheduledTasksFilepath
        {
            get { return ServerConfigPath + "ScheduledTasks.txt"; }
        }

        /// <summary>
        /// Header of the task id in a line of the scheduled-tasks file.
        /// </summary>
        public const string ScheduledTaskStringGuid = "guid=";

        /// <summary>
        /// Header of the trigger time (UTC ticks) in a line of the scheduled-tasks file.
        /// </summary>
        public const string ScheduledTaskStringTimeTicksUtc = "ticksUtc=";

        #endregion
    }
}
