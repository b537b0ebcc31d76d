/*
 * A property page for the WOL web service settings hosts a WOLWebServicesPropertiesControl and
 * reloads its data on initialization, on a configuration change and on cancel. OK and Apply push
 * the control's changes only when the page is dirty.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using Microsoft.ManagementConsole;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
    public class WOLWebServiceProperties : BaseServerPropertiesPage
    {
        public WOLWebServiceProperties(ScopeNode rootNode, CoreConfiguration configuration, List<Privilege> viewPrivs, List<Privilege> editPrivs)
            : base(rootNode, configuration)
        {
            // The root node must be a CoreServerNode, or this cast throws InvalidCastException.
            m_ParentNode = (CoreServerNode)rootNode;

            Title = ConsoleResourceMgr.GetString( "tag_lhpp_WOL_Web_Service" );
            m_requiredViewPrivileges = viewPrivs;
            m_requiredEditPrivileges = editPrivs;

            m_WOLUserControl = new WOLWebServicesPropertiesControl(this);
            Control = m_WOLUserControl;
        }

        internal WebConsoleConfiguration WebConfiguration
        {
            get
            {
                return Configuration.WebConsole;
            }
        }

        /// <summary>
        /// Called when the configuration changes; the null check covers a call made before the
        /// control is created.
        /// </summary>
        protected override void ConfigChanged()
        {
            if (null != m_WOLUserControl)
            {
                m_WOLUserControl.RefreshData();
            }
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            m_WOLUserControl.RefreshData();
        }

        protected override bool OnKillActive()
        {
            return base.OnKillActive();
        }
        /// <summary>
        /// Always returns true. A clean page skips ApplyChanges, and Dirty is cleared either way.
        /// </summary>
        protected override bool OnApply()
        {
            if (Dirty)
            {
                m_WOLUserControl.ApplyChanges();
            }

            Dirty = false;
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

        /// <summary>
        /// Discards unapplied edits by reloading the control from the current configuration.
        /// </summary>
        protected override void OnCancel()
        {
            m_WOLUserControl.RefreshData();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        /// <summary>
        /// Returns null when no parent node is set.
        /// </summary>
        public ConsoleSnapin ConsoleSnapin
        {
            get
            {
                ConsoleSnapin snapin = null;
                var node = m_ParentNode;
                if (null != node)
                {
                    snapin = node.SnapIn;
                }
                return snapin;
            }
        }

        private CoreServerNode m_ParentNode;

        WOLWebServicesPropertiesControl m_WOLUserControl;
    }
}
