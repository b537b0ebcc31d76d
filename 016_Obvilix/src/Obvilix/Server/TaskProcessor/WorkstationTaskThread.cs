/*
 * Runs one task's action against one workstation on its own below-normal-priority thread, with a
 * timeout. The constructor reads the workstation's status data from the data store to fill the
 * connection info and the managed flag, gets a thread from the task processor's thread manager and
 * starts a periodic timer. If the workstation is not alive, or the data store throws, no thread is
 * created. Start then either launches the thread or records a failure result at once. The thread
 * body turns exceptions into failure results, and Dispose, called directly or by the timeout,
 * stops the timer and returns the thread slot once.
 */
namespace Obvilix.Server.TaskProcessor
{
    using System;
    using System.Threading;
    using System.Collections.Generic;

    using Obvilix.Console.Common;
    using Obvilix.Console.SDK;
    using Obvilix.Console.SDK.Datastore;
    using Obvilix.Console.DataStore;

    internal class WorkstationTaskThread : IDisposable
    {
        /// <summary>
        /// Used as both due time and period of m_Timeout; taken from the task's behaviour or the
        /// server default.
        /// </summary>
        TimeSpan m_ThreadTimeoutTime;
        internal ActionThreadProcInfo ThreadProcInfo { get; private set; }
        internal Thread ActionThread { get; private set; }

        Timer m_Timeout = null;
        /// <summary>
        /// 0 until the thread slot has been returned; Dispose swaps in 1 atomically, so FreeThread
        /// runs at most once even when the timer callback and another caller dispose together.
        /// </summary>
        int m_ThreadFreed = 0;

        /// <summary>
        /// Set by TimeoutCallback after the timeout elapses and never cleared.
        /// </summary>
        internal bool ThreadExpiredError { get; private set; }
        Task m_Task;
        TaskProcessorBase TaskProcessor { get; set; }

        WorkstationId Workstation { get { return ThreadProcInfo.WorkstationId; } }
        /// <summary>
        /// True once ThreadProcInfo holds a result, whether from the action thread or from the
        /// failure path in Start.
        /// </summary>
        public bool Finished { get { return (ThreadProcInfo.ThreadProcResult != null); } }

        public TimeSpan TaskExpiryTime
        {
            get
            {
                return m_ThreadTimeoutTime;
            }
        }

