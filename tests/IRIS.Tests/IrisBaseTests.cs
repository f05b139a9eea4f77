using System;
using System.IO;
using System.Linq;
using IrisDevice;
using IRIS.Model;
using IRIS.ModelView;
using IRIS.ModelView.IrisBase;
using Modbus.MemoryMap;
using TortaNex;
using Xunit;
using static Modbus.MemoryMap.MemoryMapDevice;
using static IRIS.Tests.StandIn;

namespace IRIS.Tests
{
    // The IRIS-96 (id 31) jobs below the page, against the stand-in device: the page's model view
    // itself needs a WPF application (its M5 and its UI context), so each job runs through the
    // view model or the map calls the page makes.
    [Collection("Global state")]
    public class IrisBaseTests
    {
        static ushort Addr(int id) => IrisBaseUst.GetSetting(id).AddrMb;

        // InitValueUst: the settings read from the device go into M3 by their SETTING_* ids; an
        // edited setting is written to its register, one out of range is not.
        [Fact]
        public void SettingsAreReadIntoM3AndAnEditIsWritten()
        {
            var device = new IrisDevice.IrisDevice(31, 1, 96, 0);
            device.Registers[Addr(SETTING_U1N)] = 600000 >> 16;
            device.Registers[Addr(SETTING_U1N) + 1] = 600000 & 0xFFFF;
            device.Registers[Addr(SETTING_I1N)] = 150;
            device.Registers[Addr(SETTING_TN)] = 1;
            using (Connect(device))
            {
                var mm = Global.modbusClient.GetMemMap();
                Assert.IsType<MMIrisBase>(mm);
                int[] settings = mm.GetSettings();
                var m3 = new M3_SettingsModelView_IrisBase();
                m3.U1n.Value = settings[SETTING_U1N];
                m3.I1n.Value = settings[SETTING_I1N];
                m3.Tn.Value = settings[SETTING_TN];
                Assert.Equal(6000, m3.U1n.DoubleActualValue);
                Assert.Equal(150, m3.I1n.IntActualValue);
                Assert.Equal(1, m3.Tn.Value);

                m3.I1n.ActualValue = "300";
                Assert.Equal(300, device.Registers[Addr(SETTING_I1N)]);
                m3.I1n.ActualValue = "50000";
                Assert.Equal(300, device.Registers[Addr(SETTING_I1N)]);
                Assert.Equal(300, m3.I1n.Value);
            }
        }

        // The measurements tab (M2.UpdateData): the 64-value buffers, the 14 maximeters, DI/DO
        // and the energy counters of the IRIS-96; no answer gives a failed update.
        [Fact]
        public void MeasurementsAreReadIntoM2AndNoAnswerFailsTheUpdate()
        {
            var device = new IrisDevice.IrisDevice(31, 1, 96, 0);
            PutFloat(device, MMIrisBase.REG_AO_PRIMARY_96 + 2 * 34, 49.98f);
            PutFloat(device, MMIrisBase.REG_AO_PRIMARY_96 + 2 * 42, 0.87f);
            PutFloat(device, MMIrisBase.REG_AO_SECONDARY_96 + 2 * 27, 10f);
            PutFloat(device, MMIrisBase.REG_AO_SECONDARY_96 + 2 * 57, 3f);
            device.Registers[MMBaseDevice.REG_DI] = 1;
            device.Registers[MMBaseDevice.REG_COUNTERS + 3] = 5000;
            var m3 = new M3_SettingsModelView_IrisBase();
            var m2 = new M2ModelView_IrisBase();
            m2.ReinitSettings();
            using (Connect(device))
            {
                Assert.True(m2.UpdateData(ref m3));
                Assert.Equal(49.98, m2.M2Power.Freq, 3);
                Assert.Equal(0.87f, m2.M2Power.Cos, 3);
                Assert.True(m2.M2Power.DIMon);
                Assert.False(m2.M2Power.DOMon);
                Assert.StartsWith("5 ", m2.M2PowerDop[0].Val1);
                Assert.Equal("10", m2.M2U.Single(r => r.Name == "3U0").ValCur2.Trim());
                Assert.Equal("3", m2.M2U.Single(r => r.Name == "U2").ValCur2.Trim());
            }
            Global.modbusClient.GetMemMap().modbusTransport.ResetSerial();
            Assert.False(m2.UpdateData(ref m3));
        }

