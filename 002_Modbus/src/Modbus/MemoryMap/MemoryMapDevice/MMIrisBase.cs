namespace Modbus.MemoryMap
{
    public static partial class MemoryMapDevice
    {
        /// <summary>Map of the IRIS-96 / Base (id 31).</summary>
        public class MMIrisBase : MMBaseDevice
        {
            public MMIrisBase()
            {
                IdDevice = 31;
            }

            // The quick settings of IrisBaseUst.
            protected override SettingsNew[] UstTable => IvaUst.GetSettings();
        }
    }
}
