// Stands in for Windows.Storage.Streams.Buffer (WinRT): a block of bytes.
namespace Windows.Storage.Streams
{
    public class Buffer : IBuffer
    {
        internal byte[] Data;

        public Buffer(uint capacity)
        {
            Data = new byte[capacity];
        }

        public uint Capacity => (uint)Data.Length;
        public uint Length { get; set; }
    }
}
