// Stands in for Windows.Devices.Bluetooth.BluetoothLEDevice (WinRT). This machine has no
// Bluetooth radio, so no device is ever found at an address.
using System;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth.GenericAttributeProfile;

namespace Windows.Devices.Bluetooth
{
    public class BluetoothLEDevice : IDisposable
    {
        public ulong BluetoothAddress { get; private set; }

        public static Task<BluetoothLEDevice> FromBluetoothAddressAsync(ulong bluetoothAddress)
        {
            return Task.FromResult<BluetoothLEDevice>(null);
        }

        public GattDeviceService GetGattService(Guid serviceUuid)
        {
            return null;
        }

        public void Dispose()
        {
        }
    }
}
