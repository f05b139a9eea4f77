/*
 * Mirrors the Win32 MSG in sequential layout, with the POINT flattened into pt_x and pt_y.
 */
using System;
using System.Runtime.InteropServices;

namespace SyteRio
{
    /// <summary>The Win32 MSG handed to TranslateAccelerator.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct MSG
    {
        public IntPtr hwnd;
        public int message;
        public IntPtr wParam, lParam;
        public int time;
        public int pt_x, pt_y;
    }
}
