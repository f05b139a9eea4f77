/*
 * Holds the register map for the device's settings: a table that turns each IrisO2IdUst value into
 * a SettingsNew with its Modbus register address, allowed range, step, divider and, for some,
 * display strings, plus named arrays of identifiers. The static constructor runs once on first
 * use. It builds the group arrays, collects twenty of them in a fixed order into ListBuffersUsts
 * and leaves FastSettings apart. It then sizes the table by the highest identifier and writes the
 * explicit entries, where a later line for the same slot replaces an earlier one; Fill places the
 * remaining named settings two registers apart from 0x600. GetSetting, GetSettings and
 * GetAddrSetting read the finished table and share it with every caller.
 */
using System;
using System.Collections.Generic;

namespace Modbus.MemoryMap
{
public static partial class MemoryMapDevice
{
    /// <summary>
    /// Register map of the IRIS-O2 settings (MMIrisO2), indexed by IrisO2IdUst. The entries and
    /// groups are the first commit's; the entries at the end of the table (Bluetooth name where
    /// SetBluetothName writes it, password, and the settings placed by Fill) and the pages' own
    /// settings at the end of groups 2_1 and 4 are added, as said there.
    /// </summary>
    public static class IrisO2Ust {
        /// <summary>
        /// Quick-access list that repeats identifiers the groups also hold: In from group 2, the
        /// four ranges from group 1_1, DISP_P_1U and DISP_P_1I from group 2_1, and the primary
        /// values from groups 7 and 8. It is the only one of these fields' arrays left out of
        /// ListBuffersUsts.
        /// </summary>
        public static IrisO2IdUst[] FastSettings;
        /// <summary>
        /// The static constructor assigns each group once and puts these same array objects into
        /// ListBuffersUsts. Editing an element of a group therefore shows in the list as well,
        /// while assigning a new array to the field afterwards leaves the list holding the old one.
        /// </summary>
        public static IrisO2IdUst[] s_pSETTINGS_1;
        public static IrisO2IdUst[] s_pSETTINGS_1_1;
        public static IrisO2IdUst[] s_pSETTINGS_2;
        public static IrisO2IdUst[] s_pSETTINGS_2_1;
        public static IrisO2IdUst[] s_pSETTINGS_3;
        public static IrisO2IdUst[] s_pSETTINGS_3_1;
        public static IrisO2IdUst[] s_pSETTINGS_4;
        public static IrisO2IdUst[] s_pSETTINGS_5;
        public static IrisO2IdUst[] s_pSETTINGS_6;
        public static IrisO2IdUst[] s_pSETTINGS_7;
        public static IrisO2IdUst[] s_pSETTINGS_8;

        /// <summary>
        /// DO1..DO3 share one layout of eight identifiers per output, and PO_DO1..PO_DO3 and PO_OSC
        /// hold four thresholds each. 101addition adds clearbuf and the db_*_flag and db_*_rel
        /// identifiers next to the db_* values of group 3_1.
        /// </summary>
        public static IrisO2IdUst[] s_pSETTINGS_DO1;
        public static IrisO2IdUst[] s_pSETTINGS_101addition;
        public static IrisO2IdUst[] s_pSETTINGS_DO2;
        public static IrisO2IdUst[] s_pSETTINGS_DO3;
        public static IrisO2IdUst[] s_pSETTINGS_PO_DO1;
        public static IrisO2IdUst[] s_pSETTINGS_PO_DO2;
        public static IrisO2IdUst[] s_pSETTINGS_PO_DO3;
        public static IrisO2IdUst[] s_pSETTINGS_PO_OSC;
        public static IrisO2IdUst[] s_pSETTINGS_MASKS_DI;


        /// <summary>
        /// Twenty groups in a fixed order. 101addition sits right after 3_1 rather than where its
        /// field is declared, so code that walks the list by position meets it seventh.
        /// </summary>
        public static List<IrisO2IdUst[]> ListBuffersUsts;


        #region Comp Data

        /// <summary>
        /// Slots that neither an explicit line nor Fill reaches stay null, and that null is what
        /// GetAddrSetting tests for.
        /// </summary>
        private static SettingsNew[] AddrToUst;

        /// <summary>
        /// Looks up a setting by identifier. The enum value is used directly as the array index, so
        /// any identifier past the table throws IndexOutOfRangeException; every identifier the
        /// groups and pages name has an entry.
        /// </summary>
        public static SettingsNew GetSetting(IrisO2IdUst ivaId) {
            return AddrToUst[(int)ivaId];
        }

        /// <summary>
        /// Same lookup by raw index. The caller must keep the index inside the table and handle null
        /// for slots that were never filled.
        /// </summary>
        public static SettingsNew GetSetting(int ivaId) {
            return AddrToUst[ivaId];
        }

        /// <summary>
        /// Hands out the table itself, not a copy, so a caller that writes into the returned array
        /// changes what GetSetting and GetAddrSetting return for everybody.
        /// </summary>
        public static SettingsNew[] GetSettings() {
            return AddrToUst;
        }

        /// <summary>
        /// Returns 0 when the identifier has no entry. Every filled entry below has an address of
        /// 0x300 or higher, so 0 can only mean "not mapped". An identifier past the table still
        /// throws before the null check runs.
        /// </summary>
        public static UInt16 GetAddrSetting(IrisO2IdUst ivaId) {
            if (AddrToUst[(int)ivaId] != null) {
                return AddrToUst[(int)ivaId].AddrMb;
            }
            return 0;
        }

