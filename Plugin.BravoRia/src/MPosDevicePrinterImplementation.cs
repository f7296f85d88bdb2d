/*
 * Drives an ESC/POS-style printer. It records the chosen interface, command mode and connection,
 * queries the printer over that connection, and turns text, inline formatting codes and font
 * attributes into command bytes. selectInterface and selectCommandMode only validate and store
 * settings. getModelName and onConnectedEvent need _MPosConnection to be set; they write raw
 * commands through it, and getModelName reads its reply through the shared
 * MPosDeviceDataProcessor. getEscapeCharCmd consumes one formatting code from the front of a
 * string per call. getFontAttributeCommand, getCharactersetCmd and getEncodedTextData build
 * attribute blocks, ESC t code-table selections and encoded text as separate byte arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Plugin.BravoRia;
using Plugin.BravoRia.Abstractions;
using System.Text.RegularExpressions;
using System.Threading;
using Windows.UI.Xaml.Media.Imaging;

namespace Plugin.BravoRia
{
    internal partial class MPosDevicePrinterImplementation : MPosControllerPrinter, MPosControllerDevices
    {
        public MPosDeviceType DeviceType { get; private set; }
        public string _ModelName { get; private set; }
        public string _FirmwareVersion { get; private set; }
        public string _CodePageName { get; private set; }
        public int DeviceID { get; private set; }

        /// <summary>
        /// Stays MPOSINTERFACE_NONE until selectInterface accepts a value that is defined in
        /// MPosInterfaceType.
        /// </summary>
        public MPosInterfaceType InterfaceType { get; private set; } = MPosInterfaceType.MPOSINTERFACE_NONE;
        public MPosCommandMode CommandMode { get; private set; }

        /// <summary>
        /// Starts false; isOpen simply reports this flag.
        /// </summary>
        public bool IsOpen { get; private set; } = false;

        /// <summary>
        /// Read by onConnectedEvent: the automatic status request is sent again after a reconnect
        /// only while this is true.
        /// </summary>
        public bool _AsbEnable { get; private set; }
        public bool _PageModeInOut { get; private set; }
        public bool _TransactionModeInOut { get; private set; }

        /// <summary>
        /// Holds incoming device data; getModelName pulls its reply from here, up to a terminator
        /// byte, instead of reading the connection directly.
        /// </summary>
        private MPosDeviceDataProcessor _DeviceDataProcessor = new MPosDeviceDataProcessor();

        public string _ConnectionString { get; private set; }
        /// <summary>
        /// Stays null until a connection is attached. getModelName returns MPOS_FAIL_NO_OPEN while
        /// it is null, and onConnectedEvent sends nothing.
        /// </summary>
        public IMPosConnection _MPosConnection { get; private set; }

        private String _DebugId;

        private uint _lastStatus = 0;

        /// <summary>
        /// Code page used by getEncodedTextData when no MPosFontAttribute is passed; it defaults to
        /// Windows-1252.
        /// </summary>
        public int _TextEncoding { get; private set; } = ((int)MPosCodePage.MPOSCODEPAGE_1252);


        /// <summary>
        /// Only records the id and device type and creates the debug id; no connection is made
        /// here, so IsOpen stays false and InterfaceType stays NONE.
        /// </summary>
        public MPosDevicePrinterImplementation(MPosDeviceType deviceType, int deviceId)
        {
            MPosDebug.WriteLine("DevicePrinterImplementation Constructor : START", _DebugId);

            DeviceID = deviceId;
            DeviceType = deviceType;
            _DebugId = DebugHelper.GetId(this);
            MPosDebug.WriteLine("DevicePrinterImplementation Constructor : DeviceID = " + DeviceID, _DebugId);
            MPosDebug.WriteLine("DevicePrinterImplementation Constructor : DeviceType = " + DeviceType, _DebugId);

            MPosDebug.WriteLine("DevicePrinterImplementation Constructor : END", _DebugId);
        }

        /// <summary>
        /// Validates interfaceType against the values defined in MPosInterfaceType and stores it
        /// together with the address; it opens nothing.
        /// </summary>
        public int selectInterface(int interfaceType, string address)
        {
            MPosDebug.WriteLine("PrinterImplementation selectInterface : START", _DebugId);
            MPosDebug.WriteLine("PrinterImplementation selectInterface : interfaceType = " + interfaceType, _DebugId);
            MPosDebug.WriteLine("PrinterImplementation selectInterface : address = " + address, _DebugId);

            // On failure both InterfaceType and _ConnectionString keep their previous values,
            // because they are only assigned inside this branch.
            if (Enum.GetValues(typeof(MPosInterfaceType)).Cast<int>().Any(x => x == interfaceType))
            {
                InterfaceType = (MPosInterfaceType)interfaceType;
                _ConnectionString = address;
                MPosDebug.WriteLine("PrinterImplementation selectInterface : END", _DebugId);
                return MPosResult.MPOS_SUCCESS;
            }

            MPosDebug.WriteLine("PrinterImplementation selectInterface : MPOS_FAIL_INVALID_PARAMETER", _DebugId);
            MPosDebug.WriteLine("PrinterImplementation selectInterface : END", _DebugId);
            return MPosResult.MPOS_FAIL_INVALID_PARAMETER;
        }
        
        /// <summary>
        /// Works like selectInterface: the value must equal a defined MPosCommandMode member,
        /// otherwise CommandMode is left unchanged and MPOS_FAIL_INVALID_PARAMETER is returned.
        /// </summary>
        public int selectCommandMode(int commandMode)
        {
            MPosDebug.WriteLine("PrinterImplementation selectCommandMode : START", _DebugId);
            MPosDebug.WriteLine("PrinterImplementation selectCommandMode : commandMode = " + commandMode, _DebugId);

            if (Enum.GetValues(typeof(MPosCommandMode)).Cast<int>().Any(x => x == commandMode))
            {
                CommandMode = (MPosCommandMode)commandMode;
                MPosDebug.WriteLine("PrinterImplementation selectCommandMode : END", _DebugId);
                return MPosResult.MPOS_SUCCESS;
            }

            MPosDebug.WriteLine("PrinterImplementation selectCommandMode : MPOS_FAIL_INVALID_PARAMETER", _DebugId);
            MPosDebug.WriteLine("PrinterImplementation selectCommandMode : END", _DebugId);
            return MPosResult.MPOS_FAIL_INVALID_PARAMETER;
        }

        public bool isOpen()
        {
            return IsOpen;
        }

        /// <summary>
        /// Write timeout of the code page commands.
        /// </summary>
        private uint _WriteTimeoutMilliseconds = 3000;

        /// <summary>
        /// Asks the printer for its model name (GS I 67: "_" + name + NUL), keeps it in _ModelName
        /// and hands it to modelDelegate. No reply within 1500 ms gives MPOS_FAIL.
        /// </summary>
        public async Task<int> getModelName(Action<string> modelDelegate)
        {
            MPosDebug.WriteLine("PrinterImplementation getModelName : START", _DebugId);
            // Guards against use before a connection is attached, because the write below would
            // otherwise dereference null.
            if (_MPosConnection == null)
            {
                MPosDebug.WriteLine("PrinterImplementation getModelName : MPOS_FAIL_NO_OPEN", _DebugId);
                return MPosResult.MPOS_FAIL_NO_OPEN;
            }

            byte[] cmd = { MPosConstants.GS, (byte)'I', 67 };
            // A write that reports fewer bytes than the three command bytes counts as failure, and
            // no reply is awaited.
            if (cmd.Length != await _MPosConnection.writeAsync(DeviceID, cmd, false, true, _WriteTimeoutMilliseconds))
            {
                return MPosResult.MPOS_FAIL;
            }
            // Waits up to 1500 ms for data ending at a 0x00 byte, the terminator of the model name
            // reply.
            byte[] reply = await _DeviceDataProcessor.getDataFromMemoryStream(new byte[] { 0x00 }, 1500);
            if (reply == null || reply.Length == 0)
            {
                MPosDebug.WriteLine("PrinterImplementation getModelName : no reply", _DebugId);
                return MPosResult.MPOS_FAIL;
            }
            // The name follows the reply's '_' header; a status byte still waiting from directIO may stand before it.
            string text = Encoding.ASCII.GetString(reply);
            // IndexOf returns -1 when there is no '_', so the Substring starts at 0 and the whole
            // reply text is kept as the name.
            _ModelName = text.Substring(text.IndexOf('_') + 1);
            // The delegate may be null; the name is still stored in _ModelName and success is
            // returned.
            modelDelegate?.Invoke(_ModelName);
            MPosDebug.WriteLine("PrinterImplementation getModelName : END : " + _ModelName, _DebugId);
            return MPosResult.MPOS_SUCCESS;
        }

        /// <summary>
        /// After the link came back, the printer is asked again for its automatic status.
        /// </summary>
        private async void onConnectedEvent()
        {
            MPosDebug.WriteLine("PrinterImplementation onConnectedEvent", _DebugId);
            // Does nothing when automatic status is off or no connection is attached.
            if (_AsbEnable && _MPosConnection != null)
            {
                // GS a 15 turns on the ESC/POS automatic status back with the low four status bits
                // enabled. The write result is ignored, so a failed resend is not reported.
                await _MPosConnection.writeAsync(DeviceID, new byte[] { MPosConstants.GS, (byte)'a', 15 }, false, true, _WriteTimeoutMilliseconds);
            }
        }

        /// <summary>
        /// Turns the formatting code at the front of data into command bytes and strips the
        /// consumed characters through the ref parameter. Numeric codes such as "3lF" or "2C" are
        /// tried first, then the fixed letter codes. When nothing matches, null is returned and
        /// data is left untouched, so a caller looping on this method must handle null to stop. For
        /// example, "cATotal" returns 1B 61 01 (center) and leaves "Total".
        /// </summary>
        private byte[] getEscapeCharCmd(ref string data)
        {
            MPosDebug.WriteLine("PrinterImplementation getEscapeCharCmd : data = " + data + ", length = " + data.Length, _DebugId);

            //Logical paper travel
            if (data.Length >= 2 && char.IsDigit(data[0]))
            {
                // data[0] is a digit, so the first digit run starts at index 0; "12lFabc" gives
                // number "12", code "lF", data "abc" and twelve LF bytes.
                string number = Regex.Match(data, @"\d+").Value;
                string code;
                // Two-letter codes are tried before one-letter ones. With "2CAB" the pair "CA"
                // matches nothing, so control falls to the one-letter check below, which matches
                // "C" and leaves "AB".
                if (number.Length + 2 <= data.Length)
                {
                    code = data.Substring(number.Length, 2);
                    if (code == "lF")
                    {
                        // Everything after the digits and the two code letters is kept; with
                        // "12lF" exactly, data becomes empty.
                        data = data.Substring(number.Length + 2, data.Length - (number.Length + 2));
                        // One LF byte per unit of the number, so "0lF" yields an empty array, not
                        // null.
                        byte[] lineFeeds = new byte[Int32.Parse(number)];
                        for (int i = 0; i < lineFeeds.Length; i++)
                        {
                            lineFeeds[i] = 10; //LF
                        }

                        return lineFeeds;
                    }
                    //Page length
                    else if (code == "fP")
                    {
                        // The number is consumed but not used: every "fP" code sends the same GS V
                        // 66 0 bytes.
                        data = data.Substring(number.Length + 2, data.Length - (number.Length + 2));
                        return new byte[] { 0x1d, 0x56, 0x42, 0x00 };
                    }
                    //Font type
                    else if (code == "fT")
                    {
                        data = data.Substring(number.Length + 2, data.Length - (number.Length + 2));
                        // Numbers 0, 1 and 2 select the last byte 0x41, 0x42 or 0x43; any other
                        // number falls back to 0x41.
                        switch (Int32.Parse(number))
                        {
                            case 0:
                                return new byte[] { 0x08, 0x4d, 0x00, 0x41 };
                            case 1:
                                return new byte[] { 0x08, 0x4d, 0x00, 0x42 };
                            case 2:
                                return new byte[] { 0x08, 0x4d, 0x00, 0x43 };
                            default:
                                return new byte[] { 0x08, 0x4d, 0x00, 0x41 };
                        }
                    }
                    //Font size
                    else if (code == "hC")
                    {
                        data = data.Substring(number.Length + 2, data.Length - (number.Length + 2));
                        // Numbers 1 to 8 step the high nibble of GS ! n (0x00 to 0x70), and
                        // anything else gives 0x00. The whole byte is sent, so this replaces any
                        // height set earlier by "vC".
                        switch (Int32.Parse(number))
                        {
                            case 1:
                                return new byte[] { 0x1d, 0x21, 0x00 };
                            case 2:
                                return new byte[] { 0x1d, 0x21, 0x10 };
                            case 3:
                                return new byte[] { 0x1d, 0x21, 0x20 };
                            case 4:
                                return new byte[] { 0x1d, 0x21, 0x30 };
                            case 5:
                                return new byte[] { 0x1d, 0x21, 0x40 };
                            case 6:
                                return new byte[] { 0x1d, 0x21, 0x50 };
                            case 7:
                                return new byte[] { 0x1d, 0x21, 0x60 };
                            case 8:
                                return new byte[] { 0x1d, 0x21, 0x70 };
                            default:
                                return new byte[] { 0x1d, 0x21, 0x00 };
                        }
                    }
                    //Vertical direction enlargement
                    else if (code == "vC")
                    {
                        data = data.Substring(number.Length + 2, data.Length - (number.Length + 2));
                        // Same scale on the low nibble of GS ! n (0x00 to 0x07), so it also clears
                        // any width set earlier by "hC".
                        switch (Int32.Parse(number))
                        {
                            case 1:
                                return new byte[] { 0x1d, 0x21, 0x00 };
                            case 2:
                                return new byte[] { 0x1d, 0x21, 0x01 };
                            case 3:
                                return new byte[] { 0x1d, 0x21, 0x02 };
                            case 4:
                                return new byte[] { 0x1d, 0x21, 0x03 };
                            case 5:
                                return new byte[] { 0x1d, 0x21, 0x04 };
                            case 6:
                                return new byte[] { 0x1d, 0x21, 0x05 };
                            case 7:
                                return new byte[] { 0x1d, 0x21, 0x06 };
                            case 8:
                                return new byte[] { 0x1d, 0x21, 0x07 };
                            default:
                                return new byte[] { 0x1d, 0x21, 0x00 };
                        }
                    }
                    //Underline
                    else if (code == "uC")
                    {
                        // Any number other than 2 gives the single underline, ESC - 1; only 2
                        // gives ESC - 2.
                        data = data.Substring(number.Length + 2, data.Length - (number.Length + 2));
                        switch (Int32.Parse(number))
                        {
                            case 1:
                                return new byte[] { 0x1b, 0x2d, 0x01 };
                            case 2:
                                return new byte[] { 0x1b, 0x2d, 0x02 };
                            default:
                                return new byte[] { 0x1b, 0x2d, 0x01 };
                        }
                    }
                }

                //Page cutout and speed
                if (number.Length + 1 <= data.Length)
                {
                    // "P" sends GS V 49 whatever the number is, while "C" maps 1 to 4 onto GS !
                    // 0x00, 0x10, 0x01 or 0x11, enlarging width, height or both.
                    code = data.Substring(number.Length, 1);
                    //Page cutout
                    if (code == "P")
                    {
                        data = data.Substring(number.Length + 1, data.Length - (number.Length + 1));
                        return new byte[] { 0x1d, 0x56, 0x31 };
                    }
                    //Character pitch
                    else if (code == "C")
                    {
                        data = data.Substring(number.Length + 1, data.Length - (number.Length + 1));
                        switch (Int32.Parse(number))
                        {
                            case 1:
                                return new byte[] { 0x1d, 0x21, 0x00 };
                            case 2:
                                return new byte[] { 0x1d, 0x21, 0x10 };
                            case 3:
                                return new byte[] { 0x1d, 0x21, 0x01 };
                            case 4:
                                return new byte[] { 0x1d, 0x21, 0x11 };
                            default:
                                return new byte[] { 0x1d, 0x21, 0x00 };
                        }
                    }
                }
            }

            //Vertical direction 90? turn
            if (data.Substring(0, data.Length >= 4 ? 4 : data.Length).CompareTo("!rvC") == 0)
            {
                // A string that is exactly the code becomes empty rather than being cut with
                // Substring.
                data = (data.Length == 4) ? "" : data.Substring(4, data.Length - 4);
                return new byte[] { 0x1d, 0x42, 0x00 };
            }
            //Inverted
            else if (data.Substring(0, data.Length >= 3 ? 3 : data.Length).CompareTo("!uC") == 0)
            {
                data = (data.Length == 3) ? "" : data.Substring(3, data.Length - 3);
                return new byte[] { 0x1b, 0x2d, 0x00 };
            }
            //Emphasis
            else if (data.Substring(0, data.Length >= 3 ? 3 : data.Length).CompareTo("!bC") == 0)
            {
                data = (data.Length == 3) ? "" : data.Substring(3, data.Length - 3);
                return new byte[] { 0x1b, 0x45, 0x00 };
            }
            //Vertical direction 90? turn
            else if (data.Substring(0, data.Length >= 3 ? 3 : data.Length).CompareTo("rvC") == 0)
            {
                data = (data.Length == 3) ? "" : data.Substring(3, data.Length - 3);
                return new byte[] { 0x1d, 0x42, 0x01 };
            }
            //Alignment is Left
            else if (data.Substring(0, data.Length >= 2 ? 2 : data.Length).CompareTo("lA") == 0)
            {
                data = (data.Length == 2) ? "" : data.Substring(2, data.Length - 2);
                return new byte[] { 0x1b, 0x61, 0x00 };
            }
            //Alignment is Center
            else if (data.Substring(0, data.Length >= 2 ? 2 : data.Length).CompareTo("cA") == 0)
            {
                data = (data.Length == 2) ? "" : data.Substring(2, data.Length - 2);
                return new byte[] { 0x1b, 0x61, 0x01 };
            }
            //Alignment is Right
            else if (data.Substring(0, data.Length >= 2 ? 2 : data.Length).CompareTo("rA") == 0)
            {
                data = (data.Length == 2) ? "" : data.Substring(2, data.Length - 2);
                return new byte[] { 0x1b, 0x61, 0x02 };
            }
            //Emphasis
            else if (data.Substring(0, data.Length >= 2 ? 2 : data.Length).CompareTo("bC") == 0)
            {
                data = (data.Length == 2) ? "" : data.Substring(2, data.Length - 2);
                return new byte[] { 0x1b, 0x45, 0x01 };
            }
            // Font size normal
            else if (data.Substring(0, data.Length >= 1 ? 1 : data.Length).CompareTo("N") == 0)
            {
                // The single letter "N" is the last check, so any longer code starting with N
                // would already have needed a branch above; this one resets font, alignment,
                // emphasis, inversion, underline and size in one block.
                data = (data.Length == 1) ? "" : data.Substring(1, data.Length - 1);
                return new byte[] { 0x08, 0x4d, 0x00, 0x41,     // font = A
                                    0x1b, 0x61, 0x00,           // alignment = left
                                    0x1b, 0x45, 0x00,           // no-emphasis
                                    0x1d, 0x42, 0x00,           // no-inverted
                                    0x1b, 0x2d, 0x00,           // no-underline
                                    0x1d, 0x21, 0x00 };
            }

            // Returning null rather than an empty array lets the caller tell "no code here" apart
            // from a code with no bytes, such as "0lF".
            MPosDebug.WriteLine("PrinterImplementation getEscapeCharCmd : NO MATCH", _DebugId);
            //If the command has not been decided
            return null;
        }
    
        /// <summary>
        /// For Code 128 subset C input ("{C" followed by an even count of digits), keeps the two
        /// header characters and packs each digit pair into one byte. The packed length is written
        /// into attributeCmd[18]. Any other input is returned as plain ASCII bytes.
        /// </summary>
        private byte[] getCode128SubsetData(String data, byte[] attributeCmd)
        {
            int codeValue = 0;
            int parsedCodeLength = 2;
            byte[] query = null;
            byte[] result = null;

            // Digits after "{C" are packed however many there are.
            if (data.Substring(0, 2).CompareTo("{C") == 0 && data.Substring(2, data.Length - 2).All(c => c >= '0' && c <= '9') && data.Length % 2 == 0)
            {
                // The digit check above ensures every byte from index 2 on is an ASCII digit, so
                // each pair gives a value from 0 to 99.
                query = Encoding.ASCII.GetBytes(data);
                // The two header bytes plus one byte per pair: "{C1234" (6 chars) gives 6 / 2 + 1
                // = 4 bytes: '{', 'C', 12, 34.
                result = new byte[query.Length / 2 + 1];
                // Copies "{C" unchanged so the receiver still sees the subset marker.
                System.Buffer.BlockCopy(query, 0, result, 0, 2);

                for (int i = 2; i < data.Length; i += 2)
                {
                    // (first digit - '0') * 10 plus (second digit - '0'). For '1','2' that is 49 *
                    // 10 - 480 = 10, plus 50 - 48 = 2, giving 12.
                    codeValue = query[i] * 10 - 48 * 10;
                    codeValue += query[i + 1] - 48;
                    result[parsedCodeLength++] = (byte)codeValue;
                }
                MPosDebug.WriteLine("PrinterImplementation getCode128SubsetData : parsedCodeData.Length = " + result.Length);
                // The caller's attribute command is changed in place, so the same array must be
                // sent with this data.
                attributeCmd[18] = (byte)result.Length;
            }
            else
            {
                // Non-subset-C data is sent as ASCII, and attributeCmd is left unchanged.
                result = Encoding.ASCII.GetBytes(data);
            }

            return result;
        }

        /// <summary>
        /// Builds six three-byte commands in a fixed order (alignment, font, bold, underline,
        /// reverse, size) and patches each parameter byte from the attribute. A null attribute
        /// gives null, so callers must skip the prefix then.
        /// </summary>
        internal static byte[] getFontAttributeCommand(MPosFontAttribute attribute)
        {
            if (attribute == null)
            {
                return null;
            }
            // Every parameter byte starts at 0, so an attribute with default values still sends
            // left, font A, no bold, no underline, no reverse and normal size.
            byte[] fontAttributeCmd = new byte[18] { 0x1b, 0x61, 0x00,   //Alignment
                                                     0x1b, 0x4d, 0x00,   //Font type
                                                     0x1b, 0x45, 0x00,   //bold
                                                     0x1b, 0x2d, 0x00,   //Underline
                                                     0x1d, 0x42, 0x00,   //Inverted
                                                     0x1d, 0x21, 0x00 }; //Width or height

            switch (attribute.Alignment)
            {
                case MPosAlignment.LEFT:
                    fontAttributeCmd[2] = 0x00;
                    break;
                case MPosAlignment.CENTER:
                    fontAttributeCmd[2] = 0x01;
                    break;
                case MPosAlignment.RIGHT:
                    fontAttributeCmd[2] = 0x02;
                    break;
                default:
                    // An alignment value outside LEFT/CENTER/RIGHT turns the first command into
                    // three zero bytes instead of an ESC a command.
                    fontAttributeCmd[0] = 0x00;
                    fontAttributeCmd[1] = 0x00;
                    break;
            }

            // Font types other than A, B and C leave the parameter at 0, the same as TYPE_A.
            switch (attribute.FontType)
            {
                case MPosFontType.TYPE_A:
                    fontAttributeCmd[5] = 0x00;
                    break;
                case MPosFontType.TYPE_B:
                    fontAttributeCmd[5] = 0x01;
                    break;
                case MPosFontType.TYPE_C:
                    fontAttributeCmd[5] = 0x02;
                    break;
            }


            if (attribute.Bold)
            {
                fontAttributeCmd[8] = 0x01;
            }

            // Underline values other than NORMAL and THICK leave 0, which means no underline.
            switch (attribute.Underline)
            {
                case MPosFontUnderline.NORMAL:
                    fontAttributeCmd[11] = 0x01;
                    break;
                case MPosFontUnderline.THICK:
                    fontAttributeCmd[11] = 0x02;
                    break;
            }

            if (attribute.Reverse)
            {
                fontAttributeCmd[14] = 0x01;
            }

            // Width and height are OR-ed into one GS ! parameter, so they are expected to occupy
            // different bits; the cast keeps only the low 8 bits.
            fontAttributeCmd[17] = (byte)(attribute.Width | attribute.Height);

            return fontAttributeCmd;
        }

        /// <summary>
        /// Returns the three-byte ESC t n command selecting the printer code table for a code page.
        /// It returns null when the value is unsupported or is one of four East Asian pages
        /// (GB18030, KSC, BIG5, GB2312), in which case no table selection is sent.
        /// </summary>
        private byte[] getCharactersetCmd(int characterset)
        {
            MPosDebug.WriteLine("PrinterImplementation getCharactersetCmd : START", _DebugId);
            MPosDebug.WriteLine("PrinterImplementation getCharactersetCmd : characterset = " + characterset, _DebugId);
            // Accepted when the value is defined in either code page enum, or lies in 0 to 100,
            // the user-defined range.
            bool isSupported = Enum.GetValues(typeof(MPosCodePage)).Cast<int>().Any(x => x == characterset);
            isSupported |= Enum.GetValues(typeof(MPosEastAsiaCodePage)).Cast<int>().Any(x => x == characterset);
            //user defined code page
            if (characterset >= 0 && characterset <= 100)
            {
                // Values 0 to 100 that match no listed case below reach the default branch and are
                // sent as the table number itself.
                isSupported = true;
            }

            if (!isSupported)
            {
                MPosDebug.WriteLine("PrinterImplementation getCharactersetCmd : END", _DebugId);
                return null;
            }

            // Byte 2 is filled in below; the first two bytes stay ESC t.
            byte[] ret = new byte[3] { 0x1b, 0x74, 0x00 };

            // Maps each named code page to the printer's table number, for example 1252 to 16.
            switch (characterset)
            {
                case ((int)MPosCodePage.MPOSCODEPAGE_437):
                    ret[2] = 0;
                    break;
                case ((int)MPosCodePage.MPOSCODEPAGE_932):
                    ret[2] = 1;
                    break;
                case ((int)MPosCodePage.MPOSCODEPAGE_850):
                    ret[2] = 2;
                    break;
                case ((int)MPosCodePage.MPOSCODEPAGE_860):
                    ret[2] = 3;
                    break;
                case ((int)MPosCodePage.MPOSCODEPAGE_863):
                    ret[2] = 4;
                    break;
                case ((int)MPosCodePage.MPOSCODEPAGE_865):
                    ret[2] = 5;
                    break;
                case ((int)MPosCodePage.MPOSCODEPAGE_1252):
                    ret[2] = 16;
                    break;
                case ((int)MPosCodePage.MPOSCODEPAGE_866):
                    ret[2] = 17;
                    break;
                case ((int)MPosCodePage.MPOSCODEPAGE_852):
                    ret[2] = 18;
                    break;
                case ((int)MPosCodePage.MPOSCODEPAGE_858):
                    ret[2] = 19;
                    break;
                case ((int)MPosCodePage.MPOSCODEPAGE_862):
                    ret[2] = 21;
                    break;
                case ((int)MPosCodePage.MPOSCODEPAGE_864):
                    ret[2] = 22;
                    break;
                case ((int)MPosCodePage.MPOSCODEPAGE_874):
                    ret[2] = 23;
                    break;
                case ((int)MPosCodePage.MPOSCODEPAGE_1253):
                    ret[2] = 24;
                    break;
                case ((int)MPosCodePage.MPOSCODEPAGE_1254):
                    ret[2] = 25;
                    break;
                case ((int)MPosCodePage.MPOSCODEPAGE_1257):
                    ret[2] = 26;
                    break;
                case ((int)MPosCodePage.MPOSCODEPAGE_WCP1252):
                    ret[2] = 27;
                    break;
                case ((int)MPosCodePage.MPOSCODEPAGE_WCP866):
                    ret[2] = 27;
                    break;
                case ((int)MPosCodePage.MPOSCODEPAGE_1251):
                    ret[2] = 28;
                    break;
                case ((int)MPosCodePage.MPOSCODEPAGE_737):
                    ret[2] = 29;
                    break;
                case ((int)MPosCodePage.MPOSCODEPAGE_775):
                    ret[2] = 30;
                    break;
                case ((int)MPosCodePage.MPOSCODEPAGE_WPC775):
                    ret[2] = 31;
                    break;
                case ((int)MPosCodePage.MPOSCODEPAGE_1255):
                    ret[2] = 33;
                    break;
                case ((int)MPosCodePage.MPOSCODEPAGE_WPC855):
                    ret[2] = 34;
                    break;
                case ((int)MPosCodePage.MPOSCODEPAGE_WPC857):
                    ret[2] = 35;
                    break;
                case ((int)MPosCodePage.MPOSCODEPAGE_855):
                    ret[2] = 36;
                    break;
                case ((int)MPosCodePage.MPOSCODEPAGE_857):
                    ret[2] = 37;
                    break;
                case ((int)MPosCodePage.MPOSCODEPAGE_928):
                    ret[2] = 38;
                    break;
                case ((int)MPosCodePage.MPOSCODEPAGE_WPC772):
                    ret[2] = 39;
                    break;
                case ((int)MPosCodePage.MPOSCODEPAGE_1256):
                    ret[2] = 40;
                    break;
                case ((int)MPosCodePage.MPOSCODEPAGE_1258):
                    ret[2] = 41;
                    break;
                case ((int)MPosCodePage.MPOSCODEPAGE_WPC773):
                    ret[2] = 42;
                    break;
                case ((int)MPosCodePage.MPOSCODEPAGE_1250):
                    ret[2] = 47;
                    break;
                case ((int)MPosCodePage.MPOSCODEPAGE_WPC856):
                    ret[2] = 48;
                    break;
                case ((int)MPosCodePage.MPOSCODEPAGE_WCP864):
                    ret[2] = 49;
                    break;
                case ((int)MPosCodePage.MPOSCODEPAGE_DEVANAGARI):
                    ret[2] = 50;
                    break;
                case ((int)MPosCodePage.MPOSCODEPAGE_VIETNAMESE):
                    ret[2] = 51;
                    break;
                default:
                    // Unlisted values, including the East Asian ones, are cut to their low 8 bits
                    // here; the second switch then overrides those East Asian values.
                    ret[2] = (byte)characterset;
                    break;
            }

            // Runs after the first switch, so its result wins for the East Asian pages: Shift-JIS
            // selects table 1.
            switch (characterset)
            {
                case ((int)MPosEastAsiaCodePage.MPOSCODEPAGE_SHIFT_JIS):
                    ret[2] = 1;
                    break;
                case ((int)MPosEastAsiaCodePage.MPOSCODEPAGE_GB18030):
                case ((int)MPosEastAsiaCodePage.MPOSCODEPAGE_KSC):
                case ((int)MPosEastAsiaCodePage.MPOSCODEPAGE_BIG5):
                case ((int)MPosEastAsiaCodePage.MPOSCODEPAGE_GB2312):
                    // Null means getEncodedTextData will send the encoded text with no table
                    // selection in front.
                    ret = null;
                    break;
            }

            if (ret != null)
            {
                MPosDebug.WriteLine("PrinterImplementation getCharactersetCmd : command[2] = " + ret[2], _DebugId);
            }
            MPosDebug.WriteLine("PrinterImplementation getCharactersetCmd : END", _DebugId);
            return ret;
        }

        /// <summary>
        /// Encodes text in the code page taken from the attribute, or from _TextEncoding when the
        /// attribute is null, and prefixes the ESC t selection from getCharactersetCmd when there
        /// is one. With 1252 and "A" the result is 1B 74 10 41. Empty text gives null.
        /// </summary>
        private byte[] getEncodedTextData(String data, MPosFontAttribute attribute = null)
        {
            byte[] dataByte = null;
            int codePage = 0;

            // Returns before any encoding is done; the caller must handle null for empty text.
            if (data.Length <= 0)
            {
                return null;
            }

            // Registers the code pages provider so Encoding.GetEncoding can return legacy code
            // pages such as 437, 874 and 1252.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

            byte[] commandByte = null;
            // The attribute's code page replaces _TextEncoding only for this call; the stored
            // setting is not changed.
            if (attribute == null)
            {
                codePage = _TextEncoding;
            }
            else
            {
                codePage = attribute.CodePage;
            }
            // Computed before the encoding choice below, so the table selection always follows the
            // requested code page, even when the text bytes come from another encoding.
            commandByte = getCharactersetCmd(codePage);

            switch (codePage)
            {
                case (int)MPosCodePage.MPOSCODEPAGE_WPC773:
                case (int)MPosCodePage.MPOSCODEPAGE_864:
                case (int)MPosCodePage.MPOSCODEPAGE_1256:
                    // For these three pages the text itself is not printed: the fixed message "NOT
                    // SUPPORTED CODEPAGE" is encoded in code page 437 instead.
                    dataByte = Encoding.GetEncoding((int)MPosCodePage.MPOSCODEPAGE_437).GetBytes("NOT SUPPORTED CODEPAGE");
                    break;
                case (int)MPosCodePage.MPOSCODEPAGE_WCP1252:
                case (int)MPosCodePage.MPOSCODEPAGE_WCP866:
                    dataByte = MPosCharacterEncoder.getFarsiEncodingData(data, (MPosCodePage)codePage);
                    break;
                case (int)MPosCodePage.MPOSCODEPAGE_874:
                case (int)MPosCodePage.MPOSCODEPAGE_WPC775:
                case (int)MPosCodePage.MPOSCODEPAGE_WPC855:
                case (int)MPosCodePage.MPOSCODEPAGE_WPC857:
                case (int)MPosCodePage.MPOSCODEPAGE_WPC772:
                    // All these pages are encoded with the .NET code page 874 encoding, while the
                    // ESC t byte still selects each page's own printer table.
                    dataByte = Encoding.GetEncoding(874).GetBytes(data);
                    break;
                case (int)MPosCodePage.MPOSCODEPAGE_WCP864:
                case (int)MPosCodePage.MPOSCODEPAGE_DEVANAGARI:
                case (int)MPosCodePage.MPOSCODEPAGE_VIETNAMESE:
                    dataByte = MPosCharacterEncoder.getVietnamEncodingData(data, (MPosCodePage)codePage);
                    break;
                default:
                    // The number goes straight to Encoding.GetEncoding, so it must be a code page
                    // the runtime knows once the provider is registered.
                    dataByte = Encoding.GetEncoding(codePage).GetBytes(data);
                    break;
            }

            // Command and text are joined into one array so the table selection is sent directly
            // before the bytes that depend on it.
            if (commandByte != null)
            {
                byte[] result = new byte[commandByte.Length + dataByte.Length];
                System.Buffer.BlockCopy(commandByte, 0, result, 0, commandByte.Length);
                System.Buffer.BlockCopy(dataByte, 0, result, commandByte.Length, dataByte.Length);
                return result;
            }
            else
            {
                // Without a table command the printer keeps whichever code table was selected
                // before.
                return dataByte;
            }
        }
    }
}
