/*
 * Routes data and status from the printer connection to subscriber events, and builds page-mode
 * commands for the printer. Subscribers attach through dataEvent and statusUpdateEvent, and their
 * accessors ignore a delegate that is already in the list. onDataReadEvent passes incoming bytes
 * to the data processor first and then raises dataEvent. Status changes go through
 * fireStatusUpdateEvent, which always records the last status but notifies subscribers only while
 * _AsbEnable is set. Each page-mode setter needs an open connection and active page mode, then
 * queues its command bytes with setBufferStored.
 */
using System;
using Plugin.BravoRia.Abstractions;

using Windows.Foundation;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Streams;
using System.Linq;

namespace Plugin.BravoRia
{
    //Printer
    internal partial class MPosDevicePrinterImplementation : MPosControllerPrinter, MPosControllerDevices
    {
        // DataEvent
        private event System.Action<byte[]> _dataEvent;

        // StatusEvent
        private event System.Action<uint> _statusUpdateEvent;

        /// <summary>
        /// Custom accessors wrap the private _dataEvent so that subscribing the same delegate twice
        /// still calls it only once per event.
        /// </summary>
        public event System.Action<byte[]> dataEvent {

            add
            {
                // If the EventHandler is already registered, you will not be register.
                if (!isDataEventHandlerRegistered(value))
                {
                    _dataEvent += value;
                }
            }

            remove
            {
                // Removing a delegate that is not in the list leaves the list unchanged.
                if (_dataEvent != null)
                {
                    _dataEvent -= value;
                }
            }
        }

        /// <summary>
        /// Same duplicate-suppressing pattern as dataEvent, applied to the private status event.
        /// </summary>
        public event System.Action<uint> statusUpdateEvent {

            add
            {
                // If the EventHandler is already registered, you will not be register.
                if (!isStatusEventHandlerRegistered(value))
                {
                    _statusUpdateEvent += value;
                }
            }

            remove
            {
                if (_statusUpdateEvent != null)
                {
                    _statusUpdateEvent -= value;
                }
            }
        }

        // Prospective handler is already EventHandler.
        private bool isDataEventHandlerRegistered(Delegate prospectiveHandler)
        {
            if (_dataEvent != null)
            {
                // Compares each delegate in the invocation list with delegate equality, which
                // matches the same method on the same target, so a fresh lambda with identical
                // code is not treated as registered.
                foreach (Delegate existingHandler in _dataEvent.GetInvocationList())
                {
                    if (existingHandler == prospectiveHandler)
                    {
                        return true;
                    }
                }
            }

            // Prospective handler is unknow.
            return false;
        }

        // Prospective handler is already EventHandler.
        private bool isStatusEventHandlerRegistered(Delegate prospectiveHandler)
        {
            if (_statusUpdateEvent != null)
            {
                foreach (Delegate existingHandler in _statusUpdateEvent.GetInvocationList())
                {
                    if (existingHandler == prospectiveHandler)
                    {
                        return true;
                    }
                }
            }

            // Prospective handler is unknow.
            return false;
        }



        /// <summary>
        /// Folds a status reply of at least three bytes into a bit mask, and a shorter array throws
        /// on indexing. For example, {0x00, 0x21, 0x03} gives 128 | 64 | 4 = 196, while {0x20,
        /// 0x00, 0x0C} gives only 1 because bit 2 is suppressed once bit 1 is set.
        /// </summary>
        internal static uint interpreteStatusData(byte[] statusBufferArray)
        {
            uint status = 0;

            if ((statusBufferArray[0] & 0x20) != 0)
            {
                status |= 1u;
            }

            if ((statusBufferArray[1] & 0x20) != 0)
            {
                status |= 128u;
            }

            if ((statusBufferArray[1] & 0x01) != 0)
            {
                status |= 64u;
            }

            // The 0x0C and 0x03 tests on the third byte are exclusive: if any 0x0C bit is set, bit
            // 4 is never added, even when 0x03 bits are also set.
            if ((statusBufferArray[2] & 0x0C) != 0)
            {
                if ((status & 1u) == 0)
                {
                    status |= 2u;
                }
            }
            else
            {
                if ((statusBufferArray[2] & 0x03) != 0)
                {
                    status |= 4u;
                }
            }
            return status;
        }



