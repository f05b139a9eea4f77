using System.Collections.Generic;

namespace Modbus.MemoryMap
{
    public static partial class MemoryMapDevice
    {
        /// <summary>
        /// Map of the IRIS-120 (id 29). Its measurement blocks (58 values, IdIris120ReadSign) and maximeters
        /// (14) are longer than the shared ones, so they have their own registers.
        /// </summary>
        public class MMIris120 : MMBaseDevice
        {
            public const ushort REG_AO_SECONDARY_120 = 0x2200;
            public const ushort REG_AO_PRIMARY_120 = 0x2280;
            public const ushort REG_MAXIM_120 = 0x2300;
            /// <summary>Why the |cos φ| trigger is blocked (0: it is not).</summary>
            public const ushort REG_COSFI_BLOCK = 0x2370;
            /// <summary>1 makes the device take its new RS-485 settings.</summary>
            public const ushort REG_APPLY_CONNECTION = 0x2371;
            /// <summary>Magnitude and angle of Ia, Ib, Ic, then of the six voltages: 18 floats.</summary>
            public const ushort REG_PHASES_120 = 0x2380;
            public const int COUNT_AO_120 = 58;
            public const int COUNT_MAXIM_120 = 14;

            public MMIris120()
            {
                IdDevice = 29;
            }

            protected override SettingsNew[] UstTable => Iris120Ust.GetSettings();

            protected override TypeDeviceIris GetTypeOsc(bool isNewVer)
            {
                return TypeDeviceIris.TDI_IRIS120;
            }

            // Thresholds U1..U4 and colours U1..U5 (M3_SettingsModelView_Iris120); the DI bound to the
            // oscillogram start and the maximeter reset, then the reset masks of DO 2..4 and of DO 1.
            protected override int[] VoltageColorIds => new[] { 55, 56, 57, 58, 48, 49, 50, 51, 52 };

            protected override int[] MaximetersSettingIds => new[] { 98, 99, Iris120Ust.SETTINGS_DORESETMASK2,
                Iris120Ust.SETTINGS_DORESETMASK3, Iris120Ust.SETTINGS_DORESETMASK4, Iris120Ust.SETTINGS_DORESETMASK1 };

            public override float[] GetAOSSecondary() => ReadFloats(REG_AO_SECONDARY_120, COUNT_AO_120);
            public override float[] GetAOSPrimary() => ReadFloats(REG_AO_PRIMARY_120, COUNT_AO_120);

            public override List<Maximetr> GetMaximetrs()
            {
                return ReadMaximetrs(REG_MAXIM_120, COUNT_MAXIM_120);
            }

            public new float[] ReadPhases() => ReadFloats(REG_PHASES_120, 18);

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
