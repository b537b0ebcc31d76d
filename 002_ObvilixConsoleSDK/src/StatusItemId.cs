using System;
using System.Runtime.Serialization;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Identifies a status item that a load-in (product) reports for each workstation, by the product and its name.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "Obvilix.Console.SDK")]
    public class StatusItemId : ProductItemId
    {
        public StatusItemId(ProductId productId, string name) : base(productId, name)
        {
        }

        public static bool operator ==(StatusItemId left, StatusItemId right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(StatusItemId left, StatusItemId right)
        {
            return !Equals(left, right);
        }
    }
}
