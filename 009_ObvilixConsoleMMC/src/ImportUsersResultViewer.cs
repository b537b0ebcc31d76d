/*
 * Shows the outcome of a user import in a fixed dialog. The constructor writes the five counts
 * into summary labels through localized format strings. The Load handler then fills a four-column
 * list from the result table and colors each row by its import outcome. The table is only read
 * when the form loads, so it must be complete when passed in.
 */
using System;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using Obvilix.Console.Common;

namespace Obvilix.Console.MMC
{
	public partial class ImportUsersResultViewer : System.Windows.Forms.Form
	{
        private string m_Title = string.Empty;
        private DataTable m_ResultTable;

        public ImportUsersResultViewer(DataTable resultTable, int totalUsers, int usersImportedSuccessfully, int usersFailedToImport, int usersUnchanged, int usersImportedPartially)
		{
			InitializeComponent();

            m_ResultTable = resultTable;
            // Text already holds the caption applied from resources by InitializeComponent; it is
            // reused as the message box title.
            m_Title = this.Text;
            labelTotalUsers.Text = string.Format(ConsoleResourceMgr.GetString("tag_um_ImportTotalCount"), totalUsers);
            labelUsersImportedSuccessfully.Text = string.Format(ConsoleResourceMgr.GetString("tag_um_ImportSuccessCount"), usersImportedSuccessfully);
            labelUsersFailedToImport.Text = string.Format(ConsoleResourceMgr.GetString("tag_um_ImportFailedCount"), usersFailedToImport);
            labelUnchangedUsers.Text = string.Format(ConsoleResourceMgr.GetString("tag_um_ImportUnchangedCount"), usersUnchanged);
            labelUsersImportedPartially.Text = string.Format(ConsoleResourceMgr.GetString("tag_um_ImportPartialCount"), usersImportedPartially);
            this.Text = m_Title;
		}

        private void UsersImportResultViewer_Load(object sender, System.EventArgs e)
        {
            // With no table, a warning is shown and the list stays empty, while the summary counts
            // set in the constructor remain visible.
            if (m_ResultTable == null)
            {
                MessageBox.Show(this, ConsoleResourceMgr.GetString("tag_um_NoResultToShow"), m_Title, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            listViewImportResult.Items.Clear();
            listViewImportResult.ShowItemToolTips = true;

            ListViewItem listItem = null;
            string result = string.Empty;
            // Each row needs at least five columns. Columns 0 to 3 fill the four visible columns.
            // Column 4 holds only the outcome name, which is compared with the EImportResults
            // names to choose the color. An outcome matching none of them keeps the default color.
            foreach (DataRow tableRow in m_ResultTable.Rows)
            {
                listItem = new ListViewItem();
                listItem.Text = tableRow[0].ToString();
                listItem.SubItems.Add(tableRow[1].ToString());
                listItem.SubItems.Add(tableRow[2].ToString());
                listItem.SubItems.Add(tableRow[3].ToString());
                result = tableRow[4].ToString();
                if (result.Equals(EImportResults.UserUnchanged.ToString()))
                {
                    listItem.ForeColor = Color.Black;
                }
                else if (result.Equals(EImportResults.UserImportFailed.ToString()))
                {
                    listItem.ForeColor = Color.Red;
                }
                else if (result.Equals(EImportResults.UserImportSuccedded.ToString()))
                {
                    listItem.ForeColor = Color.Green;
                }
                else if (result.Equals(EImportResults.UserPartiallyImported.ToString()))
                {
                    listItem.ForeColor = Color.OrangeRed;
                }
                listViewImportResult.Items.Add(listItem);
            }
        }
        private void buttonClose_Click(object sender, System.EventArgs e)
        {
            Close();
        }
    }
}
