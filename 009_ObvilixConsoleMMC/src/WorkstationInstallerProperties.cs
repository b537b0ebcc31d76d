/*
 * Hosts a WorkstationInstallerPropertiesControl as an MMC property page for workstation
 * installation settings. The control is built in the constructor and has RefreshData called on
 * initialize, on configuration change and on cancel. On apply or OK, a dirty page is checked
 * through the control, and only a passing check stores the page's Configuration on the parent
 * node's core service.
 */
using System;
using System.Text;
using System.Windows.Forms;

using Microsoft.ManagementConsole;

using Obvilix.Common.Services;
using Obvilix.Console.Common;

namespace Obvilix.Console.MMC
{
    public class WorkstationInstallerProperties : BaseServerPropertiesPage
    {
        #region Fields (2) 

        private CoreServerNode m_ParentNode;
        private WorkstationInstallerPropertiesControl m_LogHostControl;

        #endregion Fields 

        #region Properties (1) 

        /// <summary>
        /// Returns null when there is no parent node or when its snap-in is not a ConsoleSnapin.
        /// </summary>
        public ConsoleSnapin ConsoleSnapin
        {
            get
            {
                ConsoleSnapin result = null;
                if (m_ParentNode != null)
                {
                    result = m_ParentNode.SnapIn as ConsoleSnapin;
                }

                return result;
            }
        }

        #endregion Properties 

        #region Constructors (1) 

        public WorkstationInstallerProperties( ScopeNode rootNode, CoreConfiguration configData)
            : base(rootNode, configData)
        {
            // A null rootNode leaves the parent null, and any other non-CoreServerNode throws
            // here.
            this.m_ParentNode = (CoreServerNode)rootNode;
            this.Title = ConsoleResourceMgr.GetString("tag_lhpp_Workstation_Installation_title");
            this.m_LogHostControl = new WorkstationInstallerPropertiesControl(this);
            this.Control = m_LogHostControl;
        }

        #endregion Constructors 

        #region Methods (8) 

        // Protected Methods (8) 

        protected override void ConfigChanged()
        {
            this.m_LogHostControl.RefreshData();
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            m_LogHostControl.RefreshData();
        }

        protected override bool OnApply()
        {
            if (Dirty)
            {
                // A false result stops the apply; only after a true result is the control called
                // again with false and the configuration stored.
                if (m_LogHostControl.CanApplyChanges(true))
                {
                    m_LogHostControl.CanApplyChanges(false);
                    this.m_ParentNode.CoreService.Configuration.Core = Configuration;
                }
                else
                {
                    return false;
                }
            }

            // A clean page reports success without writing anything.
            return true;
        }

        protected override void OnSetActive()
        {
            if (m_LogHostControl != null)
            {
                m_LogHostControl.SetupConsoleIdentifier();
            }

            base.OnSetActive();
        }

        /// <summary>
        /// OK goes through the same validation and store as Apply.
        /// </summary>
        protected override bool OnOK()
        {
            return this.OnApply();
        }

        /// <summary>
        /// Cancel is never vetoed.
        /// </summary>
        protected override bool QueryCancel()
        {            
            return true;
        }

        protected override void OnCancel()
        {
           this.m_LogHostControl.RefreshData();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }
        #endregion Methods 
    }
} 
