/*
 * Trigger-reason codes: manual start is 0, REASON_MAX_I_OSC through REASON_MIN_U_OSC take 1..4,
 * and REASON_do is fixed at 0x80.
 */
namespace Modbus.MemoryMap
{
    public static partial class MemoryMapDevice
    {
        public enum ReasonPuskOscNinja
        {
            REASON_manual_start,
            REASON_MAX_I_OSC,
            REASON_MIN_I_OSC,
            REASON_MAX_U_OSC,
            REASON_MIN_U_OSC,
            REASON_do = 0x80,
        }
    }
}
