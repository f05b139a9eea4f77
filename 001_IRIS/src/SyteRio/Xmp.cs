/*
 * Finds an embedded XMP packet in a seekable stream and turns it into a preview result. Scan walks
 * the stream in 4 MB windows for the packet's opening tag, ReadPacket reads forward to the closing
 * tag, and LargestThumb decodes the biggest base64 image inside the packet. Fill passes that image
 * to Img and the packet text to Describe, which pulls out properties with regular expressions.
 * Scan and ReadPacket move the stream's Position freely, so callers must not rely on where it ends
 * up.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SyteRio
{
    /// <summary>
    /// XMP metadata packets — Adobe's metadata standard. Many Adobe applications
    /// write one as a plain-text packet inside the file; it is found by scanning
    /// the stream for the packet's start tag.
    /// </summary>
    public static class Xmp
    {
        public static PeekResult LoadInDesign(PeekContext ctx)
        {
            PeekResult r = new PeekResult
            {
                AppName = "InDesign",
                AppCode = "Id",
                Accent  = Color.FromArgb(0xFF, 0x33, 0x66),
                Title   = ctx.Name,
                ItemsLabel = "Fonts",
            };
            // Scans at most the first 512 MB (512L << 20 = 536,870,912 bytes).
            Fill(ctx, r, 512L << 20);
            // ImageSource is set only when Fill managed to decode a thumbnail.
            r.ImageSource = r.Image == null ? null : "Page preview stored in the document";
            return r;
        }

        public static PeekResult LoadGeneric(PeekContext ctx)
        {
            PeekResult r = new PeekResult { Title = ctx.Name, ItemsLabel = "Fonts" };
            // Other files get half the scan budget: 256L << 20 = 268,435,456 bytes.
            Fill(ctx, r, 256L << 20);
            // Returning null when neither an image nor any detail beyond the file size was found
            // tells the caller this reader had nothing to show.
            return (r.Image == null && r.Details.Count <= 1) ? null : r;
        }

        public static void Fill(PeekContext ctx, PeekResult r, long scanLimit)
        {
            // Rows go in a fixed order: XMP-derived details first, then the file size, which is
            // added even when no packet was found.
            Packet p = Scan(ctx.Stream, scanLimit);
            if (p.Thumb != null)
            {
                // A thumbnail that fails to decode is logged and dropped, so the text details are
                // still filled in.
                try { r.Image = Img.FromBytes(p.Thumb); }
                catch (Exception ex) { Log.Error("Xmp thumb", ex); }
            }
            if (p.Text != null) Describe(p.Text, r);
            r.Add("File size", Io.Pretty(ctx.Stream.Length));
        }

        /// <summary>
        /// First returns null for an absent property, and those nulls are handed straight to r.Add.
        /// </summary>
        public static void Describe(string x, PeekResult r)
        {
            string creator = First(x, "xmp:CreatorTool");
            r.Add("Created with", creator);

            string pages = First(x, "xmpTPg:NPages");
            r.Add("Pages", pages);

            string w = First(x, "stDim:w"), h = First(x, "stDim:h"), u = First(x, "stDim:unit");
            // Example: w "612.0000", h "792", unit "Inches" gives "612 × 792 inches"; with no unit
            // the row just ends in a space.
            if (w != null && h != null) r.Add("Page size", Trim(w) + " × " + Trim(h) + " " + (u ?? "").ToLowerInvariant());

            // The row counts every distinct font name, but the list shown is capped at 200 names.
            List<string> fonts = All(x, "stFnt:fontName").Distinct().ToList();
            if (fonts.Count > 0) { r.Add("Fonts", fonts.Count.ToString()); r.Items.AddRange(fonts.Take(200)); }

            int swatches = All(x, "xmpG:swatchName").Distinct().Count();
            if (swatches > 0) r.Add("Swatches", swatches.ToString());

            string modified = First(x, "xmp:ModifyDate");
            DateTime dt;
            // TryParse uses the current culture; a date it cannot read simply adds no "Saved" row.
            if (modified != null && DateTime.TryParse(modified, out dt))
                r.Add("Saved", dt.ToString("yyyy-MM-dd HH:mm"));
        }

        private static string Trim(string num)
        {
            double v;
            // The invariant culture reads '.' as the decimal point, so "8.5000" becomes "8.5";
            // unparseable text comes back unchanged.
            return double.TryParse(num, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v.ToString("0.##") : num;
        }

        /// <summary>XMP may store a property either as an attribute or as a child element.</summary>
        private static string First(string x, string tag)
        {
            // The element form's content cannot contain '<', so a value wrapped in nested elements
            // fails here and falls through to the attribute form.
            Match m = Regex.Match(x, "<" + Regex.Escape(tag) + ">([^<]*)</" + Regex.Escape(tag) + ">");
            if (m.Success) return m.Groups[1].Value.Trim();
            // Attribute form, for example tag="value"; the first occurrence wins.
            m = Regex.Match(x, Regex.Escape(tag) + "=\"([^\"]*)\"");
            return m.Success ? m.Groups[1].Value.Trim() : null;
        }

        private static IEnumerable<string> All(string x, string tag)
        {
            // Only the element form is collected; values written as attributes are not listed.
            foreach (Match m in Regex.Matches(x, "<" + Regex.Escape(tag) + ">([^<]*)</" + Regex.Escape(tag) + ">"))
                yield return m.Groups[1].Value.Trim();
        }

        /// <summary>
        /// Scans the first bytes of a stream for an XMP packet and decodes it.
        /// InDesign's CS3+ layout embeds small padded base64 thumbnails in the
        /// packet itself, so finding the packet also finds the page preview.
        /// </summary>
        public static Packet Scan(Stream s, long scanLimit)
        {
            Packet p = new Packet();
            // The stream is rewound first because the caller may have left it anywhere.
            s.Position = 0;
            long limit = Math.Min(s.Length, scanLimit);

            // The carried tail is at most PacketStart.Length (10 bytes), so 64 spare bytes leave
            // room for a tail plus a full 4 MB read.
            byte[] buf = new byte[4 * 1024 * 1024 + 64];   // 4 MB scan window plus room for the carried tail
            long pos = 0;
            int carried = 0;

            while (pos < limit)
            {
                s.Position = pos;
                // New bytes land after the carried tail; each read is capped at 4 MB or at what
                // remains below the limit.
                int read = Io.ReadFull(s, buf, carried, (int)Math.Min(4L * 1024 * 1024, limit - pos));
                if (read <= 0) break;
                int len = carried + read;

                int at = IndexOf(buf, len, PacketStart, 0);
                if (at >= 0)
                {
                    // pos is where this read began in the stream, and the carried bytes sit just
                    // before it. Example: pos 4,194,304, carried 10, match at 3 gives absolute
                    // 4,194,297.
                    long absolute = pos - carried + at;
                    // ReadPacket moves the stream, which is safe because each loop pass sets
                    // Position again.
                    string text = ReadPacket(s, absolute);
                    if (text != null)
                    {
                        p.Text = text;
                        p.Thumb = LargestThumb(text);
                        // The method returns early only when a thumbnail was found; otherwise
                        // scanning goes on, and any later packet that reads fully replaces Text.
                        if (p.Thumb != null) return p;
                    }
                    // Resumes just past this opening tag even when no closing tag was found, so
                    // the same match is not found again.
                    pos = absolute + PacketStart.Length;
                    carried = 0;
                    continue;
                }

                // Keep a packet-length tail so a packet split across the window edge is not missed.
                carried = Math.Min(PacketStart.Length, len);
                // Example: with len 4,194,304 the last 10 bytes move to the front, and the next
                // read starts at pos + read, directly after them.
                Buffer.BlockCopy(buf, len - carried, buf, 0, carried);
                pos += read;
            }
            return p;
        }

        /// <summary>
        /// Buffers the stream in 1 MB chunks until the closing tag appears; it returns null at end
        /// of stream or once 32 MB have been buffered without one.
        /// </summary>
        private static string ReadPacket(Stream s, long start)
        {
            s.Position = start;
            byte[] window = new byte[1024 * 1024];
            using (MemoryStream m = new MemoryStream())
            {
                while (m.Length < 32L * 1024 * 1024)
                {
                    int read = s.Read(window, 0, window.Length);
                    if (read <= 0) break;
                    m.Write(window, 0, read);
                    byte[] b = m.GetBuffer();
                    // The search covers only the new chunk plus PacketEnd.Length bytes before it,
                    // so a tag split across chunks is still found. Example: Length 2,097,152 and
                    // read 1,048,576 start the search at 1,048,564.
                    int end = IndexOf(b, (int)m.Length, PacketEnd, Math.Max(0, (int)m.Length - read - PacketEnd.Length));
                    // GetBuffer can be longer than the data, so decoding stops right after the
                    // closing tag.
                    if (end >= 0) return Encoding.UTF8.GetString(b, 0, end + PacketEnd.Length);
                }
            }
            return null;
        }

        /// <summary>
        /// Collects images in element and attribute form, strips escaped line breaks and
        /// whitespace, skips anything that is not valid base64, and keeps the largest by decoded
        /// byte count.
        /// </summary>
        private static byte[] LargestThumb(string x)
        {
            byte[] best = null;
            foreach (Match m in Regex.Matches(x, "<(?:xmpGImg|xapGImg):image>([^<]+)</(?:xmpGImg|xapGImg):image>"))
            {
                try
                {
                    string b64 = m.Groups[1].Value.Replace("&#xA;", "").Replace("&#xa;", "")
                                  .Replace("&#xD;", "").Replace("\n", "").Replace("\r", "").Replace(" ", "");
                    byte[] data = Convert.FromBase64String(b64);
                    if (best == null || data.Length > best.Length) best = data;
                }
                catch { }
            }
            foreach (Match m in Regex.Matches(x, "(?:xmpGImg|xapGImg):image=\"([^\"]+)\""))
            {
                try
                {
                    // The attribute form strips only escaped line feeds before decoding.
                    byte[] data = Convert.FromBase64String(m.Groups[1].Value.Replace("&#xA;", "").Replace("&#xa;", ""));
                    if (best == null || data.Length > best.Length) best = data;
                }
                catch { }
            }
            return best;
        }

        /// <summary>
        /// A plain byte-by-byte search: it returns the first index at or after from where needle
        /// fits completely inside hay[0..len), or -1 when len is shorter than needle. needle must
        /// not be empty.
        /// </summary>
        public static int IndexOf(byte[] hay, int len, byte[] needle, int from)
        {
            int stop = len - needle.Length;
            byte first = needle[0];
            for (int i = Math.Max(0, from); i <= stop; i++)
            {
                if (hay[i] != first) continue;
                int j = 1;
                while (j < needle.Length && hay[i + j] == needle[j]) j++;
                if (j == needle.Length) return i;
            }
            return -1;
        }

        /// <summary>
        /// The opening tag has no closing '&gt;', so it also matches a start tag that carries
        /// attributes.
        /// </summary>
        private static readonly byte[] PacketStart = Encoding.ASCII.GetBytes("<x:xmpmeta");
        private static readonly byte[] PacketEnd = Encoding.ASCII.GetBytes("</x:xmpmeta>");

        /// <summary>
        /// Either field may be null: Text when no complete packet was read, Thumb when no image
        /// decoded.
        /// </summary>
        public sealed class Packet
        {
            public byte[] Thumb;
            public string Text;
        }
    }

}
