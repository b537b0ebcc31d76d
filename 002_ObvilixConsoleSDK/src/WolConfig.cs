using System;
using System.Collections.Generic;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// default(WolAddress) leaves every field null; SetAddress fills only the IP and MAC.
    /// </summary>
    public struct WolAddress
    {
        // Specify values or default(WolAddress) values 
        public void SetAddress(string ip, string mac)
        {
            this.ipAddress = ip;
            this.macAddress = mac;
        }

        /// <summary>
        /// Hypothetically the targetip of the computer to wake up , the agent tries to determine that automaticaly butthis is a 
        /// hard-set to be tried for a computer.
        /// this doesn't guarantee WOL success in all cases(Eg: switched network with no routing)
        /// </summary>
        public string ipAddress;

        /// <summary>
        /// Correct MACAddress of the computer, else WOL won't work.
        /// Include format xx:xx:xx:xx:xx:xx:
        /// </summary>
        public string macAddress;

        /// <summary>
        /// Unused currently in WOL operation.
        /// </summary>
        public byte[] bMagicPacket;
    }
    
      
    /// <summary>
    /// A struct, so default(WolConfig) skips this constructor: the lists stay null and the
    /// techniques stay None.
    /// </summary>
    public struct WolConfig
    {
        /// <summary>
        /// Constructor for the Wolconfig class, sets the techinques that agent should use for waking up computers.
        /// </summary>
        public WolConfig(int nResends, WolTechnique nTech)
        {
            // The resend count is stored as given, with no range check.
            wolResends = nResends;
            wolTechniquesToUse = nTech;
            // None is replaced by Basic_0, Basic_255, SendToIPs, SendToTargetIP and
            // UseLocalNetmask (0x3E), so the agent never runs with no technique; UseTargetNetmask
            // must be requested explicitly.
            if (wolTechniquesToUse == WolTechnique.None)
            {
                // for none, fall back to all techniques except the target netmask, 
                // agent shouldnt be running with none options
                wolTechniquesToUse = WolTechnique.Basic_0 | WolTechnique.Basic_255 | WolTechnique.SendToIPs | 
                    WolTechnique.SendToTargetIP | WolTechnique.UseLocalNetmask;
            }
                        
            // The lists are created only here; adding to them on a default instance throws
            // NullReferenceException.
            wolPortsList = new List<int>();
            wolIpsList = new List<int>();
        }

        /// <summary>
        /// number of times you want to resend the WOL packet to the computer.
        /// for a value of 0 or one.
        /// for an actual value, it'll send the packet that many times.
        /// Action result is always an overall cummulative of the combination of WOL ALL techniques and resends that you specify .
        /// </summary>
        public int wolResends;

        public List<int> wolPortsList;
        private void AddWolPort(int n)
        {
            wolPortsList.Add(n);
        }

        public List<int> wolIpsList;
        private void AddWolIp(int n)
        {
            wolIpsList.Add(n);
        }

        /// <summary>
        /// Specify techniques that agent must try for waking up computers
        /// </summary>
        public WolTechnique wolTechniquesToUse;
    }
}
