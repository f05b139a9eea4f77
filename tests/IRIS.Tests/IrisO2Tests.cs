using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using IrisDevice;
using IRIS.ModelView;
using IRIS.ModelView.IrisO2;
using Modbus.MemoryMap;
using TortaNex;
using Xunit;
using static Modbus.MemoryMap.MemoryMapDevice;
using static IRIS.Tests.StandIn;

namespace IRIS.Tests
{
    // The IRIS-O2 page's jobs against the stand-in device started with id 30.
    [Collection("Global state")]
    public class IrisO2Tests
    {
        /// <summary>
        /// Looks up the setting's Modbus address, so a test writes the same register the map later
        /// reads.
        /// </summary>
        static ushort Addr(IrisO2IdUst id) => IrisO2Ust.GetSetting(id).AddrMb;

        // The tab views start their model's polling; one settings read as they do it.
        static bool ReadSettings(BaseModelView vm, string method = "UpdateSettings")
        {
            // Selects the non-public instance overload that takes a single CancellationToken, then
            // casts the boxed result of Invoke to bool.
            var m = vm.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(CancellationToken) }, null);
            return (bool)m.Invoke(vm, new object[] { CancellationToken.None });
        }

        /// <summary>
        /// Passing true lets Activator use a non-public parameterless constructor, so page types
        /// that aren't public can still be created by name.
        /// </summary>
        static BaseModelView Internal(string name) =>
            (BaseModelView)Activator.CreateInstance(typeof(BaseModelView).Assembly.GetType("IRIS.ModelView.IrisO2." + name), true);

        static object Prop(object o, string name) => o.GetType().GetProperty(name).GetValue(o);

        /// <summary>
        /// Packs bytes two to a register with the first byte high. An odd trailing byte becomes the
        /// high half and the low half is 0, so { 0x41, 0x48, 0x01 } gives 0x4148 and 0x0100.
        /// </summary>
        static void SetRegs(IrisDevice.IrisDevice d, int addr, byte[] bytes)
        {
            for (int i = 0; i < bytes.Length; i += 2)
                d.Registers[addr + i / 2] = (ushort)(bytes[i] << 8 | (i + 1 < bytes.Length ? bytes[i + 1] : 0));
        }

        /// <summary>
        /// BitConverter gives the float's bytes in machine order, and reversing them gives
        /// big-endian order. For example, 12.5f is 0x41480000, so SetRegs stores 0x4148 and then
        /// 0x0000, high word first.
        /// </summary>
        static byte[] Be(float v) => Enumerable.Reverse(BitConverter.GetBytes(v)).ToArray();

        [Fact]
        public void EverySettingAnO2PageAsksForIsInTheO2Map()
        {
            // Collects every id that any O2 page, buffer group or quick-settings list asks for.
            // O2Monitoring_ModelView is not public, so its static ListEnumSettings field is read
            // through the type of an instance made by Internal.
            var ids = Enum.GetValues(typeof(IrisO2IdUst)).Cast<IrisO2IdUst>()
                .Concat(IrisO2Ust.ListBuffersUsts.SelectMany(g => g)).Concat(IrisO2Ust.FastSettings)
                .Concat(O2Settings_ModelView.ListEnumSettings).Concat(O2Connect_ModelView.ListEnumSettings)
                .Concat((IrisO2IdUst[])Internal("O2Monitoring_ModelView").GetType().GetField("ListEnumSettings").GetValue(null))
                .Concat(O2Oscilograph_ModelView.ListEnumSettings);
            // The id's name is the assertion message, so a failure names the missing setting.
            foreach (var id in ids)
                Assert.True(IrisO2Ust.GetSetting(id) != null, id.ToString());
            // These two plain int ids go through the int overload of GetSetting; id 20 is also
            // written by number in the settings-copy test.
            foreach (int id in new[] { 20, 43 })
                Assert.NotNull(IrisO2Ust.GetSetting(id));
            // Each page reads its settings with the groups it reads from the device, each once.
            var settingsGroups = new[] { IrisO2Ust.s_pSETTINGS_2, IrisO2Ust.s_pSETTINGS_1_1, IrisO2Ust.s_pSETTINGS_2_1,
                IrisO2Ust.s_pSETTINGS_3, IrisO2Ust.s_pSETTINGS_3_1, IrisO2Ust.s_pSETTINGS_7, IrisO2Ust.s_pSETTINGS_8 }.SelectMany(g => g);
            var connectGroups = new[] { IrisO2Ust.s_pSETTINGS_3_1, IrisO2Ust.s_pSETTINGS_4, IrisO2Ust.s_pSETTINGS_6,
                IrisO2Ust.s_pSETTINGS_101addition }.SelectMany(g => g);
            // Except leaves only the ids a page reads that none of its groups covers, so an empty
            // result means each one is fetched with those groups.
            Assert.Empty(O2Settings_ModelView.ListEnumSettings.Except(settingsGroups));
            Assert.Empty(O2Connect_ModelView.ListEnumSettings.Except(connectGroups));
            // A distinct count equal to the length means no id appears twice in the settings
            // page's list.
            Assert.Equal(O2Settings_ModelView.ListEnumSettings.Length, O2Settings_ModelView.ListEnumSettings.Distinct().Count());
            // The device list writes the O2's quick settings by the Ninja's ids: the same registers.
            foreach (var id in IrisNinjaUst.FastSettings)
                Assert.Equal(IrisNinjaUst.GetSetting(id).AddrMb, IrisO2Ust.GetSetting((int)id).AddrMb);
        }

        // OscillographO2View's sampling list (×1, ×2, ×1/2, ×1/4) binds its index to s_SAMPL_FREQ's value as is.
        [Fact]
        public void SamplingRateIsAListIndex()
        {
            var s = IrisO2Ust.GetSetting(IrisO2IdUst.s_SAMPL_FREQ);
            // The model gets the table's divider, address, dimension and type. Its raw Value is
            // set to LFDV_05X's numeric value.
            var rate = new Model.Setting_Model((int)IrisO2IdUst.s_SAMPL_FREQ, 0, "1234", s.LongName, 0, (int)s.Divider, (short)s.AddrMb,
                s.Dimension, (Model.Setting_Model.EnumUstType)s.TypeUst) { Value = (int)ListFDVin.LFDV_05X };
            // IsType both checks that ActualValue stays an int (not a scaled number) and returns
            // it. The expected 2 is the position of ×1/2 in the list order given above.
            Assert.Equal(2, Assert.IsType<int>(rate.ActualValue));
        }

        [Fact]
        public void InfoShowsWhatTheDeviceHolds()
        {
            // Judging by the copy test, the last constructor argument is the password SetAccess
            // must match; 0 is used here.
            var device = new IrisDevice.IrisDevice(30, 1, 5, 0);
            // An RS-485 flag of 1, colour 0 and identification word 105 are expected to show as
            // the "-RS" order suffix, the yellow image and version "105".
            device.Registers[Addr(IrisO2IdUst.IRISO2_ID_SET_SYS_RS485)] = 1;
            device.Registers[Addr(IrisO2IdUst.IRISO2_ID_SET_SYS_color)] = 0;
            device.Registers[MMBaseDevice.REG_IDENT + 7] = 105;
            using (Connect(device))
            {
                var vm = Internal("O2Info_ModelView");
                Assert.True(ReadSettings(vm));
                Assert.EndsWith("-RS", (string)Prop(vm, "OrderFormula"));
                Assert.Equal("/Resources/Images/O2_Yellow.png", Prop(vm, "SostBackgrountImages"));
                Assert.Equal("105", Prop(vm, "VershionPo"));
            }
        }

        [Fact]
        public void MonitoringShowsMeasurementsAndSendsResetAndLedTest()
        {
            var device = new IrisDevice.IrisDevice(30, 1, 5, 0);
            device.Registers[Addr(IrisO2IdUst.s_wAvtomatik)] = 1;
            // Channel 7 of the primary measurement block takes two registers per float, so it
            // starts 14 registers in. The value is stored big-endian.
            SetRegs(device, MemoryMapDevice.MMIrisO2.REG_MEAS_O2_PRIMARY + 2 * 7, Be(12.5f));
            using (Connect(device))
            {
                var vm = Internal("O2Monitoring_ModelView");
                Assert.True(ReadSettings(vm));
                // Settings are read before data, the same order the tab view's polling uses; the
                // rows are then filled from the data read.
                Assert.True(ReadSettings(vm, "UpdateData"));
                var u1 = ((IEnumerable<M2_ChannelData>)Prop(vm, "MeasureList")).First(c => c.Name == "U1");
                // Only the leading digits are checked, so whatever the display appends after them
                // doesn't matter.
                Assert.StartsWith("12.5", u1.ValCur1);

                // The view's buttons, once the password is checked.
                Assert.True(Global.modbusClient.GetMemMap().ResetMaxim());
                // Each call writes 1 to its command register, and the two asserts that follow
                // check those writes.
                Assert.True(Global.modbusClient.GetMemMap().SetTestDiods(1));
                Assert.Equal(1, device.Registers[MMBaseDevice.REG_MAXIM_RESET]);
                Assert.Equal(1, device.Registers[MMBaseDevice.REG_TEST_DIODS]);
            }
        }

        [Fact]
        public void ConnectionSettingsAreReadEditedAndApplied()
        {
            var device = new IrisDevice.IrisDevice(30, 1, 5, 0);
            device.Registers[Addr(IrisO2IdUst.ADR_MB)] = 7;
            // Two ASCII characters are packed low byte first, 'O' low and '2' high, and the page
            // reads them back as "O2".
            device.Registers[Addr(IrisO2IdUst.IRISO2_ID_SET_btname0)] = 'O' | '2' << 8;
            using (Connect(device))
            {
                var vm = new O2Connect_ModelView();
                Assert.True(ReadSettings(vm));
                Assert.Equal(7, vm.Settings[IrisO2IdUst.ADR_MB].Value);
                Assert.Equal("O2", vm.BlName);
                // The rate and parity lists bind their index to the setting's value as is.
                Assert.IsType<int>(vm.Settings[IrisO2IdUst.BAUD_MB].ActualValue);
                Assert.IsType<int>(vm.Settings[IrisO2IdUst.PARITY_MB].ActualValue);

                // The password dialog stands aside: access is granted.
                var adr = vm.Settings[IrisO2IdUst.ADR_MB];
                // Replacing the authorization delegate with one that returns true lets the edit go
                // through without the password dialog.
                adr.authorization = () => true;
                // Setting ActualValue writes 12 straight into the device register and marks the
                // page as needing its settings applied.
                adr.ActualValue = 12;
                Assert.Equal(12, device.Registers[Addr(IrisO2IdUst.ADR_MB)]);
                Assert.True(vm.IsNeedApplySettings);
                Assert.True(Global.modbusClient.GetMemMap().ApplyUsts());
                Assert.Equal(1, device.Registers[MMBaseDevice.REG_APPLY_USTS]);

                // A new name (the page's BlName) goes to the name's slots, not to SYS_today.
                Assert.True(Global.modbusClient.GetMemMap().SetBluetothName("O2-1"));
                // The page is read again so BlName comes from the device. SYS_today still being 0
                // shows the name write didn't spill into it.
                Assert.True(ReadSettings(vm));
                Assert.Equal("O2-1", vm.BlName);
                Assert.Equal(0, device.Registers[Addr(IrisO2IdUst.IRISO2_ID_SET_SYS_today)]);
            }
        }

        // SettingsO2View: a range picked, the settings saved to a file's values and loaded into
        // another device (only once the password opens access), the password changed, time synced.
        [Fact]
        public void SettingsAreWrittenCopiedWithThePasswordAndTimeIsSynced()
        {
            var from = new IrisDevice.IrisDevice(30, 1, 5, 0);
            int[] saved;
            using (Connect(from))
            {
                var mm = Global.modbusClient.GetMemMap();
                Assert.True(mm.SetUst((int)IrisO2IdUst.BOARD_SOGL_KANALOV_U1, 3));
                // The setting accepts 3 and refuses 6. The refused write leaves 3 in place, which
                // is the value checked in saved further down.
                Assert.False(mm.SetUst((int)IrisO2IdUst.BOARD_SOGL_KANALOV_U1, 6));
                Assert.True(mm.SetUst((int)IrisO2IdUst.DISP_NOMINAL_U1, 150000));
                // Because && short-circuits, the reset to 0 only runs if the write of 2 succeeded.
                Assert.True(mm.SetUst((int)IrisO2IdUst.BOARD_DISP_MODE, 2) && mm.SetUst((int)IrisO2IdUst.BOARD_DISP_MODE, 0));
                // GetSettings returns one value per setting, indexed by id, which is why
                // saved[(int)id] works below.
                saved = mm.GetSettings();
                Assert.True(mm.SetUst(20, 4321));
                // Setting id 20, written by number, lands in register 0x3BD.
                Assert.Equal(4321, from.Registers[0x3BD]);

                var now = new DateTime(2026, 3, 1, 10, 0, 0, DateTimeKind.Local);
                Assert.True(mm.SynchTime(now, TimeZoneInfo.Local));
                // The time written by SynchTime comes back equal from ReadTime.
                Assert.Equal(now, mm.ReadTime());
            }
            Assert.Equal(3, saved[(int)IrisO2IdUst.BOARD_SOGL_KANALOV_U1]);

            var to = new IrisDevice.IrisDevice(30, 1, 6, 1111);
            using (Connect(to))
            {
                var mm = Global.modbusClient.GetMemMap();
                // The target device has password 1111, so loading settings is refused until
                // SetAccess succeeds with that value.
                Assert.False(mm.SetSettings(saved, true));
                Assert.True(mm.SetAccess(1111));
                Assert.True(mm.SetSettings(saved, true));
                // Reading back after the load gives exactly the array saved from the first device.
                Assert.Equal(saved, mm.GetSettings());
                Assert.Equal(3, to.Registers[Addr(IrisO2IdUst.BOARD_SOGL_KANALOV_U1)]);
            }
        }

        // Each setting keeps registers of its own: the 4-byte d_m and the Modbus address written
        // leave the start of measuring and the Bluetooth time as they were. The input list has a
        // choice for each input the pages set (ListUstLn, 0..5).
        [Fact]
        public void SettingsKeepTheirOwnRegistersAndTheInputListHasEachChoice()
        {
            var device = new IrisDevice.IrisDevice(30, 1, 5, 0);
            var ids = new[] { IrisO2IdUst.IRISO2_ID_SET_bt_startMeasure, IrisO2IdUst.IRISO2_ID_SET_time_bt, IrisO2IdUst.IRISO2_ID_SET_d_m, IrisO2IdUst.ADR_MB };
            // Values pair with ids by index. Since 600000 is above 65535, d_m spans two registers,
            // and an overlap with its neighbours would change their read-back values.
            var values = new[] { 1, 30, 600000, 12 };
            using (Connect(device))
            {
                var mm = Global.modbusClient.GetMemMap();
                for (int i = 0; i < ids.Length; i++)
                    Assert.True(mm.SetUst((int)ids[i], values[i]));
                int[] read = mm.GetSettings();
                Assert.Equal(values, ids.Select(id => read[(int)id]));
            }
            var input = IrisO2Ust.GetSetting(IrisO2IdUst.s_N_LN);
            // The input list's Max equals LUL_COMB_I2's value, and the list has one entry for each
            // ListUstLn member.
            Assert.Equal((int)BaseModelView.ListUstLn.LUL_COMB_I2, (int)input.Max);
            Assert.Equal(Enum.GetValues(typeof(BaseModelView.ListUstLn)).Length, input.ParamForCB.Length);
        }

        /// <summary>
        /// BinaryWriter always writes little-endian. Header fields fill the start of the file, the
        /// rest of the first 256 bytes stays zero, and the 8-byte records follow.
        /// </summary>
        static byte[] NinjaOscillogram(int records)
        {
            // The buffer is sized exactly, so the stream can't grow, and ToArray returns all 256 +
            // records * 8 bytes.
            var w = new BinaryWriter(new MemoryStream(new byte[256 + records * 8]));
            w.Write(0x05C17700u); w.Write((byte)10); w.Write((byte)2); w.Write((byte)1); w.Write((byte)0);
            w.Write(1_700_000_000_000_000L); w.Write((ushort)1000); w.Write((ushort)10); w.Write((ushort)0);
            w.Write((ushort)0); w.Write(1);
            for (int i = 0; i < 8; i++) w.Write((ushort)i);
            for (int i = 0; i < 8; i++) w.Write(0.5f);
            w.Seek(256, SeekOrigin.Begin);
            for (int r = 0; r < records; r++)
            {
                // Each record holds two analog words (r and -r), one bit word (r & 1) and the
                // 0xABCD mark.
                w.Write((short)r); w.Write((short)-r); w.Write((ushort)(r & 1)); w.Write((ushort)0xABCD);
            }
            return ((MemoryStream)w.BaseStream).ToArray();
        }

        // OscillographO2View: the list read, one oscillogram downloaded block by block and written
        // as COMTRADE, as the Ninja's files (DoWork); trigger and delete.
        [Fact]
        public void OscillogramIsListedDownloadedAndWrittenAsComtrade()
        {
            var device = new IrisDevice.IrisDevice(30, 1, 5, 0);
            // With 100 records the file is 256 + 800 = 1056 bytes.
            byte[] file = NinjaOscillogram(100);
            device.Files["/OSC/0001.cff"] = file;
            device.Registers[MMBaseDevice.REG_OSC_COUNT] = 1;
            // The 22-byte list entry holds a timestamp at 0, the record count at 8, the file
            // length at 12 and bytes 17 and 18. SetRegs then packs it into registers in big-endian
            // pairs.
            var header = new byte[22];
            BitConverter.GetBytes(1_700_000_000_000UL).CopyTo(header, 0);
            BitConverter.GetBytes(100).CopyTo(header, 8);
            BitConverter.GetBytes(file.Length).CopyTo(header, 12);
            header[17] = 0; header[18] = 1;
            SetRegs(device, MMBaseDevice.REG_OSC_LIST, header);
            // A Guid in the name keeps each run's directory separate.
            string dir = Path.Combine(Path.GetTempPath(), "o2osc" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            using (Connect(device))
            {
                var mm = Global.modbusClient.GetMemMap();
                var list = mm.GetOscillsList((int)mm.ReadCountOscill(), 0, false);
                Assert.Equal(1, (int)list.Single().oscNum);

                // Formatting oscNum 1 with "0000" gives "/OSC/0001.cff", the key under which the
                // file was stored.
                var f = mm.OpenFileInf(2, "/OSC/" + list[0].oscNum.ToString("0000") + ".cff");
                byte[] data = new byte[f.sizeFile];
                for (int read = 0; read < data.Length;)
                {
                    // Blocks are at most 241 bytes, so 1056 bytes arrive as four blocks of 241 and
                    // then one of 92. The cast to byte can't overflow.
                    byte size = (byte)Math.Min(241, data.Length - read);
                    // Each reply's payload starts after a 5-byte head, so copying begins at index
                    // 5.
                    Array.Copy(mm.GetBlockFile(f.id, read, size), 5, data, read, size);
                    read += size;
                }
                Assert.True(mm.CloseFile(f.id, false));
                var osc = new IvaOscill();
                osc.Parse(data, DevicesIris.IrisNinja, -1);
                Assert.Equal(100, osc.RecordsCount);
                string name = Path.Combine(dir, "osc1");
                OscillogramToComtradeConverter.CreateComtradeFiles(osc, name + ".cfg", name + ".dat", 0);
                // In COMTRADE the second .cfg line counts the channels: 3 in total, 2 analog and 1
                // digital.
                Assert.Equal("3,2A,1D", File.ReadAllLines(name + ".cfg")[1]);
                // The .dat file has one line per record.
                Assert.Equal(100, File.ReadAllLines(name + ".dat").Length);

                // Each command writes 1 to its register, which the next two asserts read.
                Assert.True(mm.PuskOscill());
                Assert.True(mm.DeleteAllOscill());
                Assert.Equal(1, device.Registers[MMBaseDevice.REG_OSC_PUSK]);
                Assert.Equal(1, device.Registers[MMBaseDevice.REG_OSC_DELETE]);
            }
            Directory.Delete(dir, true);
        }

        // O2UpdateModelView's upload: /u/irisc.enc written in blocks, the result read, the device
        // restarted.
        [Fact]
        public void FirmwareIsSentBlockByBlockAndTheDeviceRestarted()
        {
            var device = new IrisDevice.IrisDevice(30, 1, 5, 0);
            // The update result is preset to 2, and DoWork is expected to hand that value back in
            // args.Result.
            device.Registers[MMBaseDevice.REG_RES_UPDATE_ESP] = 2;
            string fw = Path.Combine(Path.GetTempPath(), "irisc9.enc");
            // A 1000-byte image of i * 7 truncated to a byte, so its contents are easy to compare.
            byte[] image = Enumerable.Range(0, 1000).Select(i => (byte)(i * 7)).ToArray();
            File.WriteAllBytes(fw, image);
            using (Connect(device))
            {
                var vm = Internal("O2UpdateModelView");
                var files = (System.Collections.ObjectModel.ObservableCollection<Model.FirmwareInfo_Model>)Prop(vm, "Files");
                files[0].PathToNewFIle = fw;
                files[0].IsNeedUpdate = true;
                // A worker with WorkerReportsProgress set is put in the private field, so progress
                // reports on it don't throw InvalidOperationException.
                vm.GetType().GetField("TaskSaveJournal", BindingFlags.NonPublic | BindingFlags.Instance)
                    .SetValue(vm, new BackgroundWorker { WorkerReportsProgress = true });
                var args = new DoWorkEventArgs(null);
                // DoWork is called directly with a null sender, and its outcome is read from
                // args.Result.
                vm.GetType().GetMethod("DoWork", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(vm, new object[] { null, args });

                Assert.Equal(2, args.Result);
                Assert.Equal(image, device.Files["/u/irisc.enc"]);
                Assert.Equal(1, device.Registers[MMBaseDevice.REG_RESTART]);
            }
            File.Delete(fw);
        }

        [Fact]
        public void ADeviceThatStopsAnsweringFailsTheSettingsRead()
        {
            // The view model outlives the connection. The read inside using succeeds, and once the
            // connection is disposed the same read returns false instead of throwing.
            var device = new IrisDevice.IrisDevice(30, 1, 5, 0);
            var vm = new O2Connect_ModelView();
            using (Connect(device))
                Assert.True(ReadSettings(vm));
            Assert.False(ReadSettings(vm));
        }
    }
}
