namespace ModbusLib.ModbusClient.MemoryMapDevice.Param.ninja
{
    /// <summary>
    /// Trigger (PO) bit numbers of the IRIS-O (Ninja). DoModel shows the protection flags in this
    /// order (0..3, where 0/2 are the voltage and 1/3 the current ones), then the command flag (4),
    /// then the inputs DI1.. from 5 on; the command flag is the telecontrol entry of InfoPo.
    /// </summary>
    public enum IdPoNinja
    {
        PO_MIN_U_OSC = 0,
        PO_MIN_I_OSC = 1,
        PO_MAX_U_OSC = 2,
        PO_MAX_I_OSC = 3,
        PO_REAL_COUNT = 4,
        IDSIGNPO_COMMANDODO1 = PO_REAL_COUNT,
    }
}
