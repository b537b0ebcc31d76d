/*
 * Lets a console user create or edit an LDAP connection that acts as a group source, and keeps a
 * scope node's list of those connections in step with the server. LdapGroupsDlg copies its fields
 * into an LdapConnectionInfo, has CheckParameters validate it, then calls TestConnection followed
 * by AddGroup or UpdateGroup on the LdapGroupsProxy. LdapConnectionsScopeNode does not add nodes
 * when the dialog closes; it adds, removes and refreshes LdapConnectionNode children from the
 * proxy's Notify events. It also subscribes to workstation-id change notifications on a data store
 * that it releases when the server disconnects. Both classes check the "canManageLdap" privilege
 * before they change anything.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.ServiceModel;
using System.Text;
using System.Security.Cryptography;
using System.Windows.Forms;
using Microsoft.ManagementConsole;
using System.Security.Cryptography.X509Certificates;
	
	
using Obvilix.Common;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.SDK.LdapGroups;
using Obvilix.Console.SDK.WorkstationDiscovery;
using System.Runtime.Remoting.Messaging;

using System.Diagnostics;
using Microsoft.Win32;
using System.Runtime.ExceptionServices;

using System.ServiceModel.Channels;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// Built with only a client it creates a new connection; built with group data and a lock key
    /// it edits that connection, and the key is passed on to UpdateGroup.
    /// </summary>
    public class LdapGroupsDlg : CoreForm
    {
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.TextBox m_TargetOU;
        private System.Windows.Forms.Label m_TargetOU_Label;
        private System.Windows.Forms.TextBox m_LdapDomainName;
        private System.Windows.Forms.Label m_DomLabel;
        private System.Windows.Forms.TextBox m_Password;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox m_ServerName;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox m_Username;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.RadioButton m_WindowsAD;
        private System.Windows.Forms.RadioButton m_NovellDirectory;
        private System.Windows.Forms.CheckBox m_ShowOnlyGroupsWithComputers;
        private System.Windows.Forms.RadioButton m_bUserConn;
        private System.Windows.Forms.RadioButton m_bAnonymousConn;
        private System.Windows.Forms.Label labelPath;
        private System.Windows.Forms.Label m_ADsPath;
        private System.Windows.Forms.Button buttonBrowseLdap;
        private System.Windows.Forms.RadioButton m_bUseCurrentUserCredentials;
        private bool m_bUpdate = false;
        /// <summary>
        /// Used for privilege checks, proxy calls and message boxes; the dialog never disposes it.
        /// </summary>
        private CoreServiceClient m_coreClient = null; // reference
        /// <summary>
        /// Holds the connection being edited. In create mode it stays null until OK is pressed, and
        /// SetLdapConnInfo then overwrites its fields with the dialog values.
        /// </summary>
        private LdapConnectionInfo m_ldapConnInfo = null;
        /// <summary>
        /// Only set in edit mode; UpdateGroup needs it to change the locked group.
        /// </summary>
        private LockId LockKey { get; set; }
        /// <summary>
        /// Null in create mode, and OkButton_Click uses that null to choose AddGroup over
        /// UpdateGroup.
        /// </summary>
        public LdapGroupData GroupData { get; private set; }

        public LdapGroupsDlg(CoreServiceClient coreClient)
        {
            InitializeComponent();
            Icon = Obvilix.Console.Common.ConsoleResourceMgr.GetIcon("ObvilixCoreConsole16");
            m_coreClient = coreClient;
        }

        /// <summary>
        /// Chains to the basic constructor first so the controls exist before the stored values are
        /// written into them.
        /// </summary>
        public LdapGroupsDlg(CoreServiceClient coreClient, LdapGroupData groupData, LockId key)
            : this(coreClient)
        {
            LockKey = key;
            GroupData = groupData;
            m_bUpdate = true;

            m_ldapConnInfo = groupData.Connection;
            /* update the window's title */
            ComponentResourceManager resources = new ComponentResourceManager(typeof(LdapGroupsDlg));
            Text = resources.GetString("tag_ldap_updateTitle");

            /* update the fields */
            ServerName = m_ldapConnInfo.m_sServerName;
            
            DomainName = m_ldapConnInfo.m_sLdapDomain;
            if (!m_ldapConnInfo.m_bWindows)
            {
                // For the non-Windows directory the stored domain may carry an attribute prefix.
                // Everything after the first '=' is shown, so "o=Acme" displays as "Acme", while a
                // value with no '=' is shown unchanged.
                int nIndex = m_ldapConnInfo.m_sLdapDomain.IndexOf('=');
                if (nIndex >= 0)
                {
                    DomainName = m_ldapConnInfo.m_sLdapDomain.Substring(nIndex + 1);
                }
            }
            TargetOU = m_ldapConnInfo.m_sTargetOU;
            // Built from the stored distinguished name, not from the fields just filled. The
            // TextChanged handlers have already recomputed it from the fields, so this line
            // overrides that result.
            m_ADsPath.Text = GetADsPath(m_ldapConnInfo.m_sDistinguishedName, m_ldapConnInfo.m_sServerName);
            SetRadioFromAuthenticationMode(m_ldapConnInfo.m_userAuthentication);

            string sSep = m_ldapConnInfo.m_sDomain.Length > 0 ? @"\": "";
            m_Username.Text = m_ldapConnInfo.m_sDomain + sSep + m_ldapConnInfo.m_sUsername;
            Password = m_ldapConnInfo.m_sPassword;

            // Both radios are set explicitly. When m_bWindows is false, clearing the designer
            // default raises WindowsAD_CheckedChanged, which switches the labels and the path to
            // the non-Windows form.
            m_WindowsAD.Checked = m_ldapConnInfo.m_bWindows;
            m_NovellDirectory.Checked = !m_ldapConnInfo.m_bWindows;

            m_ShowOnlyGroupsWithComputers.Checked = m_ldapConnInfo.m_bOnlyGroupsWithComputers;

            // Locks the fields that identify the directory, so an edit can change only the
            // credentials, the authentication mode and the groups-with-computers option.
            if (m_bUpdate)
            {
                m_TargetOU.Enabled = false;
                m_ServerName.Enabled = false;
                m_WindowsAD.Enabled = false;
                m_NovellDirectory.Enabled = false;
                m_LdapDomainName.Enabled = false;
                buttonBrowseLdap.Enabled = false;
            }
        }

        /// <summary>
        /// The current-user mode is never set directly. With both radios cleared,
        /// GetAuthenticationModeFromRadio falls through to UseCurrentUserCredentials, so loading a
        /// connection and saving it again keeps its mode.
        /// </summary>
        private void SetRadioFromAuthenticationMode(LdapConnectionInfo.AuthenticationMode authMode)
        {
            m_bAnonymousConn.Checked = authMode == LdapConnectionInfo.AuthenticationMode.Anonymous;
            m_bUserConn.Checked = authMode == LdapConnectionInfo.AuthenticationMode.Simple;
        }

        /// <summary>
        /// Anonymous takes precedence, then the user/password radio; any other state counts as
        /// using the current user's credentials.
        /// </summary>
        private LdapConnectionInfo.AuthenticationMode GetAuthenticationModeFromRadio()
        {
            return m_bAnonymousConn.Checked ? LdapConnectionInfo.AuthenticationMode.Anonymous :
                   m_bUserConn.Checked ? LdapConnectionInfo.AuthenticationMode.Simple :
                   LdapConnectionInfo.AuthenticationMode.UseCurrentUserCredentials;
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
           

            // The privilege is checked again on submit, because it may have changed since the node
            // offered the action. On denial the dialog closes with Cancel.
            if (!m_coreClient.DoesCurrentUserHaveCorePrivilege("canManageLdap"))
            {
                MessageBox.Show(ConsoleResourceMgr.GetString("tag_csn_PermissionDenied"),
                                ConsoleResourceMgr.GetString("tag_ldsn_LdapConnectionsScopeNodeName"),
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                DialogResult = DialogResult.Cancel;
                Close();
                return;
            }

            if (m_ldapConnInfo == null)
            {
                m_ldapConnInfo = new LdapConnectionInfo();
            }

            // When validation fails, SetLdapConnInfo has already shown the error, and the dialog
            // stays open for correction.
            if (SetLdapConnInfo(m_ldapConnInfo))
            {
                try
                {
                    // A new connection gets a fresh LdapGroupId and a display name derived from
                    // the connection info.
                    if (GroupData == null)
                    {
                        var groupData = new LdapGroupData(m_ldapConnInfo, new LdapGroupId(), m_ldapConnInfo.GetNodeName());
                        // The connection is tested before it is stored. A CoreLdapException from
                        // the test skips AddGroup, so a connection that cannot be reached is not
                        // saved.
                        m_coreClient.LdapGroupsProxy.TestConnection(groupData);
                        m_coreClient.LdapGroupsProxy.AddGroup(groupData);
                    }
                    else
                    {
                        // An edit keeps the group's existing Id and DisplayName so the server
                        // updates the same group.
                        var groupData = new LdapGroupData(m_ldapConnInfo, GroupData.Id, GroupData.DisplayName);
                        m_coreClient.LdapGroupsProxy.TestConnection(groupData);
                        m_coreClient.LdapGroupsProxy.UpdateGroup(LockKey, groupData);
                    }
                    // OK is set only after the server call succeeds; any failure leaves the dialog
                    // open.
                    DialogResult = DialogResult.OK;
                    Close();
                }
                catch (CoreLdapException exp)
                {
                    m_coreClient.ShowMessageBox(exp.GetResultString(),
                                                ConsoleResourceMgr.GetString("tag_ldsn_LdapConnectionsScopeNodeName"),
                                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Retrieves the domain and username from a string.
        /// </summary>
        /// <param name="sDomain"></param>
        /// <param name="sUsername"></param>
        private void GetDomandAndUsername(out string sDomain, out string sUsername)
        {
            // Splits at the first backslash: "CORP\admin" gives "CORP" and "admin", "a\b\c" gives
            // "a" and "b\c", and text with no backslash becomes the username with an empty domain.
            sDomain = "";
            sUsername = m_Username.Text;
            int i = sUsername.IndexOf('\\');
            if (i >= 0)
            {
                sDomain = sUsername.Substring(0, i);
                sUsername = sUsername.Substring(i + 1);
            }
        }

        /// <summary>
        /// Sets the LDAP connection info with the values from the dialog box.
        /// </summary>
        /// <param name="ldapConnInfo">Reference to the LDAP connection info to update.</param>
        /// <returns>True if dialog box parameters accepted.</returns>
        private bool SetLdapConnInfo(LdapConnectionInfo ldapConnInfo)
        {

            // Every field is written before validation. When CheckParameters rejects the values,
            // the target object already holds them.
            string sDomain, sUsername;
            GetDomandAndUsername(out sDomain, out sUsername);

            ldapConnInfo.m_sServerName = ServerName;
            ldapConnInfo.m_sLdapDomain = DomainName;
            ldapConnInfo.m_sTargetOU = TargetOU;
            // The distinguished name is rebuilt from the domain and target fields rather than read
            // from the path label, so it matches the current directory-type radio.
            ldapConnInfo.m_sDistinguishedName = GetDomainADName(DomainName, TargetOU);
            ldapConnInfo.m_userAuthentication = GetAuthenticationModeFromRadio();
            ldapConnInfo.m_sPassword = Password;
            ldapConnInfo.m_sDomain = sDomain;
            ldapConnInfo.m_sUsername = sUsername;
            // The user name and password are copied even when the user/password radio is off and
            // their text boxes are disabled.
            ldapConnInfo.m_bOnlyGroupsWithComputers = m_ShowOnlyGroupsWithComputers.Checked;
            ldapConnInfo.m_bWindows = m_WindowsAD.Checked;

            // CheckParameters returns a resource key; an empty string means the values passed.
            string sErrorMessage = ldapConnInfo.CheckParameters();
            if (sErrorMessage.Length > 0)
            {
                m_coreClient.ShowMessageBox(ConsoleResourceMgr.GetString(sErrorMessage), ConsoleResourceMgr.GetString("tag_ErrorMsgBoxTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            return true;
        }

        private void WindowsAD_CheckedChanged(object sender, EventArgs e)
        {
            bool isWinAD = m_WindowsAD.Checked;

            // The path is recomputed because GetDomainADName's output depends on which directory
            // type is checked.
            m_ADsPath.Text = GetADsPath(GetDomainADName(DomainName, TargetOU), ServerName);

            // Only the labels change with the directory type; the text already typed in the fields
            // is left as it is.
            m_DomLabel.Text = isWinAD ? m_ldapDomainText : m_contextText;
            labelPath.Text = isWinAD ? m_adsPathText : m_pathText;
        }

        private void UserConn_CheckedChanged(object sender, System.EventArgs e)
        {
            // Credentials can be typed only for the user/password mode. Anonymous and current-user
            // modes disable both boxes but keep their text.
            m_Username.Enabled = m_bUserConn.Checked;
            m_Password.Enabled = m_bUserConn.Checked;
        }

        /// <summary>
        /// For Windows, each dot-separated part becomes a DC component, and the target is prefixed
        /// with a comma. Domain "corp.example.com" with target "OU=Sales" gives
        /// "OU=Sales,DC=corp,DC=example,DC=com". For the other type, domain "Acme" gives "o=Acme",
        /// and with an empty domain the result is only the target.
        /// </summary>
        private string GetDomainADName(string sDomainName, string sTarget)
        {
            string sResult = "";

            if (m_WindowsAD.Checked)
            {
                string[] splits = sDomainName.Split('.');
                foreach (string split in splits)
                {
                    if (sResult.Length > 0)
                    {
                        sResult += ",";
                    }

                    if (split.Length > 0)
                    {
                        sResult += "DC=" + split;
                    }
                }
            }
            else if (sDomainName.Length > 0)
            {
                sResult = "o=" + sDomainName;
            }

            if (sTarget.Length > 0)
            {
                if (sResult.Length > 0)
                    sResult = "," + sResult;
                sResult = sTarget + sResult;
            }

            return sResult;
        }

        private string GetADsPath(string sDistName, string sServer)
        {
            return "LDAP://" + sServer + "/" + sDistName;
        }

        /// <summary>
        /// Wired to TextChanged of the server, domain and target boxes, so the preview follows
        /// every keystroke.
        /// </summary>
        private void OnAdsPathChange(object sender, System.EventArgs e)
        {
            m_ADsPath.Text = GetADsPath(GetDomainADName(DomainName, TargetOU), ServerName);
        }

        private void buttonBrowseLdap_Click(object sender, System.EventArgs e)
        {
            // create temp object with connection settings
            LdapConnectionInfo tmpLdapConnInfo = new LdapConnectionInfo();
            // The browse dialog opens only when the current fields pass validation, because it
            // needs a usable connection. Its settings go into a temporary object, so browsing
            // never touches m_ldapConnInfo.
            if (SetLdapConnInfo(tmpLdapConnInfo))
            {
                using (BrowseLdap browseDlg = new BrowseLdap(m_coreClient, tmpLdapConnInfo))
                {
                    if (browseDlg.ShowDialog(this) == DialogResult.OK)
                    {
                        string sSelectedContainer = browseDlg.SelectedContainerDn;
                        // strip the domain part off - it's already set in the domain control
                        string sDomainPart = GetDomainADName(DomainName, "");
                        // The domain part is removed case-insensitively from the end, because the
                        // domain box already supplies it. "OU=Sales,DC=corp,DC=com" with domain
                        // part "DC=corp,DC=com" leaves "OU=Sales,", and TrimEnd then gives
                        // "OU=Sales".
                        int nIndex = sSelectedContainer.LastIndexOf(sDomainPart, System.StringComparison.InvariantCultureIgnoreCase);
                        if (nIndex >= 0)
                        {
                            sSelectedContainer = sSelectedContainer.Remove(nIndex, sDomainPart.Length);
                            sSelectedContainer = sSelectedContainer.TrimEnd(',');
                        }
                        // Assigning the target raises TextChanged, which refreshes the path
                        // preview.
                        TargetOU = sSelectedContainer;

                        // Focuses the target box and moves the caret to the end of the new text.
                        m_TargetOU.Select();
                        m_TargetOU.Select(TargetOU.Length, 0);
                    }
                }
            }
        }


        #region Windows Form Designer generated code

        // FORM FIELDS
        private string m_ldapDomainText = ConsoleResourceMgr.GetString("tag_lgd_ldapDomain");
        /// <summary>
        /// Label texts are read from resources once per dialog and swapped by
        /// WindowsAD_CheckedChanged.
        /// </summary>
        private string m_contextText = ConsoleResourceMgr.GetString("tag_lgd_context");
        private string m_adsPathText = ConsoleResourceMgr.GetString("tag_lgd_adsPath");
        private string m_pathText = ConsoleResourceMgr.GetString("tag_lgd_path");

        /// <summary>
        /// Server and domain are trimmed at both ends, the target only of leading spaces, and the
        /// password not at all. Reading these values never returns exactly what the user typed for
        /// the first three.
        /// </summary>
        private string ServerName
        {
            set { m_ServerName.Text = value; }
            get { return m_ServerName.Text.Trim(); }
        }
        private string DomainName
        {
            set { m_LdapDomainName.Text = value; }
            get { return m_LdapDomainName.Text.Trim(); }
        }
        private string TargetOU
        {
            set { m_TargetOU.Text = value; }
            get { return m_TargetOU.Text.TrimStart(' '); }
        }
        private string Password
        {
            set { m_Password.Text = value; }
            get { return m_Password.Text; }
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LdapGroupsDlg));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.m_bUserConn = new System.Windows.Forms.RadioButton();
            this.m_bAnonymousConn = new System.Windows.Forms.RadioButton();
            this.m_Password = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.m_Username = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.m_bUseCurrentUserCredentials = new System.Windows.Forms.RadioButton();
            this.m_LdapDomainName = new System.Windows.Forms.TextBox();
            this.m_DomLabel = new System.Windows.Forms.Label();
            this.m_TargetOU = new System.Windows.Forms.TextBox();
            this.m_TargetOU_Label = new System.Windows.Forms.Label();
            this.m_ServerName = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.m_WindowsAD = new System.Windows.Forms.RadioButton();
            this.m_NovellDirectory = new System.Windows.Forms.RadioButton();
            this.m_ShowOnlyGroupsWithComputers = new System.Windows.Forms.CheckBox();
            this.labelPath = new System.Windows.Forms.Label();
            this.m_ADsPath = new System.Windows.Forms.Label();
            this.buttonBrowseLdap = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.m_bUserConn);
            this.groupBox1.Controls.Add(this.m_bAnonymousConn);
            this.groupBox1.Controls.Add(this.m_Password);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.m_Username);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.m_bUseCurrentUserCredentials);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // m_bUserConn
            // 
            resources.ApplyResources(this.m_bUserConn, "m_bUserConn");
            this.m_bUserConn.Name = "m_bUserConn";
            this.m_bUserConn.UseVisualStyleBackColor = true;
            this.m_bUserConn.CheckedChanged += new System.EventHandler(this.UserConn_CheckedChanged);
            // 
            // m_bAnonymousConn
            // 
            resources.ApplyResources(this.m_bAnonymousConn, "m_bAnonymousConn");
            this.m_bAnonymousConn.Checked = true;
            this.m_bAnonymousConn.Name = "m_bAnonymousConn";
            this.m_bAnonymousConn.TabStop = true;
            this.m_bAnonymousConn.UseVisualStyleBackColor = true;
            // 
            // m_Password
            // 
            resources.ApplyResources(this.m_Password, "m_Password");
            this.m_Password.Name = "m_Password";
            this.m_Password.UseSystemPasswordChar = true;
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // m_Username
            // 
            resources.ApplyResources(this.m_Username, "m_Username");
            this.m_Username.Name = "m_Username";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // m_bUseCurrentUserCredentials
            // 
            resources.ApplyResources(this.m_bUseCurrentUserCredentials, "m_bUseCurrentUserCredentials");
            this.m_bUseCurrentUserCredentials.Name = "m_bUseCurrentUserCredentials";
            this.m_bUseCurrentUserCredentials.UseVisualStyleBackColor = true;
            // 
            // m_LdapDomainName
            // 
            resources.ApplyResources(this.m_LdapDomainName, "m_LdapDomainName");
            this.m_LdapDomainName.Name = "m_LdapDomainName";
            this.m_LdapDomainName.TextChanged += new System.EventHandler(this.OnAdsPathChange);
            // 
            // m_DomLabel
            // 
            resources.ApplyResources(this.m_DomLabel, "m_DomLabel");
            this.m_DomLabel.Name = "m_DomLabel";
            // 
            // m_TargetOU
            // 
            resources.ApplyResources(this.m_TargetOU, "m_TargetOU");
            this.m_TargetOU.Name = "m_TargetOU";
            this.m_TargetOU.TextChanged += new System.EventHandler(this.OnAdsPathChange);
            // 
            // m_TargetOU_Label
            // 
            resources.ApplyResources(this.m_TargetOU_Label, "m_TargetOU_Label");
            this.m_TargetOU_Label.Name = "m_TargetOU_Label";
            // 
            // m_ServerName
            // 
            resources.ApplyResources(this.m_ServerName, "m_ServerName");
            this.m_ServerName.Name = "m_ServerName";
            this.m_ServerName.TextChanged += new System.EventHandler(this.OnAdsPathChange);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // button1
            // 
            resources.ApplyResources(this.button1, "button1");
            this.button1.Name = "button1";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.OkButton_Click);
            // 
            // button2
            // 
            resources.ApplyResources(this.button2, "button2");
            this.button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button2.Name = "button2";
            this.button2.UseVisualStyleBackColor = true;
            // 
            // m_WindowsAD
            // 
            resources.ApplyResources(this.m_WindowsAD, "m_WindowsAD");
            this.m_WindowsAD.Checked = true;
            this.m_WindowsAD.Name = "m_WindowsAD";
            this.m_WindowsAD.TabStop = true;
            this.m_WindowsAD.UseVisualStyleBackColor = true;
            this.m_WindowsAD.CheckedChanged += new System.EventHandler(this.WindowsAD_CheckedChanged);
            // 
            // m_NovellDirectory
            // 
            resources.ApplyResources(this.m_NovellDirectory, "m_NovellDirectory");
            this.m_NovellDirectory.Name = "m_NovellDirectory";
            this.m_NovellDirectory.UseVisualStyleBackColor = true;
            // 
            // m_ShowOnlyGroupsWithComputers
            // 
            resources.ApplyResources(this.m_ShowOnlyGroupsWithComputers, "m_ShowOnlyGroupsWithComputers");
            this.m_ShowOnlyGroupsWithComputers.Checked = true;
            this.m_ShowOnlyGroupsWithComputers.CheckState = System.Windows.Forms.CheckState.Checked;
            this.m_ShowOnlyGroupsWithComputers.Name = "m_ShowOnlyGroupsWithComputers";
            this.m_ShowOnlyGroupsWithComputers.UseVisualStyleBackColor = true;
            // 
            // labelPath
            // 
            resources.ApplyResources(this.labelPath, "labelPath");
            this.labelPath.Name = "labelPath";
            // 
            // m_ADsPath
            // 
            this.m_ADsPath.ForeColor = System.Drawing.SystemColors.GrayText;
            resources.ApplyResources(this.m_ADsPath, "m_ADsPath");
            this.m_ADsPath.Name = "m_ADsPath";
            // 
            // buttonBrowseLdap
            // 
            resources.ApplyResources(this.buttonBrowseLdap, "buttonBrowseLdap");
            this.buttonBrowseLdap.Name = "buttonBrowseLdap";
            this.buttonBrowseLdap.UseVisualStyleBackColor = true;
            this.buttonBrowseLdap.Click += new System.EventHandler(this.buttonBrowseLdap_Click);
            // 
            // LdapGroupsDlg
            // 
            this.AcceptButton = this.button1;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.button2;
            this.Controls.Add(this.buttonBrowseLdap);
            this.Controls.Add(this.m_ADsPath);
            this.Controls.Add(this.labelPath);
            this.Controls.Add(this.m_ShowOnlyGroupsWithComputers);
            this.Controls.Add(this.m_NovellDirectory);
            this.Controls.Add(this.m_WindowsAD);
            this.Controls.Add(this.m_LdapDomainName);
            this.Controls.Add(this.m_DomLabel);
            this.Controls.Add(this.m_TargetOU);
            this.Controls.Add(this.m_TargetOU_Label);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.m_ServerName);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LdapGroupsDlg";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

    }
    /// <summary>
    /// Parent node for the LDAP connections. Its children are expected to be LdapConnectionNode
    /// instances, added by RestoreLdapConnections and by proxy notifications, and removed only by
    /// notifications.
    /// </summary>
    internal class LdapConnectionsScopeNode : ConsoleScopeNode, IScopeNodeWithDiscoveredDescendants
    {
        /// <summary>
        /// Created with the node and disposed in OnCoreServerDisconnected. It supplies both the
        /// workstation-id notifications and the recent-switch data they trigger.
        /// </summary>
        private DataStoreAccessHelper m_dataStoreAccess;
        /// <summary>
        /// Serves as the action's caption and as its identity: OnAction recognises the action by
        /// comparing this same string.
        /// </summary>
        public string m_sAddLDAP = ConsoleResourceMgr.GetString("tag_ldap_AddConn");

        public LdapConnectionsScopeNode(CoreServerNode serverNode) : base(ConsoleNode.LDAPConnectionsScopeNode, serverNode, "ConsoleUI", true)
        {
            DisplayName = ConsoleResourceMgr.GetString("tag_ldsn_LdapConnectionsScopeNodeName");
            ImageIndex = (int)ImageResourceIndex.ImageIndexLdapGroup;
            SelectedImageIndex = (int)ImageResourceIndex.ImageIndexLdapGroup;
            // Server-side changes to LDAP groups arrive here, so the tree follows changes made by
            // any console, this one's dialog included.
            CoreClient.LdapGroupsProxy.Notify += new LdapGroupsProxy.OnNotify(OnLdapsGroupsChanged);

            m_dataStoreAccess = CoreClient.CreateDataStore(true);
            m_dataStoreAccess.SubscribeToLksNotifications(OnWorkstationIdChanged, EnterpiseNotification.WorkstationIdChanged);
        }

        /// <summary>
        /// When the group is not in the tree, only an add event creates a node. A removal drops the
        /// node. A successful result refreshes the node's data on update, and on a scheduled sync
        /// only while the node is refreshing. A failed result is reported only while the node is
        /// refreshing.
        /// </summary>
        private void OnLdapsGroupsChanged(ELdapGroupsEvents eventMask, LdapGroupId group, LdapConnectionResult ldapConnectionResult)
        {
            m_tracer.Trace("Entered OnLdapGroupsChanged");
            LdapConnectionNode ldapNode = FindLdapGroupInTree(group);
            if (ldapNode == null && eventMask == ELdapGroupsEvents.LDAPGROUPADDED)
            {
                // ldap node not found, need to create it and add it to the tree.
                LdapGroupData ldapGroup = CoreClient.LdapGroupsProxy.GetGroupData(group);
                // Fetches the full group data first; AddLdapGroupsFromServer skips the add when
                // that data is null.
                AddLdapGroupsFromServer(ldapGroup);
            }
            else if (ldapNode == null)
            {
                Tracing.Trace("Cannot update LDAP groups because we cannot find the group to update");
            }
            else if (eventMask == ELdapGroupsEvents.LDAPGROUPREMOVED)
            {
                // Removal is handled before the result code is looked at, so it happens whatever
                // result the event carries.
                Children.Remove(ldapNode);
            }
            else if (ldapConnectionResult.Result == ELdapFailureCode.NO_ERROR_AVAILABLE)
            {
                // we want to let the user know that the connection has succeeded if we are in the
                // refresh node state and they can see the status of the connection.

                if (eventMask == ELdapGroupsEvents.LDAPGROUPUPDATED)
                {
                    LdapGroupData ldapGroup = CoreClient.LdapGroupsProxy.GetGroupData(group);
                    ldapNode.m_LdapGroupData = ldapGroup;
                }
                else if (eventMask == ELdapGroupsEvents.LDAPGROUPSYNCSCHEDULED && ldapNode.IsRefeshing)
                {
                    // if we were refreshing then we still want to update the
                    // connection so the user can see the status of the connection.
                    LdapGroupData ldapGroup = CoreClient.LdapGroupsProxy.GetGroupData(group);
                    ldapNode.m_LdapGroupData = ldapGroup;
                }
            }
            else
            {
                if (ldapNode.IsRefeshing)
                {
                    // For add, update and sync-scheduled failures the refresh is stopped before
                    // the error is shown; for any other event the node stays refreshing.
                    if ( eventMask == ELdapGroupsEvents.LDAPGROUPADDED ||
                         eventMask == ELdapGroupsEvents.LDAPGROUPUPDATED ||
                         eventMask == ELdapGroupsEvents.LDAPGROUPSYNCSCHEDULED)
                    {
                        ldapNode.StopRefreshingImmediately();
                    }

                    // Uses the same message formatting as GetResultString, so forwarded error
                    // codes appear in the text.
                    SnapIn.ShowMessageBox(GetResultString(ldapConnectionResult), ConsoleResourceMgr.GetString("tag_ldsn_LdapConnectionsScopeNodeName"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// A linear search that returns the first child whose group Id matches. The foreach casts
        /// every child to LdapConnectionNode, so any child of another type throws.
        /// </summary>
        private LdapConnectionNode FindLdapGroupInTree(LdapGroupId group)
        {
            foreach (LdapConnectionNode node in Children)
            {
                if (node.m_LdapGroupData.Id.Equals(group))
                {
                    return node;
                }
            }
            return null;
        }

        public void RestoreLdapConnections()
        {
            // Fetches each connection's data in a separate proxy call; a connection whose data
            // comes back null is skipped by AddLdapGroupsFromServer.
            foreach (LdapGroupId group in CoreClient.LdapGroupsProxy.GetAllConnections())
            {
                LdapGroupData ldapGroup = CoreClient.LdapGroupsProxy.GetGroupData(group);
                AddLdapGroupsFromServer(ldapGroup);
            }
        }

        public string GetResultString(LdapConnectionResult ldapConnectionResult)
        {
            // The description doubles as a format string. Only ERROR_CONTEXT_FORWARDED with a
            // non-zero code is formatted, so for code 5 a {0} in its description becomes "5".
            string resultString = ldapConnectionResult.Result.GetDescription();
            if (ldapConnectionResult.ErrorCode != 0 &&
                ldapConnectionResult.Result == ELdapFailureCode.ERROR_CONTEXT_FORWARDED)
            {
                resultString = string.Format(resultString, ldapConnectionResult.ErrorCode);
            }
            return resultString;
        }

        /// <summary>
        /// The dialog result is not inspected. A successful add reaches the tree through the
        /// LDAPGROUPADDED notification handled in OnLdapsGroupsChanged.
        /// </summary>
        private void ShowLdapGroupsDlg()
        {
            if (!CoreClient.DoesCurrentUserHaveCorePrivilege("canManageLdap"))
            {
                SnapIn.ShowMessageBox(ConsoleResourceMgr.GetString("tag_csn_PermissionDenied"),
                                      ConsoleResourceMgr.GetString("tag_ldsn_LdapConnectionsScopeNodeName"),
                                      MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            using (LdapGroupsDlg propsDlg = new LdapGroupsDlg(CoreClient))
            {
                SnapIn.ShowDialog(propsDlg);
            }
        }

        /// <summary>
        /// The add action is offered only to users with the privilege; the base class then adds its
        /// own actions.
        /// </summary>
        protected override void RefreshNodeActions()
        {
            if (CoreClient.DoesCurrentUserHaveCorePrivilege("canManageLdap"))
            {
                ActionsPaneItems.Add(GenerateAction(m_sAddLDAP));
            }

            base.RefreshNodeActions();
        }

        protected override void OnAction(Microsoft.ManagementConsole.Action action, AsyncStatus status)
        {
            CoreConsoleActionTag tag = (CoreConsoleActionTag)action.Tag;
            // The tag is cast without a check, so every action on this node must carry a
            // CoreConsoleActionTag. Actions that do not match are passed to the base class.
            if (tag.IsString && tag.String == m_sAddLDAP)
            {
                ShowLdapGroupsDlg();
                return;
            }

            base.OnAction(action, status);
        }

        /// <summary>
        /// Unsubscribes before disposing. Clearing the field makes a repeated disconnect skip this
        /// block.
        /// </summary>
        protected override void OnCoreServerDisconnected()
        {
            if (m_dataStoreAccess != null)
            {
                m_dataStoreAccess.UnsubscribeFromNotifications(OnWorkstationIdChanged);
                m_dataStoreAccess.Dispose();
                m_dataStoreAccess = null;
            }

            base.OnCoreServerDisconnected();
        }

        /// <summary>
        /// A null group is traced and ignored rather than added as an empty node.
        /// </summary>
        private void AddLdapGroupsFromServer(LdapGroupData group)
        {
            if (group == null)
            {
                m_tracer.Trace("Not adding a group because group data is null");
                return;
            }

            var ldapNode = new LdapConnectionNode(ServerNode, group);
            m_tracer.Assert(ldapNode != null, "null != ldapNode");
            Children.Add(ldapNode);
        }

        /// <summary>
        /// Concatenates the lists from children that implement the interface and skips the rest.
        /// Duplicates across connections are kept.
        /// </summary>
        public List<WorkstationId> GetAllDiscoveredDescendants()
        {
            List<WorkstationId> allDiscoveredDescendants = new List<WorkstationId>();

            foreach (ScopeNode node in Children)
            {
                if (node is IScopeNodeWithDiscoveredDescendants)
                {
                    List<WorkstationId> discoveredDescendants = (node as IScopeNodeWithDiscoveredDescendants).GetAllDiscoveredDescendants();
                    allDiscoveredDescendants.AddRange(discoveredDescendants);
                }
            }

            return allDiscoveredDescendants;
        }

        /// <summary>
        /// Called when the configuration of a workstation is switched.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="arg"></param>
        private void OnWorkstationIdChanged(object sender, ChangeEventArgs arg)
        {
            // The assert only flags an unexpected event type; the check below still filters it
            // when asserts are off.
            m_tracer.Assert(arg.EventType == EnterpiseNotification.WorkstationIdChanged, "arg.EventType == EnterpiseNotification.WorkstationIdChanged");
            if (arg.EventType == EnterpiseNotification.WorkstationIdChanged)
            {
                // get most recently switched session IDs from DB for immediate update.
                Dictionary<WorkstationId, List<WorkstationId>> recentSwitchedWorkstationIds = m_dataStoreAccess.GetRecentSwitchesId().Data;
                foreach (object node in Children)
                {
                    LdapConnectionNode ldapNode = node as LdapConnectionNode;
                    if (ldapNode != null)
                    {
                        ldapNode.UpdateFilter(recentSwitchedWorkstationIds);
                    }
                }
            }
        }
    }
    internal class NodeWithDiscoveredDescendantsRefreshRefcount
    {
        public static int BeginRefresh()
        {
            return 0;
        }

        public static int EndRefresh(ConsoleSnapin consoleSnapin)
        {
            return 0;
        }
    }
}
