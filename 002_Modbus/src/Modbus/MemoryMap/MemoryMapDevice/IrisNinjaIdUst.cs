namespace Modbus.MemoryMap
{
    public static partial class MemoryMapDevice
    {
        /// <summary>
        /// Setting ids of the IRIS-O (Ninja). Only the quick settings are listed so far; their
        /// numbers are the ones FastSettingsModelView checks, their names those of the quick
        /// settings of the O2 map (IrisO2Ust).
        /// </summary>
        public enum IrisNinjaIdUst
        {
            NINJA_ID_SET_In = 21,
            NINJA_ID_SET_u1_nom = 22,
            NINJA_ID_SET_u2_nom = 23,
            NINJA_ID_SET_i1_nom = 24,
            NINJA_ID_SET_i2_nom = 25,
            NINJA_ID_SET_U1n = 27,
            NINJA_ID_SET_U2n = 28,
            NINJA_ID_SET_I1n = 29,
            NINJA_ID_SET_I1n_low = 30,
            NINJA_ID_SET_I2n = 31,
            NINJA_ID_SET_DISP_P_1U = 59,
            NINJA_ID_SET_DISP_P_1I = 60,
        }
    }
}
