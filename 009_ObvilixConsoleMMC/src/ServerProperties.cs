/*
 * Runs the server properties page that hosts a ServerPropertiesControl and hands loading, checking
 * and saving to it. The constructor sets the title and privilege lists, then builds the control
 * with this page as its owner so it can read Configuration and set Dirty. Initialization and
 * configuration changes reload the control. Apply checks the input, has the control write its
 * values into Configuration, then assigns that configuration to the node's core service. OK
 * applies the same way, and Cancel reloads the control in a mode that restores the saved
 * addressing mode.
 */
using System.Collections.Generic;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Microsoft.ManagementConsole;

namespace Obvilix.Console.MMC
{
    public class ServerProperties : BaseServerPropertiesPage
    {
        private CoreServerNode m_ParentNode;
        /// <summary>
        /// Owned control that reads and writes this page's Configuration and Dirty flag.
        /// </summary>
        private ServerPropertiesControl m_AdvancedControl;

        internal ServerProperties(CoreServerNode rootNode, CoreConfiguration configData,
                                  List<Privilege> viewPrivs, List<Privilege> editPrivs)
            : base(rootNode, configData)
        {
            m_ParentNode = rootNode;

            Title = ConsoleResourceMgr.GetString("tag_app_Server_title");

            m_requiredViewPrivileges = viewPrivs;
            m_requiredEditPrivileges = editPrivs;

            // Built after the base constructor has stored configData, because the control reads
            // Configuration through this page.
            m_AdvancedControl = new ServerPropertiesControl(this);
            base.Control = m_AdvancedControl;
        }

        /// <summary>
        /// Returns null when the page has no parent node; the action-behaviour dialog is opened
        /// through this snap-in.
        /// </summary>
        public ConsoleSnapin ConsoleSnapin
        {
            get
            {
                ConsoleSnapin snapin = null;
                if (m_ParentNode != null)
                {
                    snapin = m_ParentNode.SnapIn;
                }
                return snapin;
            }
        }

        internal CoreServerNode ServerNode { get { return m_ParentNode; } }

        protected override void ConfigChanged()
        {
            if (m_AdvancedControl != null)
            {
                m_AdvancedControl.RefreshData(false);
            }
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            m_AdvancedControl.RefreshData(false);
        }

        /// <summary>
        /// When nothing is dirty this succeeds without writing anything. Otherwise it runs a test
        /// pass first and writes only if that passes, so failed input returns false before
        /// Configuration is changed.
        /// </summary>
        protected override bool OnApply()
        {
            if (Dirty)
            {
                if (m_AdvancedControl.CanApplyChanges(true))
                {
                    m_AdvancedControl.CanApplyChanges(false);
                    // Done only after the control has written its fields into Configuration, so
                    // the service receives the edited values.
                    m_ParentNode.CoreService.Configuration.Core = Configuration;
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        protected override bool OnOK()
        {
            return OnApply();
        }

        protected override bool QueryCancel()
        {
            return true;
        }

        protected override void OnCancel()
        {
            // Passing true restores the addressing mode saved at the last load or apply, because
            // the connect-by-name radio writes into Configuration as soon as it is toggled.
            m_AdvancedControl.RefreshData(true);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }
    }
}
