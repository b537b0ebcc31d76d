using System;
using System.Drawing;
using System.Windows.Forms;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// Asks for the Deep Freeze customization code of a Core Server that has none, twice, and
    /// keeps it encrypted in the load-in's server settings. Like the code the installer leaves,
    /// it has at least eight characters.
    /// </summary>
    public class CustomizationCodeDlg : CoreForm
    {
        #region Fields

        private const int MinCodeLength = 8;

        protected readonly DFLoadinServerConfiguration m_serverConfiguration;
        private readonly ICoreConsole m_ownerConsole;
        private TextBox m_codeTextBox;
        private TextBox m_confirmTextBox;

        #endregion

        #region Construction

        public CustomizationCodeDlg(string i_strServerName, DFLoadinServerConfiguration i_serverConfiguration, ICoreConsole i_ownerConsole)
        {
            m_serverConfiguration = i_serverConfiguration;
            m_ownerConsole = i_ownerConsole;
            InitializeComponent();
            Text += " - " + i_strServerName;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Takes the code that the user entered: saves it in the server settings.
        /// </summary>
        protected virtual void Accept(string i_strCode)
        {
            string strEncrypted = "";
            MsiHelper.EncryptString(i_strCode, ref strEncrypted);
            m_serverConfiguration.CustmizationCode = strEncrypted;
            m_ownerConsole.SaveConfiguration(m_serverConfiguration);
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            string error = null;
            if (m_codeTextBox.Text.Length < MinCodeLength)
            {
                error = "The customization code must have at least " + MinCodeLength + " characters.";
            }
            else if (m_codeTextBox.Text != m_confirmTextBox.Text)
            {
                error = "The two customization codes differ.";
            }
            if (null != error)
            {
                MessageBox.Show(this, error, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            Accept(m_codeTextBox.Text);
            DialogResult = DialogResult.OK;
            Close();
        }

        private void InitializeComponent()
        {
            SuspendLayout();
            m_codeTextBox = AddSecretRow("Customization code:", 170, 12);
            m_confirmTextBox = AddSecretRow("Confirm customization code:", 170, 44);
            Text = DFLoadinResourceMgr.GetString("tag_LicenseProperyDlg_btnCustomizationCode").TrimEnd('.');
            AddOkCancelButtons(OkButton_Click, 194, 84, new Size(362, 121));
            ResumeLayout(false);
        }

        #endregion
    }
}
