// Stands in for Windows.Devices.Enumeration.DeviceInformationPairing (WinRT). Without a radio
// nothing can be unpaired.
using System.Threading.Tasks;

namespace Windows.Devices.Enumeration
{
    public class DeviceInformationPairing
    {
        public bool IsPaired { get; private set; }

        public DeviceInformationCustomPairing Custom { get; private set; } = new DeviceInformationCustomPairing();

        public Task<DeviceUnpairingResult> UnpairAsync()
        {
            return Task.FromResult(new DeviceUnpairingResult(DeviceUnpairingResultStatus.Failed));
        }
    }
}
