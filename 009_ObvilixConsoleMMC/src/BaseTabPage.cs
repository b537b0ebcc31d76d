using System;
using System.Windows.Forms;
using Microsoft.ManagementConsole;
using Obvilix.Console.Common;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// Base controller for all SettingsPages used in Core Plugin (tabs)
    /// </summary>
    public class BaseTabPage : UserControl
    {
        #region Public Properties

        /// <summary>
        /// Core Loadin Config
        /// </summary>
        internal Obvilix.Console.SDK.LoadinConfiguration Configuration { get; set; }

        /// <summary>
        /// CoreService Client
        /// </summary>
        internal CoreServiceClient CoreClient
        {
            // Valid only once ServerNode is set; the default constructor leaves it null, so this
            // throws NullReferenceException there.
            get { return ServerNode.CoreService; }
        }

        /// <summary>
        /// Reference to the Server Node
        /// </summary>
        internal CoreServerNode ServerNode { get; set; }

        #endregion Public Properties

        #region Public Events

        /// <summary>
        /// Raised with this page as sender whenever Dirty is set to true.
        /// </summary>
        public event OnValueChangedDelegate OnValueChanged;

        #endregion Public Events

        #region Private Fields

        private bool m_DirtyPage;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        public BaseTabPage()
        {
        }

        /// <summary>
        /// Constructor to set reference
        /// </summary>
        /// <param name="serverNode">Reference to the server node object</param>
        /// <param name="configuration">Reference to the Core Configuration object</param>
        public BaseTabPage(ScopeNode serverNode, Obvilix.Console.SDK.LoadinConfiguration configuration)
        {
            // The cast throws InvalidCastException unless the node is a CoreServerNode, and it
            // must run before the subscription below, since CoreClient reads ServerNode.
            ServerNode = (CoreServerNode)serverNode;
            Configuration = configuration;
            m_DirtyPage = false;
            // Loadin configuration changed
            var coreConfiguration = CoreClient.Configuration;
            coreConfiguration.OnLoadinConfigurationChanged += LoadinConfigurationChanged;
            Disposed += (sender, e) => { coreConfiguration.OnLoadinConfigurationChanged -= LoadinConfigurationChanged; };
        }
        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// Called when loadin configuration has changed
        /// </summary>
        protected virtual void ConfigChanged()
        { }   


        /// <summary>
        /// Called when global form data needs refresh (i.e. In DeviceHierarchy tabpages after personality state transition etc.)
        /// </summary>
        protected virtual void RefreshData() 
        { }
        
        /// <summary>
        /// Override to save changes when apply clicked
        /// </summary>
        public virtual bool OnApply()
        {
            // The base saves nothing and returns false.
            return false;
        }

        /// <summary>
        /// Override to save anything when ok clicked
        /// </summary>
        public virtual bool OnOk()
        {
            // The base saves nothing and returns false.
            return false;
        }

        /// <summary>
        /// Override to not save anything on cancel click
        /// </summary>
        public virtual void OnCancel()
        {
        }

        public bool Dirty
        {
            get 
            {
                return m_DirtyPage;
            }
            set 
            {
                m_DirtyPage = value;
                // Only setting true notifies listeners, and it does so every time, even if the
                // page was already dirty; clearing the flag is silent.
                if (value)
                {
                    OnValueChangedHandler();
                }
            }
        }
        #endregion Public Methods

        #region Private Methods

        private void LoadinConfigurationChanged(ProductId product)
        {
            ConfigChanged();
        }

        private void OnValueChangedHandler()
        {
            // The local copy keeps a listener that unsubscribes between the null check and the
            // call from causing a null invocation.
            OnValueChangedDelegate handler = OnValueChanged;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }

        #endregion Private Methods
    }
}
