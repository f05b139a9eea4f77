namespace Modbus.MemoryMap
{
    public static partial class MemoryMapDevice
    {
        /// <summary>
        /// Index of each value in the IRIS-DIN measurement block (GetAOSPrimary/Secondary). The
        /// indices are those the DO and oscillogram models read the block at.
        /// </summary>
        public enum IdIrisDinReadSign
        {
            I_a = 17,
            I_b = 18,
            I_b_mod = 19,
            I_c = 20,
            U_a = 21,
            U_b = 22,
            U_c = 23,
            U_ab = 24,
            U_bc = 25,
            U_ca = 26,
            U_0 = 27,
            I_0 = 28,
            Freq = 34,
            P_av = 39,
            Q_av = 40,
            S_av = 41,
            coseffic = 42,
            I_2 = 56,
            U_2 = 57,
        }

        /// <summary>
        /// Bit of each protection within an output module's 21 bits (GetPO), and of each
        /// oscillogram trigger (GetPOOsc).
        /// </summary>
        public enum IdPoIrisDin
        {
            Imax, Imin, _3i0Max, Umax, Umin, _3u0Max, I2Max, U2Max, COS_FI, dIMax, dI2Max, d3I0Max, dUMax,
            FMax, FMin, Pmax, Pmin, Qmax, Qmin, Smax, Smin,
            MPV_1 = 0, MPV_2, MPV_3, MPV_4, MPV_5, MPV_6, MPV_7, MPV_8, MPV_9, MPV_10, MPV_11, MPV_12, MPV_13,
            MPV_14, MPV_15, MPV_16, MPV_17, MPV_18, MPV_19, MPV_20, MPV_21,
        }
    }
}
