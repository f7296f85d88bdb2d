using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Plugin.BravoRia.Abstractions;
using Windows.Devices.Enumeration;

namespace Plugin.BravoRia
{
    /// <summary>
    /// Static helpers that look up a paired RFCOMM device by host name and query its live
    /// connection state or the app's access to it.
    /// </summary>
    internal class MPosRfcommBluetoothHelper
    {
        /// <summary>
        /// Returns true when no device list is available or no device matches, so only a confirmed
        /// disconnect yields false.
        /// </summary>
        public static async Task<bool> checkRfcommConnection(string hostName)
        {
            MPosDebug.WriteLine("checkRfcommConnection : START");

            bool returnValue = true;

            // A null collection is treated as "cannot tell" and reported as connected rather than
            // failing the caller.
            ObservableCollection<MPosRfcommDevice> resultCollection =  await MposRfcommDeviceWatcher.getRfcommDeviceCollection();
            if (resultCollection == null)
            {
                MPosDebug.WriteLine("checkRfcommConnection : resultCollection is null");

                MPosDebug.WriteLine("checkRfcommConnection : END");

                return returnValue;
            }

            // The id is matched against both the lower-case and upper-case host name, so an id
            // containing mixed case matches neither; only the first match is used.
            MPosRfcommDevice rfcommInfoDisp =
                resultCollection.ToArray()
                .Where(c =>
                c.DeviceInformation.Id.Contains(hostName.ToLower()) ||
                c.DeviceInformation.Id.Contains(hostName.ToUpper()))
                .FirstOrDefault();
            
            if (rfcommInfoDisp != null)
            {
                MPosDebug.WriteLine("checkRfcommConnection : rfcommInfoDisp.Id = " + rfcommInfoDisp.Id);

                // Re-reads the device asking for the IsConnected property so the value is current
                // rather than whatever the watcher cached.
                var deviceInfoDisp = await DeviceInformation.CreateFromIdAsync(
                    rfcommInfoDisp.Id,
                    new[] { "System.Devices.Aep.IsConnected" }
                    );

                // A missing or null value cannot tell, so the result stays as it is.
                returnValue = 
                    (deviceInfoDisp.Properties.FirstOrDefault(
                        p => p.Key == "System.Devices.Aep.IsConnected").Value as bool?) ?? returnValue;
            }

            MPosDebug.WriteLine("checkRfcommConnection : isConnected = " + returnValue.ToString());

            MPosDebug.WriteLine("checkRfcommConnection : END");

            return returnValue;
        }

        /// <summary>
        /// Returns false only when the user has denied access; every other status, a missing device
        /// list or no matching device leaves the result true.
        /// </summary>
        public static async Task<bool> checkBluetoothPermission(string hostName)
        {
            MPosDebug.WriteLine("checkBluetoothPermission : START");

            bool returnValue = true;

            ObservableCollection<MPosRfcommDevice> resultCollection = await MposRfcommDeviceWatcher.getRfcommDeviceCollection();
            if (resultCollection == null)
            {
                MPosDebug.WriteLine("checkBluetoothPermission : resultCollection is null");

                MPosDebug.WriteLine("checkBluetoothPermission : END");

                return returnValue;
            }

            MPosDebug.WriteLine("checkBluetoothPermission : resultCollection.Count = " + resultCollection.Count);

            MPosRfcommDevice rfcommInfoDisp =
                resultCollection.ToArray()
                .Where(c =>
                c.DeviceInformation.Id.Contains(hostName.ToLower()) ||
                c.DeviceInformation.Id.Contains(hostName.ToUpper()))
                .FirstOrDefault();
            
            if (rfcommInfoDisp != null)
            {
                var deviceAccessInfo = DeviceAccessInformation.CreateFromId(rfcommInfoDisp.Id);

                DeviceAccessStatus accessStatus = deviceAccessInfo.CurrentStatus;

                MPosDebug.WriteLine("checkBluetoothPermission: accessStatus = " + accessStatus);

                switch (accessStatus)
                {
                    // This status indicates that current user has explicitly denied this app access to the device represented by this instance of DeviceManager.
                    case DeviceAccessStatus.DeniedByUser:
                        MPosDebug.WriteLine("checkBluetoothPermission: DeviceAccessStatus.DeniedByUser");

                        MPosDebug.WriteLine("checkBluetoothPermission: END");

                        return false;

                    // This status indicates that the user has granted permission to access the device.
                    case DeviceAccessStatus.Allowed:
                        MPosDebug.WriteLine("checkBluetoothPermission: DeviceAccessStatus.Allowed");

                        break;

                    // This status indicates that the Windows has not evaluated whether the app can access the device.
                    case DeviceAccessStatus.Unspecified:
                        MPosDebug.WriteLine("checkBluetoothPermission: DeviceAccessStatus.Unspecified");

                        break;

                    // This status indicates that the Windows denied access to the device.
                    // This can be due to the provider app not being installed or running, or the device is already in use by another app that cannot share.
                    case DeviceAccessStatus.DeniedBySystem:
                        MPosDebug.WriteLine("checkBluetoothPermission: DeviceAccessStatus.DeniedBySystem");

                        break;
                }
            }

            MPosDebug.WriteLine("checkBluetoothPermission : END");

            return returnValue;
        }
    }
}
