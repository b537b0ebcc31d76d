using System;
using System.Runtime.Serialization;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Identifies a kind of event by its product and the product's own event number.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "Obvilix.Console.SDK")]
    public class ProductEventId
    {
        #region Fields

        [DataMember(Name = "ProductId")]
        private ProductId m_productId;

        [DataMember(Name = "EventId")]
        private int m_eventId;

        #endregion

        #region Construction

        public ProductEventId(ProductId productId, int eventId)
        {
            m_productId = productId;
            m_eventId = eventId;
        }

        #endregion

        #region Properties

        public ProductId ProductId
        {
            get { return m_productId; }
        }

        public int EventId
        {
            get { return m_eventId; }
        }

        #endregion

        #region Equality

        public override bool Equals(object obj)
        {
            ProductEventId other = obj as ProductEventId;
            return null != other && other.m_productId == m_productId && other.m_eventId == m_eventId;
        }

        public override int GetHashCode()
        {
            return (null == m_productId ? 0 : m_productId.GetHashCode()) ^ m_eventId;
        }

        #endregion
    }
}
