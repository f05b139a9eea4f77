// Starts the IRIS device stand-in:
//   IrisDevice.exe <tcp port> [device id=28] [Modbus address=1] [serial number=1] [password=0] [files folder|-] [firmware build=1] [level 2 password|-] [backpack build]
// The files of the folder (e.g. s/pclh, s/el, s/cfg.bin) become the device's files (/s/pclh, ...).
// The build is the firmware and Bluetooth build the device reports (the pages take 0 for no answer).
// The level 2 password opens system settings and calibration. A backpack build attaches an Ethernet
// backpack (address 247) reporting that build.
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
                Console.WriteLine("IrisDevice <tcp port> [device id=28] [Modbus address=1] [serial number=1] [password=0] [files folder|-] [firmware build=1] [level 2 password|-] [backpack build]");
                return 1;
            }
            int port = int.Parse(args[0]);
            ushort id = args.Length > 1 ? ushort.Parse(args[1]) : (ushort)28;
            byte addr = args.Length > 2 ? byte.Parse(args[2]) : (byte)1;
            uint serial = args.Length > 3 ? uint.Parse(args[3]) : 1;
            ushort password = args.Length > 4 ? ushort.Parse(args[4]) : (ushort)0;

            var device = new IrisDevice(id, addr, serial, password, args.Length > 7 && args[7] != "-" ? ushort.Parse(args[7]) : (ushort?)null);
            device.Registers[IrisDevice.REG_IDENT + 7] = device.Registers[IrisDevice.REG_IDENT + 8] = args.Length > 6 ? ushort.Parse(args[6]) : (ushort)1;
            if (args.Length > 5 && args[5] != "-")
                foreach (string f in System.IO.Directory.GetFiles(args[5], "*", System.IO.SearchOption.AllDirectories))
                    device.Files["/" + f.Substring(args[5].TrimEnd('/', '\\').Length + 1).Replace('\\', '/')] = System.IO.File.ReadAllBytes(f);
            if (args.Length > 8)
            {
                device.EthBackpack = new IrisDevice(id, IrisDevice.ADDR_ETH_BACKPACK, serial, password);
                device.Registers[IrisDevice.REG_ETH_BP_AUTO] = 1;
                device.Registers[IrisDevice.REG_ETH_BP_REV] = ushort.Parse(args[8]);
            }
            var slave = new TcpSlave(device, port);
            slave.Start();
            Console.WriteLine("IRIS device id {0}, address {1}, S/N {2} on 127.0.0.1:{3}", id, addr, serial, slave.Port);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
