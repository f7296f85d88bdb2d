using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Plugin.BravoRia.Abstractions;

namespace Plugin.BravoRia
{
    /// <summary>
    /// Sends one discovery request over UDP and raises dataEvent with every reply that arrives
    /// until the timeout has passed.
    /// </summary>
    public class MPosNetworkDeviceDiscovery
    {
        /// <summary>
        /// Address the discovery request is sent to (a setting; point it at 127.0.0.1 to find a
        /// printer on this machine).
        /// </summary>
        public static string BroadcastAddress { get; set; } = "255.255.255.255";

        /// <summary>
        /// UDP port the printers answer the discovery on (a setting).
        /// </summary>
        public static int DiscoveryPort { get; set; } = 9000;

        static readonly byte[] _EthernetRequest = Encoding.ASCII.GetBytes("IMIN\0");
        static readonly byte[] _WifiRequest = Encoding.ASCII.GetBytes("__[I_F]__[REG_REQ]");

        MPosInterfaceType _InterfaceType;
        int _Timeout;

        internal event Action<byte[]> dataEvent;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="interfaceType">MPOS_IF_ENET or MPOS_IF_WLAN</param>
        /// <param name="timeout">seconds to wait for replies</param>
        internal MPosNetworkDeviceDiscovery(MPosInterfaceType interfaceType, int timeout)
        {
            _InterfaceType = interfaceType;
            _Timeout = timeout;
        }

        /// <summary>
        /// Send the request and collect the replies
        /// </summary>
        /// <returns>none</returns>
        internal async Task startDiscover()
        {
            MPosDebug.WriteLine("MPosNetworkDeviceDiscovery startDiscover : START");

            byte[] request = (_InterfaceType == MPosInterfaceType.MPOS_IF_WLAN) ? _WifiRequest : _EthernetRequest;
            IPEndPoint target = new IPEndPoint(IPAddress.Parse(BroadcastAddress), DiscoveryPort);

            MPosDebug.WriteLine("MPosNetworkDeviceDiscovery startDiscover : target = " + target + ", timeout = " + _Timeout);

            using (UdpClient udpClient = new UdpClient(new IPEndPoint(IPAddress.Any, 0)))
            using (CancellationTokenSource timeoutCts = new CancellationTokenSource(_Timeout * 1000))
            {
                udpClient.EnableBroadcast = true;

                await udpClient.SendAsync(request, request.Length, target);

                while (true)
                {
                    UdpReceiveResult received;
                    try
                    {
                        received = await udpClient.ReceiveAsync(timeoutCts.Token);
                    }
                    catch (OperationCanceledException)
                    {
                        break;
                    }
                    catch (SocketException ex)
                    {
                        // An unreachable port on this machine is reported back as a reset; it
                        // means nobody answers here.
                        MPosDebug.WriteLine("MPosNetworkDeviceDiscovery startDiscover : ex = " + ex.Message);
                        if (timeoutCts.IsCancellationRequested)
                        {
                            break;
                        }
                        continue;
                    }

                    MPosDebug.WriteLine("MPosNetworkDeviceDiscovery startDiscover : reply from " + received.RemoteEndPoint + ", length = " + received.Buffer.Length);

                    dataEvent?.Invoke(received.Buffer);
                }
            }

            MPosDebug.WriteLine("MPosNetworkDeviceDiscovery startDiscover : END");
        }
    }
}
