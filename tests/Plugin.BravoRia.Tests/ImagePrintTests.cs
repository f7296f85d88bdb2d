using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text;
using System.Threading.Tasks;
using Plugin.BravoRia.Abstractions;
using SkiaSharp;
using Windows.UI.Xaml.Media.Imaging;
using Xunit;

namespace Plugin.BravoRia.Tests
{
    /// <summary>
    /// Images and PDF on the POS printer (id 10) and the label printer (id 1) of the
    /// printer stand-in, in the gateway mode. Each image the stand-in received is decoded back to
    /// rows of '#' (dot) and '.', whole bytes wide.
    /// </summary>
    public class ImagePrintTests : IAsyncLifetime
    {
        // The test image, 20 x 6 pixels: '#' black, '.' white.
        static readonly string[] Picture =
        {
            "####............#...",
            "####............#...",
            "..####..........#...",
            "..####.......#######",
            "..........#.#.#.....",
            "#.#.#.#.#.#........#",
        };
        /// <summary>
        /// Width and Height must match Picture, since Dark and every file writer below index
        /// Picture as Width columns by Height rows.
        /// </summary>
        const int Width = 20;
        const int Height = 6;
        // The width that keeps the image's own size.
        const int Original = MPosExportWidthDefine.MPOS_BITMAP_ORIGINAL_SIZE;

        // What the printer gets for it: rows of 3 bytes.
        static readonly string[] Printed = Picture.Select(r => r.PadRight(24, '.')).ToArray();

        readonly PrinterStandIn.PrinterStandIn _printer = new PrinterStandIn.PrinterStandIn(port: 0);
        readonly string _dir = Directory.CreateTempSubdirectory("ImagePrintTests").FullName;
        /// <summary>
        /// The one device a test opened through Open; DisposeAsync closes it only if it is still
        /// open.
        /// </summary>
        MPosControllerDevices _device;

        public Task InitializeAsync()
        {
            return Task.CompletedTask;
        }

