namespace ModbusLib.ModbusClient.MemoryMapDevice.Param.ninja
{
    /// <summary>
    /// Trigger (PO) bit numbers of the IRIS-O (Ninja). DoModel shows the protection flags in this
    /// order (0..3, where 0/2 are the voltage and 1/3 the current ones), then the command flag (4),
    /// then the inputs DI1.. from 5 on; the command flag is the telecontrol entry of InfoPo.
    /// The oscillograph page names the U/I rows again (PO_UN, PO_IN, PO_UB, PO_IZ: below and above)
    /// and the DO page the current rows (pl1IN, pl1IP); pl2 names a second current input, which
    /// the Ninja's rows don't hold.
    /// </summary>
    public enum IdPoNinja
    {
        PO_MIN_U_OSC = 0,
        PO_MIN_I_OSC = 1,
        PO_MAX_U_OSC = 2,
        PO_MAX_I_OSC = 3,
        PO_REAL_COUNT = 4,
        IDSIGNPO_COMMANDODO1 = PO_REAL_COUNT,
        PO_UN = PO_MIN_U_OSC,
        PO_IN = PO_MIN_I_OSC,
        PO_UB = PO_MAX_U_OSC,
        PO_IZ = PO_MAX_I_OSC,
        pl1IN = PO_MIN_I_OSC,
        pl1IP = PO_MAX_I_OSC,
        pl2IN = 13,
        pl2IP = 14,
    }
}
