/*
 * Represents an MMC scope node that shows only the alerts with one particular status. The status
 * is given to the constructor and kept in m_status, which is written nowhere else.
 * AlertBelongsUnderNode compares each alert against it, and the SetupScopeNode and SetupIcon
 * overrides use it to choose the node's display name and icon. Each override maps the three known
 * statuses to their own resource key or icon index, and falls back to a default for any other
 * value.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.ManagementConsole;
using System.Reflection;

namespace Obvilix.Console.MMC
{
    #region class AlertsByStatusScopeNode
    [SuppressMessage( "Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "This is pre-existing code */" )]
    class AlertsByStatusScopeNode : AlertsByCategoryScopeNode
    {
        #region constructors

        /// <summary>
        /// The base class gets the ALERT_STATUS node type. The assert only reports a null
        /// serverNode through the tracer; the constructor still goes on and stores the status.
        /// </summary>
        public AlertsByStatusScopeNode( CoreServerNode serverNode, SDK.Alert.EStatus status )
            : base( SDK.ConsoleNode.ALERT_STATUS, serverNode )
        {
            m_tracer.Assert( serverNode != null,
                "Must not construct AlertsByStatusScopeNode with null serverNode." );
            m_status = status;
        }

        #endregion

        #region public methods
        /// <summary>
        /// Uses exact equality, so each alert fits under the one node whose status matches its own
        /// and under no other status node.
        /// </summary>
        public override bool AlertBelongsUnderNode( SDK.Alert alert )
        {
            return alert.Status == m_status;
        }
        #endregion

        #region protected methods
        /// <summary>
        /// Each known status reads its own localized name from ConsoleResourceMgr. Any other enum
        /// value is logged as an error and uses the tag_tps_invalid text, so the node always gets a
        /// name before the base overload is called.
        /// </summary>
        protected override void SetupScopeNode()
        {
            string nodeName = null;
            switch ( m_status )
            {
                case SDK.Alert.EStatus.ENew:
                    {
                        nodeName = Common.ConsoleResourceMgr.GetString( "tag_asn_AlertsNodeName_NewStatus" );
                        m_tracer.Trace(
                            MethodBase.GetCurrentMethod().Name + ": status was new, using nodeName \""
                            + nodeName + "\"" );
                    }
                    break;
                case SDK.Alert.EStatus.EAcknowledged:
                    {
                        nodeName = Common.ConsoleResourceMgr.GetString( "tag_asn_AlertsNodeName_AcknowledgedStatus" );
                        m_tracer.Trace(
                              MethodBase.GetCurrentMethod().Name + ": status was acknowledged, using nodeName \""
                            + nodeName + "\"" );
                    }
                    break;
                case SDK.Alert.EStatus.EClosed:
                    {
                        nodeName = Common.ConsoleResourceMgr.GetString( "tag_asn_AlertsNodeName_ClosedStatus" );
                        m_tracer.Trace(
                              MethodBase.GetCurrentMethod().Name + ": status was closed, using nodeName \""
                            + nodeName + "\"" );
                    }
                    break;
                default:
                    {
                        m_tracer.Error( "Unexpected alert status, using default node name.." );
                        nodeName = Common.ConsoleResourceMgr.GetString( "tag_tps_invalid" );
                    }
                    break;
            }
            // Gives the node an AlertsListView as its view type and no standard verbs.
            SetupScopeNode( nodeName,
                typeof( AlertsListView ),
             StandardVerbs.None, true );
        }

        /// <summary>
        /// Every case passes the same index for both arguments. A status outside the three known
        /// values gets index 42 and only a trace message, not an error.
        /// </summary>
        protected override void SetupIcon()
        {
            switch ( m_status )
            {
                case SDK.Alert.EStatus.ENew:
                    {
                        SetupIcon( 43, 43 );
                        m_tracer.Trace(
                            MethodBase.GetCurrentMethod().Name + ": status was new, used closed new" );
                    }
                    break;
                case SDK.Alert.EStatus.EAcknowledged:
                    {
                        SetupIcon( 44, 44 );
                        m_tracer.Trace(
                            MethodBase.GetCurrentMethod().Name + ": status was acked, used acked icon" );
                    }
                    break;
                case SDK.Alert.EStatus.EClosed:
                    {
                        SetupIcon( 45, 45 );
                        m_tracer.Trace(
                            MethodBase.GetCurrentMethod().Name + ": status was closed, used closed icon" );
                    }
                    break;
                default:
                    {
                        SetupIcon( 42, 42 );
                        m_tracer.Trace( "Unrecognized alert severity, using default icon." );
                    }
                    break;
            }
        }
        #endregion

        #region private methods
        /// <summary>
        /// Private and asserts false, so it exists only to stop the class being built without a
        /// server node and a status.
        /// </summary>
        private AlertsByStatusScopeNode()
            : base( SDK.ConsoleNode.ALERT_STATUS, null)
        {
            m_tracer.Assert( false, "AlertsByStatusScopeNode: Must not use default constructor." );
        }
        #endregion

        #region private member variables
        /// <summary>
        /// The one status this node filters on.
        /// </summary>
        private SDK.Alert.EStatus m_status;
        #endregion
    }
    #endregion
}
