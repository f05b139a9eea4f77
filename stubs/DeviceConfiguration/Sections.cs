// Stand-in for DeviceConfiguration.Sections (see Config.cs): the sections of the configuration
// container and the bodies ConfigHelper reads and writes, each writing its fields in order.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;

namespace DeviceConfiguration.Sections
{
    public class SectionHeader
    {
        public string SectionName;
        /// <summary>2: the body is stored deflated.</summary>
        public byte Compress;
    }

    public class BaseSection
    {
        public SectionHeader Header = new SectionHeader();
        public SectionBody Body;

        public BaseSection(string name)
        {
            Header.SectionName = name;
        }
    }

    public abstract class SectionBody
    {
        protected abstract void Write(BinaryWriter w);
        protected abstract void Read(BinaryReader r);

        internal byte[] ToBytes()
        {
            var ms = new MemoryStream();
            Write(new BinaryWriter(ms));
            return ms.ToArray();
        }

        /// <summary>The body a section name stands for; a name it does not know keeps its bytes.</summary>
        internal static SectionBody FromBytes(string name, byte[] data)
        {
            SectionBody b = name == "DevInfo" ? new DevInfo(0)
                : name == "Fmm" ? new FmmAddrSection(0)
                : name.StartsWith("DInpExt") ? new DInpExt(0, 0)
                : name.StartsWith("DOutExt") ? new DOutExt(0, 0)
                : name.StartsWith("AInpExt") ? new AInpExt(0, 0)
                : name.StartsWith("AOutExt") ? new AOutExt(0, 0)
                : name.StartsWith("TInpExt") ? new TInpExt(0, 0)
                : name.StartsWith("TOutExt") ? new TOutExt(0, 0)
                : name.StartsWith("FLDiagram") ? new FLDiagram()
                : name.StartsWith("FLByteCode") ? new FLByteCode()
                : (SectionBody)new RawBody();
            var r = new BinaryReader(new MemoryStream(data));
            b.Read(r);
            if (r.BaseStream.Position != data.Length)
                throw new InvalidDataException(name);
            return b;
        }

        protected static void WriteBytes(BinaryWriter w, byte[] data)
        {
            w.Write(data == null ? -1 : data.Length);
            if (data != null)
                w.Write(data);
        }

        protected static byte[] ReadBytes(BinaryReader r)
        {
            int n = r.ReadInt32();
            return n < 0 ? null : r.ReadBytes(n);
        }
    }

    public class RawBody : SectionBody
    {
        public byte[] Data;
        protected override void Write(BinaryWriter w) => w.Write(Data);
        protected override void Read(BinaryReader r) => Data = r.ReadBytes((int)r.BaseStream.Length);
    }

    public class DevInfo : SectionBody
    {
        public ushort Version;
        public string DevName = "";

        public DevInfo(ushort version)
        {
            Version = version;
        }

        protected override void Write(BinaryWriter w) { w.Write(Version); w.Write(DevName ?? ""); }
        protected override void Read(BinaryReader r) { Version = r.ReadUInt16(); DevName = r.ReadString(); }
    }

    /// <summary>A signal of a group: its 1-based number, the flexible-logic id bound to it, its name.</summary>
    public class Signal
    {
        public ushort Number;
        public uint Id;
        public string Name = "";
    }

    public class DInput : Signal { }
    public class DOutput : Signal { }
    public class AInput : Signal { }
    public class AOutput : Signal { }
    public class TInput : Signal { }
    public class TOutput : Signal { }

    /// <summary>A group of signals: the group, the body's version, the count it declares and the signals.</summary>
    public abstract class SignalSection<T> : SectionBody where T : Signal, new()
    {
        public byte Group;
        public ushort Version;
        public ushort Count;
        protected readonly List<T> Items = new List<T>();

        protected SignalSection(byte group, ushort version)
        {
            Group = group;
            Version = version;
        }

        protected override void Write(BinaryWriter w)
        {
            w.Write(Group); w.Write(Version); w.Write(Count); w.Write(Items.Count);
            foreach (T s in Items)
            {
                w.Write(s.Number); w.Write(s.Id); w.Write(s.Name ?? "");
            }
        }

        protected override void Read(BinaryReader r)
        {
            Group = r.ReadByte(); Version = r.ReadUInt16(); Count = r.ReadUInt16();
            Items.Clear();
            for (int n = r.ReadInt32(); n > 0; n--)
                Items.Add(new T { Number = r.ReadUInt16(), Id = r.ReadUInt32(), Name = r.ReadString() });
        }
    }

