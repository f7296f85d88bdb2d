/*
 * Creates device objects by type and gives each one an id from a static counter that starts at 256
 * and rises with every device created. Only the label printer and printer types produce an object;
 * any other value yields null.
 */
using System;
using System.Linq;

using Plugin.BravoRia.Abstractions;

namespace Plugin.BravoRia
{
    public class MPosDeviceFactoryImplementation : IMPosDeviceFactory
    {
        /// <summary>
        /// Static, so ids stay distinct across every factory instance.
        /// </summary>
        static int _uniqueDeviceId = 256;

        public MPosControllerDevices createDevice(MPosDeviceType deviceType)
        {
            MPosControllerDevices returnedDevice = null;

            MPosDebug.WriteLine("createDevice : START");
            MPosDebug.WriteLine("createDevice : deviceType = " + deviceType.ToString());
            // Rejects integers cast to the enum that match no defined member, so they return null
            // before the switch runs.
            if (Enum.GetValues(typeof(MPosDeviceType)).Cast<int>().Any(x => x == (int)deviceType))
            {
                switch (deviceType)
                {
                    case MPosDeviceType.MPOSDEVICETYPE_LABEL_PRINTER:
                        {
                            returnedDevice = new MPosDeviceLabelPrinterImplementation(deviceType, _uniqueDeviceId++);
                        }
                        break;

                    case MPosDeviceType.MPOSDEVICETYPE_PRINTER:
                        {
                            returnedDevice = new MPosDevicePrinterImplementation(deviceType, _uniqueDeviceId++);
                        }
                        break;

                    default:
                        break;
                }
            }
            MPosDebug.WriteLine("createDevice : END");

            return returnedDevice;
        }
    }
}