        public async Task DisposeAsync()
        {
            // The gateway link is shared until its last device closes.
            if (_device != null && _device.isOpen())
            {
                await _device.closeService();
            }
            _printer.Dispose();
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Call once per test before any print: it requires openService to return 0 for the device
        /// id (10 for POS, 1 for label) and clears the received bytes, so later checks see only the
        /// print's own commands.
        /// </summary>
        async Task<T> Open<T>(MPosDeviceType type, uint deviceId) where T : MPosControllerDevices
        {
            _device = MPosDeviceFactory.Current.createDevice(type);
            _device.selectInterface((int)MPosInterfaceType.NETWORK, "127.0.0.1:" + _printer.Port);
            _device.selectCommandMode((int)MPosCommandMode.BGATE);
            Assert.Equal(0, await _device.openService(deviceId, 3));
            _printer.ClearReceived();
            return (T)_device;
        }

        // Waits up to 5 s until what the device received is complete, and returns it.
        async Task<byte[]> Receive(int deviceId, Func<byte[], bool> complete)
        {
            // 100 tries with 50 ms pauses bound the wait to about 5 s; the last read is returned
            // even when complete never became true, so the following assertion shows what did
            // arrive.
            for (int i = 0; i < 100 && !complete(_printer.Received(deviceId)); i++)
            {
                await Task.Delay(50);
            }
            return _printer.Received(deviceId);
        }

        string WriteFile(string name, byte[] content)
        {
            string path = Path.Combine(_dir, name);
            File.WriteAllBytes(path, content);
            return path;
        }

        /// <summary>
        /// Maps a row-major pixel index to its Picture character: index 23 is row 23 / 20 = 1,
        /// column 23 % 20 = 3, which is '#'.
        /// </summary>
        static bool Dark(int pixel)
        {
            return Picture[pixel / Width][pixel % Width] == '#';
        }

        // The picture's pixels, BGRA8, opaque.
        static byte[] Pixels()
        {
            // Four bytes per pixel in B, G, R, A order, black 0,0,0,255 and white 255,255,255,255,
            // so the 120 pixels give 480 bytes.
            return Enumerable.Range(0, Width * Height).SelectMany(i => Dark(i) ? new byte[] { 0, 0, 0, 255 } : new byte[] { 255, 255, 255, 255 }).ToArray();
        }

        // The picture drawn into a WriteableBitmap, as an app does.
        static WriteableBitmap Bitmap()
        {
            WriteableBitmap bitmap = new WriteableBitmap(Width, Height);
            // Copies through the WindowsRuntime buffer extension; the 480 bytes exactly cover the
            // bitmap's 20 x 6 BGRA pixels.
            Pixels().CopyTo(bitmap.PixelBuffer);
            return bitmap;
        }

        // The picture as a PNG, JPEG, BMP (24 bits, written here) or GIF (written here) file.
        static byte[] ImageFile(string type)
        {
            if (type == "png" || type == "jpg")
            {
                // Every pixel is opaque, so premultiplied alpha leaves the colour bytes unchanged;
                // 100 is the highest encoder quality.
                using (SKImage image = SKImage.FromPixelCopy(new SKImageInfo(Width, Height, SKColorType.Bgra8888, SKAlphaType.Premul), Pixels()))
                using (SKData data = image.Encode(type == "png" ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Jpeg, 100))
                {
                    return data.ToArray();
                }
            }

            MemoryStream file = new MemoryStream();
            BinaryWriter w = new BinaryWriter(file);
            if (type == "bmp")
            {
                // Rows of 24-bit pixels are padded to a multiple of 4 bytes: (20 * 3 + 3) / 4 * 4
                // = 60, so here the padding added below is empty.
                int stride = (Width * 3 + 3) / 4 * 4;
                w.Write(Encoding.ASCII.GetBytes("BM"));
                // After "BM" come thirteen 32-bit little-endian values: file size 54 + 360, the
                // two reserved 16-bit fields as one zero, pixel offset 54, info header size 40,
                // width, height, planes 1 and 24 bits packed as 0x180001, no compression, image
                // size, two resolutions and zero palette counts.
                Array.ForEach(new[] { 54 + stride * Height, 0, 54, 40, Width, Height, 0x180001, 0, stride * Height, 2835, 2835, 0, 0 }, w.Write);
                // A positive height means rows are stored bottom-up, so the last Picture row is
                // written first.
                for (int y = Height - 1; y >= 0; y--)
                {
                    // Black becomes three 0 bytes and white three 255 bytes, then stride - 60
                    // padding bytes.
                    w.Write(Picture[y].SelectMany(c => Enumerable.Repeat(c == '#' ? (byte)0 : (byte)255, 3)).Concat(new byte[stride - Width * 3]).ToArray());
                }
                return file.ToArray();
            }

            // GIF: palette black, white; 3-bit LZW codes, where a clear code (4) before every two
            // pixels keeps the code size at 3 bits; end code 5. One sub-block (at most 255 bytes).
            w.Write(Encoding.ASCII.GetBytes("GIF89a"));
            // Logical screen 20 x 6 with flags 0x80 (a global table of two colours), background 0,
            // aspect 0; palette index 0 black and 1 white; an image descriptor 0x2C at 0,0 of 20 x
            // 6 with no local table; LZW minimum code size 2, which makes 4 the clear code and 5
            // the end code.
            w.Write(new byte[] { Width, 0, Height, 0, 0x80, 0, 0, 0, 0, 0, 255, 255, 255, 0x2C, 0, 0, 0, 0, Width, 0, Height, 0, 0, 2 });
            List<byte> packed = new List<byte>();
            // bits holds the bits not yet written and count how many there are; codes are packed
            // least significant bit first, as GIF requires.
            int bits = 0, count = 0;
            // Yields 4 before each even pixel index, then 0 for black or 1 for white, and finally
            // 5: 120 pixels, 60 clears and one end make 181 codes, 543 bits.
            foreach (int code in Enumerable.Range(0, Width * Height).SelectMany(i => (i % 2 == 0 ? new[] { 4 } : new int[0]).Append(Dark(i) ? 0 : 1)).Append(5))
            {
                bits |= code << count;
                // Whenever 8 or more bits are pending, the low byte goes out; the 543 bits give 67
                // full bytes here.
                for (count += 3; count >= 8; count -= 8, bits >>= 8)
                {
                    packed.Add((byte)bits);
                }
            }
            // Writes the last 7 bits as the 68th byte; 68 fits the single sub-block's length byte.
            packed.Add((byte)bits);
            w.Write((byte)packed.Count);
            w.Write(packed.ToArray());
            // A zero-length sub-block ends the image data, and 0x3B is the GIF trailer.
            w.Write(new byte[] { 0, 0x3B });
            return file.ToArray();
        }

        // A PDF of two pages of 72 x 36 points (96 x 48 dots at 96 dpi), page 1 black in its top
        // left quarter, page 2 in its bottom right quarter.
        static byte[] TwoPagePdf()
        {
            // {0} is the object number of the page's content stream: page objects 3 and 4 use
            // contents 5 and 6.
            string page = "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 72 36] /Contents {0} 0 R >>";
            // /Length must equal the stream text: "0 0 0 rg " (9) + a 10-character rectangle + "
            // re f" (5) = 24, and both rectangles used are 10 characters.
            string content = "<< /Length 24 >>\nstream\n0 0 0 rg {0} re f\nendstream";
            // Objects are numbered 1 to 6 in array order. PDF y runs upward, so the rectangle at x
            // 0, y 18, 36 x 18 fills the top left quarter of the 72 x 36 page, and the one at x
            // 36, y 0 fills the bottom right quarter.
            string[] objects =
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R 4 0 R] /Count 2 >>",
                string.Format(page, 5), string.Format(page, 6),
                string.Format(content, "0 18 36 18"), string.Format(content, "36 0 36 18"),
            };
            StringBuilder pdf = new StringBuilder("%PDF-1.4\n");
            // Seven entries: the free object 0, then one per object, each exactly 20 bytes
            // including the space before "\n".
            StringBuilder xref = new StringBuilder("xref\n0 7\n0000000000 65535 f \n");
            for (int i = 0; i < objects.Length; i++)
            {
                // Each object's offset is the PDF's length before the object is appended; ASCII
                // makes the character count equal the byte offset.
                xref.Append(pdf.Length.ToString("D10")).Append(" 00000 n \n");
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            // startxref must point at the "xref" keyword, so its offset is taken before the table
            // is appended.
            int start = pdf.Length;
            pdf.Append(xref).Append("trailer\n<< /Size 7 /Root 1 0 R >>\nstartxref\n").Append(start).Append("\n%%EOF\n");
            return Encoding.ASCII.GetBytes(pdf.ToString());
        }

