/*
 * An MMC property page that shows and edits the SQL data store settings of a core server node
 * through a hosted DatabasePropertiesControl. The control reads and writes the settings through
 * the Configuration accessor. When the page initializes, it fills the control using the flag
 * passed to the constructor. When the configuration changes, it refreshes the control with false.
 * Apply writes the data store to the service only after the base page reports unsaved edits.
 */
using Obvilix.Common.Services;
using Obvilix.Console.SDK;
using Obvilix.Console.Common;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.ManagementConsole;

namespace Obvilix.Console.MMC
{
    public class DatabaseProperties : BaseServerPropertiesPage
    {
        #region Private variables
        private CoreServerNode m_ParentNode;
        private DatabasePropertiesControl m_DatabaseControl;
        #endregion

        #region Accessors
        /// <summary>
        /// The getter reads from the page's own configuration data. The setter starts from the
        /// service's current core configuration instead, swaps in the new data store and stores the
        /// result back on the page.
        /// </summary>
        internal SqlConfiguration Configuration
        {
            get
            {
                return ((CoreConfiguration)base.ConfigurationData).DataStore;
            }
            set
            {
                CoreConfiguration coreConfig = this.CoreServerNode.CoreService.Configuration.Core;
                coreConfig.DataStore = value;
                base.CoreConfigurationData = coreConfig;
            }
        }
        #endregion

        #region Variables not related to Configuration
        bool m_LoadServersOnInit = true;
        #endregion

        public DatabaseProperties(ScopeNode rootNode, CoreConfiguration configData, bool loadServersOnInit, List<Privilege> viewPrivs, List<Privilege> editPrivs)
            : base(rootNode, configData)
        {
            // A node that is not a CoreServerNode throws InvalidCastException here. A null node
            // passes the cast, and ConsoleSnapin then returns null.
            this.m_ParentNode = (CoreServerNode)rootNode;
            this.Title = ConsoleResourceMgr.GetString("tag_app_Database_title");
            this.m_requiredViewPrivileges = viewPrivs;
            this.m_requiredEditPrivileges = editPrivs;
            this.m_DatabaseControl = new DatabasePropertiesControl(this);
            this.Control = this.m_DatabaseControl;
            this.m_LoadServersOnInit = loadServersOnInit;
        }

        public ConsoleSnapin ConsoleSnapin
        {
            get
            {
                ConsoleSnapin s = null;
                if (m_ParentNode != null)
                {
                    s = m_ParentNode.SnapIn;
                }
                return s;
            }
        }

        internal Obvilix.Console.MMC.CoreServerNode CoreServerNode
        {
            get
            {
                return m_ParentNode;
            }
        }

        protected override void ConfigChanged()
        {
            if (this.m_DatabaseControl != null)
            {
                m_DatabaseControl.RefreshData(false);
            }
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            m_DatabaseControl.RefreshData(this.m_LoadServersOnInit);
        }

        protected override bool OnApply()
        {
            bool applied = true;
            // When nothing was edited, the service configuration is left untouched. Either way the
            // method returns true, so applying never fails.
            if (base.Dirty)
            {
                this.CoreServerNode.CoreService.Configuration.DataStoreConfig = this.Configuration;
            }
            return applied;
        }

        protected override bool OnOK()
        {
            // OK saves in exactly the same way as Apply.
            return OnApply();
        }

        /// <summary>
        /// Cancel is never refused.
        /// </summary>
        protected override bool QueryCancel()
        {
            return true;
        }

        protected override void OnCancel()
        {
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }
    }
}
