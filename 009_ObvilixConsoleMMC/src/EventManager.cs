/*
 * Holds one list of EventHandler subscribers for a serializable object and raises them on request.
 * Adding, removing and raising all take the same lock. Handlers therefore run while the lock is
 * held, so a subscribe or unsubscribe on another thread waits until the current raise finishes.
 */
using System;

namespace Obvilix.Console.MMC
{
    [Serializable]
    public class EventManager
    {
        private readonly object eventLock = new object();

        /// <summary>
        /// Subscribers are left out of serialization, so a deserialized manager starts with no
        /// handlers. Both FireEvent overloads pass this manager as the sender rather than the
        /// sender argument.
        /// </summary>
        [field: NonSerializedAttribute()]
        private event EventHandler m_EventHandlers;

        public void FireEvent(object sender)
        {
            lock (eventLock)
            {
                if (m_EventHandlers != null)
                    m_EventHandlers(this, EventArgs.Empty);
            }
        }

        public void FireEvent(object sender, EventArgs args)
        {
            lock (eventLock)
            {
                if (m_EventHandlers != null)
                    m_EventHandlers(this, args);
            }
        }

        public event EventHandler Handlers
        {
            add
            {
                lock (eventLock)
                {
                    m_EventHandlers += value;
                }
            }
            remove
            {
                lock (eventLock)
                {
                    m_EventHandlers -= value;
                }
            }
        }
    }
}
