/*
 * Keeps one StreamSocket connection to a printer open, reached by network host and port or through
 * a Bluetooth permission check for SERIAL, and turns the bytes it reads into status, data and
 * device-id notifications. openAsync parses the connection info, connects while holding a
 * semaphore shared by every instance, sends a mode-specific opening command and starts a
 * long-running read loop. The loop passes each received chunk to the data parser, whose queue
 * callbacks fan the bytes out to the subscribed events or refill the device-id list. Writes are
 * sent in chunks of at most 1024 bytes, framed per device id in BGATE mode. While page or
 * transaction mode is on, writes are held in _DataStored until clearBufferStored sends them.
 */
using Plugin.BravoRia.Abstractions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Windows.Networking;
using Windows.Networking.Sockets;
using Windows.Storage.Streams;
// Windows.Storage.Streams has a Buffer too; the code means System.Buffer.
using Buffer = System.Buffer;

namespace Plugin.BravoRia
{
    /// <summary>
    /// Implements IMPosConnection for one printer link; one instance owns one socket, one read loop
    /// and one parser.
    /// </summary>
    class MPosConnectionImplementation : IMPosConnection
    {
        #region Variables

        #region Public

        /// <summary>
        /// Tag added to this instance's log lines so output from several connections can be told
        /// apart.
        /// </summary>
        string _DebugId;

        /// <summary>
        /// Static, so one semaphore serialises socket setup and teardown across all connections.
        /// openAsync holds it around connect and startReadTask, and closeSocket holds it while
        /// disposing. Reads and writes never take it. Max count 1 means it is not reentrant, so
        /// code holding it must not call closeSocket.
        /// </summary>
        static SemaphoreSlim _SocketSemaphore = new SemaphoreSlim(initialCount: 1, maxCount: 1);

        /// <summary>
        /// Set once in the constructor from the command mode. It stays null for a mode other than
        /// BGATE_COMMAND or ESCPOS_COMMAND.
        /// </summary>
        public MPosDataParser _DataParser {
            get;
            private set;
        }

        public MPosInterfaceType _ConnectionType
        {
            get;
            private set;
        }

        /// <summary>
        /// Publicly settable, but changing it later does not replace the parser chosen in the
        /// constructor. writeSocketAsync and startReadTask read the current value on every call.
        /// </summary>
        public MPosCommandMode _CommandMode
        {
            get;
            set;
        }

        #endregion

        #region Private

        string _HostAddress { get; set; }

        string _ServiceName { get; set; }

        /// <summary>
        /// True for the whole chunk loop of writeSocketAsync; connectableStateTask skips its probe
        /// while it is set.
        /// </summary>
        bool _WritingInProgress { get; set; }

        /// <summary>
        /// Polls every 10 ms until the read loop has filled _DeviceIdList or timeout milliseconds
        /// pass. The stopwatch is stopped for each check and restarted afterwards, so it sums the
        /// time spent in the delays. Returns the list count, or 0 on timeout; a 1000 ms timeout
        /// allows about 100 polls.
        /// </summary>
        async Task<int> waitForDeviceIdToBeAdded(uint timeout = 1000)
        {
            if (_DeviceIdList.Count <= 0)
            {
                var sw = new Stopwatch();

                sw.Start();

                while (_DeviceIdList.Count <= 0)
                {
                    await Task.Delay(10);

                    sw.Stop();

                    if (sw.ElapsedMilliseconds > timeout)
                    {
                        MPosDebug.WriteLine("ConnectionImplementation isAvailableDeviceId : TIME-OUT",_DebugId);
                        return 0;
                    }

                    sw.Start();
                }
                sw = null;
            }

            return _DeviceIdList.Count;

        }

        /// <summary>
        /// Filled only by onNormalDataQueueUpdateEvent from PnP packets (device id 255). Each
        /// packet clears and rebuilds it in ascending order.
        /// </summary>
        List<int> _DeviceIdList = new List<int>();

        #endregion

        #endregion

        #region Device ID

        /// <summary>
        /// Relies on the list being sorted ascending, so First is the lowest id; for a list of {3,
        /// 12} it returns 3. Returns -1 if no ids arrive within timeout milliseconds.
        /// </summary>
        public async Task<int> getLowestDeviceId(uint timeout = 1500)
        {

            MPosDebug.WriteLine("ConnectionImplementation getLowestDeviceId : START", _DebugId);

            int waitResult = await waitForDeviceIdToBeAdded(timeout);
            if (waitResult > 0)
            {
                int returnValue = _DeviceIdList.First();
                MPosDebug.WriteLine("ConnectionImplementation getLowestDeviceId : id = " + returnValue, _DebugId);
                MPosDebug.WriteLine("ConnectionImplementation getLowestDeviceId : END", _DebugId);
                return returnValue;
            }

            MPosDebug.WriteLine("ConnectionImplementation getLowestDeviceId : END", _DebugId);
            return -1;
        }

        /// <summary>
        /// Ids 0 and anything above 0xfe return false at once, without waiting for the list. Ids
        /// 1–9 match only a label-printer device object and ids 10–19 only a POS-printer object,
        /// and the id must also be in the list. Any id from 20 to 254 returns false even if listed.
        /// For example, id 12 with a POS printer and list {3, 12} gives true; the same id with a
        /// label printer gives false.
        /// </summary>
        public async Task<bool> isAvailableDeviceId(object deviceType, uint deviceId, uint timeout = 1000)
        {

            MPosDebug.WriteLine("ConnectionImplementation isAvailableDeviceId : START", _DebugId);
            MPosDebug.WriteLine("ConnectionImplementation isAvailableDeviceId : deviceId = " + deviceId, _DebugId);

            bool result = false;

            if ((deviceId == 0x00) || (deviceId > 0xfe))
            {
                MPosDebug.WriteLine("ConnectionImplementation isAvailableDeviceId : END", _DebugId);

                return result;
            }

            int waitResult = await waitForDeviceIdToBeAdded(timeout);
            if (waitResult > 0)
            {
                if (deviceId >= 1 && deviceId <= 9)
                {
                    MPosDebug.WriteLine("ConnectionImplementation isAvailableDeviceId : Label Printer, deviceId = " + deviceId, _DebugId);
                    result = deviceType is MPosDeviceLabelPrinterImplementation && _DeviceIdList.Any(x => x == deviceId);
                }
                else if (deviceId >= 10 && deviceId <= 19)
                {
                    MPosDebug.WriteLine("ConnectionImplementation isAvailableDeviceId : POS Printer, deviceId = " + deviceId, _DebugId);
                    result = deviceType is MPosDevicePrinterImplementation && _DeviceIdList.Any(x => x == deviceId);
                }
            }

            MPosDebug.WriteLine("ConnectionImplementation isAvailableDeviceId : result = " + result, _DebugId);

            MPosDebug.WriteLine("ConnectionImplementation isAvailableDeviceId : END", _DebugId);

            return result;
            
        }

