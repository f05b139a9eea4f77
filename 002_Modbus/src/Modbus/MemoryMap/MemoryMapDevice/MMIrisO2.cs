namespace Modbus.MemoryMap
{
    public static partial class MemoryMapDevice
    {
        /// <summary>
        /// Map of the IRIS-O2 (id 30): its settings are IrisO2Ust. The quick settings of the device
        /// list are in that table under the ids the list uses, so they are read and written as on
        /// the Ninja; its oscillograms are in the Ninja's format.
        /// </summary>
        public class MMIrisO2 : MMBaseDevice
        {
            public MMIrisO2()
            {
                IdDevice = 30;
            }

            protected override SettingsNew[] UstTable => IrisO2Ust.GetSettings();

            /// <summary>The quick settings in the order of IrisO2Ust.FastSettings, then the name.</summary>
            public override int[] GetFastSettings(ref IrisTransport.ITransport transport, uint addrMb)
            {
                return GetFastSettingsInOrder(transport, addrMb, IrisO2Ust.FastSettings);
            }

            protected override TypeDeviceIris GetTypeOsc(bool isNewVer)
            {
                return TypeDeviceIris.TDI_NINJA;
            }
        }
    }
}
