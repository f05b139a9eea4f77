namespace Modbus.MemoryMap
{
    public static partial class MemoryMapDevice
    {
        /// <summary>
        /// Map of the IRIS-O2 (id 30). The device list shows the quick settings of the O2 with the
        /// Ninja's list and writes them by the same ids, so the O2 answers them as the Ninja does.
        /// </summary>
        public class MMIrisO2 : MMIrisNinja
        {
            public MMIrisO2()
            {
                IdDevice = 30;
            }
        }
    }
}
