using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IrisDevice;
using IRIS.Model;
using IRIS.ModelView;
using IRIS.ModelView.Iris120;
using Modbus.MemoryMap;
using TortaNex;
using Xunit;
using static Modbus.MemoryMap.MemoryMapDevice;
using static IRIS.Tests.StandIn;

namespace IRIS.Tests
{
    // The IRIS-120 (id 29) jobs below the page, against the stand-in device: Iris120ModelView itself
    // needs a WPF application, so each job runs through the tab's view model or the map calls the
    // page makes.
    [Collection("Global state")]
    public class Iris120Tests
    {
        static ushort Addr(int id) => Iris120Ust.GetSetting(id).AddrMb;

        // SaveDataDev: the software version M1 shows; the page takes its revision from the last
        // dotted part (Global.GetRevision), so a revision above 584 reads the configuration file.
        [Fact]
        public void SoftwareRevisionIsTheOneThePageCompares()
        {
            var device = new IrisDevice.IrisDevice(29, 1, 120, 0);
            device.Registers[MMBaseDevice.REG_IDENT + 7] = 626;
            using (Connect(device))
            {
                Assert.Equal(626, Global.GetRevision(Global.modbusClient.GetMemMap().GetVersionPO()));
            }
        }

        // SaveDataDev → InitValueUst: the 476 settings read from the device go into the tabs' models
        // by id (U1n into M3, the DO settings into M4 through IdUstIris120); an edited setting is
        // written to its register, one out of range is not.
        [Fact]
        public void SettingsAreReadIntoTheModelsAndAnEditIsWritten()
        {
            var device = new IrisDevice.IrisDevice(29, 1, 120, 0);
            device.Registers[Addr(16)] = 600000 >> 16;
            device.Registers[Addr(16) + 1] = 600000 & 0xFFFF;
            device.Registers[Addr(Iris120Ust.SETTINGS_DOT_TIME2) + 1] = 250;
            using (Connect(device))
            {
                var mm = Global.modbusClient.GetMemMap();
                Assert.IsType<MMIris120>(mm);
                int[] settings = mm.GetSettings();
                Assert.Equal(476, settings.Length);
                var m3 = new M3_SettingsModelView_Iris120();
                m3.U1n.Value = settings[16];
                Assert.Equal(6000, m3.U1n.DoubleActualValue);
                var m4 = new M4_DoModelView_Iris120(1, new List<Setting_Model>());
                m4.SetAllUstValues(ref settings);
                Assert.Equal(250, m4.DoTTime.Value);

                m3.I1n.ActualValue = "300";
                Assert.Equal(300, device.Registers[Addr(19)]);
                m3.I1n.ActualValue = "50000";
                Assert.Equal(300, device.Registers[Addr(19)]);
            }
        }

        // The measurements tab (M2.UpdateData): the 58-value blocks at IdIris120ReadSign (phase B's
        // voltage on Ub, C's on Uc), the 14 maximeters and the energy counters; no answer gives a
        // failed update.
        [Fact]
        public void MeasurementsAreReadIntoM2AndNoAnswerFailsTheUpdate()
        {
            var device = new IrisDevice.IrisDevice(29, 1, 120, 0);
            PutFloat(device, MMIris120.REG_AO_PRIMARY_120 + 2 * (int)IdIris120ReadSign.IRIS120_MI_ID_RTM_STATE_FREQ_BEL, 49.98f);
            PutFloat(device, MMIris120.REG_AO_PRIMARY_120 + 2 * (int)IdIris120ReadSign.IRIS120_MI_ID_RTM_STATE_COS, 0.87f);
            PutFloat(device, MMIris120.REG_AO_PRIMARY_120 + 2 * (int)IdIris120ReadSign.IRIS120_MI_ID_RTM_STATE_BV_BEL, 6100f);
            PutFloat(device, MMIris120.REG_AO_PRIMARY_120 + 2 * (int)IdIris120ReadSign.IRIS120_MI_ID_RTM_STATE_CV_BEL, 6200f);
            device.Registers[MMBaseDevice.REG_COUNTERS + 3] = 5000;
            var m3 = new M3_SettingsModelView_Iris120();
            var m2 = new M2ModelView_Iris120();
            m2.ReinitSettings();
            using (Connect(device))
            {
                Assert.True(m2.UpdateData(ref m3));
                Assert.Equal(49.98, m2.M2Power.Freq, 3);
                Assert.Equal(0.87f, m2.M2Power.Cos, 3);
                Assert.StartsWith("5 ", m2.M2PowerDop[0].Val1);
                Assert.Equal(("Ub", "Uc"), (m2.M2U[1].Name, m2.M2U[2].Name));
                Assert.StartsWith("6100 ", m2.M2U[1].ValCur1);
                Assert.StartsWith("6200 ", m2.M2U[2].ValCur1);
            }
            Global.modbusClient.GetMemMap().modbusTransport.ResetSerial();
            Assert.False(m2.UpdateData(ref m3));
        }

