/*
 * Names ids for the IRIS-120. AddrIndex.Iris120 gives slots in the 476-entry setting table that
 * Iris120Ust builds. The MemoryMapDevice enums give indices into the measurement float blocks, bit
 * numbers of the trigger word and per-output setting slots. Nothing here holds state: each value
 * is only a number that other code passes to Iris120Ust.GetSetting, indexes a block with or shifts
 * a bit by. The Iris120Ust constructor fills none of the AddrIndex.Iris120 ids specially, so each
 * one resolves to the default entry: 4 bytes at 0x800 + 2 * id, any int, step and divider 1.
 */
namespace Modbus.MemoryMap
{
    /// <summary>
    /// Setting ids of the IRIS-120 communication settings, as Iris120ModelView.UstToUi reads each
    /// of them from its slot of the settings array.
    /// </summary>
    public static partial class AddrIndex
    {
        /// <summary>
        /// Every value is below 476, so each one indexes inside Iris120Ust's table.
        /// ETH_WRITE_DISABLED, the highest at 387, maps to register 0x800 + 774 = 0xB06.
        /// </summary>
        public enum Iris120
        {
            /// <summary>
            /// Ids are not consecutive across groups, so each new member must be given its value
            /// explicitly; a member left without one would take the previous member's value plus
            /// one.
            /// </summary>
            TimeBtOff = 3,
            RS485_1_PROTOCOL = 95,
            IndicationModule = 96,
            IndicationClientModbusAddr = 97,
            COM_DEVICE_ADDR = 110,
            RS485_1_COM_SPEED = 111,
            RS485_1_COM_PARITY = 112,
            RS485_1_STOP_BITS = 113,
            RS485_1_CH_ADDR = 114,
            RS485_1_ASDU_ADDR = 115,
            RS485_1_GETBLOCK_TIMEOUT_MIN = 116,
            RS485_1_ASDU_LEN = 117,
            RS485_1_COT_LEN = 118,
            RS485_1_IOA_LEN = 119,
            RS485_1_WAIT_TIMEOUT_SEC = 120,
            RS485_1_REPEAT_TIMEOUT_SEC = 121,
            RS485_1_UseSingleCharACK = 122,
            RS485_1_LINK_TIMEOUT_SEC = 123,
            RS485_1_USE_SPONTANEOUS = 124,
            RS485_1_DB_I = 125,
            RS485_1_DB_U = 126,
            RS485_1_DB_F = 127,
            RS485_1_DB_P = 128,
            RS485_1_DB_COSFI = 129,
            RS485_1_101_TYPE = 130,
            RS485_1_BG_PERIOD_SYNCH = 131,
            RS485_1_TIME_SYNCH = 132,
            /// <summary>
            /// The BP_ETH block runs without gaps from 133 to 163, directly after the RS485_1 run
            /// of 110..132.
            /// </summary>
            BP_ETH_TYPEPROTOCOL = 133,
            BP_ETH_CH_ADDR = 134,
            BP_ETH_ASDU_ADDR = 135,
            BP_ETH_GETBLOCK_TIMEOUT_MIN = 136,
            BP_ETH_ASDU_LEN = 137,
            BP_ETH_COT_LEN = 138,
            BP_ETH_IOC_LEN = 139,
            BP_ETH_WAIT_TIMEOUT_SEC = 140,
            BP_ETH_REPEAT_TIMEOUT_SEC = 141,
            BP_ETH_UseSingleCharACK = 142,
            BP_ETH_LINK_TIMEOUT_SEC = 143,
            BP_ETH_USE_SPONTANEOUS = 144,
            BP_ETH_DB_I = 145,
            BP_ETH_DB_U = 146,
            BP_ETH_DB_F = 147,
            BP_ETH_DB_P = 148,
            BP_ETH_DB_COSFI = 149,
            BP_ETH_DB_I_REL = 150,
            BP_ETH_DB_U_REL = 151,
            BP_ETH_DB_F_REL = 152,
            BP_ETH_DB_P_REL = 153,
            BP_ETH_DB_COSFI_10_REL = 154,
            BP_ETH_DB_I_REL_FLAG = 155,
            BP_ETH_DB_U_REL_FLAG = 156,
            BP_ETH_DB_F_REL_FLAG = 157,
            BP_ETH_DB_P_REL_FLAG = 158,
            BP_ETH_DB_COSFI_10_REL_FLAG = 159,
            BP_ETH_BG_PERIOD_SYNCH = 160,
            BP_ETH_TIME_SYNCH = 161,
            BP_ETH_ClearBufFlag = 162,
            BP_ETH_101_TYPE = 163,
            BtOff = 278,
            RS485_1_ClearBufFlag = 287,
            /// <summary>
            /// Id 288, between RS485_1_ClearBufFlag and this member, is Iris120Ust's
            /// SETTINGS_L3IAB_PO1 slot, so it has no name here.
            /// </summary>
            RS485_1_DB_I_REL = 289,
            RS485_1_DB_U_REL = 290,
            RS485_1_DB_F_REL = 291,
            RS485_1_DB_P_REL = 292,
            RS485_1_DB_COSFI_10 = 293,
            RS485_1_DB_I_REL_FLAG = 294,
            RS485_1_DB_U_REL_FLAG = 295,
            RS485_1_DB_F_REL_FLAG = 296,
            RS485_1_DB_P_REL_FLAG = 297,
            RS485_1_DB_COSFI_10_REL_FLAG = 298,
            ETH_TIMEZONE = 323,
            ETH_SNTP_ENABLED = 324,
            /// <summary>
            /// As with every id here, this is a 4-byte setting; 325 is read at 0x800 + 650 = 0xA8A.
            /// </summary>
            ETH_SNTP_IP = 325,
            ETH_SNTP_IP_PORT = 326,
            ETH_P104_ENABLED = 327,
            ETH_MMS_ENABLED = 328,
            ETH_P104_IP = 329,
            ETH_P104_IP_MASK = 330,
            ETH_P104_IP_GATEWAY = 331,
            ETH_P104_IP_PORT = 332,
            ETH_P104_ASDU_ADDR = 333,
            ETH_P104_WAIT_TIMEOUT_SEC = 334,
            ETH_P104_REPEAT_TIMEOUT_SEC = 335,
            ETH_P104_LINK_TIMEOUT_SEC = 336,
            ETH_P104_USE_SPONTANEOUS = 337,
            ETH_P104_DB_I = 338,
            ETH_P104_DB_U = 339,
            ETH_P104_DB_F = 340,
            ETH_P104_DB_P = 341,
            ETH_P104_DB_COSFI = 342,
            ETH_P104_DB_I_REL = 343,
            ETH_P104_DB_U_REL = 344,
            ETH_P104_DB_F_REL = 345,
            ETH_P104_DB_P_REL = 346,
            ETH_P104_DB_COSFI_10_REL = 347,
            ETH_P104_DB_I_REL_FLAG = 348,
            ETH_P104_DB_U_REL_FLAG = 349,
            ETH_P104_DB_F_REL_FLAG = 350,
            ETH_P104_DB_P_REL_FLAG = 351,
            ETH_P104_DB_COSFI_10_REL_FLAG = 352,
            ETH_P104_BG_PERIOD_SYNCH = 353,
            ETH_ClearBufFlag = 355,
            ETH_P104_UseTimezone = 356,
            ETH_P104_T0 = 357,
            ETH_P104_T1 = 358,
            ETH_P104_T2 = 359,
            ETH_P104_T3 = 360,
            ETH_P104_K = 361,
            ETH_P104_W = 362,
            ETH_P104_101_TYPE = 363,
            BP_ETH_MBADDR = 366,
            BP_ETH_MBSPEED = 367,
            BP_ETH_MBPARITY = 368,
            BP_ETH_MBSTOP = 369,
            ETH_SNTP_PERIOD_SEC = 371,
            ETH_MMS_IP_PORT = 374,
            ETH_DHCP_enabled = 378,
            ETH_DHCP2_enabled = 379,
            ETH_SNTP2_ENABLED = 380,
            ETH_SNTP2_IP = 381,
            ETH_SNTP2_IP_PORT = 382,
            ETH_P104_IP2 = 383,
            ETH_P104_IP_MASK2 = 384,
            ETH_P104_IP_GATEWAY2 = 385,
            REDUNDANCY = 386,
            ETH_WRITE_DISABLED = 387,
        }
    }

