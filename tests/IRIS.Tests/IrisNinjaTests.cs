using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using IrisDevice;
using IRIS.Model;
using IRIS.ModelView;
using IRIS.ModelView.IrisNinja;
using IRIS.Utilites;
using Modbus.MemoryMap;
using Modbus.ModbusClientNS;
using ModbusLib.ModbusClient.MemoryMapDevice.Param.ninja;
using TortaNex;
using Xunit;
using static Modbus.MemoryMap.MemoryMapDevice;
using static IRIS.Tests.StandIn;

namespace IRIS.Tests
{
    /// <summary>
    /// The IRIS-O (Ninja) page's jobs against the device stand-in started with id 28, through the
    /// tab view models as their views run them (one settings read and one poll while shown). What
    /// the views do in their code-behind (WPF) is done here with the calls they make.
    /// </summary>
    [Collection("Global state")]
    public class IrisNinjaTests
    {
        // MainPage's connection, then the page's SaveDataDev: the Ninja map.
        static TcpSlave Open(IrisDevice.IrisDevice device)
        {
            var slave = StandIn.Connect(device);
            Global.modbusClient.SelectMemMap(DeviceId.ir125);
            return slave;
        }

        static IrisDevice.IrisDevice Ninja() => new IrisDevice.IrisDevice(28, 1, 1, 0);

        static void Put(IrisDevice.IrisDevice d, int id, int value)
        {
            SettingsNew s = IrisNinjaUst.GetSetting(id);
            bool text = s.TypeUst == 3;
            if (s.byteSize == 4)
                d.Registers[s.AddrMb + 1] = (ushort)(text ? value >> 16 : value);
            d.Registers[s.AddrMb] = (ushort)(s.byteSize == 4 && !text ? value >> 16 : value);
        }

