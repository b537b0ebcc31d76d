/*
 * Shows a fixed dialog that edits database settings in its own DatabasePropertiesControl. On load,
 * that control is built from the parent control's CoreNode and placed in the panel. OK asks the
 * parent to apply the dialog control's values, and Cancel reloads the parent's data before
 * closing.
 */
using System;
using System.Data;
using System.Windows.Forms;
using Obvilix.Common.Services;
using Obvilix.Console.Common;

namespace Obvilix.Console.MMC
{
    internal partial class EditDatabaseProperties : Form
    {
        internal EditDatabaseProperties(ConsoleSnapin snapin, DatabasePropertiesControl parent)
        {
            InitializeComponent();
            m_parent = parent;
            // When the parent raises OnRefresh, the dialog's copy reloads too; HandleRefresh
            // ignores its flag and always passes false.
            m_parent.OnRefresh += new RefreshHandler(HandleRefresh);
            m_consoleSnapin = snapin;
        }

        void HandleRefresh(bool loadServers)
        {
            m_propertiesControl.RefreshData(false);
        }

        #region Attributes
        private ConsoleSnapin m_consoleSnapin;
        private DatabasePropertiesControl m_propertiesControl;
        private DatabasePropertiesControl m_parent;
        #endregion

        #region UI Events

        private void EditDatabaseProperties_Load(object sender, EventArgs e)
        {
            m_propertiesControl = new DatabasePropertiesControl(m_consoleSnapin, m_parent.CoreNode);
            m_propertiesControl.RefreshData(false);
            
            this.Text = ConsoleResourceMgr.GetString("tag_app_ConfigureDatabase_title");
            dbPanel.Controls.Clear();
            dbPanel.Controls.Add(m_propertiesControl);
        }
        #endregion

        private void button_OK_Click(object sender, EventArgs e)
        {
            // Edits live only in m_propertiesControl until this call. A false result keeps the
            // dialog open so the values can be corrected.
            if( m_parent.ApplyChanges(m_propertiesControl) )
            {
                Close();
            }
        }

        private void button_Cancel_Click(object sender, EventArgs e)
        {
            m_parent.RefreshData(false);
            Close();
        }
    }
}
