namespace Modbus.MemoryMap
{
    public static partial class MemoryMapDevice
    {
        /// <summary>Map of the IRIS-O2 (id 30).</summary>
        public class MMIrisO2 : MMBaseDevice
        {
            public MMIrisO2()
            {
                IdDevice = 30;
            }

            protected override TypeDeviceIris GetTypeOsc(bool isNewVer)
            {
                return TypeDeviceIris.TDI_NINJA;
            }
        }
    }
}
