using System;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// Changes the password of the user the console is logged in as. The new password follows
    /// the rule of the user dialogs (8 to 15 characters without spaces, with a letter and a
    /// digit or symbol); once the server took it, the connection goes on with it.
    /// </summary>
    public class ChangePasswordDlg : CoreForm
    {
        #region Fields

        private readonly CoreServiceClient m_coreClient;
        private readonly Tracing m_tracer = new Tracing("CoreConsole", "ChangePasswordDlg");
        private TextBox m_oldPasswordTextBox;
        private TextBox m_newPasswordTextBox;
        private TextBox m_confirmPasswordTextBox;

        #endregion

        #region Construction

        public ChangePasswordDlg(CoreServiceClient coreClient)
        {
            m_coreClient = coreClient;
            InitializeComponent();
        }

        #endregion

        #region Methods

        /// <summary>
        /// The message that tells what is wrong with the input, or null.
        /// </summary>
        private string ValidateInput()
        {
            if (string.IsNullOrEmpty(m_oldPasswordTextBox.Text))
            {
                return ConsoleResourceMgr.GetString("tag_um_PasswordMissing");
            }
            if (string.IsNullOrEmpty(m_newPasswordTextBox.Text))
            {
                return ConsoleResourceMgr.GetString("tag_um_NewPasswordMissing");
            }
            if (!Regex.IsMatch(m_newPasswordTextBox.Text, @"^(?=.*[0-9(.*\W)])(?=.*[a-zA-Z])\S{8,15}$"))
            {
                return ConsoleResourceMgr.GetString("tag_um_StrongPasswordRequired");
            }
            if (m_newPasswordTextBox.Text != m_confirmPasswordTextBox.Text)
            {
                return ConsoleResourceMgr.GetString("tag_um_ReenteredPasswordMismatch");
            }
            return null;
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            string error = ValidateInput();
            if (null != error)
            {
                MessageBox.Show(this, error, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            string userName = m_coreClient.MembershipManagerProxy.GetLoggedInServiceUserName();
            if (!m_coreClient.MembershipManagerProxy.ChangePassword(userName, m_oldPasswordTextBox.Text, m_newPasswordTextBox.Text))
            {
                m_tracer.Warning("The server did not change the password of " + userName);
                MessageBox.Show(this, ConsoleResourceMgr.GetString("tag_um_SaveEditUserFailed"), Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            m_coreClient.SetCredentials(userName, m_newPasswordTextBox.Text, m_coreClient.ServerStatus.CertificateName);
            MessageBox.Show(this, ConsoleResourceMgr.GetString("tag_um_UserUpdatedSuccessfully"), Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            DialogResult = DialogResult.OK;
            Close();
        }

        private void InitializeComponent()
        {
            SuspendLayout();
            m_oldPasswordTextBox = AddSecretRow("Current password:", 150, 12);
            m_newPasswordTextBox = AddSecretRow("New password:", 150, 44);
            m_confirmPasswordTextBox = AddSecretRow("Confirm new password:", 150, 76);
            Text = ConsoleResourceMgr.GetString("tag_csn_ChangePasswordActionName").TrimEnd('.');
            AddOkCancelButtons(OkButton_Click, 174, 116, new Size(342, 153));
            ResumeLayout(false);
        }

        #endregion
    }
}
