/*
 * Wraps an IrisDevice register state in a TcpSlave that starts listening as soon as it is
 * constructed; tests connect through PortName and stop the listener by disposing.
 */
using System;
using IrisDevice;

namespace ModbusTests
{
    /// <summary>The IRIS device stand-in, listening on 127.0.0.1 at a free port.</summary>
    internal sealed class Device : IDisposable
    {
        public readonly IrisDevice.IrisDevice State;
        private readonly TcpSlave slave;

        public Device(ushort id = 26, byte addr = 1, uint serial = 123456, ushort password = 0)
        {
            State = new IrisDevice.IrisDevice(id, addr, serial, password);
            // Port 0 leaves the choice of port to the slave, which Port then reads back.
            slave = new TcpSlave(State, 0);
            slave.Start();
        }

        public int Port => slave.Port;
        public string PortName => "127.0.0.1:" + Port;

        public void Dispose() => slave.Dispose();
    }
}
