// Stands in for System.Runtime.InteropServices.WindowsRuntime.WindowsRuntimeBufferExtensions
// (System.Runtime.WindowsRuntime): byte[] <-> IBuffer.
using System;
using Windows.Storage.Streams;
using WinBuffer = Windows.Storage.Streams.Buffer;

namespace System.Runtime.InteropServices.WindowsRuntime
{
    public static class WindowsRuntimeBufferExtensions
    {
        public static IBuffer AsBuffer(this byte[] source)
        {
            var buffer = new WinBuffer((uint)source.Length) { Length = (uint)source.Length };
            // Copies here, unlike the real AsBuffer, which wraps the array without copying.
            Array.Copy(source, buffer.Data, source.Length);
            return buffer;
        }

        public static byte[] ToArray(this IBuffer source)
        {
            var data = new byte[source.Length];
            Array.Copy(((WinBuffer)source).Data, data, data.Length);
            return data;
        }
    }
}
