using System;
using System.Management;
using System.Threading;
using Obvilix.Console.Common;
using Obvilix.Server.Common;

namespace Obvilix.Server.TaskProcessor
{
    /// <summary>
    /// This class will decide how many threads can be executed. None of the routines
    /// in this class are thread-safe because it is assumed that they will be called
    /// by the TaskProcessor which is thread-safe.
    /// </summary>
    class TaskProcessThreadManager
    {
        private Tracing Tracer { get; set; }
        private delegate void ThreadFreeDelegate();
        private ThreadFreeDelegate OnThreadFree;
        private int m_activeThreadCount;
        private CpuMonitor m_CpuMonitor;

        /// <summary>
        /// Samples this process's CPU share over WMI on its own thread, once per CpuUpdateFrequency
        /// (2 seconds by default).
        /// </summary>
        internal class CpuMonitor 
        { 
            private Thread m_CpuUsageThread;
            private bool m_MonitorCpuUsage;
            public TimeSpan CpuUpdateFrequency { get; set; }
            public float CpuUsage { get; private set; }
            private readonly object m_SyncLock = new object();

            public CpuMonitor()
            {
                CpuUpdateFrequency = new TimeSpan(0, 0, 2);
            }

            /// <summary>
            /// Start the CPU monitoring thread
            /// </summary>
            public void StartCpuMonitor()
            {
                lock (m_SyncLock)
                {
                    m_MonitorCpuUsage = true;
                }
                m_CpuUsageThread = new Thread(CpuMonitorThread);
                m_CpuUsageThread.Start();
            }

            /// <summary>
            /// Stops monitoring CPU
            /// </summary>
            public void StopCpuMonitor()
            {
                lock (m_SyncLock)
                {
                    m_MonitorCpuUsage = false;
                }
            }

            private void CpuMonitorThread()
            {
                // 100 is divided by the total core count of all processor rows. One 4-core processor
                // gives 25; two such rows give 100/8 = 12.5. A null core count counts as 1.
                float numOfCpusFraction = 100;
                string cpuQuery = "SELECT NumberOfCores FROM Win32_Processor";
                uint numberOfCoresCpuBenchmarking;
                uint totalCoresCpuBenchmarking = 0;
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(new ObjectQuery(cpuQuery)))
                {
                    foreach (ManagementObject result in searcher.Get())
                    {
                        numberOfCoresCpuBenchmarking = (uint)(result["NumberOfCores"] ?? 1u);
                        totalCoresCpuBenchmarking += numberOfCoresCpuBenchmarking;
                    }
                }
                if (totalCoresCpuBenchmarking > 0)
                {
                    numOfCpusFraction /= totalCoresCpuBenchmarking;
                }

                // Get the initial percent processor time
                int processId = System.Diagnostics.Process.GetCurrentProcess().Id;
                // Filters on this process id, so at most one row is expected. The counters are
                // raw, so usage comes from the difference between two samples.
                cpuQuery = "SELECT IDProcess,PercentProcessorTime,Timestamp_Sys100NS FROM Win32_PerfRawData_PerfProc_Process " +
                                 "WHERE IDProcess= " + processId;
                ObjectQuery query = new ObjectQuery(cpuQuery);

                // Baseline sample before the loop. Both values stay 0 if no row is returned.
                UInt64 prevProcessorTimePercent = 0;
                UInt64 prevSystemTimeMs         = 0;
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(query))
                {
                    foreach (ManagementBaseObject queryObj in searcher.Get())
                    {
                        prevProcessorTimePercent    = (UInt64)(queryObj["PercentProcessorTime"] ?? 0UL);
                        prevSystemTimeMs            = (UInt64)(queryObj["Timestamp_Sys100NS"] ?? 0UL);
                    }
                }

                UInt64 processorTimePercent;
                UInt64 systemTimeMs;
                // The flag is checked once per pass, so after StopCpuMonitor the thread still
                // finishes its current sleep and sample.
                while (m_MonitorCpuUsage)
                {
                    lock (m_SyncLock)
                    {
                        // StopCpuMonitor takes the same lock, so a stop call can wait up to
                        // CpuUpdateFrequency for this sleep to end.
                        Thread.Sleep(CpuUpdateFrequency);
                    }

                    UInt64 diffProcessorTimePercent = 0;
                    UInt64 diffSystemTimeMs = 0;
                    using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(query))
                    {
                        foreach (ManagementBaseObject queryObj in searcher.Get())
                        {
                            processorTimePercent = (UInt64)(queryObj["PercentProcessorTime"] ?? 0UL);
                            systemTimeMs = (UInt64)(queryObj["Timestamp_Sys100NS"] ?? 0UL);

                            // Both counters advance in 100-nanosecond units. The previous values
                            // are replaced after each row so the next pass measures only the new
                            // interval.
                            diffProcessorTimePercent = processorTimePercent - prevProcessorTimePercent;
                            diffSystemTimeMs = systemTimeMs - prevSystemTimeMs;

                            prevProcessorTimePercent = processorTimePercent;
                            prevSystemTimeMs = systemTimeMs;
                        }
                    }

