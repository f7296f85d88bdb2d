/*
 * Converts a Unicode string to TCVN3 text, then encodes it with code page 1258, registering the
 * code-pages provider first.
 */
using System.Text;

namespace Plugin.BravoRia
{
    internal class MPosCharacterEncoding
    {
        public static byte[] GetTcvnCharacterBytes(string value)
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

            return Encoding.GetEncoding(1258)
                           .GetBytes(Plugin.BravoRia.Tcvn3Converter.UnicodeToTCVN3(value));
        }
    }
}
