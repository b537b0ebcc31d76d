using System;
using System.Runtime.Serialization;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Identifies an alert model (a kind of alert) that a load-in (product) defines, by the product and the model's name.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "Obvilix.Console.SDK")]
    public class AlertModelId
    {
        #region Fields

        [DataMember(Name = "ProductId")]
        private ProductId m_productId;

        [DataMember(Name = "Name")]
        private string m_name;

        #endregion

        #region Construction

        public AlertModelId(ProductId productId, string name)
        {
            m_productId = productId;
            m_name = name;
        }

        #endregion

        #region Properties

        public ProductId ProductId
        {
            get { return m_productId; }
        }

        #endregion

        #region Equality

        public override bool Equals(object obj)
        {
            AlertModelId other = obj as AlertModelId;
            return null != other && other.m_productId == m_productId && other.m_name == m_name;
        }

        public override int GetHashCode()
        {
            return (null == m_productId ? 0 : m_productId.GetHashCode()) ^ (null == m_name ? 0 : m_name.GetHashCode());
        }

        /// <summary>
        /// The name within the product.
        /// </summary>
        public override string ToString()
        {
            return m_name;
        }

        public static bool operator ==(AlertModelId left, AlertModelId right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(AlertModelId left, AlertModelId right)
        {
            return !Equals(left, right);
        }

        #endregion
    }
}
