// Stand-in for the Windows Runtime's Windows.UI.Xaml.Media.Imaging: WriteableBitmap (BGRA8
// premultiplied pixels in memory, loaded from a stream through the BitmapDecoder stand-in) and
// BitmapImage (only its source URI).
using System;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Graphics.Imaging;
using Windows.Storage.Streams;

namespace Windows.UI.Xaml.Media.Imaging
{
    public sealed class WriteableBitmap
    {
        byte[] _Pixels;

        public WriteableBitmap(int pixelWidth, int pixelHeight)
        {
            PixelWidth = pixelWidth;
            PixelHeight = pixelHeight;
            _Pixels = new byte[pixelWidth * pixelHeight * 4];
        }

        public int PixelWidth { get; private set; }

        public int PixelHeight { get; private set; }

        /// <summary>The pixels themselves (not a copy), BGRA8 premultiplied.</summary>
        public IBuffer PixelBuffer
        {
            get { return new Windows.Storage.Streams.Buffer(_Pixels); }
        }

        /// <summary>Decodes the stream, from its start, into the bitmap, which takes the image's size.</summary>
        public IAsyncAction SetSourceAsync(IRandomAccessStream streamSource)
        {
            return AsyncInfo.Run(async token =>
            {
                streamSource.Seek(0);
                BitmapDecoder decoder = await BitmapDecoder.CreateAsync(streamSource).AsTask(token);
                PixelDataProvider provider = await decoder.GetPixelDataAsync(BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied, new BitmapTransform(), ExifOrientationMode.RespectExifOrientation, ColorManagementMode.DoNotColorManage).AsTask(token);
                _Pixels = provider.DetachPixelData();
                PixelWidth = (int)decoder.OrientedPixelWidth;
                PixelHeight = (int)decoder.OrientedPixelHeight;
            });
        }
    }

    public sealed class BitmapImage
    {
        public BitmapImage()
        {
        }

        public BitmapImage(Uri uriSource)
        {
            UriSource = uriSource;
        }

        public Uri UriSource { get; set; }
    }
}
