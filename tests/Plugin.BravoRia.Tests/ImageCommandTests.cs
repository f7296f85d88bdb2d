using System.Linq;
using System.Text;
using Plugin.BravoRia;
using Xunit;

namespace Plugin.BravoRia.Tests
{
    /// <summary>The rules of MPosImagePrintCommand: threshold, dithering, raster packing, run-length rows, headers.</summary>
    public class ImageCommandTests
    {
        /// <summary>BGRA pixels of width x height, each pixel (gray, alpha) from the function.</summary>
        static byte[] image(int width, int height, System.Func<int, int, (byte gray, byte alpha)> pixel)
        {
            byte[] bgra = new byte[width * height * 4];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    (byte gray, byte alpha) = pixel(x, y);
                    int i = (y * width + x) * 4;
                    bgra[i] = bgra[i + 1] = bgra[i + 2] = gray;
                    bgra[i + 3] = alpha;
                }
            }
            return bgra;
        }

        // 16x2, the left half black, the right half white.
        static readonly byte[] HalfBlack = image(16, 2, (x, y) => (x < 8 ? (byte)0 : (byte)255, 255));

        [Fact]
        public void GSv0_RasterDecodesBackToTheDarkPixels()
        {
            byte[] cmd = MPosImagePrintCommand.getGSv0Cmd(HalfBlack, 16, 2, 50, 1, false);

            // ESC a 1 (center), GS v 0 0, 2 bytes a row, 2 rows.
            Assert.Equal(new byte[] { 0x1B, 0x61, 0x01, 0x1D, 0x76, 0x30, 0x00, 0x02, 0x00, 0x02, 0x00 }, cmd.Take(11).ToArray());
            byte[] raster = cmd.Skip(11).ToArray();
            for (int y = 0; y < 2; y++)
            {
                for (int x = 0; x < 16; x++)
                {
                    bool dot = (raster[y * 2 + x / 8] & (0x80 >> (x % 8))) != 0;
                    Assert.Equal(x < 8, dot);
                }
            }

            // No alignment command outside 0..2; a row of 10 dots is padded to 2 bytes.
            byte[] narrow = MPosImagePrintCommand.getGSv0Cmd(image(10, 1, (x, y) => (0, 255)), 10, 1, 50, -1, false);
            Assert.Equal(new byte[] { 0x1D, 0x76, 0x30, 0x00, 0x02, 0x00, 0x01, 0x00, 0xFF, 0xC0 }, narrow);
        }

        [Fact]
        public void Brightness_SetsTheThreshold_AndTransparencyCountsAsPaper()
        {
            byte[] gray100 = image(8, 1, (x, y) => (100, 255));
            // brightness 50: threshold 128, gray 100 prints; brightness 70: threshold 77, it does not.
            Assert.Equal(0xFF, MPosImagePrintCommand.getGSv0Cmd(gray100, 8, 1, 50, -1, false).Last());
            Assert.Equal(0x00, MPosImagePrintCommand.getGSv0Cmd(gray100, 8, 1, 70, -1, false).Last());
            // brightness 0: everything but white prints; a transparent black pixel is white paper.
            byte[] mixed = image(8, 1, (x, y) => x == 0 ? ((byte)254, (byte)255) : x == 1 ? ((byte)255, (byte)255) : ((byte)0, (byte)0));
            Assert.Equal(0x80, MPosImagePrintCommand.getGSv0Cmd(mixed, 8, 1, 0, -1, false).Last());
        }

        [Fact]
        public void Dithering_SpreadsTheErrorOfAMidGray()
        {
            byte[] gray = image(16, 16, (x, y) => (127, 255));

            int dotsOf(bool isDithering) => MPosImagePrintCommand.getGSv0Cmd(gray, 16, 16, 50, -1, isDithering)
                .Skip(8).Sum(b => System.Numerics.BitOperations.PopCount(b));

            Assert.Equal(256, dotsOf(false));
            int dithered = dotsOf(true);
            Assert.InRange(dithered, 112, 144);
        }

        [Fact]
        public void Rle_WritesEachRowAsCountValuePairs()
        {
            byte[] cmd = MPosImagePrintCommand.getRleCmd(HalfBlack, 16, 2, 50, 0, false);
            // ESC a 0, GS v 1 0, 2 bytes a row, 2 rows, 8 data bytes: each row (1 x FF)(1 x 00).
            Assert.Equal(new byte[] { 0x1B, 0x61, 0x00, 0x1D, 0x76, 0x31, 0x00, 0x02, 0x00, 0x02, 0x00, 0x08, 0x00, 0x00, 0x00,
                0x01, 0xFF, 0x01, 0x00, 0x01, 0xFF, 0x01, 0x00 }, cmd);

            // A run of 300 black bytes in a row is split at 255.
            byte[] wide = MPosImagePrintCommand.getRleCmd(image(2400, 1, (x, y) => (0, 255)), 2400, 1, 50, -1, false);
            Assert.Equal(new byte[] { 0x04, 0x00, 0x00, 0x00, 0xFF, 0xFF, 0x2D, 0xFF }, wide.Skip(8).ToArray());
        }

        [Fact]
        public void Label_LDAndLRHeadersCarryPositionAndSize()
        {
            byte[] ld = MPosImagePrintCommand.getLabelLDCmd(HalfBlack, 10, 20, 16, 2, 50, false);
            Assert.Equal("LD10,20,2,2,", Encoding.ASCII.GetString(ld, 0, 12));
            Assert.Equal(new byte[] { 0xFF, 0x00, 0xFF, 0x00 }, ld.Skip(12).ToArray());

            byte[] lr = MPosImagePrintCommand.getLabelRleCmd(HalfBlack, 10, 20, 16, 2, 50, false);
            Assert.Equal("LR10,20,2,2,8,", Encoding.ASCII.GetString(lr, 0, 14));
            Assert.Equal(new byte[] { 0x01, 0xFF, 0x01, 0x00, 0x01, 0xFF, 0x01, 0x00 }, lr.Skip(14).ToArray());
        }

        [Fact]
        public void TooFewPixels_GiveNoCommand()
        {
            Assert.Null(MPosImagePrintCommand.getGSv0Cmd(new byte[4], 2, 1, 50, 0, false));
            Assert.Null(MPosImagePrintCommand.getLabelRleCmd(null, 0, 0, 1, 1, 50, false));
        }
    }
}
