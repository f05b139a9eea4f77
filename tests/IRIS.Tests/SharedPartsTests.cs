using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Configuration;
using IrisDevice;
using IRIS.Model;
using IRIS.ModelView;
using static Modbus.MemoryMap.MemoryMapDevice;
using Xunit;
using static IRIS.Tests.StandIn;

namespace IRIS.Tests
{
    [Collection("Global state")]
    public class SharedPartsTests
    {
        static readonly DateTime Epoch = new DateTime(1970, 1, 1);

        // The pages' log download (Iris120View.DoWork_pclog): open, read in blocks of 241 bytes
        // after the 5-byte header, close.
        static byte[] Download(string name)
        {
            var mm = Global.modbusClient.GetMemMap();
            FileInfomations f = mm.OpenFileInf(2, name);
            byte[] data = new byte[f.sizeFile];
            for (int i = 0; i < data.Length;)
            {
                byte[] res = mm.GetBlockFile(f.id, i, Math.Min(241, data.Length - i));
                Array.Copy(res, 5, data, i, res.Length - 5);
                i += res.Length - 5;
            }
            mm.CloseFile(f.id, false);
            return data;
        }

        // The pages' file write (Iris120View.func65WriteFile): new file, blocks of 235 bytes, close.
        static void Upload(string name, byte[] data)
        {
            var mm = Global.modbusClient.GetMemMap();
            byte h = mm.OpenFile(0, name, false, 10000)[0];
            for (int i = 0; i < data.Length; i += 235)
            {
                int n = Math.Min(235, data.Length - i);
                Assert.NotNull(mm.SetBlockFile(h, i, data.Skip(i).Take(n).ToArray(), n, false));
            }
            mm.CloseFile(h, false);
        }

        static byte[] PcLogFile(params (uint num, DateTime start, uint wp)[] recs)
        {
            var w = new BinaryWriter(new MemoryStream());
            w.Write(2u); w.Write(0xFEEDF00Du);
            foreach (var r in recs)
            {
                w.Write(r.num); w.Write(0u);
                w.Write((uint)(r.start - Epoch).TotalSeconds); w.Write((uint)(r.start.AddHours(1) - Epoch).TotalSeconds - 1);
                w.Write(r.wp);
                for (int j = 1; j < 6; j++) w.Write(0u);
            }
            return ((MemoryStream)w.BaseStream).ToArray();
        }

        static byte[] EventLogFile(params (uint num, DateTime time, byte type, byte[] payload, bool goodCrc)[] recs)
        {
            var w = new BinaryWriter(new MemoryStream());
            w.Write(1u); w.Write(0xFEED0EDAu);
            foreach (var r in recs)
            {
                byte[] rec = new byte[32];
                BitConverter.GetBytes(r.num).CopyTo(rec, 0);
                BitConverter.GetBytes((ulong)(r.time - Epoch).TotalMilliseconds).CopyTo(rec, 4);
                rec[12] = 1; rec[13] = r.type;
                r.payload.CopyTo(rec, 14);
                ushort crc = Modbus.Utility.Crc.CRC16(rec, 0, 30);
                rec[30] = (byte)crc; rec[31] = (byte)(crc >> 8 ^ (r.goodCrc ? 0 : 1));
                w.Write(rec);
            }
            return ((MemoryStream)w.BaseStream).ToArray();
        }

