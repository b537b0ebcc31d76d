using System;

namespace Obvilix.Server.Common
{
    /// <summary>
    /// Names the ServerConfig properties that make up one group of watchable settings.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class WatchableAttribute : Attribute
    {
        public WatchableAttribute(params string[] names)
        {
            Names = names;
        }

        public string[] Names { get; private set; }
    }
}
