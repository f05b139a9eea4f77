using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using IrisDevice;
using IRIS.ModelView;
using IRIS.ModelView.IrisSopt;
using IRIS.Utilites;
using Modbus.MemoryMap;
using Modbus.ModbusClientNS;
using TortaNex;
using Xunit;
using static Modbus.MemoryMap.MemoryMapDevice;

namespace IRIS.Tests
{
    // The IRIS-SOPT (id 35) against the device stand-in started with its id. The page's view model
    // needs WPF to start, so each job is followed through the SOPT models and map it calls.
    [Collection("Global state")]
    public class IrisSoptTests
    {
        private static ushort Reg(int id) => IrisSoptUst.GetSetting(id).AddrMb;

        /// <summary>Finds the device as MainPage's Ethernet search does and opens it for the program.</summary>
        private static TcpSlave Open(IrisDevice.IrisDevice device, out DevData dev, out DeviceModelView row)
        {
            var slave = new TcpSlave(device, 0);
            slave.Start();
            dev = new ModbusClient().CheckDeviceAndGetDataEth("127.0.0.1", slave.Port);
            row = new MainPageModelView().addDevicesData(dev.Name, dev.AddrMb, dev.PortName, dev.Baudrate, dev.SerialNum,
                new FastSettingsModelView(dev.Id), 1, 0, dev.Id);
            row.preload();
            BaseModelView.IsOffline = false;
            return slave;
        }

        // The search identifies a SOPT, lists it with its serial number and hands over the
        // Bluetooth name MainPage reads from quick settings 2..4.
        [Fact]
        public void SearchListsSoptWithSerialNumberAndName()
        {
            var device = new IrisDevice.IrisDevice(35, 1, 3535, 0);
            device.Registers[976] = 'S' | 'O' << 8;
            device.Registers[977] = 'P' | 'T' << 8;
            using (Open(device, out DevData dev, out DeviceModelView row))
            {
                Assert.Equal(35u, row.DeviceData.Id);
                Assert.Equal(3535, row.DeviceData.SerialNum);
                Assert.Equal(BitConverter.ToInt32(Encoding.ASCII.GetBytes("SOPT"), 0), dev.FastSettings[2]);
                Assert.True(new FastSettingsModelView(dev.Id).IsSopt);
                Assert.IsType<MMIrisSopt>(Global.modbusClient.GetMemMap());
            }
        }

        // The settings page reads the whole table (an IPv4 address in two registers) and an
        // edited protection threshold goes to its register in hundredths.
        [Fact]
        public void SettingsAreReadWholeAndAnEditedThresholdIsWritten()
        {
            var device = new IrisDevice.IrisDevice(35, 1, 1, 0);
            device.Registers[Reg(38)] = 5;
            device.Registers[Reg(256)] = 0xC0A8;
            device.Registers[Reg(256) + 1] = 0x0001;
            using (Open(device, out _, out _))
            {
                int[] all = Global.modbusClient.GetMemMap().GetSettings();
                Assert.Equal(IrisSoptUst.TOTAL_USTS, all.Length);
                // The settings file matches its entries to slots by address.
                Assert.Equal(all.Length, IrisSoptUst.GetSettings().Select(x => x.AddrMb).Distinct().Count());
                Assert.Equal(5, all[38]);
                Assert.Equal(unchecked((int)0xC0A80001), all[256]);

                var m3 = new M3_SettingsModelView_IrisSopt();
                var high = m3.ProtectList[0];
                Assert.Equal(SoptProtectDef.SoptProtectsList[0].UstId, high.Usrab.Id);
                high.Usrab.ActualValue = "230,5";
                Assert.Equal(23050, device.Registers[Reg(220)]);
            }
        }

