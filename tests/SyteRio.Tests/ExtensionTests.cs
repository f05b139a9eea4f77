/*
 * Builds sample .prproj, .indd and .mogrt files and checks what Peek reports for each. It also
 * checks that the shell thumbnail handler gives a bitmap of the asked size, and only while the
 * trial lasts. Png supplies the image inside every sample. The backfill tests share Project, since
 * they need a project whose frame can be rendered.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Microsoft.Win32;
using Xunit;

namespace SyteRio.Tests {
    public class ExtensionTests {
        /// <summary>
        /// A w×h PNG with a navy background and an orange ellipse filling it, returned as bytes.
        /// </summary>
        internal static byte[] Png(int w, int h) {
            using (var b = new Bitmap(w, h))
            using (var m = new MemoryStream()) {
                using (Graphics g = Graphics.FromImage(b)) { g.Clear(Color.Navy); g.FillEllipse(Brushes.Orange, 0, 0, w, h); }
                b.Save(m, ImageFormat.Png);
                return m.ToArray();
            }
        }

        // A sequence "Cut" (1920x1080, 25 fps, playhead at 2 s) whose one clip, 0-4 s, is the media file.
        internal static void Project(string path, string media) {
            // The numbers share one unit in which a second is 254016000000. The playhead
            // 508032000000 is 2 s, a frame of 10160640000 gives 25 fps, and the clip end
            // 1016064000000 is 4 s. ObjectRef links to ObjectID and ObjectURef to ObjectUID. The
            // chain runs sequence, track group, track, track item, subclip, clip, media source,
            // media.
            CleanupTests.Prproj(path,
                "<Sequence ObjectUID=\"s1\"><Name>Cut</Name><Node><Properties><MZ.EditLine>508032000000</MZ.EditLine></Properties></Node>" +
                "<TrackGroups><TrackGroup><First>228cda18-3625-4d2d-951e-348879e4ed93</First><Second ObjectRef=\"2\"/></TrackGroup></TrackGroups></Sequence>" +
                "<VideoTrackGroup ObjectID=\"2\"><FrameRect>0,0,1920,1080</FrameRect><TrackGroup><FrameRate>10160640000</FrameRate>" +
                "<Tracks><Track Index=\"0\" ObjectURef=\"t1\"/></Tracks></TrackGroup></VideoTrackGroup>" +
                "<VideoClipTrack ObjectUID=\"t1\"><ClipTrack><TrackItems><TrackItem ObjectRef=\"3\"/></TrackItems></ClipTrack></VideoClipTrack>" +
                "<VideoClipTrackItem ObjectID=\"3\"><ClipTrackItem><TrackItem><Start>0</Start><End>1016064000000</End></TrackItem>" +
                "<SubClip ObjectRef=\"4\"/></ClipTrackItem></VideoClipTrackItem>" +
                "<SubClip ObjectID=\"4\"><Clip ObjectRef=\"5\"/></SubClip>" +
                "<VideoClip ObjectID=\"5\"><Clip><Source ObjectRef=\"6\"/></Clip></VideoClip>" +
                "<VideoMediaSource ObjectID=\"6\"><MediaSource><Media ObjectURef=\"m1\"/></MediaSource></VideoMediaSource>" +
                "<Media ObjectUID=\"m1\"><FilePath>" + media + "</FilePath></Media>");
        }

        static void Indd(string path) {
            // An XMP packet carrying the creator tool, the page count, one font and a base64 PNG
            // thumbnail.
            string xmp = "<x:xmpmeta xmlns:x=\"adobe:ns:meta/\"><xmp:CreatorTool>Adobe InDesign 19.0</xmp:CreatorTool><xmpTPg:NPages>3</xmpTPg:NPages>" +
                "<stFnt:fontName>Inter</stFnt:fontName><xmpGImg:image>" + Convert.ToBase64String(Png(640, 360)) + "</xmpGImg:image></x:xmpmeta>";
            // The packet starts after 64 zero bytes, not at the start of the file.
            File.WriteAllBytes(path, new byte[64].Concat(Encoding.UTF8.GetBytes(xmp)).ToArray());
        }

        static void Mogrt(string path) {
            // A zip holding definition.json (name, authorApp "aefx", two controls with en_US
            // labels) and a 320×180 thumb.png.
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create)) {
                using (var w = new StreamWriter(zip.CreateEntry("definition.json").Open()))
                    w.Write("{\"capsuleName\":\"Lower third\",\"authorApp\":\"aefx\",\"clientControls\":[" +
                        "{\"uiName\":{\"strDB\":[{\"localeString\":\"en_US\",\"str\":\"Name\"}]}},{\"uiName\":{\"strDB\":[{\"localeString\":\"en_US\",\"str\":\"Title\"}]}}]}");
                using (Stream s = zip.CreateEntry("thumb.png").Open()) { byte[] png = Png(320, 180); s.Write(png, 0, png.Length); }
            }
        }

        static PeekResult Peek(string path) {
            using (var fs = File.OpenRead(path))
                return SyteRio.Peek.Load(new PeekContext { Stream = fs, Name = Path.GetFileName(path), FullPath = path, MaxSize = 256 });
        }

        /// <summary>
        /// Gives the value of the first detail whose key matches.
        /// </summary>
        static string Detail(PeekResult r, string key) { return r.Details.FirstOrDefault(kv => kv.Key == key).Value; }

        [Fact]
        public void Peek_hands_each_kind_of_file_to_its_reader() {
            string dir = Path.Combine(Path.GetTempPath(), "iris-peek-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try {
                File.WriteAllBytes(Path.Combine(dir, "clip.png"), Png(640, 360));
                Project(Path.Combine(dir, "Edit.prproj"), Path.Combine(dir, "clip.png"));
                Indd(Path.Combine(dir, "Brochure.indd"));
                Mogrt(Path.Combine(dir, "Lower third.mogrt"));
                File.WriteAllText(Path.Combine(dir, "Plain.ai"), "%PDF-1.4 no packet");

                using (PeekResult r = Peek(Path.Combine(dir, "Edit.prproj"))) {
                    Assert.Equal("Premiere Pro", r.AppName);
                    // The duration 0:04 is the end of the sequence's only clip, and the 2 s
                    // playhead shows as 00:00:02:00.
                    Assert.Equal("Cut  ·  1920×1080 · 25 fps · 0:04", Detail(r, "Sequence"));
                    Assert.Equal("00:00:02:00", Detail(r, "Playhead"));
                    Assert.Equal(256, r.Image.Width);   // the clip under the playhead, fitted
                }
                using (PeekResult r = Peek(Path.Combine(dir, "Brochure.indd"))) {
                    Assert.Equal("InDesign", r.AppName);
                    Assert.Equal("Adobe InDesign 19.0", Detail(r, "Created with"));
                    Assert.Equal("3", Detail(r, "Pages"));
                    Assert.Equal(new[] { "Inter" }, r.Items);
                    Assert.NotNull(r.Image);
                }
                using (PeekResult r = Peek(Path.Combine(dir, "Lower third.mogrt"))) {
                    Assert.Equal("Motion Graphics template", r.AppName);
                    Assert.Equal("After Effects", Detail(r, "Made in"));
                    Assert.Equal(new[] { "Name", "Title" }, r.Items);
                    Assert.NotNull(r.Image);
                }
                // Neither a metadata packet nor a thumbnail: the generic reader has nothing to show.
                Assert.Null(Peek(Path.Combine(dir, "Plain.ai")));
            } finally {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void The_thumbnail_comes_at_the_asked_size_and_not_after_the_trial() {
            Scratch.Clear();
            string file = Path.Combine(Path.GetTempPath(), "iris-thumb-" + Guid.NewGuid().ToString("N") + ".indd");
            Indd(file);
            try {
                IntPtr hbmp; WTS_ALPHATYPE alpha;
                // The handler is reached through the two shell interfaces IInitializeWithFile and
                // IThumbnailProvider.
                object handler = new PreviewHandler();
                // In these COM-style calls, 0 is S_OK, and the handler must be given the file path
                // before the thumbnail is asked for.
                Assert.Equal(0, ((IInitializeWithFile)handler).Initialize(file, 0));
                Assert.Equal(0, ((IThumbnailProvider)handler).GetThumbnail(128, out hbmp, out alpha));
                // Asked for 128, the 640×360 image scales to 128×72 and keeps its shape; the
                // HBITMAP is freed afterwards.
                using (Bitmap b = Image.FromHbitmap(hbmp)) Assert.Equal(new Size(128, 72), b.Size);
                Native.DeleteObject(hbmp);

                using (RegistryKey k = Registry.CurrentUser.CreateSubKey("Software\\Iris"))
                    k.SetValue("TrialStart", DateTime.Today.AddDays(-20).ToString("yyyy-MM-dd"));
                handler = new PreviewHandler();
                ((IInitializeWithFile)handler).Initialize(file, 0);
                Assert.NotEqual(0, ((IThumbnailProvider)handler).GetThumbnail(128, out hbmp, out alpha));
                Assert.Equal(IntPtr.Zero, hbmp);
            } finally {
                File.Delete(file);
            }
        }
    }
}