        // The DI/DO tab (UpdateDiDoModel → M4.UpdateData): the trigger bits with the |cos φ| block
        // reason reach the output's model, with the live value from the IdCashIris120 slots; a
        // threshold edited in DoIris120 goes to its slot; "Сбросить" (Btn_ResetDV_Click) sets the output.
        [Fact]
        public void OutputStateIsReadAndTheOutputIsSet()
        {
            var device = new IrisDevice.IrisDevice(29, 1, 120, 0);
            device.Registers[MMBaseDevice.REG_PO] = 1 << (int)IdPoIris120.U_MAX_PO;
            device.Registers[MMBaseDevice.REG_DI] = 1;
            device.Registers[MMBaseDevice.REG_DO] = 1;
            device.Registers[MMIris120.REG_COSFI_BLOCK] = 3;
            PutFloat(device, MMIris120.REG_AO_SECONDARY_120 + 2 * (int)IdCashIris120.ID_U_A, 57.5f);
            var m4 = new M4_DoModelView_Iris120(0, new List<Setting_Model>());
            m4.ReinitSettings();
            using (Connect(device))
            {
                var mm = (MMIris120)Global.modbusClient.GetMemMap();
                bool[] po = mm.GetPO(out int block);
                Assert.Equal(3, block);
                Assert.True(m4.UpdateData(po, mm.GetDI(), mm.GetDO()[0], true, true, mm.GetAOSSecondary(), mm.GetAOSPrimary(), block, 0, 0, false));
                Assert.True(m4.DIMon);
                Assert.True(m4.DOMon);
                var umax = m4.PoDo.First(p => p.Name == "Umax = ");
                Assert.True(umax.Po);
                Assert.Equal(57.5, umax.CurValueSign, 3);
                Assert.False(m4.PoDo.First(p => p.Name == "Imax = ").Po);
                umax.GranSignPo.ActualValue = "120";
                Assert.Equal(12000, device.Registers[Addr(Iris120Ust.SETTINGS_UMAX_PO1) + 1]);

                mm.SetDo(m4.DoIndex, true);
                Assert.Equal(1, device.Registers[MMBaseDevice.REG_DO_RESET + m4.DoIndex]);
            }
        }

        // The DI/DO tab's power rows (UpdateDiDoModel → M4.UpdateData): Pmax shows P and Smax S of the
        // primary block, in kW.
        [Fact]
        public void PowerRowsShowPAndS()
        {
            var device = new IrisDevice.IrisDevice(29, 1, 120, 0);
            PutFloat(device, MMIris120.REG_AO_PRIMARY_120 + 2 * (int)IdIris120ReadSign.IRIS120_MI_ID_RTM_STATE_PV, 12500f);
            PutFloat(device, MMIris120.REG_AO_PRIMARY_120 + 2 * (int)IdIris120ReadSign.IRIS120_MI_ID_RTM_STATE_SV, 20000f);
            var m4 = new M4_DoModelView_Iris120(0, new List<Setting_Model>());
            m4.ReinitSettings();
            using (Connect(device))
            {
                var mm = (MMIris120)Global.modbusClient.GetMemMap();
                Assert.True(m4.UpdateData(mm.GetPO(out int block), mm.GetDI(), false, true, true, mm.GetAOSSecondary(), mm.GetAOSPrimary(), block, 0, 0, null));
                Assert.Equal(12.5, m4.PoDoPrimary.First(p => p.Name == "Pmax = ").CurValueSign, 3);
                Assert.Equal(20, m4.PoDoPrimary.First(p => p.Name == "Smax = ").CurValueSign, 3);
            }
        }

