using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using Configuration;
using IrisDevice;
using IRIS.ModelView;
using IRIS.ModelView.IrisDin;
using Modbus.MemoryMap;
using TortaNex;
using Xunit;
using static Modbus.MemoryMap.MemoryMapDevice;

namespace IRIS.Tests
{
    /// <summary>
    /// The IRIS-DIN page's jobs against the stand-in device started with id 33. The page and
    /// IrisDinModelView need WPF's dispatcher, so the jobs go through the screen models and the
    /// map calls the page makes.
    /// </summary>
    [Collection("Global state")]
    public class IrisDinTests : IDisposable
    {
        private readonly IrisDevice.IrisDevice device = new IrisDevice.IrisDevice(33, 1, 3301, 4321);
        private readonly TcpSlave slave;
        private MMIrisDin Map => (MMIrisDin)Global.modbusClient.GetMemMap();

        public IrisDinTests()
        {
            slave = StandIn.Connect(device);
        }

        public void Dispose()
        {
            slave.Dispose();
        }

        private static ushort Addr(int id) => IrisDinUst.GetSetting(id).AddrMb;

        // The device search lists the device as an IRIS-DIN with its quick settings, read by id
        // (MainPage then opens it with GoToIrisDinPage).
        [Fact]
        public void SearchFindsTheDinWithItsQuickSettings()
        {
            device.Registers[Addr(10) + 1] = 10000;
            device.Registers[Addr(13)] = 600;
            var dev = new Modbus.ModbusClientNS.ModbusClient().CheckDeviceAndGetDataEth("127.0.0.1", slave.Port);
            Assert.Equal(33u, dev.Id);
            Assert.Equal(3301, dev.SerialNum);
            Assert.Equal(new[] { 10000, 0, 600 }, dev.FastSettings.Take(3));
        }

        // Settings load reads all 561 settings; a setting edited on the settings screen is written.
        [Fact]
        public void SettingsAreReadAndAnEditIsWritten()
        {
            device.Registers[Addr(11)] = 1;
            device.Registers[Addr(106) + 1] = 50;
            int[] ust = Map.GetSettings();
            Assert.Equal(561, ust.Length);
            Assert.Equal(50, ust[106]);

            var m3 = new M3_SettingsModelView_IrisDin();
            m3.U2n.Value = ust[11];
            Assert.Equal(1, m3.U2n.Value);
            m3.Tn.ActualValue = "1";
            Assert.Equal(1, device.Registers[Addr(7)]);
        }

        // The measurements tab shows the device's primary and secondary values at their places and
        // the energy counters in kW·h.
        [Fact]
        public void MeasurementsShowTheDeviceValues()
        {
            StandIn.PutFloat(device, MMIrisDin.REG_DIN_AOS_PRIMARY + 2 * (int)IdIrisDinReadSign.I_a, 250f);
            StandIn.PutFloat(device, MMIrisDin.REG_DIN_AOS_SECONDARY + 2 * (int)IdIrisDinReadSign.I_a, 2.5f);
            StandIn.PutFloat(device, MMIrisDin.REG_DIN_AOS_PRIMARY + 2 * (int)IdIrisDinReadSign.Freq, 50f);
            device.Registers[MMIrisDin.REG_DIN_COUNTERS + 2] = 0x0012;
            device.Registers[MMIrisDin.REG_DIN_COUNTERS + 3] = 0xD687;
            var m2 = new M2ModelView_IrisDin();
            var m3 = new M3_SettingsModelView_IrisDin();

            Assert.True(m2.UpdateData(ref m3));
            Assert.Contains("250", m2.M2I[0].ValCur1);
            Assert.Contains("2", m2.M2I[0].ValCur2);
            Assert.Equal(50f, m2.M2Power.Freq);
            Assert.Contains("234 кВт*ч", m2.M2PowerDop[0].Val1);
        }

