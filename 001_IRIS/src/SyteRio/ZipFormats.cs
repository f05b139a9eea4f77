/*
 * Opens a ZIP package on the caller's stream and chooses a reader from the entries it contains:
 * definition.json means a template, a manifest plus artwork/ entries means a design document, and
 * anything else gets a generic summary. Each reader fills a PeekResult with detail rows, an item
 * list and an image taken from named or best-guess entries. JSON entries are parsed by
 * JavaScriptSerializer into nested dictionaries and arrays, which the Str, Arr and Localized
 * helpers walk. Entries above fixed size caps are skipped.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Web.Script.Serialization;

namespace SyteRio
{
    /// <summary>
    /// The ZIP-based Adobe formats. Motion Graphics templates are the interesting
    /// case: the whole project sits inside the package as an .aep and a
    /// definition.json, so we can list the template's editable controls
    /// without running After Effects. XD documents have their own manifest.
    /// </summary>
    public static class ZipFormats
    {
        public static PeekResult Load(PeekContext ctx)
        {
            // leaveOpen is true, so disposing the archive leaves ctx.Stream open for the caller.
            using (ZipArchive zip = new ZipArchive(ctx.Stream, ZipArchiveMode.Read, true))
            {
                // The checks run in order, so a package holding both definition.json and a
                // manifest is read as a template.
                if (zip.GetEntry("definition.json") != null) return Mogrt(ctx, zip);
                if (zip.GetEntry("manifest") != null && zip.Entries.Any(e => e.FullName.StartsWith("artwork/", StringComparison.Ordinal)))
                    return Xd(ctx, zip);
                return Generic(ctx, zip);
            }
        }

        private static PeekResult Mogrt(PeekContext ctx, ZipArchive zip)
        {
            PeekResult r = new PeekResult
            {
                AppName = "Motion Graphics template",
                AppCode = "Mg",
                Accent  = Color.FromArgb(0xEA, 0x77, 0xFF),
                Title   = ctx.Name,
                ItemsLabel = "Editable controls",
            };

            // All the parsing shares one try, so a failure part-way logs the error and keeps the
            // rows already added.
            try
            {
                object definition = ReadJson(zip.GetEntry("definition.json"));
                Dictionary<string, object> def = definition as Dictionary<string, object>;
                if (def != null)
                {
                    // The localized name comes first, and the plain capsuleName is the fallback.
                    string name = Localized(def, "capsuleNameLocalized") ?? Str(def, "capsuleName");
                    r.Subtitle = name;
                    string app = Str(def, "authorApp");
                    r.Add("Template", name);
                    // Two known codes are mapped to names; any other value is shown as it is, and
                    // null passes through.
                    r.Add("Made in", app == "aefx" ? "After Effects" : app == "ppro" ? "Premiere Pro" : app);

                    // Arr returns null for anything that is not an array, so a malformed
                    // clientControls adds no row.
                    var controls = def.ContainsKey("clientControls") ? Arr(def["clientControls"]) : null;
                    if (controls != null)
                    {
                        // The count includes controls without a label, so it can exceed the number
                        // of listed items.
                        r.Add("Controls", controls.Count().ToString());
                        // OfType skips elements that are not JSON objects.
                        foreach (Dictionary<string, object> c in controls.OfType<Dictionary<string, object>>())
                        {
                            string label = Localized(c, "uiName");
                            if (!string.IsNullOrEmpty(label)) r.Items.Add(label);
                        }
                    }

                    var fonts = new List<string>();
                    CollectFonts(def.ContainsKey("usedFontsLocalized") ? def["usedFontsLocalized"] : null, fonts);
                    // Names are deduplicated first, then at most 8 are joined into one row.
                    if (fonts.Count > 0) r.Add("Fonts", string.Join(", ", fonts.Distinct().Take(8).ToArray()));
                }
            }
            catch (Exception ex) { Log.Error("Mogrt definition", ex); }

            // The project is a real After Effects file — reuse the AE reader on it.
            try
            {
                ZipArchiveEntry p = zip.GetEntry("project.aegraphic");
                // The nested package must be under 256 MB (268,435,456 bytes) uncompressed.
                if (p != null && p.Length < (256L << 20))
                {
                    using (MemoryStream mem = new MemoryStream())
                    {
                        // The entry is copied into a MemoryStream, which can seek, unlike the
                        // entry's decompression stream.
                        using (Stream s = p.Open()) s.CopyTo(mem);
                        mem.Position = 0;
                        using (ZipArchive inner = new ZipArchive(mem, ZipArchiveMode.Read, true))
                        {
                            // Takes the first entry anywhere in the inner archive whose name ends
                            // in .aep, ignoring case.
                            ZipArchiveEntry aep = inner.Entries.FirstOrDefault(e => e.Name.EndsWith(".aep", StringComparison.OrdinalIgnoreCase));
                            if (aep != null)
                            {
                                using (MemoryStream aepMem = new MemoryStream())
                                {
                                    using (Stream s = aep.Open()) s.CopyTo(aepMem);
                                    aepMem.Position = 0;
                                    // Only the Aep reader's "Main comp" row is kept, relabelled
                                    // "Comp"; the inner result is disposed afterwards.
                                    using (PeekResult ae = Aep.Load(new PeekContext { Stream = aepMem, Name = aep.Name, MaxSize = 16 }))
                                    foreach (KeyValuePair<string, string> kv in ae.Details)
                                        if (kv.Key == "Main comp") r.Add("Comp", kv.Value);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex) { Log.Error("Mogrt inner project", ex); }

            r.Add("File size", Io.Pretty(ctx.Stream.Length));
            // Candidate names are tried in order, and the first one that decodes wins.
            r.Image = BestImage(zip, "thumb.png", "thumb.jpg", "preview.png", "poster.png");
            if (r.Image != null) r.ImageSource = "Poster frame stored in the template";
            return r;
        }

        private static PeekResult Xd(PeekContext ctx, ZipArchive zip)
        {
            PeekResult r = new PeekResult
            {
                AppName = "XD",
                AppCode = "Xd",
                Accent  = Color.FromArgb(0xFF, 0x61, 0xF6),
                Title   = ctx.Name,
                ItemsLabel = "Artboards",
            };

            try
            {
                Dictionary<string, object> manifest = ReadJson(zip.GetEntry("manifest")) as Dictionary<string, object>;
                if (manifest != null) CollectArtboards(manifest, r.Items, 0);
            }
            catch (Exception ex) { Log.Error("Xd manifest", ex); }

            if (r.Items.Count > 0) r.Add("Artboards", r.Items.Count.ToString());
            r.Add("File size", Io.Pretty(ctx.Stream.Length));
            r.Image = BestImage(zip, "preview.png", "thumbnail.png");
            if (r.Image != null) r.ImageSource = "Preview stored in the document";
            return r;
        }

        private static PeekResult Generic(PeekContext ctx, ZipArchive zip)
        {
            PeekResult r = new PeekResult { AppName = "Adobe package", AppCode = "Zp", Title = ctx.Name };
            // Chooses the largest png/jpg/jpeg entry whose name contains thumb, preview or poster.
            // Example: thumb.png at 20 KB and preview_big.jpg at 300 KB give preview_big.jpg.
            List<ZipArchiveEntry> thumb = zip.Entries
                .Where(e => { string n = e.Name.ToLowerInvariant(); return (n.EndsWith(".png") || n.EndsWith(".jpg") || n.EndsWith(".jpeg")) && (n.Contains("thumb") || n.Contains("preview") || n.Contains("poster")); })
                .OrderByDescending(e => e.Length).ToList();
            // Only the largest candidate is tried; a smaller one is never used as a fallback.
            if (thumb.Count > 0) r.Image = Decode(thumb[0]);
            r.Add("Entries", zip.Entries.Count.ToString());
            r.Add("File size", Io.Pretty(ctx.Stream.Length));
            return r;
        }

        private static Bitmap BestImage(ZipArchive zip, params string[] names)
        {
            foreach (string n in names)
            {
                ZipArchiveEntry e = zip.GetEntry(n);
                // Missing and zero-length entries are skipped without being opened.
                if (e == null || e.Length <= 0) continue;
                Bitmap b = Decode(e);
                if (b != null) return b;
            }
            return null;
        }

        private static Bitmap Decode(ZipArchiveEntry e)
        {
            // Entries over 128 MB (134,217,728 bytes) uncompressed are not read.
            if (e.Length > 128 * 1024 * 1024) return null;
            using (MemoryStream m = new MemoryStream())
            {
                using (Stream s = e.Open()) s.CopyTo(m);
                return Img.FromBytes(m.ToArray());
            }
        }

        public static object ReadJson(ZipArchiveEntry e)
        {
            // A missing entry or one over 64 MB yields null, so a caller's "as Dictionary" cast
            // also gives null.
            if (e == null || e.Length > 64 * 1024 * 1024) return null;
            using (StreamReader r = new StreamReader(e.Open(), Encoding.UTF8))
            {
                // MaxJsonLength lifts the serializer's default size limit, and RecursionLimit
                // allows nesting up to 256 levels.
                JavaScriptSerializer js = new JavaScriptSerializer { MaxJsonLength = int.MaxValue, RecursionLimit = 256 };
                return js.DeserializeObject(r.ReadToEnd());
            }
        }

        private static IEnumerable<object> Arr(object o)
        {
            // Accepts either object[] or ArrayList and returns null for anything else, which lets
            // callers tell "not an array" apart from an empty one.
            object[] a = o as object[];
            if (a != null) return a;
            System.Collections.ArrayList list = o as System.Collections.ArrayList;
            return list == null ? null : list.Cast<object>();
        }

        private static string Str(Dictionary<string, object> d, string k)
        {
            // Any non-null value is turned into text, so numbers and booleans come back as
            // strings.
            object v; return d.TryGetValue(k, out v) && v != null ? v.ToString() : null;
        }

        /// <summary>
        /// Most human-readable strings inside a .mogrt are dictionaries of
        /// { locale, value } pairs. Prefer English, otherwise first available.
        /// </summary>
        private static string Localized(Dictionary<string, object> d, string k)
        {
            // Example: strDB [{localeString "fr_FR", str "Titre"}, {localeString "en_US", str
            // "Title"}] gives "Title"; without the en_US entry it gives "Titre". Empty strings are
            // skipped.
            object v;
            if (!d.TryGetValue(k, out v)) return null;
            Dictionary<string, object> obj = v as Dictionary<string, object>;
            var db = obj != null && obj.ContainsKey("strDB") ? Arr(obj["strDB"]) : null;
            if (db == null) return null;
            string fallback = null;
            foreach (Dictionary<string, object> e in db.OfType<Dictionary<string, object>>())
            {
                string s = Str(e, "str");
                if (string.IsNullOrEmpty(s)) continue;
                if (Str(e, "localeString") == "en_US") return s;
                if (fallback == null) fallback = s;
            }
            return fallback;
        }

        private static void CollectFonts(object node, List<string> into)
        {
            // Walks any JSON tree depth-first and collects string values under three font keys; a
            // matching key whose value is not a string is searched further down instead.
            var d = node as Dictionary<string, object>;
            if (d != null)
            {
                foreach (KeyValuePair<string, object> kv in d)
                {
                    if ((kv.Key == "fontName" || kv.Key == "postscriptName" || kv.Key == "fontPostScriptName") && kv.Value is string)
                    { into.Add((string)kv.Value); continue; }
                    CollectFonts(kv.Value, into);
                }
                return;
            }
            var a = Arr(node);
            if (a != null) foreach (object o in a) CollectFonts(o, into);
        }

        private static void CollectArtboards(Dictionary<string, object> node, List<string> into, int depth)
        {
            // Depths 0 to 6 are visited, so at most seven levels below the manifest root are
            // searched.
            if (depth > 6) return;
            object children;
            if (!node.TryGetValue("children", out children)) return;
            foreach (Dictionary<string, object> c in (Arr(children) ?? new object[0]).OfType<Dictionary<string, object>>())
            {
                string path = Str(c, "path") ?? "";
                // Keeps children whose path starts with "artboard-", falling back to the path when
                // there is no name, and stops adding at 500 items.
                if (path.StartsWith("artboard-", StringComparison.Ordinal) && into.Count < 500)
                    into.Add(Str(c, "name") ?? path);
                // Every child is searched further, not only artboards, and the walk goes on even
                // after the 500-item cap.
                CollectArtboards(c, into, depth + 1);
            }
        }
    }
}