        // The DO tab (UpdateDiDoModel → M4.UpdateData): the trigger bits with the |cos φ| block
        // reason, DI and DO reach the output's model; "Сбросить" (DoIrisBase.Btn_ResetDV_Click)
        // sets the output.
        [Fact]
        public void OutputStateIsReadAndTheOutputIsSet()
        {
            var device = new IrisDevice.IrisDevice(31, 1, 96, 0);
            device.Registers[MMBaseDevice.REG_PO] = 1 << (int)IdPo.PO_PO_UMAX;
            device.Registers[MMBaseDevice.REG_DI] = 1;
            device.Registers[MMBaseDevice.REG_DO] = 1;
            device.Registers[MMIrisBase.REG_COSFI_BLOCK] = 3;
            var m4 = new M4_DoModelView_IrisBase(0);
            m4.ReinitSettings();
            using (Connect(device))
            {
                var mm = (MMIrisBase)Global.modbusClient.GetMemMap();
                bool[] po = mm.GetPO(out int block);
                Assert.Equal(3, block);
                Assert.True(m4.UpdateData(po, mm.GetDI(), mm.GetDO()[0], true, true, mm.GetAOSSecondary(), mm.GetAOSPrimary(), block, 0, 0));
                Assert.True(m4.DIMon);
                Assert.True(m4.DOMon);
                Assert.Contains(m4.PoDo, p => p.NumBitPo == (int)IdPo.PO_PO_UMAX);
                Assert.All(m4.PoDo.Where(p => p.NumBitPo == (int)IdPo.PO_PO_UMAX), p => Assert.True(p.Po));
                Assert.All(m4.PoDo.Where(p => p.NumBitPo == (int)IdPo.PO_PO_IMIN), p => Assert.False(p.Po));

                mm.SetDo(m4.DoIndex, true);
                Assert.Equal(1, device.Registers[MMBaseDevice.REG_DO_RESET + m4.DoIndex]);
            }
        }

        // The DO tab's first poll (M4.UpdateSettings) reads the trigger settings block, which
        // holds the |COSmin| return threshold of output 1.
        [Fact]
        public void CosMinReturnThresholdIsReadWithTheTriggerSettings()
        {
            var device = new IrisDevice.IrisDevice(31, 1, 96, 0);
            device.Registers[Addr(173)] = 85;
            var m4 = new M4_DoModelView_IrisBase(0);
            m4.ReinitSettings();
            var cos = m4.PoDo.Single(p => p.NumBitPo == (int)IdPo.PO_PO_COSm);
            using (Connect(device))
            {
                int[] mas = new int[260];
                Assert.True(Global.modbusClient.GetMemMap().GetSettingsArray(IrisBaseUst.s_pSETTINGS_PO_DWORDLEN, ref mas, 2));
                Assert.Equal(85, mas[cos.DopSettings[1].Id]);
            }
        }

        // An oscillogram trigger's threshold, written by its model's id (M5: Imax is 108), is
        // what InitValueUst reads back for it.
        [Fact]
        public void OscillogramThresholdIsReadBackWhereItIsWritten()
        {
            using (Connect(new IrisDevice.IrisDevice(31, 1, 96, 0)))
            {
                var mm = Global.modbusClient.GetMemMap();
                Assert.True(mm.SetUst(108, 50));
                Assert.Equal(50, mm.GetSettings()[SETTING_POLARITY_PO_I_MAX]);
            }
        }

