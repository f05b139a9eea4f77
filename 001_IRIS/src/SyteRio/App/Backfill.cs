/*
 * Builds preview images for After Effects and Premiere Pro project files in the background. Tick
 * polls folders open in Explorer, items selected there and request files, and Resume rescans
 * remembered roots. Each candidate goes through Consider, which filters it and adds it to a shared
 * queue under Gate, then starts builder threads. Each builder runs Work, which takes a file and
 * calls Build: a .prproj frame comes from Peek, and an .aep frame comes from aerender renders
 * scored by Content. Store saves the winner as an image plus a JSON stamp with BuilderVersion.
 * Progress counters go to a status file that Status reads back.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using Microsoft.Win32;
namespace SyteRio.App {
    public static class Backfill {
        /// <summary>
        /// Compared against the lowercased Path.GetExtension result, so ".AEP" also counts as a
        /// project.
        /// </summary>
        static readonly string[] Exts = { ".aep", ".aet", ".prproj" };
        /// <summary>
        /// Applies only to non-recursive scans of Explorer folders; recursive scans from requests
        /// or remembered roots queue every .aep they find.
        /// </summary>
        const int AutoAePerFolder = 40;     // only the newest .aep projects get built on their own
        /// <summary>
        /// Stored as "builder" in every frame's .json. Outdated rebuilds automatic frames with a
        /// lower stamp, and Failed ignores failure lines of other versions, so raising this reopens
        /// both.
        /// </summary>
        const int BuilderVersion = 6;
        /// <summary>
        /// ProcessorCount / 4 clamped to 2..3: 4 cores give max(2,1) = 2, 8 give 2, 16 give
        /// min(3,4) = 3.
        /// </summary>
        static int Workers { get { return Math.Max(2, Math.Min(3, Environment.ProcessorCount / 4)); } }
        /// <summary>
        /// Matched by InSkippedFolder as a backslash-prefixed piece of a file's directory path.
        /// </summary>
        static readonly string[] SkipFolders = { "Adobe Premiere Pro Auto-Save", "Adobe After Effects Auto-Save", "Auto-Save", "Adobe Premiere Pro Captured and Generated" };
        static string FailedFile { get { return Path.Combine(FrameStore.AgentDir, "backfill-failed.txt"); } }
        static string RequestDir { get { return Path.Combine(FrameStore.AgentDir, "requests"); } }
        public static string StatusFile { get { return Path.Combine(FrameStore.AgentDir, "backfill-status.txt"); } }
        /// <summary>
        /// Only .aep builds wait on it, so with three workers a Premiere build can run beside two
        /// aerender builds.
        /// </summary>
        static readonly SemaphoreSlim AeSlots = new SemaphoreSlim(2, 2);  // never more than two aerenders at once

        /// <summary>
        /// Locks Queue, Queued, _pool, _busy and _current wherever they are changed; MarkFailed
        /// also takes it while it updates the failure list.
        /// </summary>
        static readonly object Gate = new object();
        /// <summary>
        /// Queue keeps the build order, and Queued mirrors its contents case-insensitively so each
        /// path is in line at most once; both must change together.
        /// </summary>
        static readonly List<string> Queue = new List<string>();
        static readonly HashSet<string> Queued = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Null until Failed() first loads the failure file; after that it is the in-memory copy
        /// for the process.
        /// </summary>
        static Dictionary<string, string> _failed;
        /// <summary>
        /// The file most recently taken by any worker, shown in the status; cleared only when no
        /// slot is busy.
        /// </summary>
        static string _current;
        // Last write time of each Explorer folder at the previous tick; a folder is scanned again only when it changed
        static readonly Dictionary<string, DateTime> FolderSeen = new Dictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// A missing key or a missing "Backfill" value both count as enabled (default 1); only an
        /// explicit 0 turns backfill off.
        /// </summary>
        public static bool Enabled() {
            using (var k = Registry.CurrentUser.OpenSubKey("Software\\Iris")) {
                return k == null || Convert.ToInt32(k.GetValue("Backfill", 1)) != 0;
            }
        }

        /// <summary>
        /// Each request goes into its own Guid-named file, so several posts never overwrite each
        /// other; Tick reads and deletes them. The text may name a folder or a single project.
        /// </summary>
        public static void RequestFolder(string folder) {
            Directory.CreateDirectory(RequestDir);
            File.WriteAllText(Path.Combine(RequestDir, Guid.NewGuid().ToString("N") + ".txt"), folder, Encoding.UTF8);
        }

        // The last remembered scan roots are scanned again; projects that already have a preview are skipped
        public static void Resume() {
            // Runs on a lowest-priority background thread so the caller never waits for a
            // recursive scan. At most eight distinct roots are rescanned, and roots that no longer
            // exist are skipped.
            new Thread(delegate () {
                try {
                    if (!File.Exists(RootsFile)) {
                        return;
                    }
                    foreach (string root in File.ReadAllLines(RootsFile).Distinct(StringComparer.OrdinalIgnoreCase).Take(8)) {
                        if (Directory.Exists(root)) {
                            ConsiderFolder(root, true);
                        }
                    }
                } catch (Exception ex) {
                    Log.Error("Backfill.Resume", ex);
                }
            }) { IsBackground = true, Priority = ThreadPriority.Lowest, Name = "Iris resume" }.Start();
        }

        /// <summary>
        /// One folder per line, oldest first, as written by RememberRoot.
        /// </summary>
        static string RootsFile { get { return Path.Combine(FrameStore.AgentDir, "scan-roots.txt"); } }

        /// <summary>
        /// Returns the last listed root that still exists, or null when none exists or the file
        /// cannot be read.
        /// </summary>
        public static string LastRoot() {
            try {
                return File.Exists(RootsFile) ? File.ReadAllLines(RootsFile).LastOrDefault(Directory.Exists) : null;
            } catch {
                return null;
            }
        }

        // Keeps the last eight roots
        static void RememberRoot(string folder) {
            try {
                var roots = File.Exists(RootsFile) ? File.ReadAllLines(RootsFile).ToList() : new List<string>();
                // A root that is already listed returns early, so its position in the list is not
                // refreshed.
                if (roots.Any(r => r.Equals(folder, StringComparison.OrdinalIgnoreCase))) {
                    return;
                }
                roots.Add(folder);
                // Example: nine roots after the Add gives Skip(1), so the oldest is dropped and
                // eight remain. Any I/O failure below is ignored and the root is simply not
                // remembered.
                File.WriteAllLines(RootsFile, roots.Skip(Math.Max(0, roots.Count - 8)).ToArray(), Encoding.UTF8);
            } catch {
            }
        }

        /// <summary>
        /// Written only by Tick; it spaces passes at least four seconds apart.
        /// </summary>
        static DateTime _lastScan = DateTime.MinValue;

        /// <summary>
        /// Meant to be called repeatedly. It does nothing while disabled or within four seconds of
        /// the last pass. Otherwise it polls Explorer folders, then selected items, then request
        /// files, and finally rewrites the status file.
        /// </summary>
        public static void Tick() {
            if (!Enabled() || (DateTime.UtcNow - _lastScan).TotalSeconds < 4) {
                return;
            }
            _lastScan = DateTime.UtcNow;   // even when Explorer cannot be asked, do not retry at 10 Hz
            try {
                // Folders open in Explorer are scanned automatically: when a folder changed, its top level is queued
                List<string> selected;
                foreach (string f in ExplorerFolders(out selected)) {
                    DateTime stamp;
                    try {
                        // A folder whose write time cannot be read is skipped for this pass and
                        // tried again on the next one.
                        stamp = Directory.GetLastWriteTimeUtc(f);
                    } catch {
                        continue;
                    }
                    DateTime seen;
                    // A folder seen for the first time has no entry and is scanned. After that,
                    // only a different directory write time triggers a rescan.
                    if (FolderSeen.TryGetValue(f, out seen) && seen == stamp) {
                        continue;
                    }
                    FolderSeen[f] = stamp;
                    ConsiderFolder(f, false);
                }

                // Projects selected in an Explorer window go to the front of the queue
                foreach (string f in selected) {
                    // Only project extensions pass. Consider with front = true moves the file
                    // ahead of automatic finds.
                    if (Exts.Contains(Path.GetExtension(f).ToLowerInvariant())) {
                        Consider(f, true);
                    }
                }

                // Each request file names a folder to scan recursively, or a single project
                if (Directory.Exists(RequestDir)) {
                    foreach (string req in Directory.GetFiles(RequestDir, "*.txt")) {
                        // The request is consumed as soon as it is read. A path that is neither an
                        // existing folder nor an existing file is dropped without a log entry.
                        string folder = File.ReadAllText(req, Encoding.UTF8).Trim();
                        File.Delete(req);
                        if (Directory.Exists(folder)) {
                            string request = folder;
                            RememberRoot(request);
                            // Recursive scans can enumerate thousands of files, so each request
                            // gets its own thread instead of blocking Tick; errors there are
                            // logged, not thrown.
                            var t = new Thread(delegate () {
                                try {
                                    ConsiderFolder(request, true);
                                } catch (Exception ex) {
                                    Log.Error("scan " + request, ex);
                                }
                            }) { IsBackground = true, Priority = ThreadPriority.BelowNormal, Name = "Iris scan" };
                            t.Start();
                        } else if (File.Exists(folder)) {
                            Consider(folder, true);   // a single project: build it even when it is not the newest
                        }
                    }
                }
            } catch (Exception ex) {
                Log.Error("Backfill.Tick", ex);
            }
            // Outside the try, so the status file is rewritten even when the pass above threw.
            WriteStatus();
        }

        /// <summary>
        /// _done and _fail count results since _startedUtc. Workers increment them with
        /// Interlocked, and Consider resets them when a new run begins.
        /// </summary>
        static int _done;
        static int _fail;
        static DateTime _startedUtc = DateTime.MinValue;
        /// <summary>
        /// Builder threads currently listed. A worker removes itself when it finds the queue empty.
        /// </summary>
        static readonly List<Thread> _pool = new List<Thread>();
        static readonly Dictionary<int, string> _busy = new Dictionary<int, string>();   // slot -> file being built

        // Shell.Application is reached late-bound through dynamic
        static IEnumerable<string> ExplorerFolders(out List<string> selected) {
            var folders = new List<string>();
            selected = new List<string>();
            dynamic app = null;
            try {
                app = Activator.CreateInstance(Type.GetTypeFromProgID("Shell.Application"));
                dynamic windows = app.Windows();
                int n = windows.Count;
                for (int i = 0; i < n; i++) {
                    try {
                        dynamic w = windows.Item(i);
                        if (w == null) {
                            continue;
                        }
                        string p = w.Document.Folder.Self.Path;
                        // Groups as (non-empty, longer than two characters, colon second) or
                        // (starts with two backslashes): "C:\Work" and "\\server\share" pass,
                        // while "C:" and an empty path do not.
                        if (!string.IsNullOrEmpty(p) && p.Length > 2 && p[1] == ':'
                            || p != null && p.StartsWith("\\\\")) {        // a network share
                            folders.Add(p);
                        }
                        // at most 20 selected items per window
                        dynamic items = w.Document.SelectedItems();
                        int take = Math.Min(20, (int)items.Count);
                        for (int k = 0; k < take; k++) {
                            string s = items.Item(k).Path;
                            if (!string.IsNullOrEmpty(s)) {
                                selected.Add(s);
                            }
                        }
                    } catch {
                    }
                }
            } catch (Exception ex) {
                Log.Error("ExplorerFolders", ex);
            } finally {
                if (app != null) {
                    // Releases the Shell.Application object even when enumeration threw.
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(app);
                }
            }
            // Distinct is deferred and runs when Tick enumerates the result.
            return folders.Distinct(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Enumerates project files outside skipped folders and keeps the newest 5000 (recursive)
        /// or 1000 (top level) by write time. It then puts Premiere projects first, each group
        /// newest first, and hands them to Consider at the back of the line.
        /// </summary>
        static void ConsiderFolder(string folder, bool recursive) {
            List<string> files;
            try {
                files = Directory
                    .EnumerateFiles(folder, "*.*", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly)
                    .Where(f => Exts.Contains(Path.GetExtension(f).ToLowerInvariant()) && !InSkippedFolder(f))
                    .OrderByDescending(f => SafeWrite(f))
                    .Take(recursive ? 5000 : 1000)
                    .ToList();
            } catch (Exception ex) {
                Log.Error("ConsiderFolder " + folder, ex);
                return;
            }
            // Example: a.aep (older), b.prproj (oldest), c.aep (newest) becomes b.prproj, c.aep,
            // a.aep.
            files = files.OrderBy(f => f.EndsWith(".prproj", StringComparison.OrdinalIgnoreCase) ? 0 : 1)
                .ThenByDescending(f => SafeWrite(f)).ToList();

            int queued = 0;
            int aep = 0;
            foreach (string f in files) {
                bool isAep = !f.EndsWith(".prproj", StringComparison.OrdinalIgnoreCase);
                // Counts only .aep files that Consider actually queued, so projects already built,
                // failed or queued do not use up the 40.
                if (isAep && !recursive && aep >= AutoAePerFolder) {
                    continue;   // automatic scans build the newest projects, not the whole history
                }
                if (Consider(f, false)) {
                    queued++;
                    if (isAep) {
                        aep++;
                    }
                }
            }
            if (queued > 0) {
                Log.Info("backfill: queued " + queued + " project(s) from " + folder);
            }
        }

        // Skipped by name, on any segment of the path
        static bool InSkippedFolder(string file) {
            string dir = Path.GetDirectoryName(file) ?? "";
            foreach (string s in SkipFolders) {
                // The leading backslash requires the name to start a path segment:
                // "D:\Proj\Auto-Save\x.aep" matches, "D:\MyAuto-Save\x.aep" does not.
                if (dir.IndexOf("\\" + s, StringComparison.OrdinalIgnoreCase) >= 0) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A file whose time cannot be read gets MinValue and so sorts last in the newest-first
        /// orderings.
        /// </summary>
        static DateTime SafeWrite(string f) {
            try {
                return File.GetLastWriteTimeUtc(f);
            } catch {
                return DateTime.MinValue;
            }
        }

        // Returns true when the file was added to the line; front puts it next in line (for files somebody just
        // selected in an Explorer window)
        static bool Consider(string file, bool front) {
            if (Aep.IsTempSaveName(Path.GetFileName(file))) {
                return false;
            }
            string key;
            try {
                key = FrameStore.KeyForFile(file);
            } catch {
                return false;
            }
            if (Failed().ContainsKey(key)) {
                return false;
            }

            // A project already has a picture, but an older frame pick is not a permanent judgement
            string existing = FrameStore.ImagePath(key);
            // A preview whose metadata marks an automatic source with an older builder stamp
            // passes through and is rebuilt; all others stop here.
            if (existing != null && !Outdated(existing)) {
                return false;
            }

            lock (Gate) {
                if (!Queued.Add(file)) {
                    // Already queued: a selected file still moves to the front of the line
                    if (front && Queue.Remove(file)) {
                        Queue.Insert(0, file);
                    }
                    return false;
                }
                if (front) {
                    Queue.Insert(0, file);
                } else {
                    Queue.Add(file);
                }
                // A new run, with counters reset, starts on the very first enqueue, or when no
                // builder is listed and this file is the only one in line.
                if (_startedUtc == DateTime.MinValue || (_pool.Count == 0 && Queue.Count == 1)) {
                    _startedUtc = DateTime.UtcNow;
                    _done = 0;
                    _fail = 0;
                }
                // Threads that have exited are dropped. New builders are then started until
                // Workers are listed, and each takes the pool count at creation as its slot.
                _pool.RemoveAll(t => !t.IsAlive);
                while (_pool.Count < Workers) {
                    int slot = _pool.Count;
                    var t = new Thread(delegate () {
                        Work(slot);
                    }) { IsBackground = true, Priority = ThreadPriority.BelowNormal, Name = "Iris builder " + slot };
                    t.SetApartmentState(ApartmentState.MTA);
                    _pool.Add(t);
                    t.Start();
                }
            }
            return true;
        }

        /// <summary>
        /// Builder loop. It takes a file under Gate and builds it outside the lock, so other
        /// workers and Consider are not blocked during a render. It exits when the queue is empty,
        /// taking itself out of _pool and _busy.
        /// </summary>
        static void Work(int slot) {
            if (slot == 0) {
                MediaIndex.EnsureGlobal();   // only on the first worker
            }
            while (true) {
                string file;
                bool isAep;
                lock (Gate) {
                    if (Queue.Count == 0) {
                        _busy.Remove(slot);
                        _pool.Remove(Thread.CurrentThread);
                        // _current is cleared only when no other slot is busy, so the status keeps
                        // showing a file while any worker still builds.
                        if (_busy.Count == 0) {
                            _current = null;
                        }
                        WriteStatus();
                        return;
                    }
                    // The first worker takes Premiere projects before .aep projects
                    int pick = 0;
                    if (slot == 0) {
                        // Slot 0 takes the first .prproj anywhere in the line, or the head when
                        // none is queued; other slots always take the head. Example: [a.aep,
                        // b.prproj] gives b.prproj to slot 0 and a.aep to slot 1.
                        for (int i = 0; i < Queue.Count; i++) {
                            if (Queue[i].EndsWith(".prproj", StringComparison.OrdinalIgnoreCase)) {
                                pick = i;
                                break;
                            }
                        }
                    }
                    file = Queue[pick];
                    Queue.RemoveAt(pick);
                    // Taken out of Queued here, so the same file can be queued again while it is
                    // building.
                    Queued.Remove(file);
                    _busy[slot] = file;
                    _current = file;
                }
                WriteStatus();
                // When disabled or stuck, the taken file is dropped without building, so the loop
                // drains the queue and the worker then exits.
                if (!Enabled()) {
                    continue;
                }
                if (Bounded.Saturated) {
                    continue;   // media calls are stuck
                }
                isAep = !file.EndsWith(".prproj", StringComparison.OrdinalIgnoreCase);
                if (isAep) {
                    // .aep builds block until one of the two aerender slots is free; the finally
                    // below releases it even when Build throws.
                    AeSlots.Wait();
                }
                try {
                    try {
                        Build(file);
                    } catch (Exception ex) {
                        Log.Error("Backfill " + file, ex);
                        // An exception counts in _fail but is not written to the failure list, so
                        // a later scan may queue the project again.
                        Interlocked.Increment(ref _fail);
                    }
                } finally {
                    if (isAep) {
                        AeSlots.Release();
                    }
                }
                WriteStatus();
            }
        }

        /// <summary>
        /// Only frames picked automatically (aerender or media) are rebuilt: forced, or with a
        /// builder stamp below BuilderVersion. A missing or unreadable .json keeps the frame.
        /// </summary>
        static bool Outdated(string imagePath, bool force = false) {
            try {
                // Store writes the metadata beside the image under the same name with a .json
                // extension.
                string meta = Path.ChangeExtension(imagePath, ".json");
                if (!File.Exists(meta)) {
                    return false;
                }
                var m = new JavaScriptSerializer().DeserializeObject(File.ReadAllText(meta)) as Dictionary<string, object>;
                if (m == null || !m.ContainsKey("source")) {
                    return false;
                }
                string source = m["source"] as string;
                if (source != "aerender" && source != "media") {
                    return false;   // manual frames survive
                }
                object built;
                // Example: source "media" with builder 5 gives true; builder 6 gives false unless
                // force is set; no "builder" key gives true.
                return force || !m.TryGetValue("builder", out built) || Convert.ToInt32(built) < BuilderVersion;
            } catch {
                return false;
            }
        }

        static void Build(string file) {
            Build(file, false);
        }

        /// <summary>
        /// Checks again that the file exists and still needs a frame, since time has passed since
        /// it was queued. force only overrides the builder-version check; frames with another
        /// source are still kept. The failure list is not consulted here, so BuildNow also retries
        /// projects that failed before.
        /// </summary>
        static void Build(string file, bool force) {
            if (!File.Exists(file)) {
                return;
            }
            string key = FrameStore.KeyForFile(file);
            string existing = FrameStore.ImagePath(key);
            if (existing != null && !Outdated(existing, force)) {
                return;
            }
            var sw = Stopwatch.StartNew();
            string reason;
            Dictionary<string, object> meta;
            Bitmap frame = Path.GetExtension(file).Equals(".prproj", StringComparison.OrdinalIgnoreCase)
                ? PremiereFrame(file, out meta, out reason) : AeFrame(file, out meta, out reason);
            if (frame == null) {
                // While media calls are stuck, nothing is recorded or counted, so the project can
                // be tried again later.
                if (Bounded.Saturated) {
                    Log.Info("backfill: " + Path.GetFileName(file) + " postponed (media calls stuck)");
                    return;
                }
                // An older picture counts as done rather than failed, and no failure is recorded
                // for it.
                if (existing != null) {
                    Log.Info("backfill: kept the older preview for " + Path.GetFileName(file) + " (" + reason + ")");
                    Interlocked.Increment(ref _done);
                    return;
                }
                MarkFailed(key, reason);
                Interlocked.Increment(ref _fail);
                Log.Info("backfill: no preview for " + Path.GetFileName(file) + " - " + reason);
                return;
            }
            // The file changed while its frame was built
            if (FrameStore.KeyForFile(file) != key) {
                // The new frame is discarded without counting a result; the changed file gets a
                // new key on a later scan.
                frame.Dispose();
                return;
            }
            // An already existing frame is replaced only after the new one is complete
            if (existing != null) {
                try {
                    File.Delete(existing);
                    File.Delete(Path.ChangeExtension(existing, ".json"));
                } catch {
                }
            }
            // The using disposes the bitmap once Store has written it.
            using (frame) {
                Store(key, frame, meta);
            }
            Interlocked.Increment(ref _done);   // a failure counts in _fail only
            Log.Info(string.Format("backfill: built preview for {0} in {1:0.0} s", Path.GetFileName(file), sw.Elapsed.TotalSeconds));
            ShellRefresh.RefreshFile(file);
        }

        static Bitmap PremiereFrame(string file, out Dictionary<string, object> meta, out string reason) {
            meta = null;
            reason = null;
            // The share flags let other processes keep the project open for writing or deletion
            // while it is read here.
            using (var fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete)) {
                PeekResult result = Peek.Load(new PeekContext {
                    Stream = fs, Name = Path.GetFileName(file), FullPath = file, MaxSize = 1600, ForPreview = false, AllowSearch = true
                });
                using (result) {
                    if (result == null || result.Image == null) {
                        // The reason prefers "unreadable" for a null result, then "empty", then
                        // Peek's warning, then "no frame".
                        reason = result == null ? "unreadable project"
                            : result.Empty ? "empty project"
                            : result.Warning ?? "no frame";
                        return null;
                    }
                    meta = new Dictionary<string, object> {
                        { "ok", true }, { "app", "ppro" }, { "comp", result.Subtitle }, { "source", "media" },
                        { "note", result.ImageSource }, { "capturedUtc", DateTime.UtcNow.ToString("o") }
                    };
                    Bitmap image = result.Image;
                    // The image is detached from result before result is disposed, and the caller
                    // becomes its owner.
                    result.Image = null;
                    return image;
                }
            }
        }

        // Renders the frame under the playhead of the best ranked comps, then frames spread over the comp,
        // and keeps the frame with the most content
        static Bitmap AeFrame(string file, out Dictionary<string, object> meta, out string reason) {
            meta = null;
            reason = null;
            Aep.Comp main;
            List<Aep.Comp> all;
            using (var fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete)) {
                main = Aep.MainComp(fs, out all);
            }
            // Projects with no main comp, or a main comp with zero fps, are rejected before an
            // aerender is even looked up. The ranked list below is read from a fresh stream.
            if (main == null || main.Fps <= 0) {
                reason = "no compositions";
                return null;
            }
            // Null when no installed After Effects has an aerender.exe beside it.
            string aer = NewestAerender();
            if (aer == null) {
                reason = "After Effects is not installed";
                return null;
            }
            List<Aep.Comp> comps;
            using (var fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete)) {
                comps = Aep.RankedComps(fs).Where(c => c.Fps > 0 && c.Duration > 0).Take(3).ToList();
            }
            // Each build renders into its own directory named by eight hex characters of a new
            // Guid. The finally below deletes the directory with everything in it, including any
            // patched project copy.
            string dir = Path.Combine(FrameStore.AgentDir, "render-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(dir);
            try {
                var report = new AepRelink.Report();
                string project = file;
                try {
                    // A null result leaves the original project as the one rendered. A relink
                    // exception is logged and rendering also goes on with the original.
                    string patched = AepRelink.PatchedCopy(file, dir, report);
                    if (patched != null) {
                        project = patched;
                        Log.Info("backfill: relinked " + report.Relinked + " of " + report.Total + " footage items for " + Path.GetFileName(file));
                    }
                } catch (Exception ex) {
                    Log.Error("AepRelink " + file, ex);
                }
                // Example: 4 items with 2 missing gives up before rendering (4 >= 3 and 2*2 >= 4),
                // while 2 items both missing still render because the total is under 3.
                if (report.Total >= 3 && report.Missing * 2 >= report.Total) {
                    reason = "footage offline (" + report.Missing + " of " + report.Total + " items not found)";
                    return null;
                }

                Bitmap best = null;
                double bestScore = 0;
                Aep.Comp bestComp = null;
                int bestFrame = 0;
                int run = 0;
                int bars = 0;
                foreach (Aep.Comp comp in comps) {
                    // Example: 10 s at 25 fps gives last = 249. A playhead at 4.2 s gives frame
                    // 105, and quarter = 62, so the spread range renders 62, 124 and 186.
                    int last = Math.Max(0, (int)Math.Floor(comp.Duration * comp.Fps) - 1);
                    int playhead = Math.Max(0, Math.Min(last, (int)Math.Round(comp.Playhead * comp.Fps)));
                    int quarter = Math.Max(1, (last + 1) / 4);
                    // Each range is {start, end, step}. The playhead frame always comes first; the
                    // spread range is added only for comps with at least nine frames.
                    var ranges = new List<int[]> { new[] { playhead, playhead, 1 } };
                    if (last >= 8) {
                        ranges.Add(new[] { quarter, quarter * 3, quarter });
                    }
                    foreach (int[] range in ranges) {
                        string runDir = Path.Combine(dir, "r" + run++);
                        Directory.CreateDirectory(runDir);
                        int index = -1;
                        string error;
                        // Render returns names in frame order, so index counts rendered frames,
                        // and start + index * step maps one back to its comp frame. Unreadable
                        // files still advance index.
                        foreach (string f in Render(aer, project, comp.Name, range[0], range[1], range[2], runDir, out error)) {
                            index++;
                            Bitmap frame = LoadFrame(f);
                            if (frame == null) {
                                Trace("frame unreadable " + f);
                                continue;
                            }
                            double score = Content(frame);
                            if (LooksLikeColorBars(frame)) {
                                bars++;
                            }
                            Trace(string.Format("render {0} comp \"{1}\" frames {2}-{3}/{4} -> {5} {6}x{7} score {8:0.000}",
                                Path.GetFileName(file), comp.Name, range[0], range[1], range[2], Path.GetFileName(f), frame.Width, frame.Height, score));
                            // Strictly greater, so a tie keeps the earlier frame. Since bestScore
                            // starts at 0, a zero-scoring frame never becomes best.
                            if (score > bestScore) {
                                if (best != null) {
                                    best.Dispose();
                                }
                                best = frame;
                                bestScore = score;
                                bestComp = comp;
                                bestFrame = range[0] + index * range[2];
                            } else {
                                frame.Dispose();
                            }
                        }
                        // Only the latest render error is kept; it becomes the reason only if no
                        // frame reaches the threshold.
                        if (error != null) {
                            reason = error;
                            Trace("render " + comp.Name + " " + range[0] + "-" + range[1] + ": " + error);
                        }
                        // The first frame scoring at least 0.02 ends all further rendering, so a
                        // good playhead frame avoids the spread range and later comps.
                        if (bestScore >= 0.02) {
                            break;
                        }
                    }
                    if (bestScore >= 0.02) {
                        break;
                    }
                }
                if (best == null || bestScore < 0.02) {
                    if (best != null) {
                        best.Dispose();
                    }
                    // Reason priority: colour bars seen, then footage reported missing, then the
                    // last aerender error, then a generic message.
                    reason = bars > 0 ? "footage offline (After Effects renders it as colour bars)"
                        : report.Missing > 0 ? "footage offline (" + report.Missing + " of " + report.Total + " missing) - renders empty"
                        : reason ?? "every rendered frame was empty";
                    return null;
                }
                meta = new Dictionary<string, object> {
                    { "ok", true }, { "app", "aefx" }, { "comp", bestComp.Name }, { "time", bestFrame / bestComp.Fps },
                    { "fps", bestComp.Fps }, { "width", bestComp.Width }, { "height", bestComp.Height }, { "duration", bestComp.Duration },
                    { "source", "aerender" }, { "estimated", true }, { "relinked", report.Relinked }, { "missing", report.Missing },
                    { "capturedUtc", DateTime.UtcNow.ToString("o") }
                };
                return best;
            } finally {
                try {
                    Directory.Delete(dir, true);
                } catch {
                }
            }
        }

        static void Trace(string s) {
            // Logs only when FrameCache.DebugFlag() is set, since each rendered frame produces a
            // line.
            if (FrameCache.DebugFlag()) {
                Log.Info("backfill: " + s);
            }
        }

        // A saved frame is never thrown away just because a newer attempt failed: the older picture is still
        // there, and frames the user marked by hand are never rebuilt at all
        public static void BuildNow(string file) {
            // Runs Build with force on the caller's thread, outside the queue and the aerender
            // slot limit; any exception is logged, not thrown.
            Log.Info("backfill-now " + file);
            try {
                Build(file, true);
            } catch (Exception ex) {
                Log.Error("backfill-now", ex);
            }
        }

        // SMPTE order of the seven bars, bit 4 = red, 2 = green, 1 = blue
        static readonly int[] SmpteOrder = { 7, 6, 3, 2, 5, 4, 1 };   // white, yellow, cyan, green, magenta, red, blue

        // Footage that After Effects cannot find renders as colour bars
        static bool LooksLikeColorBars(Bitmap b) {
            BitmapData data = b.LockBits(new Rectangle(0, 0, b.Width, b.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try {
                int w = b.Width, h = b.Height;
                byte[] row = new byte[w * 4];
                int left = w, right = -1, top = h, bottom = -1;
                for (int y = 0; y < h; y += 2) {
                    Marshal.Copy(new IntPtr(data.Scan0.ToInt64() + (long)y * data.Stride), row, 0, row.Length);
                    for (int x = 0; x < w; x += 2) {
                        if (row[x * 4 + 3] > 200) {
                            if (x < left) left = x;
                            if (x > right) right = x;
                            if (y < top) top = y;
                            if (y > bottom) bottom = y;
                        }
                    }
                }
                if (right - left < 70 || bottom - top < 30) {
                    return false;
                }
                foreach (double pos in new[] { 0.20, 0.35, 0.50 }) {
                    int y = top + (int)((bottom - top) * pos);
                    Marshal.Copy(new IntPtr(data.Scan0.ToInt64() + (long)y * data.Stride), row, 0, row.Length);
                    int hits = 0;
                    for (int i = 0; i < 7; i++) {
                        int x = left + (int)((right - left) * (i + 0.5) / 7.0);
                        int bli = row[x * 4], g = row[x * 4 + 1], r = row[x * 4 + 2];   // BGRA
                        int max = Math.Max(r, Math.Max(g, bli));
                        // Dark samples never match, so a dark column costs that row a hit.
                        if (max < 100) {
                            continue;
                        }
                        // A channel counts as on above 60% of the brightest one. Example: R 190, G
                        // 180, B 20 gives a threshold of 114, so red and green are on; bits 6 is
                        // yellow, the expected value at index 1.
                        int bits = (r > max * 0.6 ? 4 : 0) | (g > max * 0.6 ? 2 : 0) | (bli > max * 0.6 ? 1 : 0);
                        if (bits == SmpteOrder[i]) {
                            hits++;
                        }
                    }
                    if (hits >= 6) {
                        return true;
                    }
                }
                return false;
            } finally {
                b.UnlockBits(data);
            }
        }

        /// <summary>
        /// Colour bars score 0, so a render of offline footage can never become the best frame.
        /// </summary>
        static double Content(Bitmap b) {
            if (LooksLikeColorBars(b)) {
                return 0;
            }
            return Coverage(b);
        }

        // Standard deviation of luminance (texture) times the fraction of visible pixels: ignores flat colour fills
        static double Coverage(Bitmap b) {
            // Samples every fourth row and every fourth pixel (16 bytes). Alpha of at least 24
            // counts as visible, and luminance uses Rec. 709 weights read in BGR byte order.
            BitmapData data = b.LockBits(new Rectangle(0, 0, b.Width, b.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            byte[] row = new byte[b.Width * 4];
            long total = 0, visible = 0;
            double sum = 0, sq = 0;
            try {
                for (int y = 0; y < b.Height; y += 4) {
                    Marshal.Copy(new IntPtr(data.Scan0.ToInt64() + (long)y * data.Stride), row, 0, row.Length);
                    for (int i = 0; i < row.Length; i += 16) {
                        total++;
                        if (row[i + 3] >= 24) {
                            visible++;
                            double l = 0.0722 * row[i] + 0.7152 * row[i + 1] + 0.2126 * row[i + 2];   // BGR
                            sum += l;
                            sq += l * l;
                        }
                    }
                }
            } finally {
                b.UnlockBits(data);
            }
            if (total == 0 || visible == 0) {
                return 0;
            }
            double mean = sum / visible;
            // Max(0, ...) keeps a slightly negative variance from floating-point rounding out of
            // Sqrt.
            double stdev = Math.Sqrt(Math.Max(0, sq / visible - mean * mean));
            // Example: half the samples visible with a deviation of 20 gives 0.5 * 0.5 = 0.25. A
            // flat fill has a deviation near 0 and scores near 0 however much it covers.
            return (double)visible / total * Math.Min(1, stdev / 40.0);
        }

        static string NewestAerender() {
            // The choice follows the descending case-insensitive order of the full paths, not a
            // parsed version number.
            return AePrefs.InstalledApps().Select(delegate (string exe) {
                return Path.Combine(Path.GetDirectoryName(exe), "aerender.exe");
            }).Where(File.Exists).OrderByDescending(p => p, StringComparer.OrdinalIgnoreCase).FirstOrDefault();
        }

        // Render settings and output module templates, tried in order
        static readonly string[][] RenderCombos = {
            new[] { "Draft Settings", "TIFF Sequence with Alpha" },
            new[] { "Best Settings", "TIFF Sequence with Alpha" },
            new[] { "Best Settings", "Photoshop" }
        };

        /// <summary>
        /// Tries each template combination in turn and returns the first non-empty frame list. A
        /// timeout of 240 s kills aerender and returns empty at once, with no further combination
        /// tried. An empty result leaves the last error in reason.
        /// </summary>
        static List<string> Render(string aer, string project, string comp, int start, int end, int step, string dir, out string reason) {
            reason = null;
            foreach (var combo in RenderCombos) {
                string rs = combo[0], om = combo[1];
                // The Photoshop module writes .psd files; the TIFF modules write .tif.
                string ext = om == "Photoshop" ? "psd" : "tif";
                string args = "-project " + Q(project) + " -comp " + Q(comp)
                    + " -s " + start + " -e " + end + (step > 1 ? " -i " + step : "")
                    + " -RStemplate " + Q(rs) + " -OMtemplate " + Q(om)
                    + " -output " + Q(Path.Combine(dir, "f_[#####]." + ext)) + " -sound OFF -continueOnMissingFootage";
                var psi = new ProcessStartInfo(aer, args) {
                    UseShellExecute = false, CreateNoWindow = true,
                    RedirectStandardOutput = true, RedirectStandardError = true
                };
                var output = new StringBuilder();
                using (var p = new Process { StartInfo = psi }) {
                    // Output and error lines share one buffer, filled from other threads, and
                    // appending stops once it reaches about 64000 characters.
                    p.OutputDataReceived += delegate (object s, DataReceivedEventArgs e) { if (e.Data != null && output.Length < 64000) output.AppendLine(e.Data); };
                    p.ErrorDataReceived += delegate (object s, DataReceivedEventArgs e) { if (e.Data != null && output.Length < 64000) output.AppendLine(e.Data); };
                    p.Start();
                    try { p.PriorityClass = ProcessPriorityClass.BelowNormal; } catch { }
                    p.BeginOutputReadLine();
                    p.BeginErrorReadLine();
                    if (!p.WaitForExit(240000)) {
                        try {
                            p.Kill();
                        } catch {
                        }
                        reason = "aerender timed out";
                        return new List<string>();
                    }
                    // The parameterless wait after a successful timed wait lets the asynchronous
                    // output handlers finish, so the log is complete before it is read.
                    p.WaitForExit();
                }
                var files = Directory.GetFiles(dir, "f_*." + ext).OrderBy(f => f).ToList();
                if (files.Count > 0) {
                    return files;
                }
                string log = output.ToString();
                reason = LastError(log) ?? "aerender produced no frame";
                // Only a log mentioning an output module or a template moves on to the next
                // combination.
                if (log.IndexOf("output module", StringComparison.OrdinalIgnoreCase) < 0
                    && log.IndexOf("template", StringComparison.OrdinalIgnoreCase) < 0) {
                    break;   // failed for another reason; another template will not help
                }
            }
            return new List<string>();
        }

        /// <summary>
        /// Returns the last line containing "ERROR" or "unable" in any case, trimmed and cut to 200
        /// characters, or null when none matches.
        /// </summary>
        static string LastError(string log) {
            string last = null;
            foreach (string line in log.Split('\n')) {
                if (line.IndexOf("ERROR", StringComparison.OrdinalIgnoreCase) >= 0
                    || line.IndexOf("unable", StringComparison.OrdinalIgnoreCase) >= 0) {
                    last = line.Trim();
                }
            }
            return last == null ? null : (last.Length > 200 ? last.Substring(0, 200) : last);
        }

        static int FrameNumber(string f) {
            string n = Path.GetFileNameWithoutExtension(f).Substring(2);   // skip "f_"
            int v;
            return int.TryParse(n, out v) ? v : 0;
        }

        /// <summary>
        /// PSD files go through Psd.Load and others through Img.FromBytes, both capped at 1600
        /// pixels. Any failure is logged and returns null, so the caller skips that frame.
        /// </summary>
        static Bitmap LoadFrame(string f) {
            try {
                if (f.EndsWith(".psd", StringComparison.OrdinalIgnoreCase)) {
                    using (var fs = File.OpenRead(f)) {
                        PeekResult result = Psd.Load(new PeekContext { Stream = fs, Name = Path.GetFileName(f), MaxSize = 1600 });
                        using (result) {
                            Bitmap image = result.Image;
                            result.Image = null;
                            return image;
                        }
                    }
                }
                using (Bitmap raw = Img.FromBytes(File.ReadAllBytes(f))) {
                    return Img.Fit(raw, 1600);
                }
            } catch (Exception ex) {
                Log.Error("backfill frame " + f, ex);
                return null;
            }
        }

        // Quotes one command-line argument so that quotes and trailing backslashes stay inside it
        static string Q(string s) {
            var sb = new StringBuilder("\"");
            int slashes = 0;
            foreach (char ch in s) {
                if (ch == '\\') {
                    slashes++;
                    continue;
                }
                // A quote gets its preceding backslashes doubled plus one to escape it. Example:
                // a\"b becomes a\\\"b, while backslashes before other characters stay as they are.
                sb.Append('\\', ch == '"' ? slashes * 2 + 1 : slashes);
                slashes = 0;
                sb.Append(ch);
            }
            // Trailing backslashes are doubled so the closing quote is not escaped. Example:
            // C:\dir\ becomes "C:\dir\\".
            sb.Append('\\', slashes * 2);
            return sb.Append('"').ToString();
        }

        /// <summary>
        /// A frame with alpha is saved as PNG to keep transparency. Otherwise it is drawn onto
        /// black in 24-bit RGB and saved as JPEG at quality 90. The image is written before its
        /// .json, so an interrupted store leaves a picture that Outdated keeps.
        /// </summary>
        static void Store(string key, Bitmap frame, Dictionary<string, object> meta) {
            Directory.CreateDirectory(FrameStore.FramesDir);
            bool alpha = Img.HasAlpha(frame);
            string path = Path.Combine(FrameStore.FramesDir, key + (alpha ? ".png" : ".jpg"));
            if (alpha) {
                frame.Save(path, ImageFormat.Png);
            } else {
                ImageCodecInfo jpeg = ImageCodecInfo.GetImageEncoders().First(c => c.MimeType == "image/jpeg");
                using (var parameters = new EncoderParameters(1)) {
                    using (var flat = new Bitmap(frame.Width, frame.Height, PixelFormat.Format24bppRgb)) {
                        parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 90L);
                        using (Graphics g = Graphics.FromImage(flat)) {
                            g.Clear(Color.Black);
                            g.DrawImage(frame, 0, 0, frame.Width, frame.Height);
                        }
                        flat.Save(path, jpeg, parameters);
                    }
                }
            }
            meta["key"] = key;
            meta["builder"] = BuilderVersion;
            File.WriteAllText(Path.ChangeExtension(path, ".json"), new JavaScriptSerializer().Serialize(meta), Encoding.UTF8);
        }

        // Failures of this builder version; a dated entry counts for seven days
        static Dictionary<string, string> Failed() {
            if (_failed != null) {
                return _failed;
            }
            var failed = new Dictionary<string, string>();
            try {
                if (File.Exists(FailedFile)) {
                    foreach (string line in File.ReadAllLines(FailedFile)) {
                        string[] parts = line.Split(new[] { '\t' }, 3);
                        if (parts.Length != 3) {
                            continue;
                        }
                        string[] version = parts[1].Split('@');
                        DateTime day;
                        bool recent = version.Length < 2
                            || !DateTime.TryParseExact(version[1], "yyyyMMdd", null, DateTimeStyles.None, out day)
                            || (DateTime.Now - day).TotalDays < 7;
                        if (version[0] == "v" + BuilderVersion && recent) {
                            failed[parts[0]] = parts[2];
                        }
                    }
                }
            } catch {
            }
            return _failed = failed;
        }

        /// <summary>
        /// Updates the cache and appends one line. Tabs and newlines in the reason become spaces so
        /// the line keeps three fields. The file only grows; stale lines are filtered on load.
        /// </summary>
        static void MarkFailed(string key, string reason) {
            lock (Gate) {
                Failed()[key] = reason ?? "unknown";
                try {
                    File.AppendAllText(FailedFile, key + "\tv" + BuilderVersion + "@" + DateTime.Now.ToString("yyyyMMdd") + "\t"
                        + (reason ?? "unknown").Replace('\t', ' ').Replace('\n', ' ') + Environment.NewLine);
                } catch {
                }
            }
        }

        /// <summary>
        /// Returns null when the status file is missing, empty, does not start with '{', or fails
        /// to parse.
        /// </summary>
        public static Progress Status() {
            try {
                if (!File.Exists(StatusFile)) {
                    return null;
                }
                string json = File.ReadAllText(StatusFile, Encoding.UTF8);
                if (json.Length == 0 || json[0] != '{') {
                    return null;
                }
                var m = new JavaScriptSerializer().DeserializeObject(json) as Dictionary<string, object>;
                if (m == null) {
                    return null;
                }
                var progress = new Progress {
                    Queued = Num(m, "q"), Done = Num(m, "done"), Failed = Num(m, "fail"), Total = Num(m, "total"),
                    Current = m.ContainsKey("cur") ? m["cur"] as string : null,
                    Size = m.ContainsKey("size") ? Convert.ToInt64(m["size"]) : 0
                };
                // Example: total 5 with done 4 and failed 3 is raised to 4 + 3 + queued.
                if (progress.Total < progress.Done + progress.Failed) {
                    progress.Total = progress.Done + progress.Failed + progress.Queued;
                }
                return progress;
            } catch {
                return null;
            }
        }

        /// <summary>
        /// A missing or unconvertible value reads as 0, so one bad field does not fail the whole
        /// status.
        /// </summary>
        static int Num(Dictionary<string, object> m, string k) {
            try {
                object v;
                return m.TryGetValue(k, out v) ? Convert.ToInt32(v) : 0;
            } catch {
                return 0;
            }
        }

        /// <summary>
        /// Takes the queue count and current file under Gate; the counters are read without the
        /// lock. size is the current file's length in bytes, or 0 when none or unreadable. Any
        /// write failure is ignored.
        /// </summary>
        static void WriteStatus() {
            try {
                int queued;
                string current;
                lock (Gate) {
                    queued = Queue.Count;
                    current = _current;
                }
                long size = 0;
                try {
                    if (current != null) {
                        size = new FileInfo(current).Length;
                    }
                } catch {
                }
                var m = new Dictionary<string, object> {
                    { "q", queued }, { "done", _done }, { "fail", _fail }, { "total", queued + _done + _fail },
                    { "cur", current ?? "" }, { "size", size },
                    { "startedUtc", _startedUtc == DateTime.MinValue ? "" : _startedUtc.ToString("o") }
                };
                File.WriteAllText(StatusFile, new JavaScriptSerializer().Serialize(m), Encoding.UTF8);
            } catch {
            }
        }

        public sealed class Progress {
            public int Queued;
            public int Done;
            public int Failed;
            public int Total;
            public string Current;
            public long Size;
            /// <summary>
            /// Busy while anything is queued or a file is being built.
            /// </summary>
            public bool Busy { get { return Queued > 0 || !string.IsNullOrEmpty(Current); } }
        }
    }
}
