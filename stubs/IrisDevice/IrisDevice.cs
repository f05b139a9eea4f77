// Stands in for the IRIS device (the hardware): holding registers and files kept in memory,
// answering the Modbus functions and the file service (function 0x41) the configurator sends.
using System;
using System.Collections.Generic;
using System.Text;

namespace IrisDevice
{
    public class IrisDevice
    {
        public const ushort REG_ID = 0;
        public const ushort REG_ACCESS = 2;
        public const ushort REG_IDENT = 256;
        private const byte FN_FILE = 0x41;
        private const byte EX_FUNCTION = 1;
        private const byte EX_ADDRESS = 2;
        private const byte EX_VALUE = 3;
        private const byte EX_FAILURE = 4;

        private readonly object sync = new object();
        private readonly ushort password;
        private readonly ushort? systemPassword;
        private readonly (int Addr, int Regs) passwordSetting;

        /// <summary>
        /// Where each family (by device id) keeps its password: the register of the setting its page
        /// writes in the family's table (IvaUst and IrisBaseUst 21, IrisNinjaUst 20, IrisO2Ust 20,
        /// IrisSoptUst 14; Iris120Ust 21 and IrisDinUst 15 of four bytes, high word first).
        /// </summary>
        private static readonly Dictionary<ushort, (int Addr, int Regs)> PasswordSettings = new Dictionary<ushort, (int, int)>
        {
            [26] = (0x32A, 1), [31] = (0x32A, 1), [28] = (0x3C1, 1), [30] = (0x3BD, 1), [35] = (0x31C, 1),
            [29] = (0x82A, 2), [33] = (0x201E, 2),
        };

        // Firmware: the main/display processor's flash command, the result registers the update
        // code reads and the codes it takes for success (ResUpdateSoftware.UpdateResult); 4 is
        // "no firmware file".
        public const ushort REG_RES_UPDATE_ESP = 88, REG_UPDATE_STM = 97, REG_RES_UPDATE_GD = 98;
        private const ushort UPD_ESP_OK = 2, UPD_GD_SUCCESS = 1, UPD_NO_FIRMWARE = 4;
        private readonly Dictionary<byte, string> handles = new Dictionary<byte, string>();
        private byte lastHandle;

        public readonly ushort[] Registers = new ushort[0x10000];
        public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
        public byte AddrMb { get; }

        /// <summary>
        /// The Ethernet add-on module ("backpack") fitted to the device, null when there is none: it
        /// answers at address 247 while the device holds its access open (register 90), and opens with
        /// the device's current password.
        /// </summary>
        public IrisDevice EthBackpack
        {
            get { return ethBackpack; }
            set { ethBackpack = value; if (value != null) value.host = this; }
        }
        private IrisDevice ethBackpack, host;
        public const byte ADDR_ETH_BACKPACK = 247;
        private const ushort REG_ETH_BP_ACCESS = 90;
        /// <summary>Read by the pages as "backpack present" and as its firmware build.</summary>
        public const ushort REG_ETH_BP_AUTO = 91, REG_ETH_BP_REV = 92;

        /// <param name="password">Opens user access (level 1); the family's password setting holds it.</param>
        /// <param name="systemPassword">Opens level 2 (system settings and calibration); none when null.</param>
        public IrisDevice(ushort id, byte addrMb, uint serialNum, ushort password, ushort? systemPassword = null)
        {
            AddrMb = addrMb;
            this.password = password;
            this.systemPassword = systemPassword;
            if (PasswordSettings.TryGetValue(id, out passwordSetting))
                Registers[passwordSetting.Addr + passwordSetting.Regs - 1] = password;
            else
                passwordSetting = (-1, 0);
            Registers[REG_ID] = id;
            Registers[REG_IDENT] = id;
            Registers[REG_IDENT + 1] = (ushort)(serialNum >> 16);
            Registers[REG_IDENT + 2] = (ushort)serialNum;
        }

        /// <summary>Answers one request PDU addressed to unit; null when it is not for this device.</summary>
        public byte[] Process(byte unit, byte[] pdu)
        {
            if (unit == ADDR_ETH_BACKPACK && EthBackpack != null && Registers[REG_ETH_BP_ACCESS] != 0)
                return EthBackpack.Process(unit, pdu);
            if (unit != AddrMb || pdu.Length == 0)
                return null;
            lock (sync)
            {
                switch (pdu[0])
                {
                    case 0x03:
                    case 0x04: return Read(pdu);
                    case 0x06: return WriteSingle(pdu);
                    case 0x10: return WriteMultiple(pdu);
                    case FN_FILE: return File(pdu);
                    default: return Error(pdu[0], EX_FUNCTION);
                }
            }
        }

        private static byte[] Error(byte fn, byte code)
        {
            return new byte[] { (byte)(fn | 0x80), code };
        }

        private static int Word(byte[] b, int i) => (b[i] << 8) | b[i + 1];

        private byte[] Read(byte[] pdu)
        {
            if (pdu.Length < 5) return Error(pdu[0], EX_VALUE);
            int start = Word(pdu, 1), count = Word(pdu, 3);
            if (count < 1 || count > 125) return Error(pdu[0], EX_VALUE);
            if (start + count > Registers.Length) return Error(pdu[0], EX_ADDRESS);
            byte[] r = new byte[2 + count * 2];
            r[0] = pdu[0];
            r[1] = (byte)(count * 2);
            for (int i = 0; i < count; i++)
            {
                r[2 + i * 2] = (byte)(Registers[start + i] >> 8);
                r[3 + i * 2] = (byte)Registers[start + i];
            }
            return r;
        }

