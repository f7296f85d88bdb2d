using System.Text;
using Plugin.BravoRia.Abstractions;

namespace Plugin.BravoRia
{
    /// <summary>
    /// ESC/POS commands of the POS printer.
    /// </summary>
    internal static class MPosEscPosCmdBuilder
    {
        /// <summary>
        /// The first command of the bypass mode: DLE ENQ 'S' 'C' opens the printer to this
        /// library.
        /// </summary>
        public static byte[] getSecurityCode()
        {
            return new byte[] { MPosConstants.DLE, 0x05, (byte)'S', (byte)'C' };
        }

        /// <summary>
        /// The attribute's font commands, if any, then the text bytes as they are; null for no text.
        /// </summary>
        public static byte[] getPrintTextCmd(byte[] data, MPosFontAttribute attribute)
        {
            return (data == null || data.Length == 0) ? null : MPosByteArrayHelper.concat(MPosDevicePrinterImplementation.getFontAttributeCommand(attribute), data);
        }

        /// <summary>
        /// ESC a alignment, GS h height, GS w width, GS H text position, then GS k symbology with
        /// the data's length and the data. CODE128 data without a code set gets "{B". Returns null
        /// for no data.
        /// </summary>
        public static byte[] getPrint1DBarcodeCmd(string data, int symbology, int width, int height, int alignment, int textPosition)
        {
            if (string.IsNullOrEmpty(data))
            {
                return null;
            }
            if (symbology == (int)MPos1dCodeType.CODE128 && !data.StartsWith("{"))
            {
                data = "{B" + data;
            }
            byte[] barcodeData = Encoding.ASCII.GetBytes(data);
            byte[] settings = {
                MPosConstants.ESC, (byte)'a', (byte)alignment,
                MPosConstants.GS, (byte)'h', (byte)height,
                MPosConstants.GS, (byte)'w', (byte)width,
                MPosConstants.GS, (byte)'H', (byte)textPosition,
                MPosConstants.GS, (byte)'k', (byte)symbology, (byte)barcodeData.Length };
            return MPosByteArrayHelper.concat(settings, barcodeData);
        }
    }
}
