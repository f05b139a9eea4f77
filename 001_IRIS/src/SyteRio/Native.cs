using System;
using System.Runtime.InteropServices;

namespace SyteRio
{
    /// <summary>GDI calls shared by the readers and the shell extension.</summary>
    public static class Native
    {
        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);
    }
}
