using System;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// States of a workstation that the licence group and the licence task look for. The two
    /// "not maintained" states without Deep Freeze are last events (DFLoadInConstants), the wiped
    /// state is the seed-only status value of DFStatus.
    /// </summary>
    internal enum DFStatus
    {
        /// <summary>Deep Freeze uninstalled, nothing left (last event).</summary>
        STNadaNotMaintained = DFLoadInConstants.DF_UNINSTALL_SUCCESS_EVENT,

        /// <summary>Deep Freeze uninstalled, only the seed left (last event).</summary>
        ACTIVE_GROUP_LOG = DFLoadInConstants.DF_UNINSTALL_LEAVE_SEED_SUCCESS,

        /// <summary>Only the seed installed (status value).</summary>
        PAPAWipedNotMaintained = 0x10
    }
}
