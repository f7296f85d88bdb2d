/*
 * Builds the label printer's command lines for the less common barcodes and for device-font text,
 * and writes each one to the printer as a single line. Each builder logs its inputs, checks its
 * enum-valued arguments against the declared enum values and returns 1004 before anything is sent,
 * then raises or lowers the numeric arguments into range. It joins the fields with commas, wraps
 * the data in single quotes and ends the line with CR LF. Barcode lines go out through
 * writeCommandLine as UTF-8, while text lines are built and written directly with the text in the
 * current code page. All of them use the connection, device id and character-set fields held by
 * the other parts of this partial class.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Plugin.BravoRia.Abstractions;

namespace Plugin.BravoRia
{
    internal partial class MPosDeviceLabelPrinterImplementation : MPosControllerLabelPrinter, MPosControllerDevices
    {
        /// <summary>
        /// Builds one linear barcode line "B1x,y,type,narrow,wide,height,rotation,hri,quiet,'data'"
        /// and writes it to the device; type is the MPosLabelBarcode1DType number, hri the
        /// MPosLabelBarcodeHri number. Returns 0 on success, 1004 for a type, HRI or rotation
        /// outside its enum, and 1000 if nothing was written.
        /// </summary>
        private async Task<int> async_DrawBarcode1D(string data, int xPos, int yPos, int barcodeType, int widthNarrow, int widthWide, int height, int hri, int quietZoneWidth, int rotation)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcode1D : START");
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcode1D : data = " + data + ", xPos = " + xPos + ", yPos = " + yPos + ", barcodeType = " + barcodeType);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcode1D : widthNarrow = " + widthNarrow + ", widthWide = " + widthWide + ", height = " + height + ", hri = " + hri + ", quietZoneWidth = " + quietZoneWidth + ", rotation = " + rotation);

            // Cast<int> unboxes each enum value, which works only while these enums have int as
            // their underlying type. Validation comes before any clamping and before any write, so
            // one bad type, HRI or rotation sends nothing.
            if (Enum.GetValues(typeof(MPosLabelBarcode1DType)).Cast<int>().Any(x => x == barcodeType) == false
                || Enum.GetValues(typeof(MPosLabelBarcodeHri)).Cast<int>().Any(x => x == hri) == false
                || Enum.GetValues(typeof(MPosLabelRotation)).Cast<int>().Any(x => x == rotation) == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcode1D : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcode1D : END");
                return MPosResult.MPOS_FAIL_INVALID_PARAMETER;
            }

            // Negative positions and quiet zones become 0, bar sizes below 1 become 1.
            if (xPos < 0) xPos = 0;
            // These barcode builders never test IsOpen themselves, unlike the device-font text
            // method below.
            if (yPos < 0) yPos = 0;
            if (widthNarrow < 1) widthNarrow = 1;
            if (widthWide < 1) widthWide = 1;
            if (height < 1) height = 1;
            if (quietZoneWidth < 0) quietZoneWidth = 0;

            // The x position follows "B1" with no separator. For example, x 10, y 60, type 0,
            // narrow 2, wide 4, height 60, hri 1, quiet zone 0 and rotation 0 build
            // "B110,60,0,2,4,60,0,1,0,'12345'\r\n".
            string printCommand = "B1" + xPos + "," + yPos + "," + barcodeType + ",";
            printCommand += widthNarrow + "," + widthWide + "," + height + ",";
            // Rotation is placed before hri here, the reverse of the parameter order.
            printCommand += rotation + "," + hri + "," + quietZoneWidth + ",";
            // The data goes between single quotes exactly as given, without escaping; a null data
            // string concatenates as empty and gives ''.
            printCommand += "'" + data + "'" + "\r\n";

            // The result is 0 or 1000 from writeCommandLine; 1002 is never returned here.
            return await writeCommandLine("drawBarcode1D", printCommand);
        }

        /// <summary>
        /// Builds one Code 49 line "B2x,y,F,narrow,wide,height,hri,startingMode,rotation,'data'"
        /// (F: forty-nine, a stacked symbol like the other "B2" codes). Same return codes as
        /// async_DrawBarcode1D; HRI and rotation are the values that are validated.
        /// </summary>
        private async Task<int> async_DrawBarcodeCode49(string data, int xPos, int yPos, int widthNarrow, int widthWide, int height, int hri, int startingMode, int rotation)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeCode49 : START");
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeCode49 : data = " + data + ", xPos = " + xPos + ", yPos = " + yPos);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeCode49 : widthNarrow = " + widthNarrow + ", widthWide = " + widthWide + ", height = " + height + ", hri = " + hri + ", startingMode = " + startingMode + ", rotation = " + rotation);

            // The symbology is fixed as F in the command, so only HRI and rotation need checking.
            if (Enum.GetValues(typeof(MPosLabelBarcodeHri)).Cast<int>().Any(x => x == hri) == false
                || Enum.GetValues(typeof(MPosLabelRotation)).Cast<int>().Any(x => x == rotation) == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeCode49 : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeCode49 : END");
                return MPosResult.MPOS_FAIL_INVALID_PARAMETER;
            }

            // The starting mode is kept within 0..7.
            if (xPos < 0) xPos = 0;
            if (yPos < 0) yPos = 0;
            if (widthNarrow < 1) widthNarrow = 1;
            if (widthWide < 1) widthWide = 1;
            if (height < 1) height = 1;
            if (startingMode < 0) startingMode = 0;
            // For example, a starting mode of 9 is sent as 7 and -2 as 0.
            if (startingMode > 7) startingMode = 7;

            // With x 5 and y 0 the line starts "B25,0,F,".
            string printCommand = "B2" + xPos + "," + yPos + ",F,";
            printCommand += widthNarrow + "," + widthWide + "," + height + ",";
            // Here the fields follow the parameter order: hri, starting mode, then rotation.
            printCommand += hri + "," + startingMode + "," + rotation + ",";
            printCommand += "'" + data + "'" + "\r\n";

            return await writeCommandLine("drawBarcodeCode49", printCommand);
        }

        /// <summary>
        /// Builds one MSI line "B1x,y,M,narrow,wide,height,checkDigitSelection,printCheckDigit(1/0),hri,rotation,'data'".
        /// checkDigitSelection is kept within 0 (none) .. 3. Same return codes as async_DrawBarcode1D.
        /// </summary>
        private async Task<int> async_DrawBarcodeMSI(string data, int xPos, int yPos, int narrowWidth, int wideWidth, int height, int checkDigitSelection, bool printCheckDigit, int hri, int rotation)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMSI : START");
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMSI : data = " + data + ", xPos = " + xPos + ", yPos = " + yPos);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMSI : narrowWidth = " + narrowWidth + ", wideWidth = " + wideWidth + ", height = " + height + ", checkDigitSelection = " + checkDigitSelection + ", printCheckDigit = " + printCheckDigit + ", hri = " + hri + ", rotation = " + rotation);

            if (Enum.GetValues(typeof(MPosLabelBarcodeHri)).Cast<int>().Any(x => x == hri) == false
                || Enum.GetValues(typeof(MPosLabelRotation)).Cast<int>().Any(x => x == rotation) == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMSI : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMSI : END");
                return MPosResult.MPOS_FAIL_INVALID_PARAMETER;
            }

            if (xPos < 0) xPos = 0;
            if (yPos < 0) yPos = 0;
            if (narrowWidth < 1) narrowWidth = 1;
            if (wideWidth < 1) wideWidth = 1;
            if (height < 1) height = 1;
            if (checkDigitSelection < 0) checkDigitSelection = 0;
            // For example, a check-digit selection of 5 is sent as 3 and -1 as 0.
            if (checkDigitSelection > 3) checkDigitSelection = 3;

            string printCommand = "B1" + xPos + "," + yPos + ",M,";
            printCommand += narrowWidth + "," + wideWidth + "," + height + ",";
            // The bool becomes "1," or "0,", directly after the check-digit selection.
            printCommand += checkDigitSelection + "," + (printCheckDigit ? "1," : "0,");
            printCommand += hri + "," + rotation + ",";
            printCommand += "'" + data + "'" + "\r\n";

            return await writeCommandLine("drawBarcodeMSI", printCommand);
        }

        /// <summary>
        /// Builds one Plessey line "B1x,y,P,narrow,wide,height,printCheckDigit(1/0),hri,rotation,'data'".
        /// Same return codes as async_DrawBarcode1D.
        /// </summary>
        private async Task<int> async_DrawBarcodePlessey(string data, int xPos, int yPos, int narrowWidth, int wideWidth, int height, bool printCheckDigit, int hri, int rotation)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePlessey : START");
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePlessey : data = " + data + ", xPos = " + xPos + ", yPos = " + yPos);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePlessey : narrowWidth = " + narrowWidth + ", wideWidth = " + wideWidth + ", height = " + height + ", printCheckDigit = " + printCheckDigit + ", hri = " + hri + ", rotation = " + rotation);

            if (Enum.GetValues(typeof(MPosLabelBarcodeHri)).Cast<int>().Any(x => x == hri) == false
                || Enum.GetValues(typeof(MPosLabelRotation)).Cast<int>().Any(x => x == rotation) == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePlessey : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePlessey : END");
                return MPosResult.MPOS_FAIL_INVALID_PARAMETER;
            }

            if (xPos < 0) xPos = 0;
            if (yPos < 0) yPos = 0;
            if (narrowWidth < 1) narrowWidth = 1;
            if (wideWidth < 1) wideWidth = 1;
            if (height < 1) height = 1;

            string printCommand = "B1" + xPos + "," + yPos + ",P,";
            printCommand += narrowWidth + "," + wideWidth + "," + height + ",";
            // Plessey has no check-digit selection field, so the print flag comes directly after
            // the height.
            printCommand += (printCheckDigit ? "1," : "0,") + hri + "," + rotation + ",";
            printCommand += "'" + data + "'" + "\r\n";

            return await writeCommandLine("drawBarcodePlessey", printCommand);
        }

        /// <summary>
        /// Builds one TLC39 line "B1x,y,T,narrow,wide,height,pdfRowHeight,pdfNarrowWidth,rotation,'data'"
        /// (a Code 39 symbol with its MicroPDF417 part). Same return codes as async_DrawBarcode1D.
        /// </summary>
        private async Task<int> async_DrawBarcodeTLC39(string data, int xPos, int yPos, int narrowWidth, int wideWidth, int height, int rowHeightOfMicroPDF417, int narrowWidthOfMicroPDF417, int rotation)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeTLC39 : START");
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeTLC39 : data = " + data + ", xPos = " + xPos + ", yPos = " + yPos);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeTLC39 : narrowWidth = " + narrowWidth + ", wideWidth = " + wideWidth + ", height = " + height + ", rowHeightOfMicroPDF417 = " + rowHeightOfMicroPDF417 + ", narrowWidthOfMicroPDF417 = " + narrowWidthOfMicroPDF417 + ", rotation = " + rotation);

            // Only rotation is validated, because the TLC39 line has no type or HRI field.
            if (Enum.GetValues(typeof(MPosLabelRotation)).Cast<int>().Any(x => x == rotation) == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeTLC39 : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeTLC39 : END");
                return MPosResult.MPOS_FAIL_INVALID_PARAMETER;
            }

            if (xPos < 0) xPos = 0;
            if (yPos < 0) yPos = 0;
            if (narrowWidth < 1) narrowWidth = 1;
            if (wideWidth < 1) wideWidth = 1;
            if (height < 1) height = 1;
            if (rowHeightOfMicroPDF417 < 1) rowHeightOfMicroPDF417 = 1;
            // Both MicroPDF417 sizes are raised to at least 1 and have no upper limit.
            if (narrowWidthOfMicroPDF417 < 1) narrowWidthOfMicroPDF417 = 1;

            string printCommand = "B1" + xPos + "," + yPos + ",T,";
            printCommand += narrowWidth + "," + wideWidth + "," + height + ",";
            printCommand += rowHeightOfMicroPDF417 + "," + narrowWidthOfMicroPDF417 + "," + rotation + ",";
            printCommand += "'" + data + "'" + "\r\n";

            return await writeCommandLine("drawBarcodeTLC39", printCommand);
        }

        /// <summary>
        /// Builds one RSS (GS1 DataBar) line "B2x,y,R,type,magnification,separatorHeight,height,segmentWidth,rotation,'data'";
        /// type is the MPosLabelRssType number. Magnification is kept within 1..10, the separator
        /// height within 1..2 and the segment width within 2..22. Same return codes as
        /// async_DrawBarcode1D.
        /// </summary>
        private async Task<int> async_DrawBarcodeRSS(string data, int xPos, int yPos, int barcodeType, int magnification, int separatorHeight, int barcodeHeight, int segmentWidth, int rotation)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeRSS : START");
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeRSS : data = " + data + ", xPos = " + xPos + ", yPos = " + yPos + ", barcodeType = " + barcodeType);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeRSS : magnification = " + magnification + ", separatorHeight = " + separatorHeight + ", barcodeHeight = " + barcodeHeight + ", segmentWidth = " + segmentWidth + ", rotation = " + rotation);

            if (Enum.GetValues(typeof(MPosLabelRssType)).Cast<int>().Any(x => x == barcodeType) == false
                || Enum.GetValues(typeof(MPosLabelRotation)).Cast<int>().Any(x => x == rotation) == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeRSS : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeRSS : END");
                return MPosResult.MPOS_FAIL_INVALID_PARAMETER;
            }

            if (xPos < 0) xPos = 0;
            if (yPos < 0) yPos = 0;
            // For example, magnification 0 becomes 1 and 15 becomes 10, and a segment width of 30
            // becomes 22.
            if (magnification < 1) magnification = 1;
            if (magnification > 10) magnification = 10;
            if (separatorHeight < 1) separatorHeight = 1;
            if (separatorHeight > 2) separatorHeight = 2;
            // The bar height is only raised to 1; it has no upper limit, unlike the other RSS
            // sizes.
            if (barcodeHeight < 1) barcodeHeight = 1;
            if (segmentWidth < 2) segmentWidth = 2;
            if (segmentWidth > 22) segmentWidth = 22;

            // The RSS type is sent as its MPosLabelRssType number right after the fixed R.
            string printCommand = "B2" + xPos + "," + yPos + ",R,";
            printCommand += barcodeType + "," + magnification + "," + separatorHeight + ",";
            printCommand += barcodeHeight + "," + segmentWidth + "," + rotation + ",";
            printCommand += "'" + data + "'" + "\r\n";

            return await writeCommandLine("drawBarcodeRSS", printCommand);
        }

        /// <summary>
        /// Builds one device-font text line: the character set select prefix, then
        /// "Tx,y,font,width,height,+/-space,B|N,R|N,rotation,L|R|C,0|1,'text'" where the alignment
        /// field is left out for right-to-left text, as in drawTextVectorFont. Width and height
        /// are magnifications kept within 1..9. The text is encoded in the current code page.
        /// Returns 0 on success (also when the text is empty and nothing is sent), 1002 if not
        /// open, 1004 for a font, rotation or alignment outside its enum, 1000 if nothing was written.
        /// </summary>
        private async Task<int> async_DrawTextDeviceFont(string data, int xPos, int yPos, char fontSelection, int fontWidth, int fontHeight, int rightSpace, int rotation, bool reverse, bool bold, bool rightToLeft, int alignment)
        {
            // The result stays 0 unless a write is made and fails.
            int returnStatus = MPosResult.MPOS_SUCCESS;

            MPosDebug.WriteLine("LabelPrinterImplementation drawTextDeviceFont : START");
            MPosDebug.WriteLine("LabelPrinterImplementation drawTextDeviceFont : data = " + data + ", xPos = " + xPos + ", yPos = " + yPos);
            MPosDebug.WriteLine("LabelPrinterImplementation drawTextDeviceFont : fontSelection = " + fontSelection + ", fontWidth = " + fontWidth + ", fontHeight = " + fontHeight + ", rightSpace = " + rightSpace);
            MPosDebug.WriteLine("LabelPrinterImplementation drawTextDeviceFont : rotation = " + rotation + ", reverse = " + reverse + ", bold = " + bold + ", rightToLeft = " + rightToLeft + ", alignment = " + alignment);

            // The open check comes before validation, so a closed device gets 1002 even when its
            // parameters are also invalid.
            if (IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawTextDeviceFont : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation drawTextDeviceFont : END");
                return MPosResult.MPOS_FAIL_NO_OPEN;
            }

            // fontSelection is a char and is matched by its character code, as in drawTextVectorFont.
            bool[] checkParams = { true, true, true };
            checkParams[0] = Enum.GetValues(typeof(MPosLabelDeviceFont)).Cast<int>().Any(x => x == fontSelection);
            checkParams[1] = Enum.GetValues(typeof(MPosLabelRotation)).Cast<int>().Any(x => x == rotation);
            checkParams[2] = Enum.GetValues(typeof(MPosLabelAlignment)).Cast<int>().Any(x => x == alignment);
            // All three checks are computed before this test; if any one is false the call returns
            // 1004 and nothing is sent.
            if (checkParams.All(x => x == true) != true)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawTextDeviceFont : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawTextDeviceFont : END");
                return MPosResult.MPOS_FAIL_INVALID_PARAMETER;
            }

            if (xPos < 0) xPos = 0;
            if (yPos < 0) yPos = 0;
            // For example, a width of 12 is sent as 9 and 0 as 1.
            if (fontWidth < 1) fontWidth = 1;
            if (fontWidth > 9) fontWidth = 9;
            if (fontHeight < 1) fontHeight = 1;
            if (fontHeight > 9) fontHeight = 9;

            // The character-set prefix is built from ICS and CodePage as they are at call time and
            // goes out in the same write as the text command.
            String command = getCharSetSelectCommand((int)ICS, (int)CodePage) + "T"; // Command Header
            command += xPos + "," + yPos + "," + fontSelection + ",";
            command += fontWidth + "," + fontHeight + ",";
            // For example, -3 becomes "-3," and 0 becomes "+0,". Math.Abs throws an
            // OverflowException for int.MinValue.
            command += (rightSpace >= 0 ? "+" : "-") + Math.Abs(rightSpace) + ",";
            // Bold is written before reverse, although the parameters list reverse first.
            command += (bold ? "B," : "N,") + (reverse ? "R," : "N,");
            command += rotation + ",";
            // For right-to-left text the alignment field is left out entirely, even though the
            // alignment was still validated above.
            if (rightToLeft != true)
            {
                switch ((MPosLabelAlignment)alignment)
                {
                    case MPosLabelAlignment.MPOS_LABEL_ALIGNMENT_LEFT: command += "L,"; break;
                    case MPosLabelAlignment.MPOS_LABEL_ALIGNMENT_RIGHT: command += "R,"; break;
                    case MPosLabelAlignment.MPOS_LABEL_ALIGNMENT_CENTER: command += "C,"; break;
                }
            }
            command += (rightToLeft ? "1," : "0,") + "'"; // Direction, Data Header

            // Device fonts print in the code page chosen by setTextEncoding or setCharacterset.
            byte[] textData = getEncodedTextData(data);
            // A null from getEncodedTextData skips the write and leaves the result at 0.
            if (textData != null)
            {
                // Only the text uses the code page; the command head and the closing quote with CR
                // LF are ASCII.
                byte[] printData = MPosByteArrayHelper.concat(new byte[][] { Encoding.ASCII.GetBytes(command), textData, Encoding.ASCII.GetBytes("'\r\n") });

                int bytesWritten = await _MPosConnection.writeAsync(DeviceID, printData, true, true, 3000u);
                MPosDebug.WriteLine("PrinterImplementation drawTextDeviceFont : written bytes = " + bytesWritten);
                // A count of zero or less makes the result 1000.
                if (bytesWritten <= 0)
                {
                    returnStatus = MPosResult.MPOS_FAIL_WRITE;
                }
            }

            MPosDebug.WriteLine("PrinterImplementation drawTextDeviceFont : END");
            return returnStatus;
        }

        /// <summary>
        /// Writes one barcode command line as UTF-8; 0 when something was written, else 1000.
        /// The public draw calls have checked the connection before.
        /// </summary>
        private async Task<int> writeCommandLine(string name, string printCommand)
        {
            // The logged command includes the full barcode data.
            MPosDebug.WriteLine("LabelPrinterImplementation " + name + " : printCommand = " + printCommand);

            // Barcode lines are encoded as UTF-8, unlike device-font text, so any non-ASCII data
            // goes out as multi-byte UTF-8 sequences.
            int writtenBytes = await _MPosConnection.writeAsync(DeviceID, Encoding.UTF8.GetBytes(printCommand), true, true, 3000);

            MPosDebug.WriteLine("PrinterImplementation " + name + " : written bytes = " + writtenBytes + ", END");
            // The literals match MPosResult.MPOS_FAIL_WRITE and MPOS_SUCCESS.
            return (writtenBytes <= 0) ? 1000 : 0;
        }
    }
}
