using System;
using Modbus.MemoryMap;
using Xunit;
using static Modbus.MemoryMap.MemoryMapDevice;

namespace ModbusTests
{
    public class OscillInfomationsTests
    {
        /// <summary>One 21-byte header: time (ms, 8 bytes), duration, size, reason, number (high byte first).</summary>
        internal static byte[] Header(ulong timeMs, uint duration, uint size, byte reason, ushort num)
        {
            // Multi-byte fields are written in BitConverter's machine byte order, except the
            // number, which goes high byte first. Bytes 19 and 20 stay zero.
            var b = new byte[OscillInfomations.CountByteOscillograms];
            BitConverter.GetBytes(timeMs).CopyTo(b, 0);
            BitConverter.GetBytes(duration).CopyTo(b, 8);
            BitConverter.GetBytes(size).CopyTo(b, 12);
            b[16] = reason;
            b[17] = (byte)(num >> 8);
            b[18] = (byte)num;
            return b;
        }

        [Fact]
        public void GoodHeaderIsReadFieldByField()
        {
            var osc = new OscillInfomations(Header(1700000000000, 1500, 4096, (byte)ReasonPuskOsc.REASON_max_u, 7), 0, TypeDeviceIris.TDI_1);

            // The time is milliseconds since the Unix epoch in UTC, and it is expected back
            // converted to local time.
            Assert.Equal(new DateTime(2023, 11, 14, 22, 13, 20, DateTimeKind.Utc).ToLocalTime(), osc.dateTimeFile);
            Assert.Equal(1500u, osc.durationOsc);
            Assert.Equal(4096u, osc.sizeFile);
            Assert.Equal("Причина пуска: Umax ", osc.reasonStr);
            Assert.Equal("Umax ", osc.reasonStrShort);
            Assert.Equal(7, osc.oscNum);
        }

        [Fact]
        public void HeaderOutOfBoundsIsRejected()
        {
            // Duration 60000 and size 65537 each make the constructor throw a plain Exception.
            Assert.Throws<Exception>(() => new OscillInfomations(Header(0, 60000, 100, 0, 1), 0, TypeDeviceIris.TDI_1));
            Assert.Throws<Exception>(() => new OscillInfomations(Header(0, 100, 65537, 0, 1), 0, TypeDeviceIris.TDI_1));
        }
    }
}
