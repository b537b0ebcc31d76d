using System;
using System.Drawing;
using System.Windows.Forms;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// Lets the user pick a container of a directory: the tree starts at the connection's domain
    /// (its container without the target part) and reads each container's children through the
    /// Core Server when it is opened.
    /// </summary>
    internal class BrowseLdap : CoreForm
    {
        #region Fields

        private readonly CoreServiceClient m_coreClient;
        private TreeView m_tree = new TreeView();

        #endregion

        #region Construction

        public BrowseLdap(CoreServiceClient coreClient, LdapConnectionInfo connInfo)
        {
            m_coreClient = coreClient;
            InitializeComponent();

            string root = connInfo.m_sDistinguishedName;
            if (connInfo.m_sTargetOU.Length > 0 && root.StartsWith(connInfo.m_sTargetOU, StringComparison.OrdinalIgnoreCase))
            {
                root = root.Substring(connInfo.m_sTargetOU.Length).TrimStart(',');
            }
            LdapGroupData rootData = new LdapGroupData(connInfo, new LdapGroupId(), root);
            rootData.Path = root;
            m_tree.Nodes.Add(MakeNode(rootData));
        }

        #endregion

        #region Properties

        /// <summary>
        /// The distinguished name of the chosen container.
        /// </summary>
        public string SelectedContainerDn { get; private set; }

        #endregion

        #region Methods

        private static TreeNode MakeNode(LdapGroupData data)
        {
            TreeNode node = new TreeNode(data.DisplayName) { Tag = data };
            if (data.HasChildren)
            {
                node.Nodes.Add(new TreeNode());
            }
            return node;
        }

        /// <summary>
        /// Reads the children the first time a container opens.
        /// </summary>
        private void OnBeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            if (1 != e.Node.Nodes.Count || null != e.Node.Nodes[0].Tag)
            {
                return;
            }
            e.Node.Nodes.Clear();
            try
            {
                Cursor = Cursors.WaitCursor;
                foreach (LdapGroupData child in m_coreClient.LdapGroupsProxy.GetChildren((LdapGroupData)e.Node.Tag))
                {
                    e.Node.Nodes.Add(MakeNode(child));
                }
            }
            catch (CoreLdapException ex)
            {
                m_coreClient.ShowMessageBox(ex.GetResultString(), Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        private void OnOk(object sender, EventArgs e)
        {
            if (null == m_tree.SelectedNode)
            {
                return;
            }
            SelectedContainerDn = ((LdapGroupData)m_tree.SelectedNode.Tag).Path;
            DialogResult = DialogResult.OK;
            Close();
        }

        private void InitializeComponent()
        {
            Text = ConsoleResourceMgr.GetString("tag_bl_Title");
            ClientSize = new Size(380, 360);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;

            m_tree.Location = new Point(12, 12);
            m_tree.Size = new Size(356, 300);
            m_tree.HideSelection = false;
            m_tree.BeforeExpand += OnBeforeExpand;

            Button ok = new Button() { Text = ConsoleResourceMgr.GetString("tag_af_OK"), Location = new Point(212, 325) };
            Button cancel = new Button() { Text = ConsoleResourceMgr.GetString("tag_af_Cancel"), Location = new Point(293, 325), DialogResult = DialogResult.Cancel };
            ok.Click += OnOk;
            Controls.AddRange(new Control[] { m_tree, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        #endregion
    }
}
