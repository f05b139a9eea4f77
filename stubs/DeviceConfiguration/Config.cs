// Stand-in for DeviceConfiguration.Config, the container of the device configuration file
// (/s/cfg.bin, and the Binary block of the settings files): a list of named sections, written and
// parsed in a format of its own, written from ConfigHelper's and the pages' calls:
//   "DCFG", u16 section count, then for each section: u8 name length, name (ASCII), u8 compress
//   (2: the body deflated), i32 body length, body; last the Modbus CRC-16 of all before it.
// Integers are little-endian. A body is read back as the type its section name gives (Sections.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using DeviceConfiguration.Sections;

namespace DeviceConfiguration
{
    public enum CfgResultCode
    {
        OK,
        BadFormat,
        CrcError,
    }

    public class Config
    {
        private static readonly byte[] Signature = Encoding.ASCII.GetBytes("DCFG");

        public List<BaseSection> Sections { get; private set; } = new List<BaseSection>();

        public Config(int devId)
        {
        }

        /// <summary>The flexible-logic sections, one pair for each module address (-1: the device's own).</summary>
        public static string GetNameOfAlgorithmDiagramSection(int moduleAddress)
        {
            return "FLDiagram" + (moduleAddress < 0 ? "" : moduleAddress.ToString());
        }

        public static string GetNameOfAlgorithmBytecodeSection(int moduleAddress)
        {
            return "FLByteCode" + (moduleAddress < 0 ? "" : moduleAddress.ToString());
        }

        public BaseSection GetSection(string name)
        {
            return Sections.Find(s => s.Header.SectionName == name);
        }

        public byte[] ToByteArray()
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write(Signature);
            w.Write((ushort)Sections.Count);
            foreach (BaseSection s in Sections)
            {
                byte[] name = Encoding.ASCII.GetBytes(s.Header.SectionName);
                w.Write((byte)name.Length);
                w.Write(name);
                w.Write(s.Header.Compress);
                byte[] body = s.Body == null ? new byte[0] : s.Body.ToBytes();
                if (s.Header.Compress == 2)
                    body = Deflate(body, CompressionMode.Compress);
                w.Write(body.Length);
                w.Write(body);
            }
            w.Write(Crc16(ms.ToArray(), (int)ms.Length));
            return ms.ToArray();
        }

        /// <summary>Replaces the sections by those of data; on an error they stay as they were.</summary>
        public CfgResultCode ParseConfig(byte[] data)
        {
            if (data == null || data.Length < 8 || Encoding.ASCII.GetString(data, 0, 4) != "DCFG")
                return CfgResultCode.BadFormat;
            if (Crc16(data, data.Length - 2) != BitConverter.ToUInt16(data, data.Length - 2))
                return CfgResultCode.CrcError;
            var sections = new List<BaseSection>();
            try
            {
                var r = new BinaryReader(new MemoryStream(data, 4, data.Length - 6));
                for (int n = r.ReadUInt16(); n > 0; n--)
                {
                    var s = new BaseSection(Encoding.ASCII.GetString(r.ReadBytes(r.ReadByte())));
                    s.Header.Compress = r.ReadByte();
                    byte[] body = r.ReadBytes(r.ReadInt32());
                    if (s.Header.Compress == 2)
                        body = Deflate(body, CompressionMode.Decompress);
                    if (body.Length > 0)
                        s.Body = SectionBody.FromBytes(s.Header.SectionName, body);
                    sections.Add(s);
                }
                if (r.BaseStream.Position != r.BaseStream.Length)
                    return CfgResultCode.BadFormat;
            }
            catch (Exception e) when (e is EndOfStreamException || e is InvalidDataException || e is ArgumentException)
            {
                return CfgResultCode.BadFormat;
            }
            Sections = sections;
            return CfgResultCode.OK;
        }

        private static byte[] Deflate(byte[] data, CompressionMode mode)
        {
            var output = new MemoryStream();
            using (var input = new MemoryStream(data))
            using (var z = new DeflateStream(mode == CompressionMode.Compress ? output : input, mode, true))
            {
                if (mode == CompressionMode.Compress)
                    z.Write(data, 0, data.Length);
                else
                    z.CopyTo(output);
            }
            return output.ToArray();
        }

        private static ushort Crc16(byte[] data, int length)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= data[i];
                for (int b = 0; b < 8; b++)
                    crc = (ushort)((crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1);
            }
            return crc;
        }
    }
}
