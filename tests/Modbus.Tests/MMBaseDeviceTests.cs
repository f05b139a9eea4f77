using System;
using System.Linq;
using IrisTransport;
using Modbus.MemoryMap;
using Modbus.ModbusClientNS;
using Xunit;
using static Modbus.MemoryMap.MemoryMapDevice;

namespace ModbusTests
{
    public class MMBaseDeviceTests
    {
        private static ModbusClient Connect(Device dev)
        {
            var client = new ModbusClient();
            Assert.True(client.CheckDevice(dev.PortName, 1, 115200));
            client.SetHandlePort(dev.PortName, 1, 115200);
            return client;
        }

        /// <summary>A map with a settings table of its own, as each family's map has.</summary>
        private class SettingsMap : MMBaseDevice
        {
            public static readonly SettingsNew[] Table =
            {
                new SettingsNew(0x300, 0, 600, 1, 100),
                null,
                new SettingsNew(0x302, -6, 6, 1, 1000) { byteSize = 4 },
            };

            protected override SettingsNew[] UstTable => Table;
        }

        [Fact]
        public void SettingWrittenIsReadBackWithinItsLimits()
        {
            using (var dev = new Device())
            {
                var map = new SettingsMap();
                map.modbusTransport.SetSerial(new TcpTransport("127.0.0.1", dev.Port), 1);

                Assert.True(map.SetUst(0, 23000));
                Assert.True(map.SetUst(2, -5500));
                int[] values = map.GetSettings();
                Assert.Equal(new[] { 23000, 0, -5500 }, values);
                Assert.Equal(230.0, values[0] / (double)SettingsMap.Table[0].Divider);
                Assert.Equal(0xFFFF, dev.State.Registers[0x302]);

                Assert.False(map.SetUst(0, 60001));
                Assert.False(map.SetUst(2, -6001));
                Assert.False(map.SetUst(1, 1));
                Assert.Equal(23000, map.GetSettings()[0]);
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
                    byte[] r = map.GetBlockFile(f.id, offset, Math.Min(241, read.Length - offset));
                    Assert.Equal(offset, Modbus.Utility.Convert.GetDWord(r, 1));
                    Array.Copy(r, 5, read, offset, r.Length - 5);
                    offset += r.Length - 5;
                }
                Assert.True(map.CloseFile(f.id, false));
                Assert.Equal(content, read);

                byte[] h = map.OpenFile(0, "/u/iris2.enc", false, 10000);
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
                for (int i = 0; i < list.Length; i += 2)
                    dev.State.Registers[MMBaseDevice.REG_OSC_LIST + i / 2] = (ushort)(list[i] << 8 | (i + 1 < list.Length ? list[i + 1] : 0));
                dev.State.Registers[MMBaseDevice.REG_OSC_COUNT] = 3;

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
