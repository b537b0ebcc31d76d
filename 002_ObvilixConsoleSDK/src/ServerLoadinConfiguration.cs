using System;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// A load-in's settings kept by the Core Server; each load-in derives its own.
    /// </summary>
    [Serializable]
    public abstract class ServerLoadinConfiguration : LoadinConfiguration
    {
    }
}
