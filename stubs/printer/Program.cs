// Stand-in for the printer (device): command line that starts PrinterStandIn and changes its status from stdin.
//   dotnet run --project stubs/printer -- [--port 9100] [--discovery-port 9000] [--device 1=MODEL:FIRMWARE]...
//                                         [--mac 00:11:22:33:44:55] [--name NAME]
// stdin lines: "status normal" | "status cover" | "status paper". Runs until Ctrl+C (or SIGTERM).
using System;
using System.Collections.Generic;
using System.Threading;

namespace PrinterStandIn
{
    /// <summary>
    /// Parses option/value pairs into the port, discovery port, device map, MAC and name, and on
    /// any bad option prints the error with usage and returns 2. It then opens PrinterStandIn,
    /// prints its address and devices (DefaultDevices when no --device was given), and a background
    /// thread turns stdin lines into SetStatus calls. Ctrl+C is cancelled and only sets the event,
    /// so the using block disposes the printer and Main returns 0.
    /// </summary>
    static class Program
    {
        static readonly string[] Options = { "--port", "--discovery-port", "--device", "--mac", "--name" };

        static int Main(string[] args)
        {
            int port = 9100;
            int discoveryPort = 0;
            Dictionary<int, (string Model, string Firmware)> devices = null;
            string mac = "00:11:22:33:44:55";
            string name = "PrinterStandIn";

            try
            {
                for (int i = 0; i < args.Length; i++)
                {
                    if (Array.IndexOf(Options, args[i]) < 0)
                    {
                        throw new ArgumentException("unknown option " + args[i]);
                    }
                    string value = i + 1 < args.Length ? args[i + 1] : throw new ArgumentException("missing value for " + args[i]);
                    switch (args[i])
                    {
                        case "--port":
                            port = int.Parse(value);
                            break;
                        case "--discovery-port":
                            discoveryPort = int.Parse(value);
                            break;
                        case "--device":
                            // id=model:firmware
                            int eq = value.IndexOf('=');
                            int colon = value.LastIndexOf(':');
                            if (eq < 1 || colon < eq)
                            {
                                throw new ArgumentException("--device takes id=model:firmware");
                            }
                            devices = devices ?? new Dictionary<int, (string Model, string Firmware)>();
                            devices[int.Parse(value.Substring(0, eq))] = (value.Substring(eq + 1, colon - eq - 1), value.Substring(colon + 1));
                            break;
                        case "--mac":
                            mac = value;
                            break;
                        case "--name":
                            name = value;
                            break;
                    }
                    i++;
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                Console.Error.WriteLine("usage: Printer [--port 9100] [--discovery-port 9000] [--device 1=MODEL:FIRMWARE]... [--mac 00:11:22:33:44:55] [--name NAME]");
                return 2;
            }

            using (var printer = new PrinterStandIn(port, discoveryPort, devices, mac, name))
            {
                Console.WriteLine("Printer stand-in listening on 127.0.0.1:" + printer.Port +
                    (discoveryPort != 0 ? ", discovery on UDP 127.0.0.1:" + discoveryPort : ""));
                foreach (var device in devices ?? PrinterStandIn.DefaultDevices)
                {
                    Console.WriteLine("  device " + device.Key + ": " + device.Value.Model + " " + device.Value.Firmware);
                }

                var stop = new ManualResetEventSlim();
                Console.CancelKeyPress += (sender, e) =>
                {
                    e.Cancel = true;
                    stop.Set();
                };

                // stdin commands; at the end of stdin (e.g. started in the background) it keeps running.
                var reader = new Thread(() =>
                {
                    string line;
                    while ((line = Console.ReadLine()) != null)
                    {
                        switch (line.Trim())
                        {
                            case "status normal":
                                printer.SetStatus(PrinterStatus.Normal);
                                break;
                            case "status cover":
                                printer.SetStatus(PrinterStatus.CoverOpen);
                                break;
                            case "status paper":
                                printer.SetStatus(PrinterStatus.PaperEmpty);
                                break;
                            case "":
                                break;
                            default:
                                Console.WriteLine("stdin: status normal|cover|paper");
                                break;
                        }
                    }
                });
                reader.IsBackground = true;
                reader.Start();

                stop.Wait();
            }
            return 0;
        }
    }
}
