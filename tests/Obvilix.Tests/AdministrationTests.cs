using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.ManagementConsole;
using Obvilix.Console.Common;
using Obvilix.Console.MMC;
using Obvilix.Console.MMC.InternalClasses;
using Obvilix.Server.TaskProcessor;
using Obvilix.Server.WebConsole;
using Xunit;

namespace Obvilix.Tests
{
    /// <summary>
    /// The administration of a Core Server from the console (J9, J13, J15, J16, J18, J20, J28), as the
    /// console joins it: the setup wizard's administrator, the certificate, the server's pages,
    /// and what the server keeps of them over a restart.
    /// </summary>
    public class AdministrationTests : IDisposable
    {
        private readonly Server m_server = new Server();

        public void Dispose()
        {
            m_server.Dispose();
        }

        /// <summary>
        /// The connection the console's set-up of its local server makes (without credentials),
        /// to the test's server rather than to the default port.
        /// </summary>
        private class SetupClient : UICoreServiceClient
        {
            public SetupClient(ConsoleSnapin snapin, int port)
                : base(snapin, "localhost", port)
            {
                EnableNamedPipeBinding = true;
            }
        }

        /// <summary>Connects the console's first dialog to the server and selects its node.</summary>
        private CoreServerNode Connect(Mmc mmc)
        {
            mmc.Connect(mmc.FirstConnectDialog(), m_server, Server.Password);
            CoreServerNode l_Node = mmc.Connected();
            mmc.Select(l_Node);
            return l_Node;
        }

        /// <summary>The server node's property sheet, on the tab of that title.</summary>
        private static Form OpenSheet(Mmc mmc, CoreServerNode node, string tab)
        {
            mmc.ClickPane(StandardVerbs.Properties.ToString());
            return mmc.Sheet(node, tab);
        }

