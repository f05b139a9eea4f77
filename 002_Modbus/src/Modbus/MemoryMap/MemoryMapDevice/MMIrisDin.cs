using System.Collections.Generic;
using System.Linq;

namespace Modbus.MemoryMap
{
    public static partial class MemoryMapDevice
    {
        /// <summary>
        /// Map of the IRIS-DIN (id 33). Its measurement block holds 58 floats (the indices of
        /// IdIrisDinReadSign), its maxima 14 records, and its protections 21 bits for each of the
        /// 8 output modules; the code gives no address for them, so each has its own span.
        /// </summary>
        public class MMIrisDin : MMBaseDevice
        {
            public const ushort REG_DIN_AOS_SECONDARY = 0x0C00;
            public const ushort REG_DIN_AOS_PRIMARY = 0x0C80;
            public const int COUNT_DIN_AOS = 58;
            public const ushort REG_DIN_MAXIM = 0x0D00;
            public const int COUNT_DIN_MAXIM = 14;
            /// <summary>8 modules of 21 protection bits, then the reason the cos φ protection is blocked.</summary>
            public const ushort REG_DIN_PO = 0x0D80;
            public const int COUNT_DIN_PO = 8 * 21;
            public const ushort REG_DIN_COSFI_BLOCK = REG_DIN_PO + (COUNT_DIN_PO + 15) / 16;
            /// <summary>The interface the configurator talks through: 0 RS-485 1, 1 RS-485 2, 2 Ethernet.</summary>
            public const ushort REG_DIN_CUR_IFACE = 0x0D90;
            public const ushort REG_DIN_APPLY_RS485 = 0x0D91;
            public const ushort REG_DIN_APPLY_RS485_2 = 0x0D92;
            /// <summary>The energy counters (as MMBaseDevice's) and the technical-metering reset: the
            /// IRIS-DIN keeps its add-on modules' state at 547..552, where the others have them.</summary>
            public const ushort REG_DIN_COUNTERS = 0x0DA0;
            public const ushort REG_DIN_TECH_RESET = 0x0D93;
            /// <summary>1 while the device runs its bootloader (547, where the others keep it, is the first add-on module's version).</summary>
            public const ushort REG_DIN_BOOTLOADER = 0x0D94;
            /// <summary>Telecontrol of the extension modules' outputs (global index 8..99, after the 8
            /// built-in ones), one register each: REG_DO_EXT + index would run into the command registers.</summary>
            public const ushort REG_DIN_DO_EXT = 0x0F00;

            public MMIrisDin()
            {
                IdDevice = 33;
            }

            protected override SettingsNew[] UstTable => IrisDinUst.GetSettings();

            /// <summary>The DI bindings: oscillogram start, maximeter reset, then the reset of output modules 1..8.</summary>
            protected override int[] MaximetersSettingIds => new[] { 96, 97, 98, 99, 100, 101, 102, 103, 104, 105 };

            /// <summary>Only the quick settings, indexed by id, as the device search picks them.</summary>
            public override int[] GetFastSettings(ref IrisTransport.ITransport transport, uint addrMb)
            {
                int[] values = GetFastSettingsInOrder(transport, addrMb, IrisDinUst.FastSettings);
                if (values == null)
                    return null;
                int[] byId = new int[IrisDinUst.COUNT_USTS];
                for (int i = 0; i < IrisDinUst.FastSettings.Length; i++)
                    byId[IrisDinUst.FastSettings[i]] = values[i];
                return byId;
            }

            protected override TypeDeviceIris GetTypeOsc(bool isNewVer)
            {
                return TypeDeviceIris.TDI_IRISDIN;
            }

            public override float[] GetAOSSecondary() => ReadFloats(REG_DIN_AOS_SECONDARY, COUNT_DIN_AOS);
            public override float[] GetAOSPrimary() => ReadFloats(REG_DIN_AOS_PRIMARY, COUNT_DIN_AOS);

            public override ulong[] GetCounterPrimary()
            {
                byte[] data = ReadBytes(REG_DIN_COUNTERS, 24);
                return data == null ? null : Enumerable.Range(0, 6).Select(i => Utility.Convert.GetDDWord(data, i * 8)).ToArray();
            }

            public override bool checkIsFirmware()
            {
                return ReadRegister(REG_DIN_BOOTLOADER) == 0;
            }

            public override bool ResetTechRegistration()
            {
                return WriteRegisters(REG_DIN_TECH_RESET, new ushort[] { 1 });
            }

            public override bool SetDoExt(int index, bool value)
            {
                return index < 8 ? base.SetDoExt(index, value) : WriteRegisters((ushort)(REG_DIN_DO_EXT + index - 8), new ushort[] { (ushort)(value ? 1 : 0) });
            }

            public override List<Maximetr> GetMaximetrs()
            {
                return ReadMaximetrs(REG_DIN_MAXIM, COUNT_DIN_MAXIM);
            }

            /// <summary>The protection bits of all modules; cosFiBlock is the cos φ block reason read with them.</summary>
            public bool[] GetPO(out int cosFiBlock)
            {
                cosFiBlock = 0;
                ushort[] regs = ReadRegisters(REG_DIN_PO, REG_DIN_COSFI_BLOCK - REG_DIN_PO + 1);
                if (regs == null)
                    return null;
                bool[] bits = new bool[COUNT_DIN_PO];
                for (int i = 0; i < bits.Length; i++)
                    bits[i] = (regs[i / 16] & (1 << (i % 16))) != 0;
                cosFiBlock = regs[regs.Length - 1];
                return bits;
            }

            public int GetCosFiBlockReason()
            {
                return ReadRegister(REG_DIN_COSFI_BLOCK) ?? 0;
            }

            public int GetCurrentInterfaceIdx()
            {
                return ReadRegister(REG_DIN_CUR_IFACE) ?? -1;
            }

            public bool ApplyConnectionSettings()
            {
                return WriteRegisters(REG_DIN_APPLY_RS485, new ushort[] { 1 });
            }

            public bool ApplyConnectionSettings2()
            {
                return WriteRegisters(REG_DIN_APPLY_RS485_2, new ushort[] { 1 });
            }
        }
    }
}
