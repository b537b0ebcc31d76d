using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Console.Common;
using Obvilix.Console.DataStore;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;
using Obvilix.Server.Common;
using Obvilix.Server.TaskProcessor;
using Xunit;

namespace Obvilix.Tests
{
    /// <summary>
    /// The console's clients of the groups manager and the task processor against the Core Server
    /// stand-in (CoreServer.exe, started as set up), whose workstations are those of its agents'
    /// reports file: LAB-PC01, LAB-PC02 and OFFICE-PC01.
    /// </summary>
    public class CoreServerTests : IClassFixture<CoreServerTests.Server>
    {
        private static readonly WorkstationId s_lab1 = new WorkstationId("6f1c2a10-0b3e-4d7a-9c61-1a2b3c4d5e01");
        private static readonly WorkstationId s_lab2 = new WorkstationId("6f1c2a10-0b3e-4d7a-9c61-1a2b3c4d5e02");

        private readonly Server m_server;

        public CoreServerTests(Server server)
        {
            m_server = server;
        }

        /// <summary>
        /// CoreServer.exe on a free loopback port with a data folder of its own.
        /// </summary>
        public class Server : IDisposable
        {
            private readonly Process m_process;

            public Server()
            {
                TcpListener l_Probe = new TcpListener(IPAddress.Loopback, 0);
                l_Probe.Start();
                Port = ((IPEndPoint)l_Probe.LocalEndpoint).Port;
                l_Probe.Stop();
                var l_Info = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CoreServer.exe"),
                    "--port " + Port + " --admin admin --password secret")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true
                };
                l_Info.EnvironmentVariables[ServerConstants.DataFolderSetting] = Path.Combine(Path.GetTempPath(), "obvilix-tests", Guid.NewGuid().ToString("N"));
                l_Info.EnvironmentVariables["MONO_IOMAP"] = "all";
                m_process = Process.Start(l_Info);
                // The server writes its first line once every service is open.
                Assert.StartsWith("Core Server at", m_process.StandardOutput.ReadLine());
            }

            public int Port { get; private set; }

            public void Dispose()
            {
                m_process.Kill();
                m_process.WaitForExit();
                m_process.Dispose();
            }
        }

        /// <summary>
        /// The console's connection, signed in as the server's administrator.
        /// </summary>
        private class Connection : WcfObjectFactory
        {
            public Connection(int port)
                : base("localhost", port)
            {
                UserName = "admin";
                Password = "secret";
            }
        }

        private class ConsoleTaskProcessor : TaskProcessorProxyClient
        {
            public ConsoleTaskProcessor(WcfObjectFactory connection)
                : base(connection)
            {
            }
        }

        private class EventLog : ITaskEventSubscriber
        {
            public readonly ManualResetEvent Completed = new ManualResetEvent(false);

            public void OnTaskEvent(TaskId taskId, Task task, ETaskEventType taskEventType)
            {
                if ((taskEventType & ETaskEventType.TASK_COMPLETED) != 0)
                {
                    Completed.Set();
                }
            }
        }

        /// <summary>
        /// A custom group whose rule takes in the machines named "LAB-..." (UserGroupNode and
        /// RuleDefDlg build such groups).
        /// </summary>
        private static GroupInfo AddLabGroup(GroupsManager groups, string name)
        {
            Rule l_Rule = groups.Factory.CreateRule();
            l_Rule.Add(groups.Factory.CreateStringClause(StatusItemIdConstants.Name, EClauseOperations.StartsWith, "lab-", EStringCompareOptions.CaseInsensitive));
            WorkstationFilter l_Filter = groups.Factory.CreateFilter();
            l_Filter.AddRule(l_Rule);
            GroupInfo l_Group = groups.CreateGroup(new GroupId(ConsoleConstants.CustomWorkstationsGroupId), name, l_Filter);
            Assert.True(groups.AddGroup(l_Group));
            return l_Group;
        }

        [Fact]
        public void ACustomGroupHoldsTheReportedWorkstationsItsFilterTakesInAndFollowsNewReports()
        {
            Connection l_Connection = new Connection(m_server.Port);
            GroupsManager l_Groups = new GroupsManager(l_Connection);
            GroupInfo l_Group = AddLabGroup(l_Groups, "Lab");
            Assert.Equal(new[] { s_lab1, s_lab2 }, l_Groups.GetGroupContents(l_Group.Id).Workstations.OrderBy(id => id.ToString()));

            List<WorkstationId> l_Joined = new List<WorkstationId>();
            ManualResetEvent l_Modified = new ManualResetEvent(false);
            l_Groups.SubscribeGroupEvents(EWorkstationGroupsEvents.GroupMembershipModified, (sender, args) =>
            {
                if (args.AffectedGroup == l_Group.Id)
                {
                    l_Joined.AddRange(args.WorkstationsJoining);
                    l_Modified.Set();
                }
            });
            WorkstationId l_New = new WorkstationId(Guid.NewGuid());
            using (DataStoreAccess l_Store = new DataStoreAccess(l_Connection))
            {
                l_Store.UpdateStatus(new WorkstationStatus(l_New, new List<StatusItem>
                {
                    new StatusItem(StatusItemIdConstants.Name, StatusItemType.Text, "LAB-PC09")
                }));
            }

            Assert.True(l_Modified.WaitOne(30000));
            Assert.Equal(new[] { l_New }, l_Joined);
            Assert.Contains(l_New, l_Groups.GetGroupContents(l_Group.Id).Workstations);
        }

        [Fact]
        public void ATaskForAGroupRunsOnTheWorkstationsTheGroupHoldsWhenItRuns()
        {
            Connection l_Connection = new Connection(m_server.Port);
            GroupsManager l_Groups = new GroupsManager(l_Connection);
            GroupInfo l_Group = AddLabGroup(l_Groups, "Lab task");
            ConsoleTaskProcessor l_Console = new ConsoleTaskProcessor(l_Connection);
            EventLog l_Log = new EventLog();
            l_Console.SubscribeToTaskEvents(null, ETaskEventType.ALLMASK, l_Log);
            TaskWorkstations l_Workstations = new TaskWorkstations(new WorkstationInfo[0]);
            l_Workstations.GroupId = l_Group.Id;
            Task l_Task = new Task(CheckWksStatusActionProcessor.GetActionParams(), l_Workstations, ETaskTense.Immediate);

            Assert.True(l_Console.Enqueue(l_Task));
            Assert.True(l_Log.Completed.WaitOne(60000));
            List<WorkstationId> l_Ran = l_Console.GetTaskWorkstationsStatus(l_Task.Id).WorkstationIds;
            Assert.Equal(l_Groups.GetGroupContents(l_Group.Id).Workstations.OrderBy(id => id.ToString()), l_Ran.OrderBy(id => id.ToString()));
            Assert.Contains(s_lab1, l_Ran);
            Assert.Contains(s_lab2, l_Ran);
            l_Console.UnsubscribeFromTaskEvents(null, l_Log);
        }
    }
}
