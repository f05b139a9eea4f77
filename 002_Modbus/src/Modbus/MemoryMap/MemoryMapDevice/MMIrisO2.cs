namespace Modbus.MemoryMap
{
    public static partial class MemoryMapDevice
    {
        /// <summary>Map of the IRIS-O2 (id 30).</summary>
        public class MMIrisO2 : MMBaseDevice
        {
            public MMIrisO2()
            {
                IdDevice = 30;
            }

            // The device list shows the quick settings of the O2 with the Ninja's list and writes
            // them by the same ids, so the O2 answers them from that table.
            protected override SettingsNew[] UstTable => IrisNinjaUst.GetSettings();

            /// <summary>The quick settings in the order of IrisNinjaUst.FastSettings, then the name.</summary>
            public override int[] GetFastSettings(ref IrisTransport.ITransport transport, uint addrMb)
            {
                return GetFastSettingsInOrder(transport, addrMb, IrisNinjaUst.FastSettings);
            }

            protected override TypeDeviceIris GetTypeOsc(bool isNewVer)
            {
                return TypeDeviceIris.TDI_NINJA;
            }
        }
    }
}
