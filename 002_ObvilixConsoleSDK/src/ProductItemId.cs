using System;
using System.Runtime.Serialization;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Identifies something that a load-in (product) defines, by the product and a name within it:
    /// the base of ActionId, StatusItemId and AlertModelId. Two ids are equal when they are of the
    /// same kind with the same product and name.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "Obvilix.Console.SDK")]
    public abstract class ProductItemId
    {
        #region Fields

        [DataMember(Name = "ProductId")]
        private ProductId m_productId;

        [DataMember(Name = "Name")]
        private string m_name;

        #endregion

        #region Construction

        protected ProductItemId(ProductId productId, string name)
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
            ProductItemId other = obj as ProductItemId;
            return null != other && other.GetType() == GetType() && other.m_productId == m_productId && other.m_name == m_name;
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

        #endregion
    }
}
