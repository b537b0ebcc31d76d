using System;
using System.Runtime.Serialization;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Identifies an alert model (a kind of alert) that a load-in (product) defines, by the product and its name.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "Obvilix.Console.SDK")]
    public class AlertModelId : ProductItemId
    {
        public AlertModelId(ProductId productId, string name) : base(productId, name)
        {
        }

        public static bool operator ==(AlertModelId left, AlertModelId right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(AlertModelId left, AlertModelId right)
        {
            return !Equals(left, right);
        }
    }
}
