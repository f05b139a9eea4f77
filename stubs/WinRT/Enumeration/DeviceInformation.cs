// Stands in for Windows.Devices.Enumeration.DeviceInformation (WinRT). This machine has no
// Bluetooth radio, so a search finds no device.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Windows.Devices.Enumeration
{
    public class DeviceInformation
    {
        public string Id { get; private set; }

        public string Name { get; private set; }

        public IReadOnlyDictionary<string, object> Properties { get; private set; } = new Dictionary<string, object>();

        public DeviceInformationPairing Pairing { get; private set; } = new DeviceInformationPairing();

        /// <summary>
        /// Both overloads give an empty list whatever the arguments, unlike WinRT, which lists the
        /// devices matching the filter.
        /// </summary>
        public static Task<IReadOnlyList<DeviceInformation>> FindAllAsync(string aqsFilter)
        {
            return Task.FromResult<IReadOnlyList<DeviceInformation>>(new DeviceInformation[0]);
        }

        public static Task<IReadOnlyList<DeviceInformation>> FindAllAsync(string aqsFilter,
            IEnumerable<string> additionalProperties, DeviceInformationKind kind)
        {
            return Task.FromResult<IReadOnlyList<DeviceInformation>>(new DeviceInformation[0]);
        }

        public static DeviceWatcher CreateWatcher(string aqsFilter, IEnumerable<string> additionalProperties,
            DeviceInformationKind kind)
        {
            return new DeviceWatcher();
        }
    }
}
