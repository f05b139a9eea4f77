// Stands in for Windows.Devices.Enumeration.DevicePairingResultStatus (WinRT).
namespace Windows.Devices.Enumeration
{
    public enum DevicePairingResultStatus
    {
        Paired = 0,
        NotReadyToPair = 1,
        NotPaired = 2,
        AlreadyPaired = 3,
        /// <summary>
        /// WinRT has the same value here and more statuses from 4 to 18.
        /// </summary>
        Failed = 19
    }
}
