/*
 * Wraps a console event code as a product event under the core loadin product id, stamped with a
 * time the caller gives or the current local time.
 */
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
    public class ConsoleEvent : ProductEvent
    {
        public ConsoleEvent(ConsoleEventCode eventCode, System.DateTime eventTime)
        {
            this.m_eventId = new ProductEventId(ObvilixCoreConstants.CoreLoadinProductId, (int)eventCode);
            this.m_logTime = eventTime;
        }

        public ConsoleEvent(ConsoleEventCode eventCode)
        {
            this.m_eventId = new ProductEventId(ObvilixCoreConstants.CoreLoadinProductId, (int)eventCode);
            this.m_logTime = System.DateTime.Now;
        }
    }
}
