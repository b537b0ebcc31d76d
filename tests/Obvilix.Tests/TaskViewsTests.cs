using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Microsoft.ManagementConsole;
using Obvilix.Console.Common;
using Obvilix.Console.DataStore;
using Obvilix.Console.MMC;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;
using Obvilix.Server.TaskProcessor;
using Xunit;

namespace Obvilix.Tests
{
    /// <summary>
    /// The task views and the workstation lists' clipboard (J37, J40, J41, J29), in the stand-in
    /// MMC window on ConsoleSnapin against the Core Server stand-in. The tasks are made over the
    /// console's own connection, as a load-in action hands them to the server.
    /// </summary>
    public class TaskViewsTests : IDisposable
    {
        private readonly Server m_server = new Server();

        public void Dispose()
        {
            m_server.Dispose();
        }

        /// <summary>The console, connected to the test's server.</summary>
        private Mmc Connect(out CoreServerNode node)
        {
            Mmc l_Mmc = new Mmc();
            l_Mmc.Connect(l_Mmc.FirstConnectDialog(), m_server, Server.Password);
            node = l_Mmc.Connected();
            return l_Mmc;
        }

        /// <summary>
        /// Has the server check the named workstations' agents, now or (scheduled) daily from two
        /// hours on.
        /// </summary>
        private static TaskId Enqueue(CoreServerNode node, string name, ETaskTense tense, params string[] workstations)
        {
            Dictionary<WorkstationId, string> l_Names;
            using (DataStoreAccess l_Store = node.CoreService.CreateDataStore())
            {
                l_Names = l_Store.GetAllWksNames();
            }
            TaskActionParams l_Params = CheckWksStatusActionProcessor.GetActionParams();
            l_Params.TaskName = name;
            Task l_Task = new Task(l_Params, new TaskWorkstations(workstations.Select(wks => new WorkstationInfo(l_Names.Single(n => n.Value == wks).Key, wks))), tense);
            if (ETaskTense.Scheduled == tense)
            {
                l_Task.Schedule = new TaskFactoryBase().CreateTaskSchedule();
                l_Task.Schedule.Add(new DailyTrigger(DateTime.Now.AddHours(2), 1));
            }
            Assert.True(node.CoreService.TaskProcessorHelper.Enqueue(l_Task));
            return l_Task.Id;
        }

        private static TaskNode TaskNode(Mmc mmc, ScopeNode under, TaskId task)
        {
            return mmc.When(() => Mmc.Descendants(under).OfType<TaskNode>().FirstOrDefault(node => node.TaskId == task), "the node of task " + task);
        }

        private static TaskStatusNode StatusNode(Mmc mmc, TaskNode task, ETaskNodeType type)
        {
            return mmc.When(() => task.Children.OfType<TaskStatusNode>().FirstOrDefault(node => node.taskNodeType == type), "the " + type + " node of " + task.DisplayName);
        }

        /// <summary>Waits until the shown task summary, open as it is, counts the workstations.</summary>
        private static void WhenTotal(Mmc mmc, int workstations)
        {
            string l_Total = ConsoleResourceMgr.GetString("tag_tssl_TotalWorsktations");
            mmc.When(() => mmc.Rows().Any(row => row[0] == l_Total && row[1] == workstations.ToString()), "the summary's " + workstations + " workstations");
        }

        [Fact]
        public void J37_TasksThatRanStayInTaskHistoryAfterTheConsoleRestarts()
        {
            TaskId l_Task;
            using (Mmc l_Mmc = Connect(out CoreServerNode l_Node))
            {
                l_Task = Enqueue(l_Node, "Check LAB", ETaskTense.Immediate, "LAB-PC01", "LAB-PC02");
                TaskNode(l_Mmc, ((TasksNode)l_Node.Children[1]).History, l_Task);
            }

            using (Mmc l_Mmc = new Mmc())
            {
                CoreServerNode l_Node = l_Mmc.Connected();
                TaskNode l_Past = TaskNode(l_Mmc, ((TasksNode)l_Node.Children[1]).History, l_Task);
                Assert.Equal("Check LAB", l_Mmc.Ui(() => l_Past.DisplayName));
            }
        }

