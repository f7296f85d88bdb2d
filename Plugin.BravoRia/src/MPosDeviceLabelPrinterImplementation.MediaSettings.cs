/*
 * Sends label media and job settings to an open label printer as ASCII text commands, and returns
 * MPosFunctionResult codes. Each setter follows the same path: it returns FAIL_NO_OPEN when the
 * device is not open, then validates or clamps its arguments. It then builds a two-letter command
 * with comma-separated decimal fields ended by CR LF, writes it through _MPosConnection for
 * DeviceID, and maps zero or fewer written bytes to FAIL_PRINT. setTransaction instead changes a
 * transaction flag held on both this object and the connection. getFirmwareVersion caches the
 * printer's reply in _FirmwareVersion so that later calls skip the query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Plugin.BravoRia.Abstractions;

namespace Plugin.BravoRia
{
    internal partial class MPosDeviceLabelPrinterImplementation : MPosControllerLabelPrinter, MPosControllerDevices
    {
        /// <summary>
        /// Negative widths are sent as 0 rather than rejected, so setWidth(-5) writes "SW0" and
        /// setWidth(400) writes "SW400", each followed by CR LF. Nothing is read back from the
        /// printer; SUCCESS only means the write reported at least one byte.
        /// </summary>
        public async Task<int> setWidth(int labelWidth)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation setWidth : START");
            MPosDebug.WriteLine("LabelPrinterImplementation setWidth : labelWidth = " + labelWidth.ToString());

            if (!this.IsOpen)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setWidth : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation setWidth : END");
                return MPosFunctionResult.FAIL_NO_OPEN;
            }

            // Clamping here means this method never returns FAIL_INVALID_PARAM.
            if (labelWidth < 0)
                labelWidth = 0;

            string szCmd = "SW";

            szCmd += labelWidth.ToString();

            // ASCII is enough because after clamping the command holds only letters and digits.
            byte[] cmds = Encoding.ASCII.GetBytes(szCmd + "\r\n");

            // Every setter in this part passes the same DeviceID, two true flags and 3000 to
            // writeAsync; its returned byte count is the only success signal.
            int writtenBytes = await this._MPosConnection.writeAsync(DeviceID, cmds, true, true, 3000);

            MPosDebug.WriteLine("PrinterImplementation setWidth : written bytes = " + writtenBytes.ToString());
            MPosDebug.WriteLine("PrinterImplementation setWidth : END");

            // A count of zero or below becomes FAIL_PRINT even though nothing is printed, so
            // callers see one code for any failed settings write.
            if (writtenBytes <= 0)
                return MPosFunctionResult.FAIL_PRINT;

            return MPosFunctionResult.SUCCESS;
        }

        /// <summary>
        /// The command orders its fields as length, gap, media type, offset, which differs from the
        /// parameter order. For labelLength 600, gapLength 24, offsetLength 0 and a media char m,
        /// the line is "SL600,24,m,0" plus CR LF. Only the media type can cause FAIL_INVALID_PARAM;
        /// the three lengths are clamped at 0.
        /// </summary>
        public async Task<int> setLength(char mediaType, int labelLength, int gapLength, int offsetLength)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation setLength : START");
            MPosDebug.WriteLine("LabelPrinterImplementation setLength : labelLength = " + labelLength.ToString()
                                                + ", gapLength = " + gapLength.ToString());
            MPosDebug.WriteLine("LabelPrinterImplementation setLength : mediaType = " + mediaType.ToString()
                                                + ", offsetLength = " + offsetLength.ToString());

            if (!this.IsOpen)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setLength : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation setLength : END");
                return MPosFunctionResult.FAIL_NO_OPEN;
            }

            // mediaType is a char but the enum values are ints, so the comparison below uses the
            // character's code: the call passes only when that code equals one of the
            // MPosLabelMediaType values.
            List<int> list = Enum.GetValues(typeof(MPosLabelMediaType)).Cast<int>().ToList();

            if (!list.Any(x => x == mediaType))
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setLength : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation setLength : END");
                return MPosFunctionResult.FAIL_INVALID_PARAM;
            }

            if (labelLength < 0)
                labelLength = 0;

            if (gapLength < 0)
                gapLength = 0;

            if (offsetLength < 0)
                offsetLength = 0;

            string szCmd = "SL";

            szCmd += labelLength.ToString() + ",";
            szCmd += gapLength.ToString() + ",";
            // ToString on a char yields the character itself, not its numeric code, so this field
            // is a single character.
            szCmd += mediaType.ToString() + ",";
            szCmd += offsetLength.ToString();

            byte[] cmds = Encoding.ASCII.GetBytes(szCmd + "\r\n");

            int writtenBytes = await this._MPosConnection.writeAsync(DeviceID, cmds, true, true, 3000);

            MPosDebug.WriteLine("PrinterImplementation setLength : written bytes = " + writtenBytes.ToString());
            MPosDebug.WriteLine("PrinterImplementation setLength : END");

            if (writtenBytes <= 0)
                return MPosFunctionResult.FAIL_PRINT;

            return MPosFunctionResult.SUCCESS;
        }

        /// <summary>
        /// Both margins are clamped at 0 and sent as "SM&lt;horizontal&gt;,&lt;vertical&gt;"; for
        /// example (-3, 8) becomes "SM0,8".
        /// </summary>
        public async Task<int> setMargin(int horizontalMargin, int verticalMargin)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation setMargin : START");
            MPosDebug.WriteLine("LabelPrinterImplementation setMargin : horizontalMargin = " + horizontalMargin.ToString() +
                                                    ", verticalMargin = " + verticalMargin.ToString());

            if (!this.IsOpen)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setMargin : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation setMargin : END");
                return MPosFunctionResult.FAIL_NO_OPEN;
            }

            if (horizontalMargin < 0)
                horizontalMargin = 0;

            if (verticalMargin < 0)
                verticalMargin = 0;

            string szCmd = "SM";

            szCmd += horizontalMargin.ToString() + ",";
            szCmd += verticalMargin.ToString();

            byte[] cmds = Encoding.ASCII.GetBytes(szCmd + "\r\n");

            int writtenBytes = await this._MPosConnection.writeAsync(DeviceID, cmds, true, true, 3000);

            MPosDebug.WriteLine("PrinterImplementation setMargin : written bytes = " + writtenBytes.ToString());
            MPosDebug.WriteLine("PrinterImplementation setMargin : END");

            if (writtenBytes <= 0)
                return MPosFunctionResult.FAIL_PRINT;

            return MPosFunctionResult.SUCCESS;
        }

        /// <summary>
        /// When disabled, only "SF0" is sent and stepQuantity is left out of the command. When
        /// enabled, the quantity follows as a second field, so (true, 10) gives "SF1,10".
        /// </summary>
        public async Task<int> setBackFeedOption(bool bEnable, int stepQuantity)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation setBackFeedOption : START");
            MPosDebug.WriteLine("LabelPrinterImplementation setBackFeedOption : bEnable = " + bEnable.ToString());
            MPosDebug.WriteLine("LabelPrinterImplementation setBackFeedOption : stepQuantity = " + stepQuantity.ToString());

            if (!this.IsOpen)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setBackFeedOption : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation setBackFeedOption : END");
                return MPosFunctionResult.FAIL_NO_OPEN;
            }

            string szCmd = "SF";

            if (bEnable)
            {
                szCmd += "1,";
                szCmd += stepQuantity.ToString();
            }
            else
            {
                szCmd += "0";
            }

            byte[] cmds = Encoding.ASCII.GetBytes(szCmd + "\r\n");

            int writtenBytes = await this._MPosConnection.writeAsync(DeviceID, cmds, true, true, 3000);

            MPosDebug.WriteLine("PrinterImplementation setBackFeedOption : written bytes = " + writtenBytes.ToString());
            MPosDebug.WriteLine("PrinterImplementation setBackFeedOption : END");

            if (writtenBytes <= 0)
                return MPosFunctionResult.FAIL_PRINT;

            return MPosFunctionResult.SUCCESS;
        }

        /// <summary>
        /// Uses the same character-code check as setLength, but against MPosLabelPrintingType. The
        /// accepted character is appended straight after "ST" with no separator.
        /// </summary>
        public async Task<int> setPrintingType(char printingType)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation setPrintingType : START");
            MPosDebug.WriteLine("LabelPrinterImplementation setPrintingType : printingType = " + printingType.ToString());

            if (!this.IsOpen)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setPrintingType : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation setPrintingType : END");
                return MPosFunctionResult.FAIL_NO_OPEN;
            }
            
            List<int> list = Enum.GetValues(typeof(MPosLabelPrintingType)).Cast<int>().ToList();

            if (!list.Any(x => x == printingType))
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setPrintingType : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation setPrintingType : END");
                return MPosFunctionResult.FAIL_INVALID_PARAM;
            }

            string szCmd = "ST" + printingType.ToString();

            byte[] cmds = Encoding.ASCII.GetBytes(szCmd + "\r\n");

            int writtenBytes = await this._MPosConnection.writeAsync(DeviceID, cmds, true, true, 3000);

            MPosDebug.WriteLine("PrinterImplementation setPrintingType : written bytes = " + writtenBytes.ToString());
            MPosDebug.WriteLine("PrinterImplementation setPrintingType : END");

            if (writtenBytes <= 0)
                return MPosFunctionResult.FAIL_PRINT;

            return MPosFunctionResult.SUCCESS;
        }

        /// <summary>
        /// Convert.ToBoolean maps 0 to false and any other accepted mode to true, so the call
        /// either enters or leaves transaction mode. Entering only sets flags and returns SUCCESS
        /// without writing to the printer. Leaving sets both flags false and returns whatever
        /// clearBufferStored reports. The connection is null-checked here as well as IsOpen because
        /// the method reads and writes the connection's own flag.
        /// </summary>
        public async Task<int> setTransaction(int transactionMode)
        {
            int ret;

            MPosDebug.WriteLine("LabelPrinterImplementation setTransaction : START");

            if (!this.IsOpen || this._MPosConnection == null)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setTransaction : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation setTransaction : END");
                return MPosFunctionResult.FAIL_NO_OPEN;
            }
            
            MPosDebug.WriteLine("PrinterImplementation setTransaction : transactionMode = " + transactionMode.ToString());

            List<int> list = Enum.GetValues(typeof(MPosTransactionMode)).Cast<int>().ToList();

            if (!list.Any(x => x == transactionMode))
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setTransaction : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation setTransaction : END");
                return MPosFunctionResult.FAIL_INVALID_PARAM;
            }
            
            bool transModeInOut = Convert.ToBoolean(transactionMode);

            // Only a repeated enter is rejected, and it throws instead of returning a result code,
            // so callers must catch it. Leaving while already out is allowed and clears the stored
            // buffer again.
            if (transModeInOut && this._MPosConnection._TransactionModeInOut)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation transactionMode : MPOS_TRANSACTION_ALREADY_IN");
                MPosDebug.WriteLine("LabelPrinterImplementation transactionMode : END");
                throw new Exception("TRANSACTION MODE ALREADY IN");
            }

            // Both flags are set together so this object and the connection agree on the mode; the
            // check above reads only the connection's copy.
            this.TransactionModeInOut = transModeInOut;
            this._MPosConnection._TransactionModeInOut = transModeInOut;
            
            if (this._MPosConnection._TransactionModeInOut == true)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setTransaction : END");
                return MPosFunctionResult.SUCCESS;
            }

            // Reached only when leaving transaction mode; the buffer-clear result becomes this
            // method's result as is.
            ret = await this._MPosConnection.clearBufferStored(this.DeviceID);

            MPosDebug.WriteLine("LabelPrinterImplementation setTransaction : END");
            return ret;
        }

        /// <summary>
        /// The delegate may be null and is invoked only on SUCCESS, with either the cached string
        /// or the freshly read one. Once a non-blank version has been stored, later calls return it
        /// without querying the printer.
        /// </summary>
        public async Task<int> getFirmwareVersion(Action<string> versionDelegate)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation getFirmwareVersion : START");

            if (!this.IsOpen || this._MPosConnection == null)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation getFirmwareVersion : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation getFirmwareVersion : END");
                return MPosFunctionResult.FAIL_NO_OPEN;
            }

            if (!string.IsNullOrWhiteSpace(this._FirmwareVersion))
            {
                versionDelegate?.Invoke(this._FirmwareVersion);

                MPosDebug.WriteLine("LabelPrinterImplementation getFirmwareVersion : _FirmwareVersion = " + this._FirmwareVersion);
                MPosDebug.WriteLine("LabelPrinterImplementation getFirmwareVersion : END");

                return MPosFunctionResult.SUCCESS;
            }

            // The reply is read up to CR LF with a 1500 ms limit. If none comes, the cache stays
            // empty and the method reports FAIL_PRINT.
            byte[] bytesReceived = await queryPrinter("CB@^PI2\r\n^PI0\r\n");

            // A null reply leaves the cache as it was, and the empty check below then turns that
            // into FAIL_PRINT.
            if (bytesReceived != null)
            {
                // The whole reply is decoded as ASCII and kept as the cached version string.
                this._FirmwareVersion = Encoding.ASCII.GetString(bytesReceived);
            }

            MPosDebug.WriteLine("LabelPrinterImplementation getFirmwareVersion : _FirmwareVersion = " + this._FirmwareVersion);
            MPosDebug.WriteLine("LabelPrinterImplementation getFirmwareVersion : END");

            // An empty cache at this point means no usable reply arrived, so the delegate is not
            // called.
            if (String.IsNullOrEmpty(this._FirmwareVersion))
                return MPosFunctionResult.FAIL_PRINT;

            versionDelegate?.Invoke(this._FirmwareVersion);

            return MPosFunctionResult.SUCCESS;
        }
    }
}
