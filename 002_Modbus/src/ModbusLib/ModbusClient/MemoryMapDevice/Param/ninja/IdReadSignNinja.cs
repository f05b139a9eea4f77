namespace ModbusLib.ModbusClient.MemoryMapDevice.Param.ninja
{
    /// <summary>
    /// Index of a measurement in the Ninja's analog values (GetAOSPrimary/GetAOSSecondary): I1, I2,
    /// U1, U2 from s_pNinja_I1, the frequency after them (NinjaMonitoring's FrequencySignIndex 4).
    /// Both arrays hold them in that order, so the secondary set starts at the same index.
    /// </summary>
    public enum IdReadSignNinja
    {
        s_pNinja_I1 = 0,
        s_pNinja_2_I1 = s_pNinja_I1,
    }
}
