/*
 * Builds the certificates property page for a server node: the constructor keeps the parent node,
 * sets the localized title and the view and edit privilege lists, then creates the control that
 * becomes the page's content. When the base page reports a configuration change, the page asks
 * that control to refresh its data.
 */
using Obvilix.Common.Services;
using System.Collections.Generic;

namespace Obvilix.Console.MMC
{	
	public class CertificatesProperties : BaseServerPropertiesPage
	{
		#region Private Data Members

		CoreServerNode m_ParentNode;
		CertificatesPropertiesControl m_AdvancedControl;

		#endregion Private Data Members

		#region Public Properties

		public ConsoleSnapin ConsoleSnapin
		{
			get
			{
				ConsoleSnapin snapin = null;
				// Yields null when the page was built without a parent node.
				if (m_ParentNode != null)
				{
				    snapin = m_ParentNode.SnapIn;
				}
				return snapin;
			}
		}

        #endregion Public Properties

        #region Constructor

        internal CertificatesProperties(CoreServerNode rootNode, CoreConfiguration configData, List<SDK.Privilege> viewPrivs, List<SDK.Privilege> editPrivs) : base(rootNode, configData)
		{
			m_ParentNode = rootNode;
			Title = Common.ConsoleResourceMgr.GetString( "tag_app_Certificates_title" );

			m_requiredViewPrivileges = viewPrivs;
			m_requiredEditPrivileges = editPrivs;

            m_AdvancedControl = new CertificatesPropertiesControl(this);
			Control = m_AdvancedControl;
		}

		#endregion // Constructor

		protected override void ConfigChanged()
		{
			if( m_AdvancedControl != null )
				m_AdvancedControl.RefreshData( false );
		}
	}
}
