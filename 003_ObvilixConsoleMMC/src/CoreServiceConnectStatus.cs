using System;
using System.Diagnostics;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// The progress of a connection to a Core Server, read by the dialog that shows it, and the
    /// user's wish to cancel it, read by the connection between its steps.
    /// </summary>
    public class CoreServiceConnectStatus
    {
        #region Fields

        private readonly object m_lock = new object();
        private readonly Stopwatch m_elapsed = Stopwatch.StartNew();
        private volatile bool m_cancelled;
        private string m_message = String.Empty;
        private int m_totalWork;
        private int m_workCompleted;

        #endregion

        #region Properties

        public bool Cancelled
        {
            get { return m_cancelled; }
        }

        /// <summary>What the connection does now; empty before it starts.</summary>
        public string Message
        {
            get { lock (m_lock) { return m_message; } }
        }

        public int TotalWork
        {
            get { lock (m_lock) { return m_totalWork; } }
        }

        public int WorkCompleted
        {
            get { lock (m_lock) { return m_workCompleted; } }
        }

        /// <summary>
        /// The time the remaining steps take at the pace of the steps done so far; zero before
        /// the first step is done.
        /// </summary>
        public TimeSpan EstimatedTimeLeft
        {
            get
            {
                lock (m_lock)
                {
                    if (0 == m_workCompleted)
                    {
                        return TimeSpan.Zero;
                    }
                    return TimeSpan.FromTicks(m_elapsed.Elapsed.Ticks / m_workCompleted * (m_totalWork - m_workCompleted));
                }
            }
        }

        #endregion

        #region Methods

        public void Cancel()
        {
            m_cancelled = true;
        }

        /// <summary>
        /// Starts the next step; a cancelled connection stops here.
        /// </summary>
        /// <exception cref="OperationCanceledException">The user cancelled.</exception>
        internal void ReportProgress(string message, int workCompleted, int totalWork)
        {
            if (m_cancelled)
            {
                throw new OperationCanceledException();
            }
            lock (m_lock)
            {
                m_message = message;
                m_workCompleted = workCompleted;
                m_totalWork = totalWork;
            }
        }

        #endregion
    }
}
