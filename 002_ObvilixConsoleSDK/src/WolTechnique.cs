using System;

namespace Obvilix.Console.SDK
{
    /// 
    /// Listing of possible Wake-On-Lan techniques that can be used 
    /// in our Dynamic Wake-On-Lan implementation. 
    /// these techniques are mutually inclusive and can be combined into one variable 
    public enum WolTechnique
    {
        /// <summary>
        /// No technique; WolConfig replaces it with its default set of techniques
        /// </summary>
        None = 0x0,
        /// <summary>
        /// Send to any list of IP adddressrs
        /// </summary>
        Basic_0 = 0x2,
        /// <summary>
        /// Basic technique , send to .255 of computers network
        /// </summary>
        Basic_255 = 0x4,
        /// <summary>
        /// Set as target IP for computer available in WolAddresses (passed from Console)
        /// </summary>
        SendToTargetIP = 0x8,
        /// <summary>
        /// Request Agent to find out any face that has been seeing the target MAC
        /// </summary>
        SendToIPs = 0x10,
        /// <summary>
        /// Send the WOL multicast to the subnet for the interface mask, local mask
        /// </summary>
        UseLocalNetmask = 0x20,
        /// <summary>
        /// Send the WOL multicast to the subnet for the target mask (passed from Console), could be another subnet
        /// </summary>
        UseTargetNetmask = 0x40,
    }
}
