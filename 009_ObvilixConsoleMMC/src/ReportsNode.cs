/*
 * A scope node whose children are report nodes, holding one node per report. Worker threads drive
 * each report through BeginNewReport, UpdateReportStatus and FinalizeReport. Each call is
 * marshalled to the snap-in thread before the matching Proc method touches Children. A report
 * shows a generating message until FinalizeReport extracts it from the ReportManager and renders
 * HTML. RestoreReports rebuilds nodes from the manager's saved reports. The node's actions
 * generate a multi-server report through a loadin or delete every report.
 */
using System;
using System.Collections.Generic;
using Microsoft.ManagementConsole;
using Action = Microsoft.ManagementConsole.Action;
using System.Windows.Forms;
using Obvilix.Common.Loadins;
using Obvilix.Console.Common;
using Obvilix.Console.DataStore;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
    internal class ReportsNode : ConsoleScopeNodeBase
    {
        /// <summary>
        /// These delegates match the Proc methods' signatures so those methods can be passed to
        /// SnapIn.Invoke and BeginInvoke.
        /// </summary>
        public delegate ReportId BeginNewReportDelegate(string reportName, ReportInfo reportInfo, string initialViewTitle, string initialViewMessage);
        public delegate void UpdateReportStatusDelegate(ReportId reportId, int percentDone);
        private delegate void FinalizeReportDelegate(ReportId reportId);


        #region Public Properties

        /// <summary>
        /// Builds a new list on each read, so callers get a snapshot. It casts every child to
        /// ReportNode.
        /// </summary>
        public IEnumerable<ReportInfo> CurrentReports
        {
            get
            {
                var reportInfoCollection = new List<ReportInfo>();
                foreach (ScopeNode reportNode in Children)
                {
                    reportInfoCollection.Add(((ReportNode)reportNode).ReportInfo);
                }

                return reportInfoCollection;
            }
        }

        #endregion

        #region Internal Members

        public ReportsNode()
            : base(ConsoleNode.Reports, "ConsoleUI")
        {
            DisplayName = ConsoleResourceMgr.GetString("tag_rn_MainReportsNodeName");
            ImageIndex = (int)ConsoleImage.Reports;
            SelectedImageIndex = (int)ConsoleImage.Reports;

            //Navigation / View List
            MmcListViewDescription mlvd = new MmcListViewDescription();
            mlvd.DisplayName = DisplayName;
            mlvd.Options = MmcListViewOptions.None;
            mlvd.ViewType = typeof(CoreListView);
            // Appends the node Id to the display name to form the language-independent view name.
            mlvd.LanguageIndependentName = DisplayName + Id.ToString();

            // Clearing first leaves exactly one view description, the list view, and that view is
            // the default.
            ViewDescriptions.Clear();
            ViewDescriptions.Add(mlvd);
            ViewDescriptions.DefaultIndex = 0;
        }
        #region Called from other threads

        public ReportId BeginNewReport(string reportName, ReportInfo reportInfo, string initialViewTitle, string initialViewMessage)
        {
            ReportId id;

            try
            {
                // Off the snap-in thread, the call uses synchronous Invoke so the new report id
                // can be returned to the caller. Exceptions are traced and rethrown.
                if (SnapIn.InvokeRequired)
                {
                    var d = new BeginNewReportDelegate(BeginNewReportProc);
                    id = (ReportId)SnapIn.Invoke(d, reportName, reportInfo, initialViewTitle, initialViewMessage);
                }
                else
                {
                    id = BeginNewReportProc(reportName, reportInfo, initialViewTitle, initialViewMessage);
                }
            }
            catch (Exception ex)
            {
                m_tracer.Error("Got Exception in BeginNewReport", ex);
                throw ex;
            }

            return id;
        }

        /// <summary>
        /// Report names must be unique among children, compared by DisplayName. Starting a second
        /// report named "Daily" while one exists throws ConsoleException before any node is
        /// created. The returned id is the one already carried by reportInfo.
        /// </summary>
        public ReportId BeginNewReportProc(string reportName, ReportInfo reportInfo, string initialViewTitle, string initialViewMessage)
        {
            foreach (ScopeNode reportNodeSearch in Children)
            {
                if (reportNodeSearch.DisplayName == reportName)
                {
                    throw new ConsoleException(string.Format("Report '{0}' already exists", reportName));
                }
            }

            var reportNode = new ReportNode(reportInfo);
            // The node shows its generating message before it is inserted at the top of the list.
            reportNode.DisplayGeneratingReportMessage(initialViewTitle, initialViewMessage);
            AddReport(reportNode);
            return reportInfo.ReportId;
        }

        /// <summary>
        /// Attaches the handler to the first child whose ReportId equals reportId. If no child
        /// matches, nothing happens.
        /// </summary>
        public void ReportCancelledSubscribe(ReportId reportId, ReportCancelledHandler handler)
        {
            foreach (ScopeNode reportNode in Children)
            {
                if (((ReportNode)reportNode).ReportId != null && ((ReportNode)reportNode).ReportId.Equals(reportId))
                {
                    ((ReportNode)reportNode).ReportCancelled += handler;
                    break;
                }
            }
        }

        public void ReportCancelledUnsubscribe(ReportId reportId, ReportCancelledHandler handler)
        {
            foreach (ScopeNode reportNode in Children)
            {
                if (((ReportNode)reportNode).ReportId != null && ((ReportNode)reportNode).ReportId.Equals(reportId))
                {
                    ((ReportNode)reportNode).ReportCancelled -= handler;
                    break;
                }
            }
        }

        public void UpdateReportStatus(ReportId reportId, int percentDone)
        {
            try
            {
                if (SnapIn.InvokeRequired)
                {
                    var d = new UpdateReportStatusDelegate(UpdateReportStatusProc);
                    // BeginInvoke posts the update without waiting. Exceptions raised later inside
                    // UpdateReportStatusProc therefore do not reach this catch.
                    SnapIn.BeginInvoke(d, reportId, percentDone);
                }
                else
                {
                    UpdateReportStatusProc(reportId, percentDone);
                }
            }
            catch (Exception ex)
            {
                m_tracer.Error("Got Exception in UpdateReportStatus.", ex);
                throw ex;
            }
        }

        /// <summary>
        /// An id with no matching child is ignored silently.
        /// </summary>
        public void UpdateReportStatusProc(ReportId reportId, int percentDone)
        {
            foreach (ScopeNode reportNode in Children)
            {
                if (((ReportNode)reportNode).ReportId != null && ((ReportNode)reportNode).ReportId.Equals(reportId))
                {
                    ((ReportNode)reportNode).UpdateReportStatus(percentDone);
                    break;
                }
            }
        }

        public void FinalizeReport(ReportId reportId)
        {
            try
            {
                if (SnapIn.InvokeRequired)
                {
                    var d = new FinalizeReportDelegate(FinalizeReportProc);
                    // Invoke waits, so FinalizeReport returns only after the report is displayed
                    // or an exception has come back from the snap-in thread.
                    SnapIn.Invoke(d, reportId);
                }
                else
                {
                    FinalizeReportProc(reportId);
                }
            }
            catch (Exception ex)
            {
                m_tracer.Error("Got Exception in FinalizeReport.", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Three checks run in order, and each one throws ConsoleException. The node must exist,
        /// the ReportManager must return a ReportInfo, and its state must be DataCheckedIn.
        /// </summary>
        public void FinalizeReportProc(ReportId reportId)
        {
            ReportNode reportNode = null;
            foreach (ScopeNode reportNodeSearch in Children)
            {
                if (((ReportNode)reportNodeSearch).ReportId != null && ((ReportNode)reportNodeSearch).ReportId.Equals(reportId))
                {
                    reportNode = reportNodeSearch as ReportNode;
                    break;
                }
            }

            if (reportNode == null)
            {
                throw new ConsoleException("No matching scope node found for report in FinalizeReportProc()");
            }

            // The ReportInfo extracted here replaces the one the node was created with, and the
            // HTML is then rendered from it.
            ReportInfo reportInfo = SnapIn.ReportManager.ExtractReport(reportId);
            if (reportInfo == null)
            {
                throw new ConsoleException("ReportManager did not return ReportInfo for report id:" +
                                           reportId.ToString());
            }

            if (reportInfo.ReportState != EReportState.DataCheckedIn)
            {
                throw new ConsoleException("Cannot display a report that has not been checked in");
            }

            reportNode.ReportInfo = reportInfo;
            reportNode.DisplayHtmlReport();
        }

        public void RestoreReports()
        {
            // A null dictionary means no reports are restored.
            Dictionary<ReportId, ReportInfo> reportsDictionary = SnapIn.ReportManager.Reports;
            if (reportsDictionary != null)
            {
                var reportsArray = new List<ReportInfo>(reportsDictionary.Values);
                // sort the array by creation date
                reportsArray.Sort(delegate(ReportInfo reportA, ReportInfo reportB)
                {
                    try
                    {
                        return reportA.CreationDate.CompareTo(reportB.CreationDate);
                    }
                    catch
                    {
                        return 0;
                    }
                });


                // Each node goes to index 0, so the order flips. With A created before B, A is
                // inserted, then B goes above it, giving [B, A] with the newest on top.
                foreach (ReportInfo reportInfo in reportsArray)
                {
                    var node = new ReportNode(SnapIn.ReportManager.ExtractReport(reportInfo.ReportId));
                    node.DisplayHtmlReport();
                    AddReport(node);
                }
            }

        }
        #endregion

        #endregion

        #region Protected Members
        /// <summary>
        /// Multi-server report actions come from ActionsManager. A separator is added only if there
        /// were any, and the delete-all action always follows.
        /// </summary>
        protected override void RefreshNodeActions()
        {
            ActionsManager.PopulateSelectionActionCollection(ActionsPaneItems, VisibleActionFlags.MultiServerReportActions, null, null, null);

            if (ActionsPaneItems.Count > 0)
                ActionsPaneItems.Add(new ActionSeparator());

            ActionsPaneItems.Add(new Action(ConsoleResourceMgr.GetString("tag_trn_DeleteActionDisplayName"), ConsoleResourceMgr.GetString("tag_trn_DeleteActionDescription"), (int)ConsoleImage.Delete, new CoreConsoleActionTag("deleteAll")));

            base.RefreshNodeActions();
        }

        /// <summary>
        /// Loadin report actions open the server selection dialog and generate a report only on OK.
        /// The "deleteAll" string tag deletes all reports. Every other action goes to the base
        /// class.
        /// </summary>
        protected override void OnAction(Action action, AsyncStatus status)
        {
            var actionTag = (CoreConsoleActionTag)action.Tag;

            if (actionTag.IsLoadinAction && actionTag.IsReportAction)
            {
                using (var multiServerReportDialog = new MultiServerReportDialog(SnapIn, actionTag.ActionInfo))
                {
                    if (SnapIn.ShowDialog(multiServerReportDialog) == DialogResult.OK)
                    {
                        GenerateReport(multiServerReportDialog.SelectedServers, multiServerReportDialog.ActionInfo);
                    }
                }
            }
            else
            {
                if (actionTag.IsString && actionTag.String == "deleteAll")
                {
                    DeleteAllReports();
                    return;
                }

                base.OnAction(action, status);
            }
        }

        #endregion

        #region Private Members
        /// <summary>
        /// Collects workstations across the chosen servers, removes duplicates, and passes them to
        /// the product's loadin. If no loadin is found, the error is traced and no report is
        /// generated.
        /// </summary>
        private void GenerateReport(List<CoreServerNode> servers, ActionInfo action)
        {
            var reportedWksInfoList = new List<WorkstationInfo>();

            // Get unique connections as user allowed to select duplicate servers.
            var uniqueConnectionServers = new List<CoreServerNode>();
            bool isMatch = false;
            // Two nodes count as the same connection when both ServerId and ServicePortNo match.
            // If server X on port 1 is selected twice, only the first node is kept.
            foreach (CoreServerNode nodeToCheck in servers)
            {
                isMatch = false;
                for (int index = 0; index < uniqueConnectionServers.Count; index++)
                {
                    if (uniqueConnectionServers[index].CoreService.ServerStatus.ServerId == nodeToCheck.CoreService.ServerStatus.ServerId
                       && uniqueConnectionServers[index].CoreService.ServerStatus.ServicePortNo == nodeToCheck.CoreService.ServerStatus.ServicePortNo)
                    {
                        isMatch = true;
                        break;
                    }
                }
                
                if (!isMatch)
                { 
                    uniqueConnectionServers.Add(nodeToCheck);
                }
            }

            // Each unique server gets its own data store, which is disposed at the end of its
            // block.
            foreach (CoreServerNode server in uniqueConnectionServers)
            {
                // Create a new datastore (using a new connection)
                using (DataStoreAccess dataStore = server.CoreService.CreateDataStore())
                {
                    List<WorkstationId> fullWksList = server.CoreService.WorkstationManager.GetAllReportedWorkstations();

                    // Get Alias from data store for each ID
                    Dictionary<WorkstationId, string> aliasesList = dataStore.GetAllWksNames();
                    // Only workstations that have an alias in that server's data store are
                    // included; the rest are skipped.
                    foreach (WorkstationId wksId in fullWksList)
                    {
                        if (aliasesList.ContainsKey(wksId))
                        {
                            reportedWksInfoList.Add(new WorkstationInfo(wksId, aliasesList[wksId]));
                        }
                    }
                }
            }

            // Workstations reported by more than one server appear once after this call.
            List<WorkstationInfo> filteredList = FilterListOfDuplicateWorkstations(reportedWksInfoList);

            Loadin loadin = null;

            loadin = SnapIn.LoadinManager.FindLoadin(action.ProductId);
            if (loadin == null)
            {
                m_tracer.Error("Cannot find loadin for product: " + action.ProductId);
                return;
            }

            loadin.GenerateReport(action.ActionId, filteredList);
        }

        /// <summary>
        /// HashSet.Add returns false for an id already seen. Only the first WorkstationInfo per id
        /// is kept, and input order is preserved.
        /// </summary>
        private static List<WorkstationInfo> FilterListOfDuplicateWorkstations(List<WorkstationInfo> wksListToFilter)
        {
            List<WorkstationInfo> filteredList = new List<WorkstationInfo> ();
            HashSet<WorkstationId> idsAlreadyFound = new HashSet<WorkstationId>();

            foreach (WorkstationInfo wksInfo in wksListToFilter)
            {
                if (idsAlreadyFound.Add(wksInfo.Id))
                {
                    filteredList.Add(wksInfo);
                }
            }
            return filteredList;
        }

        private void DeleteAllReports()
        {
            // Ask user's permission before deleting all
            if (SnapIn.ShowMessageBox(ConsoleResourceMgr.GetString("tag_rn_AskUserDeleteAllReports"),
                                    ConsoleResourceMgr.GetString("tag_rn_AskUserDeleteAllReportsTitle"),
                                    MessageBoxButtons.YesNo,
                                    MessageBoxIcon.Question,
                                    MessageBoxDefaultButton.Button2) == DialogResult.Yes)
            {
                DeleteAllReportsExecute();
            }
        }

        private void DeleteAllReportsExecute()
        {
            // Make a list of the children
            ScopeNodeCollection nodeChildren = Children;
            // Copies the children so the loop runs over a fixed snapshot instead of the live
            // Children collection while reports are deleted.
            var children = new System.Collections.ArrayList();
            foreach (ReportNode node in nodeChildren)
            {
                children.Add(node);
            }

            for (int index = 0; index < children.Count; index++)
            {
                try
                {
                    ((ReportNode)children[index]).DeleteReportExecute();
                }
                catch (Exception)
                {
                    // When a report fails to delete, the user is asked whether to continue. Any
                    // answer but Yes stops the loop, and reports already deleted stay deleted.
                    string strCantDeleteMsg = string.Format(ConsoleResourceMgr.GetString("tag_rn_CantDeleteReptContinueAnyway"), ((ReportNode)children[index]).DisplayName);

                    if (SnapIn.ShowMessageBox(strCantDeleteMsg,
                                        ConsoleResourceMgr.GetString("tag_rn_AskUserDeleteAllReportsTitle"),
                                        MessageBoxButtons.YesNo,
                                        MessageBoxIcon.Asterisk) != DialogResult.Yes)
                    {
                        break;
                    }
                }
            }


        }

        private void AddReport(ReportNode report)
        {
            // Inserting at index 0 keeps the newest report first in the scope tree.
            Children.Insert(0, report);
        }

        #endregion
    }
}