        /// <summary>
        /// Returns a new array, so changes the read loop makes later do not show in it.
        /// </summary>
        public int[] getAllDeviceId()
        {
            return _DeviceIdList.ToArray();
        }

        #endregion

        #region Event

        #region Callback Delegate

        /// <summary>
        /// Private events; outside code reaches them only through the add/remove methods below,
        /// which keep one subscription per delegate.
        /// </summary>
        private event Action<int, byte[]> _StatusUpdateEvent = null;
        private event Action<int, byte[]> _DataEvent = null;
        private event Action _DisconnectedEvent = null;
        private event Action _ConnectedEvent = null;

        #endregion

        /// <summary>
        /// Sets _IsConnected before raising the event, so handlers already see the connected state.
        /// connectSocketAsync calls it after each successful connect.
        /// </summary>
        void fireConnectedEvent()
        {
            _IsConnected = true;
            MPosDebug.WriteLine("ConnectionImplementation fireConnectedEvent : _IsConnected = " + _IsConnected, _DebugId);
            _ConnectedEvent?.Invoke();
        }

        void fireDisconnectedEvent()
        {
            _IsConnected = false;
            MPosDebug.WriteLine("ConnectionImplementation fireDisconnectedEvent : _IsConnected = " + _IsConnected, _DebugId);
            _DisconnectedEvent?.Invoke();
        }

        /// <summary>
        /// Receives the HResult of a failed read or write. Only the three codes in the switch mark
        /// the connection as lost and raise the disconnected event; any other code is only logged.
        /// Once _IsConnected is false, the next pass of dataReadTask closes the socket and
        /// reconnects.
        /// </summary>
        void onReadWriteErrorEvent(uint exceptionResult, string message)
        {
            MPosDebug.WriteLine("ConnectionImplementation onReadWriteErrorEvent : message = " + message + " (0x" + exceptionResult.ToString("x2") + ")", _DebugId);

            // After restarting the printer, if you print immediately, you may get an exception.

            switch (exceptionResult)
            {
                case 0x80000013:
                // Disconnected by received connecting-request from other device.
                // When this bluetooth device is connected by serial port, but 
                // receive connecting-request from other device.
                case 0x800703E3:
                case 0x80072745:
                fireDisconnectedEvent();
                break;
            }
        }
        /// <summary>
        /// Parser callback for normal data. It drains the whole data queue into one array, then
        /// routes it by device id. Id 0 is logged and dropped. For id 255, every byte is a device
        /// id, and the sorted bytes replace _DeviceIdList, so {12, 3} becomes {3, 12}. Any other id
        /// goes to _DataEvent subscribers along with the bytes.
        /// </summary>
        void onNormalDataQueueUpdateEvent(int deviceId)
        {
            MPosDebug.WriteLine("ConnectionImplementation onNormalDataQueueUpdateEvent : _dataQueue.Count =" + _DataParser._dataQueue.Count, _DebugId);

            if (0 == _DataParser._dataQueue.Count)
            {
                return;
            }

            System.Byte[] normalData = new byte[_DataParser._dataQueue.Count];
            for (int index = 0; index < normalData.Length; index++)
            {
                normalData[index] = _DataParser._dataQueue.Dequeue();
            }

            switch (deviceId)
            {
                case 0:
                    MPosDebug.WriteLine("ConnectionImplementation onNormalDataQueueUpdateEvent : BgateDeviceId.COMMAND");
                    break;

                case 255:

                    MPosDebug.WriteLine("ConnectionImplementation onNormalDataQueueUpdateEvent : BgateDeviceId.PNP_COMMAND");

                    _DeviceIdList.Clear();

                    foreach(var id in normalData.OrderBy(x => x).ToArray())
                    {
                        _DeviceIdList.Add(id);
                    }

                    break;
                default:
                    MPosDebug.WriteLine("ConnectionImplementation onNormalDataQueueUpdateEvent : deviceId = " + deviceId);

                    _DataEvent?.Invoke(deviceId, normalData);
                    break;
            }
        }

        void onStatusDataQueueUpdateEvent(int deviceId)
        {
            MPosDebug.WriteLine("ConnectionImplementation onStatusDataQueueUpdateEvent : deviceId = " + deviceId + ", _statusQueue.Count =" + _DataParser._statusQueue.Count, _DebugId);

            // Status arrives in 4-byte units. With fewer than 4 bytes queued, nothing is consumed
            // until a later callback. With 6 queued, one 4-byte event fires and 2 bytes wait for
            // the next callback.
            if (_DataParser._statusQueue.Count >= 4)
            {
                System.Byte[] statusData = new byte[4];
                for (int index = 0; index < 4; index++)
                {
                    statusData[index] = _DataParser._statusQueue.Dequeue();
                }
                _StatusUpdateEvent?.Invoke(deviceId, statusData);
            }
        }


        #region Synchronous processing

        public void addDataReadEvent(Action<int, byte[]> dataDelegate)
        {
            MPosDebug.WriteLine("ConnectionImplementation addDataReadEvent", _DebugId);
            // The delegate is removed before it is added, so adding the same one twice leaves a
            // single subscription. Handlers receive the events of this connection only.
            removeDataReadEvent(dataDelegate);
            _DataEvent += dataDelegate;
        }

        /// <summary>
        /// Removing a delegate that was never added changes nothing; the null check only skips work
        /// when there are no subscribers.
        /// </summary>
        public void removeDataReadEvent(Action<int, byte[]> dataDelegate)
        {
            MPosDebug.WriteLine("ConnectionImplementation removeDataReadEvent", _DebugId);
            if (_DataEvent != null)
            {
                _DataEvent -= dataDelegate;
            }
        }

        public void removeDisconnectedEvent(Action disconnectedDelegate)
        {
            MPosDebug.WriteLine("ConnectionImplementation removeDisconnectedEvent", _DebugId);
            if (_DisconnectedEvent != null)
            {
                _DisconnectedEvent -= disconnectedDelegate;
            }
        }

