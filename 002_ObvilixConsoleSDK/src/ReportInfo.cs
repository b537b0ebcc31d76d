using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Where a report stands: being generated, its data checked in to the report manager, or
    /// complete.
    /// </summary>
    public enum EReportState
    {
        EReportInProgress = 0,
        DataCheckedIn = 1,
        EReportComplete = 2
    }

    /// <summary>
    /// A report of the console: its name, when it was made, the load-in actions it offers and
    /// its HTML page. BaseHtmlFileName names the page within the report's files; an extracted
    /// copy (ReportManager.ExtractReport) also has the folder it was extracted to (TempDir) and
    /// the page's full path there (BaseHtmlFilepath).
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "Obvilix.Console.SDK")]
    public class ReportInfo
    {
        public ReportInfo(string displayName, string baseHtmlFileName, List<ActionId> actions)
        {
            ReportId = new ReportId();
            DisplayName = displayName;
            BaseHtmlFileName = baseHtmlFileName;
            Actions = actions;
            CreationDate = DateTime.Now;
            ReportState = EReportState.EReportInProgress;
        }

        [DataMember]
        public ReportId ReportId { get; private set; }

        [DataMember]
        public string DisplayName { get; set; }

        [DataMember]
        public DateTime CreationDate { get; private set; }

        [DataMember]
        public EReportState ReportState { get; set; }

        /// <summary>The load-in actions offered on the report (print, e-mail, ...).</summary>
        [DataMember]
        public List<ActionId> Actions { get; private set; }

        [DataMember]
        public string BaseHtmlFileName { get; private set; }

        public string TempDir { get; set; }

        public string BaseHtmlFilepath { get; set; }

        /// <summary>
        /// A copy that shares nothing changeable with this one but the action list.
        /// </summary>
        public ReportInfo Clone()
        {
            return (ReportInfo)MemberwiseClone();
        }
    }

    /// <summary>
    /// Tells the load-in that generates a report that the user cancelled it.
    /// </summary>
    public delegate void ReportCancelledHandler(object sender, ReportCancelledEventArgs e);

    public class ReportCancelledEventArgs : EventArgs
    {
        public ReportId m_ReportId;
    }
}
