namespace Modbus.MemoryMap
{
public static partial class MemoryMapDevice
{
    /// <summary>
    /// Settings of the IRIS-MI (and of the IRIS-96 in the device list), so far those the device list
    /// shows.
    /// Where the values come from: the ids from FastSettingsModelView and the family's model views; U1n
    /// is kept in hundredths of a volt and takes 4 bytes (Base_M3_SettingsModelView: 10000 is 100,00 В,
    /// 600000 is 6000 В), I1n in amperes; U2n and I2n are codes (M1_Data: 0 = 100 В / 5 А, 1 = 400 В /
    /// 1 А); the name is three ints of four CP866 characters in the registers the device list writes it
    /// to (976). The code gives nothing more: the limits of U1n and I1n are those of the primary values
    /// of the O2 map (1..750000 В, 1..40000 А), the display mode takes one register's range, the step
    /// of each is 1, and every other setting has the two registers at 0x300 + 2 * id.
    /// The rest of the table is the IRIS-MI's full settings array (ids 0..169, the indices its settings
    /// load reads): the password (21) is four digits; the code gives no more, so every other id is one
    /// register, 0..65535, step 1, divider 1, and the ids from 104 on sit after the name (976..981).
    /// </summary>
    public static class IvaUst {
        public static int[] FastSettings;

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
            return (ushort)(0x300 + 2 * id + (id >= 104 ? 6 : 0));
        }

        static IvaUst() {
            #region Быстрый доступ

            // The order of a search's DevData.FastSettings, as the device list reads it.
            FastSettings = new int[] { 16, 17, 19, 20, 22, 167, 168, 169 };

            #endregion

            #region Compile Data

            AddrToUst = new SettingsNew[170];

            for (int id = 0; id < AddrToUst.Length; id++)
                AddrToUst[id] = new SettingsNew(Addr(id), 0, 65535, 1, 1);
            AddrToUst[21] = new SettingsNew(Addr(21), 0, 9999, 1, 1); // # password
            AddrToUst[16] = new SettingsNew(Addr(16), 1, 750000, 1, 100) { byteSize = 4 }; // # U1n
            AddrToUst[17] = new SettingsNew(Addr(17), 0, 1, 1, 1); // # U2n
            AddrToUst[19] = new SettingsNew(Addr(19), 1, 40000, 1, 1); // # I1n
            AddrToUst[20] = new SettingsNew(Addr(20), 0, 1, 1, 1); // # I2n
            // The Bluetooth name, in text order.
            AddrToUst[167] = new SettingsNew((ushort)(976 + 0), int.MinValue, int.MaxValue, 1, 1) { byteSize = 4, TypeUst = 3 }; // #
            AddrToUst[168] = new SettingsNew((ushort)(976 + 2), int.MinValue, int.MaxValue, 1, 1) { byteSize = 4, TypeUst = 3 }; // #
            AddrToUst[169] = new SettingsNew((ushort)(976 + 4), int.MinValue, int.MaxValue, 1, 1) { byteSize = 4, TypeUst = 3 }; // #

            #endregion

            // The extra settings of the start elements with two thresholds (dImax, |COSmin|, dI2max,
            // d3I0max, dUmax), read in one block by the DO screen.
            s_pSETTINGS_NewPoRev1064_1 = new IvaIdUst[] { (IvaIdUst)145, (IvaIdUst)156, (IvaIdUst)157, (IvaIdUst)158,
                (IvaIdUst)159, (IvaIdUst)160, (IvaIdUst)161, (IvaIdUst)162, (IvaIdUst)163, (IvaIdUst)164 };
        }

        public static IvaIdUst[] s_pSETTINGS_NewPoRev1064_1;

        #endregion
    }
}
}
