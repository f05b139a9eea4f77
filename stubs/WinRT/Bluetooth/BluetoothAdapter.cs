// Stands in for Windows.Devices.Bluetooth.BluetoothAdapter (WinRT). This machine has no Bluetooth
// radio, so there is no default adapter.
using System.Threading.Tasks;

namespace Windows.Devices.Bluetooth
{
    public class BluetoothAdapter
    {
        public bool IsCentralRoleSupported { get; private set; }

        public static Task<BluetoothAdapter> GetDefaultAsync()
        {
            return Task.FromResult<BluetoothAdapter>(null);
        }
    }
}
