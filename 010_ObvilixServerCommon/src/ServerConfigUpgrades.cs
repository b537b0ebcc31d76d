using System;
using System.Collections.Generic;

namespace Obvilix.Server.Common
{
    /// <summary>
    /// The changes that bring a ServerConfig.xml of an older file version up to date, in the order
    /// they apply. None is known yet: a file of version 0 reads as it is.
    /// </summary>
    public static class ServerConfigUpgrades
    {
        public static readonly List<Upgrade> Upgrades = new List<Upgrade>();

        /// <summary>
        /// One change, applied to a file whose version is below Version.
        /// </summary>
        public class Upgrade
        {
            readonly Action<ServerConfig> m_Apply;

            public Upgrade(int version, Action<ServerConfig> apply)
            {
                Version = version;
                m_Apply = apply;
            }

            public int Version { get; private set; }

            public void Apply(ServerConfig config)
            {
                m_Apply(config);
            }
        }
    }
}
