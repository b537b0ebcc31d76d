using System;
using System.IO;

namespace Obvilix.Console.Common
{
    /// <summary>
    /// Fixed values shared by the console and the Core Server: the ids of the console's own
    /// product and root groups, limits, and the folders the programs run from.
    /// </summary>
    public static class ConsoleConstants
    {
        #region Ids and names

        /// <summary>
        /// The product id of the console itself; console action tags carry it.
        /// </summary>
        public static readonly ProductId ConsoleProductId = new ProductId("{68ff6b32-cce5-474d-8adc-5539dcd5eb9d}");

        /// <summary>
        /// The root group of the user's own (custom) workstation groups.
        /// </summary>
        public static readonly Guid CustomWorkstationsGroupId = new Guid("{e9fb74ef-7454-4177-a4e7-ee6058e7084a}");

        /// <summary>
        /// The group of all managed workstations.
        /// </summary>
        public static readonly Guid ManagedWorkstationsGroupId = new Guid("{8b4bec79-bb32-42b4-b879-e58e81fc95de}");

        /// <summary>
        /// Module name of the console's scope nodes in the trace.
        /// </summary>
        public const string ConsoleUI = "ConsoleUI";

        #endregion

        #region Limits

        /// <summary>
        /// Whether tasks offer an active time (a window after which an action is given up).
        /// </summary>
        public const bool EnableActiveTime = true;

        /// <summary>
        /// Largest active time that can be entered in minutes (one day); from here on whole days
        /// are shown as days.
        /// </summary>
        public const int ActionBehaviour_MaxMinutes = 1440;

        /// <summary>
        /// Largest active time that can be entered in hours (one week); above it days are used.
        /// </summary>
        public const int ActionBehaviour_MaxHours = 168;

        /// <summary>
        /// Largest active time that can be entered in days.
        /// </summary>
        public const int ActionBehaviour_MaxDays = 365;

        /// <summary>
        /// How often a scheduled task that fails to fire is tried again.
        /// </summary>
        public const int maxRetriesToFireScheduledTask = 3;

        /// <summary>
        /// Wait before the first try to open the initialization wizard on a new server.
        /// </summary>
        public const int InitializationWizardInitialDelayMs = 2000;

        #endregion

        #region Folders and files

        /// <summary>
        /// The console's cache of the load-ins it received from the Core Servers.
        /// </summary>
        public static readonly string LoadinCacheFile = Path.Combine(
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Obvilix"), "LoadinCache.xml");

        /// <summary>
        /// The folder of the running program, without a trailing separator.
        /// </summary>
        public static string CurrentExecutionDir()
        {
            return AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }

        /// <summary>
        /// The folder of the snap-in assembly (this one), without a trailing separator; the folder
        /// it was loaded from, also when a host runs a shadow copy of it.
        /// </summary>
        public static string SnapinDllExecutionDir()
        {
            return Path.GetDirectoryName(new Uri(typeof(ConsoleConstants).Assembly.CodeBase).LocalPath);
        }

        #endregion
    }
}
