namespace ModbusLib.ModbusClient.MemoryMapDevice.Param.O2
{
    /// <summary>
    /// Places in the IRIS-O2's measurement buffers (GetAOSPrimary/Secondary): the frequency at 4,
    /// the channels I1, I2, U1, U2 from 5 on (O2Monitoring_ModelView reads them by number).
    /// </summary>
    public enum IdReadSignO2
    {
        IRIS_O2_IDX_MEAS_CHAST = 4,
    }
}
