/*
 * Trigger-reason codes that take 0..21 in declaration order. The first twenty have the same names
 * and values as ReasonPuskOscNewVershion, and Fmax (20) and Fmin (21) follow.
 */
namespace Modbus.MemoryMap
{
    public static partial class MemoryMapDevice
    {
        /// <summary>Discrete input n gives 0x80 + n.</summary>
        public enum ReasonPuskOscIris120
        {
            REASON_manual_start,
            REASON_max_i,
            REASON_min_i,
            REASON_max_3i0,
            REASON_max_u,
            REASON_min_u,
            REASON_max_3u0,
            REASON_I2max,
            REASON_DImax,
            REASON_U2max,
            REASON_Pmax,
            REASON_Pmin,
            REASON_Qmax,
            REASON_Qmin,
            REASON_Smax,
            REASON_Smin,
            REASON_DCosmin,
            REASON_DI2max,
            REASON_D3I0max,
            REASON_DUmax,
            /// <summary>
            /// Inserting a member above this line shifts every implicit code after it; only
            /// REASON_do is fixed.
            /// </summary>
            REASON_Fmax,
            REASON_Fmin,
            REASON_do = 0x80,
        }
    }
}