        [Fact]
        public void J40_ATasksStatusNodeListsEachWorkstationWithItsResult()
        {
            using (Mmc l_Mmc = Connect(out CoreServerNode l_Node))
            {
                TaskId l_Task = Enqueue(l_Node, "Check LAB", ETaskTense.Immediate, "LAB-PC01", "LAB-PC02");
                TaskNode l_Past = TaskNode(l_Mmc, ((TasksNode)l_Node.Children[1]).History, l_Task);

                l_Mmc.Select(StatusNode(l_Mmc, l_Past, ETaskNodeType.all));

                WorkstationTaskStatus[] l_Results = l_Node.CoreService.TaskProcessor.GetTaskWorkstationsStatus(l_Task).All;
                Assert.Equal(new[] { "LAB-PC01", "LAB-PC02" }, l_Results.Select(wks => wks.WorkstationDisplayName).OrderBy(name => name));
                l_Mmc.WhenRows(l_Results.Select(wks => EWksState.Failed == wks.WksState
                    ? wks.WorkstationDisplayName + " | " + ConsoleResourceMgr.GetString("tag_ts_failed") + " | " + wks.ActionResult.FailureMessage
                    : wks.WorkstationDisplayName + " | " + ConsoleResourceMgr.GetString("tag_ts_succeeded")).ToArray());
            }
        }

        /// <summary>OFFICE-PC01 is offline: its check fails. Needs the console's task factory (Factory.CreateTask).</summary>
        [Fact]
        public void J40_RunAgainOnTheFailedWorkstationsCreatesANewTask()
        {
            using (Mmc l_Mmc = Connect(out CoreServerNode l_Node))
            {
                TaskId l_Task = Enqueue(l_Node, "Check", ETaskTense.Immediate, "LAB-PC01", "OFFICE-PC01");
                TasksNode l_Tasks = (TasksNode)l_Node.Children[1];
                TaskNode l_Past = TaskNode(l_Mmc, l_Tasks.History, l_Task);
                int l_Failed = l_Node.CoreService.TaskProcessor.GetTaskStatus(l_Task).WorkstationsSummary.FailedWorkstations;
                Assert.True(l_Failed > 0);

                l_Mmc.Select(StatusNode(l_Mmc, l_Past, ETaskNodeType.failed));
                l_Mmc.ClickPane(string.Format(ConsoleResourceMgr.GetString("tag_mmc_baseTaskSummaryView_reExecuteTaskAction"), l_Failed));

                TaskNode l_Again = l_Mmc.When(() => Mmc.Descendants(l_Tasks).OfType<TaskNode>().FirstOrDefault(node => node.TaskId != l_Task), "the task run again");
                Assert.Equal(l_Failed, l_Node.CoreService.TaskProcessor.GetTaskStatus(l_Again.TaskId).WorkstationsSummary.TotalWorkstations);

                // The summary's total row runs it again on all of its workstations.
                l_Mmc.Select(l_Past);
                WhenTotal(l_Mmc, 2);
                l_Mmc.SelectRows(ConsoleResourceMgr.GetString("tag_tssl_TotalWorsktations"));
                l_Mmc.ClickPane(string.Format(ConsoleResourceMgr.GetString("tag_mmc_baseTaskSummaryView_reExecuteTaskAction"), 2));
                TaskNode l_All = l_Mmc.When(() => Mmc.Descendants(l_Tasks).OfType<TaskNode>().FirstOrDefault(node => node.TaskId != l_Task && node.TaskId != l_Again.TaskId), "the task run again on all");
                Assert.Equal(2, l_Node.CoreService.TaskProcessor.GetTaskStatus(l_All.TaskId).WorkstationsSummary.TotalWorkstations);
            }
        }

