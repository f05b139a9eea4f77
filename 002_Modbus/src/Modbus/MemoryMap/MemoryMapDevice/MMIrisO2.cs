namespace Modbus.MemoryMap
{
    public static partial class MemoryMapDevice
    {
        /// <summary>
        /// Map of the IRIS-O2 (id 30): its settings are IrisO2Ust. The quick settings of the device
        /// list are in that table under the ids the list uses, so they are read and written as on
        /// the Ninja; its oscillograms are in the Ninja's format. Its measurements (IdReadSignO2:
        /// frequency at 4, I1, I2, U1, U2 from 5, their second values from 9) don't fit the blocks
        /// of the others, so they have registers of their own.
        /// </summary>
        public class MMIrisO2 : MMBaseDevice
        {
            public const ushort REG_MEAS_O2_SECONDARY = 0x2200;
            public const ushort REG_MEAS_O2_PRIMARY = 0x2220;
            public const int CountMeasO2 = 13;

            public MMIrisO2()
            {
                IdDevice = 30;
            }

            protected override SettingsNew[] UstTable => IrisO2Ust.GetSettings();

            /// <summary>The name's settings in IrisO2Ust (its 976.. are SYS_today, okTime, errTime).</summary>
            protected override ushort RegBtName => IrisO2Ust.GetSetting(IrisO2IdUst.IRISO2_ID_SET_btname0).AddrMb;

            /// <summary>The quick settings in the order of IrisO2Ust.FastSettings, then the name.</summary>
            public override int[] GetFastSettings(ref IrisTransport.ITransport transport, uint addrMb)
            {
                return GetFastSettingsInOrder(transport, addrMb, IrisO2Ust.FastSettings);
            }

            public override float[] GetAOSSecondary() => ReadFloats(REG_MEAS_O2_SECONDARY, CountMeasO2);
            public override float[] GetAOSPrimary() => ReadFloats(REG_MEAS_O2_PRIMARY, CountMeasO2);

            protected override TypeDeviceIris GetTypeOsc(bool isNewVer)
            {
                return TypeDeviceIris.TDI_NINJA;
            }
        }
    }
}
