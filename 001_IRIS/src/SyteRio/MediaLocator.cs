using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace SyteRio
{
    /// <summary>
    /// Locates a project's source media on this machine. The project stores only where
    /// the file WAS when the edit was made, and that location is often nowhere near
    /// the project any longer. So: the recorded path when it exists, else the path
    /// relative to the project, the same place under this user's profile, a same-named
    /// file beside the project, and last a search. A search result whose length differs
    /// from what the timeline says it played is refused — showing the wrong take is worse
    /// than showing none.
    /// </summary>
    public sealed class MediaLocator
    {
        private readonly string _projectDir;
        private readonly bool _search;
        public int Relinked { get; private set; }

        /// <param name="projectDir">Folder of the project. Used both for sibling
        /// matches and as the anchor of the search.</param>
        /// <param name="allowSearch">Whether the media index may be consulted.</param>
        public MediaLocator(string projectDir, bool allowSearch)
        {
            _projectDir = projectDir;
            // Searching is turned off without a project folder, because search roots are derived
            // from it.
            _search = allowSearch && projectDir != null;
        }

        /// <summary>The path to decode: the recorded one when it exists, else a moved copy
        /// found elsewhere. Null when the media is nowhere.</summary>
        public string Locate(string original, string relative, double expectedSeconds)
        {
            if (string.IsNullOrEmpty(original)) return null;
            if (Exists(original)) return original;

            string found = LocateMoved(original, relative, expectedSeconds);
            // Counts only files found somewhere else. A recorded path that still exists is not
            // counted.
            if (found != null) Relinked++;
            return found;
        }

        private string LocateMoved(string original, string relative, double expectedSeconds)
        {
            // The relative path is recorded against the project, so on another machine it is
            // often the one reference that still points true. When it holds a drive path,
            // that path is taken from its drive letter on.
            if (!string.IsNullOrEmpty(relative) && _projectDir != null)
            {
                try {
                    string rel = relative;
                    // Example: "..\D:\Shoot\a.mov" gives "D:\Shoot\a.mov". m > 0 ensures a drive
                    // letter precedes the colon.
                    int m = rel.IndexOf(":\\", StringComparison.Ordinal);
                    // GetFullPath resolves ".." parts. Bad characters throw, and the catch moves
                    // on to the next step.
                    string fromRel = m > 0 ? rel.Substring(m - 1)
                                           : Path.GetFullPath(Path.Combine(_projectDir, rel));
                    if (Exists(fromRel)) return fromRel;
                }
                catch
                {
                }
            }

            // A path under some user's profile: try the same place under this user's profile.
            var u = System.Text.RegularExpressions.Regex.Match(
                original, @"^[A-Za-z]:\\Users\\[^\\]+\\(.+)$");
            // Example: "C:\Users\someone\Videos\a.mov" is tried as "Videos\a.mov" under the
            // current profile.
            if (u.Success)
            {
                string home = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), u.Groups[1].Value);
                if (Exists(home)) return home;
            }

            string name = SafeName(original);
            // Every later step needs the file name, so without one the search ends here.
            if (name == null) return null;

            // Same file name, beside the project.
            if (_projectDir != null)
            {
                string beside = Path.Combine(_projectDir, name);
                if (Exists(beside)) return beside;
            }

            if (!_search) return null;

            // Everywhere else, from the index. The expected length is what tells a real
            // relink from another file that happens to share a name; renders of the same
            // file differ by a little — hence the ±0.5s (or 2%) tolerance.
            var all = MediaIndex.Find(name, SearchRoots(_projectDir));
            // The global lookup is only used when the rooted one finds nothing.
            if (all.Count == 0) all = MediaIndex.FindGlobal(name);
            if (all.Count == 0) return null;

            // Longest shared path tail with the recorded path first.
            var ranked = all.OrderByDescending(c => SharedTail(c, original)).Take(8);
            var verified = new List<string>();
            var unverified = new List<string>();
            foreach (var cand in ranked)
            {
                // An expected length of 0.2 s or less is not trusted, so no length is read and
                // every candidate is unverified.
                double dur = expectedSeconds > 0.2 ? MediaDuration(cand) : 0;
                if (dur <= 0) unverified.Add(cand);                       // unknown length — a choice, not a match
                else if (Math.Abs(dur - expectedSeconds) <= Math.Max(0.5, expectedSeconds * 0.02))
                    verified.Add(cand);
            }
            // Tolerance example: 60 s allows ±1.2 s, and 10 s allows ±0.5 s. Ranked order is kept,
            // so this is the best-tailed match.
            if (verified.Count > 0) return verified[0];
            // Nothing of that length anywhere. When exactly one copy of the name exists
            // and its length could not be read, showing it beats showing nothing — but
            // two same-named files that cannot be told apart get no still.
            if (all.Count == 1 && unverified.Count == 1) return unverified[0];
            return null;
        }

        /// <summary>Length of the media at a path: the Windows property store first, then
        /// Media Foundation's descriptor for whatever the shell has nothing for.</summary>
        private static double MediaDuration(string path)
        {
            double d = ShellDuration(path);
            // A shell value of zero or less falls through to Media Foundation.
            return d > 0 ? d : VideoFrame.DurationSeconds(path);
        }

        /// <summary>Seconds, from the Windows property store (System.Media.Duration) — the same
        /// value Explorer's details pane shows. Bounded: it is a shell call and is allowed to stall.</summary>
        private static double ShellDuration(string path)
        {
            return Bounded.Run(() => ShellDurationNow(path), 10000, 0.0,
                "Windows duration of " + SafeName(path), ApartmentState.STA);
        }

        private static double ShellDurationNow(string path)
        {
            IPropertyStore store = null;
            try
            {
                var guid = typeof(IPropertyStore).GUID;
                if (SHGetPropertyStoreFromParsingName(path, IntPtr.Zero, 0, ref guid, out store) != 0 || store == null) return 0;
                var key = new PropertyKey { fmtid = new Guid("64440490-4C8B-11D1-8B70-080036B11A03"), pid = 3 }; // System.Media.Duration
                PropVariant pv;
                // Only VT_UI8 is accepted. Any other type is treated as unknown, which is 0.
                if (store.GetValue(ref key, out pv) != 0 || pv.vt != 0x15 /*VT_UI8*/) return 0;
                // 600,000,000 units of 100 ns is 60 s.
                return pv.value / 1e7;                      // 100 ns units
            }
            catch { return 0; }
            finally { if (store != null) Marshal.ReleaseComObject(store); }
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern int SHGetPropertyStoreFromParsingName(string path, IntPtr bc, int flags,
            ref Guid riid, [MarshalAs(UnmanagedType.Interface)] out IPropertyStore store);

        [ComImport, Guid("886d8eeb-8cf2-4446-8d02-cdba1dbdcf99"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IPropertyStore
        {
            void GetCount(out uint c);
            void GetAt(uint i, out PropertyKey k);
            [PreserveSig] int GetValue(ref PropertyKey key, out PropVariant pv);
            void SetValue(); void Commit();
        }
        [StructLayout(LayoutKind.Sequential)] private struct PropertyKey { public Guid fmtid; public uint pid; }
        [StructLayout(LayoutKind.Explicit, Size = 24)] // PROPVARIANT on x64
        private struct PropVariant { [FieldOffset(0)] public ushort vt; [FieldOffset(8)] public long value; }

        private static string SafeName(string p) { try { return Path.GetFileName(p); } catch { return null; } }
        private static bool Exists(string p) { try { return File.Exists(p); } catch { return false; } }

        /// <summary>The one folder a media search is rooted at: the highest of the project
        /// folder and its two parents that is not a drive root. Empty when the project
        /// folder is itself a drive root.</summary>
        private static List<string> SearchRoots(string dir)
        {
            var roots = new List<string>();
            try
            {
                var d = new DirectoryInfo(dir);
                // Example: D:\Work\Proj\Edit collects Edit, Proj and Work and returns D:\Work.
                // D:\Proj returns just D:\Proj.
                for (int i = 0; i < 3 && d != null; d = d.Parent, i++)
                {
                    if (d.Parent == null) break;      // never offer a drive root as a search root
                    roots.Add(d.FullName);
                }
            }
            catch { }
            if (roots.Count != 0) return new List<string> { roots[roots.Count - 1] };
            return roots;
        }

        /// <summary>How many trailing path parts two paths share, case-insensitively
        /// ("…\Exports\CTF_4k.mov" vs "…\Exports\CTF_4k.mov" → 2; "…\Exports\CTF_4k.mov" vs
        /// "…\Clips\CTF_4k.mov" → 1).</summary>
        private static int SharedTail(string a, string b)
        {
            // Splits on '\' only, so a path written with '/' counts as a single part.
            string[] pa = a.ToLowerInvariant().Split(new[]{'\\'});
            string[] pb = b.ToLowerInvariant().Split(new[]{'\\'});
            int n = 0;
            while (n < pa.Length && n < pb.Length && pa[pa.Length - 1 - n] == pb[pb.Length - 1 - n]) n++;
            return n;
        }
    }
}
