using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.ServiceModel;

using Obvilix.Common;
using Obvilix.Common.Loadins;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;
using Obvilix.Server.Common;
using Obvilix.Server.Scheduler;
using Obvilix.Server.SoapComm;

namespace Obvilix.Server.TaskProcessor
{
    public class TaskProcessorBase : ITaskProcessor
    {
        #region Fields

        // Tracer
        protected Tracing m_tracer;

        /// <summary>
        /// Indicates whether tracing has closed already.
        /// </summary>
        private bool m_bHaveShutdown;

        /// <summary>
        /// Sync object used for accessing the active task list and task status collection
        /// </summary>
        private object m_taskSync = new object();

        /// <summary>
        /// Ids of the tasks that are waiting to run or are running, in the order they were started
        /// </summary>
        private LinkedList<TaskId> m_currentTasksList = new LinkedList<TaskId>();

        // Number of tasks that are currently running
        private int m_activeTaskCount;

        /// <summary>
        /// One-to-one mapping from TaskID to task object
        /// </summary>
        private Dictionary<TaskId, TaskProcess> m_taskProcess = new Dictionary<TaskId, TaskProcess>();

        /// <summary>
        /// Scheduled tasks that fired while their task was locked. They are fired once the task is unlocked.
        /// </summary>
        private Dictionary<TaskId, Task> m_linkedTasks;

        // Communication to the loadins
        private SecureSoapCommProvider m_netComm;

        /// <summary>
        /// Use this to store subscribers of task events
        /// </summary>
        private TaskEventObserver<ITaskProcessorServiceCallbackContract> m_taskEventManager;

        private AutoResetEvent m_ProcessCmdAcceptedEvent = new AutoResetEvent(false);

        /// <summary>
        /// A separate thread reads the list of scheduled tasks from disk and when they are ready to fire the task
        /// this thread is responsible for launching the thread that fires the task.
        /// </summary>
        private Thread m_TaskLauncherThread;

        /// <summary>
        /// Use this to store instances of IActionHandler provided by each loadin that is installed
        /// </summary>
        private Dictionary<ProductId, IActionHandler> m_ProductActionHandlers;

        /// <summary>
        /// Use this to store instances of ActionProcessor that are produced by the loadins.
        /// </summary>
        private Dictionary<string, Obvilix.Console.SDK.ActionProcessor> m_ActionProcessors;

        /// <summary>
        /// This is synchronized access to pending tasks. The Queue does not enforce thread safety
        /// </summary>
        private Dictionary<WorkstationId, Queue<TaskProcess>> m_workstationTasks;

        #endregion
        #region Special AE Sensing Variables

        private ProductId m_AEProductId;
        private StatusItemId m_AEProtectionStatusItem;
        private ActionId m_AEDisableProtectionActionId;
        private VersionNumber m_SpecialAEHandlingCutoffVersion;

        #endregion
        #region Special DF Sensing Variables

        private ProductId m_DFProductId;
        private StatusItemId m_DFFrozenStatusItem;
        private ActionId m_DFThawWorkstationActionId;
        private VersionNumber m_SpecialDFHandlingCutoffVersion;

        #endregion
        #region Copy to SchedulerModule

        public TaskProcessorBase(ICoreServer coreServer, LoadinManagerServer loadinManager)
        {
            m_tracer = new Tracing("CoreServer", "TaskProcessor");
            m_tracer.Trace("in TaskProcessorService() ctor");

            ThreadManager = new TaskProcessThreadManager();
            ProcessingTasks = false;

            m_workstationTasks = new Dictionary<WorkstationId, Queue<TaskProcess>>();

            PersistDataEventMask = ETaskEventType.TaskStarted | ETaskEventType.WorkstationSucceeded | ETaskEventType.WorkstationFailed | ETaskEventType.TaskUpdated;

            LastPersisted = DateTime.Now;
            PersistingData = false;

            ETaskEventType taskStatusNotifications = ETaskEventType.TaskStarted | ETaskEventType.WorkstationSucceeded | ETaskEventType.WorkstationFailed;
            TimeSpan updatePeriod = ServerConfig.Instance.TaskProcessor.TaskStatusUpdatePeriod;
            m_taskEventManager = new DelayedTaskEventObserver<ITaskProcessorServiceCallbackContract>(updatePeriod, m_tracer, taskStatusNotifications);

            m_netComm = new SecureSoapCommProvider();
            m_netComm.Initialize();

            m_ActionProcessors = new Dictionary<string, Obvilix.Console.SDK.ActionProcessor>();

            m_activeTaskCount = 0;

            m_linkedTasks = new Dictionary<TaskId, Task>();

            TaskLockManager = new RemoteLockManager<TaskId, ITaskProcessorServiceCallbackContract>(ServerConfig.Instance.GroupsManager.LockKeepAlivePeriod);
            TaskLockManager.CallbackFailed += OnTaskLockFailure;

            CoreScheduler = new Scheduler.Scheduler(m_tracer);
            CoreScheduler.OnFireEvent += new DelegateFireEvent(Scheduler_EventFired);
            // Run any missed actions
            CoreScheduler.RunMisfiredActions();

            m_SchedulerFactory = CoreScheduler.GetSchedulerFactory();

            Initialize(coreServer, loadinManager);
        }

        private void Initialize(ICoreBase console, LoadinManagerServer loadinManager)
        {
            Core = console;
            LoadinManager = loadinManager;

            // Must call SpecialInitialize before the RealTaskFactory is made because
            // some of the special members are used to build action info.

            SpecialInitialize();
            RealTaskFactory = new TaskFactoryBase();
            RealTaskFactory.SetImprovedGetCurrentUser(new TaskFactoryBase.ImprovedGetCurrentUserDelegate(GetCurrentUserName));
            RealTaskFactory.SetTaskActionBehaviourGetter(new TaskFactoryBase.GetActionBehaviourDelegate(GetActionBehaviour));

            RealTaskFactory.SetDataStoreAccessCreator(new TaskFactoryBase.GetDataStoreAccessDelegate(console.CreateDataStoreAccessHelper));

            ProductActionBehaviours = new ProductActionBehaviourCollection();
            ProductActionBehaviours.FromFile(LoadinManager.Loadins);


            ProductActionBehaviours.UpdateWolParallelWorkstations(ServerConfig.Instance.TaskProcessor.MaxSimultWakeupTaskThreads);

            m_ProductActionHandlers = new Dictionary<ProductId, IActionHandler>();
            foreach (var loadin in loadinManager.Loadins)
            {
                IActionHandler handler = loadinManager.GetActionHandler(loadin);
                m_ProductActionHandlers[loadin.ProductInfo.ProductId] = handler;
                handler.Initialize(ConsoleResourceMgr.CurrCulture, m_netComm);
            }
        }

        private void StartTaskLauncherThread()
        {
            m_tracer.Trace("in StartTaskLauncherThread()");

            m_tracer.Assert(null == m_TaskLauncherThread);
            if (null == m_TaskLauncherThread)
            {
                m_TaskLauncherThread = new Thread(new ThreadStart(TaskLauncherThreadProc));
                m_TaskLauncherThread.Name = "Scheduled Task Launcher";
                m_TaskLauncherThread.IsBackground = true;
                m_TaskLauncherThread.Start();
                m_tracer.Trace("Started task launcher thread");
            }

            // Setting this handle is very important.  It tells the launcher thread to read from the file.  This handles the
            // case where the Task Processor is paused into a state of being essentially useless (See StopProcessingTasks method).
            EventWaitHandle wh = new EventWaitHandle(false, EventResetMode.AutoReset, @"Global\F8F637AA-DE7A-4e74-BB15-78C766493FF0");
            bool result = wh.Set();
            m_tracer.Assert(result);

            m_tracer.Trace("Finished StartTaskLauncherThread()");
        }

        private User GetCurrentUserName(ActionId action)
        {
            // the OperationContext is null when we are running within the Server process and not being called by a client
            if(OperationContext.Current == null)
            {
                Loadin loadin = LoadinManager.FindLoadin(action.ProductId);
                if(loadin == null)
                {
                    throw new InvalidOperationException("Cannot GetCurrentUser for " + action + " because the product " + action.ProductId + " does not exist");
                }
                return new LoadinUser(loadin.ProductInfo);
            }
            MembershipManager manager = new MembershipManager();
            // use the MembershipManager because it will return a fully qualified username
            string loggedInUsername = manager.GetLoggedInServiceUserName();

            return new User(loggedInUsername);
        }

        private ActionBehaviour GetActionBehaviour(ActionId action, ETaskTense tense)
        {
            ActionBehaviour result;

            if(ProductActionBehaviours.ActionBehaviour.TryGetValue(action, out result))
            {
                result = new ActionBehaviour(result);
            }
            else
            {
                result = new ActionBehaviour();
                result.EnableCustomActionBehaviour = false;
            }

            return result;
        }

        /// <summary>
        /// Gets the task and find next runtime of the matched scheduler Event
        /// </summary>
        /// <param name="task">a task</param>
        /// <returns>next run time (or DateTime.MinValue if no runtime is found)</returns>
        private DateTime GetScheduledTaskNextRunTime(Task task)
        {
            // it might not be the task that we want to get the new status
            // if the task name is same, we should return for the correct task object
            Task task2NextRunTime = null;
            if (task.Tense != ETaskTense.RunAtScheduledTime)
            {
                try
                {
                    // Equals method on task is not reliable enough to compare two tasks object
                    // use Name Comparison + a scheduled task instead.
                    var searchTask = m_taskProcess.Single(t => t.Value.Task.Tense == ETaskTense.RunAtScheduledTime && t.Value.Task.Name == task.Name);
                    // this has a lock because item has been set in ProcessStatus structure
                    task2NextRunTime = searchTask.Value.Task;
                }
                catch
                {
                }
            }

            if (task2NextRunTime == null)
            {
                task2NextRunTime = task;
            }

            if (task2NextRunTime == null)
            {
                m_tracer.Error("GetScheduledTaskNextRunTime: there is no task with id: " + task.Id);
                return DateTime.MinValue;
            }

            EventDefinition taskEvent = CoreScheduler.GetEventDefinition(task2NextRunTime.Id);
            if (taskEvent == null)
            {
                string strExpected = "In TaskProcessor.GetScheduledTaskNextRunTime(): There is no event associated to the task ID (taskID = " + task.Id.ToString() + " )";
                m_tracer.Trace(strExpected);
                return DateTime.MinValue;
            }

            return taskEvent.TriggerInfo.NextRunTime;
        }

