using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using IrisDevice;
using IRIS.ModelView;
using Modbus.ModbusClientNS;
using TortaNex;
using Xunit;
using static Modbus.MemoryMap.MemoryMapDevice;

namespace IRIS.Tests
{
    /// <summary>
    /// The IRIS-MI page's jobs against the stand-in device started with id 26. The page and
    /// IrisModelView need WPF (the oscillogram model posts to the application's dispatcher), so
    /// the jobs go through the screen models and the map calls the page makes.
    /// </summary>
    [Collection("Global state")]
    public class IrisMiTests : IDisposable
    {
        private readonly IrisDevice.IrisDevice device = new IrisDevice.IrisDevice(26, 1, 5150, 4321, 9876);
        private readonly TcpSlave slave;

        public IrisMiTests()
        {
            slave = StandIn.Connect(device);
            Global.IsNewVer105 = false;
        }

        public void Dispose()
        {
            slave.Dispose();
        }

        // Settings load (InitValueUst) reads the device's settings array and puts each value into
        // its screen; a setting edited on the screen is written to the device.
        [Fact]
        public void SettingsAreReadIntoTheScreenAndAnEditIsWritten()
        {
            device.Registers[IvaUst.GetSetting(16).AddrMb + 1] = 10000;
            device.Registers[IvaUst.GetSetting(40).AddrMb] = 7;
            int[] ust = Global.modbusClient.GetMemMap().GetSettingsNew1064();
            Assert.Equal(IvaUst.GetSettings().Length, ust.Length);

            var m3 = new M3_SettingsModelView();
            m3.U1n.Value = ust[16];
            m3.PerUpdate.Value = ust[40];
            Assert.Equal(100.0, m3.U1n.DoubleActualValue, 6);
            Assert.Equal(7, m3.PerUpdate.Value);

            m3.PerUpdate.ActualValue = "12";
            Assert.Equal(12, device.Registers[IvaUst.GetSetting(40).AddrMb]);
        }

        // Loading a settings file writes the whole array only once the device grants access;
        // the page's password entry opens it.
        [Fact]
        public void SettingsFromAFileAreWrittenOnlyWithAccess()
        {
            int[] file = new int[IvaUst.GetSettings().Length];
            file[104] = 3;
            var map = Global.modbusClient.GetMemMap();
            Assert.False(map.SetSettingsNew1064(file, true));
            Assert.Equal(0, device.Registers[IvaUst.GetSetting(104).AddrMb]);

            Assert.False(map.SetAccess(1111));
            Assert.True(map.SetAccess(4321));
            Assert.True(map.SetSettingsNew1064(file, true));
            Assert.Equal(3, device.Registers[IvaUst.GetSetting(104).AddrMb]);
            Assert.NotEqual(IvaUst.GetSetting(104).AddrMb, IvaUst.GetSetting(167).AddrMb);
        }

        // The password change writes setting 21, four digits only.
        [Fact]
        public void PasswordChangeWritesSetting21()
        {
            var map = Global.modbusClient.GetMemMap();
            Assert.True(map.SetUst(21, 1234));
            Assert.Equal(1234, device.Registers[IvaUst.GetSetting(21).AddrMb]);
            Assert.False(map.SetUst(21, 12345));
        }

        // Calibration (M7) needs level 2, which the second password opens and the poll keeps
        // (IsWriteCalibr drops at level 1); a range's K goes into the device's table.
        [Fact]
        public void CalibrationIsWrittenAtLevel2()
        {
            var map = Global.modbusClient.GetMemMap();
            Assert.True(map.SetAccess(9876));
            Assert.Equal(2, map.GetDevState().AccessLevel);
            new IRIS.Model.RangeCalibr(1, 2).KoefKView = 1.5f;
            Assert.Equal(1.5f, map.GetAdcChanelsSettings()[1].Ranges[2].KoefK);
        }

        // The live values screen shows the device's measurements, primary and secondary.
        [Fact]
        public void LiveValuesShowTheMeasurements()
        {
            StandIn.PutFloat(device, MMIris.REG_MEAS_PRIMARY + 2 * (int)IdReadSign.IdMeasure_Uan_sec_av, 5800f);
            StandIn.PutFloat(device, MMIris.REG_MEAS_SECONDARY + 2 * (int)IdReadSign.IdMeasure_Uan_sec_av, 58f);
            device.Registers[Modbus.MemoryMap.MMBaseDevice.REG_DI] = 1;
            var m2 = new M2ModelView();
            object m3 = new M3_SettingsModelView();

            Assert.True(m2.UpdateData(ref m3));
            Assert.Equal("5800", m2.M2U[0].ValCur1.Trim());
            Assert.Equal("58", m2.M2U[0].ValCur2.Trim());
            Assert.True(m2.M2Power.DIMon);
        }