        /// <summary>
        /// Remove-then-add, as in addDataReadEvent, so repeated calls leave one subscription.
        /// </summary>
        public void addDisconnectedEvent(Action disconnectedDelegate)
        {
            MPosDebug.WriteLine("ConnectionImplementation addDisconnectedEvent", _DebugId);
            removeDisconnectedEvent(disconnectedDelegate);
            _DisconnectedEvent += disconnectedDelegate;
        }

        public void addStatusUpdateEvent(Action<int, byte[]> statusDelegate)
        {
            MPosDebug.WriteLine("ConnectionImplementation addStatusUpdateEvent", _DebugId);
            removeStatusUpdateEvent(statusDelegate);
            _StatusUpdateEvent += statusDelegate;
        }

        public void addConnectedEvent(Action connectedDelegate)
        {
            MPosDebug.WriteLine("ConnectionImplementation addConnectedEvent", _DebugId);
            removeConnectedEvent(connectedDelegate);
            _ConnectedEvent += connectedDelegate;
        }

        public void removeConnectedEvent(Action connectedDelegate)
        {
            MPosDebug.WriteLine("ConnectionImplementation removeStatusUpdateEvent", _DebugId);

            if (_ConnectedEvent != null)
            {
                _ConnectedEvent -= connectedDelegate;
            }
        }

        public void removeStatusUpdateEvent(Action<int, byte[]> statusDelegate)
        {
            MPosDebug.WriteLine("ConnectionImplementation removeStatusUpdateEvent", _DebugId);

            if (_StatusUpdateEvent != null)
            {
                _StatusUpdateEvent -= statusDelegate;
            }
        }
        #endregion

        #endregion

        // (2)-1. Open the connection
        #region openAsync

        public MPosConnectionImplementation(MPosInterfaceType connectionType, string connectionInfo, int commandMode)
        {

            // The debug id is taken first so every later log line from this instance carries it.
            _DebugId = DebugHelper.GetId(this);

            _ConnectionType = connectionType;
            _CommandMode = (MPosCommandMode)commandMode;

            // A null or empty connectionInfo leaves _ConnectionInfo unset; openAsync reads it as
            // host information.
            if (!String.IsNullOrEmpty(connectionInfo))
            {
                _ConnectionInfo = connectionInfo;
            }
            // The parser receives both queue callbacks and calls them as it decodes bytes fed in
            // by ReadResultHolder.onDataRead.
            switch ((MPosCommandMode)commandMode)
            {
                case MPosCommandMode.BGATE_COMMAND:
                    _DataParser = new MPosBgateDataParser(onStatusDataQueueUpdateEvent, onNormalDataQueueUpdateEvent);
                    break;
                case MPosCommandMode.ESCPOS_COMMAND:
                    _DataParser = new MPosDataParser(onStatusDataQueueUpdateEvent, onNormalDataQueueUpdateEvent);
                    break;
            }

        }

        string _ConnectionInfo { get; set; }

        StreamSocket _Streamsocket { get; set; }
        /// <summary>
        /// Set by fireConnectedEvent, fireDisconnectedEvent, openAsync and closeSocket;
        /// dataReadTask reads it on every pass to choose between reconnecting and reading.
        /// </summary>
        bool _IsConnected { get; set; }

        public bool isConnected()
        {
            return _IsConnected;
        }

        /// <summary>
        /// Returns true at once if already connected. The timeout is in seconds and is passed on to
        /// connectSocketAsync, which converts it to milliseconds. Otherwise it derives host and
        /// service, connects, sends the opening command and starts the read loop, and tears
        /// everything down if the connection did not come up.
        /// </summary>
        public async Task<bool> openAsync(MPosDeviceType deviceType, uint timeout = 3)
        {

            MPosDebug.WriteLine("ConnectionImplementation openAsync : START",_DebugId);

            MPosDebug.WriteLine("ConnectionImplementation openAsync : _IsConnected = " + _IsConnected, _DebugId);

            if (_IsConnected)
            {

                MPosDebug.WriteLine("ConnectionImplementation openAsync : END", _DebugId);

                return _IsConnected;

            }
            
            switch (_ConnectionType)
            {
                case MPosInterfaceType.LOCAL_DEVICE:
                case MPosInterfaceType.NETWORK:
                {
                    // Network and local devices default to service "9100". Info such as
                    // "host:6101" is split on ':', giving host "host" and service "6101".
                    _HostAddress = _ConnectionInfo;
                    _ServiceName = "9100";

                    // Host:Port
                    if (_ConnectionInfo.Contains(":"))
                    {
                        var infos = _ConnectionInfo.Split(':');
                        _HostAddress = infos[0];
                        _ServiceName = infos[1];
                    }
                }
                break;
                case MPosInterfaceType.SERIAL:
                {
                    // For SERIAL the whole info string is the host name, and the service name is
                    // fixed to "1".
                    _HostAddress = _ConnectionInfo;
                    _ServiceName = "1";
                }
                break;
            }

            MPosDebug.WriteLine("ConnectionImplementation openAsync : _HostAddress = " + _HostAddress,_DebugId);
            MPosDebug.WriteLine("ConnectionImplementation openAsync : _ServiceName = " + _ServiceName, _DebugId);

            try
            {
                // Holding the shared semaphore across connect and startReadTask keeps another
                // connection's closeSocket from disposing sockets in between.
                await _SocketSemaphore.WaitAsync();

                int rc = await connectSocketAsync(_HostAddress, _ServiceName, timeout);
                if (0 == rc)
                {

                    // startReadTask sends the opening command through writeAsync and launches the
                    // read loop; _IsConnected is set again here only when that succeeds.
                    if (await startReadTask(deviceType))
                    {
                        _IsConnected = true;
                    }

                }
                else
                {
                    MPosDebug.WriteLine("ConnectionImplementation openAsync : connectSocketAsync failed. result = " + rc,_DebugId);
                }
            }
            finally
            {
                _SocketSemaphore.Release();
            }

            // Cleanup runs after the finally has released the semaphore, because closeSocket
            // acquires it itself and would otherwise wait forever.
            if (!_IsConnected)
            {
                // Cancel the status event.
                cancelAllTasks();

                await closeSocket();
            }

            MPosDebug.WriteLine("ConnectionImplementation openAsync : _IsConnected = " + _IsConnected, _DebugId);

            MPosDebug.WriteLine("ConnectionImplementation openAsync : END", _DebugId);

            return _IsConnected;
        }


