/*
 * Declares the Windows shell preview handler interface: the host supplies a parent window and
 * rectangle, then asks for the preview, focus changes and unloading. Every method returns an
 * HRESULT rather than throwing.
 */
using System;
using System.Runtime.InteropServices;

namespace SyteRio
{
    [ComImport]
    [Guid("8895b1c6-b41f-4c1c-a562-0d564250836f")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPreviewHandler
    {
        [PreserveSig] int SetWindow(IntPtr hwnd, ref RECT prc);
        [PreserveSig] int SetRect(ref RECT prc);
        [PreserveSig] int DoPreview();
        [PreserveSig] int Unload();
        [PreserveSig] int SetFocus();
        [PreserveSig] int QueryFocus(out IntPtr phwnd);
        [PreserveSig] int TranslateAccelerator(ref MSG pmsg);
    }
}
