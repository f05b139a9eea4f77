using IRIS.Model;
using IRIS.ModelView;
using Xunit;
using static Modbus.MemoryMap.MemoryMapDevice;

namespace IRIS.Tests
{
    [Collection("Global state")]
    public class ModelSettingTests
    {
        public ModelSettingTests()
        {
            BaseModelView.IsOffline = true;
        }

        [Fact]
        public void ShownValueIsDeviceValueOverDividerAndStaysInRange()
        {
            var s = new ModelSetting(16, 0.5, 6553.5, 1, 10);
            s.Value = 1234;
            Assert.Equal(123.4, s.DoubleActualValue, 6);

            s.ActualValue = "200,5";
            Assert.Equal(2005, s.Value);

            s.DoubleActualValue = 7000;
            Assert.Equal(2005, s.Value);
            s.DoubleActualValue = 0.4;
            Assert.Equal(2005, s.Value);
            Assert.Equal(5, s.min_);
            Assert.Equal(65535, s.max_);
        }

        [Fact]
        public void BoolValueIsItsBitAndMaskTogglesBits()
        {
            var s = new ModelSetting(5, 0, 255, 1, 1, false, "", 3);
            s.Value = 0b0001;
            Assert.False(s.BoolActualValue);

            s.BoolActualValue = true;
            Assert.Equal(0b1001, s.Value);
            s.BoolActualValue = false;
            Assert.Equal(0b0001, s.Value);

            s.MaskValue = 0b0100;
            Assert.Equal(0b0101, s.Value);
            s.MaskValue = 0b0100;
            Assert.Equal(0b0001, s.Value);
        }

        // A value typed on a settings tab goes to the register rounded, not truncated.
        [Fact]
        public void TypedValueIsRoundedToTheRegister()
        {
            var s = new Setting_Model { Divider = 100 };
            s.ActualValue = 1.15;
            Assert.Equal(115, s.Value);
        }

        // A link setting that the device applies only after a restart, once written, makes the
        // page ask to restart when the link tab is left; other settings do not.
        [Fact]
        public void WrittenLinkSettingAsksToApply()
        {
            var page = new BaseIrisModelView();
            var m6 = new M6_CommunModelView();
            m6.SpeedMb.SetMvCommon(page);
            m6.AddresMb.SetMvCommon(page);
            m6.SpeedMb.ActualValue = "5";
            Assert.False(page.IsNeedApplySettings);
            m6.AddresMb.ActualValue = "5";
            Assert.True(page.IsNeedApplySettings);
        }

        // The IRIS-O2 oscillograph unboxes its start thresholds, which may be negative, as ints,
        // and the signal type as a uint.
        [Fact]
        public void SignedSettingsAreBoxedAsInts()
        {
            var device = new IrisDevice.IrisDevice(30, 1, 5, 0);
            ushort a = IrisO2Ust.GetSetting(IrisO2IdUst.IRISO2_ID_SET_OSC_min_u).AddrMb;
            device.Registers[a] = 0xFFFF;
            device.Registers[a + 1] = unchecked((ushort)-5000);
            device.Registers[IrisO2Ust.GetSetting(IrisO2IdUst.s_SignalType).AddrMb] = 2;
            using (StandIn.Connect(device))
            {
                var map = Global.modbusClient.GetMemMap();
                Assert.Equal(-5000, (int)map.GetUstObj((int)IrisO2IdUst.IRISO2_ID_SET_OSC_min_u));
                Assert.Equal(2u, (uint)map.GetUstObj((int)IrisO2IdUst.s_SignalType));
            }
        }

        // The IRIS-DIN page loads a settings file at level 2 (system settings and calibration),
        // which the device's second password opens; the user level does not.
        [Fact]
        public void SettingsFileLoadNeedsTheSystemLevel()
        {
            var device = new IrisDevice.IrisDevice(33, 1, 3301, 4321, 9876);
            using (StandIn.Connect(device))
            {
                var map = Global.modbusClient.GetMemMap();
                int[] file = new int[IrisDinUst.GetSettings().Length];
                file[7] = 1;
                Assert.True(map.SetAccess(4321));
                Assert.False(map.SetSettings(file, true, Modbus.MemoryMap.MMBaseDevice.ACCESS_LEVEL.CALIBR_AND_SETTINGS));
                Assert.True(map.SetAccess(9876));
                Assert.True(map.SetSettings(file, true, Modbus.MemoryMap.MMBaseDevice.ACCESS_LEVEL.CALIBR_AND_SETTINGS));
                Assert.Equal(1, device.Registers[IrisDinUst.GetSetting(7).AddrMb]);
            }
        }
    }
}