        // The |cos φ| pickup of DoIris120 takes a fraction: 0.92 goes to the device and is read back.
        [Fact]
        public void CosThresholdIsAFraction()
        {
            var device = new IrisDevice.IrisDevice(29, 1, 120, 0);
            var m4 = new M4_DoModelView_Iris120(0, new List<Setting_Model>());
            m4.ReinitSettings();
            using (Connect(device))
            {
                var pickup = m4.PoDo.First(p => p.Name == "|COSmin| =").DopSettings[0];
                pickup.ActualValue = "0,92";
                int[] settings = Global.modbusClient.GetMemMap().GetSettings();
                pickup.Value = 0;
                m4.SetAllUstValues(ref settings);
                Assert.Equal(0.92, pickup.DoubleActualValue, 3);
            }
        }

        // The oscillograph's dUmax pickup (M5, setting 190) and output 1's logic (DoIris120) are two
        // settings: an edit of the output's leaves the oscillograph's as it was.
        [Fact]
        public void OscillographThresholdIsNotAnOutputSetting()
        {
            var device = new IrisDevice.IrisDevice(29, 1, 120, 0);
            var m4 = new M4_DoModelView_Iris120(0, new List<Setting_Model>());
            using (Connect(device))
            {
                m4.DoLog.ActualValue = "3";
                Assert.Equal(3, Global.modbusClient.GetMemMap().GetSettings()[Iris120Ust.SETTINGS_DOLOG1]);
                Assert.Equal(0, Global.modbusClient.GetMemMap().GetSettings()[190]);
            }
        }