        private void fireStatusUpdateEvent(uint status)
        {
            MPosDebug.WriteLine("PrinterImplementation fireStatusUpdateEvent");

            // Stored before the _AsbEnable check so the latest status is kept even when
            // subscribers are not notified.
            _lastStatus = status;

            if (_AsbEnable)
                _statusUpdateEvent?.Invoke(status);


        }

        private void onDisconnectedEvent()
        {
            MPosDebug.WriteLine("PrinterImplementation onDisconnectedEvent");
            // Disconnection is reported as 8, a bit that interpreteStatusData never produces, so
            // subscribers can tell it apart from decoded replies.
            fireStatusUpdateEvent(8u);
        }

        private void onDataReadEvent(int deviceId, byte[] data)
        {
            MPosDebug.WriteLine("PrinterImplementation onDataReadEvent : deviceId = " + deviceId + ", DeviceID = " + DeviceID);

            // A null read is dropped before it reaches the processor or subscribers.
            if (data == null)
                return;

            // In ESC/POS mode, reads from a device other than this one's DeviceID are ignored, and
            // in any other mode data from every device id passes through.
            if (CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_ESCPOS)
                if (deviceId != DeviceID)
                    return;

            // The processor receives the bytes before subscribers do, so handlers run after the
            // data has been written there.
            _DeviceDataProcessor.writeData(data);
            fireDataEvent(data);
        }

        // Sets the text encoding .
        public int setTextEncoding(int textEncoding)
        {
            MPosDebug.WriteLine("PrinterImplementation setTextEncoding : START", this._DebugId);
            // The value must match a member of one of the three code-page enums. This check runs
            // before the open check, so an unknown value returns 1012 even when the connection is
            // closed.
            if (!(
            Enum.GetValues(typeof(MPosCodePage)).Cast<int>().Any(x => x == textEncoding) ||
            Enum.GetValues(typeof(MPosEastAsiaCodePage)).Cast<int>().Any(x => x == textEncoding) ||
            Enum.GetValues(typeof(MPosUnicodeCodePage)).Cast<int>().Any(x => x == textEncoding)
            ))
            {
                MPosDebug.WriteLine("PrinterImplementation setTextEncoding : END", this._DebugId);
                return 1012;
            }
            if (!this.IsOpen || _MPosConnection == null)
            {
                MPosDebug.WriteLine("PrinterImplementation setTextEncoding : MPOS_FAIL_NO_OPEN", this._DebugId);
                MPosDebug.WriteLine("PrinterImplementation setTextEncoding : END", this._DebugId);
                return MPosResult.MPOS_FAIL_NO_OPEN;
            }

            // Only stores the encoding, and no command is sent to the printer here.
            this._TextEncoding = textEncoding;
            MPosDebug.WriteLine("PrinterImplementation setTextEncoding : TextEncoding = " + this._TextEncoding, this._DebugId);
            MPosDebug.WriteLine("PrinterImplementation setTextEncoding : END", this._DebugId);
            return MPosResult.MPOS_SUCCESS;
        }

