/*
 * Turns an image into label printer image commands and sends them to the open device, taking the
 * image from one of three sources: a WriteableBitmap, a file path or app URI, or a base64 string.
 * Each method checks that the printer is open and that width is non-zero, then decodes the image
 * scaled to that width with the height kept in proportion. It builds either RLE-compressed or
 * uncompressed commands through MPosImagePrintCommand, appends CR LF, and writes the bytes through
 * the shared connection for this DeviceID. Every outcome that returns is a POSPrinterResult code
 * cast to int.
 */
using Plugin.BravoRia.Abstractions;
using System;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text;
using System.Threading.Tasks;

using Windows.Storage;

namespace Plugin.BravoRia
{
    internal partial class MPosDeviceLabelPrinterImplementation: MPosControllerLabelPrinter, MPosControllerDevices
    {
        //
        // IMPLEMENTATION
        //

        internal async Task<int> async_DrawImage (object bitmapSrc, int brightness, int startPosX, int startPosY , int width , bool isCompress, bool isDithering)
        {
            // The result starts as ERR_FAILURE and only becomes SUCCESS after a write reports at
            // least one byte; each early exit returns its own code instead.
            int result = (int)POSPrinterResult.ERR_FAILURE; 
            MPosDebug.WriteLine(   "LabelPrinterImplementation drawImage : START");
            MPosDebug.WriteLine(   "LabelPrinterImplementation drawImage : brightness = " + brightness + ", startPosX = " + startPosX + ", startPosY = " + startPosY);

            // This check comes before the bitmap and width checks, so a closed printer reports
            // ERR_NO_OPEN even when the other arguments are also bad.
            if (!this.IsOpen)
            {
                MPosDebug.WriteLine(   "LabelPrinterImplementation drawImage : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine(   "LabelPrinterImplementation drawImage : END");
                return (int)POSPrinterResult.ERR_NO_OPEN;
            }

            // Only a WriteableBitmap is accepted; any other object, or null, fails the as-cast and
            // returns ERR_PARAM.
            Windows.UI.Xaml.Media.Imaging.WriteableBitmap wb = bitmapSrc as Windows.UI.Xaml.Media.Imaging.WriteableBitmap;
            if (wb == null)
            {
                MPosDebug.WriteLine(   "LabelPrinterImplementation drawImage : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine(   "LabelPrinterImplementation drawImage : END");
                return (int)POSPrinterResult.ERR_PARAM;
            }

            // Only zero is rejected here; any other width is passed to getResizedPixelData as the
            // target scaled width.
            if (width == 0)
            {
                MPosDebug.WriteLine(   "LabelPrinterImplementation drawImage : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine(   "LabelPrinterImplementation drawImage : END");
                return (int)POSPrinterResult.ERR_PARAM;
            }
            uint[] imageSize = new uint[2];
            byte[] imageCmds = null;
            try
            {
                byte[] pixelData = null;
                // These starting values are replaced on the first pass of the loop below, which
                // sets the BMP pair again.
                Guid bitmapEncoderGuid = Windows.Graphics.Imaging.BitmapEncoder.BmpEncoderId;
                Guid  bitmapDecoderGuid = Windows.Graphics.Imaging.BitmapDecoder.BmpDecoderId;

                StorageFile storageFile = null;
                // The bitmap is round-tripped through a temporary file once per codec pair, in the
                // order BMP, PNG, JPEG, GIF, TIFF, JPEG XR. The loop stops at the first pair whose
                // decode yields pixel data, so at most six encode and decode attempts are made.
                for(int i = 0; i < 6;i++)
                {
                    switch(i)
                    {
                    case 0: 
                        bitmapEncoderGuid = Windows.Graphics.Imaging.BitmapEncoder.BmpEncoderId;
                        bitmapDecoderGuid = Windows.Graphics.Imaging.BitmapDecoder.BmpDecoderId;
                        break;
                    case 1: 
                        bitmapEncoderGuid = Windows.Graphics.Imaging.BitmapEncoder.PngEncoderId;
                        bitmapDecoderGuid = Windows.Graphics.Imaging.BitmapDecoder.PngDecoderId;
                        break;
                    case 2: 
                        bitmapEncoderGuid = Windows.Graphics.Imaging.BitmapEncoder.JpegEncoderId;
                        bitmapDecoderGuid = Windows.Graphics.Imaging.BitmapDecoder.JpegDecoderId;
                        break;
                    case 3: 
                        bitmapEncoderGuid = Windows.Graphics.Imaging.BitmapEncoder.GifEncoderId;
                        bitmapDecoderGuid = Windows.Graphics.Imaging.BitmapDecoder.GifDecoderId;
                        break;
                    case 4: 
                        bitmapEncoderGuid = Windows.Graphics.Imaging.BitmapEncoder.TiffEncoderId;
                        bitmapDecoderGuid = Windows.Graphics.Imaging.BitmapDecoder.TiffDecoderId;
                        break;
                    case 5: 
                        bitmapEncoderGuid = Windows.Graphics.Imaging.BitmapEncoder.JpegXREncoderId;
                        bitmapDecoderGuid = Windows.Graphics.Imaging.BitmapDecoder.JpegXRDecoderId;
                        break;
                    }
                    // A null file from the encoder skips the decode for this pair, leaves
                    // pixelData null, and the loop moves on to the next pair.
                    storageFile = await MPosImagePrintCommand.writeableBitmapToStorageFile (wb, bitmapEncoderGuid);
                    if (storageFile != null)
                    {
                        // imageSize receives the scaled width and height, read back as
                        // imageSize[0] and imageSize[1] when building the commands.
                        pixelData = await MPosImagePrintCommand.getResizedPixelData(storageFile, bitmapDecoderGuid, width, imageSize) ;
                        // The temp file is removed after each decode attempt, so a later pass
                        // starts from a fresh write rather than reusing an earlier encoding.
                        storageFile = null;
                        await MPosImagePrintCommand.deleteTempImageFile ();
                    }
                    
                    if (pixelData != null)
                    {
                        break;
                    }
                }

                // If all six pairs fail, pixelData is still null and the method returns
                // ERR_FAILURE without writing anything to the device.
                if (pixelData != null)
                {
                    // isCompress picks the RLE builder over the uncompressed one. Both get the
                    // same origin, the scaled size from imageSize, and the brightness, where any
                    // value of zero or below falls back to MPosDefaultDefine.BRIGHTNESS. For
                    // example, brightness 0 uses the default and 40 is passed as 40.
                    if (isCompress) {
                        imageCmds = MPosImagePrintCommand.getLabelRleCmd(pixelData, (UInt32)startPosX , (UInt32)startPosY, imageSize[0], imageSize[1], (uint)(brightness > 0 ? brightness : MPosDefaultDefine.BRIGHTNESS), isDithering) ;
                    } else {
                        imageCmds = MPosImagePrintCommand.getLabelLDCmd(pixelData, (UInt32)startPosX , (UInt32)startPosY, imageSize[0], imageSize[1], (uint)(brightness > 0 ? brightness : MPosDefaultDefine.BRIGHTNESS), isDithering) ;
                    }

                    if (imageCmds != null)
                    {
                        // CR LF is appended after the image commands, and the whole buffer goes
                        // out in a single write.
                        byte[] printData = MPosByteArrayHelper.concat (imageCmds, Encoding.ASCII.GetBytes("\r\n"));

                        int bytesWrite = await _MPosConnection.writeAsync (this.DeviceID, printData, true, true, 3 * 1000);

                        MPosDebug.WriteLine(   "PrinterImplementation drawImage : written bytes = " + bytesWrite);
                        MPosDebug.WriteLine(   "PrinterImplementation drawImage : END");
                        // The write counts as done when at least one byte was reported written; a
                        // count of zero or below gives ERR_FAILURE.
                        if (bytesWrite <= 0)
                        {
                            result = (int)POSPrinterResult.ERR_FAILURE;
                        }
                        else
                        {
                            result = (int)POSPrinterResult.SUCCESS;
                        }
                    }
                    else
                    {
                        result = (int)POSPrinterResult.ERR_FAILURE;
                    }
                }
                else
                {
                    result = (int)POSPrinterResult.ERR_FAILURE;
                }
            }
            catch (Exception ex)
            {
                MPosDebug.WriteLine(   "LabelPrinterImplementation drawImage : Exception Code = 0x" +  ex.HResult.ToString("X2"));
                MPosDebug.WriteLine(   "LabelPrinterImplementation drawImage : Exception = " + ex.ToString());
                MPosDebug.WriteLine(   "LabelPrinterImplementation drawImage : END");

                // Only these two HRESULT values are rethrown to the caller. Any other exception is
                // logged and swallowed, so the method returns the ERR_FAILURE that result already
                // holds.
                if (ex.HResult == unchecked((int)0x80070005))
                {
                    throw ex;
                }

                if (ex.HResult == unchecked((int)0x80070002))
                {
                    throw ex;
                }
            }
            finally
            {
                imageSize = null;
                imageCmds = null;
            }
            MPosDebug.WriteLine(   "LabelPrinterImplementation drawImage : END");
            return result;
        }

        /// <summary>
        /// Prints an image named by a file path or app URI. The decoder is picked from the
        /// extension, and the file is opened, scaled to width and turned into label commands as in
        /// async_DrawImage, but with no temp-file round trip and no codec retries.
        /// </summary>
        internal async Task<int> async_DrawImageWithFile (string filePath , int brightness, int startPosX, int startPosY , int width , bool isCompress, bool isDithering)
        {
            int result = (int)POSPrinterResult.ERR_FAILURE; 
            MPosDebug.WriteLine(   "LabelPrinterImplementation drawImageFile : START");
            MPosDebug.WriteLine(   "LabelPrinterImplementation drawImageFile : filePath = " + filePath + ", brightness = " + brightness + ", startPosX = " + startPosX + ", startPosY = " + startPosY);

            if (!this.IsOpen)
            {
                MPosDebug.WriteLine(   "LabelPrinterImplementation drawImageFile : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine(   "LabelPrinterImplementation drawImageFile : END");
                return (int)POSPrinterResult.ERR_NO_OPEN;
            }

            Guid bitmapDecoderGuid;
            // The extension is upper-cased so matching ignores case; for example, "photo.Png"
            // gives ".PNG" and selects the PNG decoder.
            string upperExtension = System.IO.Path.GetExtension(filePath).ToUpper();
            // The type is chosen by the file's extension, not by a folder name in the path.
            if (upperExtension.Contains(".JPG"))
            {
                bitmapDecoderGuid = Windows.Graphics.Imaging.BitmapDecoder.JpegDecoderId;
            }
            else if (upperExtension.Contains(".JPEG"))
            {
                bitmapDecoderGuid = Windows.Graphics.Imaging.BitmapDecoder.JpegDecoderId;
            }
            else if (upperExtension.Contains(".GIF"))
            {
                bitmapDecoderGuid = Windows.Graphics.Imaging.BitmapDecoder.GifDecoderId;
            }
            else if (upperExtension.Contains(".PNG"))
            {
                bitmapDecoderGuid = Windows.Graphics.Imaging.BitmapDecoder.PngDecoderId;
            }
            else if (upperExtension.Contains(".BMP"))
            {
                bitmapDecoderGuid = Windows.Graphics.Imaging.BitmapDecoder.BmpDecoderId;
            }
            else
            {
                // Any other extension, including none, throws instead of returning a code. This
                // happens before the width check and outside the try, so a bad extension with
                // width 0 throws rather than returning ERR_PARAM.
                MPosDebug.WriteLine(   "LabelPrinterImplementation drawImageFile : MPOS_FAIL_NOT_SUPPORTED_IMAGE_TYPE");
                MPosDebug.WriteLine(   "LabelPrinterImplementation drawImageFile : END");
                throw new Exception ("NOT SUPPORTED IMAGE TYPE");
            }
            
            if (width == 0)
            {
                MPosDebug.WriteLine(   "LabelPrinterImplementation drawImageFile : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine(   "LabelPrinterImplementation drawImageFile : END");
                return (int)POSPrinterResult.ERR_PARAM;
            }
            try
            {
                StorageFile storageFile = null;
                // Paths containing an ms-appx, ms-appdata or ms-appx-web scheme are opened as
                // application URIs; anything else is treated as a file-system path.
                if( filePath.Contains( "ms-appx:///") || filePath.Contains( "ms-appdata:///") || filePath.Contains( "ms-appx-web:///"))
                {
                    storageFile = await StorageFile.GetFileFromApplicationUriAsync(new Uri(filePath));
                }
                else
                {
                    storageFile = await StorageFile.GetFileFromPathAsync(filePath);
                }

                uint[] imageSize = new uint[2];
                // The file is decoded once, with the decoder chosen from its extension, so a file
                // whose content differs from its extension is not retried with other codecs.
                // imageSize receives the scaled width and height used below.
                byte[] pixelData =  await MPosImagePrintCommand.getResizedPixelData (storageFile, bitmapDecoderGuid, width, imageSize);
                byte[] imageCmds;
                if (isCompress) {
                    // Brightness of zero or below falls back to MPosDefaultDefine.BRIGHTNESS, the
                    // same rule as async_DrawImage.
                    imageCmds = MPosImagePrintCommand.getLabelRleCmd (pixelData, (UInt32)startPosX, (UInt32)startPosY, imageSize[0], imageSize[1], (uint)(brightness > 0 ? brightness : MPosDefaultDefine.BRIGHTNESS), isDithering);
                } else {
                    imageCmds = MPosImagePrintCommand.getLabelLDCmd (pixelData, (UInt32)startPosX, (UInt32)startPosY, imageSize[0], imageSize[1], (uint)(brightness > 0 ? brightness : MPosDefaultDefine.BRIGHTNESS), isDithering);
                }
                if (imageCmds != null)
                {
                    byte[] printData = MPosByteArrayHelper.concat (imageCmds, Encoding.ASCII.GetBytes("\r\n"));

                    int bytesWrite = await _MPosConnection.writeAsync (this.DeviceID, printData, true, true, 3 * 1000);

                    MPosDebug.WriteLine(   "LabelPrinterImplementation drawImageFile : written bytes = " + bytesWrite);
                    MPosDebug.WriteLine(   "LabelPrinterImplementation drawImageFile : END");
                    // A positive written-byte count gives SUCCESS; zero or below gives
                    // ERR_FAILURE.
                    if (bytesWrite <= 0)
                    {
                        result = (int)POSPrinterResult.ERR_FAILURE;
                    }
                    else
                    {
                        result = (int)POSPrinterResult.SUCCESS;
                    }
                }
                else
                {
                    result = (int)POSPrinterResult.ERR_FAILURE;
                }
            }
            catch (Exception ex)
            {
                MPosDebug.WriteLine(   "LabelPrinterImplementation drawImageFile : Exception Code = 0x" +  ex.HResult.ToString("X2"));
                MPosDebug.WriteLine(   "LabelPrinterImplementation drawImageFile : Exception = " + ex.ToString());
                MPosDebug.WriteLine(   "LabelPrinterImplementation drawImageFile : END");

                // As in async_DrawImage, only these two HRESULT values propagate; other exceptions
                // leave result at ERR_FAILURE.
                if (ex.HResult == unchecked((int)0x80070005))
                {
                    throw ex;
                }

                if (ex.HResult == unchecked((int)0x80070002))
                {
                    throw ex;
                }
            }
            MPosDebug.WriteLine(   "LabelPrinterImplementation drawImageFile : END");
            return result;
        }

		/// <summary>
		/// Prints an image given as base64 text, decoding it in memory without any storage file.
		/// There is no try/catch here, so any exception from decoding, the imaging API or the
		/// connection reaches the caller.
		/// </summary>
		internal async Task<int> drawImageBase64(string base64String, int brightness, int xPos, int yPos, int width, bool isCompress, bool isDithering) {
			if (!this.IsOpen) {
				return (int)POSPrinterResult.ERR_NO_OPEN;
			}
			// Convert.FromBase64String throws FormatException on malformed input. This runs before
			// the width check, so bad base64 with width 0 throws rather than returning ERR_PARAM.
			var bitmapBytes = Convert.FromBase64String(base64String);
			Windows.Storage.Streams.InMemoryRandomAccessStream rastream = new Windows.Storage.Streams.InMemoryRandomAccessStream();
			Windows.Graphics.Imaging.BitmapDecoder dec = null;
			byte[] checkBitmap;
			Windows.Graphics.Imaging.BitmapTransform transform = new Windows.Graphics.Imaging.BitmapTransform() 
			{ InterpolationMode = Windows.Graphics.Imaging.BitmapInterpolationMode.Linear };
			// A width of 0 returns ERR_PARAM, but only after the base64 text has been decoded.
			if (width != 0) {
				using (Windows.Storage.Streams.DataWriter writer = new Windows.Storage.Streams.DataWriter(rastream)) {
					writer.WriteBytes(bitmapBytes);
					// StoreAsync commits the written bytes to the in-memory stream, so
					// rastream.Size reflects the full image before it is read back.
					await writer.StoreAsync();
					
					var readBuffer = await rastream.GetInputStreamAt(0).ReadAsync(new Windows.Storage.Streams.Buffer((uint)rastream.Size), (uint)rastream.Size, Windows.Storage.Streams.InputStreamOptions.ReadAhead);
					checkBitmap = readBuffer.ToArray();
					
					// The decoder reads from the stream's position, which the store left at the end.
					rastream.Seek(0);
					dec = await Windows.Graphics.Imaging.BitmapDecoder.CreateAsync(rastream);
					
					transform.ScaledWidth = (uint)width;
					// The height keeps the oriented aspect ratio and is rounded up. For example, a
					// 1000x333 image at width 384 gives 384 × 0.333 = 127.872, so the scaled
					// height is 128; an 800x600 image at width 384 gives exactly 288.
					transform.ScaledHeight = (uint)Math.Ceiling((decimal)(width * ((double)dec.OrientedPixelHeight / (double)dec.OrientedPixelWidth)));
					// Disposing the writer would close the stream that the decoder still reads.
					writer.DetachStream();
				}
			} else {
				return (int)POSPrinterResult.ERR_PARAM;
			}
			// The software bitmap is requested only for its PixelWidth and PixelHeight, which
			// become the size passed to the command builders.
			var bm = await dec.GetSoftwareBitmapAsync(Windows.Graphics.Imaging.BitmapPixelFormat.Bgra8, Windows.Graphics.Imaging.BitmapAlphaMode.Straight, transform, Windows.Graphics.Imaging.ExifOrientationMode.RespectExifOrientation, Windows.Graphics.Imaging.ColorManagementMode.DoNotColorManage);
			// The pixel bytes come from a second decode with the same transform, format and
			// orientation settings, so they match the size taken from bm. Bgra8 gives four bytes
			// per pixel, so 384 × 288 gives 442,368 bytes.
			var pixel_data = (await dec.GetPixelDataAsync(Windows.Graphics.Imaging.BitmapPixelFormat.Bgra8, Windows.Graphics.Imaging.BitmapAlphaMode.Straight, transform, Windows.Graphics.Imaging.ExifOrientationMode.RespectExifOrientation, Windows.Graphics.Imaging.ColorManagementMode.DoNotColorManage)).DetachPixelData();
			var imageSizeInfo = new[] { (uint)bm.PixelWidth, (uint)bm.PixelHeight };
            byte[] imageCmds;
            // isCompress chooses the RLE builder, and brightness of zero or below uses
            // MPosDefaultDefine.BRIGHTNESS, matching the other two methods.
            if (isCompress) {
                imageCmds = MPosImagePrintCommand.getLabelRleCmd(pixel_data, (UInt32)xPos, (UInt32)yPos, imageSizeInfo[0], imageSizeInfo[1], (uint)(brightness > 0 ? brightness : MPosDefaultDefine.BRIGHTNESS), isDithering);
            } else {
                imageCmds = MPosImagePrintCommand.getLabelLDCmd(pixel_data, (UInt32)xPos, (UInt32)yPos, imageSizeInfo[0], imageSizeInfo[1], (uint)(brightness > 0 ? brightness : MPosDefaultDefine.BRIGHTNESS), isDithering);
            }
			if (imageCmds != null) {
				// CR LF follows the image commands in a single buffer, as in the other two
				// methods.
				byte[] printData = MPosByteArrayHelper.concat(imageCmds, Encoding.ASCII.GetBytes("\r\n"));

				int bytesWrite = await _MPosConnection.writeAsync(this.DeviceID, printData, true, true, 3 * 1000);

				MPosDebug.WriteLine("PrinterImplementation drawImage : written bytes = " + bytesWrite);
				MPosDebug.WriteLine("PrinterImplementation drawImage : END");
				// Returns directly instead of using a shared result variable: a written-byte count
				// of zero or below is ERR_FAILURE, and any positive count is SUCCESS.
				if (bytesWrite <= 0) {
					return (int)POSPrinterResult.ERR_FAILURE;
				}

				return (int)POSPrinterResult.SUCCESS;
			} else {
				return (int)POSPrinterResult.ERR_FAILURE;
			}
		}
		}
}
