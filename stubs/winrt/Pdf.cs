// Stand-in for the Windows Runtime's Windows.Data.Pdf: PdfDocument and PdfPage over PDFtoImage
// (PDFium). Page sizes are in device-independent pixels (1/96 inch), and a page renders at that
// size, 96 dots per inch, as PNG.
using System;
using System.IO;
using System.Threading.Tasks;
using PDFtoImage;
using Windows.Foundation;
using Windows.Storage;
using Windows.Storage.Streams;

// PDFtoImage names the platforms PDFium ships for (Linux, Windows, macOS, ...); these are the ones this runs on.
#pragma warning disable CA1416

namespace Windows.Data.Pdf
{
    public sealed class PdfDocument
    {
        readonly byte[] _Data;

        PdfDocument(byte[] data)
        {
            _Data = data;
            PageCount = (uint)Conversion.GetPageCount(data);
        }

        public uint PageCount { get; }

        public static IAsyncOperation<PdfDocument> LoadFromFileAsync(StorageFile file)
        {
            return AsyncInfo.Run(async token => new PdfDocument(await File.ReadAllBytesAsync(file.Path, token)));
        }

        public PdfPage GetPage(uint pageIndex)
        {
            if (pageIndex >= PageCount)
            {
                throw new ArgumentOutOfRangeException(nameof(pageIndex));
            }
            return new PdfPage(_Data, pageIndex);
        }
    }

    public sealed class PdfPage : IDisposable
    {
        const int Dpi = 96;

        readonly byte[] _Data;

        internal PdfPage(byte[] data, uint index)
        {
            _Data = data;
            Index = index;
            System.Drawing.SizeF points = Conversion.GetPageSize(data, (int)index);
            Size = new Size(points.Width * Dpi / 72.0, points.Height * Dpi / 72.0);
        }

        public uint Index { get; }

        /// <summary>The page holds no native resource here.</summary>
        public void Dispose()
        {
        }

        public Size Size { get; }

        /// <summary>Writes the page as a PNG image into the stream.</summary>
        public IAsyncAction RenderToStreamAsync(IRandomAccessStream outputStream)
        {
            return AsyncInfo.Run(async token =>
            {
                byte[] png;
                using (MemoryStream image = new MemoryStream())
                {
                    Conversion.SavePng(image, _Data, (int)Index, options: new RenderOptions(Dpi: Dpi));
                    png = image.ToArray();
                }
                await outputStream.WriteAsync(new Windows.Storage.Streams.Buffer(png)).AsTask(token);
            });
        }
    }
}
