/*
 * Turns drawing requests into label-printer commands and writes them to the device through
 * _MPosConnection with DeviceID. A base64 image is decoded, scaled and converted by
 * MPosImagePrintCommand into a compressed or uncompressed raster command. Blocks and MaxiCode,
 * PDF417 and QR barcodes are built as comma-separated text commands. Every method first checks
 * IsOpen and returns MPOS_FAIL_NO_OPEN without writing when it is false. The text-command methods
 * check their enum-coded arguments against the members of the matching enum types, and every
 * command ends in CR LF. Each method returns an MPosResult code.
 */
using Plugin.BravoRia.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Runtime.InteropServices.WindowsRuntime;

using Windows.Storage.Streams;
using Windows.Graphics.Imaging;

namespace Plugin.BravoRia
{
    internal partial class MPosDeviceLabelPrinterImplementation : MPosControllerLabelPrinter, MPosControllerDevices
    {
        /// <summary>
        /// Writes the decoded bytes into an in-memory stream and lets the Windows imaging decoder
        /// read them. The pixels are scaled to the requested width and passed as BGRA8 data to
        /// MPosImagePrintCommand. Returns MPOS_SUCCESS only when writeAsync reports exactly the
        /// command's length. Any exception from decoding, conversion or writing is logged, and the
        /// method returns the initial MPOS_FAIL.
        /// </summary>
        public async Task<int> drawImageWithBase64(int brightness, int xPos, int yPos, int width, Boolean isCompress, string base64String, Boolean isDithering)
        {
            // Starts as failure, so a null image, a short write and the catch block all return
            // MPOS_FAIL without further assignments.
            int ret = MPosResult.MPOS_FAIL;
            MPosDebug.WriteLine("LabelPrinterImplementation drawImageWithBase64 : START");
            MPosDebug.WriteLine("LabelPrinterImplementation drawImageWithBase64 : brightness = " + brightness + ", xPos = " + xPos + ", yPos = " + yPos + ", width = " + width);
            MPosDebug.WriteLine("LabelPrinterImplementation drawImageWithBase64 : isCompress = " + isCompress.ToString() + ", base64String.Length = " + base64String.Length + ", isDithering = " + isDithering.ToString());

            // This check runs before any decoding, so a closed device costs no image work and
            // nothing reaches the connection.
            if (IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawImageWithBase64 : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation drawImageWithBase64 : END");

                return MPosResult.MPOS_FAIL_NO_OPEN;
            }

            try
            {
                // The DataWriter only buffers the bytes until StoreAsync commits them to this
                // stream, so that call must finish before the decoder reads.
                InMemoryRandomAccessStream stream = new InMemoryRandomAccessStream();
                using (DataWriter inputWriter = new DataWriter(stream))
                {

                    MPosDebug.WriteLine("LabelPrinterImplementation drawImageWithBase64 : FromBase64String");
                    // Convert.FromBase64String throws FormatException on malformed input, and the
                    // catch below turns that into MPOS_FAIL.
                    inputWriter.WriteBytes(Convert.FromBase64String(base64String));

                    MPosDebug.WriteLine("LabelPrinterImplementation drawImageWithBase64 : StoreAsync");
                    await inputWriter.StoreAsync();

                    MPosDebug.WriteLine("LabelPrinterImplementation drawImageWithBase64 : CreateAsync");
                    // The decoder reads from the stream's position, which the store left at the end.
                    stream.Seek(0);
                    // CreateAsync picks the codec from the stream's content. A format the platform
                    // cannot decode throws, and the catch handles it like any other failure.
                    var decoder = await BitmapDecoder.CreateAsync(stream);

                    var bitmap = await decoder.GetSoftwareBitmapAsync();
                    MPosDebug.WriteLine("LabelPrinterImplementation drawImageWithBase64 : PixelHeight = " + bitmap.PixelHeight + ", PixelWidth = " + bitmap.PixelWidth);

                    byte[] image = null;

                    uint resizeWidth = 0;
                    uint resizeHeight = 0;

                    // MPOS_BITMAP_ORIGINAL_SIZE or any negative width keeps the decoder's own
                    // dimensions. Otherwise the width is taken as given and the height follows the
                    // aspect ratio.
                    if (width == MPosExportWidthDefine.MPOS_BITMAP_ORIGINAL_SIZE || width < 0)
                    {
                        resizeWidth = decoder.PixelWidth;
                        resizeHeight = decoder.PixelHeight;
                    }
                    else
                    {
                        resizeWidth = (uint)width;
                        // Unsigned integer math multiplies before dividing, so only the final
                        // fraction is dropped. For example, 800×600 at width 400 gives 600*400/800
                        // = 300, and 333×100 at width 100 gives 10000/333 = 30.
                        resizeHeight = (uint)(decoder.PixelHeight * resizeWidth / decoder.PixelWidth);
                    }

                    var transform = new BitmapTransform()
                    {
                        ScaledWidth = resizeWidth,
                        ScaledHeight = resizeHeight
                    };
                    MPosDebug.WriteLine("getResizedPixelData : PixelWidth = " + decoder.PixelWidth + ", PixelHeight = " + decoder.PixelHeight);
                    MPosDebug.WriteLine("getResizedPixelData : resizeWidth = " + resizeWidth + ", resizeHeight = " + resizeHeight);

                    // Pixels arrive at the scaled size as 4 bytes each in BGRA order with straight
                    // alpha. EXIF orientation and colour management are skipped, so the data keeps
                    // the image's stored orientation and values.
                    var result = await decoder.GetPixelDataAsync(BitmapPixelFormat.Bgra8, BitmapAlphaMode.Straight, transform, ExifOrientationMode.IgnoreExifOrientation, ColorManagementMode.DoNotColorManage);
                    if (result != null)
                    {
                        // isCompress chooses the RLE builder over the LD builder. Both receive the
                        // same detached pixel array, origin, scaled size, brightness and dithering
                        // flag.
                        if (isCompress == true)
                        {
                            // A brightness of zero or below falls back to
                            // MPosDefaultDefine.BRIGHTNESS, so 0 and -5 both send the default
                            // value.
                            image = MPosImagePrintCommand.getLabelRleCmd(result.DetachPixelData(), (uint)xPos, (uint)yPos, transform.ScaledWidth, transform.ScaledHeight, (uint)(brightness > 0 ? brightness : MPosDefaultDefine.BRIGHTNESS), isDithering);
                        }
                        else
                        {
                            image = MPosImagePrintCommand.getLabelLDCmd(result.DetachPixelData(), (uint)xPos, (uint)yPos, transform.ScaledWidth, transform.ScaledHeight, (uint)(brightness > 0 ? brightness : MPosDefaultDefine.BRIGHTNESS), isDithering);
                        }

                        if (image != null)
                        {
                            // The raster bytes get the same CR LF terminator that the text
                            // commands in this class append.
                            byte[] dataToSend = MPosByteArrayHelper.concat(image, System.Text.Encoding.ASCII.GetBytes("\r\n"));
                            int writtenBytes = await _MPosConnection.writeAsync(DeviceID, dataToSend, true, true);

                            MPosDebug.WriteLine("LabelPrinterImplementation drawImageWithBase64 : written bytes = " + writtenBytes + ", dataToSend = " + dataToSend.Length);

                            // Success here needs every byte written. The text-command methods
                            // below accept any positive count instead.
                            if (writtenBytes == dataToSend.Length)
                            {
                                ret = MPosResult.MPOS_SUCCESS;
                            }

                            image = null;
                        }
                        
                    }

                    bitmap = null;
                    transform = null;
                }
            }

            catch (Exception e)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawImageWithBase64 : ex = " + e.Message);
            }

