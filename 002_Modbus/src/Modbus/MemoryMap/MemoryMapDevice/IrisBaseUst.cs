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
        }
    }
}
