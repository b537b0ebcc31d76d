using System;
using System.Threading;
using Obvilix.Console.Common;
using Obvilix.Console.SDK.Datastore;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Runs one action on one workstation, on a thread of its own; it reports the outcome
    /// through ActionThreadProcInfo.Done.
    /// </summary>
    public abstract class ActionProcessor
    {
        protected ActionProcessor(INetworkCommunication netComm)
        {
            NetComm = netComm;
        }

        protected INetworkCommunication NetComm { get; private set; }

        public abstract ActionId ActionId { get; }

        /// <summary>The thread's procedure; its argument is an ActionThreadProcInfo.</summary>
        public abstract void ProcessActionThreadProc(object actionThreadProcInfo);
    }

    /// <summary>
    /// Everything an action processor needs for one workstation, and the way back: Done stores
    /// the result and wakes the task.
    /// </summary>
    public class ActionThreadProcInfo
    {
        private AutoResetEvent m_signal;

        public ActionThreadProcInfo(WorkstationId workstationId, TaskActionParams taskActionParams, DataStoreAccessHelper dataStore, AutoResetEvent signal)
        {
            WorkstationId = workstationId;
            TaskActionParams = taskActionParams;
            DataStore = dataStore;
            m_signal = signal;
        }

        public WorkstationId WorkstationId { get; private set; }

        public TaskActionParams TaskActionParams { get; private set; }

        public DataStoreAccessHelper DataStore { get; private set; }

        public ConnectionInfo ConnectionInfo { get; set; }

        /// <summary>Whether the workstation has an agent that reported in.</summary>
        public bool IsManagedWks { get; set; }

        /// <summary>Set when the task is cancelled; a long action checks it and stops.</summary>
        public bool abortFlag;

        /// <summary>The result; null until Done.</summary>
        public TaskActionResult ThreadProcResult { get; private set; }

        public void Done(TaskActionResult result)
        {
            ThreadProcResult = result;
            m_signal.Set();
        }
    }
}