        // The oscillogram tab: the list M5.Update reads (M5 itself needs the WPF dispatcher), with
        // the IRIS-120 trigger names; Button_Click_4 → DoWork reads one from /OSC in blocks of 241
        // bytes, parses it as an IRIS-120 recording and writes COMTRADE.
        [Fact]
        public void OscillogramListIsReadAndOneIsWrittenAsComtrade()
        {
            var device = new IrisDevice.IrisDevice(29, 1, 120, 0);
            var header = new BinaryWriter(new MemoryStream());
            header.Write((ulong)(new DateTime(2026, 3, 10, 8, 0, 0, DateTimeKind.Utc) - new DateTime(1970, 1, 1)).TotalMilliseconds);
            header.Write(1000u); header.Write(4096u); header.Write((byte)1); header.Write((byte)0); header.Write((byte)7);
            byte[] h = ((MemoryStream)header.BaseStream).ToArray();
            for (int i = 0; i < h.Length; i += 2)
                device.Registers[MMBaseDevice.REG_OSC_LIST + i / 2] = (ushort)(h[i] << 8 | (i + 1 < h.Length ? h[i + 1] : 0));
            device.Registers[MMBaseDevice.REG_OSC_COUNT] = 1;

            const int analog = 2, records = 300;
            var w = new BinaryWriter(new MemoryStream());
            w.Write(0x05C17700u); w.Write((byte)10); w.Write((byte)analog); w.Write((byte)1); w.Write((byte)0);
            w.Write(1_700_000_000_000_000L); w.Write((ushort)1000); w.Write((ushort)10); w.Write((ushort)0);
            w.Write((ushort)0); w.Write(7);
            for (int i = 0; i < 8; i++) w.Write((ushort)i);
            for (int i = 0; i < 8; i++) w.Write(1f);
            w.Write(new byte[256 - w.BaseStream.Position]);
            for (int r = 0; r < records; r++)
            {
                w.Write((ushort)(r & 1)); w.Write((short)r); w.Write((short)-r); w.Write((ushort)0xABCD);
            }
            device.Files["/OSC/0007.cff"] = ((MemoryStream)w.BaseStream).ToArray();
            string dir = Path.Combine(Path.GetTempPath(), "iris120-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                using (Connect(device))
                {
                    var mm = Global.modbusClient.GetMemMap();
                    var info = mm.GetOscillsList((int)mm.ReadCountOscill(), 0, true, new List<string>()).Single();
                    Assert.Equal(7, info.oscNum);
                    Assert.Equal(1000u, info.durationOsc);
                    Assert.Equal("Imax", info.reasonStrShort);
                    var file = mm.OpenFileInf(2, "/OSC/0007.cff");
                    byte[] osc = mm.GetFile(file);
                    var lsj = new IvaOscill();
                    lsj.Parse(osc, DevicesIris.Iris120);
                    Assert.Equal(records, lsj.RecordsCount);
                    string fn = Path.Combine(dir, "osc7");
                    OscillogramToComtradeConverter.CreateComtradeFiles(lsj, fn + ".cfg", fn + ".dat", 0);
                    Assert.Contains("1000", File.ReadAllText(fn + ".cfg"));
                    Assert.True(new FileInfo(fn + ".dat").Length > 0);
                }
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        // The communication tab: an edited RS-485 setting goes to the slot UstToUi reads it from,
        // and applyConnectionSettings makes the device take it; the address the device got by DHCP
        // (M6.UpdateEthDiag) is kept as its static one (SaveIpParams_Click).
        [Fact]
        public void CommunicationSettingsAreWrittenAndApplied()
        {
            var device = new IrisDevice.IrisDevice(29, 1, 120, 0);
            var m6 = new M6_Iris120_CommModelView();
            using (Connect(device))
            {
                m6.AddresMb.ActualValue = "7";
                Assert.Equal(110, m6.AddresMb.Id);
                Assert.Equal(7, device.Registers[Addr(110) + 1]);
                Assert.True(((MMIris120)Global.modbusClient.GetMemMap()).ApplyConnectionSettings());
                Assert.Equal(1, device.Registers[MMIris120.REG_APPLY_CONNECTION]);

                device.Registers[MMBaseDevice.REG_ETH_DIAG] = 2;
                device.Registers[MMBaseDevice.REG_ETH_DIAG + 2] = 0xC0A8;
                device.Registers[MMBaseDevice.REG_ETH_DIAG + 3] = 0x010A;
                m6.UpdateEthDiag();
                Assert.True(m6.ShowEthernet2Params);
                m6.P104_ip.IntActualValue = m6.DHCP_ip;
                Assert.Equal(new ushort[] { 0xC0A8, 0x010A }, device.Registers.Skip(Addr((int)AddrIndex.Iris120.ETH_P104_IP)).Take(2));
            }
        }

        // Password (NewEvetsAuthorization, Button_Click_5): a wrong password leaves access at 0; the
        // right one opens it, and once setting 21 holds a new password that one opens, the old not.
        [Fact]
        public void WrongPasswordIsRefusedAndTheNewPasswordOpens()
        {
            var device = new IrisDevice.IrisDevice(29, 1, 120, 1234);
            using (Connect(device))
            {
                var mm = Global.modbusClient.GetMemMap();
                Assert.False(mm.SetAccess(1111));
                Assert.True(mm.SetAccess(1234));
                Assert.True(mm.SetUst(21, 4321));
                Assert.Equal(4321, device.Registers[Addr(21) + 1]);
                Assert.True(mm.SetAccess(4321));
                Assert.False(mm.SetAccess(1234));
            }
        }
    }
}