        // The DO page shows the pickup of a protection from the PO register and its measured
        // value; the reset button sets the output; the output's name is kept on the device.
        [Fact]
        public void DoPageShowsPickupsAndResetSetsTheOutput()
        {
            var device = new IrisDevice.IrisDevice(35, 1, 1, 0);
            device.Registers[(ushort)MemoryMapDevice.Registers.PO_SIGNAL] = 1 << (int)IdPoIrisSopt.PULSES;
            byte[] kp = BitConverter.GetBytes(4.5f);
            device.Registers[MMIrisSopt.REG_AO_PRIMARY_SOPT + 2 * (int)MeasIrisSopt.ISOPT_ID_MEASURE_kpUab_av] = (ushort)(kp[3] << 8 | kp[2]);
            device.Registers[MMIrisSopt.REG_AO_PRIMARY_SOPT + 2 * (int)MeasIrisSopt.ISOPT_ID_MEASURE_kpUab_av + 1] = (ushort)(kp[1] << 8 | kp[0]);
            using (Open(device, out _, out _))
            {
                var map = Global.modbusClient.GetMemMap();
                var m4 = new M4_DoModelView_IrisSopt(0, new List<Model.Setting_Model>());
                m4.ReinitSettings();
                Assert.True(m4.UpdateData(map.ReadRegister(318), map.ReadRegister(319), map.GetDI(), map.GetDO()[0], map.GetAOSPrimary()));
                var pulses = m4.PoDo.First(p => p.NumBitPo == (int)IdPoIrisSopt.PULSES);
                Assert.True(pulses.Po);
                Assert.Equal(4.5, pulses.CurValueSign, 3);

                Assert.True(map.SetDo(m4.DoIndex, true));
                Assert.Equal(1, device.Registers[MMBaseDevice.REG_DO_RESET]);

                // The output's name goes to its four text settings and reads back from them.
                var names = Enumerable.Range(134, 4).Select(id => new Model.Setting_Model(id, 0, "", "", 0, 1, (short)Reg(id))).ToList();
                new M4_DoModelView_IrisSopt(0, names).DoUserName = "Авария ввода";
                int[] read = map.GetUstsCons(names.Select(n => n.IdUst).ToList());
                for (int i = 0; i < 4; i++)
                    names[i].Value = read[i];
                Assert.Equal("Авария ввода", new M4_DoModelView_IrisSopt(0, names).DoUserName);
            }
        }

        // Measurements: the values reach their rows, up to the ripple (index 11).
        [Fact]
        public void MeasurementsReachTheirRows()
        {
            var device = new IrisDevice.IrisDevice(35, 1, 1, 0);
            int last = (int)MeasIrisSopt.ISOPT_ID_MEASURE_kpUab_av;
            byte[] v = BitConverter.GetBytes(12.25f);
            device.Registers[MMIrisSopt.REG_AO_PRIMARY_SOPT + 2 * last] = (ushort)(v[3] << 8 | v[2]);
            device.Registers[MMIrisSopt.REG_AO_PRIMARY_SOPT + 2 * last + 1] = (ushort)(v[1] << 8 | v[0]);
            using (Open(device, out _, out _))
            {
                var m2 = new M2ModelView_IrisSopt();
                var m3 = new M3_SettingsModelView_IrisSopt();
                Assert.True(m2.UpdateData(ref m3));
                Assert.Equal(12.25, m2.getM2U(MeasIrisSopt.ISOPT_ID_MEASURE_kpUab_av), 3);
            }
        }

        /// <summary>An oscillogram file in the SOPT layout: 256-byte header, then records of two analog words, one DI/DO word and the 0xABCD mark.</summary>
        private static byte[] SoptOscillogram(int records)
        {
            var data = new byte[256 + records * 8];
            BitConverter.GetBytes(0x05C17700u).CopyTo(data, 0);
            data[4] = 20;
            data[5] = 2;
            data[6] = 1;
            data[7] = 1;
            BitConverter.GetBytes((ushort)1000).CopyTo(data, 16);
            for (int r = 0; r < records; r++)
            {
                int p = 256 + r * 8;
                BitConverter.GetBytes((short)(100 * r)).CopyTo(data, p);
                BitConverter.GetBytes((short)(-50 * r)).CopyTo(data, p + 2);
                BitConverter.GetBytes((ushort)(r & 3)).CopyTo(data, p + 4);
                BitConverter.GetBytes((ushort)0xABCD).CopyTo(data, p + 6);
            }
            return data;
        }

