namespace Modbus.MemoryMap
{
    public static partial class MemoryMapDevice
    {
        /// <summary>Map of the IRIS-DIN (id 33).</summary>
        public class MMIrisDin : MMBaseDevice
        {
            public MMIrisDin()
            {
                IdDevice = 33;
            }

            protected override SettingsNew[] UstTable => IrisDinUst.GetSettings();

            protected override TypeDeviceIris GetTypeOsc(bool isNewVer)
            {
                return TypeDeviceIris.TDI_IRISDIN;
            }
        }
    }
}
