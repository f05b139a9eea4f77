/*
 * Declares the shell thumbnail interface: for a requested size cx it returns a bitmap handle and
 * that bitmap's alpha type.
 */
using System;
using System.Runtime.InteropServices;

namespace SyteRio
{
    [ComImport]
    [Guid("e357fccd-a995-4576-b01f-234630154e96")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IThumbnailProvider
    {
        [PreserveSig]
        int GetThumbnail(uint cx, out IntPtr phbmp, out WTS_ALPHATYPE pdwAlpha);
    }
}
