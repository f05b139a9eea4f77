using IrisTransport;
using System;
using System.Collections.Generic;
using System.Text;
using static Modbus.MemoryMap.MemoryMapDevice;
using Convert = Modbus.Utility.Convert;
using Modbus.ModbusClient.MemoryMapDevice;

namespace Modbus.MemoryMap
{
    /// <summary>
    /// The device API shared by all IRIS families: every call is one Modbus exchange through
    /// modbusTransport. A family map sets IdDevice, its settings table and what it does otherwise.
    /// Failed exchanges give null, false or an empty value.
    /// </summary>
    public class MMBaseDevice
    {
        #region Registers
        public const ushort REG_ID = 0;
        public const ushort REG_COMMAND = 1;
        /// <summary>Read: access level 0..3; write: the password.</summary>
        public const ushort REG_ACCESS = 2;
        public const ushort REG_ACCESS_ALL = 3;
        public const ushort REG_SELF_DIAG = 4;
        public const ushort REG_CPU_LOAD = 6;
        /// <summary>Seconds since 1970 (UTC), 4 registers.</summary>
        public const ushort REG_TIME = 8;
        /// <summary>Offset from UTC in minutes.</summary>
        public const ushort REG_TIMEZONE = 12;
        public const ushort REG_DI = 16;
        public const ushort REG_DO = 24;
        public const ushort REG_PO = 32;
        public const ushort REG_PO_OSC = 40;
        public const ushort REG_DO_RESET = 48;
        public const ushort REG_DO_EXT = 64;
        public const ushort REG_TEST_DIODS = 80;
        public const ushort REG_OSC_COUNT = 81;
        public const ushort REG_OSC_PUSK = 82;
        public const ushort REG_OSC_DELETE = 83;
        /// <summary>Oscillogram length in ms.</summary>
        public const ushort REG_OSC_DURATION = 84;
        public const ushort REG_MAXIM_RESET = 85;
        public const ushort REG_RESTART = 86;
        public const ushort REG_UPDATE_ESP = 87;
        public const ushort REG_RES_UPDATE_ESP = 88;
        public const ushort REG_FIRMWARE_SLOT = 89;
        public const ushort REG_ETH_BP_ACCESS = 90;
        public const ushort REG_ETH_BP_AUTO = 91;
        public const ushort REG_ETH_BP_REV = 92;
        public const ushort REG_ETH_BP_SLOT = 93;
        public const ushort REG_TYPE_RUKZAK = 94;
        public const ushort REG_APPLY_USTS = 95;
        public const ushort REG_APPLY_ETH = 96;
        public const ushort REG_UPDATE_STM = 97;
        public const ushort REG_RES_UPDATE_GD = 98;
        public const ushort REG_BLE_ON = 99;
        public const ushort REG_RELOAD = 114;
        /// <summary>Version (2), then ip, mask, gateway of 2 interfaces, 2 registers each.</summary>
        public const ushort REG_ETH_DIAG = 100;
        public const ushort REG_HW_INFO = 116;
        public const ushort REG_AO_SECONDARY = 120;
        public const ushort REG_AO_PRIMARY = 136;
        public const ushort REG_AOS_VALUES = 152;
        public const ushort REG_AOS_BP_SETTINGS = 160;
        public const ushort REG_MAXIM = 168;
        /// <summary>Power quality: outside (0/1), share of bad time in 0.01 %, time of its last record, time of
        /// the event log's last record (2 each, low word first).</summary>
        public const ushort REG_PQ_STATE = 232;
        /// <summary>Identity block: id, serial number (2), production date of device (2) and of
        /// software (2, seconds since 1970), software revision, Bluetooth software revision.</summary>
        public const ushort REG_IDENT = 256;
        public const ushort COUNT_IDENT = 64;
        /// <summary>1 while the device runs its bootloader.</summary>
        public const ushort REG_BOOTLOADER = 547;
        public const ushort REG_BT_NAME = 976;
        public const ushort COUNT_BT_NAME = 6;
        /// <summary>Oscillogram headers, 21 bytes each, one after another.</summary>
        public const ushort REG_OSC_LIST = 0x1000;
        #endregion

        private const int MaxRegsInRequest = 120;
        private const int CountBits = 128;
        private const int CountAo = 8;
        private const int CountMaxim = 8;
        private const int FileTimeoutMs = 2000;

        public enum ACCESS_LEVEL : byte
        {
            NONE = 0,
            USER = 1,
            CALIBR_AND_SETTINGS = 2,
            SYSTEM = 3,
        }

        public class DevState
        {
            public byte AccessLevel;
            public uint SelfDiagWord;
            public uint CpuLoadPercent;
        }

        public class EthBpInfo
        {
            public int[] Version = new int[2];
            public int[] ip = new int[2];
            public int[] mask = new int[2];
            public int[] gw = new int[2];
        }

        public class HwInOutInfo
        {
            public int countDi;
            public int countDo;
            public int countAi;
            public int countAo;

            public bool Equal(HwInOutInfo other)
            {
                return other != null && countDi == other.countDi && countDo == other.countDo
                    && countAi == other.countAi && countAo == other.countAo;
            }
        }

        public uint IdDevice;
        public ModbusTransport modbusTransport = new ModbusTransport();

        /// <summary>The family's settings, indexed by setting id.</summary>
        protected virtual SettingsNew[] UstTable => null;

