/*
 * Declares how a preview host passes its background color, font and text color to the handler;
 * both colors travel as plain ints.
 */
using System;
using System.Runtime.InteropServices;

namespace SyteRio
{
    [ComImport]
    [Guid("196bf9a5-b346-4ef0-aa1e-5dcdb76768b1")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPreviewHandlerVisuals
    {
        [PreserveSig] int SetBackgroundColor(int color);
        [PreserveSig] int SetFont(ref LOGFONTW plf);
        [PreserveSig] int SetTextColor(int color);
    }
}
