/*
 * Reads a Photoshop file in one pass over a seekable stream: the header, colour mode data, image
 * resources (keeping the JPEG thumbnail), the layer section for layer names, then the merged
 * composite at the end. The length of each section is read first, and afterwards the stream is set
 * to that section's end, so a section parsed only in part still leaves the next one aligned.
 * Multi-byte values are big-endian, read by U16, U32 and U64, which give 0 on a short read. Small
 * sizes use the thumbnail; otherwise the composite is used, with the thumbnail as a fallback.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;

namespace SyteRio
{
    /// <summary>
    /// Photoshop (.psd, .psb): the header, the layer names, and the composite image Photoshop
    /// stores after the layers (raw or PackBits, 8 or 16 bits, grey, RGB or CMYK). A small
    /// MaxSize takes the JPEG thumbnail from the image resources when there is one. Big files
    /// are read every n-th row and column, so memory follows MaxSize, not the canvas.
    /// </summary>
    public static class Psd
    {
        /// <summary>
        /// Indexed by the header's colour mode number; slots 5 and 6 are empty strings.
        /// </summary>
        private static readonly string[] Modes = { "Bitmap", "Greyscale", "Indexed", "RGB", "CMYK", "", "", "Multichannel", "Duotone", "Lab" };

        public static PeekResult Load(PeekContext ctx)
        {
            Stream s = ctx.Stream;
            s.Position = 0;
            var rd = new BinaryReader(s);
            if (Ascii(rd, 4) != "8BPS") throw new InvalidDataException("not a Photoshop file");
            int version = U16(rd);
            // Version 2 is PSB, which widens some length fields to 64 bits.
            bool psb = version == 2;
            // Skips the 6 reserved header bytes.
            s.Position += 6;
            int channels = U16(rd), h = (int)U32(rd), w = (int)U32(rd), depth = U16(rd), mode = U16(rd);

            var r = new PeekResult { AppName = "Photoshop", AppCode = "Ps", Accent = Color.FromArgb(0x31, 0xA8, 0xFF),
                Title = ctx.Name, ItemsLabel = "Layers" };
            r.Subtitle = w + " × " + h + " px";
            r.Meta = (mode < Modes.Length ? Modes[mode] : "mode " + mode) + ", " + depth + "-bit";
            r.Add("Canvas", r.Subtitle);
            r.Add("Colour", r.Meta);

            long skip = U32(rd);
            s.Position += skip;                                  // colour mode data
            // Made absolute, so the resource loop can stop at it.
            long resEnd = U32(rd); resEnd += s.Position;
            byte[] thumb = null;
            // Each resource needs at least 12 header bytes: signature, id, name length with
            // padding, data length.
            while (s.Position + 12 <= resEnd)
            {
                if (Ascii(rd, 4) != "8BIM") break;
                int id = U16(rd);
                int nameLen = rd.ReadByte();
                // The length byte plus the name is padded to an even total: nameLen 0 skips 1
                // byte, nameLen 3 skips 3 (1 + 3 = 4).
                s.Position += (nameLen + 1) % 2 == 0 ? nameLen : nameLen + 1;   // Pascal name padded to even
                // Data is padded to even length; next is computed before any read, so seeking to
                // it is right whatever the branch consumed.
                long len = U32(rd), next = s.Position + len + (len & 1);
                // 1036 holds a JFIF thumbnail after a 28-byte header.
                if (id == 1036 && len > 28) { s.Position += 28; thumb = rd.ReadBytes((int)len - 28); }
                s.Position = next;
            }
            // Set to resEnd even when the loop stopped on a bad signature.
            s.Position = resEnd;

            long layerLen = psb ? (long)U64(rd) : U32(rd);
            long layerEnd = s.Position + layerLen;
            // Layer parsing may fail partway; setting the position to layerEnd below still reaches
            // the composite.
            try { ReadLayers(rd, psb, r); } catch (Exception ex) { Log.Error("Psd layers", ex); }
            r.Add("Layers", r.Items.Count.ToString());
            s.Position = layerEnd;

            // Only for sizes of 1 to 160 is the stored JPEG preferred over decoding the composite.
            if (thumb != null && ctx.MaxSize > 0 && ctx.MaxSize <= 160)
            {
                r.Image = Fit(Img.FromBytes(thumb), ctx.MaxSize);
                if (r.Image != null) r.ImageSource = "Thumbnail stored in the file";
            }
            if (r.Image == null)
            {
                // If the composite is unsupported or truncated, the thumbnail is used at any size.
                r.Image = Composite(rd, psb, w, h, channels, depth, mode, ctx.MaxSize);
                if (r.Image != null) r.ImageSource = "Composite image stored in the file";
                else if (thumb != null) { r.Image = Fit(Img.FromBytes(thumb), ctx.MaxSize); r.ImageSource = "Thumbnail stored in the file"; }
            }
            if (r.Image == null) r.Warning = "No composite image saved (Maximize Compatibility was off)";
            r.Add("File size", Io.Pretty(s.Length));
            return r;
        }

        /// <summary>
        /// Disposes its input and returns the scaled copy, or null for a null input.
        /// </summary>
        private static Bitmap Fit(Bitmap b, int max)
        {
            if (b == null) return null;
            using (b) return Img.Fit(b, max);
        }

        private static void ReadLayers(BinaryReader rd, bool psb, PeekResult r)
        {
            Stream s = rd.BaseStream;
            long infoLen = psb ? (long)U64(rd) : U32(rd);
            // A zero-length layer info block means the file stores no layer records.
            if (infoLen == 0) return;
            // A negative count (it also marks merged alpha) is read as its absolute value.
            int count = Math.Abs((short)U16(rd));
            var names = new List<string>();
            for (int i = 0; i < count; i++)
            {
                s.Position += 16;                                 // bounds
                int ch = U16(rd);
                // Each channel entry is a 2-byte id plus a 4-byte length (8 in PSB); then come 12
                // bytes of signature, blend key, opacity, clipping, flags and filler.
                s.Position += ch * (psb ? 10 : 6) + 12;           // channel info, blend mode, opacity, flags
                // extraEnd bounds the rest of this layer record and is where the next record
                // starts.
                long extra = U32(rd), extraEnd = s.Position + extra;
                long mask = U32(rd);
                s.Position += mask;                               // mask data
                long ranges = U32(rd);
                s.Position += ranges;                             // blending ranges
                int n = rd.ReadByte();
                // The legacy name is a Pascal string decoded as Windows-1252.
                string name = Encoding.GetEncoding(1252).GetString(rd.ReadBytes(n));
                // Unicode name in the additional info ('luni'), when present, wins.
                long p = s.Position + ((n + 1 + 3) / 4 * 4 - (n + 1));
                s.Position = p;
                while (s.Position + 12 <= extraEnd)
                {
                    string sig = Ascii(rd, 4), key = Ascii(rd, 4);
                    if (sig != "8BIM" && sig != "8B64") break;
                    long len = U32(rd), next = s.Position + len;
                    // 'luni' holds a 4-byte character count followed by UTF-16 big-endian text.
                    if (key == "luni") { int chars = (int)U32(rd); name = Encoding.BigEndianUnicode.GetString(rd.ReadBytes(chars * 2)); }
                    // Section dividers ('lsct' type 3) close a group and have no name of their own.
                    if (key == "lsct" && U32(rd) == 3) name = null;
                    s.Position = next;
                }
                // Dividers and unnamed layers are left out of the list.
                if (!string.IsNullOrEmpty(name)) names.Add(name);
                s.Position = extraEnd;
            }
            // Stored bottom-up; listed top-down, as the Layers panel shows them.
            names.Reverse();
            // At most 200 names are kept.
            foreach (string nm in names) if (r.Items.Count < 200) r.Items.Add(nm);
        }

        private static Bitmap Composite(BinaryReader rd, bool psb, int w, int h, int channels, int depth, int mode, int max)
        {
            Stream s = rd.BaseStream;
            // At least 2 bytes must remain for the compression field.
            if (s.Position + 2 > s.Length || w <= 0 || h <= 0) return null;
            int compression = U16(rd);
            // Only raw (0) or PackBits (1), 8 or 16 bits, in greyscale, RGB, CMYK or duotone are
            // decoded; anything else gives null.
            if (compression > 1 || (depth != 8 && depth != 16) || (mode != 1 && mode != 3 && mode != 4 && mode != 8)) return null;
            // Keeps colour plus one extra channel read as alpha: RGB up to 4, CMYK up to 5, grey
            // up to 2.
            int used = mode == 3 ? Math.Min(channels, 4) : mode == 4 ? Math.Min(channels, 5) : Math.Min(channels, 2);
            // Subsampling step: w = 8000, h = 6000, max = 1600 gives 8000 / 3200 = 2, so an image
            // of 4000 × 3000 is built and then fitted. max 0 reads every pixel.
            int step = max > 0 ? Math.Max(1, Math.Max(w, h) / (max * 2)) : 1;
            // Rounds up: w = 8001 at step 2 gives 4001 columns.
            int ow = (w + step - 1) / step, oh = (h + step - 1) / step;
            int bpc = depth / 8, rowBytes = w * bpc;
            var planes = new byte[used][];
            for (int c = 0; c < used; c++) planes[c] = new byte[ow * oh];

            long[] counts = null;
            if (compression == 1)
            {
                // The byte-count table covers every channel's rows, including channels not
                // decoded, and precedes all image data.
                counts = new long[channels * h];
                for (int i = 0; i < counts.Length; i++) counts[i] = psb ? U32(rd) : U16(rd);
            }
            var row = new byte[rowBytes];
            for (int c = 0; c < used; c++)
                for (int y = 0; y < h; y++)
                {
                    if (compression == 1)
                    {
                        int n = (int)counts[c * h + y];
                        // Skipped rows still advance by their stored byte count, keeping the next
                        // row aligned.
                        if (y % step != 0) { s.Position += n; continue; }
                        UnpackBits(rd.ReadBytes(n), row);
                    }
                    else
                    {
                        if (y % step != 0) { s.Position += rowBytes; continue; }
                        // Truncated raw data gives null, so Load falls back to the thumbnail.
                        if (Io.ReadFull(s, row, 0, rowBytes) < rowBytes) return null;
                    }
                    int oy = y / step;
                    // Takes the first byte of every step-th sample; for big-endian 16-bit data
                    // that is the high byte.
                    for (int ox = 0; ox < ow; ox++) planes[c][oy * ow + ox] = row[ox * step * bpc];   // high byte of 16-bit
                }

            var px = new byte[ow * oh * 4];
            for (int i = 0, o = 0; i < ow * oh; i++, o += 4)
            {
                byte R, G, B, A = 255;
                // Missing colour planes repeat the red plane.
                if (mode == 3) { R = planes[0][i]; G = used > 1 ? planes[1][i] : R; B = used > 2 ? planes[2][i] : R; if (used > 3) A = planes[3][i]; }
                else if (mode == 4)
                {
                    // Photoshop stores CMYK inverted: 255 is no ink.
                    int C = planes[0][i], M = planes[1][i], Y = planes[2][i], K = planes[3][i];
                    // With inverted values, R = C * K / 255: C = 255 and K = 255 give 255 (white);
                    // C = 0 gives 0.
                    R = (byte)(C * K / 255); G = (byte)(M * K / 255); B = (byte)(Y * K / 255);
                    if (used > 4) A = planes[4][i];
                }
                else { R = G = B = planes[0][i]; if (used > 1) A = planes[1][i]; }
                // Stored as BGRA, the byte order Img.FromBgra takes.
                px[o] = B; px[o + 1] = G; px[o + 2] = R; px[o + 3] = A;
            }
            using (Bitmap raw = Img.FromBgra(px, ow, oh))
                return Img.Fit(raw, max);
        }

        /// <summary>
        /// PackBits: a header of 0 to 127 copies the next n + 1 bytes, -1 to -127 repeats one byte
        /// 1 - n times, and -128 is skipped. Output stops when dst is full or src runs out.
        /// </summary>
        private static void UnpackBits(byte[] src, byte[] dst)
        {
            int i = 0, o = 0;
            while (i < src.Length && o < dst.Length)
            {
                int n = (sbyte)src[i++];
                if (n >= 0) { for (int k = 0; k <= n && i < src.Length && o < dst.Length; k++) dst[o++] = src[i++]; }
                else if (n != -128) { byte b = i < src.Length ? src[i++] : (byte)0; for (int k = 0; k < 1 - n && o < dst.Length; k++) dst[o++] = b; }
            }
        }

        private static string Ascii(BinaryReader rd, int n) { return Encoding.ASCII.GetString(rd.ReadBytes(n)); }
        /// <summary>
        /// Big-endian; a short read gives 0.
        /// </summary>
        private static int U16(BinaryReader rd) { byte[] b = rd.ReadBytes(2); return b.Length < 2 ? 0 : b[0] << 8 | b[1]; }
        private static uint U32(BinaryReader rd) { byte[] b = rd.ReadBytes(4); return b.Length < 4 ? 0 : (uint)(b[0] << 24 | b[1] << 16 | b[2] << 8 | b[3]); }
        /// <summary>
        /// C# evaluates operands left to right, so the first U32 read is the high half.
        /// </summary>
        private static ulong U64(BinaryReader rd) { return (ulong)U32(rd) << 32 | U32(rd); }
    }
}
