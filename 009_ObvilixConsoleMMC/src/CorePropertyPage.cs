using System;
using System.Collections.Generic;
using Microsoft.ManagementConsole;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// A property page of the console or of a load-in, with the privileges a user needs to see
    /// it and to change its settings; a page without them is open to all.
    /// </summary>
    public class CorePropertyPage : PropertyPage
    {
        protected List<Privilege> m_requiredViewPrivileges;
        protected List<Privilege> m_requiredEditPrivileges;

        public List<Privilege> RequiredViewPrivileges
        {
            get { return m_requiredViewPrivileges; }
        }

        public List<Privilege> RequiredEditPrivileges
        {
            get { return m_requiredEditPrivileges; }
        }
    }

    /// <summary>
    /// A load-in's page of the console's own settings, shown on the console's root node.
    /// </summary>
    public class CoreConsolePropertyPage : CorePropertyPage
    {
    }

    /// <summary>
    /// A page of a load-in's server settings, shown on a server node.
    /// </summary>
    public class CoreServerPropertyPage : CorePropertyPage
    {
        protected CoreServerPropertyPage(ServerLoadinConfiguration configurationData)
        {
            ConfigurationData = configurationData;
        }

        /// <summary>The settings the page shows and changes.</summary>
        public ServerLoadinConfiguration ConfigurationData { get; protected set; }

        /// <summary>The server's settings changed: the page shows them again.</summary>
        protected virtual void ConfigChanged()
        {
        }
    }

    /// <summary>
    /// A page of the core's server settings on a server node. It works on a copy of the server's
    /// core configuration and takes the server's new one whenever the server tells of a change,
    /// showing it on the console's thread.
    /// </summary>
    public class BaseServerPropertiesPage : CoreServerPropertyPage
    {
        private readonly CoreServerNode m_serverNode;

        protected BaseServerPropertiesPage(ScopeNode rootNode, CoreConfiguration configData)
            : base(configData)
        {
            m_serverNode = (CoreServerNode)rootNode;
            m_serverNode.CoreService.Configuration.OnLoadinConfigurationChanged += OnLoadinConfigurationChanged;
        }

        /// <summary>The connection of the server node the page belongs to.</summary>
        public CoreServiceClient CoreClient
        {
            get { return m_serverNode.CoreService; }
        }

        /// <summary>The core configuration the page works on.</summary>
        public CoreConfiguration Configuration
        {
            get { return (CoreConfiguration)ConfigurationData; }
        }

        protected CoreConfiguration CoreConfigurationData
        {
            set { ConfigurationData = value; }
        }

        protected override void OnDestroy()
        {
            m_serverNode.CoreService.Configuration.OnLoadinConfigurationChanged -= OnLoadinConfigurationChanged;
            base.OnDestroy();
        }

        private void OnLoadinConfigurationChanged(ProductId product)
        {
            if (ObvilixCoreConstants.CoreLoadinProductId.Equals(product))
            {
                ConfigurationData = m_serverNode.CoreService.Configuration.Core;
                m_serverNode.SnapIn.BeginInvoke(new System.Action(ConfigChanged));
            }
        }
    }
}
