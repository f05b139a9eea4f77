namespace Modbus.MemoryMap
{
    public static partial class MemoryMapDevice
    {
        /// <summary>Which trigger-reason table an oscillogram header is read with.</summary>
        public enum TypeDeviceIris
        {
            TDI_1,
            TDI_NEW,
            TDI_NINJA,
            TDI_IRIS120,
            TDI_IRISDIN,
        }
    }
}
