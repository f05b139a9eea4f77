using System;
using System.Diagnostics;

namespace Modbus
{
    /// <summary>
    /// Trace output of the library (Modbus.Debug_WriteLine in the client).
    /// </summary>
    public static class Modbus
    {
        public static void Debug_WriteLine(string text)
        {
            Debug.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff ") + text);
        }
    }
}
