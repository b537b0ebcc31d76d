/*
 * Lists the alerts whose model has one severity: high, medium or low. Membership is decided per
 * alert by fetching its model from the alerts manager. The severity also picks the node's
 * localized name and icon, with a fallback name and icon for any other value.
 */
using System;
using System.Text;

using Obvilix.Console.SDK;
using Obvilix.Console.Common;
using System.Reflection;

namespace Obvilix.Console.MMC
{
    class AlertsBySeverityScopeNode : AlertsByCategoryScopeNode
    {
        /// <summary>
        /// The severity is fixed at construction and used by every override below.
        /// </summary>
        public AlertsBySeverityScopeNode(CoreServerNode serverNode, AlertModel.ESeverity severity)
            : base(ConsoleNode.AlertsBySeverity, serverNode)
        {
            m_tracer.Assert(serverNode != null, "Must not construct AlertsBySeverityScopeNode with null serverNode.");
            m_severity = severity;
        }

        /// <summary>
        /// Exists only to fail its assertion.
        /// </summary>
        private AlertsBySeverityScopeNode()
            : base(ConsoleNode.AlertsBySeverity, null)
        {
            m_tracer.Assert(false, "AlertsBySeverityScopeNode: Must not use default constructor.");
        }

        public override bool AlertBelongsUnderNode(Alert alert)
        {
            // Each test fetches the alert's model by id to read its severity, so filtering n
            // alerts makes n model lookups.
            return CoreClient.AlertsManager.GetAlertModelById(alert.Info.ModelId).Severity == m_severity;
        }

        protected override void SetupScopeNode()
        {
            string nodeName = null;
            // Each case traces the chosen name. Any other severity logs an error and uses the
            // invalid-value name, so nodeName is never left null.
            switch (m_severity)
            {
                case AlertModel.ESeverity.high:
                    nodeName = ConsoleResourceMgr.GetString("tag_asn_AlertsNodeName_HighSeverity");
                    m_tracer.Trace(MethodBase.GetCurrentMethod().Name + ": severity was high, using nodeName \"" + nodeName + "\"");
                    break;
                case AlertModel.ESeverity.medium:
                    nodeName = ConsoleResourceMgr.GetString("tag_asn_AlertsNodeName_MediumSeverity");
                    m_tracer.Trace(MethodBase.GetCurrentMethod().Name + ": severity was medium, using nodeName \"" + nodeName + "\"");
                    break;
                case AlertModel.ESeverity.low:
                    nodeName = ConsoleResourceMgr.GetString("tag_asn_AlertsNodeName_LowSeverity");
                    m_tracer.Trace(MethodBase.GetCurrentMethod().Name + ": severity was low, using nodeName \"" + nodeName + "\"");
                    break;
                default:
                    m_tracer.Error("Unexpected alert severity, using default node name.");
                    nodeName = ConsoleResourceMgr.GetString("tag_tps_invalid");
                    break;
            }

            // Every branch ends here with the same list view and no standard verbs.
            SetupScopeNode(nodeName, typeof(AlertsListView), Microsoft.ManagementConsole.StandardVerbs.None, needsRefresh: true );
        }

        protected override void SetupIcon()
        {
            // The three known severities each map to their own icon index, and anything else falls
            // back to a default index; each choice is traced.
            switch (m_severity)
            {
                case AlertModel.ESeverity.high:
                    SetupIcon(48, 48);
                    m_tracer.Trace(MethodBase.GetCurrentMethod().Name + ": severity was high, used high icon");
                    break;
                case AlertModel.ESeverity.medium:
                    SetupIcon(47, 47);
                    m_tracer.Trace(MethodBase.GetCurrentMethod().Name + ": severity was medium, used medium icon");
                    break;
                case AlertModel.ESeverity.low:
                    SetupIcon(46, 46);
                    m_tracer.Trace(MethodBase.GetCurrentMethod().Name + ": severity was low, used low icon");
                    break;
                default:
                    SetupIcon(42, 42);
                    m_tracer.Trace("Unrecognized alert severity, using default icon.");
                    break;
            }

        }

        AlertModel.ESeverity m_severity;
    }
}
