/*
 * Declares the COM interface through which a shell host passes a file path and access mode; the
 * HRESULT comes back as an int.
 */
using System;
using System.Runtime.InteropServices;

namespace SyteRio
{
    [ComImport]
    [Guid("b7d14566-0509-4cce-a71f-0a554233bd9b")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IInitializeWithFile
    {
        [PreserveSig]
        int Initialize([MarshalAs(UnmanagedType.LPWStr)] string pszFilePath, uint grfMode);
    }
}
