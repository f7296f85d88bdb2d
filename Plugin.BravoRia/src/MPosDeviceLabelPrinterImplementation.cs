/*
 * Drives a label printer through a shared IMPosConnection, turning API calls into ASCII command
 * lines and reporting results as integer status codes. The caller picks a command mode and an
 * interface while the device is closed. Once it is open, the print, query and setting calls pass
 * checkConnection before writing through _MPosConnection. Incoming bytes arrive through
 * onDataReadEvent, which buffers them in _DeviceDataProcessor so queryPrinter can read a CR LF
 * terminated reply, and status bytes are decoded and raised to statusUpdateEvent subscribers.
 * closeService detaches these handlers and drops the connection, so a later open must attach them
 * again.
 */
using Plugin.BravoRia.Abstractions;
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Plugin.BravoRia
{
    internal partial class MPosDeviceLabelPrinterImplementation : MPosControllerLabelPrinter, MPosControllerDevices
    {
        private string _DebugId;
        /// <summary>
        /// Set by setCharacterset once the printer has accepted the character set command; it holds
        /// the international set that was sent.
        /// </summary>
        public MPosICS ICS { get; set; }

        // Communication Settings
        public string _ModelName { get; private set; }
        public string _FirmwareVersion { get; private set; }
        /// <summary>
        /// Sent with every write, and used to filter incoming data and status in Normal mode so
        /// that replies for other devices on the same link are ignored.
        /// </summary>
        public int DeviceID { get; private set; }
        public MPosDeviceType DeviceType { get; private set; }
        public bool IsOpen { get; private set; }
        public bool TransactionModeInOut { get; private set; }
        public MPosCommandMode CommandMode { get; private set; }
        public string _ConnectionString { get; private set; }
        public IMPosConnection _MPosConnection { get; private set; }
        /// <summary>
        /// Default code page for text encoding. getEncodedTextData uses it whenever no code page is
        /// given, and both setTextEncoding and setCharacterset replace it.
        /// </summary>
        public MPosLabelCodePage CodePage { get; set; } = MPosLabelCodePage.CP1252;
        public MPosInterfaceType InterfaceType { get; private set; } = MPosInterfaceType.LAN;

        /// <summary>
        /// Buffers every accepted incoming byte so that queryPrinter can wait for and cut out one
        /// reply line; closeService clears it.
        /// </summary>
        private MPosDeviceDataProcessor _DeviceDataProcessor = new MPosDeviceDataProcessor();

        /// <summary>
        /// Only stores the identity; command mode, interface and connection are all set later, so
        /// IsOpen starts false and every printer call fails with the no-open code until the device
        /// is opened.
        /// </summary>
        public MPosDeviceLabelPrinterImplementation(MPosDeviceType deviceType, int deviceId)
        {
            
            DeviceID = deviceId;
            DeviceType = deviceType;
            _DebugId = DebugHelper.GetId(this);
        }
        /// <summary>
        /// Fails with FailClose when the device is not open, so a second close does no harm.
        /// Otherwise it detaches all four handlers before awaiting closeAsync, so none of them runs
        /// on this instance while the link shuts down, and then drops the connection reference and
        /// clears IsOpen.
        /// </summary>
        public async Task<int> closeService(uint closeTimeout = 0)
        {
            MPosDebug.WriteLine("closeService : START");

            MPosDebug.WriteLine("closeService : CommandMode = " + CommandMode);
            MPosDebug.WriteLine("closeService : DeviceType = " + DeviceType);
            MPosDebug.WriteLine("closeService : CloseTimeout = " + closeTimeout);

            if (IsOpen == false)
            {
                MPosDebug.WriteLine("closeService : MPOS_FAIL_OPENED");
                MPosDebug.WriteLine("independentImplementation : END");
                return (int)MPosStatus.FailClose;
            }
            // In the gateway mode the shared link stays open while other devices use it.
            if (CommandMode == MPosCommandMode.ALWAYS_ONLINE)
            {
                MPosConnectionBuilderImplementation.RemoveDevice(DeviceID);
            }

            // Leftover reply bytes are discarded here; if they stayed, the next query after
            // reopening could read a stale line as its answer.
            _DeviceDataProcessor.clearDataStream();

            // close
            _MPosConnection.removeDataReadEvent(onDataReadEvent);
            _MPosConnection.removeStatusUpdateEvent(onStatusUpdateEvent);
            _MPosConnection.removeDisconnectedEvent(onDisconnectedEvent);
            _MPosConnection.removeConnectedEvent(onConnectedEvent);
            await _MPosConnection.closeAsync(closeTimeout);
            _MPosConnection = null;

            IsOpen = false;
            
            MPosDebug.WriteLine("closeService : END");
            return (int)MPosStatus.Success;
        }

        #region MPosControllerCommon API

        /// <summary>
        /// Accepts any integer that is a defined MPosCommandMode value and rejects the rest with
        /// FailInvalidParameter. Unlike selectInterface, it does not check IsOpen, so the mode can
        /// change while open, and that also changes how incoming data is filtered.
        /// </summary>
        public int selectCommandMode(int commandMode)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation selectCommandMode : START");

            MPosDebug.WriteLine("LabelPrinterImplementation selectCommandMode : commandMode = " + commandMode.ToString());

            if (Enum.GetValues(typeof(MPosCommandMode)).Cast<int>().Any(x => x == commandMode))
            {
                CommandMode = (MPosCommandMode)commandMode;
                MPosDebug.WriteLine("LabelPrinterImplementation selectCommandMode : END");
                return (int)MPosStatus.Success;
            }
            else
            {
                MPosDebug.WriteLine("LabelPrinterImplementation selectCommandMode : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation selectCommandMode : END");
                return (int)MPosStatus.FailInvalidParameter;
            }
        }
        /// <summary>
        /// Only allowed while closed, since the interface and address describe how the next open
        /// connects. An undefined interface value leaves both InterfaceType and _ConnectionString
        /// unchanged.
        /// </summary>
        public int selectInterface(int interfaceType, string address)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation selectInterface : START");

            MPosDebug.WriteLine("LabelPrinterImplementation selectInterface : interfaceType = " + interfaceType.ToString());
            MPosDebug.WriteLine("LabelPrinterImplementation selectInterface : address = " + address.ToString());

            if (IsOpen)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation selectInterface : MPOS_FAIL_OPENED");
                MPosDebug.WriteLine("LabelPrinterImplementation selectInterface : END");
                return (int)MPosStatus.FailOpened;
            }
            if (Enum.GetValues(typeof(MPosInterfaceType)).Cast<int>().Any(x => x == interfaceType))
            {
                InterfaceType = (MPosInterfaceType)interfaceType;
                _ConnectionString = address;
                MPosDebug.WriteLine("LabelPrinterImplementation selectInterface : END");
                return (int)MPosStatus.Success;
            }
            else
            {
                MPosDebug.WriteLine("LabelPrinterImplementation selectInterface : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation selectInterface : END");
                return (int)MPosStatus.FailInvalidParameter;
            }
        }
        public bool isOpen()
        {
            return IsOpen;
        }
        /// <summary>
        /// Raw command passthrough is not offered by this device type; it always returns
        /// FailInvalidType and sends nothing.
        /// </summary>
        public async Task<int> directIO(byte[] data)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation directIO : Not Supported");
            MPosDebug.WriteLine("LabelPrinterImplementation directIO : END");
            return (int)MPosStatus.FailInvalidType;
        }
        #endregion

        #region MPosControllerDataEvents

        /// <summary>
        /// The connection check comes first, so a closed device reports the no-open code even for
        /// null data. Success only needs a positive byte count from writeAsync, not the full length
        /// of data.
        /// </summary>
        public async Task<int> printRawData(byte[] data)
        {
            var errorcode = checkConnection();
            if (MPosConst.MPOS_SUCCESS != errorcode)
            {
                return errorcode;
            }
            // Null or empty data is rejected before the printer is reached.
            if (data == null || data.Length == 0) return (int)MPosStatus.FailInvalidParameter;
            int writtenBytes = await _MPosConnection.writeAsync(DeviceID, data, true, true, 3000);
            return (writtenBytes > 0) ? (int)MPosStatus.Success : MPosFunctionResult.FAIL_PRINT;
        }


        /// <summary>
        /// Adding the same handler twice keeps only one copy, because the add accessor first scans
        /// the invocation list; removing a handler when none are attached is a no-op.
        /// </summary>
        public event Action<byte[]> dataEvent
        {
            add
            {
                if (!isDataEventHandlerRegistered(value))
                {
                    _dataEvent += value;
                }

            }
            remove
            {
                if (null != _dataEvent)
                {
                    _dataEvent -= value;
                }
            }
        }

        /// <summary>
        /// Same duplicate guard as dataEvent: each handler gets at most one call for each status
        /// update.
        /// </summary>
        public event Action<uint> statusUpdateEvent
        {
            add
            {
                if (!isStatusEventHandlerRegistered(value))
                {
                    _statusUpdateEvent += value;
                }
            }
            remove
            {
                if (null != _statusUpdateEvent)
                {
                    _statusUpdateEvent -= value;
                }
            }
        }

        private event Action<byte[]> _dataEvent;
        private event Action<uint> _statusUpdateEvent;
        /// <summary>
        /// Delegate equality compares target and method, so a second lambda with the same body
        /// counts as a different handler and is added.
        /// </summary>
        private bool isDataEventHandlerRegistered(Delegate prospectiveHandler)
        {
            if (null != _dataEvent)
            {
                foreach (Delegate existingHandler in _dataEvent.GetInvocationList())
                {
                    if (existingHandler == prospectiveHandler)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        private bool isStatusEventHandlerRegistered(Delegate prospectiveHandler)
        {
            if (null != _statusUpdateEvent)
            {
                foreach (Delegate existingHandler in _statusUpdateEvent.GetInvocationList())
                {
                    if (existingHandler == prospectiveHandler)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private async void onConnectedEvent()
        {
            MPosDebug.WriteLine("LabelPrinterImplementation onConnectedEvent");
            // Task.FromResult wraps an already-finished check, so it runs synchronously on the
            // caller's thread: the device counts as open again once its link is back.
            IsOpen = await Task.FromResult(_MPosConnection != null && _MPosConnection.isConnected());
            if (!IsOpen)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation onConnectedEvent: Failed to reopen the port!");
            }
        }

        /// <summary>
        /// Only logs; IsOpen is not cleared here, so it stays true until closeService runs or
        /// onConnectedEvent finds the link still down.
        /// </summary>
        private void onDisconnectedEvent()
        {
            MPosDebug.WriteLine("LabelPrinterImplementation onDisconnectedEvent");
        }

        #endregion

        /// <summary>
        /// Handler for the raw data the connection reads. In Normal mode, data tagged with another
        /// device id is dropped. In the other modes every chunk is accepted, because the link
        /// already belongs to this device or the id is carried in the data.
        /// </summary>
        private void onDataReadEvent(int deviceId, byte[] data)
        {
            if (data == null) return;
            if (CommandMode == MPosCommandMode.Normal && deviceId != DeviceID) return;

            // Buffering comes before the single-argument overload is called, so a pending
            // queryPrinter call can find its reply line even if that overload raises events.
            _DeviceDataProcessor.writeData(data);
            onDataReadEvent(data);
        }

        /// <summary>
        /// Raises statusUpdateEvent with the automatic status the printer sent, read the same way
        /// as the POS printer reads it.
        /// </summary>
        private void onStatusUpdateEvent(int deviceId, byte[] data)
        {
            if (data == null) return;
            // Same filter as onDataReadEvent: Normal mode ignores status for other device ids.
            if (CommandMode == MPosCommandMode.Normal && deviceId != DeviceID) return;

            _statusUpdateEvent?.Invoke(MPosDevicePrinterImplementation.interpreteStatusData(data));
        }

        /// <summary>
        /// The draw calls and the calls below share this check: the device must be open and hold
        /// its connection.
        /// </summary>
        private int checkConnection()
        {
            if (!IsOpen || _MPosConnection == null)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation checkConnection : MPOS_FAIL_NO_OPEN");
                return MPosResult.MPOS_FAIL_NO_OPEN;
            }
            return MPosConst.MPOS_SUCCESS;
        }

        /// <summary>
        /// Sends an information query and returns the printer's reply line without its CR LF, or
        /// null when not every byte was written or no reply came within 1500 ms. In the gateway
        /// mode the query is wrapped with an async read-mode header and the MPos header, so the
        /// byte count checked is the wrapped length. Unlike the setters, the write passes false
        /// for both flags.
        /// </summary>
        private async Task<byte[]> queryPrinter(string szCmd)
        {
            byte[] cmds = Encoding.ASCII.GetBytes(szCmd);
            if (this.CommandMode == MPosCommandMode.BGATE)
            {
                cmds = MPosByteArrayHelper.concat(MPosBgateCmdBuilder.getReadModeCmd((uint)this.DeviceID, BgateDeviceReadMode.ASYNC),
                                                  MPosBgateCmdBuilder.addMPosHeaderData((uint)this.DeviceID, cmds));
            }

            // Any short write counts as failure, and in the gateway mode the count must match the
            // wrapped length. Then up to 1500 ms are spent waiting for bytes up to the next CR LF
            // in the buffer.
            if (cmds.Length != await this._MPosConnection.writeAsync(DeviceID, cmds, false, false, 3000))
            {
                return null;
            }
            return await this._DeviceDataProcessor.getDataFromMemoryStream(new byte[] { 0x0D, 0x0A }, 1500);
        }

        #region LabelPrinter Implementation
        public async Task<int> printBuffer(int numberOfCopies)
        {
            var errorcode = checkConnection();
            if (MPosConst.MPOS_SUCCESS != errorcode)
            {
                return errorcode;
            }
            // numberOfCopies is passed to the printer unchecked, in the print command "P<n>".
            int writtenBytes = await _MPosConnection.writeAsync(DeviceID, Encoding.ASCII.GetBytes("P" + numberOfCopies + "\r\n"), true, true, 3000);
            return (writtenBytes > 0) ? (int)MPosStatus.Success : MPosFunctionResult.FAIL_PRINT;
        }
        /// <summary>
        /// Asks the printer for its status: 0 is normal, 1 cover open, 2 paper empty (OR'ed).
        /// A closed device gives its error code, and no reply gives MPOS_FAIL.
        /// </summary>
        public async Task<uint> checkPrinterStatus()
        {
            var errorcode = checkConnection();
            if (MPosConst.MPOS_SUCCESS != errorcode)
            {
                // The error code is cast to uint, so callers tell a failed call from a status only
                // by comparing it with the MPosResult codes.
                return (uint)errorcode;
            }
            byte[] reply = await queryPrinter("CB@^PS\r\n");
            uint status;
            // Example: a reply of "3" parses to 3, meaning cover open and paper empty together; a
            // reply that is not a plain unsigned number, or no reply, gives MPOS_FAIL.
            if (reply == null || !uint.TryParse(Encoding.ASCII.GetString(reply), out status))
            {
                return MPosResult.MPOS_FAIL;
            }
            return status;
        }
        /// <summary>
        /// Builds "CS&lt;international set&gt;,&lt;table number&gt;\r\n" from the code page; for
        /// example, set 0 with CP1252 gives "CS0,6\r\n". Code pages outside the switch return an
        /// empty string, which setCharacterset treats as an invalid parameter.
        /// </summary>
        private string getCharSetSelectCommand(int internationalCharSet, int codepage)
        {
            string cmd = "CS" + internationalCharSet.ToString() + ",";

            switch ((MPosLabelCodePage)codepage)
            {
                case MPosLabelCodePage.CP437: cmd += 0; break;
                case MPosLabelCodePage.CP850: cmd += 1; break;
                case MPosLabelCodePage.CP852: cmd += 2; break;
                case MPosLabelCodePage.CP860: cmd += 3; break;
                case MPosLabelCodePage.CP863: cmd += 4; break;
                case MPosLabelCodePage.CP865: cmd += 5; break;
                case MPosLabelCodePage.CP1252: cmd += 6; break;
                case MPosLabelCodePage.CP857: cmd += 8; break;
                case MPosLabelCodePage.CP737: cmd += 9; break;
                case MPosLabelCodePage.CP1250: cmd += 10; break;
                case MPosLabelCodePage.CP1253: cmd += 11; break;
                case MPosLabelCodePage.CP1254: cmd += 12; break;
                case MPosLabelCodePage.CP855: cmd += 13; break;
                case MPosLabelCodePage.CP862: cmd += 14; break;
                case MPosLabelCodePage.CP866: cmd += 15; break;
                case MPosLabelCodePage.CP1251: cmd += 16; break;
                case MPosLabelCodePage.CP1255: cmd += 17; break;
                case MPosLabelCodePage.CP928: cmd += 18; break;
                case MPosLabelCodePage.CP864: cmd += 19; break;
                case MPosLabelCodePage.CP775: cmd += 20; break;
                case MPosLabelCodePage.CP1257: cmd += 21; break;
                case MPosLabelCodePage.CP858: cmd += 22; break;
                default: return "";
            }
            cmd += "\r\n";

            return cmd;
        }
        /// <summary>
        /// A negative codepage means the current CodePage is used. The enum's integer value goes
        /// straight to Encoding.GetEncoding as the .NET code page number, which is why the code
        /// pages provider is registered first.
        /// </summary>
        private byte[] getEncodedTextData(string data, int codepage = -1)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation getEncodedTextData : START");
            byte[] encodedData = null;

            // Empty text gives null rather than an empty array.
            if (data.Length <= 0)
            {
                return null;
            }

            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

            if (codepage < 0)
            {
                codepage = (int)CodePage;
            }

            // For CP864 the caller's text is not encoded at all; the caller gets the fixed message
            // bytes in code page 437.
            if ((MPosLabelCodePage)codepage == MPosLabelCodePage.CP864)
            {
                // Unsupported by .NET Encoding class
                encodedData = Encoding.GetEncoding(437).GetBytes("NOT SUPPORTED CODEPAGE");
            }
            else
            {
                encodedData = Encoding.GetEncoding(codepage).GetBytes(data);
            }

            if (encodedData != null)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation getEncodedTextData : encodedData.Length = " + encodedData.Length);
            }

            MPosDebug.WriteLine("LabelPrinterImplementation getEncodedTextData : END");
            return encodedData;
        }
        #endregion

        #region LabelPrinterErrorsConfigurationFunctions
        public async Task<int> getModelName(Action<string> modelDelegate)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation getModelName : START");
            var errorcode = checkConnection();
            if (MPosConst.MPOS_SUCCESS != errorcode)
            {
                return errorcode;
            }
            // The model name is asked from the printer; no reply leaves _ModelName as it was and
            // reports FAIL_PRINT without calling the delegate.
            byte[] reply = await queryPrinter("CB@^PI1\r\n^PI0\r\n");
            if (reply == null)
            {
                return MPosFunctionResult.FAIL_PRINT;
            }
            // The reply is decoded as ASCII and kept in _ModelName before the delegate is called,
            // so a later read of _ModelName sees the last successful answer.
            _ModelName = Encoding.ASCII.GetString(reply);
            MPosDebug.WriteLine("LabelPrinterImplementation getModelName : " + _ModelName);
            modelDelegate?.Invoke(_ModelName);
            MPosDebug.WriteLine("LabelPrinterImplementation getModelName : END");
            return (int)MPosStatus.Success;
        }

        #endregion

        #region LabelPrinterSetting
        /// <summary>
        /// Needs an open device, yet only changes the local CodePage used for later text encoding;
        /// unlike setCharacterset, nothing is sent to the printer.
        /// </summary>
        public int setTextEncoding(int textEncoding)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation setTextEncoding : START");
            MPosDebug.WriteLine("LabelPrinterImplementation setTextEncoding : textEncoding = " + textEncoding.ToString());
            if (IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setTextEncoding : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation setTextEncoding : END");
                return (int)MPosStatus.FailNoOpen;
            }

            if (Enum.GetValues(typeof(MPosLabelCodePage)).Cast<int>().Any(x => x == textEncoding))
            {
                CodePage = (MPosLabelCodePage)textEncoding;
                MPosDebug.WriteLine("LabelPrinterImplementation setTextEncoding : END");
                return (int)MPosStatus.Success;
            }
            else
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setCharacterset : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation setCharacterset : END");
                return (int)MPosStatus.FailInvalidParameter;
            }
        }

        /// <summary>
        /// Sends the character set select command that getCharSetSelectCommand builds; charset is
        /// the code page. On success the text and vector-font commands use the new sets.
        /// </summary>
        public async Task<int> setCharacterset(int charset, int internationalCharset)
        {
            MPosDebug.WriteLine("setCharacterset : START");
            var errorcode = checkConnection();
            if (MPosConst.MPOS_SUCCESS != errorcode)
            {
                return errorcode;
            }
            // A code page the printer has no table for gives an empty command.
            string cmd = getCharSetSelectCommand(internationalCharset, charset);
            if (cmd.Length == 0)
            {
                return (int)MPosStatus.FailInvalidParameter;
            }
            int writtenBytes = await _MPosConnection.writeAsync(DeviceID, Encoding.ASCII.GetBytes(cmd), true, true, 3000);
            // ICS and CodePage are updated only after a positive write count, so a failed write
            // leaves the old settings in place.
            if (writtenBytes <= 0)
            {
                return MPosFunctionResult.FAIL_PRINT;
            }
            ICS = (MPosICS)internationalCharset;
            CodePage = (MPosLabelCodePage)charset;
            MPosDebug.WriteLine("setCharacterset : END");
            return (int)MPosStatus.Success;
        }

        /// <summary>
        /// Not supported for this device: nothing is sent and FailInvalidType is returned. It still
        /// sets TransactionModeInOut from MPosTransaction.Out through Convert.ToBoolean, which is
        /// true unless that value is zero.
        /// </summary>
        public async Task<int> setLength(int labelLength, int gapLength, char mediaType, int offsetLength)
        {
            MPosDebug.WriteLine("setLength : Not Applicable");
            TransactionModeInOut = Convert.ToBoolean(MPosTransaction.Out);
            return (int)MPosStatus.FailInvalidType;
        }

        /// <summary>
        /// Only logs the parameters and forwards them to async_DrawImage, where brightness comes
        /// before the position arguments and isCompress comes before isDithering.
        /// </summary>
        public async Task<int> drawImage(object bitmapSrc, int startPosX, int startPosY, int width, int brightness = 50, bool isDithering = true, bool isCompress = true)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation drawImage : START");
            MPosDebug.WriteLine("LabelPrinterImplementation drawImage : startPosX = " + startPosX);
            MPosDebug.WriteLine("LabelPrinterImplementation drawImage : startPosY = " + startPosY);
            MPosDebug.WriteLine("LabelPrinterImplementation drawImage : width = " + width);
            MPosDebug.WriteLine("LabelPrinterImplementation drawImage : brightness = " + brightness);
            MPosDebug.WriteLine("LabelPrinterImplementation drawImage : isDithering = " + isDithering);
            MPosDebug.WriteLine("LabelPrinterImplementation drawImage : isCompress = " + isCompress);

            return await async_DrawImage(bitmapSrc, brightness, startPosX, startPosY, width, isCompress, isDithering);
        }

        #endregion

    }

}
