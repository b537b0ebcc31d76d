using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.ManagementConsole;
using Obvilix.Console.Common;
using Obvilix.Console.MMC;
using Xunit;

namespace Obvilix.Tests
{
    /// <summary>
    /// The console's users and its root's About page (J10, J19), as the console joins them: the
    /// users dialog of the server node with its user dialog, and the root node's property sheet.
    /// </summary>
    public class UsersTests : IDisposable
    {
        private readonly Server m_server = new Server();

        public void Dispose()
        {
            m_server.Dispose();
        }

        [Fact]
        public void J10_UsersAreCreatedEditedAndRemovedWithTheirProductRolesPickedInTheTree()
        {
            using (Mmc l_Mmc = new Mmc())
            {
                l_Mmc.Connect(l_Mmc.FirstConnectDialog(), m_server, Server.Password);
                CoreServerNode l_Node = l_Mmc.Connected();
                l_Mmc.Select(l_Node);
                l_Mmc.ClickPane(ConsoleResourceMgr.GetString("tag_csn_ManageUsersActionName"));
                ManageUsersDlg l_Users = l_Mmc.Dialog<ManageUsersDlg>();
                ListView l_List = Mmc.Find<ListView>(l_Users, "listView_UsersAndRoles");

                l_Mmc.Click(l_Users, "button_CreateUser");
                CreateEditUserDlg l_Create = l_Mmc.Dialog<CreateEditUserDlg>();
                CreateUser(l_Mmc, l_Create, "alice", 1);
                CreateUser(l_Mmc, l_Create, "bob", -1);
                l_Mmc.Click(l_Create, "button_Close");
                l_Mmc.When(() => !l_Create.Visible, "the users created");

                // alice's row selected, for Edit; the tree shows her role picked.
                SelectRow(l_Mmc, l_List, "alice");
                l_Mmc.Click(l_Users, "button_EditUser");
                CreateEditUserDlg l_Edit = l_Mmc.Dialog<CreateEditUserDlg>();
                TreeView l_Tree = Mmc.Find<TreeView>(l_Edit, "treeView_ProductRolesAndPriveleges");
                l_Mmc.Ui(() =>
                {
                    Assert.Equal(new[] { 0, 1, 0, 0, 0 }, l_Tree.Nodes[0].Nodes.Cast<TreeNode>().Select(role => role.ImageIndex));
                    Assert.NotEqual(((Bitmap)l_Tree.ImageList.Images[0]).GetPixel(8, 8), ((Bitmap)l_Tree.ImageList.Images[1]).GetPixel(8, 8));
                    return true;
                });
                PickRole(l_Mmc, l_Edit, 3);
                l_Mmc.Click(l_Edit, "button_OK");
                Answer(l_Mmc, l_Edit.Text, DialogResult.OK);
                l_Mmc.When(() => !l_Edit.Visible, "alice edited");

                SelectRow(l_Mmc, l_List, "bob");
                l_Mmc.Click(l_Users, "button_RemoveUser");
                Answer(l_Mmc, l_Users.Text, DialogResult.Yes);

                string l_Administrator = l_Mmc.Ui(() => l_Tree.Nodes[0].Nodes[3].Text);
                l_Mmc.When(() => l_List.Items.Count == 2 && l_List.Items[1].SubItems[1].Text == "alice" && l_List.Items[1].SubItems[3].Text == l_Administrator,
                    "alice an administrator of the 007 product, bob removed");

                // A new password is set by deleting and recreating the account: an e-mail stored
                // elsewhere that the dialog's rules refuse stops it before the account is deleted.
                Assert.True(l_Node.CoreService.MembershipManagerProxy.UpdateUser("alice", "alice@lab", true, false));
                SelectRow(l_Mmc, l_List, "alice");
                l_Mmc.Click(l_Users, "button_EditUser");
                l_Edit = l_Mmc.Dialog<CreateEditUserDlg>();
                l_Mmc.Do(l_Edit, () =>
                {
                    foreach (TextBox l_Password in new[] { Mmc.Find<TextBox>(l_Edit, "textBox_Password1"), Mmc.Find<TextBox>(l_Edit, "textBox_Password2") })
                    {
                        l_Password.Focus();
                        l_Password.Text = "Userpw5678";
                    }
                });
                l_Mmc.Click(l_Edit, "button_OK");
                Answer(l_Mmc, l_Edit.Text, DialogResult.OK);
                Form l_Refused = l_Mmc.Message(ConsoleResourceMgr.GetString("tag_um_InvalidEmailFormat"));
                l_Mmc.Do(l_Refused, () => l_Refused.DialogResult = DialogResult.OK);
                Assert.True(l_Node.CoreService.MembershipManagerProxy.UserExists("alice"));
                l_Mmc.Click(l_Edit, "button_Cancel");
                l_Mmc.When(() => !l_Edit.Visible, "the edit dialog closed");
                l_Mmc.Click(l_Users, "button_Close");
            }
        }