        /// <summary>
        /// Callers treat a return of 0 as success. For SERIAL, a failed Bluetooth permission check
        /// returns MPOS_ERR_UNAUTHORIZED_ACCESS without connecting, while an exception from the
        /// check is only logged and the connect goes ahead. Any previous socket is disposed and
        /// replaced. A failed or timed-out connect disposes the new socket, sets the field to null
        /// and returns MPOS_FAIL.
        /// </summary>
        async Task<int> connectSocketAsync(string hostName, string serviceName, uint timeout)
        {
            int result = MPosResult.MPOS_FAIL;

            MPosDebug.WriteLine("ConnectionImplementation connectSocketAsync : START");

            MPosDebug.WriteLine("ConnectionImplementation connectSocketAsync : hostName = " + hostName + ", serviceName = " + serviceName);

            try
            {
                if (_ConnectionType == MPosInterfaceType.SERIAL)
                {
                    if (!(await MPosRfcommBluetoothHelper.checkBluetoothPermission(hostName)))
                    {
                        MPosDebug.WriteLine("ConnectionImplementation connectSocketAsync : NO PERMISSION", _DebugId);

                        MPosDebug.WriteLine("ConnectionImplementation connectSocketAsync : END", _DebugId);

                        return MPosErrorCode.MPOS_ERR_UNAUTHORIZED_ACCESS;
                    }
                }
            }
            catch (Exception ex)
            {
                MPosDebug.WriteLine("ConnectionImplementation connectSocketAsync : ex = " + ex.Message, _DebugId);
            }

            try
            {
                MPosDebug.WriteLine("ConnectionImplementation connectSocketAsync : SocketSemaphore BEFORE ENTER", _DebugId);

                MPosDebug.WriteLine("ConnectionImplementation connectSocketAsync : SocketSemaphore ENTERED", _DebugId);

                if (null != _Streamsocket)
                {
                    _Streamsocket.Dispose();
                }

                _Streamsocket = new StreamSocket();

                // The 1024-byte outbound buffer matches the largest chunk writeSocketAsync sends
                // at once.
                _Streamsocket.Control.OutboundBufferSizeInBytes = 1024;

                using (CancellationTokenSource connectCts = new CancellationTokenSource())
                {
                    // timeout is in seconds: 3 becomes a 3000 ms cancellation, which makes the
                    // awaited ConnectAsync throw and takes the catch path.
                    connectCts.CancelAfter((int)(timeout * 1000));

                    MPosDebug.WriteLine("ConnectionImplementation connectSocketAsync : ConnectAsync-1", _DebugId);

                    await _Streamsocket.ConnectAsync(new HostName(hostName), serviceName).AsTask(connectCts.Token);

                    MPosDebug.WriteLine("ConnectionImplementation connectSocketAsync : ConnectAsync-2", _DebugId);
                }

                MPosDebug.WriteLine("ConnectionImplementation connectSocketAsync : Information.LocalAddress = " + _Streamsocket.Information.LocalAddress, _DebugId);
                MPosDebug.WriteLine("ConnectionImplementation connectSocketAsync : Information.LocalPort = " + _Streamsocket.Information.LocalPort, _DebugId);
                MPosDebug.WriteLine("ConnectionImplementation connectSocketAsync : Information.RemoteHostName = " + _Streamsocket.Information.RemoteHostName, _DebugId);
                MPosDebug.WriteLine("ConnectionImplementation connectSocketAsync : Information.RemoteAddress = " + _Streamsocket.Information.RemoteAddress, _DebugId);
                MPosDebug.WriteLine("ConnectionImplementation connectSocketAsync : Information.RemotePort = " + _Streamsocket.Information.RemotePort, _DebugId);
                MPosDebug.WriteLine("ConnectionImplementation connectSocketAsync : Information.RemoteServiceName = " + _Streamsocket.Information.RemoteServiceName, _DebugId);
                MPosDebug.WriteLine("ConnectionImplementation connectSocketAsync : OutboundBufferSizeInBytes = " + _Streamsocket.Control.OutboundBufferSizeInBytes, _DebugId);
                MPosDebug.WriteLine("ConnectionImplementation connectSocketAsync : NoDelay = " + _Streamsocket.Control.NoDelay, _DebugId);

                // We need to clear the buffer.
                await Task.Delay(100);

                // Raised only after the 100 ms pause, so subscribers hear of the connection once
                // the socket is ready to use.
                fireConnectedEvent();

                result = MPosResult.MPOS_SUCCESS;
            }
            catch (Exception ex)
            {
                result = MPosResult.MPOS_FAIL;

                MPosDebug.WriteLine("ConnectionImplementation connectSocketAsync : ex = " + ex.Message + ", ex.HResult = " + ex.HResult, _DebugId);
                if (null != _Streamsocket)
                {
                    _Streamsocket.Dispose();
                }
                _Streamsocket = null;
            }
            finally
            {
                MPosDebug.WriteLine("ConnectionImplementation connectSocketAsync : SocketSemaphore LEAVE", _DebugId);
            }


            MPosDebug.WriteLine("ConnectionImplementation connectSocketAsync : END", _DebugId);

            return result;
        }

