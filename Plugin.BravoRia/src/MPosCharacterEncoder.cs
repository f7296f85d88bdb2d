using System.Text;
using Plugin.BravoRia.Abstractions;

namespace Plugin.BravoRia
{
    /// <summary>
    /// Encodes text for the printer tables that are not .NET code pages (see getEncodedTextData).
    /// </summary>
    internal static class MPosCharacterEncoder
    {
        // Persian characters that code page 1256 lacks, and at the same index what is sent
        // instead: Farsi yeh, heh with yeh above and ae become the Arabic yeh and heh; Persian
        // digits become ASCII digits, as 1256 does itself for the Arabic-Indic digits.
        private const string FarsiChars = "\u06CC\u06C0\u06D5\u06F0\u06F1\u06F2\u06F3\u06F4\u06F5\u06F6\u06F7\u06F8\u06F9";
        private const string FarsiArabicChars = "\u064A\u0647\u0647" + "0123456789";

        // Arabic letters U+0621..U+064A and the number of presentation forms each has from
        // U+FE80 on, in letter order (1: isolated; 2: isolated, final; 4: isolated, final,
        // initial, medial; 0: none).
        private const string ArabicFormCounts =
            "1" + "2222" + "4" + "2" + "4" + "2" +      // hamza .. teh marbuta
            "44444" + "2222" + "44444444" +             // teh .. ghain
            "000000" +                                  // U+063B .. tatweel
            "4444444" + "22" + "4";                     // feh .. heh, waw, alef maksura, yeh

        /// <summary>
        /// Table 27 (Farsi), chosen by WCP1252 and WCP866: the text in code page 1256, with the
        /// Persian characters 1256 lacks replaced as listed in FarsiChars.
        /// </summary>
        public static byte[] getFarsiEncodingData(string data, MPosCodePage codePage)
        {
            MPosDebug.WriteLine("MPosCharacterEncoder getFarsiEncodingData : START");
            MPosDebug.WriteLine("MPosCharacterEncoder getFarsiEncodingData : codePage = " + codePage);
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

            StringBuilder sb = new StringBuilder();
            foreach (char c in data)
            {
                int index = FarsiChars.IndexOf(c);
                sb.Append(index < 0 ? c : FarsiArabicChars[index]);
            }

            MPosDebug.WriteLine("MPosCharacterEncoder getFarsiEncodingData : END");
            return Encoding.GetEncoding(1256).GetBytes(sb.ToString());
        }

        /// <summary>
        /// Table 51 (VIETNAMESE): TCVN3 bytes. Table 49 (WCP864): code page 864, whose Arabic
        /// letters are presentation forms, so the letters are shaped first. Table 50 (DEVANAGARI):
        /// ISCII Devanagari (code page 57002).
        /// </summary>
        public static byte[] getVietnamEncodingData(string data, MPosCodePage codePage)
        {
            MPosDebug.WriteLine("MPosCharacterEncoder getVietnamEncodingData : START");
            MPosDebug.WriteLine("MPosCharacterEncoder getVietnamEncodingData : codePage = " + codePage);
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

            byte[] result;
            switch (codePage)
            {
                case MPosCodePage.MPOSCODEPAGE_WCP864:
                    result = Encoding.GetEncoding(864).GetBytes(getArabicPresentationForms(data));
                    break;
                case MPosCodePage.MPOSCODEPAGE_DEVANAGARI:
                    result = Encoding.GetEncoding(57002).GetBytes(data);
                    break;
                default:
                    result = MPosCharacterEncoding.GetTcvnCharacterBytes(data);
                    break;
            }

            MPosDebug.WriteLine("MPosCharacterEncoder getVietnamEncodingData : END");
            return result;
        }

        /// <summary>
        /// Replaces each Arabic letter by its isolated, final, initial or medial form, from whether
        /// it joins the letter before and the one after; lam followed by alef becomes the lam-alef
        /// ligature. Where code page 864 lacks the form, the first it has of: medial -> initial,
        /// final -> isolated, isolated, initial. A letter with none of them stays as it is.
        /// </summary>
        private static string getArabicPresentationForms(string data)
        {
            Encoding cp864 = Encoding.GetEncoding(864, EncoderFallback.ExceptionFallback, DecoderFallback.ReplacementFallback);
            // The alefs whose lam-alef ligature (isolated; final follows it) code page 864 has.
            const string alefs = "\u0622\u0623\u0627";
            const string lamAlefs = "\uFEF5\uFEF7\uFEFB";
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < data.Length; i++)
            {
                char letter = data[i];
                int count = getArabicFormCount(letter);
                if (count == 0)
                {
                    sb.Append(letter);
                    continue;
                }

                bool joinsBefore = i > 0 && getArabicFormCount(data[i - 1]) == 4;
                int first = 0xFE80;
                if (letter == '\u0644' && i + 1 < data.Length && alefs.IndexOf(data[i + 1]) >= 0)
                {
                    first = lamAlefs[alefs.IndexOf(data[i + 1])];
                    count = 2;
                    i++;
                }
                else
                {
                    for (char c = '\u0621'; c < letter; c++)
                    {
                        first += getArabicFormCount(c);
                    }
                }

                bool joinsAfter = count == 4 && i + 1 < data.Length && getArabicFormCount(data[i + 1]) > 1;
                int form = (joinsBefore ? 1 : 0) + (joinsAfter ? 2 : 0);
                char shaped = letter;
                foreach (int candidate in new int[] { form, form & 2, 0, 2 })
                {
                    if (candidate < count && canEncode(cp864, (char)(first + candidate)))
                    {
                        shaped = (char)(first + candidate);
                        break;
                    }
                }
                sb.Append(shaped);
            }
            return sb.ToString();
        }

        private static int getArabicFormCount(char c)
        {
            return (c >= '\u0621' && c <= '\u064A') ? ArabicFormCounts[c - 0x0621] - '0' : 0;
        }

        private static bool canEncode(Encoding encoding, char c)
        {
            try
            {
                encoding.GetBytes(c.ToString());
                return true;
            }
            catch (EncoderFallbackException)
            {
                return false;
            }
        }
    }
}
