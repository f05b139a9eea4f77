// Stands in for Windows.Devices.Bluetooth.BluetoothDevice (WinRT): the device selector (an AQS
// filter) of classic Bluetooth devices by pairing state.
namespace Windows.Devices.Bluetooth
{
    public class BluetoothDevice
    {
        public static string GetDeviceSelectorFromPairingState(bool pairingState)
        {
            return "System.Devices.Aep.ProtocolId:=\"{e0cbf06c-cd8b-4647-bb8a-263b43f0f974}\" AND System.Devices.Aep.IsPaired:="
                + (pairingState ? "System.StructuredQueryType.Boolean#True" : "System.StructuredQueryType.Boolean#False");
        }
    }
}
