using Plugin.BravoRia;
using Plugin.BravoRia.Abstractions;
using Xunit;

namespace Plugin.BravoRia.Tests
{
    /// <summary>
    /// Rules of the printer tables that are not .NET code pages (MPosCharacterEncoder).
    /// </summary>
    public class CharacterEncoderTests
    {
        [Fact]
        public void VietnameseIsSentAsTcvn3()
        {
            // "Tiếng VIỆT": the "Ệ" given decomposed (E, dot below, circumflex) is composed first,
            // and a capital with a tone mark, which VN3 lacks, takes its small letter's code.
            byte[] bytes = MPosCharacterEncoder.getVietnamEncodingData("Ti\u1EBFng VIE\u0323\u0302T", MPosCodePage.MPOSCODEPAGE_VIETNAMESE);

            Assert.Equal(new byte[] { 0x54, 0x69, 0xD5, 0x6E, 0x67, 0x20, 0x56, 0x49, 0xD6, 0x54 }, bytes);
        }

        [Fact]
        public void FarsiLettersMissingFromCodePage1256AreSentAsArabic()
        {
            // Peh is in 1256; Farsi yeh becomes the Arabic yeh, the Persian digit one becomes "1".
            byte[] bytes = MPosCharacterEncoder.getFarsiEncodingData("\u067E\u06CC\u06F1", MPosCodePage.MPOSCODEPAGE_WCP1252);

            Assert.Equal(new byte[] { 0x81, 0xED, 0x31 }, bytes);
        }

        [Fact]
        public void ArabicTable864GetsShapedLetters()
        {
            // Salam: seen initial, lam-alef final, meem isolated.
            byte[] bytes = MPosCharacterEncoder.getVietnamEncodingData("\u0633\u0644\u0627\u0645", MPosCodePage.MPOSCODEPAGE_WCP864);

            Assert.Equal(new byte[] { 0xD3, 0x9E, 0xEF }, bytes);
        }

        [Fact]
        public void DevanagariIsSentAsIscii()
        {
            // Namaste: na, ma, sa, virama, ta, vowel sign e.
            byte[] bytes = MPosCharacterEncoder.getVietnamEncodingData("\u0928\u092E\u0938\u094D\u0924\u0947", MPosCodePage.MPOSCODEPAGE_DEVANAGARI);

            Assert.Equal(new byte[] { 0xC6, 0xCC, 0xD7, 0xE8, 0xC2, 0xE1 }, bytes);
        }
    }
}
