// Stands in for Windows.Devices.Bluetooth.GenericAttributeProfile.GattValueChangedEventArgs (WinRT).
using Windows.Storage.Streams;

namespace Windows.Devices.Bluetooth.GenericAttributeProfile
{
    public class GattValueChangedEventArgs
    {
        /// <summary>
        /// Never set here, so it stays null.
        /// </summary>
        public IBuffer CharacteristicValue { get; private set; }
    }
}
