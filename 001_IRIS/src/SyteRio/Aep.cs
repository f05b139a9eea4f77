using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SyteRio
{
    /// <summary>
    /// After Effects projects (.aep, .aet) - a RIFX file (big-endian RIFF, form "Egg!"). Every
    /// project item is a LIST "Item" with an "idta" chunk (item type: 1 folder, 4 composition,
    /// 7 footage), its name in "Utf8", and for a composition the settings in "cdta". Footage
    /// names its file in an "alas" chunk (JSON with "fullpath"). Only those chunks are read.
    /// </summary>
    public static class Aep
    {
        public const int FolderType = 1, CompType = 4, FootageType = 7;
        private static readonly Regex GenericName = new Regex(@"^(comp|composition|pre-?comp|untitled)[\s_-]*\d*$", RegexOptions.IgnoreCase);

        public sealed class Comp
        {
            public string Name;
            public double Fps, Duration, Playhead;   // seconds
            public int Width, Height;
        }

        /// <summary>One RIFX chunk; a LIST has its type and children.</summary>
        internal sealed class Chunk
        {
            public string Id, Type;
            public long Data;      // offset of the chunk's data (after a LIST's type)
            public long Size;      // data size, without a LIST's type
            public readonly List<Chunk> Children = new List<Chunk>();
            public Chunk Child(string id) { return Children.FirstOrDefault(c => c.Id == id); }
        }

        internal sealed class Item
        {
            public int Kind;
            public string Name;
            public Chunk List;
        }

        /// <summary>After Effects' unfinished saves: a temporary copy whose name starts with '~'.</summary>
        public static bool IsTempSaveName(string name)
        {
            return !string.IsNullOrEmpty(name) && name.StartsWith("~", StringComparison.Ordinal)
                && (name.EndsWith(".aep", StringComparison.OrdinalIgnoreCase) || name.EndsWith(".aet", StringComparison.OrdinalIgnoreCase));
        }

        public static bool IsEmptyProject(Stream s)
        {
            return !Items(s, ReadTree(s)).Any(i => i.Kind == CompType || i.Kind == FootageType);
        }

        public static PeekResult Load(PeekContext ctx)
        {
            var root = ReadTree(ctx.Stream);
            var items = Items(ctx.Stream, root);
            var comps = Ranked(ctx.Stream, items);
            int footage = items.Count(i => i.Kind == FootageType);
            var r = new PeekResult { AppName = "After Effects", AppCode = "Ae", Accent = Color.FromArgb(0x99, 0x99, 0xFF),
                Title = ctx.Name, ItemsLabel = "Compositions" };
            foreach (var c in comps.OrderBy(c => c.Name, StringComparer.CurrentCultureIgnoreCase))
                r.Items.Add(c.Name + "   " + Describe(c));
            if (comps.Count > 0)
            {
                r.Subtitle = comps[0].Name;
                r.Meta = Describe(comps[0]);
                r.Add("Main comp", comps[0].Name + "  ·  " + Describe(comps[0]));
            }
            r.Add("Contents", comps.Count + " compositions · " + footage + " footage items");
            if (comps.Count == 0 && footage == 0) { r.Subtitle = "Empty project"; r.Empty = true; r.Meta = "No compositions or footage yet"; }
            r.Add("File size", Io.Pretty(ctx.Stream.Length));
            return r;
        }

        public static Comp MainComp(Stream s, out List<Comp> all)
        {
            all = RankedComps(s);
            return all.FirstOrDefault();
        }

        /// <summary>
        /// Compositions best first: a chosen name before "Comp 1", then the larger and longer.
        /// </summary>
        public static List<Comp> RankedComps(Stream s)
        {
            return Ranked(s, Items(s, ReadTree(s)));
        }

        static List<Comp> Ranked(Stream s, List<Item> items)
        {
            return items.Where(i => i.Kind == CompType).Select(i => ReadComp(s, i))
                .OrderBy(c => GenericName.IsMatch(c.Name.Trim()) ? 1 : 0)
                .ThenByDescending(c => (double)c.Width * c.Height * Math.Max(c.Duration, 0.04))
                .ToList();
        }

        static string Describe(Comp c)
        {
            var parts = new List<string>();
            if (c.Width > 0 && c.Height > 0) parts.Add(c.Width + "×" + c.Height);
            if (c.Fps > 0) parts.Add(Io.Fps(c.Fps));
            if (c.Duration > 0) parts.Add(Io.Duration(c.Duration));
            return string.Join("  ·  ", parts);
        }

        // cdta, big-endian: time scale at 5 and current time at 21 (in time-scale units),
        // duration as dividend/divisor at 44, width and height at 140, whole frame rate at 156.
        static Comp ReadComp(Stream s, Item i)
        {
            var c = new Comp { Name = i.Name ?? "Comp" };
            Chunk cd = i.List.Child("cdta");
            if (cd == null || cd.Size < 158) return c;
            byte[] b = Bytes(s, cd, 158);
            int scale = U16(b, 5);
            uint dividend = U32(b, 44), divisor = U32(b, 48);
            int w = U16(b, 140), h = U16(b, 142), fps = U16(b, 156);
            // Values outside what After Effects allows mean a layout this reader doesn't know.
            if (w > 0 && w <= 30000 && h > 0 && h <= 30000) { c.Width = w; c.Height = h; }
            if (fps > 0 && fps <= 999) c.Fps = fps;
            if (divisor > 0) { double d = (double)dividend / divisor; if (d > 0 && d < 86400 * 3) c.Duration = d; }
            if (scale > 0) c.Playhead = Math.Max(0, Math.Min(c.Duration, (double)U16(b, 21) / scale));
            return c;
        }

        internal static List<Item> Items(Stream s, Chunk root)
        {
            var items = new List<Item>();
            var st = new Stack<Chunk>(); st.Push(root);
            while (st.Count > 0)
            {
                Chunk c = st.Pop();
                if (c.Id == "LIST" && c.Type == "Item")
                {
                    Chunk id = c.Child("idta"), name = c.Child("Utf8");
                    if (id != null && id.Size >= 2)
                        items.Add(new Item { Kind = U16(Bytes(s, id, 2), 0), List = c,
                            Name = name == null ? null : Encoding.UTF8.GetString(Bytes(s, name, (int)Math.Min(name.Size, 4096))) });
                }
                for (int k = c.Children.Count - 1; k >= 0; k--) st.Push(c.Children[k]);
            }
            return items;
        }

        /// <summary>The whole chunk tree; data is not read, only sizes and places.</summary>
        internal static Chunk ReadTree(Stream s)
        {
            s.Position = 0;
            byte[] head = new byte[12];
            if (Io.ReadFull(s, head, 0, 12) < 12 || Encoding.ASCII.GetString(head, 0, 4) != "RIFX")
                throw new InvalidDataException("not an After Effects project");
            var root = new Chunk { Id = "LIST", Type = Encoding.ASCII.GetString(head, 8, 4), Data = 12,
                Size = Math.Min(U32(head, 4) - 4L, s.Length - 12) };
            Fill(s, root, 0);
            return root;
        }

        static void Fill(Stream s, Chunk list, int depth)
        {
            long pos = list.Data, end = list.Data + list.Size;
            byte[] h = new byte[12];
            while (pos + 8 <= end && depth < 64)
            {
                s.Position = pos;
                if (Io.ReadFull(s, h, 0, 12) < 8) break;
                var c = new Chunk { Id = Encoding.ASCII.GetString(h, 0, 4), Size = U32(h, 4), Data = pos + 8 };
                if (c.Data + c.Size > end) c.Size = end - c.Data;   // a cut-off file keeps what it has
                if (c.Id == "LIST" && c.Size >= 4)
                {
                    c.Type = Encoding.ASCII.GetString(h, 8, 4);
                    c.Data += 4; c.Size -= 4;
                    Fill(s, c, depth + 1);
                    pos = c.Data + c.Size;
                }
                else pos = c.Data + c.Size;
                list.Children.Add(c);
                if ((pos & 1) != 0) pos++;
            }
        }

        internal static byte[] Bytes(Stream s, Chunk c, int n)
        {
            byte[] b = new byte[n];
            s.Position = c.Data;
            Io.ReadFull(s, b, 0, (int)Math.Min(n, c.Size));
            return b;
        }

        static int U16(byte[] b, int o) { return b[o] << 8 | b[o + 1]; }
        static uint U32(byte[] b, int o) { return (uint)(b[o] << 24 | b[o + 1] << 16 | b[o + 2] << 8 | b[o + 3]); }
    }
}
