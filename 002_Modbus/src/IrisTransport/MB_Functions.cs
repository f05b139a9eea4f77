namespace IrisTransport
{
    /// <summary>
    /// Modbus function codes the client sends; MB_FILE is the device's file service.
    /// </summary>
    public enum MB_Functions : byte
    {
        MB_READ_HOLDING_REGISTERS = 0x03,
        MB_READ_INPUT_REGISTERS = 0x04,
        MB_WRITE_SINGLE_REGISTER = 0x06,
        MB_WRITE_MULTIPLE_REGISTERS = 0x10,
        MB_FILE = 0x41,
    }
}
