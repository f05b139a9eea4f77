/*
 * Trigger-reason codes numbered 0..6 in declaration order, with manual start as 0.
 */
namespace Modbus.MemoryMap
{
    public static partial class MemoryMapDevice
    {
        public enum ReasonPuskOsc
        {
            REASON_manual_start,
            REASON_max_i,
            REASON_min_i,
            REASON_max_3i0,
            REASON_max_u,
            REASON_min_u,
            REASON_max_3u0,
            /// <summary>
            /// Set explicitly, so adding reasons above it leaves this code at 0x80.
            /// </summary>
            REASON_do = 0x80,
        }
    }
}
