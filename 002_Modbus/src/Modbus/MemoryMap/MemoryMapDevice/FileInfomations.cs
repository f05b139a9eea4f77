namespace Modbus.MemoryMap
{
    public static partial class MemoryMapDevice
    {
        /// <summary>A file opened on the device: its handle and size in bytes.</summary>
        public class FileInfomations
        {
            public byte id;
            public uint sizeFile;
        }
    }
}
