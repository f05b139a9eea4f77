namespace ModbusLib.ModbusClient.MemoryMapDevice.Param.ninja
{
    /// <summary>
    /// Index of a measurement in the Ninja's analog values (GetAOSPrimary/GetAOSSecondary), laid
    /// out as the O2's: the frequency at 4 (NinjaMonitoring's FrequencySignIndex), I1, I2, U1, U2
    /// from s_pNinja_I1 = 5 (DiDoModelView reads the currents at 5..8). Both arrays hold them in
    /// that order, so the secondary set starts at the same index.
    /// </summary>
    public enum IdReadSignNinja
    {
        s_pNinja_I1 = 5,
        s_pNinja_2_I1 = s_pNinja_I1,
    }
}
