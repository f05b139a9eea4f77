using System;
using System.Text;
using IrisDevice;
using IRIS.ModelView;
using Modbus.ModbusClientNS;
using Xunit;
using static Modbus.MemoryMap.MemoryMapDevice;

namespace IRIS.Tests
{
    [Collection("Global state")]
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

        // A Ninja or O2 found by a search hands over its quick settings in the list's order and
        // the Bluetooth name after them; a quick setting edited in the row is written to it. The
        // input row offers a choice for each input the pages set (ListUstLn).
        [Theory]
        [InlineData(28)]
        [InlineData(30)]
        public void NinjaAndO2QuickSettingsAreReadAndWritten(ushort id)
        {
            var device = new IrisDevice.IrisDevice(id, 1, 77, 0);
            ushort inAddr = IrisNinjaUst.GetSetting(IrisNinjaIdUst.NINJA_ID_SET_In).AddrMb;
            device.Registers[inAddr] = 3;
            int name = id == 30 ? IrisO2Ust.GetSetting(IrisO2IdUst.IRISO2_ID_SET_btname0).AddrMb : Modbus.MemoryMap.MMBaseDevice.REG_BT_NAME;
            device.Registers[name] = 'I' | 'R' << 8;
            device.Registers[name + 1] = 'I' | 'S' << 8;
            using (var slave = new TcpSlave(device, 0))
            {
                slave.Start();
                DevData dev = new ModbusClient().CheckDeviceAndGetDataEth("127.0.0.1", slave.Port);
                Assert.Equal(3, dev.FastSettings[0]);
                Assert.Equal(BitConverter.ToInt32(Encoding.ASCII.GetBytes("IRIS"), 0), dev.FastSettings[12]);

                BaseModelView.IsOffline = false;
                var fs = new FastSettingsModelView(dev.Id);
                Assert.Equal(IrisNinjaUst.FastSettings.Length, fs.Settings.Count);
                Assert.Equal(Enum.GetValues(typeof(BaseModelView.ListUstLn)).Length, fs.Ninja_In.itemSourceCb.Count);
                var row = new MainPageModelView().addDevicesData(dev.Name, dev.AddrMb, dev.PortName, dev.Baudrate, dev.SerialNum, fs, 1, 0, dev.Id);
                fs.preload = row.preload;
                fs.UpdateFuncSettings();
                fs.Ninja_In.ActualValue = 2;
                Assert.Equal((ushort)2, device.Registers[inAddr]);
            }
        }
    }
}