        public WorkstationTaskThread(AutoResetEvent signal, TaskProcessorBase tp, Task task, WorkstationId workstation, DataStoreAccessHelper datastore )
        {
            // The workstation must already be in the task's list. This status object is also where
            // the data store catch records a failure for Start to report.
            WorkstationTaskStatus workstationInfo = task.Workstations[workstation];
            m_Task = task;
            TaskProcessor = tp;
            ThreadProcInfo = new ActionThreadProcInfo(workstation, task.Configuration, datastore, signal);
            
            // Only start the thread if the workstation is alive.
            if (workstationInfo.WksState == EWksState.Alive)
            {
                try
                {
                    // New connection info per thread
                    ThreadProcInfo.ConnectionInfo = new ConnectionInfo(ConnectionType.WmiCheck);

                    // Get remote workstation data.
                    var getStatusData = datastore.GetStatusData( new List<WorkstationId>{ workstation } );
                    // Indexes the single workstation that was just requested.
                    var workstationData = getStatusData.Data[ workstation ];

                    object value = null;
                    bool bIsDiscovered = false;
                    // A missing IsDiscovered entry or a non-bool value throws here; the catch
                    // leaves bIsDiscovered false.
                    try
                    {
                        value = workstationData[StatusItemIdConstants.IsDiscovered].Value;
                        bIsDiscovered = (null != value)? (bool)value : false;
                    }
                    catch (Exception e)
                    {
                        TaskProcessor.Tracer.Error("Failed to get bIsDiscovered status, assuming value of 'false'", e);
                    }
                    // If the workstation is already discovered we should not check the agent status since the value might not be up to date
                    if (!bIsDiscovered || null == value)
                    {
                        // A null last event falls back to ECoreAgentEvent.Unknown. IsManagedWks is
                        // set for any event except WksAgentUnknownEvent; for discovered
                        // workstations it is left untouched.
                        var agentState = (ECoreAgentEvent)(workstationData[StatusItemIdConstants.WksAgentLastEvent].Value ?? ECoreAgentEvent.Unknown);
                        bool isStartStopUnknown = (ECoreAgentEvent.WksAgentUnknownEvent == agentState);
                        if ( !isStartStopUnknown )
                        {
                            ThreadProcInfo.IsManagedWks = true;
                        }
                    }

                    value = workstationData[StatusItemIdConstants.Name].Value;
                    TaskProcessor.Tracer.Assert(null != value, "null != obj (Name)");
                    // A null name becomes an empty string; a non-string value becomes null through
                    // the as cast.
                    ThreadProcInfo.ConnectionInfo.WorkstationName = null != value ? value as string : "";

                    value = workstationData[StatusItemIdConstants.WksPortNo].Value;
                    TaskProcessor.Tracer.Assert(bIsDiscovered || null != value, "bIsDiscovered || (null != WksPortNo)");
                    // A missing port (null, or DBNull from the data store) becomes 0. The assert
                    // tolerates that only for discovered workstations.
                    ThreadProcInfo.ConnectionInfo.WksPortNo = (value is int)? (int)value : 0;

                    value = workstationData[StatusItemIdConstants.IpAdapters].Value;
                    TaskProcessor.Tracer.Assert(bIsDiscovered || null != value, "bIsDiscovered || (null != IpAdapters)");
                    // Adapters stay unset when the entry is null, which the assert above allows
                    // only for discovered workstations.
                    if(null != value)
                    {
                        ThreadProcInfo.ConnectionInfo.SetAllIpAdaptersFromString(value as string);
                    }

                    // The slot taken from the thread manager here is handed back by Dispose
                    // through FreeThread.
                    ActionThread = tp.ThreadManager.CreateTaskThread(RunActionProcessor);
                    ActionThread.Priority = ThreadPriority.BelowNormal;
                    // A zero or negative action timeout falls back to the server default; for
                    // example, a timeout of 0 ms uses DefaultThreadTimeout.
                    if ( task.Behaviour.ActionTimeoutTime.TotalMilliseconds > 0 )
                    {
                        m_ThreadTimeoutTime = task.Behaviour.ActionTimeoutTime;
                    }
                    else
                    {
                        m_ThreadTimeoutTime = Obvilix.Server.Common.ServerConfig.Instance.TaskProcessor.DefaultThreadTimeout;
                    }

                    // The timer starts counting now, not at Start, so any delay before Start
                    // counts toward the timeout.
                    m_Timeout = new Timer(TimeoutCallback, null, m_ThreadTimeoutTime, m_ThreadTimeoutTime );
                }
                catch ( DataStoreException )
                {
                    // An exception may leave m_Timeout null, which Dispose tolerates. The
                    // TaskStorageFailure result stored here is what Start later reports.
                    ActionThread = null;
                    workstationInfo.ActionResult = new TaskManagerActionResult(ETaskManagerActionFailureCode.TaskStorageFailure);
                    workstationInfo.WksState = EWksState.Finishing;
                }
            }
            else
            {
                // A workstation that is not alive gets no thread and no timer; Start reports a
                // failure for it.
                ActionThread = null;
            }

        }

        public void Start( Tracing tracer )
        {
            if ( null != ActionThread )
            {
                tracer.Trace( m_Task.Id.ToString() + ": About to start thread for workstation  " + Workstation );
                // Executing is set before the thread starts, so the state is already in place when
                // the action runs.
                m_Task.Workstations.UpdateStatus(Workstation, EWksState.Executing);
                ActionThread.Start( ThreadProcInfo );
            }
            else
            {
                WorkstationTaskStatus workstationInfo = m_Task.Workstations[Workstation];
                tracer.Trace(string.Format("{1}: Simulating failure for workstation {0}", workstationInfo.WorkstationId, m_Task.Id.ToString()));
                // A result stored by the constructor's data store catch is passed on as a clone;
                // otherwise, as for a workstation that is not alive, a generic failed result is
                // recorded.
                if ( workstationInfo.ActionResult == null )
                {
                    ThreadProcInfo.Done( new TaskManagerActionResult(ETaskManagerActionFailureCode.failed) );
                }
                else
                {
                    ThreadProcInfo.Done( workstationInfo.ActionResult.Clone() );
                }
                m_Task.Workstations.UpdateStatus(Workstation, EWksState.Finishing);
            }
        }

        /// <summary>
        /// Recorded when the action processor throws an exception type not handled earlier; it
        /// always reports failure with code 0 and the invalid-result message. Clone returns a new
        /// instance because the class holds no state.
        /// </summary>
        [Serializable]
        [Product("{B6267655-C0DE-4057-B801-F9FF8612A9C9}")]
        internal class ExceptionResult : TaskActionResult
        {
            public override int ResultCode { get { return 0; } }

            public override string FailureMessage
            {
                get { return ConsoleResourceMgr.GetString("tag_tar_invalid"); }
            }

            public override bool Succeeded { get { return false; } }

            public override TaskActionResult Clone()
            {
                return new ExceptionResult();
            }
        }

        /// <summary>
        /// May run on the timer's thread through TimeoutCallback as well as on the caller's thread;
        /// the slot is freed only when a thread was created.
        /// </summary>
        public void Dispose()
        {
            if ( null != m_Timeout )
            {
                m_Timeout.Dispose();
                m_Timeout = null;
            }

            if ( null != ActionThread && 0 == Interlocked.Exchange( ref m_ThreadFreed, 1 ) )
            {
                TaskProcessor.ThreadManager.FreeThread();
            }
        }