    public static partial class MemoryMapDevice
    {
        /// <summary>
        /// Measurements of the IRIS-120 in the float blocks of GetAOSPrimary/GetAOSSecondary, at the
        /// indices M5_OscillModelView_Iris120 reads them from (Ia 17 .. U2 57).
        /// </summary>
        public enum IdIris120ReadSign
        {
            /// <summary>
            /// Indices 29..33, 35..38 and 43..55 of the block have no name in this enum;
            /// IdCashIris120 names 35 and 37.
            /// </summary>
            IRIS120_MI_ID_RTM_STATE_I_A_BEL = 17, IRIS120_MI_ID_RTM_STATE_I_B_BEL = 18, IRIS120_MI_ID_RTM_STATE_I_b = 19,
            IRIS120_MI_ID_RTM_STATE_I_C_BEL = 20, IRIS120_MI_ID_RTM_STATE_AV_BEL = 21, IRIS120_MI_ID_RTM_STATE_BV_BEL = 22,
            IRIS120_MI_ID_RTM_STATE_CV_BEL = 23, IRIS120_MI_ID_RTM_STATE_U_AB_BEL = 24, IRIS120_MI_ID_RTM_STATE_U_BC_BEL = 25,
            IRIS120_MI_ID_RTM_STATE_U_CA_BEL = 26, IRIS120_MI_ID_RTM_STATE_V0_BEL = 27, IRIS120_MI_ID_RTM_STATE_I0_BEL = 28,
            IRIS120_MI_ID_RTM_STATE_FREQ_BEL = 34, IRIS120_MI_ID_RTM_STATE_PV = 39, IRIS120_MI_ID_RTM_STATE_QV = 40,
            IRIS120_MI_ID_RTM_STATE_SV = 41, IRIS120_MI_ID_RTM_STATE_COS = 42, IRIS120_MI_ID_RTM_STATE_OP2 = 56,
            IRIS120_MI_ID_RTM_STATE_POL2 = 57,
        }

