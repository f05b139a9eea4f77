/*
 * Declares the host-side frame interface a preview handler calls for window context and to forward
 * keyboard accelerators.
 */
using System;
using System.Runtime.InteropServices;

namespace SyteRio
{
    [ComImport]
    [Guid("fec87aaf-35f9-447a-adb7-20234491401a")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPreviewHandlerFrame
    {
        [PreserveSig] int GetWindowContext(IntPtr pinfo);
        [PreserveSig] int TranslateAccelerator(ref MSG pmsg);
    }
}
