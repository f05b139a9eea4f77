using System;

namespace Modbus.MemoryMap
{
public static partial class MemoryMapDevice
{
    /// <summary>
    /// Register map of the IRIS-O (Ninja) settings, so far only its quick settings.
    /// Where the values come from:
    /// - the ids, and which one selects the input, from FastSettingsModelView: id 21 picks the
    ///   group of settings shown (0..3 one group, 4 and up groups 1 and 3), i1_nom (24) below
    ///   RANGE_I_NN_L shows I1n_low (30);
    /// - the input list "U1", "U2", "I1", "I2", "U2+I2" and its range 0..5 from the input setting
    ///   of the O2 map (IrisO2Ust, IRISO2_ID_SET_SYS_RS485) and the settings page (4 = U2:I2,
    ///   4 and 5 = combined);
    /// - the range lists from NinjaSettings_ModelView (listValU1, listValU2, listValI1, listValI2,
    ///   listValDimU1, listValDimI1), their dimensions and groups from the same lists in IrisO2Ust;
    /// - the other entries of each group (primary value, its lower end, the shown dimension) and
    ///   every address, limit, divider and size from the entries of IrisO2Ust with the same
    ///   name or group (user_u0/u1, user_i0/i1, user_u0_MIN, SYS_d_nm, SYS_d_nm_auto2).
    /// The code gives nothing more for them: the step of each is 1.
    /// </summary>
    public static class IrisNinjaUst {
        public static IrisNinjaIdUst[] FastSettings;
        public static IrisNinjaIdUst[] s_pSETTINGS_PO_DO1;
        public static IrisNinjaIdUst[] s_pSETTINGS_PO_DO2;
        public static IrisNinjaIdUst[] s_pSETTINGS_PO_DO3;

        #region Comp Data

        private static SettingsNew[] AddrToUst;

        public static SettingsNew GetSetting(IrisNinjaIdUst ivaId) {
            return AddrToUst[(int)ivaId];
        }

        public static SettingsNew GetSetting(int ivaId) {
            return AddrToUst[ivaId];
        }

        /// <summary>
        /// Returns the table itself, indexed by id.
        /// </summary>
        public static SettingsNew[] GetSettings() {
            return AddrToUst;
        }

