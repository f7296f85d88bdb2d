// Stand-in for the printer (device): a gateway with attached label and POS printers, reached over loopback TCP
// in the gateway mode (frames 42 58 4C id lenHi lenLo payload) or the bypass mode (plain bytes), answering the
// model, firmware, status and device-list queries from the identity it is started with, answering the UDP
// network discovery, and printing every command it receives in readable form.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace PrinterStandIn
{
    public enum PrinterStatus
    {
        Normal,
        CoverOpen,
        PaperEmpty
    }

    public class PrinterStandIn : IDisposable
    {
        // Default identity: a label printer with id 1 and a POS printer with id 10.
        public static readonly IReadOnlyDictionary<int, (string Model, string Firmware)> DefaultDevices =
            new Dictionary<int, (string Model, string Firmware)>
            {
                [1] = ("SLP-STANDIN", "V1.10"),
                [10] = ("SRP-STANDIN", "V2.00")
            };

        static readonly byte[] GatewayPrefix = { 0x42, 0x58, 0x4C };
        static readonly byte[] LabelPrefix = Encoding.ASCII.GetBytes("CB@");
        static readonly byte[] EthernetRequest = Encoding.ASCII.GetBytes("IMIN\0");
        static readonly byte[] WifiRequest = Encoding.ASCII.GetBytes("__[I_F]__[REG_REQ]");
        static readonly byte[] WifiReplyTag = Encoding.ASCII.GetBytes("__[I_F]__[REG_RSP]");

        readonly object _lock = new object();
        readonly Dictionary<int, (string Model, string Firmware)> _devices;
        readonly byte[] _mac;
        readonly string _name;
        readonly TcpListener _listener;
        readonly UdpClient _udp;
        readonly CancellationTokenSource _cts = new CancellationTokenSource();
        readonly List<Session> _sessions = new List<Session>();
        readonly Dictionary<int, List<byte>> _received = new Dictionary<int, List<byte>>();
        readonly List<string> _log = new List<string>();
        readonly HashSet<int> _silentModel = new HashSet<int>();
        PrinterStatus _status = PrinterStatus.Normal;

        class Session
        {
            public TcpClient Client;
            public NetworkStream Stream;
            public bool Gateway;
            public readonly object WriteLock = new object();
            public readonly Dictionary<int, DeviceState> Devices = new Dictionary<int, DeviceState>();
        }

        class DeviceState
        {
            public int Id;
            public bool Label;
            public string Prefix;
            public readonly List<byte> Pending = new List<byte>();
            public bool AsbEnabled;
        }

        public int Port { get; }

        // port: TCP port on 127.0.0.1 (0 = a free one, see Port); discoveryPort: UDP port on 127.0.0.1 (0 = off);
        // devices: id -> (model name, firmware), ids 1..9 label printers, 10..19 POS printers (null = DefaultDevices).
        public PrinterStandIn(int port = 0, int discoveryPort = 0,
            IReadOnlyDictionary<int, (string Model, string Firmware)> devices = null,
            string mac = "00:11:22:33:44:55", string name = "PrinterStandIn")
        {
            _devices = new Dictionary<int, (string Model, string Firmware)>(devices ?? DefaultDevices);
            _mac = mac.Split(':', '-').Select(x => Convert.ToByte(x, 16)).ToArray();
            if (_mac.Length != 6)
            {
                throw new ArgumentException("MAC address needs 6 bytes", nameof(mac));
            }
            _name = name ?? "";

            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            _ = AcceptLoop();

            if (discoveryPort != 0)
            {
                _udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, discoveryPort));
                _ = DiscoveryLoop();
            }
        }

        public IReadOnlyList<string> Log
        {
            get
            {
                lock (_lock)
                {
                    return _log.ToArray();
                }
            }
        }

        // All bytes the device with this id received: gateway frame payloads for it, or everything a bypass
        // connection sent (a POS bypass connection counts for the first POS id, a label one for the first label id).
        public byte[] Received(int deviceId)
        {
            lock (_lock)
            {
                return _received.TryGetValue(deviceId, out var data) ? data.ToArray() : new byte[0];
            }
        }

        // Forgets the received bytes and the log.
        public void ClearReceived()
        {
            lock (_lock)
            {
                _received.Clear();
                _log.Clear();
            }
        }

        // Makes the device leave the model name query unanswered (true) or answer it again (false).
        public void SetModelQuerySilent(int deviceId, bool silent)
        {
            lock (_lock)
            {
                if (silent)
                {
                    _silentModel.Add(deviceId);
                }
                else
                {
                    _silentModel.Remove(deviceId);
                }
            }
        }

        // Changes the status; POS sessions with automatic status back enabled, and label sessions, get the new
        // ASB block at once.
        public void SetStatus(PrinterStatus status)
        {
            List<(Session, DeviceState)> targets;
            lock (_lock)
            {
                _status = status;
                targets = _sessions.SelectMany(s => s.Devices.Values.Where(d => d.AsbEnabled || d.Label).Select(d => (s, d))).ToList();
            }
            Write("[status] " + status);
            foreach (var (session, device) in targets)
            {
                Reply(session, device, AsbBlock(status));
            }
        }

        // Closes every open client connection (the listener keeps accepting).
        public void DisconnectAll()
        {
            List<Session> sessions;
            lock (_lock)
            {
                sessions = _sessions.ToList();
            }
            foreach (var session in sessions)
            {
                session.Client.Close();
            }
        }

        public void Stop()
        {
            if (_cts.IsCancellationRequested)
            {
                return;
            }
            _cts.Cancel();
            _listener.Stop();
            _udp?.Close();
            DisconnectAll();
        }

        public void Dispose()
        {
            Stop();
        }

        void Write(string line)
        {
            lock (_lock)
            {
                _log.Add(line);
            }
            Console.WriteLine(line);
        }

        async Task AcceptLoop()
        {
            while (!_cts.IsCancellationRequested)
            {
                TcpClient client;
                try
                {
                    client = await _listener.AcceptTcpClientAsync(_cts.Token);
                }
                catch (Exception)
                {
                    return;
                }
                _ = Serve(client);
            }
        }

        async Task Serve(TcpClient client)
        {
            var session = new Session { Client = client, Stream = client.GetStream() };
            lock (_lock)
            {
                _sessions.Add(session);
            }
            Write("[tcp] connection from " + client.Client.RemoteEndPoint);

            var buffer = new byte[4096];
            var pending = new List<byte>();
            DeviceState bypass = null;
            bool decided = false;
            try
            {
                while (true)
                {
                    int count = await session.Stream.ReadAsync(buffer, 0, buffer.Length, _cts.Token);
                    if (count <= 0)
                    {
                        break;
                    }
                    pending.AddRange(buffer.Take(count));

                    if (!decided)
                    {
                        if (pending.Count < 3 && (IsPrefix(pending, GatewayPrefix) || IsPrefix(pending, LabelPrefix)))
                        {
                            continue;
                        }
                        decided = true;
                        if (IsPrefix(pending, GatewayPrefix))
                        {
                            session.Gateway = true;
                            Write("[tcp] gateway mode");
                        }
                        else
                        {
                            bool label = IsPrefix(pending, LabelPrefix);
                            bypass = NewDevice(session, BypassId(label), label, label ? "[bypass label]" : "[bypass pos]");
                            Write("[tcp] bypass mode, " + (label ? "label" : "POS") + " printer, device id " + bypass.Id);
                        }
                    }

                    if (session.Gateway)
                    {
                        HandleFrames(session, pending);
                    }
                    else
                    {
                        DeviceData(session, bypass, pending.ToArray());
                        pending.Clear();
                    }
                }
            }
            catch (Exception)
            {
                // The connection was closed by DisconnectAll, Stop or the peer.
            }

            foreach (var device in session.Devices.Values)
            {
                Flush(device);
            }
            lock (_lock)
            {
                _sessions.Remove(session);
            }
            client.Close();
            Write("[tcp] connection closed");
        }

        int BypassId(bool label)
        {
            int low = label ? 1 : 10;
            int high = label ? 9 : 19;
            var ids = _devices.Keys.Where(id => id >= low && id <= high).OrderBy(id => id).ToList();
            return ids.Count > 0 ? ids[0] : low;
        }

        DeviceState NewDevice(Session session, int id, bool label, string prefix)
        {
            var device = new DeviceState { Id = id, Label = label, Prefix = prefix };
            lock (_lock)
            {
                session.Devices[id] = device;
            }
            return device;
        }

        static bool IsPrefix(List<byte> data, byte[] prefix)
        {
            for (int i = 0; i < Math.Min(data.Count, prefix.Length); i++)
            {
                if (data[i] != prefix[i])
                {
                    return false;
                }
            }
            return data.Count > 0;
        }

        void HandleFrames(Session session, List<byte> data)
        {
            while (data.Count >= 6)
            {
                if (!IsPrefix(data, GatewayPrefix))
                {
                    int next = data.IndexOf(0x42, 1);
                    int skip = next < 0 ? data.Count : next;
                    Write("[gw] JUNK " + Hex(data.GetRange(0, skip)));
                    data.RemoveRange(0, skip);
                    continue;
                }
                int length = (data[4] << 8) | data[5];
                if (data.Count < 6 + length)
                {
                    return;
                }
                int id = data[3];
                byte[] payload = data.GetRange(6, length).ToArray();
                data.RemoveRange(0, 6 + length);

                if (id == 0)
                {
                    GatewayCommand(session, payload);
                }
                else
                {
                    DeviceState device;
                    if (!session.Devices.TryGetValue(id, out device))
                    {
                        device = NewDevice(session, id, id < 10, "[gw dev " + id + "]");
                    }
                    DeviceData(session, device, payload);
                }
            }
        }

        void GatewayCommand(Session session, byte[] payload)
        {
            if (payload.Length == 2 && payload[0] == 0x01)
            {
                Write("[gw] PAGE BEGIN dev " + payload[1]);
            }
            else if (payload.Length == 2 && payload[0] == 0x02)
            {
                Write("[gw] PAGE END dev " + payload[1]);
            }
            else if (payload.Length == 2 && payload[0] == 0x03)
            {
                Write("[gw] DEVICE LIST " + (payload[1] != 0 ? "ON" : "OFF"));
                if (payload[1] != 0)
                {
                    byte[] ids = _devices.Keys.OrderBy(id => id).Select(id => (byte)id).ToArray();
                    SendFrame(session, 0xFF, ids);
                    Write("[gw] REPLY device list " + Hex(ids));
                }
            }
            else if (payload.Length == 3 && payload[0] == 0x04)
            {
                Write("[gw] READ MODE dev " + payload[1] + (payload[2] == 0 ? " sync" : " async"));
            }
            else
            {
                Write("[gw] CMD " + Hex(payload));
            }
        }

        void DeviceData(Session session, DeviceState device, byte[] data)
        {
            lock (_lock)
            {
                if (!_received.TryGetValue(device.Id, out var all))
                {
                    all = new List<byte>();
                    _received[device.Id] = all;
                }
                all.AddRange(data);
            }
            device.Pending.AddRange(data);
            if (device.Label)
            {
                LabelLines(session, device);
            }
            else
            {
                EscPosCommands(session, device);
            }
        }

        // Logs what is left at the end of a connection.
        void Flush(DeviceState device)
        {
            if (device.Pending.Count > 0)
            {
                Write(device.Prefix + " INCOMPLETE " + Hex(device.Pending));
                device.Pending.Clear();
            }
        }

        void Reply(Session session, DeviceState device, byte[] data)
        {
            Write(device.Prefix + " REPLY " + Hex(data));
            if (session.Gateway)
            {
                SendFrame(session, device.Id, data);
            }
            else
            {
                Send(session, data);
            }
        }

        void SendFrame(Session session, int id, byte[] payload)
        {
            var frame = new byte[6 + payload.Length];
            GatewayPrefix.CopyTo(frame, 0);
            frame[3] = (byte)id;
            frame[4] = (byte)(payload.Length >> 8);
            frame[5] = (byte)payload.Length;
            payload.CopyTo(frame, 6);
            Send(session, frame);
        }

        void Send(Session session, byte[] data)
        {
            try
            {
                lock (session.WriteLock)
                {
                    session.Stream.Write(data, 0, data.Length);
                }
            }
            catch (Exception ex)
            {
                Write("[tcp] write failed: " + ex.Message);
            }
        }

        bool Identity(DeviceState device, out (string Model, string Firmware) identity)
        {
            lock (_lock)
            {
                return _devices.TryGetValue(device.Id, out identity);
            }
        }

        bool ModelSilent(DeviceState device)
        {
            lock (_lock)
            {
                return _silentModel.Contains(device.Id);
            }
        }

        PrinterStatus Status
        {
            get
            {
                lock (_lock)
                {
                    return _status;
                }
            }
        }

        static byte[] AsbBlock(PrinterStatus status)
        {
            switch (status)
            {
                case PrinterStatus.CoverOpen:
                    return new byte[] { 0x3C, 0x00, 0x00, 0x0F };
                case PrinterStatus.PaperEmpty:
                    return new byte[] { 0x14, 0x00, 0x0C, 0x0F };
                default:
                    return new byte[] { 0x14, 0x00, 0x00, 0x0F };
            }
        }

        // Label printer: ASCII command lines ending in CR LF.
        void LabelLines(Session session, DeviceState device)
        {
            while (true)
            {
                int end = -1;
                for (int i = 0; i + 1 < device.Pending.Count; i++)
                {
                    if (device.Pending[i] == 0x0D && device.Pending[i + 1] == 0x0A)
                    {
                        end = i;
                        break;
                    }
                }
                if (end < 0)
                {
                    return;
                }
                byte[] line = device.Pending.GetRange(0, end).ToArray();
                device.Pending.RemoveRange(0, end + 2);
                LabelLine(session, device, line);
            }
        }

        void LabelLine(Session session, DeviceState device, byte[] line)
        {
            int headLength = 0;
            while (headLength < line.Length && line[headLength] >= 0x20 && line[headLength] < 0x7F)
            {
                headLength++;
            }
            string head = Encoding.ASCII.GetString(line, 0, headLength);
            Write(device.Prefix + " LINE \"" + head + "\"" + (headLength < line.Length ? " DATA " + Hex(line.Skip(headLength).ToList()) : ""));

            string command = head.StartsWith("CB@") ? head.Substring(3) : head;
            (string Model, string Firmware) identity;
            if (!Identity(device, out identity))
            {
                return;
            }
            if (command.StartsWith("^PI1"))
            {
                if (!ModelSilent(device))
                {
                    Reply(session, device, Encoding.ASCII.GetBytes(identity.Model + "\r\n"));
                }
                else
                {
                    Write(device.Prefix + " (model name query not answered)");
                }
            }
            else if (command.StartsWith("^PI2"))
            {
                Reply(session, device, Encoding.ASCII.GetBytes(identity.Firmware + "\r\n"));
            }
            else if (command.StartsWith("^PS"))
            {
                PrinterStatus status = Status;
                int value = status == PrinterStatus.CoverOpen ? 1 : status == PrinterStatus.PaperEmpty ? 2 : 0;
                Reply(session, device, Encoding.ASCII.GetBytes(value + "\r\n"));
            }
        }

        // POS printer: ESC/POS; text runs are logged as text (a run ends after LF or at the end of the data),
        // commands as hex.
        void EscPosCommands(Session session, DeviceState device)
        {
            var data = device.Pending;
            while (data.Count > 0)
            {
                if (IsText(data[0]))
                {
                    int run = 0;
                    while (run < data.Count && IsText(data[run]))
                    {
                        run++;
                        if (data[run - 1] == 0x0A)
                        {
                            break;
                        }
                    }
                    Write(device.Prefix + " TEXT \"" + Readable(data.GetRange(0, run)) + "\"");
                    data.RemoveRange(0, run);
                    continue;
                }
                int length = EscPosLength(data);
                if (length == 0 || length > data.Count)
                {
                    return;
                }
                byte[] command = data.GetRange(0, length).ToArray();
                data.RemoveRange(0, length);
                EscPosCommand(session, device, command);
            }
        }

        void EscPosCommand(Session session, DeviceState device, byte[] command)
        {
            (string Model, string Firmware) identity;
            bool known = Identity(device, out identity);
            string name = "";
            byte[] reply = null;

            if (command.Length == 4 && command[0] == 0x10 && command[1] == 0x05 && command[2] == 0x53 && command[3] == 0x43)
            {
                name = " (security code)";
            }
            else if (command.Length == 3 && command[0] == 0x1D && command[1] == 0x49 && command[2] == 0x43)
            {
                name = " (model name query)";
                if (known && !ModelSilent(device))
                {
                    reply = Encoding.ASCII.GetBytes("_" + identity.Model + "\0");
                }
                else
                {
                    name = " (model name query, not answered)";
                }
            }
            else if (command.Length == 3 && command[0] == 0x1D && command[1] == 0x49 && command[2] == 0x41)
            {
                name = " (firmware query)";
                if (known)
                {
                    reply = Encoding.ASCII.GetBytes("_" + identity.Firmware + "\0");
                }
            }
            else if (command.Length == 3 && command[0] == 0x10 && command[1] == 0x04)
            {
                // Whatever n follows DLE EOT, this stub returns the same single byte, chosen only
                // by the current status. ESC/POS printers instead answer n 1 to 4 with different
                // kinds of status: printer, offline cause, error cause and paper sensor.
                name = " (real-time status)";
                PrinterStatus status = Status;
                reply = new byte[] { (byte)(status == PrinterStatus.CoverOpen ? 0x16 : status == PrinterStatus.PaperEmpty ? 0x72 : 0x12) };
            }
            else if (command.Length == 3 && command[0] == 0x1D && command[1] == 0x61)
            {
                name = " (automatic status back " + (command[2] != 0 ? "on)" : "off)");
                device.AsbEnabled = command[2] != 0;
                if (device.AsbEnabled)
                {
                    reply = AsbBlock(Status);
                }
            }

            Write(device.Prefix + " CMD " + Hex(command) + name);
            if (reply != null)
            {
                Reply(session, device, reply);
            }
        }

        static bool IsText(byte b)
        {
            return b >= 0x20 && b != 0x7F || b == 0x0A || b == 0x0D || b == 0x09;
        }

        // Length of the ESC/POS command at the start of data, or 0 while it is still incomplete.
        static int EscPosLength(List<byte> data)
        {
            int n = data.Count;
            byte first = data[0];
            if (first != 0x1B && first != 0x1D && first != 0x1C && first != 0x10)
            {
                return 1;
            }
            if (n < 2)
            {
                return 0;
            }
            char c = (char)data[1];
            if (first == 0x1B)
            {
                switch (c)
                {
                    case '@': case 'L': case 'S': case '2': case '<': case 'i': case 'm': case '\x0C':
                        return 2;
                    case '$': case '\\': case 'c':
                        return 4;
                    case 'p':
                        return 5;
                    case 'W':
                        return 10;
                    case '*':
                        return n < 5 ? 0 : 5 + (data[3] + data[4] * 256) * (data[2] >= 32 ? 3 : 1);
                    case 'D':
                        return UntilNul(data, 2);
                    case '(':
                        return n < 5 ? 0 : 5 + data[3] + data[4] * 256;
                    default:
                        return 3;
                }
            }
            if (first == 0x1D)
            {
                switch (c)
                {
                    case ':':
                        return 2;
                    case 'L': case 'W': case '$': case '\\': case 'P':
                        return 4;
                    case '^':
                        return 5;
                    case 'V':
                        return n < 3 ? 0 : (data[2] == 65 || data[2] == 66 ? 4 : 3);
                    case 'k':
                        if (n < 4)
                        {
                            return 0;
                        }
                        return data[2] <= 6 ? UntilNul(data, 3) : 4 + data[3];
                    case 'v':
                        if (n < 8)
                        {
                            return 0;
                        }
                        // GS v 1 (the library's compressed raster) gives its data length in n1..n4.
                        if (data[2] == 0x31)
                        {
                            return n < 12 ? 0 : 12 + data[8] + (data[9] << 8) + (data[10] << 16) + (data[11] << 24);
                        }
                        return 8 + (data[4] + data[5] * 256) * (data[6] + data[7] * 256);
                    case '(':
                        return n < 5 ? 0 : 5 + data[3] + data[4] * 256;
                    case '8':
                        return n < 7 ? 0 : 7 + data[3] + (data[4] << 8) + (data[5] << 16) + (data[6] << 24);
                    case '*':
                        return n < 4 ? 0 : 4 + data[2] * data[3] * 8;
                    default:
                        return 3;
                }
            }
            if (first == 0x1C)
            {
                switch (c)
                {
                    case '&': case '.':
                        return 2;
                    case 'p':
                        return 4;
                    case '(':
                        return n < 5 ? 0 : 5 + data[3] + data[4] * 256;
                    default:
                        return 3;
                }
            }
            // DLE
            if (data[1] == 0x05)
            {
                if (n < 3)
                {
                    return 0;
                }
                return data[2] == 0x53 ? 4 : 3;
            }
            return data[1] == 0x14 ? 5 : 3;
        }

        static int UntilNul(List<byte> data, int start)
        {
            int nul = data.IndexOf(0, start);
            return nul < 0 ? 0 : nul + 1;
        }

        static string Readable(List<byte> data)
        {
            var text = new StringBuilder();
            foreach (byte b in data)
            {
                if (b == 0x0A)
                {
                    text.Append("\\n");
                }
                else if (b == 0x0D)
                {
                    text.Append("\\r");
                }
                else if (b == 0x09)
                {
                    text.Append("\\t");
                }
                else if (b == '"' || b == '\\')
                {
                    text.Append('\\').Append((char)b);
                }
                else if (b < 0x7F)
                {
                    text.Append((char)b);
                }
                else
                {
                    text.Append("\\x").Append(b.ToString("X2"));
                }
            }
            return text.ToString();
        }

        // Hex of at most 48 bytes, then the total length.
        static string Hex(IList<byte> data)
        {
            string hex = string.Join(" ", data.Take(48).Select(b => b.ToString("X2")));
            return data.Count > 48 ? hex + " ... (" + data.Count + " bytes)" : hex;
        }

        async Task DiscoveryLoop()
        {
            Write("[discovery] listening on UDP " + _udp.Client.LocalEndPoint);
            while (!_cts.IsCancellationRequested)
            {
                UdpReceiveResult request;
                try
                {
                    request = await _udp.ReceiveAsync(_cts.Token);
                }
                catch (Exception)
                {
                    return;
                }

                byte[] reply;
                if (request.Buffer.SequenceEqual(EthernetRequest))
                {
                    reply = new byte[32];
                    Encoding.ASCII.GetBytes("IMIN").CopyTo(reply, 0);
                    FillAddress(reply, 4, 8, 14);
                    PutName(reply, 16, 16);
                    Write("[discovery] ethernet request from " + request.RemoteEndPoint);
                }
                else if (request.Buffer.SequenceEqual(WifiRequest))
                {
                    reply = new byte[47];
                    WifiReplyTag.CopyTo(reply, 0);
                    FillAddress(reply, 18, 22, 28);
                    PutName(reply, 30, 17);
                    Write("[discovery] wifi request from " + request.RemoteEndPoint);
                }
                else
                {
                    Write("[discovery] unknown request " + Hex(request.Buffer));
                    continue;
                }

                try
                {
                    await _udp.SendAsync(reply, reply.Length, request.RemoteEndPoint);
                }
                catch (Exception ex)
                {
                    Write("[discovery] reply failed: " + ex.Message);
                }
            }
        }

        void FillAddress(byte[] reply, int ipAt, int macAt, int portAt)
        {
            IPAddress.Loopback.GetAddressBytes().CopyTo(reply, ipAt);
            _mac.CopyTo(reply, macAt);
            reply[portAt] = (byte)(Port >> 8);
            reply[portAt + 1] = (byte)Port;
        }

        void PutName(byte[] reply, int at, int size)
        {
            byte[] name = Encoding.ASCII.GetBytes(_name);
            Array.Copy(name, 0, reply, at, Math.Min(name.Length, size));
        }
    }
}
