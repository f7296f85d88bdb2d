/*
 * Finds printers over WLAN, Ethernet or Bluetooth and keeps what it finds in two collections held
 * by a single lazily created instance: one for Bluetooth devices, and one that WLAN and Ethernet
 * share. A caller first awaits refreshDeivcesList for an interface type, which clears and refills
 * the matching collection. The caller then reads the result through getDeviceList or one of the
 * per-interface getters, which return null while the collection is empty. Network discovery
 * subscribes networkInfoReceived to a discovery object's data event, and that handler turns each
 * recognised reply into an entry unless its MAC address is already listed. Bluetooth refresh
 * builds one entry per device reported by the RFCOMM watcher.
 */
using Plugin.BravoRia.Abstractions;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.Rfcomm;


namespace Plugin.BravoRia
{
    /// <summary>
    /// Implementation for Plugin.BravoRia
    /// </summary>
    public sealed class MposLookupImplementation : MposLookup
    {
        /// <summary>
        /// Stays null until the first read of Instance creates the object.
        /// </summary>
        static MposLookupImplementation instance;
        /// <summary>
        /// Used only to serialise creation of the single instance.
        /// </summary>
        private static object syncRoot = new Object();
        /// <summary>
        /// Filled by refreshBluetoothDevicesList and handed out by reference from
        /// getBluetoothDevicesList, so a caller holding it sees later clears and additions as
        /// collection change notifications.
        /// </summary>
        ObservableCollection<MposConnectionInformation> _pairedDeviceCollection = new ObservableCollection<MposConnectionInformation>();
        /// <summary>
        /// Shared by WLAN and Ethernet. Refreshing either type clears entries left by the other,
        /// and getWifiDevicesList and getEthernetDeviceList return this same object.
        /// </summary>
        ObservableCollection<MposConnectionInformation> _networkDeviceCollection = new ObservableCollection<MposConnectionInformation>();

        /// <summary>
        /// constructor
        /// </summary>
        private MposLookupImplementation()
        {
        }

