using IrisDevice;
using IRIS.ModelView;
using Modbus.ModbusClientNS;
using Xunit;

namespace IRIS.Tests
{
    public class DeviceSearchTests
    {
        // MainPage's Ethernet search below the window: the device answering at an address is
        // identified, listed, and its row's preload makes it the device the program talks to.
        [Fact]
        public void DeviceFoundOverEthernetIsListedAndOpenedForTheProgram()
        {
            var device = new IrisDevice.IrisDevice(29, 1, 4242, 0);
            using (var slave = new TcpSlave(device, 0))
            {
                slave.Start();
                var ip = new MyIpAddr(127 | 1 << 24, slave.Port);

                DevData dev = new ModbusClient().CheckDeviceAndGetDataEth(ip.IpStr, ip.Port);
                var list = new MainPageModelView();
                var row = list.addDevicesData(dev.Name, dev.AddrMb, dev.PortName, dev.Baudrate, dev.SerialNum,
                    new FastSettingsModelView(dev.Id), 1, 0, dev.Id);
                row.preload();

                Assert.Equal(1u, list.CountDev);
                Assert.Equal(29u, row.DeviceData.Id);
                Assert.Equal(4242, row.DeviceData.SerialNum);
                Assert.Equal("127.0.0.1:" + slave.Port, row.DeviceData.PortName);
                device.Registers[300] = 77;
                Assert.Equal((ushort)77, Global.modbusClient.GetMemMap().ReadRegister(300));
            }
        }
    }
}
