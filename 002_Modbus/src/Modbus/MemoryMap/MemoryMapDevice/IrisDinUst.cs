namespace Modbus.MemoryMap
{
public static partial class MemoryMapDevice
{
    /// <summary>
    /// Settings of the IRIS-DIN.
    /// Where the values come from: the ids from FastSettingsModelView and the family's model views; U1n
    /// is kept in hundredths of a volt and takes 4 bytes (Base_M3_SettingsModelView: 10000 is 100,00 В,
    /// 600000 is 6000 В), I1n in amperes; U2n and I2n are codes (M1_Data: 0 = 100 В / 5 А, 1 = 400 В /
    /// 1 А), Tn too (UstTn: 0 line, 1 phase); the name is three ints of four CP866 characters in the
    /// registers the device list writes it to (976). The code gives nothing more: the limits of U1n and
    /// I1n are those of the primary values of the O2 map (1..750000 В, 1..40000 А), the step of each is
    /// 1. The password (15) takes four digits (IrisDinView's password change). The model views read
    /// 561 settings (ids 0..560); every other one is a signed 4-byte value,
    /// step and divider 1, in the two registers at 0x2000 + 2 * id. The three blocks the DO models
    /// read are the ids they use: the first module's, the other modules', and the last ones.
    /// </summary>
    public static class IrisDinUst {
        public const int COUNT_USTS = 561;
        public static int[] FastSettings;
        public static readonly int[] s_pSETTINGS_PO_DWORDLEN = Range(30, 105);
        public static readonly int[] s_pSETTINGS_0x3200_ = Range(144, 309);
        public static readonly int[] s_pSETTINGS_PO_DOS_DWORDLEN = Range(442, 449);

        private static int[] Range(int first, int last) {
            int[] ids = new int[last - first + 1];
            for (int i = 0; i < ids.Length; i++)
                ids[i] = first + i;
            return ids;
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

        static IrisDinUst() {
            #region Быстрый доступ

            // The order of a search's DevData.FastSettings, as the device list reads it.
            FastSettings = new int[] { 10, 11, 13, 14, 7, 329, 330, 331 };

            #endregion

            #region Compile Data

            AddrToUst = new SettingsNew[COUNT_USTS];

            AddrToUst[10] = new SettingsNew(Addr(10), 1, 750000, 1, 100) { byteSize = 4 }; // # U1n
            AddrToUst[11] = new SettingsNew(Addr(11), 0, 1, 1, 1); // # U2n
            AddrToUst[13] = new SettingsNew(Addr(13), 1, 40000, 1, 1); // # I1n
            AddrToUst[14] = new SettingsNew(Addr(14), 0, 1, 1, 1); // # I2n
            AddrToUst[7] = new SettingsNew(Addr(7), 0, 1, 1, 1); // # Tn
            // The Bluetooth name, in text order.
            AddrToUst[329] = new SettingsNew((ushort)(976 + 0), int.MinValue, int.MaxValue, 1, 1) { byteSize = 4, TypeUst = 3 }; // #
            AddrToUst[330] = new SettingsNew((ushort)(976 + 2), int.MinValue, int.MaxValue, 1, 1) { byteSize = 4, TypeUst = 3 }; // #
            AddrToUst[331] = new SettingsNew((ushort)(976 + 4), int.MinValue, int.MaxValue, 1, 1) { byteSize = 4, TypeUst = 3 }; // #

            // The counter log switch PcLogModelView reads (0x14D): on/off.
            AddrToUst[0x14D] = new SettingsNew(Addr(0x14D), 0, 1, 1, 1) { TypeUst = 1 }; // # counter log on
            // The password the page changes: four digits.
            AddrToUst[15] = new SettingsNew((ushort)(0x2000 + 2 * 15), 0, 9999, 1, 1) { byteSize = 4 }; // # password
            for (int id = 0; id < COUNT_USTS; id++)
                if (AddrToUst[id] == null)
                    AddrToUst[id] = new SettingsNew((ushort)(0x2000 + 2 * id), int.MinValue, int.MaxValue, 1, 1) { byteSize = 4 };

            #endregion
        }

        #endregion
    }
}
}
