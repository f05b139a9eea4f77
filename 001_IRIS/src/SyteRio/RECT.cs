using System.Runtime.InteropServices;

namespace SyteRio
{
    /// <summary>The Win32 RECT the preview handler interfaces pass.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int left, top, right, bottom;
    }
}
