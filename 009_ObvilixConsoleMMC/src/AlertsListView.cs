using System;
using System.Collections.Generic;
using Microsoft.ManagementConsole;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// The alerts of an alert node, newest first: when each was raised, what it is about, its
    /// product, workstation, status and message, with its severity as the row's icon. The list
    /// follows the node's alerts while it is shown.
    /// </summary>
    internal class AlertsListView : CoreListView
    {
        #region Column Definition
        const int colDate = 0;
        const int colDescription = 1;
        const int colProduct = 2;
        const int colWorkstation = 3;
        const int colStatus = 4;
        const int colInfo = 5;
        #endregion Column Definition

        private delegate void ReloadDelegate();

        private readonly Tracing m_tracer = new Tracing("CoreConsole", "MMC3Snapin");

        public new AlertsScopeNodeBase ScopeNode
        {
            get { return (AlertsScopeNodeBase)base.ScopeNode; }
        }

        #region View overrides

        protected override void OnInitialize(AsyncStatus status)
        {
            base.OnInitialize(status);
            Mode = MmcListViewMode.Report;
            Columns[colDate].Title = ConsoleResourceMgr.GetString("tag_tssl_CreatedAt");
            Columns[colDate].SetWidth(140);
            Columns.Add(new MmcListViewColumn(ConsoleResourceMgr.GetString("tag_asn_ColumName_LongDescription"), 250));
            Columns.Add(new MmcListViewColumn(ConsoleResourceMgr.GetString("tag_asn_ColumName_Product")));
            Columns.Add(new MmcListViewColumn(ConsoleResourceMgr.GetString("tag_tswl_ColumnWorkstation")));
            Columns.Add(new MmcListViewColumn(ConsoleResourceMgr.GetString("tag_tswl_ColumnStatus"), 100));
            Columns.Add(new MmcListViewColumn(ConsoleResourceMgr.GetString("tag_tswl_ColumnInfo"), 250));
        }

        protected override void OnShow()
        {
            base.OnShow();
            ScopeNode.AlertsChanged += OnAlertsChanged;
            Reload();
        }

        protected override void OnHide()
        {
            ScopeNode.AlertsChanged -= OnAlertsChanged;
            base.OnHide();
        }

        protected override void OnShutdown(SyncStatus status)
        {
            ScopeNode.AlertsChanged -= OnAlertsChanged;
            base.OnShutdown(status);
        }

        #endregion

        #region Private methods

        private void OnAlertsChanged(object sender, EventArgs e)
        {
            SnapIn.BeginInvoke(new ReloadDelegate(Reload));
        }

        /// <summary>
        /// Makes the rows again from the node's alerts.
        /// </summary>
        private void Reload()
        {
            try
            {
                CoreServiceClient coreClient = ScopeNode.CoreClient;
                List<Alert> alerts = new List<Alert>();
                foreach (AlertId alertId in ScopeNode.GetAlerts())
                {
                    Alert alert = coreClient.AlertsManager.GetAlertById(alertId);
                    if (alert != null)
                    {
                        alerts.Add(alert);
                    }
                }
                alerts.Sort((a, b) => b.DateTime.CompareTo(a.DateTime));

                Dictionary<WorkstationId, string> names;
                using (DataStoreAccessHelper dataStore = coreClient.CreateDataStore())
                {
                    names = dataStore.GetAllWksNames();
                }
                Dictionary<AlertModelId, AlertModel> models = new Dictionary<AlertModelId, AlertModel>();

                ResultNodes.Clear();
                foreach (Alert alert in alerts)
                {
                    AlertModel model;
                    if (!models.TryGetValue(alert.Info.ModelId, out model))
                    {
                        model = coreClient.AlertsManager.GetAlertModelById(alert.Info.ModelId);
                        models[alert.Info.ModelId] = model;
                    }
                    ResultNodes.Add(CreateRow(alert, model, names));
                }
            }
            catch (Exception e)
            {
                m_tracer.Error("Got exception in AlertsListView.Reload()", e);
            }
        }

        private ResultNode CreateRow(Alert alert, AlertModel model, Dictionary<WorkstationId, string> names)
        {
            Loadin loadin = ScopeNode.CoreClient.LoadinManager.FindLoadin(alert.Info.ModelId.ProductId);
            string workstation = string.Empty;
            if (alert.Info.WorkstationId != null && !names.TryGetValue(alert.Info.WorkstationId, out workstation))
            {
                workstation = alert.Info.WorkstationId.ToString();
            }

            ResultNode row = new ResultNode();
            row.Tag = alert.Id;
            row.DisplayName = alert.DateTime.ToString("g");
            row.SubItemDisplayNames.Add(model == null ? alert.Info.ModelId.ToString()
                : (string.IsNullOrEmpty(model.LongDescription) ? model.ShortName : model.LongDescription));
            row.SubItemDisplayNames.Add(loadin != null ? loadin.ProductInfo.DisplayName : string.Empty);
            row.SubItemDisplayNames.Add(workstation);
            row.SubItemDisplayNames.Add(GetStatusText(alert.Status));
            row.SubItemDisplayNames.Add(alert.Info.Message ?? string.Empty);
            row.ImageIndex = model == null ? 42
                : model.Severity == AlertModel.ESeverity.high ? 48
                : model.Severity == AlertModel.ESeverity.medium ? 47 : 46;
            return row;
        }

        private static string GetStatusText(Alert.EStatus status)
        {
            switch (status)
            {
                case Alert.EStatus.ENew:
                    return ConsoleResourceMgr.GetString("tag_asn_AlertsNodeName_NewStatus");
                case Alert.EStatus.EAcknowledged:
                    return ConsoleResourceMgr.GetString("tag_asn_AlertsNodeName_AcknowledgedStatus");
                default:
                    return ConsoleResourceMgr.GetString("tag_asn_AlertsNodeName_ClosedStatus");
            }
        }

        #endregion
    }
}
