using System;
using System.Linq;
using System.Windows.Forms;
using Microsoft.ManagementConsole;
using Obvilix.Console.MMC;
using Obvilix.Console.SDK;
using Obvilix.Server.TaskProcessor;
using Xunit;

namespace Obvilix.Tests
{
    /// <summary>
    /// The workstations and their actions (J22-J26) as the console joins them: the stand-in MMC
    /// window on ConsoleSnapin, connected to the Core Server stand-in, driven through Managed
    /// Workstations, its list, the actions pane and the console's dialogs. Each test asks only
    /// that every workstation has its result (the agents' answers are AgentTests').
    /// </summary>
    public class WorkstationActionsTests : IDisposable
    {
        /// <summary>A server of its own for each test.</summary>
        private readonly Server m_server = new Server();

        public void Dispose()
        {
            m_server.Dispose();
        }

        [Fact]
        public void J22_ManagedWorkstationsShowTheWorkstationsWithThe007LoadinsColumns()
        {
            using (Mmc l_Mmc = new Mmc())
            {
                ShowManagedWorkstations(l_Mmc);

                string[][] l_Rows = l_Mmc.Ui(() => l_Mmc.Rows());
                Assert.Contains(DFLoadinResourceMgr.GetString("tag_wlv_Status_DFStatusFrozen"), l_Rows.Single(row => row[0] == "LAB-PC01"));
                Assert.Contains(DFLoadinResourceMgr.GetString("tag_wlv_Status_DFStatusThawed"), l_Rows.Single(row => row[0] == "LAB-PC02"));
                Assert.All(l_Rows, row => Assert.Contains("7.0.0.1", row));
            }
        }

        [Fact]
        public void J23_RefreshChecksTheWorkstationsAndTheListShowsEachOnesOnlineStatus()
        {
            using (Mmc l_Mmc = new Mmc())
            {
                CoreServerNode l_Node = ShowManagedWorkstations(l_Mmc);
                int l_Online = l_Mmc.Ui(() => Array.IndexOf(l_Mmc.Columns(), "Online Status"));

                l_Mmc.ClickPane(StandardVerbs.Refresh.ToString());
                TaskStatus l_Check = l_Mmc.When(() => l_Node.CoreService.TaskProcessorHelper.GetTaskStatus()
                    .FirstOrDefault(task => CoreLoadinConstants.checkWksOnlineStatusActionId.Equals(task.TaskActionParams.ActionId) && ETaskTense.History == task.Tense),
                    "the finished status check");
                string[] l_Answered = l_Mmc.Ui(() => l_Node.CoreService.TaskProcessorHelper.GetTaskWorkstationsStatus(l_Check.Id).Succeeded.Select(wks => wks.WorkstationDisplayName).ToArray());
                l_Mmc.When(() => l_Mmc.Rows().All(row => row[l_Online] == (l_Answered.Contains(row[0]) ? "Online" : "Offline")), "each workstation's online status");
            }
        }

        [Fact]
        public void J24_OneAndTwoWorkstationsOfferTheLoadinsActionsAndOneRunsAsATaskWithEachWorkstationsResult()
        {
            using (Mmc l_Mmc = new Mmc())
            {
                CoreServerNode l_Node = ShowManagedWorkstations(l_Mmc);
                string[] l_Actions = { "Refresh status", "Check online status", "Wake up", DF("RebootFrozen"), DF("RebootThawed"),
                    DF("ThawedAndLockedClient"), DF("Lock"), DF("UnLock"), DF("InstallDFClient"), DF("UninstallDFClient"), DF("UpgradeDFClient") };
                l_Mmc.SelectRows("LAB-PC01");
                l_Mmc.When(() => l_Actions.All(l_Mmc.PaneOffers) && l_Mmc.PaneOffers("Remote connect"), "the actions for one workstation");
                l_Mmc.SelectRows("LAB-PC01", "LAB-PC02");
                l_Mmc.When(() => l_Actions.All(l_Mmc.PaneOffers), "the actions for two workstations");

                l_Mmc.ClickPane("2 items selected", DF("Lock"));
                AssertResults(FinishedTask(l_Mmc, l_Node, DF("Lock")));
            }
        }

        [Fact]
        public void TheActionBehavioursReachTheConsoleWithEveryLoadinsActions()
        {
            // The console's task factory reads them for each action it runs: an action whose
            // attributes could not travel would leave every run waiting for the server.
            ProductActionBehaviourCollection l_Behaviours = new ServerTasks(m_server).GetProductActionBehaviours();
            Assert.Contains(DFLoadInConstants.InstallWksDFClientActionId, l_Behaviours.ActionInfo.Keys);
            Assert.Contains(CoreLoadinConstants.checkWksOnlineStatusActionId, l_Behaviours.ActionInfo.Keys);
        }

