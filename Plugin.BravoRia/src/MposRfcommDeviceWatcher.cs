/*
 * Finds the paired Bluetooth devices that offer the serial port RFCOMM service and wraps each one
 * as an MPosRfcommDevice, in the order the system enumerates them. The one static method builds a
 * device selector, runs a single FindAllAsync query and returns a new collection on every call,
 * keeping no state between calls.
 */
using System;
using Plugin.BravoRia.Abstractions;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

using Windows.Devices.Bluetooth.Rfcomm;
using Windows.Devices.Enumeration;

namespace Plugin.BravoRia
{
    /// <summary>
    /// Lists the paired devices that offer the serial port (RFCOMM) service.
    /// </summary>
    internal class MposRfcommDeviceWatcher
    {
        /// <summary>
        /// Get the paired RFCOMM devices
        /// </summary>
        /// <returns>device list, null when the devices cannot be enumerated</returns>
        public static async Task<ObservableCollection<MPosRfcommDevice>> getRfcommDeviceCollection()
        {
            MPosDebug.WriteLine("MposRfcommDeviceWatcher getRfcommDeviceCollection : START");

            ObservableCollection<MPosRfcommDevice> resultCollection = null;

            try
            {
                string selector = RfcommDeviceService.GetDeviceSelector(RfcommServiceId.SerialPort);

                DeviceInformationCollection deviceInfoCollection = await DeviceInformation.FindAllAsync(selector);

                // The collection is created only after FindAllAsync returns, so an exception from
                // the selector or the query gives null. An exception while adding devices gives
                // the devices added up to that point.
                resultCollection = new ObservableCollection<MPosRfcommDevice>();
                foreach (DeviceInformation deviceInfo in deviceInfoCollection)
                {
                    MPosDebug.WriteLine("MposRfcommDeviceWatcher getRfcommDeviceCollection : Id = " + deviceInfo.Id + ", Name = " + deviceInfo.Name);

                    resultCollection.Add(new MPosRfcommDevice(deviceInfo));
                }
            }
            catch (Exception ex)
            {
                MPosDebug.WriteLine("MposRfcommDeviceWatcher getRfcommDeviceCollection : ex = " + ex.Message);
            }

            MPosDebug.WriteLine("MposRfcommDeviceWatcher getRfcommDeviceCollection : END");

            return resultCollection;
        }
    }
}
