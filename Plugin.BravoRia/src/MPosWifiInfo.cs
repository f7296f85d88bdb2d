using System;

namespace Plugin.BravoRia
{
    /// <summary>
    /// Wi-Fi discovery reply: "__[I_F]__[REG_RSP]" | ip[4] | mac[6] | port[2] (high byte first) |
    /// system name[17] (NUL padded)
    /// </summary>
    internal class MPosWifiInfo
    {
        public byte[] Ip { get; } = new byte[4];
        public byte[] MacAddr { get; } = new byte[6];
        public byte[] Port { get; } = new byte[2];
        /// <summary>
        /// The name without its NUL padding; null when the reply carries no name.
        /// </summary>
        public byte[] SystemName { get; }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="byData">reply data</param>
        public MPosWifiInfo(byte[] byData)
        {
            Array.Copy(byData, 18, Ip, 0, Ip.Length);
            Array.Copy(byData, 22, MacAddr, 0, MacAddr.Length);
            Array.Copy(byData, 28, Port, 0, Port.Length);

            int nameLength = Array.IndexOf(byData, (byte)0, 30, 17);
            nameLength = (nameLength < 0) ? 17 : nameLength - 30;
            if (nameLength > 0)
            {
                SystemName = new byte[nameLength];
                Array.Copy(byData, 30, SystemName, 0, nameLength);
            }
        }
    }
}