        // An oscillogram listed by the device is downloaded block by block as the page does and
        // turned into COMTRADE .cfg/.dat: each record's analog values and its DI and DO bits.
        [Fact]
        public void OscillogramIsDownloadedAndTurnedIntoComtrade()
        {
            var device = new IrisDevice.IrisDevice(35, 1, 1, 0);
            device.Registers[MMBaseDevice.REG_OSC_COUNT] = 1;
            device.Files["/OSC/0001.cff"] = SoptOscillogram(100);
            string name = Path.Combine(Path.GetTempPath(), "sopt" + Guid.NewGuid().ToString("N"));
            using (Open(device, out _, out _))
            {
                var map = Global.modbusClient.GetMemMap();
                Assert.Equal((ushort)1, map.ReadCountOscill());
                FileInfomations info = map.OpenFileInf(2, "/OSC/0001.cff");
                var data = new byte[info.sizeFile];
                for (int pos = 0; pos < data.Length;)
                {
                    byte size = (byte)Math.Min(241, data.Length - pos);
                    Array.Copy(map.GetBlockFile(info.id, pos, size), 5, data, pos, size);
                    pos += size;
                }
                map.CloseFile(info.id);

                var osc = new IvaOscill();
                osc.Parse(data, DevicesIris.IrisSopt);
                Assert.Equal(100, osc.RecordsCount);
                OscillogramToComtradeConverter.CreateComtradeFiles(osc, name + ".cfg", name + ".dat");
            }
            string[] cfg = File.ReadAllLines(name + ".cfg");
            Assert.Equal("4,2A,2D", cfg[1]);
            string[] dat = File.ReadAllLines(name + ".dat");
            Assert.Equal(100, dat.Length);
            Assert.Equal(new[] { "7", "6000", "600", "-300", "0", "1" }, dat[6].Split(',').Select(v => v.Trim()));
            File.Delete(name + ".cfg");
            File.Delete(name + ".dat");
        }

        // The settings file (SaveSettingsToPK_File and LoadSettings; their view model needs WPF, so
        // followed through what they call): every setting read from one device, each within its
        // table entry's range as the load checks it, written to another device with the user's
        // access. A 0 kept in the enabled views (17) and the log window (116) loads back too.
        [Fact]
        public void SettingsFileSavedFromOneDeviceLoadsIntoAnother()
        {
            var from = new IrisDevice.IrisDevice(35, 1, 1, 0);
            from.Registers[Reg(38)] = 5;
            from.Registers[Reg(220)] = 23050;
            int[] saved;
            using (Open(from, out _, out _))
                saved = Global.modbusClient.GetMemMap().GetSettings();
            SettingsNew[] table = IrisSoptUst.GetSettings();
            Assert.All(Enumerable.Range(0, saved.Length), i => Assert.InRange(saved[i], table[i].Min * table[i].Divider, table[i].Max * table[i].Divider));

            var to = new IrisDevice.IrisDevice(35, 1, 1, 1234);
            using (Open(to, out _, out _))
            {
                var map = Global.modbusClient.GetMemMap();
                Assert.True(map.SetAccess(1234));
                Assert.True(map.SetSettings(saved, true, MMBaseDevice.ACCESS_LEVEL.USER));
                Assert.Equal(saved, map.GetSettings());
            }
        }

        // The update tab's upload of the main module (UpdateEsp32; its view model needs WPF, so its
        // calls are made here): /u/isopt.enc opened, sent in blocks of 235 bytes and closed, the
        // device's result read and the flashing started.
        [Fact]
        public void FirmwareIsSentBlockByBlock()
        {
            byte[] image = Enumerable.Range(0, 600).Select(i => (byte)(i * 7)).ToArray();
            var device = new IrisDevice.IrisDevice(35, 1, 1, 0);
            device.Registers[MMBaseDevice.REG_RES_UPDATE_ESP] = 2;
            using (Open(device, out _, out _))
            {
                var map = Global.modbusClient.GetMemMap();
                byte[] file = map.OpenFile(0, "/u/isopt.enc", false, 10000);
                var block = new byte[235];
                for (int pos = 0; pos < image.Length; pos += block.Length)
                {
                    int n = Math.Min(block.Length, image.Length - pos);
                    Array.Copy(image, pos, block, 0, n);
                    Assert.NotNull(map.SetBlockFile(file[0], pos, block, n, false));
                }
                Assert.True(map.CloseFile(file[0], false));
                Assert.Equal(image, device.Files["/u/isopt.enc"]);
                Assert.Equal(2, map.GetResUpdateEsp32());
                Assert.True(map.UpdatePOEsp());
                Assert.Equal(1, device.Registers[MMBaseDevice.REG_UPDATE_ESP]);
            }
        }

