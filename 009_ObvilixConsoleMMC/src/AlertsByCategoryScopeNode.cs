/*
 * Shared base for the alert filter nodes. After member initialization it takes the parent's
 * alerts, keeps the ones a subclass accepts, and adds them to this node. Subclasses supply the
 * filter, the name and the icon through the overrides.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
    abstract class AlertsByCategoryScopeNode : AlertsScopeNodeBase
    {
        public AlertsByCategoryScopeNode(ConsoleNode nodeType, CoreServerNode serverNode) : base(nodeType, serverNode, "ConsoleUI") { }

        private AlertsByCategoryScopeNode() : base(ConsoleNode.AlertsByCategory, null, "ConsoleUI")
        {
            m_tracer.Assert(false, "AlertsByCategoryScopeNode: Must not use default constructor.");
        }

        /// <summary>
        /// The default filter accepts nothing, so a subclass that doesn't override it shows an
        /// empty node.
        /// </summary>
        public override bool AlertBelongsUnderNode(Alert alert)
        {
            return false;
        }

        public override void InitNodeAfterMemberInit()
        {
            base.InitNodeAfterMemberInit();

 
            // Each parent alert id is resolved through the alerts manager. An alert is kept only
            // if the subclass filter accepts it and ShouldDisplayAlert allows its model. The query
            // is deferred, so the lookups happen only when the result is enumerated.
            IEnumerable<Alert> alerts = Parent.GetAlerts().
                Select(id => new { id = id, alert = CoreClient.AlertsManager.GetAlertById(id) }).
                Where(a => AlertBelongsUnderNode(a.alert) && ShouldDisplayAlert(a.alert.Info.ModelId)).
                Select(a => a.alert);

            AddAlert(alerts);
            UpdateDisplayName();
        }

        protected override void SetupScopeNode()
        {
            m_tracer.Trace(System.Reflection.MethodBase.GetCurrentMethod().Name + ": need to implement virtual method in derived class.");
            SetupScopeNode("Alerts", typeof(AlertsListView), Microsoft.ManagementConsole.StandardVerbs.None, needsRefresh: true );
        }

        protected override void SetupIcon()
        {
            m_tracer.Trace(System.Reflection.MethodBase.GetCurrentMethod().Name + ": need to implement virtual method in derived class.");
            SetupIcon(0, 0); //Dummy arguments until derived classes implement their own affects;
        }
    }
}
