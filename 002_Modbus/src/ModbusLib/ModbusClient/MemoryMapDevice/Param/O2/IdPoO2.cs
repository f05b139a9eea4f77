namespace ModbusLib.ModbusClient.MemoryMapDevice.Param.O2
{
    /// <summary>
    /// The oscillograph triggers of the IRIS-O2, by their place in IrisO2Ust.s_pSETTINGS_PO_OSC
    /// and their bit in the trigger mask. The pages name the same rows by the signal they watch:
    /// U and P read the voltage, I and Q the current.
    /// </summary>
    public enum IdPoO2
    {
        PO_MIN_U_OSC = 0,
        PO_MIN_I_OSC = 1,
        PO_MAX_U_OSC = 2,
        PO_MAX_I_OSC = 3,
        U_A = PO_MIN_U_OSC,
        I_A = PO_MIN_I_OSC,
        P_A = PO_MAX_U_OSC,
        Q_A = PO_MAX_I_OSC,
    }
}
