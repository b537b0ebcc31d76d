using System;
using System.Runtime.Serialization;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// One status value that a workstation reports for a product. A value read from the data
    /// store is DBNull when the workstation has never reported it.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "Obvilix.Console.SDK")]
    public class StatusItem
    {
        #region Fields

        [DataMember(Name = "StatusItemId")]
        private StatusItemId m_statusItemId;

        [DataMember(Name = "ItemType")]
        private StatusItemType m_itemType;

        [DataMember(Name = "Value")]
        private object m_value;

        #endregion

        #region Construction

        public StatusItem(StatusItemId statusItemId, StatusItemType itemType, object value)
        {
            m_statusItemId = statusItemId;
            m_itemType = itemType;
            m_value = value;
        }

        #endregion

        #region Properties

        public StatusItemId StatusItemId
        {
            get { return m_statusItemId; }
        }

        public StatusItemType ItemType
        {
            get { return m_itemType; }
        }

        public object Value
        {
            get { return m_value; }
        }

        /// <summary>
        /// The item's name within its product.
        /// </summary>
        public string Name
        {
            get { return m_statusItemId.ToString(); }
        }

        public ProductId ProductId
        {
            get { return m_statusItemId.ProductId; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// True when the workstation has no value for this item.
        /// </summary>
        public bool IsNull()
        {
            return m_value == null || m_value is DBNull;
        }

        /// <summary>
        /// The value as text; empty when there is none.
        /// </summary>
        public override string ToString()
        {
            return IsNull() ? string.Empty : m_value.ToString();
        }

        #endregion
    }
}
