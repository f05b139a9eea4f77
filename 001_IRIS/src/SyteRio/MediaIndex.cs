/*
 * Indexes media files by file name so a project's media can be found without knowing their
 * folders. Find builds one index per root the first time that root is asked for and caches it in
 * Rooted. FindGlobal first calls EnsureGlobal, which builds a single index over the user profile
 * and the other ready fixed drives. Both paths go through Build, a depth-first walk that maps each
 * supported file name to every full path holding it. All cached state sits behind Gate, and builds
 * run while holding it, so concurrent callers wait for one build instead of starting a second.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SyteRio
{
    /// <summary>
    /// Finds media by file name. A rooted search walks one folder tree and remembers it for the
    /// life of the process; the global index covers the user's own folders and the other fixed
    /// drives, built once per process. Folders that cannot be read are skipped.
    /// </summary>
    public static class MediaIndex
    {
        // A walk stops after this many files, so one enormous tree can't stall a build.
        private const int MaxFiles = 400000;
        /// <summary>
        /// Guards both Rooted and _global.
        /// </summary>
        private static readonly object Gate = new object();
        /// <summary>
        /// Root path (case-insensitive) to that root's index, which maps file name to full paths.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<string, List<string>>> Rooted =
            new Dictionary<string, Dictionary<string, List<string>>>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Stays null until EnsureGlobal runs; once set it is never rebuilt for the life of the
        /// process.
        /// </summary>
        private static Dictionary<string, List<string>> _global;

        public static List<string> Find(string name, List<string> roots)
        {
            var found = new List<string>();
            // Null roots are treated as an empty list, giving an empty result.
            foreach (string root in roots ?? new List<string>())
            {
                Dictionary<string, List<string>> index;
                lock (Gate)
                {
                    // A root is walked only once, so files added under it afterwards are not seen
                    // by later calls.
                    if (!Rooted.TryGetValue(root, out index))
                    {
                        index = Build(new[] { root });
                        Rooted[root] = index;
                    }
                }
                List<string> hits;
                // The index compares names ignoring case, so "Clip.MOV" matches "clip.mov".
                if (index.TryGetValue(name, out hits)) found.AddRange(hits);
            }
            // Overlapping roots such as C:\Media and C:\Media\Day1 index the same file twice;
            // Distinct leaves each path once.
            return found.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }

        public static List<string> FindGlobal(string name)
        {
            EnsureGlobal();
            List<string> hits;
            // Returns a copy so callers cannot change the cached list.
            lock (Gate)
                return _global != null && _global.TryGetValue(name, out hits) ? new List<string>(hits) : new List<string>();
        }

        /// <summary>Builds the global index if this process has none yet.</summary>
        public static void EnsureGlobal()
        {
            lock (Gate)
            {
                if (_global != null) return;
                var roots = new List<string>();
                string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                if (!string.IsNullOrEmpty(home)) roots.Add(home);
                try
                {
                    // The system drive's root, for example "C:\", taken from the system folder's
                    // path.
                    string system = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System));
                    // Only where the separator is a backslash; the system drive is skipped,
                    // leaving it covered through the profile alone.
                    foreach (DriveInfo d in DriveInfo.GetDrives())
                        if (d.DriveType == DriveType.Fixed && d.IsReady && Path.DirectorySeparatorChar == '\\'
                            && !string.Equals(d.RootDirectory.FullName, system, StringComparison.OrdinalIgnoreCase))
                            roots.Add(d.RootDirectory.FullName);
                }
                catch { }
                // If drive enumeration threw, roots holds only the profile.
                _global = Build(roots);
                Log.Info("media index: " + _global.Values.Sum(v => v.Count) + " files");
            }
        }

        private static Dictionary<string, List<string>> Build(IEnumerable<string> roots)
        {
            var index = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            int n = 0;
            // An explicit stack walks deep trees without recursion.
            var st = new Stack<string>();
            foreach (string r in roots) st.Push(r);
            // The file cap is checked between folders, so the last folder's files are all added
            // even when they carry n past MaxFiles.
            while (st.Count > 0 && n < MaxFiles)
            {
                string dir = st.Pop();
                try
                {
                    foreach (string d in Directory.GetDirectories(dir))
                    {
                        // Hidden and system folders (AppData, $Recycle.Bin, .git) hold no one's footage.
                        var a = File.GetAttributes(d);
                        // Folders whose names start with a dot are skipped as well.
                        if ((a & (FileAttributes.Hidden | FileAttributes.System)) != 0 || Path.GetFileName(d).StartsWith(".")) continue;
                        st.Push(d);
                    }
                }
                catch { }
                // If listing subfolders failed, this folder's own files are still read; if listing
                // files fails, the walk moves on.
                string[] files;
                try { files = Directory.GetFiles(dir); } catch { continue; }
                foreach (string f in files)
                {
                    // Besides the types Media.IsSupported accepts, .mxf files are indexed too.
                    if (!Media.IsSupported(f) && !f.EndsWith(".mxf", StringComparison.OrdinalIgnoreCase)) continue;
                    string name = Path.GetFileName(f);
                    List<string> list;
                    // Keyed by file name alone, so one name found in several folders collects all
                    // of their paths.
                    if (!index.TryGetValue(name, out list)) index[name] = list = new List<string>();
                    list.Add(f);
                    n++;
                }
            }
            return index;
        }
    }
}
