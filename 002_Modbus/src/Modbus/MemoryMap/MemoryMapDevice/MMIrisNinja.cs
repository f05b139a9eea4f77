namespace Modbus.MemoryMap
{
    public static partial class MemoryMapDevice
    {
        /// <summary>Map of the IRIS-O / Ninja (id 28). Its measurements are laid out as the O2's
        /// (IdReadSignNinja), in the O2's registers.</summary>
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

            public override float[] GetAOSSecondary() => ReadFloats(MMIrisO2.REG_MEAS_O2_SECONDARY, MMIrisO2.CountMeasO2);
            public override float[] GetAOSPrimary() => ReadFloats(MMIrisO2.REG_MEAS_O2_PRIMARY, MMIrisO2.CountMeasO2);

            protected override TypeDeviceIris GetTypeOsc(bool isNewVer)
            {
                return TypeDeviceIris.TDI_NINJA;
            }
        }
    }
}
