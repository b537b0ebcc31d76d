using System;
using System.Runtime.Serialization;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Identifies an action that a load-in (product) offers, by the product and its name.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "Obvilix.Console.SDK")]
    public class ActionId : ProductItemId
    {
        public ActionId(ProductId productId, string name) : base(productId, name)
        {
        }

        /// <summary>
        /// With includeProduct, "{product id}:name", unique across the load-ins.
        /// </summary>
        public string ToString(bool includeProduct)
        {
            return includeProduct ? ProductId + ":" + ToString() : ToString();
        }

        public static bool operator ==(ActionId left, ActionId right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(ActionId left, ActionId right)
        {
            return !Equals(left, right);
        }
    }
}