        /// <summary>
        /// Instance
        /// </summary>
        public static MposLookupImplementation Instance
        {
            get
            {
                // Double-checked creation: the outer test skips the lock once the instance exists.
                // The inner test stops a second thread that passed the outer test from creating
                // another instance.
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                        {
                            instance = new MposLookupImplementation();
                        }
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// GetBluetoothPairingInformation
        /// </summary>
        /// <param name="obj">view for pin code</param>
        /// <param name="printerName">printer name</param>
        /// <param name="pinCode">pin code</param>
        /// <param name="timeout">timeout</param>
        /// <returns>error code</returns>
        public async Task<int> requestPairing(Object obj, string printerName, string pinCode, int timeout = 5)
        {
            // Completes at once with MPOS_FAIL whatever arguments are passed.
            return MPosResult.MPOS_FAIL;
        }

        /// <summary>
        /// NetworkInfomationReceived
        /// </summary>
        /// <param name="byData">network log data</param>
        /// <returns>none</returns>
        private void networkInfoReceived(byte[] byData)
        {
            // Event handler for network discovery replies. The reply type is chosen from the
            // leading header bytes and the minimum length. Data that matches neither layout adds
            // nothing.
            MPosDebug.WriteLine("MposLookupImplementation networkInfoReceived : START");

            // Null data returns before the END log line is written.
            if (byData == null)
            {
                return;
            }
            else if ((byData.Length >= 30) &&
                (byData[0] == 'I') &&
                (byData[1] == 'M') &&
                (byData[2] == 'I') &&
                (byData[3] == 'N'))
            {
                // An "IMIN" header with at least 30 bytes is treated as an Ethernet reply, and
                // MPosEthernetInfo supplies its address fields.
                MPosEthernetInfo objEthernetInfo = new MPosEthernetInfo(byData);
                MposConnectionInformation objSearchInfo = new MposConnectionInformation();

                objSearchInfo.IntefaceType = MPosInterfaceType.MPOS_IF_ENET;
                // Appends each IP byte followed by a dot. For example, bytes 192, 168, 0, 10 give
                // "192.168.0.10.", and the trailing dot is trimmed further down.
                for (int i = 0; i < 4; i++)
                    objSearchInfo.IpAddress += objEthernetInfo.Ip[i] + ".";
                // Each MAC byte becomes two uppercase hex digits followed by a colon, for example
                // "00:1A:2B:3C:4D:5E:" before the trailing colon is trimmed.
                for (int i = 0; i < 6; i++)
                    objSearchInfo.MacAddress += objEthernetInfo.MacAddr[i].ToString("X2") + ":";
                // Logged before trimming, so the logged values still end with the separator.
                MPosDebug.WriteLine("MposLookupImplementation networkInfoReceived : IpAddress = " + objSearchInfo.IpAddress + ", MacAddress = " + objSearchInfo.MacAddress);
                // Removes the single trailing separator added by the last pass of each loop.
                objSearchInfo.IpAddress = objSearchInfo.IpAddress.Remove(objSearchInfo.IpAddress.Length - 1, 1);
                objSearchInfo.MacAddress = objSearchInfo.MacAddress.Remove(objSearchInfo.MacAddress.Length - 1, 1);
                // The two port bytes are read high byte first. For example, 0x23 and 0x8C give 35
                // * 256 + 140 = 9100, which is stored as text.
                objSearchInfo.PortNumber = (objEthernetInfo.Port[0] * 256 + objEthernetInfo.Port[1]).ToString();
                objSearchInfo.Name = "Ethernet (" + objSearchInfo.MacAddress + ")";

                bool bExist = false;

                // Entries are matched on the formatted MAC string, so the first reply from a
                // device is kept and repeats are dropped.
                if (_networkDeviceCollection.Any(x => x.MacAddress == objSearchInfo.MacAddress))
                {
                    bExist = true;
                }
                if (!bExist)
                {
                    _networkDeviceCollection.Add(objSearchInfo);
                }
            }
            else if ((byData.Length >= 47) &&
                    (byData[0] == '_') &&
                    (byData[1] == '_') &&
                    (byData[2] == '[') &&
                    (byData[3] == 'I') &&
                    (byData[4] == '_') &&
                    (byData[5] == 'F') &&
                    (byData[6] == ']') &&
                    (byData[7] == '_') &&
                    (byData[8] == '_') &&
                    (byData[9] == '[') &&
                    (byData[10] == 'R') &&
                    (byData[11] == 'E') &&
                    (byData[12] == 'G') &&
                    (byData[13] == '_') &&
                    (byData[14] == 'R') &&
                    (byData[15] == 'S') &&
                    (byData[16] == 'P') &&
                    (byData[17] == ']'))
            {
                // The long bracketed header with at least 47 bytes marks a WiFi reply. The handler
                // accepts either reply type whichever interface the discovery was started for.
                MPosWifiInfo objWifiInfo = new MPosWifiInfo(byData);
                MposConnectionInformation objSearchInfo = new MposConnectionInformation();

                objSearchInfo.IntefaceType = MPosInterfaceType.MPOS_IF_WLAN;
                for (int i = 0; i < 4; i++)
                    objSearchInfo.IpAddress += objWifiInfo.Ip[i] + ".";
                for (int i = 0; i < 6; i++)
                    objSearchInfo.MacAddress += objWifiInfo.MacAddr[i].ToString("X2") + ":";
                objSearchInfo.IpAddress = objSearchInfo.IpAddress.Remove(objSearchInfo.IpAddress.Length - 1, 1);
                objSearchInfo.MacAddress = objSearchInfo.MacAddress.Remove(objSearchInfo.MacAddress.Length - 1, 1);
                objSearchInfo.PortNumber = (objWifiInfo.Port[0] * 256 + objWifiInfo.Port[1]).ToString();
                objSearchInfo.Name = "WiFi (" + objSearchInfo.MacAddress + ")";
                // When a system name is present, its bytes are decoded as UTF-8 and replace the
                // default name, with the MAC appended in brackets without a space, for example
                // "Printer(00:1A:2B:3C:4D:5E)".
                if (objWifiInfo.SystemName != null)
                {
                    objSearchInfo.Name = Encoding.UTF8.GetString(objWifiInfo.SystemName);
                    objSearchInfo.Name += "(" + objSearchInfo.MacAddress + ")";
                }
                // The same first-reply-wins MAC check as the Ethernet branch, written with All
                // instead of Any.
                if (_networkDeviceCollection.All(x => x.MacAddress != objSearchInfo.MacAddress))
                {
                    _networkDeviceCollection.Add(objSearchInfo);
                }
            }

            MPosDebug.WriteLine("MposLookupImplementation networkInfoReceived : END");
        }

        /// <summary>
        /// Bluetooth device list reflesh
        /// </summary>
        /// <param name="timeout">timeout</param>
        /// <returns>Number of discovered printers</returns>
        private async Task<int> refreshBluetoothDevicesList(int timeout = 3)
        {
            MPosDebug.WriteLine("MposLookupImplementation refreshBluetoothDevicesList : START");

            // A null result from the watcher returns 0 and leaves the previous Bluetooth entries
            // in place.
            ObservableCollection<MPosRfcommDevice> resultCollection = await MposRfcommDeviceWatcher.getRfcommDeviceCollection();

            if (resultCollection == null)
            {
                MPosDebug.WriteLine("MposLookupImplementation refreshBluetoothDevicesList : resultCollection is null");
                MPosDebug.WriteLine("MposLookupImplementation refreshBluetoothDevicesList : END");
                return 0;
            }

            // The clear happens only after the watcher returned a collection, so a failed lookup
            // does not empty the list.
            _pairedDeviceCollection.Clear();

            // An exception on any device ends the loop. Entries added before it stay, and their
            // count is still returned.
            try
            {
                foreach (var deviceInfo in resultCollection)
                {
                    if (deviceInfo == null)
                    {
                        continue;
                    }
                    using BluetoothDevice objBluetoothDevice = await BluetoothDevice.FromIdAsync(deviceInfo.Id);

                    // FromIdAsync can return null, and those devices are skipped. The using
                    // declaration disposes each device at the end of its loop pass.
                    if (objBluetoothDevice != null)
                    {
                        // Devices without a HostName are left out, so the returned count covers
                        // only devices that have one.
                        if (objBluetoothDevice.HostName != null)
                        {
                            MPosDebug.WriteLine("MposLookupImplementation refreshBluetoothDevicesList: HostName = " + objBluetoothDevice.HostName.ToString());

                            string strMacAddress = objBluetoothDevice.HostName.ToString();


                            // A host name shown as "(00:11:22:33:44:55)" becomes
                            // "00:11:22:33:44:55". Only the first and last characters are cut,
                            // wherever the brackets actually sit.
                            if (strMacAddress.Contains("(") && strMacAddress.Contains(")"))
                            {

                                strMacAddress = strMacAddress.Substring(1, strMacAddress.Length - 2);

                            }


                            // Bluetooth entries carry the device id and MAC, but no IP address or
                            // port.
                            _pairedDeviceCollection.Add(new MposConnectionInformation()
                            {
                                IntefaceType = MPosInterfaceType.MPOS_IF_BLUETOOTH,
                                Name = objBluetoothDevice.Name,
                                BluetoohDeviceId = objBluetoothDevice.DeviceId,
                                MacAddress = strMacAddress
                            });

                            MPosDebug.WriteLine("MposLookupImplementation refreshBluetoothDevicesList: BluetoothAddress = " + objBluetoothDevice.BluetoothAddress + ", ClassOfDevice = " + objBluetoothDevice.ClassOfDevice);
                            MPosDebug.WriteLine("MposLookupImplementation refreshBluetoothDevicesList: ConnectionStatus = " + objBluetoothDevice.ConnectionStatus + ", DeviceId = " + objBluetoothDevice.DeviceId);
                            MPosDebug.WriteLine("MposLookupImplementation refreshBluetoothDevicesList: HostName = " + objBluetoothDevice.HostName + ", Name = " + objBluetoothDevice.Name);
                            if (objBluetoothDevice.RfcommServices != null)
                            {
                                MPosDebug.WriteLine("MposLookupImplementation refreshBluetoothDevicesList: rfcommServices.Count = " + objBluetoothDevice.RfcommServices.Count);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MPosDebug.WriteLine("MposLookupImplementation refreshBluetoothDevicesList : ex = " + ex);
            }

            MPosDebug.WriteLine("MposLookupImplementation refreshBluetoothDevicesList : Count = " + _pairedDeviceCollection.Count);
            MPosDebug.WriteLine("MposLookupImplementation refreshBluetoothDevicesList : END");

            // Reports the collection size after the loop, which the caller turns into a result
            // code.
            return _pairedDeviceCollection.Count;
        }

        /// <summary>
        /// WLAN discovery: clears the shared collection, starts a WLAN discovery with the timeout,
        /// and relies on networkInfoReceived to add entries while the discovery runs.
        /// </summary>
        private async Task<int> refreshWifiDevicesList(int timeout = 2)
        {

            MPosDebug.WriteLine("MposLookupImplementation refreshWifiDevicesList : START");

            // Clearing first drops entries from an earlier WLAN or Ethernet run, so the count
            // reflects only this run.
            _networkDeviceCollection.Clear();

            MPosNetworkDeviceDiscovery objMPosNetworkDeviceDiscovery = new MPosNetworkDeviceDiscovery(MPosInterfaceType.MPOS_IF_WLAN, timeout);

            // Must be subscribed before startDiscover so that replies arriving during discovery
            // reach the handler.
            objMPosNetworkDeviceDiscovery.dataEvent += networkInfoReceived;

            await objMPosNetworkDeviceDiscovery.startDiscover();

            // Read after the await, so it counts whatever replies the handler accepted during
            // discovery.
            MPosDebug.WriteLine("MposLookupImplementation refreshWifiDevicesList : Count = " + _networkDeviceCollection.Count);
            MPosDebug.WriteLine("MposLookupImplementation refreshWifiDevicesList : END");

            return _networkDeviceCollection.Count;
        }

        /// <summary>
        /// Same steps as the WLAN refresh, with the Ethernet interface type passed to discovery.
        /// </summary>
        private async Task<int> refreshEthernetDevicesList(int timeout = 2)
        {

            MPosDebug.WriteLine("MposLookupImplementation refreshEthernetDevicesList : START");

            _networkDeviceCollection.Clear();

            MPosNetworkDeviceDiscovery objMPosNetworkDeviceDiscovery = new MPosNetworkDeviceDiscovery(MPosInterfaceType.MPOS_IF_ENET, timeout);

            objMPosNetworkDeviceDiscovery.dataEvent += networkInfoReceived;

            await objMPosNetworkDeviceDiscovery.startDiscover();

            MPosDebug.WriteLine("MposLookupImplementation refreshEthernetDevicesList : Count = " + _networkDeviceCollection.Count);
            MPosDebug.WriteLine("MposLookupImplementation refreshEthernetDevicesList : END");

            return _networkDeviceCollection.Count;

        }

        /// <summary>
        /// Reflesh device list
        /// </summary>
        /// <param name="interfaceType">interface type</param>
        /// <param name="timeout">timeout</param>
        /// <returns>error code</returns>
        public async Task<int> refreshDeivcesList(int interfaceType, int timeout = 3)
        {
            // iCount stays 0 unless a refresh completes, and iResult is derived from it at the
            // end.
            int iResult = 0;
            int iCount = 0;

            MPosDebug.WriteLine("MposLookupImplementation refreshDeivcesList : START");

            //Check interface_Type available
            if (!Enum.GetValues(typeof(MPosInterfaceType)).Cast<int>().Any(x => x == interfaceType))
            {
                // An integer that matches no MPosInterfaceType value returns FailInvalidType, and
                // no collection is touched.
                MPosDebug.WriteLine("MposLookupImplementation refreshDeivcesList : END");
                return (int)MPosStatus.FailInvalidType;
            }

            // A negative timeout is raised to 0 before it is passed to the refresh methods.
            if (timeout < 0)
            {
                timeout = 0;
            }

            try
            {
                // A defined enum value with no case here leaves iCount at 0, which gives the 5000
                // result.
                switch ((MPosInterfaceType)interfaceType)
                {
                    case MPosInterfaceType.MPOS_IF_WLAN:
                        iCount = await refreshWifiDevicesList(timeout);
                        break;
                    case MPosInterfaceType.MPOS_IF_ENET:
                        iCount = await refreshEthernetDevicesList(timeout);
                        break;
                    case MPosInterfaceType.MPOS_IF_BLUETOOTH:
                        iCount = await refreshBluetoothDevicesList(timeout);
                        break;
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed. Because iCount is assigned only after an
                // await completes, a throwing refresh leaves it at 0.
                MPosDebug.WriteLine("MposLookupImplementation refreshDeivcesList : ex = " + ex.ToString());
            }

            MPosDebug.WriteLine("MposLookupImplementation refreshDeivcesList : count = " + iCount);
            MPosDebug.WriteLine("MposLookupImplementation refreshDeivcesList : END");

            // At least one device gives 0. No devices, a failed refresh or an unhandled type all
            // give 5000.
            if (iCount > 0)
            {
                iResult = 0;
            }
            else
            {
                iResult = 5000;
            }

            return iResult;
        }

        /// <summary>
        /// Get standed Bluetooth connection device list
        /// </summary>
        /// <returns>result</returns>
        public ObservableCollection<MposConnectionInformation> getBluetoothDevicesList()
        {
            // Returns the live Bluetooth collection, or null when it is empty, so callers must
            // check for null before using it.
            MPosDebug.WriteLine("MposLookupImplementation getBluetoothDevicesList : START");

            // Because the live collection is returned, a later refresh can clear what an earlier
            // caller is still holding.
            if (_pairedDeviceCollection.Count > 0)
            {
                MPosDebug.WriteLine("MposLookupImplementation getBluetoothDevicesList : Count = " + _pairedDeviceCollection.Count);
                MPosDebug.WriteLine("MposLookupImplementation getBluetoothDevicesList : END");

                return _pairedDeviceCollection;
            }

            MPosDebug.WriteLine("MposLookupImplementation getBluetoothDevicesList : END");

            return null;
        }

        /// <summary>
        /// Get standed Ethernet connection device list
        /// </summary>
        /// <returns>result</returns>
        public ObservableCollection<MposConnectionInformation> getEthernetDeviceList()
        {
            // Returns the shared network collection, which may hold WLAN entries if the last
            // refresh was for WLAN.
            MPosDebug.WriteLine("MposLookupImplementation getEthernetDeviceList : START");
            MPosDebug.WriteLine("MposLookupImplementation getEthernetDeviceList : Count = " + _networkDeviceCollection.Count);

            // An empty collection gives null rather than an empty list.
            if (_networkDeviceCollection.Count > 0)
            {
                MPosDebug.WriteLine("MposLookupImplementation getEthernetDeviceList : END");

                return _networkDeviceCollection;
            }

            MPosDebug.WriteLine("MposLookupImplementation getEthernetDeviceList : END");

            return null;
        }

        /// <summary>
        /// Get standed WiFi connection device list
        /// </summary>
        /// <returns>result</returns>
        public ObservableCollection<MposConnectionInformation> getWifiDevicesList()
        {
            // Same shared collection as getEthernetDeviceList, so the result depends on whichever
            // network refresh ran last.
            MPosDebug.WriteLine("MposLookupImplementation getWifiDevicesList : START");
            MPosDebug.WriteLine("MposLookupImplementation getWifiDevicesList : Count = " + _networkDeviceCollection.Count);

            if (_networkDeviceCollection.Count > 0)
            {
                MPosDebug.WriteLine("MposLookupImplementation getWifiDevicesList : END");

                return _networkDeviceCollection;
            }

            MPosDebug.WriteLine("MposLookupImplementation getWifiDevicesList : END");

            return null;
        }

        /// <summary>
        /// Get standed connection device list
        /// </summary>
        /// <param name="interfaceType">interface type</param>
        /// <returns>device list</returns>
        public ObservableCollection<MposConnectionInformation> getDeviceList(int interfaceType)
        {
            // Stays null for a defined enum value that no case handles.
            ObservableCollection<MposConnectionInformation> objResultCollection = null;
            MPosDebug.WriteLine("MposLookupImplementation getDeviceList : START");

            if (
            !Enum.GetValues(typeof(MPosInterfaceType))
            .Cast<int>()
            .Any(x => x == interfaceType))
            {
                // An unknown integer gives null, the same result as an empty list.
                MPosDebug.WriteLine("MposLookupImplementation getDeviceList : END");
                return null;
            }


            // Picks the getter for the requested interface. Each getter returns its live
            // collection, or null when empty.
            switch ((MPosInterfaceType)interfaceType)
            {
                case MPosInterfaceType.MPOS_IF_WLAN:
                    objResultCollection = getWifiDevicesList();
                    break;
                case MPosInterfaceType.MPOS_IF_ENET:
                    objResultCollection = getEthernetDeviceList();
                    break;
                case MPosInterfaceType.MPOS_IF_BLUETOOTH:
                    objResultCollection = getBluetoothDevicesList();
                    break;
            }

            MPosDebug.WriteLine("MposLookupImplementation getDeviceList : END");

            return objResultCollection;
        }

    }
}
