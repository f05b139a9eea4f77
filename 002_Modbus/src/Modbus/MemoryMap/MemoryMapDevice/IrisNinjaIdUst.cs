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
            // The discrete outputs (DoModel): for each DO the settings in the order of ListSettingsDo
            // (logic, pickup/return type, inversion, pickup/return time, trigger mask, command flag,
            // input mask, input inversion), then its four trigger thresholds in IdPoNinja order.
            // The coil mode is the input setting.
            IRIS_USTD_MOD_COIL = NINJA_ID_SET_In,
            IRIS_USTD_MOD_BK_DO1_LOGIC2 = 70,
            IRIS_USTD_MOD_BK_DO1_HIGH1 = 71,
            IRIS_USTD_MOD_BK_DO1_HIGH2 = 72,
            IRIS_USTD_MOD_BK_DO1_LOW1 = 73,
            IRIS_USTD_MOD_BK_DO1_LOW2 = 74,
            IRIS_USTD_MOD_BK_DO1_NEG1 = 75,
            IRIS_USTD_MOD_BK_DO1_NEG2 = 76,
            IRIS_USTD_MOD_BK_DO1_HIGHCOMB1 = 77,
            IRIS_USTD_MOD_BK_DO1_DI1 = 78,
            IRIS_USTD_MOD_BK_DO1_INVERTDI1 = 79,
            IRIS_USTD_MOD_BK_DO2_LOGIC2 = 80,
            IRIS_USTD_MOD_BK_DO2_HIGH1 = 81,
            IRIS_USTD_MOD_BK_DO2_HIGH2 = 82,
            IRIS_USTD_MOD_BK_DO2_LOW1 = 83,
            IRIS_USTD_MOD_BK_DO2_LOW2 = 84,
            IRIS_USTD_MOD_BK_DO2_NEG1 = 85,
            IRIS_USTD_MOD_BK_DO2_NEG2 = 86,
            IRIS_USTD_MOD_BK_DO2_HIGHCOMB1 = 87,
            IRIS_USTD_MOD_BK_DO2_DI1 = 88,
            IRIS_USTD_MOD_BK_DO2_INVERTDI1 = 89,
            IRIS_USTD_MOD_BK_DO3_LOGIC2 = 90,
            IRIS_USTD_MOD_BK_DO3_HIGH1 = 91,
            IRIS_USTD_MOD_BK_DO3_HIGH2 = 92,
            IRIS_USTD_MOD_BK_DO3_LOW1 = 93,
            IRIS_USTD_MOD_BK_DO3_LOW2 = 94,
            IRIS_USTD_MOD_BK_DO3_NEG1 = 95,
            IRIS_USTD_MOD_BK_DO3_NEG2 = 96,
            IRIS_USTD_MOD_BK_DO3_HIGHCOMB1 = 97,
            IRIS_USTD_MOD_BK_DO3_DI1 = 98,
            IRIS_USTD_MOD_BK_DO3_INVERTDI1 = 99,
            IRIS_USTD_MOD_BK_DO1_PO_MIN_U = 100,
            IRIS_USTD_MOD_BK_DO1_PO_MIN_I = 101,
            IRIS_USTD_MOD_BK_DO1_PO_MAX_U = 102,
            IRIS_USTD_MOD_BK_DO1_PO_MAX_I = 103,
            IRIS_USTD_MOD_BK_DO2_PO_MIN_U = 104,
            IRIS_USTD_MOD_BK_DO2_PO_MIN_I = 105,
            IRIS_USTD_MOD_BK_DO2_PO_MAX_U = 106,
            IRIS_USTD_MOD_BK_DO2_PO_MAX_I = 107,
            IRIS_USTD_MOD_BK_DO3_PO_MIN_U = 108,
            IRIS_USTD_MOD_BK_DO3_PO_MIN_I = 109,
            IRIS_USTD_MOD_BK_DO3_PO_MAX_U = 110,
            IRIS_USTD_MOD_BK_DO3_PO_MAX_I = 111,
        }
    }
}
