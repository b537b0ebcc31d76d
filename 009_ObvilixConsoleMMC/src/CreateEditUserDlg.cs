/*
 * Implements a dialog for creating a user or editing an existing one, including the user's core
 * console role, picked in a combo box, and one role per other product, picked in a radio-style
 * tree. The caller builds it with a create/edit configuration and a service client, calls
 * SetUserInfo before showing it in edit mode, and reads IsReloadUsersListRequired afterwards. On
 * load, SetupUI, LoadUserDetails and LoadRolesAndPrivilegesForAllLoadins fill the controls, then
 * the change flags are cleared. Text, tree and combo events set those flags, and Create, Apply or
 * OK validate the input and send membership and role changes through the client's proxies. A
 * password change in edit mode deletes the user and creates it again under the same name.
 */
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Obvilix.Console.MMC {
    public partial class CreateEditUserDlg : Form {
        #region "Public Properties"

        /// <summary>
        /// Set to true once a user was created, updated or had roles changed, so the owner knows
        /// its user list needs reloading; no code in this class sets it back to false.
        /// </summary>
        public bool IsReloadUsersListRequired {
            get; set;
        }

        #endregion "Public Properties"

        #region "private Members"

        /// <summary>
        /// Dialog caption, also used as the title of the dialog's message boxes.
        /// </summary>
        private string m_Title = string.Empty;
        private CoreServiceClient m_coreClient;
        private string m_SelectedUser;
        /// <summary>
        /// In edit mode, maps each user name to an inner Hashtable keyed by product id string,
        /// whose value is the role identifier the user holds for that product.
        /// </summary>
        private Hashtable m_UserAndRolesMap;
        private string m_PrivilegeGroupNone_DisplayName;
        /// <summary>
        /// The edited user's record from the membership proxy, set by SetUserInfo and read again
        /// after a successful update.
        /// </summary>
        private UserInfo m_CurrentUser;
        private CreateOrEditConfiguration m_CreateOrEditConfiguration;
        /// <summary>
        /// Set only when a focused password box changes. It controls both the placeholder handling
        /// and the delete-and-recreate path in UpdateUser.
        /// </summary>
        private bool m_bIsPasswordUpdated;
        /// <summary>
        /// Set when the tree selection or the core role combo changes. UpdateUser saves roles only
        /// when this is set and no password change is pending.
        /// </summary>
        private bool m_bIsRolesUpdated;

        /// <summary>
        /// Placeholder put into both password boxes in edit mode; the key handlers clear it on the
        /// first typed character.
        /// </summary>
        private const string m_DefaultPassword = "password";

        #endregion "private Members"

        #region "c'tor"

        public CreateEditUserDlg(CreateOrEditConfiguration config, CoreServiceClient serviceClient) {
            m_coreClient = serviceClient;
            InitializeComponent();
            this.m_CreateOrEditConfiguration = config;
            this.m_Title = this.Text;

            // In edit mode the name identifies the existing account, so it can't be typed over and
            // Tab skips it.
            if (this.m_CreateOrEditConfiguration == CreateOrEditConfiguration.EditUser) {
                this.m_Title = ConsoleResourceMgr.GetString("tag_um_title_EditUser");
                this.Text = this.m_Title;
                this.textBox_User.ReadOnly = true;
                this.textBox_User.TabStop = false;
                this.textBox_Password1.SelectAll();
            }
            else {

                this.m_Title = ConsoleResourceMgr.GetString("tag_um_title_CreateUser");
                this.Text = this.m_Title;
                this.textBox_User.ReadOnly = false;
                this.textBox_User.TabStop = true;
            }

            this.m_PrivilegeGroupNone_DisplayName = ConsoleResourceMgr.GetString("tag_um_treenode_None");
            // The image list this flag works with is built and assigned in
            // LoadRolesAndPrivilegesForAllLoadins.
            this.treeView_ProductRolesAndPriveleges.UseCustomImageList = true;
            // Create and Close take the places of Cancel and Apply. SetupUI shows only one of the
            // two pairs, so both modes have their buttons in the same spots.
            this.button_Create.Location = this.button_Cancel.Location;
            this.button_Close.Location = this.button_Apply.Location;

            // Matches the 20-character limit checked in ValidateUserName.
            this.textBox_User.MaxLength = 20;
        }

        #endregion "c'tor"

        #region "public method"

        /// <summary>
        /// Must be called before the dialog loads in edit mode. Loading reads m_CurrentUser and
        /// m_UserAndRolesMap[selectedUser], so the map needs an inner table for selectedUser.
        /// </summary>
        public void SetUserInfo(string selectedUser, Hashtable userAndRolesMap) {
            this.m_SelectedUser = selectedUser;
            m_CurrentUser = m_coreClient.MembershipManagerProxy.GetUserInfo(selectedUser);
            this.m_UserAndRolesMap = userAndRolesMap;
        }

        #endregion "public method"

        #region "private functions"

        /// <summary>
        /// Edit mode shows OK, Cancel and Apply; create mode shows Create and Close instead.
        /// </summary>
        private void SetupUI() {
            bool bIsEditMode = m_CreateOrEditConfiguration == CreateOrEditConfiguration.EditUser;
            button_Apply.Visible = bIsEditMode;
            button_Apply.Enabled = bIsEditMode;
            button_OK.Visible = bIsEditMode;
            button_Cancel.Visible = bIsEditMode;
            button_Create.Visible = !bIsEditMode;
            button_Close.Visible = !bIsEditMode;
        }

        /// <summary>
        /// Sets both the normal and the selected image, so a node keeps its icon when it is
        /// selected.
        /// </summary>
        private void SetImageForTreeNode(TreeNode node, int imageIndex) {
            node.ImageIndex = imageIndex;
            node.SelectedImageIndex = imageIndex;
        }

        private void SetImageForTreeNode(TreeNode node, string imageKey) {
            node.ImageKey = imageKey;
            node.SelectedImageKey = imageKey;
        }

        /// <summary>
        /// Builds one top node per non-core loadin, tagged with its Loadin. Each has one child per
        /// default privilege group, with that group's privileges under it, plus a trailing None
        /// group. The core loadin goes to the combo box instead. In each product, one group child
        /// is marked selected: None in create mode, otherwise the stored role, or None when no role
        /// is stored.
        /// </summary>
        private void LoadRolesAndPrivilegesForAllLoadins() {

            treeView_ProductRolesAndPriveleges.Nodes.Clear();
            treeView_ProductRolesAndPriveleges.BeginUpdate();
            TreeNode node = null;
            TreeNode child = null;
            TreeNode subChild = null;
            // The three designer images are copied under their keys, so indices 0, 1 and 2 stay
            // deselected, selected and task, and product icons can be appended by key after them.
            ImageList imageLst = new ImageList(components);

            imageLst.Images.Add("deselectedRadioButton.ico", imageList1.Images[0]);
            imageLst.Images.Add("selectedRadioButton.ico", imageList1.Images[1]);
            imageLst.Images.Add("task.ico", imageList1.Images[2]);

            imageList1.Images.Clear();

            foreach (Loadin loadin in m_coreClient.Loadins) {
                if (IsCoreLoadin(loadin.ProductInfo.ProductId)) {
                    LoadRolesForCoreConsole(loadin);
                    continue;
                }

                string key = loadin.ProductInfo.ProductId.ToString();
                node = treeView_ProductRolesAndPriveleges.Nodes.Add(key, loadin.ProductInfo.DisplayName);
                node.Tag = loadin;

                // Only the first icon of a product is added, keyed by product id. If the loadin
                // has no icons, IndexOfKey returns -1 for that node.
                foreach (IconInfo iconInfo in loadin.ProductIcons) {
                    if (!imageLst.Images.ContainsKey(key)) {
                        imageLst.Images.Add(key, iconInfo.icon);
                        break;
                    }
                }
                SetImageForTreeNode(node, imageLst.Images.IndexOfKey(key));

                foreach (PrivilegeGroup privGroup in loadin.DefaultPrivilegeGroups) {
                    child = node.Nodes.Add(privGroup.Identifier, privGroup.DisplayName);
                    child.Tag = privGroup;
                    SetImageForTreeNode(child, 0);

                    foreach (Privilege priv in privGroup.Privileges) {
                        subChild = child.Nodes.Add(priv.DisplayName);
                        subChild.ToolTipText = priv.Comment;
                        SetImageForTreeNode(subChild, 2);
                    }
                }

                // None is added last on purpose: SaveRoles recognises it by the index Count - 1.
                PrivilegeGroup noneGroup = new PrivilegeGroup("None", key, m_PrivilegeGroupNone_DisplayName);
                child = node.Nodes.Add(noneGroup.Identifier, noneGroup.DisplayName);
                child.Tag = noneGroup;
                SetImageForTreeNode(child, 0);

                string currentRole = null;
                if (m_CreateOrEditConfiguration == CreateOrEditConfiguration.CreateUser) {
                    treeView_ProductRolesAndPriveleges.SetSelectedNodeInGroup(node, node.Nodes[noneGroup.Identifier]);
                    SetImageForTreeNode(node.Nodes[noneGroup.Identifier], 1);

                }
                else {
                    // Children were added with the group identifier as their key, so the stored
                    // role is used to find the matching child. If no child has that key,
                    // node.Nodes[currentRole] returns null.
                    currentRole = (m_UserAndRolesMap[m_SelectedUser] as Hashtable)[key] as string;

                    if (string.IsNullOrEmpty(currentRole)) {
                        treeView_ProductRolesAndPriveleges.SetSelectedNodeInGroup(node, node.Nodes[noneGroup.Identifier]);
                        SetImageForTreeNode(node.Nodes[noneGroup.Identifier], 1);
                    }
                    else {
                        treeView_ProductRolesAndPriveleges.SetSelectedNodeInGroup(node, node.Nodes[currentRole]);
                        SetImageForTreeNode(node.Nodes[currentRole], 1);
                    }
                }
            }
            // The field and the tree now both point to the list that holds the product icons.
            imageList1 = imageLst;
            treeView_ProductRolesAndPriveleges.EndUpdate();
            treeView_ProductRolesAndPriveleges.ImageList = imageLst;
        }

        /// <summary>
        /// Fills the combo with the core loadin's default privilege groups, shown by DisplayName,
        /// and in edit mode selects the group whose identifier matches the stored core role.
        /// </summary>
        private void LoadRolesForCoreConsole(Loadin coreConsoleLoadin) {

            this.comboBox_FccRoles.Items.Clear();
            string coreConsoleId = ObvilixCoreConstants.CoreLoadinProductId.ToString();
            string currentCoreRole = string.Empty;

            if (m_CreateOrEditConfiguration == CreateOrEditConfiguration.EditUser) {
                currentCoreRole = GetCurrentRoleForProduct(coreConsoleId);
            }

            foreach (PrivilegeGroup privGroup in coreConsoleLoadin.DefaultPrivilegeGroups) {
                this.comboBox_FccRoles.Items.Add(privGroup);
                if (!string.IsNullOrEmpty(currentCoreRole) && privGroup.Identifier.Equals(currentCoreRole)) {
                    this.comboBox_FccRoles.SelectedItem = privGroup;
                }
            }

            comboBox_FccRoles.DisplayMember = "DisplayName";
            if (m_CreateOrEditConfiguration == CreateOrEditConfiguration.CreateUser) {
                // Create mode defaults to the second group, which needs at least two core groups.
                this.comboBox_FccRoles.SelectedIndex = 1;
                return;
            }

            // Users can't change their own core role: the combo is disabled when the edited user
            // is the logged-in service user, compared ignoring case.
            if (m_coreClient.MembershipManagerProxy.GetLoggedInServiceUserName().Equals(m_CurrentUser.Name, StringComparison.CurrentCultureIgnoreCase)) {
                this.comboBox_FccRoles.Enabled = false;
            }
        }

        private bool IsCoreLoadin(ProductId productId) {
            return ObvilixCoreConstants.CoreLoadinProductId.Equals(productId);
        }

        /// <summary>
        /// Create mode clears the fields. Edit mode shows the stored name and email and the
        /// placeholder passwords. These code-set texts don't mark the password as changed, because
        /// that handler reacts only to a focused box.
        /// </summary>
        private void LoadUserDetails() {
            if (m_CreateOrEditConfiguration == CreateOrEditConfiguration.CreateUser) {
                ResetUserDetails();
                return;
            }

            if (m_CurrentUser == null) {
                return;
            }

            this.textBox_User.Text = m_CurrentUser.Name;
            if (!string.IsNullOrEmpty(m_CurrentUser.Email)) {
                textBox_UserEmail.Text = m_CurrentUser.Email;
            }
            else {
                textBox_UserEmail.Text = string.Empty;
            }

            textBox_Password1.Text = m_DefaultPassword;  //Placeholder password
            textBox_Password2.Text = m_DefaultPassword;  //Placeholder password
        }

        private void ResetUserDetails() {
            this.textBox_User.Text = string.Empty;
            this.textBox_UserEmail.Text = string.Empty;
            this.textBox_Password1.Text = string.Empty;
            this.textBox_Password2.Text = string.Empty;
            this.comboBox_FccRoles.SelectedIndex = 1;
            this.button_Create.Enabled = false;
        }

        /// <summary>
        /// Returns the stored role for productId in edit mode and an empty string in create mode.
        /// The result can be null when the inner table has no entry for that product.
        /// </summary>
        private string GetCurrentRoleForProduct(string productId) {
            string currentRole = string.Empty;

            if (m_CreateOrEditConfiguration == CreateOrEditConfiguration.EditUser) {
                currentRole = (m_UserAndRolesMap[m_SelectedUser] as Hashtable)[productId] as string;
            }

            return currentRole;
        }

        /// <summary>
        /// Compares the selected roles with the user's current ones and sends removals, then
        /// additions, for the name in textBox_User. Returns true if either call was made. Example:
        /// stored core role A, combo shows B, user not in B: A is removed and B is added.
        /// </summary>
        private bool SaveRoles() {
            List<string> listRolesToAdd = new List<string>();
            List<string> listRolesToRemove = new List<string>();

            string productId = string.Empty;
            string role = string.Empty;

            //CoreConsole Role
            string roleCore = (comboBox_FccRoles.SelectedItem as PrivilegeGroup).Identifier;
            if (!IsUserInRole(roleCore)) {
                listRolesToAdd.Add(roleCore);
                role = GetCurrentRoleForProduct(ObvilixCoreConstants.CoreLoadinProductId.ToString());
                if (!string.IsNullOrEmpty(role)) {
                    //remove existing role for user
                    listRolesToRemove.Add(role);
                }
            }

            //Product Roles
            foreach (TreeNode node in  treeView_ProductRolesAndPriveleges.Nodes) {
                productId = string.Empty;

                // Every top-level node's Tag is a Loadin, set when the tree is built.
                string productIdpath = ((node.Tag as Loadin).ProductInfo.ProductId).ToString();
                TreeNode selectedChildNode = treeView_ProductRolesAndPriveleges.GetSelectedNodeInGroup(node);
                bool isNoneSelected = selectedChildNode.Index == node.Nodes.Count - 1;

                // A new user has no role to remove, so None needs no action.
                if (isNoneSelected && m_CreateOrEditConfiguration == CreateOrEditConfiguration.CreateUser) {
                    continue;
                }

                if (isNoneSelected) {
                    //remove existing role for user
                    role = GetCurrentRoleForProduct(productIdpath);
                    if (!string.IsNullOrEmpty(role)) {
                        listRolesToRemove.Add(role);
                    }
                    continue;
                }

                productId = (selectedChildNode.Tag as PrivilegeGroup).Identifier;
                // The user already holds the selected role for this product, so nothing changes.
                if (m_CreateOrEditConfiguration == CreateOrEditConfiguration.EditUser && IsUserInRole(productId)) {
                    continue;
                }
                //remove existing role for user
                role = GetCurrentRoleForProduct(productIdpath);
                if (!string.IsNullOrEmpty(role)) {
                    listRolesToRemove.Add(role);
                }

                //Add the new role for the user
                listRolesToAdd.Add(productId);
            }

            bool retVal = false;

            //update the roles for the user
            if (listRolesToRemove.Count > 0) {
                retVal = true;;
                m_coreClient.RoleManagerProxy.RemoveUserFromRoles(this.textBox_User.Text, listRolesToRemove.ToArray());
            }

            if (listRolesToAdd.Count > 0) {
                retVal = true; ;
                m_coreClient.RoleManagerProxy.AddUserToRoles(this.textBox_User.Text, listRolesToAdd.ToArray());
            }
            return retVal;
        }

        /// <summary>
        /// Validates the name (including that it is not taken yet), the email and the password,
        /// then creates the account. Success is judged by UserExists afterwards, not by the create
        /// call. Roles are saved only on success, and SaveRoles' result is ignored.
        /// </summary>
        private bool CreateUser() {
            if (!ValidateData()) {
                return false;
            }

            m_coreClient.MembershipManagerProxy.CreateUser(this.textBox_User.Text, this.textBox_Password1.Text, textBox_UserEmail.Text, "Reserved", "Reserved", true);
            bool retVal = m_coreClient.MembershipManagerProxy.UserExists(this.textBox_User.Text);
            if (retVal) {
                //Save additional roles
                SaveRoles();
            }
            return retVal;
        }

        /// <summary>
        /// Asks about the name currently in textBox_User, not m_SelectedUser.
        /// </summary>
        private bool IsUserInRole(string roleName) {
            return m_coreClient.RoleManagerProxy.IsUserInRole(this.textBox_User.Text, roleName);
        }

        /// <summary>
        /// The email is the only stored field compared here; returns false when no user record is
        /// loaded.
        /// </summary>
        private bool IsUserInfoChanged() {
            if (m_CurrentUser == null) {
                return false;
            }
            return !textBox_UserEmail.Text.Equals(m_CurrentUser.Email);
        }

        /// <summary>
        /// Stops at the first failed check, so at most one warning is shown.
        /// </summary>
        private bool ValidateData() {
            bool bIsValidData = false;

            bIsValidData = ValidateUserInfo();
            if (bIsValidData) {
                bIsValidData &= ValidatePassword();
            }
            return bIsValidData;
        }

        private bool ValidateUserInfo() {
            bool bIsValidData = true;

            bIsValidData = ValidateUserName();
            if (bIsValidData) {
                bIsValidData &= ValidateEmail();
            }
            return bIsValidData;
        }

        /// <summary>
        /// Requires a non-empty name of at most 20 ASCII letters, digits or whitespace. Passing
        /// false skips the existence check, which lets an account that already exists be validated.
        /// </summary>
        private bool ValidateUserName(bool bCheckExists = true) {
            Regex regex = new Regex(@"^([a-zA-Z0-9\s])+$");
            string errMsg = string.Empty;

            string userName = this.textBox_User.Text;
            if (string.IsNullOrEmpty(userName)) {
                errMsg = ConsoleResourceMgr.GetString("tag_um_UserNameMissing");
            }
            else if (userName.Length > 20) {
                errMsg = string.Format(ConsoleResourceMgr.GetString("tag_um_UserNameExceedsMaxLen"), 20);
            }
            else if (!regex.IsMatch(userName)) {
                errMsg = ConsoleResourceMgr.GetString("tag_um_InvalidUserNameFormat");
            }
            else if (bCheckExists && m_coreClient.MembershipManagerProxy.UserExists(userName)) {
                errMsg = ConsoleResourceMgr.GetString("tag_um_UserAlreadyExists");
            }

            if (!string.IsNullOrEmpty(errMsg)) {
                MessageBox.Show(this, errMsg, m_Title, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            return true;
        }

        private bool ValidatePassword() {
            // Requires 8 to 15 non-whitespace characters, with at least one ASCII letter and at
            // least one character from the first bracketed class.
            Regex regex = new Regex(@"^(?=.*[0-9(.*\W)])(?=.*[a-zA-Z])\S{8,15}$");
            string errMsg = string.Empty;

            if (string.IsNullOrEmpty(this.textBox_Password1.Text)) {
                errMsg = ConsoleResourceMgr.GetString("tag_um_NewPasswordMissing");
            }
            else if (!regex.IsMatch(textBox_Password1.Text)) {
                errMsg = ConsoleResourceMgr.GetString("tag_um_StrongPasswordRequired");
            }
            else if (!textBox_Password1.Text.Equals(textBox_Password2.Text)) {
                errMsg = ConsoleResourceMgr.GetString("tag_um_ReenteredPasswordMismatch");
            }

            if (!string.IsNullOrEmpty(errMsg)) {
                System.Windows.Forms.MessageBox.Show(this, errMsg, m_Title, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Email is optional: an empty box passes, and anything else must match the pattern or a
        /// warning is shown.
        /// </summary>
        private bool ValidateEmail() {
            bool bIsValidEmail = true;

            //since the email is not mandatory, skip the email validation
            if (string.IsNullOrEmpty(textBox_UserEmail.Text)) {
                return true;
            }

            Regex regex = new Regex(@"^([0-9a-zA-Z]([-.\w]*[0-9a-zA-Z])*@([0-9a-zA-Z][-\w]*[0-9a-zA-Z]\.)+[a-zA-Z]{2,9})$");
            if (!regex.IsMatch(textBox_UserEmail.Text)) {
                bIsValidEmail = false;
                string errMsg = ConsoleResourceMgr.GetString("tag_um_InvalidEmailFormat");
                MessageBox.Show(this, errMsg, m_Title, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
            }
            return bIsValidEmail;
        }
        #endregion "private functions"

        #region "Events"

        private void button_Close_Click(object sender, EventArgs e) {
            this.Close();
        }

        /// <summary>
        /// After a successful creation the fields are reset so another user can be created; the
        /// dialog stays open.
        /// </summary>
        private void button_Create_Click(object sender, EventArgs e) {
            if (CreateUser()) {
                IsReloadUsersListRequired = true;
                string message = ConsoleResourceMgr.GetString("tag_um_UserCreatedSuccessfully");
                MessageBox.Show(this, message, m_Title, MessageBoxButtons.OK, MessageBoxIcon.Information);
                ResetUserDetails();
            }
        }

        /// <summary>
        /// Only the focused box counts, so text set by LoadUserDetails or ResetUserDetails doesn't
        /// mark the password as changed.
        /// </summary>
        private void textBox_Password_TextChanged(object sender, EventArgs e) {
            if ((sender as TextBox).Focused) {
                m_bIsPasswordUpdated = true;
                button_Apply.Enabled = true;
                button_Create.Enabled = true;
            }
        }

        /// <summary>
        /// Name and email edits enable both Apply and Create, whichever of them is visible.
        /// </summary>
        private void enable_Apply(object sender, EventArgs e) {
            button_Apply.Enabled = true;
            button_Create.Enabled = true;
        }

        /// <summary>
        /// The loaders fire TextChanged and SelectedValueChanged handlers, so the flags and buttons
        /// are reset after them; the dialog then starts with nothing marked as changed.
        /// </summary>
        private void CreateEditUserDlg_Load(object sender, EventArgs e) {
            SetupUI();
            LoadUserDetails();
            LoadRolesAndPrivilegesForAllLoadins();
            m_bIsPasswordUpdated = false;
            m_bIsRolesUpdated = false;
            button_Apply.Enabled = false;
            button_Create.Enabled = false;
        }

        /// <summary>
        /// Any exception from UpdateUser is caught and shown as a generic save-failed warning.
        /// </summary>
        private void button_Apply_Click(object sender, EventArgs e) {

            try {
                UpdateUser();
            }
            catch (Exception) {
                string message = ConsoleResourceMgr.GetString("tag_um_SaveEditUserFailed");
                MessageBox.Show(this, message, m_Title, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Validates only what changed: the password if the user typed one, and the email if it
        /// differs from the stored value.
        /// </summary>
        private bool DoValidatation() {
            if (this.m_bIsPasswordUpdated && !ValidatePassword()) {
                return false;
            }

            if (IsUserInfoChanged() && !ValidateEmail()) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns false if no user is loaded, validation fails, permission is missing or a step is
        /// declined or fails. Otherwise it applies either the password path or the email update,
        /// then any role changes, refreshes the user record and reports the result.
        /// </summary>
        private bool UpdateUser() {
            if (m_CurrentUser == null || !DoValidatation()) {
                return false;
            }

            bool bIsChangePasswordPrivilegeAssigned = false;
            string m_LoggedInUserName = m_coreClient.MembershipManagerProxy.GetLoggedInServiceUserName();
            bool bIsUserActive = m_coreClient.MembershipManagerProxy.IsActive(m_LoggedInUserName);

            // The logged-in user must be active and hold the canManageUsers privilege of the core
            // loadin. If that privilege isn't defined, the check fails and access is denied.
            Privilege privilege = m_coreClient.LoadinManager.CoreLoadin.ProductPrivileges.SingleOrDefault(i => i.Name == "canManageUsers");
            if (privilege != null) bIsChangePasswordPrivilegeAssigned = m_coreClient.DoesUserHavePrivilege(m_LoggedInUserName, new Privilege[] { privilege });

            if (!bIsChangePasswordPrivilegeAssigned || !bIsUserActive) {
                MessageBox.Show(ConsoleResourceMgr.GetString("tag_csn_PermissionDenied"), ConsoleResourceMgr.GetString("tag_ErrorMsgBoxTitle"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return false;
            }

            // A password change is made by removing the user's roles, deleting the account and
            // creating it again with the dialog's values, after the user confirms a warning.
            if (m_bIsPasswordUpdated) {
                string message = string.Format(ConsoleResourceMgr.GetString("tag_edit_user_password_warning"), textBox_User.Text);
                if (MessageBox.Show(this, message, m_Title, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.OK) {
                    // The existence check is skipped because the account still exists at this
                    // point.
                    if (!ValidateUserName(false) || !ValidateEmail()) {
                        return false;
                    }
                    // The roles read here are restored if DeleteUser returns false.
                    string[] currentRoles = m_coreClient.RoleManagerProxy.GetRolesForUser(m_CurrentUser.Name);
                    m_coreClient.RoleManagerProxy.RemoveUserFromRoles(m_CurrentUser.Name, currentRoles);

                    if (m_coreClient.MembershipManagerProxy.DeleteUser(m_CurrentUser.Name, true)) {
                        IsReloadUsersListRequired = true;
                        // Switching to CreateUser for this call makes ValidateData require a free
                        // name. It also makes SaveRoles add every selected role without removals,
                        // since GetCurrentRoleForProduct then returns empty. The new account gets
                        // the dialog's selected roles.
                        this.m_CreateOrEditConfiguration = CreateOrEditConfiguration.CreateUser;
                        CreateUser();
                        this.m_CreateOrEditConfiguration = CreateOrEditConfiguration.EditUser;
                        if (!m_coreClient.MembershipManagerProxy.UserExists(textBox_User.Text)) {
                            m_bIsPasswordUpdated = false;
                            MessageBox.Show(this, ConsoleResourceMgr.GetString("tag_um_UserUpdationFailedButUserDeleted"), m_Title, MessageBoxButtons.OK, MessageBoxIcon.Information);
                            return false;
                        }
                        m_bIsPasswordUpdated = false;
                        m_bIsRolesUpdated = false;
                        // Expects Owner to be a ManageUsersDlg. The map is rebuilt for this user
                        // so later saves compare against the new roles.
                        m_UserAndRolesMap = ((this.Owner as ManageUsersDlg).CreateUserAndRolesMap(new string[] { m_CurrentUser.Name }));
                    }
                    else {
                        m_coreClient.RoleManagerProxy.AddUserToRoles(m_CurrentUser.Name, currentRoles);
                    }
                }
            }
            else {
                if (IsUserInfoChanged()) {
                    m_coreClient.MembershipManagerProxy.UpdateUser(this.textBox_User.Text, this.textBox_UserEmail.Text, m_CurrentUser.IsApproved,
                    m_CurrentUser.IsLockedOut);
                    IsReloadUsersListRequired = true;
                        }
            }

            // After a recreate, CreateUser has already saved the roles. If the password warning
            // was cancelled, the password flag stays set and roles are not saved either.
            if (m_bIsRolesUpdated && !m_bIsPasswordUpdated) {
                m_bIsRolesUpdated = false;

                if (SaveRoles()) {
                    IsReloadUsersListRequired = true;
                    String[] users ={ m_CurrentUser.Name };
                    m_UserAndRolesMap = ((this.Owner as ManageUsersDlg).CreateUserAndRolesMap(users));
                }
            }

            // m_CurrentUser is refreshed so the next Apply compares against the saved state.
            if (IsReloadUsersListRequired) {
                m_CurrentUser = m_coreClient.MembershipManagerProxy.GetUserInfo(this.textBox_User.Text);
                MessageBox.Show(this, ConsoleResourceMgr.GetString("tag_um_UserUpdatedSuccessfully"), m_Title, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else {
                MessageBox.Show(this, ConsoleResourceMgr.GetString("tag_um_UserInfoNotUpdated"), m_Title, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            button_Apply.Enabled = false;
            return true;
        }

        /// <summary>
        /// Marks roles as changed only when the node being checked is not the one already selected
        /// in its group.
        /// </summary>
        private void treeView_ProductRolesAndPriveleges_BeforeCheck(object sender, TreeViewCancelEventArgs e) {
            TreeNode node = treeView_ProductRolesAndPriveleges.GetSelectedNodeInGroup(e.Node.Parent);
            if (!e.Node.Equals(node)) {
                this.m_bIsRolesUpdated = true;
                button_Apply.Enabled = true;
            }
        }

        private void comboBox_FccRoles_SelectedValueChanged(object sender, EventArgs e) {
            this.m_bIsRolesUpdated = true;
            button_Apply.Enabled = true;
        }

        /// <summary>
        /// OK saves only when Apply is enabled, meaning something changed. It closes only when
        /// UpdateUser returns true, so failed validation keeps the dialog open.
        /// </summary>
        private void button_OK_Click(object sender, EventArgs e) {
            if (button_Apply.Enabled) {
                try {
                    if (UpdateUser()) {
                        this.Close();
                    }
                }
                catch (Exception) {
                    string message = ConsoleResourceMgr.GetString("tag_um_SaveEditUserFailed");
                    MessageBox.Show(this, message, m_Title, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            else {
                this.Close();
            }
        }

        private void button_Cancel_Click(object sender, EventArgs e) {
            this.Close();
        }

        /// <summary>
        /// Selecting all text on entry lets typing replace the current contents; the three handlers
        /// below do the same for their boxes.
        /// </summary>
        private void textBox_Password1_Enter(object sender, EventArgs e) {
            if (!string.IsNullOrEmpty(textBox_Password1.Text)) {
                textBox_Password1.SelectAll();
            }
        }

        private void textBox_Password2_Enter(object sender, EventArgs e) {
            if (!string.IsNullOrEmpty(textBox_Password2.Text)) {
                textBox_Password2.SelectAll();
            }
        }

        private void textBox_UserEmail_Enter(object sender, EventArgs e) {
            if (!string.IsNullOrEmpty(textBox_UserEmail.Text)) {
                textBox_UserEmail.SelectAll();
            }
        }

        private void textBox_User_Enter(object sender, EventArgs e) {
            if (!string.IsNullOrEmpty(textBox_User.Text)) {
                textBox_User.SelectAll();
            }
        }

        /// <summary>
        /// Once m_bIsPasswordUpdated is set, these keys behave normally.
        /// </summary>
        private void textBox_Password_KeyDown(object sender, KeyEventArgs e) {
            /*
             *  Ignore below mentioned keys for Password text box to prevent IME composition mode cause override issue with password placeholder
             */
            if ((e.KeyCode == Keys.Delete || e.KeyCode == Keys.Space || e.KeyCode == Keys.Escape || e.KeyCode == Keys.Return
                || e.KeyCode == Keys.Back || e.KeyCode == Keys.Return) && !m_bIsPasswordUpdated) {
                e.SuppressKeyPress = true;
                return;
            }
        }

        /// <summary>
        /// In edit mode, typing is blocked when the edited user is the logged-in user. Otherwise
        /// the first character clears both boxes. Clearing the focused box fires TextChanged, which
        /// sets m_bIsPasswordUpdated, and the typed character is then inserted. Example:
        /// placeholder in both boxes, typing a in the first leaves it holding a and the second
        /// empty.
        /// </summary>
        private void textBox_Password_KeyPress(object sender, KeyPressEventArgs e) {
            if (m_CreateOrEditConfiguration == CreateOrEditConfiguration.EditUser && m_coreClient.MembershipManagerProxy.GetLoggedInServiceUserName().Equals(m_CurrentUser.Name, System.StringComparison.CurrentCultureIgnoreCase)) {
                string message = ConsoleResourceMgr.GetString("tag_um_CannotChangeCurrentUserPassword");
                MessageBox.Show(this, message, m_Title, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                e.Handled = true;
                return;
            }

            if (!m_bIsPasswordUpdated) {
                textBox_Password1.Text = string.Empty;
                textBox_Password2.Text = string.Empty;
            }
        }

        /// <summary>
        /// Opens the help context the core loadin gives for the edit-user page.
        /// </summary>
        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {

            string helpContext = m_coreClient.LoadinManager.CoreLoadin.HelpContexts.GetHelpContext(ConsoleNode.EditUser);
            m_coreClient.ShowHelp(helpContext);
        }

        #endregion "Events"
    }
}
