// Stands in for Windows.Devices.Enumeration.DeviceUnpairingResultStatus (WinRT).
namespace Windows.Devices.Enumeration
{
    public enum DeviceUnpairingResultStatus
    {
        Unpaired = 0,
        AlreadyUnpaired = 1,
        OperationAlreadyInProgress = 2,
        AccessDenied = 3,
        Failed = 4
    }
}
