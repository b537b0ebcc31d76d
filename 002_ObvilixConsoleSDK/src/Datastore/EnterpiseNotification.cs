using System;

namespace Obvilix.Console.SDK.Datastore
{
    /// <summary>
    /// The kinds of change in the data store that a subscriber can be told about.
    /// </summary>
    public enum EnterpiseNotification
    {
        /// <summary>
        /// Workstations reported status, so they are alive.
        /// </summary>
        WorkstationLiveStatus = 0,

        /// <summary>
        /// Workstations were removed from the data store.
        /// </summary>
        WorkstationsDeleted = 1,

        /// <summary>
        /// A workstation reported under a new id; the switches table records the old ids.
        /// </summary>
        WorkstationIdChanged = 2,

        /// <summary>
        /// Workstation status changed, so the workstations that group filters select may have
        /// changed.
        /// </summary>
        WksGroupsChanged = 3,
    }
}
