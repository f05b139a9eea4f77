/*
 * Writes small .prproj and .aep project files by hand. It checks that the cleanup form's scan
 * ticks only the empty projects and the leftover temp save, each with its reason. The backfill and
 * peek tests also use Prproj to build projects.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using SyteRio.App;
using Xunit;

namespace SyteRio.Tests {
    public class CleanupTests {
        /// <summary>
        /// A .prproj is gzip-compressed UTF-8 XML. With no objects after the root Project element,
        /// it counts as empty.
        /// </summary>
        internal static void Prproj(string path, string objects) {
            using (var f = File.Create(path))
            using (var gz = new GZipStream(f, CompressionMode.Compress))
            using (var w = new StreamWriter(gz, Encoding.UTF8))
                w.Write("<?xml version=\"1.0\"?><PremiereData Version=\"3\"><Project ObjectID=\"1\"/>" + objects + "</PremiereData>");
        }

        /// <summary>
        /// A chunk is a 4-character ASCII id, a 4-byte big-endian length, the data, then one zero
        /// pad byte when the length is odd. For example, Chunk("Utf8", "Main") is 8 + 4 = 12 bytes.
        /// </summary>
        static byte[] Chunk(string id, byte[] data) {
            var b = new byte[8 + data.Length + (data.Length & 1)];
            Encoding.ASCII.GetBytes(id).CopyTo(b, 0);
            b[4] = (byte)(data.Length >> 24); b[5] = (byte)(data.Length >> 16); b[6] = (byte)(data.Length >> 8); b[7] = (byte)data.Length;
            data.CopyTo(b, 8);
            return b;
        }
        /// <summary>
        /// A LIST chunk's data is its 4-character type followed by the child chunks.
        /// </summary>
        static byte[] List(string type, params byte[][] kids) { return Chunk("LIST", Encoding.ASCII.GetBytes(type).Concat(kids.SelectMany(k => k)).ToArray()); }

        // A RIFX project: a root folder holding one item of the given type (4 composition, 1 folder).
        static void Aep(string path, int itemType) {
            // The second byte of idta holds the item type, and Utf8 holds the item name.
            byte[] item = List("Item", Chunk("idta", new byte[] { 0, (byte)itemType, 0, 0 }), Chunk("Utf8", Encoding.UTF8.GetBytes("Main")));
            byte[] body = Encoding.ASCII.GetBytes("Egg!").Concat(Chunk("head", new byte[4])).Concat(List("Fold", item)).ToArray();
            byte[] riff = Chunk("RIFX", body);
            File.WriteAllBytes(path, riff);
        }

        [Fact]
        public void Scan_offers_the_empty_projects_and_the_temp_save_and_nothing_else() {
            string dir = Path.Combine(Path.GetTempPath(), "iris-cleanup-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "Old"));
            try {
                Prproj(Path.Combine(dir, "Edit.prproj"), "<Sequence ObjectUID=\"s1\"><Name>Cut</Name></Sequence>");
                Prproj(Path.Combine(dir, "Old", "Media.prproj"), "<Media ObjectUID=\"m1\"><FilePath>C:\\clip.mov</FilePath></Media>");
                // This file sits in a subfolder, so the scan must look below the chosen folder to
                // offer it.
                Prproj(Path.Combine(dir, "Old", "Untitled.prproj"), "");
                Aep(Path.Combine(dir, "Promo.aep"), 4);
                Aep(Path.Combine(dir, "Folders only.aep"), 1);
                File.WriteAllBytes(Path.Combine(dir, "~Promo.aep"), new byte[16]);
                File.WriteAllText(Path.Combine(dir, "notes.txt"), "not a project");

                using (var form = new CleanupForm(dir)) {
                    form.Show();
                    FileList list = form.Controls.OfType<FileList>().Single();
                    var sw = Stopwatch.StartNew();
                    GlowButton choose = form.Controls.OfType<GlowButton>().First(b => b.Text.StartsWith("Choose"));
                    // The scan is over when the folder button is enabled again.
                    do { Application.DoEvents(); System.Threading.Thread.Sleep(20); }
                    while ((!choose.Enabled || list.Count == 0) && sw.ElapsedMilliseconds < 20000);
                    Application.DoEvents();
                    // An ordinal sort makes scan order irrelevant: "F" < "U" < "~" by code, which
                    // gives the expected order.
                    var found = list.Ticked().Select(i => i.Name + ": " + i.Why).OrderBy(s => s, StringComparer.Ordinal).ToList();
                    Assert.Equal(new[] {
                        "Folders only.aep: No compositions, no footage",
                        "Untitled.prproj: No sequences, no media",
                        "~Promo.aep: Unfinished save left by After Effects" }, found);
                }
            } finally {
                Directory.Delete(dir, true);
            }
        }
    }
}
