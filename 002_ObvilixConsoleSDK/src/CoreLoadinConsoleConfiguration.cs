using System;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// The core load-in's console settings, kept in the console's settings (ConsoleConfig).
    /// </summary>
    [Serializable]
    public class CoreLoadinConsoleConfiguration : ConsoleLoadinConfiguration
    {
        public CoreLoadinConsoleConfiguration()
        {
            Product = ObvilixCoreConstants.CoreLoadinProductId;
        }

        /// <summary>
        /// Whether the task nodes also list the tasks that load-ins created for themselves.
        /// </summary>
        public bool DisplayLoadinOwnedTasks
        {
            get { return ConsoleConfig.ShowLoadinOwnedTasks; }
            set { ConsoleConfig.ShowLoadinOwnedTasks = value; }
        }
    }
}