        static string[] Quarter(bool topLeft)
        {
            // 48 rows of 96 dots (12 whole bytes). For page 1 the top 24 rows have their left 48
            // dots black; for page 2 the bottom 24 rows have their right 48 dots black.
            return Enumerable.Range(0, 48).Select(y => topLeft
                ? (y < 24 ? new string('#', 48) + new string('.', 48) : new string('.', 96))
                : (y < 24 ? new string('.', 96) : new string('.', 48) + new string('#', 48))).ToArray();
        }

        static string[] Rows(byte[] raster, int widthBytes, int height)
        {
            // Bit 7 of each byte is the leftmost dot, so row bytes F0 00 00 become "####" followed
            // by twenty '.'; raster must hold widthBytes * height bytes.
            return Enumerable.Range(0, height).Select(y => new string(Enumerable.Range(0, widthBytes * 8)
                .Select(x => (raster[y * widthBytes + x / 8] & (0x80 >> (x % 8))) != 0 ? '#' : '.').ToArray())).ToArray();
        }

        // Run-length rows: pairs (count, value).
        static byte[] Unpack(byte[] runs)
        {
            // Each pair repeats its second byte as many times as its first says: 02 FF 01 00
            // becomes FF FF 00. An odd trailing byte is ignored.
            return Enumerable.Range(0, runs.Length / 2).SelectMany(i => Enumerable.Repeat(runs[i * 2 + 1], runs[i * 2])).ToArray();
        }

