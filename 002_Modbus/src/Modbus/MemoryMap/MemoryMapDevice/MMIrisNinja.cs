namespace Modbus.MemoryMap
{
    public static partial class MemoryMapDevice
    {
        /// <summary>Map of the IRIS-O / Ninja (id 28).</summary>
        public class MMIrisNinja : MMBaseDevice
        {
            public MMIrisNinja()
            {
                IdDevice = 28;
            }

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