        /// <summary>Where the family keeps its Bluetooth name (COUNT_BT_NAME registers).</summary>
        protected virtual ushort RegBtName => REG_BT_NAME;

        protected virtual TypeDeviceIris GetTypeOsc(bool isNewVer)
        {
            return isNewVer ? TypeDeviceIris.TDI_NEW : TypeDeviceIris.TDI_1;
        }

        #region Registers
        public static ushort? GetId(ITransport transport, uint addrMb)
        {
            byte[] r = new ModbusTransport().SendRequestToPort(ref transport, addrMb, MB_Functions.MB_READ_HOLDING_REGISTERS, REG_ID, 1, null, ModbusTransport.DefaultTimeoutMs, ModbusTransport.DefaultTries);
            return r == null ? null : (ushort?)Convert.GetWord(r, 0);
        }

        /// <summary>The serial port the map talks through; null on another link.</summary>
        public System.IO.Ports.SerialPort GetSerialPort()
        {
            return modbusTransport.GetSerialPort();
        }

        public ushort? GetId()
        {
            return ReadRegister(REG_ID);
        }

        public ushort[] ReadRegisters(ushort addr, int count)
        {
            return ReadRegs(modbusTransport.SendRequest, addr, count);
        }

        public ushort? ReadRegister(ushort addr)
        {
            return ReadRegisters(addr, 1)?[0];
        }

        public bool WriteRegisters(ushort addr, ushort[] values)
        {
            for (int i = 0; i < values.Length; i += MaxRegsInRequest)
            {
                int n = Math.Min(MaxRegsInRequest, values.Length - i);
                ushort[] part = new ushort[n];
                Array.Copy(values, i, part, 0, n);
                if (modbusTransport.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, (ushort)(addr + i), n, part) == null)
                    return false;
            }
            return true;
        }