        /// <summary>A measurement log: version, signature, then 30-byte records (number, skip flag, stop time, nine values in hundredths, CRC).</summary>
        private static byte[] MeasurementLog(params (int num, DateTime stop, bool goodCrc)[] records)
        {
            var w = new BinaryWriter(new MemoryStream());
            w.Write(1u);
            w.Write(0xFEEDDADAu);
            foreach (var r in records)
            {
                var rec = new byte[30];
                BitConverter.GetBytes(r.num).CopyTo(rec, 0);
                BitConverter.GetBytes((uint)(r.stop - new DateTime(1970, 1, 1)).TotalSeconds).CopyTo(rec, 6);
                BitConverter.GetBytes((ushort)(Modbus.Utility.Crc.CRC16(rec, 0, 28) ^ (r.goodCrc ? 0 : 1))).CopyTo(rec, 28);
                w.Write(rec);
            }
            return ((MemoryStream)w.BaseStream).ToArray();
        }

        // The measurement log /s/ml is downloaded as the logs tab does it (241-byte blocks, the
        // payload after each reply's 5-byte head) and parsed: the chart spans its records and
        // ends on the day of the last one; a record with a bad CRC is left out.
        [Fact]
        public void MeasurementLogIsDownloadedAndParsed()
        {
            var day = new DateTime(2026, 3, 10);
            var device = new IrisDevice.IrisDevice(35, 1, 1, 0);
            device.Files["/s/ml"] = MeasurementLog((2, day.AddMinutes(2), true), (1, day.AddMinutes(1), true), (3, day.AddDays(1), false));
            using (Open(device, out _, out _))
            {
                var map = Global.modbusClient.GetMemMap();
                FileInfomations info = map.OpenFileInf(2, "/s/ml");
                var raw = new List<byte>();
                while (raw.Count < info.sizeFile)
                {
                    byte[] data = map.GetBlockFile(info.id, raw.Count, (byte)Math.Min(241, info.sizeFile - raw.Count));
                    raw.AddRange(data.Skip(5));
                }
                map.CloseFile(info.id);

                var ml = new MLogModelView(35) { MLog_rawData = raw.ToArray() };
                ml.ParseRawData();
                Assert.Equal(day.AddSeconds(86399), ml.StopDateTime);
                Assert.Equal(1, ml.PlotModel.Axes[0].Minimum);
                Assert.Equal(2, ml.PlotModel.Axes[0].Maximum);
            }
        }

        // RS-485 settings: an edited address goes to its register and the device is told to
        // apply its settings.
        [Fact]
        public void CommunicationSettingsAreWrittenAndApplied()
        {
            var device = new IrisDevice.IrisDevice(35, 1, 1, 0);
            using (Open(device, out _, out _))
            {
                var m6 = new M6_IrisSopt_CommModelView();
                m6.AddresMb.ActualValue = "17";
                Assert.Equal(17, device.Registers[Reg(81)]);
                Assert.True(((MMIrisSopt)Global.modbusClient.GetMemMap()).ApplyConnectionSettings());
                Assert.Equal(1, device.Registers[MMBaseDevice.REG_APPLY_USTS]);
            }
        }

        // The error paths the page checks: a wrong password opens no access, a new password is
        // setting 14, and a device that stops answering gives no settings.
        [Fact]
        public void WrongPasswordAndLostDeviceAreReported()
        {
            var device = new IrisDevice.IrisDevice(35, 1, 1, 4321);
            MMBaseDevice map;
            using (Open(device, out _, out _))
            {
                map = Global.modbusClient.GetMemMap();
                Assert.False(map.SetAccess(1));
                Assert.True(map.SetAccess(4321));
                Assert.True(map.SetUst(14, 1234));
                Assert.Equal(1234, device.Registers[Reg(14)]);
            }
            Assert.Null(map.GetSettings());
        }
    }
}