            return ret;
        }

        /// <summary>
        /// Builds a BD command from two corner points, a one-character option and, for the two OLD
        /// shapes, a thickness. Negative coordinates are raised to 0 and thickness to at least 1
        /// rather than rejected, so only the option can fail validation. No try block surrounds the
        /// write, so an exception from writeAsync faults the returned task instead of becoming a
        /// result code.
        /// </summary>
        public async Task<int> drawBlock(char option, int startPosX, int startPosY, int endPosX, int endPosY, int thickness)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation drawBlock : START");
            MPosDebug.WriteLine("LabelPrinterImplementation drawBlock : startPosX = " + startPosX + ", startPosY = " + startPosY);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBlock : endPosX = " + endPosX + ", endPosY = " + endPosY + ", option = " + option.ToString() + ", thickness = " + thickness);

            if (IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBlock : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBlock : END");

                return MPosResult.MPOS_FAIL_NO_OPEN;
            }

            // option
            IEnumerable<int> optionList = Enum.GetValues(typeof(MPosLabelBlock)).Cast<int>();
            // The char is promoted to its character code and compared with the integer values of
            // MPosLabelBlock. The option character therefore has to equal an enum value exactly,
            // and anything else returns MPOS_FAIL_INVALID_PARAMETER before any bytes are sent.
            if (optionList.Any(x => x == option) == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBlock : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBlock : END");

                return MPosResult.MPOS_FAIL_INVALID_PARAMETER;
            }

