using System;
using System.Threading;

namespace Obvilix.Server.TaskProcessor
{
    /// <summary>
    /// Fires the callback once after a due time that may exceed what a single Timer wait allows, by
    /// waiting in whole-day steps and then the remaining part of a day. The period passed in is
    /// stored but never used for repeats.
    /// </summary>
    public class LongTimer : IDisposable
    {
        private TimerCallback m_callback;

        private Object m_argument;

        private TimeSpan m_dueTime;

        private TimeSpan m_period;

        private Timer m_timer = null;

        private Int32 m_daysRemaining;

        private readonly TimeSpan OneDay = new TimeSpan(1, 0, 0, 0);

        public LongTimer(TimerCallback callback, Object argument, TimeSpan dueTime, TimeSpan period)
        {
            m_callback = callback;
            m_argument = argument;
            m_period = period;
            // Whole days are counted down one per day-long wait; the rest below one day is kept
            // for the final wait. Example: 2 days 3 hours gives two one-day waits, then a 3 hour
            // wait.
            m_daysRemaining = dueTime.Days;
            m_dueTime = new TimeSpan(0, dueTime.Hours, dueTime.Minutes, dueTime.Seconds, dueTime.Milliseconds);
            Start();
        }

        public void Dispose()
        {
            m_timer.Dispose();
        }

        private void Start()
        {
            if (m_daysRemaining == 0)
            {
                // Last leg: wait only the leftover hours, minutes, seconds and milliseconds. The
                // one-day period is never reached because each expiry disposes the timer.
                m_timer = new Timer(new TimerCallback(TimerExpired), m_argument, m_dueTime, OneDay);
            }
            else
            {
                m_timer = new Timer(new TimerCallback(TimerExpired), m_argument, OneDay, OneDay);
            }
        }

        /// <summary>
        /// Each expiry replaces the timer with a fresh one, so at most one timer exists at a time
        /// and the callback runs once, on a thread-pool thread.
        /// </summary>
        private void TimerExpired(object arg)
        {
            while (m_timer == null)
            {
                // Should never happen, but could be a race condition during start if this fires while the m_timer
                // member variable has not yet been set.  If that happens, spin until m_timer exists again.
                // Will not be hit during actual operation where period is one day.
            }

            // Dispose before restarting so the old timer's one-day period cannot fire a second
            // time alongside the new timer.
            m_timer.Dispose();
            if (m_daysRemaining > 0)
            {
                --m_daysRemaining;
                Start();
            }
            else
            {
                m_callback.Invoke(arg);
            }
        }
    }
}
