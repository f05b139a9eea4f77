// Stand-in for PdfSharp.Xps (the XPS to PDF converter ReportHelper calls), which no registry
// serves. XpsDocument.Open reads an XPS package (a zip of fixed documents and pages) and keeps the
// text runs (Glyphs) of each page with their place and size; XpsConverter.Convert writes them into
// PDF pages with the served PDFsharp. Images, paths and the package's own fonts are not carried
// over: the text is set in a font of the system.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;

namespace PdfSharp.Xps.XpsModel
{
    public class XpsDocument
    {
        internal class TextRun
        {
            public double X, Y, Size;
            public string Text;
        }

        internal class Page
        {
            public double Width = 816, Height = 1056;
            public readonly List<TextRun> Runs = new List<TextRun>();
        }

        /// <summary>The fixed documents of the sequence, each a list of pages.</summary>
        internal readonly List<List<Page>> Documents = new List<List<Page>>();

        public static XpsDocument Open(Stream stream)
        {
            var doc = new XpsDocument();
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Read, true))
            {
                var parts = zip.Entries.ToDictionary(e => e.FullName.TrimStart('/'), e => e, StringComparer.OrdinalIgnoreCase);
                Func<string, XDocument> load = name =>
                {
                    using (var s = parts[name].Open())
                        return XDocument.Load(s);
                };
                string seq = parts.Keys.FirstOrDefault(k => k.EndsWith(".fdseq", StringComparison.OrdinalIgnoreCase));
                IEnumerable<string> fdocs = seq == null
                    ? parts.Keys.Where(k => k.EndsWith(".fdoc", StringComparison.OrdinalIgnoreCase)).OrderBy(k => k)
                    : Sources(load(seq), "DocumentReference", seq);
                foreach (string fdoc in fdocs)
                {
                    var pages = new List<Page>();
                    foreach (string fpage in Sources(load(fdoc), "PageContent", fdoc))
                        pages.Add(ReadPage(load(fpage).Root));
                    doc.Documents.Add(pages);
                }
            }
            return doc;
        }

        /// <summary>The parts the elements named local point to, relative to the part from.</summary>
        private static IEnumerable<string> Sources(XDocument x, string local, string from)
        {
            string dir = from.Contains("/") ? from.Substring(0, from.LastIndexOf('/') + 1) : "";
            return x.Descendants().Where(e => e.Name.LocalName == local)
                .Select(e => (string)e.Attribute("Source"))
                .Where(s => s != null)
                .Select(s => Uri.UnescapeDataString(s.StartsWith("/") ? s.Substring(1) : dir + s));
        }

        private static Page ReadPage(XElement root)
        {
            var page = new Page();
            page.Width = Num(root, "Width", page.Width);
            page.Height = Num(root, "Height", page.Height);
            Walk(root, new[] { 1.0, 0, 0, 1, 0, 0 }, page);
            return page;
        }

        /// <summary>Follows the elements down, composing their RenderTransform matrices.</summary>
        private static void Walk(XElement e, double[] m, Page page)
        {
            string own = (string)e.Attribute("RenderTransform")
                ?? (string)e.Elements().Where(c => c.Name.LocalName.EndsWith(".RenderTransform"))
                    .SelectMany(c => c.Elements()).Select(t => t.Attribute("Matrix")).FirstOrDefault();
            if (own != null)
            {
                double[] t = own.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
                if (t.Length == 6)
                    m = new[] { t[0] * m[0] + t[1] * m[2], t[0] * m[1] + t[1] * m[3], t[2] * m[0] + t[3] * m[2],
                        t[2] * m[1] + t[3] * m[3], t[4] * m[0] + t[5] * m[2] + m[4], t[4] * m[1] + t[5] * m[3] + m[5] };
            }
            if (e.Name.LocalName == "Glyphs")
            {
                string text = (string)e.Attribute("UnicodeString") ?? "";
                if (text.StartsWith("{}"))
                    text = text.Substring(2);
                double x = Num(e, "OriginX", 0), y = Num(e, "OriginY", 0);
                if (text.Length > 0)
                    page.Runs.Add(new TextRun
                    {
                        X = m[0] * x + m[2] * y + m[4],
                        Y = m[1] * x + m[3] * y + m[5],
                        Size = Num(e, "FontRenderingEmSize", 12) * Math.Sqrt(Math.Abs(m[0] * m[3] - m[1] * m[2])),
                        Text = text
                    });
            }
            foreach (XElement c in e.Elements())
                Walk(c, m, page);
        }

        private static double Num(XElement e, string name, double dflt)
        {
            string v = (string)e.Attribute(name);
            return v != null && double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : dflt;
        }
    }
}
