// Stands in for Windows.Devices.Enumeration.DeviceInformationKind (WinRT).
namespace Windows.Devices.Enumeration
{
    public enum DeviceInformationKind
    {
        Unknown = 0,
        DeviceInterface = 1,
        DeviceContainer = 2,
        Device = 3,
        DeviceInterfaceClass = 4,
        /// <summary>
        /// WinRT defines further kinds after this one, which this stub leaves out.
        /// </summary>
        AssociationEndpoint = 5
    }
}
