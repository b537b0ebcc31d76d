using System;

namespace Obvilix.Console.Common.Tasks.Workstation.Execution
{
    /// <summary>
    /// Values shared by the action processors that run on workstations.
    /// </summary>
    public static class CommonDefinition
    {
        /// <summary>
        /// A flag test as an int: FALSE when no bit is set.
        /// </summary>
        public enum BooleanConstants
        {
            FALSE = 0
        }
    }
}
