using System;
using System.Runtime.Serialization;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Describes one status item of a product: its column in the console's workstation lists and
    /// its column in the product's status table of the data store.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "Obvilix.Console.SDK")]
    public class StatusItemInfo
    {
        #region Fields

        /// <summary>
        /// Width in pixels that a new list view column starts with.
        /// </summary>
        private const int DefaultColumnWidth = 100;

        [DataMember(Name = "StatusItemId")]
        private StatusItemId m_statusItemId;

        [DataMember(Name = "Options")]
        private StatusItemOptions m_options;

        [DataMember(Name = "DisplayName")]
        private string m_displayName;

        [DataMember(Name = "NoValueDisplayString")]
        private string m_noValueDisplayString;

        [DataMember(Name = "ItemType")]
        private StatusItemType m_itemType;

        [DataMember(Name = "Size")]
        private int m_size;

        #endregion

        #region Construction

        /// <param name="description">A longer text for the column; this build shows it nowhere.</param>
        /// <param name="size">The largest length of a text value, or the digits of a number.</param>
        public StatusItemInfo(StatusItemId statusItemId, StatusItemOptions options, string displayName,
            string noValueDisplayString, string description, StatusItemType itemType, int size)
        {
            m_statusItemId = statusItemId;
            m_options = options;
            m_displayName = displayName;
            m_noValueDisplayString = noValueDisplayString;
            m_itemType = itemType;
            m_size = size;
        }

        #endregion

        #region Properties

        public StatusItemId StatusItemId
        {
            get { return m_statusItemId; }
        }

        public StatusItemOptions Options
        {
            get { return m_options; }
        }

        public string DisplayName
        {
            get { return m_displayName; }
        }

        /// <summary>
        /// Shown in the column when a workstation has no value for the item.
        /// </summary>
        public string NoValueDisplayString
        {
            get { return m_noValueDisplayString; }
        }

        public StatusItemType ItemType
        {
            get { return m_itemType; }
        }

        public int Size
        {
            get { return m_size; }
        }

        public int DefaultMmcColumnWidth
        {
            get { return DefaultColumnWidth; }
        }

        #endregion
    }
}
