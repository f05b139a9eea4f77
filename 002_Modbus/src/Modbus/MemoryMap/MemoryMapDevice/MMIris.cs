namespace Modbus.MemoryMap
{
    public static partial class MemoryMapDevice
    {
        /// <summary>Map of the IRIS-MI (id 26).</summary>
        public class MMIris : MMBaseDevice
        {
            public MMIris()
            {
                IdDevice = 26;
            }

            protected override SettingsNew[] UstTable => IvaUst.GetSettings();
        }
    }
}
