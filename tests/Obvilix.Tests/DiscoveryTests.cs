using System;
using System.Linq;
using System.Windows.Forms;
using Microsoft.ManagementConsole;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.MMC;
using Xunit;

namespace Obvilix.Tests
{
    /// <summary>
    /// The workstations the console shows beside the managed list (J32, J34, J36), as the console
    /// joins them: a product's own nodes, the network's domains and workgroups, and the LDAP
    /// connections to the directory of the Core Server stand-in (directory.xml).
    /// </summary>
    public class DiscoveryTests : IDisposable
    {
        private readonly Server m_server = new Server();

        public void Dispose()
        {
            m_server.Dispose();
        }

        private Mmc Connected()
        {
            Mmc l_Mmc = new Mmc();
            l_Mmc.Connect(l_Mmc.FirstConnectDialog(), m_server, Server.Password);
            l_Mmc.Connected();
            return l_Mmc;
        }

        [Fact]
        public void J32_TheProductNodeListsItsFrozenAndThawedWorkstations()
        {
            using (Mmc l_Mmc = Connected())
            {
                ProductSpecificScopeNode l_Product = l_Mmc.Node<ProductSpecificScopeNode>();

                l_Mmc.Select(l_Mmc.Node<ProductGroupScopeNode>(node => node.Parent == l_Product && node.DisplayName == "Frozen"));
                l_Mmc.Lists("LAB-PC01");

                l_Mmc.Select(l_Mmc.Node<ProductGroupScopeNode>(node => node.Parent == l_Product && node.DisplayName == "Thawed"));
                l_Mmc.Lists("LAB-PC02");
            }
        }

        [Fact]
        public void J34_NetworkDiscoveryListsTheDomainsAndTheirMachinesWithTheOneWithoutAnAgent()
        {
            using (Mmc l_Mmc = Connected())
            {
                NetNeighbourhoodScopeNode l_Network = l_Mmc.Node<NetNeighbourhoodScopeNode>();
                l_Mmc.Select(l_Network);

                l_Mmc.ClickPane(StandardVerbs.Refresh.ToString());

                l_Mmc.When(() => l_Network.Children.ToArray().Select(node => node.DisplayName).SequenceEqual(new[] { "WORKGROUP", "OFFICE" }), "the domains");
                l_Mmc.Select(l_Mmc.Node<NetNeighbourhoodScopeNode>(node => node.Parent == l_Network && node.DisplayName == "OFFICE"));
                l_Mmc.Lists("OFFICE-PC01", "OFFICE-PC02");
            }
        }

        [Fact]
        public void J36_AnLdapConnectionIsRefusedForAWrongPasswordThenAddedBrowsedRefreshedEditedAndDeleted()
        {
            using (Mmc l_Mmc = Connected())
            {
                LdapConnectionsScopeNode l_Connections = l_Mmc.Node<LdapConnectionsScopeNode>();
                l_Mmc.Select(l_Connections);
                l_Mmc.ClickPane(ConsoleResourceMgr.GetString("tag_ldap_AddConn"));
                LdapGroupsDlg l_Dialog = l_Mmc.Dialog<LdapGroupsDlg>();
                l_Mmc.Do(l_Dialog, () =>
                {
                    l_Dialog.Controls.Find("m_ServerName", true).Single().Text = "ldap.lab.local";
                    l_Dialog.Controls.Find("m_LdapDomainName", true).Single().Text = "lab.local";
                    ((RadioButton)l_Dialog.Controls.Find("m_bUserConn", true).Single()).Checked = true;
                    l_Dialog.Controls.Find("m_Username", true).Single().Text = "ldapreader";
                    l_Dialog.Controls.Find("m_Password", true).Single().Text = "wrong";
                });

                l_Mmc.Click(l_Dialog, "button1");
                Form l_Refusal = l_Mmc.Message(ELdapFailureCode.ERROR_INVALID_CREDENTIALS.GetDescription());
                l_Mmc.Do(l_Refusal, () => l_Refusal.DialogResult = DialogResult.OK);
                l_Mmc.When(() => !l_Refusal.Visible && l_Dialog.Visible, "the dialog again");
                l_Mmc.Do(l_Dialog, () => l_Dialog.Controls.Find("m_Password", true).Single().Text = "ldapsecret");

                // Browse: the domain's units and groups; the unit chosen becomes the target.
                l_Mmc.Click(l_Dialog, "buttonBrowseLdap");
                BrowseLdap l_Browse = l_Mmc.Dialog<BrowseLdap>();
                TreeView l_Tree = l_Mmc.Ui(() => l_Browse.Controls.OfType<TreeView>().Single());
                l_Mmc.Do(l_Browse, () => l_Tree.Nodes[0].Expand());
                l_Mmc.When(() => l_Tree.Nodes[0].Nodes.Cast<TreeNode>().Select(node => node.Text).SequenceEqual(new[] { "Computers", "Lab", "Office", "Lab Workstations" }), "the units and groups");
                l_Mmc.Do(l_Browse, () =>
                {
                    l_Tree.SelectedNode = l_Tree.Nodes[0].Nodes[1];
                    ((Button)l_Browse.AcceptButton).PerformClick();
                });
                l_Mmc.When(() => l_Dialog.Controls.Find("m_TargetOU", true).Single().Text == "OU=Lab", "the target OU=Lab");
                l_Mmc.Click(l_Dialog, "button1");

                LdapConnectionNode l_Node = l_Mmc.Node<LdapConnectionNode>(node => node.Parent == l_Connections);
                Assert.Equal("ldap.lab.local (OU=Lab,DC=lab,DC=local)", l_Mmc.Ui(() => l_Node.DisplayName));
                l_Mmc.Select(l_Node);
                l_Mmc.ClickPane(StandardVerbs.Refresh.ToString());
                l_Mmc.Lists("LAB-PC01", "LAB-PC02");

                // Edit: only the credentials and the computers-only choice can change.
                l_Mmc.ClickPane(ConsoleResourceMgr.GetString("tag_ldap_UpdateConnInfo"));
                LdapGroupsDlg l_Edit = l_Mmc.Dialog<LdapGroupsDlg>();
                l_Mmc.Do(l_Edit, () => ((CheckBox)l_Edit.Controls.Find("m_ShowOnlyGroupsWithComputers", true).Single()).Checked = false);
                l_Mmc.Click(l_Edit, "button1");
                l_Mmc.When(() => !l_Edit.Visible, "the edit dialog closed");
                Assert.False(l_Node.CoreClient.LdapGroupsProxy.GetGroupData(l_Node.m_LdapGroupData.Id).Connection.m_bOnlyGroupsWithComputers);

                l_Mmc.ClickPane(StandardVerbs.Delete.ToString());
                Form l_Query = l_Mmc.Dialog<Form>(form => form.Text == ConsoleResourceMgr.GetString("tag_ugn_DeleteGroupQueryTitle"));
                l_Mmc.Do(l_Query, () => l_Query.DialogResult = DialogResult.Yes);
                l_Mmc.When(() => 0 == l_Connections.Children.Count, "the connection's node removed");
                Assert.Empty(l_Node.CoreClient.LdapGroupsProxy.GetAllConnections());
            }
        }
    }
}