            // position
            if (startPosX < 0)
            {
                startPosX = 0;
            }
            if (startPosY < 0)
            {
                startPosY = 0;
            }
            if (endPosX < 0)
            {
                endPosX = 0;
            }
            if (endPosY < 0)
            {
                endPosY = 0;
            }

            // width
            if (thickness < 1)
            {
                // Thickness is clamped for every option, but only the two OLD cases put it into
                // the command.
                thickness = 1;
            }

            // drawBlockCommand : BDp1,p2,p3,p4,p5 OR BDp1,p2,p3,p4,p5,p6
            // C6 : BDp1,p2,p3,p4,p5
            // B6 : BDp1,p2,p3,p4,p5,p6
            string cmdLabelBlock = "BD";

            // p1 : StartX
            cmdLabelBlock += startPosX.ToString() + ",";

            // p2 : StartY
            cmdLabelBlock += startPosY.ToString() + ",";

            // p3 : endX
            cmdLabelBlock += endPosX.ToString() + ",";

            // p4 : endY
            cmdLabelBlock += endPosY.ToString() + ",";

            // The cast back to MPosLabelBlock only selects how the tail is built, and
            // option.ToString() appends the character itself. For example, with corners (10, 20)
            // and (300, 20), thickness 3 and option 'B', the old-box case gives
            // "BD10,20,300,20,B,3".
            switch ((MPosLabelBlock)option)
            {
                case MPosLabelBlock.BLOCK_HORIZONTAL_LINE:              // D : Horizontal line
                case MPosLabelBlock.BLOCK_VERTICAL_LINE:                // E : Vertical line
                case MPosLabelBlock.BLOCK_MAX:                          // O : Max
                    cmdLabelBlock += option.ToString();     
                    break;    

                case MPosLabelBlock.BLOCK_OLD_BOX:                      // B : OLD Box
                case MPosLabelBlock.BLOCK_OLD_STRIKE_LINE:              // S : OLD Strike line
                    cmdLabelBlock = cmdLabelBlock + option.ToString() + ",";

                    // p5 : Thickness
                    cmdLabelBlock += thickness.ToString();
                    break;

                // The fill box carries its option letter alone, for example "BD10,20,300,20,C".
                case MPosLabelBlock.BLOCK_NEW_FILL_BOX:                 // C : NEW Fill Box
                    cmdLabelBlock += option.ToString();
                    break;
            }

            // The command is made of digits, commas and the option character, and it is encoded as
            // ASCII with CR LF appended.
            byte[] dataToSend = System.Text.Encoding.ASCII.GetBytes(cmdLabelBlock + "\r\n");
            int writtenBytes = await _MPosConnection.writeAsync(DeviceID, dataToSend, true, true);

            MPosDebug.WriteLine("PrinterImplementation drawBlock : written bytes = " + writtenBytes);
            MPosDebug.WriteLine("PrinterImplementation drawBlock : END");

            // Only a count of zero or less is reported as MPOS_FAIL_WRITE. Any positive count
            // returns MPOS_SUCCESS.
            if (writtenBytes <= 0)
            {
                return MPosResult.MPOS_FAIL_WRITE;
            }

