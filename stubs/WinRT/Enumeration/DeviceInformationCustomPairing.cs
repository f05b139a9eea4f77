// Stands in for Windows.Devices.Enumeration.DeviceInformationCustomPairing (WinRT). Without a
// radio no device answers, so pairing fails.
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Devices.Enumeration
{
    public class DeviceInformationCustomPairing
    {
        public event TypedEventHandler<DeviceInformationCustomPairing, DevicePairingRequestedEventArgs> PairingRequested;

        public Task<DevicePairingResult> PairAsync(DevicePairingKinds pairingKindsSupported)
        {
            return Task.FromResult(new DevicePairingResult(DevicePairingResultStatus.Failed));
        }
    }
}