        /// <summary>The same float blocks as the DO view model reads them, with the cosines of phases A and C.</summary>
        public enum IdCashIris120
        {
            /// <summary>
            /// Uses the same indices as IdIris120ReadSign except 19, and adds 35 and 37 for the
            /// cosines.
            /// </summary>
            ID_I_A = 17, ID_I_B = 18, ID_I_C = 20, ID_U_A = 21, ID_U_B = 22, ID_U_C = 23, ID_U_AB = 24, ID_U_BC = 25,
            /// <summary>
            /// ID_Bevel_F, ID_Var_F and ID_Vol_F are 39, 40 and 41, listed out of order; 41 is the
            /// same index as IRIS120_MI_ID_RTM_STATE_SV.
            /// </summary>
            ID_U_CA = 26, ID_3U_0 = 27, ID_3I_0 = 28, ID_F = 34, ID_Cos_A = 35, ID_Cos_C = 37, ID_Vol_F = 41,
            ID_Var_F = 40, ID_Bevel_F = 39, ID_Cos_F = 42, ID_I_2 = 56, ID_U_2 = 57,
        }

        /// <summary>
        /// Bits of the IRIS-120 triggers (ПО) in the PO word: 0..20 as the DO and oscillogram view models
        /// number their rows (the *_PO names are the DO model's names of the same bits), the
        /// oscillograph-only triggers after them.
        /// </summary>
        public enum IdPoIris120
        {
            /// <summary>
            /// Members take consecutive values from IMax = 0, so IMax..FMin are bits 0..20. For
            /// example, PMax is 9 here, not the 15 that Pmax has in IdPoIrisDin. Inserting a member
            /// here shifts every later bit.
            /// </summary>
            IMax = 0, IMin, I0Max, UMax, UMin, U0Max, I2Max, U2Max, dI_MAX_PO, PMax, PMin, QMax, QMin, SMax, SMin, CosFi,
            dI2_MAX_PO, d3I0_MAX_PO, dU_MAX_PO, FMax, FMin,
            /// <summary>
            /// The oscillograph-only triggers continue the count: a1_IStMax_ is 21 and
            /// Balance_on_output is 41.
            /// </summary>
            a1_IStMax_, a1_IS2_A1_, a1_3U0_, a1_Fmin_, a1_Fmax_, a1_ROCOF_, a1_DeltaI_, a1_DeltaU_, a1_Umin_, a1_Umax_,
            a1_dU_, a1_dF_, a1_dFdt_, a1_I2_A1_perc_, PQ_U_Penalty_on, Reverse_active_energy_Wr, Direct_active_energy_Wd,
            Clear_Wr, Clear_Wd, Balance_on_input, Balance_on_output,
            /// <summary>
            /// These aliases add no new bits. Because two names share each value, Enum.ToString on
            /// such a value may return either name, so compare values rather than names.
            /// </summary>
            I_MAX_PO = IMax, I_MIN_PO = IMin, I0_MAX_PO = I0Max, U_MAX_PO = UMax, U_MIN_PO = UMin, U0_MAX_PO = U0Max,
            I2_MAX_PO = I2Max, U2_MAX_PO = U2Max, P_MAX_PO = PMax, P_MIN_PO = PMin, Q_MAX_PO = QMax, Q_MIN_PO = QMin,
            S_MAX_PO = SMax, S_MIN_PO = SMin, COS_MIN = CosFi, F_MAX_PO = FMax, F_MIN_PO = FMin,
        }

