// Stand-in for the Windows Runtime's Windows.Devices.Enumeration: device information and access
// status of the paired devices kept by the Bluetooth adapter stand-in (see PairedDevices).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.Rfcomm;
using Windows.Foundation;

namespace Windows.Devices.Enumeration
{
    public enum DeviceAccessStatus
    {
        Unspecified = 0,
        Allowed = 1,
        DeniedByUser = 2,
        DeniedBySystem = 3,
    }

    public sealed class DeviceInformationCollection : ReadOnlyCollection<DeviceInformation>
    {
        internal DeviceInformationCollection(IList<DeviceInformation> list) : base(list)
        {
        }
    }

    public sealed class DeviceInformation
    {
        const string IsConnectedKey = "System.Devices.Aep.IsConnected";

        DeviceInformation(string id, string name, IReadOnlyDictionary<string, object> properties)
        {
            Id = id;
            Name = name;
            Properties = properties;
        }

        public string Id { get; }

        public string Name { get; }

        public IReadOnlyDictionary<string, object> Properties { get; }

        /// <summary>
        /// The RFCOMM service entries of the paired devices for a selector made by
        /// RfcommDeviceService.GetDeviceSelector; any other selector finds nothing.
        /// </summary>
        public static IAsyncOperation<DeviceInformationCollection> FindAllAsync(string aqsFilter)
        {
            return AsyncInfo.Run(token => Task.FromResult(findAll(aqsFilter)));
        }

        static DeviceInformationCollection findAll(string aqsFilter)
        {
            List<DeviceInformation> found = new List<DeviceInformation>();

            Match match = Regex.Match(aqsFilter ?? "", "System\\.DeviceInterface\\.Bluetooth\\.ServiceGuid:=\"(\\{[^}]+\\})\"");
            if (match.Success && Guid.Parse(match.Groups[1].Value) == RfcommServiceId.SerialPort.Uuid)
            {
                foreach (PairedDevices.Entry entry in PairedDevices.All())
                {
                    found.Add(new DeviceInformation(entry.ServiceId(RfcommServiceId.SerialPort.Uuid), entry.Name, new Dictionary<string, object>()));
                }
            }

            return new DeviceInformationCollection(found);
        }

        /// <summary>
        /// The device or service with that id, with the properties asked for read now
        /// (only "System.Devices.Aep.IsConnected" is known; others are null).
        /// </summary>
        public static IAsyncOperation<DeviceInformation> CreateFromIdAsync(string deviceId, IEnumerable<string> additionalProperties)
        {
            return AsyncInfo.Run(token => Task.FromResult(createFromId(deviceId, additionalProperties)));
        }

        static DeviceInformation createFromId(string deviceId, IEnumerable<string> additionalProperties)
        {
            PairedDevices.Entry entry = PairedDevices.FindById(deviceId);
            if (entry == null)
            {
                throw new ArgumentException("Element not found: " + deviceId);
            }

            Dictionary<string, object> properties = new Dictionary<string, object>();
            foreach (string key in additionalProperties)
            {
                properties[key] = (key == IsConnectedKey) ? (object)entry.IsConnected : null;
            }

            return new DeviceInformation(deviceId, entry.Name, properties);
        }
    }

    public sealed class DeviceAccessInformation
    {
        readonly string _DeviceId;

        DeviceAccessInformation(string deviceId)
        {
            _DeviceId = deviceId;
        }

        public static DeviceAccessInformation CreateFromId(string deviceId)
        {
            return new DeviceAccessInformation(deviceId);
        }

        /// <summary>
        /// The access the user gave when pairing; Unspecified for a device that is not paired.
        /// </summary>
        public DeviceAccessStatus CurrentStatus
        {
            get
            {
                PairedDevices.Entry entry = PairedDevices.FindById(_DeviceId);
                return (entry == null) ? DeviceAccessStatus.Unspecified : entry.Access;
            }
        }
    }
}
