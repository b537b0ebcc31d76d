using System;
using System.Runtime.InteropServices;

namespace TaskSchedulerInterop
{
    /// <summary>
    /// The Task Scheduler 1.0 coclass (mstask.h CLSID_CTaskScheduler).
    /// </summary>
    internal static class TaskSchedulerIds
    {
        public static readonly Guid CLSID_CTaskScheduler = new Guid("148BD52A-A2AB-11CE-B11F-00AA00530503");
        public static readonly Guid IID_ITask = new Guid("148BD524-A2AB-11CE-B11F-00AA00530503");
    }

    /// <summary>
    /// mstask.h ITaskScheduler, in vtable order up to the last method used.
    /// </summary>
    [Guid("148BD527-A2AB-11CE-B11F-00AA00530503"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface ITaskScheduler
    {
        void SetTargetComputer([In, MarshalAs(UnmanagedType.LPWStr)] string computer);
        void GetTargetComputer(out IntPtr computer);
        void Enum([MarshalAs(UnmanagedType.Interface)] out IEnumWorkItems enumWorkItems);
        void Activate([In, MarshalAs(UnmanagedType.LPWStr)] string name, [In] ref Guid riid, [MarshalAs(UnmanagedType.Interface)] out ITask task);
        void Delete([In, MarshalAs(UnmanagedType.LPWStr)] string name);
    }

    /// <summary>
    /// mstask.h ITask with the IScheduledWorkItem methods it inherits, in vtable order up to
    /// GetParameters; the slots that are not used keep their place only.
    /// </summary>
    [Guid("148BD524-A2AB-11CE-B11F-00AA00530503"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface ITask
    {
        void CreateTrigger();
        void DeleteTrigger();
        void GetTriggerCount(out ushort count);
        void GetTrigger([In] ushort index, [MarshalAs(UnmanagedType.Interface)] out ITaskTrigger trigger);
        void GetTriggerString();
        void GetRunTimes();
        void GetNextRunTime();
        void SetIdleWait();
        void GetIdleWait();
        void Run();
        void Terminate();
        void EditWorkItem();
        void GetMostRecentRunTime();
        void GetStatus();
        void GetExitCode();
        void SetComment();
        void GetComment();
        void SetCreator([In, MarshalAs(UnmanagedType.LPWStr)] string creator);
        void GetCreator(out IntPtr creator);
        void SetWorkItemData();
        void GetWorkItemData();
        void SetErrorRetryCount();
        void GetErrorRetryCount();
        void SetErrorRetryInterval();
        void GetErrorRetryInterval();
        void SetFlags();
        void GetFlags();
        void SetAccountInformation();
        void GetAccountInformation();
        void SetApplicationName();
        void GetApplicationName();
        void SetParameters([In, MarshalAs(UnmanagedType.LPWStr)] string parameters);
        void GetParameters(out IntPtr parameters);
    }

    /// <summary>
    /// mstask.h ITaskTrigger, in vtable order up to GetTrigger.
    /// </summary>
    [Guid("148BD52B-A2AB-11CE-B11F-00AA00530503"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface ITaskTrigger
    {
        void SetTrigger([In] ref TaskTrigger trigger);
        void GetTrigger([In, Out] ref TaskTrigger trigger);
    }

    /// <summary>
    /// mstask.h TASK_TRIGGER_TYPE.
    /// </summary>
    internal enum TaskTriggerType
    {
        TIME_TRIGGER_ONCE = 0,
        TIME_TRIGGER_DAILY = 1,
        TIME_TRIGGER_WEEKLY = 2,
        TIME_TRIGGER_MONTHLYDATE = 3,
        TIME_TRIGGER_MONTHLYDOW = 4,
        EVENT_TRIGGER_ON_IDLE = 5,
        EVENT_TRIGGER_AT_SYSTEMSTART = 6,
        EVENT_TRIGGER_AT_LOGON = 7
    }

    /// <summary>
    /// mstask.h TASK_TRIGGER; sequential layout, so the field order is the native one.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct TaskTrigger
    {
        public ushort TriggerSize;
        public ushort Reserved1;
        public ushort BeginYear;
        public ushort BeginMonth;
        public ushort BeginDay;
        public ushort EndYear;
        public ushort EndMonth;
        public ushort EndDay;
        public ushort StartHour;
        public ushort StartMinute;
        public uint MinutesDuration;
        public uint MinutesInterval;
        public uint Flags;
        public TaskTriggerType Type;
        public TriggerTypeData Data;
        public ushort Reserved2;
        public ushort RandomMinutesInterval;
    }
}
