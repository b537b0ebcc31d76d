/*
 * Lists every membership user in a checkbox list view, with one row per user and one column per
 * loaded loadin showing the privilege group the user holds there, and lets the operator create,
 * edit, remove, activate, deactivate, filter, export to CSV and import from CSV. The shared state
 * is m_UserAndRolesMap, which maps each user name to a table from product id to role name; it is
 * rebuilt from GetAllUsers by CreateUserAndRolesMap before each listing, filter, export and
 * import, and is read by the list, export, import and edit paths. Column headers keyed by id, with
 * the Loadin kept in each loadin column's Tag, tie the list, the CSV header and the import parser
 * together. CSV header cells carry column ids between parentheses and role cells carry role ids
 * the same way, which is how an exported file is mapped back on import. The search box switches
 * between a gray placeholder and real filter text through m_bIsDefaultSearchText, and that flag is
 * shared by the text, key and mouse handlers.
 */
namespace Obvilix.Console.MMC
{
    using Obvilix.Console.Common;
    using Obvilix.Console.SDK;
    using Obvilix.Common.ServiceInfrastructure;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;

    /// <summary>
    /// Manage users dialog.
    /// </summary>
    public class ManageUsersDlg : CoreForm
    {
        # region Member Variables

        /// <summary>
        /// Connection used for every membership and role call, for the Loadins collection and for
        /// the privilege group lookup; the dialog does not create it and it must be set before
        /// InitializeComponent triggers any handler.
        /// </summary>
        private CoreServiceClient m_coreClient;

        private string m_Title = string.Empty;

        /// <summary>
        /// The four id strings below serve as list view column keys and appear between parentheses
        /// in exported CSV headers; import compares the first four header cells with them exactly
        /// and in this order: active, user, email, password.
        /// </summary>
        private const string m_ActiveColumnId = "{285D8AE5-64A3-44b9-B39C-9EB63F0141ED}";

        private const string m_UserColumnId = "{8949BEDF-DA38-4feb-924A-85E2E1D66174}";

        private const string m_UserEmailId = "{380EC5D4-B9D3-48bd-BCF1-4CE097914728}";

        private const string m_UserPasswordId = "{A064FA1C-B87B-4d1f-8232-F6328BBAEE16}";

        private Font m_DefaultUserOrEmailSearchFont;

        /// <summary>
        /// User name to a Hashtable of product id string to full role name, holding at most one
        /// role per product; CreateUserAndRolesMap replaces it and every user shown or imported is
        /// looked up here.
        /// </summary>
        private Hashtable m_UserAndRolesMap;

        /// <summary>
        /// Attached as the list view's item sorter in the constructor; ColumnClick changes its
        /// column and order, then asks the list to sort.
        /// </summary>
        private ListViewColumnSorter lvwColumnSorter;

        /// <summary>
        /// Placeholder text shown in gray in the search box; while it is shown, the TextChanged
        /// handler treats any change as a request to list all users.
        /// </summary>
        private string m_DefaultUserOrEmailSearchText;

        private string m_ActiveColumnDisplayName = string.Empty;

        private string m_UserColumnDisplayName = string.Empty;

        /// <summary>
        /// Set by a left double click on the list so that the next ItemCheck event keeps the
        /// checkbox state, letting the double click open the edit dialog without toggling
        /// activation.
        /// </summary>
        private bool blItemCheckBlocking;

        /// <summary>
        /// False while the search box shows the placeholder and true while it holds text typed by
        /// the operator; KeyPress sets it to true, InitializeTextBox callers set it back to false.
        /// </summary>
        private bool m_bIsDefaultSearchText = false;

        private Label label_TotalUsers;

        private Button button_CreateUser;

        private Button button_EditUser;

        private Button button_RemoveUser;

        private GroupBox groupBox1;

        private Button button_Close;

        private TextBox textBox_UserOrEmailSearchText;

        private Label label_SearchFor;

        private Button button_ImportUsers;

        private Button button_ExportUsers;

        private ListView listView_UsersAndRoles;

        private LinkLabel linkLabel_Clear;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        # endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ManageUsersDlg"/> class.
        /// </summary>
        /// <param name="coreService">
        /// Core service reference
        /// </param>
        public ManageUsersDlg(CoreServiceClient coreService)
        {
            // The client is stored before InitializeComponent because handlers wired there, and
            // LoadUserAndRoles below, call through it.
            m_coreClient = coreService;
            InitializeComponent();
            m_DefaultUserOrEmailSearchText = ConsoleResourceMgr.GetString("tag_um_DefaultUserOrEmailSearchText");
            m_DefaultUserOrEmailSearchFont = textBox_UserOrEmailSearchText.Font; 
            // The title comes from the designer resources applied in InitializeComponent and is
            // reused as the caption of every message box in this dialog.
            m_Title = this.Text;

            m_ActiveColumnDisplayName = ConsoleResourceMgr.GetString("tag_um_ColumnActive");
            m_UserColumnDisplayName = ConsoleResourceMgr.GetString("tag_um_ColumnUser");

            this.Text = m_Title;

            // Rows are filled before the headers exist; each row gets its subitems in the same
            // order that SetListViewHeaders later adds columns, so the cells still line up.
            LoadUserAndRoles();

            // Puts the gray placeholder into the search box; the flag stays false, which is the
            // placeholder state the search handlers expect.
            InitializeTextBox();

            SetListViewHeaders();

            // The sorter is attached only after the rows are loaded, so the first load keeps the
            // server's order until a column header is clicked.
            lvwColumnSorter = new ListViewColumnSorter();
            this.listView_UsersAndRoles.ListViewItemSorter = lvwColumnSorter;
        }
        #endregion Constructor

        #region Internal Methods
        /// <summary>
        /// Create map for user to role
        /// </summary>
        /// <param name="users">users</param>
        /// <returns>
        /// User and Roles map
        /// </returns>
        internal Hashtable CreateUserAndRolesMap(string[] users)
        {
            // A new table replaces the field each time, so users removed on the server since the
            // last call drop out of the map.
            m_UserAndRolesMap = new Hashtable();
            string strProductId;
            string strRoleId;
            Hashtable map = null;
            foreach (string user in users)
            {
                // One remote role lookup per user; for N users this method makes N calls.
                string[] roles=m_coreClient.RoleManagerProxy.GetRolesForUser(user);
                map = new Hashtable();
                foreach(string role in roles)                
                {
                    strProductId = string.Empty;
                    strRoleId = string.Empty;
                    // Splits the role into product id and group, for example "P1:Admins" gives
                    // product "P1" and group "Admins"; only the product id is used here as the
                    // key.
                    ParseRoleName(role, ref strProductId, ref strRoleId);
                    
                    // A user with two roles for the same product keeps only the first returned;
                    // the stored value is the full role name, which later indexes
                    // AllDefaultPrivilegeGroups.
                    if (!map.ContainsKey(strProductId))
                    {
                        map.Add(strProductId, role);
                    }
                }
                // Hashtable.Add throws if GetAllUsers returns the same name twice.
                m_UserAndRolesMap.Add(user, map);
            }

            return m_UserAndRolesMap;
        }

        # endregion

        # region Private Methods

        /// <summary>
        /// Load users and associated roles
        /// </summary>
        private void LoadUserAndRoles()
        {
            // The count label shows the number of users returned by the server, formatted into the
            // localized count template.
            string[] users = m_coreClient.MembershipManagerProxy.GetAllUsers();
            string strFormat = ConsoleResourceMgr.GetString("tag_um_UsersCount");
            strFormat = String.Format(strFormat, users.Length);
            label_TotalUsers.Text = strFormat;
            // The map must be built before AddUsersInListView, which reads every listed user's
            // entry from it.
            CreateUserAndRolesMap(users);
            AddUsersInListView(users);
        }

        /// <summary>
        /// Set listview headers
        /// </summary>
        private void SetListViewHeaders()
        {
            ColumnHeader columnHeader = new ColumnHeader();
            
            // Columns are cleared first so the method can run more than once without duplicating
            // headers.
            listView_UsersAndRoles.Columns.Clear();
            listView_UsersAndRoles.Columns.Add(m_ActiveColumnId, m_ActiveColumnDisplayName);
            // Each column is added with a key so Columns[key] lookups work; the two fixed columns
            // keep their id string as Tag, while loadin columns keep the Loadin object.
            listView_UsersAndRoles.Columns[m_ActiveColumnId].Tag = m_ActiveColumnId;
            listView_UsersAndRoles.Columns[m_ActiveColumnId].Width = 70;

            listView_UsersAndRoles.Columns.Add(m_UserColumnId, m_UserColumnDisplayName);
            listView_UsersAndRoles.Columns[m_UserColumnId].Tag = m_UserColumnId;
            listView_UsersAndRoles.Columns[m_UserColumnId].Width = 100;

            string strProductId = string.Empty;
            int iCol = 2;
            // Loadin columns follow the two fixed ones in the order of m_coreClient.Loadins;
            // AddUsersInListView and the CSV export walk the same collection, so their cells line
            // up only while that order stays the same.
            foreach (Loadin loadin in m_coreClient.Loadins)
            {
                strProductId = loadin.ProductInfo.ProductId.ToString();
                listView_UsersAndRoles.Columns.Add(strProductId, loadin.ProductInfo.DisplayName);
                // Export reads this Tag back with "as Loadin" to write each product column header,
                // and IsProductCurrentlyLoaded finds the column by its product id key.
                listView_UsersAndRoles.Columns[strProductId].Tag = loadin; 
                listView_UsersAndRoles.Columns[strProductId].Width = 120;
                iCol++;
            }
        }

