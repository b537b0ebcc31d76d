using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// The setup wizard's last page: the settings that were applied, as the pages of the steps
    /// that were set up list them, with what those pages ask for (showing the passwords, saving
    /// the list to a file, the warning to keep the certificate files safe). Finish closes the
    /// wizard with OK.
    /// </summary>
    public class ConfigurationCompleteControl : CoreSetupStateBase
    {
        private ListView m_settingsListView;
        private CheckBox m_showPasswordCheckBox;
        private Label m_certificateWarningLabel;
        private Button m_saveButton;
        private readonly ConfigurationCompleteSettings m_settings = new ConfigurationCompleteSettings();

        public ConfigurationCompleteControl(CoreSetupStepsNames name, CoreSetupForm setup)
            : base(name, setup)
        {
            StepDisplayName = "The Obvilix Core Server is set up";
            m_settingsListView = new ListView();
            m_settingsListView.View = View.Details;
            m_settingsListView.Columns.Add("Setting", 220);
            m_settingsListView.Columns.Add("Value", 330);
            m_settingsListView.Location = new Point(0, 0);
            m_settingsListView.Size = new Size(570, 280);
            m_certificateWarningLabel = new Label();
            m_certificateWarningLabel.Text = "Keep the certificate files and their password in a safe place: " +
                                             "they are needed to move the server or to trust it from another console.";
            m_certificateWarningLabel.Location = new Point(0, 286);
            m_certificateWarningLabel.Size = new Size(570, 32);
            m_showPasswordCheckBox = new CheckBox();
            m_showPasswordCheckBox.Text = "Show passwords";
            m_showPasswordCheckBox.Location = new Point(0, 322);
            m_showPasswordCheckBox.AutoSize = true;
            m_showPasswordCheckBox.CheckedChanged += (sender, e) => PopulateControls();
            m_saveButton = new Button();
            m_saveButton.Text = "Save...";
            m_saveButton.Location = new Point(495, 320);
            m_saveButton.Size = new Size(75, 25);
            m_saveButton.Click += SaveButton_Click;
            Controls.Add(m_settingsListView);
            Controls.Add(m_certificateWarningLabel);
            Controls.Add(m_showPasswordCheckBox);
            Controls.Add(m_saveButton);
        }

        /// <summary>
        /// The pages that list settings: the certificate's and the database's when their steps
        /// were set up, the administrator's with either of its own or the database's (the
        /// database step may find the administrator there already), and the products'.
        /// </summary>
        private IEnumerable<CoreSetupStateBase> SummaryPages()
        {
            if (!Setup.SkipStepList.Contains(CoreSetupStepsNames.CertificateKeys))
            {
                yield return Setup.WalkedSteps.Contains(Setup.ExistingCertificateKeyState)
                             ? (CoreSetupStateBase)Setup.ExistingCertificateKeyState : Setup.CertificateKeysState;
            }
            if (!Setup.SkipStepList.Contains(CoreSetupStepsNames.DatabaseConnection))
            {
                yield return Setup.DatabaseConnectionState;
            }
            if (!Setup.SkipStepList.Contains(CoreSetupStepsNames.DatabaseConnection) ||
                !Setup.SkipStepList.Contains(CoreSetupStepsNames.CoreAdministrator))
            {
                yield return Setup.CoreAdministratorState;
            }
            foreach (LoadinInstallControl product in Setup.LoadinInstallStates)
            {
                yield return product;
            }
        }

        public override void PopulateControls()
        {
            Dictionary<string, string> items = new Dictionary<string, string>();
            m_settings.ShowPassword = m_showPasswordCheckBox.Checked;
            foreach (CoreSetupStateBase page in SummaryPages())
            {
                page.PopulateConfigurationComplete(items, m_settings);
            }
            m_settingsListView.Items.Clear();
            foreach (KeyValuePair<string, string> item in items)
            {
                m_settingsListView.Items.Add(new ListViewItem(new string[] { item.Key, item.Value }));
            }
            m_certificateWarningLabel.Visible = m_settings.ShowExportCertificateWarning;
            m_showPasswordCheckBox.Visible = m_settings.ShowCheckbox;
            m_saveButton.Visible = m_settings.ShowButton;
        }

        public override void Next()
        {
            base.Next();
            Setup.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Writes the list, one "setting: value" line each, as it is shown.
        /// </summary>
        private void SaveButton_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.Filter = "*.txt|*.txt";
                dialog.FileName = "Obvilix Core Setup.txt";
                if (dialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                using (StreamWriter writer = new StreamWriter(dialog.FileName))
                {
                    foreach (ListViewItem item in m_settingsListView.Items)
                    {
                        writer.WriteLine(item.Text + ": " + item.SubItems[1].Text);
                    }
                }
            }
        }
    }
}
