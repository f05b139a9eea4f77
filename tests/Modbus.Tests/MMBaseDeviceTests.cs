using System;
using System.Linq;
using Modbus.MemoryMap;
using Modbus.ModbusClientNS;
using Xunit;
using static Modbus.MemoryMap.MemoryMapDevice;

namespace ModbusTests
{
    public class MMBaseDeviceTests
    {
        /// <summary>
        /// CheckDevice must find a device at address 1 before SetHandlePort binds the client to
        /// that port.
        /// </summary>
        private static ModbusClient Connect(Device dev)
        {
            var client = new ModbusClient();
            Assert.True(client.CheckDevice(dev.PortName, 1, 115200));
            client.SetHandlePort(dev.PortName, 1, 115200);
            return client;
        }

        [Fact]
        public void SettingWrittenIsReadBackWithinItsLimits()
        {
            using (var dev = new Device(id: 28))
            {
                var map = Connect(dev).GetMemMap();
                int inp = (int)IrisNinjaIdUst.NINJA_ID_SET_In, u1n = (int)IrisNinjaIdUst.NINJA_ID_SET_U1n, low = (int)IrisNinjaIdUst.NINJA_ID_SET_I1n_low;

                Assert.True(map.SetUst(inp, 3));
                Assert.True(map.SetUst(u1n, 110000));
                Assert.True(map.SetUst(low, -5500));
                int[] values = map.GetSettings();
                Assert.Equal(new[] { 3, 110000, -5500 }, new[] { values[inp], values[u1n], values[low] });
                // 110000 divided by the Divider gives 110.0, so U1n's divider is 1000.
                Assert.Equal(110.0, values[u1n] / (double)map.GetSetting(u1n).Divider);
                // The value is stored high word first: 110000 is 0x1ADB0, so the register at
                // AddrMb holds 1.
                Assert.Equal(110000 >> 16, dev.State.Registers[map.GetSetting(u1n).AddrMb]);

                // Out-of-range values (6 and 59) and index 1000 are refused, and the refused
                // writes leave the stored 3 in place.
                Assert.False(map.SetUst(inp, 6));
                Assert.False(map.SetUst(u1n, 59));
                Assert.False(map.SetUst(1000, 1));
                Assert.Equal(3, map.GetSettings()[inp]);
            }
        }

        [Fact]
        public void FileIsReadAndWrittenInBlocks()
        {
            using (var dev = new Device())
            {
                var map = Connect(dev).GetMemMap();
                byte[] content = Enumerable.Range(0, 600).Select(i => (byte)(i * 7)).ToArray();
                dev.State.Files["/OSC/0001.cff"] = content;

                FileInfomations f = map.OpenFileInf(2, "/OSC/0001.cff");
                Assert.Equal(600u, f.sizeFile);
                byte[] read = new byte[f.sizeFile];
                int offset = 0;
                while (offset < read.Length)
                {
                    // Blocks are at most 241 bytes: 241, 241, then 118. Each reply has one leading
                    // byte, the 4-byte offset at index 1, then the data from index 5.
                    byte[] r = map.GetBlockFile(f.id, offset, Math.Min(241, read.Length - offset));
                    Assert.Equal(offset, Modbus.Utility.Convert.GetDWord(r, 1));
                    Array.Copy(r, 5, read, offset, r.Length - 5);
                    offset += r.Length - 5;
                }
                Assert.True(map.CloseFile(f.id, false));
                Assert.Equal(content, read);

                // The first byte of OpenFile's result is the handle used for the block writes and
                // for CloseFile.
                byte[] h = map.OpenFile(0, "/u/iris2.enc", false, 10000);
                // Blocks of 235 bytes at offsets 0, 235 and 470; the last one carries 130 bytes.
                for (int i = 0; i < content.Length; i += 235)
                {
                    int n = Math.Min(235, content.Length - i);
                    Assert.NotNull(map.SetBlockFile(h[0], i, content.Skip(i).Take(n).ToArray(), n, false));
                }
                Assert.True(map.CloseFile(h[0]));
                Assert.Equal(content, dev.State.Files["/u/iris2.enc"]);
                Assert.Null(map.OpenFileInf(2, "/OSC/0002.cff"));
            }
        }

        [Fact]
        public void OscillogramListIsParsedFromTheDevice()
        {
            using (var dev = new Device())
            {
                var map = Connect(dev).GetMemMap();
                byte[] list = OscillInfomationsTests.Header(1000, 2000, 3000, 0x80, 1)
                    .Concat(OscillInfomationsTests.Header(1000, 70000, 3000, 0, 2))
                    .Concat(OscillInfomationsTests.Header(5000, 500, 100, 1, 3)).ToArray();
                // Packs the 63 header bytes two per register, high byte first. The odd last byte
                // is paired with 0, so 32 registers are filled.
                for (int i = 0; i < list.Length; i += 2)
                    dev.State.Registers[MMBaseDevice.REG_OSC_LIST + i / 2] = (ushort)(list[i] << 8 | (i + 1 < list.Length ? list[i + 1] : 0));
                dev.State.Registers[MMBaseDevice.REG_OSC_COUNT] = 3;

                // The count, 3, comes from REG_OSC_COUNT. The header with duration 70000 is left
                // out, so the result holds numbers 1 and 3, and its second entry is the size-100
                // header.
                var osc = map.GetOscillsList(map.ReadCountOscill().Value, 0, false);

                Assert.Equal(new ushort[] { 1, 3 }, osc.Select(o => o.oscNum));
                Assert.Equal("DI", osc[0].reasonStrShort);
                Assert.Equal(100u, osc[1].sizeFile);
            }
        }

        [Fact]
        public void AccessFollowsTheDevice()
        {
            using (var dev = new Device(password: 1234))
            {
                var map = Connect(dev).GetMemMap();
                // Access starts at 0. A wrong password leaves it there, and 1234 raises it to 1.
                Assert.Equal((byte)0, map.GetAccess());
                Assert.False(map.SetAccess(1111));
                Assert.True(map.SetAccess(1234));
                Assert.Equal((byte)1, map.GetAccess());
                Assert.Equal(1, map.GetDevState().AccessLevel);
                Assert.False(map.SetSettings(new int[0], true, MMBaseDevice.ACCESS_LEVEL.SYSTEM));
            }
        }

        [Fact]
        public void NoAnswerGivesNullOrFalse()
        {
            MMBaseDevice map;
            using (var dev = new Device())
                map = Connect(dev).GetMemMap();

            Assert.Null(map.GetAccess());
            Assert.Null(map.ReadRegisters(0, 4));
            Assert.Null(map.GetOscillsList(2, 0, false));
            Assert.Null(map.OpenFileInf(2, "/s/el"));
            Assert.False(map.PuskOscill());
        }
    }
}
