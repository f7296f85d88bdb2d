using System.Text;
using Plugin.BravoRia.Abstractions;

namespace Plugin.BravoRia
{
    /// <summary>
    /// Converts Unicode Vietnamese text to TCVN3 (TCVN 5712:1993 VN3, the "ABC" set). The result
    /// is meant to be encoded with code page 1258 (MPosCharacterEncoding.GetTcvnCharacterBytes):
    /// each Vietnamese letter becomes the character that code page 1258 encodes as the letter's
    /// TCVN3 byte. Other characters are left as they are.
    /// </summary>
    internal static class Tcvn3Converter
    {
        // Vietnamese letters; the letter at index i has the TCVN3 byte Tcvn3Bytes[i].
        private const string UnicodeLetters =
            "\u0102\u00C2\u00CA\u00D4\u01A0\u01AF\u0110" +      // A( A^ E^ O^ O+ U+ D-
            "\u0103\u00E2\u00EA\u00F4\u01A1\u01B0\u0111" +      // a( a^ e^ o^ o+ u+ d-
            "\u00E0\u1EA3\u00E3\u00E1\u1EA1" +                  // a  with grave, hook, tilde, acute, dot below
            "\u1EB1\u1EB3\u1EB5\u1EAF\u1EB7" +                  // a(
            "\u1EA7\u1EA9\u1EAB\u1EA5\u1EAD" +                  // a^
            "\u00E8\u1EBB\u1EBD\u00E9\u1EB9" +                  // e
            "\u1EC1\u1EC3\u1EC5\u1EBF\u1EC7" +                  // e^
            "\u00EC\u1EC9\u0129\u00ED\u1ECB" +                  // i
            "\u00F2\u1ECF\u00F5\u00F3\u1ECD" +                  // o
            "\u1ED3\u1ED5\u1ED7\u1ED1\u1ED9" +                  // o^
            "\u1EDD\u1EDF\u1EE1\u1EDB\u1EE3" +                  // o+
            "\u00F9\u1EE7\u0169\u00FA\u1EE5" +                  // u
            "\u1EEB\u1EED\u1EEF\u1EE9\u1EF1" +                  // u+
            "\u1EF3\u1EF7\u1EF9\u00FD\u1EF5";                   // y

        private static readonly byte[] Tcvn3Bytes = new byte[]
        {
            0xA1, 0xA2, 0xA3, 0xA4, 0xA5, 0xA6, 0xA7,
            0xA8, 0xA9, 0xAA, 0xAB, 0xAC, 0xAD, 0xAE,
            0xB5, 0xB6, 0xB7, 0xB8, 0xB9,
            0xBB, 0xBC, 0xBD, 0xBE, 0xC6,
            0xC7, 0xC8, 0xC9, 0xCA, 0xCB,
            0xCC, 0xCE, 0xCF, 0xD0, 0xD1,
            0xD2, 0xD3, 0xD4, 0xD5, 0xD6,
            0xD7, 0xD8, 0xDC, 0xDD, 0xDE,
            0xDF, 0xE1, 0xE2, 0xE3, 0xE4,
            0xE5, 0xE6, 0xE7, 0xE8, 0xE9,
            0xEA, 0xEB, 0xEC, 0xED, 0xEE,
            0xEF, 0xF1, 0xF2, 0xF3, 0xF4,
            0xF5, 0xF6, 0xF7, 0xF8, 0xF9,
            0xFA, 0xFB, 0xFC, 0xFD, 0xFE
        };

        /// <summary>
        /// Decomposed input (base letter plus combining marks) is composed first (NFC). VN3 has no
        /// capital letters with tone marks, so those take the code of their small letter, as the
        /// ABC capital fonts do.
        /// </summary>
        public static string UnicodeToTCVN3(string value)
        {
            MPosDebug.WriteLine("Tcvn3Converter UnicodeToTCVN3 : START");
            if (string.IsNullOrEmpty(value))
            {
                MPosDebug.WriteLine("Tcvn3Converter UnicodeToTCVN3 : END : empty");
                return value;
            }

            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            // The characters that code page 1258 encodes as the TCVN3 bytes.
            string tcvn3Chars = Encoding.GetEncoding(1258).GetString(Tcvn3Bytes);

            StringBuilder sb = new StringBuilder();
            foreach (char c in value.Normalize(NormalizationForm.FormC))
            {
                int index = UnicodeLetters.IndexOf(c);
                if (index < 0)
                {
                    index = UnicodeLetters.IndexOf(char.ToLowerInvariant(c));
                }
                sb.Append(index < 0 ? c : tcvn3Chars[index]);
            }

            MPosDebug.WriteLine("Tcvn3Converter UnicodeToTCVN3 : END");
            return sb.ToString();
        }
    }
}
