using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.ManagementConsole;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// Base of the alert nodes: a node holds the ids of the alerts that belong under it
    /// (AlertBelongsUnderNode) and whose product this console has, taken from its parent's alerts
    /// (the alerts node from the server's). Alert events update the node and then its children;
    /// a refresh (on request, or on the node's interval) takes them again. The node's name
    /// shows how many alerts it holds, and AlertsChanged tells its list view.
    /// </summary>
    internal abstract class AlertsScopeNodeBase : ConsoleScopeNode
    {
        #region Fields

        private delegate void UpdateDisplayNameDelegate();

        private readonly object m_lock = new object();
        private readonly HashSet<AlertId> m_alertIds = new HashSet<AlertId>();
        private string m_nodeName;
        private Timer m_refreshTimer;

        #endregion

        #region Events

        /// <summary>Workstations were deleted together with their alerts.</summary>
        public event Action<List<WorkstationId>> WorkstationsDeleted;

        /// <summary>The node's alerts changed.</summary>
        public event EventHandler AlertsChanged;

        #endregion

        #region Construction

        protected AlertsScopeNodeBase(ConsoleNode nodeType, CoreServerNode serverNode, string moduleName)
            : base(nodeType, serverNode, moduleName)
        {
        }

        /// <summary>
        /// Sets the node up once the derived class's members are set: icon, name and view, and
        /// the refresh on the node's interval.
        /// </summary>
        public virtual void InitNodeAfterMemberInit()
        {
            SetupIcon();
            SetupScopeNode();

            lock (m_lock)
            {
                if (m_refreshTimer != null)
                {
                    m_refreshTimer.Dispose();
                    m_refreshTimer = null;
                }
                if (ShouldViewRefreshOnInterval)
                {
                    m_refreshTimer = new Timer(OnRefreshTimerFired, null, ViewRefreshInitialInterval, ViewRefreshInterval);
                }
            }
        }

        #endregion

        #region Properties

        /// <summary>The parent alert node; null for the alerts node.</summary>
        public new AlertsScopeNodeBase Parent
        {
            get { return base.Parent as AlertsScopeNodeBase; }
        }

        public virtual bool ShouldViewRefreshOnInterval
        {
            get { return false; }
        }

        public virtual TimeSpan ViewRefreshInitialInterval
        {
            get { return Timeout.InfiniteTimeSpan; }
        }

        public virtual TimeSpan ViewRefreshInterval
        {
            get { return Timeout.InfiniteTimeSpan; }
        }

        #endregion

        #region For the derived nodes

        public abstract bool AlertBelongsUnderNode(Alert alert);

        protected abstract void SetupIcon();

        protected abstract void SetupScopeNode();

        protected void SetupIcon(int imageIndex, int selectedImageIndex)
        {
            ImageIndex = imageIndex;
            SelectedImageIndex = selectedImageIndex;
        }

        /// <summary>
        /// Names the node, sets its view and verbs; needsRefresh offers the Refresh verb.
        /// </summary>
        protected void SetupScopeNode(string nodeName, Type viewType, StandardVerbs verbs, bool needsRefresh)
        {
            m_nodeName = nodeName;
            EnabledStandardVerbs = needsRefresh ? verbs | StandardVerbs.Refresh : verbs;

            MmcListViewDescription viewDescription = new MmcListViewDescription();
            viewDescription.DisplayName = nodeName;
            viewDescription.LanguageIndependentName = nodeName + Id.ToString();
            viewDescription.Options = MmcListViewOptions.ExcludeScopeNodes;
            viewDescription.ViewType = viewType;
            ViewDescriptions.Clear();
            ViewDescriptions.Add(viewDescription);
            ViewDescriptions.DefaultIndex = 0;

            UpdateDisplayName();
        }

        /// <summary>
        /// The node's own actions, added before the load-ins' ones.
        /// </summary>
        protected virtual void RefreshNonLoadinNodeActions()
        {
        }

        /// <summary>
        /// Whether this console shows alerts of the model: it has the model's load-in.
        /// </summary>
        protected bool ShouldDisplayAlert(AlertModelId modelId)
        {
            return CoreClient.LoadinManager.FindLoadin(modelId.ProductId) != null;
        }

        /// <summary>
        /// Adds the alerts (which belong under the node) to it.
        /// </summary>
        protected void AddAlert(IEnumerable<Alert> alerts)
        {
            lock (m_lock)
            {
                foreach (Alert alert in alerts)
                {
                    m_alertIds.Add(alert.Id);
                }
            }
            OnAlertsChanged();
        }

        /// <summary>
        /// Shows the node's name with the number of its alerts.
        /// </summary>
        protected void UpdateDisplayName()
        {
            if (SnapIn.InvokeRequired)
            {
                SnapIn.BeginInvoke(new UpdateDisplayNameDelegate(UpdateDisplayName));
                return;
            }
            int count;
            lock (m_lock)
            {
                count = m_alertIds.Count;
            }
            DisplayName = count > 0 ? string.Format("{0} ({1})", m_nodeName, count) : m_nodeName;
        }

        #endregion

        #region Alerts of the node

        /// <summary>
        /// The ids of the node's alerts.
        /// </summary>
        public List<AlertId> GetAlerts()
        {
            lock (m_lock)
            {
                return m_alertIds.ToList();
            }
        }

        /// <summary>
        /// Takes the node's alerts again from its parent (the alerts node from the server), then
        /// refreshes its children. Errors are logged.
        /// </summary>
        public void OnRefreshTimerFired(object state)
        {
            try
            {
                IEnumerable<AlertId> source = Parent != null ? Parent.GetAlerts() : CoreClient.AlertsManager.GetAlerts();
                List<AlertId> alertIds = source.Select(id => CoreClient.AlertsManager.GetAlertById(id))
                    .Where(alert => alert != null && AlertBelongsUnderNode(alert) && ShouldDisplayAlert(alert.Info.ModelId))
                    .Select(alert => alert.Id)
                    .ToList();
                lock (m_lock)
                {
                    m_alertIds.Clear();
                    m_alertIds.UnionWith(alertIds);
                }
                OnAlertsChanged();

                foreach (AlertsScopeNodeBase child in Children.ToArray().OfType<AlertsScopeNodeBase>())
                {
                    child.OnRefreshTimerFired(state);
                }
            }
            catch (Exception e)
            {
                m_tracer.Error("Got exception refreshing the alerts of " + m_nodeName, e);
            }
        }

        /// <summary>
        /// A new alert: added to the node, and then to its children, if it belongs here.
        /// </summary>
        public void AddAlertUnderNode(Alert alert)
        {
            if (!AlertBelongsUnderNode(alert) || !ShouldDisplayAlert(alert.Info.ModelId))
            {
                return;
            }
            AddAlert(new Alert[] { alert });
            foreach (AlertsScopeNodeBase child in Children.ToArray().OfType<AlertsScopeNodeBase>())
            {
                child.AddAlertUnderNode(alert);
            }
        }

        public void DeleteAlertsUnderNode(IEnumerable<AlertId> alertIds)
        {
            List<AlertId> deleted = alertIds.ToList();
            lock (m_lock)
            {
                m_alertIds.ExceptWith(deleted);
            }
            OnAlertsChanged();
            foreach (AlertsScopeNodeBase child in Children.ToArray().OfType<AlertsScopeNodeBase>())
            {
                child.DeleteAlertsUnderNode(deleted);
            }
        }

        /// <summary>
        /// Changed alerts (e.g. their status): each one is kept, added or removed as it now
        /// belongs under the node or not; then the same for the children.
        /// </summary>
        public void UpdateAlertsUnderNode(IEnumerable<Alert> alerts)
        {
            List<Alert> updated = alerts.ToList();
            lock (m_lock)
            {
                foreach (Alert alert in updated)
                {
                    if (AlertBelongsUnderNode(alert) && ShouldDisplayAlert(alert.Info.ModelId))
                    {
                        m_alertIds.Add(alert.Id);
                    }
                    else
                    {
                        m_alertIds.Remove(alert.Id);
                    }
                }
            }
            OnAlertsChanged();
            foreach (AlertsScopeNodeBase child in Children.ToArray().OfType<AlertsScopeNodeBase>())
            {
                child.UpdateAlertsUnderNode(updated);
            }
        }

        /// <summary>
        /// The alerts of a changed model (e.g. its severity) are placed again.
        /// </summary>
        public void UpdateAlertModelUnderNode(IEnumerable<AlertId> alertIds, AlertModel alertModel)
        {
            UpdateAlertsUnderNode(alertIds.Select(id => CoreClient.AlertsManager.GetAlertById(id)).Where(alert => alert != null));
        }

        /// <summary>
        /// Workstations were deleted together with their alerts.
        /// </summary>
        public void DeleteWorkstations(List<WorkstationId> deletedWks)
        {
            Action<List<WorkstationId>> handler = WorkstationsDeleted;
            if (handler != null)
            {
                handler(deletedWks);
            }
        }

        #endregion

        #region Overrides

        protected override void RefreshNodeActions()
        {
            RefreshNonLoadinNodeActions();
            base.RefreshNodeActions();
        }

        protected override void OnRefresh(AsyncStatus status)
        {
            ThreadPool.QueueUserWorkItem(OnRefreshTimerFired);
        }

        protected override void OnCoreServerDisconnected()
        {
            lock (m_lock)
            {
                if (m_refreshTimer != null)
                {
                    m_refreshTimer.Dispose();
                    m_refreshTimer = null;
                }
            }
            base.OnCoreServerDisconnected();
        }

        #endregion

        #region Private methods

        private void OnAlertsChanged()
        {
            UpdateDisplayName();
            EventHandler handler = AlertsChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        #endregion
    }
}
