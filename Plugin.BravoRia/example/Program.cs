// Example of Plugin.BravoRia: prints on a POS printer and a label printer, or looks printers up.
// Start the printer stand-in first (see README.md), then:
//   dotnet run --project Plugin.BravoRia/example -- 127.0.0.1:9100 gateway   (or bypass)
//   dotnet run --project Plugin.BravoRia/example -- lookup 9000
using System;
using System.Text;
using System.Threading.Tasks;
using Plugin.BravoRia;
using Plugin.BravoRia.Abstractions;

/// <summary>
/// Runs one of two paths chosen by the arguments and returns the process exit code: 0 once either
/// path finishes, 2 for a wrong argument count.
/// </summary>
class Program
{
    static async Task<int> Main(string[] args)
    {
        // The lookup form is tested first because it also has two arguments; in the other order
        // "lookup 9000" would be taken as host "lookup" in gateway mode.
        if (args.Length == 2 && args[0] == "lookup")
        {
            // The discovery goes to this machine, where the stand-in answers it.
            MPosNetworkDeviceDiscovery.BroadcastAddress = "127.0.0.1";
            // int.Parse throws a FormatException for a port that is not a number, and nothing here
            // catches it, so the program ends there.
            MPosNetworkDeviceDiscovery.DiscoveryPort = int.Parse(args[1]);
            Console.WriteLine("refreshDeivcesList = " + await MPosLookupUtil.Current.refreshDeivcesList((int)MPosInterfaceType.MPOS_IF_ENET, 2));
            // getDeviceList may give null; the target-typed new() then supplies an empty
            // ObservableCollection, so the loop prints nothing instead of throwing.
            foreach (var found in MPosLookupUtil.Current.getDeviceList((int)MPosInterfaceType.MPOS_IF_ENET) ?? new())
            {
                Console.WriteLine(found.Name + " " + found.IpAddress + ":" + found.PortNumber);
            }
            return 0;
        }
        if (args.Length != 2)
        {
            Console.WriteLine("usage: <host:port> gateway|bypass  |  lookup <discovery port>");
            return 2;
        }
        // Any second argument other than exactly "bypass" selects BGATE, so a misspelt mode still
        // runs in gateway mode.
        int mode = (int)(args[1] == "bypass" ? MPosCommandMode.BYPASS : MPosCommandMode.BGATE);

        // createDevice is declared to return MPosControllerDevices; this cast throws
        // InvalidCastException if the factory gives another kind of device for POS_PRINTER.
        var printer = (MPosControllerPrinter)MPosDeviceFactory.Current.createDevice(MPosDeviceType.POS_PRINTER);
        // The int results of selectInterface and selectCommandMode are not checked; only the
        // awaited calls print their codes.
        printer.selectInterface((int)MPosInterfaceType.NETWORK, args[0]);
        printer.selectCommandMode(mode);
        // The two arguments bind to the openService(deviceId, timeout) overload with device id 10,
        // while the label printer below uses id 1. The steps after it run even if opening failed,
        // and each prints its own result code.
        Console.WriteLine("POS openService = " + await printer.openService(10, 3));
        Console.WriteLine("printText = " + await printer.printText("Hello from the example\n", null));
        Console.WriteLine("printText (escape codes) = " + await printer.printText("\x1b|bCBold\x1b|N normal\n", null));
        var attribute = new MPosFontAttribute { Alignment = MPosAlignment.CENTER, Bold = true, Width = 0x10, Height = 0x01 };
        Console.WriteLine("printText (font attribute) = " + await printer.printText("Big centered\n", attribute));
        Console.WriteLine("print1DBarcode = " + await printer.print1DBarcode("123456789012", (int)MPos1dCodeType.JAN13, 2, 80, 1, 2));
        Console.WriteLine("directIO = " + await printer.directIO(Encoding.ASCII.GetBytes("raw bytes\n")));
        // The POS printer is closed before the label printer is opened on the same address and
        // command mode.
        Console.WriteLine("POS closeService = " + await printer.closeService(0));

        var label = (MPosControllerLabelPrinter)MPosDeviceFactory.Current.createDevice(MPosDeviceType.LABEL_PRINTER);
        label.selectInterface((int)MPosInterfaceType.NETWORK, args[0]);
        label.selectCommandMode(mode);
        Console.WriteLine("label openService = " + await label.openService(1, 3));
        Console.WriteLine("setWidth = " + await label.setWidth(800));
        // The arguments read: font 'U', width and height 30, right space 0, rotation 0, then
        // reverse, bold, italic and right-to-left all off, and alignment 0.
        Console.WriteLine("drawTextVectorFont = " + await label.drawTextVectorFont("Label text", 10, 10, 'U', 30, 30, 0, 0, false, false, false, false, 0));
        Console.WriteLine("drawBarcode1D = " + await label.drawBarcode1D("12345", 10, 60, 0, 2, 4, 60, 1, 0, 0));
        // The draw calls only build the label; printBuffer(1) then asks for one copy of it.
        Console.WriteLine("printBuffer = " + await label.printBuffer(1));
        Console.WriteLine("label closeService = " + await label.closeService(0));
        return 0;
    }
}