        private void OnTaskLockFailure(ITaskProcessorServiceCallbackContract callback, IList<TaskId> tasks)
        {
            m_tracer.Trace("Callback failed while keeping a lock alive, removing associated subscriptions");

            m_taskEventManager.RemoveSubscription(null /*do not care about the event type*/, callback);
        }

        private void OnCallbackChannelFaulted(object sender, EventArgs e)
        {
            m_tracer.Trace("A callback channel has closed, removing associated subscriptions");

            m_tracer.Assert(sender is ITaskProcessorServiceCallbackContract);
            if(sender is ITaskProcessorServiceCallbackContract)
            {
                m_taskEventManager.RemoveSubscription(null /*do not care about the event type*/, (ITaskProcessorServiceCallbackContract)sender);

                // Knock this junk off ASAP
                var channel = (ICommunicationObject)sender;
                channel.Faulted -= OnCallbackChannelFaulted;
                channel.Closing -= OnCallbackChannelClosing;
            }

        }

        private void OnCallbackChannelClosing(object sender, EventArgs e)
        {
            m_tracer.Trace("A callback channel has closed, removing associated subscriptions");

            m_tracer.Assert(sender is ITaskProcessorServiceCallbackContract);
            if(sender is ITaskProcessorServiceCallbackContract)
            {
                m_taskEventManager.RemoveSubscription(null /*do not care about the event type*/, (ITaskProcessorServiceCallbackContract)sender);

                // Knock this junk off ASAP
                var channel = (ICommunicationObject)sender;
                channel.Faulted -= OnCallbackChannelFaulted;
                channel.Closing -= OnCallbackChannelClosing;
            }
        }

        /// <summary>
        /// This function saves all Loadin owned task_id + data as well as all other unowned tasks to the task save path
        /// </summary>
        private void SaveTasks()
        {
            PersistentStore store = new PersistentStore();

            store.SaveTasksToDisk(LoadinManager.Loadins, GetAllTasks());
        }

        private Dictionary<TaskId, Task> GetAllTasks()
        {
            lock(m_taskSync)
            {
                return m_taskProcess.Select(ps => ps).ToDictionary(kv => kv.Key, kv => kv.Value.Task);
            }
        }

        /// <summary>
        /// Indicates whether a thread is currently running that is writing task data to disk
        /// </summary>
        private bool PersistingData { get; set; }

        /// <summary>
        /// Indicates what type of task events will cause a persist operation
        /// </summary>
        private ETaskEventType PersistDataEventMask { get; set; }

        /// <summary>
        /// The last time tasks were saved to disk.  This is used to restrict the rate at which disk operations occur
        /// </summary>
        private DateTime LastPersisted { get; set; }

        /// <summary>
        /// Saves task data to disk on a worker thread unless a save is already in progress.
        /// The save waits until PersistenceInterval has passed since LastPersisted.
        /// </summary>
        private void PersistData()
        {
            if(PersistingData)
            {
                return; // Just return if it's already working on saving
            }

            PersistingData = true;
            ThreadPool.QueueUserWorkItem(delegate(object ignored)
            {
                try
                {
                    Tracer.Trace("Saving task data, last saved at: " + LastPersisted);

                    TimeSpan sleepTime = LastPersisted + ServerConfig.Instance.TaskProcessor.PersistenceInterval - DateTime.Now;
                    if(sleepTime.Ticks > 0)
                    {
                        Tracer.Trace("Saving task data too soon, waiting " + sleepTime + " before writing to disk");
                        Thread.Sleep(sleepTime);
                    }

                    Tracer.Trace("Saving data now");
                    SaveTasks();
                    LastPersisted = DateTime.Now;
                }
                catch(Exception e)
                {
                    m_tracer.Error("Unhandled exception while saving task data.", e);
                }
                finally
                {
                    PersistingData = false;
                }
            });
        }

        /// <summary>
        /// Load the saved tasks into storage.
        /// </summary>
        protected void RestoreTasks()
        {
            PersistentStore store = new PersistentStore();

            // Will return as many tasks as possible, will not throw an exception if full deserilalization is not possible
            var tasks = store.LoadTasksFromDisk();
            var loadinOwnedTaskIds = store.LoadinOwnedTasks;
            m_tracer.Assert(null != tasks);

            // Lock this to maintain consistency. StartProcessingTasks will start where RestoreTasks stops
            List<Task> RunTasks;
            lock(m_currentTasksList)
            {
                lock(m_taskSync)
                {
                    // Brute force by removing all tasks
                    m_taskProcess.Clear();
                }

                RunTasks = new List<Task>();

                foreach(var step in tasks)
                {
                    TaskProcess process = new TaskProcess(step.Value, this);
                    AddOrUpdateTaskProcess(step.Key, process);

                    if(process.Tense == ETaskTense.RunNow)
                    {
                        RunTasks.Add(step.Value);
                    }
                    else if((process.Tense == ETaskTense.RunAtScheduledTime) && process.Task.IsScheduled)
                    {
                        ConfigureScheduledTaskLauncher(process.Task, process.Task.Configuration.ActionId.ProductId, process.Task.Schedule[0]);
                    }

                    if(loadinOwnedTaskIds.Contains(step.Key))
                    {
                        ProductId productId = process.Task.Configuration.ActionId.ProductId;
                        Loadin loadin = LoadinManager.FindLoadin(productId);
                        // set the task's Owner to the Loadin
                        if(loadin != null)
                        {
                            step.Value.Owner = new LoadinUser(loadin.ProductInfo);
                        }
                        else
                        {
                            m_tracer.Error("Cannot find loadin " + productId + " owning restored task " + step.Key);
                        }
                    }
                }

                IOrderedEnumerable<Task> sortedTasks = RunTasks.OrderBy(t => t.TaskProcessStartTime);
                foreach(Task task in sortedTasks)
                {
                    RunTask(task.Id);
                }
            }
        }

        #endregion

        #region Threading

