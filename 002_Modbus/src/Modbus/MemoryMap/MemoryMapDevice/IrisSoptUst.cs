namespace Modbus.MemoryMap
{
public static partial class MemoryMapDevice
{
    /// <summary>
    /// Settings of the IRIS-SOPT, ids 0..318 (TOTAL_USTS).
    /// Where the values come from: the ids from the family's model views (UstToUi/UiToUst of
    /// IrisSoptModelView, M3, M4, M5, M6, SoptProtectDef); 16 the display mode and 17 the enabled
    /// views (FastSettingsModelView), of which a 0 is shown as 1; 107..109 the Bluetooth name, three
    /// ints of four CP866 characters in the registers the device list writes it to (976); the DO
    /// and DI names (134..209) four such ints each; 256, 260..262, 312, 314..316 IPv4 addresses and
    /// masks, four bytes. The code gives nothing more: every setting has two registers from 0x300
    /// on (0x300 + 2 * id, those from 104 past the name's registers), one register's range and step 1; the protection thresholds and hysteresis
    /// (SoptProtectDef) and the zero references ΔU0, ΔUg0 (250, 251) are in hundredths, the
    /// references and the time zone (254) signed; Min and Max are in shown units (the register's
    /// value over Divider), as in the other tables.
    /// </summary>
    public static class IrisSoptUst {
        public const int TOTAL_USTS = 319;
        public static int[] FastSettings;
        /// <summary>The settings the DO page reads at once: the whole table.</summary>
        public static int[] s_pSETTINGS_0x0400_;

        /// <summary>
        /// Ids of the DO settings, in the ids the model views leave free: ten a DO, the RS-485
        /// command, the DI mappings and their inversions (four each, one a DO).
        /// </summary>
        public enum Items : short {
            DO1_LOG = 43, DO1_TTYPE, DO1_RTYPE, DO1_TTIME, DO1_RTIME, PO_TO_DO_MAPPING_1, PO_TO_DO_MAPPING_SIGNALS_1, INV_DO1, DO1_RESET_BY_DI, PO_TO_RS485_MAPPING_1,
            DO2_LOG, DO2_TTYPE, DO2_RTYPE, DO2_TTIME, DO2_RTIME, PO_TO_DO_MAPPING_2, PO_TO_DO_MAPPING_SIGNALS_2, INV_DO2, DO2_RESET_BY_DI, PO_TO_RS485_MAPPING_2,
            DO3_LOG, DO3_TTYPE, DO3_RTYPE, DO3_TTIME, DO3_RTIME, PO_TO_DO_MAPPING_3, PO_TO_DO_MAPPING_SIGNALS_3, INV_DO3, DO3_RESET_BY_DI, PO_TO_RS485_MAPPING_3,
            PO_TO_RS485_MAPPING_5,
            PO_TO_DI_MAPPING_1,
            DO4_LOG = 122, DO4_TTYPE, DO4_RTYPE, DO4_TTIME, DO4_RTIME, PO_TO_DO_MAPPING_4, PO_TO_DO_MAPPING_SIGNALS_4, INV_DO4, DO4_RESET_BY_DI, PO_TO_RS485_MAPPING_4,
            PO_TO_DI_MAPPING_1_INV = 210,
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

        /// <summary>Two registers a setting from 0x300, past the Bluetooth name's six (976..981).</summary>
        private static ushort Addr(int id) {
            return (ushort)(0x300 + 2 * id + (id >= 104 ? 6 : 0));
        }

        static IrisSoptUst() {
            // The order of a search's DevData.FastSettings, as the device list reads it.
            FastSettings = new int[] { 16, 17, 107, 108, 109 };

            AddrToUst = new SettingsNew[TOTAL_USTS];
            s_pSETTINGS_0x0400_ = new int[TOTAL_USTS];
            for (int id = 0; id < TOTAL_USTS; id++) {
                AddrToUst[id] = new SettingsNew(Addr(id), 0, 65535, 1, 1);
                s_pSETTINGS_0x0400_[id] = id;
            }
            for (int id = 220; id <= 246; id += 5)
            {
                AddrToUst[id].Divider = AddrToUst[id + 1].Divider = 100; // # protection threshold, hysteresis
                AddrToUst[id].Max = AddrToUst[id + 1].Max = 655.35;
            }
            AddrToUst[250] = new SettingsNew(Addr(250), -327.68, 327.67, 1, 100); // # ΔU0
            AddrToUst[251] = new SettingsNew(Addr(251), -327.68, 327.67, 1, 100); // # ΔUg0
            AddrToUst[254] = new SettingsNew(Addr(254), -32768, 32767, 1, 1); // # time zone, minutes
            foreach (int id in new[] { 256, 260, 261, 262, 312, 314, 315, 316 })
                AddrToUst[id] = new SettingsNew(Addr(id), int.MinValue, int.MaxValue, 1, 1) { byteSize = 4 }; // # IPv4
            // The DO names (134..149) and DI names (150..209), four ints of text each.
            for (int id = 134; id < 210; id++)
                AddrToUst[id] = new SettingsNew(Addr(id), int.MinValue, int.MaxValue, 1, 1) { byteSize = 4, TypeUst = 3 };
            // The Bluetooth name, in text order.
            for (int i = 0; i < 3; i++)
                AddrToUst[107 + i] = new SettingsNew((ushort)(976 + 2 * i), int.MinValue, int.MaxValue, 1, 1) { byteSize = 4, TypeUst = 3 };

            // The log settings the shared log views read (MLogModelView 115, 116; ElModelView 218):
            // the switches on/off, the measurement log's window in minutes up to a day.
            AddrToUst[115] = new SettingsNew(Addr(115), 0, 1, 1, 1) { TypeUst = 1 }; // # measurement log on
            AddrToUst[116] = new SettingsNew(Addr(116), 0, 1440, 1, 1) { Dimension = "мин" }; // # its window
            AddrToUst[218] = new SettingsNew(Addr(218), 0, 1, 1, 1) { TypeUst = 1 }; // # event log on
        }

        #endregion
    }

    /// <summary>IRIS-SOPT protection pickups: bit numbers in PO_SIGNAL, in SoptProtectDef's order.</summary>
    public enum IdPoIrisSopt {
        HIGHT, LOW, DISCHARGE, PULSES, ASYMMETRY, SKEW,
        ABC_HIGHT = HIGHT, ABC_LOW = LOW, ABC_DISCHARGE = DISCHARGE,
    }

    /// <summary>IRIS-SOPT registers the model views read directly (IrisSoptModelView reads 318 and 319).</summary>
    public enum Registers : ushort {
        PO_SIGNAL = 318,
        PO_SIGNAL_UPN = 319,
    }
}
}
