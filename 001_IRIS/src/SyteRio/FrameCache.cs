using System;
using Microsoft.Win32;

namespace SyteRio
{
    /// <summary>
    /// Settings of the stored-frame side that are read on every build. The debug flag
    /// (HKCU\Software\Iris, Debug = 1) turns on the detailed traces of how a frame was picked.
    /// </summary>
    public static class FrameCache
    {
        public static bool DebugFlag()
        {
            try
            {
                using (var k = Registry.CurrentUser.OpenSubKey("Software\\" + Brand.Slug))
                    return k != null && Convert.ToInt32(k.GetValue("Debug", 0)) != 0;
            }
            catch { return false; }
        }
    }
}