        // Button_Click_4 → DoWork: an oscillogram file is read from /OSC in blocks of 241 bytes,
        // parsed as the page parses it and written as COMTRADE .cfg/.dat.
        [Fact]
        public void OscillogramIsDownloadedAndWrittenAsComtrade()
        {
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
            var device = new IrisDevice.IrisDevice(31, 1, 96, 0);
            device.Files["/OSC/0007.cff"] = ((MemoryStream)w.BaseStream).ToArray();
            string dir = Path.Combine(Path.GetTempPath(), "iris96-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                using (Connect(device))
                {
                    var mm = Global.modbusClient.GetMemMap();
                    var file = mm.OpenFileInf(2, "/OSC/0007.cff");
                    var osc = new byte[file.sizeFile];
                    for (int i = 0; i < osc.Length;)
                    {
                        byte lte = (byte)(((osc.Length - i) / 241 > 0) ? 241 : ((osc.Length - i) % 241));
                        byte[] dd = mm.GetBlockFile(file.id, i, lte);
                        Array.Copy(dd, 5, osc, i, lte);
                        i += lte;
                    }
                    Assert.True(mm.CloseFile(file.id, false));

                    var lsj = new IvaOscill();
                    lsj.Parse(osc, DevicesIris.Iris120);
                    Assert.Equal(records, lsj.RecordsCount);
                    Assert.Equal(7, lsj.OscNum);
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

        // The communication tab: edited RS-485/IEC-101 settings go to their registers and
        // applyConnectionSettings makes the device take them.
        [Fact]
        public void CommunicationSettingsAreWrittenAndApplied()
        {
            var device = new IrisDevice.IrisDevice(31, 1, 96, 0);
            var m6 = new M6_IrisBase_CommModelView();
            using (Connect(device))
            {
                m6.AddresMb.ActualValue = "7";
                m6.TypeProtocol.ActualValue = "1";
                Assert.Equal(7, device.Registers[Addr(SETTING_MODBUS_ADDR)]);
                Assert.Equal(1, device.Registers[Addr(SETTING_ALGORITM)]);
                Assert.True(((MMIrisBase)Global.modbusClient.GetMemMap()).ApplyConnectionSettings());
                Assert.Equal(1, device.Registers[MMIrisBase.REG_APPLY_CONNECTION]);
            }
        }

        // The counter log tab of an IRIS-96 takes its on/off switch from the family's table
        // (PcLogModelView(31)), so switching it writes the device's setting.
        [Fact]
        public void CounterLogSwitchIsTheFamilysSetting()
        {
            var device = new IrisDevice.IrisDevice(31, 1, 96, 0);
            var log = new PcLogModelView(31);
            using (Connect(device))
            {
                log.IsPcLogEnabled.BoolActualValue = true;
                Assert.Equal(1, device.Registers[Addr(SETTING_LOG_PC_DIAG)]);
            }
        }

        // Password (NewEvetsAuthorization, Button_Click_5): a wrong password leaves access at 0,
        // the page's "Пароль не верен"; the right one opens it and the new password is setting 21.
        [Fact]
        public void WrongPasswordIsRefusedAndTheNewPasswordIsWritten()
        {
            var device = new IrisDevice.IrisDevice(31, 1, 96, 1234);
            using (Connect(device))
            {
                var mm = Global.modbusClient.GetMemMap();
                Assert.False(mm.SetAccess(1111));
                Assert.Equal((byte)0, mm.GetAccess());
                Assert.True(mm.SetAccess(1234));
                Assert.True(mm.SetUst(21, 4321));
                Assert.Equal(4321, device.Registers[Addr(21)]);
            }
        }
        // LoadSettings_Click: the settings of a file go to the device only when it grants user
        // access, each to its register in the family's table (the 4-byte U1n high word first).
        [Fact]
        public void SettingsFromAFileAreWrittenOnlyWithAccess()
        {
            var device = new IrisDevice.IrisDevice(31, 1, 96, 1234);
            int[] fromFile = new int[IrisBaseUst.GetSettings().Length];
            fromFile[SETTING_U1N] = 1000000;
            fromFile[SETTING_MODBUS_ADDR] = 9;
            using (Connect(device))
            {
                var mm = Global.modbusClient.GetMemMap();
                Assert.False(mm.SetSettings(fromFile, true, MMBaseDevice.ACCESS_LEVEL.USER));
                Assert.Equal(0, device.Registers[Addr(SETTING_MODBUS_ADDR)]);
                Assert.True(mm.SetAccess(1234));
                Assert.True(mm.SetSettings(fromFile, true, MMBaseDevice.ACCESS_LEVEL.USER));
                Assert.Equal(1000000 >> 16, device.Registers[Addr(SETTING_U1N)]);
                Assert.Equal(1000000 & 0xFFFF, device.Registers[Addr(SETTING_U1N) + 1]);
                Assert.Equal(9, device.Registers[Addr(SETTING_MODBUS_ADDR)]);
            }
        }
        // The device search lists an IRIS-96 with its quick settings (U1n, U2n, I1n, I2n, display
        // mode) and its Bluetooth name read from the family's table, in MainPage's order.
        [Fact]
        public void SearchListsTheQuickSettingsAndName()
        {
            var device = new IrisDevice.IrisDevice(31, 1, 96, 0);
            device.Registers[Addr(SETTING_U1N) + 1] = 10000;
            device.Registers[Addr(SETTING_I1N)] = 400;
            device.Registers[Addr(SETTING_MODE_VIEW)] = 2;
            device.Registers[976] = 'I' | 'R' << 8;
            device.Registers[977] = '9' | '6' << 8;
            using (var slave = new TcpSlave(device, 0))
            {
                slave.Start();
                var dev = new Modbus.ModbusClientNS.ModbusClient().CheckDeviceAndGetDataEth("127.0.0.1", slave.Port);
                Assert.Equal("ИРИС-96", dev.Name);
                Assert.Equal(new[] { 10000, 0, 400, 0, 2 }, dev.FastSettings.Take(5));
                Assert.Equal(BitConverter.ToInt32(System.Text.Encoding.ASCII.GetBytes("IR96"), 0), dev.FastSettings[5]);
            }
        }
        // InitValueUst builds M6's Bluetooth name from settings 96..98: the name the device keeps
        // at 976.
        [Fact]
        public void BluetoothNameIsReadFromThePageSettings()
        {
            var device = new IrisDevice.IrisDevice(31, 1, 96, 0);
            device.Registers[976] = 'I' | 'R' << 8;
            device.Registers[977] = '9' | '6' << 8;
            using (Connect(device))
            {
                int[] settings = Global.modbusClient.GetMemMap().GetSettings();
                Assert.Equal("IR96", System.Text.Encoding.ASCII.GetString(BitConverter.GetBytes(settings[SETTING_SEC_IP_101_0])));
            }
        }
        // The DI bindings of the DO tab (UpdateDiDoModel): oscillogram start, maximeter reset and the
        // four outputs' resets come in that order; a bit switched in one (its Setting_Model, as
        // the model view builds it) is written to the device.
        [Fact]
        public void DiBindingsAreReadInOrderAndOneIsWritten()
        {
            var device = new IrisDevice.IrisDevice(31, 1, 96, 0);
            int[] ids = { SETTING_OSCIL_START_MAT_DISCRETE_INPUT, SETTING_OSCIL_MAXIMETR_RESET, 104, 105, 106, 107 };
            for (int i = 0; i < ids.Length; i++)
                device.Registers[Addr(ids[i])] = (ushort)(i + 1);
            using (Connect(device))
            {
                Assert.Equal(new[] { 1, 2, 3, 4, 5, 6 }, Global.modbusClient.GetMemMap().GetMaximetersSetting());

                var st = IrisBaseUst.GetSetting(SETTING_OSCIL_START_MAT_DISCRETE_INPUT);
                var oscStart = new Setting_Model(SETTING_OSCIL_START_MAT_DISCRETE_INPUT, 0, "", st.LongName, 0, (int)st.Divider,
                    (short)st.AddrMb, st.Dimension, (Setting_Model.EnumUstType)st.TypeUst);
                oscStart.Value = 1;
                oscStart.SimpleValue |= 1 << 2;
                Assert.Equal(5, device.Registers[Addr(SETTING_OSCIL_START_MAT_DISCRETE_INPUT)]);
                Assert.Equal(3, device.Registers[Addr(104)]);
            }
        }
    }
}
