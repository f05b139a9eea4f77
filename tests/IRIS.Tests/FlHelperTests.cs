/*
 * Checks that a signal UID built from a type and an id decodes back to the same id and type.
 */
using Configuration;
using Xunit;

namespace IRIS.Tests
{
    public class FlHelperTests
    {
        [Fact]
        public void SignalUidPacksTypeLowAndIdHigh()
        {
            uint uid = FlHelper.GetFlSignalUID(FlHelper.FlSignalType.AnalogIn, 3);

            // Id 3 sits in the high 16 bits (0x0003), and the low 16 bits (0x0007) hold the
            // AnalogIn type.
            Assert.Equal(0x00030007u, uid);
            Assert.Equal(3u, FlHelper.GetFlSignalIdByUID(uid));
            Assert.Equal(FlHelper.FlSignalType.AnalogIn, FlHelper.GetFlSignalTypeByUID(uid));
        }
    }
}
