using System;
using System.Collections.Generic;
using IrisTransport;
using Modbus.ModbusClientNS;
using Modbus.Utility;
using Xunit;

namespace ModbusTests
{
    public class ModbusClientTests
    {
        [Fact]
        public void EthernetSearchIdentifiesDevice()
        {
            using (var dev = new Device(id: 26, serial: 987654321))
            {
                // The Ethernet search takes host and port separately and returns null when nothing
                // answers. On success its PortName is "host:port".
                DevData data = new ModbusClient().CheckDeviceAndGetDataEth("127.0.0.1", dev.Port);

                Assert.NotNull(data);
                Assert.Equal(26u, data.Id);
                Assert.Equal("ИРИС-МИ", data.Name);
                Assert.Equal(987654321, data.SerialNum);
                Assert.Equal(dev.PortName, data.PortName);
            }
        }

        [Fact]
        public void ConnectedDeviceKeepsWrittenRegisters()
        {
            using (var dev = new Device(id: 28))
            {
                var client = new ModbusClient();
                Assert.True(client.CheckDevice(dev.PortName, 1, 115200));
                client.SetHandlePort(dev.PortName, 1, 115200);

                var map = client.GetMemMap();
                Assert.Equal(28u, map.IdDevice);
                Assert.True(map.WriteRegisters(1000, new ushort[] { 1, 0xBEEF, 3 }));
                Assert.Equal(new ushort[] { 1, 0xBEEF, 3 }, map.ReadRegisters(1000, 3));
                Assert.Equal(0xBEEF, dev.State.Registers[1001]);
            }
        }

        [Fact]
        public void NoDeviceOrWrongAddressIsNotFound()
        {
            int port;
            // Disposing at once leaves a port number on which nothing listens.
            using (var dev = new Device())
                port = dev.Port;
            var client = new ModbusClient();
            Assert.Null(client.CheckDeviceAndGetDataEth("127.0.0.1", port));
            Assert.False(client.CheckDevice("127.0.0.1:" + port, 1, 115200));

            // A device on address 1 is not found when address 5 is asked for.
            using (var dev = new Device(addr: 1))
                Assert.False(client.CheckDevice(dev.PortName, 5, 115200));
        }

        [Fact]
        public void RtuFrameWithBadCrcIsRefused()
        {
            var device = new IrisDevice.IrisDevice(31, 2, 1, 0);
            ITransport good = new RtuLoop(device, false);
            ITransport bad = new RtuLoop(device, true);
            var client = new ModbusClient();

            // Pins the CRC routine on a read-holding-registers request (address 1, function 3,
            // start 0, count 10) before the loops rely on it.
            Assert.Equal(0xCDC5, Crc.CRC16(new byte[] { 1, 3, 0, 0, 0, 10 }, 0, 6));
            Assert.True(client.CheckDevice(2, ref good));
            Assert.Equal(31u, client.GetMemMap().IdDevice);
            // Every answer on the bad line fails its CRC, so the same device is not found.
            Assert.False(client.CheckDevice(2, ref bad));
        }

        /// <summary>A serial line to the device stand-in: RTU frames checked and answered; corrupt spoils each answer's CRC.</summary>
        private class RtuLoop : ITransport
        {
            private readonly IrisDevice.IrisDevice device;
            private readonly bool corrupt;
            private readonly Queue<byte> input = new Queue<byte>();

            public RtuLoop(IrisDevice.IrisDevice device, bool corrupt)
            {
                this.device = device;
                this.corrupt = corrupt;
            }

            public TransportType Type => TransportType.Serial;
            public bool Connect() => true;
            public void Disconnect() { }
            public bool IsConnected() => true;
            public void DiscardInBuffer() => input.Clear();

            public void Write(byte[] frame)
            {
                // A frame that fails its CRC, or one that Process answers with null, queues
                // nothing, so the client's read finds no bytes.
                if (!Crc.crcCheck(frame, 0, frame.Length))
                    return;
                // The PDU is the frame without its address byte and its two CRC bytes.
                byte[] pdu = new byte[frame.Length - 3];
                Array.Copy(frame, 1, pdu, 0, pdu.Length);
                byte[] reply = device.Process(frame[0], pdu);
                if (reply == null)
                    return;
                byte[] r = new byte[reply.Length + 3];
                r[0] = frame[0];
                reply.CopyTo(r, 1);
                ushort crc = Crc.CRC16(r, 0, r.Length - 2);
                // The CRC is stored low byte first. Corrupt inverts only the low byte, which is
                // enough to fail the check.
                r[r.Length - 2] = (byte)(corrupt ? ~crc : crc);
                r[r.Length - 1] = (byte)(crc >> 8);
                foreach (var b in r)
                    input.Enqueue(b);
            }

            /// <summary>
            /// Returns at once with whatever is queued, up to count; timeoutMs is not used.
            /// </summary>
            public int Read(byte[] buffer, int offset, int count, int timeoutMs)
            {
                int n = 0;
                while (n < count && input.Count > 0)
                    buffer[offset + n++] = input.Dequeue();
                return n;
            }
        }
    }
}
