using System;
using System.Collections.Generic;
using System.IO;
using Obvilix.Console.SDK;
using Xunit;

namespace Obvilix.Tests
{
    /// <summary>
    /// J48: the console's ReportManager keeps its reports on disk, so that ReportsNode.RestoreReports
    /// finds them again at the next start; a report is shown from a copy of its files.
    /// </summary>
    public class ReportManagerTests : IDisposable
    {
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), "ReportManagerTests_" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(m_folder))
            {
                Directory.Delete(m_folder, true);
            }
        }

        /// <summary>
        /// A checked-in report: its page in the report's folder and its information stored.
        /// </summary>
        private ReportInfo CheckIn(ReportManager manager, string name, string page)
        {
            ReportInfo l_Info = new ReportInfo(name, "report.html", new List<ActionId>());
            string l_ReportFolder = Path.Combine(m_folder, l_Info.ReportId.ToString());
            Directory.CreateDirectory(l_ReportFolder);
            File.WriteAllText(Path.Combine(l_ReportFolder, "report.html"), page);
            l_Info.ReportState = EReportState.DataCheckedIn;
            manager.UpdateReportInfo(l_Info);
            return l_Info;
        }

        [Fact]
        public void ARenamedReportComesBackAtTheNextStartAndIsShownFromACopy()
        {
            ReportInfo l_Info = CheckIn(new ReportManager(m_folder), "Report", "<html>data</html>");
            l_Info.DisplayName = "Renamed";
            new ReportManager(m_folder).UpdateReportInfo(l_Info);

            ReportManager l_Restarted = new ReportManager(m_folder);
            Assert.Equal("Renamed", l_Restarted.Reports[l_Info.ReportId].DisplayName);

            ReportInfo l_Extracted = l_Restarted.ExtractReport(l_Info.ReportId);
            Assert.Equal(EReportState.DataCheckedIn, l_Extracted.ReportState);
            Assert.Equal("<html>data</html>", File.ReadAllText(l_Extracted.BaseHtmlFilepath));
            Assert.StartsWith(l_Extracted.TempDir, l_Extracted.BaseHtmlFilepath);

            // Deleting the shown copy (as ReportNode does) leaves the stored report.
            Directory.Delete(l_Extracted.TempDir, true);
            Assert.Equal("<html>data</html>", File.ReadAllText(l_Restarted.GetReportPathForAttachment(l_Info.ReportId)));
        }

        [Fact]
        public void ADeletedReportAndAReportWithoutItsFilesAreNotRestored()
        {
            ReportManager l_Manager = new ReportManager(m_folder);
            ReportInfo l_Deleted = CheckIn(l_Manager, "Deleted", "a");
            ReportInfo l_Lost = CheckIn(l_Manager, "Lost", "b");
            ReportInfo l_Kept = CheckIn(l_Manager, "Kept", "c");
            l_Manager.DeleteReport(l_Deleted.ReportId);
            Directory.Delete(Path.Combine(m_folder, l_Lost.ReportId.ToString()), true);

            ReportManager l_Restarted = new ReportManager(m_folder);
            Assert.Equal(new[] { l_Kept.ReportId }, l_Restarted.Reports.Keys);
            Assert.Null(l_Restarted.ExtractReport(l_Deleted.ReportId));
            Assert.False(Directory.Exists(Path.Combine(m_folder, l_Deleted.ReportId.ToString())));
        }
    }
}
