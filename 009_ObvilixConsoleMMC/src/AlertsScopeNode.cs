/*
 * Acts as the root alerts node of an MMC snap-in: it shows alerts grouped into child scope nodes
 * by one of four styles (date, product, severity, status). The style starts from
 * Common.ConsoleConfig, is changed through an "arrange" action group in the actions pane, and is
 * written back to the config after every action. Changing the style rebuilds all children: work is
 * queued to the thread pool and then marshalled to the snap-in thread with SnapIn.Invoke. Alert
 * events from CoreClient.AlertsManager are subscribed in the constructor, routed by type to the
 * base class's add/delete/update helpers, and unsubscribed when the core server disconnects.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.ManagementConsole;
using System.Linq;
using Action = Microsoft.ManagementConsole.Action;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// Root of the alert hierarchy; AlertBelongsUnderNode returns true, so every alert the base
    /// class routes here is accepted.
    /// </summary>
    internal class AlertsScopeNode : AlertsScopeNodeBase
    {
        /// <summary>
        /// Parameterless delegate type used to pass RecreateChildren to SnapIn.Invoke so the
        /// rebuild runs on the snap-in thread.
        /// </summary>
        private delegate void RecreateChildrenDelegate();

        /// <summary>
        /// Tag of the action group itself; the four style tags below are also the keys of
        /// m_checkedIndexingStyleActions.
        /// </summary>
        const string g_ActionTag_ArrangeAlertsGroup = "alertsGroupArrangeAlerts";
        const string g_ActionTag_ArrangeAlertsByProduct = "arrangeAlertsByProduct";
        const string g_ActionTag_ArrangeAlertsBySeverity = "arrangeAlertsBySeverity";
        const string g_ActionTag_ArrangeAlertsByStatus = "arrangeAlertsByStatus";
        const string g_ActionTag_ArrangeAlertsByAge = "arrangeAlertsByAge";
        const string g_ActionTag_ConfigureAlerts = "configureAlerts";

        /// <summary>
        /// Current grouping style; set from config at construction and changed only by the arrange
        /// actions in OnAction.
        /// </summary>
        Common.EAlertsIndexingStyle m_childIndexingStyle;

        /// <summary>
        /// Maps each of the four style tags to its Action so the checkmarks can be updated; empty
        /// until RefreshNonLoadinNodeActions fills it, and UpdateIndexingStyleActionsCheckedState
        /// indexes all four keys.
        /// </summary>
        Dictionary<string, Action> m_checkedIndexingStyleActions;

        public AlertsScopeNode(CoreServerNode serverNode) : base(SDK.ConsoleNode.Alerts, serverNode, "ConsoleUI")
        {
            // The style is read once here; later changes live in m_childIndexingStyle and are
            // written back in OnAction.
            m_childIndexingStyle = Common.ConsoleConfig.AlertsIndexingStyle;

            m_checkedIndexingStyleActions = new Dictionary<string, Action>();

            // Children are built here, before InitNodeAfterMemberInit runs, using the style just
            // read.
            RecreateChildren();

            // The same arguments are passed to UnsubscribeFromAlertEvents in
            // OnCoreServerDisconnected.
            CoreClient.AlertsManager.SubscribeToAlertEvents(null, SDK.AlertEvent.EAlertEventType.AllEventTypes, new SDK.AlertEventHandler(OnAlertEvent));
        }

        /// <summary>
        /// Every exception is caught and logged, so none escapes back into the alerts manager's
        /// event dispatch.
        /// </summary>
        public void OnAlertEvent(object sender, SDK.AlertEvent eventArgs)
        {
            try
            {
                m_tracer.Trace("AlertsScopeNode.OnAlertEvent entered for event type: " + eventArgs.EventType.ToString());

                switch (eventArgs.EventType)
                {
                    case SDK.AlertEvent.EAlertEventType.AlertAdded:
                        // The as cast yields null when NewValue is not an Alert; the assert below
                        // records that expectation.
                        SDK.Alert addedAlert = eventArgs.NewValue as SDK.Alert;
                        m_tracer.Assert(null != addedAlert, "All alertAdded events must have NewValue that is an Alert.");
                        AddAlertUnderNode(addedAlert);
                        break;

                    case SDK.AlertEvent.EAlertEventType.AlertDeleted:
                        m_tracer.Assert(null != eventArgs.AlertIds, "Alert deleted event args does not have any alerts");
                        DeleteAlertsUnderNode(eventArgs.AlertIds);
                        break;

                    case SDK.AlertEvent.EAlertEventType.AlertUpdated:
                        m_tracer.Assert(null != eventArgs.AlertIds, "Alert updated event args does not have any alerts");
                        // Each id is looked up again in AlertsManager and ids with no current
                        // alert are dropped, e.g. ids {5, 7} where 7 no longer resolves updates
                        // only alert 5. The query is deferred, so the lookups happen as
                        // UpdateAlertsUnderNode enumerates it.
                        IEnumerable<SDK.Alert> alerts = eventArgs.AlertIds.Select(id => new { id, alert = CoreClient.AlertsManager.GetAlertById(id) })
                                                                          .Where(a => a.alert != null)
                                                                          .Select(a => a.alert);
                        UpdateAlertsUnderNode(alerts);
                        break;

                    case SDK.AlertEvent.EAlertEventType.AlertModelUpdated:
                        SDK.AlertModel newAlertModel = eventArgs.NewValue as SDK.AlertModel;
                        // The old model is only checked by an assert; just the new model is passed
                        // on.
                        SDK.AlertModel oldAlertModel = eventArgs.OldValue as SDK.AlertModel;
                        m_tracer.Assert(null != newAlertModel, "All alertModelUpdated events must have NewValue that is an AlertModel.");
                        m_tracer.Assert(null != oldAlertModel, "All alertModelUpdated events must have OldValue that is an AlertModel.");
                        UpdateAlertModelUnderNode(eventArgs.AlertIds, newAlertModel);
                        break;

                    case SDK.AlertEvent.EAlertEventType.WorkstationsDeleted:
                        // Deleted workstations are forwarded as given in DeletedWks.
                        DeleteWorkstations(eventArgs.DeletedWks);
                        break;

                    // Any other event type is only traced.
                    default:
                        m_tracer.Trace("AlertsScopeNode ignored event: " + eventArgs.EventType.ToString());
                        break;
                }
            }
            catch (Exception ex)
            {
                m_tracer.Error("Got exception in OnAlertEvent()", ex);
            }
        }

        /// <summary>
        /// Order matters: icon and scope node first, then each child is initialized, then the
        /// workstation-deleted hook is attached before the first refresh starts.
        /// </summary>
        public override void InitNodeAfterMemberInit()
        {
            SetupIcon();

            SetupScopeNode();

            InitializeChildNodes();

            // Any workstation deletion triggers a refresh with null state, ignoring which
            // workstations were removed.
            WorkstationsDeleted += w => OnRefreshTimerFired(null);

            // The first refresh runs on a thread-pool thread, so this method returns without
            // waiting for it.
            ThreadPool.QueueUserWorkItem(state => OnRefreshTimerFired(state));
        }

        protected override void OnCoreServerDisconnected()
        {
            // Mirrors the constructor's subscription before the base class handles the disconnect.
            CoreClient.AlertsManager.UnsubscribeFromAlertEvents(null, SDK.AlertEvent.EAlertEventType.AllEventTypes, new SDK.AlertEventHandler(OnAlertEvent));

            base.OnCoreServerDisconnected();
        }

        protected override void SetupIcon()
        {
            SetupIcon(42, 42);
        }

        protected override void SetupScopeNode()
        {
            SetupScopeNode(Common.ConsoleResourceMgr.GetString("tag_asn_AlertsNodeName"), typeof(AlertsListView), StandardVerbs.None, true);
        }

        protected override void RefreshNonLoadinNodeActions()
        {
            m_tracer.Trace("AlertsScopeNode.RefreshNonLoadinNodeActions");

            // Builds the "arrange alerts" group holding the four style actions; its own tag is not
            // handled in OnAction.
            ActionGroup arrangeAlertsByActionGroup = new ActionGroup(Common.ConsoleResourceMgr.GetString("tag_asn_ActionName_ActionGroup_ArrangeAlerts"),
                                                                     Common.ConsoleResourceMgr.GetString("tag_asn_ActionDesc_ActionGroup_ArrangeAlerts"),
                                                                     -1, new CoreConsoleActionTag(g_ActionTag_ArrangeAlertsGroup));

            Action arrangeAlertsByAge = new Action
            (
                Common.ConsoleResourceMgr.GetString("tag_asn_ActionName_IndexByAge"),
                Common.ConsoleResourceMgr.GetString("tag_asn_ActionDesc_IndexByAge"),
                -1,
                new CoreConsoleActionTag(g_ActionTag_ArrangeAlertsByAge)
            );

            Action arrangeAlertsByProduct = new Action
            (
                Common.ConsoleResourceMgr.GetString("tag_asn_ActionName_IndexByProduct"),
                Common.ConsoleResourceMgr.GetString("tag_asn_ActionDesc_IndexByProduct"),
                -1,
                new CoreConsoleActionTag(g_ActionTag_ArrangeAlertsByProduct)
            );

            Action arrangeAlertsBySeverity = new Action
            (
                Common.ConsoleResourceMgr.GetString("tag_asn_ActionName_IndexBySeverity"),
                Common.ConsoleResourceMgr.GetString("tag_asn_ActionDesc_IndexBySeverity"),
                -1,
                new CoreConsoleActionTag(g_ActionTag_ArrangeAlertsBySeverity)
            );

            Action arrangeAlertsByStatus = new Action
            (
                Common.ConsoleResourceMgr.GetString("tag_asn_ActionName_IndexByStatus"),
                Common.ConsoleResourceMgr.GetString("tag_asn_ActionDesc_IndexByStatus"),
                -1,
                new CoreConsoleActionTag(g_ActionTag_ArrangeAlertsByStatus)
            );

            arrangeAlertsByActionGroup.Items.Add(arrangeAlertsByAge);
            arrangeAlertsByActionGroup.Items.Add(arrangeAlertsByProduct);
            arrangeAlertsByActionGroup.Items.Add(arrangeAlertsBySeverity);
            arrangeAlertsByActionGroup.Items.Add(arrangeAlertsByStatus);

            ActionsPaneItems.Add(arrangeAlertsByActionGroup);

            // This method can run again, so the map is cleared and refilled to hold only the
            // actions just created.
            m_checkedIndexingStyleActions.Clear();

            m_checkedIndexingStyleActions[g_ActionTag_ArrangeAlertsByAge] = arrangeAlertsByAge;
            m_checkedIndexingStyleActions[g_ActionTag_ArrangeAlertsByProduct] = arrangeAlertsByProduct;
            m_checkedIndexingStyleActions[g_ActionTag_ArrangeAlertsBySeverity] = arrangeAlertsBySeverity;
            m_checkedIndexingStyleActions[g_ActionTag_ArrangeAlertsByStatus] = arrangeAlertsByStatus;

            // Checkmarks are set as soon as the actions exist so the current style shows as
            // checked.
            UpdateIndexingStyleActionsCheckedState();

            // Base actions are added after the arrange group, which fixes their order in the
            // actions pane.
            base.RefreshNonLoadinNodeActions();

            // The configure action is shown only when the current user has the canModifyAlertState
            // privilege and the logged-in service user is active.
            string loggedInServiceUserName = CoreClient.MembershipManagerProxy.GetLoggedInServiceUserName();
            bool isLoggedInUserActive = CoreClient.MembershipManagerProxy.IsActive(loggedInServiceUserName);

            if (CoreClient.DoesCurrentUserHaveCorePrivilege("canModifyAlertState") && isLoggedInUserActive)
            {
                Action configureAlerts = new Action
                (
                    Common.ConsoleResourceMgr.GetString("tag_asn_ActionName_ConfigureAlerts"),
                    Common.ConsoleResourceMgr.GetString("tag_asn_ActionDesc_ConfigureAlerts"),
                    -1,
                    new CoreConsoleActionTag(g_ActionTag_ConfigureAlerts)
                );

                ActionsPaneItems.Add(configureAlerts);
            }

        }

        protected override void OnAction(Action action, AsyncStatus status)
        {
            // Each branch below compares the tag's string against one of the action tags declared
            // above.
            CoreConsoleActionTag tag = action.Tag as CoreConsoleActionTag;

            if (tag.IsString && tag.String == g_ActionTag_ArrangeAlertsByAge)
            {
                // Choosing the style already in effect does nothing, so clicking the checked item
                // does not rebuild the children.
                if (m_childIndexingStyle != Common.EAlertsIndexingStyle.Date)
                {
                    m_childIndexingStyle = Common.EAlertsIndexingStyle.Date;
                    UpdateIndexingStyleActionsCheckedState();
                    // The rebuild is queued, so OnAction returns before the children change.
                    RecreateChildrenQueuedOnUiThread();
                }
            }
            else if (tag.IsString && tag.String == g_ActionTag_ArrangeAlertsByProduct)
            {
                if (Common.EAlertsIndexingStyle.Product != m_childIndexingStyle)
                {
                    m_childIndexingStyle = Common.EAlertsIndexingStyle.Product;
                    UpdateIndexingStyleActionsCheckedState();
                    RecreateChildrenQueuedOnUiThread();
                }
            }
            else if (tag.IsString && tag.String == g_ActionTag_ArrangeAlertsBySeverity)
            {
                if (Common.EAlertsIndexingStyle.Severity != m_childIndexingStyle)
                {
                    m_childIndexingStyle = Common.EAlertsIndexingStyle.Severity;
                    UpdateIndexingStyleActionsCheckedState();
                    RecreateChildrenQueuedOnUiThread();
                }
            }
            else if (tag.IsString && tag.String == g_ActionTag_ArrangeAlertsByStatus)
            {
                if (Common.EAlertsIndexingStyle.Status != m_childIndexingStyle)
                {
                    m_childIndexingStyle = Common.EAlertsIndexingStyle.Status;
                    UpdateIndexingStyleActionsCheckedState();
                    RecreateChildrenQueuedOnUiThread();
                }
            }
            else if (tag.IsString && tag.String == g_ActionTag_ConfigureAlerts)
            {
                OnConfigureAlerts();
            }
            else
            {
                // Tags not handled here, including base actions, go to the base class.
                base.OnAction(action, status);
            }

            // Runs after every action, including configure and base actions; the value only
            // differs when an arrange branch changed it.
            Common.ConsoleConfig.AlertsIndexingStyle = m_childIndexingStyle;
        }

        public override bool AlertBelongsUnderNode(SDK.Alert alert)
        {
            // The root node takes every alert.
            return true;
        }

        private void InitializeChildNodes()
        {
            // AlertsScopeNodeBase derived children must be initialized after
            // their member variables are initialized, so call InitNodeAfterMemberInit
            // instead of the constructor.
            foreach (AlertsScopeNodeBase child in Children)
            {
                child.InitNodeAfterMemberInit();
            }
        }

        private void OnConfigureAlerts()
        {
            // The dialog gets the server node and the loadin manager and is shown through
            // SnapIn.ShowDialog.
            ConfigureAlertsForm form = new ConfigureAlertsForm(ServerNode, CoreClient.LoadinManager);
            SnapIn.ShowDialog(form);
        }

        private void UpdateIndexingStyleActionsCheckedState()
        {
            // At most one of the four actions ends up checked, since each compares the single
            // current style against a different value.
            m_checkedIndexingStyleActions[g_ActionTag_ArrangeAlertsByAge].Checked = m_childIndexingStyle == Common.EAlertsIndexingStyle.Date;
            m_checkedIndexingStyleActions[g_ActionTag_ArrangeAlertsByProduct].Checked = Common.EAlertsIndexingStyle.Product == m_childIndexingStyle;
            m_checkedIndexingStyleActions[g_ActionTag_ArrangeAlertsBySeverity].Checked = Common.EAlertsIndexingStyle.Severity == m_childIndexingStyle;
            m_checkedIndexingStyleActions[g_ActionTag_ArrangeAlertsByStatus].Checked = Common.EAlertsIndexingStyle.Status == m_childIndexingStyle;
        }

        void RecreateChildrenQueuedOnUiThread()
        {
            // Hops through the thread pool and then SnapIn.Invoke, so the rebuild runs on the
            // snap-in thread after the caller has returned.
            ThreadPool.QueueUserWorkItem(context =>
            {
                SnapIn.Invoke(new RecreateChildrenDelegate(() => RecreateChildren()));
            });
        }

        void RecreateChildren()
        {
            // Old children are removed first; a style that matches no case below leaves the node
            // without children.
            Children.Clear();

            switch (m_childIndexingStyle)
            {
                case Common.EAlertsIndexingStyle.Date:
                    CreateChildrenByDate();
                    break;
                case Common.EAlertsIndexingStyle.Product:
                    CreateChildrenByProduct();
                    break;
                case Common.EAlertsIndexingStyle.Severity:
                    CreateChildrenBySeverity();
                    break;
                case Common.EAlertsIndexingStyle.Status:
                    CreateChildrenByStatus();
                    break;
            }

            // New children get their deferred initialization once all of them are added.
            InitializeChildNodes();
        }

        void CreateChildrenByDate()
        {
            // DayOfWeek counts Sunday as 0, so day runs from 1 (Sunday) to 7 (Saturday). For
            // example, Sunday gives 1 and yields only today, lastWeek and allPreviousDates, Monday
            // gives 2 and adds yesterday, and Tuesday through Saturday give 3 to 7 and add all
            // five groups.
            int day = (int)DateTime.Today.DayOfWeek + 1;

            // Create age group nodes in order, from most recent date group to 
            // earliest date group, and don't create the nodes which would point 
            // to negative age groups.

            this.Children.Add(new AlertsByAgeScopeNode(ServerNode, AlertsByAgeScopeNode.EAgeGroups.today));

            // Yesterday is in the current week unless today is Sunday.
            if (1 < day)
            {
                this.Children.Add(new AlertsByAgeScopeNode(ServerNode, AlertsByAgeScopeNode.EAgeGroups.yesterday));
            }

            // Only from Tuesday on is there a day before yesterday in the same week.
            if (2 < day)
            {
                this.Children.Add(new AlertsByAgeScopeNode(ServerNode, AlertsByAgeScopeNode.EAgeGroups.earlierThisWeek));
            }

            // These two groups are added on every day.
            this.Children.Add(new AlertsByAgeScopeNode(ServerNode, AlertsByAgeScopeNode.EAgeGroups.lastWeek));
            this.Children.Add(new AlertsByAgeScopeNode(ServerNode, AlertsByAgeScopeNode.EAgeGroups.allPreviousDates));
        }

        void CreateChildrenByProduct()
        {
            // One child per loadin known at rebuild time; loadins added later appear only after
            // the next rebuild, and with no loadins the node has no children.
            foreach (SDK.Loadin loadin in CoreClient.LoadinManager.Loadins)
            {
                this.Children.Add(new AlertsByProductScopeNode(ServerNode, loadin.ProductInfo));
            }
        }

        void CreateChildrenBySeverity()
        {
            // Children are added in a fixed order from least to most severe.
            this.Children.Add(new AlertsBySeverityScopeNode(ServerNode, SDK.AlertModel.ESeverity.Info));
            this.Children.Add(new AlertsBySeverityScopeNode(ServerNode, SDK.AlertModel.ESeverity.Warning));
            this.Children.Add(new AlertsBySeverityScopeNode(ServerNode, SDK.AlertModel.ESeverity.Critical));
        }

        void CreateChildrenByStatus()
        {
            // Three status groups in a fixed order.
            this.Children.Add(new AlertsByStatusScopeNode(ServerNode, SDK.Alert.EStatus.New));
            this.Children.Add(new AlertsByStatusScopeNode(ServerNode, SDK.Alert.EStatus.Viewed));
            this.Children.Add(new AlertsByStatusScopeNode(ServerNode, SDK.Alert.EStatus.WaitingForUserAction));
        }

        // Hiding the default constructor so instances of this class are always constructed with their CoreClient and tracer.  
        // Provide an argument-less constructor that will break at runtime if an instance is constructed (in unintended paths).
        private AlertsScopeNode()
            : base(SDK.ConsoleNode.Alerts, null, "ConsoleUI") // Pass null here which will break at runtime if this constructor gets called.
        {
            m_tracer.Assert(false, "AlertsScopeNode: Must not use default constructor.");
        }

    }
}
