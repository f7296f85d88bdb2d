// Stand-in for the Windows Runtime's Windows.Graphics.Imaging: BitmapDecoder, BitmapEncoder,
// BitmapTransform, PixelDataProvider and SoftwareBitmap over SkiaSharp. Pixels are BGRA8. A
// format that SkiaSharp cannot decode or encode (TIFF, JPEG XR, and whatever else its build
// lacks) fails with WINCODEC_ERR_COMPONENTNOTFOUND (0x88982F50), as a missing codec does.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using SkiaSharp;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Graphics.Imaging
{
    public enum BitmapPixelFormat
    {
        Bgra8 = 87,
    }

    public enum BitmapAlphaMode
    {
        Premultiplied = 0,
        Straight = 1,
    }

    public enum ExifOrientationMode
    {
        IgnoreExifOrientation = 0,
        RespectExifOrientation = 1,
    }

    public enum ColorManagementMode
    {
        DoNotColorManage = 0,
    }

    public enum BitmapInterpolationMode
    {
        NearestNeighbor = 0,
        Linear = 1,
    }

    public sealed class BitmapTransform
    {
        /// <summary>0 keeps the source width.</summary>
        public uint ScaledWidth { get; set; }

        /// <summary>0 keeps the source height.</summary>
        public uint ScaledHeight { get; set; }

        public BitmapInterpolationMode InterpolationMode { get; set; }
    }

    public sealed class PixelDataProvider
    {
        readonly byte[] _Pixels;

        internal PixelDataProvider(byte[] pixels)
        {
            _Pixels = pixels;
        }

        public byte[] DetachPixelData()
        {
            return _Pixels;
        }
    }

    public sealed class SoftwareBitmap
    {
        internal SoftwareBitmap(int pixelWidth, int pixelHeight)
        {
            PixelWidth = pixelWidth;
            PixelHeight = pixelHeight;
        }

        public int PixelWidth { get; }

        public int PixelHeight { get; }
    }

    static class Codecs
    {
        internal static COMException componentNotFound()
        {
            return new COMException("The component cannot be found.", unchecked((int)0x88982F50));
        }
    }

    public sealed class BitmapDecoder
    {
        public static Guid BmpDecoderId { get; } = new Guid("5de6bc2f-d830-4d90-bcd2-31d7d8d18d00");
        public static Guid PngDecoderId { get; } = new Guid("a6842ac2-b178-450f-b7ca-e5d0d6717df9");
        public static Guid JpegDecoderId { get; } = new Guid("d688ae9b-cabb-4348-9a1a-345bcaa23f2b");
        public static Guid GifDecoderId { get; } = new Guid("b0b01851-01e3-4359-9322-4cb2e40de0c0");
        public static Guid TiffDecoderId { get; } = new Guid("c067bd50-9349-4f82-8f49-62a85d94bda8");
        public static Guid JpegXRDecoderId { get; } = new Guid("b22cd09d-11a2-4bbf-a481-e36d0ade24f9");

        static readonly Dictionary<Guid, SKEncodedImageFormat> _Formats = new Dictionary<Guid, SKEncodedImageFormat>
        {
            { BmpDecoderId, SKEncodedImageFormat.Bmp },
            { PngDecoderId, SKEncodedImageFormat.Png },
            { JpegDecoderId, SKEncodedImageFormat.Jpeg },
            { GifDecoderId, SKEncodedImageFormat.Gif },
        };

        readonly byte[] _Data;

        readonly SKEncodedOrigin _Origin;

        BitmapDecoder(byte[] data, SKCodec codec)
        {
            _Data = data;
            _Origin = codec.EncodedOrigin;
            PixelWidth = (uint)codec.Info.Width;
            PixelHeight = (uint)codec.Info.Height;
        }

        public uint PixelWidth { get; }

        public uint PixelHeight { get; }

        public uint OrientedPixelWidth
        {
            get { return isTransposed(_Origin) ? PixelHeight : PixelWidth; }
        }

        public uint OrientedPixelHeight
        {
            get { return isTransposed(_Origin) ? PixelWidth : PixelHeight; }
        }

        /// <summary>
        /// Reads the image from the stream's current position to its end, as Windows does (a
        /// stream just written to is sought back first), and finds its format.
        /// </summary>
        public static IAsyncOperation<BitmapDecoder> CreateAsync(IRandomAccessStream stream)
        {
            return create(null, stream);
        }

        /// <summary>The stream must hold the decoder's format.</summary>
        public static IAsyncOperation<BitmapDecoder> CreateAsync(Guid decoderId, IRandomAccessStream stream)
        {
            if (!_Formats.ContainsKey(decoderId))
            {
                throw Codecs.componentNotFound();
            }
            return create(_Formats[decoderId], stream);
        }

        static IAsyncOperation<BitmapDecoder> create(SKEncodedImageFormat? format, IRandomAccessStream stream)
        {
            ulong start = stream.Position;
            return AsyncInfo.Run(async token =>
            {
                uint size = (uint)(stream.Size - start);
                IBuffer buffer = await stream.GetInputStreamAt(start).ReadAsync(new Windows.Storage.Streams.Buffer(size), size, InputStreamOptions.None).AsTask(token);
                byte[] data = buffer.ToArray();
                using (SKCodec codec = SKCodec.Create(SKData.CreateCopy(data)))
                {
                    if (codec == null || (format != null && codec.EncodedFormat != format))
                    {
                        throw Codecs.componentNotFound();
                    }
                    return new BitmapDecoder(data, codec);
                }
            });
        }

        public IAsyncOperation<PixelDataProvider> GetPixelDataAsync(BitmapPixelFormat pixelFormat, BitmapAlphaMode alphaMode, BitmapTransform transform, ExifOrientationMode exifOrientationMode, ColorManagementMode colorManagementMode)
        {
            return AsyncInfo.Run(token =>
            {
                // pixelFormat and colorManagementMode are never read, so the pixels always come as
                // BGRA8 without color management, whereas the Windows decoder converts to the
                // format asked for.
                using (SKBitmap bitmap = decode(alphaMode, transform, exifOrientationMode))
                {
                    return Task.FromResult(new PixelDataProvider(bitmap.Bytes));
                }
            });
        }

        public IAsyncOperation<SoftwareBitmap> GetSoftwareBitmapAsync()
        {
            return GetSoftwareBitmapAsync(BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied, new BitmapTransform(), ExifOrientationMode.IgnoreExifOrientation, ColorManagementMode.DoNotColorManage);
        }

        public IAsyncOperation<SoftwareBitmap> GetSoftwareBitmapAsync(BitmapPixelFormat pixelFormat, BitmapAlphaMode alphaMode, BitmapTransform transform, ExifOrientationMode exifOrientationMode, ColorManagementMode colorManagementMode)
        {
            return AsyncInfo.Run(token =>
            {
                using (SKBitmap bitmap = decode(alphaMode, transform, exifOrientationMode))
                {
                    // The bitmap holds only its width and height: the decoded pixels are dropped
                    // and no pixel format or alpha mode is kept, unlike a Windows SoftwareBitmap,
                    // which carries its pixel data.
                    return Task.FromResult(new SoftwareBitmap(bitmap.Width, bitmap.Height));
                }
            });
        }

        /// <summary>Decodes to BGRA8, turns by the EXIF orientation when asked, then scales.</summary>
        SKBitmap decode(BitmapAlphaMode alphaMode, BitmapTransform transform, ExifOrientationMode exifOrientationMode)
        {
            SKAlphaType alphaType = alphaMode == BitmapAlphaMode.Premultiplied ? SKAlphaType.Premul : SKAlphaType.Unpremul;
            SKBitmap bitmap;
            using (SKCodec codec = SKCodec.Create(SKData.CreateCopy(_Data)))
            {
                SKImageInfo info = new SKImageInfo(codec.Info.Width, codec.Info.Height, SKColorType.Bgra8888, alphaType);
                bitmap = new SKBitmap(info);
                SKCodecResult result = codec.GetPixels(info, bitmap.GetPixels());
                if (result != SKCodecResult.Success && result != SKCodecResult.IncompleteInput)
                {
                    bitmap.Dispose();
                    throw new COMException("The image cannot be decoded: " + result, unchecked((int)0x88982F61));
                }
            }

            if (exifOrientationMode == ExifOrientationMode.RespectExifOrientation && _Origin != SKEncodedOrigin.TopLeft)
            {
                SKBitmap oriented = orient(bitmap, _Origin);
                bitmap.Dispose();
                bitmap = oriented;
            }

            int width = transform.ScaledWidth == 0 ? bitmap.Width : (int)transform.ScaledWidth;
            int height = transform.ScaledHeight == 0 ? bitmap.Height : (int)transform.ScaledHeight;
            if (width != bitmap.Width || height != bitmap.Height)
            {
                SKFilterMode filter = transform.InterpolationMode == BitmapInterpolationMode.Linear ? SKFilterMode.Linear : SKFilterMode.Nearest;
                SKBitmap scaled = bitmap.Resize(new SKImageInfo(width, height, SKColorType.Bgra8888, alphaType), new SKSamplingOptions(filter));
                bitmap.Dispose();
                bitmap = scaled;
            }
            return bitmap;
        }

        static bool isTransposed(SKEncodedOrigin origin)
        {
            return origin == SKEncodedOrigin.LeftTop || origin == SKEncodedOrigin.RightTop
                || origin == SKEncodedOrigin.RightBottom || origin == SKEncodedOrigin.LeftBottom;
        }

        /// <summary>Moves each pixel to where the EXIF orientation says the top-left view has it.</summary>
        static SKBitmap orient(SKBitmap source, SKEncodedOrigin origin)
        {
            int w = source.Width;
            int h = source.Height;
            bool transposed = isTransposed(origin);
            SKBitmap target = new SKBitmap(new SKImageInfo(transposed ? h : w, transposed ? w : h, source.ColorType, source.AlphaType));
            Span<uint> from = MemoryMarshal.Cast<byte, uint>(source.GetPixelSpan());
            Span<uint> to = MemoryMarshal.Cast<byte, uint>(target.GetPixelSpan());
            int targetWidth = target.Width;
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    int tx, ty;
                    switch (origin)
                    {
                        case SKEncodedOrigin.TopRight: tx = w - 1 - x; ty = y; break;
                        case SKEncodedOrigin.BottomRight: tx = w - 1 - x; ty = h - 1 - y; break;
                        case SKEncodedOrigin.BottomLeft: tx = x; ty = h - 1 - y; break;
                        case SKEncodedOrigin.LeftTop: tx = y; ty = x; break;
                        case SKEncodedOrigin.RightTop: tx = h - 1 - y; ty = x; break;
                        case SKEncodedOrigin.RightBottom: tx = h - 1 - y; ty = w - 1 - x; break;
                        case SKEncodedOrigin.LeftBottom: tx = y; ty = w - 1 - x; break;
                        default: tx = x; ty = y; break;
                    }
                    to[ty * targetWidth + tx] = from[y * w + x];
                }
            }
            return target;
        }
    }

    public sealed class BitmapEncoder
    {
        public static Guid BmpEncoderId { get; } = new Guid("d541c8d1-0304-44de-9d08-bbe30923b196");
        public static Guid PngEncoderId { get; } = new Guid("3f2845ae-8561-47d5-90d8-fb8f1ba10db6");
        public static Guid JpegEncoderId { get; } = new Guid("25d60779-a933-4091-b770-dcb683e6ef2f");
        public static Guid GifEncoderId { get; } = new Guid("1bbf310d-92ff-4904-81c0-ea963d51f6d7");
        public static Guid TiffEncoderId { get; } = new Guid("59f64ea8-637a-4155-8ab9-38e027a1041f");
        public static Guid JpegXREncoderId { get; } = new Guid("9513e097-c469-45ba-abf2-1ff0c6ad42a0");

        static readonly Dictionary<Guid, SKEncodedImageFormat> _Formats = new Dictionary<Guid, SKEncodedImageFormat>
        {
            { BmpEncoderId, SKEncodedImageFormat.Bmp },
            { PngEncoderId, SKEncodedImageFormat.Png },
            { JpegEncoderId, SKEncodedImageFormat.Jpeg },
            { GifEncoderId, SKEncodedImageFormat.Gif },
        };

        readonly SKEncodedImageFormat _Format;

        readonly IRandomAccessStream _Stream;

        SKImageInfo _Info;

        byte[] _Pixels;

        BitmapEncoder(SKEncodedImageFormat format, IRandomAccessStream stream)
        {
            _Format = format;
            _Stream = stream;
        }

        public static IAsyncOperation<BitmapEncoder> CreateAsync(Guid encoderId, IRandomAccessStream stream)
        {
            if (!_Formats.ContainsKey(encoderId))
            {
                throw Codecs.componentNotFound();
            }
            return AsyncInfo.Run(token => Task.FromResult(new BitmapEncoder(_Formats[encoderId], stream)));
        }

        public void SetPixelData(BitmapPixelFormat pixelFormat, BitmapAlphaMode alphaMode, uint width, uint height, double dpiX, double dpiY, byte[] pixels)
        {
            // pixelFormat is never read, so the bytes are always taken as BGRA8, and dpiX and dpiY
            // are ignored, so no resolution is written to the file as the Windows encoder does.
            _Info = new SKImageInfo((int)width, (int)height, SKColorType.Bgra8888, alphaMode == BitmapAlphaMode.Premultiplied ? SKAlphaType.Premul : SKAlphaType.Unpremul);
            _Pixels = pixels;
        }

        /// <summary>Encodes the pixels into the stream; fails when SkiaSharp cannot encode the format.</summary>
        public IAsyncAction FlushAsync()
        {
            return AsyncInfo.Run(async token =>
            {
                byte[] encoded;
                using (SKImage image = SKImage.FromPixelCopy(_Info, _Pixels))
                using (SKData data = image.Encode(_Format, 100))
                {
                    if (data == null)
                    {
                        throw Codecs.componentNotFound();
                    }
                    encoded = data.ToArray();
                }
                await _Stream.WriteAsync(new Windows.Storage.Streams.Buffer(encoded)).AsTask(token);
                await _Stream.FlushAsync().AsTask(token);
            });
        }
    }
}