        static IrisNinjaUst() {

            #region Быстрый доступ

            // The order is the order in which the device list shows them and in which a search
            // hands them over (DevData.FastSettings).
            FastSettings = new IrisNinjaIdUst[]
            {
                IrisNinjaIdUst.NINJA_ID_SET_In,
                IrisNinjaIdUst.NINJA_ID_SET_U1n,
                IrisNinjaIdUst.NINJA_ID_SET_DISP_P_1U,
                IrisNinjaIdUst.NINJA_ID_SET_u1_nom,
                IrisNinjaIdUst.NINJA_ID_SET_U2n,
                IrisNinjaIdUst.NINJA_ID_SET_u2_nom,
                IrisNinjaIdUst.NINJA_ID_SET_I1n_low,
                IrisNinjaIdUst.NINJA_ID_SET_I1n,
                IrisNinjaIdUst.NINJA_ID_SET_DISP_P_1I,
                IrisNinjaIdUst.NINJA_ID_SET_i1_nom,
                IrisNinjaIdUst.NINJA_ID_SET_I2n,
                IrisNinjaIdUst.NINJA_ID_SET_i2_nom
            };

            #endregion

            #region Compile Data

            AddrToUst = new SettingsNew[(int)IrisNinjaIdUst.IRIS_USTD_MOD_BK_DO3_PO_MAX_I + 1];

            // Group -1 is always shown; its value picks the group of the others.
            AddrToUst[(UInt16)IrisNinjaIdUst.NINJA_ID_SET_In] = new SettingsNew(0x316, 0, 5, 1, 1) { ShortName = "Вход", groupID = -1, TypeUst = 4, ParamForCB = new string[] { "U1", "U2", "I1", "I2", "U2+I2" } }; // #
            // The input ranges: an index into ParamForCB.
            AddrToUst[(UInt16)IrisNinjaIdUst.NINJA_ID_SET_u1_nom] = new SettingsNew(0x311, 0, 5, 1, 1) { ShortName = "U1", Dimension = "мВ", groupID = 0, TypeUst = 4, ParamForCB = new string[] { "60", "75", "100", "150", "300", "500" } }; // #
            AddrToUst[(UInt16)IrisNinjaIdUst.NINJA_ID_SET_u2_nom] = new SettingsNew(0x312, 0, 7, 1, 1) { ShortName = "U2", Dimension = "В", groupID = 1, TypeUst = 4, ParamForCB = new string[] { "5", "10", "20", "50", "100", "200", "250", "500" } }; // #
            AddrToUst[(UInt16)IrisNinjaIdUst.NINJA_ID_SET_i1_nom] = new SettingsNew(0x313, 0, 4, 1, 1) { ShortName = "I1", Dimension = "мА", groupID = 2, TypeUst = 4, ParamForCB = new string[] { "20", "4..20", "100", "200", "500" } }; // #
            AddrToUst[(UInt16)IrisNinjaIdUst.NINJA_ID_SET_i2_nom] = new SettingsNew(0x314, 0, 1, 1, 1) { ShortName = "I2", Dimension = "А", groupID = 3, TypeUst = 4, ParamForCB = new string[] { "1", "5" } }; // #
            // The dimension the primary value is shown in.
            AddrToUst[(UInt16)IrisNinjaIdUst.NINJA_ID_SET_DISP_P_1U] = new SettingsNew(0x327, 0, 1, 1, 1) { TypeUst = 4, DopTexBefore = "/", groupID = 0, ParamForCB = new string[] { "В", "А" } }; // #
            AddrToUst[(UInt16)IrisNinjaIdUst.NINJA_ID_SET_DISP_P_1I] = new SettingsNew(0x328, 0, 2, 1, 1) { TypeUst = 4, DopTexBefore = "/", groupID = 2, ParamForCB = new string[] { "А", "В", "–" } }; // #
            // The primary values: 4 bytes each, two registers, so the addresses step by 2.
            AddrToUst[(UInt16)IrisNinjaIdUst.NINJA_ID_SET_U1n] = new SettingsNew(0x40C, 0.06, 750000, 1, 1000) { byteSize = 4, ShortName = "U1", groupID = 0 }; // #
            AddrToUst[(UInt16)IrisNinjaIdUst.NINJA_ID_SET_U2n] = new SettingsNew(0x40E, 1, 750000, 1, 1) { byteSize = 4, ShortName = "U2", Dimension = "В", groupID = 1, DopTexBefore = " /" }; // #
            AddrToUst[(UInt16)IrisNinjaIdUst.NINJA_ID_SET_I1n] = new SettingsNew(0x410, 0.02, 40000, 1, 100) { byteSize = 4, ShortName = "I1", groupID = 2 }; // #
            AddrToUst[(UInt16)IrisNinjaIdUst.NINJA_ID_SET_I2n] = new SettingsNew(0x412, 1, 40000, 1, 1) { byteSize = 4, ShortName = "I2", Dimension = "А", groupID = 3, DopTexBefore = " /" }; // #
            // The lower end of I1, signed.
            AddrToUst[(UInt16)IrisNinjaIdUst.NINJA_ID_SET_I1n_low] = new SettingsNew(0x420, -40000, 40000, 1, 100) { byteSize = 4, ShortName = "I1min", groupID = 2, DopTexBefore = "..." }; // #

            // The discrete outputs, laid out as the DO blocks of the O2 map (IrisO2Ust): DO n at
            // 0x500 + 0x10 * n in the order of ListSettingsDo, the masks 4 bytes; its thresholds at
            // 0x480 + 8 * n, signed 4 bytes at a factor of 1000.
            s_pSETTINGS_PO_DO1 = new[] { IrisNinjaIdUst.IRIS_USTD_MOD_BK_DO1_PO_MIN_U, IrisNinjaIdUst.IRIS_USTD_MOD_BK_DO1_PO_MIN_I, IrisNinjaIdUst.IRIS_USTD_MOD_BK_DO1_PO_MAX_U, IrisNinjaIdUst.IRIS_USTD_MOD_BK_DO1_PO_MAX_I };
            s_pSETTINGS_PO_DO2 = new[] { IrisNinjaIdUst.IRIS_USTD_MOD_BK_DO2_PO_MIN_U, IrisNinjaIdUst.IRIS_USTD_MOD_BK_DO2_PO_MIN_I, IrisNinjaIdUst.IRIS_USTD_MOD_BK_DO2_PO_MAX_U, IrisNinjaIdUst.IRIS_USTD_MOD_BK_DO2_PO_MAX_I };
            s_pSETTINGS_PO_DO3 = new[] { IrisNinjaIdUst.IRIS_USTD_MOD_BK_DO3_PO_MIN_U, IrisNinjaIdUst.IRIS_USTD_MOD_BK_DO3_PO_MIN_I, IrisNinjaIdUst.IRIS_USTD_MOD_BK_DO3_PO_MAX_U, IrisNinjaIdUst.IRIS_USTD_MOD_BK_DO3_PO_MAX_I };
            string[] doNames = { "Логика", "Тип срабатывания", "Тип возврата", "Инверсия", "Время срабатывания", "Время возврата", "Маска ПО", "Телеуправление", "Маска DI", "Инверсия DI" };
            for (int n = 0; n < 3; n++)
            {
                int id = (int)IrisNinjaIdUst.IRIS_USTD_MOD_BK_DO1_LOGIC2 + 10 * n, addr = 0x500 + 0x10 * n;
                for (int k = 0; k < 10; k++)
                {
                    bool mask = k == 6 || k == 8 || k == 9, time = k == 4 || k == 5;
                    AddrToUst[id + k] = new SettingsNew((ushort)(addr + k + (k > 6 ? 1 : 0)), 0, mask ? 0xFFFF : time ? 9999 : 1, 1, time ? 100u : 1u)
                        { byteSize = k == 6 ? 4 : 2, TypeUst = mask || time ? 0 : 1, LongName = doNames[k], ShortName = doNames[k], Dimension = time ? "с" : "" };
                }
                string[] po = { "Umin", "Imin", "Umax", "Imax" };
                for (int k = 0; k < 4; k++)
                    AddrToUst[(int)IrisNinjaIdUst.IRIS_USTD_MOD_BK_DO1_PO_MIN_U + 4 * n + k] = new SettingsNew((ushort)(0x480 + 8 * n + 2 * k), -600, 600, 1, 1000) { byteSize = 4, ShortName = po[k], LongName = po[k] };
            }

            #endregion
        }

        #endregion
    }
}
}