        // The phase voltage rows (Ua, Ub, Uc) show the phase voltages and the line voltage rows
        // (Uab, Ubc, Uca) the line voltages.
        [Fact]
        public void VoltageRowsShowTheirOwnVoltages()
        {
            StandIn.PutFloat(device, MMIrisDin.REG_DIN_AOS_PRIMARY + 2 * (int)IdIrisDinReadSign.U_a, 5700f);
            StandIn.PutFloat(device, MMIrisDin.REG_DIN_AOS_PRIMARY + 2 * (int)IdIrisDinReadSign.U_ab, 9900f);
            var m2 = new M2ModelView_IrisDin();
            var m3 = new M3_SettingsModelView_IrisDin();

            Assert.True(m2.UpdateData(ref m3));
            Assert.Equal("Ua", m2.M2U[0].Name);
            Assert.StartsWith("5.700", m2.M2U[0].ValCur1);
            Assert.Equal("Uab", m2.M2U[3].Name);
            Assert.StartsWith("9.900", m2.M2U[3].ValCur1);
        }

        // An output module shows its operated protection with the value it compares, and the
        // telecontrol buttons switch the output.
        [Fact]
        public void ProtectionStateIsShownAndTelecontrolSwitchesTheOutput()
        {
            int bit = 1 * 21 + (int)IdPoIrisDin.Umax;
            device.Registers[MMIrisDin.REG_DIN_PO + bit / 16] = (ushort)(1 << bit % 16);
            StandIn.PutFloat(device, MMIrisDin.REG_DIN_AOS_SECONDARY + 2 * (int)IdIrisDinReadSign.U_ab, 105f);
            var m4 = new M4_DoModelView_IrisDin(1);
            m4.ReinitSettings();

            bool[] po = Map.GetPO(out int cosFi);
            Assert.True(m4.UpdateData(po, Map.GetDIv2(200), false, false, false, Map.GetAOSSecondary(), Map.GetAOSPrimary(), cosFi, 0, 0, null));
            var umax = m4.PoDo.Single(p => p.NumBitPo == (int)IdPoIrisDin.Umax);
            Assert.True(umax.Po);
            Assert.Equal(105f, umax.CurValueSign);

            Assert.True(Map.SetDoExt(1, true));
            Assert.Equal(1, device.Registers[MMBaseDevice.REG_DO_EXT + 1]);
        }

        // Telecontrol of an extension module's output (the DI/DO tab's buttons, by global index)
        // lands in that output's own register and changes no command register.
        [Fact]
        public void ExtensionOutputTelecontrolLandsInItsOwnRegister()
        {
            ushort[] before = (ushort[])device.Registers.Clone();
            Assert.True(Map.SetDoExt(16, true) && Map.SetDoExt(99, true));
            var changed = Enumerable.Range(0, before.Length).Where(i => device.Registers[i] != before[i]);
            Assert.Equal(new[] { MMIrisDin.REG_DIN_DO_EXT + 16 - 8, MMIrisDin.REG_DIN_DO_EXT + 99 - 8 }, changed);
        }

