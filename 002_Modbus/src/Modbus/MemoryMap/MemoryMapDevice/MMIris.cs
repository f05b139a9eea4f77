using System.Collections.Generic;

namespace Modbus.MemoryMap
{
    public static partial class MemoryMapDevice
    {
        /// <summary>
        /// Map of the IRIS-MI (id 26). Its measurements (IdReadSign, 64 floats each) and its 14
        /// maximeters (phase currents, 3I0, I2 and voltages, up to slot 13) don't fit the blocks of
        /// the other families, so they have registers of their own.
        /// </summary>
        public class MMIris : MMBaseDevice
        {
            public const ushort REG_MEAS_SECONDARY = 0x2000;
            public const ushort REG_MEAS_PRIMARY = 0x2080;
            public const ushort REG_MAXIM_MI = 0x2100;
            public const int CountMeas = 64;
            public const int CountMaximMI = 14;

            public MMIris()
            {
                IdDevice = 26;
            }

            protected override SettingsNew[] UstTable => IvaUst.GetSettings();

            public override float[] GetAOSSecondary() => ReadFloats(REG_MEAS_SECONDARY, CountMeas);
            public override float[] GetAOSPrimary() => ReadFloats(REG_MEAS_PRIMARY, CountMeas);
            public override List<Maximetr> GetMaximetrs() => ReadMaximetrs(REG_MAXIM_MI, CountMaximMI);
        }
    }
}