                    // With no row or an unchanged timestamp, CpuUsage keeps its previous value and
                    // no division by zero happens.
                    if (diffSystemTimeMs > 0)
                    {
                        // With 4 cores (fraction 25) over 2 seconds: 25 * 10,000,000 / 20,000,000
                        // = 12.5, half of one core shown as a share of the whole machine.
                        CpuUsage = numOfCpusFraction * diffProcessorTimePercent / diffSystemTimeMs;
                    }
                }
            }
        }

        public TaskProcessThreadManager()
        {
            Tracer = new Tracing("CoreServer", "ThreadManager");
            m_activeThreadCount = 0;
            m_CpuMonitor = new CpuMonitor();
        }

        /// <summary>
        /// Shuts down the ThreadManager
        /// </summary>
        public void Shutdown()
        {
            // Only clears the flag; the monitor thread exits after its current pass.
            m_CpuMonitor.StopCpuMonitor();
        }


        /// <summary>
        /// This method is called when a Task begins execution. It will take care to subscribe
        /// to a special event that is fired when any task finished so the new task can execute.
        /// </summary>
        /// <param name="process">Task that has started</param>
        public void TaskStarted(TaskProcess process)
        {
            // Removing before adding keeps a single subscription per process even if TaskStarted
            // is called twice for it.
            OnThreadFree -= process.HandleThreadFree;
            OnThreadFree += process.HandleThreadFree;                   
        }

        /// <summary>
        /// This method is called when a Task has finished execution. It will take care to unsubcribe
        /// from the special event that is fired when any task finishes
        /// </summary>
        /// <param name="process">Task that has finished</param>
        public void TaskFinished(TaskProcess process)
        {
            // Removing a handler that is not subscribed has no effect.
            OnThreadFree -= process.HandleThreadFree;
        }


        /// <summary>
        /// Decides whether or not another thread can be created.
        /// </summary>
        /// <param name="process">The thread requesting whether or not it should be created</param>
        /// <returns>True if another thread may be created.</returns>
        public bool CanCreateThread(TaskProcess process)
        {
            if (ServerConfig.Instance.TaskProcessor.UseMaxTaskThreadsAlgorithm)
            {
                Tracer.Trace("CanCreateThread: returned true due to: UseMaxTaskThreadsAlgorithm");
                return true;
            }

            // The count includes threads that were created but not yet freed. MaxThreads is read
            // on each call, so a config change applies at the next check.
            bool threadAvailable = m_activeThreadCount < ServerConfig.Instance.TaskProcessor.MaxThreads;

            return threadAvailable;
        }

        /// <summary>
        /// This metod should be called when a thread finished is execution.
        /// </summary>
        public void FreeThread()
        {
            // Decrement before notifying, so handlers that call CanCreateThread already see the
            // freed slot.
            Interlocked.Decrement(ref m_activeThreadCount);
            // The local copy keeps the invocation list fixed while handlers run, even if one of
            // them unsubscribes. Every subscribed process is called in subscription order.
            ThreadFreeDelegate handler = OnThreadFree;
            if (handler != null && ServerConfig.Instance.TaskProcessor.UseMaxThreadsAlgorithm)
            {
                handler();
            }
        }

        /// <summary>
        /// Creates and increments the active thread count. Increments the active thread
        /// count and returns the Thread object without starting it. It is the responsibility
        /// of the caller to start the Thread.
        /// </summary>
        /// <param name="threadStart">The ParameterizedThreadStart that the thread will execute</param>
        /// <returns>A Thread object with the given execution method (but not started).</returns>
        public Thread CreateTaskThread(ParameterizedThreadStart threadStart)
        {
            // Counted at creation, not at start. A thread that is never started still holds a slot
            // until FreeThread is called.
            Interlocked.Increment(ref m_activeThreadCount);
            // Using background threads in order to avoid the CoreServer to stay online when shutdown
            Thread thread = new Thread(threadStart) { IsBackground = true };
            return thread;
        }
    }
}
