// Stands in for Windows.Devices.Radios.RadioState (WinRT).
namespace Windows.Devices.Radios
{
    public enum RadioState
    {
        Unknown = 0,
        On = 1,
        Off = 2,
        Disabled = 3
    }
}
