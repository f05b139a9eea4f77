using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web.Script.Serialization;

namespace SyteRio
{
    /// <summary>
    /// Makes a copy of an After Effects project whose missing footage points at the files found
    /// elsewhere (same search as Premiere's media: beside the project, the same place under this
    /// user's profile, the media index). Each footage item names its file in an "alas" chunk
    /// holding JSON with "fullpath"; the copy rewrites those chunks and the sizes of every LIST
    /// around them. The original project is never touched.
    /// </summary>
    public static class AepRelink
    {
        public sealed class Report
        {
            public int Relinked, Total, Missing;
        }

        /// <summary>The patched copy's path in dir, or null when nothing needed relinking.</summary>
        public static string PatchedCopy(string file, string dir, Report report)
        {
            using (var s = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            {
                Aep.Chunk root = Aep.ReadTree(s);
                var loc = new MediaLocator(Path.GetDirectoryName(file), true);
                var json = new JavaScriptSerializer();
                var patches = new Dictionary<Aep.Chunk, byte[]>();
                foreach (Aep.Item item in Aep.Items(s, root))
                {
                    if (item.Kind != Aep.FootageType) continue;
                    foreach (Aep.Chunk alas in Find(item.List, "alas"))
                    {
                        Dictionary<string, object> m;
                        try { m = json.DeserializeObject(Encoding.UTF8.GetString(Aep.Bytes(s, alas, (int)alas.Size))) as Dictionary<string, object>; }
                        catch { continue; }
                        string path = m != null && m.ContainsKey("fullpath") ? m["fullpath"] as string : null;
                        if (string.IsNullOrEmpty(path)) continue;
                        report.Total++;
                        bool exists;
                        try { exists = File.Exists(path) || Directory.Exists(path); } catch { exists = false; }
                        if (exists) continue;
                        string found = loc.Locate(path, null, 0);
                        if (found == null) { report.Missing++; continue; }
                        m["fullpath"] = found;
                        patches[alas] = Encoding.UTF8.GetBytes(json.Serialize(m));
                        report.Relinked++;
                    }
                }
                if (patches.Count == 0) return null;
                string copy = Path.Combine(dir, Path.GetFileName(file));
                using (var o = new FileStream(copy, FileMode.Create, FileAccess.Write))
                {
                    var w = new BinaryWriter(o);
                    w.Write(Encoding.ASCII.GetBytes("RIFX"));
                    U32(w, 4 + Length(root, patches));
                    w.Write(Encoding.ASCII.GetBytes(root.Type));
                    foreach (Aep.Chunk c in root.Children) Write(s, w, c, patches);
                }
                return copy;
            }
        }

        static IEnumerable<Aep.Chunk> Find(Aep.Chunk c, string id)
        {
            foreach (Aep.Chunk k in c.Children)
            {
                if (k.Id == id) yield return k;
                foreach (Aep.Chunk d in Find(k, id)) yield return d;
            }
        }

        // Size of a chunk's data after patching (a LIST's type not counted), padding of children included.
        static long Length(Aep.Chunk c, Dictionary<Aep.Chunk, byte[]> patches)
        {
            byte[] p;
            if (patches.TryGetValue(c, out p)) return p.Length;
            if (c.Id != "LIST" || c.Type == null) return c.Size;
            long n = 0;
            foreach (Aep.Chunk k in c.Children)
            {
                long len = Length(k, patches);
                n += 8 + (k.Id == "LIST" && k.Type != null ? 4 : 0) + len + (len & 1);
            }
            return n;
        }

        static void Write(Stream s, BinaryWriter w, Aep.Chunk c, Dictionary<Aep.Chunk, byte[]> patches)
        {
            long len = Length(c, patches);
            w.Write(Encoding.ASCII.GetBytes(c.Id));
            bool list = c.Id == "LIST" && c.Type != null;
            U32(w, len + (list ? 4 : 0));
            byte[] p;
            if (list)
            {
                w.Write(Encoding.ASCII.GetBytes(c.Type));
                foreach (Aep.Chunk k in c.Children) Write(s, w, k, patches);
            }
            else if (patches.TryGetValue(c, out p)) w.Write(p);
            else
            {
                s.Position = c.Data;
                byte[] buf = new byte[81920];
                for (long left = c.Size; left > 0;)
                {
                    int got = Io.ReadFull(s, buf, 0, (int)Math.Min(buf.Length, left));
                    if (got <= 0) break;
                    w.Write(buf, 0, got);
                    left -= got;
                }
            }
            if ((len & 1) != 0) w.Write((byte)0);
        }

        static void U32(BinaryWriter w, long v)
        {
            w.Write(new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v });
        }
    }
}
