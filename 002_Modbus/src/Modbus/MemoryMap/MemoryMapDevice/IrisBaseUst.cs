namespace Modbus.MemoryMap
{
    public static partial class MemoryMapDevice
    {
        #region IRIS-96 setting ids
        // Ids the IRIS-96 view models name. Those the family's files also give as numbers keep
        // them (M3: 4, 13, 14, 16..27, 37..58, 137, 240; M5: 32, 33, 36, 228; M6: 3, 99..101,
        // 114..136, 229, 241, 243..252; M7: 28..30; the six DI bindings next to the DO resets 104..107,
        // in the order GetMaximetersSetting hands them over; the counter log switch 0x101 PcLogModelView
        // reads). The others take free ids.
        public const int SETTING_TIME_BT_MIN = 3, SETTING_TIME2 = 4, SETTING_TN = 13, SETTING_TT = 14;
        public const int SETTING_U1N = 16, SETTING_U2N = 17, SETTING_U2N_DOP = 18, SETTING_I1N = 19, SETTING_I2N = 20;
        public const int SETTING_MODE_VIEW = 22, SETTING_POS_SEP = 23, SETTING_FREQ_SETTING = 24, SETTING_MUL_M = 25,
            SETTING_MUL_K = 26, SETTING_AVTO_DEL = 27, SETTING_TCOMP = 28, SETTING_SEC_SIGN = 29, SETTING_ADC_COMP = 30;
        public const int SETTING_FLAGS_POS_OSC = 32, SETTING_DISCRET_OSCIL = 33, SETTING_LIST_CHANNELS = 36,
            SETTING_OSCIL_DURATION = 228, SETTING_OSCIL_MAX_COUNT = 34, SETTING_PRESENCE_OSCIL = 35;
        public const int SETTING_DSP = 37, SETTING_LIM_U_NULL = 38, SETTING_PERIOD_UPDATE = 39, SETTING_HYST_U = 40,
            SETTING_BRIGHT = 41, SETTING_PERIOD_AVER = 42, SETTING_COLOR_MODE = 43, SETTING_COLOR_DIODS = 44;
        public const int SETTING_COLOR_I1 = 45, SETTING_COLOR_I2 = 46, SETTING_COLOR_I3 = 47, SETTING_COLOR_U1 = 48,
            SETTING_COLOR_U2 = 49, SETTING_COLOR_U3 = 50, SETTING_COLOR_U4 = 51, SETTING_COLOR_U5 = 52;
        public const int SETTING_GARAN_I1 = 53, SETTING_GARAN_I2 = 54, SETTING_GARAN_U1 = 55, SETTING_GARAN_U2 = 56,
            SETTING_GARAN_U3 = 57, SETTING_GARAN_U4 = 58;
        public const int SETTING_SEC_IP_101_0 = 96, SETTING_SEC_IP_101_1 = 97, SETTING_SEC_IP_101_2 = 98,
            SETTING_ALGORITM = 99, SETTING_INDICATION_MODULE = 100, SETTING_INDICATION_CLIENT_MODBUS_ADDRESS = 101;
        public const int SETTING_OSCIL_START_MAT_DISCRETE_INPUT = 102, SETTING_OSCIL_MAXIMETR_RESET = 103;
        public const int SETTING_MODBUS_ADDR = 114, SETTING_MODBUS_BAUD = 115, SETTING_MODBUS_PARITY = 116, SETTING_MODBUS_STOPBITS = 117;
        public const int SETTING_101_CH_ADDR = 118, SETTING_101_ASDU_ADDR = 119, SETTING_101_CH_LEN = 120, SETTING_101_ASDU_LEN = 121,
            SETTING_101_COT_LEN = 122, SETTING_101_IOA_LEN = 123, SETTING_101_T0 = 124, SETTING_101_T1 = 125,
            SETTING_101_USING_ACK = 126, SETTING_101_T2 = 127, SETTING_101_USING_SPON = 128;
        public const int SETTING_101_DELTA_I = 129, SETTING_101_DELTA_U = 130, SETTING_101_DELTA_F = 131,
            SETTING_101_DELTA_P = 132, SETTING_101_DELTA_COSFI = 133;
        public const int SETTING_REZERV_T0 = 134, SETTING_REZERV_T1 = 135, SETTING_REZERV_T2 = 136, SETTING_MASK_I_INV = 137;
        // The oscillogram trigger thresholds M5 writes, by the trigger IdPo pairs each with (Ia_b the
        // Imax of bit 0, Ua_b the Umax of bit 3, ...).
        public const int SETTING_POLARITY_PO_I_MAX = 108, SETTING_POLARITY_PO_U_MAX = 111, SETTING_POLARITY_PO_I_MIN = 110,
            SETTING_POLARITY_PO_U_MIN = 112, SETTING_POLARITY_PO_F_MAX = 157, SETTING_POLARITY_PO_F_MIN = 158,
            SETTING_POLARITY_PO_COSFI_MIN = 159, SETTING_POLARITY_PO_I_MAX_1 = 109, SETTING_POLARITY_PO_I_MAX_2 = 154,
            SETTING_POLARITY_PO_I_MIN_1 = 160, SETTING_POLARITY_PO_I_MIN_2 = 161, SETTING_POLARITY_PO_U_MAX_1 = 113,
            SETTING_POLARITY_PO_U_MAX_2 = 156, SETTING_POLARITY_PO_U_MIN_1 = 162, SETTING_POLARITY_PO_I_2_MAX = 238;
        public const int SETTING_IND_BRIGHT = 226, SETTING_LOG_PC_DIAG = 0x101, SETTING_BT_OFF = 229, SETTING_MENU_AUTO_ROLL = 240,
            SETTING_101_FLAG_CLEAR = 241;
        public const int SETTING_101_DELTA_I_RELATIVE = 243, SETTING_101_DELTA_U_RELATIVE = 244, SETTING_101_DELTA_F_RELATIVE = 245,
            SETTING_101_DELTA_P_RELATIVE = 246, SETTING_101_DELTA_COSFI_RELATIVE = 247, SETTING_101_DELTA_I_RELATIVE_FLAG = 248,
            SETTING_101_DELTA_U_RELATIVE_FLAG = 249, SETTING_101_DELTA_F_RELATIVE_FLAG = 250,
            SETTING_101_DELTA_P_RELATIVE_FLAG = 251, SETTING_101_DELTA_COSFI_RELATIVE_FLAG = 252;
        public const int SETTING_RUZUAK = 253, SETTING_PRIMARY_SECONDARY = 254, SETTING_PRESENCE_INTERFACE = 255,
            SETTING_DEVICE_DISCRETE_INPUT_COUNT = 256, SETTING_DEVICE_MEASURE_OUTPUT_COUNT = 227, SETTING_DEVICE_POWER = 258,
            SETTING_DEVICE_TYPE_SIZE = 259, SETTING_DEVFUNC_TYPE = 5;
        #endregion

        /// <summary>
        /// Places of the IRIS-96 measurements in its measurement buffers (GetAOSPrimary/Secondary),
        /// as M5_OscillModelView_IrisBase reads them: 17, 18, 20 the phase currents, 19 the computed
        /// one, 21..23 the phase and 24..26 the line voltages, 27 3U0, 28 3I0, 34 f, 39..41 P, Q, S,
        /// 42 cos φ, 56 I2, 57 U2. The names are M2's: it reads 3U0 through _U2 and U2 through _U0,
        /// as 3I0 through _Ic and I2 through _I0.
        /// </summary>
        public enum IdIrisBaseReadSign
        {
            IdIrisBaseReadSign_current_value_Ip = 17,
            IdIrisBaseReadSign_current_value_Iq = 18,
            IdIrisBaseReadSign_current_value_Ia = 19,
            IdIrisBaseReadSign_current_value_Ib = 20,
            IdIrisBaseReadSign_current_value_uAB = 21,
            IdIrisBaseReadSign_current_value_uBC = 22,
            IdIrisBaseReadSign_current_value_uca = 23,
            IdIrisBaseReadSign_current_value_Ua = 24,
            IdIrisBaseReadSign_current_value_Ub = 25,
            IdIrisBaseReadSign_current_value_Uc = 26,
            IdIrisBaseReadSign_current_value_U2 = 27,
            IdIrisBaseReadSign_current_value_Ic = 28,
            IdIrisBaseReadSignCurrent_value_P = 39,
            IdIrisBaseReadSignCurrent_value_Q = 40,
            IdIrisBaseReadSignCurrent_value_S = 41,
            IdIrisBaseReadSign_current_value_I0 = 56,
            IdIrisBaseReadSign_current_value_U0 = 57,
        }

        /// <summary>
        /// Settings of the IRIS-96 (260 ids and the Bluetooth name after them, which ids 96..98 also are).
        /// Where the values come from: the ids from the family's view models (above); U1n, U2n, I1n,
        /// I2n and the display mode as in IvaUst, whose quick-settings addresses the device list
        /// already uses; the password is id 21 (the page writes it there), the DI bindings are bit
        /// masks. The code gives nothing more: every other setting takes one register's range, step
        /// and divider 1, and the registers at 0x300 + 2 * id; ids 104..106, whose place the
        /// Bluetooth name (976) takes, sit after the table, at 0x300 + 2 * (id + 160).
        /// </summary>
        public static class IrisBaseUst
        {
            public const int COUNT = 260;
            public static int[] FastSettings = { SETTING_U1N, SETTING_U2N, SETTING_I1N, SETTING_I2N, SETTING_MODE_VIEW, COUNT, COUNT + 1, COUNT + 2 };

            /// <summary>The trigger thresholds, then the settings of each output's triggers (M4).</summary>
            public static int[] s_pSETTINGS_PO_DWORDLEN = Range(108, 6, 146, 28);
            public static int[] s_pSETTINGS_PO_DOS_DWORDLEN = Range(174, 52);

            private static SettingsNew[] AddrToUst;

            public static SettingsNew GetSetting(int id)
            {
                return AddrToUst[id];
            }

            /// <summary>Returns the table itself, indexed by id.</summary>
            public static SettingsNew[] GetSettings()
            {
                return AddrToUst;
            }

            private static int[] Range(params int[] firstAndCount)
            {
                var ids = new System.Collections.Generic.List<int>();
                for (int i = 0; i < firstAndCount.Length; i += 2)
                    for (int k = 0; k < firstAndCount[i + 1]; k++)
                        ids.Add(firstAndCount[i] + k);
                return ids.ToArray();
            }

            private static ushort Addr(int id)
            {
                return (ushort)(0x300 + 2 * (id >= 104 && id <= 106 ? id + 160 : id));
            }

            static IrisBaseUst()
            {
                AddrToUst = new SettingsNew[COUNT + 3];
                for (int id = 0; id < COUNT; id++)
                    AddrToUst[id] = new SettingsNew(Addr(id), 0, 65535, 1, 1);

                AddrToUst[SETTING_U1N] = new SettingsNew(Addr(SETTING_U1N), 1, 750000, 1, 100) { byteSize = 4 }; // # U1n
                AddrToUst[SETTING_U2N].Max = 1; // # U2n: 0 = 100 В, 1 = 400 В
                AddrToUst[SETTING_I1N] = new SettingsNew(Addr(SETTING_I1N), 1, 40000, 1, 1); // # I1n
                AddrToUst[SETTING_I2N].Max = 1; // # I2n: 0 = 5 А, 1 = 1 А
                AddrToUst[SETTING_LOG_PC_DIAG] = new SettingsNew(Addr(SETTING_LOG_PC_DIAG), 0, 1, 1, 1) { TypeUst = 1 }; // # counter log on
                // The Bluetooth name, in text order; InitValueUst reads it as 96..98.
                for (int i = 0; i < 3; i++)
                    AddrToUst[SETTING_SEC_IP_101_0 + i] = AddrToUst[COUNT + i] = new SettingsNew((ushort)(976 + 2 * i), int.MinValue, int.MaxValue, 1, 1) { byteSize = 4, TypeUst = 3 };
            }
        }
    }
}