        private void TaskLauncherThreadProc()
        {
            try
            {
                EventWaitHandle wh = new EventWaitHandle(false, EventResetMode.AutoReset, @"Global\F8F637AA-DE7A-4e74-BB15-78C766493FF0");

                while(true) // This thread is stopped from elsewhere by calling Abort()
                {
                    // Wait for the signal to read the file; look every second anyway, since a named
                    // event does not reach across processes everywhere (Mono)
                    wh.WaitOne(1000);

                    FileInfo fileInfo = new FileInfo(ServerConstants.ScheduledTasksFilepath);
                    FileStream fileStream = null;
                    StreamReader fileReader = null;

                    // Try to open the file
                    bool fileOpen = false;
                    for(int i = 0; !fileOpen && i < 10; i++)
                    {
                        try
                        {
                            fileStream = fileInfo.Open(FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                            // Held until the file is cleared, also where sharing is not enforced between processes (Mono)
                            fileStream.Lock(0, long.MaxValue);
                            fileReader = new StreamReader(fileStream);
                            fileOpen = true;
                        }
                        catch
                        {
                            // Could not open
                            if(null != fileStream)
                            {
                                fileStream.Close();
                            }
                            Thread.Sleep(500);
                        }
                    }

                    if(fileOpen)
                    {
                        m_tracer.Assert(null != fileReader);
                    }

                    if(fileOpen)
                    {
                        if(null != fileReader)
                        {
                            // process each line and find tasks that are ready to fire
                            String line;
                            do
                            {
                                line = fileReader.ReadLine();
                                if(null != line)
                                {
                                    string guidHeader = ServerConstants.ScheduledTaskStringGuid;
                                    string triggerTimeTicksUtcHeader = ServerConstants.ScheduledTaskStringTimeTicksUtc;

                                    String[] arrayEntries = line.Split(new Char[] { ',' }); // string first entry is guid; second entry is time

                                    string guidString = arrayEntries[0].Substring(guidHeader.Length);

                                    long ticksUtc = Int64.Parse(arrayEntries[1].Substring(triggerTimeTicksUtcHeader.Length));
                                    DateTime triggerTimeUtc = new DateTime(ticksUtc, DateTimeKind.Utc);
                                    DateTime triggerTime = triggerTimeUtc.ToLocalTime();

                                    // fire the task - also take care of non-repeating tasks
                                    bool fireSuccess = false;
                                    for(int i = 0; !fireSuccess && i < ConsoleConstants.maxRetriesToFireScheduledTask + 1; i++)
                                    {
                                        fireSuccess = FireScheduledTask(new TaskId(guidString), triggerTime);
                                        if(!fireSuccess)
                                        {
                                            if(i < ConsoleConstants.maxRetriesToFireScheduledTask)
                                            {
                                                Thread.Sleep(1500);
                                            }
                                            else
                                            {
                                                m_tracer.Warning("Failed to fire scheduled task. Perhaps a single task was fired multiple times while the console was off? ");
                                            }
                                        }
                                    }
                                }
                            }
                            while(null != line);

                            // Clear the file
                            fileStream.SetLength(0);
                            fileReader.Close();
                            fileStream.Close();
                        }
                    }
                }
            }
            catch(ThreadAbortException)
            {
                m_tracer.Trace("Aborting TaskLauncherThreadProc()");
            }
            catch(Exception e)
            {
                m_tracer.Error("Error in TaskLauncherThreadProc()", e);
                throw;
            }
        }

        /// <summary>
        /// Fires the scheduled task with the given id.
        /// Returns false if the task cannot be found, is not a scheduled task, or produced nothing to run,
        /// so that the caller can retry.
        /// </summary>
        /// <param name="tid"></param>
        /// <param name="triggerTime"></param>
        /// <returns></returns>
        private bool FireScheduledTask(TaskId tid, DateTime triggerTime)
        {
            bool success = true; // unless changed below to indicate a real problem with firing the task

            m_tracer.Trace("Entered FireScheduledTask()");

            bool fireTask = false;
            TaskProcess process = null;

            TaskProcess tp;
            if(RetrieveTaskProcess(tid, out tp))
            {
                if(tp.Tense != ETaskTense.RunAtScheduledTime)
                {
                    success = false;
                }
                else
                {
                    m_tracer.Trace("In FireScheduledTask(), about to run task:" + tid);
                    process = tp;
                    fireTask = true;
                }
            }
            else
            {
                m_tracer.Warning("Unable to find and launch scheduled task with id: " + tid);
                success = false;
            }

            if(fireTask)
            {
                Task taskToRun = process.Fire(triggerTime);
                if(taskToRun == null)
                {
                    success = false;
                }
                else if(TaskLockManager.IsAnyPartLocked(process.Task.Id))
                {
                    // The task has been locked. We need to keep a copy of all the parameters so we can kick off the scheduled task once it is unlocked
                    lock(m_linkedTasks)
                    {
                        m_linkedTasks[tid] = taskToRun;
                    }
                }
                else
                {
                    process.UnlockAndFire(taskToRun);
                }

            }
            return success;
        }

        /// <summary>
        /// Registers the scheduled task with the scheduler, unless an event for it already exists.
        /// </summary>
        /// <param name="task"></param>
        /// <param name="taskOwner"></param>
        /// <param name="trigger"></param>
        private void ConfigureScheduledTaskLauncher(Task task,
            ProductId taskOwner,
            Trigger trigger)
        {

            // Do nothing if we are not launching scheduled tasks
            if(null != m_SchedulerFactory && null != CoreScheduler)
            {
                EventDefinition ev = null;
                ev = CoreScheduler.GetEventDefinition(task.Id);
                if(ev != null)
                {
                    // Already present, we do not modify the schedule
                    return;
                }

                ScheduledTriggerInfo scheduledTriggerInfo = BuildScheduledTriggerInfo(trigger);

                Calendar calendar = CoreScheduler.GetDefaultCalendar();
                ev = m_SchedulerFactory.CreateEvent(task.Name, calendar, scheduledTriggerInfo, taskOwner.ToString(), task.Id);
                TimeSpan rts = new TimeSpan(0, 0, 0); // Start action immediately
                ActionDefinition abs = m_SchedulerFactory.CreateAction(task.Name, ev, rts, string.Empty, RelativeTimeType.NoRelativeTime);

                ev.AddAction(abs);
                int conflicts = 0;
                CoreScheduler.ScheduleEvent(ev, ref conflicts); // Conflicts are not handled for Tasks

                // We need to delete this task if already existent from the Task Scheduler, so that the Event Log does not get spammed with entries
                // Even if 'Run Whether use is not logged on or not' is not checked, even Now tasks getting created through the Windows Task Scheduler
                // will update the Windows Task Scheduler service with the task. This will result in unnecessary conflicts and spamming of the DM Event log.
                ComSchWrapper.TaskScheduler.ScheduledTasks schdTasks = new ComSchWrapper.TaskScheduler.ScheduledTasks();
                ComSchWrapper.TaskScheduler.SchedulerTask schdTask = schdTasks.OpenTask(task.Name);
                if(schdTask != null)
                {
                    bool taskDeleted = schdTasks.DeleteTask(task.Name);
                    if(false == taskDeleted)
                    {
                        string fmtString = "Failed to delete task {0} from Windows Task Scheduler.";
                        string log = string.Format(fmtString, task.Name);
                        m_tracer.Trace(log);
                    }
                }

                // Handle the conflict. For now, just log it.
                if(conflicts > 0)
                {
                    m_tracer.Trace("Conflicts found while scheduling task " + task.Name);
                }
            }
        }

        /// <summary>
        /// This function removes scheduler entry object from the XML
        /// </summary>
        /// <param name="taskId"></param>
        private void RemoveTaskEventFromScheduler(TaskId taskId)
        {
            EventDefinition ev = null;
            ev = CoreScheduler.GetEventDefinition(taskId);

            if(ev != null)
            {
                // found it, delete it now
                CoreScheduler.RemoveEvent(ev, ev.OwnerCalendar);
                return;
            }
        }

        /// <summary>
        /// Build scheduler specific trigger from Scheduler abstract interface, given the loadin specific trigger definition
        /// </summary>
        /// <param name="trigger">Specific trigger we have populated from UI</param>
        /// <returns>Trigger for the scheduled event</returns>
        private ScheduledTriggerInfo BuildScheduledTriggerInfo(Trigger trigger)
        {
            // cast the trigger first
            ScheduledTriggerInfo info = null;

            if(trigger is OneTimeTrigger)
            {
                OneTimeTrigger oneTimeTrigger = trigger as OneTimeTrigger;
                info = new FixedTimeTriggerInfo(oneTimeTrigger.FireTime);
            }
            else if(trigger is DailyTrigger)
            {

                DailyTrigger dt = trigger as DailyTrigger;
                info = new DailyTriggerInfo(dt.DaysInterval, dt.FireTime);
            }
            else if(trigger is WeeklyTrigger)
            {
                WeeklyTrigger wt = trigger as WeeklyTrigger;
                info = new WeeklyTriggerInfo(wt.WeekDays, wt.WeeklyInterval, wt.FireTime);
            }
            else if(trigger is MonthlyTrigger)
            {
                MonthlyTrigger mdt = trigger as MonthlyTrigger;
                info = new MonthlyTriggerInfo(mdt.Days[0], mdt.Months, mdt.FireTime);
            }
            else if(trigger is MonthlyDayOfTheWeekTrigger)
            {
                MonthlyDayOfTheWeekTrigger mwt = trigger as MonthlyDayOfTheWeekTrigger;
                info = new MonthlyTriggerInfo(mwt.WhichWeeks, mwt.WeekDays, mwt.Months, mwt.FireTime);
            }

            return info;

        }

        /// <summary>
        /// This is the scheduler event callback. It launches the task launcher for the task of the fired event.
        /// </summary>
        /// <param name="eventArgs"> Scheduler arguments. </param>
        private bool Scheduler_EventFired(string productId, SchedulerEventArgs eventArgs) // Must return true.
        {
            // launch the command from loadin to tell it to fire
            string exeToLaunch = ServerConstants.TaskLauncherExePath;

            try
            {
                Process proc = new Process() {
                    StartInfo=
                        {
                            FileName = exeToLaunch,
                            Arguments = "/guid=" + eventArgs.ActionDefinition.TaskId,
                            CreateNoWindow = true
                        },
                        EnableRaisingEvents = false
                    };
                
                proc.Start();
            }
            catch
            {
                m_tracer.Error("Exception while launching Task Launcher.");
            } // eat it for now

            // always handle the deletion
            CoreScheduler.DeleteThisEventIfPossible(eventArgs.ActionInstance, eventArgs.ActionDefinition.OwnerEvent);
            return true;
        }

        /// <summary>
        /// Returns true if the scheduler no longer holds an event for the task
        /// </summary>
        /// <param name="taskId"></param>
        public bool CanDeleteThisTask(TaskId taskId)
        {
            bool ret = false;
            if(CoreScheduler != null)
            {
                // the task was fired
                EventDefinition aEvent = CoreScheduler.GetEventDefinition(taskId);
                if(aEvent == null)
                {
                    ret = true;
                }
            }

            return ret;
        }
        /// <summary>
        /// This function removes scheduler entry object from the XML
        /// </summary>
        /// <param name="taskId"></param>
        private void DeleteThisTask(TaskId taskId)
        {
            if(CoreScheduler != null)
            {
                EventDefinition ev = CoreScheduler.GetEventDefinition(taskId);

                // Event might have been deleted because it has been fired and could not cancel
                if(ev != null)
                {
                    // found it, delete it now
                    CoreScheduler.RemoveEvent(ev, null);
                }
            }
        }

        private void UpdateScheduleOfRelatedTasksAndNotifyClients(Task task)
        {
            NotifyClientsOfTaskStatus(task, ETaskEventType.TaskUpdated);

            // update all other tasks of this task with same name.
            IEnumerable<Task> tasks = m_taskProcess.Where(t => (t.Value.Task.Name == task.Name) &&
                            (!t.Value.Task.Id.Equals(task.Id))).Select(t => t.Value.Task);

            foreach(Task t in tasks)
            {
                // old task process values are overridden by new values in AddOrUpdateTaskProcess,
                // so no need to update the whole task again
                t.Schedule[0] = task.Schedule[0];

                // and then notify the client
                NotifyClientsOfTaskStatus(t, ETaskEventType.TaskUpdated);
            }
        }

        /// <summary>
        /// Launch tasks that have waited for long enough until the system us avaliable and task threads are available
        /// </summary>
        private void RunTasks()
        {
            if(!ProcessingTasks)
            {
                m_tracer.Trace("RunTasks() aborted because the task processor is not ready to process tasks");
                return;
            }

            List<TaskProcess> toStart = new List<TaskProcess>();

            TaskProcessorConfig taskThreadConfig = ServerConfig.Instance.TaskProcessor;

            lock(m_currentTasksList)
            {
                foreach(TaskId tid in m_currentTasksList)
                {
                    // Even if tasks are completed they can not be deleted here, because they are still
                    // being displayed in the GUI

                    if(taskThreadConfig.UseMaxTaskThreadsAlgorithm && m_activeTaskCount == taskThreadConfig.MaxTaskThreads)
                    {
                        break;
                    }

                    TaskProcess process;

                    if(RetrieveTaskProcess(tid, out process) && !process.Running && !TaskLockManager.IsAnyPartLocked(process.Task.Id))
                    {
                        // This task is not running, or being locked, so it can be started
                        toStart.Add(process);
                        m_activeTaskCount++;
                    }
                }
            }

            ThreadPool.QueueUserWorkItem(delegate
            {
                try
                {
                    foreach(TaskProcess task in toStart)
                    {
                        if(!task.Running) // This is just a sanity check
                        {
                            task.StartProcessing();
                        }
                    }
                }
                catch(Exception e)
                {
                    m_tracer.Error("Unhandled exception starting tasks will try again later.", e);
                }
            });

            m_tracer.Trace("TaskProcessor.RunTasks: " + m_activeTaskCount + " active tasks");
        }

        private ETaskProcessStatus GetTaskProcessStatus(TaskId taskId)
        {
            TaskProcess process;
            if(RetrieveTaskProcess(taskId, out process))
            {
                if(!m_currentTasksList.Contains(taskId) || !process.Running)
                {
                    return ETaskProcessStatus.Stopped;
                }
                else
                {
                    if(!process.AllWorkstationsAttempted && process.CompletedAvailableWorkstations)
                    {
                        return ETaskProcessStatus.Paused;
                    }
                    else if(process.AllWorkstationsAttempted)
                    {
                        return ETaskProcessStatus.Complete;
                    }
                    else
                    {
                        return ETaskProcessStatus.Running;
                    }
                }
            }

            return ETaskProcessStatus.Unknown;
        }

        private Dictionary<WorkstationId, Queue<Task>> GetWorkstationTasks()
        {
            var result = new Dictionary<WorkstationId, Queue<Task>>();
            lock(m_workstationTasks)
            {
                foreach(KeyValuePair<WorkstationId, Queue<TaskProcess>> pair in m_workstationTasks)
                {
                    Queue<Task> queue = new Queue<Task>();
                    foreach(TaskProcess proc in pair.Value)
                    {
                        queue.Enqueue(proc.Task);
                    }

                    result.Add(pair.Key, queue);
                }
            }

            return result;
        }

        private Queue<Task> GetTasksForWorkstation(WorkstationId workstation)
        {
            lock(m_workstationTasks)
            {
                if(!m_workstationTasks.ContainsKey(workstation))
                {
                    return new Queue<Task>();
                }

                Queue<Task> result = new Queue<Task>();

                foreach(TaskProcess tp in m_workstationTasks[workstation].ToArray())
                {
                    result.Enqueue(tp.Task);
                }

                return result;
            }
        }

        #endregion

        #region Hacks - GetActionInfo and GetActionBehaviour

        // This version makes a call back to the network loadin
        private ActionInfo GetActionInfo(ActionId action)
        {
            ActionInfo result = null;
            Loadin loadin = LoadinManager.FindLoadin(action.ProductId);
            if(loadin == null)
            {
                m_tracer.Error(string.Format("Cannot find loadin {0} for actionId {1}", action, action.ProductId));
            }
            else
            {
                result = loadin.GetActionInfo(action);
                PerformSpecialModifications(result);
            }
            return result;
        }

        private void UpdateTaskConfigurationActionInfo(TaskProcess process)
        {
            TaskActionParams config = process.Task.Configuration;

            ActionId actionId = config.ActionId;
            ActionInfo info = GetActionInfo(actionId);
            if(info == null)
            {
                m_tracer.Error("Failed to set TaskActionParams ActionInfo because I cannot find ActionInfo for action: " + actionId);
                return;
            }

            ReflectionSetPrivateField<TaskActionParams>(config, "m_ActionInfo", info);
        }

        private void ReflectionSetPrivateField<T>(T instance, string fieldName, object value)
        {
            Type type = typeof(T);
            BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
            FieldInfo field = type.GetField(fieldName, flags);
            if(field == null)
            {
                string msg = string.Format("Cannot set field {0} in {1}: the field does not exist!", fieldName, type);
                throw new InvalidOperationException(msg);
            }

            field.SetValue(instance, value);
        }

        #endregion

        #region Hacks - Client backwards compatibility

        /// <summary>
        /// This method sets fields in this class that are used to decide
        /// under which special circumstances the special handling should
        /// happen.
        /// </summary>
        private void SpecialInitialize()
        {
            //
            // We need to disable this task if the AE protection is on and
            // the special flag is not set.
            //
            m_AEProductId = new ProductId("{064abc97-e328-46c6-aae1-55cd191408b0}");
            m_AEProtectionStatusItem = new StatusItemId(m_AEProductId, "Protection");
            m_AEDisableProtectionActionId =
                    new ActionId(m_AEProductId, "DisableProtection");
            m_SpecialAEHandlingCutoffVersion = new VersionNumber(3,6,0,0,0);
            
            //
            // We need to add special flag if the DF status is frozen.
            //
            m_DFProductId = new ProductId("{24638aae-78e1-4e8f-97a2-e3d81a8768aa}");
            m_DFFrozenStatusItem = new StatusItemId(m_DFProductId, "DFStatus");
            m_DFThawWorkstationActionId =
                    new ActionId(m_DFProductId, "RebootThawed");
            m_SpecialDFHandlingCutoffVersion = new VersionNumber(7,1,0,0,0);
        }

        /// <summary>
        /// This method returns 'true' if there is a Loadin Installed matching
        /// the provided product and if that Loadin's version is less than
        /// the specified old version.
        /// </summary>
        /// <param name="product"></param>
        /// <param name="oldLoadinVersion"></param>
        /// <returns></returns>
        private bool IsOldLoadinInstalled(ProductId product,
                                          VersionNumber oldLoadinVersion)
        {
            LoadinInfo info = LoadinManager.FindLoadinInfo(product);
            if(info == null)
            {
                return false;
            }

            return info.Version < oldLoadinVersion;
        }

        /// <summary>
        /// This method implements the special sticky bit stuff.
        /// </summary>
        /// <param name="actionInfo"></param>
        private void PerformSpecialModifications(ActionInfo actionInfo)
        {
            //
            // Only perform the modifications if there is some action info.
            //
            if(actionInfo != null)
            {
                bool ok2Modify = false;

                //
                // Add Special actions to this list as they come on line...
                //
                ok2Modify |= (IsOldLoadinInstalled(m_AEProductId,
                                                  m_SpecialAEHandlingCutoffVersion) &&
                              (actionInfo.ActionId == m_AEDisableProtectionActionId));
                ok2Modify |= (IsOldLoadinInstalled(m_DFProductId,
                                                  m_SpecialDFHandlingCutoffVersion) &&
                              (actionInfo.ActionId == m_DFThawWorkstationActionId));

                //
                // Perform modifications
                //
                if(ok2Modify)
                {
                    //
                    // Reflect into the action attributes adding in the REBOOT.
                    //
                    ActionAttributes attributes = actionInfo.Attributes;
                    attributes |= ActionAttributes.RebootRequired;
                    ReflectionSetPrivateField<ActionInfo>(actionInfo,
                                                          "m_actionAttrs",
                                                          attributes);
                }
            }
        }

        
        /// <summary>
        /// This method implements the special handling for the case where
        /// the first (or last) value in the pair (CLIENT - CONSOLE) is lower than
        /// the minimum version I specify.
        ///
        /// I factored it out and made sure it was only called from OkToProcess
        /// because I am not sure exactly what it should do yet and I want to
        /// only change one thing at a time.
        /// </summary>
        /// <param name="actionParams"></param>
        /// <param name="workstation"></param>
        /// <param name="workstationStatus"></param>
        /// <param name="actionResult"></param>
        /// <returns></returns>
        private bool SpecailAEOkToProcess(TaskActionParams actionParams,
                                          WorkstationId workstation,
                                          WorkstationStatus workstationStatus,
                                          out TaskActionResult actionResult)
        {
            bool ok2Process = true;
            actionResult = null;

            //
            // Test the ACTION for the sticky bit
            //
            ActionInfo actionInfo = actionParams.ActionInfo;
            bool hasStandardWin32Sticky = (actionInfo == null) ||
                                          ((actionInfo.Attributes &
                                           ActionAttributes.RequiresUnprotectedCoreUsingStandardWin32APIs) ==
                                           ActionAttributes.RequiresUnprotectedCoreUsingStandardWin32APIs);
            bool hasNonWin32NativeWin32Sticky = (actionInfo == null) ||
                                                ((actionInfo.Attributes &
                                                 ActionAttributes.RequiresUnprotectedCoreUsingNonWin32Native) ==
                                                 ActionAttributes.RequiresUnprotectedCoreUsingNonWin32Native);

            if(hasStandardWin32Sticky || hasNonWin32NativeWin32Sticky)
            {
                //
                // We are at least interested in this case, tests start here...
                //
                if(IsOldLoadinInstalled(m_AEProductId,
                                        m_SpecialAEHandlingCutoffVersion))
                {
                    //
                    // Check the Status Value for the protection is protected.  Fail the
                    // test if it is so that appropriate processing can take place.
                    //
                    StatusItem protection = workstationStatus[m_AEProtectionStatusItem];
                    bool isProtected = ((protection != null) &&
                                        (!protection.IsNull()) &&
                                        (((EAEDeepFreezeStatus)protection.Value) == EAEDeepFreezeStatus.EFIS_Protected));
                    if(isProtected)
                    {
                        actionResult = new TaskProcessorActionResult(ETaskProcessorActionFailureCode.AEProtectionMustBeDisabled);
                        ok2Process = false;
                    }
                }
            }

            return ok2Process;
        }

        /// <summary>
        /// This method implements the special handling for DeepFreeze when the
        /// install needs to reboot the workstation.  It is not supportable to expect
        /// a user to remember to Thaw before installing this product onto a workstation.
        /// </summary>
        /// <param name="actionParams"></param>
        /// <param name="workstation"></param>
        /// <param name="workstationStatus"></param>
        /// <param name="actionResult"></param>
        /// <returns></returns>
        private bool SpecialDFOkToProcess(TaskActionParams actionParams,
                                          WorkstationId workstation,
                                          WorkstationStatus workstationStatus,
                                          out TaskActionResult actionResult)
        {
            bool ok2Process = true;
            actionResult = null;

            //
            // Test the ACTION for the sticky bit
            //
            ActionInfo actionInfo = actionParams.ActionInfo;
            bool hasStandardWin32Sticky = (actionInfo == null) ||
                                          ((actionInfo.Attributes &
                                           ActionAttributes.RequiresUnprotectedCoreUsingStandardWin32APIs) ==
                                           ActionAttributes.RequiresUnprotectedCoreUsingStandardWin32APIs);
            bool hasNonWin32NativeWin32Sticky = (actionInfo == null) ||
                                                ((actionInfo.Attributes &
                                                 ActionAttributes.RequiresUnprotectedCoreUsingNonWin32Native) ==
                                                 ActionAttributes.RequiresUnprotectedCoreUsingNonWin32Native);

            if(hasStandardWin32Sticky || hasNonWin32NativeWin32Sticky)
            {
                //
                // We are at least interested in this case, tests start here...
                //
                if(IsOldLoadinInstalled(m_DFProductId,
                                        m_SpecialDFHandlingCutoffVersion))
                {
                    //
                    // Check whether the workstation is frozen.  Fail the
                    // test if it is so that appropriate processing can take place.
                    //
                    StatusItem frozen = workstationStatus[m_DFFrozenStatusItem];
                    bool isFrozen = ((frozen != null) &&
                                     (!frozen.IsNull()) &&
                                     ((((EDFIFlags)frozen.Value) & EDFIFlags.EDFIF_SYS_FROZEN) == EDFIFlags.EDFIF_SYS_FROZEN));
                    if(isFrozen)
                    {
                        actionResult = new TaskProcessorActionResult(ETaskProcessorActionFailureCode.DFWorkstationMustBeThawed);
                        ok2Process = false;
                    }
                }
            }

            return ok2Process;
        }

        #endregion

        #region Thread Safety

        /// <summary>
        /// Keeps track of whether the task processor is currently starting tasks.
        /// </summary>
        private bool ProcessingTasks { get; set; }

        /// <summary>
        /// Get a new list that is a snapshot of m_taskProcess
        /// </summary>
        /// <returns>A list of TaskProcess representing the set of tasks that were in m_taskProcess at the time of the call</returns>
        protected List<TaskProcess> GetTaskProcessList()
        {
            List<TaskProcess> taskProcessList;
            lock(m_taskSync)
            {
                taskProcessList = new List<TaskProcess>(m_taskProcess.Values);
            }

            return taskProcessList;
        }

        /// <summary>
        /// For internal use only.  Do not use this method elsewhere.
        /// 
        /// This is the only way for any code to interact with m_taskProcess.  Even on write,
        /// only read will suffice as every object in the lists is a reference.
        /// </summary>
        /// <param name="taskId">The identification of the task to add or update</param>
        /// <param name="process">The TaskProcess to add or update</param>
        /// <remarks>The sender must take care of the synchronization</remarks>
        protected void AddOrUpdateTaskProcess(TaskId taskId, TaskProcess process)
        {
            // We have to potentially change the ActionInfo now because
            // some loadins incorrectly report their attributes.

            UpdateTaskConfigurationActionInfo(process);

            lock(m_taskSync)
            {
                if(m_taskProcess.ContainsKey(taskId))
                {
                    m_taskProcess[taskId] = process;
                }
                else
                {
                    m_taskProcess.Add(taskId, process);
                }
            }
        }

        /// <summary>
        /// For internal use only, this is the privileged way to remove tasks from m_taskProcess
        /// 
        /// Note: Calling this method for a task that does not exist is a no-op
        /// </summary>
        protected void RemoveTaskProcess(TaskId task)
        {
            lock(m_taskSync)
            {
                m_taskProcess.Remove(task);
            }
        }

        /// <summary>
        /// For internal use only.  This is the privileged way to retrieve a reference from m_taskProcess
        /// </summary>
        /// <param name="task">The identification of the task</param>
        /// <param name="result">the task process corresponding to the given identity</param>
        /// <returns>true if the task existed and a reference was returned in result; otherwise false</returns>
        protected bool RetrieveTaskProcess(TaskId task, out TaskProcess result)
        {
            lock(m_taskSync)
            {
                if(m_taskProcess.TryGetValue(task, out result))
                {
                    return true;
                }
            }

            result = null;
            return false;
        }

        /// <summary>
        /// Adds the task to m_currentTasksList and starts the tasks that are ready to run
        /// </summary>
        internal void RunTask(TaskId tid)
        {
            m_tracer.Trace("In RunTask()");
            TaskProcess tp;
            if(RetrieveTaskProcess(tid, out tp))
            {
                m_tracer.Assert(tp.Tense == ETaskTense.RunNow);
                tp.StartActiveTime();
            }
            else
            {
                m_tracer.Error("Cannot find task to run with id: " + tid);
            }

            lock(m_currentTasksList)
            {
                m_tracer.Assert(!m_currentTasksList.Contains(tid));
                m_currentTasksList.AddLast(tid);

                RunTasks();
            }
        }

        /// <summary>
        /// Adjusts the number of running tasks as needed due to one finishing, then runs more tasks.
        /// </summary>
        /// <param name="task">The identification of the task that has finshed</param>
        /// <remarks>This method should only be called by an implementation of Task that has finished</remarks>
        internal void HandleTaskProcessFinish(TaskId task)
        {
            lock(m_currentTasksList)
            {
                m_tracer.Assert(m_currentTasksList.Contains(task), "Task finish called twice!");
                if(m_currentTasksList.Contains(task))
                {
                    m_currentTasksList.Remove(task);

                    // We need to update the count of active tasks
                    m_activeTaskCount = 0;

                    TaskProcess info;
                    foreach(TaskId t in m_currentTasksList)
                    {
                        if(RetrieveTaskProcess(t, out info) && info.Running)
                        {
                            m_activeTaskCount++;
                        }
                    }
                }

                // There may have been more tasks waiting in pending, so launch them now
                RunTasks();
            }
        }

        /// <summary>
        /// Gets the ActionProcessor from loadin with given action id, uses cached ActionProcessor instance when possible
        /// </summary>
        /// <param name="task">The task whose action is processed</param>
        /// <returns>The action processor for the task's action</returns>
        internal ActionProcessor GetActionProcessor(Task task)
        {
            string strActionId = task.Configuration.ActionId.ToString(true);

            // There needs to be one instance of each ActionProcessor available to prevent conflict.
            lock(m_ActionProcessors)
            {
                if(!m_ActionProcessors.ContainsKey(strActionId))
                {
                    m_ActionProcessors[strActionId] = m_ProductActionHandlers[task.Configuration.ActionId.ProductId].GetActionProcessor(task.Configuration.ActionId);
                }
            }

            return m_ActionProcessors[strActionId];
        }

        /// <summary>
        /// This is a wrapper to call IActionHandler.OkToProcessAction
        /// </summary>
        /// <param name="task">The task that will be processed</param>
        /// <param name="workstation">The workstation the task will run against</param>
        /// <param name="workstationLKS">A status object containing additional information about the capabilities of the client</param>
        /// <returns>null if each Loadin's IActionHandler approves; otherwise the reason why the action was rejected</returns>
        internal TaskActionResult OkToProcessAction(Task task, WorkstationId workstation, WorkstationStatus workstationLKS)
        {
            TaskActionResult actionResult = null;

            if(!SpecailAEOkToProcess(task.Configuration, workstation, workstationLKS, out actionResult))
            {
                return actionResult;
            }

            if(!SpecialDFOkToProcess(task.Configuration, workstation, workstationLKS, out actionResult))
            {
                return actionResult;
            }

            foreach(IActionHandler handler in m_ProductActionHandlers.Values)
            {
                try
                {
                    if(!handler.OkToProcessAction(task.Configuration, workstation, workstationLKS, out actionResult))
                    {
                        return actionResult;
                    }
                }
                catch(Exception e)
                {
                    m_tracer.Error("in OkToProcessAction(), handler.OkToProcessAction() threw an exception", e);
                    throw;
                }
            }

            // outside of loop because return value have to be initialized
            return actionResult;
        }

        /// <summary>
        /// Checks to make sure that the action is defined to operate against a workstation during different
        /// States. For Example: 'Install Frozen' would be defined to operate against a frozen machine
        /// </summary>
        /// <param name="task">The task to process</param>
        /// <returns>Whether the action is able to hit the frozen machine</returns>
        internal bool IsManagedWorkstationAction(Task task)
        {
            ActionId actionId = task.Configuration.ActionId;
            ActionInfo info = GetActionInfo(actionId);
            if(info == null)
            {
                m_tracer.Error("Cannot find action info for action id: " + actionId);
                return true; // the best guess is that loadin needs to be synced up firsts
            }

            return ((info.Attributes & ActionAttributes.FrozenTargetFriendly) == ActionAttributes.FrozenTargetFriendly);
        }

        /// <summary>
        /// Generates an event message and sends it to any interested sock clients via the network comm loadin
        /// </summary>
        /// <param name="task">The task to report status on</param>
        internal void NotifyClientsOfTaskStatus(Task task, ETaskEventType eEventType)
        {
            NotifyClientsOfTaskStatus(task, eEventType, null);
        }

        /// <summary>
        /// Notify subscribed console clients that a task status has changed and it included the updated status in the message.
        /// 
        /// This method is only called by tasks during execution and should not be called by TaskProcessor
        /// </summary>
        /// <param name="task">The task whose change of status is being noted</param>
        /// <param name="eEventType">The type of event that occurred</param>
        /// <param name="includedStatus">The status that should be sent in the notification</param>
        internal virtual void NotifyClientsOfTaskStatus(Task task, ETaskEventType eEventType, TaskStatus includedStatus)
        {
            if((eEventType & PersistDataEventMask) != 0)
            {
                PersistData();
            }

            if(!m_bHaveShutdown)
            {
                m_tracer.Trace("About to NotifyClientsOfTaskStatusUpdate()");
                m_taskEventManager.NotifySubscribers(task.Id, eEventType, includedStatus);
            }

            m_tracer.Trace("Done NotifyClientsOfTaskStatusUpdate()");
        }

        /// <summary>
        /// This method is deprecated and the access privilege check should be performed by EnqueueTask()
        /// It should be marked as const, but is not due to use of m_tracer.
        /// </summary>
        /// <param name="task">The task to process</param>
        /// <returns> TaskProcessorActionResult </returns>
        internal TaskProcessorActionResult CheckCreatorPrivilegeToRunTask(Task task)
        {
            TaskProcessorActionResult result;
            try
            {
                List<Privilege> actionPrivileges;
                IEnumerable<String> actionPrivilegeNames;

                User creator = task.Owner;

                LoadinUser appAsUser = creator as LoadinUser;
                if(null != appAsUser)
                {
                    //Application executing a task, only allow if it is the same app/task instance
                    if(task.Configuration.ActionId.ProductId != appAsUser.ProductId)
                    {
                        m_tracer.Trace(string.Format("Access Denied - Product {0} cannot execute a task from product {1}", appAsUser.ProductId, task.Configuration.ActionId.ProductId));
                        result = new TaskProcessorActionResult(ETaskProcessorActionFailureCode.taskExecuteAccessDenied);
                        return result;
                    }

                    m_tracer.Trace("OK to process task: " + task.Configuration.TaskName + " User name: " + creator.Name);
                    result = new TaskProcessorActionResult(ETaskProcessorActionFailureCode.no_failure);
                    return result;
                }

                // Handling the wake up tasks now
                ConsoleResourceMgr.GetString("tag_wlv_TaskNameWakeup");
                if(creator.Name == "Obvilix Web WOL" && task.Configuration is WakeupActionParams)
                {
                    result = new TaskProcessorActionResult(ETaskProcessorActionFailureCode.no_failure);
                    m_tracer.Trace("OK to process task: " + task.Configuration.TaskName + " User name: " + creator.Name);
                    return result;
                }



                MembershipManager membershipManager = new MembershipManager();
                if(!membershipManager.IsActive(creator.Name))
                {
                    result = new TaskProcessorActionResult(ETaskProcessorActionFailureCode.taskExecuteAccessDenied);
                    m_tracer.Trace("Access Denied - user is not active: " + creator.Name);
                    return result;
                }

                //
                // The name given to a user should be names, well this is not likely to change; as such
                // if this call to the MembershipManager fails, it means that the user does not exist and
                // will prevent pretty much anything from getting added.  As such, what is reported here will be incorrect.
                RoleManager roleManager = new RoleManager();
                String[] arrayRole = roleManager.GetRolesForUser(creator.Name);

                ActionId actionId = task.Configuration.ActionId;
                Loadin loadin = LoadinManager.FindLoadin(actionId.ProductId);
                ActionInfo info;
                if(loadin != null)
                {
                    info = GetActionInfo(actionId);
                    if(info != null)
                    {
                        actionPrivileges = info.RequiredPrivileges;
                        actionPrivilegeNames = actionPrivileges.Select(tmp => tmp.Name);

                        if(actionPrivileges != null)
                        {
                            // The actions privileges are only part of the privilege hash.
                            //
                            IList<PrivilegeGroup> privHash = loadin.DefaultPrivilegeGroups;
                            foreach(PrivilegeGroup privilegeGroup in privHash)
                            {
                                foreach(Privilege priv in privilegeGroup.Privileges)
                                {
                                    if(actionPrivilegeNames.Contains(priv.Name) && arrayRole.Contains(privilegeGroup.Identifier))
                                    {
                                        result = new TaskProcessorActionResult(ETaskProcessorActionFailureCode.no_failure);
                                        m_tracer.Trace("OK to process task: " + task.Configuration.TaskName + " User name: " + creator.Name);
                                        return result;
                                    }
                                }
                            }
                        }

                    }
                }

                result = new TaskProcessorActionResult(ETaskProcessorActionFailureCode.taskExecuteAccessDenied);
                m_tracer.Trace("Access Denied - no privilege: " + task.Configuration.TaskName + " User name: " + creator.Name);
                return result;
            }
            catch(Exception e)
            {
                m_tracer.Error("Exception in CheckCreatorPrivilegeToRunTask()", e);
                result = new TaskProcessorActionResult(ETaskProcessorActionFailureCode.failed);
                return result;
            }
        }
        #endregion


        #region ITaskProcessor Members

        /// <summary>
        /// Gets the product action behaviours
        /// </summary>
        public ProductActionBehaviourCollection ProductActionBehaviours { get; protected set; }
        /// <summary>
        /// The LoadinManager used by this TaskProcessorBase; only subclasses are allowed to access.
        /// </summary>
        protected LoadinManagerServer LoadinManager { get; private set; }
        /// <summary>
        /// Every TaskProcessor has the capability of locking down any task for exclusive access locking manager.
        /// </summary>
        private RemoteLockManager<TaskId, ITaskProcessorServiceCallbackContract> TaskLockManager { get; set; }

        /// <summary>
        /// It is the task factory used and created by this class to create new tasks.
        /// </summary>
        private TaskFactoryBase RealTaskFactory { get; set; }

        /// <summary>
        /// This method returns the reference to the factory that is used to create tasks.
        /// </summary>
        public virtual TaskFactory Factory
        {
            get
            {
                return RealTaskFactory;
            }
        }

        /// <summary>
        /// Retrieve the lock on the indicated task
        /// </summary>
        /// <param name="tid">The id of the task to lock</param>
        /// <returns>The lock if successful; null otherwise</returns>
        public LockId Lock(TaskId tid)
        {
            LockId lockId = null;
            TaskProcess task;
            if(RetrieveTaskProcess(tid, out task))
            {
                lockId = TaskLockManager.Lock(tid);
            }
            else
            {
                m_tracer.Warning("Task Lock failed because task " + tid + " does not exist");
            }

            return lockId;
        }

        public bool IsLocked(TaskId task)
        {
            return TaskLockManager.IsAnyPartLocked(task);
        }

        /// <summary>
        /// Release the lock on the indicated task
        /// </summary>
        /// <param name="key">The lock to release</param>
        /// <param name="tid">The id of the task to unlock</param>
        /// <returns>True if successful; false otherwise</returns>
        public bool Unlock(LockId key, TaskId tid)
        {
            Task delayedTask;
            bool result = false;
            TaskProcess task;
            if(RetrieveTaskProcess(tid, out task))
            {
                bool ret = TaskLockManager.Unlock(key, tid);
                lock(m_linkedTasks)
                {
                    if(ret && m_linkedTasks.TryGetValue(tid, out delayedTask))
                    {
                        m_linkedTasks.Remove(tid);
                    }
                    else
                    {
                        delayedTask = null;
                    }
                }

                if(delayedTask != null)
                {
                    task.UnlockAndFire(delayedTask);
                }

                result = ret;
            }
            else
            {
                m_tracer.Trace("Task Unlock failed because task " + tid + " does not exist");
            }

            if(result) // If the task was unlocked, we need to submit a job again
            {
                RunTasks();
            }

            return result;
        }

        /// <summary>
        /// Add a new task to the queue so it can be selected to run shortly... note, this method takes ownership
        /// of the individual task object meaning that you should not expect to continue to use the task object that
        /// you pass in, though you do not have to free or delete it yourself either.
        /// </summary>
        /// <param name="t">The task object used to define an action to perform, note that the ownership of this object
        /// is transfered from the caller to the TaskProcessor.  This means that the caller should not free or destory
        /// this object, the TaskProcessor will release it when appropriate.</param>
        /// <returns>True if task is enqueued OK</returns>
        /// <remarks>
        /// If the event is scheduled, this method will update the scheduler with the task event. In case, of any conflicts,
        /// we just log the conflicts and carry-on with the rest of the flow.
        /// </remarks>
        public bool Enqueue(Task t)
        {
            m_tracer.Assert(t != null, "Attempted to enqueue a null task");
            if(t == null)
            {
                return false;
            }

            m_tracer.Assert(t.Behaviour != null, "Attempted to enqueue a task with null ActionBehaviour");
            if(t.Behaviour == null)
            {
                return false;
            }

            if (t.Owner == null)
            {
                t.Owner = GetCurrentUserName(t.Configuration.ActionId);
            }

            bool bAssignToCurrentUser = false;

            m_tracer.Trace("In EnqueueTask()");

            m_tracer.Assert(t.Name != null, "Enqueue 1");
            m_tracer.Assert(t.Workstations != null, "Enqueue 2");
            if(null == t.Workstations.GroupId)
            {
                m_tracer.Assert(t.Workstations.Count > 0, "Enqueue 3");
            }
            else
            {
                // This is an intellaface task
                bAssignToCurrentUser = true;
            }

            if(t != null
                && t.Workstations != null
                && (bAssignToCurrentUser || t.Workstations.Count > 0))
            {
                // Handle a task being scheduled in System.Tasks
                string uniqueTaskName;
                if(t.Tense == ETaskTense.RunAtScheduledTime)
                {
                    uniqueTaskName = GetUniqueTaskName(t.Name);

                    if(uniqueTaskName != t.Name) // ? meaning that there are existing tasks
                    {
                        // this is because we cannot change Task.Name of the task coming in.
                        return false;
                    }

                    m_tracer.Assert(t.IsScheduled, "Invalid task schedule, the schedule is either null or empty.");
                    if(t.IsScheduled)
                    {
                        ConfigureScheduledTaskLauncher(t, t.Configuration.ActionId.ProductId, t.Schedule[0]);
                    }
                }

                TaskProcess taskProcess = new TaskProcess(t, this);

                AddOrUpdateTaskProcess(t.Id, taskProcess);

                NotifyClientsOfTaskStatus(t, ETaskEventType.TaskStarted);
            }
            else
            {
                return false;
            }

            if(t.Tense == ETaskTense.RunNow)
            {
                RunTask(t.Id);
            }
            else
            {
                // if scheduled, our responsibility ends here. Enqueued->Scheduled->(Task Process Starts)
            }
            return true;
        }

        /// <summary>
        /// Attempts to cancel a task
        /// </summary>
        /// <param name="tidToCancel">The task to cancel</param>
        public void CancelTask(TaskId tidToCancel)
        {
            m_tracer.Trace("In TaskProcessorBase::CancelTask() for task id: " + tidToCancel);
            m_tracer.Assert(tidToCancel != null, "Task to cancel can't be null");

            if(tidToCancel == null)
            {
                return;
            }

            TaskProcess process;
            if(RetrieveTaskProcess(tidToCancel, out process))
            {
                process.Cancel();
                return;
            }

            m_tracer.Warning("In TaskProcessorBase::CancelTask() could not find task id: " + tidToCancel);
        }

        /// <summary>
        /// Attempts to delete a task which has ended and is no longer executing
        /// </summary>
        /// <param name="tid">The id of the task to delete</param>
        public void DeleteTask(TaskId tid)
        {
            m_tracer.Assert(tid != null, "Task to delete can't be null");
            if(tid == null)
            {
                return;
            }

            m_tracer.Trace("In DeleteTask. taskId = " + tid);

            TaskProcess process;
            if(RetrieveTaskProcess(tid, out process))
            {
                if(ETaskTense.RunAtScheduledTime == process.Tense)
                {
                    DeleteThisTask(tid);
                }

                RemoveTaskProcess(tid);
                process.Delete();
            }
        }



        /// <summary>
        /// This method renames the task comparing the TaskId
        /// </summary>
        /// <param name="taskIdToRename"> TaskId. </param>
        /// <param name="newTaskName"> Task Name. </param>
        public bool RenameTask(TaskId taskIdToRename, string newTaskName)
        {
            m_tracer.Assert(taskIdToRename != null, "Task to rename can't be null");

            if(taskIdToRename == null)
            {
                return false;
            }

            bool processed;
            TaskProcess process;
            if(RetrieveTaskProcess(taskIdToRename, out process))
            {
                processed = process.Rename(newTaskName);
            }
            else
            {
                m_tracer.Assert(false, "Task " + taskIdToRename + " not found; rename operation not successful.");
                processed = false;
            }

            return processed;
        }

        /// <summary>
        /// Active and Pending Status for all the tasks
        /// </summary>
        /// <returns>Status object that has information about all the tasks.</returns>
        public virtual IEnumerable<TaskStatus> GetTaskStatus()
        {
            List<TaskProcess> taskProcessList = GetTaskProcessList();

            IEnumerable<TaskStatus> tasks = taskProcessList.OrderByDescending(taskProcess => taskProcess.Task.TaskProcessStartTime)
                                           .Select(taskProcess => GetTaskStatus(taskProcess.Task.Id));
            return tasks;
        }

        /// <summary>
        /// Returns a list of all tasks that involve a given workstation.
        /// </summary>
        /// <param name="workstation">workstation identifier</param>
        /// <returns></returns>
        public virtual IEnumerable<TaskStatus> GetTaskStatus(WorkstationId workstation)
        {
            List<TaskProcess> taskProcessList = GetTaskProcessList();

            IEnumerable<TaskStatus> tasks = taskProcessList.Where(taskProcess => taskProcess.Task.Workstations.ContainsWorkstation(workstation))
                                                           .OrderByDescending(taskProcess => taskProcess.Task.TaskProcessStartTime)
                                                           .Select(taskProcess => GetTaskStatus(taskProcess.Task.Id));
            return tasks;
        }

        /// <summary>
        /// Returns a list of all tasks that involve a given action.
        /// </summary>
        /// <param name="action">action identifier</param>
        /// <returns></returns>
        public virtual IEnumerable<TaskStatus> GetTaskStatus(ActionId action)
        {
            List<TaskProcess> taskProcessList = GetTaskProcessList();

            IEnumerable<TaskStatus> tasks = taskProcessList.Where(taskProcess => taskProcess.Task.Configuration.ActionId.Equals(action))
                                                           .OrderByDescending(taskProcess => taskProcess.Task.TaskProcessStartTime)
                                                           .Select(taskProcess => GetTaskStatus(taskProcess.Task.Id));
            return tasks;
        }

        /// <summary>
        /// Active / Pending status for a task
        /// </summary>
        /// <param name="tid">task identifier</param>
        /// <returns>Status object that has status information about the given task.</returns>
        public virtual TaskStatus GetTaskStatus(TaskId tid)
        {
            TaskStatus aStatus = null;

            TaskProcess process;
            if(RetrieveTaskProcess(tid, out process))
            {
                aStatus = process.GetTaskStatusClone();

                if(process.Task.IsScheduled)
                {
                    if(aStatus.Schedule is WindowsSchedulerTaskSchedule)
                    {
                        if(process.Task.Tense == ETaskTense.RunAtScheduledTime)
                        {
                            ((WindowsSchedulerTaskSchedule)aStatus.Schedule).NextRunTime = GetScheduledTaskNextRunTime(process.Task);
                        }
                    }
                    else
                    {
                        m_tracer.Error("Invalid schedule type for task: " + tid);
                    }
                }

                aStatus.ProcessStatus = GetTaskProcessStatus(tid);
            }
            else
            {
                m_tracer.Trace("in GetTaskStatus(): status not found for tid: " + tid);
            }

            return aStatus;
        }

        /// <summary>
        /// Get an updated TasKWorkstations instance
        /// </summary>
        /// <param name="tid"> task identifier</param>
        /// <returns>TaskWorkstations object for the given task</returns>
        public TaskWorkstations GetTaskWorkstationsStatus(TaskId tid)
        {
            TaskWorkstations workstations = null;
            TaskProcess process;
            if(RetrieveTaskProcess(tid, out process))
            {
                workstations = process.Task.Workstations;
            }
            else
            {
                m_tracer.Trace("In GetTaskWorkstationsStatus(): cannot retrieve workstations for task, no task found with id: " + tid);
            }

            return workstations;
        }

        public List<TaskStatus> GetTasksAssociatedWithGroup(GroupId groupId)
        {
            List<TaskStatus> taskList = new List<TaskStatus>();

            lock(m_taskSync)
            {
                foreach(TaskProcess taskProcess in m_taskProcess.Values)
                {
                    // Only the tasks that have the given group Id set in the TaskWorkstations, shall be returned.
                    if(groupId.Equals(taskProcess.Task.Workstations.GroupId))
                    {
                        taskList.Add(GetTaskStatus(taskProcess.Task.Id));
                    }
                }
            }

            return taskList;
        }

        public void AddWorkstationsToTask(TaskId taskId, List<WorkstationInfo> newWksInfoList)
        {
            if(newWksInfoList == null)
            {
                string msg = "In TaskProcessor.AddWorkstationsToTask(): newWksInfoList cannot be null.";
                throw new ArgumentNullException(msg);
            }

            if(taskId == null)
            {
                string msg = "In TaskProcessor.AddWorkstationsToTask(): taskId cannot be null.";
                throw new ArgumentNullException(msg);
            }

            // Note: Although the comments says anything passed in must exist, let's not waste time in gettask etc.
            if(newWksInfoList.Count == 0)
            {
                return;
            }

            // Get the task
            Task task = GetTask(taskId);

            // Add workstations
            // Note: addWorkstations() will make sure that no duplicate entries are added.
            task.addWorkstations(newWksInfoList);

            // Notify the existing subscribers
            var eventType = ETaskEventType.TaskWorkstationsUpdated;
            NotifyClientsOfTaskStatus(task, eventType);
        }

        public void RemoveWorkstationsFromTask(TaskId taskId, List<WorkstationInfo> removeWksInfoList)
        {
            if(removeWksInfoList == null)
            {
                string msg = "In TaskProcessor.removeWorkstationsFromTask(): removeWksInfoList cannot be null.";
                throw new ArgumentNullException(msg);
            }

            if(taskId == null)
            {
                string msg = "In TaskProcessor.removeWorkstationsFromTask(): taskId cannot be null.";
                throw new ArgumentNullException(msg);
            }

            // Note: Although the comments says anything passed in must exist, do not waste time in gettask etc.
            if(removeWksInfoList.Count == 0)
            {
                return;
            }

            // Get teh task
            Task task = GetTask(taskId);

            // Delete workstations
            task.RemoveWorkstation(removeWksInfoList);

            // Notify the existing subscribers
            var eventType = ETaskEventType.TaskWorkstationsUpdated;
            NotifyClientsOfTaskStatus(task, eventType);
        }

        public void SubscribeToTaskEvents(TaskId taskId, ETaskEventType eventType)
        {
            ITaskProcessorServiceCallbackContract callback = OperationContext.Current.GetCallbackChannel<ITaskProcessorServiceCallbackContract>();
            if(callback != null)
            {
                m_taskEventManager.AddSubscription(taskId, eventType, callback);

                var channel = (ICommunicationObject)callback;
                channel.Faulted += OnCallbackChannelFaulted;
                channel.Closing += OnCallbackChannelClosing;
            }
        }

        public void UnsubscribeFromTaskEvents(TaskId taskId)
        {
            ITaskProcessorServiceCallbackContract callback = OperationContext.Current.GetCallbackChannel<ITaskProcessorServiceCallbackContract>();
            if(callback != null)
            {
                m_taskEventManager.RemoveSubscription(taskId, callback);

                var channel = (ICommunicationObject)callback;
                channel.Faulted -= OnCallbackChannelFaulted;
                channel.Closing -= OnCallbackChannelClosing;
            }
        }

        /// <summary>
        /// Subscribe to taskEvents, but does not require an OperationContext. This is for non-WCF clients.
        /// </summary>
        /// <param name="subscriber"> instance of the callback contract </param>
        /// <param name="taskId"> task id for the task to subscribe to </param>
        /// <param name="eventType"> event type indicating the task status to be notified </param>
        public void SubscribeToTaskEventsDirect(ITaskProcessorServiceCallbackContract subscriber, TaskId taskId, ETaskEventType eventType)
        {
            m_taskEventManager.AddSubscription(taskId,eventType,subscriber);
        }


        /// <summary>
        /// Unsubscribes from task events. This is for non-WCF clients.
        /// </summary>
        /// <param name="subscriber"> instance of the callback contract </param>
        /// <param name="taskId"> task id for the task to subscribe to </param>
        public void UnsubscribeFromTaskEventsDirect(ITaskProcessorServiceCallbackContract subscriber, TaskId taskId)
        {
            m_taskEventManager.RemoveSubscription(taskId,subscriber);
        }

        public string GetUniqueTaskName(string suggestedName)
        {
            string originalName = suggestedName;
            string newName = originalName;
            bool uniqueNameFound;
            int numFound = 0;

            // Remove cannot use \ / : * ? " < > |
            newName = newName.Replace(":", "");
            newName = newName.Replace("\\", "");
            newName = newName.Replace("/", "");
            newName = newName.Replace("*", "");
            newName = newName.Replace("?", "");
            newName = newName.Replace("\"", "");
            newName = newName.Replace("<", "");
            newName = newName.Replace(">", "");
            newName = newName.Replace("|", "");

            originalName = newName;

            do
            {
                uniqueNameFound = true;
                lock(m_taskSync)
                {
                    foreach(TaskProcess process in m_taskProcess.Values)
                    {
                        if(process.Name == newName)
                        {
                            // matches existing name - try a new name
                            numFound++;
                            newName = string.Format("{0} {1}", originalName, numFound);
                            uniqueNameFound = false;
                            break;
                        }
                    }
                }
            } while(!uniqueNameFound);

            return newName;
        }

        /// <summary>
        /// Returns the list of currently active and non-executing tasks
        /// </summary>
        public List<TaskId> GetCurrentTasks()
        {
            List<TaskId> tasks = new List<TaskId>();

            lock(m_taskSync)
            {
                foreach(TaskId taskId in m_taskProcess.Where(item => item.Value.Tense == ETaskTense.RunAtScheduledTime).Select(item => item.Key))
                {
                    tasks.Add(taskId);
                }

                foreach(TaskId taskId in m_taskProcess.Where(item => item.Value.Tense == ETaskTense.RunNow).Select(item => item.Key))
                {
                    tasks.Add(taskId);
                }

                foreach(TaskId taskId in m_taskProcess.Where(item => item.Value.Tense == ETaskTense.RunLater).OrderByDescending(item => item.Value.Task.TaskProcessFinishTime).Select(item => item.Key))
                {
                    tasks.Add(taskId);
                }
            }

            return tasks;
        }

        public virtual void SubscribeToTaskEvents(TaskId taskId, ETaskEventType eventType, ITaskEventSubscriber subscriber)
        {
            // We do not edit the existing behavior yet and we create a new method for subscribing.
            // Currently,they use different types for callback (services callback vs. sdk callback)
            // so, we should NOT add them in the same list for managing callbacks.
            throw new NotImplementedException("TaskProcessor does not implement the ITaskProcessor method: SubscribeToTaskEvents(TaskId, ETaskEventType, ITaskEventSubscriber)");
        }

        public virtual void UnsubscribeFromTaskEvents(TaskId taskId, ITaskEventSubscriber subscriber)
        {
            // We do not edit the existing behavior yet and we create a new method for unsubscribing.
            // Currently,they use different types for callback (services callback vs. sdk callback)
            // so, we should NOT add them in the same list for managing callbacks.
            throw new NotImplementedException("TaskProcessor does not implement the ITaskProcessor method: UnsubscribeFromTaskEvents(TaskId, ITaskEventSubscriber)");
        }

        /// <summary>
        /// Replaces a task that is not running with the updated task
        /// Note it is assumed that the updated task will require rerun
        /// </summary>
        /// <param name="key">Lock for the task</param>
        /// <param name="task">should have the same task id as the task it replaces</param>
        /// <returns></returns>
        public bool UpdateTask(LockId key, Task task)
        {
            if(!TaskLockManager.IsLocked(key, task.Id))
            {
                m_tracer.Error("Cannot update task " + task.Id + " with lock " + key);
                return false;
            }

            TaskProcess oldProcess;
            if(!RetrieveTaskProcess(task.Id, out oldProcess))
            {
                // m_currentTasksList stores the task id, but there is no task anyway
                m_tracer.Error("Cannot find task to update, task id: " + task.Id);
                return false;
            }

            if(m_currentTasksList.Contains(task.Id) || oldProcess.Running)
            {
                m_tracer.Error("Invalid attempt to update a task: the task with id:" + task.Id + " is already running!");
                return false;
            }

            if(task.Tense == ETaskTense.RunAtScheduledTime)
            {
                if(!task.IsScheduled)
                {
                    m_tracer.Error("Error in task schedule: schedule is either empty or invalid during edit for task with id:" + task.Id);
                    return false;
                }

                RemoveTaskEventFromScheduler(task.Id);
                ConfigureScheduledTaskLauncher(task, task.Configuration.ActionId.ProductId, task.Schedule[0]);
                UpdateScheduleOfRelatedTasksAndNotifyClients(task);
            }

            TaskProcess process = new TaskProcess(task, this);
            AddOrUpdateTaskProcess(task.Id, process);

            if(oldProcess.Name != task.Name)
            {
                RenameTask(task.Id, task.Name);
            }

            return true;
        }

        /// <summary>
        /// Stop all tasks, remove tasks files, stop worker threads, atomically saving all task data into console data file
        /// </summary>
        public void Shutdown()
        {
            m_tracer.Trace("In TaskProcessor.Shutdown(), m_bHaveShutdown is: " + m_bHaveShutdown);

            if(!m_bHaveShutdown)
            {
                m_bHaveShutdown = true;

                // save item properties of task profile objects
                ProductActionBehaviours.ToFile();

                TaskLockManager.Shutdown();

                StopProcessingTasks();

                ThreadManager.Shutdown();

                CoreScheduler.Dispose();

                // Now persist all the tasks to disk
                SaveTasks();
            }
        }

        /// <summary>
        /// Used to Return all task definitions, but not the tasks that are being executed because there are actually two objects
        /// stored by the TaskProcessor object.  The task in the lists, and the task that has been processed and created into an event in the scheduler
        /// </summary>
        /// <returns>a map of one-to-one mapping from task-id to a task</returns>
        public Dictionary<TaskId, Task> GetAllTasksExcludingActive()
        {
            lock(m_taskSync)
            {
                return m_taskProcess.Where(ps => ps.Value.Tense != ETaskTense.RunNow)
                                    .ToDictionary(kv => kv.Key, kv => kv.Value.Task);
            }
        }

        #endregion

        public void StartProcessingTasks()
        {
            StartTaskLauncherThread();

        m_tracer.Trace("Starting present tasks");
        ProcessingTasks = true;

        RunTasks(); // Start the pending tasks where we left off the last time the client was shutdown

        m_tracer.Trace("Finished starting present tasks");
        }

        /// <summary>
        /// Pause all tasks from being processed
        /// </summary>
        public void StopProcessingTasks()
        {
            if(m_TaskLauncherThread != null)
            {
                m_TaskLauncherThread.Abort();
                m_TaskLauncherThread = null;
            }

            m_tracer.Trace("Starting present tasks");
            ProcessingTasks = false;

            // Pause any tasks which are running
            List<TaskProcess> runningTasks = new List<TaskProcess>();

            lock(m_taskSync)
            {
                foreach(TaskProcess process in m_taskProcess.Values)
                {
                    if(process.Tense == ETaskTense.RunNow)
                    {
                        runningTasks.Add(process);
                        process.Pause();
                    }
                }
            }

            m_tracer.Trace("Waiting for tasks to complete...");
            DateTime start = DateTime.Now;

            // Wait for running tasks to stop, but only for so long because TaskManager wants to reboot!
            for(int i = 0; i < 20
                    && runningTasks.Any(task => task.Running); i++)
            {
                Thread.Sleep(500);
            }

            m_tracer.Trace("Waited " + (DateTime.Now - start) + " for active tasks to complete");

            lock(m_workstationTasks)
            {
                WorkstationSynchronizationQueues.Clear();
            }

            m_tracer.Trace("Finished starting present tasks");
        }

        internal Dictionary<WorkstationId, Queue<TaskProcess>> WorkstationSynchronizationQueues
        {
            get
            {
                return m_workstationTasks;
            }
        }

        /// <summary>
        /// Gets the task with the given id
        /// </summary>
        /// <param name="tid">a task id</param>
        /// <returns>the task, or null if there is no such task</returns>
        public Task GetTask(TaskId tid)
        {
            TaskProcess process;
            if(RetrieveTaskProcess(tid, out process))
            {
                return process.Task;
            }

            return null;
        }

        public bool SetActionBehaviour(ActionId action, ActionBehaviour behaviour)
        {
            if(ProductActionBehaviours.ActionBehaviour.ContainsKey(action))
            {
                m_tracer.Trace("Setting action behaviour for " + action);
                ProductActionBehaviours.ActionBehaviour[action] = behaviour;
                return true;
            }
            else
            {
                m_tracer.Error("Can not set action behaviour for " + action + " because the loadin that defines the action has not provided a default behaviour.");
                return false;
            }
        }

        internal IWorkstationGroupsManager GroupsManager
        {
            get
            {
                return Core.GroupsManager;
            }
        }

        #region Shutdown Code

        private ICoreBase Core { get; set; }

        #endregion

        #region Scheduler related internal fields

        /// <summary>
        /// Scheduler factory
        /// </summary>
        private SchedulerFactory m_SchedulerFactory { get; set; }

        #endregion

        #region Scheduler

        /// <summary>
        /// This is a Scheduler object.
        /// </summary>
        internal Scheduler.Scheduler CoreScheduler { get; set; }

        #endregion

        public void EnqueueTask(Task t)
        {
            Enqueue(t);
        }

        internal TaskProcessThreadManager ThreadManager { get; private set; }

        public Tracing Tracer
        {
            get
            {
                return this.m_tracer;
            }
        }

    }
}
