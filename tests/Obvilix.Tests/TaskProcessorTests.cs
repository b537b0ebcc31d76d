using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Text;
using System.Threading;
using Obvilix.Common.Loadins;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.DataStore;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.SDK.Groups;
using Obvilix.Server.Common;
using Obvilix.Server.TaskProcessor;
using Xunit;

namespace Obvilix.Tests
{
    /// <summary>
    /// S1: the task processor as the Core Server joins it: TaskProcessorServer with the real
    /// LoadinManagerServer (core load-in) and the data store, in the test's data folder.
    /// </summary>
    public class TaskProcessorTests
    {
        /// <summary>
        /// The Core Server's side of the platform that the task processor and the load-ins use.
        /// </summary>
        private class CoreServer : ICoreServer
        {
            public ITaskProcessor TaskProcessor { get; set; }

            public IWorkstationGroupsManager GroupsManager
            {
                get { return null; }
            }

            public DataStoreAccessHelper CreateDataStoreAccessHelper()
            {
                return new DataStoreAccessServer(true);
            }

            public DataStoreAccessHelper CreateDataStoreAccessHelper(bool enableNotification)
            {
                return new DataStoreAccessServer(enableNotification);
            }

            public void SaveConfiguration(ServerLoadinConfiguration configuration)
            {
            }
        }

        /// <summary>
        /// Records the task events a subscriber gets.
        /// </summary>
        private class EventLog : ITaskEventSubscriber
        {
            public readonly List<ETaskEventType> Events = new List<ETaskEventType>();
            public readonly ManualResetEvent Completed = new ManualResetEvent(false);
            public readonly ManualResetEvent AllOnlineAttempted = new ManualResetEvent(false);

            public void OnTaskEvent(TaskId taskId, Task task, ETaskEventType taskEventType)
            {
                lock (Events)
                {
                    Events.Add(taskEventType);
                }
                if ((taskEventType & ETaskEventType.TASK_COMPLETED) != 0)
                {
                    Completed.Set();
                }
                if ((taskEventType & ETaskEventType.COMPLETED_ALL_ONLINE_WORKSTATIONS) != 0)
                {
                    AllOnlineAttempted.Set();
                }
            }
        }

        /// <summary>
        /// The console's connection to the Core Server, signed in as the given user.
        /// </summary>
        private class Connection : WcfObjectFactory
        {
            public Connection(int port, string userName)
                : base("localhost", port)
            {
                UserName = userName;
                Password = "secret";
            }
        }

        /// <summary>
        /// The console's task processor client on that connection.
        /// </summary>
        private class ConsoleTaskProcessor : TaskProcessorProxyClient
        {
            public ConsoleTaskProcessor(WcfObjectFactory connection)
                : base(connection)
            {
            }
        }

        private static int FreePort()
        {
            TcpListener l_Probe = new TcpListener(IPAddress.Loopback, 0);
            l_Probe.Start();
            int l_Port = ((IPEndPoint)l_Probe.LocalEndpoint).Port;
            l_Probe.Stop();
            return l_Port;
        }

        private static TaskProcessorServer StartServer()
        {
            CoreServer l_Core = new CoreServer();
            TaskProcessorServer l_Server = new TaskProcessorServer(l_Core, new LoadinManagerServer(l_Core));
            l_Core.TaskProcessor = l_Server;
            l_Server.StartProcessingTasks();
            return l_Server;
        }

        /// <summary>
        /// Reports a workstation to the data store as its agent would, with the core status items
        /// that tell the task processor where the agent listens.
        /// </summary>
        private static WorkstationId AddWorkstation(string name, int agentPort, WorkstationId id = null)
        {
            WorkstationId l_Id = id ?? new WorkstationId(Guid.NewGuid().ToString());
            ProductId l_Core = ObvilixCoreConstants.CoreLoadinProductId;
            List<StatusItem> l_Items = new List<StatusItem>
            {
                new StatusItem(StatusItemIdConstants.Name, StatusItemType.Text, name),
                new StatusItem(StatusItemIdConstants.WksPortNo, StatusItemType.Int, agentPort),
                new StatusItem(StatusItemIdConstants.IpAdapters, StatusItemType.Text, "127.0.0.1/00:11:22:33:44:55"),
                new StatusItem(StatusItemIdConstants.WksAgentLastEvent, StatusItemType.Int, 0),
                new StatusItem(StatusItemIdConstants.IsDiscovered, StatusItemType.Boolean, false)
            };
            using (DataStoreAccessServer l_Store = new DataStoreAccessServer(false))
            {
                l_Store.UpdateStatus(new WorkstationStatus(l_Id, l_Items));
            }
            return l_Id;
        }