        /// <summary>
        /// checks if given userName is current console user
        /// </summary>
        /// <param name="userName">User Name</param>
        /// <returns>
        /// Access privilege flag
        /// </returns>
        private bool IsCurrentConsoleUser(string userName)
        {
            // Compares with the service's logged-in user name ignoring case under the current
            // culture, so "Admin" and "admin" count as the same user.
            if (m_coreClient.MembershipManagerProxy.GetLoggedInServiceUserName().Equals(userName, StringComparison.CurrentCultureIgnoreCase))
            {
                // user is current console user
                return true;
            }

            return false;
        }

        /// <summary>
        /// Add user to roles
        /// </summary>
        /// <param name="users">users</param>
        private void AddUsersInListView(string[] users)
        {
            // Rebuilding the rows drops the selection, so Edit and Remove are disabled until the
            // operator selects a row again.
            this.button_EditUser.Enabled = false;
            this.button_RemoveUser.Enabled = false;
            this.listView_UsersAndRoles.Items.Clear();
            ListViewItem listItem = null;
            bool bIsUserDeleted = false;
            foreach (string user in users)
            {
                bIsUserDeleted = false;
                // The item's own text stays empty and only shows the checkbox in the Active
                // column; the user name becomes subitem 1, which GetSelectedUser and ItemChecked
                // read.
                listItem = new ListViewItem();
                
                listItem.SubItems.Add(user);

                foreach (Loadin loadin in m_coreClient.Loadins)
                {
                     string strProductId = loadin.ProductInfo.ProductId.ToString();
                     // Looks the user up in m_UserAndRolesMap, so every name in users must have
                     // been passed to CreateUserAndRolesMap first.
                     string strRoleId = (m_UserAndRolesMap[user] as Hashtable)[strProductId] as string;

                     // A user with no role for the core loadin is deleted from the membership
                     // store on the server here and is left out of the list; the break skips the
                     // remaining loadin columns for that user.
                     if (IsCoreLoadin(strProductId) && string.IsNullOrEmpty(strRoleId))
                     {
                         m_coreClient.MembershipManagerProxy.DeleteUser(user, true);
                         bIsUserDeleted = true;
                         break;
                     }
                     // A dash marks a loadin for which the user holds no role; otherwise the full
                     // role name selects the group whose display name is shown.
                     string strGroupName = "-";
                     if (!string.IsNullOrEmpty(strRoleId))
                     {
                         strGroupName = m_coreClient.AllDefaultPrivilegeGroups[strRoleId].DisplayName;
                     }
                     listItem.SubItems.Add(strGroupName);
                }
                // Active users are checked and inactive ones grayed; the state is set while the
                // item is not yet in the list.
                if (m_coreClient.MembershipManagerProxy.IsActive(user))
                {
                    listItem.Checked = true;
                }
                else
                {
                    listItem.ForeColor = Color.Gray;
                }
                // A user deleted above never gets a row, so the row count can be lower than the
                // number of names passed in.
                if (!bIsUserDeleted)
                {
                    this.listView_UsersAndRoles.Items.Add(listItem);
                }
            }
        }

