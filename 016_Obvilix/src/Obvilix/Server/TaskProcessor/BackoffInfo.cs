/*
 * Tracks the wait before a failed task is retried. Each failure raises a fail count, asks the
 * supplied delegate for a delay for that count and starts a timer for that delay. When the timer
 * fires, the callback disposes the timer, marks the instance Ready and sets the AutoResetEvent
 * given at construction, which wakes one thread waiting on it. A second counter tracks repeated
 * agent-not-started failures with the same error code and reports whether the configured limit has
 * been reached. Both constructors record one failure at once, so a new instance is not Ready until
 * its first delay has passed.
 */
using System;
using System.Threading;

using Obvilix.Server.Common;

namespace Obvilix.Server.TaskProcessor
{
    /// <summary>
    /// 一个任务如果执行失败，那么下次将会在一定的时间之后继续尝试执行，而这个等待的时间就是回退时间
    /// </summary>
    internal class BackoffInfo
    {
        /// <summary>
        /// 获取是否已经达到执行时间
        /// </summary>
        public bool Ready
        {
            get { return m_ready; }
            private set { m_ready = value; }
        }

        /// <summary>
        /// 获取重试等待时间
        /// </summary>
        public TimeSpan RetryDelay
        {
            get { return m_retryDelay; }
        }

        #region private members
        public delegate TimeSpan ComputeBackoff(int failCount);
        private ComputeBackoff m_backOffDelegate;

        private TimeSpan m_retryDelay;
        private int m_failCount;
        private Timer m_signalTimer;
        private bool m_ready;
        private int m_coreAgentFails;
        private int m_lastAgentNotStartedError = int.MinValue;
        private AutoResetEvent m_handle;
        #endregion

        public BackoffInfo(AutoResetEvent handle,ComputeBackoff backoffDelegate)
        {
            m_backOffDelegate = backoffDelegate;
            m_failCount = 0;
            m_coreAgentFails = 0;
            m_handle = handle;
            Fail();
        }

        public BackoffInfo(AutoResetEvent handle, ComputeBackoff backoffDelegate, int errorCode)
        {
            m_backOffDelegate = backoffDelegate;
            m_failCount = 0;
            m_coreAgentFails = 0;
            m_handle = handle;
            FailCoreAgentNotStarted(errorCode);
        }

        public void Fail()
        {
            Ready = false;
            // The count starts at 0, so the first call passes 1 to the delegate. Calls made
            // through FailCoreAgentNotStarted count here too, so the delay follows both kinds of
            // failure together.
            m_failCount++;
            m_retryDelay = m_backOffDelegate.Invoke(m_failCount);
            m_signalTimer = new Timer(new TimerCallback(TimerCallback), m_handle, m_retryDelay, m_retryDelay);
        }

        /// <summary>
        /// 记录代理未启动的失败 → 返回是否还可以继续尝试
        /// </summary>
        public bool FailCoreAgentNotStarted(int errorCode)
        {
            // A different error code restarts the count. For example, with a limit of 3, code 5
            // reported three times returns true, true, false, while code 5 then code 7 leaves the
            // count at 1 and returns true.
            if (errorCode != m_lastAgentNotStartedError)
            {
                m_lastAgentNotStartedError = errorCode;
                m_coreAgentFails = 0;
            }
            m_coreAgentFails++;
            Fail();
            return m_coreAgentFails < ServerConfig.Instance.TaskProcessor.MaxRetriesForAgentNotFoundError;
        }

        /// <summary>
        /// 取消
        /// </summary>
        public void Cancel()
        {
            m_signalTimer.Dispose();
        }

        /// <summary>
        /// 回调函数
        /// </summary>
        /// <param name="obj"></param>
        private void TimerCallback(object obj)
        {
            m_signalTimer.Dispose();
            AutoResetEvent handle = (AutoResetEvent)obj;
            Ready = true;
            handle.Set();
        }
    }
}
