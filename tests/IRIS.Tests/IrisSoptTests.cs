using System;
using System.Text;
using IrisDevice;
using IRIS.ModelView;
using Modbus.ModbusClientNS;
using Xunit;
using static Modbus.MemoryMap.MemoryMapDevice;

namespace IRIS.Tests
{
    // The IRIS-SOPT (id 35) against the device stand-in started with its id.
    [Collection("Global state")]
    public class IrisSoptTests
    {
        // MainPage's Ethernet search: a SOPT answering at an address is identified and listed with
        // its serial number and the Bluetooth name of its quick settings.
        [Fact]
        public void SearchListsSoptWithSerialNumberAndName()
        {
            var device = new IrisDevice.IrisDevice(35, 1, 3535, 0);
            device.Registers[976] = 'S' | 'O' << 8;
            device.Registers[977] = 'P' | 'T' << 8;
            using (var slave = new TcpSlave(device, 0))
            {
                slave.Start();
                DevData dev = new ModbusClient().CheckDeviceAndGetDataEth("127.0.0.1", slave.Port);
                var list = new MainPageModelView();
                var fs = new FastSettingsModelView(dev.Id);
                var row = list.addDevicesData(dev.Name, dev.AddrMb, dev.PortName, dev.Baudrate, dev.SerialNum, fs, 1, 0, dev.Id);

                Assert.Equal(1u, list.CountDev);
                Assert.Equal(35u, row.DeviceData.Id);
                Assert.Equal(3535, row.DeviceData.SerialNum);
                // MainPage decodes the name from quick settings 2..4.
                Assert.Equal(BitConverter.ToInt32(Encoding.ASCII.GetBytes("SOPT"), 0), dev.FastSettings[2]);
                Assert.True(fs.IsSopt);
            }
        }
    }
}
