namespace Modbus.MemoryMap
{
public static partial class MemoryMapDevice
{
    /// <summary>
    /// Settings of the IRIS-SOPT, so far those the device list shows (FastSettingsModelView: 16 the
    /// display mode, 17 the enabled views, of which a 0 is shown as 1). The code gives nothing more:
    /// both take one register's range, step 1, at 0x300 + 2 * id.
    /// </summary>
    public static class IrisSoptUst {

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

        static IrisSoptUst() {
            AddrToUst = new SettingsNew[18];

            AddrToUst[16] = new SettingsNew(0x300 + 2 * 16, 0, 65535, 1, 1); // # ModeView
            AddrToUst[17] = new SettingsNew(0x300 + 2 * 17, 1, 65535, 1, 1); // # ViewsEnabled

            // The log settings the shared log views read (MLogModelView 115, 116; ElModelView 218):
            // the switches on/off, the measurement log's window in minutes up to a day.
            System.Array.Resize(ref AddrToUst, System.Math.Max(AddrToUst.Length, 219));
            AddrToUst[115] = new SettingsNew(0x300 + 2 * 115, 0, 1, 1, 1) { TypeUst = 1 }; // # measurement log on
            AddrToUst[116] = new SettingsNew(0x300 + 2 * 116, 1, 1440, 1, 1) { Dimension = "мин" }; // # its window
            AddrToUst[218] = new SettingsNew(0x300 + 2 * 218, 0, 1, 1, 1) { TypeUst = 1 }; // # event log on
        }

        #endregion
    }
}
}
