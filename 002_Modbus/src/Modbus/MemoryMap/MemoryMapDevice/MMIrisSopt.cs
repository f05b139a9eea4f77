namespace Modbus.MemoryMap
{
    public static partial class MemoryMapDevice
    {
        /// <summary>Map of the IRIS-SOPT (id 35).</summary>
        public class MMIrisSopt : MMBaseDevice
        {
            public MMIrisSopt()
            {
                IdDevice = 35;
            }

            protected override SettingsNew[] UstTable => IrisSoptUst.GetSettings();

            /// <summary>The measurements, MeasIrisSopt's 14 floats, in a block of their own (past the AO backpack's registers).</summary>
            public const ushort REG_AO_PRIMARY_SOPT = 0x2080;
            public const int COUNT_AO_SOPT = 14;

            public override float[] GetAOSPrimary() => ReadFloats(REG_AO_PRIMARY_SOPT, COUNT_AO_SOPT);

            /// <summary>The RS-485 settings written take effect when the device applies its settings.</summary>
            public bool ApplyConnectionSettings()
            {
                return ApplyUsts();
            }
        }
    }
}