        // The images of the complete GS v 0 (raster) and GS v 1 (run-length) commands in the bytes.
        static List<string[]> PosImages(byte[] data)
        {
            List<string[]> images = new List<string[]>();
            // A match needs the 8-byte GS v header: 1D 76, m 0x30 or 0x31, a mode byte of 0, then
            // width in bytes and height, each 16-bit little-endian.
            for (int i = 0; i + 8 <= data.Length; i++)
            {
                if (data[i] != 0x1D || data[i + 1] != 0x76 || (data[i + 2] != 0x30 && data[i + 2] != 0x31) || data[i + 3] != 0)
                {
                    continue;
                }
                int widthBytes = data[i + 4] | data[i + 5] << 8;
                int height = data[i + 6] | data[i + 7] << 8;
                bool runLength = data[i + 2] == 0x31;
                // The run-length form has a 32-bit length at offset 8 and its runs from offset 12;
                // the raster body starts at offset 8 and is widthBytes * height long.
                int start = i + (runLength ? 12 : 8);
                // When the 4 length bytes have not all arrived, int.MaxValue forces the break
                // below; the long sum keeps start + length from overflowing.
                int length = runLength ? (start <= data.Length ? BitConverter.ToInt32(data, i + 8) : int.MaxValue) : widthBytes * height;
                // A command whose body is still incomplete ends the scan, so Receive's check fails
                // and it polls again.
                if (start + (long)length > data.Length)
                {
                    break;
                }
                byte[] body = data.Skip(start).Take(length).ToArray();
                images.Add(Rows(runLength ? Unpack(body) : body, widthBytes, height));
                // Skips past the body so that image bytes which happen to look like 1D 76 are not
                // read as another command.
                i = start + length - 1;
            }
            return images;
        }

        // The image of the label command "LD x,y,widthBytes,height," raster or
        // "LR x,y,widthBytes,height,length," runs, ended by CR LF; null while it is incomplete.
        static string[] LabelImage(byte[] data)
        {
            // Latin1 maps each byte to one character, so character positions equal byte offsets;
            // commas inside the binary body only add fields after the header.
            string[] fields = Encoding.Latin1.GetString(data).Split(',');
            bool runLength = fields[0].StartsWith("LR");
            // The raster header has four comma-ended fields (command with x, then y, width bytes,
            // height); the run-length header adds a fifth for the body length. Only more fields
            // than that show the header's last comma has arrived.
            int start = runLength ? 5 : 4;
            if (fields.Length <= start)
            {
                return null;
            }
            int widthBytes = int.Parse(fields[2]), height = int.Parse(fields[3]);
            int length = runLength ? int.Parse(fields[4]) : widthBytes * height;
            // Converts the field count into the body's byte offset: "LD10,20,3,6" is 11
            // characters, so that body starts at 12.
            start = string.Join(",", fields.Take(start)).Length + 1;
            // Only an exact length ending in CR LF counts as complete: a 3 x 6 raster is 18 bytes,
            // so "LD10,20,3,6," needs 12 + 18 + 2 = 32 bytes.
            if (data.Length != start + length + 2 || data[data.Length - 2] != 0x0D || data[data.Length - 1] != 0x0A)
            {
                return null;
            }
            byte[] body = data.Skip(start).Take(length).ToArray();
            return Rows(runLength ? Unpack(body) : body, widthBytes, height);
        }