        /// <summary>The password as the family's setting holds it (the start-up one for another id);
        /// a backpack's is its device's.</summary>
        private int Password => host != null ? host.Password : passwordSetting.Addr < 0 ? password
            : passwordSetting.Regs == 1 ? Registers[passwordSetting.Addr] : Registers[passwordSetting.Addr] << 16 | Registers[passwordSetting.Addr + 1];

        private bool Holds(string file) => Files.TryGetValue(file, out byte[] data) && data.Length > 0;

        private void Store(int addr, ushort value)
        {
            // A password written to the access register opens level 2 or user access when it matches.
            if (addr == REG_ACCESS)
                value = (ushort)(value == systemPassword ? 2 : value == Password ? 1 : 0);
            // Flashing the main/display processor answers whether the device holds its image.
            if (addr == REG_UPDATE_STM && value != 0)
                Registers[REG_RES_UPDATE_GD] = Holds("/s/gd.bin") || Holds("/r/stm32.bin") ? UPD_GD_SUCCESS : UPD_NO_FIRMWARE;
            Registers[addr] = value;
        }

        private byte[] WriteSingle(byte[] pdu)
        {
            if (pdu.Length < 5) return Error(pdu[0], EX_VALUE);
            Store(Word(pdu, 1), (ushort)Word(pdu, 3));
            return (byte[])pdu.Clone();
        }

        private byte[] WriteMultiple(byte[] pdu)
        {
            if (pdu.Length < 6) return Error(pdu[0], EX_VALUE);
            int start = Word(pdu, 1), count = Word(pdu, 3);
            if (count < 1 || count > 123 || pdu[5] != count * 2 || pdu.Length < 6 + count * 2) return Error(pdu[0], EX_VALUE);
            if (start + count > Registers.Length) return Error(pdu[0], EX_ADDRESS);
            for (int i = 0; i < count; i++)
                Store(start + i, (ushort)Word(pdu, 6 + i * 2));
            return new byte[] { pdu[0], pdu[1], pdu[2], pdu[3], pdu[4] };
        }

        /// <summary>
        /// [0x41][length][sub-function...]: 1 open (mode, name; mode 0 makes a new empty file),
        /// 2 read (handle, offset, length), 3 write (handle, offset, length, data), 4 close (handle).
        /// </summary>
        private byte[] File(byte[] pdu)
        {
            if (pdu.Length < 4 || pdu[1] != pdu.Length - 2) return Error(FN_FILE, EX_VALUE);
            byte[] p = new byte[pdu.Length - 2];
            Array.Copy(pdu, 2, p, 0, p.Length);
            byte[] reply;
            string name;
            switch (p[0])
            {
                case 1:
                    name = Encoding.ASCII.GetString(p, 3, p[2]);
                    if (p[1] == 0)
                        Files[name] = new byte[0];
                    else if (!Files.ContainsKey(name))
                        return Error(FN_FILE, EX_ADDRESS);
                    lastHandle = (byte)(lastHandle % 254 + 1);
                    handles[lastHandle] = name;
                    int size = Files[name].Length;
                    reply = new byte[] { lastHandle, (byte)(size >> 24), (byte)(size >> 16), (byte)(size >> 8), (byte)size };
                    break;
                case 2:
                case 3:
                    if (p.Length < 7 || !handles.TryGetValue(p[1], out name)) return Error(FN_FILE, EX_FAILURE);
                    int offset = (p[2] << 24) | (p[3] << 16) | (p[4] << 8) | p[5];
                    byte[] file = Files[name];
                    if (offset < 0 || offset > file.Length) return Error(FN_FILE, EX_ADDRESS);
                    if (p[0] == 2)
                    {
                        int n = Math.Min(p[6], file.Length - offset);
                        reply = new byte[5 + n];
                        Array.Copy(file, offset, reply, 5, n);
                    }
                    else
                    {
                        if (p.Length != 7 + p[6]) return Error(FN_FILE, EX_VALUE);
                        if (file.Length < offset + p[6])
                            Array.Resize(ref file, offset + p[6]);
                        Array.Copy(p, 7, file, offset, p[6]);
                        Files[name] = file;
                        reply = new byte[5];
                    }
                    Array.Copy(p, 1, reply, 0, 5);
                    break;
                case 4:
                    if (!handles.TryGetValue(p[1], out name)) return Error(FN_FILE, EX_FAILURE);
                    handles.Remove(p[1]);
                    // An image in the update folder is checked when its file is closed, before the
                    // update code reads the result and starts the flash.
                    if (name.StartsWith("/u/"))
                        Registers[REG_RES_UPDATE_ESP] = Holds(name) ? UPD_ESP_OK : UPD_NO_FIRMWARE;
                    reply = new byte[] { p[1] };
                    break;
                default:
                    return Error(FN_FILE, EX_FUNCTION);
            }
            byte[] r = new byte[2 + reply.Length];
            r[0] = FN_FILE;
            r[1] = (byte)reply.Length;
            Array.Copy(reply, 0, r, 2, reply.Length);
            return r;
        }
    }
}
