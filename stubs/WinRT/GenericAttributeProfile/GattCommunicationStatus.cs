// Stands in for Windows.Devices.Bluetooth.GenericAttributeProfile.GattCommunicationStatus (WinRT).
namespace Windows.Devices.Bluetooth.GenericAttributeProfile
{
    public enum GattCommunicationStatus
    {
        Success = 0,
        Unreachable = 1,
        ProtocolError = 2,
        AccessDenied = 3,
    }
}
