namespace Modbus.MemoryMap
{
    public static partial class MemoryMapDevice
    {
        /// <summary>Map of the IRIS-SOPT (id 35).</summary>
        public class MMIrisSopt : MMBaseDevice
        {
            public MMIrisSopt()
            {
                IdDevice = 35;
            }

            protected override SettingsNew[] UstTable => IrisSoptUst.GetSettings();

            /// <summary>The measurements, MeasIrisSopt's 14 floats.</summary>
            protected override int CountAo => 14;

            /// <summary>Reads the settings ids into values, each at its id.</summary>
            public bool GetSettingsArray(int[] ids, ref int[] values)
            {
                int[] read = GetUstsCons(ids);
                if (read == null)
                    return false;
                for (int i = 0; i < ids.Length; i++)
                    values[ids[i]] = read[i];
                return true;
            }

            /// <summary>The RS-485 settings written take effect when the device applies its settings.</summary>
            public bool ApplyConnectionSettings()
            {
                return ApplyUsts();
            }
        }
    }
}
