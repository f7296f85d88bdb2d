/*
 * Checks that BGateDevice's string properties give back what was assigned, and that assigning null
 * throws ArgumentNullException for "value" while the earlier value stays.
 */
using System;

using Plugin.BravoRia.iOS;
using Xunit;

namespace Plugin.BravoRia.iOS.Tests
{
    // BGateDevice's binding code on the stand-in Objective-C runtime (stubs/ios).
    public class BGateDeviceTests
    {
        [Fact]
        public void PropertiesSetAreReadBack()
        {
            BGateDevice device = new BGateDevice();

            device.address = "00:11:22:33:44:55";
            device.bt_deviceName = "BGATE-1";
            device.wifi_port = "9100";

            Assert.Equal("00:11:22:33:44:55", device.address);
            Assert.Equal("BGATE-1", device.bt_deviceName);
            Assert.Equal("9100", device.wifi_port);
        }

        [Fact]
        public void SetterRejectsNullAndKeepsTheValue()
        {
            BGateDevice device = new BGateDevice();
            device.bt_serialNumber = "SN-0001";

            // The serial number was set first so the test can see that the refused null did not
            // replace it.
            ArgumentNullException e = Assert.Throws<ArgumentNullException>(() => device.bt_serialNumber = null);

            Assert.Equal("value", e.ParamName);
            Assert.Equal("SN-0001", device.bt_serialNumber);
        }
    }
}
