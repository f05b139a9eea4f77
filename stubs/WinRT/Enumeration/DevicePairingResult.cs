// Stands in for Windows.Devices.Enumeration.DevicePairingResult (WinRT).
namespace Windows.Devices.Enumeration
{
    /// <summary>
    /// WinRT gives this type no public constructor; its results come from pairing calls.
    /// </summary>
    public class DevicePairingResult
    {
        public DevicePairingResult(DevicePairingResultStatus status)
        {
            Status = status;
        }

        public DevicePairingResultStatus Status { get; private set; }
    }
}
