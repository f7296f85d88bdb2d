namespace Plugin.BravoRia
{
    using System;
    using System.Threading.Tasks;
    using Plugin.BravoRia.Abstractions;
#if NETFX_CORE
    using Windows.UI.Xaml.Media.Imaging;
#if WINDOWS_UWP
    using global::Windows.Foundation;
    using global::Windows.Graphics.Imaging;
    using global::Windows.Storage;
    using global::Windows.Storage.Streams;
#endif
#endif

    internal partial class MPosDevicePrinterImplementation : MPosControllerPrinter, MPosControllerDevices
    {
        public async Task<int> printBitmap(Object platformImage, int width, int alignment, int brightness, bool isDithering, bool isCompress)
        {
            MPosDebug.WriteLine("PrinterImplementation printBitmap : START");
            MPosDebug.WriteLine("PrinterImplementation printBitmap : width = " + width + ", alignment = " + alignment + ", brightness = " + brightness);
            MPosDebug.WriteLine("PrinterImplementation printBitmap : isDithering = " + isDithering + ", isCompress = " + isCompress);
            if (IsOpen == false || _MPosConnection == null)
            {
                MPosDebug.WriteLine("PrinterImplementation printBitmap : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("PrinterImplementation printBitmap : END");
                return MPosResult.MPOS_FAIL_NO_OPEN;
            }
            if (width == 0)
            {
                MPosDebug.WriteLine("PrinterImplementation printBitmap : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("PrinterImplementation printBitmap : END");
                return MPosResult.MPOS_FAIL_INVALID_PARAMETER;
            }

            if ((platformImage is BitmapImage) == false
                && (platformImage is WriteableBitmap) == false)
            {
                MPosDebug.WriteLine("PrinterImplementation printBitmap : Type not supported");
                MPosDebug.WriteLine("PrinterImplementation printBitmap : END");
                return MPosResult.MPOS_FAIL_INVALID_PARAMETER;
            }

            int writtenBytes = 0;
            byte[] printImageData = null;
            try
            {
                if (platformImage is WriteableBitmap)
                {
                    printImageData = await getPrintImageData(platformImage as WriteableBitmap, width, isCompress, brightness, alignment, isDithering);

                }
                else if (platformImage is BitmapImage)
                {
                    RandomAccessStreamReference streamReference;
                    streamReference = RandomAccessStreamReference.CreateFromUri((platformImage as BitmapImage).UriSource);
                    using (IRandomAccessStreamWithContentType mstream = await streamReference.OpenReadAsync())
                    {
                        var dec = await BitmapDecoder.CreateAsync(mstream);

                        printImageData = await getPrintImageData(dec, width, isCompress, brightness, alignment, isDithering);
                    }
                }
            }
            catch (Exception ex)
            {
                MPosDebug.WriteLine("PrinterImplementation printBitmap : Exception = " + ex);
            }

            if (printImageData != null)
            {
                writtenBytes = await _MPosConnection.writeAsync(DeviceID, printImageData);
            }

            MPosDebug.WriteLine("PrinterImplementation printBitmap : written bytes = " + writtenBytes);
            MPosDebug.WriteLine("PrinterImplementation printBitmap : END");

            if (printImageData != null && writtenBytes == printImageData.Length)
            {
                return MPosResult.MPOS_SUCCESS;
            }

            return MPosResult.MPOS_FAIL;
        }

        public async Task<int> printBitmapWithBase64(string base64String, int width, int alignment, int brightness, bool isDithering, bool isCompress)
        {
            int returnValue = MPosResult.MPOS_FAIL;
            byte[] imgPrintCmd = null;

            MPosDebug.WriteLine("PrinterImplementation printBitmapWithBase64 : START");

            if (IsOpen == false || _MPosConnection == null)
            {
                MPosDebug.WriteLine("PrinterImplementation printBitmapWithBase64 : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("PrinterImplementation printBitmapWithBase64 : END");
                return MPosResult.MPOS_FAIL_NO_OPEN;
            }

            MPosDebug.WriteLine("PrinterImplementation printBitmapWithBase64 : width = " + width + ", alignment = " + alignment + ", brightness = " + brightness);
            MPosDebug.WriteLine("PrinterImplementation printBitmapWithBase64 : isDithering = " + isDithering + ", isCompress = " + isCompress);

            try
            {
                InMemoryRandomAccessStream ms = new InMemoryRandomAccessStream();
                using (DataWriter writer = new DataWriter(ms))
                {
                    writer.WriteBytes(Convert.FromBase64String(base64String));
                    await writer.StoreAsync();

                    ms.Seek(0);

                    var dec = await BitmapDecoder.CreateAsync(ms);

                    var sourceSoftwareBitmap = await dec.GetSoftwareBitmapAsync();

                    MPosDebug.WriteLine("PrinterImplementation printBitmapWithBase64 : PixelHeight = " + sourceSoftwareBitmap.PixelHeight + ", PixelWidth = " + sourceSoftwareBitmap.PixelWidth);

                    uint resizeWidth = 0, resizeHeight = 0;
                    if (width == MPosExportWidthDefine.MPOS_BITMAP_ORIGINAL_SIZE || width < 0)
                    {
                        resizeWidth = dec.PixelWidth;
                        resizeHeight = dec.PixelHeight;
                    }
                    else
                    {
                        resizeWidth = (uint)width;
                        resizeHeight = dec.PixelHeight * resizeWidth / dec.PixelWidth;
                    }

                    BitmapTransform trans = new BitmapTransform()
                    {
                        ScaledWidth = resizeWidth,
                        ScaledHeight = resizeHeight
                    };

                    MPosDebug.WriteLine("PrinterImplementation printBitmapWithBase64 : PixelWidth = " + dec.PixelWidth + ", PixelHeight = " + dec.PixelHeight);
                    MPosDebug.WriteLine("PrinterImplementation printBitmapWithBase64 : resizeWidth = " + resizeWidth + ", resizeHeight = " + resizeHeight);

                    PixelDataProvider provider = await dec.GetPixelDataAsync(global::Windows.Graphics.Imaging.BitmapPixelFormat.Bgra8,
                        global::Windows.Graphics.Imaging.BitmapAlphaMode.Straight,
                        trans,
                        global::Windows.Graphics.Imaging.ExifOrientationMode.IgnoreExifOrientation,
                        global::Windows.Graphics.Imaging.ColorManagementMode.DoNotColorManage);

                    if (provider != null)
                    {
						// making CMD
						if (isCompress == true)
						{
							imgPrintCmd = MPosImagePrintCommand.getRleCmd(provider.DetachPixelData(), trans.ScaledWidth, trans.ScaledHeight, (uint)brightness, alignment, isDithering);
						}
						else
						{
							imgPrintCmd = MPosImagePrintCommand.getGSv0Cmd(provider.DetachPixelData(), trans.ScaledWidth, trans.ScaledHeight, (uint)brightness, alignment, isDithering);
						}

						int writtenBytes = await _MPosConnection.writeAsync(DeviceID, imgPrintCmd);

						MPosDebug.WriteLine("PrinterImplementation printBitmapWithBase64 : written bytes = " + writtenBytes + ", imgPrintCmd = " + imgPrintCmd.Length);

						if (writtenBytes == imgPrintCmd.Length)
						{
							returnValue = MPosResult.MPOS_SUCCESS;
						}
					}
                }
            }
            catch (System.Exception ex)
            {
                MPosDebug.WriteLine("PrinterImplementation printBitmapWithBase64 : ex = " + ex.Message);

                returnValue = 5003;
            }

            MPosDebug.WriteLine("PrinterImplementation printBitmapWithBase64 : END");

            return returnValue;
        }

        public async Task<int> printLine(int x1, int y1, int x2, int y2, int thickness)
        {
            int writtenBytes = 0;
            byte[] lineImage = { 0x1C, 0x44, 0x4C, 0x49, 0x4E, 0x45, 0, 0, 0, 0, 0, 0, 0, 0, 0 };

            MPosDebug.WriteLine("PrinterImplementation printLine : START", _DebugId);

            if (IsOpen == false || _MPosConnection == null)
            {
                MPosDebug.WriteLine("PrinterImplementation printLine : MPOS_FAIL_NO_OPEN", _DebugId);
                MPosDebug.WriteLine("PrinterImplementation printLine : END");
                return MPosResult.MPOS_FAIL_NO_OPEN;
            }

            if (_MPosConnection._PageModeInOut == false)
            {
                MPosDebug.WriteLine("PrinterImplementation printLine : MPOS_FAIL");
                MPosDebug.WriteLine("PrinterImplementation printLine : END");
                return MPosResult.MPOS_FAIL;
            }

            try
            {

                if (x1 < 0) { x1 = 0; }
                if (y1 < 0) { y1 = 0; }
                if (x2 < 0) { x2 = 0; }
                if (y2 < 0) { y2 = 0; }
                if (thickness < 0) { thickness = 0; }
                if (thickness >= 16) { thickness = 16; }

                lineImage[6] = (byte)(x1 % 256);
                lineImage[7] = (byte)(x1 / 256);
                lineImage[8] = (byte)(y1 % 256);
                lineImage[9] = (byte)(y1 / 256);
                lineImage[10] = (byte)(x2 % 256);
                lineImage[11] = (byte)(x2 / 256);
                lineImage[12] = (byte)(y2 % 256);
                lineImage[13] = (byte)(y2 / 256);
                lineImage[14] = (byte)thickness;

                writtenBytes = await _MPosConnection.writeAsync(DeviceID, lineImage);
            }
            catch (Exception e)
            {
                MPosDebug.WriteLine("PrinterImplementation printLine : Exception = " + e.Message);
            }

            MPosDebug.WriteLine("PrinterImplementation printLine : written bytes = " + writtenBytes);
            MPosDebug.WriteLine("PrinterImplementation printLine : END");

            if (writtenBytes > 0)
            {
                return MPosResult.MPOS_SUCCESS;
            }

            return MPosResult.MPOS_FAIL;
        }
    }
}