        [Theory]
        [InlineData("png")]
        [InlineData("jpg")]
        [InlineData("bmp")]
        [InlineData("gif")]
        public async Task Pos_PrintBitmapFile_RasterDecodesBackToThePicture(string type)
        {
            var pos = await Open<MPosControllerPrinter>(MPosDeviceType.POS_PRINTER, 10);
            string path = WriteFile("picture." + type, ImageFile(type));

            Assert.Equal(0, await pos.printBitmap(path, Original, 1, 50, false, false));

            byte[] received = await Receive(10, d => PosImages(d).Count > 0);
            // Besides ESC a 1 (centred justification), the bytes must contain GS v 0 with mode 0,
            // 3 bytes wide and 6 high, followed by the first body byte F0, which is the top row's
            // "####....".
            Assert.Contains("1B-61-01-1D-76-30-00-03-00-06-00-F0", BitConverter.ToString(received));
            Assert.Equal(Printed, Assert.Single(PosImages(received)));
        }

        [Fact]
        public async Task Pos_PrintBitmapObjectsAndBase64_DecodeBackToThePicture()
        {
            var pos = await Open<MPosControllerPrinter>(MPosDeviceType.POS_PRINTER, 10);
            string png = WriteFile("picture.png", ImageFile("png"));
            string base64 = Convert.ToBase64String(File.ReadAllBytes(png));
            // Each call prints the same picture from a different input (a WriteableBitmap, a
            // BitmapImage of the PNG file, Base64 PNG), with the last two flags in both orders;
            // PosImages accepts both raster and run-length results.
            var prints = new Func<Task<int>>[]
            {
                () => pos.printBitmap(Bitmap(), Original, 0, 50, true, false),
                () => pos.printBitmap(new BitmapImage(new Uri(png)), Original, 0, 50, false, true),
                () => pos.printBitmapWithBase64(base64, Original, 0, 50, false, true),
                () => pos.printBitmapWithBase64(base64, Original, 0, 50, true, false),
            };
            foreach (var print in prints)
            {
                // Clearing before each call makes Assert.Single see only that call's image.
                _printer.ClearReceived();
                Assert.Equal(0, await print());
                Assert.Equal(Printed, Assert.Single(PosImages(await Receive(10, d => PosImages(d).Count > 0))));
            }

            // A width scales the image, its height keeping the aspect ratio.
            _printer.ClearReceived();
            Assert.Equal(0, await pos.printBitmapWithBase64(base64, 40, 0, 50, false, false));
            // Width 40 doubles the 20 dots, so each dot becomes two and each row appears twice: 12
            // rows of 40 dots, which is 5 whole bytes. Take(Width) first drops Printed's padding.
            string[] twice = Printed.SelectMany(r => Enumerable.Repeat(string.Concat(r.Take(Width).Select(c => new string(c, 2))), 2)).ToArray();
            Assert.Equal(twice, Assert.Single(PosImages(await Receive(10, d => PosImages(d).Count > 0))));
        }

        [Fact]
        public async Task Pos_PrintPdfFile_PrintsEachPageOfTheRange()
        {
            var pos = await Open<MPosControllerPrinter>(MPosDeviceType.POS_PRINTER, 10);
            string pdf = WriteFile("two pages.pdf", TwoPagePdf());

            Assert.Equal(0, await pos.printPdfFile(pdf, Original, 0, 50, false, false));
            // With no range given, both pages arrive as two images in page order.
            Assert.Equal(new[] { Quarter(true), Quarter(false) }, PosImages(await Receive(10, d => PosImages(d).Count >= 2)));

            // The range counts pages from 0: 1..1 is the second page alone.
            _printer.ClearReceived();
            Assert.Equal(0, await pos.printPdfFile(pdf, Original, 0, 50, false, true, 1, 1));
            Assert.Equal(new[] { Quarter(false) }, PosImages(await Receive(10, d => PosImages(d).Count >= 1)));
        }

