// Stand-in for the Bluetooth adapter behind the Windows Runtime's Windows.Devices.*: the list of
// devices the user has paired. A test or the example fills it "as a user pairs a device"; an RFCOMM
// connection to a paired address goes to the loopback endpoint given for it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;

using Windows.Devices.Enumeration;
using Windows.Networking.Sockets;

namespace Windows.Devices.Bluetooth
{
    public static class PairedDevices
    {
        internal class Entry
        {
            public string Name;
            public string Address;
            public DeviceAccessStatus Access;
            public IPEndPoint Endpoint;

            // Ids in the form the system gives them, with the address in lower case.
            public string DeviceId
            {
                get { return "Bluetooth#" + Address.ToLowerInvariant(); }
            }

            public string ServiceId(Guid serviceUuid)
            {
                return DeviceId + "#RFCOMM:" + serviceUuid.ToString("B");
            }

            // The link is up while a connection to the device's endpoint is open.
            public bool IsConnected
            {
                get
                {
                    return IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections()
                        .Any(c => c.State == TcpState.Established && c.RemoteEndPoint.Equals(Endpoint));
                }
            }
        }

        static readonly List<Entry> _Entries = new List<Entry>();

        /// <summary>
        /// Pair a device: name, Bluetooth address ("00:11:22:33:44:55"), the access the user gave
        /// this app, and the loopback endpoint its serial port service is reached at.
        /// </summary>
        public static void Pair(string name, string address, DeviceAccessStatus access, IPEndPoint endpoint)
        {
            lock (_Entries)
            {
                _Entries.RemoveAll(e => string.Equals(e.Address, address, StringComparison.OrdinalIgnoreCase));
                _Entries.Add(new Entry { Name = name, Address = address, Access = access, Endpoint = endpoint });
            }
            StreamSocket.RfcommEndpointResolver = ResolveEndpoint;
        }

        /// <summary>
        /// Remove every paired device.
        /// </summary>
        public static void Clear()
        {
            lock (_Entries)
            {
                _Entries.Clear();
            }
        }

        internal static List<Entry> All()
        {
            lock (_Entries)
            {
                return _Entries.ToList();
            }
        }

        // An id names the device, or one of its services (the device id followed by "#...").
        internal static Entry FindById(string id)
        {
            return All().FirstOrDefault(e => id == e.DeviceId || id.StartsWith(e.DeviceId + "#", StringComparison.Ordinal));
        }

        // The host name is the address, with or without the parentheses the system puts around it.
        static IPEndPoint ResolveEndpoint(string hostName)
        {
            string address = hostName.Trim('(', ')');
            Entry entry = All().FirstOrDefault(e => string.Equals(e.Address, address, StringComparison.OrdinalIgnoreCase));
            return entry?.Endpoint;
        }
    }
}