        /// <summary>
        /// Inside the table part the order of lines matters: a later line for the same slot
        /// overwrites an earlier one (In, the Fill calls), and the colour lists need Fill to have
        /// run first. An exception thrown here, such as an index past the table, makes every later
        /// access to the class fail with TypeInitializationException.
        /// </summary>
        static IrisO2Ust() {

            #region Быстрый доступ

            // Twelve identifiers, In first and then grouped per input: U1n with DISP_P_1U and
            // u1_nom, U2n with u2_nom, I1n_low and I1n with DISP_P_1I and i1_nom, and I2n with
            // i2_nom.
            FastSettings = new IrisO2IdUst[]
            {
                IrisO2IdUst.IRISO2_ID_SET_In,
                IrisO2IdUst.IRISO2_ID_SET_U1n,
                IrisO2IdUst.IRISO2_ID_SET_DISP_P_1U,
                IrisO2IdUst.IRISO2_ID_SET_u1_nom,
                IrisO2IdUst.IRISO2_ID_SET_U2n,
                IrisO2IdUst.IRISO2_ID_SET_u2_nom,
                IrisO2IdUst.IRISO2_ID_SET_I1n_low,
                IrisO2IdUst.IRISO2_ID_SET_I1n,
                IrisO2IdUst.IRISO2_ID_SET_DISP_P_1I,
                IrisO2IdUst.IRISO2_ID_SET_i1_nom,
                IrisO2IdUst.IRISO2_ID_SET_I2n,
                IrisO2IdUst.IRISO2_ID_SET_i2_nom
            };

            #endregion

            #region Группы уставок

            // SYS_RS485 gets a 0..1 flag entry from Fill. The SYS_time_* identifiers here map to
            // 0x330..0x334 and 0x340; lpress is a flag and dbl, dbl2, dvr, r1 and r2 are 0..2
            // lists.
            s_pSETTINGS_1 = new IrisO2IdUst[] {
                IrisO2IdUst.IRISO2_ID_SET_SYS_RS485,
                IrisO2IdUst.IRISO2_ID_SET_dummy,
                IrisO2IdUst.IRISO2_ID_SET_dummy,
                IrisO2IdUst.IRISO2_ID_SET_dummy,
                IrisO2IdUst.IRISO2_ID_SET_dummy,
                IrisO2IdUst.IRISO2_ID_SET_SYS_time_lpress,
                IrisO2IdUst.IRISO2_ID_SET_SYS_time_dbl,
                IrisO2IdUst.IRISO2_ID_SET_SYS_time_dbl2,
                IrisO2IdUst.IRISO2_ID_SET_SYS_time_dvr,
                IrisO2IdUst.IRISO2_ID_SET_SYS_time_r1,
                IrisO2IdUst.IRISO2_ID_SET_SYS_time_r2
            };

            // The same four range identifiers FastSettings holds, in the order u1, u2, i1, i2.
            // This order matches groupID 0..3 on the 0x311..0x314 entries and on the user_*
            // values.
            s_pSETTINGS_1_1 = new IrisO2IdUst[] {
                IrisO2IdUst.IRISO2_ID_SET_u1_nom,
                IrisO2IdUst.IRISO2_ID_SET_u2_nom,
                IrisO2IdUst.IRISO2_ID_SET_i1_nom,
                IrisO2IdUst.IRISO2_ID_SET_i2_nom
            };

            // In resolves to the 0x316 input list. dP, m and auto accept 1..180 and k accepts
            // 60..200. OSCt_a accepts 0.005..1 and is stored times 1000, as 5..1000.
            s_pSETTINGS_2 = new IrisO2IdUst[] {
                IrisO2IdUst.IRISO2_ID_SET_In,
                IrisO2IdUst.IRISO2_ID_SET_dP,
                IrisO2IdUst.IRISO2_ID_SET_f,
                IrisO2IdUst.IRISO2_ID_SET_m,
                IrisO2IdUst.IRISO2_ID_SET_k,
                IrisO2IdUst.IRISO2_ID_SET_auto,
                IrisO2IdUst.IRISO2_ID_SET_SYS_d_nm_auto,
                IrisO2IdUst.IRISO2_ID_SET_OSCt_a
            };

            // Of the first eleven display identifiers, nine have explicit entries: disp, DSP,
            // zero, update, hyst, bright, tau, OSCd and OSCch. The page's own 24 all come from
            // Fill at 0x600 + 2 * id. Among the range borders, the U_WARN and U_ALARM ones get
            // 0..65535, while the I_* and U_NOT_ALARM ones get the colour list.
            s_pSETTINGS_2_1 = new IrisO2IdUst[] {
                IrisO2IdUst.IRISO2_ID_SET_disp,
                IrisO2IdUst.IRISO2_ID_SET_DSP,
                IrisO2IdUst.IRISO2_ID_SET_zero,
                IrisO2IdUst.IRISO2_ID_SET_update,
                IrisO2IdUst.IRISO2_ID_SET_hyst,
                IrisO2IdUst.IRISO2_ID_SET_bright,
                IrisO2IdUst.IRISO2_ID_SET_tau,
                IrisO2IdUst.IRISO2_ID_SET_OSCd,
                IrisO2IdUst.IRISO2_ID_SET_OSCch,
                IrisO2IdUst.IRISO2_ID_SET_DISP_P_1U,
                IrisO2IdUst.IRISO2_ID_SET_DISP_P_1I,
                // The settings page's own settings, read with this group.
                IrisO2IdUst.s_SAMPL_FREQ,
                IrisO2IdUst.BOARD_SOGL_ANALOG_OUTPUT_I,
                IrisO2IdUst.BOARD_INVERT_FAZI_AI1,
                IrisO2IdUst.BOARD_RESET_MODE_K,
                IrisO2IdUst.BOARD_RESET_MODE_M,
                IrisO2IdUst.BOARD_MODE_OFF_FAULT_CONTROL,
                IrisO2IdUst.DISP__COSPHI,
                IrisO2IdUst.DISP_RES_1,
                IrisO2IdUst.DISP_RES_2,
                IrisO2IdUst.DISP_RES_3,
                IrisO2IdUst.DISP_RES_4,
                IrisO2IdUst.DISP_MIN_RANGE_U_WARN,
                IrisO2IdUst.DISP_MAX_RANGE_U_WARN,
                IrisO2IdUst.DISP_MIN_RANGE_U_ALARM,
                IrisO2IdUst.DISP_MAX_RANGE_U_ALARM,
                IrisO2IdUst.DISP_DIMENSION_I1_B,
                IrisO2IdUst.DISP_MIN_RANGE_I_NOT_ALARM,
                IrisO2IdUst.DISP_MAX_RANGE_I_NOT_ALARM,
                IrisO2IdUst.DISP_MIN_RANGE_I_WARN,
                IrisO2IdUst.DISP_MAX_RANGE_I_WARN,
                IrisO2IdUst.DISP_MIN_RANGE_I_ALARM,
                IrisO2IdUst.DISP_MAX_RANGE_I_ALARM,
                IrisO2IdUst.DISP_MIN_RANGE_U_NOT_ALARM,
                IrisO2IdUst.DISP_MAX_RANGE_U_NOT_ALARM
            };

            // d_m is the only 4-byte value here (0x355/0x356, 1.5..6000 stored times 100). d_c
            // comes from Fill with 0..65535. d_ic1 and d_ic2 allow 1..65534, while d_ic3 allows
            // only 1..2.
            s_pSETTINGS_3 = new IrisO2IdUst[] {
                IrisO2IdUst.IRISO2_ID_SET_d_m,
                IrisO2IdUst.IRISO2_ID_SET_d_c,
                IrisO2IdUst.IRISO2_ID_SET_d_ic1,
                IrisO2IdUst.IRISO2_ID_SET_d_ic2,
                IrisO2IdUst.IRISO2_ID_SET_d_ic3
            };

            // d_uc1..d_uc5 take 0x349..0x34D. After them come the 101 settings: the prot flag at
            // 0x34E, db_i, db_u, db_f and db_cosFi at 0x34F..0x353 with dividers 10, 1000, 10 and
            // 100, and the link, address and timeout fields from Fill with 0..65535.
            s_pSETTINGS_3_1 = new IrisO2IdUst[] {
                IrisO2IdUst.IRISO2_ID_SET_d_uc1,
                IrisO2IdUst.IRISO2_ID_SET_d_uc2,
                IrisO2IdUst.IRISO2_ID_SET_d_uc3,
                IrisO2IdUst.IRISO2_ID_SET_d_uc4,
                IrisO2IdUst.IRISO2_ID_SET_d_uc5,
                IrisO2IdUst.IRISO2_ID_SET_prot_60870_5_101,
                IrisO2IdUst.IRISO2_ID_SET_chAd,
                IrisO2IdUst.IRISO2_ID_SET_asduAd,
                IrisO2IdUst.IRISO2_ID_SET_chL,
                IrisO2IdUst.IRISO2_ID_SET_asduL,
                IrisO2IdUst.IRISO2_ID_SET_cotL,
                IrisO2IdUst.IRISO2_ID_SET_ioaL,
                IrisO2IdUst.IRISO2_ID_SET_acceptTimeout,
                IrisO2IdUst.IRISO2_ID_SET_repeatTimeout,
                IrisO2IdUst.IRISO2_ID_SET_useSingleCharACK,
                IrisO2IdUst.IRISO2_ID_SET_linkTimeout,
                IrisO2IdUst.IRISO2_ID_SET_useSpontaneous,
                IrisO2IdUst.IRISO2_ID_SET_db_i,
                IrisO2IdUst.IRISO2_ID_SET_db_u,
                IrisO2IdUst.IRISO2_ID_SET_db_f,
                IrisO2IdUst.IRISO2_ID_SET_db_cosFi,
                IrisO2IdUst.IRISO2_ID_SET_db_power,
                IrisO2IdUst.IRISO2_ID_SET_101_AOS_type,
                IrisO2IdUst.IRISO2_ID_SET_101_backgroundPeriodSec,
                IrisO2IdUst.IRISO2_ID_SET_101_timesyncPeriodMin
            };

            // address accepts 0..9999 at 0x329, speed is a 0..3 list at 0x317, parity is a 0..2
            // list from Fill and stopbits is 0..2 at 0x318. bt_off is a flag, and OSC_length is
            // 0..6 at 0x3A1. Every identifier after OSC_length comes from Fill: MODE_DINDOUT as a
            // flag and the rest as 0..65535.
            s_pSETTINGS_4 = new IrisO2IdUst[] {
                IrisO2IdUst.IRISO2_ID_SET_address,
                IrisO2IdUst.IRISO2_ID_SET_speed,
                IrisO2IdUst.IRISO2_ID_SET_parity,
                IrisO2IdUst.IRISO2_ID_SET_stopbits,
                IrisO2IdUst.IRISO2_ID_SET_time_bt_min,
                IrisO2IdUst.IRISO2_ID_SET_bt_off,
                IrisO2IdUst.IRISO2_ID_SET_OSC_length,
                // The connection page's own settings, read with this group.
                IrisO2IdUst.SET_SCHEM, IrisO2IdUst.DValue, IrisO2IdUst.N2,
                IrisO2IdUst.ALR_L, IrisO2IdUst.KALR_L, IrisO2IdUst.TZAD_L, IrisO2IdUst.KOUT_L1, IrisO2IdUst.KOUT_L2,
                IrisO2IdUst.KIN_FA_R1, IrisO2IdUst.KIN_FA_R2,
                IrisO2IdUst.ALR_H, IrisO2IdUst.KALR_H, IrisO2IdUst.TZAD_H, IrisO2IdUst.KOUT_H1,
                (IrisO2IdUst)110, (IrisO2IdUst)111,
                IrisO2IdUst.KOUT_H2, IrisO2IdUst.KIN_FA_V1, IrisO2IdUst.KIN_FA_V2,
                IrisO2IdUst.Y1, IrisO2IdUst.X1, IrisO2IdUst.Y2, IrisO2IdUst.X2, IrisO2IdUst.Y3, IrisO2IdUst.X3, IrisO2IdUst.KTH,
                IrisO2IdUst.MODE_DINDOUT, IrisO2IdUst.FACTORYNAME_MODULE
            };

            // SYS_size at 0x3A4 accepts 0..720 and SYS_power accepts 115..120. dinCount is 0..1 at
            // 0x3B6, sec_sign is a two-entry list and SYS_Tcomp is 0..1 at 0x357. doutCount gets
            // 0..65535 from Fill, and ADCcomp and SYS_d_b get flag entries from Fill.
            s_pSETTINGS_5 = new IrisO2IdUst[] {
                IrisO2IdUst.IVA_ID_SET_SYS_size,
                IrisO2IdUst.IRISO2_ID_SET_SYS_power,
                IrisO2IdUst.IRISO2_ID_SET_SYS_dinCount,
                IrisO2IdUst.IRISO2_ID_SET_SYS_doutCount,
                IrisO2IdUst.IRISO2_ID_SET_dummy,
                IrisO2IdUst.IRISO2_ID_SET_dummy,
                IrisO2IdUst.IRISO2_ID_SET_SYS_Tcomp,
                IrisO2IdUst.IRISO2_ID_SET_SYS_sec_sign,
                IrisO2IdUst.IRISO2_ID_SET_SYS_ADCcomp,
                IrisO2IdUst.IRISO2_ID_SET_dummy,
                IrisO2IdUst.IRISO2_ID_SET_dummy,
                IrisO2IdUst.IRISO2_ID_SET_dummy,
                IrisO2IdUst.IRISO2_ID_SET_SYS_d_b,
                };

            // The three name parts take 0x3D6, 0x3D8 and 0x3DA with two registers each. The name
            // therefore occupies 0x3D6..0x3DB, right after SYS_errTime's pair 0x3D4/0x3D5.
            s_pSETTINGS_6 = new IrisO2IdUst[] {
                IrisO2IdUst.IRISO2_ID_SET_btname0,
                IrisO2IdUst.IRISO2_ID_SET_btname1,
                IrisO2IdUst.IRISO2_ID_SET_btname2
            };

            // i_stp1/2 and u_stp1..4 come from Fill with 0..100. bg_u1 accepts 0..360 and bg_u2
            // accepts 0..6000, each in a single register, and bg_i1/bg_i2 get 0..65535 from Fill.
            // OSCmat is 1..246 at 0x3A0.
            s_pSETTINGS_7 = new IrisO2IdUst[] {
                IrisO2IdUst.IRISO2_ID_SET_i_stp1,
                IrisO2IdUst.IRISO2_ID_SET_i_stp2,
                IrisO2IdUst.IRISO2_ID_SET_u_stp1,
                IrisO2IdUst.IRISO2_ID_SET_u_stp2,
                IrisO2IdUst.IRISO2_ID_SET_u_stp3,
                IrisO2IdUst.IRISO2_ID_SET_u_stp4,
                IrisO2IdUst.IRISO2_ID_SET_U1n,
                IrisO2IdUst.IRISO2_ID_SET_U2n,
                IrisO2IdUst.IRISO2_ID_SET_I1n,
                IrisO2IdUst.IRISO2_ID_SET_I2n,
                IrisO2IdUst.IRISO2_ID_SET_OSCmat,
                IrisO2IdUst.IRISO2_ID_SET_bg_u1,
                IrisO2IdUst.IRISO2_ID_SET_bg_u2,
                IrisO2IdUst.IRISO2_ID_SET_bg_i1,
                IrisO2IdUst.IRISO2_ID_SET_bg_i2
            };

            // I1n_low alone; FastSettings lists it as well, between u2_nom and I1n.
            s_pSETTINGS_8 = new IrisO2IdUst[] {
                IrisO2IdUst.IRISO2_ID_SET_I1n_low
            };

            //DO
            s_pSETTINGS_DO1 = new IrisO2IdUst[] {
                IrisO2IdUst.IRISO2_ID_SET_DOlogic0,
                IrisO2IdUst.IRISO2_ID_SET_DOttype0,
                IrisO2IdUst.IRISO2_ID_SET_DOrtype0,
                IrisO2IdUst.IRISO2_ID_SET_DOinv0,
                IrisO2IdUst.IRISO2_ID_SET_DOttime0,
                IrisO2IdUst.IRISO2_ID_SET_DOrtime0,
                IrisO2IdUst.IRISO2_ID_SET_PO_DOmat0,
                IrisO2IdUst.IRISO2_ID_SET_PO_DOmat0Ext
            };
            // Flags come first: clearbuf, db_u_flag and db_f_flag from Fill, and db_i_flag
            // explicitly at 0x350. They are followed by the three *_rel values, which get 0..65535
            // from Fill.
            s_pSETTINGS_101addition = new IrisO2IdUst[] {
                IrisO2IdUst.IRISO2_ID_SET_101_clearbuf,
                IrisO2IdUst.IRISO2_ID_SET_db_i_flag,
                IrisO2IdUst.IRISO2_ID_SET_db_u_flag,
                IrisO2IdUst.IRISO2_ID_SET_db_f_flag,
                IrisO2IdUst.IRISO2_ID_SET_db_i_rel,
                IrisO2IdUst.IRISO2_ID_SET_db_u_rel,
                IrisO2IdUst.IRISO2_ID_SET_db_f_rel
            };
            // Same layout as DO1 for the second output. logic, ttype, rtype and inv are flags at
            // 0x510..0x513, the two times are 4-byte pairs at 0x404 and 0x406, and the two mat
            // values are at 0x514/0x515. Keep the three groups in step, so that the n-th
            // identifier has the same role in each.
            s_pSETTINGS_DO2 = new IrisO2IdUst[] {
                IrisO2IdUst.IRISO2_ID_SET_DOlogic1,
                IrisO2IdUst.IRISO2_ID_SET_DOttype1,
                IrisO2IdUst.IRISO2_ID_SET_DOrtype1,
                IrisO2IdUst.IRISO2_ID_SET_DOinv1,
                IrisO2IdUst.IRISO2_ID_SET_DOttime1,
                IrisO2IdUst.IRISO2_ID_SET_DOrtime1,
                IrisO2IdUst.IRISO2_ID_SET_PO_DOmat1,
                IrisO2IdUst.IRISO2_ID_SET_PO_DOmat1Ext
            };
            // Third output: the flags are at 0x520..0x523, the times at 0x408 and 0x40A and the
            // mat values at 0x524/0x525. Its block sits 0x10 above DO2's, just as DO2's sits above
            // DO1's at 0x500.
            s_pSETTINGS_DO3 = new IrisO2IdUst[] {
                IrisO2IdUst.IRISO2_ID_SET_DOlogic2,
                IrisO2IdUst.IRISO2_ID_SET_DOttype2,
                IrisO2IdUst.IRISO2_ID_SET_DOrtype2,
                IrisO2IdUst.IRISO2_ID_SET_DOinv2,
                IrisO2IdUst.IRISO2_ID_SET_DOttime2,
                IrisO2IdUst.IRISO2_ID_SET_DOrtime2,
                IrisO2IdUst.IRISO2_ID_SET_PO_DOmat2,
                IrisO2IdUst.IRISO2_ID_SET_PO_DOmat2Ext
            };
           // Thresholds for the first output at 0x480..0x487, in the order min u, min i, max u,
           // max i. All four accept -600..600 stored times 1000.
           s_pSETTINGS_PO_DO1 = new IrisO2IdUst[] {

                IrisO2IdUst.IRISO2_ID_SET_DO_min_u0,
                IrisO2IdUst.IRISO2_ID_SET_DO_min_i0,
                IrisO2IdUst.IRISO2_ID_SET_DO_max_u0,
                IrisO2IdUst.IRISO2_ID_SET_DO_max_i0
            };
            // Second output's thresholds at 0x440..0x447: the voltages take -600..600 and the
            // currents -6..6, both stored times 1000.
            s_pSETTINGS_PO_DO2 = new IrisO2IdUst[] {

                IrisO2IdUst.IRISO2_ID_SET_DO_min_u1,
                IrisO2IdUst.IRISO2_ID_SET_DO_min_i1,
                IrisO2IdUst.IRISO2_ID_SET_DO_max_u1,
                IrisO2IdUst.IRISO2_ID_SET_DO_max_i1
            };
            // Third output's thresholds at 0x448..0x44F, with the same ranges as the second
            // output.
            s_pSETTINGS_PO_DO3 = new IrisO2IdUst[] {

                IrisO2IdUst.IRISO2_ID_SET_DO_min_u2,
                IrisO2IdUst.IRISO2_ID_SET_DO_min_i2,
                IrisO2IdUst.IRISO2_ID_SET_DO_max_u2,
                IrisO2IdUst.IRISO2_ID_SET_DO_max_i2
            };
            // OSC thresholds at 0x450..0x457 with the same ranges, so the PO_DO2, PO_DO3 and
            // PO_OSC blocks run on without a gap from 0x440.
            s_pSETTINGS_PO_OSC = new IrisO2IdUst[] {

                IrisO2IdUst.IRISO2_ID_SET_OSC_min_u,
                IrisO2IdUst.IRISO2_ID_SET_OSC_min_i,
                IrisO2IdUst.IRISO2_ID_SET_OSC_max_u,
                IrisO2IdUst.IRISO2_ID_SET_OSC_max_i
            };
            // A mixed group. OSCmatDi is a 4-byte value at 0x416 and MAX_reset is a flag at 0x3A5.
            // The three DO_reset flags sit at offset 7 of each output block: 0x507, 0x517 and
            // 0x527.
            s_pSETTINGS_MASKS_DI = new IrisO2IdUst[]
            {
                IrisO2IdUst.IRISO2_ID_SET_OSCmatDi,
                IrisO2IdUst.IRISO2_ID_SET_MAX_reset,
                IrisO2IdUst.IRISO2_ID_SET_DO_reset0,
                IrisO2IdUst.IRISO2_ID_SET_DO_reset1,
                IrisO2IdUst.IRISO2_ID_SET_DO_reset2
            };

            // The list takes the group arrays themselves, so each must be assigned above this
            // line; a field still null here would enter the list as null.
            ListBuffersUsts = new List<IrisO2IdUst[]>() {
                s_pSETTINGS_1, 
                s_pSETTINGS_1_1,
                s_pSETTINGS_2,
                s_pSETTINGS_2_1,
                s_pSETTINGS_3,
                s_pSETTINGS_3_1,
                s_pSETTINGS_101addition,
                s_pSETTINGS_4,
                s_pSETTINGS_5,
                s_pSETTINGS_6,
                s_pSETTINGS_7,
                s_pSETTINGS_8,

                s_pSETTINGS_DO1,
                s_pSETTINGS_DO2,
                s_pSETTINGS_DO3,
                s_pSETTINGS_PO_DO1,
                s_pSETTINGS_PO_DO2,
                s_pSETTINGS_PO_DO3,
                s_pSETTINGS_PO_OSC,
                s_pSETTINGS_MASKS_DI
            };
#endregion

            #region Compile Data

            // Any later assignment with a larger id throws IndexOutOfRangeException here, inside
            // the static constructor.
            AddrToUst = new SettingsNew[(int)IrisO2IdUst.s_SAMPL_FREQ + 1]; // s_SAMPL_FREQ is the highest id

            // The fourth and fifth constructor arguments are the step and the divider. The stored
            // number is the value times the divider, as the d_m entry works out, so a divider of 1
            // stores the value as it is. 0x300 is the lowest address in the table.
            AddrToUst[(UInt16)IrisO2IdUst.IVA_ID_SET_dummy] = new SettingsNew(0x300, 0, 1, 1, 1); // #
            AddrToUst[(UInt16)IrisO2IdUst.IVA_ID_SET_SYS_size] = new SettingsNew(0x3A4, 0, 720, 1, 1); // #

            // auto and dP, then m after f, fill the consecutive registers 0x305..0x308; auto, dP
            // and m all share the range 1..180.
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_auto] = new SettingsNew(0x305, 1, 180, 1, 1); // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_dP] = new SettingsNew(0x306, 1, 180, 1, 1); // #
            // The kind of signal: the pages write 0 (AC) and 2 (DC) to it (BOARD_DISP_MODE).
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_f] = new SettingsNew(0x307, 0, 2, 1, 1); // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_m] = new SettingsNew(0x308, 1, 180, 1, 1); // #
            // k accepts 60..200 at 0x309.
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_k] = new SettingsNew(0x309, 60, 200, 1, 1); // #
            // In is the input: its entry is the one below at 0x316, which takes this slot.
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_In] = new SettingsNew(0x30A, 60, 1200, 1, 1); // #
            // For this entry and the next three, the allowed value is an index into ParamForCB.
            // Here 0..5 covers the 6 strings. For the next three, u2_nom 0..7 covers 8 strings, i1_nom
            // 0..4 covers 5 and i2_nom 0..1 covers 2. Adding a choice means raising the maximum
            // together with the list. These are the input ranges (u1_nom..i2_nom, as the quick
            // settings and group 1_1 name them); I1n_low, U1n and I1n are the primary values below.
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_u1_nom] = new SettingsNew(0x311, 0, 5, 1, 1) { ShortName = "U1", Dimension = "мВ", groupID = 0, TypeUst = 4, ParamForCB = new string[] { "60", "75", "100", "150", "300", "500" } }; // #
            // Second range list, with groupID 1: eight voltages for the values 0..7, so a stored 6
            // selects "250".
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_u2_nom] = new SettingsNew(0x312, 0, 7, 1, 1) { ShortName = "U1", Dimension = "В", groupID = 1, TypeUst = 4, ParamForCB = new string[] { "5", "10", "20", "50", "100", "200", "250", "500" } }; // #
            // Third list at 0x313, with groupID 2: a stored 1 selects "4..20", the one choice that
            // is a span rather than a single number.
            AddrToUst[(UInt16)IrisO2IdUst.IVA_ID_SET_In2] = new SettingsNew(0x313, 0, 4, 1, 1) { ShortName = "U1", Dimension = "мА", groupID = 2, TypeUst = 4, ParamForCB = new string[] { "20", "4..20", "100", "200", "500" } }; // #
            // Fourth list, with groupID 3: 0 selects "1" and 1 selects "5". Across these four
            // lists, groupID runs 0..3 in address order from 0x311 to 0x314.
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_i2_nom] = new SettingsNew(0x314, 0, 1, 1, 1) { ShortName = "U1", Dimension = "А", groupID = 3, TypeUst = 4, ParamForCB = new string[] { "1", "5" } }; // #
            // A stored 4 selects "U2+I2" and a stored 5 selects "I2+U2". The address 0x316 skips
            // 0x315, which no entry here uses.
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_In] = new SettingsNew(0x316, 0, 5, 1, 1) { ShortName = "Вход", TypeUst = 4, ParamForCB = new string[] { "U1", "U2", "I1", "I2", "U2+I2", "I2+U2" } }; // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_address] = new SettingsNew(0x329, 0, 9999, 1, 1); // #
            // 0x329 is the address's: this one takes its own register where Fill places a setting (0x600 + 2 * id).
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_time_bt] = new SettingsNew(0x762, 0, 9999, 1, 1); // #
            // speed is a four-entry list, 0..3; stopbits on the next line is a plain 0..2 value.
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_speed] = new SettingsNew(0x317, 0, 3, 1, 1) { TypeUst = 4 }; // # the connection page's list of rates
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_stopbits] = new SettingsNew(0x318, 0, 2, 1, 1); // #
            // bt_off, dhcp_off and mb_tcp are flags (TypeUst 1) at 0x319..0x31B. bt_auto at 0x31C
            // has the same 0..1 range but no flag type.
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_bt_off] = new SettingsNew(0x319, 0, 1, 1, 1) { TypeUst = 1 }; // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_dhcp_off] = new SettingsNew(0x31A, 0, 1, 1, 1) { TypeUst = 1 }; // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_mb_tcp] = new SettingsNew(0x31B, 0, 1, 1, 1) { TypeUst = 1 }; // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_bt_auto] = new SettingsNew(0x31C, 0, 1, 1, 1); // #
            // 0.1..0.5 with divider 10 stores 1..5.
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_time_bt_min] = new SettingsNew(0x31D, 0.1, 0.5, 1, 10); // #
            // d_nm_auto is a 0..3 list at 0x31E. d_nm at 0x327 and d_nm_auto2 at 0x328 carry unit
            // strings, DopTexBefore "/", and the groupID numbers 0 and 2 that the range lists also
            // use.
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_SYS_d_nm_auto] = new SettingsNew(0x31E, 0, 3, 1, 1) { TypeUst = 4 };//#
            // A stored 0 selects "В" and 1 selects "А"; d_nm_auto2 on the next line offers a third
            // choice, "–", at index 2.
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_SYS_d_nm] = new SettingsNew(0x327, 0, 1, 1, 1) { TypeUst = 4, DopTexBefore = "/", groupID = 0, ParamForCB = new string[] { "В", "А" } }; // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_SYS_d_nm_auto2] = new SettingsNew(0x328, 0, 2, 1, 1) { TypeUst = 4, DopTexBefore = "/", groupID = 2, ParamForCB = new string[] { "А", "В", "–" } }; // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_disp] = new SettingsNew(0x31F, 0, 1, 1, 1) { TypeUst = 1 }; // #
            // With divider 10, hyst's 0..10 stores 0..100, DSP's 0.1..30 stores 1..300, zero's
            // 0..5 stores 0..50 and update's 0..30 stores 0..300.
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_hyst] = new SettingsNew(0x320, 0, 10, 1, 10); // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_DSP] = new SettingsNew(0x321, 0.1, 30, 1, 10); // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_zero] = new SettingsNew(0x322, 0, 5, 1, 10); // #
            // bright goes from 25 to 100 in steps of 25, which allows four values: 25, 50, 75 and
            // 100.
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_bright] = new SettingsNew(0x323, 25, 100, 25, 1); // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_update] = new SettingsNew(0x324, 0, 30, 1, 10); // #
            // sec_sign is a two-entry list at 0x325; no entry uses 0x326.
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_SYS_sec_sign] = new SettingsNew(0x325, 0, 1, 1, 1) { TypeUst = 4 }; // #
            // The SYS_time block is split: lpress, dbl, dbl2, dvr and r1 take 0x330..0x334, and
            // r2, r11, r22, r3 and r33 take 0x340..0x344. All but lpress are 0..2 lists.
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_SYS_time_lpress] = new SettingsNew(0x330, 0, 1, 1, 1) { TypeUst = 1 }; // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_SYS_time_dbl] = new SettingsNew(0x331, 0, 2, 1, 1) { TypeUst = 4 }; // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_SYS_time_dbl2] = new SettingsNew(0x332, 0, 2, 1, 1) { TypeUst = 4 }; // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_SYS_time_dvr] = new SettingsNew(0x333, 0, 2, 1, 1) { TypeUst = 4 }; // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_SYS_time_r1] = new SettingsNew(0x334, 0, 2, 1, 1) { TypeUst = 4 }; // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_SYS_time_r2] = new SettingsNew(0x340, 0, 2, 1, 1) { TypeUst = 4 }; // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_SYS_time_r11] = new SettingsNew(0x341, 0, 2, 1, 1) { TypeUst = 4 }; // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_SYS_time_r22] = new SettingsNew(0x342, 0, 2, 1, 1) { TypeUst = 4 }; // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_SYS_time_r3] = new SettingsNew(0x343, 0, 2, 1, 1) { TypeUst = 4 }; // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_SYS_time_r33] = new SettingsNew(0x344, 0, 2, 1, 1) { TypeUst = 4 }; // #

            // OSCch is a flag at 0x345, the register right after the second SYS_time run.
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_OSCch] = new SettingsNew(0x345, 0, 1, 1, 1) { TypeUst = 1 }; // #
            // 0x356 is the second register of d_m: this one takes its own where Fill places a setting (0x600 + 2 * id).
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_bt_startMeasure] = new SettingsNew(0x772, 0, 1, 1, 1); // #
            // d_ic1 and d_ic2 stop at 65534, one short of the 16-bit maximum. d_ic3, d_uc1 and
            // d_uc2 take 1..2, and d_uc3 takes 2..3.
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_d_ic1] = new SettingsNew(0x346, 1, 65534, 1, 1); // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_d_ic2] = new SettingsNew(0x347, 1, 65534, 1, 1); // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_d_ic3] = new SettingsNew(0x348, 1, 2, 1, 1); // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_d_uc1] = new SettingsNew(0x349, 1, 2, 1, 1); // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_d_uc2] = new SettingsNew(0x34A, 1, 2, 1, 1); // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_d_uc3] = new SettingsNew(0x34B, 2, 3, 1, 1); // #
            // d_uc4 and d_uc5 accept 50..2000 at 0x34C/0x34D.
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_d_uc4] = new SettingsNew(0x34C, 50, 2000, 1, 1); // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_d_uc5] = new SettingsNew(0x34D, 50, 2000, 1, 1); // #
            // The flag that group 3_1 lists before its 101 parameters.
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_prot_60870_5_101] = new SettingsNew(0x34E, 0, 1, 1, 1) { TypeUst = 1 };//#
            // 0.5..6553.5 with divider 10 stores 5..65535, which exactly fills an unsigned 16-bit
            // register, so one register is enough.
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_db_i] = new SettingsNew(0x34F, 0.5, 6553.5, 1, 10);//#
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_db_i_flag] = new SettingsNew(0x350, 0, 1, 1, 1) { TypeUst = 1 };//#
            // db_u's 0.002..5 with divider 1000 stores 2..5000, db_f's 0.2..400 with 10 stores
            // 2..4000, and db_cosFi's 0.01..50 with 100 stores 1..5000.
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_db_u] = new SettingsNew(0x351, 0.002, 5, 1, 1000);//#
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_db_f] = new SettingsNew(0x352, 0.2, 400, 1, 10);//#
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_db_cosFi] = new SettingsNew(0x353, 0.01, 50, 1, 100);//#
            // 0.005..1 with divider 1000 stores 5..1000.
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_OSCt_a] = new SettingsNew(0x354, 0.005, 1, 1, 1000);//#

            // The test entries take 0x518..0x51E, between the second and third output blocks;
            // test_on_analog is the only one typed as a flag.
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_test_on_analog] = new SettingsNew(0x518, 0, 1, 1, 1) { TypeUst = 1 };//#
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_test_offset] = new SettingsNew(0x519, 0, 1, 1, 1);//#
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_test_overload_flag] = new SettingsNew(0x51A, 0, 1, 1, 1);//#
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_test_minmax_flag] = new SettingsNew(0x51B, 0, 1, 1, 1);//#
            // The three times accept 1..500 with divider 100 and store 100..50000, which still
            // fits in one 16-bit register.
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_test_overload_time] = new SettingsNew(0x51C, 1, 500, 1, 100);//#
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_test_minmax_time_lo] = new SettingsNew(0x51D, 1, 500, 1, 100);//#
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_test_minmax_time_hi] = new SettingsNew(0x51E, 1, 500, 1, 100);//#

          


            // 6000 × 100 = 600000, which is more than one 16-bit register holds, so the value
            // takes 4 bytes. A 4-byte value spans two 16-bit registers. The next entry therefore
            // starts two addresses later, at 0x357: 0x356 is this entry's second register.
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_d_m] = new SettingsNew(0x355, 1.5, 6000, 1, 100) { byteSize = 4 }; // #

            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_SYS_Tcomp] = new SettingsNew(0x357, 0, 1, 1, 1); // #
            // bg_u1 and bg_u2 take 0x358/0x359; bg_i1 and bg_i2 are placed by Fill.
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_bg_u1] = new SettingsNew(0x358, 0, 360, 1, 1); // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_bg_u2] = new SettingsNew(0x359, 0, 6000, 1, 1); // # ?
            // OSCmat, OSC_length, OSCd and tau fill 0x3A0..0x3A3. SYS_size (0x3A4), MAX_reset
            // (0x3A5) and DIlan (0x3A6) continue the same run.
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_OSCmat] = new SettingsNew(0x3A0, 1, 246, 1, 1); // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_OSC_length] = new SettingsNew(0x3A1, 0, 6, 1, 1); // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_OSCd] = new SettingsNew(0x3A2, 0, 2, 1, 1); // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_tau] = new SettingsNew(0x3A3, 1, 2, 1, 1); // #
            // SYS_power, mb, adc and red take 0x3B0..0x3B3. dinCount, boot_cmd and default take
            // 0x3B6..0x3B8, color takes 0x3BC and the password 0x3BD.
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_SYS_power] = new SettingsNew(0x3B0, 115, 120, 1, 1); // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_SYS_mb] = new SettingsNew(0x3B1, 24, 220, 1, 1); // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_SYS_adc] = new SettingsNew(0x3B2, 0, 1, 1, 1); // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_SYS_red] = new SettingsNew(0x3B3, 0, 1, 1, 1); // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_SYS_dinCount] = new SettingsNew(0x3B6, 0, 1, 1, 1); // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_SYS_boot_cmd] = new SettingsNew(0x3B7, 0, 1, 1, 1) { TypeUst = 1 }; // ?
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_SYS_default] = new SettingsNew(0x3B8, 0, 1, 1, 1) { TypeUst = 1 }; // ?
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_SYS_color] = new SettingsNew(0x3BC, 0, 1, 1, 1); // #
            // These three are 4-byte values, so each takes two registers and they sit two apart:
            // 0x3D0, 0x3D2 and 0x3D4.
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_SYS_today] = new SettingsNew(0x3D0, 0, 0x0FFFFFFF, 1, 1) { byteSize = 4 }; // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_SYS_okTime] = new SettingsNew(0x3D2, 0, 0x0FFFFFFF, 1, 1) { byteSize = 4 }; // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_SYS_errTime] = new SettingsNew(0x3D4, 0, 0x0FFFFFFF, 1, 1) { byteSize = 4 }; // #

            // Each output has two times, 0..200 with divider 10 (stored 0..2000), as 4-byte pairs.
            // Output n's ttime sits at 0x400 + 4n and its rtime at 0x402 + 4n, so n = 2 gives
            // 0x408 and 0x40A.
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_DOttime0] = new SettingsNew(0x400, 0, 200, 1, 10) { byteSize = 4 }; // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_DOrtime0] = new SettingsNew(0x402, 0, 200, 1, 10) { byteSize = 4 }; // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_DOttime1] = new SettingsNew(0x404, 0, 200, 1, 10) { byteSize = 4 }; // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_DOrtime1] = new SettingsNew(0x406, 0, 200, 1, 10) { byteSize = 4 }; // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_DOttime2] = new SettingsNew(0x408, 0, 200, 1, 10) { byteSize = 4 }; // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_DOrtime2] = new SettingsNew(0x40A, 0, 200, 1, 10) { byteSize = 4 }; // #

            // 0.06..750000 with divider 1000 stores 60..750000000, which needs 4 bytes and still
            // fits in a signed 32-bit value.
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_user_u0] = new SettingsNew(0x40C, 0.06, 750000, 1, 1000) { byteSize = 4, ShortName = "U1", groupID = 0 }; // #
            // user_u1 and user_i1 use divider 1. Like user_u0 and user_i0, they carry the same
            // groupID numbers 0..3 as the four range lists.
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_user_u1] = new SettingsNew(0x40E, 1, 750000, 1, 1) { byteSize = 4, ShortName = "U2", Dimension = "В", groupID = 1, DopTexBefore = " /" }; // #
            // 0.02..40000 with divider 100 stores 2..4000000.
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_user_i0] = new SettingsNew(0x410, 0.02, 40000, 1, 100) { byteSize = 4, ShortName = "I1", groupID = 2 }; // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_user_i1] = new SettingsNew(0x412, 1, 40000, 1, 1) { byteSize = 4, ShortName = "I2", Dimension = "А", groupID = 3, DopTexBefore = " /" }; // #

            //минимумы
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_user_u0_MIN] = new SettingsNew(0x420, -40000, 40000, 1, 100) { byteSize = 4, ShortName = "I1min", groupID = 2, DopTexBefore = "..." }; // #

            // PO_OSCmat takes 0x414/0x415 with 0..255, between the user values and the DI masks
            // that start at 0x416.
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_PO_OSCmat] = new SettingsNew(0x414, 0, 255, 1, 1) { byteSize = 4, ShortName = "Маска ПО для осциллографа" }; // #

            // -600..600 with divider 1000 stores -600000..600000, which needs the signed 4-byte
            // form.
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_DO_min_u0] = new SettingsNew(0x480, -600, 600, 1, 1000) { byteSize = 4, ShortName = "Umin" }; // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_DO_min_i0] = new SettingsNew(0x482, -600, 600, 1, 1000) { byteSize = 4, ShortName = "Imin" }; // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_DO_max_u0] = new SettingsNew(0x484, -600, 600, 1, 1000) { byteSize = 4, ShortName = "Umax" }; // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_DO_max_i0] = new SettingsNew(0x486, -600, 600, 1, 1000) { byteSize = 4, ShortName = "Imax" }; // #

            //DI
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_MAX_reset] = new SettingsNew(0x3A5, 0, 1, 1, 1) { TypeUst = 1 };//#
            // DIlan is a 0..3 value at 0x3A6.
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_DIlan] = new SettingsNew(0x3A6, 0, 3, 1, 1); // #

            //DO
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_DOlogic0] = new SettingsNew(0x500, 0, 1, 1, 1) { TypeUst = 1 }; // #
            // Each output block is 16 registers wide, starting at 0x500, 0x510 and 0x520, with the
            // same offsets: logic 0, ttype 1, rtype 2, inv 3, mat 4, mat Ext 5, mask 6, reset 7.
            // For example, DO_reset1 is 0x510 + 7 = 0x517.
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_DOttype0] = new SettingsNew(0x501, 0, 1, 1, 1) { TypeUst = 1 }; // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_DOrtype0] = new SettingsNew(0x502, 0, 1, 1, 1) { TypeUst = 1 }; // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_DOinv0] = new SettingsNew(0x503, 0, 1, 1, 1) { TypeUst = 1 }; // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_PO_DOmat0] = new SettingsNew(0x504, 0, 9999, 1, 100); // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_PO_DOmat0Ext] = new SettingsNew(0x505, 0, 9999, 1, 100); // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_DOmask0] = new SettingsNew(0x506, 0, 0x7FFFFFFF, 1, 1); // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_DO_reset0] = new SettingsNew(0x507, 0, 1, 1, 1) { TypeUst = 1 }; // #

            // Second output, same offsets from 0x510.
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_DOlogic1] = new SettingsNew(0x510, 0, 1, 1, 1) { TypeUst = 1 }; // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_DOttype1] = new SettingsNew(0x511, 0, 1, 1, 1) { TypeUst = 1 }; // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_DOrtype1] = new SettingsNew(0x512, 0, 1, 1, 1) { TypeUst = 1 }; // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_DOinv1] = new SettingsNew(0x513, 0, 1, 1, 1) { TypeUst = 1 }; // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_PO_DOmat1] = new SettingsNew(0x514, 0, 9999, 1, 100); // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_PO_DOmat1Ext] = new SettingsNew(0x515, 0, 9999, 1, 100); // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_DOmask1] = new SettingsNew(0x516, 0, 0x7FFFFFFF, 1, 1); // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_DO_reset1] = new SettingsNew(0x517, 0, 1, 1, 1) { TypeUst = 1 }; // #

            // Third output, same offsets from 0x520.
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_DOlogic2] = new SettingsNew(0x520, 0, 1, 1, 1) { TypeUst = 1 }; // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_DOttype2] = new SettingsNew(0x521, 0, 1, 1, 1) { TypeUst = 1 }; // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_DOrtype2] = new SettingsNew(0x522, 0, 1, 1, 1) { TypeUst = 1 }; // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_DOinv2] = new SettingsNew(0x523, 0, 1, 1, 1) { TypeUst = 1 }; // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_PO_DOmat2] = new SettingsNew(0x524, 0, 9999, 1, 100); // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_PO_DOmat2Ext] = new SettingsNew(0x525, 0, 9999, 1, 100); // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_DOmask2] = new SettingsNew(0x526, 0, 0x7FFFFFFF, 1, 1); // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_DO_reset2] = new SettingsNew(0x527, 0, 1, 1, 1) { TypeUst = 1 }; // #

            // For the second and third outputs the voltages keep -600..600, while the currents
            // take -6..6, which with divider 1000 stores -6000..6000.
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_DO_min_u1] = new SettingsNew(0x440, -600, 600, 1, 1000) { byteSize = 4, ShortName = "Umin" }; // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_DO_min_i1] = new SettingsNew(0x442, -6, 6, 1, 1000) { byteSize = 4, ShortName = "Imin" }; // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_DO_max_u1] = new SettingsNew(0x444, -600, 600, 1, 1000) { byteSize = 4, ShortName = "Umax" }; // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_DO_max_i1] = new SettingsNew(0x446, -6, 6, 1, 1000) { byteSize = 4, ShortName = "Imax" }; // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_DO_min_u2] = new SettingsNew(0x448, -600, 600, 1, 1000) { byteSize = 4, ShortName = "Umin" }; // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_DO_min_i2] = new SettingsNew(0x44A, -6, 6, 1, 1000) { byteSize = 4, ShortName = "Imin" }; // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_DO_max_u2] = new SettingsNew(0x44C, -600, 600, 1, 1000) { byteSize = 4, ShortName = "Umax" }; // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_DO_max_i2] = new SettingsNew(0x44E, -6, 6, 1, 1000) { byteSize = 4, ShortName = "Imax" }; // #

            // OSC thresholds at 0x450..0x457, with the same voltage and current ranges as the
            // second and third outputs.
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_OSC_min_u] = new SettingsNew(0x450, -600, 600, 1, 1000) { byteSize = 4, ShortName = "Umin" }; // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_OSC_min_i] = new SettingsNew(0x452, -6, 6, 1, 1000) { byteSize = 4, ShortName = "Imin" }; // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_OSC_max_u] = new SettingsNew(0x454, -600, 600, 1, 1000) { byteSize = 4, ShortName = "Umax" }; // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_OSC_max_i] = new SettingsNew(0x456, -6, 6, 1, 1000) { byteSize = 4, ShortName = "Imax" }; // #

            // Five 4-byte masks at 0x416..0x41F. Each accepts 0..0x7FFFFFFF, the largest positive
            // signed 32-bit number.
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_OSCmatDi] = new SettingsNew(0x416, 0, 0x7FFFFFFF, 1, 1) { byteSize = 4 }; // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_MAXmatDi] = new SettingsNew(0x418, 0, 0x7FFFFFFF, 1, 1) { byteSize = 4 }; // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_DOmatDi0] = new SettingsNew(0x41A, 0, 0x7FFFFFFF, 1, 1) { byteSize = 4 }; // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_DOmatDi1] = new SettingsNew(0x41C, 0, 0x7FFFFFFF, 1, 1) { byteSize = 4 }; // #
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_DOmatDi2] = new SettingsNew(0x41E, 0, 0x7FFFFFFF, 1, 1) { byteSize = 4 }; // #

            // The Bluetooth name, four characters each, after SYS_errTime, where MMIrisO2's
            // SetBluetothName writes it.
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_btname0] = new SettingsNew(0x3D6, int.MinValue, int.MaxValue, 1, 1) { byteSize = 4, TypeUst = 3 };
            // int.MinValue..int.MaxValue is the whole signed 32-bit range, so any four-byte
            // content of a name part is within range. With three parts, the name holds at most 12
            // characters.
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_btname1] = new SettingsNew(0x3D8, int.MinValue, int.MaxValue, 1, 1) { byteSize = 4, TypeUst = 3 };
            AddrToUst[(UInt16)IrisO2IdUst.IRISO2_ID_SET_btname2] = new SettingsNew(0x3DA, int.MinValue, int.MaxValue, 1, 1) { byteSize = 4, TypeUst = 3 };
            // The password, written by number (SettingsO2View), four digits.
            AddrToUst[20] = new SettingsNew(0x3BD, 0, 9999, 1, 1);

            // The settings the groups and pages name that the entries above don't place: two
            // registers each at 0x600 + 2 * id, step and divider 1; flags 0..1, lists by their
            // length, colours of the scale's ranges 0..2 (yellow, green, red: SettingsRangeCharact),
            // borders of the scale in % 0..100, other values 0..65535.
            Fill(1, 1, IrisO2IdUst.IRISO2_ID_SET_SYS_RS485, IrisO2IdUst.IRISO2_ID_SET_SYS_d_b, IrisO2IdUst.IRISO2_ID_SET_useSingleCharACK, IrisO2IdUst.IRISO2_ID_SET_useSpontaneous, IrisO2IdUst.IRISO2_ID_SET_101_clearbuf,
                IrisO2IdUst.IRISO2_ID_SET_db_u_flag, IrisO2IdUst.IRISO2_ID_SET_db_f_flag, IrisO2IdUst.IRISO2_ID_SET_SYS_ADCcomp,
                IrisO2IdUst.BOARD_INVERT_FAZI_AI1, IrisO2IdUst.BOARD_RESET_MODE_K, IrisO2IdUst.BOARD_RESET_MODE_M,
                IrisO2IdUst.BOARD_MODE_OFF_FAULT_CONTROL, IrisO2IdUst.DISP__COSPHI, IrisO2IdUst.MODE_DINDOUT);
            // s_SAMPL_FREQ is a list of four values, 0..3. It is the highest id, so its slot is
            // the table's last.
            Fill(3, 4, IrisO2IdUst.s_SAMPL_FREQ);
            // parity is a three-entry list, 0..2, next to stopbits in group 4.
            Fill(2, 4, IrisO2IdUst.IRISO2_ID_SET_parity);
            // DISP_DIMENSION_I1_B gets 0..2 with TypeUst 0, unlike the lists, which use 4.
            Fill(2, 0, IrisO2IdUst.DISP_DIMENSION_I1_B);
            // The colours are lists, as their IRIS-O twins (IrisNinjaUst): 0 yellow, 1 green, 2 red.
            IrisO2IdUst[] colours = { IrisO2IdUst.DISP_MIN_RANGE_I_NOT_ALARM, IrisO2IdUst.DISP_MAX_RANGE_I_NOT_ALARM,
                IrisO2IdUst.DISP_MIN_RANGE_I_WARN, IrisO2IdUst.DISP_MAX_RANGE_I_WARN, IrisO2IdUst.DISP_MIN_RANGE_I_ALARM,
                IrisO2IdUst.DISP_MAX_RANGE_I_ALARM, IrisO2IdUst.DISP_MIN_RANGE_U_NOT_ALARM, IrisO2IdUst.DISP_MAX_RANGE_U_NOT_ALARM };
            // Must run before the loop below. Until Fill places them, these slots are null, and
            // setting ParamForCB on them would throw NullReferenceException.
            Fill(2, 4, colours);
            // Gives each of the eight its own new array, so a later change to one list leaves the
            // others as they are.
            foreach (IrisO2IdUst id in colours)
                AddrToUst[(int)id].ParamForCB = new[] { "Жёлтый", "Зелёный", "Красный" };
            // i_stp1/2 and u_stp1..4 get 0..100 with TypeUst 0.
            Fill(100, 0, IrisO2IdUst.IRISO2_ID_SET_i_stp1, IrisO2IdUst.IRISO2_ID_SET_i_stp2, IrisO2IdUst.IRISO2_ID_SET_u_stp1,
                IrisO2IdUst.IRISO2_ID_SET_u_stp2, IrisO2IdUst.IRISO2_ID_SET_u_stp3, IrisO2IdUst.IRISO2_ID_SET_u_stp4);
            // Every other identifier that the groups and pages name without an explicit line gets
            // the full unsigned 16-bit range 0..65535 and TypeUst 0.
            Fill(65535, 0, IrisO2IdUst.IRISO2_ID_SET_d_c, IrisO2IdUst.IRISO2_ID_SET_chAd, IrisO2IdUst.IRISO2_ID_SET_asduAd,
                IrisO2IdUst.IRISO2_ID_SET_chL, IrisO2IdUst.IRISO2_ID_SET_asduL, IrisO2IdUst.IRISO2_ID_SET_cotL, IrisO2IdUst.IRISO2_ID_SET_ioaL,
                IrisO2IdUst.IRISO2_ID_SET_acceptTimeout, IrisO2IdUst.IRISO2_ID_SET_repeatTimeout, IrisO2IdUst.IRISO2_ID_SET_linkTimeout,
                IrisO2IdUst.IRISO2_ID_SET_db_power, IrisO2IdUst.IRISO2_ID_SET_101_AOS_type, IrisO2IdUst.IRISO2_ID_SET_101_backgroundPeriodSec,
                IrisO2IdUst.IRISO2_ID_SET_101_timesyncPeriodMin, IrisO2IdUst.IRISO2_ID_SET_SYS_doutCount,
                IrisO2IdUst.IRISO2_ID_SET_bg_i1, IrisO2IdUst.IRISO2_ID_SET_bg_i2,
                IrisO2IdUst.IRISO2_ID_SET_db_i_rel, IrisO2IdUst.IRISO2_ID_SET_db_u_rel, IrisO2IdUst.IRISO2_ID_SET_db_f_rel,
                IrisO2IdUst.BOARD_SOGL_ANALOG_OUTPUT_I, IrisO2IdUst.DISP_RES_1, IrisO2IdUst.DISP_RES_2, IrisO2IdUst.DISP_RES_3, IrisO2IdUst.DISP_RES_4,
                IrisO2IdUst.DISP_MIN_RANGE_U_WARN, IrisO2IdUst.DISP_MAX_RANGE_U_WARN, IrisO2IdUst.DISP_MIN_RANGE_U_ALARM, IrisO2IdUst.DISP_MAX_RANGE_U_ALARM,
                IrisO2IdUst.SET_SCHEM, IrisO2IdUst.DValue, IrisO2IdUst.N2, IrisO2IdUst.ALR_L, IrisO2IdUst.KALR_L, IrisO2IdUst.TZAD_L,
                IrisO2IdUst.KOUT_L1, IrisO2IdUst.KOUT_L2, IrisO2IdUst.KIN_FA_R1, IrisO2IdUst.KIN_FA_R2, IrisO2IdUst.ALR_H, IrisO2IdUst.KALR_H,
                IrisO2IdUst.TZAD_H, IrisO2IdUst.KOUT_H1, (IrisO2IdUst)110, (IrisO2IdUst)111, IrisO2IdUst.KOUT_H2, IrisO2IdUst.KIN_FA_V1,
                IrisO2IdUst.KIN_FA_V2, IrisO2IdUst.Y1, IrisO2IdUst.X1, IrisO2IdUst.Y2, IrisO2IdUst.X2, IrisO2IdUst.Y3, IrisO2IdUst.X3,
                IrisO2IdUst.KTH, IrisO2IdUst.FACTORYNAME_MODULE);

            #endregion

        }

        /// <summary>
        /// Places each given identifier at its own pair of registers, 0x600 + 2 * id, with range
        /// 0..max, step and divider 1 and the given type, replacing whatever the slot held. For an
        /// id of 3 the entry takes 0x606 and 0x607, so consecutive ids never share a register. The
        /// address fits a ushort for ids up to 31999.
        /// </summary>
        private static void Fill(double max, int typeUst, params IrisO2IdUst[] ids)
        {
            // A new SettingsNew is built on every call, so an identifier passed to Fill twice
            // keeps only the last call's max and type.
            foreach (IrisO2IdUst id in ids)
                AddrToUst[(int)id] = new SettingsNew((ushort)(0x600 + 2 * (int)id), 0, max, 1, 1) { TypeUst = typeUst };
        }


        #endregion
    }
}
}
