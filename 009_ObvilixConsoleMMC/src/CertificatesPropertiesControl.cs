/*
 * Provides the control shown inside the certificates property page, whose button opens the export
 * certificate dialog. The owning page passed to the constructor supplies the configuration, client
 * and snap-in on each access, so it must not be null.
 */
using Obvilix.Console.MMC.InternalClasses;
using Obvilix.Console.SDK;
using Obvilix.Common.Services;
using System;
using System.Windows.Forms;

namespace Obvilix.Console.MMC
{
	public partial class CertificatesPropertiesControl : UserControl
	{
		#region Private Data Members

		CertificatesProperties m_OwnerPropertyPage;

		#endregion // Private Data Members

		#region Properties

		CoreConfiguration Configuration
		{
			get
			{
				return m_OwnerPropertyPage.Configuration;
			}
		}

        #endregion // Properties

        #region Constructor

        public CertificatesPropertiesControl( CertificatesProperties ownerPropertyPage)
		{
			InitializeComponent();
			m_OwnerPropertyPage = ownerPropertyPage;
		}

        #endregion // Constructor

        #region Event Handling

        private void btn_ExportCertificate_Click(object sender, EventArgs e)
        {
            // The snap-in may be null if the owning page has no parent node. ShowDialog is modal,
            // so the handler returns only after the dialog closes.
            ExportCertificateDialog exportCertificateDialog = new ExportCertificateDialog(m_OwnerPropertyPage.CoreClient, m_OwnerPropertyPage.ConsoleSnapin);
            exportCertificateDialog.ShowDialog();
        }

        #endregion // Event Handling

        #region Internal Methods

        internal void RefreshData(bool bOnCancel)
		{
            
        }

        #endregion // Internal Methods
    }
}
