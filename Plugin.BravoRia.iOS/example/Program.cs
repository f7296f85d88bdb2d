/*
 * Fills in ten string properties of one BGateDevice, from the device address through the Bluetooth
 * name and serial number to the Wi-Fi settings, then reads each one back and prints it under a
 * label. Every value is a string, including the DHCP flag, port, baud rate and inactivity time, so
 * each printed line shows the text the getter returns after its set.
 */
using System;

using Plugin.BravoRia.iOS;

namespace Example.iOS
{
    // Sets the properties of a BGateDevice through its binding and reads them back, on the stand-in of the iOS
    // host and of the Objective-C runtime (stubs/ios).
    class Program
    {
        static void Main(string[] args)
        {
            // The example calls no method on the device; it only sets properties and then gets
            // them.
            BGateDevice device = new BGateDevice();

            device.address = "00:11:22:33:44:55";
            device.bt_deviceName = "BGATE-Example";
            device.bt_serialNumber = "SN-0001";
            device.wifi_dhcp = "0";
            device.wifi_gateway = "127.0.0.1";
            device.wifi_subnetMask = "255.0.0.0";
            device.wifi_port = "9100";
            device.wifi_baudrate = "115200";
            device.wifi_inactivityTime = "300";
            device.wifi_version = "1.0";

            // Labels are padded to one width so the values line up in a column, and each line
            // prints the getter's result rather than the literal assigned above.
            Console.WriteLine("address             : " + device.address);
            Console.WriteLine("bt_deviceName       : " + device.bt_deviceName);
            Console.WriteLine("bt_serialNumber     : " + device.bt_serialNumber);
            Console.WriteLine("wifi_dhcp           : " + device.wifi_dhcp);
            Console.WriteLine("wifi_gateway        : " + device.wifi_gateway);
            Console.WriteLine("wifi_subnetMask     : " + device.wifi_subnetMask);
            Console.WriteLine("wifi_port           : " + device.wifi_port);
            Console.WriteLine("wifi_baudrate       : " + device.wifi_baudrate);
            Console.WriteLine("wifi_inactivityTime : " + device.wifi_inactivityTime);
            Console.WriteLine("wifi_version        : " + device.wifi_version);
        }
    }
}
