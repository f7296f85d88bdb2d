/*
 * Builds one vector-font text command for a label printer and sends it to the device.
 * drawTextVectorFont first requires an open connection, checks the font, rotation and alignment
 * values against their enums, and clamps position and size. It then assembles an ASCII header
 * field by field and encodes the text separately with a code page picked from the font. The
 * header, encoded text and a closing quote with CRLF are joined into one byte array for a single
 * write. The result is an MPosResult code for success, not open, invalid parameter or write
 * failure.
 */
using Plugin.BravoRia.Abstractions;
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;


namespace Plugin.BravoRia
{
    internal partial class  MPosDeviceLabelPrinterImplementation : MPosControllerLabelPrinter, MPosControllerDevices
    {

        async Task<int> drawTextVectorFont(char fontSelection, int rotation, int alignment, string data, int xPos, int yPos, int fontWidth, int fontHeight, int rightSpace, bool reverse, bool bold, bool italic, bool rightToLeft)
        {
            int returnStatus = MPosResult.MPOS_SUCCESS;

            MPosDebug.WriteLine("LabelPrinterImplementation drawTextVectorFont : START");
            MPosDebug.WriteLine("LabelPrinterImplementation drawTextVectorFont : data = " + data + ", xPos = " + xPos + ", yPos = " + yPos);
            MPosDebug.WriteLine("LabelPrinterImplementation drawTextVectorFont : fontSelection = " + fontSelection + ", fontWidth = " + fontWidth + ", fontHeight = " + fontHeight);
            MPosDebug.WriteLine("LabelPrinterImplementation drawTextVectorFont : rightSpace = " + rightSpace + ", rotation = " + rotation + ", reverse = " + reverse);
            MPosDebug.WriteLine("LabelPrinterImplementation drawTextVectorFont : bold = " + bold + ", italic = " + italic + ", rightToLeft = " + rightToLeft + ", alignment = " + alignment);

            MPosDebug.WriteLine("LabelPrinterImplementation drawTextVectorFont : test-start");
            // Open 체크
            if (IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawTextVectorFont : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation drawTextVectorFont : END");
                return MPosResult.MPOS_FAIL_NO_OPEN;
            }

            MPosDebug.WriteLine("LabelPrinterImplementation drawTextVectorFont : test-0");
            // Each slot starts true and is overwritten by one enum check below, so a single false
            // value rejects the call before any command is built.
            bool[] checkParams = { true, true, true };
            MPosDebug.WriteLine("LabelPrinterImplementation drawTextVectorFont : test-1");
            // fontSelection is a char, so it is compared with the enum values by its character
            // code; for example, 'A' is compared as 65.
            checkParams[0] = Enum.GetValues(typeof(MPosLabelVectorFont)).Cast<int>().Any(x => x == fontSelection);
            MPosDebug.WriteLine("LabelPrinterImplementation drawTextVectorFont : test-2");
            checkParams[1] = Enum.GetValues(typeof(MPosLabelRotation)).Cast<int>().Any(x => x == rotation);
            MPosDebug.WriteLine("LabelPrinterImplementation drawTextVectorFont : test-3");
            checkParams[2] = Enum.GetValues(typeof(MPosLabelAlignment)).Cast<int>().Any(x => x == alignment);
            MPosDebug.WriteLine("LabelPrinterImplementation drawTextVectorFont : test-4");
            if (checkParams.All(x => x == true) != true)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawTextVectorFont : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawTextVectorFont : END");
                return MPosResult.MPOS_FAIL_INVALID_PARAMETER;
            }

            // Negative coordinates are raised to 0 rather than rejected, so an xPos of -5 is sent
            // as 0.
            if (xPos < 0)
                xPos = 0;
            if (yPos < 0)
                yPos = 0;

            // Zero or negative sizes become 1, the smallest value this method sends for width or
            // height.
            if (fontWidth <= 0)
                fontWidth = 1;
            if (fontHeight <= 0)
                fontHeight = 1;

            String command;
            // The prefix comes from the instance's ICS and CodePage settings, and 'V' follows it
            // directly, ahead of the comma-separated fields.
            command = getCharSetSelectCommand((int)ICS, (int)CodePage) + "V"; // Command Header
            command += xPos.ToString() + "," + yPos.ToString() + ","; // XPos, YPos
            // Char.ToString writes the font character itself, not its numeric code.
            command += fontSelection.ToString() + ","; // Font Type
            command += fontWidth.ToString() + ","; // Width
            command += fontHeight.ToString() + ","; // Height

            // The spacing field always carries an explicit sign, so 3 is sent as "+3," and -3 as
            // "-3,".
            if (rightSpace >= 0)
                command += "+" + rightSpace.ToString() + ","; // Right Space
            else
            {
                // Negating first stops ToString from adding its own minus sign, which would give
                // "--3".
                rightSpace *= -1;
                command += "-" + rightSpace.ToString() + ","; // Right Space
            }

