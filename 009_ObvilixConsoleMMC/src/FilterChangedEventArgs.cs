/*
 * Event data for a filter change. The constructor sets only the kind of change, and the list of
 * affected workstations stays null until a caller assigns it.
 */
using System;
using System.Collections.Generic;
using Obvilix.Console.DataStore;

namespace Obvilix.Console.MMC {
    using Obvilix.Console.Common;

    class FilterChangedEventArgs : EventArgs {
        public List<WorkstationId> ChangedWorkstations { get; set; }

        public FilterChangeType FilterChangeType { get; set; }

        public FilterChangedEventArgs(FilterChangeType filterChangeType) {
            FilterChangeType = filterChangeType;
        }
    }
}
