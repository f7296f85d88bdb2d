/*
 * Turns label printer settings and drawing requests into short ASCII command lines and sends each
 * one to the open device. Every public method follows the same path. It logs its inputs, returns
 * ERR_NO_OPEN without sending anything while IsOpen is false, and validates or clamps its
 * arguments. It then builds a command from a fixed prefix plus the argument text, appends CRLF,
 * and writes the bytes to DeviceID through _MPosConnection.writeAsync. The methods share only
 * IsOpen, DeviceID and the connection, so beyond opening the device first they can be called in
 * any order.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Windows.UI.Xaml.Media.Imaging;
using Windows.Foundation;
using Windows.Graphics.Imaging;
using Windows.Storage;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Linq;

using Plugin.BravoRia.Abstractions;

namespace Plugin.BravoRia
{
	internal partial class MPosDeviceLabelPrinterImplementation : MPosControllerLabelPrinter, MPosControllerDevices
    {
        //=============================================================================================================
        //[public] setAutoCutter
        public async Task<int> setAutoCutter(bool enable, int period)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation setAutoCutter : START");

            MPosDebug.WriteLine("LabelPrinterImplementation setAutoCutter : enable = " + enable + ", period = " + period);

            // The open check comes before argument handling, so a closed device never receives a
            // command, whatever the arguments are.
            if (IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setAutoCutter : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation setAutoCutter : END");
                return MPosFunctionResult.ERR_NO_OPEN;
            }

            // A period of zero or below becomes 1. This happens even when enable is false, where
            // the period is not sent at all.
            if (period <= 0)
            {
                period = 1;
            }

            string writeData = "CUT";

            // enable true with period 3 gives "CUTy,3"; enable false gives "CUTn" and drops the
            // period.
            if (enable)
            {
                writeData += "y," + period;
            }
            else
            {
                writeData += "n";
            }

            // The CRLF suffix ends the command line. The command holds only letters, digits,
            // commas and signs, so ASCII encoding keeps every character.
            int writtenBytes = await _MPosConnection.writeAsync(DeviceID, Encoding.ASCII.GetBytes(writeData + "\r\n"));

            MPosDebug.WriteLine("PrinterImplementation setAutoCutter : written bytes = " + writtenBytes);
            MPosDebug.WriteLine("PrinterImplementation setAutoCutter : END");

            // SUCCESS means only that writeAsync reported more than zero bytes written. Nothing is
            // read back to confirm that the printer accepted the command.
            return (writtenBytes > 0) ? MPosFunctionResult.SUCCESS : MPosFunctionResult.FAIL;
        }
        //=============================================================================================================
        //[public] drawCircle
        public async Task<int> drawCircle(int startPosX, int startPosY, int sizeSelection, int multiplier)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation drawCircle : START");

            MPosDebug.WriteLine("LabelPrinterImplementation drawCircle : startPosX = " + startPosX + ", startPosY = " + startPosY + ", sizeSelection = " + sizeSelection + ", multiplier = " + multiplier);

            if (IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawCircle : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation drawCircle : END");
                return MPosFunctionResult.ERR_NO_OPEN;
            }

            // sizeSelection must equal the numeric value of a member of MPosLabelCircle. An
            // unknown size is rejected with ERR_INVALID_PARAMETER, unlike the coordinates and
            // multiplier, which are clamped.
            if (Enum.GetValues(typeof(MPosLabelCircle)).Cast<int>().Any(x => x == sizeSelection) == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawCircle : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawCircle : END");
                return MPosFunctionResult.ERR_INVALID_PARAMETER;
            }

            // Negative coordinates are raised to 0. There is no upper bound, so large positions
            // are sent unchanged.
            if (startPosX < 0) startPosX = 0;
            if (startPosY < 0) startPosY = 0;

            // The multiplier is kept within 1 to 4, so 0 becomes 1 and 9 becomes 4.
            if (multiplier < 1) multiplier = 1;
            if (multiplier > 4) multiplier = 4;

            // Fields are comma-separated in the order x, y, size, multiplier. For example,
            // startPosX -5, startPosY 20 and multiplier 9 become "CD0,20,<size>,4".
            string writeData = "CD";
            writeData += startPosX + ",";
            writeData += startPosY + ",";
            writeData += sizeSelection + ",";
            writeData += multiplier.ToString();

            int writtenBytes = await _MPosConnection.writeAsync(DeviceID, Encoding.ASCII.GetBytes(writeData + "\r\n"));

            MPosDebug.WriteLine("PrinterImplementation drawCircle : written bytes = " + writtenBytes);
            MPosDebug.WriteLine("PrinterImplementation drawCircle : END");

            return (writtenBytes > 0) ? MPosFunctionResult.SUCCESS : MPosFunctionResult.FAIL;
        }
        //=============================================================================================================
        //[public] setCuttingPosition
        public async Task<int> setCuttingPosition(int cuttingPosition)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation setCuttingPosition : START");

            MPosDebug.WriteLine("LabelPrinterImplementation setCuttingPosition : cuttingPosition = " + cuttingPosition);

            if (IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setCuttingPosition : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation setCuttingPosition : END");
                return MPosFunctionResult.ERR_NO_OPEN;
            }

            // The cutting position is clamped to -100..100, so -150 becomes -100 and is sent as
            // "TA-100".
            if (cuttingPosition < -100) cuttingPosition = -100;
            if (cuttingPosition > 100) cuttingPosition = 100;

            string writeData = "TA";

            // Only values above zero take this branch. Zero goes to the else branch and is sent as
            // "TA-0".
            if (cuttingPosition > 0)
            {
                writeData += cuttingPosition.ToString();
            }
            else
            {
                // The value is made non-negative and the sign is written explicitly, so -30 is
                // sent as "TA-30".
                cuttingPosition *= -1;
                writeData += "-" + cuttingPosition.ToString();
            }

            int writtenBytes = await _MPosConnection.writeAsync(DeviceID, Encoding.ASCII.GetBytes(writeData + "\r\n"));

            MPosDebug.WriteLine("PrinterImplementation setCuttingPosition : written bytes = " + writtenBytes);
            MPosDebug.WriteLine("PrinterImplementation setCuttingPosition : END");

            return (writtenBytes > 0) ? MPosFunctionResult.SUCCESS : MPosFunctionResult.FAIL;
        }
        //=============================================================================================================
        //[public] setOffset
        public async Task<int> setOffset(int offset)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation setOffset : START");

            MPosDebug.WriteLine("LabelPrinterImplementation setOffset : offset = " + offset);

            if (IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setOffset : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation setOffset : END");
                return MPosFunctionResult.ERR_NO_OPEN;
            }

            // The offset is clamped to -100..100, so 250 is sent as "SA100".
            if (offset < -100) offset = -100;
            if (offset > 100) offset = 100;

            string writeData = "SA";

            // As with the cutting position, zero falls into the else branch and is sent as "SA-0",
            // while -7 is sent as "SA-7".
            if (offset > 0)
            {
                writeData += offset.ToString();
            }
            else
            {
                offset *= -1;
                writeData += "-" + offset.ToString();
            }

            int writtenBytes = await _MPosConnection.writeAsync(DeviceID, Encoding.ASCII.GetBytes(writeData + "\r\n"));

            MPosDebug.WriteLine("PrinterImplementation setOffset : written bytes = " + writtenBytes);
            MPosDebug.WriteLine("PrinterImplementation setOffset : END");

            return (writtenBytes > 0) ? MPosFunctionResult.SUCCESS : MPosFunctionResult.FAIL;
        }
        //=============================================================================================================
        //[public] setOrientation
        public async Task<int> setOrientation(char orientation)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation setOrientation : START");

            MPosDebug.WriteLine("LabelPrinterImplementation setOrientation : orientation = " + orientation);

            if (IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setOrientation : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation setOrientation : END");
                return MPosFunctionResult.ERR_NO_OPEN;
            }

            // The char is compared through its character code with the integer values of
            // MPosLabelOrientation. A valid orientation is therefore one whose enum value equals
            // the code of the character passed in.
            if (Enum.GetValues(typeof(MPosLabelOrientation)).Cast<int>().Any(x => x == orientation) == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setOrientation : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation setOrientation : END");
                return MPosFunctionResult.ERR_INVALID_PARAMETER;
            }

            // The character itself is appended, not its numeric code, so a valid orientation
            // character c is sent as "SO" followed by c.
            string writeData = "SO" + orientation;

            int writtenBytes = await _MPosConnection.writeAsync(DeviceID, Encoding.ASCII.GetBytes(writeData + "\r\n"));

            MPosDebug.WriteLine("PrinterImplementation setOrientation : written bytes = " + writtenBytes);
            MPosDebug.WriteLine("PrinterImplementation setOrientation : END");

            return (writtenBytes > 0) ? MPosFunctionResult.SUCCESS : MPosFunctionResult.FAIL;
        }
        //=============================================================================================================
        //[public] setDensity
        public async Task<int> setDensity(int density)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation setDensity : START");

            MPosDebug.WriteLine("LabelPrinterImplementation setDensity : density = " + density);

            if (IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setDensity : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation setDensity : END");
                return MPosFunctionResult.ERR_NO_OPEN;
            }

			// Density is clamped to 0..20, so -3 is sent as "SD0" and 25 as "SD20".
			if (density < 0) density = 0;
            if (density > 20) density = 20;

            string writeData = "SD";
            writeData += density.ToString();

            int writtenBytes = await _MPosConnection.writeAsync(DeviceID, Encoding.ASCII.GetBytes(writeData + "\r\n"));

            MPosDebug.WriteLine("PrinterImplementation setDensity : written bytes = " + writtenBytes);
            MPosDebug.WriteLine("PrinterImplementation setDensity : END");

            return (writtenBytes > 0) ? MPosFunctionResult.SUCCESS : MPosFunctionResult.FAIL;
        }
        //=============================================================================================================
        //[public] setSpeed
        public async Task<int> setSpeed(int speed)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation setSpeed : START");

            MPosDebug.WriteLine("LabelPrinterImplementation setSpeed : speed = " + speed);

            if (IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setSpeed : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation setSpeed : END");
                return MPosFunctionResult.ERR_NO_OPEN;
            }

			// Speed only has a lower bound of 0. Values above any printer limit are sent as given,
			// and the device decides how to handle them.
			if (speed < 0) speed = 0;

            string writeData = "SS";
            writeData += speed.ToString();

            int writtenBytes = await _MPosConnection.writeAsync(DeviceID, Encoding.ASCII.GetBytes(writeData + "\r\n"));

            MPosDebug.WriteLine("PrinterImplementation setSpeed : written bytes = " + writtenBytes);
            MPosDebug.WriteLine("PrinterImplementation setSpeed : END");

            return (writtenBytes > 0) ? MPosFunctionResult.SUCCESS : MPosFunctionResult.FAIL;
        }
        //=============================================================================================================
        //[public] setBufferMode
        public async Task<int> setBufferMode(bool doubleBufferEnable)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation setBufferMode : START");

            MPosDebug.WriteLine("LabelPrinterImplementation setBufferMode : doubleBufferEnable = " + doubleBufferEnable);

            if (IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setBufferMode : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation setBufferMode : END");
                return MPosFunctionResult.ERR_NO_OPEN;
            }

            string writeData = "SB";

            // The flag maps to a single digit: true sends "SB1" and false sends "SB0".
            if (doubleBufferEnable == true)
            {
                writeData += "1";
            }
            else
            {
                writeData += "0";
            }

            int writtenBytes = await _MPosConnection.writeAsync(DeviceID, Encoding.ASCII.GetBytes(writeData + "\r\n"));

            MPosDebug.WriteLine("PrinterImplementation setBufferMode : written bytes = " + writtenBytes);
            MPosDebug.WriteLine("PrinterImplementation setBufferMode : END");

            return (writtenBytes > 0) ? MPosFunctionResult.SUCCESS : MPosFunctionResult.FAIL;
        }
        //=============================================================================================================
    }
}
