// Stand-in for the Windows Runtime's Windows.Networking (HostName) and
// Windows.Networking.Sockets (StreamSocket with its Control and Information): a TCP connection
// over System.Net.Sockets.Socket. Socket errors come out as COMExceptions with the HRESULTs the
// Windows Runtime gives: 0x80072745 (connection aborted) when the peer closed or reset the
// connection, 0x80000013 (object closed) when the socket was disposed, HRESULT_FROM_WIN32 of the
// WSA code otherwise. A Bluetooth RFCOMM connection (ConnectAsync to a Bluetooth address) goes to
// the endpoint that RfcommEndpointResolver gives for that address.
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Networking
{
    public sealed class HostName
    {
        public HostName(string hostName)
        {
            RawName = hostName ?? throw new ArgumentNullException(nameof(hostName));
        }

        public string RawName { get; }

        public override string ToString()
        {
            return RawName;
        }
    }
}

namespace Windows.Networking.Sockets
{
    public enum SocketProtectionLevel
    {
        PlainSocket = 0,
    }

    public sealed class StreamSocketControl
    {
        readonly Socket _Socket;

        uint _OutboundBufferSizeInBytes;

        internal StreamSocketControl(Socket socket)
        {
            _Socket = socket;
        }

        /// <summary>The socket's send buffer size (SO_SNDBUF).</summary>
        public uint OutboundBufferSizeInBytes
        {
            get { return _OutboundBufferSizeInBytes; }
            set
            {
                _Socket.SendBufferSize = (int)value;
                _OutboundBufferSizeInBytes = value;
            }
        }

        public bool NoDelay
        {
            get { return _Socket.NoDelay; }
            set { _Socket.NoDelay = value; }
        }
    }

    public sealed class StreamSocketInformation
    {
        readonly StreamSocket _Owner;

        internal StreamSocketInformation(StreamSocket owner)
        {
            _Owner = owner;
        }

        public HostName LocalAddress
        {
            get { return addressOf(_Owner._Socket.LocalEndPoint); }
        }

        public string LocalPort
        {
            get { return portOf(_Owner._Socket.LocalEndPoint); }
        }

        public HostName RemoteHostName
        {
            get { return _Owner._RemoteHostName; }
        }

        public HostName RemoteAddress
        {
            get { return addressOf(_Owner._Socket.RemoteEndPoint); }
        }

        public string RemotePort
        {
            get { return portOf(_Owner._Socket.RemoteEndPoint); }
        }

        public string RemoteServiceName
        {
            get { return _Owner._RemoteServiceName; }
        }

        static HostName addressOf(EndPoint endPoint)
        {
            IPEndPoint ipEndPoint = endPoint as IPEndPoint;
            if (ipEndPoint == null)
            {
                return null;
            }
            IPAddress address = ipEndPoint.Address.IsIPv4MappedToIPv6 ? ipEndPoint.Address.MapToIPv4() : ipEndPoint.Address;
            return new HostName(address.ToString());
        }

        static string portOf(EndPoint endPoint)
        {
            IPEndPoint ipEndPoint = endPoint as IPEndPoint;
            return ipEndPoint == null ? "" : ipEndPoint.Port.ToString();
        }
    }

    public sealed class StreamSocket : IDisposable
    {
        /// <summary>
        /// Hook for the Bluetooth stand-in: given the host name of a ConnectAsync (for RFCOMM the
        /// Bluetooth address), returns the endpoint to connect to instead, or null to connect to
        /// the host name itself.
        /// </summary>
        public static Func<string, IPEndPoint> RfcommEndpointResolver;

        internal readonly Socket _Socket;

        internal HostName _RemoteHostName;

        internal string _RemoteServiceName = "";

        public StreamSocket()
        {
            // A dual-mode socket reaches IPv4 and IPv6 hosts; the Windows Runtime's default is no Nagle delay.
            _Socket = new Socket(SocketType.Stream, ProtocolType.Tcp);
            _Socket.NoDelay = true;
            Control = new StreamSocketControl(_Socket);
            Information = new StreamSocketInformation(this);
            InputStream = new SocketInputStream(this);
            OutputStream = new SocketOutputStream(this);
        }

        public StreamSocketControl Control { get; }

        public StreamSocketInformation Information { get; }

        public IInputStream InputStream { get; }

        public IOutputStream OutputStream { get; }

