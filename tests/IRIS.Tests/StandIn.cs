using System;
using IrisDevice;
using IRIS.ModelView;
using Xunit;

namespace IRIS.Tests
{
    // The stand-in device on a free TCP port, opened as the program opens a device it found.
    static class StandIn
    {
        public static TcpSlave Connect(IrisDevice.IrisDevice device)
        {
            var slave = new TcpSlave(device, 0);
            slave.Start();
            BaseModelView.IsOffline = false;
            Assert.True(Global.modbusClient.CheckDevice("127.0.0.1:" + slave.Port, 1, 0));
            Global.modbusClient.SetHandlePort("127.0.0.1:" + slave.Port, 1, 0);
            return slave;
        }

        // A float in two registers, high word first, as the maps read them.
        public static void PutFloat(IrisDevice.IrisDevice d, int addr, float v)
        {
            uint b = BitConverter.ToUInt32(BitConverter.GetBytes(v), 0);
            d.Registers[addr] = (ushort)(b >> 16);
            d.Registers[addr + 1] = (ushort)b;
        }
    }
}
