using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Obvilix.Console.Common;
using Obvilix.Console.SDK.Datastore;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// The core load-in's report: the workstations with the core's columns of the workstation
    /// lists, read from the data stores of the load-in's consoles, as a plain HTML page that the
    /// console keeps under its Reports node. The core load-in of a connection has that connection;
    /// the snap-in's own core load-in, which makes the reports over several servers, has every
    /// connection.
    /// </summary>
    public partial class CoreLoadin
    {
        #region Fields

        private const string ReportPageFileName = "report.htm";

        private readonly List<ICoreConsole> m_consoles = new List<ICoreConsole>();

        #endregion

        #region Loadin

        public override void Initialize(ICoreConsole ownerConsole)
        {
            base.Initialize(ownerConsole);
            lock (m_consoles)
            {
                if (!m_consoles.Contains(ownerConsole))
                {
                    m_consoles.Add(ownerConsole);
                }
            }
        }

        /// <summary>
        /// Adds the report of the workstations under the console's Reports node; a workstation
        /// that no connected data store knows has its name only.
        /// </summary>
        public override void GenerateReport(ActionId reportType, List<WorkstationInfo> selectedWorkstations)
        {
            List<ICoreConsole> consoles;
            lock (m_consoles)
            {
                consoles = m_consoles.Where(console => console.ConnectedToServer).ToList();
            }
            ICoreConsole owner = consoles.First();
            string title = GetActionInfo(reportType).DisplayName;
            string name = title + " " + DateTime.Now.ToString("G");
            ReportInfo reportInfo = new ReportInfo(name, ReportPageFileName, new List<ActionId> { ObvilixCoreConstants.printReportActionId, ObvilixCoreConstants.emailReportActionId });
            owner.BeginNewReport(name, reportInfo, title, "Reading the status of " + selectedWorkstations.Count + " workstations.");

            List<WorkstationId> ids = selectedWorkstations.Select(workstation => workstation.Id).ToList();
            Dictionary<WorkstationId, WorkstationStatus> statuses = new Dictionary<WorkstationId, WorkstationStatus>();
            foreach (ICoreConsole console in consoles)
            {
                using (DataStoreAccessHelper dataStore = console.CreateDataStoreAccessHelper())
                {
                    foreach (KeyValuePair<WorkstationId, WorkstationStatus> status in dataStore.GetStatusData(ids).Data.Where(pair => !statuses.ContainsKey(pair.Key)))
                    {
                        statuses.Add(status.Key, status.Value);
                    }
                }
            }
            owner.UpdateReportStatus(reportInfo.ReportId, 50);

            string folder = Path.Combine(Path.GetTempPath(), "ObvilixReports", reportInfo.ReportId.ToString());
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, ReportPageFileName), BuildReportPage(name, selectedWorkstations, statuses));
            owner.ReportManager.CheckInReport(reportInfo, folder);
            Directory.Delete(folder, true);
            owner.FinalizeReport(reportInfo.ReportId);
        }

        #endregion

        #region Methods

        /// <summary>A table of the workstations, by name, with the shown core columns.</summary>
        private string BuildReportPage(string name, List<WorkstationInfo> workstations, Dictionary<WorkstationId, WorkstationStatus> statuses)
        {
            List<StatusItemInfo> columns = StatusInfo.Where(column => (column.Options & StatusItemOptions.Visible) != 0 && !column.StatusItemId.Equals(StatusItemIdConstants.Name)).ToList();
            StringBuilder page = new StringBuilder();
            page.AppendFormat("<html><head><meta charset=\"utf-8\"><title>{0}</title></head><body><h1>{0}</h1><table border=\"1\">", WebUtility.HtmlEncode(name));
            page.Append(ReportRow("th", new[] { "Name" }.Concat(columns.Select(column => column.DisplayName))));
            foreach (WorkstationInfo workstation in workstations)
            {
                WorkstationStatus status;
                statuses.TryGetValue(workstation.Id, out status);
                page.Append(ReportRow("td", new[] { workstation.DisplayName }.Concat(columns.Select(column => null == status ? column.NoValueDisplayString : GetStatusItemDisplayString(column, status)))));
            }
            return page.Append("</table></body></html>").ToString();
        }

        private static string ReportRow(string cellTag, IEnumerable<string> texts)
        {
            return "<tr>" + string.Concat(texts.Select(text => "<" + cellTag + ">" + WebUtility.HtmlEncode(text) + "</" + cellTag + ">")) + "</tr>";
        }

        #endregion
    }
}
