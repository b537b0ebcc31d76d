using System;

namespace Obvilix.Common.Services
{
    /// <summary>
    /// The power actions that tasks may run on the server's own machine, and whether its user is
    /// warned first.
    /// </summary>
    [Flags]
    public enum ServerActionsFlags
    {
        None = 0,
        Shutdown = 1,
        Sleep = 2,
        Reboot = 4,
        DisplayWarning = 8
    }
}