            return MPosResult.MPOS_SUCCESS;
        }

        /// <summary>
        /// Builds a B2 command with the mode checked against MPosLabelMaxicodeMode and negative
        /// coordinates raised to 0. For example, mode 2 at (50, 100) with data ABC yields
        /// "B250,100,M,2,'ABC'" followed by CR LF. The data is placed between single quotes exactly
        /// as given.
        /// </summary>
        public async Task<int> drawBarcodeMaxiCode(int mode, string data, int xPos, int yPos)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMaxiCode : START");
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMaxiCode : data = " + data + ", xPos = " + xPos + ", yPos = " + yPos);

            if (IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMaxiCode : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMaxiCode : END");

                return MPosResult.MPOS_FAIL_NO_OPEN;
            }

            // mode
            IEnumerable<int> modeList = Enum.GetValues(typeof(MPosLabelMaxicodeMode)).Cast<int>();
            if (modeList.Any(x => x == mode) == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMaxiCode : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMaxiCode : END");

                return MPosResult.MPOS_FAIL_INVALID_PARAMETER;
            }

            // position
            if (xPos < 0)
            {
                xPos = 0;
            }
            if (yPos < 0)
            {
                yPos = 0;
            }

            // B2p1,p2,M,p3
            // p1 : X Coordinates
            // p2 : Y Coordinates
            // p3 : Option
            // M : Maxicode
            string printCommand = "B2";

            // X 좌표 (p1)
            printCommand = printCommand + xPos.ToString() + ","
                                        // Y 좌표 (p2)
                                        + yPos.ToString() + ",";

            // Barcode Type - MaxiCode (M)
            printCommand += "M,";

            // Mode (p3)
            printCommand = printCommand + mode.ToString() + ","

                          // 바코드 Data (p4)
                          + "'" + data + "'\r\n";

            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMaxiCode : printCommand = " + printCommand);

            // UTF-8 is used rather than ASCII, so non-ASCII characters in the data keep their
            // bytes instead of becoming '?'.
            byte[] dataToSend = System.Text.Encoding.UTF8.GetBytes(printCommand);
            int writtenBytes = await _MPosConnection.writeAsync(DeviceID, dataToSend, true, true);

            MPosDebug.WriteLine("PrinterImplementation drawBarcodeMaxiCode : written bytes = " + writtenBytes);
            MPosDebug.WriteLine("PrinterImplementation drawBarcodeMaxiCode : END");

            // As in drawBlock, a zero or negative count is the only write failure, and an
            // exception from writeAsync escapes to the caller.
            if (writtenBytes <= 0)
            {
                return MPosResult.MPOS_FAIL_WRITE;
            }

            return MPosResult.MPOS_SUCCESS;
        }

        /// <summary>
        /// Four enum-coded settings are checked in order: error correction level, compression
        /// method, origin point, then rotation. The first value that is not a member of its enum
        /// returns MPOS_FAIL_INVALID_PARAMETER. The coordinates, module width, bar height and the
        /// row and column limits go into the command unchanged.
        /// </summary>
        public async Task<int> drawBarcodePDF417(int errorCorrectionLevel, int dataCompressionMethod, int barcodeOriginPoint, int rotation, string data, int xPos, int yPos, Boolean hri, int moduleWidth, int barHeight, int maximumRowCount, int maximumColumnCount)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePdf417 : START");
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePdf417 : data = " + data + ", xPos = " + xPos + ", yPos = " + yPos
                                                    + ", errorCorrectionLevel = " + errorCorrectionLevel + ", dataCompressionMethod = " + dataCompressionMethod
                                                    + ", barcodeOriginPoint = " + barcodeOriginPoint + ", rotation = " + rotation + ", hri = " + hri
                                                    + ", moduleWidth = " + moduleWidth + ", barHeight = " + barHeight
                                                    + ", maximumRowCount = " + maximumRowCount + ", maximumColumnCount = " + maximumColumnCount
                              );

            if (IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePdf417 : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePdf417 : END");

                return MPosResult.MPOS_FAIL_NO_OPEN;
            }

            // B4ps1,p2,p3,p4,p5,p6p7,p8,p9,p10,p11,p12
            IEnumerable<int> errorCorrectionLevelList = Enum.GetValues(typeof(MPosLabelPdf417ErrorCorrectionLevel)).Cast<int>();
            if (errorCorrectionLevelList.Any(x => x == errorCorrectionLevel) == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePdf417 : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePdf417 : END");

                return MPosResult.MPOS_FAIL_INVALID_PARAMETER;
            }

            IEnumerable<int> dataCompressionMethodList = Enum.GetValues(typeof(MPosLabelPdf417DataCompressionMethod)).Cast<int>();
            if (dataCompressionMethodList.Any(x => x == dataCompressionMethod) == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePdf417 : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePdf417 : END");

                return MPosResult.MPOS_FAIL_INVALID_PARAMETER;
            }

            IEnumerable<int> originPointList = Enum.GetValues(typeof(MPosLabelPdfBarcodeOriginPoint)).Cast<int>();
            if (originPointList.Any(x => x == barcodeOriginPoint) == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePdf417 : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePdf417 : END");

                return MPosResult.MPOS_FAIL_INVALID_PARAMETER;
            }

            IEnumerable<int> rotationList = Enum.GetValues(typeof(MPosLabelPdfRotation)).Cast<int>();
            if (rotationList.Any(x => x == rotation) == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePdf417 : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePdf417 : END");

                return MPosResult.MPOS_FAIL_INVALID_PARAMETER;
            }

            // B4ps1,p2,p3,p4,p5,p6p7,p8,p9,p10,p11,p12
            string printCommand = "B4";

            // p1 : X 좌표
            printCommand = printCommand + xPos.ToString() + ","

                         // p2 : Y 좌표
                         + yPos.ToString() + ",";

            // p3 : HRI
            if (hri == true)
            {
                // The hri flag chooses between HRI_ON and HRI_OFF, and the chosen member is
                // written through its ToString.
                printCommand += MPosLabelBarcodeHri.HRI_ON.ToString() + ",";
            }
            else
            {
                printCommand += MPosLabelBarcodeHri.HRI_OFF.ToString() + ",";
            }

            // After the HRI field the order is fixed: level, compression, origin, rotation, module
            // width, bar height, maximum rows, maximum columns, then the quoted data. For example,
            // (10, 20) with every setting 1, module width 2, height 10, rows 0, columns 0 and data
            // X gives "B410,20,<hri>,1,1,1,1,2,10,0,0,'X'".
            printCommand = printCommand  // p4 : 솔츠레벨
                                       + errorCorrectionLevel.ToString() + ","

                                       // p5 : 데이터 압축 방식
                                       + dataCompressionMethod.ToString() + ","

                                       // p6 : 원점 설정
                                       + barcodeOriginPoint.ToString() + ","

                                       // p7 :회전
                                       + rotation.ToString() + ",";
           
            // p8 : 가로 비율 조정
            printCommand = printCommand + moduleWidth.ToString() + ","

                                        // p9 :세로 비율 조정
                                        + barHeight.ToString() + ",";

            // p10 : max row
            printCommand = printCommand + maximumRowCount.ToString() + ","

                          //  p11 : 좌우 최대 컬럼 개수
                          // 데이터 바이트 수 (p12)
                          // 데이터 (p13)
                          + maximumColumnCount.ToString() + ",'"
                          + data
                          + "'\r\n";

            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePdf417 : printCommand = " + printCommand);

            // Encoded as UTF-8, like the MaxiCode command, so the quoted data keeps any non-ASCII
            // bytes.
            byte[] dataToSend = System.Text.Encoding.UTF8.GetBytes(printCommand);
            int writtenBytes = await _MPosConnection.writeAsync(DeviceID, dataToSend, true, true);

            MPosDebug.WriteLine("PrinterImplementation drawBarcodePdf417 : written bytes = " + writtenBytes);
            MPosDebug.WriteLine("PrinterImplementation drawBarcodePdf417 : END");

            if (writtenBytes <= 0)
            {
                return MPosResult.MPOS_FAIL_WRITE;
            }

            return MPosResult.MPOS_SUCCESS;
        }

        /// <summary>
        /// Checks model, error correction level and rotation against their enums in that order, and
        /// each failure returns MPOS_FAIL_INVALID_PARAMETER. Negative coordinates are then raised
        /// to 0, while size and data go into the command unchanged.
        /// </summary>
        public async Task<int> drawBarcodeQrCode(int model, int errorCorrectionLevel, int rotation, string data, int xPos, int yPos, int size)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeQrCode : START");
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeQrCode : data = " + data + ", xPos = " + xPos + ", yPos = " + yPos + ", size = " + size);

            if (IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeQrCode : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeQrCode : END");

                return MPosResult.MPOS_FAIL_NO_OPEN;
            }

            // model
            IEnumerable<int> modelList = Enum.GetValues(typeof(MPosLabelQrCodeModel)).Cast<int>();
            if (modelList.Any(x => x == model) == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeQrCode : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeQrCode : END");

                return MPosResult.MPOS_FAIL_INVALID_PARAMETER;
            }

            // error level
            IEnumerable<int> errorCorrectionLevelList = Enum.GetValues(typeof(MPosLabelQrCodeErrorCorrectionLevel)).Cast<int>();
            if (errorCorrectionLevelList.Any(x => x == errorCorrectionLevel) == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeQrCode : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeQrCode : END");

                return MPosResult.MPOS_FAIL_INVALID_PARAMETER;
            }

            // rotation
            IEnumerable<int> rotationList = Enum.GetValues(typeof(MPosLabelQrCodeRotation)).Cast<int>();
            if (rotationList.Any(x => x == rotation) == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeQrCode : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeQrCode : END");

                return MPosResult.MPOS_FAIL_INVALID_PARAMETER;
            }

            // position
            if (xPos < 0)
            {
                xPos = 0;
            }
            if (yPos < 0)
            {
                yPos = 0;
            }

            // B3p1,p2,p3,p4,D,p5,p6
            // P3 : model
            // 1 = 일반 모델 2 (비이 콘 모델)
            // 2 = 추가 모드 모델 2
            // artificial = 일반 모델 1

            // P4 : errorCorrectionLevel
            // L = 7% 정정 가능
            // M = 15% 정정 가능
            // Q = 25% 정정 가능
            // H = 30% 정정 가능

            // P5 : size
            // 1 셀 당 도트 수를 지정 (1 ~ 8)

            // p6 : data
            // L = 0 ~ 2953 Byte
            // M = 0 ~ 2331 Byte
            // Q = 0 ~ 1663 Byte
            // H = 0 ~ 1272 Byte
            string printCommand = "B3";

            // X 좌표 (p1)
            printCommand = printCommand + xPos.ToString() + ","

                          // Y 좌표 (p2)
                          + yPos.ToString() + ",";

            // 회전 방향
            printCommand = printCommand + rotation.ToString() + ",";

            // QR 코드 타입 - 디폴트 10 을 권장 (p3)
            printCommand = printCommand + model.ToString() + ","

                          // 보정 레벨 - 디폴트 H (p4)
                          + errorCorrectionLevel.ToString() + ","

                                            // QR 코드 셀 크기 - 디폴트 5 을 권장 (p5)
                                            + size.ToString() + ",";

            // QR 코드 Data (p6)
            printCommand = printCommand + "'" + data + "'\r\n";

            // The fields are written as x, y, rotation, model, error level, size, then the quoted
            // data. For example, rotation 0, model 2, level 3 and size 5 at (10, 20) with data hi
            // produce "B310,20,0,2,3,5,'hi'" followed by CR LF.
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeQrCode : printCommand = " + printCommand);

            byte[] dataToSend = System.Text.Encoding.UTF8.GetBytes(printCommand);
            int writtenBytes = await _MPosConnection.writeAsync(DeviceID, dataToSend, true, true);

            MPosDebug.WriteLine("PrinterImplementation drawBarcodeQrCode : written bytes = " + writtenBytes);
            MPosDebug.WriteLine("PrinterImplementation drawBarcodeQrCode : END");

            // As with the other text commands, only a zero or negative count is reported as
            // MPOS_FAIL_WRITE.
            if (writtenBytes <= 0)
            {
                return MPosResult.MPOS_FAIL_WRITE;
            }

            return MPosResult.MPOS_SUCCESS;
        }
    }
}