        // An oscillogram is downloaded from /OSC/NNNN.gzi in blocks, unpacked and written as
        // COMTRADE in the IRIS-DIN layout, as the page's download worker does.
        [Fact]
        public void OscillogramIsDownloadedAndSavedAsComtrade()
        {
            byte[] osc = new byte[IvaOscill.OscillogramDataOffsetIris120 + 4 * 6];
            BitConverter.GetBytes(0x05C17700u).CopyTo(osc, 0);
            osc[4] = 10;
            osc[5] = 1;
            osc[6] = 1;
            BitConverter.GetBytes((ushort)1000).CopyTo(osc, 16);
            for (int i = 0; i < 4; i++)
            {
                int p = IvaOscill.OscillogramDataOffsetIris120 + i * 6;
                BitConverter.GetBytes((ushort)(i & 1)).CopyTo(osc, p);
                BitConverter.GetBytes((short)(10 * i)).CopyTo(osc, p + 2);
                BitConverter.GetBytes((ushort)0xABCD).CopyTo(osc, p + 4);
            }
            var packed = new MemoryStream();
            using (var gz = new GZipStream(packed, CompressionMode.Compress))
                gz.Write(osc, 0, osc.Length);
            device.Files["/OSC/0003.gzi"] = packed.ToArray();
            device.Registers[MMBaseDevice.REG_OSC_COUNT] = 1;
            Assert.Equal((ushort)1, Map.ReadCountOscill());

            byte[] bytes = ReadFile("/OSC/" + 3.ToString("0000") + ".gzi");
            var data = new MemoryStream();
            using (var gz = new GZipStream(new MemoryStream(bytes), CompressionMode.Decompress))
                gz.CopyTo(data);
            var oscill = new IvaOscill();
            oscill.Parse(data.ToArray(), DevicesIris.IrisDin, 1);

            string name = Path.Combine(Path.GetTempPath(), "irisdin_osc3");
            OscillogramToComtradeConverter.CreateComtradeFiles(oscill, name + ".cfg", name + ".dat", 0);
            Assert.Equal(4, oscill.RecordsCount);
            Assert.Equal(4, File.ReadAllLines(name + ".dat").Length);
        }

        private byte[] ReadFile(string path)
        {
            FileInfomations fi = Map.OpenFileInf(2, path);
            byte[] bytes = new byte[fi.sizeFile];
            for (int offset = 0; offset < bytes.Length;)
            {
                int cnt = Math.Min(241, bytes.Length - offset);
                Array.Copy(Map.GetBlockFile(fi.id, offset, cnt), 5, bytes, offset, cnt);
                offset += cnt;
            }
            Map.CloseFile(fi.id, false);
            return bytes;
        }

        // A flexible-logic output chosen for an output module is kept in the configuration,
        // written to /s/cfg.bin in blocks and found again in the configuration read back.
        [Fact]
        public void FlexLogicOutputBindingIsSavedInTheConfigurationFileAndReadBack()
        {
            var cfg = new DeviceConfiguration.Config(33);
            var names = Enumerable.Range(1, 8).Select(i => "DO" + i).ToList();
            var ti = TeleInput.GroupInfo.Select(g => new List<string>()).ToList();
            var to = TeleOutput.GroupInfo.Select(g => new List<uint>()).ToList();
            ConfigHelper.UpdateForIrisDin(cfg, new List<string> { "DI1" }, names, new List<string>(), new List<string>(), ti, to);
            Assert.True(ConfigHelper.SetFlOutputBinding(cfg, FlHelper.GetFlSignalUID(FlHelper.FlSignalType.BinaryOut, 2), 17));
            // A telecontrol output with no entry yet is added, and the page is told there is a change to save.
            Assert.True(ConfigHelper.SetFlTeleOutputBinding(cfg, (uint)TeleOutput.GroupInfo[0].GroupIdx, 0, 55));

            byte[] bytes = cfg.ToByteArray();
            byte id = Map.OpenFile(0, "/s/cfg.bin")[0];
            for (int offset = 0; offset < bytes.Length; offset += 235)
            {
                int cnt = Math.Min(235, bytes.Length - offset);
                Assert.NotNull(Map.SetBlockFile(id, offset, bytes.Skip(offset).Take(cnt).ToArray(), cnt));
            }
            Assert.True(Map.CloseFile(id));

            var back = new DeviceConfiguration.Config(33);
            Assert.Equal(DeviceConfiguration.CfgResultCode.OK, back.ParseConfig(ReadFile("/s/cfg.bin")));
            Assert.Equal(17u, ConfigHelper.GetDoSourceByDoIdx(back, 2));
            Assert.Equal(uint.MaxValue, ConfigHelper.GetDoSourceByDoIdx(back, 20));
            Assert.Equal(55u, ConfigHelper.GetToIds(back)[0][0]);
            // The editor gets no program from it: an empty image, which the tab's poll reads as none.
            Assert.Empty(ConfigHelper.GetProject(back).Bytecode);
        }