        /// <summary>Ids of the per-output settings, the same slots as Iris120Ust's SETTINGS_* names.</summary>
        public enum IdUstIris120
        {
            /// <summary>
            /// Each value is the Iris120Ust constant 199 + 10 * (n - 1) plus the setting's place in
            /// the output's ten. DOINV is sixth from 0, so for output 3 it is 199 + 20 + 6 = 225.
            /// Only 7 of the 10 per-output settings are named; the POFLAGS_DO, POFLAGSKO and
            /// PQU_CONTROL ones are left out.
            /// </summary>
            ID_DOLOG1 = Iris120Ust.SETTINGS_DOLOG1, ID_DOLOG2 = Iris120Ust.SETTINGS_DOLOG2, ID_DOLOG3 = Iris120Ust.SETTINGS_DOLOG3, ID_DOLOG4 = Iris120Ust.SETTINGS_DOLOG4,
            ID_DOTTYPE1 = Iris120Ust.SETTINGS_DOTTYPE1, ID_DOTTYPE2 = Iris120Ust.SETTINGS_DOTTYPE2, ID_DOTTYPE3 = Iris120Ust.SETTINGS_DOTTYPE3, ID_DOTTYPE4 = Iris120Ust.SETTINGS_DOTTYPE4,
            ID_DORTYPE1 = Iris120Ust.SETTINGS_DORTYPE1, ID_DORTYPE2 = Iris120Ust.SETTINGS_DORTYPE2, ID_DORTYPE3 = Iris120Ust.SETTINGS_DORTYPE3, ID_DORTYPE4 = Iris120Ust.SETTINGS_DORTYPE4,
            ID_DOT_TIME1 = Iris120Ust.SETTINGS_DOT_TIME1, ID_DOT_TIME2 = Iris120Ust.SETTINGS_DOT_TIME2, ID_DOT_TIME3 = Iris120Ust.SETTINGS_DOT_TIME3, ID_DOT_TIME4 = Iris120Ust.SETTINGS_DOT_TIME4,
            ID_DOR_TIME1 = Iris120Ust.SETTINGS_DOR_TIME1, ID_DOR_TIME2 = Iris120Ust.SETTINGS_DOR_TIME2, ID_DOR_TIME3 = Iris120Ust.SETTINGS_DOR_TIME3, ID_DOR_TIME4 = Iris120Ust.SETTINGS_DOR_TIME4,
            ID_DOINV1 = Iris120Ust.SETTINGS_DOINV1, ID_DOINV2 = Iris120Ust.SETTINGS_DOINV2, ID_DOINV3 = Iris120Ust.SETTINGS_DOINV3, ID_DOINV4 = Iris120Ust.SETTINGS_DOINV4,
            ID_DORESETMASK1 = Iris120Ust.SETTINGS_DORESETMASK1, ID_DORESETMASK2 = Iris120Ust.SETTINGS_DORESETMASK2, ID_DORESETMASK3 = Iris120Ust.SETTINGS_DORESETMASK3, ID_DORESETMASK4 = Iris120Ust.SETTINGS_DORESETMASK4,
            /// <summary>
            /// 473 follows the DI flags 465..468 and their inversions 469..472, inside the
            /// 476-entry table. No Thresholds call or explicit entry covers it, so it resolves to
            /// the default 4-byte setting at 0x800 + 946 = 0xBB2.
            /// </summary>
            ID_TN_ORDER1 = 473,
        }
    }
}
