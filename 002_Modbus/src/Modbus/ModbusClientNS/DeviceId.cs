namespace Modbus.ModbusClientNS
{
    /// <summary>
    /// Device id as the device reports it. UNKNOWN asks GetMemMap for the current device.
    /// </summary>
    public enum DeviceId : byte
    {
        ir120 = 26,
        ir125 = 28,
        ir129 = 29,
        ir096 = 30,
        ir306 = 31,
        irdin = 33,
        irsopt = 35,
        UNKNOWN = 255,
    }
}