        [Fact]
        public async Task Pos_BadFileWidthOrBase64_GiveTheirCodes()
        {
            var pos = await Open<MPosControllerPrinter>(MPosDeviceType.POS_PRINTER, 10);
            string png = WriteFile("picture.png", ImageFile("png"));

            // An unsupported extension throws rather than returning a code; the following cases
            // return 1004 for an unusable object or width 0, 1008 for a missing file and 5003 for
            // bad Base64.
            Exception unsupported = await Assert.ThrowsAsync<Exception>(() => pos.printBitmap(Path.Combine(_dir, "picture.tif"), Original, 0, 50, false, false));
            Assert.Equal("NOT SUPPORTED IMAGE TYPE", unsupported.Message);
            Assert.Equal(1004, await pos.printBitmap(new object(), Original, 0, 50, false, false));
            Assert.Equal(1008, await pos.printBitmap(Path.Combine(_dir, "missing.png"), Original, 0, 50, false, false));
            Assert.Equal(1008, await pos.printPdfFile(Path.Combine(_dir, "missing.pdf"), Original, 0, 50, false, false));
            Assert.Equal(1004, await pos.printBitmap(png, 0, 0, 50, false, false));
            Assert.Equal(1004, await pos.printBitmap(Bitmap(), 0, 0, 50, false, false));
            Assert.Equal(5003, await pos.printBitmapWithBase64("not Base64!", Original, 0, 50, false, false));
            // None of the failed calls may have produced an image command.
            Assert.Empty(PosImages(_printer.Received(10)));
        }

        [Fact]
        public async Task Label_DrawImage_File_Base64_DecodeBackToThePicture()
        {
            var label = await Open<MPosControllerLabelPrinter>(MPosDeviceType.LABEL_PRINTER, 1);
            string png = WriteFile("picture.png", ImageFile("png"));
            string base64 = Convert.ToBase64String(File.ReadAllBytes(png));
            // The expected header shows the body form: the four-argument drawImage and the calls
            // whose last flag is true send runs (LR), the others raster (LD); "3,6" is the
            // picture's width in bytes and its height.
            var draws = new (Func<Task<int>> draw, string header)[]
            {
                (() => label.drawImage(Bitmap(), 10, 20, Original), "LR10,20,3,6,"),
                (() => label.drawImage(Bitmap(), 10, 20, Original, 50, false, false), "LD10,20,3,6,"),
                (() => label.drawImageFile(png, 0, 5, Original, 50, true, false), "LD0,5,3,6,"),
                (() => label.drawImageFile(png, 0, 5, Original, 50, false, true), "LR0,5,3,6,"),
                (() => label.drawImageWithBase64(base64, 7, 8, Original, 50, false, true), "LR7,8,3,6,"),
                (() => label.drawImageWithBase64(base64, 7, 8, Original, 50, true, false), "LD7,8,3,6,"),
            };
            foreach (var (draw, header) in draws)
            {
                _printer.ClearReceived();
                Assert.Equal(0, await draw());
                byte[] received = await Receive(1, d => LabelImage(d) != null);
                Assert.StartsWith(header, Encoding.Latin1.GetString(received));
                Assert.Equal(Printed, LabelImage(received));
            }
        }

        [Fact]
        public async Task Label_BadFileWidthOrBase64_GiveTheirCodes()
        {
            var label = await Open<MPosControllerLabelPrinter>(MPosDeviceType.LABEL_PRINTER, 1);
            string png = WriteFile("picture.png", ImageFile("png"));

            // Unlike the POS printer, a missing file throws FileNotFoundException here, and bad
            // Base64 returns 1000.
            Exception unsupported = await Assert.ThrowsAsync<Exception>(() => label.drawImageFile(Path.Combine(_dir, "picture.tif"), 0, 0, Original));
            Assert.Equal("NOT SUPPORTED IMAGE TYPE", unsupported.Message);
            await Assert.ThrowsAsync<FileNotFoundException>(() => label.drawImageFile(Path.Combine(_dir, "missing.png"), 0, 0, Original));
            Assert.Equal(1004, await label.drawImage(new object(), 0, 0, Original));
            Assert.Equal(1004, await label.drawImage(Bitmap(), 0, 0, 0));
            Assert.Equal(1004, await label.drawImageFile(png, 0, 0, 0));
            Assert.Equal(1000, await label.drawImageWithBase64("not Base64!", 0, 0, Original));
            // Nothing at all may have reached device 1.
            Assert.Empty(_printer.Received(1));
        }
    }
}
