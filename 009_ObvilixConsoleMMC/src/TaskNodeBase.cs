/*
 * Represents a task in the console tree that accepts pasted workstations, and provides extension
 * methods that turn task schedules into localized display text. A paste first checks the user's
 * create and modify privileges and task ownership, then locks the target task. It reads the source
 * task id and workstation ids from the pasted data and resolves each id to a name from the data
 * store. If a cut takes every workstation of the source task, a separate thread asks the user to
 * confirm, then adds the workstations and deletes the source task; otherwise the helper adds them
 * at once and, for a cut, removes them from the source. The schedule helpers describe only a
 * schedule's first trigger and build day and month name lists from flag enums in the current UI
 * culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Microsoft.ManagementConsole;
using Microsoft.ManagementConsole.Advanced;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using System.Windows.Forms;
using System.Threading;
using System.ServiceModel;
using Obvilix.Console.Common;
using Obvilix.Console.DataStore;
using Obvilix.Server.TaskProcessor;
using Obvilix.Common.ServiceInfrastructure;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// This class is a base implementation of the generic task scopenode. It should be used by all task views in console tree
    /// </summary>
    internal class TaskNodeBase : ConsoleScopeNode
    {
        private const bool c_HidePlusSignByDefault = true;

        /// <summary>
        /// Backing field for TaskId; OnPaste and IsPushAgentTask use it as the target for locking,
        /// status lookups and adding workstations.
        /// </summary>
        private TaskId m_taskId;
        /// <summary>
        /// The setter is reachable only from this class and derived classes, and it asserts that
        /// the id is not null before storing it.
        /// </summary>
        public TaskId TaskId
        {
            get { return m_taskId; }
            protected set
            {
                m_tracer.Assert(null != value, "TaskId TaskId");
                m_taskId = value;
            }
        }

        /// <summary>
        /// Cached helper shared by all DataStore accesses until the core server connection closes.
        /// </summary>
        private DataStoreAccessHelper m_dataStore;

        /// <summary>
        /// Set by derived classes and exposed read-only through taskNodeType.
        /// </summary>
        protected ETaskNodeType m_nodeType;

        public ETaskNodeType taskNodeType
        {
            get { return m_nodeType; }
        }

        /// <summary>
        /// Enabling the Paste verb lets the console route pastes to OnPaste. Subscribing to Closed
        /// ties the cached data store's lifetime to the server connection.
        /// </summary>
        public TaskNodeBase(CoreServerNode serverNode) :
            base(ConsoleNode.Task, serverNode, "MMC3Snapin", true)
        {
            EnabledStandardVerbs |= StandardVerbs.Paste;
            serverNode.CoreService.Closed += HandleCoreServerClosed;
        }

        /// <summary>
        /// Nulling the field after Dispose makes the DataStore property build a new helper on next
        /// access rather than return a disposed one.
        /// </summary>
        private void HandleCoreServerClosed(object sender, EventArgs args)
        {
            if (m_dataStore != null)
            {
                m_dataStore.Dispose();
                m_dataStore = null;
            }
        }

        protected override void OnDelete(SyncStatus status)
        {
            base.OnDelete(status);
        }

        #region ========================== protected methods  ==========================
        /// <summary>
        /// Creates the helper through CoreClient on first use, or on the first use after the
        /// connection closed, and returns the cached one otherwise.
        /// </summary>
        protected DataStoreAccessHelper DataStore
        {
            get
            {
                if (null == m_dataStore)
                {
                    m_dataStore = CoreClient.CreateDataStore();
                }

                return m_dataStore;
            }
        }

        /// <summary>
        /// Runs on its own thread started by OnPaste, so showing the box does not hold up the paste
        /// call. Every message, including permission denial, is shown under the task-in-use title.
        /// </summary>
        private void DisplayTaskEditFailedMessageDelegate(object message)
        {
            string title = ConsoleResourceMgr.GetString("tag_tn_TaskInUseMessageTitle");
            SnapIn.ShowMessageBox(message.ToString(), title, MessageBoxButtons.OK, MessageBoxIcon.Stop);
        }

        /// <summary>
        /// Returns true when the paste was carried out or handed to the confirmation thread.
        /// Returns false on denied permission, on a task lock that cannot be taken, or on
        /// InvalidOperationException or PrimarySnapInDataException. Failure messages appear on new
        /// threads, so this method returns without waiting for the user.
        /// </summary>
        protected override bool OnPaste(SharedData data, DragAndDropVerb pasteType, SyncStatus status)
        {
            // Stays null until the lock is taken. The finally block unlocks only a non-null id, so
            // clearing it later hands ownership of the lock to another thread.
            LockId lockId = null;
            try
            {
                // A user without the create privilege is rejected before any lock is taken.
                if (!CoreClient.DoesCurrentUserHaveCorePrivilege("canCreateTask"))
                {
                    string message = ConsoleResourceMgr.GetString("tag_csn_PermissionDenied");
                    Thread thread = new Thread(new ParameterizedThreadStart(this.DisplayTaskEditFailedMessageDelegate));
                    thread.Start(message);
                    return false;
                }

                // If user has modify permission, skip this check
                // If user only has create permission, he can only paste to Tasks created him/herself.
                if (!CoreClient.DoesCurrentUserHaveCorePrivilege("canModifyTask"))
                {
                    // The owner match ignores case under the current culture, so a logged-in
                    // "Admin" may paste into a task owned by "admin".
                    TaskStatus taskStatus = CoreClient.TaskProcessor.GetTaskStatus(TaskId);
                    if (!CoreClient.MembershipManagerProxy.GetLoggedInServiceUserName().Equals(taskStatus.Owner.Name, StringComparison.CurrentCultureIgnoreCase))
                    {
                        string message = ConsoleResourceMgr.GetString("tag_csn_PermissionDenied");
                        Thread thread = new Thread(new ParameterizedThreadStart(this.DisplayTaskEditFailedMessageDelegate));
                        thread.Start(message);
                        return false;
                    }
                }

                // A task could be edited via this Paste during the dialog dispplayed below
                // Lock to protect it.
                lockId = CoreClient.TaskProcessorHelper.LockTask(TaskId);

                // A null lock id means the task is in use; the message names this node by its
                // DisplayName.
                if (lockId == null)
                {
                    // Task is being used
                    string message = String.Format(ConsoleResourceMgr.GetString("tag_tn_TaskInUseMessage"), DisplayName);
                    Thread thread = new Thread(new ParameterizedThreadStart(this.DisplayTaskEditFailedMessageDelegate));
                    thread.Start(message);
                    return false;
                }

                bool newDeleteOriginTask = false;
                bool confirmCutAllWksFlag = false;

                // The verb is recomputed from the source and target ids. Only the updated verb
                // decides below whether the source task loses its workstations.
                TaskId originTaskId = data.ReadTaskId();
                pasteType = pasteType.UpdateVerb(originTaskId, TaskId);

                // check if all workstations are selected
                if (data.AreAllWorkstationsSelected() && pasteType == DragAndDropVerb.Cut)
                {
                    // A cut of every workstation is the only case that needs confirmation, because
                    // that path deletes the source task afterwards.
                    confirmCutAllWksFlag = true;
                }

                // Filled with id and name pairs from the pasted data before any change is made to
                // either task.
                List<WorkstationInfo> newWksToAdd = new List<WorkstationInfo>();

                // A separate access object is created and disposed here, apart from the cached
                // DataStore property.
                using (DataStoreAccess dataStore = CoreClient.CreateDataStore())
                {
                    bool isPushAgentTask = IsPushAgentTask();

                    // A pasted id with no entry in this lookup makes the indexer throw
                    // KeyNotFoundException. That exception is not caught below; it leaves OnPaste
                    // after the finally block unlocks the task.
                    Dictionary<WorkstationId, string> nameLookup = dataStore.GetAllWksNames();

                    //the unmanaged wks comes from deploy agent page in task wizard which is different from others

                    if (isPushAgentTask)
                    {
                        // For push-agent tasks the unmanaged workstation list is read, not the
                        // managed one.
                        foreach (WorkstationId wksId in data.ReadUnmanagedWorkstations())
                        {
                            WorkstationInfo wksInfo = new WorkstationInfo(wksId, nameLookup[wksId]);
                            newWksToAdd.Add(wksInfo);
                        }
                    }
                    else
                    {
                        foreach (WorkstationId wksId in data.ReadWorkstations())
                        {
                            WorkstationInfo wksInfo = new WorkstationInfo(wksId, nameLookup[wksId]);
                            newWksToAdd.Add(wksInfo);
                        }
                    }
                }
                                
                // Whole-cut path: the source task is deleted after the add, but only once the user
                // confirms on the other thread.
                if (confirmCutAllWksFlag)
                {
                    newDeleteOriginTask = true;
                    PasteParams pasteParams = new PasteParams
                    {
                        onPasteHandlerDel = OnPasteHelper,
                        originTaskId = originTaskId,
                        newWksToAdd = newWksToAdd,
                        bDeleteOriginTaskWhenDone = newDeleteOriginTask,
                        pasteType = pasteType
                    };

                    // The confirmation thread takes over the lock and releases it when done.
                    LockId heldLockId = lockId;
                    // The thread's finally unlocks with the captured id whether the user accepts,
                    // declines or an error occurs, so the lock outlives this method while the
                    // dialog is open.
                    Thread newthread = new Thread(delegate(object p)
                    {
                        try
                        {
                            ConfirmCutAllWksProc(p);
                        }
                        finally
                        {
                            CoreClient.TaskProcessorHelper.UnlockTask(heldLockId, TaskId);
                        }
                    });
                    newthread.Start(pasteParams);
                    // Cleared so that the outer finally does not release a lock the confirmation
                    // thread now owns.
                    lockId = null;
                }
                else
                {
                    newDeleteOriginTask = false;
                    // Without a whole cut the work runs synchronously while this method still
                    // holds the lock, which the finally block then releases.
                    OnPasteHelper(originTaskId, newWksToAdd, newDeleteOriginTask, pasteType);
                }
                return true;
            }

            catch (System.InvalidOperationException ex)
            {
                // Logged as a warning; the caller is told only that the paste did not happen.
                Tracing.Warning("Error while pasting workstations to task", ex);
                return false;
            }
            catch (PrimarySnapInDataException)
            {
                return false;
            }
            finally
            {
                // release the lock
                if (lockId != null)
                {
                    CoreClient.TaskProcessorHelper.UnlockTask(lockId, TaskId);
                }
            }
        }

        /// <summary>
        /// True only when the task has status and action parameters and its action id equals the
        /// push-agent action id; a null status, parameters or action id gives false.
        /// </summary>
        private bool IsPushAgentTask()
        {
            bool isPushAgentTask = false;
            TaskStatus taskStatus = CoreClient.TaskProcessor.GetTaskStatus(TaskId);

            if (taskStatus != null && taskStatus.TaskActionParams != null)
            {
                ActionId actionId = taskStatus.TaskActionParams.ActionId;

                if (actionId != null && actionId.Equals(CoreLoadinConstants.pushAgentActionId))
                {
                    isPushAgentTask = true;
                }
            }
            
            return isPushAgentTask;
        }

        /// <summary>
        /// Signature of OnPasteHelper, carried in PasteParams so the confirmation thread can run
        /// the same work later.
        /// </summary>
        internal delegate void OnPasteHandlerDelegate(TaskId originTaskId, List<WorkstationInfo> newWksToAdd, bool bDeleteOriginTaskWhenDone, DragAndDropVerb pasteType);

        /// <summary>
        /// Adds first, then either deletes the source task or, for a plain cut, removes the same
        /// workstations from it; a copy only adds. If adding throws, the following steps do not
        /// run, so the source task is left unchanged.
        /// </summary>
        private void OnPasteHelper(TaskId originTaskId, List<WorkstationInfo> newWksToAdd, bool bDeleteOriginTaskWhenDone, DragAndDropVerb pasteType)
        {
            CoreClient.TaskProcessorHelper.AddWorkstationsToTask(TaskId, newWksToAdd);

            if (bDeleteOriginTaskWhenDone)
            {
                CoreClient.TaskProcessorHelper.DeleteTask(originTaskId);
            }
            else
            {
                if (pasteType == DragAndDropVerb.Cut)
                    CoreClient.TaskProcessorHelper.RemoveWorkstationsFromTask(originTaskId, newWksToAdd);
            }
        }

        /// <summary>
        /// Lets ConfirmCutAllWks be marshalled to the snap-in thread through Invoke.
        /// </summary>
        protected delegate bool ConfirmCutAllWksDelegate(string taskName);

        /// <summary>
        /// Entry point of the confirmation thread. It looks up the source task's name, asks the
        /// user on the snap-in thread, and runs the paste handler only on Yes. Errors inside the
        /// try are traced rather than rethrown, since an unhandled exception on a worker thread
        /// would end the process.
        /// </summary>
        protected void ConfirmCutAllWksProc(object pasteParams)
        {
            // Only OnPaste starts this thread, and it always passes a PasteParams instance.
            PasteParams paste = (PasteParams)pasteParams;
            bool confirm = false;
            //Get task name from id
            string confirmWksCutMsg = CoreClient.TaskProcessorHelper.GetTaskStatus(paste.originTaskId).Name;
            try
            {
                if (SnapIn.InvokeRequired)
                {
                    // Invoke blocks until the dialog closes on the snap-in thread, then returns
                    // the boxed bool.
                    confirm = (bool)SnapIn.Invoke(new ConfirmCutAllWksDelegate(this.ConfirmCutAllWks), new object[] { confirmWksCutMsg });
                }
                else
                {
                    confirm = ConfirmCutAllWks(confirmWksCutMsg);
                }
                if (confirm)
                {
                    paste.onPasteHandlerDel(paste.originTaskId, paste.newWksToAdd, paste.bDeleteOriginTaskWhenDone, paste.pasteType);
                }
            }
            catch (Exception ex)
            {
                m_tracer.Error("Got Exception in TaskNodeBase.ConfirmCutAllWksProc.", ex);
            }
        }

        /// <summary>
        /// Shows a progress status with a waiting text, then a Yes/No warning naming the source
        /// task, with No as the default button. Returns true only when the answer is not No.
        /// </summary>
        protected bool ConfirmCutAllWks(string taskName)
        {
            bool result = false;
            CustomStatus newStatus = new CustomStatus();
            newStatus.Title = ConsoleResourceMgr.GetString("tag_tsn_cutAllWksAction");
            newStatus.Start(this);
            newStatus.ReportProgress(0, 0, ConsoleResourceMgr.GetString("tag_tsn_waitingForConfirmation"));

            string message = String.Format(ConsoleResourceMgr.GetString("tag_tsn_cutAllWksAtOriginQueryMsg"), taskName);
            string tag_cl_EnterpriseConsoleCore = ConsoleResourceMgr.GetString("tag_cl_EnterpriseConsoleCore");
            if (DialogResult.No == SnapIn.ShowMessageBox(message, tag_cl_EnterpriseConsoleCore, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2))
            {
                string msg = ConsoleResourceMgr.GetString("tag_tsn_cancelled");
                newStatus.Complete(msg, false);

                result = false;
            }
            else
            {
                result = true;
            }

            newStatus.Complete("", true);
            return result;
        }
        #endregion

    }

    /// <summary>
    /// Resource strings supply each format pattern, and ListSeparator joins multi-item lists.
    /// </summary>
    internal static class TaskScheduleStringExtensions
    {
        /// <summary>
        /// An empty schedule, or a first trigger of any type not listed below, keeps the
        /// not-scheduled text.
        /// </summary>
        public static string GenerateString(this TaskSchedule schedule)
        {
            string str = ConsoleResourceMgr.GetString("tag_tssl_NotScheduleToRun");

            if (schedule.Count > 0)
            {
                if (schedule[0] is DailyTrigger)
                    str = ((DailyTrigger)schedule[0]).GenerateString();

                else if (schedule[0] is WeeklyTrigger)
                    str = ((WeeklyTrigger)schedule[0]).GenerateString();

                else if (schedule[0] is MonthlyTrigger)
                    str = ((MonthlyTrigger)schedule[0]).GenerateString();

                else if (schedule[0] is MonthlyDayOfTheWeekTrigger)
                    str = ((MonthlyDayOfTheWeekTrigger)schedule[0]).GenerateString();

                else if (schedule[0] is OneTimeTrigger)
                    str = ((OneTimeTrigger)schedule[0]).GenerateString();

            }

            return str;
        }

        /// <summary>
        /// An interval of 1 uses the every-day text. An interval of 3 passes 3 and the long time
        /// string to the every-few-days pattern instead.
        /// </summary>
        public static string GenerateString(this DailyTrigger trigger)
        {
            if (trigger.DaysInterval == 1)
            {
                return String.Format(ConsoleResourceMgr.GetString("tag_tse_EveryDayTrigger"),
                    trigger.FireTime.ToLongTimeString());
            }

            return String.Format(ConsoleResourceMgr.GetString("tag_tse_EveryFewDaysTrigger"),
                trigger.DaysInterval, trigger.FireTime.ToLongTimeString());
        }

        /// <summary>
        /// Interval 1 always lists the days. For larger intervals, all seven days use a pattern
        /// without a day list. Otherwise the interval, day names and time are passed in turn; for
        /// example, interval 2 with two chosen days passes 2, the two names joined by ", ", and the
        /// time.
        /// </summary>
        public static string GenerateString(this WeeklyTrigger trigger)
        {
            if (trigger.WeeklyInterval == 1)
            {
                string dayStr = trigger.WeekDays.GenerateString();

                return String.Format(ConsoleResourceMgr.GetString("tag_wlv_EveryWeekTrigger"),
                    dayStr, trigger.FireTime.ToLongTimeString());
            }

            if (trigger.WeekDays == DaysOfTheWeek.AllDays)
            {
                return String.Format(ConsoleResourceMgr.GetString("tag_wlv_EveryFewWeeksEveryDayTrigger"),
                    trigger.WeeklyInterval, trigger.FireTime.ToLongTimeString());
            }
            else
            {
                string dayStr = trigger.WeekDays.GenerateString();

                return String.Format(ConsoleResourceMgr.GetString("tag_wlv_EveryFewWeeksTrigger"),
                    trigger.WeeklyInterval, dayStr, trigger.FireTime.ToLongTimeString());
            }
        }

        public static string GenerateString(this MonthlyTrigger trigger)
        {
            // The day numbers are joined as written; for example, days 1 and 15 give "1, 15".
            string daysStr = string.Join(ListSeparator, trigger.Days.Select(i => i.ToString()).ToArray());
            string monthsStr = trigger.Months.GenerateString();

            return String.Format(ConsoleResourceMgr.GetString("tag_wlv_MonthlyTrigger"),
                daysStr, monthsStr, trigger.FireTime.ToLongTimeString());
        }

        /// <summary>
        /// For all weeks, the monthly pattern is reused with day names where day numbers would go.
        /// Otherwise the some-weeks pattern receives the days, then the week ordinal, then the
        /// months and the time.
        /// </summary>
        public static string GenerateString(this MonthlyDayOfTheWeekTrigger trigger)
        {
            if (trigger.WhichWeeks == WhichWeek.AllWeeks)
            {
                string dayStr = trigger.WeekDays.GenerateString();
                string monthsStr = trigger.Months.GenerateString();

                return String.Format(ConsoleResourceMgr.GetString("tag_wlv_MonthlyTrigger"),
                    dayStr, monthsStr, trigger.FireTime.ToLongTimeString());
            }

            string whichweekStr = trigger.WhichWeeks.GenerateString();
            string dayStr2 = trigger.WeekDays.GenerateString();
            string monthsStr2 = trigger.Months.GenerateString();

            return String.Format(ConsoleResourceMgr.GetString("tag_wlv_SomeWeeksOfTheMonthTrigger"),
                dayStr2, whichweekStr, monthsStr2, trigger.FireTime.ToLongTimeString());
        }

        /// <summary>
        /// Apart from all months, each enum value whose bits are all set in months becomes a month
        /// number through ToInt and then the current UI culture's month name. Names come in the
        /// order Enum.GetValues returns, which is ascending underlying value.
        /// </summary>
        public static string GenerateString(this MonthsOfTheYear months)
        {
            if (months == MonthsOfTheYear.AllMonths)
            {
                return ConsoleResourceMgr.GetString("tag_wlv_Months_EveryMonth");
            }

            var monthStrs = from MonthsOfTheYear value in Enum.GetValues(typeof(MonthsOfTheYear))
                            where (months & value) == value
                            select CultureInfo.CurrentUICulture.DateTimeFormat
                            .GetMonthName(value.ToInt());

            return string.Join(ListSeparator, monthStrs.ToArray());
        }

        /// <summary>
        /// A one-time trigger gets a fixed text that carries no date or time.
        /// </summary>
        public static string GenerateString(this OneTimeTrigger oneTimeTrigger)
        {
            return ConsoleResourceMgr.GetString("tag_wlv_OneTimeTrigger");
        }

        /// <summary>
        /// Gives 1 through 12 for GetMonthName; a flag combination or any other value throws
        /// InvalidOperationException.
        /// </summary>
        public static int ToInt(this MonthsOfTheYear months)
        {
            switch (months)
            {
                case MonthsOfTheYear.January: return 1;
                case MonthsOfTheYear.February: return 2;
                case MonthsOfTheYear.March: return 3;
                case MonthsOfTheYear.April: return 4;
                case MonthsOfTheYear.May: return 5;
                case MonthsOfTheYear.June: return 6;
                case MonthsOfTheYear.July: return 7;
                case MonthsOfTheYear.August: return 8;
                case MonthsOfTheYear.September: return 9;
                case MonthsOfTheYear.October: return 10;
                case MonthsOfTheYear.November: return 11;
                case MonthsOfTheYear.December: return 12;
                default: throw new InvalidOperationException("months must be a single month of the year");
            }
        }

        /// <summary>
        /// Maps each week ordinal to its resource text; any other value throws with the value in
        /// the message.
        /// </summary>
        public static string GenerateString(this WhichWeek week)
        {
            switch (week)
            {
                case WhichWeek.First: return ConsoleResourceMgr.GetString("tag_ts_First");
                case WhichWeek.Second: return ConsoleResourceMgr.GetString("tag_ts_Second");
                case WhichWeek.Third: return ConsoleResourceMgr.GetString("tag_ts_Third");
                case WhichWeek.Fourth: return ConsoleResourceMgr.GetString("tag_ts_Fourth");
                case WhichWeek.Fifth: return ConsoleResourceMgr.GetString("tag_ts_Fifth");
                case WhichWeek.Last: return ConsoleResourceMgr.GetString("tag_ts_Last");
                default: throw new InvalidOperationException("Unkown week: " + week);
            }
        }

        /// <summary>
        /// Works like the months overload, mapping each set day flag through ToDayOfWeek to the
        /// culture's day name.
        /// </summary>
        public static string GenerateString(this DaysOfTheWeek weekDays)
        {
            if (weekDays == DaysOfTheWeek.AllDays)
            {
                return ConsoleResourceMgr.GetString("tag_wlv_WeekDays_EveryDay");
            }

            var daysStrs = from DaysOfTheWeek value in Enum.GetValues(typeof(DaysOfTheWeek))
                           where (weekDays & value) == value
                           select CultureInfo.CurrentUICulture.DateTimeFormat
                           .GetDayName(value.ToDayOfWeek());

            return string.Join(ListSeparator, daysStrs.ToArray());
        }

        /// <summary>
        /// Converts one flag to DayOfWeek for GetDayName; combined flags or other values throw.
        /// </summary>
        public static DayOfWeek ToDayOfWeek(this DaysOfTheWeek day)
        {
            switch (day)
            {
                case DaysOfTheWeek.Sunday: return DayOfWeek.Sunday;
                case DaysOfTheWeek.Monday: return DayOfWeek.Monday;
                case DaysOfTheWeek.Tuesday: return DayOfWeek.Tuesday;
                case DaysOfTheWeek.Wednesday: return DayOfWeek.Wednesday;
                case DaysOfTheWeek.Thursday: return DayOfWeek.Thursday;
                case DaysOfTheWeek.Friday: return DayOfWeek.Friday;
                case DaysOfTheWeek.Saturday: return DayOfWeek.Saturday;
                default: throw new InvalidOperationException("Day must be single day of week");
            }
        }

        public static string ToShortString(this TimeSpan time)
        {
            // Only display positive timespan
            if (time.Ticks < 0)
                return "-";

            // Milliseconds are dropped by rebuilding the span from its days, hours, minutes and
            // seconds. For example, 1 day 2 h 3 min 4.5 s prints "1.02:03:04", and zero prints
            // "00:00:00".
            TimeSpan shortFormatTime = new TimeSpan(time.Days, time.Hours, time.Minutes, time.Seconds, 0);
            return shortFormatTime.ToString();
        }

        /// <summary>
        /// Shared by the day-number, day-name and month-name lists above.
        /// </summary>
        static readonly String ListSeparator = ", ";
    }
}
