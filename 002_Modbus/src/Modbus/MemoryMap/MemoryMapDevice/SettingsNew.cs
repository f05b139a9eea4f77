namespace Modbus.MemoryMap
{
    public static partial class MemoryMapDevice
    {
        /// <summary>
        /// One setting of a device map: its register, limits in user units and divider (the
        /// register holds value * Divider). A byteSize of 4 takes two registers, high word first
        /// (text, TypeUst 3: its characters in register order).
        /// </summary>
        public class SettingsNew
        {
            public ushort AddrMb;
            public double Min;
            public double Max;
            public double Step;
            public uint Divider;
            public string LongName = "";
            public string ShortName = "";
            public string Dimension = "";
            public int TypeUst;
            public int byteSize = 2;
            public int groupID;
            public string[] ParamForCB;
            public string DopTexBefore = "";

            public SettingsNew(ushort addr, double min, double max, double step, uint divider)
            {
                AddrMb = addr;
                Min = min;
                Max = max;
                Step = step;
                Divider = divider;
            }

            /// <summary>True when a register value lies within Min..Max (Min·Divider..Max·Divider).</summary>
            public bool InRange(int value)
            {
                return value >= Min * Divider && value <= Max * Divider;
            }
        }
    }
}
