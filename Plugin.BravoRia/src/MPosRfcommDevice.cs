using System;

using Windows.Devices.Enumeration;

namespace Plugin.BravoRia
{
    /// <summary>
    /// One paired device that offers the serial port (RFCOMM) service.
    /// </summary>
    internal class MPosRfcommDevice
    {
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="deviceInformation">the RFCOMM service entry of the device</param>
        public MPosRfcommDevice(DeviceInformation deviceInformation)
        {
            DeviceInformation = deviceInformation;
        }

        public DeviceInformation DeviceInformation { get; private set; }

        public string Id
        {
            get
            {
                return DeviceInformation.Id;
            }
        }
    }
}
