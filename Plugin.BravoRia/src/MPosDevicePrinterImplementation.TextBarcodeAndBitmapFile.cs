/*
 * Sends print jobs to an open device connection: strings, raw bytes with a font attribute,
 * one-dimensional barcodes, and image files. Each method first requires IsOpen and a non-null
 * _MPosConnection, then turns its input into one command byte array and hands it to a single
 * writeAsync call on DeviceID. The byte count that comes back becomes an MPosResult code.
 * Exceptions thrown while writing are caught and logged, so they surface as failure codes. The
 * unsupported-image throw and the barcode command build sit outside those try blocks and can reach
 * the caller.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Plugin.BravoRia.Abstractions;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Streams;
// Windows.Storage.Streams has a Buffer too; the code means System.Buffer.
using Buffer = System.Buffer;

namespace Plugin.BravoRia
{
    ///<summary>
    /// MPosController Printer Implementation for UWP
    /// </summary>
    internal partial class MPosDevicePrinterImplementation : MPosControllerPrinter, MPosControllerDevices
    {

        // Printer related ////////////////////////////////////
        public async Task<int> printText(string data, MPosFontAttribute attribute)
        {
            // The count stays 0 unless a write returns, so an exception or an empty path ends in
            // MPOS_FAIL below.
            int written = 0;

            MPosDebug.WriteLine("PrinterImplementation printText : START", _DebugId);
            MPosDebug.WriteLine("PrinterImplementation printText : data = " + data, _DebugId);

            // Check for open port.
            if ( !IsOpen || _MPosConnection == null)
            {
                MPosDebug.WriteLine("PrinterImplementation printText : MPOS_FAIL_NO_OPEN", _DebugId);
                MPosDebug.WriteLine("PrinterImplementation printText : END", _DebugId);

                return MPosResult.MPOS_FAIL_NO_OPEN;
            }

            // Print Text
            try
            {
                written = 0;

                // Without an attribute, the string may embed character 27 (ESC) sequences that are
                // turned into commands part by part. Text without that character is encoded in one
                // piece.
                if (attribute == null)
                {
                    if (data.Any(x => x == 27))
                    {
                        string[] strs = data.Split((char)27);

                        byte[] encodedData = null;
                        byte[] cmdData = null;
                        byte[] printData = null;

                        foreach (string str in strs)
                        {
                            MPosDebug.WriteLine("PrinterImplementation printText : part = "
                                                + str + " , length = " + str.Length, _DebugId);

                            // Empty parts, such as the one before a leading ESC or between two
                            // adjacent ESCs, add nothing to the buffer.
                            if (str.Length == 0)
                            {
                                continue;
                            }

                            string temp = str;

                            // A part that opens with "|" loses that one character, so
                            // getEscapeCharCmd sees only the text after it. The length check above
                            // keeps Substring(0, 1) in range.
                            if (str.Substring(0, 1).CompareTo("|") == 0)
                            {
                                temp = str.Substring(1, str.Length - 1);
                            }

                            // temp is passed by reference, so whatever getEscapeCharCmd leaves in
                            // it is what gets encoded next. The command bytes always come before
                            // that part's text.
                            cmdData = getEscapeCharCmd(ref temp);
                            encodedData = getEncodedTextData(temp, null);

                            // printData accumulates the parts in order, each as its command bytes
                            // followed by its encoded text, and a null array counts as length 0.
                            // For example, a 3-byte command with 2 text bytes gives 5 bytes; a
                            // next part with no command and 4 text bytes grows it to 9.
                            if (printData == null)
                            {
                                printData = new byte[(cmdData == null ? 0 : cmdData.Length) + (encodedData == null ? 0 : encodedData.Length)];
                                if (cmdData != null)
                                {
                                    Buffer.BlockCopy(cmdData, 0, printData, 0, cmdData.Length);
                                }

                                if (encodedData != null)
                                {
                                    Buffer.BlockCopy(encodedData, 0, printData, (cmdData == null ? 0 : cmdData.Length), encodedData.Length);
                                }
                            }
                            else
                            {
                                // Appending allocates a new array sized old + command + text and
                                // copies all three in that order. printData itself is never null
                                // in this branch.
                                byte[] tempData
                                        = new byte[(printData == null ? 0 : printData.Length)
                                                    + (cmdData == null ? 0 : cmdData.Length)
                                                    + (encodedData == null ? 0 : encodedData.Length)];

                                Buffer.BlockCopy(printData, 0, tempData, 0, printData.Length);

                                if (cmdData != null)
                                {
                                    Buffer.BlockCopy(cmdData, 0, tempData, printData.Length, cmdData.Length);
                                }

                                if (encodedData != null)
                                {
                                    Buffer.BlockCopy(encodedData, 0, tempData, printData.Length + (cmdData == null ? 0 : cmdData.Length), encodedData.Length);
                                }

                                printData = tempData;
                            }
                        } // foreach

                        // The whole accumulated buffer goes out in one write rather than one write
                        // per part.
                        written = await _MPosConnection.writeAsync(DeviceID, printData, true, true, 3000);
                    }
                    else
                    {
                        byte[] encodedData = getEncodedTextData(data, null);
                        written = await _MPosConnection.writeAsync(DeviceID, encodedData, true, true, 3000);
                    }
                }
                else
                {
                    // With an attribute, ESC characters are not split out. The attribute command
                    // precedes the encoded text, and the same attribute is also passed to the
                    // encoder.
                    byte[] encodedData;
                    byte[] attributeData;
                    byte[] printData;

                    encodedData = getEncodedTextData(data, attribute);
                    attributeData = getFontAttributeCommand(attribute);
                    printData = new byte[attributeData.Length + encodedData.Length];

                    Buffer.BlockCopy(attributeData, 0, printData, 0, attributeData.Length);
                    Buffer.BlockCopy(encodedData, 0, printData, attributeData.Length, encodedData.Length);

                    written = await _MPosConnection.writeAsync(DeviceID, printData, true, true, 3000);
                }
            }
            catch (System.Exception ex)
            {
                // The exception is only logged. written keeps its last value, which is 0 unless a
                // write completed.
                MPosDebug.WriteLine("PrinterImplementation printText : Exception = " + ex.ToString(), _DebugId);
            }
            MPosDebug.WriteLine("PrinterImplementation printText : written bytes = " + written.ToString(), _DebugId);
            MPosDebug.WriteLine("PrinterImplementation printText : END", _DebugId);

            // check result.

            if (written <= 0)
            {
                // Any positive count is treated as success here, even when fewer bytes than the
                // buffer length were written.
                return MPosResult.MPOS_FAIL;
            }

            return MPosResult.MPOS_SUCCESS;
        }

        /// <summary>
        /// printText
        /// </summary>
        /// <param name="data">printBinaryData</param>
        public async Task<int> printText(byte[] data, MPosFontAttribute attribute)
        {
            int written = 0;

            MPosDebug.WriteLine("PrinterImplementation printText : START", _DebugId);

            // Check for open port.
            if ( !IsOpen || _MPosConnection == null)
            {
                MPosDebug.WriteLine("PrinterImplementation printText : MPOS_FAIL_NO_OPEN", _DebugId);
                MPosDebug.WriteLine("PrinterImplementation printText : END");

                return MPosResult.MPOS_FAIL_NO_OPEN;
            }

            // Print Text
            try
            {
                // The builder combines the raw bytes with the attribute. A null result skips the
                // write and leaves written at 0, which maps to MPOS_FAIL.
                byte[] printData = MPosEscPosCmdBuilder.getPrintTextCmd(data, attribute);

                if (printData != null)
                {
                    written = await _MPosConnection.writeAsync(DeviceID, printData, true, true, 3000);
                }
            }
            catch (System.Exception ex)
            {
                MPosDebug.WriteLine("PrinterImplementation printText : Exception = " + ex.ToString(), _DebugId);
            }

            MPosDebug.WriteLine("PrinterImplementation printText : written bytes = " + written.ToString(), _DebugId);
            MPosDebug.WriteLine("PrinterImplementation printText : END", _DebugId);

            // check result.
            if (written <= 0)
            {
                return MPosResult.MPOS_FAIL;
            }

            return MPosResult.MPOS_SUCCESS;
        }

        /// <summary>
        /// print1DBarcode
        /// </summary>
        public async Task<int> print1DBarcode(string data,int symbology,int width,int height ,int alignment ,
                                               int textPosition)
        {
            int written = 0;
            byte[] printData = null;

            MPosDebug.WriteLine("PrinterImplementation print1DBarcode : START");

            // Check for open port.
            if ( !IsOpen || _MPosConnection == null)
            {
                MPosDebug.WriteLine("PrinterImplementation print1DBarcode : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("PrinterImplementation print1DBarcode : END");

                return MPosResult.MPOS_FAIL_NO_OPEN;
            }

            MPosDebug.WriteLine("PrinterImplementation print1DBarcode : data = " + data
                                + " symbology = " + symbology);
            MPosDebug.WriteLine("PrinterImplementation print1DBarcode : width = " + width
                                + " height = " + height);
            MPosDebug.WriteLine("PrinterImplementation print1DBarcode : alignment = " + alignment
                                + " textPosition = " + textPosition);

            // check symbology
            switch ((MPos1dCodeType)symbology)
            {
                // Only these nine symbologies continue. Any other integer, including one not
                // defined in MPos1dCodeType, returns MPOS_FAIL_INVALID_PARAMETER before any
                // command is built.
                case MPos1dCodeType.UPC_A:
                case MPos1dCodeType.UPC_E:
                case MPos1dCodeType.JAN13:
                case MPos1dCodeType.JAN8:
                case MPos1dCodeType.CODE39:
                case MPos1dCodeType.ITF:
                case MPos1dCodeType.CODABAR:
                case MPos1dCodeType.CODE93:
                case MPos1dCodeType.CODE128:
                    // Supported 1D Code type
                    break;
                default:
                    // not supported yet.
                    MPosDebug.WriteLine("PrinterImplementation print1DBarcode : END");
                    return MPosResult.MPOS_FAIL_INVALID_PARAMETER;
            }

            written = 0;
            // The command is built outside the try block, so an exception from the builder
            // propagates to the caller instead of becoming MPOS_FAIL.
            printData = MPosEscPosCmdBuilder.getPrint1DBarcodeCmd(data, symbology, width, height, alignment, textPosition);

            // Print Barcode
            try
            {
                // A null command skips the write, leaving written at 0 and the result at
                // MPOS_FAIL.
                if (printData != null)
                {
                    written = await _MPosConnection.writeAsync(DeviceID, printData, true, true, 3000);
                }

            }
            catch (System.Exception ex)
            {
                MPosDebug.WriteLine("PrinterImplementation print1DBarcode : Exception = " + ex.ToString());
            }

            MPosDebug.WriteLine("PrinterImplementation print1DBarcode : written bytes = " + written.ToString());
            MPosDebug.WriteLine("PrinterImplementation print1DBarcode : END");

            // check result.
            if (written <= 0)
            {
                return MPosResult.MPOS_FAIL;
            }

            return MPosResult.MPOS_SUCCESS;
        }
        

        /// <summary>
        /// Success here needs the written count to equal the command length exactly. Access-denied
        /// and file-not-found exceptions map to MPosErrorCode values, and other exceptions leave
        /// MPOS_FAIL.
        /// </summary>
        public async Task<int> printBitmap(string filePath, int width, int alignment, int brightness, bool isDithering, bool isCompress)
        {
            int result = MPosResult.MPOS_FAIL;
            int written = 0;

            byte[] printData = null;
            string picType;
            Guid decoderId;
            

            MPosDebug.WriteLine("PrinterImplementation printBitmap : START");

            // Check for open port.
            if ( !IsOpen || _MPosConnection == null)
            {
                MPosDebug.WriteLine("PrinterImplementation printBitmapFile : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("PrinterImplementation printBitmapFile : END");

                return MPosResult.MPOS_FAIL_NO_OPEN;
            }

            MPosDebug.WriteLine("PrinterImplementation printBitmapFile : filePath = " + filePath);
            MPosDebug.WriteLine("PrinterImplementation printBitmapFile : width = " + width
                                + ", alignment = " + alignment + ", brightness = " + brightness);
            MPosDebug.WriteLine("PrinterImplementation printBitmapFile : isDithering = " + isDithering.ToString()
                                + ", isCompress = " + isCompress.ToString());

            // The type is chosen by the file's extension, in any case, so "a.jpg.png" is decoded
            // as PNG.
            picType = System.IO.Path.GetExtension(filePath).ToUpper();

            // ".JPEG" does not contain ".JPG", so both checks are needed. A path with no extension
            // gives an empty string and falls through to the throw.
            if (picType.Contains(".JPG"))
            {
                decoderId = BitmapDecoder.JpegDecoderId;
            }
            else if (picType.Contains(".JPEG"))
            {
                decoderId = BitmapDecoder.JpegDecoderId;
            }
            else if (picType.Contains(".GIF"))
            {
                decoderId = BitmapDecoder.GifDecoderId;
            }
            else if (picType.Contains(".PNG"))
            {
                decoderId = BitmapDecoder.PngDecoderId;
            }
            else if (picType.Contains(".BMP"))
            {
                decoderId = BitmapDecoder.BmpDecoderId;
            }
            else
            {
                MPosDebug.WriteLine("PrinterImplementation printBitmapFile : MPOS_FAIL_NOT_SUPPORTED_IMAGE_TYPE");
                MPosDebug.WriteLine("PrinterImplementation printBitmapFile : END");

                // This is the only failure reported by exception rather than by a code. It happens
                // before the try block, so it always reaches the caller.
                throw new System.Exception("NOT SUPPORTED IMAGE TYPE");
            }

            // Only zero is rejected; other widths go on to getPrintImageData. Because the
            // extension is checked first, a bad extension with width 0 throws rather than
            // returning MPOS_FAIL_INVALID_PARAMETER.
            if (width == 0)
            {
                MPosDebug.WriteLine("PrinterImplementation printBitmapFile : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("PrinterImplementation printBitmapFile : END");

                return MPosResult.MPOS_FAIL_INVALID_PARAMETER;
            }

            written = 0;
            // Success is set only after the file has been opened, decoded and written, so any
            // exception on the way leaves this failure value.
            result = MPosResult.MPOS_FAIL;      // Set temp value. Change value when all process success.

            // Print Image

            try
            {
                StorageFile image;
                IRandomAccessStream randomAccessStream = null;

                // A path containing one of these app URI schemes anywhere is resolved as an
                // application URI. Everything else is treated as a file system path.
                if (filePath.Contains("ms-appx:///") || filePath.Contains("ms-appdata:///")
                    || filePath.Contains("ms-appx-web:///"))
                {
                    image = await StorageFile.GetFileFromApplicationUriAsync(new Uri(filePath));
                }
                else
                {
                    image = await StorageFile.GetFileFromPathAsync(filePath);
                }

                // The stream stays open through decoding, image conversion and the write, and is
                // disposed when the using block ends, including when an exception is thrown.
                using(randomAccessStream = await image.OpenAsync(FileAccessMode.Read))
                {
                    BitmapDecoder decoder = await BitmapDecoder.CreateAsync(decoderId, randomAccessStream);

                    // The decoder and all of the caller's image options go to getPrintImageData,
                    // which returns the command bytes to send or null.
                    printData = await getPrintImageData(decoder, width, isCompress, brightness, alignment, isDithering);

                    if (printData != null)
                    {
                        written = await _MPosConnection.writeAsync(DeviceID, printData, true, true, 3000);
                    }
                }

                MPosDebug.WriteLine("PrinterImplementation printBitmapFile : written bytes = " + written.ToString());

                result = MPosResult.MPOS_SUCCESS;
                // Unlike the text and barcode methods, a partial write fails here. For example,
                // 3999 bytes written from a 4000-byte buffer gives MPOS_FAIL.
                if (printData == null || written != printData.Length)
                {
                    result = MPosResult.MPOS_FAIL;
                }

            }

            catch (System.Exception ex)
            {
                MPosDebug.WriteLine("PrinterImplementation printBitmapFile : Exception Code = 0x" + ex.HResult.ToString("X2"));
                MPosDebug.WriteLine("PrinterImplementation printBitmapFile : Exception = " + ex.ToString());
                MPosDebug.WriteLine("PrinterImplementation printBitmapFile : END");

                // The matching log lines below name this code UnauthorizedAccessException and the
                // next one FileNotFoundException. Neither is an MPosResult value; both come from
                // MPosErrorCode.
                if (ex.HResult == unchecked((int)0x80070005))
                {
                    result = MPosErrorCode.MPOS_ERR_UNAUTHORIZED_ACCESS;
                    MPosDebug.WriteLine("PrinterImplementation printBitmapFile : UnauthorizedAccessException");
                }

                if (ex.HResult == unchecked((int)0x80070002))
                {
                    MPosDebug.WriteLine("PrinterImplementation printBitmapFile : FileNotFoundException");
                    result = MPosErrorCode.MPOS_ERR_OPEN;
                }
            }
            // On the exception path, END has already been logged inside the catch, so it appears
            // twice.
            MPosDebug.WriteLine("PrinterImplementation printBitmapFile : END");

            return result;
        }
    }
}
