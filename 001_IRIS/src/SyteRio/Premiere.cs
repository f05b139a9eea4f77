/*
 * Builds a preview for a Premiere Pro project by decompressing its gzipped XML and keeping only
 * the top-level objects that make up the sequence graph, indexed by ObjectID and ObjectUID in a
 * Graph. Load turns each Sequence into a Seq of tracks and timed clip items, picks a main
 * sequence, fills the PeekResult metadata and counts offline media. It then looks for an image in
 * a fixed order: the source frame under the playhead, Premiere's rendered preview files, source
 * frames at other clip midpoints, an export named like the sequence or project, and finally a
 * shell thumbnail. Resolve walks from a timeline time through nested sequences down to a media
 * file and a source-time offset.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;

namespace SyteRio
{
    /// <summary>
    /// Adobe Premiere Pro (.prproj) - gzipped XML whose relevant objects describe a
    /// little graph: a Sequence -> TrackGroups -> VideoClipTrack -> VideoClipTrackItem ->
    /// SubClip -> Clip -> Source -> Media (file path); a VideoSequenceSource nests another
    /// sequence by UID. The interesting preview data: which sequences exist, their
    /// resolution, where the playhead is, where the media lives, and a frame to show -
    /// from the source clip under the playhead, Premiere's rendered previews or an
    /// exported video.
    /// </summary>
    public static class Premiere
    {
        // Premiere time: 1 second = 254016000000 ticks; NTSC base frame rates are an
        // integer number of ticks (e.g. 29.97 = 8475667200), so fps = TicksPerSecond /
        // FrameRate.
        private const double TicksPerSecond = 254016000000.0;
        /// <summary>
        /// Matched against the text of each TrackGroup's First element in BuildSeq to pick out the
        /// video track group.
        /// </summary>
        private const string VideoTrackType = "228cda18-3625-4d2d-951e-348879e4ed93";

        /// <summary>
        /// Only top-level elements with these names are materialised by Parse; every other element
        /// is skipped without being built.
        /// </summary>
        private static readonly HashSet<string> Wanted = new HashSet<string>(StringComparer.Ordinal)
        {
            "Project", "Sequence", "VideoTrackGroup", "VideoClipTrack", "VideoClipTrackItem",
            "SubClip", "VideoClip", "VideoMediaSource", "VideoSequenceSource", "Media"
        };
        /// <summary>
        /// Case-insensitive whole-label match used by TryNamedExport to reject placeholder names:
        /// "Sequence 01", "final_2" and "Untitled" match, while "Sequence of shots" does not.
        /// </summary>
        private static readonly Regex GenericName = new Regex(
            @"^(sequence|nested sequence|comp|untitled|new project|export|final|render|video|timeline|project|main)[\s_-]*\d*$",
            RegexOptions.IgnoreCase);

        /// <summary>
        /// Index of the parsed objects; every element reachable through Ref was read at depth 1 by
        /// Parse.
        /// </summary>
        sealed class Graph
        {
            /// <summary>
            /// Later elements with the same ObjectID overwrite earlier ones, because Parse assigns
            /// by key.
            /// </summary>
            public readonly Dictionary<string, XElement> ById = new Dictionary<string, XElement>();
            public readonly Dictionary<string, XElement> ByUid = new Dictionary<string, XElement>();
            public readonly List<XElement> Sequences = new List<XElement>();
            public XElement Project;
            public readonly List<string> MediaPaths = new List<string>();
            /// <summary>
            /// Counts only Media elements with a non-empty path, so it equals the number of entries
            /// in MediaPaths, duplicates included.
            /// </summary>
            public int MediaCount;

            /// <summary>
            /// Follows a reference element: ObjectRef is looked up by ID first, then ObjectURef by
            /// UID; returns null when el is null or neither resolves.
            /// </summary>
            public XElement Ref(XElement el)
            {
                if (el == null) return null;
                XElement t;
                var r = el.Attribute("ObjectRef");
                if (r != null && ById.TryGetValue(r.Value, out t)) return t;
                r = el.Attribute("ObjectURef");
                if (r != null && ByUid.TryGetValue(r.Value, out t)) return t;
                return null;
            }
        }

        sealed class Track
        {
            /// <summary>
            /// Taken from the Index attribute, or 0 when it is missing or not an integer; Resolve
            /// treats higher indexes as the upper tracks.
            /// </summary>
            public int Index;
            public readonly List<Item> Items = new List<Item>();
        }

        sealed class Item
        {
            /// <summary>
            /// Timeline ticks; Resolve treats the item as covering the half-open range [Start,
            /// End).
            /// </summary>
            public long Start, End;
            public XElement Clip; // the clip behind the SubClip
        }

        sealed class Seq
        {
            /// <summary>
            /// Name defaults to "Sequence" when the element has none; Uid may be null.
            /// </summary>
            public string Uid, Name;
            public int Width, Height;
            /// <summary>
            /// Frames per second, derived as TicksPerSecond divided by the frame duration in ticks;
            /// 0 when unknown.
            /// </summary>
            public double Fps;
            /// <summary>
            /// Duration is the largest End of any clip item, not a value read from the file.
            /// </summary>
            public long Playhead, Duration; // ticks
            public readonly List<Track> Tracks = new List<Track>();
            /// <summary>
            /// UIDs of the sequences this one nests through VideoSequenceSource clips; PickMain
            /// uses the union of these sets to tell nested sequences from top-level ones.
            /// </summary>
            public readonly HashSet<string> Nests = new HashSet<string>();
        }

        /// <summary>One sampled Premiere clip we could trace back to a playable piece of source media.</summary>
        public sealed class FrameRef
        {
            public string Path;
            public double Seconds;
            public string ClipName, SequenceName;
            /// <summary>
            /// True when the located path differs from the recorded path, ignoring case.
            /// </summary>
            public bool Relinked;
        }

        /// <summary>
        /// Parses the whole project and applies the same emptiness test that Load uses to set
        /// Empty.
        /// </summary>
        public static bool IsEmptyProject(Stream s)
        {
            var g = Parse(s);
            return g.Sequences.Count == 0 && g.MediaCount == 0;
        }

        public static PeekResult Load(PeekContext ctx)
        {
            // Parse rewinds the stream and leaves it open, so Stream.Length is still readable
            // further down.
            var g = Parse(ctx.Stream);

            var r = new PeekResult { AppName = "Premiere Pro", AppCode = "Pr", Title = ctx.Name, ItemsLabel = "Sequences", Accent = Color.FromArgb(0xEA, 0x77, 0xFF) };
            var seqs = g.Sequences.Select(e => BuildSeq(g, e)).Where(q => q != null).ToList();
            // Keyed by UID with the first Seq winning on duplicates; sequences without a UID are
            // left out, so they can never be reached as nested sequences.
            var byUid = seqs.Where(q => q.Uid != null).GroupBy(q => q.Uid).ToDictionary(k => k.Key, k => k.First());
            Seq main = PickMain(g, seqs, byUid);

            // The item list is sorted by name independently of which sequence was chosen as main.
            foreach (var q in seqs.OrderBy(q => q.Name, StringComparer.CurrentCultureIgnoreCase))
                r.Items.Add(q.Name + "   " + Describe(q));
            if (main != null)
            {
                r.Subtitle = main.Name;
                r.Meta = Describe(main);
                r.Add("Sequence", main.Name + "  ·  " + Describe(main));
                r.Add("Playhead", Timecode(main.Playhead, main.Fps));
            }
            r.Add("Contents", seqs.Count + " sequences · " + g.MediaCount + " media files");
            // Overrides the subtitle and meta set from main, although with no sequences main is
            // already null.
            if (seqs.Count == 0 && g.MediaCount == 0) { r.Subtitle = "Empty project"; r.Empty = true; r.Meta = "No sequences or media yet"; }

            // Media on disk.
            if (g.MediaPaths.Count > 0)
            {
                int missing = 0, total = 0;
                // Paths are de-duplicated ignoring case and capped at 400 checks for a preview or
                // 40 otherwise, so MissingTotal is the number checked, not the number in the
                // project.
                foreach (var p in g.MediaPaths.Distinct(StringComparer.OrdinalIgnoreCase).Take(ctx.ForPreview ? 400 : 40))
                {
                    total++;
                    // A path whose existence check throws is counted as missing.
                    try { if (!File.Exists(p)) missing++; } catch { missing++; }
                }
                r.Missing = missing;
                r.MissingTotal = total;
                if (ctx.ForPreview) r.Add("Media offline", missing == 0 ? "none" : missing + " of " + total);
            }
            r.Add("File size", Io.Pretty(ctx.Stream.Length));

            if (main != null)
            {
                string projectDir = ctx.FullPath == null ? null : Path.GetDirectoryName(ctx.FullPath);
                var loc = new MediaLocator(projectDir, ctx.AllowSearch);
                var bad = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                // Candidate playheads, best first: the master's own playhead, then the middle of each clip, nearest to the playhead first.
                var times = new List<long> { main.Playhead };
                // Midpoint of each item, e.g. Start 100 and End 300 give 200; midpoints from every
                // track are ranked by distance to the playhead and capped at 60, and duplicates
                // are kept.
                times.AddRange(main.Tracks.SelectMany(tr => tr.Items).Select(it => it.Start + (it.End - it.Start) / 2)
                                   .OrderBy(t => Math.Abs(t - main.Playhead)).Take(60));
                // Shared by every resolveTime call, so the total number of decode attempts across
                // all candidate times is 24 with search allowed, 6 without.
                int attempts = 0, maxAttempts = ctx.AllowSearch ? 24 : 6;
                var undecodable = new List<FrameRef>();
                // Declared first and assigned afterwards so the lambda can capture the variable.
                Action<int> resolveTime = null;
                resolveTime = i =>
                    {
                        FrameRef fr;
                        // Each pass re-resolves the same time; a path that failed to decode is
                        // added to bad, so Resolve skips it and falls to the next covering item or
                        // nested clip, until an image loads, the budget runs out, or Resolve
                        // returns null.
                        while (r.Image == null && attempts < maxAttempts && (fr = Resolve(g, byUid, main, times[i], 0, loc, bad)) != null)
                        {
                            attempts++;
                            try { r.Image = Media.LoadFrame(fr.Path, fr.Seconds, ctx.MaxSize); }
                            catch (Exception e) { Log.Error("Premiere frame " + fr.Path, e); }
                            // Undecodable but located clips are remembered for the shell-thumbnail
                            // fallback further down.
                            if (r.Image == null) { bad.Add(fr.Path); undecodable.Add(fr); continue; }
                            r.ImageSource = (i == 0 ? "Playhead of \"" : "Nearest usable clip to the playhead of \"") + main.Name + "\" - " +
                                            Path.GetFileName(fr.Path) + " @ " + fr.Seconds.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + " s (source clip, before effects)" +
                                            (fr.Relinked ? " - media found at its new location" : "");
                        }
                    };
                // Index 0 is the playhead itself, which the ImageSource text depends on.
                resolveTime(0);

                // Tried after the playhead time but before the other candidate times, so a
                // rendered preview takes precedence over source frames from nearby clips.
                if (r.Image == null && projectDir != null) TryRenderedPreview(ctx, r, projectDir);
                for (int i = 1; i < times.Count && r.Image == null && attempts < maxAttempts; i++) resolveTime(i);
                if (r.Image == null && ctx.AllowSearch) TryNamedExport(ctx, r, main.Name);

                if (r.Image == null && ctx.AllowSearch)
                {
                    // Last resort: the Windows thumbnail of a clip that was found but couldn't be decoded.
                    foreach (var fr in undecodable.Take(6))
                    {
                        // Only the first six undecodable clips are tried, in the order they
                        // failed.
                        r.Image = Media.ShellThumbnail(fr.Path, ctx.MaxSize);
                        if (r.Image != null) { r.ImageSource = "Clip \"" + Path.GetFileName(fr.Path) + "\" from \"" + main.Name + "\" (Windows thumbnail of the clip - its codec can't be decoded frame-accurately)"; break; }
                    }
                }

                if (loc.Relinked > 0) r.Add("Media relinked", loc.Relinked + " file(s) found at a new location");
                // The message depends on whether any clip was located but failed to decode, not on
                // how many paths were checked.
                if (r.Image == null) r.Warning = undecodable.Count == 0
                        ? "Media offline - not found at its recorded path" + (ctx.AllowSearch ? " or near the project" : "")
                        : "The clips that were found use a codec Windows can't decode (e.g. ProRes).";
            }
            return r;
        }

        // ---------- Premiere Pro's own preview ----------

        /// <summary>The .prproj can't be rendered without Premiere, but Premiere keeps rendered previews of the timeline next to the project, in "Adobe Premiere Pro Video Previews\&lt;project&gt;.PRV" (or its Beta counterpart). Any of them gets the composited image, effects included.</summary>
        static void TryRenderedPreview(PeekContext ctx, PeekResult r, string projectDir)
        {
            // Folder name comes from the project file name without extension; with neither Name
            // nor FullPath this is an empty string.
            string proj = Path.GetFileNameWithoutExtension(ctx.Name ?? ctx.FullPath ?? "");
            string[] folders = { "Adobe Premiere Pro Video Previews", "Adobe Premiere Pro (Beta) Video Previews" };
            foreach (string folder in folders)
            {
                // Path is projectDir\<folder>\<project>.PRV; each preview folder name is checked,
                // regular first.
                string dir = Path.Combine(projectDir, folder, proj + ".PRV");
                if (!Directory.Exists(dir)) continue;
                // Largest first, but only formats we can take a single still out of.
                foreach (var f in new DirectoryInfo(dir).GetFiles().Where(x => Media.IsSupported(x.FullName))
                            .OrderByDescending(x => x.Length).Take(4))
                {
                    Bitmap bmp = null;
                    // Grabs the frame at 0.5 s; a load that throws is treated the same as one that
                    // returns null.
                    try { bmp = Media.LoadFrame(f.FullName, 0.5, ctx.MaxSize); } catch { }
                    // The shell thumbnail fallback is only used when search is allowed.
                    if (bmp == null && ctx.AllowSearch) bmp = Media.ShellThumbnail(f.FullName, ctx.MaxSize);
                    if (bmp != null) { r.Image = bmp; r.ImageSource = "Premiere's rendered preview of the timeline (effects included)"; return; }
                }
            }
        }

        /// <summary>Premiere exports often get named after the sequence or the project. Look for a video with exactly that name - the sequence name first, then the project's - skipping names too short or too generic to be a deliberate export name.</summary>
        static void TryNamedExport(PeekContext ctx, PeekResult r, string seqName)
        {
            var labels = new List<string> { seqName };
            // If the project name equals the sequence name, Distinct keeps only the sequence
            // entry, so the ImageSource text then says "sequence".
            if (ctx.Name != null) labels.Add(Path.GetFileNameWithoutExtension(ctx.Name));
            string[] exts = { ".mp4", ".mov", ".m4v", ".mxf" };
            foreach (string raw in labels.Distinct(StringComparer.OrdinalIgnoreCase))
            {
                string label = (raw ?? "").Trim();
                if (label.Length < 5) continue; // too short to be a deliberate export name
                if (GenericName.IsMatch(label)) continue;
                // Rejects labels made only of digits, underscores, hyphens and spaces, such as
                // "2024_01 03".
                if (label.All(ch => char.IsDigit(ch) || ch == '_' || ch == '-' || ch == ' ')) continue;
                // Extensions are tried in this order, with at most three index hits per name, and
                // the first bitmap returned wins.
                foreach (string e in exts)
                    foreach (string cand in MediaIndex.FindGlobal(label + e).Take(3))
                    {
                        double dur = VideoFrame.DurationSeconds(cand);
                        Bitmap bmp = null;
                        // Seek time is 10% of the duration capped at 2 s for videos longer than 4
                        // s: a 10 s export gives 1 s, a 60 s export 2 s, a 3 s export 0 s.
                        try { bmp = Media.LoadFrame(cand, dur > 4 ? Math.Min(2.0, dur * 0.1) : 0.0, ctx.MaxSize); } catch { }
                        if (bmp == null) bmp = Media.ShellThumbnail(cand, ctx.MaxSize);
                        if (bmp != null) { r.Image = bmp; r.ImageSource = "Exported video \"" + Path.GetFileName(cand) + "\" (same name as the " + (raw == seqName ? "sequence" : "project") + ")"; return; }
                    }
            }
        }

        // ---------- Parsing ----------

        static string Describe(Seq q)
        {
            // Builds "width×height · fps · duration", dropping size when Width is 0 and skipping
            // whichever Io helper returns null.
            var parts = new List<string>();
            if (q.Width > 0) parts.Add(q.Width + "×" + q.Height);
            string fr = Io.Fps(q.Fps);
            if (fr != null) parts.Add(fr);
            string dur = Io.Duration(q.Duration / TicksPerSecond);
            if (dur != null) parts.Add(dur);
            return string.Join(" · ", parts.ToArray());
        }

        /// <summary>
        /// Formats hh:mm:ss:ff from ticks: 2.4 s at 25 fps gives 00:00:02:10, since the fractional
        /// 0.4 s times 25 rounds to 10 frames; the frame field is 0 when fps is unknown.
        /// </summary>
        static string Timecode(long ticks, double fps)
        {
            double s = ticks / TicksPerSecond;
            int frames = fps > 0 ? (int)Math.Round((s - Math.Floor(s)) * fps) : 0;
            var t = TimeSpan.FromSeconds(Math.Floor(s));
            return string.Format("{0:00}:{1:00}:{2:00}:{3:00}", (int)t.TotalHours, t.Minutes, t.Seconds, frames);
        }

        /// <summary>
        /// Streams the XML instead of loading it, building XElements only for wanted depth-1
        /// objects that carry an ObjectID or ObjectUID.
        /// </summary>
        static Graph Parse(Stream s)
        {
            var g = new Graph();
            // Requires a seekable stream; the GZipStream is opened with leaveOpen set so the
            // caller's stream survives the using block.
            s.Position = 0;
            var settings = new XmlReaderSettings { IgnoreWhitespace = true, IgnoreComments = true, DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
            using (var gz = new GZipStream(s, CompressionMode.Decompress, true))
            using (var r = XmlReader.Create(gz, settings))
            {
                r.MoveToContent();
                // Steps from the root element to its first child; a root with no content yields an
                // empty Graph.
                if (!r.Read()) return g;
                while (!r.EOF)
                {
                    // Nested nodes are passed over here because their depth-1 ancestor was either
                    // skipped as a whole or already consumed by ReadFrom.
                    if (r.NodeType != XmlNodeType.Element || r.Depth != 1) { r.Read(); continue; }
                    string name = r.LocalName;
                    if (!Wanted.Contains(name) || (r.GetAttribute("ObjectID") == null && r.GetAttribute("ObjectUID") == null)) { r.Skip(); continue; }
                    // ReadFrom consumes the whole element and leaves the reader on the following
                    // node, so no Read is needed after it.
                    var el = (XElement)XNode.ReadFrom(r);
                    var oid = el.Attribute("ObjectID"); var uid = el.Attribute("ObjectUID");
                    if (oid != null) g.ById[oid.Value] = el;
                    if (uid != null) g.ByUid[uid.Value] = el;
                    if (name == "Sequence") g.Sequences.Add(el);
                    else if (name == "Project" && g.Project == null) g.Project = el;
                    else if (name == "Media")
                    {
                        // ActualMediaFilePath is preferred over FilePath when both exist.
                        string p = (string)el.Element("ActualMediaFilePath") ?? (string)el.Element("FilePath");
                        if (!string.IsNullOrEmpty(p)) { g.MediaCount++; g.MediaPaths.Add(p); }
                    }
                }
            }
            return g;
        }

        static Seq BuildSeq(Graph g, XElement e)
        {
            // Builds a Seq from a Sequence element, following references through the Graph;
            // missing parts leave fields at their defaults rather than failing.
            var q = new Seq { Name = (string)e.Element("Name") ?? "Sequence" };
            var uid = e.Attribute("ObjectUID"); q.Uid = uid == null ? null : uid.Value;
            var props = e.Element("Node") == null ? null : e.Element("Node").Element("Properties");
            // The playhead comes from MZ.EditLine in the sequence's Node/Properties; it stays 0
            // when absent or unparsable.
            long pl; if (props != null && long.TryParse((string)props.Element("MZ.EditLine"), out pl)) q.Playhead = pl;

            var groups = e.Element("TrackGroups");
            if (groups == null) return q;
            // The video track group is the one with VideoTrackType in <First>.
            foreach (var tg in groups.Elements("TrackGroup"))
            {
                if ((string)tg.Element("First") != VideoTrackType) continue;
                var vg = g.Ref(tg.Element("Second")); if (vg == null) continue;
                // Frame rate is read from the group itself or, failing that, from its inner
                // TrackGroup; at 25 fps the value would be 10160640000 ticks per frame.
                string fr = (string)vg.Element("FrameRate") ?? (vg.Element("TrackGroup") == null ? null : (string)vg.Element("TrackGroup").Element("FrameRate"));
                long ticks;
                if (long.TryParse(fr, out ticks) && ticks > 0) q.Fps = TicksPerSecond / ticks;
                string rect = (string)vg.Element("FrameRect");
                if (rect != null)
                {
                    var n = rect.Split(',');
                    // FrameRect must have four comma-separated parts, with the third and fourth as
                    // width and height: "0,0,1920,1080" gives 1920×1080.
                    int w, h; if (n.Length == 4 && int.TryParse(n[2], out w) && int.TryParse(n[3], out h)) { q.Width = w; q.Height = h; }
                }
                // When several video track groups exist, later ones overwrite Fps and size and add
                // their tracks to the same list.
                var tracksEl = vg.Element("TrackGroup") == null ? null : vg.Element("TrackGroup").Element("Tracks");
                if (tracksEl == null) continue;
                foreach (var item in tracksEl.Elements("Track"))
                {
                    var tw = g.Ref(item); if (tw == null) continue;
                    var track = new Track();
                    int idx; int.TryParse((string)item.Attribute("Index"), out idx); track.Index = idx;
                    var items = tw.Descendants("TrackItems").FirstOrDefault();
                    if (items != null)
                    {
                        foreach (var ti in items.Elements("TrackItem"))
                        {
                            var tiw = g.Ref(ti); if (tiw == null) continue;
                            // VideoClipTrackItem -> TrackItem (start/end) + SubClip -> Clip
                            var ct = tiw.Element("ClipTrackItem"); if (ct == null) continue;
                            var tii = ct.Element("TrackItem"); if (tii == null) continue;
                            var clipItem = new Item();
                            long s, en;
                            // Unparsable Start or End become 0, so such an item has an empty range
                            // and never matches in Resolve.
                            long.TryParse((string)tii.Element("Start"), out s); long.TryParse((string)tii.Element("End"), out en);
                            clipItem.Start = s; clipItem.End = en;
                            var sub = g.Ref(ct.Element("SubClip"));
                            clipItem.Clip = sub == null ? null : g.Ref(sub.Element("Clip"));
                            track.Items.Add(clipItem);
                            // Duration grows to the furthest clip end seen across all video
                            // tracks.
                            if (en > q.Duration) q.Duration = en;
                            var source = SourceOf(g, clipItem.Clip);
                            if (source != null && source.Name.LocalName == "VideoSequenceSource")
                            {
                                var nested = g.Ref(source.Descendants("Sequence").FirstOrDefault());
                                // Only the nesting sequence's UID is recorded; Resolve repeats the
                                // same lookup to recurse.
                                if (nested != null && nested.Attribute("ObjectUID") != null) q.Nests.Add(nested.Attribute("ObjectUID").Value);
                            }
                        }
                    }
                    q.Tracks.Add(track);
                }
            }
            return q;
        }

        /// <summary>The VideoMediaSource / VideoSequenceSource behind a clip.</summary>
        static XElement SourceOf(Graph g, XElement clip)
        {
            // Goes through the clip's inner Clip element to its Source reference; returns null at
            // any missing step.
            if (clip == null) return null;
            var inner = clip.Element("Clip");
            if (inner != null) return g.Ref(inner.Element("Source"));
            return null;
        }

        // ---------- Graph walking ----------

        static Seq PickMain(Graph g, List<Seq> seqs, Dictionary<string, Seq> byUid)
        {
            if (seqs.Count == 0) return null;
            // Any sequence used as a clip inside another is considered nested.
            var nested = new HashSet<string>(seqs.SelectMany(q => q.Nests));
            var open = new List<string>();
            var pgs = g.Project == null || g.Project.Element("Node") == null ? null : g.Project.Element("Node").Element("Properties");
            if (pgs != null)
                foreach (var p in pgs.Elements())
                    if (p.Name.LocalName.StartsWith("MZ.PrefixKey.OpenSequenceGuidList", StringComparison.Ordinal)) open.Add(p.Value.Trim());
            Func<IEnumerable<Seq>, Seq> longest = list => list.OrderByDescending(q => q.Duration).FirstOrDefault();
            var sequences = open.Where(byUid.ContainsKey).Select(u => byUid[u]).ToList();
            // Preference order: longest open top-level sequence, longest open sequence, longest
            // top-level or UID-less sequence, then longest of all; the last always succeeds
            // because seqs is non-empty here.
            return longest(sequences.Where(q => !nested.Contains(q.Uid))) ?? longest(sequences) ??
                   longest(seqs.Where(q => q.Uid == null || !nested.Contains(q.Uid))) ?? longest(seqs);
        }

        /// <summary>Top video track item under the given time -> the source media file and the time inside it. Nested sequences recurse.</summary>
        static FrameRef Resolve(Graph g, Dictionary<string, Seq> byUid, Seq seq, long t, int depth, MediaLocator loc, HashSet<string> bad)
        {
            // Recursion stops below nine levels, which also ends any chain of sequences nesting
            // each other in a loop.
            if (depth > 8) return null;
            // Upper tracks first, and the first item covering t wins, so a clip on a higher track
            // hides clips beneath it.
            foreach (var tr in seq.Tracks.OrderByDescending(x => x.Index))
            {
                foreach (var it in tr.Items)
                {
                    if (t < it.Start || t >= it.End || it.Clip == null) continue;
                    var clip = it.Clip.Element("Clip");
                    long inPoint = 0;
                    if (clip != null) long.TryParse((string)clip.Element("InPoint"), out inPoint);
                    // Source time is the clip's in point plus how far t is into the item: an in
                    // point of 2 s with the item starting at 10 s and t at 13 s gives 5 s into the
                    // source.
                    long src = inPoint + (t - it.Start);
                    var src2 = SourceOf(g, it.Clip); if (src2 == null) continue;
                    if (src2.Name.LocalName == "VideoSequenceSource")
                    {
                        var nested = g.Ref(src2.Descendants("Sequence").FirstOrDefault()); Seq nseq;
                        if (nested == null || nested.Attribute("ObjectUID") == null || !byUid.TryGetValue(nested.Attribute("ObjectUID").Value, out nseq)) continue;
                        // The source time becomes the timeline time inside the nested sequence; if
                        // nothing there resolves, lower items are still tried.
                        var deeper = Resolve(g, byUid, nseq, src, depth + 1, loc, bad);
                        if (deeper != null) return deeper;
                        continue;
                    }
                    var media = g.Ref(src2.Descendants("Media").FirstOrDefault()); if (media == null) continue;
                    string mp = (string)media.Element("ActualMediaFilePath") ?? (string)media.Element("FilePath");
                    // Media with a format Media.IsSupported rejects is skipped entirely, so it
                    // never reaches the undecodable list.
                    if (string.IsNullOrEmpty(mp) || !Media.IsSupported(mp)) continue;
                    long dur; long.TryParse((string)src2.Element("OriginalDuration"), out dur);
                    // OriginalDuration is converted from ticks to seconds and passed with the
                    // recorded and relative paths to the locator.
                    string path = loc.Locate(mp, (string)media.Element("RelativePath"), dur / TicksPerSecond);
                    // Paths that already failed to decode are skipped so repeated calls move on to
                    // other candidates.
                    if (path == null || bad.Contains(path)) continue;
                    return new FrameRef
                    {
                        Path = path,
                        Seconds = Math.Max(0, src / TicksPerSecond),
                        ClipName = Path.GetFileName(path),
                        SequenceName = seq.Name,
                        Relinked = !string.Equals(path, mp, StringComparison.OrdinalIgnoreCase)
                    };
                }
            }
            return null;
        }
    }
}