        public IAsyncAction ConnectAsync(HostName remoteHostName, string remoteServiceName)
        {
            return AsyncInfo.Run(async token =>
            {
                try
                {
                    IPEndPoint endPoint = RfcommEndpointResolver?.Invoke(remoteHostName.RawName);
                    if (endPoint != null)
                    {
                        await _Socket.ConnectAsync(endPoint, token);
                    }
                    else
                    {
                        await _Socket.ConnectAsync(remoteHostName.RawName, int.Parse(remoteServiceName), token);
                    }
                }
                catch (Exception ex) when (!(ex is OperationCanceledException))
                {
                    throw toWindowsRuntimeException(ex);
                }
                _RemoteHostName = remoteHostName;
                _RemoteServiceName = remoteServiceName;
            });
        }

        /// <summary>Only the plain level exists here, so this is the two-argument connect.</summary>
        public IAsyncAction ConnectAsync(HostName remoteHostName, string remoteServiceName, SocketProtectionLevel protectionLevel)
        {
            return ConnectAsync(remoteHostName, remoteServiceName);
        }

        public void Dispose()
        {
            _Socket.Dispose();
        }

        internal static Exception toWindowsRuntimeException(Exception ex)
        {
            if (ex is ObjectDisposedException)
            {
                return new COMException("The object has been closed.", unchecked((int)0x80000013));
            }
            SocketException socketException = ex as SocketException;
            if (socketException == null)
            {
                return ex;
            }
            switch (socketException.SocketErrorCode)
            {
                case SocketError.OperationAborted:
                    return new COMException("The object has been closed.", unchecked((int)0x80000013));
                case SocketError.ConnectionAborted:
                case SocketError.ConnectionReset:
                case SocketError.Shutdown:
                    return new COMException("An established connection was aborted by the software in your host machine.", unchecked((int)0x80072745));
                default:
                    return new COMException(socketException.Message, unchecked((int)0x80070000) | ((int)socketException.SocketErrorCode & 0xFFFF));
            }
        }
    }

    sealed class SocketInputStream : IInputStream
    {
        readonly StreamSocket _Owner;

        internal SocketInputStream(StreamSocket owner)
        {
            _Owner = owner;
        }

        /// <summary>
        /// Receives up to count bytes (with Partial, whatever one receive gives). The end of the
        /// connection is an error here, not an empty read.
        /// </summary>
        public IAsyncOperationWithProgress<IBuffer, uint> ReadAsync(IBuffer buffer, uint count, InputStreamOptions options)
        {
            Windows.Storage.Streams.Buffer target = (Windows.Storage.Streams.Buffer)buffer;
            return AsyncInfo.RunWithProgress<IBuffer>(async token =>
            {
                int total = 0;
                while (total < count)
                {
                    int received;
                    try
                    {
                        received = await _Owner._Socket.ReceiveAsync(target._Data.AsMemory(total, (int)count - total), SocketFlags.None, token);
                    }
                    catch (Exception ex) when (!(ex is OperationCanceledException))
                    {
                        throw StreamSocket.toWindowsRuntimeException(ex);
                    }
                    if (received == 0)
                    {
                        throw new COMException("An established connection was aborted by the software in your host machine.", unchecked((int)0x80072745));
                    }
                    total += received;
                    if ((options & InputStreamOptions.Partial) != 0)
                    {
                        break;
                    }
                }
                target.Length = (uint)total;
                return target;
            });
        }

        /// <summary>The connection is closed by StreamSocket.Dispose.</summary>
        public void Dispose()
        {
        }
    }

    sealed class SocketOutputStream : IOutputStream
    {
        readonly StreamSocket _Owner;

        internal SocketOutputStream(StreamSocket owner)
        {
            _Owner = owner;
        }

        public IAsyncOperationWithProgress<uint, uint> WriteAsync(IBuffer buffer)
        {
            Windows.Storage.Streams.Buffer source = (Windows.Storage.Streams.Buffer)buffer;
            return AsyncInfo.RunWithProgress(async token =>
            {
                int total = 0;
                try
                {
                    while (total < source.Length)
                    {
                        total += await _Owner._Socket.SendAsync(source._Data.AsMemory(total, (int)source.Length - total), SocketFlags.None, token);
                    }
                }
                catch (Exception ex) when (!(ex is OperationCanceledException))
                {
                    throw StreamSocket.toWindowsRuntimeException(ex);
                }
                return (uint)total;
            });
        }

        /// <summary>Sent bytes are already handed to the connection; nothing is held back.</summary>
        public IAsyncOperation<bool> FlushAsync()
        {
            return AsyncInfo.Run(token => Task.FromResult(true));
        }

        /// <summary>The connection is closed by StreamSocket.Dispose.</summary>
        public void Dispose()
        {
        }
    }
}
