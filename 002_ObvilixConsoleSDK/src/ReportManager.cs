using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// The console's store of reports.
    /// </summary>
    public interface IReportManager
    {
        /// <summary>The stored reports by id (a copy of the store's list).</summary>
        Dictionary<ReportId, ReportInfo> Reports { get; }

        /// <summary>
        /// A copy of the report's files in a folder of its own, ready to show; null when the
        /// report is not stored.
        /// </summary>
        ReportInfo ExtractReport(ReportId reportId);

        /// <summary>Stores the report's information (its name, state, actions).</summary>
        void UpdateReportInfo(ReportInfo reportInfo);

        /// <summary>
        /// Takes a generated report's files from the folder into the store and stores the
        /// report, checked in.
        /// </summary>
        void CheckInReport(ReportInfo reportInfo, string sourceFolder);

        void DeleteReport(ReportId reportId);

        /// <summary>The stored HTML page of the report, to attach to a mail; null when missing.</summary>
        string GetReportPathForAttachment(ReportId reportId);
    }

    /// <summary>
    /// Keeps the console's reports on its disk, so that they are there again at the next start:
    /// in the reports folder, a report is its information (&lt;id&gt;.xml) and the folder of its
    /// files (&lt;id&gt;\, holding its HTML page BaseHtmlFileName and whatever the page uses).
    /// A report is shown from a copy of its files (ExtractReport), which the report node deletes
    /// with the report.
    /// </summary>
    public class ReportManager : IReportManager
    {
        #region Fields

        private static readonly Tracing g_tracer = new Tracing("CoreConsole", "ReportManager");

        private readonly object m_lock = new object();
        private readonly string m_reportsFolder;
        private readonly Dictionary<ReportId, ReportInfo> m_reports = new Dictionary<ReportId, ReportInfo>();

        #endregion

        #region Construction

        /// <summary>
        /// The store in the user's application-data folder.
        /// </summary>
        public ReportManager()
            : this(Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Obvilix"), "Reports"))
        {
        }

        /// <summary>
        /// The store in the given folder, with the reports found there whose files are present.
        /// </summary>
        public ReportManager(string reportsFolder)
        {
            m_reportsFolder = reportsFolder;
            Directory.CreateDirectory(m_reportsFolder);
            foreach (string infoFile in Directory.GetFiles(m_reportsFolder, "*.xml"))
            {
                try
                {
                    ReportInfo reportInfo;
                    using (XmlReader reader = XmlReader.Create(infoFile))
                    {
                        reportInfo = (ReportInfo)new DataContractSerializer(typeof(ReportInfo)).ReadObject(reader);
                    }
                    if (Directory.Exists(GetReportFolder(reportInfo.ReportId)))
                    {
                        m_reports[reportInfo.ReportId] = reportInfo;
                    }
                }
                catch (Exception e)
                {
                    g_tracer.Warning("Cannot read the report information " + infoFile, e);
                }
            }
        }

        #endregion

        #region IReportManager

        public Dictionary<ReportId, ReportInfo> Reports
        {
            get
            {
                lock (m_lock)
                {
                    return new Dictionary<ReportId, ReportInfo>(m_reports);
                }
            }
        }

        public ReportInfo ExtractReport(ReportId reportId)
        {
            ReportInfo stored;
            lock (m_lock)
            {
                if (!m_reports.TryGetValue(reportId, out stored))
                {
                    return null;
                }
            }

            string tempDir = Path.Combine(Path.Combine(Path.GetTempPath(), "ObvilixReports"), reportId + "_" + Guid.NewGuid().ToString("N"));
            try
            {
                CopyFolder(GetReportFolder(reportId), tempDir);
            }
            catch (Exception e)
            {
                g_tracer.Error("Cannot extract report " + reportId, e);
                return null;
            }

            ReportInfo extracted = stored.Clone();
            extracted.TempDir = tempDir;
            extracted.BaseHtmlFilepath = Path.Combine(tempDir, stored.BaseHtmlFileName);
            return extracted;
        }

        public void UpdateReportInfo(ReportInfo reportInfo)
        {
            ReportInfo stored = reportInfo.Clone();
            stored.TempDir = null;
            stored.BaseHtmlFilepath = null;
            lock (m_lock)
            {
                m_reports[stored.ReportId] = stored;
                using (XmlWriter writer = XmlWriter.Create(GetInfoFile(stored.ReportId)))
                {
                    new DataContractSerializer(typeof(ReportInfo)).WriteObject(writer, stored);
                }
            }
        }

        public void CheckInReport(ReportInfo reportInfo, string sourceFolder)
        {
            CopyFolder(sourceFolder, GetReportFolder(reportInfo.ReportId));
            reportInfo.ReportState = EReportState.DataCheckedIn;
            UpdateReportInfo(reportInfo);
        }

        public void DeleteReport(ReportId reportId)
        {
            lock (m_lock)
            {
                m_reports.Remove(reportId);
                File.Delete(GetInfoFile(reportId));
                if (Directory.Exists(GetReportFolder(reportId)))
                {
                    Directory.Delete(GetReportFolder(reportId), true);
                }
            }
        }

        public string GetReportPathForAttachment(ReportId reportId)
        {
            ReportInfo stored;
            lock (m_lock)
            {
                if (!m_reports.TryGetValue(reportId, out stored))
                {
                    return null;
                }
            }
            string path = Path.Combine(GetReportFolder(reportId), stored.BaseHtmlFileName);
            return File.Exists(path) ? path : null;
        }

        #endregion

        #region Private methods

        private string GetInfoFile(ReportId reportId)
        {
            return Path.Combine(m_reportsFolder, reportId + ".xml");
        }

        private string GetReportFolder(ReportId reportId)
        {
            return Path.Combine(m_reportsFolder, reportId.ToString());
        }

        private static void CopyFolder(string source, string destination)
        {
            Directory.CreateDirectory(destination);
            foreach (string file in Directory.GetFiles(source))
            {
                File.Copy(file, Path.Combine(destination, Path.GetFileName(file)));
            }
            foreach (string folder in Directory.GetDirectories(source))
            {
                CopyFolder(folder, Path.Combine(destination, Path.GetFileName(folder)));
            }
        }

        #endregion
    }
}