        // The communication tab applies the port's settings and shows the second Ethernet port's
        // addresses from its own diagnostics; its ICD export is then the two-port file.
        [Fact]
        public void CommunicationSettingsAreAppliedAndSecondPortShown()
        {
            device.Registers[MMIrisDin.REG_DIN_CUR_IFACE] = 1;
            Assert.Equal(1, Map.GetCurrentInterfaceIdx());
            Assert.True(Map.ApplyConnectionSettings2());
            Assert.Equal(1, device.Registers[MMIrisDin.REG_DIN_APPLY_RS485_2]);

            device.Registers[MMBaseDevice.REG_ETH_DIAG] = 2;
            device.Registers[MMBaseDevice.REG_ETH2_DIAG] = 2;
            device.Registers[MMBaseDevice.REG_ETH2_DIAG + 5] = 0x0A01;
            var m6 = new M6_IrisDin_CommModelView();
            m6.UpdateEthDiag();
            Assert.True(m6.ShowEthernet2Params);
            Assert.Equal(0x0A01, m6.DHCP_ip2);
            Assert.Contains("AP2", System.Text.Encoding.UTF8.GetString(IRISResourcesLibrary.Resources.Resource1.IrisDin_2ETH));
        }

        // The AI/AO tab reads which modules are fitted and the inputs' values; the update tab
        // reads the first module's version at 547 and still finds the device in its firmware.
        [Fact]
        public void AnalogModulesAndInputsAreRead()
        {
            device.Registers[MMBaseDevice.REG_HW_INFO + 2] = 4;
            StandIn.PutFloat(device, MMBaseDevice.REG_AI_VALUES + 2 * 3, 12.5f);
            device.Registers[547] = 3;
            Assert.Equal(4, Map.GetHwInfo().countAi);
            Assert.Equal(12.5f, Map.GetAisValuesFloat()[3]);
            Assert.Equal(3, Map.ReadRegisters(547, 4)[0]);
            Assert.True(Map.checkIsFirmware());
        }

        // The counter log of the logs tab is switched on through the IRIS-DIN table's log switch.
        [Fact]
        public void CounterLogSwitchIsTheDinSetting()
        {
            var pc = new PcLogModelView((int)Modbus.ModbusClientNS.DeviceId.irdin);
            pc.IsPcLogEnabled.BoolActualValue = true;
            Assert.Equal(1, device.Registers[Addr(0x14D)]);
        }

        // The page opened offline with no file loads the embedded defaults (LoadSettingsDefault →
        // LoadSettings; its model holds WPF types, which don't load here): each entry, found in the
        // table by its address as the load finds it, passes the load's check (SettingsNew.InRange),
        // so nothing is refused and left at the middle of its range.
        [Fact]
        public void OfflineDefaultsLoadWithNothingRefused()
        {
            var file = XDocument.Load(new MemoryStream(IRISResourcesLibrary.Resources.Resource1.default_cfg_irisdin));
            SettingsNew[] table = IrisDinUst.GetSettings();
            var refused = file.Root.Elements("Setting")
                .Where(s => !table.First(t => t.AddrMb == (int)s.Attribute("Addr")).InRange((int)s.Attribute("Value")));
            Assert.Empty(refused.Select(s => (string)s.Attribute("AddrHex")));
        }

        // A wrong password opens nothing; the password change takes four digits only; with no
        // answer the settings load gets nothing.
        [Fact]
        public void WrongPasswordAndNoAnswerAreRefused()
        {
            Assert.False(Map.SetAccess(1111));
            Assert.True(Map.SetAccess(4321));
            Assert.False(Map.SetUst(15, 12345));
            Assert.True(Map.SetUst(15, 1234));
            Assert.Equal(1234, device.Registers[Addr(15) + 1]);
            slave.Dispose();
            Assert.Null(Map.GetSettings());
            Assert.Null(Map.GetPO(out _));
        }
    }
}
