using System;

namespace Plugin.BravoRia
{
    /// <summary>
    /// Ethernet discovery reply: "IMIN" | ip[4] | mac[6] | port[2] (high byte first) | name[16]
    /// </summary>
    internal class MPosEthernetInfo
    {
        public byte[] Ip { get; } = new byte[4];
        public byte[] MacAddr { get; } = new byte[6];
        public byte[] Port { get; } = new byte[2];

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="byData">reply data</param>
        public MPosEthernetInfo(byte[] byData)
        {
            Array.Copy(byData, 4, Ip, 0, Ip.Length);
            Array.Copy(byData, 8, MacAddr, 0, MacAddr.Length);
            Array.Copy(byData, 14, Port, 0, Port.Length);
        }
    }
}
