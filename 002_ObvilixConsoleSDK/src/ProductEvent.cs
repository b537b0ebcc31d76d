using System;
using System.Runtime.Serialization;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// An event that a product logged for a workstation at a given time; the data store keeps it
    /// in the workstation's log history.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "Obvilix.Console.SDK")]
    public class ProductEvent
    {
        #region Fields

        [DataMember(Name = "EventId")]
        protected ProductEventId m_eventId;

        [DataMember(Name = "LogTime")]
        protected DateTime m_logTime;

        #endregion

        #region Construction

        protected ProductEvent()
        {
        }

        public ProductEvent(ProductEventId eventId, DateTime logTime)
        {
            m_eventId = eventId;
            m_logTime = logTime;
        }

        #endregion

        #region Properties

        public ProductEventId EventId
        {
            get { return m_eventId; }
        }

        public DateTime LogTime
        {
            get { return m_logTime; }
        }

        #endregion
    }
}