        /// <summary>
        /// Cancels any earlier read loop first, then picks the opening command. BGATE mode sends
        /// the PnP enable command; in ESC/POS mode, a label printer gets the ASCII line "CB@\r\n"
        /// and a POS printer gets the security code. The command goes to device 0xFF with storing
        /// and BGATE framing both off. The read loop starts only when writeAsync reports the full
        /// command length.
        /// </summary>
        async Task<bool> startReadTask(MPosDeviceType deviceType)
        {
            MPosDebug.WriteLine("ConnectionImplementation startReadTask : START");

            // No need "await" to wait for tasks to complete.
            cancelAllTasks();

            byte[] cmd = null;

            switch (_CommandMode)
            {
                case MPosCommandMode.BGATE_COMMAND:
                    cmd = MPosBgateCmdBuilder.getPnpEnableDisableCmd(true);
                    break;
                case MPosCommandMode.ESCPOS_COMMAND:
                    switch (deviceType)
                    {
                        case MPosDeviceType.LABEL_PRINTER:
                            // CB@<CR><LF> : ASCII
                            cmd = Encoding.ASCII.GetBytes("CB@\r\n");
                            break;
                        case MPosDeviceType.POS_PRINTER:
                            cmd = MPosEscPosCmdBuilder.getSecurityCode();
                            break;
                    }
                    break;
            }

            if (cmd.Length == await writeAsync(0xFF, cmd, false, false))
            {
                _StatusEventCts = new CancellationTokenSource();

                // The read loop runs on its own long-running thread, one for each connection.
                _StatusEventTask = Task.Factory.StartNew(() => dataReadTask(_StatusEventCts.Token), _StatusEventCts.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
            }
            else
            {
                MPosDebug.WriteLine("ConnectionImplementation startReadTask : failed to start read-task");
                return false;
            }

            MPosDebug.WriteLine("ConnectionImplementation startReadTask : END");
            return true;
        }

        /// <summary>
        /// Requests cancellation of the read loop, waits on its task, swallows any exception from
        /// either step, and always clears both fields so startReadTask can create fresh ones. The
        /// loop checks the token only at the top of each pass.
        /// </summary>
        void cancelAllTasks()
        {
            MPosDebug.WriteLine("ConnectionImplementation cancelAllTasks : START");

            try
            {
                if (_StatusEventCts != null)
                {
                    // Request cancel.
                    _StatusEventCts.Cancel();
                }

                if (_StatusEventTask != null)
                {
                    // Wait for task complete.
                    _StatusEventTask.Wait();
                }
            }
            catch (Exception)
            {
                // Noting.
            }
            finally
            {
                _StatusEventCts = null;
                _StatusEventTask = null;
            }

            MPosDebug.WriteLine("ConnectionImplementation cancelAllTasks : END");
        }
        /// <summary>
        /// The read-loop task and its cancellation source are created together in startReadTask and
        /// cleared together in cancelAllTasks.
        /// </summary>
        Task _StatusEventTask = null;
        CancellationTokenSource _StatusEventCts = null;

        /// <summary>
        /// Runs until cancelled, pausing 20 ms each pass. When disconnected, it closes the socket
        /// and reconnects with connectSocketAsync, then raises _ConnectedEvent after a further 100
        /// ms if the connect returned 0. When connected, it reads with timeout 0, so LoadAsync
        /// waits without cancellation until bytes arrive or the stream fails. Received bytes reach
        /// the parser through ReadResultHolder. Exceptions are logged and the loop continues.
        /// </summary>
        async void dataReadTask(CancellationToken token)
        {
            MPosDebug.WriteLine("ConnectionImplementation dataReadTask : START");

            while (true)
            {
                if (token.IsCancellationRequested)
                {
                    MPosDebug.WriteLine("ConnectionImplementation dataReadTask : token.IsCancellationRequested");
                    MPosDebug.WriteLine("ConnectionImplementation dataReadTask : END");
                    break;
                }

                await Task.Delay(20);

                try
                {
                    MPosDebug.WriteLine("ConnectionImplementation dataReadTask : _IsConnected = " + _IsConnected, _DebugId);

                    if (!_IsConnected)
                    {
                        await closeSocket();
                        int rc = await connectSocketAsync(_HostAddress, _ServiceName, timeout: 3000);
                        if (0 == rc)
                        {
                            await Task.Delay(100);

                            _ConnectedEvent?.Invoke();
                        }
                    }
                    else
                    {
                        // readAsync not in semaphore. 

                        MPosDebug.WriteLine("ConnectionImplementation dataReadTask : readAsync-1");

                        byte[] resultBytes = await readAsync(timeoutInmilliseconds: 0);
                        if (null == resultBytes)
                        {
                            MPosDebug.WriteLine("ConnectionImplementation dataReadTask : no data read");
                        }

                        MPosDebug.WriteLine("ConnectionImplementation dataReadTask : readAsync-2");
                    }

                }
                catch (Exception ex)
                {
                    MPosDebug.WriteLine("ConnectionImplementation dataReadTask : " + ex.Message);
                }
            }

            MPosDebug.WriteLine("ConnectionImplementation dataReadTask : END");
        }

        /// <summary>
        /// Acts only for LOCAL_DEVICE and NETWORK connections. While connected and not writing,
        /// every 500 ms it opens a separate socket to port 80 on the same host with a 2500 ms
        /// limit, to check that the host still answers. If the probe fails with any HResult other
        /// than 0x8007274D, it disposes the main socket, so the next read or write on it fails.
        /// </summary>
        async void connectableStateTask(CancellationToken token)
        {
            MPosDebug.WriteLine("ConnectionImplementation connectableStateTask : START");

            while (true)
            {
                if (token.IsCancellationRequested)
                {
                    MPosDebug.WriteLine("ConnectionImplementation connectableStateTask : token.IsCancellationRequested");
                    MPosDebug.WriteLine("ConnectionImplementation connectableStateTask : END");
                    return;
                }

                if (_ConnectionType != MPosInterfaceType.LOCAL_DEVICE && _ConnectionType != MPosInterfaceType.NETWORK)
                {
                    MPosDebug.WriteLine("ConnectionImplementation connectableStateTask : END");
                    return;
                }

                if (!_IsConnected || _WritingInProgress)
                {
                    continue;
                }

                await Task.Delay(500);

                try
                {
                    using (StreamSocket checkSocket = new StreamSocket())
                    {
                        using (CancellationTokenSource checkCts = new CancellationTokenSource())
                        {
                            checkCts.CancelAfter(2500);

                            MPosDebug.WriteLine("ConnectionImplementation connectableStateTask : ConnectAsync-1, _HostAddress = " + _HostAddress);

                            await checkSocket.ConnectAsync(new HostName(_HostAddress), "80", SocketProtectionLevel.PlainSocket).AsTask(checkCts.Token);

                            MPosDebug.WriteLine("ConnectionImplementation connectableStateTask : ConnectAsync-2");

                            checkSocket.Dispose();
                        }
                    }
                }
                catch (Exception ex)
                {
                    MPosDebug.WriteLine("ConnectionImplementation connectableStateTask : message = " + ex.Message + " (0x" + ex.HResult.ToString("x2") + ")", _DebugId);

                    if (null != _Streamsocket)
                    {
                        if ((uint)ex.HResult != 0x8007274D)
                        {
                            MPosDebug.WriteLine("ConnectionImplementation connectableStateTask : _streamsocket Dispose", _DebugId);

                            _Streamsocket.Dispose();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Waits 250 ms, takes the shared semaphore, drops any stored page or transaction data,
        /// clears _IsConnected and disposes the socket. It waits another 250 ms before releasing,
        /// so one close takes at least about 500 ms. It sets _IsConnected directly and does not
        /// raise the disconnected event.
        /// </summary>
        async Task<bool> closeSocket()
        {

            MPosDebug.WriteLine("ConnectionImplementation closeSocket : START", _DebugId);

            try
            {
                await Task.Delay(250);

                await _SocketSemaphore.WaitAsync();

                _DataStored = null;

                _IsConnected = false;

                MPosDebug.WriteLine("ConnectionImplementation closeSocket : Semaphore ENTER", _DebugId);

                if (null != _Streamsocket)
                {
                    MPosDebug.WriteLine("ConnectionImplementation closeSocket : _streamsocket Dispose", _DebugId);

                    _Streamsocket.Dispose();

                    _Streamsocket = null;
                }


            }
            finally
            {
                MPosDebug.WriteLine("ConnectionImplementation closeSocket : Semaphore LEAVE", _DebugId);

                await Task.Delay(250);

                _SocketSemaphore.Release();
            }

            MPosDebug.WriteLine("ConnectionImplementation closeSocket : END", _DebugId);

            return true;
        }

        #endregion

        // (2)-2. Close the connection
        #region closeAsync
        public async Task<bool> closeAsync(uint timeout = 3)
        {

            MPosDebug.WriteLine("ConnectionImplementation closeAsync : START");

            // If the other devices exist, not close settings to prevent overwriting settings to devices.
            // It should be cleaned up by calling 'clearAllCache'.
            if (_CommandMode == MPosCommandMode.BGATE_COMMAND)
            {
                // In BGATE mode, while GetDeviceCount is above zero, this returns true without
                // stopping the read loop or closing the socket. In every other case it falls
                // through to the full close.
                if (0 < MPosConnectionBuilderImplementation.GetDeviceCount())
                {

                    MPosDebug.WriteLine("ConnectionImplementation closeAsync : END");

                    return true;
                }
                else
                {
                    MPosDebug.WriteLine("ConnectionImplementation closeAsync : other device is using, count = " + MPosConnectionBuilderImplementation.GetDeviceCount());
                }
            }

            // Cancel the status event.
            cancelAllTasks();

            // closeSocket starts before the END log line and is awaited afterwards; its result is
            // returned.
            Task<bool> result = closeSocket();

            MPosDebug.WriteLine("ConnectionImplementation closeAsync : END");

            return await result;
        }
        #endregion

        #region readAsync
        /// <summary>
        /// Collects the bytes from readSocketAsync's callback. It keeps a private copy in
        /// readResult and passes that same copy to the owner's parser, which drives the status and
        /// data callbacks.
        /// </summary>
        class ReadResultHolder
        {
            public byte[] readResult = null;
            public MPosConnectionImplementation owner;

            internal void onDataRead(byte[] readData)
            {
                readResult = new byte[readData.Length];
                Buffer.BlockCopy(readData, 0, readResult, 0, readData.Length);
                owner._DataParser.dataEnqueue(readResult);
            }
        }

        /// <summary>
        /// Returns null if there is no socket or if the read produced no bytes, because readResult
        /// is set only by the callback. Each call does one LoadAsync, so it returns at most 4096
        /// bytes. A timeout of 0 waits with no limit.
        /// </summary>
        public async Task<byte[]> readAsync(uint timeoutInmilliseconds = 3000)
        {
            ReadResultHolder holder = new ReadResultHolder
            {
                readResult = null,
                owner = this
            };

            MPosDebug.WriteLine("ConnectionImplementation readAsync : START", _DebugId);

            if (null == _Streamsocket)
            {
                MPosDebug.WriteLine("ConnectionImplementation readAsync : Socket is null", _DebugId);
                MPosDebug.WriteLine("ConnectionImplementation readAsync : END", _DebugId);
                return null;
            }

            await readSocketAsync(holder.onDataRead, timeoutInmilliseconds);

            MPosDebug.WriteLine("ConnectionImplementation readAsync : END", _DebugId);

            return holder.readResult;
        }

        /// <summary>
        /// Pauses 100 ms, then wraps the socket's input stream in a new DataReader. Partial mode
        /// lets LoadAsync finish with whatever is available, up to 4096 bytes. Returns the number
        /// of bytes passed to resultAction, or 0 when nothing was read or the read failed.
        /// </summary>
        async Task<int> readSocketAsync(Action<byte[]> resultAction, uint timeoutInmilliseconds = 3000)
        {
            MPosDebug.WriteLine("ConnectionImplementation readSocketAsync : START", _DebugId);
            MPosDebug.WriteLine("ConnectionImplementation readSocketAsync : timeoutInmilliseconds = " + timeoutInmilliseconds, _DebugId);

            if (null == _Streamsocket)
            {
                MPosDebug.WriteLine("ConnectionImplementation readSocketAsync : _streamsocket is null", _DebugId);
                MPosDebug.WriteLine("ConnectionImplementation readSocketAsync : END", _DebugId);
                return 0;
            }

            await Task.Delay(100);

            int rc = 0;
            DataReader dataReaderObject = new DataReader(_Streamsocket.InputStream);
            try
            {
                dataReaderObject.InputStreamOptions = InputStreamOptions.Partial;

                CancellationTokenSource readCts = new CancellationTokenSource();
                try
                {

                    readCts.CancelAfter((int)timeoutInmilliseconds);

                    try
                    {

                        MPosDebug.WriteLine("ConnectionImplementation readSocketAsync : LoadAsync-1", _DebugId);

                        uint inBufferCnt = 0;

                        // A positive timeout makes the load cancellable; 0 makes it wait with no
                        // cancellation.
                        if (0 < timeoutInmilliseconds)
                        {
                            inBufferCnt = await dataReaderObject.LoadAsync(4096).AsTask(readCts.Token);
                        } 
                        else
                        {
                            inBufferCnt = await dataReaderObject.LoadAsync(4096);
                        }

                        MPosDebug.WriteLine("ConnectionImplementation readSocketAsync : LoadAsync-2",_DebugId);

                        MPosDebug.WriteLine("ConnectionImplementation readSocketAsync : inBufferCnt = " + inBufferCnt, _DebugId);

                        if (0 < inBufferCnt)
                        {
                            byte[] inputData = new byte[inBufferCnt];

                        MPosDebug.WriteLine("ConnectionImplementation readSocketAsync : ReadBytes-1", _DebugId);

                            dataReaderObject.ReadBytes(inputData);

                        MPosDebug.WriteLine("ConnectionImplementation readSocketAsync : ReadBytes-2", _DebugId);

                            MPosDebug.WriteLine("ConnectionImplementation readSocketAsync : hexaString = " + MPosByteArrayHelper.hexaString(inputData), _DebugId);

                            // Response result to caller.
                            resultAction(inputData);

                            rc = inputData.Length;
                        }
                    }
                    catch (Exception ex)
                    {
                        MPosDebug.WriteLine("ConnectionImplementation readSocketAsync : onReadWriteErrorEvent");

                        // The error handler may mark the connection lost, which makes dataReadTask
                        // reconnect on its next pass.
                        onReadWriteErrorEvent((uint)ex.HResult, ex.Message);

                        // When sending remaining data, you need to use it as follows.
                        dataReaderObject.DetachStream();

                        if (ex is TaskCanceledException)
                        {
                            MPosDebug.WriteLine("ConnectionImplementation readSocketAsync : System.Threading.Tasks.TaskCanceledException");
                        }
                    }
                }
                finally
                {
                    if (!(readCts is null)) readCts.Dispose();
                }

                // Detaching before the reader is disposed keeps the socket's input stream open for
                // the next read.
                dataReaderObject.DetachStream();

            }
            finally
            {
                if (!(dataReaderObject is null)) dataReaderObject.Dispose();
            }

            dataReaderObject = null;

            MPosDebug.WriteLine("ConnectionImplementation readSocketAsync : END", _DebugId);

            return rc;
        }

        #endregion


        #region writeAsync

        /// <summary>
        /// Returns 0 if there is no socket or no data. When page or transaction mode is on and
        /// storeData is true, nothing is sent: the data is appended to _DataStored and its length
        /// is returned. With 10 bytes stored, a 5-byte write leaves 15 stored and returns 5.
        /// Otherwise the data goes to writeSocketAsync.
        /// </summary>
        public async Task<int> writeAsync(int deviceId, byte[] data, bool storeData = true, bool addBgtHeader = true, uint timeoutInmilliseconds = 3000)
        {

            MPosDebug.WriteLine("ConnectionImplementation writeAsync : START", _DebugId);
        
            if (null == _Streamsocket || null == data)
            {
                MPosDebug.WriteLine("ConnectionImplementation writeAsync : Socket is null or data is null", _DebugId);
                MPosDebug.WriteLine("ConnectionImplementation writeAsync : END", _DebugId);
                return 0;
            }

            MPosDebug.WriteLine("ConnectionImplementation writeAsync : data.length = " + data.Length, _DebugId);
            MPosDebug.WriteLine("ConnectionImplementation writeAsync : _CommandMode = " + _CommandMode, _DebugId);
            MPosDebug.WriteLine("ConnectionImplementation writeAsync : _PageModeInOut = " + _PageModeInOut + " _TransactionModeInOut = " + _TransactionModeInOut, _DebugId);

            if ((_TransactionModeInOut && storeData) || (_PageModeInOut && storeData) )
            {

                // In ESC/POS command mode, no need to store data, the device not support backup memory.

                if (null != _DataStored)
                {
                    byte[] concatedData = new byte[_DataStored.Length + data.Length];
                    System.Buffer.BlockCopy(_DataStored, 0, concatedData, 0, _DataStored.Length);
                    System.Buffer.BlockCopy(data, 0, concatedData, _DataStored.Length, data.Length);

                    _DataStored = concatedData;
                }
                else
                {
                    _DataStored = data;
                }

                MPosDebug.WriteLine("ConnectionImplementation writeAsync : Data size to add  (" + data.Length + ") bytes",_DebugId);

                MPosDebug.WriteLine("ConnectionImplementation writeAsync : stored data size to add  (" + _DataStored.Length + ") bytes",_DebugId);

                MPosDebug.WriteLine("ConnectionImplementation writeAsync : END",_DebugId);

                return data.Length;
            }

            int bytesWritten = await writeSocketAsync(deviceId, data, addBgtHeader, timeoutInmilliseconds);

            MPosDebug.WriteLine("ConnectionImplementation writeAsync : bytesWritten = " + bytesWritten, _DebugId);

            MPosDebug.WriteLine("ConnectionImplementation writeAsync : END", _DebugId);

            return bytesWritten;
        }
        #endregion

        #region writeSocketAsync

        /// <summary>
        /// Sends data in chunks of at most 1024 bytes, so 2500 bytes go as 1024, 1024 and 452. Each
        /// chunk uses its own DataWriter, which is detached before disposal so the socket's output
        /// stream stays open. Returns the total the loop counted as written. A failure on any chunk
        /// ends the loop, and the total then covers only earlier chunks.
        /// </summary>
        async Task<int> writeSocketAsync(int deviceId, byte[] data, bool addBgtHeader, uint timeoutInmilliseconds)
        {

            MPosDebug.WriteLine("ConnectionImplementation writeSocketAsync : START", _DebugId);

            MPosDebug.WriteLine("ConnectionImplementation writeSocketAsync : timeoutInmilliseconds = " + timeoutInmilliseconds, _DebugId);

            if (null == _Streamsocket || null == data)
            {
                MPosDebug.WriteLine("ConnectionImplementation writeSocketAsync : _Streamsocket is null or data is null",_DebugId);
                MPosDebug.WriteLine("ConnectionImplementation writeSocketAsync : END", _DebugId);
                return 0;
            }

            int writtenBytes = 0;
            int writtenBytesTotal = 0;

            int mPosHeaderLength = 0;

            int restLength = data.Length;

            _WritingInProgress = true;

            while (0 < restLength)
            {

                byte[] sendData = null;
                int sendLength = 0;

                MPosDebug.WriteLine("ConnectionImplementation writeSocketAsync : nRestCount = " + restLength, _DebugId);

                // data size exceeds + bgate command size
                if (restLength > 1024)
                {
                    sendLength = 1024;
                }
                else
                {
                    sendLength = restLength;
                }
                
                // The offset is the running count of written bytes, so the next chunk starts where
                // the counted bytes ended.
                sendData = data.Skip(writtenBytesTotal).Take(sendLength).ToArray();

                // In BGATE mode with header enabled, each chunk is wrapped as TRANSACTION_BEGIN
                // page command, header plus payload for this device id, and TRANSACTION_END page
                // command.
                if ( addBgtHeader && _CommandMode == MPosCommandMode.BGATE_COMMAND)
                {
                    sendData = MPosByteArrayHelper.concat(
                        MPosBgateCmdBuilder.getPageStartEndCmd((uint)deviceId, BgateMultiConnectionPage.TRANSACTION_BEGIN),
                        MPosBgateCmdBuilder.addMPosHeaderData((uint)deviceId, sendData),
                        MPosBgateCmdBuilder.getPageStartEndCmd((uint)deviceId, BgateMultiConnectionPage.TRANSACTION_END)
                    );
                }

                DataWriter dataWriterObject = new DataWriter(_Streamsocket.OutputStream);
                try
                {
                    CancellationTokenSource writeCts = new CancellationTokenSource();

                    try
                    {
                        writeCts.CancelAfter((int)timeoutInmilliseconds);

                        try
                        {
                            dataWriterObject.WriteBytes(sendData);

                            // Only StoreAsync is bounded by the timeout; FlushAsync below runs
                            // without a cancellation token.
                            writtenBytes = (int)await dataWriterObject.StoreAsync().AsTask(writeCts.Token);

                            await dataWriterObject.FlushAsync();

                            MPosDebug.WriteLine("ConnectionImplementation writeSocketAsync : writtenBytes = " + writtenBytes, _DebugId);

                            // When the whole framed chunk was stored, 22 is subtracted before the
                            // count is applied to restLength and the returned total. A partial
                            // store is counted as stored.
                            if (addBgtHeader && _CommandMode == MPosCommandMode.BGATE_COMMAND && writtenBytes == sendData.Length)
                            {
                                // setPageStart
                                writtenBytes -= 22;
                            }
                        }
                        catch (Exception ex)
                        {
                            MPosDebug.WriteLine("ConnectionImplementation writeSocketAsync : onReadWriteErrorEvent");

                            onReadWriteErrorEvent((uint)ex.HResult, ex.Message);

                            // Nothing of this chunk counts as written.
                            writtenBytes = 0;

                            // When sending remaining data, you need to use it as follows.
                            dataWriterObject.DetachStream();

                            // Setting restLength to zero ends the chunk loop after this pass.
                            restLength = 0;

                            MPosDebug.WriteLine("ConnectionImplementation writeSocketAsync : ex = " + ex.Message + ", ex.HResult = " + ex.HResult.ToString("X2"),_DebugId);
                        }
                    }
                    finally
                    {
                        if (!(writeCts is null)) writeCts.Dispose();
                    }

                    dataWriterObject.DetachStream();

                }
                finally
                {
                    if (!(dataWriterObject is null)) dataWriterObject.Dispose();
                }

                dataWriterObject = null;

                writtenBytesTotal += writtenBytes;
                restLength -= writtenBytes;

                sendData = null;

            }

            _WritingInProgress = false;

            MPosDebug.WriteLine("ConnectionImplementation writeSocketAsync : total writtenBytes = " + writtenBytesTotal + ", mPosHeaderLength = " + mPosHeaderLength, _DebugId);

            MPosDebug.WriteLine("ConnectionImplementation writeSocketAsync : END", _DebugId);

            return writtenBytesTotal;
        }
        #endregion

        #region Backup memory access

        /// <summary>
        /// While this flag or _TransactionModeInOut is true, writeAsync buffers data in _DataStored
        /// instead of sending it.
        /// </summary>
        public bool _PageModeInOut { get; set; }

        public bool _TransactionModeInOut { get; set; }

        byte[] _DataStored { get; set; }

        /// <summary>
        /// Appends data to the stored buffer, or makes it the buffer when nothing is stored.
        /// Passing null while a buffer exists replaces the buffer with null. The addHeaer argument
        /// is not read here.
        /// </summary>
        public void setBufferStored(byte[] data, bool addHeaer = true)
        {
            if (null != _DataStored)
            {
                MPosDebug.WriteLine("setBufferStored : old buffer size = " + _DataStored.Length, _DebugId);
            }

            if (null != data)
            {
                MPosDebug.WriteLine("setBufferStored : buffer size to add= " + data.Length, _DebugId);
            }

            if (null != _DataStored && null != data)
            {
                byte[] concatedData = new byte[_DataStored.Length + data.Length];
                System.Buffer.BlockCopy(_DataStored, 0, concatedData, 0, _DataStored.Length);
                System.Buffer.BlockCopy(data, 0, concatedData, _DataStored.Length, data.Length);

                _DataStored = concatedData;
            }
            else
            {
                _DataStored = data;
            }

            MPosDebug.WriteLine("setBufferStored : current buffer size = " + _DataStored.Length, _DebugId);

        }

        /// <summary>
        /// Returns the stored array itself, or null when nothing is buffered.
        /// </summary>
        public byte[] getBufferStored()
        {
            return _DataStored;
        }

        /// <summary>
        /// Returns 0 when the whole stored buffer was accepted by writeAsync or nothing was stored,
        /// and 1000 when the write came up short.
        /// </summary>
        public async Task<int> clearBufferStored(int deviceId)
        {
            // Sends the whole buffer in one writeAsync call, which writeSocketAsync splits into
            // chunks. The buffer is cleared whatever the outcome, so data from a short write is
            // not kept for a retry. With 3000 bytes stored and 2048 counted as written, it returns
            // MPOS_FAIL and the buffer is still cleared.
            MPosDebug.WriteLine("MPosConnectionImplementation clearBufferStored : START", _DebugId);

            int ret = MPosResult.MPOS_SUCCESS;

            if (null != _DataStored)
            {
                // storeData false sends the buffer even while page or transaction mode is still on.
                int result = await writeAsync(deviceId, _DataStored, storeData: false); 

                if (result != _DataStored.Length)
                {
                    ret = MPosResult.MPOS_FAIL;
                }
                
                MPosDebug.WriteLine("MPosConnectionImplementation clearBufferStored : _DataStored = " + _DataStored.Length + ", writtenBytes = " + result, _DebugId);
            }

            _DataStored = null;

            MPosDebug.WriteLine("MPosConnectionImplementation clearBufferStored : END", _DebugId);

            return ret;

        }

        #endregion

    }
}