        [Fact]
        public void J41_WorkstationsCopiedFromTheListPasteIntoAScheduledTaskAndAreCutOrDeletedThere()
        {
            using (Mmc l_Mmc = Connect(out CoreServerNode l_Node))
            {
                TasksNode l_Tasks = (TasksNode)l_Node.Children[1];
                TaskNode l_Nightly = TaskNode(l_Mmc, l_Tasks.Scheduled, Enqueue(l_Node, "Nightly check", ETaskTense.Scheduled, "OFFICE-PC01"));
                TaskNode l_Weekly = TaskNode(l_Mmc, l_Tasks.Scheduled, Enqueue(l_Node, "Weekly check", ETaskTense.Scheduled, "OFFICE-PC01"));

                l_Mmc.Select(l_Mmc.Node<ManagedWorkstationsScopeNode>());
                l_Mmc.SelectRows("LAB-PC01", "LAB-PC02");
                l_Mmc.ClickPane(StandardVerbs.Copy.ToString());
                l_Mmc.Select(l_Nightly);
                WhenTotal(l_Mmc, 1);
                l_Mmc.ClickPane(StandardVerbs.Paste.ToString());
                WhenTotal(l_Mmc, 3);
                l_Mmc.Select(StatusNode(l_Mmc, l_Nightly, ETaskNodeType.all));
                l_Mmc.WhenRows("OFFICE-PC01", "LAB-PC01", "LAB-PC02");

                // LAB-PC02 moves to the weekly task.
                l_Mmc.SelectRows("LAB-PC02");
                l_Mmc.ClickPane(StandardVerbs.Cut.ToString());
                l_Mmc.Select(l_Weekly);
                WhenTotal(l_Mmc, 1);
                l_Mmc.ClickPane(StandardVerbs.Paste.ToString());
                WhenTotal(l_Mmc, 2);
                l_Mmc.Select(StatusNode(l_Mmc, l_Weekly, ETaskNodeType.all));
                l_Mmc.WhenRows("OFFICE-PC01", "LAB-PC02");

                // LAB-PC01 is deleted from the nightly task.
                l_Mmc.Select(StatusNode(l_Mmc, l_Nightly, ETaskNodeType.all));
                l_Mmc.WhenRows("OFFICE-PC01", "LAB-PC01");
                l_Mmc.SelectRows("LAB-PC01");
                l_Mmc.ClickPane("LAB-PC01", StandardVerbs.Delete.ToString());
                string l_Title = ConsoleResourceMgr.GetString("tag_cl_EnterpriseConsoleCore");
                Form l_Question = l_Mmc.Dialog<Form>(form => form.Text == l_Title);
                l_Mmc.Do(l_Question, () => l_Question.DialogResult = DialogResult.Yes);
                l_Mmc.WhenRows("OFFICE-PC01");
                l_Mmc.When(() => l_Node.CoreService.TaskProcessor.GetTaskWorkstationsStatus(l_Nightly.TaskId).All.Select(wks => wks.WorkstationDisplayName).SequenceEqual(new[] { "OFFICE-PC01" }),
                    "LAB-PC01 deleted from the task");
            }
        }

        [Fact]
        public void J29_WorkstationsAreCopiedIntoACustomGroupMovedToAnotherAndRemovedFromIt()
        {
            using (Mmc l_Mmc = Connect(out CoreServerNode l_Node))
            {
                GroupsManager l_Groups = l_Node.CoreService.GroupsManager;
                foreach (string l_Name in new[] { "Lab Room", "Office Room" })
                {
                    Assert.True(l_Groups.AddGroup(l_Groups.CreateGroup(new GroupId(ConsoleConstants.CustomWorkstationsGroupId), l_Name, l_Groups.Factory.CreateFilter())));
                }
                UserGroupNode l_Lab = l_Mmc.Node<UserGroupNode>(group => group.DisplayName == "Lab Room");
                UserGroupNode l_Office = l_Mmc.Node<UserGroupNode>(group => group.DisplayName == "Office Room");

                l_Mmc.Select(l_Mmc.Node<ManagedWorkstationsScopeNode>());
                l_Mmc.SelectRows("LAB-PC01", "LAB-PC02");
                l_Mmc.ClickPane(StandardVerbs.Copy.ToString());
                l_Mmc.Select(l_Lab);
                l_Mmc.ClickPane(StandardVerbs.Paste.ToString());
                l_Mmc.WhenRows("LAB-PC01", "LAB-PC02");

                // LAB-PC02 moves to the office room.
                l_Mmc.SelectRows("LAB-PC02");
                l_Mmc.ClickPane(StandardVerbs.Cut.ToString());
                l_Mmc.Select(l_Office);
                l_Mmc.ClickPane(StandardVerbs.Paste.ToString());
                l_Mmc.WhenRows("LAB-PC02");
                l_Mmc.Select(l_Lab);
                l_Mmc.WhenRows("LAB-PC01");

                l_Mmc.SelectRows("LAB-PC01");
                l_Mmc.ClickPane(ConsoleResourceMgr.GetString("tag_wlv_ActionRemoveFromGroupDisplayName"));
                l_Mmc.WhenRows();
            }
        }
    }
}