        [Fact]
        public void J9_TheSetupWizardsAdministratorHasTheAdministratorsActions()
        {
            // A server set up but for its administrator: its membership database is new.
            m_server.Stop();
            File.Delete(m_server.DataFile("Membership.xml"));
            string l_Config = m_server.DataFile("ServerConfig.xml");
            File.WriteAllText(l_Config, Regex.Replace(File.ReadAllText(l_Config), "<MembershipDatabaseStatus>\\w+<", "<MembershipDatabaseStatus>DoesNotExist<"));
            m_server.Start(false);

            using (Mmc l_Mmc = new Mmc())
            {
                l_Mmc.Click(l_Mmc.FirstConnectDialog(), "button_Cancel");
                // The wizard for the local server, as the root node runs it at start.
                CoreServerNode l_Local = l_Mmc.Ui(() => new CoreServerNode(l_Mmc.Root));
                Task l_Wizard = Task.Run(() =>
                {
                    l_Local.SilentConnectWithExceptions(new SetupClient(l_Mmc.Root.SnapIn, m_server.Port), new CoreServiceConnectStatus());
                    typeof(ConsoleRootNode).GetMethod("ShowWizard", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(l_Mmc.Root, new object[] { l_Local });
                });
                CoreSetupForm l_Setup = l_Mmc.Dialog<CoreSetupForm>();
                l_Mmc.Press(l_Setup, "Next >");
                l_Mmc.When(() => l_Setup.CoreAdministratorState.Visible, "the administrator page");
                l_Mmc.Do(l_Setup, () =>
                {
                    Mmc.Find<TextBox>(l_Setup, "textBoxCoreAdministrator").Text = "labadmin";
                    Mmc.Find<TextBox>(l_Setup, "textBoxPassword").Text = "Labadmin9";
                    Mmc.Find<TextBox>(l_Setup, "textBoxConfirmPassword").Text = "Labadmin9";
                });
                l_Mmc.Press(l_Setup, "Next >");
                l_Mmc.Press(l_Setup, "Apply");
                l_Mmc.Press(l_Setup, "Finish");
                Assert.True(l_Wizard.Wait(Mmc.TimeoutMs), "The wizard does not end.");

                CoreServerNode l_Node = l_Mmc.When(() => l_Mmc.Root.ServerNodes.FirstOrDefault(node => node.Initialized && node.CoreService.Credentials.UserName == "labadmin"), "the administrator's connection");
                l_Mmc.When(() => Mmc.Offers(l_Node, "tag_csn_ManageUsersActionName") && Mmc.Offers(l_Node, "tag_csn_ExportCertificateActionName"), "the administrator's actions");
            }
        }

        [Fact]
        public void J13_TheExportedServerCertificateHoldsItsPrivateKey()
        {
            string l_File = m_server.DataFile("Exported.pfx");
            using (Mmc l_Mmc = new Mmc())
            {
                Connect(l_Mmc);
                l_Mmc.ClickPane(ConsoleResourceMgr.GetString("tag_csn_ExportCertificateActionName"));
                ExportCertificateDialog l_Dialog = l_Mmc.Dialog<ExportCertificateDialog>();
                l_Mmc.Do(l_Dialog, () =>
                {
                    Mmc.Find<TextBox>(l_Dialog, "textBoxPfxFilePath").Text = l_File;
                    Mmc.Find<TextBox>(l_Dialog, "textBoxPassword").Text = "Certpw123";
                    Mmc.Find<TextBox>(l_Dialog, "textBoxConfirmPassword").Text = "Certpw123";
                });
                l_Mmc.Click(l_Dialog, "button_Export");
                l_Mmc.When(() => !l_Dialog.Visible, "the exported certificate");
            }

            X509Certificate2 l_Certificate = new X509Certificate2(l_File, "Certpw123");
            Assert.Equal("CN=ObvilixCore", l_Certificate.Subject);
            Assert.True(l_Certificate.HasPrivateKey);
        }

        [Fact]
        public void J15_TheServerPagesSettingsSurviveARestartOfTheServer()
        {
            string l_Tab = ConsoleResourceMgr.GetString("tag_app_Server_title");
            using (Mmc l_Mmc = new Mmc())
            {
                Form l_Sheet = OpenSheet(l_Mmc, Connect(l_Mmc), l_Tab);
                l_Mmc.Do(l_Sheet, () =>
                {
                    Mmc.Find<RadioButton>(l_Sheet, "radioButton_ConnectByName").Checked = true;
                    Mmc.Find<NumericUpDown>(l_Sheet, "numericUpDown_DeleteEventsOlderThanDays").Value = 9;
                    Mmc.Find<NumericUpDown>(l_Sheet, "numericUpDown_DeleteTasksOlderThanDays").Value = 12;
                    Mmc.Find<RadioButton>(l_Sheet, "radioButton_AllExceptReboot").Checked = true;
                });
                l_Mmc.Press(l_Sheet, "OK");
                l_Mmc.When(() => !l_Sheet.Visible, "the sheet closed");
            }
            m_server.Stop();
            m_server.Start();

            using (Mmc l_Mmc = new Mmc())
            {
                CoreServerNode l_Node = l_Mmc.Connected();
                l_Mmc.Select(l_Node);
                Form l_Sheet = OpenSheet(l_Mmc, l_Node, l_Tab);
                l_Mmc.Ui(() =>
                {
                    Assert.True(Mmc.Find<RadioButton>(l_Sheet, "radioButton_ConnectByName").Checked);
                    Assert.Equal(9, Mmc.Find<NumericUpDown>(l_Sheet, "numericUpDown_DeleteEventsOlderThanDays").Value);
                    Assert.Equal(12, Mmc.Find<NumericUpDown>(l_Sheet, "numericUpDown_DeleteTasksOlderThanDays").Value);
                    Assert.True(Mmc.Find<RadioButton>(l_Sheet, "radioButton_AllExceptReboot").Checked);
                    return true;
                });
                l_Mmc.Press(l_Sheet, "Cancel");
            }
        }

        [Fact]
        public void J16_ActionBehaviourEditedForTwoActionsIsShownAgainOnReopening()
        {
            using (Mmc l_Mmc = new Mmc())
            {
                Form l_Sheet = OpenSheet(l_Mmc, Connect(l_Mmc), ConsoleResourceMgr.GetString("tag_app_Server_title"));
                ConfigureActionBehaviour l_Dialog = OpenActionBehaviour(l_Mmc, l_Sheet);
                string[] l_Before = Rows(l_Mmc, l_Dialog);
                EditAction(l_Mmc, l_Dialog, 0, "m_ActiveCheckBox");
                EditAction(l_Mmc, l_Dialog, 1, "m_AutoWolCheckBox");
                string[] l_Edited = Rows(l_Mmc, l_Dialog);
                Assert.NotEqual(l_Before[0], l_Edited[0]);
                Assert.NotEqual(l_Before[1], l_Edited[1]);
                l_Mmc.Click(l_Dialog, "button2");
                l_Mmc.When(() => !l_Dialog.Visible, "the dialog closed");

                l_Dialog = OpenActionBehaviour(l_Mmc, l_Sheet);
                Assert.Equal(l_Edited, Rows(l_Mmc, l_Dialog));
                l_Mmc.Click(l_Dialog, "button4");
                l_Mmc.When(() => !l_Dialog.Visible, "the dialog closed");
                l_Mmc.Press(l_Sheet, "Cancel");
            }
        }

        private static ConfigureActionBehaviour OpenActionBehaviour(Mmc mmc, Form sheet)
        {
            mmc.Click(sheet, "button_ConfigureActionBehaviour");
            return mmc.Dialog<ConfigureActionBehaviour>();
        }

        /// <summary>The texts of the rows of the actions' list.</summary>
        private static string[] Rows(Mmc mmc, ConfigureActionBehaviour dialog)
        {
            ListView l_List = Mmc.Find<ListView>(dialog, "m_ActionsListView");
            return mmc.Ui(() => l_List.Items.Cast<ListViewItem>().Select(item => string.Join("|", item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(cell => cell.Text))).ToArray());
        }

        /// <summary>Edits the action of that row: a click on the behaviour's check box, and OK.</summary>
        private static void EditAction(Mmc mmc, ConfigureActionBehaviour dialog, int row, string checkBox)
        {
            ListView l_List = Mmc.Find<ListView>(dialog, "m_ActionsListView");
            mmc.When(() =>
            {
                l_List.Items.Cast<ListViewItem>().ToList().ForEach(item => item.Selected = item.Index == row);
                return l_List.SelectedIndices.Count == 1;
            }, "the row " + row + " alone selected");
            mmc.Click(dialog, "m_EditBtn");
            EditActionBehaviour l_Edit = mmc.Dialog<EditActionBehaviour>();
            mmc.Click(l_Edit, checkBox);
            mmc.Click(l_Edit, "button_OK");
            mmc.When(() => !l_Edit.Visible, "the action edited");
        }

        [Fact]
        public void J18_J28_TheWolWebPageIsSetUpAtItsPortAndTheWolEmailLinksToIt()
        {
            using (Mmc l_Mmc = new Mmc())
            {
                CoreServerNode l_Node = Connect(l_Mmc);
                Form l_Sheet = OpenSheet(l_Mmc, l_Node, ConsoleResourceMgr.GetString("tag_lhpp_WOL_Web_Service"));
                Assert.Equal(8080, l_Mmc.Ui(() => Mmc.Find<NumericUpDown>(l_Sheet, "numericPortNumber").Value));
                l_Mmc.Click(l_Sheet, "checkBoxEnableWol");
                WebConsoleCreatorForm l_Creator = l_Mmc.Dialog<WebConsoleCreatorForm>();
                l_Mmc.Click(l_Creator, "buttonInstall");
                // A button shown from another thread gets its window there: never drawn, it takes no click.
                l_Mmc.When(() => Mmc.Find<Button>(l_Creator, "buttonOK").Visible && !Mmc.Find<Button>(l_Creator, "buttonOK").InvokeRequired, "the web page set up and OK shown on the form's thread");
                l_Mmc.Click(l_Creator, "buttonOK");
                l_Mmc.When(() => !l_Creator.Visible && DialogResult.OK == l_Creator.DialogResult, "the web console form closed with OK");
                // The wake-up service's set-up after it runs on the site that the page's set-up made,
                // without a form.
                l_Mmc.Click(l_Sheet, "checkBoxEnableWakeupAPI");
                l_Mmc.When(() => Mmc.Find<TextBox>(l_Sheet, "textBoxWakeupAPIURL").Text.EndsWith(":8080/WakeupApi/WakeupApiService.svc"), "the wake-up service set up");
                l_Mmc.Do(l_Sheet, () => Mmc.Find<NumericUpDown>(l_Sheet, "numericPortNumber").Value = 8123);
                l_Mmc.Press(l_Sheet, "OK");
                l_Mmc.When(() => !l_Sheet.Visible, "the sheet closed");

                // J28: the e-mail's mailto link goes to the desktop's mail client, with the web page's link at its port.
                l_Mmc.Select(l_Mmc.Node<ManagedWorkstationsScopeNode>());
                l_Mmc.SelectRows("LAB-PC01");
                string l_Link = l_Mmc.Opened(() =>
                {
                    l_Mmc.ClickPane(ConsoleResourceMgr.GetString("tag_wlv_ActionSendWOLEmail"));
                    WOLReminderEmail l_Email = l_Mmc.Dialog<WOLReminderEmail>();
                    l_Mmc.Do(l_Email, () => Mmc.Find<TextBox>(l_Email, "m_EmailsTextbox").Text = "alice@lab.local");
                    l_Mmc.Click(l_Email, "m_SendEmailBtn");
                });
                Assert.StartsWith("mailto:alice@lab.local?", l_Link);
                Assert.Contains(":8123/ObvilixCoreWebConsole/Wol/?", l_Link);

                // The e-mail is kept for the next one when it closes: without a subject, its body's lines stay apart.
                string l_Body = "Line 1" + Environment.NewLine + "Line 2";
                Func<WOLReminderEmail> l_Open = () =>
                {
                    l_Mmc.ClickPane(ConsoleResourceMgr.GetString("tag_wlv_ActionSendWOLEmail"));
                    return l_Mmc.Dialog<WOLReminderEmail>();
                };
                WOLReminderEmail l_Template = l_Open();
                l_Mmc.Do(l_Template, () =>
                {
                    Mmc.Find<TextBox>(l_Template, "m_SubjectTextbox").Text = string.Empty;
                    Mmc.Find<TextBox>(l_Template, "m_BodyTextbox").Text = l_Body;
                });
                l_Mmc.Click(l_Template, "m_CancelBtn");
                l_Mmc.When(() => !l_Template.Visible, "the e-mail closed");
                l_Template = l_Open();
                Assert.Equal(l_Body, l_Mmc.Ui(() => Mmc.Find<TextBox>(l_Template, "m_BodyTextbox").Text));
                l_Mmc.Click(l_Template, "m_CancelBtn");
                l_Mmc.When(() => !l_Template.Visible, "the e-mail closed again");
            }
        }

        [Fact]
        public void J20_The007CustomizationCodeSurvivesARestartOfTheServer()
        {
            using (Mmc l_Mmc = new Mmc { CustomizationCode = "mycode123" })
            {
                Connect(l_Mmc);
                l_Mmc.When(() => 1 == l_Mmc.CustomizationPrompts && !Application.OpenForms.OfType<CustomizationCodeDlg>().Any(), "the code answered");
            }
            m_server.Stop();
            m_server.Start();

            using (Mmc l_Mmc = new Mmc { CustomizationCode = "mycode123" })
            {
                CoreServerNode l_Node = l_Mmc.Connected();
                DFLoadinServerConfiguration l_Settings = (DFLoadinServerConfiguration)l_Mmc.Ui(() => l_Node.CoreService.Loadins.OfType<DeepFreezeLoadIn>().Single().ServerConfiguration);
                Assert.NotEmpty(l_Settings.CustmizationCode);
                Assert.Equal(0, l_Mmc.CustomizationPrompts);
            }
        }
    }
}
