namespace Modbus.MemoryMap
{
    public static partial class MemoryMapDevice
    {
        /// <summary>Input ranges of the IRIS-O.</summary>
        public static class S_015M
        {
            /// <summary>
            /// Ranges of the current input I1, as listed for the i1_nom setting ("20", "4..20",
            /// "100", "200", "500" мА). The ranges below RANGE_I_NN_L have a lower end of their own
            /// (I1n_low), as the settings page shows the minimum of I1 only for the first two.
            /// </summary>
            public enum RangeI
            {
                RANGE_I_NN_L = 2,
            }
        }
    }
}
