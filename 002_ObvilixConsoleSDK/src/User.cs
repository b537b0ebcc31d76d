using System;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// The owner of a task: the console user who created it.
    /// </summary>
    [Serializable]
    public class User
    {
        public User(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    /// <summary>
    /// A task owner that is a load-in (product) rather than a person; such tasks are system
    /// tasks.
    /// </summary>
    [Serializable]
    public class LoadinUser : User
    {
        public LoadinUser(ProductInfo productInfo)
            : base(productInfo.DisplayName)
        {
            ProductId = productInfo.ProductId;
        }

        public Obvilix.Console.Common.ProductId ProductId { get; private set; }
    }
}
