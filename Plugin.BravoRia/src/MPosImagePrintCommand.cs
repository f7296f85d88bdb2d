using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
#if WINDOWS_UWP
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.UI.Xaml.Media.Imaging;
#endif

using Plugin.BravoRia.Abstractions;

namespace Plugin.BravoRia
{
    /// <summary>
    /// Builds the image commands of the POS printer and the label printer from BGRA8 pixels
    /// (straight alpha, 4 bytes a pixel, rows top to bottom), and round-trips a WriteableBitmap
    /// through a temporary image file.
    ///
    /// Rules shared by every builder:
    /// - A pixel is laid on white paper: its luminance Y = (299 R + 587 G + 114 B) / 1000 is
    ///   lightened by its transparency, Y' = 255 - (255 - Y) * A / 255.
    /// - brightness 0..100 (above 100 counts as 100) gives the threshold
    ///   T = ((100 - brightness) * 255 + 50) / 100, so 50 gives 128, 0 gives 255 and 100 gives 0.
    ///   A pixel prints a dot when Y' &lt; T: a higher brightness prints fewer dots.
    /// - With dithering, each pixel's error (Y' minus 0 for a dot, minus 255 for no dot) is spread
    ///   to the pixels not yet decided, Floyd-Steinberg: 7/16 right, 3/16 below left, 5/16 below,
    ///   1/16 below right.
    /// - A row is 8 dots a byte, the leftmost dot in the most significant bit, 1 = dot, padded
    ///   with 0 bits to whole bytes (widthBytes = (width + 7) / 8).
    ///
    /// Run-length rows (used by getRleCmd and getLabelRleCmd): each row of widthBytes bytes is
    /// written on its own as pairs (count, value), count 1..255, meaning count times the byte
    /// value; a row's counts add up to widthBytes.
    ///
    /// Commands:
    /// - getGSv0Cmd: [ESC a n] GS v 0 m xL xH yL yH d1...dk (1D 76 30 00, x = widthBytes, y = rows,
    ///   k = x * y), the ESC/POS raster bit image.
    /// - getRleCmd: [ESC a n] GS v 1 m xL xH yL yH n1 n2 n3 n4 d1...dn (1D 76 31 00): this
    ///   library's compressed raster. x = widthBytes, y = rows, n1..n4 = the number of data bytes
    ///   that follow (least significant first), the data being the run-length rows.
    /// - getLabelLDCmd: "LD" x "," y "," widthBytes "," height "," then widthBytes * height
    ///   raster bytes (numbers in ASCII decimal, x and y the position in dots).
    /// - getLabelRleCmd: "LR" x "," y "," widthBytes "," height "," length "," then length bytes
    ///   of run-length rows.
    /// The caller ends a label command with CR LF; the bytes before it are counted by the header,
    /// so raster bytes equal to CR or LF are data.
    /// </summary>
    internal static class MPosImagePrintCommand
    {
        internal static byte[] getGSv0Cmd(byte[] bgra, uint width, uint height, uint brightness, int alignment, bool isDithering)
        {
            MPosDebug.WriteLine("MPosImagePrintCommand getGSv0Cmd : START");

            int widthBytes;
            byte[] raster = getRaster(bgra, width, height, brightness, isDithering, out widthBytes);
            if (raster == null)
            {
                MPosDebug.WriteLine("MPosImagePrintCommand getGSv0Cmd : invalid image");
                MPosDebug.WriteLine("MPosImagePrintCommand getGSv0Cmd : END");
                return null;
            }

            List<byte> cmd = new List<byte>();
            cmd.AddRange(getAlignmentCmd(alignment));
            cmd.AddRange(new byte[] { 0x1D, 0x76, 0x30, 0x00,
                (byte)(widthBytes & 0xFF), (byte)(widthBytes >> 8), (byte)(height & 0xFF), (byte)(height >> 8) });
            cmd.AddRange(raster);

            MPosDebug.WriteLine("MPosImagePrintCommand getGSv0Cmd : END");
            return cmd.ToArray();
        }

        internal static byte[] getRleCmd(byte[] bgra, uint width, uint height, uint brightness, int alignment, bool isDithering)
        {
            MPosDebug.WriteLine("MPosImagePrintCommand getRleCmd : START");

            int widthBytes;
            byte[] raster = getRaster(bgra, width, height, brightness, isDithering, out widthBytes);
            if (raster == null)
            {
                MPosDebug.WriteLine("MPosImagePrintCommand getRleCmd : invalid image");
                MPosDebug.WriteLine("MPosImagePrintCommand getRleCmd : END");
                return null;
            }
            byte[] runs = getRleRows(raster, widthBytes, (int)height);

            List<byte> cmd = new List<byte>();
            cmd.AddRange(getAlignmentCmd(alignment));
            cmd.AddRange(new byte[] { 0x1D, 0x76, 0x31, 0x00,
                (byte)(widthBytes & 0xFF), (byte)(widthBytes >> 8), (byte)(height & 0xFF), (byte)(height >> 8) });
            cmd.AddRange(new byte[] { (byte)runs.Length, (byte)(runs.Length >> 8), (byte)(runs.Length >> 16), (byte)(runs.Length >> 24) });
            cmd.AddRange(runs);

            MPosDebug.WriteLine("MPosImagePrintCommand getRleCmd : raster = " + raster.Length + " bytes, compressed = " + runs.Length + " bytes");
            MPosDebug.WriteLine("MPosImagePrintCommand getRleCmd : END");
            return cmd.ToArray();
        }