        /// <summary>
        /// A workstation agent on loopback that answers every call with ResultCode 0.
        /// </summary>
        private static HttpListener StartAgent(int port)
        {
            HttpListener l_Agent = new HttpListener();
            l_Agent.Prefixes.Add("http://127.0.0.1:" + port + "/");
            l_Agent.Start();
            ThreadPool.QueueUserWorkItem(delegate
            {
                while (l_Agent.IsListening)
                {
                    HttpListenerContext l_Call;
                    try
                    {
                        l_Call = l_Agent.GetContext();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    byte[] l_Answer = Encoding.UTF8.GetBytes(
                        "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body>" +
                        "<InvokeMethodResponse xmlns=\"urn:obvilix-agent\"><Param name=\"ResultCode\" type=\"int\">0</Param></InvokeMethodResponse>" +
                        "</s:Body></s:Envelope>");
                    l_Call.Response.ContentType = "text/xml; charset=utf-8";
                    l_Call.Response.OutputStream.Write(l_Answer, 0, l_Answer.Length);
                    l_Call.Response.Close();
                }
            });
            return l_Agent;
        }

        private static Task CreateScheduledTask(TaskProcessorServer server, string name)
        {
            WorkstationId l_Wks = AddWorkstation(name + " workstation", 1);
            TaskActionParams l_Params = CheckWksStatusActionProcessor.GetActionParams();
            l_Params.TaskName = name;
            Task l_Task = server.Factory.CreateTask(l_Params, server.Factory.CreateTaskWorkstations(new[] { l_Wks }), ETaskTense.Scheduled);
            TaskSchedule l_Schedule = server.Factory.CreateTaskSchedule();
            l_Schedule.Add(new DailyTrigger(DateTime.Now.AddHours(2), 1));
            l_Task.Schedule = l_Schedule;
            return l_Task;
        }

        [Fact]
        public void ACheckOnlineTaskRunsOnEachWorkstationAndReportsItsEvents()
        {
            int l_Port = FreePort();
            HttpListener l_Agent = StartAgent(l_Port);
            TaskProcessorServer l_Server = StartServer();
            try
            {
                WorkstationId l_Online = AddWorkstation("online-wks", l_Port);
                WorkstationId l_Offline = AddWorkstation("offline-wks", 1);
                EventLog l_Log = new EventLog();
                l_Server.SubscribeToTaskEvents(null, ETaskEventType.ALLMASK, l_Log);

                TaskWorkstations l_Workstations = l_Server.Factory.CreateTaskWorkstations(new[] { l_Online, l_Offline });
                Task l_Task = l_Server.Factory.CreateTask(CheckWksStatusActionProcessor.GetActionParams(), l_Workstations, ETaskTense.Immediate);
                l_Server.EnqueueTask(l_Task);

                Assert.True(l_Log.Completed.WaitOne(60000));
                TaskWorkstations l_Results = l_Server.GetTaskWorkstationsStatus(l_Task.Id);
                Assert.Equal(EWksState.Succeeded, l_Results[l_Online].WksState);
                Assert.Equal(EWksState.Failed, l_Results[l_Offline].WksState);
                Assert.Equal((int)ETaskProcessorActionFailureCode.endpointNotFound, l_Results[l_Offline].ActionResult.ResultCode);

                TaskStatus l_Status = l_Server.GetTaskStatus(l_Task.Id);
                Assert.Equal(ETaskTense.History, l_Status.Tense);
                Assert.Equal(1, l_Status.WorkstationsSummary.SucceededWorkstations);
                Assert.Equal(1, l_Status.WorkstationsSummary.FailedWorkstations);
                lock (l_Log.Events)
                {
                    Assert.Contains(l_Log.Events, e => (e & ETaskEventType.TaskNew) != 0);
                    Assert.Contains(l_Log.Events, e => (e & ETaskEventType.TASK_WORKSTATION_STATUS_CHANGED) != 0);
                    Assert.Contains(l_Log.Events, e => (e & ETaskEventType.TaskTenseChange) != 0);
                }
            }
            finally
            {
                l_Server.Shutdown();
                l_Agent.Stop();
            }
        }

        [Fact]
        public void WithActiveTimeAWorkstationWhoseAgentCannotBeReachedWaitsAndSucceedsOnceItsAgentAnswers()
        {
            int l_Port = FreePort();
            HttpListener l_Agent = null;
            TaskProcessorServer l_Server = StartServer();
            try
            {
                WorkstationId l_Wks = AddWorkstation("retried-wks", l_Port);
                EventLog l_Log = new EventLog();
                l_Server.SubscribeToTaskEvents(null, ETaskEventType.ALLMASK, l_Log);
                Task l_Task = l_Server.Factory.CreateTask(new TaskActionParams(CoreLoadinConstants.getStatusActionId), l_Server.Factory.CreateTaskWorkstations(new[] { l_Wks }), ETaskTense.Immediate);
                l_Task.Behaviour = new ActionBehaviour(TimeSpan.FromDays(1));
                l_Server.EnqueueTask(l_Task);

                Assert.True(l_Log.AllOnlineAttempted.WaitOne(60000));
                Assert.False(l_Log.Completed.WaitOne(0));
                WorkstationTaskStatus l_Waiting = l_Server.GetTaskWorkstationsStatus(l_Task.Id)[l_Wks];
                Assert.Equal(EWksState.pending, l_Waiting.WksState);
                Assert.Equal((int)ETaskProcessorActionFailureCode.endpointNotFound, l_Waiting.ActionResult.ResultCode);

                l_Agent = StartAgent(l_Port);
                AddWorkstation("retried-wks", l_Port, l_Wks);
                Assert.True(l_Log.Completed.WaitOne(60000));
                Assert.Equal(EWksState.Succeeded, l_Server.GetTaskWorkstationsStatus(l_Task.Id)[l_Wks].WksState);
            }
            finally
            {
                l_Server.Shutdown();
                if (null != l_Agent)
                {
                    l_Agent.Stop();
                }
            }
        }

        [Fact]
        public void ALockedTaskRefusesASecondLockerUntilItsKeyUnlocksIt()
        {
            TaskProcessorServer l_Server = StartServer();
            try
            {
                Task l_Task = CreateScheduledTask(l_Server, "Locked check " + Guid.NewGuid());
                Assert.True(l_Server.Enqueue(l_Task));

                LockId l_Key = l_Server.Lock(l_Task.Id);
                Assert.NotNull(l_Key);
                Assert.True(l_Server.IsLocked(l_Task.Id));
                Assert.Null(l_Server.Lock(l_Task.Id));
                Assert.False(l_Server.Unlock(new LockId(), l_Task.Id));
                Assert.False(l_Server.UpdateTask(new LockId(), l_Task));
                Assert.True(l_Server.UpdateTask(l_Key, l_Task));

                Assert.True(l_Server.Unlock(l_Key, l_Task.Id));
                Assert.False(l_Server.IsLocked(l_Task.Id));
                Assert.NotNull(l_Server.Lock(l_Task.Id));
            }
            finally
            {
                l_Server.Shutdown();
            }
        }

        [Fact]
        public void AScheduledTaskFiresThroughTaskLauncherAndRuns()
        {
            TaskProcessorServer l_Server = StartServer();
            try
            {
                EventLog l_Log = new EventLog();
                l_Server.SubscribeToTaskEvents(null, ETaskEventType.ALLMASK, l_Log);
                Task l_Task = CreateScheduledTask(l_Server, "Soon check " + Guid.NewGuid());
                l_Task.Schedule[0] = new OneTimeTrigger(DateTime.Now.AddSeconds(3));
                Assert.True(l_Server.Enqueue(l_Task));

                Assert.True(l_Log.Completed.WaitOne(60000));
                Assert.Equal(EWksState.Failed, l_Server.GetTaskWorkstationsStatus(l_Task.Id).Single().Value.WksState);
            }
            finally
            {
                l_Server.Shutdown();
            }
        }

        [Fact]
        public void TasksAreSavedAtShutdownAndRestoredByTheNextServer()
        {
            TaskProcessorServer l_Server = StartServer();
            string l_Name = "Nightly check " + Guid.NewGuid();
            Task l_Task = CreateScheduledTask(l_Server, l_Name);
            Assert.True(l_Server.Enqueue(l_Task));
            l_Server.Shutdown();

            TaskProcessorServer l_Next = StartServer();
            try
            {
                Task l_Restored = l_Next.GetTask(l_Task.Id);
                Assert.NotNull(l_Restored);
                Assert.Equal(l_Name, l_Restored.Name);
                Assert.Equal(ETaskTense.Scheduled, l_Restored.Tense);
                Assert.IsType<DailyTrigger>(l_Restored.Schedule[0]);
                Assert.Contains(l_Task.Id, l_Next.GetCurrentTasks());
                Assert.False(l_Next.Enqueue(CreateScheduledTask(l_Next, l_Name)));
            }
            finally
            {
                l_Next.Shutdown();
            }
        }

        [Fact]
        public void AConsoleRunsATaskOverWcfWithTheRightsOfItsUsersRole()
        {
            File.WriteAllText(ServerConstants.ServerConfigPath + "Membership.xml",
                "<Membership><User name=\"operator\" active=\"true\"><Role>" + ObvilixCoreConstants.CoreLoadinProductId + ":User</Role></User><User name=\"guest\" active=\"true\"><Role>" + ObvilixCoreConstants.CoreLoadinProductId + ":Guest</Role></User></Membership>");
            int l_Port = FreePort();
            TaskProcessorServer l_Server = StartServer();
            ServiceHost l_Host = new ServiceHost(l_Server, new Uri("net.tcp://localhost:" + l_Port + "/"));
            l_Host.AddServiceEndpoint(typeof(ITaskProcessorServiceContract), WcfObjectFactory.CreateBinding(), "TaskProcessor.svc");
            l_Host.Open();
            try
            {
                WorkstationId l_Wks = AddWorkstation("wcf-wks", 1);
                foreach (string l_User in new[] { "operator", "guest" })
                {
                    ConsoleTaskProcessor l_Console = new ConsoleTaskProcessor(new Connection(l_Port, l_User));
                    EventLog l_Log = new EventLog();
                    l_Console.SubscribeToTaskEvents(null, ETaskEventType.ALLMASK, l_Log);
                    TaskWorkstations l_Workstations = new TaskWorkstations(new[] { new WorkstationInfo(l_Wks, "wcf-wks") });
                    Task l_Task = new Task(CheckWksStatusActionProcessor.GetActionParams(), l_Workstations, ETaskTense.Immediate);
                    Assert.True(l_Console.Enqueue(l_Task));

                    Assert.True(l_Log.Completed.WaitOne(60000));
                    TaskStatus l_Status = l_Console.GetTaskStatus(l_Task.Id);
                    Assert.Equal(l_User, l_Status.Owner.Name);
                    Assert.Equal(ETaskTense.History, l_Status.Tense);
                    TaskActionResult l_Result = l_Console.GetTaskWorkstationsStatus(l_Task.Id)[l_Wks].ActionResult;
                    Assert.Equal("operator" == l_User ? (int)ETaskProcessorActionFailureCode.endpointNotFound : (int)ETaskProcessorActionFailureCode.taskExecuteAccessDenied,
                        l_Result.ResultCode);
                    l_Console.UnsubscribeFromTaskEvents(null, l_Log);
                }
            }
            finally
            {
                l_Host.Close();
                l_Server.Shutdown();
            }
        }

        [Fact]
        public void TheScheduleDialogGivesBackTheScheduleItWasOpenedWith()
        {
            DateTime l_Start = new DateTime(2031, 3, 10, 22, 30, 0);
            TaskSchedule l_Schedule = new TaskFactoryBase().CreateTaskSchedule();
            l_Schedule.Add(new MonthlyDayOfTheWeekTrigger(l_Start, WhichWeek.Second | WhichWeek.Last, DaysOfTheWeek.Monday, MonthsOfTheYear.March | MonthsOfTheYear.June));

            using (TaskSchedulerDlg l_Dialog = new TaskSchedulerDlg(null, l_Schedule, "Patch night", null))
            {
                TaskSchedule l_Edited = l_Dialog.GetSchedule();
                MonthlyDayOfTheWeekTrigger l_Trigger = Assert.IsType<MonthlyDayOfTheWeekTrigger>(l_Edited[0]);
                Assert.Equal("Patch night", l_Dialog.GetTaskName());
                Assert.Equal(WhichWeek.Second | WhichWeek.Last, l_Trigger.WhichWeeks);
                Assert.Equal(DaysOfTheWeek.Monday, l_Trigger.WeekDays);
                Assert.Equal(MonthsOfTheYear.March | MonthsOfTheYear.June, l_Trigger.Months);
                Assert.True(l_Edited.Recurrent);
                DateTime l_Next;
                Assert.True(l_Edited.GetNextRunTime(out l_Next));
                Assert.Equal(l_Start, l_Next);
            }
        }
    }
}