        /// <summary>
        /// Only sets the abort flag on the shared info; it neither stops the thread nor frees its
        /// slot.
        /// </summary>
        public void Cancel()
        {
            ThreadProcInfo.abortFlag = true;
        }

        /// <summary>
        /// Runs on a timer thread. It stops the timer and frees the slot before flagging expiry;
        /// the action thread itself keeps running.
        /// </summary>
        private void TimeoutCallback( object input )
        {
            Dispose();
            ThreadExpiredError = true;
        }

        /// <summary>
        /// The thread body; it receives the same ThreadProcInfo that Start passes to Thread.Start.
        /// EndpointNotFoundException derives from CommunicationException, so C# requires it to be
        /// caught first.
        /// </summary>
        private void RunActionProcessor( object threadInfo )
        {
            ActionThreadProcInfo tpInfo = threadInfo as ActionThreadProcInfo;
            Tracing tracer = new Tracing("CoreServer", "WksActionThread" );

            try
            {
                ActionProcessor ap = TaskProcessor.GetActionProcessor( m_Task );
                ap.ProcessActionThreadProc( tpInfo );
                tracer.Trace(string.Format("{0}: Action thread finished for workstation {1}", m_Task.Id, Workstation));
            }
            catch ( ThreadAbortException )
            {
                // An abort records no result here, so Finished depends on whether the processor
                // had already recorded one.
                tracer.Trace(string.Format("{0}: ABORT Action thread for workstation {1}", m_Task.Id, Workstation));
            }
            catch (System.ServiceModel.EndpointNotFoundException e)
            {
                tracer.Trace(string.Format("{0}: Exception handled workstation {1}", m_Task.Id, Workstation), e);
                tpInfo.Done(new TaskProcessorActionResult(ETaskProcessorActionFailureCode.endpointNotFound ));
            }
            catch (System.TimeoutException e)
            {
                tracer.Trace(string.Format("{0}: Exception handled workstation {1}", m_Task.Id, Workstation), e);
                tpInfo.Done(new TaskProcessorActionResult(ETaskProcessorActionFailureCode.communicationTimeout ));
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                tracer.Trace(string.Format("{0}: Exception handled workstation {1}", m_Task.Id, Workstation), e);
                tpInfo.Done(new TaskProcessorActionResult(ETaskProcessorActionFailureCode.communicationError ));
            }
            catch (Obvilix.Console.Common.ConsoleCommunicationException e)
            {
                // Maps the failure code to a result. Three codes share wksAccessDenied, code 20
                // gives wksAddressUnavailable, and any unlisted code gives
                // wksCommExceptionUnknown.
                switch(e.FailureCode)
                {
                case unchecked((int)0x80041010):
                    tracer.Trace(string.Format("{0} received WMI InvalidClass for workstation {1}", m_Task.Id, Workstation));
                    tpInfo.Done(new TaskManagerActionResult(ETaskManagerActionFailureCode.wksWmiCommNSClass));
                    break;

                case unchecked((int)0x80041002):
                    tracer.Trace(string.Format("{0} received WMI NotFound for workstation {1}", m_Task.Id, Workstation));
                    tpInfo.Done(new TaskManagerActionResult(ETaskManagerActionFailureCode.wksITARemoteServiceError));
                    break;

                case unchecked((int)0x80041011):
                case unchecked((int)0x80041013):
                case unchecked((int)0x8004108A):
                    tracer.Trace(string.Format("{0} received WMI wksServiceNotRegistered for workstation {1}", m_Task.Id, Workstation));
                    tpInfo.Done(new TaskManagerActionResult( ETaskManagerActionFailureCode.wksAccessDenied ));
                    break;

                case 20:
                    tracer.Trace(string.Format("{0} received WMI wksAddressUnavailable for workstation {1}", m_Task.Id, Workstation));
                    tpInfo.Done(new TaskManagerActionResult( ETaskManagerActionFailureCode.wksAddressUnavailable ));
                    break;
                    
                default:
                    tracer.Trace(string.Format("{0} Received ConsoleCommunicationResult with an unkown failure code {1} for workstation {2}", m_Task.Id, e.FailureCode, Workstation));
                    tpInfo.Done(new TaskManagerActionResult(ETaskManagerActionFailureCode.wksCommExceptionUnknown));
                    break;
                }
            }
            catch ( Exception e )
            {
                // Any other exception still records an ExceptionResult, so the workstation ends
                // with a result instead of none.
                tracer.Error(string.Format("{0}: In RunActionProcessor() for workstation {1}",
                    m_Task.Id, Workstation), e);
                tpInfo.Done(new ExceptionResult());
            }
        }
    }
}
