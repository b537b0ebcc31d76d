using System;
using System.Runtime.Serialization;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Identifies an action that a load-in (product) offers, by the product and the action's name.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "Obvilix.Console.SDK")]
    public class ActionId
    {
        #region Fields

        [DataMember(Name = "ProductId")]
        private ProductId m_productId;

        [DataMember(Name = "Name")]
        private string m_name;

        #endregion

        #region Construction

        public ActionId(ProductId productId, string name)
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
            ActionId other = obj as ActionId;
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

        /// <summary>
        /// With includeProduct, "{product id}:name", unique across the load-ins.
        /// </summary>
        public string ToString(bool includeProduct)
        {
            return includeProduct ? m_productId + ":" + m_name : m_name;
        }

        public static bool operator ==(ActionId left, ActionId right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(ActionId left, ActionId right)
        {
            return !Equals(left, right);
        }

        #endregion
    }
}
