/*
 * Mirrors the Win32 LOGFONTW field for field, in sequential Unicode layout, so SetFont receives
 * the host's font description by reference.
 */
using System.Runtime.InteropServices;

namespace SyteRio
{
    /// <summary>The Win32 LOGFONTW that IPreviewHandlerVisuals.SetFont passes.</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct LOGFONTW
    {
        public int lfHeight, lfWidth, lfEscapement, lfOrientation, lfWeight;
        public byte lfItalic, lfUnderline, lfStrikeOut, lfCharSet, lfOutPrecision, lfClipPrecision, lfQuality, lfPitchAndFamily;
        /// <summary>
        /// Marshalled as an inline buffer of 32 UTF-16 characters, as in the native struct.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string lfFaceName;
    }
}