        /// <summary>
        /// Determines if Group belongs to Core loadin
        /// </summary>
        /// <param name="productId">productId</param>
        /// <returns>
        /// If group belongs to Core loadin
        /// </returns>
        private bool IsCoreLoadin(ProductId productId)
        {
            if (ObvilixCoreConstants.CoreLoadinProductId.Equals(productId))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// String overload used with product ids taken from column keys and CSV files; it builds a
        /// ProductId from the text before comparing with the core loadin id.
        /// </summary>
        private bool IsCoreLoadin(string productId)
        {
            ProductId product = new ProductId(productId);
            if (ObvilixCoreConstants.CoreLoadinProductId.Equals(product))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Parse role name
        /// </summary>
        /// <param name="roleName">roleName</param>
        /// <param name="productId">productId</param>
        /// <param name="groupName">groupName</param>
        private void ParseRoleName(string roleName, ref string productId, ref string groupName)
        {
            // The product id is the text before the first colon and the group is the rest, so
            // "P1:A:B" gives "P1" and "A:B".
            if (roleName.Contains(':'))
            {
                productId = roleName.Substring(0, roleName.IndexOf(':'));
                groupName = roleName.Substring(roleName.IndexOf(':') + 1);
            }
            else
            {
                // A role name without a colon is taken to belong to the core loadin, with the
                // whole name as the group.
                productId = ObvilixCoreConstants.CoreLoadinProductId.ToString();
                groupName = roleName;
            }
        }

        /// <summary>
        /// This method will return the list based on the filter text entered for User or Email
        /// </summary>
        private void FilterListView()
        {
            // The current search box text is the filter; an empty string matches every user
            // because every string starts with "".
            string filterText = this.textBox_UserOrEmailSearchText.Text;
            List<string> filteredUsers = new List<string>();
            // Fetches a fresh user list and rebuilds the role map so the filtered rows reflect the
            // server state, not the last load.
            string[] users = m_coreClient.MembershipManagerProxy.GetAllUsers();
            CreateUserAndRolesMap(users);
            UserInfo userInfo = null;
            foreach (string user in users)
            {
                userInfo = m_coreClient.MembershipManagerProxy.GetUserInfo(user);
                // One GetUserInfo call per user; a user matches when the name or, failing that, a
                // non-null email starts with the filter, ignoring case, so "jo" matches the name
                // "John" or an email beginning with "Jo".
                if (userInfo.Name.StartsWith(filterText, StringComparison.CurrentCultureIgnoreCase))
                {
                    filteredUsers.Add(user);
                }
                else if (userInfo.Email!=null && userInfo.Email.StartsWith(filterText, StringComparison.CurrentCultureIgnoreCase))
                {
                    filteredUsers.Add(user);
                }
            }
            AddUsersInListView(filteredUsers.ToArray());
        }

        /// <summary>
        /// This method initializes the search textbox 
        /// </summary>
        private void InitializeTextBox()
        {
            // Gray text marks the placeholder; KeyPress switches the color to black once the
            // operator starts typing.
            this.textBox_UserOrEmailSearchText.ForeColor = Color.Gray;
            this.textBox_UserOrEmailSearchText.Text = m_DefaultUserOrEmailSearchText;
        }

        /// <summary>
        /// create list from Csv File path
        /// </summary>
        /// <param name="filePath">
        /// File path
        /// </param>
        /// <returns>
        /// True when the file was written
        /// </returns>
        private bool CreateUsersListForCsvFile(string filePath)
        {
            // Writes the header plus one line per user, with values joined by commas; the column
            // array holds the two list-only columns, the email and password columns and one per
            // loadin, so with 3 loadins the list has 5 columns and the array 7 cells.
            StreamWriter writer = new StreamWriter(filePath);
            // Columns = "Active", "User", "Email", "Password " + all loadins

            string[] columns = new string[listView_UsersAndRoles.Columns.Count + 2];

            // Each header cell is a display name followed by its id in parentheses;
            // CreateUserAndRolesMapFromFile reads only the text between the first "(" and the
            // first ")".
            columns[0] = m_ActiveColumnDisplayName + "(" + m_ActiveColumnId + ")";
            columns[1] = m_UserColumnDisplayName + "(" + m_UserColumnId + ")";

            string userEmailRes = ConsoleResourceMgr.GetString("tag_um_ColumnEmail");
            // The email and password headers come from localized format strings with the id as
            // argument; for import to accept the file, those strings must put the id in
            // parentheses after some text.
            columns[2] = string.Format(userEmailRes, m_UserEmailId);

            string userPasswordRes = ConsoleResourceMgr.GetString("tag_um_ColumnPassword");
            columns[3] = string.Format(userPasswordRes, m_UserPasswordId);

            // Starts at list column 2 so that only loadin columns, whose Tag is a Loadin, are
            // read; list column i becomes CSV column i + 2.
            for (int iCol = 2; iCol < listView_UsersAndRoles.Columns.Count; iCol++)
            {
                Loadin loadin = listView_UsersAndRoles.Columns[iCol].Tag as Loadin;
                columns[iCol + 2] = loadin.ProductInfo.DisplayName + "(" + loadin.ProductInfo.ProductId.ToString() + ")";
            }
            writer.WriteLine(String.Join(",", columns));
            // The exported users come from a fresh GetAllUsers call, not from the rows shown, so a
            // filter in the search box does not limit the export.
            string[] users = m_coreClient.MembershipManagerProxy.GetAllUsers();
            CreateUserAndRolesMap(users);
            UserInfo userInfo = null;
            foreach (string user in users)
            {
                // Written as the literal True or False, which are the only values the import
                // accepts for this column.
                if (m_coreClient.MembershipManagerProxy.IsActive(user))
                {
                    columns[0] = "True";
                }
                else
                {
                    columns[0] = "False";
                }
                // The same array is reused for every line; each cell is overwritten on each pass
                // so no value carries over from the previous user.
                columns[1] = user;
                
                // To fetch user's email
                userInfo = m_coreClient.MembershipManagerProxy.GetUserInfo(user);
                columns[2] = userInfo.Email;

                // We won't insert user's password into csv file
                columns[3] = string.Empty;
                // Role cells start at CSV column 4, after active, user, email and password, and
                // follow the Loadins order used for the header.
                int iCol = 4;
                foreach (Loadin loadin in m_coreClient.Loadins)
                {
                    string strProductId = loadin.ProductInfo.ProductId.ToString();
                    // Reads from the map rebuilt just above, so each exported user has an entry.
                    string strRoleId = (m_UserAndRolesMap[user] as Hashtable)[strProductId] as string;
                    string displayName = string.Empty;
                    if (!string.IsNullOrEmpty(strRoleId))
                    {
                        displayName = m_coreClient.AllDefaultPrivilegeGroups[strRoleId].DisplayName;
                        // Written as the group display name with the full role name in
                        // parentheses; import keeps only the part between the parentheses as the
                        // role id.
                        columns[iCol] = displayName + "(" + strRoleId + ")";
                    }
                    else
                    {
                        columns[iCol] = string.Empty;
                    }
                    iCol++;
                }
                
                // The password cell is always empty, so a re-imported row for a user that does not
                // exist yet fails ValidatePassword unless a password is filled in.
                writer.WriteLine(String.Join(",", columns));
            }

            writer.Close();

            return true;
        }

        /// <summary>
        /// Export users
        /// </summary>
        private void ExportUsers()
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            // The filter and default file name come from localized resources, and overwriting an
            // existing file asks for confirmation first.
            saveFileDialog.DefaultExt = "csv";
            saveFileDialog.Filter = ConsoleResourceMgr.GetString("tag_um_CsvFileFilter");
            saveFileDialog.FileName = ConsoleResourceMgr.GetString("tag_um_DefaultExportFileName");
            saveFileDialog.AddExtension = true;
            saveFileDialog.OverwritePrompt = true;
            saveFileDialog.ValidateNames = true;

            try
            {
                if (saveFileDialog.ShowDialog(this) == DialogResult.OK)
                {
                    // The extension test is exact and case sensitive, so a file named with ".CSV"
                    // is refused with the invalid format message.
                    string extension = Path.GetExtension(saveFileDialog.FileName);
                    if (".csv".Equals(extension))
                    {
                        // CreateUsersListForCsvFile returns true whenever it finishes; any
                        // exception while writing goes to the catch below instead of the success
                        // message.
                        if (CreateUsersListForCsvFile(saveFileDialog.FileName))
                        {
                            MessageBox.Show(this, ConsoleResourceMgr.GetString("tag_um_ExportSuccessful"), m_Title, MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                    }
                    else
                    {
                        MessageBox.Show(this, ConsoleResourceMgr.GetString("tag_um_InvalidExportFormat"), m_Title, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception from the dialog or the writer is shown with its message inserted
                // into the localized export failure text.
                string error = String.Format(ConsoleResourceMgr.GetString("tag_um_ExportFailed"), e.Message);
                MessageBox.Show(this, error, m_Title, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Import users
        /// </summary>
        private void ImportUsers()
        {
            OpenFileDialog browseFileDlg = new OpenFileDialog();
            browseFileDlg.DefaultExt = "csv";
            browseFileDlg.Filter = ConsoleResourceMgr.GetString("tag_um_CsvFileFilter");
            browseFileDlg.AddExtension = true;
            browseFileDlg.ValidateNames = true;
            // The chosen file must exist, so the import path only opens files the dialog has
            // checked.
            browseFileDlg.CheckFileExists = true;

            try
            {
                if (browseFileDlg.ShowDialog(this) == DialogResult.OK)
                {
                    string extension = Path.GetExtension(browseFileDlg.FileName);
                    // As with export, only an exact lowercase ".csv" extension is accepted; other
                    // names return early with an error.
                    if (".csv".Equals(extension))
                    {
                        // The list is reloaded only when the import ran; a rejected file header or
                        // an empty file leaves the current rows as they were.
                        if (ImportUsersListFromCsvFile(browseFileDlg.FileName))
                        {
                            LoadUserAndRoles();
                        }
                    }
                    else
                    {
                        MessageBox.Show(this, ConsoleResourceMgr.GetString("tag_um_InvalidImportFormat"), m_Title, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                }

                // Reached after a finished import or a cancelled dialog; the list may have been
                // rebuilt, so Edit and Remove start disabled.
                button_EditUser.Enabled = false;
                button_RemoveUser.Enabled = false;
            }
            catch (Exception e)
            {
                string error = String.Format(ConsoleResourceMgr.GetString("tag_um_ImportFailed"), e.Message);
                MessageBox.Show(this, error, m_Title, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Get current role id if user has already belongs to given product
        /// </summary>
        /// <param name="userName">userName</param>
        /// <param name="productId">productId</param>
        /// <returns>
        /// Role id
        /// </returns>
        private string GetCurrentRoleForProductAndUser(string userName, string productId)
        {
            // Returns null when the user has no role for that product, which AddUserToRoles treats
            // as a free slot.
            Hashtable productAndRolesMap = m_UserAndRolesMap[userName] as Hashtable;
            if (!productAndRolesMap.ContainsKey(productId))
            {
                return null;
            }
            return productAndRolesMap[productId] as string;
        }

        /// <summary>
        /// Determines if a product is currently loaded
        /// </summary>
        /// <param name="productId">productId</param>
        /// <returns></returns>
        private bool IsProductCurrentlyLoaded(string productId)
        {
            // A product counts as loaded when the list has a column keyed by its id, which
            // SetListViewHeaders creates for each loadin.
            if (this.listView_UsersAndRoles.Columns[productId] != null)
            {
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Import users from Csv File path
        /// </summary>
        /// <param name="filePath">
        /// File path
        /// </param>
        /// <returns>
        /// True when the file was imported
        /// </returns>
        private bool ImportUsersListFromCsvFile(string filePath)
        {
            // A null result means the parser has already shown its own error, so this method
            // reports nothing further and returns false.
            Hashtable userInfoRolesMapFromFile = CreateUserAndRolesMapFromFile(filePath);
            if (userInfoRolesMapFromFile == null)
            {
                return false;
            }

            // Localized labels for the four outcomes; AddUserToRoles copies one of them into
            // importResult for each user.
            string resultSuccess = ConsoleResourceMgr.GetString("tag_um_ResultSuccess");
            string resultFailed = ConsoleResourceMgr.GetString("tag_um_ResultFailed");
            string resultUnchanged = ConsoleResourceMgr.GetString("tag_um_ResultUnchanged");
            string resultPartiallyImported = ConsoleResourceMgr.GetString("tag_um_ResultPartiallyImported");

            Hashtable productAndRolesMap = null;
            string importResult = string.Empty;
            string failureReason = string.Empty;

            // Collects one row per user in the file for ImportUsersResultViewer, with the outcome
            // enum stored in the hidden last column.
            DataTable dataTable = new DataTable("ImportResult");
            int successCnt = 0;
            int failCnt = 0;
            int unchangedCnt = 0;
            int usersImportedPartially = 0;
            // Row numbers start at 1 and follow Hashtable enumeration order, which is not
            // necessarily the order of lines in the file.
            int iRow = 1;

            // Add columns
            dataTable.Columns.Add("Index");
            dataTable.Columns.Add("UserName");
            dataTable.Columns.Add("ImportResult");
            dataTable.Columns.Add("FailureReason");
            dataTable.Columns.Add("CurrentResult_Hidden");

            UserInfo userInfo = null;
		    EImportResults importState=EImportResults.UserImportFailed;
			
            // Each key is a UserInfo built from one CSV row, and its value is that row's table of
            // product id to role id.
            foreach (object temp in userInfoRolesMapFromFile.Keys)
            {
                userInfo = temp as UserInfo;
                productAndRolesMap = userInfoRolesMapFromFile[userInfo] as Hashtable;
                
                // A user counts as existing when the name is a key in m_UserAndRolesMap. That map
                // holds every user from the last full user list, because it is always built from
                // GetAllUsers.
                if (m_UserAndRolesMap.ContainsKey(userInfo.Name))
                {
                    // we need to update user's information with the inforamtion present in the File
                    failureReason = string.Empty;
                    // Existing users are never created or validated again; only roles for products
                    // where they hold none yet can be added.
                    AddUserToRoles(false, resultSuccess, resultFailed, resultUnchanged, resultPartiallyImported, productAndRolesMap, ref importResult, ref failureReason, ref successCnt, ref failCnt, ref unchangedCnt, ref usersImportedPartially, ref importState, userInfo);
                }
                else
                {
                    // Create new user with given information
                    failureReason = string.Empty;
                    // New users must pass the user name, password and email checks; the password
                    // read from the CSV is carried in PasswordQuestion.
                    if (!ValidateUserInfo(userInfo.Name, userInfo.Email, userInfo.PasswordQuestion, out failureReason))
                    {
                        importResult = resultFailed;
                        failCnt++;
						importState=EImportResults.UserImportFailed;
                        dataTable.Rows.Add(new object[] { iRow.ToString(), userInfo.Name, importResult, failureReason, importState });
                        iRow++;
                        continue;
                    }
                    
                    // The result of CreateUser is not used; the UserExists check that follows
                    // decides whether creation worked.
                    m_coreClient.MembershipManagerProxy.CreateUser(userInfo.Name, userInfo.PasswordQuestion, userInfo.Email, "Reserved", "Reserved" ,userInfo.IsApproved);
                    // If the user still does not exist the row is marked failed and no roles are
                    // attempted.
                    if (!m_coreClient.MembershipManagerProxy.UserExists(userInfo.Name))
                    {
                        failureReason = String.Format(ConsoleResourceMgr.GetString("tag_um_UnableToCreateUser"), userInfo.Name);
                        importResult = resultFailed;
                        failCnt++;
						importState=EImportResults.UserImportFailed;
                        dataTable.Rows.Add(new object[] { iRow.ToString(), userInfo.Name, importResult, failureReason, importState });
                        iRow++;
                        continue;
                    }
                    // Passes true so every product in the row is treated as free; if no core
                    // loadin role ends up assigned, AddUserToRoles deletes the user it just
                    // created.
                    AddUserToRoles(true, resultSuccess, resultFailed, resultUnchanged, resultPartiallyImported, productAndRolesMap, ref importResult, ref failureReason, ref successCnt, ref failCnt, ref unchangedCnt, ref usersImportedPartially, ref importState, userInfo);
                }
                // One result row per user; the failure paths above add their own row and skip this
                // one with continue.
                dataTable.Rows.Add(new object[] { iRow.ToString(), userInfo.Name, importResult, failureReason, importState });
                iRow++;
            }

            // The total passed is the number of users read from the file, which equals the sum of
            // the four counters since each user lands in exactly one of them.
            ImportUsersResultViewer importUsersResultViewer = new ImportUsersResultViewer(dataTable, userInfoRolesMapFromFile.Count, successCnt, failCnt, unchangedCnt, usersImportedPartially);
            importUsersResultViewer.ShowDialog(this);
            return true;
        }

        /// <summary>
        /// Add User to roles
        /// </summary>
        /// <param name="bIsNewUser">bIsNewUser</param>
        /// <param name="strResultSuccess">strResultSuccess</param>
        /// <param name="strResultFailed">strResultFailed</param>
        /// <param name="strResultUnchanged">strResultUnchanged</param>
        /// <param name="strResultPartiallyImported">strResultPartiallyImported</param>
        /// <param name="productAndRolesMap">productAndRolesMap</param>
        /// <param name="importResult">importResult</param>
        /// <param name="failureReason">failureReason</param>
        /// <param name="successCount">successCount</param>
        /// <param name="failureCount">failureCount</param>
        /// <param name="unchangedCount">unchangedCount</param>
        /// <param name="usersImportedPartially">usersImportedPartially</param>
        /// <param name="currentImportState">currentImportState</param>
        /// <param name="userInfo">userInfo</param>
        private void AddUserToRoles(bool bIsNewUser, string strResultSuccess, string strResultFailed, string strResultUnchanged, string strResultPartiallyImported, Hashtable productAndRolesMap, ref string importResult, ref string failureReason, ref int successCount, ref int failureCount, ref int unchangedCount, ref int usersImportedPartially, ref EImportResults currentImportState, UserInfo userInfo)
        {
            // bIsChanged records that at least one role was added and bIsAnyCoreLoadinModified
            // that one of them was for the core loadin; together with failureReason they decide
            // the outcome at the end.
            bool bIsChanged = false;
            string strRoleId = string.Empty;
            bool bIsAnyCoreLoadinModified = false;
            // Products in the row that have no column in the list are skipped silently, as are
            // products where an existing user already holds a role.
            foreach (string productId in productAndRolesMap.Keys)
            {
                // Check if user is already assigned some role to given loadin
                // we need to exclude found key types
                if (!bIsNewUser)
                {
                    // For an existing user a current role blocks the import for that product, so a
                    // file naming a different group there leaves the user's role unchanged.
                    strRoleId = GetCurrentRoleForProductAndUser(userInfo.Name, productId);
                }
                // For a new user strRoleId is never assigned and stays empty, so every loaded
                // product in the row is tried.
                if (string.IsNullOrEmpty(strRoleId) && IsProductCurrentlyLoaded(productId))
                {
                    string strNewRoleId = productAndRolesMap[productId] as string;
                    if (!string.IsNullOrEmpty(strNewRoleId))
                    {
                        // A role id that the role manager does not know adds a message to
                        // failureReason, comma separated after any earlier one, and the loop moves
                        // on to the next product.
                        if (!m_coreClient.RoleManagerProxy.RoleExists(strNewRoleId))
                        {
                            // Add failure reason role doesn't exist
                            if (!string.IsNullOrEmpty(failureReason))
                            {
                                failureReason = failureReason + ", ";
                            }
                            failureReason = failureReason + String.Format(ConsoleResourceMgr.GetString("tag_um_RoleDoesNotExists"), strNewRoleId);
                        }
                        else
                        {
                            // The full role id from the file is passed unchanged to AddUserToRole.
                            m_coreClient.RoleManagerProxy.AddUserToRole(userInfo.Name, strNewRoleId);
                            bIsChanged = true;
                            // Records a core loadin assignment; without one a newly created user
                            // is removed below.
                            if (IsCoreLoadin(productId))
                            {
                                bIsAnyCoreLoadinModified = true;
                            }
                        }
                    }
                }
            }
            // If user is not assigned any role to core loadin, than remove user
            if (bIsNewUser && !bIsAnyCoreLoadinModified)
            {
                // The listing deletes users with no core role, so a new user is removed here
                // rather than kept without one, and counted as failed with a fixed reason that
                // replaces any earlier messages.
                m_coreClient.MembershipManagerProxy.DeleteUser(userInfo.Name, true);

                failureReason = ConsoleResourceMgr.GetString("tag_um_UserHasNoRoleForFcc");
                importResult = strResultFailed;
                failureCount++;
                currentImportState=EImportResults.UserImportFailed;
                return;
            }
            
            // Outcome rules, for example: one role added and one role id not found gives partially
            // imported; only missing roles gives failed; only additions gives success; nothing to
            // add gives unchanged.
            if (!string.IsNullOrEmpty(failureReason) && bIsChanged)
            {
                // Result is partial
                importResult = strResultPartiallyImported;
                usersImportedPartially++;
                currentImportState=EImportResults.UserPartiallyImported;
            }
            else if (!string.IsNullOrEmpty(failureReason))
            {
                // Result is Failed
                importResult = strResultFailed;
                failureCount++;
                currentImportState=EImportResults.UserImportFailed;
            }
            else if (bIsChanged)
            {
                // Result is success
                importResult = strResultSuccess;
                successCount++;
                currentImportState=EImportResults.UserImportSuccedded;
            }
            else
            {
                importResult = strResultUnchanged;
                unchangedCount++;
                currentImportState=EImportResults.UserUnchanged;
            }
        }

        /// <summary>
        /// Create user to roles map from file
        /// </summary>
        /// <param name="filePath">filePath</param>
        /// <returns>
        /// user role map
        /// </returns>
        private Hashtable CreateUserAndRolesMapFromFile(string filePath)
        {
            // Reads the header line, checks it, then builds a UserInfo and a product to role table
            // for each valid data line.
            StreamReader reader = new StreamReader(filePath);
            if(reader == null)
            {
                return null; 
            }
            string line = reader.ReadLine();
            
            // An empty file or blank first line is reported as a missing header and yields null.
            if (string.IsNullOrEmpty(line))
            {
                MessageBox.Show(this, ConsoleResourceMgr.GetString("tag_um_ColumnsHeaderNotPresent"), ConsoleResourceMgr.GetString("tag_ErrorMsgBoxTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                reader.Close();
                return null;
            }
            // Fields are split on every comma with no quoting, so a value that itself contains a
            // comma shifts the columns after it.
            char[] splitter = { ',' };

            string[] stringArray = line.Split(splitter);
            string[] fieldSequence = new string[stringArray.Length];
            string misc = string.Empty;
            string unparsedData = string.Empty;
            bool bInvalidHeader = false;
            
            for(int count=0; count < stringArray.Length; count++)
            {
                bInvalidHeader = false;
                unparsedData = stringArray[count];
                // misc is the label before "(" and only has to be non-empty; a header cell with no
                // "(" throws here and the exception reaches the catch in ImportUsers.
                misc = unparsedData.Substring(0, unparsedData.IndexOf('('));
                // Keeps only the id between the first "(" and the first ")", so "User(X)" becomes
                // "X"; this id replaces the cell and later drives the per-row switch.
                stringArray[count] = unparsedData.Substring(unparsedData.IndexOf('(') + 1, unparsedData.IndexOf(')') - unparsedData.IndexOf('(') - 1);
                // Only the first four ids are checked against the constants; cells from index 4 on
                // are taken as product ids without any check.
                switch (count)
                {
                    case 0:
                        if (!m_ActiveColumnId.Equals(stringArray[count]))
                        {
                            bInvalidHeader = true;
                        }
                        break;
                    case 1:
                        if (!m_UserColumnId.Equals(stringArray[count]))
                        {
                            bInvalidHeader = true;
                        }
                        break;
                    case 2:
                        if (!m_UserEmailId.Equals(stringArray[count]))
                        {
                            bInvalidHeader = true;
                        }
                        break;
                    case 3:
                        if (!m_UserPasswordId.Equals(stringArray[count]))
                        {
                            bInvalidHeader = true;
                        }
                        break;
                }

                // Any mismatch or empty part stops the import, closes the file and reports the
                // header column as count + 1 so the message counts from 1.
                if (bInvalidHeader || string.IsNullOrEmpty(unparsedData) || string.IsNullOrEmpty(stringArray[count]) || string.IsNullOrEmpty(misc))
                {
                    // report error and return
                    reader.Close();
                    string error = String.Format(ConsoleResourceMgr.GetString("tag_um_InvalidColumnHeader"), count + 1);
                    MessageBox.Show(this, error, ConsoleResourceMgr.GetString("tag_ErrorMsgBoxTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return null;
                }
            }

            // fieldSequence now holds one id per header cell, used by position to pick the
            // handling for each cell of a data row.
            fieldSequence = stringArray;

            bool active = false;
            string user = string.Empty;
            string email = string.Empty;
            string password = string.Empty;

            UserInfo userInfo = null;
            Hashtable userRolesMap = new Hashtable();
            Hashtable productAndRolesMap = new Hashtable();
            int iIndex=0;
            
            // Blank lines are skipped; every other line is parsed until the end of the stream.
            while (!reader.EndOfStream)
            {
                line = reader.ReadLine();
                if (!string.IsNullOrEmpty(line))
                {
                    // Each row gets a new product to role table so roles from one user never
                    // appear under another.
                    stringArray = line.Split(splitter);
                    productAndRolesMap = new Hashtable();
                    bool bValid = true;
                    iIndex=0;
                    foreach (string data in stringArray)
                    {
                         // The id of the header column at the same position chooses how the cell
                         // is read; the case labels are the four id constants.
                         switch (fieldSequence[iIndex])
                        {
                            case m_ActiveColumnId:
                            {
                                // Only True or False, in any letter case, are accepted; any other
                                // value marks the whole row invalid and it is skipped.
                                if ("False".Equals(data, StringComparison.CurrentCultureIgnoreCase))
                                {
                                    active = false;
                                }
                                else if ("True".Equals(data, StringComparison.CurrentCultureIgnoreCase))
                                {
                                    active = true;
                                }
                                else
                                {
                                    bValid = false;
                                }
                                break;
                            }
                            case m_UserColumnId:
                            {
                                user = data;
                                break;
                            }
                            case m_UserEmailId:
                            {
                                email = data;
                                break;
                            }
                            case m_UserPasswordId:
                            {
                                password = data;
                                break;
                            }
                            default:
                            {
                                // An empty role cell adds nothing, so that product is left out of
                                // the user's table.
                                if (!string.IsNullOrEmpty(data))
                                {
                                    // Takes the text between the first "(" and the first ")" as
                                    // the role id, so an exported cell "Admins(P1:Admins)" gives
                                    // "P1:Admins".
                                    string roleId = data.Substring(data.IndexOf('(') + 1, data.IndexOf(')') - data.IndexOf('(') - 1);
                                    productAndRolesMap.Add(fieldSequence[iIndex], roleId);
                                }
                                break;
                            }
                        }
                        if (!bValid)
                        {
                            break;
                        }
                        iIndex++;
                    }
                    // Invalid rows are dropped with no message; only the rows that parse appear in
                    // the result.
                    if (!bValid)
                    {
                        continue;
                    }
                    // The password read from the file is passed as the third argument, which
                    // ImportUsersListFromCsvFile later reads through PasswordQuestion.
                    userInfo = new UserInfo(user, email, password, active, !active);
                    userRolesMap.Add(userInfo, productAndRolesMap);
                }
            }
            reader.Close();
            // A file with a valid header but no usable rows shows the no users message and yields
            // null, so the import stops without changes.
            if (userRolesMap.Count == 0)
            {
                MessageBox.Show(this, ConsoleResourceMgr.GetString("tag_um_NoUsersFoundInImport"), ConsoleResourceMgr.GetString("tag_ErrorMsgBoxTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }
            return userRolesMap;
        }

        /// <summary>
        /// Get selected user
        /// </summary>
        /// <returns>
        /// User name
        /// </returns>
        private string GetSelectedUser()
        {
            string userToEdit = string.Empty;
            // Reads the first selected item; the list is single-select, and callers check for a
            // selection before calling.
            ListViewItem selectedItem = this.listView_UsersAndRoles.SelectedItems[0];
            if (selectedItem == null)
            {
                return null;
            }
            return selectedItem.SubItems[1].Text;
        }

       /// <summary>
       /// Returns keyboard focus to the selected row after a dialog or message box closes, and does
       /// nothing when no row is selected.
       /// </summary>
       private void SetFocusToSelectedItem()
       {
        // The selection can be empty after a reload, which is why both null and count are checked
        // before focusing.
        if (listView_UsersAndRoles.SelectedItems != null && listView_UsersAndRoles.SelectedItems.Count > 0)
            {
                listView_UsersAndRoles.Focus();
                listView_UsersAndRoles.SelectedItems[0].Focused = true;
            }
       }

        #endregion Private Methods

        #region Private Event Handlers

        /// <summary>
        /// Handle create user click event
        /// </summary>
        /// <param name="sender">
        /// Caller
        /// </param>
        /// <param name="e">
        /// EventArgs
        /// </param>
        private void button_CreateUser_Click(object sender, EventArgs e)
        {
            // The create dialog does its own work through the same client; this handler only
            // decides whether the list must be rebuilt.
            CreateEditUserDlg createUserDlg = new CreateEditUserDlg(CreateOrEditConfiguration.CreateUser, m_coreClient);
            createUserDlg.ShowDialog(this);
            // A reload lists all users, so the search box is reset to the placeholder first to
            // match what is shown.
            if(createUserDlg.IsReloadUsersListRequired)
            {
                InitializeTextBox();
                LoadUserAndRoles();
                button_EditUser.Enabled = false;
                button_RemoveUser.Enabled = false;
            }
            else
            {
                SetFocusToSelectedItem();
            }
        }

        /// <summary>
        /// Handle edit button click
        /// </summary>
        /// <param name="sender">Caller</param>
        /// <param name="e">EventArgs</param>
        private void button_EditUser_Click(object sender, EventArgs e)
        {
            // Edit needs a selected row; with none, a warning is shown and no dialog opens.
            if (this.listView_UsersAndRoles.SelectedItems == null || this.listView_UsersAndRoles.SelectedItems.Count == 0)
            {
                MessageBox.Show(this, ConsoleResourceMgr.GetString("tag_um_SelectUserToEdit"), m_Title, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            EditUser();
        }

        /// <summary>
        /// Handle users list filter change
        /// </summary>
        /// <param name="sender">Caller</param>
        /// <param name="e">EventArgs</param>
        private void textBox_UserOrEmailSearchText_TextChanged(object sender, EventArgs e)
        {
            // Text emptied while the operator was typing, for example by the Clear link, restores
            // the placeholder and the placeholder state.
            if(string.IsNullOrEmpty(this.textBox_UserOrEmailSearchText.Text) && this.m_bIsDefaultSearchText)
            {
                InitializeTextBox();
                m_bIsDefaultSearchText = false;
            }
            // Default text is displayed
            if (!this.m_bIsDefaultSearchText && !string.IsNullOrEmpty(this.textBox_UserOrEmailSearchText.Text))
            {
                // Placeholder state: any change puts the placeholder text back and lists every
                // user unfiltered.
                this.textBox_UserOrEmailSearchText.Text = m_DefaultUserOrEmailSearchText;
                string[] users = m_coreClient.MembershipManagerProxy.GetAllUsers();
                CreateUserAndRolesMap(users);
                AddUsersInListView(users);
            }
            else
            {
                // Typing state: the list is filtered by the current text, and an empty text lists
                // every user.
                FilterListView();
            }
        }

        /// <summary>
        /// Handle users list keydown
        /// </summary>
        /// <param name="sender">Caller</param>
        /// <param name="e">KeyPressEventArgs</param>
        private void textBox_UserOrEmailSearchText_KeyPress(object sender, KeyPressEventArgs e)
        {
            // The text is default i.e 'Type a user name or email to filter'
            // and user is trying to type something
            if (!this.m_bIsDefaultSearchText && !string.IsNullOrEmpty(this.textBox_UserOrEmailSearchText.Text))
            {
                // First key press over the placeholder: the placeholder is cleared before the
                // typed character is inserted, so the character becomes the start of the filter.
                this.textBox_UserOrEmailSearchText.ForeColor = Color.Black;
                this.textBox_UserOrEmailSearchText.Text = string.Empty;
                m_bIsDefaultSearchText = true;
            }
            else if (this.m_bIsDefaultSearchText && string.IsNullOrEmpty(this.textBox_UserOrEmailSearchText.Text))
            {
                // The box was emptied while typing, so the placeholder and the gray color come
                // back.
                InitializeTextBox();
                m_bIsDefaultSearchText = false;
            }
        }

        /// <summary>
        /// Handle search box mouse up
        /// </summary>
        /// <param name="sender">Caller</param>
        /// <param name="e">MouseEventArgs</param>
        private void textBox_UserOrEmailSearchText_MouseUp(object sender, MouseEventArgs e)
        {
            // While the placeholder is shown the caret is kept at the start with nothing selected,
            // so a click cannot select part of the placeholder.
            if (!m_bIsDefaultSearchText)
            {
                this.textBox_UserOrEmailSearchText.SelectionStart = 0;
                this.textBox_UserOrEmailSearchText.SelectionLength = 0;
            }
        }

        /// <summary>
        /// Handle search box key down
        /// </summary>
        /// <param name="sender">Caller</param>
        /// <param name="e">KeyEventArgs</param>
        private void textBox_UserOrEmailSearchText_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape and Return never reach the text box, so they neither change the filter nor
            // insert anything.
            if ((e.KeyCode == Keys.Escape) || (e.KeyCode == Keys.Return) || (e.KeyCode == Keys.Return))
            {
                e.SuppressKeyPress = true;
                return;
            }

            bool bIsControlKey = false;

            // Delete, Backspace, the arrow keys, Home and End are grouped as keys that could edit
            // or move within the placeholder.
            if ((e.KeyCode == Keys.Delete) || (e.KeyCode == Keys.Left) || (e.KeyCode == Keys.Up) || (e.KeyCode == Keys.Right) || (e.KeyCode == Keys.Down) || (e.KeyCode == Keys.Back) || (e.KeyCode == Keys.Home) || (e.KeyCode == Keys.End))
            {
                bIsControlKey = true;
            }
            // We don't want user to have control on search box when default text is displayed to him
            // Ignore keys like Backspace, Delete and other navigation arrows
            if (!m_bIsDefaultSearchText && bIsControlKey)
            {
                // Suppressed only while the placeholder is shown; once the operator is typing
                // these keys work normally.
                e.SuppressKeyPress = true;
            }
        }

        /// <summary>
        /// Handle search box mouse down
        /// </summary>
        /// <param name="sender">Caller</param>
        /// <param name="e">MouseEventArgs</param>
        private void textBox_UserOrEmailSearchText_MouseDown(object sender, MouseEventArgs e)
        {
            // Same handling as MouseUp: keeps the caret at the start of the placeholder with no
            // selection.
            if (!m_bIsDefaultSearchText)
            {
                this.textBox_UserOrEmailSearchText.SelectionStart = 0;
                this.textBox_UserOrEmailSearchText.SelectionLength = 0;
            }
        }

        /// <summary>
        /// Handle remove user
        /// </summary>
        /// <param name="sender">Caller</param>
        /// <param name="e">EventArgs</param>
        private void button_RemoveUser_Click(object sender, EventArgs e)
        {
            // Remove needs a selected row; with none, a warning is shown and nothing is deleted.
            if (this.listView_UsersAndRoles.SelectedItems == null || this.listView_UsersAndRoles.SelectedItems.Count == 0)
            {
                MessageBox.Show(this, ConsoleResourceMgr.GetString("tag_um_SelectUserToRemove"), m_Title, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            if (listView_UsersAndRoles.SelectedItems[0] == null)
            {
                return;
            }

            // The name comes from subitem 1 of the selected row, which AddUsersInListView fills
            // with the user name.
            string user = GetSelectedUser();
            
            if (string.IsNullOrEmpty(user))
            {
                return;
            }

            // Confirmation comes before the logged-in user check, so declining returns without
            // that check being made.
            string msg = String.Format(ConsoleResourceMgr.GetString("tag_um_ConfirmUserDelete"), user);
            if (DialogResult.No == MessageBox.Show(this, msg, m_Title, MessageBoxButtons.YesNo, MessageBoxIcon.Warning))
            {
                SetFocusToSelectedItem();
                return;
            }
            // The user the console is logged in as cannot be deleted, compared ignoring case.
            if (IsCurrentConsoleUser(user))
            {
                MessageBox.Show(this, ConsoleResourceMgr.GetString("tag_um_CannotDeleteLoginUser"), m_Title, MessageBoxButtons.OK, MessageBoxIcon.Error);
                SetFocusToSelectedItem();
                return;
            }

            // The list is reloaded only when the server reports the delete worked; either way the
            // selection is treated as gone and both buttons are disabled.
            if (m_coreClient.MembershipManagerProxy.DeleteUser(user, true))
            {
                LoadUserAndRoles();
            }

            this.button_EditUser.Enabled = false;
            this.button_RemoveUser.Enabled = false;
        }

        /// <summary>
        /// Handle close event
        /// </summary>
        /// <param name="sender">Caller</param>
        /// <param name="e">EventArgs</param>
        private void button_Close_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Handle item check status change
        /// </summary>
        /// <param name="sender">Caller</param>
        /// <param name="e">ItemCheckEventArgs</param>
        private void listView_UsersAndRoles_ItemChecked(object sender, ItemCheckedEventArgs e)
        {            
            // Skips changes made while no item is focused, so only state changes on a focused list
            // reach the server.
            if(this.listView_UsersAndRoles.FocusedItem == null)
            {
                return;
            }
            // Subitem 1 holds the user name, as set in AddUsersInListView.
            string strUserName = e.Item.SubItems[1].Text;
            if (string.IsNullOrEmpty(strUserName))
            {
                return;
            }
            // The logged-in user cannot be deactivated; unchecking that user's row shows an error
            // and checks it again, and re-checking it changes nothing on the server.
            if (IsCurrentConsoleUser(strUserName))
            {
                //Check if user is trying to deactivate
                if (!e.Item.Checked)
                {
                    MessageBox.Show(this, ConsoleResourceMgr.GetString("tag_um_CannotDeactivateLoginUser"), m_Title, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    //Check back.
                    e.Item.Checked = true;
                }
                return;
            }
            // Activation needs no confirmation, so result stays OK; deactivation asks with OK and
            // Cancel.
            DialogResult result = DialogResult.OK;
            if (!e.Item.Checked)
            {
                string warning = String.Format(ConsoleResourceMgr.GetString("tag_deactivate_user_warning"), strUserName);
                result = MessageBox.Show(this, warning, m_Title, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
            }
            if (result == DialogResult.OK)
            {
                // The gray or black color follows the new state only when SetActive reports it
                // worked.
                if (m_coreClient.MembershipManagerProxy.SetActive(strUserName, e.Item.Checked))
                {
                    if (e.Item.Checked)
                    {
                        e.Item.ForeColor = Color.Black;
                    }
                    else
                    {
                        e.Item.ForeColor = Color.Gray;
                    }
                }
            }
            else
            {
                // Cancel puts the check back; that change raises this handler again with the item
                // checked, which calls SetActive with true.
                e.Item.Checked = true;
            }
        }
        
        /// <summary>
        /// Update buttons according to index change
        /// </summary>
        /// <param name="sender">Caller</param>
        /// <param name="e">EventArgs</param>
        private void listView_UsersAndRoles_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Only acts while the list has focus, so selection changes from reloads or from code
            // do not enable or disable the buttons.
            if (listView_UsersAndRoles.Focused)
            {
                bool newStatus=false;
                if (listView_UsersAndRoles.SelectedItems == null || this.listView_UsersAndRoles.SelectedItems.Count == 0)
                {
                    newStatus=false;
                }
                else
                {
                    newStatus=true;
                }
                button_EditUser.Enabled = newStatus;
                button_RemoveUser.Enabled = newStatus;
            }
        }

        /// <summary>
        /// Update sorter on click
        /// </summary>
        /// <param name="sender">Caller</param>
        /// <param name="e">EventArgs</param>
        private void listView_UsersAndRoles_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            // Determine if clicked column is already the column that is being sorted.
            if (e.Column != 0)
            {
                // Column 0 is the checkbox column and is never sorted; clicking the column already
                // sorted flips the order, any other column sorts ascending.
                if (e.Column == lvwColumnSorter.SortColumn)
                {
                    // Reverse the current sort direction for this column.
                    if (lvwColumnSorter.Order == SortOrder.Ascending)
                    {
                        lvwColumnSorter.Order = SortOrder.Descending;
                    }
                    else
                    {
                        lvwColumnSorter.Order = SortOrder.Ascending;
                    }
                }
                else
                {
                    // Set the column number that is to be sorted; default to ascending.
                    lvwColumnSorter.SortColumn = e.Column;
                    // A column newly chosen always starts ascending, whatever order the previous
                    // column had.
                    lvwColumnSorter.Order = SortOrder.Ascending;
                }
                // Perform the sort with these new sort options.
                this.listView_UsersAndRoles.Sort();
            }
        }
        
        /// <summary>
        /// Handle export users
        /// </summary>
        /// <param name="sender">Caller</param>
        /// <param name="e">EventArgs</param>
        private void button_ExportUsers_Click(object sender, EventArgs e)
        {
            // Focus returns to the selected row after the save dialog and any message box close.
            ExportUsers();
            SetFocusToSelectedItem();
        }

        /// <summary>
        /// Handle import users
        /// </summary>
        /// <param name="sender">Caller</param>
        /// <param name="e">EventArgs</param>
        private void button_ImportUsers_Click(object sender, EventArgs e)
        {
            // After an import the list may have been rebuilt, in which case there is no selection
            // and focus is left alone.
            ImportUsers();
            SetFocusToSelectedItem();
        }

        /// <summary>
        /// Handle Edit user
        /// </summary>
        private void EditUser()
        {
            // The edit dialog gets the selected user and the current role map, so the map must be
            // up to date when it opens.
            CreateEditUserDlg editUserDlg = new CreateEditUserDlg(CreateOrEditConfiguration.EditUser, m_coreClient);
            string userNameToModify = GetSelectedUser();
            if (string.IsNullOrEmpty(userNameToModify))
            {
                SetFocusToSelectedItem();
                return;
            }
            // m_UserAndRolesMap is passed itself, not a copy.
            editUserDlg.SetUserInfo(userNameToModify, m_UserAndRolesMap);
            editUserDlg.ShowDialog(this);
            if (editUserDlg.IsReloadUsersListRequired)
            {
                InitializeTextBox();
                LoadUserAndRoles();
                button_EditUser.Enabled = false;
                button_RemoveUser.Enabled = false;
            }
            else
            {
                SetFocusToSelectedItem();
            }
        }

        /// <summary>
        /// Validate user information
        /// </summary>
        /// <param name="userName">User name</param>
        /// <param name="email">E-Mail</param>
        /// <param name="password">password</param>
        /// <param name="failureReason">failureReason</param>
        private bool ValidateUserInfo(string userName, string email, string password,out string failureReason)
        {
            // Stops at the first failed check, in order user name, password, email, and returns
            // that check's reason.
            bool valid = true;
            failureReason = string.Empty;

            // Validate all parameters
            valid = ValidateUserName(userName, out failureReason);
            // Password is checked only if the user name passed, so failureReason holds exactly one
            // message.
            if (valid)
            {
                valid = ValidatePassword(password, out failureReason);
            }
            if (valid)
            {
                valid &= ValidateEmail(email,out failureReason);
            }
            return valid;
        }

        /// <summary>
        /// Validate user name
        /// </summary>
        /// <param name="userName">userName</param>
        /// <param name="failureReason">failureReason</param>
        /// <returns>
        /// If User name is valid
        /// </returns>
        private bool ValidateUserName(string userName, out string failureReason)
        {
            // Allows one or more ASCII letters, digits or whitespace characters, so "john doe 2"
            // passes and "john.doe" fails; at most 20 characters, and the name must not exist yet.
            Regex regex = new Regex(@"^([a-zA-Z0-9\s])+$");
            failureReason = string.Empty;
			
            if (string.IsNullOrEmpty(userName))
            {
                failureReason = ConsoleResourceMgr.GetString("tag_um_UserNameMissing");
            }

            // The length test comes first, so a name longer than 20 characters reports the length
            // message even if its characters are also invalid.
            if (userName.Length > 20)
            {
                failureReason = string.Format(ConsoleResourceMgr.GetString("tag_um_UserNameExceedsMaxLen"), 20);
            }
            else if (!regex.IsMatch(userName))
            {
                failureReason = ConsoleResourceMgr.GetString("tag_um_InvalidUserNameFormat");
            }
            else if (m_coreClient.MembershipManagerProxy.UserExists(userName))
            {
                failureReason = ConsoleResourceMgr.GetString("tag_um_UserAlreadyExists");
            }

            if (string.IsNullOrEmpty(failureReason))
            {
                return true;
            }
            return false;
        }

        private bool ValidatePassword(string password, out string failureReason)
        {
            // Requires 8 to 15 non-whitespace characters with at least one ASCII letter and at
            // least one digit, non-word character or one of "(.*)", so "abcdefg1" passes,
            // "abcdefgh" fails and "abc1" is too short.
            Regex regex = new Regex(@"^(?=.*[0-9(.*\W)])(?=.*[a-zA-Z])\S{8,15}$");
            failureReason = string.Empty;

            if (string.IsNullOrEmpty(password))
            {
                failureReason = ConsoleResourceMgr.GetString("tag_um_PasswordMissing");
            }
            else if (!regex.IsMatch(password))
            {
                failureReason = ConsoleResourceMgr.GetString("tag_um_StrongPasswordRequired");
            }


            if (string.IsNullOrEmpty(failureReason))
            {
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Validate email
        /// </summary>
        /// <param name="email">email</param>
        /// <param name="failureReason">failureReason</param>
        /// <returns>
        /// If email is valid
        /// </returns>
        private bool ValidateEmail(string email ,out string failureReason)
        {
            bool valid = true;
            failureReason = string.Empty;
            if (string.IsNullOrEmpty(email))
            {
                return true;
            }
            // An empty email is allowed; otherwise the local part and each domain label must start
            // and end with a letter or digit, and the address must end in a dot and 2 to 9
            // letters.
            Regex regex = new Regex(@"^([0-9a-zA-Z]([-.\w]*[0-9a-zA-Z])*@([0-9a-zA-Z][-\w]*[0-9a-zA-Z]\.)+[a-zA-Z]{2,9})$");
            if(!regex.IsMatch(email))
            {
                valid = false;
                failureReason = ConsoleResourceMgr.GetString("tag_um_InvalidEmailFormat");
            }
            return valid;
        }

        private void label_SearchFor_Click(object sender, EventArgs e)
        {

        }

        private void listView_UsersAndRoles_MouseDown(object sender, MouseEventArgs e)
        {
            // Only a left-button double click sets the flag; single clicks leave checkbox toggling
            // alone.
            if (e.Button == MouseButtons.Left)
            {
                if (e.Clicks >= 2)
                {
                    blItemCheckBlocking = true;
                }
            } 
        }

        private void listView_UsersAndRoles_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (blItemCheckBlocking)
            {
                // ItemCheck runs before the change is applied, so setting NewValue back to
                // CurrentValue cancels the toggle; the flag is cleared so only this one change is
                // blocked.
                e.NewValue = e.CurrentValue;
                blItemCheckBlocking = !blItemCheckBlocking;
            }
            return;
            
        }

        private void listView_UsersAndRoles_DoubleClick(object sender, EventArgs e)
        {
            // A double click on a row opens the edit dialog; EditUser does not check the selection
            // itself.
            EditUser();
        }

        /// <summary>
        /// Handle link clear click event
        /// </summary>
        private void linkLabel_Clear_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The flag is set to the typing state before emptying the box, so TextChanged sees an
            // empty typed filter, restores the placeholder and lists every user.
            m_bIsDefaultSearchText=true;
            this.textBox_UserOrEmailSearchText.Text=string.Empty;
        }

        #endregion Private Event Handlers



        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // Only when disposing are the designer components released; the client passed to the
            // constructor is not disposed here.
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ManageUsersDlg));
            this.label_TotalUsers = new System.Windows.Forms.Label();
            this.button_CreateUser = new System.Windows.Forms.Button();
            this.button_EditUser = new System.Windows.Forms.Button();
            this.button_RemoveUser = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.button_Close = new System.Windows.Forms.Button();
            this.textBox_UserOrEmailSearchText = new System.Windows.Forms.TextBox();
            this.label_SearchFor = new System.Windows.Forms.Label();
            this.button_ImportUsers = new System.Windows.Forms.Button();
            this.button_ExportUsers = new System.Windows.Forms.Button();
            this.listView_UsersAndRoles = new System.Windows.Forms.ListView();
            this.linkLabel_Clear = new System.Windows.Forms.LinkLabel();
            this.SuspendLayout();
            // 
            // label_TotalUsers
            // 
            this.label_TotalUsers.AccessibleDescription = null;
            this.label_TotalUsers.AccessibleName = null;
            resources.ApplyResources(this.label_TotalUsers, "label_TotalUsers");
            this.label_TotalUsers.Font = null;
            this.label_TotalUsers.Name = "label_TotalUsers";
            // 
            // button_CreateUser
            // 
            this.button_CreateUser.AccessibleDescription = null;
            this.button_CreateUser.AccessibleName = null;
            resources.ApplyResources(this.button_CreateUser, "button_CreateUser");
            this.button_CreateUser.BackgroundImage = null;
            this.button_CreateUser.Font = null;
            this.button_CreateUser.Name = "button_CreateUser";
            this.button_CreateUser.UseVisualStyleBackColor = true;
            this.button_CreateUser.Click += new System.EventHandler(this.button_CreateUser_Click);
            // 
            // button_EditUser
            // 
            this.button_EditUser.AccessibleDescription = null;
            this.button_EditUser.AccessibleName = null;
            resources.ApplyResources(this.button_EditUser, "button_EditUser");
            this.button_EditUser.BackgroundImage = null;
            this.button_EditUser.Font = null;
            this.button_EditUser.Name = "button_EditUser";
            this.button_EditUser.UseVisualStyleBackColor = true;
            this.button_EditUser.Click += new System.EventHandler(this.button_EditUser_Click);
            // 
            // button_RemoveUser
            // 
            this.button_RemoveUser.AccessibleDescription = null;
            this.button_RemoveUser.AccessibleName = null;
            resources.ApplyResources(this.button_RemoveUser, "button_RemoveUser");
            this.button_RemoveUser.BackgroundImage = null;
            this.button_RemoveUser.Font = null;
            this.button_RemoveUser.Name = "button_RemoveUser";
            this.button_RemoveUser.UseVisualStyleBackColor = true;
            this.button_RemoveUser.Click += new System.EventHandler(this.button_RemoveUser_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.AccessibleDescription = null;
            this.groupBox1.AccessibleName = null;
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.BackgroundImage = null;
            this.groupBox1.Font = null;
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // button_Close
            // 
            this.button_Close.AccessibleDescription = null;
            this.button_Close.AccessibleName = null;
            resources.ApplyResources(this.button_Close, "button_Close");
            this.button_Close.BackgroundImage = null;
            this.button_Close.Font = null;
            this.button_Close.Name = "button_Close";
            this.button_Close.UseVisualStyleBackColor = true;
            this.button_Close.Click += new System.EventHandler(this.button_Close_Click);
            // 
            // textBox_UserOrEmailSearchText
            // 
            this.textBox_UserOrEmailSearchText.AccessibleDescription = null;
            this.textBox_UserOrEmailSearchText.AccessibleName = null;
            resources.ApplyResources(this.textBox_UserOrEmailSearchText, "textBox_UserOrEmailSearchText");
            this.textBox_UserOrEmailSearchText.BackgroundImage = null;
            this.textBox_UserOrEmailSearchText.ForeColor = System.Drawing.SystemColors.ScrollBar;
            this.textBox_UserOrEmailSearchText.Name = "textBox_UserOrEmailSearchText";
            this.textBox_UserOrEmailSearchText.TextChanged += new System.EventHandler(this.textBox_UserOrEmailSearchText_TextChanged);
            this.textBox_UserOrEmailSearchText.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBox_UserOrEmailSearchText_KeyDown);
            this.textBox_UserOrEmailSearchText.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBox_UserOrEmailSearchText_KeyPress);
            this.textBox_UserOrEmailSearchText.MouseUp += new System.Windows.Forms.MouseEventHandler(this.textBox_UserOrEmailSearchText_MouseUp);
            // 
            // label_SearchFor
            // 
            this.label_SearchFor.AccessibleDescription = null;
            this.label_SearchFor.AccessibleName = null;
            resources.ApplyResources(this.label_SearchFor, "label_SearchFor");
            this.label_SearchFor.Font = null;
            this.label_SearchFor.Name = "label_SearchFor";
            this.label_SearchFor.Click += new System.EventHandler(this.label_SearchFor_Click);
            // 
            // button_ImportUsers
            // 
            this.button_ImportUsers.AccessibleDescription = null;
            this.button_ImportUsers.AccessibleName = null;
            resources.ApplyResources(this.button_ImportUsers, "button_ImportUsers");
            this.button_ImportUsers.BackgroundImage = null;
            this.button_ImportUsers.Font = null;
            this.button_ImportUsers.Name = "button_ImportUsers";
            this.button_ImportUsers.UseVisualStyleBackColor = true;
            this.button_ImportUsers.Click += new System.EventHandler(this.button_ImportUsers_Click);
            // 
            // button_ExportUsers
            // 
            this.button_ExportUsers.AccessibleDescription = null;
            this.button_ExportUsers.AccessibleName = null;
            resources.ApplyResources(this.button_ExportUsers, "button_ExportUsers");
            this.button_ExportUsers.BackgroundImage = null;
            this.button_ExportUsers.Font = null;
            this.button_ExportUsers.Name = "button_ExportUsers";
            this.button_ExportUsers.UseVisualStyleBackColor = true;
            this.button_ExportUsers.Click += new System.EventHandler(this.button_ExportUsers_Click);
            // 
            // listView_UsersAndRoles
            // 
            this.listView_UsersAndRoles.AccessibleDescription = null;
            this.listView_UsersAndRoles.AccessibleName = null;
            resources.ApplyResources(this.listView_UsersAndRoles, "listView_UsersAndRoles");
            this.listView_UsersAndRoles.BackgroundImage = null;
            this.listView_UsersAndRoles.CheckBoxes = true;
            this.listView_UsersAndRoles.Font = null;
            this.listView_UsersAndRoles.FullRowSelect = true;
            this.listView_UsersAndRoles.MultiSelect = false;
            this.listView_UsersAndRoles.Name = "listView_UsersAndRoles";
            this.listView_UsersAndRoles.UseCompatibleStateImageBehavior = false;
            this.listView_UsersAndRoles.View = System.Windows.Forms.View.Details;
            this.listView_UsersAndRoles.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.listView_UsersAndRoles_ItemChecked);
            this.listView_UsersAndRoles.SelectedIndexChanged += new System.EventHandler(this.listView_UsersAndRoles_SelectedIndexChanged);
            this.listView_UsersAndRoles.DoubleClick += new System.EventHandler(this.listView_UsersAndRoles_DoubleClick);
            this.listView_UsersAndRoles.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.listView_UsersAndRoles_ItemCheck);
            this.listView_UsersAndRoles.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.listView_UsersAndRoles_ColumnClick);
            this.listView_UsersAndRoles.MouseDown += new System.Windows.Forms.MouseEventHandler(this.listView_UsersAndRoles_MouseDown);
            // 
            // linkLabel_Clear
            // 
            this.linkLabel_Clear.AccessibleDescription = null;
            this.linkLabel_Clear.AccessibleName = null;
            resources.ApplyResources(this.linkLabel_Clear, "linkLabel_Clear");
            this.linkLabel_Clear.Name = "linkLabel_Clear";
            this.linkLabel_Clear.TabStop = true;
            this.linkLabel_Clear.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel_Clear_LinkClicked);
            // 
            // ManageUsersDlg
            // 
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = null;
            this.Controls.Add(this.linkLabel_Clear);
            this.Controls.Add(this.listView_UsersAndRoles);
            this.Controls.Add(this.button_ExportUsers);
            this.Controls.Add(this.button_ImportUsers);
            this.Controls.Add(this.label_SearchFor);
            this.Controls.Add(this.textBox_UserOrEmailSearchText);
            this.Controls.Add(this.button_Close);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.button_RemoveUser);
            this.Controls.Add(this.button_EditUser);
            this.Controls.Add(this.button_CreateUser);
            this.Controls.Add(this.label_TotalUsers);
            this.Font = null;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox=false;
            this.Name = "ManageUsersDlg";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        # endregion
    }
}