        // A step of UpdateCurrentModel, the loop a tab's view runs while it is shown (its exit
        // step asks through the WPF dispatcher).
        static bool Step(BaseModelView vm, string step) =>
            (bool)vm.GetType().GetMethod(step, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(vm, new object[] { CancellationToken.None });

        // The tab's view model as its view's XAML creates it, its settings read and polled once.
        static T Shown<T>(T vm) where T : BaseModelView
        {
            Assert.True(Step(vm, "UpdateSettings") && Step(vm, "UpdateData"));
            return vm;
        }

        [Fact]
        public void InfoTabShowsOrderCodeVersionsAndScreenColour()
        {
            var d = Ninja();
            Put(d, 0, 1); Put(d, 5, 96); Put(d, 6, 220); Put(d, 14, 1); Put(d, 43, 2);
            d.Registers[MMBaseDevice.REG_IDENT + 7] = 105;
            d.Registers[MMBaseDevice.REG_IDENT + 8] = 203;
            using (Open(d))
            {
                var info = Shown(new NinjaInfo_ModelView());
                Assert.Equal("ИРИС-О-96Б-V-A-220V-RS", info.OrderFormula);
                Assert.Equal(new[] { "105", "203" }, new[] { info.VershionPo, info.VershionBle });
                Assert.Equal(2, info.TypeUstColor);
            }
        }

        // The mode, read with the settings group the page maps by position, picks the channels
        // shown; the values and maximeters are read from the device; the two buttons reach it.
        [Fact]
        public void MonitoringShowsTheModesChannelsWithValuesAndMaximeters()
        {
            var d = Ninja();
            Put(d, (int)IrisNinjaIdUst.s2_pNINJA_MODE, 2);
            PutFloat(d, MMIrisO2.REG_MEAS_O2_PRIMARY + 2 * 5, 12.5f);
            PutFloat(d, MMIrisO2.REG_MEAS_O2_SECONDARY + 2 * 5, 0.25f);
            PutFloat(d, MMBaseDevice.REG_MAXIM + 8 + 2, 40f);
            PutFloat(d, MMBaseDevice.REG_MAXIM + 8 + 6, BitConverter.ToSingle(BitConverter.GetBytes(1700000000), 0));
            using (Open(d))
            {
                var shown = Shown(new NinjaMonitoring_ModelView()).MeasureFilter;
                Assert.Equal(new[] { "I1" }, shown.Select(c => c.Name));
                Assert.Equal(ConverterMeasureNinja.get_meas_params(MeasNinja.NINJA_ID_MEASURE_i1, 12.5f, false, false, false, 0, 0), shown[0].ValCur1);
                Assert.Equal(ConverterMeasureNinja.get_meas_params(MeasNinja.NINJA_ID_MEASURE_i1, 0.25f, false, false, false, 0, 0), shown[0].ValCur2);
                Assert.Equal(ConverterMeasureNinja.get_meas_params(MeasNinja.NINJA_ID_MEASURE_i1, 40f, false, false, false, 0, 0), shown[0].ValMax1);
                // The maximum's time is its own record's.
                Assert.Equal(Modbus.Utility.Convert.FromUnixTimeSec(1700000000).ToString("HH:mm:ss | dd.MM.yyyy"), shown[0].CreateTimeOsc);

                Assert.True(Global.modbusClient.GetMemMap().ResetMaxim());
                Assert.True(Global.modbusClient.GetMemMap().SetTestDiods(1));
                Assert.Equal(new ushort[] { 1, 1 }, new[] { d.Registers[MMBaseDevice.REG_MAXIM_RESET], d.Registers[MMBaseDevice.REG_TEST_DIODS] });
            }
        }

        // The connection tab reads its groups and the Bluetooth name, an edit is written and asks
        // for the apply, and the addresses SaveIpParams copies are settings of the tab.
        [Fact]
        public void ConnectionTabReadsItsSettingsAndWritesAnEdit()
        {
            var d = Ninja();
            Put(d, (int)IrisNinjaIdUst.ModbusTCP_Mode, 1);
            Put(d, (int)IrisNinjaIdUst.Rated_Primary_Current_AC__0x1, 600);
            d.Registers[MMBaseDevice.REG_BT_NAME] = 'I' | 'R' << 8;
            d.Registers[MMBaseDevice.REG_BT_NAME + 1] = 'I' | 'S' << 8;
            d.Registers[MMBaseDevice.REG_BT_NAME + 2] = '-' | 'O' << 8;
            d.Registers[MMBaseDevice.REG_ACCESS] = 1;
            using (Open(d))
            {
                var con = Shown(new NinjaConnect_ModelView());
                Assert.Equal("IRIS-O", con.BlName);
                Assert.Equal(1, con.EthProtocol);
                Assert.Equal(600, con.Settings[IrisNinjaIdUst.Rated_Primary_Current_AC__0x1].Value);
                Assert.False(con.IsNeedApplySettings);

                // The device grants access, as checkedPass asks it (its dialog is WPF).
                foreach (var s in con.Settings.Values)
                    s.authorization = () => Global.modbusClient.GetMemMap().GetAccess() > 0;
                con.EthProtocol = 2;
                con.Settings[IrisNinjaIdUst.eth0_ip_addr_static_uint32].StringActualValue = (0x7F000001).ToString();
                Assert.Equal(new ushort[] { 0, 1 }, new[] { d.Registers[IrisNinjaUst.GetSetting(IrisNinjaIdUst.ModbusTCP_Mode).AddrMb], d.Registers[IrisNinjaUst.GetSetting(IrisNinjaIdUst.ETH_144).AddrMb] });
                ushort ip = IrisNinjaUst.GetSetting(IrisNinjaIdUst.eth0_ip_addr_static_uint32).AddrMb;
                Assert.Equal(new ushort[] { 0x7F00, 1 }, new[] { d.Registers[ip], d.Registers[ip + 1] });
                Assert.True(con.IsNeedApplySettings);
                Assert.True(Global.modbusClient.GetMemMap().ApplyUsts());
                Assert.Equal(1, d.Registers[MMBaseDevice.REG_APPLY_USTS]);
            }
        }

        // A device that stops answering: the tab's read fails and keeps what it showed.
        [Fact]
        public void ConnectionTabKeepsItsValuesWhenTheDeviceDoesNotAnswer()
        {
            var d = Ninja();
            Put(d, (int)IrisNinjaIdUst.DHCP_Mode, 1);
            var con = new NinjaConnect_ModelView();
            using (Open(d))
                Assert.True(Step(con, "UpdateSettings"));
            Put(d, (int)IrisNinjaIdUst.DHCP_Mode, 0);
            Assert.False(Step(con, "UpdateSettings"));
            Assert.Equal(1, con.Settings[IrisNinjaIdUst.DHCP_Mode].Value);
        }

        // The outputs tab: an output's settings read by its DoModel, the inputs and outputs polled
        // (DiDoModelView.UpdateData), the output reset and switched on by telecontrol as the tab's
        // buttons do it, and an analog output bound to a measurement.
        [Fact]
        public void OutputsTabReadsAnOutputAndInputsAndSetsTheOutput()
        {
            var d = Ninja();
            Put(d, (int)IrisNinjaIdUst.IRIS_USTD_MOD_BK_DO2_LOGIC2, 1);
            Put(d, (int)IrisNinjaIdUst.IRIS_USTD_MOD_BK_DO2_DI1, 0b110);
            d.Registers[MMBaseDevice.REG_DI] = 0b101;
            d.Registers[MMBaseDevice.REG_DO] = 0b010;
            d.Registers[MMBaseDevice.REG_DO_RESET + 1] = 1;
            using (Open(d))
            {
                var output = new DoModel(1);
                Assert.True(output.UpdateSettingsPublic(CancellationToken.None));
                Assert.Equal(1, output.Settings[IRIS.Model.ListSettingsDo.LSD_DOlogic].Value);
                Assert.Equal(0b110, output.Settings[IRIS.Model.ListSettingsDo.LSD_DI].Value);

                var mm = Global.modbusClient.GetMemMap(DeviceId.ir125);
                Assert.Equal(new[] { true, false, true }, mm.GetDI().Take(3));
                Assert.Equal(new[] { false, true, false }, mm.GetDO().Take(3));
                Assert.True(mm.SetDo(output.IdxDo, false) && mm.SetDoExt(output.IdxDo, true));
                Assert.Equal(new ushort[] { 0, 1 }, new[] { d.Registers[MMBaseDevice.REG_DO_RESET + 1], d.Registers[MMBaseDevice.REG_DO_EXT + 1] });

                // An analog output's measurement chosen on the tab is what the tab reads back for it.
                var ao = new AosModel(1, "", new Setting_Model((int)IrisNinjaIdUst.NINJA_ID_SET_AO_meas_id2, 0, "", "", 0, 1), new Setting_Model()) { authorization = () => true };
                ao.MeasIdWithBd = 3;
                Assert.Equal(3, mm.GetAosBpSettings()[2]);
            }
        }

        // The outputs tab's poll (DiDoModelView.UpdateData; the model's constructor needs WPF's
        // dispatcher, so its lists are given as UpdateSettings fills them) with the backpack's data
        // set 1: the outputs' states and the trigger rows' live values, I2 (6) and U2 (8), in milli units.
        [Fact]
        public void OutputsPollWithDataSet1ShowsTheOutputsAndLiveValues()
        {
            var d = Ninja();
            Put(d, (int)NINJA_ID_SETTINGS.NINJA_ID_SET_REG_RUKZAK_BPDATASET, 1);
            d.Registers[MMBaseDevice.REG_DO] = 0b010;
            PutFloat(d, MMIrisO2.REG_MEAS_O2_SECONDARY + 2 * 6, 0.5f);
            PutFloat(d, MMIrisO2.REG_MEAS_O2_SECONDARY + 2 * 8, 0.75f);
            using (Open(d))
            {
                var poll = (DiDoModelView)FormatterServices.GetUninitializedObject(typeof(DiDoModelView));
                poll.DiModels = new ObservableCollection<DiModel>();
                poll.DoModels = new ObservableCollection<DoModel>(Enumerable.Range(0, 3).Select(i => new DoModel(i)));
                typeof(DiDoModelView).GetProperty("SettingsDi").SetValue(poll, IrisNinjaUst.s_pSETTINGS_MASKS_DI.ToDictionary(id => id, id => new Setting_Model()));
                Assert.True(Step(poll, "UpdateData"));
                Assert.Equal(new[] { false, true, false }, poll.DoModels.Select(o => o.DoValue));
                var rows = poll.DoModels[0].PoDo.Where(p => p.IsShowMeasure).ToList();
                Assert.Equal(500, rows.Single(p => p.NumBitPo == (int)IdPoNinja.pl1IN).CurValueSign);
                Assert.Equal(750, rows.Single(p => p.NumBitPo == (int)IdPoNinja.pl1IP).CurValueSign);

                // A backpack with analog outputs whose settings could not be read has no output rows;
                // the poll still goes on.
                poll.AosModels = new ObservableCollection<AosModel>();
                poll.TypeRukzak = 3;
                typeof(DiDoModelView).GetField("currentCountAos", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(poll, 3);
                Assert.True(Step(poll, "UpdateData"));
            }
        }

        // Every setting the tabs build rows for and read in groups is in the map, at registers of
        // its own (the tabs take a missing one's name and address when they are created).
        [Fact]
        public void EverySettingTheTabsShowHoldsItsOwnValue()
        {
            IrisNinjaIdUst[] ids = new[] { NinjaSettings_ModelView.ListEnumSettings, NinjaConnect_ModelView.ListEnumSettings,
                NinjaMonitoring_ModelView.ListEnumSettings, NinjaOscilograph_ModelView.ListEnumSettings, IrisNinjaUst.s_pSETTINGS_1_1,
                IrisNinjaUst.s_pSETTINGS_2, IrisNinjaUst.s_pSETTINGS_2_1, IrisNinjaUst.s_pSETTINGS_3, IrisNinjaUst.s_pSETTINGS_3_1,
                IrisNinjaUst.s_pSETTINGS_4, IrisNinjaUst.s_pSETTINGS_6, IrisNinjaUst.s_pSETTINGS_7, IrisNinjaUst.s_pSETTINGS_8,
                IrisNinjaUst.s_pSETTINGS_101addition, IrisNinjaUst.s_pSETTINGS_ETH104, IrisNinjaUst.s_pSETTINGS_PO_OSC,
                IrisNinjaUst.s_pSETTINGS_PO_DO1, IrisNinjaUst.s_pSETTINGS_MASKS_DI }.SelectMany(g => g).Distinct().ToArray();
            Assert.All(ids, id => Assert.NotNull(IrisNinjaUst.GetSetting(id)));
            var d = Ninja();
            foreach (var id in ids)
                Put(d, (int)id, (int)id + 1);
            using (Open(d))
                Assert.Equal(ids.Select(id => (int)id + 1), Global.modbusClient.GetMemMap().GetUstsCons(ids));
        }

        // SaveSettingsToPK and LoadSettings (their file dialogs aside): every setting read from one
        // device, written to another; the password is setting 20, four digits.
        [Fact]
        public void SettingsSavedFromOneDeviceLoadIntoAnother()
        {
            var from = Ninja();
            int[] ids = { (int)IrisNinjaIdUst.TYPE_INPUT_SIGNAL, (int)IrisNinjaIdUst.RANGE_MIN_DISPLAY_I1_OFFSET, (int)IrisNinjaIdUst.OSC_SPEED, (int)IrisNinjaIdUst.NINJA_ID_SET_DI_StartOsc_mask, 20 };
            int[] values = { 4, -5500, 3, 0x12345, 1234 };
            for (int i = 0; i < ids.Length; i++)
                Put(from, ids[i], values[i]);
            int[] saved;
            using (Open(from))
                saved = Global.modbusClient.GetMemMap().GetSettings();
            var to = Ninja();
            using (Open(to))
            {
                var map = Global.modbusClient.GetMemMap();
                Assert.True(map.SetSettings(saved));
                int[] loaded = map.GetSettings();
                Assert.Equal(values, ids.Select(id => loaded[id]));
                Assert.False(map.SetUst(20, 12345));
                Assert.True(map.SetUst(20, 4321));
                Assert.Equal(4321, to.Registers[IrisNinjaUst.GetSetting(20).AddrMb]);
            }
        }

        // The update tab's uploads (UpdateEsp32 and UpdateEthEsp32, run by its worker): the main
        // firmware to /u/iris2.enc, the Ethernet backpack's to /u/bpeth.enc at address 247, each
        // block by block; each image the device checks is a success, so its flashing is started
        // (the password it asks for is a WPF dialog, which offline is not asked), and the link
        // returns to the device's address.
        [Fact]
        public void FirmwareOfDeviceAndBackpackIsSentInBlocksAndFlashed()
        {
            byte[] fw = Enumerable.Range(0, 600).Select(i => (byte)(i * 13)).ToArray();
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, fw);
            var d = Ninja();
            d.EthBackpack = new IrisDevice.IrisDevice(28, IrisDevice.IrisDevice.ADDR_ETH_BACKPACK, 2, 0);
            try
            {
                using (Open(d))
                {
                    BaseModelView.IsOffline = true;
                    var upd = new UpdateModelView();
                    upd.Files[0].PathToNewFIle = upd.Files[1].PathToNewFIle = path;
                    typeof(UpdateModelView).GetField("TaskSaveJournal", BindingFlags.NonPublic | BindingFlags.Instance)
                        .SetValue(upd, new System.ComponentModel.BackgroundWorker { WorkerReportsProgress = true });
                    Func<string, object> run = step => typeof(UpdateModelView).GetMethod(step, BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(upd, new object[] { (ulong)fw.Length * 2, 0 });
                    Assert.Equal(2, run("UpdateEsp32"));
                    Assert.Equal(2, run("UpdateEthEsp32"));
                    Assert.Equal(fw, d.Files["/u/iris2.enc"]);
                    Assert.Equal(fw, d.EthBackpack.Files["/u/bpeth.enc"]);
                    Assert.Equal(2, d.Registers[MMBaseDevice.REG_UPDATE_ESP] + d.EthBackpack.Registers[MMBaseDevice.REG_UPDATE_ESP]);
                    Assert.Equal(1u, Global.modbusClient.GetMemMap().modbusTransport.AddrMb);
                    // A backpack image gone by then fails its upload, and the link still returns to the device.
                    upd.Files[1].PathToNewFIle = path + ".gone";
                    Assert.Equal(-2, run("UpdateEthEsp32"));
                    Assert.Equal(1u, Global.modbusClient.GetMemMap().modbusTransport.AddrMb);
                }
            }
            finally
            {
                File.Delete(path);
                BaseModelView.IsOffline = false;
            }
        }

        // The backpack at 247 opens with the device's current password: after the password change
        // (setting 20) the new one, not the start-up one.
        [Fact]
        public void BackpackOpensWithTheChangedPassword()
        {
            var d = Ninja();
            d.EthBackpack = new IrisDevice.IrisDevice(28, IrisDevice.IrisDevice.ADDR_ETH_BACKPACK, 2, 0);
            using (Open(d))
            {
                var map = Global.modbusClient.GetMemMap();
                Assert.True(map.SetUst(20, 4321));
                Assert.True(map.SetEthBackpackAccess(true));
                map.modbusTransport.SetAddrMb(247u);
                Assert.False(map.SetAccess(0));
                Assert.True(map.SetAccess(4321));
            }
        }

        // A Ninja oscillogram (IvaOscill version 10, data from byte 256): listed, downloaded in
        // blocks of 241 bytes as OscillographView's worker does, and written as COMTRADE.
        [Fact]
        public void OscillogramIsListedDownloadedAndSavedAsComtrade()
        {
            var w = new BinaryWriter(new MemoryStream());
            w.Write(0x05C17700u); w.Write((byte)10); w.Write((byte)2); w.Write((byte)1); w.Write((byte)1);
            w.Write(1_700_000_000_000_000L); w.Write((ushort)1000); w.Write((ushort)2); w.Write((ushort)0);
            w.Write((ushort)0); w.Write(7);
            w.BaseStream.Position = 256;
            for (short i = 0; i < 300; i++)
            {
                w.Write((ushort)(i & 1)); w.Write(i); w.Write((short)-i); w.Write((ushort)0xABCD);
            }
            byte[] file = ((MemoryStream)w.BaseStream).ToArray();
            var d = Ninja();
            d.Files["/OSC/0007.cff"] = file;
            d.Registers[MMBaseDevice.REG_OSC_COUNT] = 1;
            var h = new byte[OscillInfomations.CountByteOscillograms];
            BitConverter.GetBytes(1_700_000_000_000UL).CopyTo(h, 0);
            BitConverter.GetBytes(300u).CopyTo(h, 8);
            BitConverter.GetBytes((uint)file.Length).CopyTo(h, 12);
            h[18] = 7;
            for (int i = 0; i < h.Length; i += 2)
                d.Registers[MMBaseDevice.REG_OSC_LIST + i / 2] = (ushort)(h[i] << 8 | (i + 1 < h.Length ? h[i + 1] : 0));
            string dir = Path.Combine(Path.GetTempPath(), "ninja-osc-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                using (Open(d))
                {
                    var mm = Global.modbusClient.GetMemMap();
                    var list = mm.GetOscillsList((int)mm.ReadCountOscill(), 0, false);
                    Assert.Equal(7, list.Single().oscNum);
                    FileInfomations f = mm.OpenFileInf(2, "/OSC/" + list[0].oscNum.ToString("0000") + ".cff");
                    byte[] data = new byte[f.sizeFile];
                    for (int cnt = 0; cnt < data.Length;)
                    {
                        byte n = (data.Length - cnt) / 241 > 0 ? (byte)241 : (byte)((data.Length - cnt) % 241);
                        Array.Copy(mm.GetBlockFile(f.id, cnt, n), 5, data, cnt, n);
                        cnt += n;
                    }
                    var iva = new IvaOscill();
                    iva.Parse(data, DevicesIris.IrisNinja, -1);
                    OscillogramToComtradeConverter.CreateComtradeFiles(iva, Path.Combine(dir, "osc.cfg"), Path.Combine(dir, "osc.dat"));
                    Assert.True(mm.CloseFile(f.id));
                }
                string[] cfg = File.ReadAllLines(Path.Combine(dir, "osc.cfg"), System.Text.Encoding.GetEncoding(866));
                Assert.Equal("4,2A,2D", cfg[1]);
                Assert.Equal(300, File.ReadAllLines(Path.Combine(dir, "osc.dat")).Length);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        // The oscillograph's UpdateSettings sets the POFLAGSDO mask's Value after the trigger rows
        // are shown (the DO rows read theirs the same way): each row's box follows the mask.
        [Fact]
        public void TriggerRowTellsItsBoxWhenTheSettingsReadSetsTheMask()
        {
            var mask = new Setting_Model();
            var row = new M4_PoSignNinja(M4_PoSignNinja.NinjaPoType.Common) { pPoFlagsDo = mask, NumBitPo = 0 };
            bool? shown = null;
            row.PropertyChanged += (s, e) => { if (e.PropertyName == "IsEnabled") shown = row.IsEnabled; };
            mask.Value = 0xF000F;
            Assert.True(shown);
        }
    }
}
