// Stand-in for the Windows Runtime's Windows.Devices.Bluetooth.Rfcomm: the RFCOMM service ids and
// the selector that finds the paired devices offering a service (see PairedDevices).
using System;

namespace Windows.Devices.Bluetooth.Rfcomm
{
    public sealed class RfcommServiceId
    {
        RfcommServiceId(Guid uuid)
        {
            Uuid = uuid;
        }

        public Guid Uuid { get; }

        /// <summary>
        /// Serial Port Profile (SPP), the service every paired device of the stand-in offers.
        /// </summary>
        public static RfcommServiceId SerialPort { get; } = new RfcommServiceId(new Guid("00001101-0000-1000-8000-00805f9b34fb"));
    }

    public sealed class RfcommDeviceService
    {
        internal RfcommDeviceService(RfcommServiceId serviceId)
        {
            ServiceId = serviceId;
        }

        public RfcommServiceId ServiceId { get; }

        /// <summary>
        /// An AQS selector for DeviceInformation.FindAllAsync naming the service.
        /// </summary>
        public static string GetDeviceSelector(RfcommServiceId serviceId)
        {
            return "System.DeviceInterface.Bluetooth.ServiceGuid:=\"" + serviceId.Uuid.ToString("B") + "\"";
        }
    }
}
