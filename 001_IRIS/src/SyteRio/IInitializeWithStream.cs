using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace SyteRio
{
    /// <summary>
    /// Preferred by modern Explorer: it hands over a live IStream, so we never
    /// touch the file ourselves and the preview works for files on any provider
    /// (OneDrive placeholders, network paths) without a second open.
    /// </summary>
    [ComImport]
    [Guid("b824b49d-22ac-4161-ac8a-9916e8fa3f7f")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IInitializeWithStream
    {
        /// <summary>
        /// The stream handed in here belongs to the caller, and grfMode carries the access mode.
        /// </summary>
        [PreserveSig]
        int Initialize(IStream pstream, uint grfMode);
    }
}
