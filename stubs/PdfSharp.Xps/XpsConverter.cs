// Stand-in for PdfSharp.Xps.XpsConverter (see XpsDocument.cs): each fixed page of the chosen
// document becomes a PDF page of the same size with its text runs, through the served PDFsharp.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using PdfSharp.Xps.XpsModel;

namespace PdfSharp.Xps
{
    public static class XpsConverter
    {
        static XpsConverter()
        {
            if (GlobalFontSettings.FontResolver == null)
                GlobalFontSettings.FontResolver = new SystemFontResolver();
        }

        public static void Convert(XpsDocument xpsDocument, string pdfFilename, int docIndex)
        {
            using (var pdf = new PdfDocument())
            {
                foreach (XpsDocument.Page page in xpsDocument.Documents[docIndex])
                {
                    PdfPage p = pdf.AddPage();
                    // XPS measures in 1/96 inch, PDF in points (1/72 inch).
                    p.Width = XUnit.FromPoint(page.Width * 0.75);
                    p.Height = XUnit.FromPoint(page.Height * 0.75);
                    using (XGraphics g = XGraphics.FromPdfPage(p))
                    {
                        g.ScaleTransform(0.75);
                        foreach (XpsDocument.TextRun r in page.Runs)
                        {
                            var font = new XFont("Times New Roman", r.Size, XFontStyleEx.Regular, new XPdfFontOptions(PdfFontEncoding.Unicode));
                            g.DrawString(r.Text, font, XBrushes.Black, r.X, r.Y, XStringFormats.BaseLineLeft);
                        }
                    }
                }
                pdf.Save(pdfFilename);
            }
        }

        /// <summary>
        /// Finds a TrueType file of the system for a family: the file named like it, else one with
        /// Cyrillic letters that most systems have, else any.
        /// </summary>
        private class SystemFontResolver : IFontResolver
        {
            private static readonly string[] Fallbacks = { "times", "arial", "dejavuserif", "dejavusans", "liberationserif-regular", "liberationsans-regular" };
            private List<string> files;

            public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
            {
                if (files == null)
                    files = new[] { Environment.GetFolderPath(Environment.SpecialFolder.Fonts), "/usr/share/fonts", "/usr/local/share/fonts" }
                        .Where(d => d.Length > 0 && Directory.Exists(d))
                        .SelectMany(d => Directory.GetFiles(d, "*.ttf", SearchOption.AllDirectories)).ToList();
                Func<string, string> key = s => Path.GetFileNameWithoutExtension(s).Replace(" ", "").ToLowerInvariant();
                string want = familyName.Replace(" ", "").ToLowerInvariant();
                string file = files.FirstOrDefault(f => key(f) == want)
                    ?? Fallbacks.Select(n => files.FirstOrDefault(f => key(f) == n)).FirstOrDefault(f => f != null)
                    ?? files.FirstOrDefault();
                return file == null ? null : new FontResolverInfo(file);
            }

            public byte[] GetFont(string faceName)
            {
                return File.ReadAllBytes(faceName);
            }
        }
    }
}
