// Starts the IRIS device stand-in:
//   IrisDevice.exe <tcp port> [device id=28] [Modbus address=1] [serial number=1] [password=0]
using System;
using System.Threading;

namespace IrisDevice
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("IrisDevice <tcp port> [device id=28] [Modbus address=1] [serial number=1] [password=0]");
                return 1;
            }
            int port = int.Parse(args[0]);
            ushort id = args.Length > 1 ? ushort.Parse(args[1]) : (ushort)28;
            byte addr = args.Length > 2 ? byte.Parse(args[2]) : (byte)1;
            uint serial = args.Length > 3 ? uint.Parse(args[3]) : 1;
            ushort password = args.Length > 4 ? ushort.Parse(args[4]) : (ushort)0;

            var slave = new TcpSlave(new IrisDevice(id, addr, serial, password), port);
            slave.Start();
            Console.WriteLine("IRIS device id {0}, address {1}, S/N {2} on 127.0.0.1:{3}", id, addr, serial, slave.Port);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
