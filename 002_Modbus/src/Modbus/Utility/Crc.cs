namespace Modbus.Utility
{
    /// <summary>
    /// Modbus CRC-16 (polynomial 0xA001, start 0xFFFF), sent low byte first.
    /// </summary>
    public static class Crc
    {
        public static ushort CRC16(byte[] data, int index, int length)
        {
            ushort crc = 0xFFFF;
            for (int i = index; i < index + length; i++)
            {
                crc ^= data[i];
                for (int b = 0; b < 8; b++)
                    crc = (ushort)((crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1);
            }
            return crc;
        }

        /// <summary>
        /// True when the block, its last two bytes being its CRC, is whole.
        /// </summary>
        public static bool crcCheck(byte[] data, int index, int length)
        {
            return CRC16(data, index, length) == 0;
        }
    }
}
