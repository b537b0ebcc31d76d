namespace Obvilix.Common.Services
{
    /// <summary>
    /// How the server names itself to workstations and consoles: by host name or by IP address.
    /// </summary>
    public enum EAddressMode
    {
        HostName,
        IPAddress,
        IPv4 = IPAddress,
        IP = IPAddress
    }
}
