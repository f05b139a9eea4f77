// Stands in for Windows.Devices.Radios.RadioKind (WinRT).
namespace Windows.Devices.Radios
{
    public enum RadioKind
    {
        Other = 0,
        WiFi = 1,
        MobileBroadband = 2,
        Bluetooth = 3,
        FM = 4
    }
}
