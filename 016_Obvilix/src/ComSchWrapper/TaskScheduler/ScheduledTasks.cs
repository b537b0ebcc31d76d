using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using TaskSchedulerInterop;

namespace ComSchWrapper.TaskScheduler
{
    /// <summary>
    /// The jobs of this computer's Windows Task Scheduler (the Task Scheduler 1.0 COM API).
    /// Where that scheduler cannot be created, and outside Windows (where Mono may end the whole
    /// process instead of throwing when asked for the COM object), the wrapper holds no jobs: no
    /// job opens and none is deleted.
    /// </summary>
    public class ScheduledTasks : IDisposable
    {
        #region Fields

        private ITaskScheduler m_scheduler;

        #endregion

        #region Construction

        public ScheduledTasks()
        {
            if (PlatformID.Unix == Environment.OSVersion.Platform)
            {
                return;
            }
            try
            {
                m_scheduler = (ITaskScheduler)Activator.CreateInstance(Type.GetTypeFromCLSID(TaskSchedulerIds.CLSID_CTaskScheduler, true));
            }
            catch (Exception)
            {
                m_scheduler = null;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The job of the given name, or null when there is none.
        /// </summary>
        public SchedulerTask OpenTask(string name)
        {
            if (null == m_scheduler)
            {
                return null;
            }
            try
            {
                Guid iid = TaskSchedulerIds.IID_ITask;
                ITask task;
                m_scheduler.Activate(name, ref iid, out task);
                return new SchedulerTask(task, name);
            }
            catch (COMException)
            {
                return null;
            }
        }

        /// <summary>
        /// Deletes the job of the given name; false when there is none.
        /// </summary>
        public bool DeleteTask(string name)
        {
            if (null == m_scheduler)
            {
                return false;
            }
            try
            {
                m_scheduler.Delete(name);
                return true;
            }
            catch (COMException)
            {
                return false;
            }
        }

        /// <summary>
        /// The file names ("name.job") of all jobs.
        /// </summary>
        public ICollection<string> GetTaskNamesColl()
        {
            List<string> names = new List<string>();
            if (null == m_scheduler)
            {
                return names;
            }
            IEnumWorkItems items;
            m_scheduler.Enum(out items);
            IntPtr buffer;
            uint fetched;
            while (0 == items.Next(1, out buffer, out fetched) && 1 == fetched)
            {
                names.Add(CoTaskMem.LPWStrToString(Marshal.ReadIntPtr(buffer)));
                Marshal.FreeCoTaskMem(buffer);
            }
            Marshal.ReleaseComObject(items);
            return names;
        }

        /// <summary>
        /// The names (without ".job") of the jobs that the console scheduled for the given product:
        /// those whose name holds the product id.
        /// </summary>
        public string[] GetScheduledConsoleTaskNames(string productId)
        {
            List<string> names = new List<string>();
            foreach (string file in GetTaskNamesColl())
            {
                string name = file.Replace(".job", String.Empty);
                if (name.Contains(productId))
                {
                    names.Add(name);
                }
            }
            return names.ToArray();
        }

        public void Dispose()
        {
            if (null != m_scheduler)
            {
                Marshal.ReleaseComObject(m_scheduler);
                m_scheduler = null;
            }
        }

        #endregion
    }
}
