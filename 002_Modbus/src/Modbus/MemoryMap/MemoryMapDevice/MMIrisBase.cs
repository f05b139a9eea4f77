using System.Collections.Generic;

namespace Modbus.MemoryMap
{
    public static partial class MemoryMapDevice
    {
        /// <summary>
        /// Map of the IRIS-96 / Base (id 31). Its measurement buffers (64 values) and maximeters (14)
        /// are longer than the other families', so they have their own registers.
        /// </summary>
        public class MMIrisBase : MMBaseDevice
        {
            public const ushort REG_AO_SECONDARY_96 = 0x2000;
            public const ushort REG_AO_PRIMARY_96 = 0x2080;
            public const ushort REG_MAXIM_96 = 0x2100;
            /// <summary>Why the |cos φ| trigger is blocked (0: it is not).</summary>
            public const ushort REG_COSFI_BLOCK = 0x2170;
            /// <summary>1 makes the device take its new RS-485 / IEC-101 settings.</summary>
            public const ushort REG_APPLY_CONNECTION = 0x2171;
            public const int COUNT_AO_96 = 64;
            public const int COUNT_MAXIM_96 = 14;

            public MMIrisBase()
            {
                IdDevice = 31;
            }

            protected override SettingsNew[] UstTable => IrisBaseUst.GetSettings();

            protected override int[] VoltageColorIds => new[] { SETTING_GARAN_U1, SETTING_GARAN_U2, SETTING_GARAN_U3, SETTING_GARAN_U4,
                SETTING_COLOR_U1, SETTING_COLOR_U2, SETTING_COLOR_U3, SETTING_COLOR_U4, SETTING_COLOR_U5 };

            protected override int[] MaximetersSettingIds => new[] { SETTING_OSCIL_START_MAT_DISCRETE_INPUT, SETTING_OSCIL_MAXIMETR_RESET,
                104, 105, 106, 107 };

            public override float[] GetAOSSecondary() => ReadFloats(REG_AO_SECONDARY_96, COUNT_AO_96);
            public override float[] GetAOSPrimary() => ReadFloats(REG_AO_PRIMARY_96, COUNT_AO_96);

            public override List<Maximetr> GetMaximetrs()
            {
                return ReadMaximetrs(REG_MAXIM_96, COUNT_MAXIM_96);
            }

            public int GetCosFiBlockReason()
            {
                return ReadRegister(REG_COSFI_BLOCK) ?? 0;
            }

            /// <summary>The trigger bits, with the reason the |cos φ| trigger is blocked.</summary>
            public bool[] GetPO(out int cosFiBlock)
            {
                cosFiBlock = GetCosFiBlockReason();
                return GetPO();
            }

            public bool ApplyConnectionSettings()
            {
                return WriteRegisters(REG_APPLY_CONNECTION, new ushort[] { 1 });
            }
        }
    }
}