        // The counter logs and the event log of an IRIS-120 read from the device, as the page does
        // it, and parsed by their view models: daily counters summed into the shown days, events
        // newest first, a record with a bad CRC left out; the newest one is the device's last.
        [Fact]
        public void CounterAndEventLogsDownloadedFromTheDeviceAreParsedIntoRows()
        {
            var day = new DateTime(2026, 3, 10);
            var device = new IrisDevice.IrisDevice(29, 1, 5, 0);
            device.Files["/s/pclh"] = PcLogFile((1, day.AddHours(9), 1500), (2, day.AddHours(10), 2500), (3, day.AddHours(10).AddMinutes(10), 0));
            device.Files["/s/pclh"][8 + 2 * 40 + 4] = 1; // the third record was interrupted
            device.Files["/s/pcld"] = PcLogFile(Enumerable.Range(0, 40).Select(i => ((uint)i, day.AddDays(i - 39), (uint)(1000 * i))).ToArray());
            device.Files["/s/el"] = EventLogFile(
                (7, day.AddHours(8), (byte)ElRecord.EventType.EL_TYPE_SET_DI, new byte[] { 2, 1 }, true),
                (8, day.AddHours(9), (byte)ElRecord.EventType.EL_TYPE_POWER_OFF, new byte[0], false),
                (9, day.AddHours(9), (byte)ElRecord.EventType.EL_TYPE_CHANGE_UST, new byte[] { 5, 0, 0, 0, 42, 0, 0, 0 }, true));
            using (Connect(device))
            {
                var pc = new PcLogModelView(29);
                pc.pclog_rawData.pclh_raw = Download("/s/pclh");
                pc.pclog_rawData.pcld_raw = Download("/s/pcld");
                pc.ParseRawData();
                Assert.Equal(day, pc.StopDateTime.Date);
                // The last 31 days: records 9..39, in kW·h.
                Assert.Equal(Enumerable.Range(9, 31).Sum(), pc.MinMax_Sum, 6);
                pc.PowerTimeRadioGroup = 0;
                Assert.Equal(4.0, pc.MinMax_Sum, 6);
                // An hour's column is marked interrupted when any of its records was, and only then.
                var hours = ((OxyPlot.Series.ItemsSeries)pc.PlotModel.Series[0]).ItemsSource.Cast<CustomDataPoint>().ToList();
                Assert.Equal(new[] { false, true }, new[] { hours[9].IsSkip, hours[10].IsSkip });

                // Saved to a CSV (comma decimals) and loaded back where the culture takes a comma
                // for a group separator, the counters stay the same.
                string csv = Path.GetTempFileName();
                var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
                try
                {
                    System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
                    Func<PcLogModelView, string, object> csvStep = (vm, step) => typeof(PcLogModelView)
                        .GetMethod(step, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(vm, new object[] { csv });
                    csvStep(pc, "SaveCsv");
                    var loaded = new PcLogModelView(29);
                    csvStep(loaded, "LoadCsv");
                    loaded.PowerTimeRadioGroup = 0;
                    Assert.Equal(4.0, loaded.MinMax_Sum, 6);
                }
                finally
                {
                    System.Threading.Thread.CurrentThread.CurrentCulture = culture;
                    File.Delete(csv);
                }

                var el = new ElModelView(29) { rawData = Download("/s/el") };
                el.ParseRawData(new List<string> { "DI1", "DI2", "Ввод" }, null, 29);
                Assert.Equal(new[] { "Уставка: 5 Значение: 42 (RS-485)", "Дискретный вход №2: 1 (Ввод)" },
                    el.Records.Select(r => r.Description));
                Assert.Equal("10.03.2026 08:00:00", el.Records[1].DateTimeStr);

                // The logs tab's poll: the power-quality state gives the time of the event log's
                // last record, the newest one parsed, so the page does not read the log again.
                uint last = (uint)(day.AddHours(9) - Epoch).TotalSeconds;
                device.Registers[Modbus.MemoryMap.MMBaseDevice.REG_PQ_STATE + 4] = (ushort)last;
                device.Registers[Modbus.MemoryMap.MMBaseDevice.REG_PQ_STATE + 5] = (ushort)(last >> 16);
                new PqModelView(29).Update(out _, out uint elTime);
                Assert.Equal(el.LastTimestamp, elTime);
            }
        }

        // The event report: ElModelView.Save lays the records out as lines of a FlowDocument that
        // WPF prints to XPS (WPF does not run here, so the XPS page is written as WPF writes its text:
        // Glyphs in a moved Canvas); ReportHelper hands the package to XpsConverter, whose PDF holds
        // the event's line.
        [Fact]
        public void EventReportIsWrittenAsPdfHoldingTheEvent()
        {
            var rec = new ElModelView.ElRecordView(new ElRecord { datetime = new DateTime(2026, 3, 10, 8, 0, 0),
                eType = ElRecord.EventType.EL_TYPE_SET_DO, idx = 1, val = 1 }, null, new List<string> { "DO1", "Выключатель" });
            string line = rec.DateTimeStr + " " + rec.Description;
            const string ns = "xmlns=\"http://schemas.microsoft.com/xps/2005/06\"";
            var xps = new MemoryStream();
            using (var zip = new ZipArchive(xps, ZipArchiveMode.Create, true))
            {
                void Part(string name, string xml)
                {
                    using (var w = new StreamWriter(zip.CreateEntry(name).Open(), Encoding.UTF8)) w.Write(xml);
                }
                Part("FixedDocumentSequence.fdseq", $"<FixedDocumentSequence {ns}><DocumentReference Source=\"/Documents/1/FixedDocument.fdoc\"/></FixedDocumentSequence>");
                Part("Documents/1/FixedDocument.fdoc", $"<FixedDocument {ns}><PageContent Source=\"Pages/1.fpage\"/></FixedDocument>");
                Part("Documents/1/Pages/1.fpage", $"<FixedPage Width=\"1056\" Height=\"816\" {ns}><Canvas RenderTransform=\"1,0,0,1,50,50\">"
                    + $"<Glyphs OriginX=\"0\" OriginY=\"20\" FontRenderingEmSize=\"16\" UnicodeString=\"{line}\"/></Canvas></FixedPage>");
            }
            xps.Position = 0;
            string pdf = Path.GetTempFileName();
            try
            {
                PdfSharp.Xps.XpsConverter.Convert(PdfSharp.Xps.XpsModel.XpsDocument.Open(xps), pdf, 0);
                using (var doc = UglyToad.PdfPig.PdfDocument.Open(pdf))
                {
                    var page = doc.GetPage(1);
                    Assert.Equal(792, page.Width, 0);
                    Assert.Equal("10.03.2026 08:00:00 Дискретный выход №1: 1 (Выключатель)",
                        string.Join(" ", page.GetWords().Select(w => w.Text)));
                }
            }
            finally { File.Delete(pdf); }
        }

        // The configuration file: the IRIS-120's user Modbus map and the IRIS-DIN's input and
        // telecontrol names set through ConfigHelper, written to the device's /s/cfg.bin and read
        // back into a new Config from its bytes; damaged bytes are refused and change nothing.
        [Fact]
        public void ConfigurationWrittenThroughConfigHelperComesBackFromTheDevice()
        {
            var cfg = new DeviceConfiguration.Config(29);
            var fmm = new FmmViewModel();
            ConfigHelper.GetFmm(cfg, fmm);
            fmm.IsEnabled = true;
            fmm.BaseAddr = 1000;
            fmm.ByteOrderIdx = 2;
            fmm.CoeffList[1].fval = 0.5f;
            fmm.AddrList.Add(new FmmAddrViewModel { AddrOffset = 4, DataIdx = 3, DataTypeIdx = 1 });
            ConfigHelper.SetFmm(cfg, fmm);
            var ti = TeleInput.GroupInfo.Select(g => new List<string>()).ToList();
            ti[2].AddRange(new[] { "Ввод 1", "СВ" });
            var to = TeleOutput.GroupInfo.Select(g => new List<uint>()).ToList();
            to[1].AddRange(new[] { uint.MaxValue, 77u });
            ConfigHelper.UpdateForIrisDin(cfg, new List<string> { "DI A", "DI B" }, new List<string> { "DO A" }, null, null, ti, to);

            var device = new IrisDevice.IrisDevice(29, 1, 5, 0);
            using (Connect(device))
            {
                Upload("/s/cfg.bin", cfg.ToByteArray());
                byte[] bytes = Download("/s/cfg.bin");
                var back = new DeviceConfiguration.Config(29);
                Assert.Equal(DeviceConfiguration.CfgResultCode.OK, back.ParseConfig(bytes));

                var fmm2 = new FmmViewModel();
                ConfigHelper.GetFmm(back, fmm2);
                Assert.True(fmm2.IsEnabled);
                Assert.Equal(1000, fmm2.BaseAddr);
                Assert.Equal(fmm.ByteOrderId, fmm2.ByteOrderId);
                Assert.Equal(new[] { 0.001f, 0.5f, 0.1f, 0.001f, 0.001f }, fmm2.CoeffList.Select(c => c.fval));
                var a = Assert.Single(fmm2.AddrList);
                Assert.Equal((4, fmm.AddrList[0].DataId, fmm.AddrList[0].DataTypeId), (a.AddrOffset, a.DataId, a.DataTypeId));
                Assert.Equal(new[] { "DI A", "DI B" }, ConfigHelper.GetDiNames(back));
                Assert.Equal(new[] { "Ввод 1", "СВ" }, ConfigHelper.GetTiNames(back)[2]);
                Assert.Equal(77u, ConfigHelper.GetToIds(back)[1][1]);
                Assert.Equal(uint.MaxValue, ConfigHelper.GetToIds(back)[1][0]);

                bytes[bytes.Length / 2] ^= 0x10;
                Assert.Equal(DeviceConfiguration.CfgResultCode.CrcError, back.ParseConfig(bytes));
                Assert.Equal("DI A", ConfigHelper.GetDiNames(back)[0]);
            }
        }

        // A Ninja output's settings read from the device (DoModel, as the DO tab polls it): the
        // bits of its trigger mask become the checked triggers, those of its input mask and input
        // inversion the checked and inverted inputs; the coil mode shows only the current
        // triggers, a backpack of type 2 the inputs.
        [Fact]
        public void DoModelTurnsTheDevicesBitsIntoTriggersAndInputs()
        {
            var device = new IrisDevice.IrisDevice(28, 1, 5, 0);
            ushort Addr(IrisNinjaIdUst id) => IrisNinjaUst.GetSetting(id).AddrMb;
            device.Registers[Addr(IrisNinjaIdUst.IRIS_USTD_MOD_BK_DO1_NEG2) + 1] = 0b1001;
            device.Registers[Addr(IrisNinjaIdUst.IRIS_USTD_MOD_BK_DO1_DI1)] = 0b10;
            device.Registers[Addr(IrisNinjaIdUst.IRIS_USTD_MOD_BK_DO1_INVERTDI1)] = 0b1;
            device.Registers[Addr(IrisNinjaIdUst.IRIS_USTD_MOD_COIL)] = (ushort)BaseModelView.ListUstLn.LUL_I1;
            device.Registers[Modbus.MemoryMap.MMBaseDevice.REG_TYPE_RUKZAK] = 2;
            using (Connect(device))
            {
                var m = new DoModel(0);
                Assert.True(m.UpdateSettingsPublic(System.Threading.CancellationToken.None));
                Assert.Equal(new[] { true, false, false, true }, m.PoDo.Take(4).Select(p => p.IsEnabled));
                Assert.Equal(new[] { false, true, false, true, true }, m.PoDo.Take(5).Select(p => p.IsVisible));
                var di = m.PoDo.Skip(5).ToList();
                Assert.Equal(8, di.Count(p => p.IsVisible));
                Assert.Equal(new[] { false, true, false }, di.Take(3).Select(p => p.IsEnabled));
                Assert.Equal(new[] { true, false, false }, di.Take(3).Select(p => p.IsInverted));
            }
        }

        // A vector diagram readout (IRIS-120 and IRIS-DIN measurements, PolarPlotModelView draws
        // each vector at its angle from the basis in radians): shown in degrees, wrapped into
        // -180..180.
        [Fact]
        public void VectorReadsItsAngleInDegreesWrappedIntoHalfTurns()
        {
            string Angle(double degrees)
            {
                var v = new IRIS.Controls.Vector { isVisible = true };
                v.ChangeVectorParam(1, degrees * Math.PI / 180, 1, 0);
                return v.GetAngle();
            }
            Assert.Equal(new[] { "-120°", "120°", "-160°" }, new[] { -120, 120, 200 }.Select(d => Angle(d)));
        }
    }
}