        // Specifies Print Area in Page Mode.
        public int setPagemodePrintArea(int x, int y, int width, int height)
        {
            MPosDebug.WriteLine("PrinterImplementation setPagemodePrintArea : START");
            if (!this.IsOpen || _MPosConnection == null)
            {
                MPosDebug.WriteLine("PrinterImplementation setPagemodePrintArea : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("PrinterImplementation setPagemodePrintArea : END");
                return MPosResult.MPOS_FAIL_NO_OPEN;
            }

            // Unlike the closed case, which returns an error code, being outside page mode throws,
            // so callers must handle both.
            if (!_MPosConnection._PageModeInOut)
            {
                MPosDebug.WriteLine("PrinterImplementation setPagemodePrintArea : MPOS_FAIL");
                MPosDebug.WriteLine("PrinterImplementation setPagemodePrintArea : END");
                throw new Exception("NOT IN PAGE MODE");
            }

            // Builds ESC W followed by four 16-bit values, each low byte first. For x = 300 the
            // bytes are 44 and 1. Values are not range-checked, and anything above 65535 loses its
            // upper bits in the byte cast.
            byte[] pData = new byte[10];
            pData[0] = 0x1b;  //ESC
            pData[1] = 0x57;  //W
            pData[2] = (byte)(x % 256);
            pData[3] = (byte)(x / 256);
            pData[4] = (byte)(y % 256);
            pData[5] = (byte)(y / 256);
            pData[6] = (byte)(width % 256);
            pData[7] = (byte)(width / 256);
            pData[8] = (byte)(height % 256);
            pData[9] = (byte)(height / 256);

            _MPosConnection.setBufferStored(pData, true);
            MPosDebug.WriteLine("PrinterImplementation setPagemodePrintArea : END");
            return MPosResult.MPOS_SUCCESS;
        }

        // Specifies Print Direction in Page Mode.
        public int setPagemodeDirection(int direction)
        {
            MPosDebug.WriteLine("PrinterImplementation setPagemodeDirection : START");
            if (!this.IsOpen || _MPosConnection == null)
            {
                MPosDebug.WriteLine("PrinterImplementation setPagemodeDirection : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("PrinterImplementation setPagemodeDirection : END");
                return MPosResult.MPOS_FAIL_NO_OPEN;
            }

            if (!_MPosConnection._PageModeInOut)
            {
                MPosDebug.WriteLine("PrinterImplementation setPagemodeDirection : MPOS_FAIL");
                MPosDebug.WriteLine("PrinterImplementation setPagemodeDirection : END");
                throw new Exception("NOT IN PAGE MODE");
            }

            byte[] pData = { 0x1b, 0x54, 0x00 };	//ESC T 0
            // Only the four named directions are accepted, and the enum's numeric value is written
            // unchanged as the byte after ESC T.
            switch ((MPosPageModeDirection)direction)
            {
                case MPosPageModeDirection.MPOS_DIRECTION_LEFT_TO_RIGHT:
                case MPosPageModeDirection.MPOS_DIRECTION_BOTTOM_TO_TOP:
                case MPosPageModeDirection.MPOS_DIRECTION_RIGHT_TO_LEFT:
                case MPosPageModeDirection.MPOS_DIRECTION_TOP_TO_BOTTOM:
                    pData[2] = (byte)direction;
                    _MPosConnection.setBufferStored(pData, true);
                    break;
                // An unknown direction returns an error code without sending anything.
                default:
                    MPosDebug.WriteLine("PrinterImplementation setPagemodeDirection : END");
                    return MPosResult.MPOS_FAIL_INVALID_PARAMETER;
            }
            MPosDebug.WriteLine("PrinterImplementation setPagemodeDirection : END");
            return MPosResult.MPOS_SUCCESS;
        }

        // Specifies absolute position in Page Mode.
        public int setPagemodePosition(int x, int y)
        {
            MPosDebug.WriteLine("PrinterImplementation setPagemodePosition : START");
            if (!this.IsOpen || _MPosConnection == null)
            {
                MPosDebug.WriteLine("PrinterImplementation setPagemodePosition : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("PrinterImplementation setPagemodePosition : END");
                return MPosResult.MPOS_FAIL_NO_OPEN;
            }

            if (!_MPosConnection._PageModeInOut)
            {
                MPosDebug.WriteLine("PrinterImplementation setPagemodePosition : MPOS_FAIL");
                MPosDebug.WriteLine("PrinterImplementation setPagemodePosition : END");
                throw new Exception("NOT IN PAGE MODE");
            }
            // Combines two commands in one buffer: the first two position bytes hold x and the
            // last two hold y.
            byte[] pData = { 0x1b, 0x24, 0x00, 0x00,//ESC $ nL nH
                0x1d, 0x24, 0x00, 0x00 };//GS $ nL nH
            pData[2] = (byte)(x % 256);
            pData[3] = (byte)(x / 256);
            // y is doubled before encoding while x is not. For y = 100 the bytes are 200 and 0,
            // and for y = 200 they are 144 and 1.
            pData[6] = (byte)(y * 2 % 256);
            pData[7] = (byte)(y * 2 / 256);

            _MPosConnection.setBufferStored(pData, true);
            MPosDebug.WriteLine("PrinterImplementation setPagemodePosition : END");
            return MPosResult.MPOS_SUCCESS;
        }

        // Call DataEvent
        private void fireDataEvent(byte[] dataArray)
        {
            // When no handler is subscribed, the null-conditional call does nothing.
            this._dataEvent?.Invoke(dataArray);
        }
    }
}
