using IRIS.Model;
using IRIS.ModelView;
using Xunit;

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
    }
}
