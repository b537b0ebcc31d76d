using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// Asks which of the connected Core Servers a report is to cover: the servers that have the
    /// report's load-in are listed by name, address and port, all checked; OK needs at least one.
    /// </summary>
    internal class MultiServerReportDialog : CoreForm
    {
        #region Fields

        private readonly List<CoreServerNode> m_servers;
        private CheckedListBox m_serverList;
        private Button m_okButton;

        #endregion

        #region Construction

        public MultiServerReportDialog(ConsoleSnapin snapIn, ActionInfo actionInfo)
        {
            ActionInfo = actionInfo;
            ConsoleRootNode rootNode = (ConsoleRootNode)snapIn.RootNode;
            lock (rootNode.ServerNodes)
            {
                m_servers = rootNode.ServerNodes
                    .Where(node => node.Initialized && node.CoreService.LoadinManager.FindLoadin(actionInfo.ProductId) != null)
                    .ToList();
            }
            InitializeComponent();
        }

        #endregion

        #region Properties

        /// <summary>The report's action.</summary>
        public ActionInfo ActionInfo { get; private set; }

        /// <summary>The servers the user checked.</summary>
        public List<CoreServerNode> SelectedServers
        {
            get { return m_serverList.CheckedIndices.Cast<int>().Select(index => m_servers[index]).ToList(); }
        }

        #endregion

        #region Private methods

        private void InitializeComponent()
        {
            Label prompt = new Label { Text = "Select the Core Servers to include in the report:", AutoSize = true, Dock = DockStyle.Top, Padding = new Padding(0, 0, 0, 6) };

            m_serverList = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true, IntegralHeight = false };
            foreach (CoreServerNode server in m_servers)
            {
                m_serverList.Items.Add(server.DisplayName + " - " + server.CoreService.RemoteHost, true);
            }
            m_serverList.ItemCheck += (sender, e) =>
            {
                int checkedCount = m_serverList.CheckedItems.Count + (e.NewValue == CheckState.Checked ? 1 : -1);
                m_okButton.Enabled = checkedCount > 0;
            };

            m_okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Enabled = m_servers.Count > 0 };
            Button cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            FlowLayoutPanel buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Bottom, AutoSize = true };
            buttons.Controls.Add(cancelButton);
            buttons.Controls.Add(m_okButton);

            Text = ActionInfo.DisplayName;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            ClientSize = new System.Drawing.Size(360, 260);
            Padding = new Padding(10);
            AcceptButton = m_okButton;
            CancelButton = cancelButton;
            Controls.Add(m_serverList);
            Controls.Add(buttons);
            Controls.Add(prompt);
        }

        #endregion
    }
}