    public class DInpExt : SignalSection<DInput> { public List<DInput> DInputs => Items; public DInpExt(byte group, ushort version) : base(group, version) { } }
    public class DOutExt : SignalSection<DOutput> { public List<DOutput> DOutputs => Items; public DOutExt(byte group, ushort version) : base(group, version) { } }
    public class AInpExt : SignalSection<AInput> { public List<AInput> AInputs => Items; public AInpExt(byte group, ushort version) : base(group, version) { } }
    public class AOutExt : SignalSection<AOutput> { public List<AOutput> AOutputs => Items; public AOutExt(byte group, ushort version) : base(group, version) { } }
    public class TInpExt : SignalSection<TInput> { public List<TInput> TInputs => Items; public TInpExt(byte group, ushort version) : base(group, version) { } }
    public class TOutExt : SignalSection<TOutput> { public List<TOutput> TOutputs => Items; public TOutExt(byte group, ushort version) : base(group, version) { } }

    public class FLDiagram : SectionBody
    {
        public byte[] DiagramData;
        protected override void Write(BinaryWriter w) => WriteBytes(w, DiagramData);
        protected override void Read(BinaryReader r) => DiagramData = ReadBytes(r);
    }

    public class OutputSignalProperties
    {
        public string Name;
        public uint SignalIdentifier;
    }

    public class FLByteCode : SectionBody
    {
        public ushort BytecodeVersion;
        public byte[] BytecodeData;
        public ObservableCollection<OutputSignalProperties> DiscreteOutputSignalProps = new ObservableCollection<OutputSignalProperties>();
        public ObservableCollection<OutputSignalProperties> AnalogOutputSignalProps = new ObservableCollection<OutputSignalProperties>();

        protected override void Write(BinaryWriter w)
        {
            w.Write(BytecodeVersion);
            WriteBytes(w, BytecodeData);
            foreach (var list in new[] { DiscreteOutputSignalProps, AnalogOutputSignalProps })
            {
                w.Write(list?.Count ?? 0);
                foreach (OutputSignalProperties p in list ?? new ObservableCollection<OutputSignalProperties>())
                {
                    w.Write(p.Name ?? ""); w.Write(p.SignalIdentifier);
                }
            }
        }

        protected override void Read(BinaryReader r)
        {
            BytecodeVersion = r.ReadUInt16();
            BytecodeData = ReadBytes(r);
            foreach (var list in new[] { DiscreteOutputSignalProps, AnalogOutputSignalProps })
                for (int n = r.ReadInt32(); n > 0; n--)
                    list.Add(new OutputSignalProperties { Name = r.ReadString(), SignalIdentifier = r.ReadUInt32() });
        }
    }

    public class FmmAddr
    {
        public ushort AddrOffset;
        public ushort DataId;
        public ushort DataTypeId;
    }

    /// <summary>The user Modbus map (FMM): on/off, base address, byte order, scale coefficients of I, U, PQS, F and cos φ, the addresses.</summary>
    public class FmmAddrSection : SectionBody
    {
        public ushort Version;
        public ushort IsEnabled;
        public ushort BaseAddr;
        public ushort ByteOrder;
        public ushort Count;
        /// <summary>A new section starts with the scales the FMM page offers (FmmViewModel.DefaultCoeffList).</summary>
        public float[] CoeffList = { 1f / 1000, 1f / 100, 1f / 10, 1f / 1000, 1f / 1000 };
        public List<FmmAddr> FmmAddrs = new List<FmmAddr>();

        public FmmAddrSection(ushort version)
        {
            Version = version;
        }

        protected override void Write(BinaryWriter w)
        {
            w.Write(Version); w.Write(IsEnabled); w.Write(BaseAddr); w.Write(ByteOrder); w.Write(Count);
            w.Write((byte)CoeffList.Length);
            foreach (float c in CoeffList)
                w.Write(c);
            w.Write(FmmAddrs.Count);
            foreach (FmmAddr a in FmmAddrs)
            {
                w.Write(a.AddrOffset); w.Write(a.DataId); w.Write(a.DataTypeId);
            }
        }

        protected override void Read(BinaryReader r)
        {
            Version = r.ReadUInt16(); IsEnabled = r.ReadUInt16(); BaseAddr = r.ReadUInt16(); ByteOrder = r.ReadUInt16(); Count = r.ReadUInt16();
            CoeffList = new float[r.ReadByte()];
            for (int i = 0; i < CoeffList.Length; i++)
                CoeffList[i] = r.ReadSingle();
            FmmAddrs.Clear();
            for (int n = r.ReadInt32(); n > 0; n--)
                FmmAddrs.Add(new FmmAddr { AddrOffset = r.ReadUInt16(), DataId = r.ReadUInt16(), DataTypeId = r.ReadUInt16() });
        }
    }
}
