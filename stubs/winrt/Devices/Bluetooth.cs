// Stand-in for the Windows Runtime's Windows.Devices.Bluetooth: a paired device as the Bluetooth
// adapter stand-in knows it (see PairedDevices).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

using Windows.Devices.Bluetooth.Rfcomm;
using Windows.Foundation;
using Windows.Networking;

namespace Windows.Devices.Bluetooth
{
    public enum BluetoothConnectionStatus
    {
        Disconnected = 0,
        Connected = 1,
    }

    public sealed class BluetoothClassOfDevice
    {
        internal BluetoothClassOfDevice(uint rawValue)
        {
            RawValue = rawValue;
        }

        public uint RawValue { get; }
    }

    public sealed class BluetoothDevice : IDisposable
    {
        // Major device class Imaging (0x06), minor class Printer (0x80): the stand-in pairs printers.
        const uint PrinterClassOfDevice = 0x000680;

        readonly PairedDevices.Entry _Entry;

        BluetoothDevice(PairedDevices.Entry entry)
        {
            _Entry = entry;
        }

        /// <summary>
        /// The paired device with that id (or the id of one of its services); null when none is paired.
        /// </summary>
        public static IAsyncOperation<BluetoothDevice> FromIdAsync(string deviceId)
        {
            PairedDevices.Entry entry = PairedDevices.FindById(deviceId);
            return AsyncInfo.Run(token => Task.FromResult(entry == null ? null : new BluetoothDevice(entry)));
        }

        /// <summary>The device holds no native handle here.</summary>
        public void Dispose()
        {
        }

        public string DeviceId
        {
            get { return _Entry.DeviceId; }
        }

        public string Name
        {
            get { return _Entry.Name; }
        }

        /// <summary>
        /// The address in parentheses, as the system names a Bluetooth host: "(00:11:22:33:44:55)".
        /// </summary>
        public HostName HostName
        {
            get { return new HostName("(" + _Entry.Address.ToLowerInvariant() + ")"); }
        }

        public ulong BluetoothAddress
        {
            get { return ulong.Parse(_Entry.Address.Replace(":", ""), NumberStyles.HexNumber); }
        }

        public BluetoothClassOfDevice ClassOfDevice
        {
            get { return new BluetoothClassOfDevice(PrinterClassOfDevice); }
        }

        public BluetoothConnectionStatus ConnectionStatus
        {
            get { return _Entry.IsConnected ? BluetoothConnectionStatus.Connected : BluetoothConnectionStatus.Disconnected; }
        }

        public IReadOnlyList<RfcommDeviceService> RfcommServices
        {
            get { return new[] { new RfcommDeviceService(RfcommServiceId.SerialPort) }; }
        }
    }
}