        internal static byte[] getLabelLDCmd(byte[] bgra, uint x, uint y, uint width, uint height, uint brightness, bool isDithering)
        {
            MPosDebug.WriteLine("MPosImagePrintCommand getLabelLDCmd : START");

            int widthBytes;
            byte[] raster = getRaster(bgra, width, height, brightness, isDithering, out widthBytes);
            if (raster == null)
            {
                MPosDebug.WriteLine("MPosImagePrintCommand getLabelLDCmd : invalid image");
                MPosDebug.WriteLine("MPosImagePrintCommand getLabelLDCmd : END");
                return null;
            }

            List<byte> cmd = new List<byte>();
            cmd.AddRange(Encoding.ASCII.GetBytes("LD" + x + "," + y + "," + widthBytes + "," + height + ","));
            cmd.AddRange(raster);

            MPosDebug.WriteLine("MPosImagePrintCommand getLabelLDCmd : END");
            return cmd.ToArray();
        }

        internal static byte[] getLabelRleCmd(byte[] bgra, uint x, uint y, uint width, uint height, uint brightness, bool isDithering)
        {
            MPosDebug.WriteLine("MPosImagePrintCommand getLabelRleCmd : START");

            int widthBytes;
            byte[] raster = getRaster(bgra, width, height, brightness, isDithering, out widthBytes);
            if (raster == null)
            {
                MPosDebug.WriteLine("MPosImagePrintCommand getLabelRleCmd : invalid image");
                MPosDebug.WriteLine("MPosImagePrintCommand getLabelRleCmd : END");
                return null;
            }
            byte[] runs = getRleRows(raster, widthBytes, (int)height);

            List<byte> cmd = new List<byte>();
            cmd.AddRange(Encoding.ASCII.GetBytes("LR" + x + "," + y + "," + widthBytes + "," + height + "," + runs.Length + ","));
            cmd.AddRange(runs);

            MPosDebug.WriteLine("MPosImagePrintCommand getLabelRleCmd : END");
            return cmd.ToArray();
        }

        /// <summary>ESC a n for left (0), center (1) and right (2); nothing for any other value.</summary>
        static byte[] getAlignmentCmd(int alignment)
        {
            if (alignment < 0 || alignment > 2)
            {
                return new byte[0];
            }
            return new byte[] { 0x1B, 0x61, (byte)alignment };
        }

        /// <summary>
        /// The packed 1-bit rows of the image (see the class comment), or null when the pixels do
        /// not hold width x height BGRA pixels or a size does not fit the commands' 16 bits.
        /// </summary>
        static byte[] getRaster(byte[] bgra, uint width, uint height, uint brightness, bool isDithering, out int widthBytes)
        {
            widthBytes = (int)((width + 7) / 8);
            if (bgra == null || width == 0 || height == 0 || widthBytes > 0xFFFF || height > 0xFFFF
                || (ulong)bgra.Length < (ulong)width * height * 4)
            {
                return null;
            }

            int w = (int)width;
            int h = (int)height;
            int threshold = ((100 - (int)Math.Min(brightness, 100u)) * 255 + 50) / 100;

            int[] luminance = new int[w * h];
            for (int i = 0; i < luminance.Length; i++)
            {
                int b = bgra[i * 4];
                int g = bgra[i * 4 + 1];
                int r = bgra[i * 4 + 2];
                int a = bgra[i * 4 + 3];
                int lum = (299 * r + 587 * g + 114 * b) / 1000;
                luminance[i] = 255 - (255 - lum) * a / 255;
            }

            byte[] raster = new byte[widthBytes * h];
            for (int row = 0; row < h; row++)
            {
                for (int col = 0; col < w; col++)
                {
                    int i = row * w + col;
                    bool dot = luminance[i] < threshold;
                    if (dot)
                    {
                        raster[row * widthBytes + col / 8] |= (byte)(0x80 >> (col % 8));
                    }

                    if (isDithering)
                    {
                        int error = luminance[i] - (dot ? 0 : 255);
                        if (col + 1 < w)
                        {
                            luminance[i + 1] += error * 7 / 16;
                        }
                        if (row + 1 < h)
                        {
                            if (col > 0)
                            {
                                luminance[i + w - 1] += error * 3 / 16;
                            }
                            luminance[i + w] += error * 5 / 16;
                            if (col + 1 < w)
                            {
                                luminance[i + w + 1] += error / 16;
                            }
                        }
                    }
                }
            }
            return raster;
        }

