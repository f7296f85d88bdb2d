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
        public MPosICS ICS { get; set; }

        // Communication Settings
        public string _ModelName { get; private set; }
        public string _FirmwareVersion { get; private set; }
        public int DeviceID { get; private set; }
        public MPosDeviceType DeviceType { get; private set; }
        public bool IsOpen { get; private set; }
        public bool TransactionModeInOut { get; private set; }
        public MPosCommandMode CommandMode { get; private set; }
        public string _ConnectionString { get; private set; }
        public IMPosConnection _MPosConnection { get; private set; }
        /// <summary>
        /// CP1252 is used for text until setTextEncoding changes it. This setter does not check
        /// that the value is a declared code page.
        /// </summary>
        public MPosLabelCodePage CodePage { get; set; } = MPosLabelCodePage.CP1252;
        /// <summary>
        /// LAN and a null connection string are what openService uses unless selectInterface is
        /// called first.
        /// </summary>
        public MPosInterfaceType InterfaceType { get; private set; } = MPosInterfaceType.LAN;

        private MPosDeviceDataProcessor _DeviceDataProcessor = new MPosDeviceDataProcessor();

        public MPosDeviceLabelPrinterImplementation(MPosDeviceType deviceType, int deviceId)
        {
            
            // DeviceID is what onDataReadEvent compares incoming data against in Normal command
            // mode.
            DeviceID = deviceId;
            DeviceType = deviceType;
            _DebugId = DebugHelper.GetId(this);
        }
        public async Task<int> openService(uint deviceId = 0, uint timeout = 5)
        {
            MPosDebug.WriteLine("openService : START");

            MPosDebug.WriteLine("openService : DeviceType = " + DeviceType);
            MPosDebug.WriteLine("openService : DeviceID = " + deviceId);
            MPosDebug.WriteLine("openService : Timeout = " + timeout);

            // A second open returns FailOpened before the driver manager is asked to search again,
            // so the existing connection is kept.
            if (IsOpen == true)
            {
                MPosDebug.WriteLine("openService : END");
                return (int)MPosStatus.FailOpened;
            }

             // This overload keeps the currently loaded driver. deviceId and timeout are only
             // logged and do not affect the search.
             CyroviaLabelPrinter printer = await MPOSDriverManager.findLabelPrinter(CommandMode, InterfaceType, _ConnectionString, unloadCurrentDriver: false);

            if (printer != null)
            {
                MPosDebug.WriteLine("openService : Connection Success");
                IsOpen = true;
            }
            else
            {
                // On failure the driver manager is told to close this instance, so no half-built
                // driver state remains. The return code is FailClose, not a failure-to-open
                // status.
                MPosDebug.WriteLine("openService : Connection Failed");
                await MPOSDriverManager.closeService(this);
                MPosDebug.WriteLine("openService : END");
                return (int)MPosStatus.FailClose;
            }
            // The model name is a fixed string. The firmware version is read from the driver only
            // after a successful connection, so both hold their previous values until the first
            // successful open.
            _ModelName = "RP Series";
            _FirmwareVersion = GetDriver().getFirmwareVersion();
            MPosDebug.WriteLine("openService : END");
            return (int)MPosStatus.Success;
        }

        public async Task<int> openService(uint timeout = 5)
        {
            MPosDebug.WriteLine("openService : START");

            MPosDebug.WriteLine("openService : DeviceType = " + DeviceType);
            MPosDebug.WriteLine("openService : Timeout = " + timeout);

            if (IsOpen == true)
            {
                MPosDebug.WriteLine("openService : END");
                return (int)MPosStatus.FailOpened;
            }

            CyroviaLabelPrinter printer = null;

            // Unlike the other overload, this one uses the driver manager's default for unloading
            // the current driver. timeout is only logged.
            printer = await MPOSDriverManager.findLabelPrinter(CommandMode, InterfaceType, _ConnectionString);

            if (printer != null)
            {
                MPosDebug.WriteLine("openService : Connection Success");
                IsOpen = true;
            }
            else
            {
                MPosDebug.WriteLine("openService : Connection Failed");
                await MPOSDriverManager.closeService(this);
                MPosDebug.WriteLine("openService : END");
                return (int)MPosStatus.FailClose;
            }
            _ModelName = "RP Series";
            _FirmwareVersion = GetDriver().getFirmwareVersion();
            MPosDebug.WriteLine("openService : END");
            return (int)MPosStatus.Success;

        }

        public async Task<int> closeService(uint closeTimeout = 0)
        {
            MPosDebug.WriteLine("closeService : START");

            MPosDebug.WriteLine("closeService : CommandMode = " + CommandMode);
            MPosDebug.WriteLine("closeService : DeviceType = " + DeviceType);
            MPosDebug.WriteLine("closeService : CloseTimeout = " + closeTimeout);

            // Closing an instance that is not open returns FailClose and leaves driver state
            // untouched.
            if (IsOpen == false)
            {
                MPosDebug.WriteLine("closeService : MPOS_FAIL_OPENED");
                MPosDebug.WriteLine("independentImplementation : END");
                return (int)MPosStatus.FailClose;
            }
            // Pending data is flushed first, while the driver is still loaded. IsOpen is cleared
            // only after the driver manager has closed, so a failed close leaves the instance
            // still marked open.
            _DeviceDataProcessor.flushData();

            // Turn off's and Device specific actions
            closeDevice();

            // close
            await MPOSDriverManager.closeService(this);

            IsOpen = false;
            
            MPosDebug.WriteLine("closeService : END");
            return (int)MPosStatus.Success;
        }

        #region MPosControllerCommon API

        public int selectCommandMode(int commandMode)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation selectCommandMode : START");

            MPosDebug.WriteLine("LabelPrinterImplementation selectCommandMode : commandMode = " + commandMode.ToString());

            // Only values declared in MPosCommandMode are accepted. The check casts the enum
            // values to int, so it relies on the enum's underlying type being int.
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
        public int selectInterface(int interfaceType, string address)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation selectInterface : START");

            MPosDebug.WriteLine("LabelPrinterImplementation selectInterface : interfaceType = " + interfaceType.ToString());
            // address must not be null, because calling ToString on it here throws before any
            // validation.
            MPosDebug.WriteLine("LabelPrinterImplementation selectInterface : address = " + address.ToString());

            // Interface and address are only read by openService, so changing them while open is
            // refused instead of silently affecting the next open.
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
        /// Raw direct I/O is not available on this device. The data is ignored and FailInvalidType
        /// is always returned.
        /// </summary>
        public async Task<int> directIO(byte[] data)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation directIO : Not Supported");
            MPosDebug.WriteLine("LabelPrinterImplementation directIO : END");
            return (int)MPosStatus.FailInvalidType;
        }
        #endregion

        #region MPosControllerDataEvents

        public async Task<int> printRawData(byte[] data)
        {
            return await Task.Run(() =>
            {
                // Null or empty data is rejected before the driver is reached. The driver call
                // runs on the thread pool because Print blocks.
                if (data == null || data.Length == 0) return (int)MPosStatus.FailInvalidParameter;
                return GetDriver().Print(data);
            });
        }


        public event Action<byte[]> dataEvent
        {
            add
            {
                // The same delegate, meaning the same target and method, is added at most once.
                // Adding it again has no effect, so a single remove fully unsubscribes it.
                if (!isDataEventHandlerRegistered(value))
                {
                    _dataEvent += value;
                }

            }
            remove
            {
                // Removing when nothing is registered is a no-op.
                if (null != _dataEvent)
                {
                    _dataEvent -= value;
                }
            }
        }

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
            // Task.FromResult wraps an already-finished call, so open() runs synchronously on the
            // caller's thread. Because the method is async void, an exception from open() cannot
            // be caught by the event source.
            IsOpen = await Task.FromResult(GetDriver().open());
            if (!IsOpen)
            {
                TPHLogger.logEvent("LabelPrinterImplementation onConnectedEvent: Failed to reopen the port!", TPHLogger.EVENT_ERROR);
            }
        }

        private void onDisconnectedEvent()
        {
            MPosDebug.WriteLine("LabelPrinterImplementation onDisconnectedEvent");
        }

        #endregion

        private void onDataReadEvent(int deviceId, byte[] data)
        {
            if (data == null) return;
            // In Normal command mode, data tagged with another device id is dropped. In every
            // other mode, all non-null data goes to the processor.
            if (CommandMode == MPosCommandMode.Normal && deviceId != DeviceID) return;

            _DeviceDataProcessor.writeData(data);
        }

        #region LabelPrinter Implementation
        public async Task<int> printBuffer(int numberOfCopies)
        {
            return  await Task.Run(() =>
            {
                // numberOfCopies is passed to the driver unchecked. The driver's return value is
                // returned as the status unchanged.
                return GetDriver().LabelPrinter.Print(numberOfCopies);
            });
        }
        public async Task<uint> checkPrinterStatus()
        {
            return await Task.Run(() =>
            {
                return GetDriver().LabelPrinter.CheckPrinterStatus();
            });
        }
        /// <summary>
        /// Builds "CS&lt;charset&gt;,&lt;index&gt;\r\n". For example, international set 3 with
        /// CP850 gives "CS3,1\r\n". The index is a printer table number, not the code page number,
        /// and 7 is never produced.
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
                // An unlisted code page returns an empty command, never a partial "CSn," without
                // its line ending.
                default: return "";
            }
            cmd += "\r\n";

            return cmd;
        }
        private byte[] getEncodedTextData(string data, int codepage = -1)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation getEncodedTextData : START");
            byte[] encodedData = null;

            // An empty string returns null rather than an empty array, so callers must handle
            // null. A null string throws here, because Length is read before any check.
            if (data.Length <= 0)
            {
                return null;
            }

            // Code pages such as 437 or 1252 are only available on .NET Core after this provider
            // is registered, so it must run before GetEncoding.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

            // A negative codepage means "use the current CodePage", which setTextEncoding sets.
            // Any non-negative value is passed straight to GetEncoding, which throws for code
            // pages it does not know.
            if (codepage < 0)
            {
                codepage = (int)CodePage;
            }

            // CP864 text is never encoded. The method returns the fixed message "NOT SUPPORTED
            // CODEPAGE" encoded in code page 437 instead, so the caller's text is replaced rather
            // than rejected.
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
            // The callback is invoked through Task.Factory.StartNew, so it may run off the
            // caller's thread. It receives null if no open has succeeded yet.
            return await Task.Factory.StartNew(() =>
            {
                MPosDebug.WriteLine("LabelPrinterImplementation getModelName : START");
                MPosDebug.WriteLine("LabelPrinterImplementation getModelName : " + _ModelName);
                modelDelegate(_ModelName);
                MPosDebug.WriteLine("LabelPrinterImplementation getModelName : END");
                return (int)MPosStatus.Success;
            });
        }

        public async Task<int> getFirmwareVersion(Action<string> versionDelegate)
        {
            // As with the model name, the callback may run off the caller's thread and receives
            // null before the first successful open.
            return await Task.Factory.StartNew(() =>
            {
                MPosDebug.WriteLine("LabelPrinterImplementation getFirmwareVersion : START");
                MPosDebug.WriteLine("LabelPrinterImplementation getFirmwareVersion : " + _FirmwareVersion);
                versionDelegate(_FirmwareVersion);
                MPosDebug.WriteLine("LabelPrinterImplementation getFirmwareVersion : END");
                return (int)MPosStatus.Success;
            });
        }
        #endregion

        #region LabelPrinterTransactionControlFunctions
        /// <summary>
        /// Transactions are not supported. The call still forces TransactionModeInOut to the Out
        /// value and always returns FailInvalidType, whatever mode was requested.
        /// </summary>
        public async Task<int> setTransaction(int transactionMode)
        {
            MPosDebug.WriteLine("setTransaction : Not Applicable");
            TransactionModeInOut = Convert.ToBoolean(MPosTransaction.Out);
            return (int)MPosStatus.FailInvalidType;
        }
        #endregion

        #region LabelPrinterSetting
        public int setTextEncoding(int textEncoding)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation setTextEncoding : START");
            MPosDebug.WriteLine("LabelPrinterImplementation setTextEncoding : textEncoding = " + textEncoding.ToString());
            // The encoding can only be chosen while open. Only values declared in
            // MPosLabelCodePage are accepted. This changes only the code page later used for text
            // encoding and sends nothing to the printer.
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
        /// Like every unsupported setter below, this call only resets TransactionModeInOut to the
        /// Out value and returns FailInvalidType. The arguments are ignored.
        /// </summary>
        public async Task<int> setCharacterset(int charset, int internationalCharset)
        {
            MPosDebug.WriteLine("setCharacterset : Not Applicable");
            TransactionModeInOut = Convert.ToBoolean(MPosTransaction.Out);
            return (int)MPosStatus.FailInvalidType;
        }

        public async Task<int> setPrintingType(char printingType)
        {
            MPosDebug.WriteLine("setPrintingType : Not Applicable");
            TransactionModeInOut = Convert.ToBoolean(MPosTransaction.Out);
            return (int)MPosStatus.FailInvalidType;
        }

        public async Task<int> setMargin(int horizontalMargin, int verticalMargin)
        {
            MPosDebug.WriteLine("setMargin : Not Applicable");
            TransactionModeInOut = Convert.ToBoolean(MPosTransaction.Out);
            return (int)MPosStatus.FailInvalidType;
        }

        public async Task<int> setBackFeedOption(bool bEnable, int stepQuantity = 0)
        {
            MPosDebug.WriteLine("setBackFeedOption : Not Applicable");
            TransactionModeInOut = Convert.ToBoolean(MPosTransaction.Out);
            return (int)MPosStatus.FailInvalidType;
        }

        public async Task<int> setLength(int labelLength, int gapLength, char mediaType, int offsetLength)
        {
            MPosDebug.WriteLine("setLength : Not Applicable");
            TransactionModeInOut = Convert.ToBoolean(MPosTransaction.Out);
            return (int)MPosStatus.FailInvalidType;
        }

        public async Task<int> setWidth(int labelWidth)
        {
            MPosDebug.WriteLine("setWidth : Not Applicable");
            TransactionModeInOut = Convert.ToBoolean(MPosTransaction.Out);
            return (int)MPosStatus.FailInvalidType;
        }

        public async Task<int> setBufferMode(bool doubleBufferEnable)
        {
            MPosDebug.WriteLine("setBufferMode : Not Applicable");
            TransactionModeInOut = Convert.ToBoolean(MPosTransaction.Out);
            return (int)MPosStatus.FailInvalidType;
        }

        public async Task<int> setSpeed(int speed)
        {
            MPosDebug.WriteLine("setSpeed : Not Applicable");
            TransactionModeInOut = Convert.ToBoolean(MPosTransaction.Out);
            return (int)MPosStatus.FailInvalidType;
        }

        public async Task<int> setDensity(int density)
        {
            MPosDebug.WriteLine("setDensity : Not Applicable");
            TransactionModeInOut = Convert.ToBoolean(MPosTransaction.Out);
            return (int)MPosStatus.FailInvalidType;
        }

        public async Task<int> setOrientation(char orientation)
        {
            MPosDebug.WriteLine("setOrientation : Not Applicable");
            TransactionModeInOut = Convert.ToBoolean(MPosTransaction.Out);
            return (int)MPosStatus.FailInvalidType;
        }

        public async Task<int> setOffset(int offset)
        {
            MPosDebug.WriteLine("setOffset : Not Applicable");
            TransactionModeInOut = Convert.ToBoolean(MPosTransaction.Out);
            return (int)MPosStatus.FailInvalidType;
        }

        public async Task<int> setCuttingPosition(int cuttingPosition)
        {
            MPosDebug.WriteLine("setCuttingPosition : Not Applicable");
            TransactionModeInOut = Convert.ToBoolean(MPosTransaction.Out);
            return (int)MPosStatus.FailInvalidType;
        }

        public async Task<int> setAutoCutter(bool enable, int period = 1)
        {
            MPosDebug.WriteLine("setAutoCutter : Not Applicable");
            TransactionModeInOut = Convert.ToBoolean(MPosTransaction.Out);
            return (int)MPosStatus.FailInvalidType;
        }

        public async Task<int> drawCircle(int startPosX, int startPosY, int sizeSelection, int multiplier)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation drawCircle : START");
            MPosDebug.WriteLine("LabelPrinterImplementation drawCircle : startPosX = " + startPosX);
            MPosDebug.WriteLine("LabelPrinterImplementation drawCircle : startPosY = " + startPosY);
            MPosDebug.WriteLine("LabelPrinterImplementation drawCircle : sizeSelection = " + sizeSelection);
            MPosDebug.WriteLine("LabelPrinterImplementation drawCircle : multiplier = " + multiplier);

            return await Task.Factory.StartNew(() =>
            {
                // Only a driver result of -4 is reported as an invalid parameter. Every other
                // driver result, including other negative values, is reported as Success.
                if (GetDriver().LabelPrinter.DrawCircle(startPosX, startPosY, sizeSelection, multiplier) == -4)
                {
                    return (int)MPosStatus.FailInvalidParameter;
                }
                MPosDebug.WriteLine("LabelPrinterImplementation drawCircle : END");
                return (int)MPosStatus.Success;
            });
        }

        public async Task<int> drawImage(object bitmapSrc, int startPosX, int startPosY, int width, int brightness = 50, bool isDithering = true, bool isCompress = true)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation drawImage : START");
            MPosDebug.WriteLine("LabelPrinterImplementation drawImage : startPosX = " + startPosX);
            MPosDebug.WriteLine("LabelPrinterImplementation drawImage : startPosY = " + startPosY);
            MPosDebug.WriteLine("LabelPrinterImplementation drawImage : width = " + width);
            MPosDebug.WriteLine("LabelPrinterImplementation drawImage : brightness = " + brightness);
            MPosDebug.WriteLine("LabelPrinterImplementation drawImage : isDithering = " + isDithering);
            MPosDebug.WriteLine("LabelPrinterImplementation drawImage : isCompress = " + isCompress);

            // A source that is not an IBitmap becomes null here and is still handed to the driver.
            IBitmap btmTemp = (bitmapSrc as IBitmap);

            return await Task.Factory.StartNew(() =>
            {

                // Only -4 from the driver maps to FailInvalidParameter. All other results are
                // reported as Success.
                if (GetDriver().LabelPrinter.DrawImage(btmTemp, startPosX, startPosY, width, brightness, isDithering, isCompress) == -4)
                {
                    return (int)MPosStatus.FailInvalidParameter;
                }

                MPosDebug.WriteLine("LabelPrinterImplementation drawImage : END");
                return (int)MPosStatus.Success;
            });
        }

        #endregion

    }

}
