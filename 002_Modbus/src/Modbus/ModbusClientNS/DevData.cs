using Modbus.MemoryMap;

namespace Modbus.ModbusClientNS
{
    /// <summary>
    /// A device found by a search: what it reported and the port settings it answered on.
    /// </summary>
    public class DevData
    {
        /// <summary>Ninja and O2 hand over 12 quick settings and 3 words of the Bluetooth name.</summary>
        private const int CountFastSettingsNinja = 15;

        public uint Id;
        public string Name;
        public int AddrMb;
        public string PortName;
        public int Baudrate;
        public int SerialNum;
        public int StopBit;
        public int Parity;
        public int[] FastSettings;

        public DevData(DeviceId id)
        {
            Id = (uint)id;
            switch (id)
            {
                case DeviceId.ir120: FastSettings = new int[MemoryMapDevice.IvaUst.FastSettings.Length]; break;
                case DeviceId.irdin: FastSettings = new int[MemoryMapDevice.IrisDinUst.FastSettings.Length]; break;
                case DeviceId.ir129: FastSettings = new int[MemoryMapDevice.Iris120Ust.FastSettings.Length]; break;
                case DeviceId.ir306: FastSettings = new int[MemoryMapDevice.IrisBaseUst.FastSettings.Length]; break;
                case DeviceId.irsopt: FastSettings = new int[MemoryMapDevice.IrisSoptUst.FastSettings.Length]; break;
                default: FastSettings = new int[CountFastSettingsNinja]; break;
            }
        }
    }
}
