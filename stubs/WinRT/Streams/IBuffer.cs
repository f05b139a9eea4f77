// Stands in for Windows.Storage.Streams.IBuffer (WinRT).
namespace Windows.Storage.Streams
{
    public interface IBuffer
    {
        uint Capacity { get; }
        uint Length { get; set; }
    }
}
