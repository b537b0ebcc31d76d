using System;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Actions for shutting down the computer.
    /// The value for command should be added resulting in one command only.
    /// </summary>
    public enum ShutdownAction
    {
        /// <summary>
        /// <para>Logoffs the selected computer(s).</para>
        /// </summary>
        Logoff = 0x00,
        /// <summary>
        /// <para>Shuts down selected computer(s).</para>
        /// </summary>
        Shutdown = 0x01,
        /// <summary>
        /// <para>Reboots selected computer(s).</para>
        /// </summary>
        Reboot = 0x02,
        /// <summary>
        /// <para>Forces the action on the selected computers(s).</para>
        /// </summary>
        Force = 0x4,
        /// <summary>
        /// <para>Powers off the selected computer(s).</para>
        /// </summary>
        PowerOff = 0x8
    }
}
