using System;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// The settings of one product's load-in; the console keeps a ConsoleLoadinConfiguration,
    /// the Core Server a ServerLoadinConfiguration.
    /// </summary>
    [Serializable]
    public abstract class LoadinConfiguration
    {
        /// <summary>The product whose load-in the settings belong to.</summary>
        public ProductId Product { get; set; }
    }

    /// <summary>
    /// A load-in's settings kept by the console; each load-in derives its own.
    /// </summary>
    [Serializable]
    public abstract class ConsoleLoadinConfiguration : LoadinConfiguration
    {
    }

    /// <summary>
    /// Tells which product's settings the console saved.
    /// </summary>
    public class ConfigurationChangedEventArgs : EventArgs
    {
        public ConfigurationChangedEventArgs(ProductId product)
        {
            Product = product;
        }

        public ProductId Product { get; private set; }
    }

    public delegate void ConfigurationChangedHandler(object sender, ConfigurationChangedEventArgs args);
}
