/*
 * Shows and edits the alert settings of a core server node as an MMC property page. The
 * constructor builds an AlertsPropertiesControl bound to this page and sets it as the page's
 * control. The control reloads from the configuration on initialization, on configuration change
 * and on cancel. Apply and OK push edits only when the page is dirty.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.ManagementConsole;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;


namespace Obvilix.Console.MMC {

	public class AlertsProperties : BaseServerPropertiesPage {

		#region Data Members

		CoreServerNode      m_ParentNode           = null;
		AlertsPropertiesControl m_AlertsControl    = null;

		#endregion


		#region Properties

		internal AlertsConfiguration AlertsConfiguration {
			get { return Configuration.Alerts;}
		}

		#endregion


		#region Constructor

		public AlertsProperties(ScopeNode rootNode,CoreConfiguration configData,List<Privilege> viewPrivs,List<Privilege> editPrivs):base(rootNode,configData) {
			
			// Throws InvalidCastException if the node passed in is not a CoreServerNode.
			m_ParentNode = (CoreServerNode )rootNode;
			Title = ConsoleResourceMgr.GetString("tag_asn_AlertsNodeName");

			m_requiredViewPrivileges = viewPrivs;
			m_requiredEditPrivileges = editPrivs;

			// The control receives this page, so it must be built before any refresh or apply
			// call.
			m_AlertsControl = new AlertsPropertiesControl(this);
			Control         = m_AlertsControl;			
		}

		
		///<summary>
		///		To Get Console Snapin 
		///</summary>
		public ConsoleSnapin ConsoleSnapin {
			get {
				ConsoleSnapin result = null;
				// Yields null when the page has no parent node.
				if ( m_ParentNode != null )
					result = m_ParentNode.SnapIn;
				return result;
			}
		}

		
		///<summary>
		///		To Get Core Server Node 
		///</summary>
		internal CoreServerNode CoreServerNode {
			get { return m_ParentNode;}
		}

		#endregion

		#region BaseServerPropertiesPage overrides		

		protected override void ConfigChanged() {
			if ( m_AlertsControl != null ) m_AlertsControl.RefreshData();
		}

		protected override void OnInitialize() {
			base.OnInitialize();
			m_AlertsControl.RefreshData();
		}

		protected override bool OnApply() {
			// Dirty is cleared afterwards, so repeated Apply without new edits writes nothing;
			// returning true never blocks the page.
			if ( Dirty ) m_AlertsControl.ApplyChanges();
			Dirty = false;
			return true;
		}

		protected override bool OnOK() { return OnApply();}

		/// <summary>
		/// Cancel is never refused.
		/// </summary>
		protected override bool QueryCancel() { return true;}

		/// <summary>
		/// Cancel discards unsaved edits by reloading the control from the configuration.
		/// </summary>
		protected override void OnCancel() { m_AlertsControl.RefreshData();}

		protected override void OnDestroy() { base.OnDestroy();}

		#endregion

	}
}