        // The DI/DO screen shows which start element has operated, and ticking an element
        // assigns it to the output (bit NumBitPo of setting 66).
        [Fact]
        public void StartElementStateIsShownAndAssignedToTheOutput()
        {
            device.Registers[Modbus.MemoryMap.MMBaseDevice.REG_PO] = 1 << (int)IdPo.U1_3;
            device.Registers[IvaUst.GetSetting(13).AddrMb] = 1;
            StandIn.PutFloat(device, MMIris.REG_MEAS_SECONDARY + 2 * (int)IdReadSign.UB1Cur, 61f);
            var m4 = new M4_DiDoModelView();
            m4.SetParent(new BaseIrisModelView());
            m4.ReinitSettings();

            Assert.True(m4.UpdateData());
            var umax = m4.PoDo.Single(p => p.NumBitPo == (int)IdPo.U1_3);
            Assert.True(umax.Po);
            Assert.Equal(61f, umax.CurValueSign);

            umax.pPoFlagsDo.MaskValue = 1u << umax.NumBitPo;
            Assert.Equal(1 << umax.NumBitPo, device.Registers[IvaUst.GetSetting(66).AddrMb]);

            // Newer firmware adds the elements with two thresholds, read in one block on the
            // screen's first poll.
            Global.IsNewVer105 = true;
            device.Registers[IvaUst.GetSetting(163).AddrMb] = 85;
            m4.ReinitSettings();
            Assert.True(m4.UpdateSettings());
            var cos = m4.PoDo.Single(p => p.NumBitPo == (int)IdPo.Pocos_for_cosmin);
            Assert.Equal(85, cos.DopSettings[0].Value);
        }

        // An oscillogram is downloaded from /OSC/NNNN.gzi in blocks, unpacked and written as
        // COMTRADE, as the page's download worker does.
        [Fact]
        public void OscillogramIsDownloadedAndSavedAsComtrade()
        {
            byte[] osc = new byte[IvaOscill.OscillogramDataOffset + 3 * 6];
            BitConverter.GetBytes(0x05C17700u).CopyTo(osc, 0);
            osc[4] = 2;
            osc[5] = 1;
            osc[6] = 1;
            BitConverter.GetBytes((ushort)1000).CopyTo(osc, 16);
            for (int i = 0; i < 3; i++)
            {
                int p = IvaOscill.OscillogramDataOffset + i * 6;
                BitConverter.GetBytes((ushort)(i & 1)).CopyTo(osc, p);
                BitConverter.GetBytes((short)(100 * i)).CopyTo(osc, p + 2);
                BitConverter.GetBytes((ushort)0xABCD).CopyTo(osc, p + 4);
            }
            var packed = new MemoryStream();
            using (var gz = new GZipStream(packed, CompressionMode.Compress))
                gz.Write(osc, 0, osc.Length);
            device.Files["/OSC/0007.gzi"] = packed.ToArray();

            var map = Global.modbusClient.GetMemMap();
            FileInfomations fi = map.OpenFileInf(2, "/OSC/" + 7.ToString("0000") + ".gzi");
            byte[] bytes = new byte[fi.sizeFile];
            for (int offset = 0; offset < bytes.Length;)
            {
                int cnt = Math.Min(241, bytes.Length - offset);
                Array.Copy(map.GetBlockFile(fi.id, offset, cnt), 5, bytes, offset, cnt);
                offset += cnt;
            }
            map.CloseFile(fi.id, false);
            var data = new MemoryStream();
            using (var gz = new GZipStream(new MemoryStream(bytes), CompressionMode.Decompress))
                gz.CopyTo(data);
            var oscill = new IvaOscill();
            oscill.Parse(data.ToArray(), DevicesIris.IrisClassic, -1);

            string name = Path.Combine(Path.GetTempPath(), "irismi_osc7");
            OscillogramToComtradeConverter.CreateComtradeFiles(oscill, name + ".cfg", name + ".dat", 0);
            Assert.Equal(3, oscill.RecordsCount);
            Assert.Contains("2,1A,1D", File.ReadAllText(name + ".cfg"));
            Assert.Equal(3, File.ReadAllLines(name + ".dat").Length);
        }

        // Communication settings (RS-485, IEC 60870-5-101/104) edited on their screen go to the
        // device; the service data writes the serial number into the device's identity.
        [Fact]
        public void CommunicationAndServiceSettingsAreWritten()
        {
            var m6 = new M6_CommunModelView();
            m6.SpeedMb.ActualValue = "5";
            Assert.Equal(5, device.Registers[IvaUst.GetSetting(104).AddrMb]);

            new M8_ServicesData().SerialNumView = "777";
            Assert.Equal(777, Global.modbusClient.GetMemMap().GetSerialNum());
        }

        // The page takes the build from the last dotted part of the versions: update from 1064
        // with BLE 1046, technical reset from 1106.
        [Fact]
        public void VersionsGiveThePageTheirBuilds()
        {
            device.Registers[IrisDevice.IrisDevice.REG_IDENT + 7] = 1106;
            device.Registers[IrisDevice.IrisDevice.REG_IDENT + 8] = 1046;
            var map = Global.modbusClient.GetMemMap();
            Assert.Equal(1106, Global.GetRevision(map.GetVersionPO()));
            Assert.Equal(1046, Global.GetRevision(map.GetVersionBLE()));
        }

        // With no answer from the device, the settings load gets nothing and the page's poll
        // counts a failure.
        [Fact]
        public void NoAnswerGivesNoSettings()
        {
            slave.Dispose();
            var map = Global.modbusClient.GetMemMap();
            Assert.Null(map.GetSettingsNew1064());
            Assert.Null(map.GetDevState());
        }
    }
}
