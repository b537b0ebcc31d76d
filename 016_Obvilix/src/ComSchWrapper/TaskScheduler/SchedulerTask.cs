using System;
using System.Runtime.InteropServices;

namespace ComSchWrapper.TaskScheduler
{
    /// <summary>
    /// Wrapper class for a Task Scheduler COM Task Object.
    /// </summary>
    public class SchedulerTask : IDisposable
    {
        /// <summary>
        /// COM reference owned by this wrapper and released in Close. Members that use it must not
        /// be called after Close.
        /// </summary>
        private TaskSchedulerInterop.ITask iTask;
        private string name;
        private TriggerList triggers;

        /// <summary>
        /// Internal use only
        /// </summary>
        /// <param name="iTask">The COM interface</param>
        /// <param name="taskName">The name of the task</param>
        internal SchedulerTask(TaskSchedulerInterop.ITask iTask, string taskName)
        {
            this.iTask = iTask;
            // "Backup.job" becomes "Backup". The check is case-sensitive and uses the current
            // culture. A null taskName throws here.
            if (taskName.EndsWith(".job"))
            {
                name = taskName.Substring(0, taskName.Length - 4);
            }
            else
            {
                name = taskName;
            }
            // Built lazily on the first Triggers access.
            triggers = null;
        }


        /// <summary>
        /// The name of the task
        /// <para>Readonly.</para>
        /// </summary>
        public string Name
        {
            get 
            {
                return name;
            }
        }


        /// <summary>
        /// The list of triggers for the task.
        /// <para>Triggers specify when the task will run.</para>
        /// <para>Accessing this property will create a <see cref="TriggerList"/>
        /// object if its the first time, otherwise it will 
        /// return a reference to the existing object.</para>
        /// </summary>
        public TriggerList Triggers
        {
            get
            {
                if (triggers == null)
                {
                    // Created once from iTask and reused on later reads; Close disposes it.
                    triggers = new TriggerList(iTask);
                }
                return triggers;
            }
        }


        /// <summary>
        /// The creator of the task.
        /// </summary>
        public string Creator
        {
            get
            {
                IntPtr ptrCreator;
                // The COM call allocates the string. LPWStrToString copies it and frees it, so the
                // pointer must not be used afterwards.
                iTask.GetCreator(out ptrCreator);
                return TaskSchedulerInterop.CoTaskMem.LPWStrToString(ptrCreator);
            }
            set
            {
                iTask.SetCreator(value);
            }
        }


        public string Parameters
        {
            get
            {
                IntPtr ptrParams;
                iTask.GetParameters(out ptrParams);
                return TaskSchedulerInterop.CoTaskMem.LPWStrToString(ptrParams);
            }
            set
            {
                iTask.SetParameters(value);
            }
        }

        /// <summary>
        /// Releases all resources held by this object.
        /// </summary>
        public void Close()
        {
            // Triggers are disposed before iTask is released, since they were built from it.
            if (triggers != null)
            {
                triggers.Dispose();
            }
            if (iTask != null)
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(iTask);
                // Set to null so a second Close or Dispose skips the COM release.
                iTask = null;
            }
        }


        /// <summary>
        /// For internal use only.
        /// <para>Implements the interface <see cref="System.IDisposable"/>.
        /// Equivalent to <see cref="Close"/>.</para>
        /// </summary>
        public void Dispose()
        {
            Close();
        }


        /// <summary>
        /// Specifies which task property pages to show when a dialog is
        /// displayed for the user to edit the task.
        /// </summary>
        [Flags]
        public enum PropPages
        {
            /// <summary>
            /// Display the task property page.
            /// </summary>
            Task = 0x00000001,


            /// <summary>
            /// Display the schedule property page.
            /// </summary>
            Schedule = 0x00000002,


            /// <summary>
            /// Display the settings property page.
            /// </summary>
            Settings = 0x00000004
        }
    }
}
