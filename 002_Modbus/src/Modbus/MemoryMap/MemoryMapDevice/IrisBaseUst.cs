namespace Modbus.MemoryMap
{
    public static partial class MemoryMapDevice
    {
        /// <summary>
        /// Settings table of the family. The device list shows the quick settings of the IRIS-96
        /// with the ids of IvaUst (FastSettingsModelView) and reads them in the same order as the
        /// IRIS-MI's, so they are IvaUst's until the family's own map comes.
        /// </summary>
        public static class IrisBaseUst
        {
            public static int[] FastSettings = IvaUst.FastSettings;

            // The counter log switch PcLogModelView reads (0x101): on/off, at 0x300 + 2 * id as
            // the other families' settings.
            private static SettingsNew[] AddrToUst = new SettingsNew[0x102];

            public static SettingsNew GetSetting(int ivaId) {
                return AddrToUst[ivaId];
            }

            static IrisBaseUst() {
                AddrToUst[0x101] = new SettingsNew(0x300 + 2 * 0x101, 0, 1, 1, 1) { TypeUst = 1 }; // # counter log on
            }
        }
    }
}
