using System;
using System.IO;
using System.Reflection;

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

        #region Server identity

        /// <summary>
        /// The server id of an installation that has not been given its own id yet.
        /// </summary>
        public const string DefaultServerGuid = "00000000-0000-0000-0000-000000000000";

        /// <summary>
        /// Version of the assembly that holds the server's code.
        /// </summary>
        public static string AssemblyVersion
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }

        /// <summary>
        /// Product name of the assembly that holds the server's code; the assembly's name when it
        /// carries no product attribute.
        /// </summary>
        public static string AssemblyProduct
        {
            get
            {
                Assembly l_Assembly = Assembly.GetExecutingAssembly();
                var l_Product = (AssemblyProductAttribute)Attribute.GetCustomAttribute(l_Assembly, typeof(AssemblyProductAttribute));
                return l_Product != null ? l_Product.Product : l_Assembly.GetName().Name;
            }
        }

        #endregion

        #region Files beside the binaries and in the data folder

        /// <summary>
        /// The folder of the running server's binaries, ending with a directory separator.
        /// </summary>
        static string BinaryFolder
        {
            get { return AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar; }
        }

        /// <summary>
        /// TaskLauncher.exe, which the scheduler starts when a scheduled task falls due.
        /// </summary>
        public static string TaskLauncherExePath
        {
            get { return BinaryFolder + "TaskLauncher.exe"; }
        }

        /// <summary>
        /// The SQL-CLR assembly with the data store's stored procedures.
        /// </summary>
        public static string StoredProceduresFilepath
        {
            get { return BinaryFolder + "StoredProcedures.dll"; }
        }

        /// <summary>
        /// Second copy of the task data, for recovery after a save broken off half-way; ends with a
        /// directory separator.
        /// </summary>
        public static string BackupDataFolder
        {
            get { return ServerConfigPath + "Backup" + Path.DirectorySeparatorChar; }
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