        [Fact]
        public void J25_AScheduledActionAsksForAValidScheduleAndRunsWhenDue()
        {
            using (Mmc l_Mmc = new Mmc())
            {
                CoreServerNode l_Node = ShowManagedWorkstations(l_Mmc);
                l_Mmc.SelectRows("LAB-PC01", "LAB-PC02");
                l_Mmc.ClickPane("2 items selected", "Schedule", "Check online status");

                TaskSchedulerDlg l_Dialog = l_Mmc.Dialog<TaskSchedulerDlg>();
                TextBox l_Name = l_Mmc.Ui(() => Mmc.Controls(l_Dialog).OfType<TextBox>().First());
                l_Mmc.Do(l_Dialog, () => l_Name.Text = String.Empty);
                l_Mmc.Do(l_Dialog, l_Dialog.AcceptButton.PerformClick);
                Form l_Message = l_Mmc.Dialog<Form>(form => form.Text == l_Dialog.Text && form != l_Dialog);
                l_Mmc.Do(l_Message, () => l_Message.DialogResult = DialogResult.OK);
                l_Mmc.When(() => !l_Message.Visible && l_Dialog.Visible, "the schedule dialog again");

                // A start that the dialog shows: a whole minute, 20 s to 80 s ahead.
                DateTime l_Start = DateTime.Now.AddSeconds(80);
                l_Start = l_Start.AddTicks(-(l_Start.Ticks % TimeSpan.TicksPerMinute));
                l_Mmc.Do(l_Dialog, () =>
                {
                    l_Name.Text = "Scheduled check";
                    Mmc.Controls(l_Dialog).OfType<DateTimePicker>().Single().Value = l_Start;
                    l_Dialog.AcceptButton.PerformClick();
                });
                l_Mmc.When(() => TaskNodes(l_Node).FirstOrDefault(task => task.DisplayName.StartsWith("Scheduled check") && ETaskTense.Scheduled == task.TaskStatus.Tense), "the scheduled task");

                // A daily task, which stays scheduled when it runs.
                l_Mmc.ClickPane("2 items selected", "Schedule", "Check online status");
                TaskSchedulerDlg l_Daily = l_Mmc.Dialog<TaskSchedulerDlg>(dialog => dialog != l_Dialog);
                l_Mmc.Do(l_Daily, () =>
                {
                    Mmc.Controls(l_Daily).OfType<TextBox>().First().Text = "Daily check";
                    Mmc.Controls(l_Daily).OfType<ComboBox>().Single().SelectedIndex = 1;
                    Mmc.Controls(l_Daily).OfType<DateTimePicker>().Single().Value = l_Start;
                    l_Daily.AcceptButton.PerformClick();
                });
                TasksNode l_Tasks = (TasksNode)l_Node.Children[1];
                l_Mmc.Select(l_Tasks.Scheduled);
                l_Mmc.When(() => l_Mmc.Rows().Any(row => row[0].StartsWith("Scheduled check")) && l_Mmc.Rows().Any(row => row[0].StartsWith("Daily check")), "the scheduled tasks in Scheduled Tasks");
                AssertResults(FinishedTask(l_Mmc, l_Node, "Scheduled check"));
                AssertResults(FinishedTask(l_Mmc, l_Node, "Daily check"));
                // The open list drops the task that ran, with no new selection, and keeps the daily
                // task, also when it is selected again.
                Func<bool> l_DailyOnly = () => l_Mmc.Rows().Any() && l_Mmc.Rows().All(row => row[0].StartsWith("Daily check"));
                l_Mmc.When(l_DailyOnly, "the daily task alone in Scheduled Tasks");
                l_Mmc.Select(l_Tasks.History);
                l_Mmc.Select(l_Tasks.Scheduled);
                l_Mmc.When(l_DailyOnly, "the daily task alone in Scheduled Tasks selected again");
            }
        }

        [Fact]
        public void J26_AGroupActionRunsOnTheGroupsWorkstations()
        {
            using (Mmc l_Mmc = new Mmc())
            {
                CoreServerNode l_Node = ShowManagedWorkstations(l_Mmc);

                l_Mmc.ClickPane("Group Actions", DF("UnLock"));
                TaskWorkstationsSummary l_Result = FinishedTask(l_Mmc, l_Node, DF("UnLock"));
                AssertResults(l_Result);
                Assert.NotNull(l_Result.GroupId);
            }
        }

        /// <summary>Connects to the server and shows Managed Workstations with its two rows.</summary>
        private CoreServerNode ShowManagedWorkstations(Mmc mmc)
        {
            mmc.Connect(mmc.FirstConnectDialog(), m_server, Server.Password);
            CoreServerNode l_Node = mmc.Connected();
            mmc.Select(mmc.Ui(() => l_Node.Children[0].Children.OfType<ManagedWorkstationsScopeNode>().Single()));
            mmc.When(() => 2 == mmc.Rows().Length, "the two managed workstations");
            return l_Node;
        }

        /// <summary>The workstations' results of the task of the name, once Tasks shows it under Task History.</summary>
        private static TaskWorkstationsSummary FinishedTask(Mmc mmc, CoreServerNode node, string name)
        {
            TaskNode l_Task = mmc.When(() => TaskNodes(node).FirstOrDefault(task => task.DisplayName.StartsWith(name) && ETaskTense.History == task.TaskStatus.Tense),
                "the task " + name + " finished");
            return mmc.Ui(() => l_Task.TaskStatus.WorkstationsSummary);
        }

        private static void AssertResults(TaskWorkstationsSummary result)
        {
            Assert.Equal(2, result.TotalWorkstations);
            Assert.Equal(2, result.SucceededWorkstations + result.FailedWorkstations);
        }

        /// <summary>The task nodes under Tasks; on the UI thread.</summary>
        private static TaskNode[] TaskNodes(CoreServerNode node)
        {
            return Mmc.Descendants(node).OfType<TaskNode>().ToArray();
        }

        private static string DF(string action)
        {
            return DFLoadinResourceMgr.GetString("tag_wlv_DFAction_" + action);
        }
    }
}