        private bool WriteRegister(ushort addr, int value)
        {
            return modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, addr, 1, new ushort[] { (ushort)value }) != null;
        }

        private static ushort[] ReadRegs(Func<MB_Functions, ushort, int, ushort[], int, int, byte[]> send, ushort addr, int count)
        {
            ushort[] result = new ushort[count];
            for (int i = 0; i < count; i += MaxRegsInRequest)
            {
                int n = Math.Min(MaxRegsInRequest, count - i);
                byte[] r = send(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)(addr + i), n, null, ModbusTransport.DefaultTimeoutMs, ModbusTransport.DefaultTries);
                if (r == null)
                    return null;
                for (int k = 0; k < n; k++)
                    result[i + k] = Convert.GetWord(r, k * 2);
            }
            return result;
        }

        protected byte[] ReadBytes(ushort addr, int count)
        {
            ushort[] regs = ReadRegisters(addr, count);
            if (regs == null)
                return null;
            byte[] data = new byte[count * 2];
            for (int i = 0; i < count; i++)
            {
                data[i * 2] = (byte)(regs[i] >> 8);
                data[i * 2 + 1] = (byte)regs[i];
            }
            return data;
        }

        private bool[] ReadBits(ushort addr)
        {
            ushort[] regs = ReadRegisters(addr, CountBits / 16);
            if (regs == null)
                return null;
            bool[] bits = new bool[CountBits];
            for (int i = 0; i < CountBits; i++)
                bits[i] = (regs[i / 16] & (1 << (i % 16))) != 0;
            return bits;
        }

        private int[] ReadInts(ushort addr, int count)
        {
            ushort[] regs = ReadRegisters(addr, count);
            return regs == null ? null : Array.ConvertAll(regs, v => (int)v);
        }

        protected float[] ReadFloats(ushort addr, int count)
        {
            byte[] data = ReadBytes(addr, count * 2);
            if (data == null)
                return null;
            float[] values = new float[count];
            for (int i = 0; i < count; i++)
                values[i] = Convert.GetFloat(data, i * 4);
            return values;
        }
        #endregion

        #region Access
        public byte? GetAccess()
        {
            return (byte?)ReadRegister(REG_ACCESS);
        }

        /// <summary>Sends the password; true when the device then grants access.</summary>
        public bool SetAccess(int password)
        {
            return WriteRegister(REG_ACCESS, password) && GetAccess() > 0;
        }

        public bool SetAccessAll(bool isAll)
        {
            return WriteRegister(REG_ACCESS_ALL, isAll ? 1 : 0);
        }

        public DevState GetDevState()
        {
            ushort[] r = ReadRegisters(REG_ACCESS, REG_CPU_LOAD - REG_ACCESS + 1);
            if (r == null)
                return null;
            return new DevState
            {
                AccessLevel = (byte)r[0],
                SelfDiagWord = ((uint)r[REG_SELF_DIAG - REG_ACCESS] << 16) | r[REG_SELF_DIAG - REG_ACCESS + 1],
                CpuLoadPercent = r[REG_CPU_LOAD - REG_ACCESS],
            };
        }
        #endregion

        #region Settings
        public SettingsNew GetSetting(int id)
        {
            SettingsNew[] table = UstTable;
            return table != null && id >= 0 && id < table.Length ? table[id] : null;
        }

        private static int RegsOf(SettingsNew s)
        {
            return s.byteSize == 4 ? 2 : 1;
        }

        /// <summary>Text in four bytes: its characters in register order, the first one lowest.</summary>
        private static bool IsText4(SettingsNew s)
        {
            return s.TypeUst == 3 && s.byteSize == 4;
        }

        private static int Decode(SettingsNew s, ushort[] regs, int index)
        {
            if (IsText4(s))
                return regs[index] | (regs[index + 1] << 16);
            if (s.byteSize == 4)
                return (regs[index] << 16) | regs[index + 1];
            return s.Min < 0 ? (short)regs[index] : regs[index];
        }

        private static ushort[] Encode(SettingsNew s, int value)
        {
            if (IsText4(s))
                return new ushort[] { (ushort)value, (ushort)(value >> 16) };
            if (s.byteSize == 4)
                return new ushort[] { (ushort)(value >> 16), (ushort)value };
            return new ushort[] { (ushort)value };
        }

        /// <summary>
        /// Raw values (value * Divider) of the settings, in the order of ids, read as one span of
        /// registers from the lowest to the highest address. An unmapped id gives 0.
        /// </summary>
        public int[] GetUstsCons<T>(IList<T> ids)
        {
            return ReadUsts(modbusTransport.SendRequest, ToInts(ids));
        }

        /// <summary>Reads the settings of ids into values[id], trying up to tries times.</summary>
        public bool GetSettingsArray(int[] ids, ref int[] values, int tries = 1)
        {
            int[] read = null;
            for (int i = 0; i < tries && read == null; i++)
                read = GetUstsCons(ids);
            if (read == null)
                return false;
            for (int i = 0; i < ids.Length; i++)
                values[ids[i]] = read[i];
            return true;
        }

        /// <summary>As GetUstsCons, with one request for each setting.</summary>
        public int[] GetUstsConsReadEachAddr<T>(IList<T> ids)
        {
            int[] list = ToInts(ids);
            int[] values = new int[list.Length];
            for (int i = 0; i < list.Length; i++)
            {
                int[] v = ReadUsts(modbusTransport.SendRequest, new[] { list[i] });
                if (v == null)
                    return null;
                values[i] = v[0];
            }
            return values;
        }

        private static int[] ToInts<T>(IList<T> ids)
        {
            int[] list = new int[ids.Count];
            for (int i = 0; i < list.Length; i++)
                list[i] = System.Convert.ToInt32(ids[i]);
            return list;
        }

        private int[] ReadUsts(Func<MB_Functions, ushort, int, ushort[], int, int, byte[]> send, int[] ids)
        {
            int[] values = new int[ids.Length];
            int first = int.MaxValue, last = -1;
            foreach (int id in ids)
            {
                SettingsNew s = GetSetting(id);
                if (s == null)
                    continue;
                first = Math.Min(first, s.AddrMb);
                last = Math.Max(last, s.AddrMb + RegsOf(s) - 1);
            }
            if (last < 0)
                return values;
            ushort[] regs = ReadRegs(send, (ushort)first, last - first + 1);
            if (regs == null)
                return null;
            for (int i = 0; i < ids.Length; i++)
            {
                SettingsNew s = GetSetting(ids[i]);
                if (s != null)
                    values[i] = Decode(s, regs, s.AddrMb - first);
            }
            return values;
        }

        private int[] AllIds()
        {
            int[] ids = new int[UstTable?.Length ?? 0];
            for (int i = 0; i < ids.Length; i++)
                ids[i] = i;
            return ids;
        }

        /// <summary>All settings of the map, indexed by id.</summary>
        public int[] GetSettings()
        {
            return ReadUsts(modbusTransport.SendRequest, AllIds());
        }

        /// <summary>The settings read over a probe transport, before the map is attached to it.</summary>
        public virtual int[] GetFastSettings(ref ITransport transport, uint addrMb)
        {
            ITransport t = transport;
            return ReadUsts((fn, start, count, val, timeoutMs, tries) => modbusTransport.SendRequestToPort(ref t, addrMb, fn, start, (ushort)count, val, timeoutMs, tries), AllIds());
        }

        /// <summary>
        /// The quick settings of a family that hands them over in the order of its list, then the
        /// Bluetooth name as three ints of four characters, read over a probe transport.
        /// </summary>
        protected int[] GetFastSettingsInOrder<T>(ITransport transport, uint addrMb, IList<T> ids)
        {
            Func<MB_Functions, ushort, int, ushort[], int, int, byte[]> send = (fn, start, count, val, timeoutMs, tries) =>
                modbusTransport.SendRequestToPort(ref transport, addrMb, fn, start, (ushort)count, val, timeoutMs, tries);
            int[] values = ReadUsts(send, ToInts(ids));
            ushort[] name = ReadRegs(send, RegBtName, COUNT_BT_NAME);
            if (values == null || name == null)
                return null;
            int[] result = new int[values.Length + COUNT_BT_NAME / 2];
            values.CopyTo(result, 0);
            for (int i = 0; i < COUNT_BT_NAME / 2; i++)
                result[values.Length + i] = name[2 * i] | (name[2 * i + 1] << 16);
            return result;
        }

        public int GetUst(int id)
        {
            return GetUstsCons(new[] { id })?[0] ?? 0;
        }

        /// <summary>The setting boxed as an int when it may be negative (Min &lt; 0), else as a uint; null with no answer.</summary>
        public object GetUstObj(int id)
        {
            int[] v = GetUstsCons(new[] { id });
            SettingsNew s = GetSetting(id);
            return v == null ? null : s != null && s.Min < 0 ? (object)v[0] : (object)(uint)v[0];
        }

        /// <summary>Writes a raw value; refused when outside Min..Max of the setting.</summary>
        public bool SetUst(int id, int value)
        {
            SettingsNew s = GetSetting(id);
            if (s == null || !s.InRange(value))
                return false;
            return WriteRegisters(s.AddrMb, Encode(s, value));
        }

        /// <summary>Sets or clears one bit of the setting.</summary>
        public bool SetUst(int id, bool value, int numBit)
        {
            SettingsNew s = GetSetting(id);
            int[] v = GetUstsCons(new[] { id });
            if (s == null || v == null)
                return false;
            int raw = value ? v[0] | (1 << numBit) : v[0] & ~(1 << numBit);
            return WriteRegisters(s.AddrMb, Encode(s, raw));
        }

        /// <summary>Text setting: CP866, two characters a register, byteSize bytes.</summary>
        public bool SetUst(int id, string value)
        {
            SettingsNew s = GetSetting(id);
            if (s == null)
                return false;
            return WriteRegisters(s.AddrMb, TextToRegs(value, (s.byteSize + 1) / 2));
        }

        /// <summary>
        /// Writes each mapped setting of values (indexed by id); with checkAccess, only when the
        /// device grants at least level.
        /// </summary>
        public bool SetSettings(int[] values, bool checkAccess = false, ACCESS_LEVEL level = ACCESS_LEVEL.USER)
        {
            if (checkAccess && (GetAccess() ?? 0) < (byte)level)
                return false;
            for (int id = 0; id < values.Length; id++)
            {
                SettingsNew s = GetSetting(id);
                if (s != null && !WriteRegisters(s.AddrMb, Encode(s, values[id])))
                    return false;
            }
            return true;
        }

        /// <summary>Settings whose registers lie anywhere: one request for each (as GetUstsConsReadEachAddr).</summary>
        public int[] GetUstsAnyAddr<T>(IList<T> ids)
        {
            return GetUstsConsReadEachAddr(ids);
        }

        /// <summary>Writes values[i] into setting ids[i] (names kept in several 4-byte settings); false at the first refusal.</summary>
        public bool SetMultipleSettingsDWords(int[] ids, int[] values)
        {
            for (int i = 0; i < ids.Length; i++)
            {
                SettingsNew s = GetSetting(ids[i]);
                if (s == null || !WriteRegisters(s.AddrMb, Encode(s, values[i])))
                    return false;
            }
            return true;
        }

        public bool ApplyUsts()
        {
            return WriteRegister(REG_APPLY_USTS, 1);
        }

        public bool ApplyEthernetSettings()
        {
            return WriteRegister(REG_APPLY_ETH, 1);
        }

        public bool SetBluetothName(string name)
        {
            return WriteRegisters(RegBtName, TextToRegs(name, COUNT_BT_NAME));
        }

        /// <summary>CP866, the first character of each register in its low byte, as the device list writes the name.</summary>
        private static ushort[] TextToRegs(string text, int count)
        {
            byte[] bytes = new byte[count * 2];
            byte[] src = Encoding.GetEncoding(866).GetBytes(text ?? "");
            Array.Copy(src, bytes, Math.Min(src.Length, bytes.Length));
            ushort[] regs = new ushort[count];
            for (int i = 0; i < count; i++)
                regs[i] = (ushort)(bytes[i * 2] | (bytes[i * 2 + 1] << 8));
            return regs;
        }
        #endregion

        #region Files
        /// <summary>
        /// File service of the device (function MB_FILE): open, read and write blocks, close.
        /// With isRepeat a request is tried DefaultTries times, else once.
        /// </summary>
        private const byte FILE_OPEN = 1;
        private const byte FILE_READ = 2;
        private const byte FILE_WRITE = 3;
        private const byte FILE_CLOSE = 4;

        private byte[] FileRequest(byte[] payload, bool isRepeat, int timeoutMs = FileTimeoutMs)
        {
            return modbusTransport.SendFileRequest(payload, timeoutMs, isRepeat ? ModbusTransport.DefaultTries : 1);
        }

        private static byte[] OffsetBytes(byte sub, byte handle, long offset, int extra)
        {
            byte[] p = new byte[7 + extra];
            p[0] = sub;
            p[1] = handle;
            p[2] = (byte)(offset >> 24);
            p[3] = (byte)(offset >> 16);
            p[4] = (byte)(offset >> 8);
            p[5] = (byte)offset;
            return p;
        }

        /// <summary>Opens a file (mode 0 writes a new one, 2 reads); the reply is [handle][size, 4 bytes].</summary>
        public byte[] OpenFile(byte mode, string path, bool isRepeat = true, int timeoutMs = FileTimeoutMs)
        {
            byte[] name = Encoding.ASCII.GetBytes(path);
            byte[] p = new byte[3 + name.Length];
            p[0] = FILE_OPEN;
            p[1] = mode;
            p[2] = (byte)name.Length;
            Array.Copy(name, 0, p, 3, name.Length);
            byte[] r = FileRequest(p, isRepeat, timeoutMs);
            return r == null || r.Length < 5 ? null : r;
        }

        public FileInfomations OpenFileInf(byte mode, string path)
        {
            byte[] r = OpenFile(mode, path);
            if (r == null)
                return null;
            return new FileInfomations { id = r[0], sizeFile = (uint)Convert.GetDWord(r, 1) };
        }

        /// <summary>Reads up to length bytes at offset: [handle][offset, 4 bytes][data].</summary>
        public byte[] GetBlockFile(byte id, long offset, long length, bool isRepeat = true)
        {
            byte[] p = OffsetBytes(FILE_READ, id, offset, 0);
            p[6] = (byte)length;
            byte[] r = FileRequest(p, isRepeat);
            return r == null || r.Length < 5 ? null : r;
        }

        /// <summary>Writes length bytes of data at offset; the reply is [handle][offset, 4 bytes].</summary>
        public byte[] SetBlockFile(byte id, long offset, byte[] data, long length, bool isRepeat = true)
        {
            byte[] p = OffsetBytes(FILE_WRITE, id, offset, (int)length);
            p[6] = (byte)length;
            Array.Copy(data, 0, p, 7, length);
            byte[] r = FileRequest(p, isRepeat);
            return r == null || r.Length < 5 ? null : r;
        }

        /// <summary>The whole of an opened file, read in blocks of 241 bytes as the pages read theirs; null if a block fails.</summary>
        public byte[] GetFile(FileInfomations f)
        {
            byte[] data = new byte[f.sizeFile];
            for (int i = 0; i < data.Length;)
            {
                byte[] res = GetBlockFile(f.id, i, Math.Min(241, data.Length - i));
                if (res == null || res.Length <= 5)
                    return null;
                Array.Copy(res, 5, data, i, res.Length - 5);
                i += res.Length - 5;
            }
            CloseFile(f.id);
            return data;
        }

        public bool CloseFile(byte id, bool isRepeat = true)
        {
            return FileRequest(new byte[] { FILE_CLOSE, id }, isRepeat) != null;
        }
        #endregion

        #region Oscillograms
        public ushort? ReadCountOscill()
        {
            return ReadRegister(REG_OSC_COUNT);
        }

        /// <summary>The headers of count oscillograms from start; a header the device holds broken is skipped.</summary>
        public List<OscillInfomations> GetOscillsList(int count, ushort start, bool isNewVer, List<string> DiNameList = null)
        {
            int bytes = (start + count) * (int)OscillInfomations.CountByteOscillograms;
            byte[] data = ReadBytes(REG_OSC_LIST, (bytes + 1) / 2);
            if (data == null)
                return null;
            var list = new List<OscillInfomations>();
            for (int i = start; i < start + count; i++)
            {
                try
                {
                    list.Add(new OscillInfomations(data, i * (int)OscillInfomations.CountByteOscillograms, GetTypeOsc(isNewVer), DiNameList));
                }
                catch (Exception)
                {
                }
            }
            return list;
        }

        public bool PuskOscill()
        {
            return WriteRegister(REG_OSC_PUSK, 1);
        }

        /// <summary>True while a started recording is running.</summary>
        public bool GetProcessPuskOscill()
        {
            return (ReadRegister(REG_OSC_PUSK) ?? 0) != 0;
        }

        public bool DeleteAllOscill()
        {
            return WriteRegister(REG_OSC_DELETE, 1);
        }

        /// <summary>Length of an oscillogram in ms (the pages show it as their DurationOscill, in ms).</summary>
        public int GetDurationOsc()
        {
            return ReadRegister(REG_OSC_DURATION) ?? 0;
        }
        #endregion

        #region Calibration
        /// <summary>
        /// The calibration table (M7_CalibrModelView, CalibrationModel), in floats of two registers:
        /// for each of the 6 channels OffsetAdc, Ku1, OffsetAdcT, KuT, Ku2_20, then 20 ranges of
        /// (LeftGran, KoefK, KoefB); the cos table's 30 ranges alike; for each channel the live
        /// ADC data: constant, min, max, then 20 harmonics of (value, angle). Commands: the value
        /// type (1 ADC codes, 0 secondary values), refresh the live data, save to flash, restore
        /// the factory table.
        /// </summary>
        public const ushort REG_CALIBR_ADC_VAL = 240, REG_CALIBR_REFRESH = 241, REG_CALIBR_SAVE = 242, REG_CALIBR_FACTORY = 243;
        public const ushort REG_CALIBR_TABLE = 0x3000, REG_CALIBR_COS = 0x3400, REG_CALIBR_DATA = 0x3600;
        public const int CalibrChannels = 6, CalibrRanges = 20, CalibrRangesCos = 30, CalibrHarmonics = 20;
        private const int CalibrChanFloats = 5 + 3 * CalibrRanges, CalibrDataFloats = 3 + 2 * CalibrHarmonics;

        private bool WriteFloat(int addr, float value)
        {
            int v = BitConverter.ToInt32(BitConverter.GetBytes(value), 0);
            return WriteRegisters((ushort)addr, new[] { (ushort)(v >> 16), (ushort)v });
        }

        private static int ChanFloat(int chan, int idx) => REG_CALIBR_TABLE + 2 * (chan * CalibrChanFloats + idx);

        public bool SetKoef(int chan, float value) => WriteFloat(ChanFloat(chan, 0), value);
        public bool SetKoefGarmonic(int chan, float value, int garmonic) => WriteFloat(ChanFloat(chan, garmonic == 0 ? 1 : 4), value);
        public bool SetKoefT(int chan, float value) => WriteFloat(ChanFloat(chan, 2), value);
        public bool SetKoefTransformT(int chan, float value) => WriteFloat(ChanFloat(chan, 3), value);
        public bool SetLeftGranRange(int chan, int range, float value) => WriteFloat(ChanFloat(chan, 5 + 3 * range), value);
        public bool SetKoefKRange(int chan, int range, float value) => WriteFloat(ChanFloat(chan, 6 + 3 * range), value);
        public bool SetKoefBRange(int chan, int range, float value) => WriteFloat(ChanFloat(chan, 7 + 3 * range), value);
        public bool SetLeftGranRangeCos(int range, float value) => WriteFloat(REG_CALIBR_COS + 6 * range, value);
        public bool SetKoefBRangeCos(int range, float value) => WriteFloat(REG_CALIBR_COS + 6 * range + 4, value);

        private static RangeCalibrSetting[] Ranges(float[] f, int start, int count)
        {
            var r = new RangeCalibrSetting[count];
            for (int i = 0; i < count; i++)
                r[i] = new RangeCalibrSetting(f[start + 3 * i], f[start + 3 * i + 1], f[start + 3 * i + 2]);
            return r;
        }

        public AdcChanelsSettings[] GetAdcChanelsSettings()
        {
            float[] f = ReadFloats(REG_CALIBR_TABLE, CalibrChannels * CalibrChanFloats);
            if (f == null)
                return null;
            var list = new AdcChanelsSettings[CalibrChannels];
            for (int c = 0; c < CalibrChannels; c++)
            {
                int b = c * CalibrChanFloats;
                list[c] = new AdcChanelsSettings(f[b], f[b + 1], f[b + 4], CalibrRanges) { OffsetAdcT = f[b + 2], KuT = f[b + 3] };
                list[c].Ranges = Ranges(f, b + 5, CalibrRanges);
            }
            return list;
        }

        public AdcChanelsSettings GetAdcChanelsSettingsCos()
        {
            float[] f = ReadFloats(REG_CALIBR_COS, 3 * CalibrRangesCos);
            return f == null ? null : new AdcChanelsSettings(CalibrRangesCos) { Ranges = Ranges(f, 0, CalibrRangesCos) };
        }

        public AdcChanelsData[] GetAdcChanelsData()
        {
            float[] f = ReadFloats(REG_CALIBR_DATA, CalibrChannels * CalibrDataFloats);
            if (f == null)
                return null;
            var list = new AdcChanelsData[CalibrChannels];
            for (int c = 0; c < CalibrChannels; c++)
            {
                int b = c * CalibrDataFloats;
                var g = new Garmonica[CalibrHarmonics];
                for (int k = 0; k < CalibrHarmonics; k++)
                    g[k] = new Garmonica(f[b + 3 + 2 * k], f[b + 4 + 2 * k]);
                list[c] = new AdcChanelsData(f[b], g, f[b + 1], f[b + 2]);
            }
            return list;
        }

        public bool get4toto() => WriteRegister(REG_CALIBR_REFRESH, 1);
        public bool IsAdcValFCiC() => (ReadRegister(REG_CALIBR_ADC_VAL) ?? 0) != 0;
        public bool SetTypeValueFCiC(bool isAdc) => WriteRegister(REG_CALIBR_ADC_VAL, isAdc ? 1 : 0);
        public bool SaveTableCalibr() => WriteRegister(REG_CALIBR_SAVE, 1);
        public bool RecoveryFactoryTableCalibr() => WriteRegister(REG_CALIBR_FACTORY, 1);
        #endregion

        #region DI, DO, PO, AO
        public bool[] GetDI() => ReadBits(REG_DI);
        public bool[] GetDO() => ReadBits(REG_DO);
        public bool[] GetPO() => ReadBits(REG_PO);
        public bool[] GetPOOsc() => ReadBits(REG_PO_OSC);

        public bool SetDo(int index, bool value)
        {
            return WriteRegister((ushort)(REG_DO_RESET + index), value ? 1 : 0);
        }

        /// <summary>Remote control (TU) of output index.</summary>
        public virtual bool SetDoExt(int index, bool value)
        {
            return WriteRegister((ushort)(REG_DO_EXT + index), value ? 1 : 0);
        }

        public bool SetTestDiods(ushort mode = 1)
        {
            return WriteRegister(REG_TEST_DIODS, mode);
        }

        public virtual float[] GetAOSSecondary() => ReadFloats(REG_AO_SECONDARY, CountAo);
        public virtual float[] GetAOSPrimary() => ReadFloats(REG_AO_PRIMARY, CountAo);
        public int[] GetAosValues() => ReadInts(REG_AOS_VALUES, CountAo);
        public int[] GetAosBpSettings() => ReadInts(REG_AOS_BP_SETTINGS, CountAo);

        public ushort[] GetPowerQualityState() => ReadRegisters(REG_PQ_STATE, 6);

        public virtual List<Maximetr> GetMaximetrs()
        {
            return ReadMaximetrs(REG_MAXIM, CountMaxim);
        }

        protected List<Maximetr> ReadMaximetrs(ushort addr, int count)
        {
            byte[] data = ReadBytes(addr, count * (int)Maximetr.CountByteMaxim / 2);
            if (data == null)
                return null;
            var list = new List<Maximetr>();
            for (int i = 0; i < count; i++)
                list.Add(new Maximetr(data, i * (int)Maximetr.CountByteMaxim));
            return list;
        }

        public bool ResetMaxim()
        {
            return WriteRegister(REG_MAXIM_RESET, 1);
        }

        #region Settings read as a group, backpack outputs (IRIS-96)
        /// <summary>Ids of the voltage thresholds U1..U4, then of the colours U1..U5, in the family's table.</summary>
        protected virtual int[] VoltageColorIds => new int[0];
        /// <summary>Ids of the DI bindings: oscillogram start, maximeter reset, DO1..DO3 reset, main DO reset.</summary>
        protected virtual int[] MaximetersSettingIds => new int[0];

        public int[] GetVoltageColors() => GetUstsCons(VoltageColorIds);
        public int[] GetMaximetersSetting() => GetUstsCons(MaximetersSettingIds);

        /// <summary>The measurement an analogue output of the backpack is bound to.</summary>
        public int GetAosTypeBind(int index)
        {
            return ReadRegister((ushort)(REG_AOS_BP_SETTINGS + index)) ?? 0;
        }
        #endregion
        #endregion

        #region Time
        public bool SynchTime(DateTime time, TimeZoneInfo timeZone)
        {
            ulong sec = (ulong)(time.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            ushort[] regs = { (ushort)(sec >> 48), (ushort)(sec >> 32), (ushort)(sec >> 16), (ushort)sec };
            return WriteRegisters(REG_TIME, regs)
                && WriteRegister(REG_TIMEZONE, (short)timeZone.GetUtcOffset(time).TotalMinutes);
        }

        public DateTime GetDateTime()
        {
            return ReadTime() ?? default(DateTime);
        }

        public DateTime? ReadTime()
        {
            byte[] data = ReadBytes(REG_TIME, 4);
            return data == null ? null : (DateTime?)Convert.FromUnixTimeSec(Convert.GetDDWord(data, 0));
        }
        #endregion

        #region Device information
        private ushort[] ReadIdent()
        {
            return ReadRegisters(REG_IDENT, 9);
        }

        // The pages take the build from the last dotted part of the version text (offline
        // "1.0.11.626"), so the text is the build the device reports.
        private static string VersionText(int rev)
        {
            return rev.ToString();
        }

        public int GetVersionPORev()
        {
            return ReadIdent()?[7] ?? 0;
        }

        public string GetVersionPO()
        {
            ushort[] r = ReadIdent();
            return r == null ? null : VersionText(r[7]);
        }

        public string GetVersionBLE()
        {
            ushort[] r = ReadIdent();
            return r == null ? null : VersionText(r[8]);
        }

        public int GetVersionBLERev()
        {
            return ReadIdent()?[8] ?? 0;
        }

        public int GetSerialNum()
        {
            ushort[] r = ReadIdent();
            return r == null ? 0 : (r[1] << 16) | r[2];
        }

        /// <summary>True when the device runs its firmware, not the bootloader.</summary>
        public virtual bool checkIsFirmware()
        {
            return ReadRegister(REG_BOOTLOADER) == 0;
        }

        public DateTime GetDateTimeProductionDevice()
        {
            ushort[] r = ReadIdent();
            return r == null ? default(DateTime) : Convert.FromUnixTimeSec(((uint)r[3] << 16) | r[4]);
        }

        public DateTime GetDateTimeProductionPO()
        {
            ushort[] r = ReadIdent();
            return r == null ? default(DateTime) : Convert.FromUnixTimeSec(((uint)r[5] << 16) | r[6]);
        }
        #endregion

        #region Restart, firmware, add-on modules
        public bool RestartDevice()
        {
            return WriteRegister(REG_RESTART, 1);
        }

        /// <summary>Starts flashing the uploaded Bluetooth/Ethernet (ESP32) firmware.</summary>
        public bool UpdatePOEsp()
        {
            return WriteRegister(REG_UPDATE_ESP, 1);
        }

        /// <summary>Result code of the last ESP32 update, -1 when there is no answer.</summary>
        public int GetResUpdateEsp32()
        {
            return ReadRegister(REG_RES_UPDATE_ESP) ?? -1;
        }

        /// <summary>Starts flashing the uploaded main (STM32) firmware.</summary>
        public bool UpdatePOStm()
        {
            return WriteRegister(REG_UPDATE_STM, 1);
        }

        /// <summary>Result code of the last main-processor update, -1 when there is no answer.</summary>
        public int GetResUpdateGD()
        {
            return ReadRegister(REG_RES_UPDATE_GD) ?? -1;
        }

        /// <summary>Switches the Bluetooth module back on after an update.</summary>
        public bool OnBle()
        {
            return WriteRegister(REG_BLE_ON, 1);
        }

        /// <summary>Asks the device to reload its configuration file.</summary>
        public bool ReloadRequest()
        {
            return WriteRegister(REG_RELOAD, 1);
        }

        public int GetFirmWareSlot()
        {
            return ReadRegister(REG_FIRMWARE_SLOT) ?? 0;
        }

        public bool SetEthBackpackAccess(bool isOn)
        {
            return WriteRegister(REG_ETH_BP_ACCESS, isOn ? 1 : 0);
        }

        public bool GetEthBackpackAuto(ref bool hasEthBackpack)
        {
            ushort? v = ReadRegister(REG_ETH_BP_AUTO);
            if (v == null)
                return false;
            hasEthBackpack = v != 0;
            return true;
        }

        public int GetEthBackpackSoftwareRevision()
        {
            return ReadRegister(REG_ETH_BP_REV) ?? 0;
        }

        public int GetEthBackpackSoftwareSlot()
        {
            return ReadRegister(REG_ETH_BP_SLOT) ?? 0;
        }

        public bool GetTypeRukzakAuto(ref int typeRukzak)
        {
            ushort? v = ReadRegister(REG_TYPE_RUKZAK);
            if (v == null)
                return false;
            typeRukzak = v.Value;
            return true;
        }

        public EthBpInfo GetEthDiag(ushort addr = REG_ETH_DIAG)
        {
            ushort[] r = ReadRegisters(addr, 14);
            if (r == null)
                return null;
            var info = new EthBpInfo();
            info.Version[0] = r[0];
            info.Version[1] = r[1];
            for (int i = 0; i < 2; i++)
            {
                info.ip[i] = (r[2 + i * 2] << 16) | r[3 + i * 2];
                info.mask[i] = (r[6 + i * 2] << 16) | r[7 + i * 2];
                info.gw[i] = (r[10 + i * 2] << 16) | r[11 + i * 2];
            }
            return info;
        }

        public HwInOutInfo GetHwInfo()
        {
            ushort[] r = ReadRegisters(REG_HW_INFO, 4);
            if (r == null)
                return null;
            return new HwInOutInfo { countDi = r[0], countDo = r[1], countAi = r[2], countAo = r[3] };
        }
        #endregion
        #region IRIS-MI: settings layouts, energy counters, technical metering, service data
        /// <summary>Energy counters (Wp+, Wp-, Wq+, Wq-, Ws+, Ws-), 4 registers each, high word first.</summary>
        public const ushort REG_COUNTERS = 552;
        public const ushort REG_TECH_RESET = 548;

        /// <summary>The settings of firmware build 1064 and later: the map's one table.</summary>
        public int[] GetSettingsNew1064() => GetSettings();
        public bool SetSettingsNew(int[] values, bool checkAccess = false) => SetSettings(values, checkAccess);
        public bool SetSettingsNew1064(int[] values, bool checkAccess = false) => SetSettings(values, checkAccess);

        public virtual ulong[] GetCounterPrimary()
        {
            byte[] data = ReadBytes(REG_COUNTERS, 24);
            if (data == null)
                return null;
            ulong[] values = new ulong[6];
            for (int i = 0; i < values.Length; i++)
                values[i] = Convert.GetDDWord(data, i * 8);
            return values;
        }

        public virtual bool ResetTechRegistration() => WriteRegister(REG_TECH_RESET, 1);

        public bool SetSerialNum(string serialNum)
        {
            uint sn;
            return uint.TryParse(serialNum, out sn) && WriteRegisters(REG_IDENT + 1, new[] { (ushort)(sn >> 16), (ushort)sn });
        }

        public bool SetDateTimeProductionDevice(DateTime date)
        {
            uint sec = (uint)(date.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            return WriteRegisters(REG_IDENT + 3, new[] { (ushort)(sec >> 16), (ushort)sec });
        }
        #endregion

        #region Measurement, module and flexible-logic blocks (IRIS-DIN)
        /// <summary>The second Ethernet port's diagnostics (ETH2_DIAG_ADDR of the IRIS-DIN update code).</summary>
        public const ushort REG_ETH2_DIAG = 2352;
        // The code gives no address for the blocks below: each has its own span from 0x0E00.
        public const ushort REG_DI_V2 = 0x0E00;
        public const ushort REG_DO_V2 = 0x0E10;
        public const ushort REG_KEY_CHANGE_COUNTER = 0x0E22;
        public const ushort REG_VERSION_ETH = 0x0E23;
        /// <summary>Nine vectors, magnitude and angle each, as floats.</summary>
        public const ushort REG_PHASES = 0x0E50;
        public const ushort REG_AI_VALUES = 0x0E80;
        public const string FL_IMAGE_FILE = "/s/flimg";

        /// <summary>count bits, the first in the lowest bit of the first register.</summary>
        private bool[] ReadBits(ushort addr, int count)
        {
            ushort[] regs = ReadRegisters(addr, (count + 15) / 16);
            if (regs == null)
                return null;
            bool[] bits = new bool[count];
            for (int i = 0; i < count; i++)
                bits[i] = (regs[i / 16] & (1 << (i % 16))) != 0;
            return bits;
        }

        public bool[] GetDIv2(int count) => ReadBits(REG_DI_V2, count);
        public bool[] GetDOv2(int count) => ReadBits(REG_DO_V2, count);
        public float[] ReadPhases() => ReadFloats(REG_PHASES, 18);
        public float[] GetAisValuesFloat() => ReadFloats(REG_AI_VALUES, 8);
        public EthBpInfo GetEthDiag2() => GetEthDiag(REG_ETH2_DIAG);

        public string GetVersionEth()
        {
            ushort? rev = ReadRegister(REG_VERSION_ETH);
            return rev == null ? null : VersionText(rev.Value);
        }

        /// <summary>Counts the changes of the flexible-logic switch; bit 8 is its position (1 = on).</summary>
        public bool GetKeyChangeCounter(ref ushort cnt)
        {
            ushort? v = ReadRegister(REG_KEY_CHANGE_COUNTER);
            if (v == null)
                return false;
            cnt = v.Value;
            return true;
        }

        /// <summary>count bytes at offset of the running flexible-logic image, as a file block: [handle][offset, 4 bytes][data].</summary>
        public byte[] GetFlexLogicImage(int offset, byte count)
        {
            FileInfomations f = OpenFileInf(2, FL_IMAGE_FILE);
            if (f == null)
                return null;
            byte[] r = GetBlockFile(f.id, offset, count);
            CloseFile(f.id);
            return r;
        }
        #endregion
    }
}
