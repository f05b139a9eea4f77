// Stands in for Windows.Devices.Enumeration.DeviceUnpairingResult (WinRT).
namespace Windows.Devices.Enumeration
{
    /// <summary>
    /// WinRT gives this type no public constructor; its results come from unpairing calls.
    /// </summary>
    public class DeviceUnpairingResult
    {
        public DeviceUnpairingResult(DeviceUnpairingResultStatus status)
        {
            Status = status;
        }

        public DeviceUnpairingResultStatus Status { get; private set; }
    }
}
