using System.Linq;

namespace Plugin.BravoRia
{
    internal enum BgateMultiConnectionPage
    {
        TRANSACTION_BEGIN = 1,
        TRANSACTION_END = 2,
    }

    internal enum BgateDeviceReadMode
    {
        SYNC = 0,
        ASYNC = 1,
    }

    /// <summary>
    /// Builds the gateway frames: 'B' 'X' 'L', the device id, the payload length (high byte
    /// first) and the payload. Device id 0 carries the gateway's own commands, whose first payload
    /// byte is the command code; replies with id 255 list the attached devices.
    /// </summary>
    internal static class MPosBgateCmdBuilder
    {
        const byte CMD_PNP = 0x03;
        const byte CMD_READ_MODE = 0x04;

        /// <summary>
        /// Frames data for one device; e.g. { 0x41 } for device 10 gives 42 58 4C 0A 00 01 41.
        /// </summary>
        public static byte[] addMPosHeaderData(uint deviceId, byte[] data)
        {
            return new byte[] { 0x42, 0x58, 0x4C, (byte)deviceId, (byte)(data.Length / 256), (byte)(data.Length % 256) }
                .Concat(data).ToArray();
        }

        /// <summary>
        /// Page begin or end around a device's data: 8 bytes, so a framed write carries 22 bytes
        /// on top of its payload.
        /// </summary>
        public static byte[] getPageStartEndCmd(uint deviceId, BgateMultiConnectionPage page)
        {
            return addMPosHeaderData(0, new byte[] { (byte)page, (byte)deviceId });
        }

        /// <summary>
        /// Turns the device list notification on or off; when on, the gateway answers with the
        /// list of attached devices under id 255.
        /// </summary>
        public static byte[] getPnpEnableDisableCmd(bool enable)
        {
            return addMPosHeaderData(0, new byte[] { CMD_PNP, (byte)(enable ? 1 : 0) });
        }

        public static byte[] getReadModeCmd(uint deviceId, BgateDeviceReadMode mode)
        {
            return addMPosHeaderData(0, new byte[] { CMD_READ_MODE, (byte)deviceId, (byte)mode });
        }
    }
}
