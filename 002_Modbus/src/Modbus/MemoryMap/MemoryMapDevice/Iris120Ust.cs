namespace Modbus.MemoryMap
{
public static partial class MemoryMapDevice
{
    /// <summary>
    /// Settings of the IRIS-120, 476 slots indexed by id as Iris120ModelView's settings array.
    /// Where the values come from: the ids from FastSettingsModelView and the family's model views; U1n
    /// is kept in hundredths of a volt and takes 4 bytes (Base_M3_SettingsModelView: 10000 is 100,00 В,
    /// 600000 is 6000 В), I1n in amperes; U2n and I2n are codes (M1_Data: 0 = 100 В / 5 А, 1 = 400 В /
    /// 1 А), Tn too (UstTn: 0 line, 1 phase); a ViewsEnabled of 0 is shown as 1; the name is three ints
    /// of four CP866 characters in the registers the device list writes it to (976). The ids of the
    /// communication settings are those UstToUi reads them from (AddrIndex.Iris120); the code names no
    /// slot for the per-output and trigger settings (SETTINGS_*), so they take slots no code names (not
    /// those of the oscillograph's triggers, M5_OscillModelView_Iris120: 104..109, 181..198, 254, 259).
    /// The code gives nothing more: the limits of U1n and I1n are those of the primary values of the O2
    /// map (1..750000 В, 1..40000 А), the display mode and views take one register's range; these
    /// quick settings have the two registers at 0x300 + 2 * id. Every other setting is a 4-byte value
    /// at 0x800 + 2 * id (clear of the name at 976), any 32 bits (so an IP address too, and a slot a
    /// settings file leaves out loads as the middle of its range, 0), step and divider 1; the trigger thresholds
    /// take their own divider and range (below).
    /// </summary>
    public static class Iris120Ust {
        public static int[] FastSettings;

        // Per output n (1..4): 10 settings from 199 + 10 * (n - 1).
        public const int SETTINGS_DOLOG1 = 199, SETTINGS_DOTTYPE1 = 200, SETTINGS_DORTYPE1 = 201, SETTINGS_DOT_TIME1 = 202, SETTINGS_DOR_TIME1 = 203,
            SETTINGS_POFLAGS_DO1 = 204, SETTINGS_DOINV1 = 205, SETTINGS_DORESETMASK1 = 206, SETTINGS_POFLAGSKO1 = 207, SETTINGS_PQU_CONTROL_DO1 = 208;
        public const int SETTINGS_DOLOG2 = 209, SETTINGS_DOTTYPE2 = 210, SETTINGS_DORTYPE2 = 211, SETTINGS_DOT_TIME2 = 212, SETTINGS_DOR_TIME2 = 213,
            SETTINGS_POFLAGS_DO2 = 214, SETTINGS_DOINV2 = 215, SETTINGS_DORESETMASK2 = 216, SETTINGS_POFLAGSKO2 = 217, SETTINGS_PQU_CONTROL_DO2 = 218;
        public const int SETTINGS_DOLOG3 = 219, SETTINGS_DOTTYPE3 = 220, SETTINGS_DORTYPE3 = 221, SETTINGS_DOT_TIME3 = 222, SETTINGS_DOR_TIME3 = 223,
            SETTINGS_POFLAGS_DO3 = 224, SETTINGS_DOINV3 = 225, SETTINGS_DORESETMASK3 = 226, SETTINGS_POFLAGSKO3 = 227, SETTINGS_PQU_CONTROL_DO3 = 228;
        public const int SETTINGS_DOLOG4 = 229, SETTINGS_DOTTYPE4 = 230, SETTINGS_DORTYPE4 = 231, SETTINGS_DOT_TIME4 = 232, SETTINGS_DOR_TIME4 = 233,
            SETTINGS_POFLAGS_DO4 = 234, SETTINGS_DOINV4 = 235, SETTINGS_DORESETMASK4 = 236, SETTINGS_POFLAGSKO4 = 237, SETTINGS_PQU_CONTROL_DO4 = 238;
        // The flags of DI n and their inversion are SETTINGS_POFLAGS_DI1 + n - 1 and SETTINGS_POFLAGS_DI1_INVERSION + n - 1; IdUstIris120.ID_TN_ORDER1 follows them, 473.
        public const int SETTINGS_POFLAGS_DI1 = 465, SETTINGS_POFLAGS_DI1_INVERSION = 469;
        // The trigger thresholds of output n (18 each), then the pickup/dead-zone pairs and the telecontrol
        // flags, in the slots no code names, in order: 59..94, 100..103, 169..180, 239..253, 255..258,
        // 260..263, 288, 302, 317..320.
        public const int SETTINGS_IMAX_PO1 = 59, SETTINGS_IMIN_PO1 = 60, SETTINGS_3I0MAX_PO1 = 61, SETTINGS_UMAX_PO1 = 62, SETTINGS_UMIN_PO1 = 63, SETTINGS_3U0MAX_PO1 = 64,
            SETTINGS_I2MAX_PO1 = 65, SETTINGS_U2MAX_PO1 = 66, SETTINGS_P_MAX_PO1 = 67, SETTINGS_P_MIN_PO1 = 68, SETTINGS_Q_MAX_PO1 = 69, SETTINGS_Q_MIN_PO1 = 70,
            SETTINGS_S_MAX_PO1 = 71, SETTINGS_S_MIN_PO1 = 72, SETTINGS_COSMIN_PO1c = 73, SETTINGS_COSMIN_PO1v = 74, SETTINGS_FMAX_PO1 = 75, SETTINGS_FMIN_PO1 = 76;
        public const int SETTINGS_IMAX_PO2 = 77, SETTINGS_IMIN_PO2 = 78, SETTINGS_3I0MAX_PO2 = 79, SETTINGS_UMAX_PO2 = 80, SETTINGS_UMIN_PO2 = 81, SETTINGS_3U0MAX_PO2 = 82,
            SETTINGS_I2MAX_PO2 = 83, SETTINGS_U2MAX_PO2 = 84, SETTINGS_P_MAX_PO2 = 85, SETTINGS_P_MIN_PO2 = 86, SETTINGS_Q_MAX_PO2 = 87, SETTINGS_Q_MIN_PO2 = 88,
            SETTINGS_S_MAX_PO2 = 89, SETTINGS_S_MIN_PO2 = 90, SETTINGS_COSMIN_PO2c = 91, SETTINGS_COSMIN_PO2v = 92, SETTINGS_FMAX_PO2 = 93, SETTINGS_FMIN_PO2 = 94;
        public const int SETTINGS_IMAX_PO3 = 100, SETTINGS_IMIN_PO3 = 101, SETTINGS_3I0MAX_PO3 = 102, SETTINGS_UMAX_PO3 = 103, SETTINGS_UMIN_PO3 = 169, SETTINGS_3U0MAX_PO3 = 170,
            SETTINGS_I2MAX_PO3 = 171, SETTINGS_U2MAX_PO3 = 172, SETTINGS_P_MAX_PO3 = 173, SETTINGS_P_MIN_PO3 = 174, SETTINGS_Q_MAX_PO3 = 175, SETTINGS_Q_MIN_PO3 = 176,
            SETTINGS_S_MAX_PO3 = 177, SETTINGS_S_MIN_PO3 = 178, SETTINGS_COSMIN_PO3c = 179, SETTINGS_COSMIN_PO3v = 180, SETTINGS_FMAX_PO3 = 239, SETTINGS_FMIN_PO3 = 240;
        public const int SETTINGS_IMAX_PO4 = 241, SETTINGS_IMIN_PO4 = 242, SETTINGS_3I0MAX_PO4 = 243, SETTINGS_UMAX_PO4 = 244, SETTINGS_UMIN_PO4 = 245, SETTINGS_3U0MAX_PO4 = 246,
            SETTINGS_I2MAX_PO4 = 247, SETTINGS_U2MAX_PO4 = 248, SETTINGS_P_MAX_PO4 = 249, SETTINGS_P_MIN_PO4 = 250, SETTINGS_Q_MAX_PO4 = 251, SETTINGS_Q_MIN_PO4 = 252,
            SETTINGS_S_MAX_PO4 = 253, SETTINGS_S_MIN_PO4 = 255, SETTINGS_COSMIN_PO4c = 256, SETTINGS_COSMIN_PO4v = 257, SETTINGS_FMAX_PO4 = 258, SETTINGS_FMIN_PO4 = 260;
        public const int SETTINGS_IAB_PO1 = 261, SETTINGS_LAB_PO1 = 262, SETTINGS_3IAB_PO1 = 263, SETTINGS_L3IAB_PO1 = 288,
            SETTINGS_I2AB_PO1 = 302, SETTINGS_L2AB_PO1 = 317, SETTINGS_UAB_PO1 = 318, SETTINGS_LUAB_PO1 = 319, SETTINGS_TUCONTROLSPOFLAGS = 320;

        /// <summary>The trigger settings every output shares, and those of the outputs themselves (GetSettingsArray).</summary>
        public static readonly int[] s_pSETTINGS_PO_DWORDLEN = Range(465, 9, 59, 36, 100, 4, 169, 12, 239, 15, 255, 4, 260, 4, 288, 1, 302, 1, 317, 4);
        public static readonly int[] s_pSETTINGS_PO_DOS_DWORDLEN = Range(199, 40);

        /// <summary>The ids of each (first, count) pair.</summary>
        private static int[] Range(params int[] firstAndCount) {
            var ids = new System.Collections.Generic.List<int>();
            for (int i = 0; i < firstAndCount.Length; i += 2)
                for (int k = 0; k < firstAndCount[i + 1]; k++)
                    ids.Add(firstAndCount[i] + k);
            return ids.ToArray();
        }


        #region Comp Data

        private static SettingsNew[] AddrToUst;

        public static SettingsNew GetSetting(int ivaId) {
            return AddrToUst[ivaId];
        }

        /// <summary>
        /// Returns the table itself, indexed by id.
        /// </summary>
        public static SettingsNew[] GetSettings() {
            return AddrToUst;
        }

        private static ushort Addr(int id) {
            return (ushort)(0x300 + 2 * id);
        }

        static Iris120Ust() {
            #region Быстрый доступ

            // The order of a search's DevData.FastSettings, as the device list reads it.
            FastSettings = new int[] { 16, 17, 19, 20, 22, 279, 13, 299, 300, 301 };

            #endregion

            #region Compile Data

            AddrToUst = new SettingsNew[476];

            AddrToUst[16] = new SettingsNew(Addr(16), 1, 750000, 1, 100) { byteSize = 4 }; // # U1n
            AddrToUst[17] = new SettingsNew(Addr(17), 0, 1, 1, 1); // # U2n
            AddrToUst[19] = new SettingsNew(Addr(19), 1, 40000, 1, 1); // # I1n
            AddrToUst[20] = new SettingsNew(Addr(20), 0, 1, 1, 1); // # I2n
            AddrToUst[22] = new SettingsNew(Addr(22), 0, 65535, 1, 1); // # ModeView120
            AddrToUst[279] = new SettingsNew(Addr(279), 1, 65535, 1, 1); // # ViewsEnabled
            AddrToUst[13] = new SettingsNew(Addr(13), 0, 1, 1, 1); // # Tn
            // The Bluetooth name, in text order.
            AddrToUst[299] = new SettingsNew((ushort)(976 + 0), int.MinValue, int.MaxValue, 1, 1) { byteSize = 4, TypeUst = 3 }; // #
            AddrToUst[300] = new SettingsNew((ushort)(976 + 2), int.MinValue, int.MaxValue, 1, 1) { byteSize = 4, TypeUst = 3 }; // #
            AddrToUst[301] = new SettingsNew((ushort)(976 + 4), int.MinValue, int.MaxValue, 1, 1) { byteSize = 4, TypeUst = 3 }; // #

            // The log switches the shared log views read (PcLogModelView 0x12F, ElModelView 304): on/off.
            AddrToUst[303] = new SettingsNew(Addr(303), 0, 1, 1, 1) { TypeUst = 1 }; // # counter log on
            AddrToUst[304] = new SettingsNew(Addr(304), 0, 1, 1, 1) { TypeUst = 1 }; // # event log on

            // The trigger thresholds of the outputs take the divider of the value each compares with, the
            // scale the user map gives it (FmmViewModel: I 1/1000, U 1/100, P, Q, S 1/10, F 1/1000, CosFi
            // 1/1000), and its range: |cos φ| 0..1 (the oscillograph's pickup and return, 197 and 198, too);
            // the code gives no other, so the secondary currents and
            // voltages 0..6 А and 0..600 В (those of the O2 map's secondary thresholds), the frequency
            // 0..100 Гц, and P, Q, S (primary, in kW) up to 52 000 000 ≈ √3 · 750000 В · 40000 А (the limits
            // of U1n and I1n), P and Q both ways.
            Thresholds(1000, 0, 6, SETTINGS_IMAX_PO1, SETTINGS_IMIN_PO1, SETTINGS_3I0MAX_PO1, SETTINGS_I2MAX_PO1,
                SETTINGS_IMAX_PO2, SETTINGS_IMIN_PO2, SETTINGS_3I0MAX_PO2, SETTINGS_I2MAX_PO2,
                SETTINGS_IMAX_PO3, SETTINGS_IMIN_PO3, SETTINGS_3I0MAX_PO3, SETTINGS_I2MAX_PO3,
                SETTINGS_IMAX_PO4, SETTINGS_IMIN_PO4, SETTINGS_3I0MAX_PO4, SETTINGS_I2MAX_PO4);
            Thresholds(100, 0, 600, SETTINGS_UMAX_PO1, SETTINGS_UMIN_PO1, SETTINGS_3U0MAX_PO1, SETTINGS_U2MAX_PO1,
                SETTINGS_UMAX_PO2, SETTINGS_UMIN_PO2, SETTINGS_3U0MAX_PO2, SETTINGS_U2MAX_PO2,
                SETTINGS_UMAX_PO3, SETTINGS_UMIN_PO3, SETTINGS_3U0MAX_PO3, SETTINGS_U2MAX_PO3,
                SETTINGS_UMAX_PO4, SETTINGS_UMIN_PO4, SETTINGS_3U0MAX_PO4, SETTINGS_U2MAX_PO4);
            Thresholds(10, -52000000, 52000000, SETTINGS_P_MAX_PO1, SETTINGS_P_MIN_PO1, SETTINGS_Q_MAX_PO1, SETTINGS_Q_MIN_PO1,
                SETTINGS_P_MAX_PO2, SETTINGS_P_MIN_PO2, SETTINGS_Q_MAX_PO2, SETTINGS_Q_MIN_PO2,
                SETTINGS_P_MAX_PO3, SETTINGS_P_MIN_PO3, SETTINGS_Q_MAX_PO3, SETTINGS_Q_MIN_PO3,
                SETTINGS_P_MAX_PO4, SETTINGS_P_MIN_PO4, SETTINGS_Q_MAX_PO4, SETTINGS_Q_MIN_PO4);
            Thresholds(10, 0, 52000000, SETTINGS_S_MAX_PO1, SETTINGS_S_MIN_PO1, SETTINGS_S_MAX_PO2, SETTINGS_S_MIN_PO2,
                SETTINGS_S_MAX_PO3, SETTINGS_S_MIN_PO3, SETTINGS_S_MAX_PO4, SETTINGS_S_MIN_PO4);
            Thresholds(1000, 0, 100, SETTINGS_FMAX_PO1, SETTINGS_FMIN_PO1, SETTINGS_FMAX_PO2, SETTINGS_FMIN_PO2,
                SETTINGS_FMAX_PO3, SETTINGS_FMIN_PO3, SETTINGS_FMAX_PO4, SETTINGS_FMIN_PO4);
            Thresholds(1000, 0, 1, SETTINGS_COSMIN_PO1c, SETTINGS_COSMIN_PO1v, SETTINGS_COSMIN_PO2c, SETTINGS_COSMIN_PO2v,
                SETTINGS_COSMIN_PO3c, SETTINGS_COSMIN_PO3v, SETTINGS_COSMIN_PO4c, SETTINGS_COSMIN_PO4v, 197, 198);
            for (int id = 0; id < AddrToUst.Length; id++) {
                if (AddrToUst[id] == null)
                    AddrToUst[id] = new SettingsNew((ushort)(0x800 + 2 * id), int.MinValue, int.MaxValue, 1, 1) { byteSize = 4 };
            }

            #endregion
        }

        #endregion

        /// <summary>The threshold settings: 4 bytes at 0x800 + 2 * id, as every other setting.</summary>
        private static void Thresholds(uint divider, double min, double max, params int[] ids) {
            foreach (int id in ids)
                AddrToUst[id] = new SettingsNew((ushort)(0x800 + 2 * id), min, max, 1, divider) { byteSize = 4 };
        }
    }
}
}
