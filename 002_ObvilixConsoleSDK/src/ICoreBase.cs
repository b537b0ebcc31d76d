using System;
using System.Windows.Forms;
using Obvilix.Common.Services;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.SDK.Groups;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// What the platform offers a load-in on either side: the task processor, the groups and the
    /// data store.
    /// </summary>
    public interface ICoreBase
    {
        ITaskProcessor TaskProcessor { get; }

        IWorkstationGroupsManager GroupsManager { get; }

        DataStoreAccessHelper CreateDataStoreAccessHelper();

        DataStoreAccessHelper CreateDataStoreAccessHelper(bool enableNotification);
    }

    /// <summary>
    /// The Core Server as its load-ins see it.
    /// </summary>
    public interface ICoreServer : ICoreBase
    {
        /// <summary>Keeps a load-in's server settings.</summary>
        void SaveConfiguration(ServerLoadinConfiguration configuration);
    }

    /// <summary>
    /// The console as its load-ins see it.
    /// </summary>
    public interface ICoreConsole : ICoreBase
    {
        /// <summary>The name of the server node the console is connected through.</summary>
        string CoreServerNodeName { get; }

        bool ConnectedToServer { get; }

        /// <summary>Moves files to and from the Core Server.</summary>
        FileManagerClient FileManager { get; }

        DialogResult ShowMessageBox(string message, string title, MessageBoxButtons buttons, MessageBoxIcon icon);

        DialogResult ShowMessageBox(string message, string title, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton);

        DialogResult ShowDialog(Form form);

        /// <summary>Sends a load-in's server settings to the Core Server.</summary>
        void SaveConfiguration(ServerLoadinConfiguration configuration);

        /// <summary>The console's store of reports, which takes in a generated report's files.</summary>
        IReportManager ReportManager { get; }

        /// <summary>Adds the report under the console's Reports node, shown as being generated.</summary>
        ReportId BeginNewReport(string reportName, ReportInfo reportInfo, string initialViewTitle, string initialViewMessage);

        void UpdateReportStatus(ReportId reportId, int percentDone);

        /// <summary>Shows the report, once its files are checked in to the ReportManager.</summary>
        void FinalizeReport(ReportId reportId);
    }
}
