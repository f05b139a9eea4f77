namespace Modbus.MemoryMap
{
    public static partial class MemoryMapDevice
    {
        /// <summary>Map of the device with id 35 (SOPT).</summary>
        public class MMLutik : MMBaseDevice
        {
            public MMLutik()
            {
                IdDevice = 35;
            }

            protected override SettingsNew[] UstTable => IrisSoptUst.GetSettings();
        }
    }
}
