using System;

namespace Modbus.Utility
{
    /// <summary>
    /// Values from device replies. Register data comes high byte first and high word first;
    /// the *Ind readers take the device's own memory order (low byte first), as in file and record images.
    /// </summary>
    public static class Convert
    {
        public static ushort GetWord(byte[] data, int index)
        {
            return (ushort)((data[index] << 8) | data[index + 1]);
        }

        public static int GetDWord(byte[] data, int index)
        {
            return (GetWord(data, index) << 16) | GetWord(data, index + 2);
        }

        public static ulong GetDDWord(byte[] data, int index)
        {
            return ((ulong)(uint)GetDWord(data, index) << 32) | (uint)GetDWord(data, index + 4);
        }

        public static int GetDWordInd(byte[] data, int index)
        {
            return BitConverter.ToInt32(data, index);
        }

        public static ulong GetDDWordInd(byte[] data, int index)
        {
            return BitConverter.ToUInt64(data, index);
        }

        public static float GetFloat(byte[] data, int index)
        {
            return BitConverter.ToSingle(BitConverter.GetBytes(GetDWord(data, index)), 0);
        }

        /// <summary>Milliseconds since 1970-01-01 (UTC) to local time.</summary>
        public static DateTime FromUnixTime(ulong ms)
        {
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(ms).ToLocalTime();
        }

        /// <summary>Seconds since 1970-01-01 (UTC) to local time.</summary>
        public static DateTime FromUnixTimeSec(ulong sec)
        {
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(sec).ToLocalTime();
        }
    }
}