            // Bold, reverse and italic each take one field, holding their letter when set and N
            // when not, always in this order.
            if (bold == true)
                command += "B,";
            else
                command += "N,";

            if (reverse == true)
                command += "R,";
            else
                command += "N,";

            if (italic == true)
                command += "I,";
            else
                command += "N,";

            command += rotation.ToString() + ","; // Rotation

            // The alignment letter is written only for left-to-right text, so a right-to-left
            // command has one field fewer before the direction flag.
            if (rightToLeft != true)
            {
                switch ((MPosLabelAlignment)alignment)
                {
                    case MPosLabelAlignment.MPOS_LABEL_ALIGNMENT_LEFT:
                        command += "L,";
                        break;
                    case MPosLabelAlignment.MPOS_LABEL_ALIGNMENT_RIGHT:
                        command += "R,";
                        break;
                    case MPosLabelAlignment.MPOS_LABEL_ALIGNMENT_CENTER:
                        command += "C,";
                        break;
                }
            }

            // The direction flag is 1 for right-to-left text and 0 otherwise.
            if (rightToLeft == true)
                command += "1,";
            else
                command += "0,";

            // The single quote opens the data field, and the matching closing quote is added after
            // the text bytes when the data is sent.
            command += "'"; // Data Header

            byte[] textData = null;

            // The text encoding follows the chosen font, not the CodePage setting used in the
            // header, so Korean text is always encoded as KS5601 here.
            switch ((MPosLabelVectorFont)fontSelection)
            {
                case MPosLabelVectorFont.MPOS_LABEL_VECTOR_FONT_KOREA:
                    MPosDebug.WriteLine("LabelPrinterImplementation drawTextVectorFont : MPOS_CODEPAGE_KOREA_KS5601");
                    textData = getEncodedTextData(data, (int)MPosCodePage.MPOS_CODEPAGE_KOREA_KS5601);
                    break;
                case MPosLabelVectorFont.MPOS_LABEL_VECTOR_FONT_CHINA_BIG5:
                    MPosDebug.WriteLine("LabelPrinterImplementation drawTextVectorFont : MPOS_CODEPAGE_CHINA_BIG5");
                    textData = getEncodedTextData(data, (int)MPosCodePage.MPOS_CODEPAGE_CHINA_BIG5);
                    break;
                case MPosLabelVectorFont.MPOS_LABEL_VECTOR_FONT_CHINA_GB:
                    MPosDebug.WriteLine("LabelPrinterImplementation drawTextVectorFont : MPOS_CODEPAGE_CHINA_GB2312");
                    textData = getEncodedTextData(data, (int)MPosCodePage.MPOS_CODEPAGE_CHINA_GB2312);
                    break;
                case MPosLabelVectorFont.MPOS_LABEL_VECTOR_FONT_JAPAN:
                    MPosDebug.WriteLine("LabelPrinterImplementation drawTextVectorFont : MPOS_CODEPAGE_JAPAN_SHIFTJIS");
                    textData = getEncodedTextData(data, (int)MPosCodePage.MPOS_CODEPAGE_JAPAN_SHIFTJIS);
                    break;
                case MPosLabelVectorFont.MPOS_LABEL_VECTOR_FONT_OCR_A:
                case MPosLabelVectorFont.MPOS_LABEL_VECTOR_FONT_OCR_B:
                    MPosDebug.WriteLine("LabelPrinterImplementation drawTextVectorFont : MPOS_LABEL_VECTOR_FONT_OCR");
                    textData = getEncodedTextData(data, (int)MPosCodePage.MPOS_CODEPAGE_WINDOWS1252);
                    break;
                case MPosLabelVectorFont.MPOS_LABEL_VECTOR_FONT_UNICODE:
                    // -1 is the code-page argument passed to getEncodedTextData for the Unicode
                    // font.
                    textData = getEncodedTextData(data, -1);
                    break;
            }

            // When textData is null, nothing is written and returnStatus keeps its initial success
            // value.
            if (textData != null)
            {
                // The header is ASCII while the text keeps its own encoding; for xPos 10 and yPos
                // 20, the bytes after the prefix begin "V10,20," and end with the text, a quote
                // and CRLF.
                byte[] printData = MPosByteArrayHelper.concat(new byte[][] { Encoding.ASCII.GetBytes(command), textData, Encoding.ASCII.GetBytes("'\r\n") });

                // The whole command goes out in one write with a 3000u timeout argument, and a
                // count of zero or less is reported as MPOS_FAIL_WRITE.
                int bytesWritten = await _MPosConnection.writeAsync(DeviceID, printData, true, true, 3000u);
                MPosDebug.WriteLine("PrinterImplementation drawTextVectorFont : written bytes = " + bytesWritten.ToString());
                if (bytesWritten <= 0)
                {
                    returnStatus = MPosResult.MPOS_FAIL_WRITE;
                }
            }

            MPosDebug.WriteLine("PrinterImplementation drawTextVectorFont : END");
            return returnStatus;
        }

    }
}