        /// <summary>The run-length rows of a raster (see the class comment).</summary>
        static byte[] getRleRows(byte[] raster, int widthBytes, int height)
        {
            List<byte> runs = new List<byte>();
            for (int row = 0; row < height; row++)
            {
                int start = row * widthBytes;
                int col = 0;
                while (col < widthBytes)
                {
                    byte value = raster[start + col];
                    int count = 1;
                    while (col + count < widthBytes && count < 255 && raster[start + col + count] == value)
                    {
                        count++;
                    }
                    runs.Add((byte)count);
                    runs.Add(value);
                    col += count;
                }
            }
            return runs.ToArray();
        }

#if WINDOWS_UWP
        // The temporary file of the last writeableBitmapToStorageFile, removed by deleteTempImageFile.
        static StorageFile _TempImageFile = null;

        /// <summary>
        /// Encodes the bitmap with the encoder into a new file in the temporary folder. Returns null
        /// when the encoder is not available or fails (the file is then removed).
        /// </summary>
        internal static async Task<StorageFile> writeableBitmapToStorageFile(WriteableBitmap wb, Guid encoderId)
        {
            MPosDebug.WriteLine("MPosImagePrintCommand writeableBitmapToStorageFile : START");

            await deleteTempImageFile();

            StorageFile file = null;
            try
            {
                file = await ApplicationData.Current.TemporaryFolder.CreateFileAsync("MPosImage_" + Guid.NewGuid().ToString("N") + ".tmp", CreationCollisionOption.ReplaceExisting);
                _TempImageFile = file;

                using (IRandomAccessStream stream = await file.OpenAsync(FileAccessMode.ReadWrite))
                {
                    BitmapEncoder encoder = await BitmapEncoder.CreateAsync(encoderId, stream);
                    // A WriteableBitmap holds premultiplied BGRA8.
                    encoder.SetPixelData(BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied, (uint)wb.PixelWidth, (uint)wb.PixelHeight, 96, 96, wb.PixelBuffer.ToArray());
                    await encoder.FlushAsync();
                }
            }
            catch (Exception ex)
            {
                MPosDebug.WriteLine("MPosImagePrintCommand writeableBitmapToStorageFile : ex = " + ex.Message);

                await deleteTempImageFile();
                file = null;
            }

            MPosDebug.WriteLine("MPosImagePrintCommand writeableBitmapToStorageFile : END");
            return file;
        }

        /// <summary>
        /// Decodes the file with the decoder and returns its BGRA8 pixels (straight alpha), scaled
        /// to width with the aspect ratio kept (a width of 0 or less, such as -2, keeps the
        /// original size); size[0] and size[1] get the width and height. Returns null when the
        /// file cannot be decoded with that decoder. Errors opening the file go to the caller.
        /// </summary>
        internal static async Task<byte[]> getResizedPixelData(StorageFile file, Guid decoderId, int width, uint[] size)
        {
            MPosDebug.WriteLine("MPosImagePrintCommand getResizedPixelData : START");

            byte[] pixelData = null;
            using (IRandomAccessStream stream = await file.OpenAsync(FileAccessMode.Read))
            {
                try
                {
                    BitmapDecoder decoder = await BitmapDecoder.CreateAsync(decoderId, stream);

                    uint resizeWidth = decoder.PixelWidth;
                    uint resizeHeight = decoder.PixelHeight;
                    if (width > 0)
                    {
                        resizeWidth = (uint)width;
                        resizeHeight = Math.Max(1u, (uint)((ulong)decoder.PixelHeight * resizeWidth / decoder.PixelWidth));
                    }

                    MPosDebug.WriteLine("MPosImagePrintCommand getResizedPixelData : PixelWidth = " + decoder.PixelWidth + ", PixelHeight = " + decoder.PixelHeight);
                    MPosDebug.WriteLine("MPosImagePrintCommand getResizedPixelData : resizeWidth = " + resizeWidth + ", resizeHeight = " + resizeHeight);

                    BitmapTransform transform = new BitmapTransform
                    {
                        ScaledWidth = resizeWidth,
                        ScaledHeight = resizeHeight,
                        InterpolationMode = BitmapInterpolationMode.Linear
                    };
                    PixelDataProvider provider = await decoder.GetPixelDataAsync(
                        BitmapPixelFormat.Bgra8,
                        BitmapAlphaMode.Straight,
                        transform,
                        ExifOrientationMode.IgnoreExifOrientation,
                        ColorManagementMode.DoNotColorManage);

                    pixelData = provider.DetachPixelData();
                    size[0] = resizeWidth;
                    size[1] = resizeHeight;
                }
                catch (Exception ex)
                {
                    MPosDebug.WriteLine("MPosImagePrintCommand getResizedPixelData : ex = " + ex.Message);
                    pixelData = null;
                }
            }

            MPosDebug.WriteLine("MPosImagePrintCommand getResizedPixelData : END");
            return pixelData;
        }

        /// <summary>Removes the temporary file of the last writeableBitmapToStorageFile, if any.</summary>
        internal static async Task deleteTempImageFile()
        {
            StorageFile file = _TempImageFile;
            _TempImageFile = null;
            if (file == null)
            {
                return;
            }

            try
            {
                await file.DeleteAsync();
            }
            catch (Exception ex)
            {
                MPosDebug.WriteLine("MPosImagePrintCommand deleteTempImageFile : ex = " + ex.Message);
            }
        }
#endif
    }
}
