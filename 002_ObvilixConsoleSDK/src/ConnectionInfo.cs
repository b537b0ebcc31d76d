using System;
using System.Collections.Generic;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// How the server reaches a workstation's agent.
    /// </summary>
    [Serializable]
    public enum ConnectionType
    {
        /// <summary>Call the agent, first checking that it answers.</summary>
        WmiCheck
    }

    /// <summary>
    /// Where a workstation's agent is reached: its name, the agent's port and the workstation's
    /// network adapters, as the data store holds them.
    /// </summary>
    [Serializable]
    public class ConnectionInfo
    {
        #region Fields

        private List<string> m_ipAddresses = new List<string>();
        private List<string> m_macAddresses = new List<string>();

        #endregion

        #region Construction

        public ConnectionInfo()
        {
        }

        public ConnectionInfo(ConnectionType type)
        {
            Type = type;
        }

        #endregion

        #region Properties

        public ConnectionType Type { get; private set; }

        public string WorkstationName { get; set; }

        public int WksPortNo { get; set; }

        /// <summary>The adapters' IP addresses, in the order the agent reported them.</summary>
        public List<string> IpAddresses
        {
            get { return m_ipAddresses; }
        }

        /// <summary>The adapters' MAC addresses, in the order the agent reported them.</summary>
        public List<string> MacAddresses
        {
            get { return m_macAddresses; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Reads the adapters from the IpAdapters status item: "ip/mac" entries separated by
        /// ';'. An entry without '/' is an IP address alone.
        /// </summary>
        public void SetAllIpAdaptersFromString(string adapters)
        {
            m_ipAddresses.Clear();
            m_macAddresses.Clear();
            if (String.IsNullOrEmpty(adapters))
            {
                return;
            }
            foreach (string entry in adapters.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = entry.Trim().Split('/');
                if (parts[0].Length > 0)
                {
                    m_ipAddresses.Add(parts[0]);
                }
                if (parts.Length > 1 && parts[1].Length > 0)
                {
                    m_macAddresses.Add(parts[1]);
                }
            }
        }

        #endregion
    }
}
