namespace ModbusLib.ModbusClient.MemoryMapDevice.Param.ninja
{
    /// <summary>
    /// Index of the value a trigger row compares, in the Ninja's analog values (as IdReadSignNinja:
    /// I1, I2, U1, U2 from 5): PO_UB/PO_IZ the first input, PO_UBI/PO_IZI the second.
    /// </summary>
    public enum IdInfoPO
    {
        PO_IZ = 5,
        PO_IZI = 6,
        PO_UB = 7,
        PO_UBI = 8,
    }
}