        [Fact]
        public void J19_TheRootNodesPropertiesShowTheConsolesAboutPage()
        {
            using (Mmc l_Mmc = new Mmc())
            {
                l_Mmc.Click(l_Mmc.FirstConnectDialog(), "button_Cancel");
                l_Mmc.ClickPane(l_Mmc.Root.DisplayName, StandardVerbs.Properties.ToString());
                Form l_Sheet = l_Mmc.Dialog<Form>(form => form.Text == l_Mmc.Root.DisplayName + " Properties");
                Assert.Equal(new[] { ConsoleResourceMgr.GetString("tag_app_About_title") },
                             l_Mmc.Ui(() => Mmc.Controls(l_Sheet).OfType<TabControl>().Single().TabPages.Cast<TabPage>().Select(page => page.Text).ToArray()));
                l_Mmc.Do(l_Sheet, () => l_Sheet.DialogResult = DialogResult.Cancel);
                l_Mmc.When(() => !l_Sheet.Visible && l_Mmc.Window.Enabled, "the sheet closed");
            }
        }

        /// <summary>Answers the message box of that title.</summary>
        private static void Answer(Mmc mmc, string title, DialogResult result)
        {
            Form l_Box = mmc.Dialog<Form>(form => form.Text == title && form.GetType().Name == "MessageBoxForm");
            mmc.Do(l_Box, () => l_Box.DialogResult = result);
        }

        /// <summary>Creates the user in the dialog with the 007 product's role of that place (-1: none).</summary>
        private static void CreateUser(Mmc mmc, CreateEditUserDlg dialog, string name, int role)
        {
            mmc.Do(dialog, () =>
            {
                dialog.Controls.Find("textBox_User", true).Single().Text = name;
                dialog.Controls.Find("textBox_Password1", true).Single().Text = "Userpw1234";
                dialog.Controls.Find("textBox_Password2", true).Single().Text = "Userpw1234";
            });
            if (role >= 0)
            {
                PickRole(mmc, dialog, role);
            }
            mmc.Click(dialog, "button_Create");
            Answer(mmc, dialog.Text, DialogResult.OK);
            mmc.When(() => dialog.Controls.Find("textBox_User", true).Single().Text.Length == 0, "the dialog ready for the next user");
        }

        /// <summary>Clicks the radio image of the 007 product's role of that place.</summary>
        private static void PickRole(Mmc mmc, CreateEditUserDlg dialog, int role)
        {
            TreeView l_Tree = Mmc.Find<TreeView>(dialog, "treeView_ProductRolesAndPriveleges");
            mmc.Do(dialog, () =>
            {
                l_Tree.Nodes[0].Expand();
                Rectangle l_Row = l_Tree.Nodes[0].Nodes[role].Bounds;
                MouseEventArgs l_Click = new MouseEventArgs(MouseButtons.Left, 1, l_Row.X - 8, l_Row.Y + l_Row.Height / 2, 0);
                typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(l_Tree, new object[] { l_Click });
            });
        }

        /// <summary>Selects the user's row in the focused list (again, while the dialog still reloads the list), until Edit and Remove are on.</summary>
        private static void SelectRow(Mmc mmc, ListView list, string user)
        {
            Form l_Dialog = list.FindForm();
            mmc.When(() =>
            {
                ListViewItem l_Row = list.Items.Cast<ListViewItem>().FirstOrDefault(item => item.SubItems[1].Text == user);
                if (null != l_Row)
                {
                    list.Focus();
                    l_Row.Selected = true;
                }
                return Mmc.Find<Button>(l_Dialog, "button_EditUser").Enabled && Mmc.Find<Button>(l_Dialog, "button_RemoveUser").Enabled;
            }, "Edit and Remove for " + user);
        }
    }
}
