/*
 * Sends barcode drawing commands for a label printer as single text lines over an open device
 * connection. Each method refuses to run unless the printer is open, checks any rotation or mode
 * argument against its enum and clamps numeric arguments into fixed ranges instead of rejecting
 * them. It then builds one comma-separated command with the data in single quotes and a trailing
 * CRLF, encodes it as UTF-8 and writes it with `_MPosConnection.writeAsync` for `DeviceID`. The
 * int result is `MPOS_SUCCESS`, `MPOS_FAIL_NO_OPEN`, `MPOS_FAIL_INVALID_PARAMETER` or
 * `MPOS_FAIL_WRITE`.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Plugin.BravoRia.Abstractions;

namespace Plugin.BravoRia
{
    partial class MPosDeviceLabelPrinterImplementation
    {
        /// <summary>
        /// Draws a Data Matrix symbol. For example, xPos -5, yPos 20, size 7, reverse true, data
        /// "AB" and a valid rotation r produce "B20,20,D,4,R,r,'AB'" followed by CRLF.
        /// </summary>
        async Task<int> drawBarcodeDataMatrix(int rotation, string data, int xPos, int yPos, int size, bool reverse)
        {
            // Stays at success unless the write reports no bytes; the early exits return their own
            // codes directly.
            int ret = MPosResult.MPOS_SUCCESS;

            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeDataMatrix : START");

            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeDataMatrix : data = " + data + ", xPos = " + xPos + ", yPos = " + yPos);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeDataMatrix : size = " + size + ", reverse = " + reverse);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeDataMatrix : rotation = " + rotation);

            // The open check comes first, so a closed printer reports `MPOS_FAIL_NO_OPEN` even
            // when the arguments are also invalid.
            if (this.IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeDataMatrix : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeDataMatrix : END");

                return MPosResult.MPOS_FAIL_NO_OPEN;
            }

            // Rotation must equal the integer value of some `MPosLabelRotation` member. Unlike the
            // numeric arguments below, it is rejected rather than clamped.
            if (Enum.GetValues(typeof(MPosLabelRotation)).Cast<int>().Any(x => x == rotation) == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeDataMatrix : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeDataMatrix : END");

                return MPosResult.MPOS_FAIL_INVALID_PARAMETER;
            }

            // Negative coordinates are raised to 0 and never rejected. There is no upper bound, so
            // positions past the label edge pass through unchanged.
            if (xPos < 0)
            {
                xPos = 0;
            }

            if (yPos < 0)
            {
                yPos = 0;
            }

            // Size is forced into 1 to 4, so 0 becomes 1 and 9 becomes 4.
            if (size < 1)
            {
                size = 1;
            }

            if (size > 4)
            {
                size = 4;
            }

            // drawBarcodeDataMatrix
            string printCommand = "B2";
            // No separator follows the "B2" prefix, so x = 0 yields "B20," and x = 135 yields
            // "B2135,".
            printCommand += xPos.ToString() + "," + yPos.ToString() + ",";
            printCommand += "D,";   // drawBarcodeDataMatrix
            printCommand += size.ToString() + ",";
            // The reverse flag is sent as the letter R or N, not as a digit like the flags in the
            // other commands.
            if (reverse == true)
            {
                printCommand += "R,";
            }
            else
            {
                printCommand += "N,";
            }
            printCommand += rotation.ToString() + ",";
            // The data goes inside single quotes as is, with no escaping. A null string
            // concatenates as empty, giving ''.
            printCommand += "'" + data + "'" + "\r\n";

            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeDataMatrix : printCommand = " + printCommand);

            // UTF-8 encoding means non-ASCII data characters occupy more than one byte on the
            // wire.
            byte[] bytesCommand = Encoding.UTF8.GetBytes(printCommand);

            // The same fixed write arguments are used by every command in this file. Any exception
            // from the write is not caught and propagates through the returned task.
            int writtenBytes = await _MPosConnection.writeAsync(DeviceID, bytesCommand, true, true, 3000);

            MPosDebug.WriteLine("PrinterImplementation drawBarcodeDataMatrix : written bytes = " + writtenBytes);

            // Only a zero or negative byte count counts as failure; a partial positive count still
            // returns success.
            if (writtenBytes <= 0)
            {
                ret = MPosResult.MPOS_FAIL_WRITE;
            }

            MPosDebug.WriteLine("PrinterImplementation drawBarcodeDataMatrix : END");

            return (ret);
        }

        /// <summary>
        /// Draws an Aztec symbol. The command carries more fields than the others: size,
        /// extended-channel flag, error correction level, menu flag, symbol count, optional ID,
        /// rotation, then the quoted data.
        /// </summary>
        async Task<int> drawBarcodeAztec(int rotation, string data, int xPos, int yPos, int size, bool extendedChannel, int errorCorrectionLevel, bool menuSymbol, int numberOfSymbols, string optionalID)
        {
            int ret = MPosResult.MPOS_SUCCESS;

            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeAztec : START");

            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeAztec : data = " + data + ", xPos = " + xPos + ", yPos = " + yPos + ", size = " + size);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeAztec : extendedChannel = " + extendedChannel + ",  errorCorrectionLevel = " + errorCorrectionLevel);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeAztec : menuSymbol = " + menuSymbol + ",  numberOfSymbols = " + numberOfSymbols);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeAztec : optionalID = " + optionalID + ", rotation = " + rotation);

            if (this.IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeAztec : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeAztec : END");

                return MPosResult.MPOS_FAIL_NO_OPEN;
            }

            if (Enum.GetValues(typeof(MPosLabelRotation)).Cast<int>().Any(x => x == rotation) == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeAztec : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeAztec : END");

                return MPosResult.MPOS_FAIL_INVALID_PARAMETER;
            }

            if (xPos < 0)
            {
                xPos = 0;
            }

            if (yPos < 0)
            {
                yPos = 0;
            }

            if (size < 1)
            {
                size = 1;
            }

            // Size is clamped to 1 to 10, a wider range than Data Matrix allows.
            if (size > 10)
            {
                size = 10;
            }

            // The error correction level is clamped to 0 to 300, so -4 becomes 0 and 500 becomes
            // 300.
            if (errorCorrectionLevel < 0)
            {
                errorCorrectionLevel = 0;
            }

            if (errorCorrectionLevel > 300)
            {
                errorCorrectionLevel = 300;
            }

            // The number of symbols is clamped to 1 to 26, so 0 becomes 1 and 40 becomes 26.
            if (numberOfSymbols < 1)
            {
                numberOfSymbols = 1;
            }

            if (numberOfSymbols > 26)
            {
                numberOfSymbols = 26;
            }

            // drawBarcodeAztec
            string printCommand = "B2";
            printCommand += xPos.ToString() + "," + yPos.ToString() + ",";
            printCommand += "A,";   // drawBarcodeAztec
            printCommand += size.ToString() + ",";
            // The boolean flags in this command are sent as the digits 1 or 0.
            if (extendedChannel == true)
            {
                printCommand += "1,";
            }
            else
            {
                printCommand += "0,";
            }
            printCommand += errorCorrectionLevel.ToString() + ",";
            if (menuSymbol == true)
            {
                printCommand += "1,";
            }
            else
            {
                printCommand += "0,";
            }
            printCommand += numberOfSymbols.ToString() + ",";
            // The optional ID is inserted unvalidated and unquoted. A null value becomes an empty
            // field, giving two adjacent commas.
            printCommand += optionalID + ",";
            printCommand += rotation.ToString() + ",";
            // Rotation sits just before the data here, after all the Aztec-specific fields.
            printCommand += "'" + data + "'" + "\r\n";

            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeAztec : printCommand = " + printCommand);

            byte[] bytesCommand = Encoding.UTF8.GetBytes(printCommand);

            int writtenBytes = await _MPosConnection.writeAsync(DeviceID, bytesCommand, true, true, 3000);

            MPosDebug.WriteLine("PrinterImplementation drawBarcodeAztec : written bytes = " + writtenBytes);

            if (writtenBytes <= 0)
            {
                ret = MPosResult.MPOS_FAIL_WRITE;
            }

            MPosDebug.WriteLine("PrinterImplementation drawBarcodeAztec : END");

            return (ret);
        }

        /// <summary>
        /// Draws a CodaBlock symbol. It takes a mode character instead of a rotation, and the mode
        /// also picks the allowed row range.
        /// </summary>
        async Task<int> drawBarcodeCodaBlock(char mode, string data, int xPos, int yPos, int widthNarrow, int widthWide, int height, bool securityLevel, int numberOfCharactersPerRow, int numberOfRowToEncode)
        {
            int ret = MPosResult.MPOS_SUCCESS;

            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeCodaBlock : START");

            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeCodaBlock : data = " + data + ", xPos = " + xPos + ", yPos = " + yPos);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeCodaBlock : widthNarrow = " + widthNarrow + ", widthWide = " + widthWide + "height = " + height + ", securityLevel = " + securityLevel);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeCodaBlock : numberOfCharactersPerRow = " + numberOfCharactersPerRow + ", mode = " + mode + ", numberOfRowToEncode = " + numberOfRowToEncode);

            if (this.IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeCodaBlock : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeCodaBlock : END");

                return MPosResult.MPOS_FAIL_NO_OPEN;
            }

            // Parameter validation passes only if every entry in this array is true; only index 0
            // is computed below.
            bool[] checkParam = new bool[] { true, true };

            // The char is compared by its numeric code against the integer values of
            // `MPosLabelCodaBlockMode`. The mode is valid only when its character code matches one
            // of those values.
            checkParam[0] = Enum.GetValues(typeof(MPosLabelCodaBlockMode)).Cast<int>().Any(x => x == mode);

            if (checkParam.All(x => x == true) == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeCodaBlock : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeCodaBlock : END");

                return MPosResult.MPOS_FAIL_INVALID_PARAMETER;
            }

            if (xPos < 0)
            {
                xPos = 0;
            }

            if (yPos < 0)
            {
                yPos = 0;
            }

            // The narrow width, wide width and height only get a lower bound of 1. Any large value
            // passes through, and the narrow width is not compared with the wide width.
            if (widthNarrow < 1)
            {
                widthNarrow = 1;
            }

            if (widthWide < 1)
            {
                widthWide = 1;
            }
            if (height < 1)
            {
                height = 1;
            }

            // The number of characters per row is clamped to 2 to 62.
            if (numberOfCharactersPerRow < 2)
            {
                numberOfCharactersPerRow = 2;
            }

            if (numberOfCharactersPerRow > 62)
            {
                numberOfCharactersPerRow = 62;
            }

            // The char is converted to the enum through its numeric code, the same value checked
            // above.
            if ((MPosLabelCodaBlockMode)mode == MPosLabelCodaBlockMode.STACK_MODE_A)
            {
                // Stack mode A allows 1 to 18 rows, so 0 becomes 1 and 25 becomes 18.
                if (numberOfRowToEncode < 1)
                {
                    numberOfRowToEncode = 1;
                }

                if (numberOfRowToEncode > 18)
                {
                    numberOfRowToEncode = 18;
                }
            }
            else
            {
                // Every other valid mode allows only 2 to 4 rows, so a request for 1 row becomes 2
                // and 10 rows becomes 4.
                if (numberOfRowToEncode < 2)
                {
                    numberOfRowToEncode = 2;
                }

                if (numberOfRowToEncode > 4)
                {
                    numberOfRowToEncode = 4;
                }
            }

            // drawBarcodeCodaBlock
            string printCommand = "B2";
            printCommand += xPos.ToString() + "," + yPos.ToString() + ",";
            printCommand += "C,";       // drawBarcodeCodaBlock
            printCommand += widthNarrow.ToString() + ",";
            printCommand += widthWide.ToString() + ",";
            printCommand += height.ToString() + ",";
            if (securityLevel == true)
            {
                printCommand += "1,";
            }
            else
            {
                printCommand += "0,";
            }
            printCommand += numberOfCharactersPerRow.ToString() + ",";
            // `char.ToString` writes the mode as the character itself, not as the numeric code
            // used in the validation above.
            printCommand += mode.ToString() + ",";
            printCommand += numberOfRowToEncode.ToString() + ",";
            // This field is always sent as 0, after the row count and before the data.
            printCommand += "0,";
            printCommand += "'" + data + "'" + "\r\n";

            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeCodaBlock : printCommand = " + printCommand);

            byte[] bytesCommand = Encoding.UTF8.GetBytes(printCommand);
            int writtenBytes = await _MPosConnection.writeAsync(DeviceID, bytesCommand, true, true, 3000);

            MPosDebug.WriteLine("PrinterImplementation drawBarcodeCodaBlock : written bytes = " + writtenBytes);

            if (writtenBytes <= 0)
            {
                ret = MPosResult.MPOS_FAIL_WRITE;
            }

            MPosDebug.WriteLine("PrinterImplementation drawBarcodeCodaBlock : END");

            return (ret);
        }

        /// <summary>
        /// Draws a MicroPDF symbol from the module width, module height and a mode number, with
        /// rotation placed just before the data.
        /// </summary>
        async Task<int> drawBarcodeMicroPDF(int rotation, string data, int xPos, int yPos, int moduleWidth, int moduleHeight, int mode)
        {
            int ret = MPosResult.MPOS_SUCCESS;

            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMicroPDF : START");

            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMicroPDF : data = " + data + ", xPos = " + xPos + ", yPos = " + yPos);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMicroPDF : moduleWidth = " + moduleWidth + ", moduleHeight = " + moduleHeight);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMicroPDF : mode = " + mode + ", rotation = " + rotation);

            if (this.IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMicroPDF : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMicroPDF : END");

                return MPosResult.MPOS_FAIL_NO_OPEN;
            }

            if (Enum.GetValues(typeof(MPosLabelRotation)).Cast<int>().Any(x => x == rotation) == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMicroPDF : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMicroPDF : END");

                return MPosResult.MPOS_FAIL_INVALID_PARAMETER;
            }

            if (xPos < 0)
            {
                xPos = 0;
            }

            if (yPos < 0)
            {
                yPos = 0;
            }

            // Module width is clamped to 2 to 8, so 1 becomes 2 and 12 becomes 8.
            if (moduleWidth < 2)
            {
                moduleWidth = 2;
            }

            if (moduleWidth > 8)
            {
                moduleWidth = 8;
            }

            if (moduleHeight < 1)
            {
                moduleHeight = 1;
            }

            // Module height is clamped to 1 to 99.
            if (moduleHeight > 99)
            {
                moduleHeight = 99;
            }

            // Mode is clamped to 0 to 33 without an enum check, so any integer is accepted and
            // forced into range.
            if (mode < 0)
            {
                mode = 0;
            }

            if (mode > 33)
            {
                mode = 33;
            }

            // drawBarcodeMicroPDF
            string printCommand = "B2";
            printCommand += xPos.ToString() + "," + yPos.ToString() + ",";
            printCommand += "B,";   // drawBarcodeMicroPDF
            printCommand += moduleWidth.ToString() + ",";
            printCommand += moduleHeight.ToString() + ",";
            // Field order is width, height, mode, rotation. Swapping these would shift every value
            // the device reads.
            printCommand += mode.ToString() + ",";
            printCommand += rotation.ToString() + ",";
            printCommand += "'" + data + "'" + "\r\n";

            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMicroPDF : printCommand = " + printCommand);

            byte[] bytesCommand = Encoding.UTF8.GetBytes(printCommand);

            int writtenBytes = await _MPosConnection.writeAsync(DeviceID, bytesCommand, true, true, 3000);

            MPosDebug.WriteLine("PrinterImplementation drawBarcodeMicroPDF : written bytes = " + writtenBytes);

            if (writtenBytes <= 0)
            {
                ret = MPosResult.MPOS_FAIL_WRITE;
            }

            MPosDebug.WriteLine("PrinterImplementation drawBarcodeMicroPDF : END");

            return (ret);
        }

        /// <summary>
        /// Draws an Intelligent Mail barcode. It uses the "B3" prefix instead of "B2", and it takes
        /// only a position, a rotation and a flag.
        /// </summary>
        async Task<int> drawBarcodeIMB(int rotation, string data, int xPos, int yPos, bool hri)
        {
            int ret = MPosResult.MPOS_SUCCESS;

            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeIMB : START");

            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeIMB : data = " + data + ", xPos = " + xPos + ", yPos = " + yPos);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeIMB : hri = " + hri + ", rotation = " + rotation);

            if (this.IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeIMB : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeIMB : END");

                return MPosResult.MPOS_FAIL_NO_OPEN;
            }

            if (Enum.GetValues(typeof(MPosLabelRotation)).Cast<int>().Any(x => x == rotation) == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeIMB : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeIMB : END");

                return MPosResult.MPOS_FAIL_INVALID_PARAMETER;
            }

            // Only the coordinates are normalised here. The data itself is not checked, so its
            // length and characters reach the device as given.
            if (xPos < 0)
            {
                xPos = 0;
            }

            if (yPos < 0)
            {
                yPos = 0;
            }

            // drawBarcodeIMB
            string printCommand = "B3";
            // With the "B3" prefix, x = 10 and y = 5 start the command as "B310,5,".
            printCommand += xPos.ToString() + "," + yPos.ToString() + ",";
            printCommand += "I,";   // drawBarcodeIMB
            // In this command the rotation comes right after the type letter and before the hri
            // flag, unlike the "B2" commands, which place it near the end.
            printCommand += rotation.ToString() + ",";
            if (hri == true)
            {
                printCommand += "1,";
            }
            else
            {
                printCommand += "0,";
            }
            printCommand += "'" + data + "'" + "\r\n";

            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeIMB : printCommand = " + printCommand);

            byte[] bytesCommand = Encoding.UTF8.GetBytes(printCommand);

            int writtenBytes = await _MPosConnection.writeAsync(DeviceID, bytesCommand, true, true, 3000);

            MPosDebug.WriteLine("PrinterImplementation drawBarcodeIMB : written bytes = " + writtenBytes);

            // Like the other commands, this returns `MPOS_FAIL_WRITE` only when the write reports
            // zero or fewer bytes.
            if (writtenBytes <= 0)
            {
                ret = MPosResult.MPOS_FAIL_WRITE;
            }

            MPosDebug.WriteLine("PrinterImplementation drawBarcodeIMB : END");

            return (ret);
        }
    }
}
