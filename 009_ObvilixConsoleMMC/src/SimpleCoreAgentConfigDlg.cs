using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// Asks how the workstations' agent that an installer installs reaches the Core Server: by
    /// the server's host name or one of its IP addresses, on which ports, and how often it
    /// reports. SetDialog fills it from the server's configuration; after OK, GetDialogSettings
    /// gives the agent's configuration for the core product.
    /// </summary>
    public class SimpleCoreAgentConfigDlg : CoreForm
    {
        #region Fields

        private readonly bool m_readOnly;
        private RadioButton m_hostNameRadioButton;
        private TextBox m_hostNameTextBox;
        private RadioButton m_ipAddressRadioButton;
        private ComboBox m_ipAddressComboBox;
        private NumericUpDown m_workstationPortUpDown;
        private NumericUpDown m_eventReceiverPortUpDown;
        private NumericUpDown m_reportingPeriodUpDown;

        #endregion

        #region Construction

        /// <param name="readOnly">Shows the settings without letting them be changed.</param>
        public SimpleCoreAgentConfigDlg(string title, bool readOnly)
        {
            m_readOnly = readOnly;
            InitializeComponent();
            Text = title.TrimEnd('.');
        }

        #endregion

        #region Methods

        /// <param name="useIpAddress">Whether the agent reaches the server by IP address rather than host name.</param>
        /// <param name="minReportingPeriodSeconds">The shortest period the agent may report in.</param>
        /// <param name="useCrypto">Whether the server's certificate goes into the configuration; it does not in this dialog.</param>
        public void SetDialog(int workstationPort, List<string> ipAddresses, string hostName, int eventReceiverPort, bool useIpAddress,
                              int minReportingPeriodSeconds, int reportingPeriodSeconds, bool useCrypto)
        {
            m_hostNameTextBox.Text = hostName;
            m_ipAddressComboBox.Items.Clear();
            if (null != ipAddresses)
            {
                m_ipAddressComboBox.Items.AddRange(ipAddresses.ToArray());
            }
            if (m_ipAddressComboBox.Items.Count > 0)
            {
                m_ipAddressComboBox.SelectedIndex = 0;
            }
            m_ipAddressRadioButton.Checked = useIpAddress && m_ipAddressComboBox.Items.Count > 0;
            m_hostNameRadioButton.Checked = !m_ipAddressRadioButton.Checked;
            m_workstationPortUpDown.Value = workstationPort;
            m_eventReceiverPortUpDown.Value = eventReceiverPort;
            m_reportingPeriodUpDown.Minimum = minReportingPeriodSeconds;
            m_reportingPeriodUpDown.Value = Math.Max(minReportingPeriodSeconds, reportingPeriodSeconds);
        }

        /// <summary>
        /// The agent's configuration as the dialog shows it; null when no server address is given.
        /// </summary>
        public AgentConfig GetDialogSettings()
        {
            string serverAddress = (m_hostNameRadioButton.Checked ? m_hostNameTextBox.Text : m_ipAddressComboBox.Text).Trim();
            if (string.IsNullOrEmpty(serverAddress))
            {
                return null;
            }
            AgentConfig agentConfig = new AgentConfig((int)m_workstationPortUpDown.Value, (int)m_eventReceiverPortUpDown.Value);
            agentConfig.ProductId = ObvilixCoreConstants.CoreLoadinProductId;
            agentConfig.ServerMachineName = serverAddress;
            agentConfig.ReportingPeriodSeconds = (uint)m_reportingPeriodUpDown.Value;
            return agentConfig;
        }

        private void AddRow(string label, Control control, int top)
        {
            Label caption = new Label();
            caption.Text = label;
            caption.Location = new Point(12, top + 3);
            caption.AutoSize = true;
            control.Location = new Point(180, top);
            control.Size = new Size(200, 20);
            control.Enabled = !m_readOnly;
            Controls.Add(caption);
            Controls.Add(control);
        }

        private static NumericUpDown NewUpDown(int minimum, int maximum)
        {
            NumericUpDown upDown = new NumericUpDown();
            upDown.Minimum = minimum;
            upDown.Maximum = maximum;
            return upDown;
        }

        private void InitializeComponent()
        {
            SuspendLayout();
            m_hostNameRadioButton = new RadioButton();
            m_hostNameRadioButton.Text = "Server host name:";
            m_hostNameRadioButton.Location = new Point(12, 12);
            m_hostNameRadioButton.AutoSize = true;
            m_hostNameRadioButton.Enabled = !m_readOnly;
            m_hostNameTextBox = new TextBox();
            m_hostNameTextBox.Location = new Point(180, 12);
            m_hostNameTextBox.Size = new Size(200, 20);
            m_hostNameTextBox.Enabled = !m_readOnly;
            m_ipAddressRadioButton = new RadioButton();
            m_ipAddressRadioButton.Text = "Server IP address:";
            m_ipAddressRadioButton.Location = new Point(12, 44);
            m_ipAddressRadioButton.AutoSize = true;
            m_ipAddressRadioButton.Enabled = !m_readOnly;
            m_ipAddressComboBox = new ComboBox();
            m_ipAddressComboBox.Location = new Point(180, 44);
            m_ipAddressComboBox.Size = new Size(200, 20);
            m_ipAddressComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            m_ipAddressComboBox.Enabled = !m_readOnly;
            Controls.Add(m_hostNameRadioButton);
            Controls.Add(m_hostNameTextBox);
            Controls.Add(m_ipAddressRadioButton);
            Controls.Add(m_ipAddressComboBox);

            m_workstationPortUpDown = NewUpDown(1, 65535);
            AddRow("Workstation port:", m_workstationPortUpDown, 84);
            m_eventReceiverPortUpDown = NewUpDown(1, 65535);
            AddRow("Server event port:", m_eventReceiverPortUpDown, 116);
            m_reportingPeriodUpDown = NewUpDown(1, 86400);
            AddRow("Report every (seconds):", m_reportingPeriodUpDown, 148);

            Button okButton = new Button();
            okButton.Text = "OK";
            okButton.Location = new Point(224, 192);
            okButton.Size = new Size(75, 25);
            okButton.DialogResult = DialogResult.OK;
            Button cancelButton = new Button();
            cancelButton.Text = "Cancel";
            cancelButton.Location = new Point(305, 192);
            cancelButton.Size = new Size(75, 25);
            cancelButton.DialogResult = DialogResult.Cancel;
            Controls.Add(okButton);
            Controls.Add(cancelButton);

            AcceptButton = okButton;
            CancelButton = cancelButton;
            ClientSize = new Size(392, 229);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ResumeLayout(false);
        }

        #endregion
    }
}
