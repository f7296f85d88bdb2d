/*
 * Exercises MPosLookupUtil's device searches and the Bluetooth serial open of
 * MPosControllerPrinter. The network tests start a PrinterStandIn that answers discovery on a free
 * UDP port, and point the static MPosNetworkDeviceDiscovery.BroadcastAddress and DiscoveryPort at
 * loopback and that port, so the search reaches only that printer. Each test reads a device list
 * only after calling refreshDeivcesList. The Bluetooth tests fill PairedDevices with one entry,
 * and the serial tests give that entry an endpoint leading to a StandIn's Port and then open the
 * printer by the entry's MAC.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Plugin.BravoRia;
using Plugin.BravoRia.Abstractions;
using Windows.Devices.Bluetooth;
using Windows.Devices.Enumeration;
using Xunit;
using StandIn = PrinterStandIn.PrinterStandIn;

namespace Plugin.BravoRia.Tests
{
    /// <summary>
    /// Device lookup over the UDP discovery and the paired Bluetooth devices, and the Bluetooth
    /// serial (RFCOMM) connection.
    /// </summary>
    public class LookupTests
    {
        /// <summary>
        /// Written in lower case. The network lookups put it into their names in upper case, while
        /// the Bluetooth lookup returns MacAddress exactly as it was paired.
        /// </summary>
        const string Mac = "0a:1b:2c:3d:4e:5f";

        static int FreeUdpPort()
        {
            // Binding to port 0 makes the system pick an unused port. Disposing the client
            // releases that port so the StandIn can bind it next.
            using (UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                return ((IPEndPoint)udp.Client.LocalEndPoint).Port;
            }
        }

        // A printer on the network of this machine: the discovery is pointed at its UDP port.
        static StandIn StartOnNetwork(string name)
        {
            int discoveryPort = FreeUdpPort();
            StandIn printer = new StandIn(0, discoveryPort, null, Mac, name);
            // These are static, so every later lookup in the process searches loopback on this
            // port until another test sets them again.
            MPosNetworkDeviceDiscovery.BroadcastAddress = "127.0.0.1";
            MPosNetworkDeviceDiscovery.DiscoveryPort = discoveryPort;
            return printer;
        }

        [Fact]
        public async Task EthernetLookupFindsThePrinter()
        {
            using (StandIn printer = StartOnNetwork("Counter 1"))
            {
                // Returns 0 when a printer answered. The second argument is 1 in every call here.
                Assert.Equal(0, await MPosLookupUtil.Current.refreshDeivcesList((int)MPosInterfaceType.MPOS_IF_ENET, 1));

                MposConnectionInformation found = Assert.Single(MPosLookupUtil.Current.getDeviceList((int)MPosInterfaceType.MPOS_IF_ENET));
                Assert.Equal("127.0.0.1", found.IpAddress);
                Assert.Equal(printer.Port.ToString(), found.PortNumber);
                // The Ethernet name is "Ethernet (" plus the upper-case MAC. The system name given
                // to the StandIn does not appear in it.
                Assert.Equal("Ethernet (0A:1B:2C:3D:4E:5F)", found.Name);
            }
        }

        [Fact]
        public async Task WifiLookupNamesThePrinterBySystemName()
        {
            using (StandIn printer = StartOnNetwork("Counter 1"))
            {
                Assert.Equal(0, await MPosLookupUtil.Current.refreshDeivcesList((int)MPosInterfaceType.MPOS_IF_WLAN, 1));

                MposConnectionInformation found = Assert.Single(MPosLookupUtil.Current.getDeviceList((int)MPosInterfaceType.MPOS_IF_WLAN));
                Assert.Equal(MPosInterfaceType.MPOS_IF_WLAN, found.IntefaceType);
                // With a system name, the WLAN entry's name is that name followed directly by the
                // upper-case MAC in parentheses, with no space between them.
                Assert.Equal("Counter 1(0A:1B:2C:3D:4E:5F)", found.Name);
                Assert.Equal(printer.Port.ToString(), found.PortNumber);
            }
        }

        [Fact]
        public async Task WifiPrinterWithoutSystemNameIsNamedByMac()
        {
            using (StandIn printer = StartOnNetwork(""))
            {
                Assert.Equal(0, await MPosLookupUtil.Current.refreshDeivcesList((int)MPosInterfaceType.MPOS_IF_WLAN, 1));

                // An empty system name falls back to "WiFi (" plus the upper-case MAC.
                Assert.Equal("WiFi (0A:1B:2C:3D:4E:5F)", Assert.Single(MPosLookupUtil.Current.getWifiDevicesList()).Name);
            }
        }

        [Fact]
        public async Task EmptyNetworkGives5000()
        {
            MPosNetworkDeviceDiscovery.BroadcastAddress = "127.0.0.1";
            // A fresh free port where nothing listens, so discovery gets no answer.
            MPosNetworkDeviceDiscovery.DiscoveryPort = FreeUdpPort();

            // 5000 means the search ended with no printer found, and the Ethernet list is then
            // null rather than empty.
            Assert.Equal(5000, await MPosLookupUtil.Current.refreshDeivcesList((int)MPosInterfaceType.MPOS_IF_ENET, 1));
            Assert.Null(MPosLookupUtil.Current.getEthernetDeviceList());
        }

        [Fact]
        public async Task UndefinedInterfaceTypeGives1001()
        {
            // 3 is not an interface type the lookup knows, so it returns 1001 and there is no
            // list.
            Assert.Equal(1001, await MPosLookupUtil.Current.refreshDeivcesList(3, 1));
            Assert.Null(MPosLookupUtil.Current.getDeviceList(3));
        }

        [Fact]
        public async Task BluetoothLookupListsThePairedDevice()
        {
            // PairedDevices is shared state, so it is emptied first to leave exactly one paired
            // device.
            PairedDevices.Clear();
            PairedDevices.Pair("Counter 2", Mac, DeviceAccessStatus.Allowed, new IPEndPoint(IPAddress.Loopback, 9));

            Assert.Equal(0, await MPosLookupUtil.Current.refreshDeivcesList((int)MPosInterfaceType.MPOS_IF_BLUETOOTH, 1));

            // The paired name is reported unchanged and the MAC keeps its lower case.
            MposConnectionInformation found = Assert.Single(MPosLookupUtil.Current.getDeviceList((int)MPosInterfaceType.MPOS_IF_BLUETOOTH));
            Assert.Equal("Counter 2", found.Name);
            Assert.Equal(Mac, found.MacAddress);
        }

        static async Task<int> OpenOnSerial(MPosControllerPrinter printer)
        {
            // For SERIAL the address is a paired device's MAC, and the connection goes to that
            // PairedDevices entry's endpoint.
            printer.selectInterface((int)MPosInterfaceType.SERIAL, Mac);
            printer.selectCommandMode((int)MPosCommandMode.BYPASS);
            return await printer.openService();
        }

        [Fact]
        public async Task SerialPrinterPrintsThroughRfcomm()
        {
            using (StandIn standIn = new StandIn())
            {
                PairedDevices.Clear();
                // The endpoint carries standIn.Port, so RFCOMM traffic for this MAC arrives at
                // standIn, where Received(10) shows it.
                PairedDevices.Pair("Counter 2", Mac, DeviceAccessStatus.Allowed, new IPEndPoint(IPAddress.Loopback, standIn.Port));
                MPosControllerPrinter printer = (MPosControllerPrinter)MPosDeviceFactory.Current.createDevice(MPosDeviceType.POS_PRINTER);

                Assert.Equal(0, await OpenOnSerial(printer));
                await printer.printText("Hello over RFCOMM\n", null);
                await printer.closeService(0);

                // Received is read once, without polling, after closeService has returned.
                Assert.Contains("Hello over RFCOMM", Encoding.ASCII.GetString(standIn.Received(10)));
            }
        }

        [Fact]
        public async Task SerialPrinterDeniedByUserFailsToOpen()
        {
            using (StandIn standIn = new StandIn())
            {
                PairedDevices.Clear();
                PairedDevices.Pair("Counter 2", Mac, DeviceAccessStatus.DeniedByUser, new IPEndPoint(IPAddress.Loopback, standIn.Port));
                MPosControllerPrinter printer = (MPosControllerPrinter)MPosDeviceFactory.Current.createDevice(MPosDeviceType.POS_PRINTER);

                // DeniedByUser access makes openService return 1006, and the StandIn receives no
                // bytes.
                Assert.Equal(1006, await OpenOnSerial(printer));
                Assert.Empty(standIn.Received(10));
            }
        }
    }
}
