namespace Modbus.MemoryMap
{
    public static partial class MemoryMapDevice
    {
        /// <summary>Map of the IRIS-120 (id 29).</summary>
        public class MMIris120 : MMBaseDevice
        {
            public MMIris120()
            {
                IdDevice = 29;
            }

            protected override SettingsNew[] UstTable => Iris120Ust.GetSettings();

            protected override TypeDeviceIris GetTypeOsc(bool isNewVer)
            {
                return TypeDeviceIris.TDI_IRIS120;
            }
        }
    }
}
