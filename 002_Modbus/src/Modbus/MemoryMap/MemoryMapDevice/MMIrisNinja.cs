namespace Modbus.MemoryMap
{
    public static partial class MemoryMapDevice
    {
        /// <summary>Map of the IRIS-O / Ninja (id 28).</summary>
        public class MMIrisNinja : MMBaseDevice
        {
            public MMIrisNinja()
            {
                IdDevice = 28;
            }

            protected override TypeDeviceIris GetTypeOsc(bool isNewVer)
            {
                return TypeDeviceIris.TDI_NINJA;
            }
        }
    }
}
