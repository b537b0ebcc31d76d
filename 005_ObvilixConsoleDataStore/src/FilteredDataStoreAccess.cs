using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.SDK.Groups;

namespace Obvilix.Console.DataStore
{
    /// <summary>
    /// The console's data store seen through a group's filter: the workstations, names and
    /// status of all workstations are those that the filter takes in (all of them while the filter
    /// is null; a new store's filter is empty, to which a view adds its workstations). The filter
    /// is applied here, to the status the data store returns.
    /// </summary>
    public class FilteredDataStoreAccess : DataStoreAccess
    {
        public FilteredDataStoreAccess(WcfObjectFactory factory)
            : base(factory)
        {
        }

        public WorkstationFilter Filter { get; set; } = new WorkstationFilter();

        public List<WorkstationId> GetAllWorkstations()
        {
            return Select(base.GetStatusDataAll()).Select(status => status.WorkstationId).ToList();
        }

        public new Dictionary<WorkstationId, string> GetAllWksNames()
        {
            HashSet<WorkstationId> workstations = new HashSet<WorkstationId>(GetAllWorkstations());
            return base.GetAllWksNames().Where(name => workstations.Contains(name.Key)).ToDictionary(name => name.Key, name => name.Value);
        }

        public new StatusDataResult GetStatusDataAll()
        {
            StatusDataResult all = base.GetStatusDataAll();
            if (null == Filter || !all.DataTable.Columns.Contains("WorkstationId"))
            {
                return all;
            }
            HashSet<string> selected = new HashSet<string>(Select(all).Select(status => status.WorkstationId.ToString()));
            DataTable table = all.DataTable.Clone();
            foreach (DataRow row in all.DataTable.Rows)
            {
                if (selected.Contains(row["WorkstationId"].ToString()))
                {
                    table.ImportRow(row);
                }
            }
            return new StatusDataResult(table);
        }

        private IEnumerable<WorkstationStatus> Select(StatusDataResult all)
        {
            return null == Filter ? (IEnumerable<WorkstationStatus>)all.Data.Values : Filter.Evaluate(all.Data.Values);
        }
    }

    /// <summary>
    /// The filtered data store as a workstation view or a group node holds it while it lives,
    /// to read its workstations and to hear of the data store's changes.
    /// </summary>
    public class ConsoleDataStoreAccessEx_Filter : FilteredDataStoreAccess
    {
        public ConsoleDataStoreAccessEx_Filter(WcfObjectFactory factory)
            : base(factory)
        {
        }
    }

    /// <summary>
    /// What changed in the set of workstations a filtered node shows.
    /// </summary>
    public enum FilterChangeType
    {
        /// <summary>Workstations were added to the set.</summary>
        Addition = 0,

        /// <summary>The filter was replaced.</summary>
        Update = 1,

        /// <summary>Workstations were removed from the set.</summary>
        Deletion = 2,

        /// <summary>The server computed the group's workstations anew.</summary>
        WorkstationMembershipChanged = 3,

        /// <summary>The columns (status items) to show changed.</summary>
        DbStructChanged = 4
    }
}
