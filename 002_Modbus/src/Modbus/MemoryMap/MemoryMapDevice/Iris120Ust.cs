namespace Modbus.MemoryMap
{
    public static partial class MemoryMapDevice
    {
        /// <summary>
        /// Settings table of the family; the ids of the quick settings come with the family's map.
        /// </summary>
        public static class Iris120Ust
        {
            public static int[] FastSettings = new int[0];
        }
    }
}
