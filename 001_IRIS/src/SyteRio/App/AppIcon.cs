/*
 * Renders the app icon at any square size into a 32-bit ARGB bitmap, drawing each size afresh
 * instead of scaling one image. The icon is a thick gradient arc over two offset, tinted copies of
 * itself, plus a thin white highlight from 40 px up and a shaded bead at the centre or at the top
 * of the ring. ToIcon wraps one render as a GDI icon. SaveIco renders ten sizes and writes one ICO
 * file: a header, a 16-byte directory entry per image, then the image data in the same order.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace SyteRio.App {
    // The app icon, drawn in code rather than shipped as a file, so every size comes
    // from one source.
    public static class AppIcon {
        static readonly Color Violet = Color.FromArgb(0x8B, 0x6A, 0xFF);
        static readonly Color Pink = Color.FromArgb(0xE8, 0x96, 0xFF);
        static readonly Color FringeWarm = Color.FromArgb(0xFF, 0x60, 0xBE);
        static readonly Color FringeCool = Color.FromArgb(0x60, 0xAA, 0xFF);
        public static Bitmap Render(int s) { return Render(s, Mark.Eye); }
        // The eye is the default mark.
        public static Bitmap Render(int s, Mark mark) {
            var bmp = new Bitmap(s, s, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(bmp)) {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.Clear(Color.Transparent);
                // Geometry is in fractions of the canvas so every size keeps one arc and gap.
                float c = s / 2f, r = s * 0.345f, w = s * (s < 24 ? 0.185f : 0.16f);
                RectangleF box = new RectangleF(c - r, c - r, r * 2, r * 2);
                // The fringe is drawn first so the main arc covers its middle. It uses the same
                // start and sweep, which leaves a 76-degree gap around the top.
                Fringe(g, box, w, s, -52f, 284f);
                // The gradient rectangle is grown by the pen width so it spans the whole stroke,
                // which reaches w/2 beyond the box.
                using (var brush = new LinearGradientBrush(Grow(box, w), Pink, Violet, 55f)) {
                    using (var pen = new Pen(brush, w) { StartCap = LineCap.Round, EndCap = LineCap.Round })
                        g.DrawArc(pen, box, -52f, 284f);
                }
                if (s >= 40) {   // the thin highlight is invisible on small sizes
                    using (var highlight = new Pen(Color.FromArgb(0x5F, 255, 255, 255), Math.Max(1f, w * 0.26f)) {
                               StartCap = LineCap.Round, EndCap = LineCap.Round })
                        g.DrawArc(highlight, box.X + w * 0.22f, box.Y + w * 0.22f,
                                  box.Width - w * 0.44f, box.Height - w * 0.44f, 166f, 72f);
                }
                {
                    float bead = s * (mark == Mark.Eye ? 0.10f : 0.075f);
                    float bx = c, by = c;
                    if (mark == Mark.Clean) {   // bead sits at the top of the ring
                        // GDI+ angles run clockwise with y pointing down, so 270 degrees is
                        // straight up. That point lies in the arc's gap: by = c - 1.05r.
                        double t = 270 * Math.PI / 180;
                        bx = c + (float)Math.Cos(t) * r * 1.05f;
                        by = c + (float)Math.Sin(t) * r * 1.05f;
                    }
                    Bead(g, bx, by, bead, s);
                }
            }
            return bmp;
        }
        static void Bead(Graphics g, float cx, float cy, float r, int s) {
            using (var path = new GraphicsPath()) {
                path.AddEllipse(cx - r, cy - r, r * 2, r * 2);
                using (var brush = new PathGradientBrush(path)) {
                    // Moving the centre up and left puts the light spot off-centre, so the bead
                    // looks lit from the top left.
                    brush.CenterPoint = new PointF(cx - r * 0.32f, cy - r * 0.32f);
                    brush.CenterColor = Color.FromArgb(0xFF, 252, 249, 255);
                    brush.SurroundColors = new[] { Color.FromArgb(0xFF, 0x70, 0x48, 0xEC) };
                    g.FillPath(brush, path);
                }
            }
        }
        static void Fringe(Graphics g, RectangleF box, float w, int s, float from, float sweep) {
            // The offset is at least 0.8 px and grows with size; s=256 gives 3.84.
            float off = Math.Max(0.8f, s * 0.015f);
            for (int i = 0; i < 2; i++) {
                // Save/Restore keeps each pass's translation from carrying into the next pass or
                // the main arc.
                var save = g.Save();
                g.TranslateTransform(i == 0 ? -off : off, i == 0 ? -off : off);
                using (var pen = new Pen(Color.FromArgb(0x73, i == 0 ? FringeWarm : FringeCool), w * 0.92f) {
                           StartCap = LineCap.Round, EndCap = LineCap.Round })
                    g.DrawArc(pen, box, from, sweep);
                g.Restore(save);
            }
        }
        static RectangleF Grow(RectangleF r, float d) { return new RectangleF(r.X - d, r.Y - d, r.Width + d * 2, r.Height + d * 2); }
        public static Icon ToIcon(int s) {
            using (Bitmap b = Render(s)) return Icon.FromHandle(b.GetHicon());
        }
        /// <summary>Writes a multi-size ICO: 32-bit DIBs up to 64 px, PNG from 96 px.</summary>
        public static void SaveIco(string path) {
            int[] sizes = { 16, 20, 24, 32, 40, 48, 64, 96, 128, 256 };
            byte[][] data = sizes.Select(s => {
                using (var b = Render(s)) {
                    using (var ms = new System.IO.MemoryStream()) {
                        // BMP DIB up to 64, 96+ stays PNG
                        if (s >= 96) { b.Save(ms, System.Drawing.Imaging.ImageFormat.Png); return ms.ToArray(); }
                        var w = new System.IO.BinaryWriter(ms);
                        // This is a 40-byte BITMAPINFOHEADER. The height is doubled because an ICO
                        // image counts the colour rows and the AND-mask rows together.
                        w.Write(40); w.Write(s); w.Write(s * 2); w.Write((short)1); w.Write((short)32);
                        w.Write(0); w.Write(0); w.Write(0); w.Write(0); w.Write(0); w.Write(0);
                        // DIB rows are stored bottom-up, so y counts down from the last row.
                        for (int y = s - 1; y >= 0; y--)
                            for (int x = 0; x < s; x++) { Color p = b.GetPixel(x, y);
                                w.Write(p.B); w.Write(p.G); w.Write(p.R); w.Write(p.A); }   // BGRA
                        // Each mask row is 1 bit per pixel, padded to 4 bytes. For s=20:
                        // (20+31)/32*4 = 4 bytes.
                        int stride = (s + 31) / 32 * 4;
                        w.Write(new byte[stride * s]);   // AND mask: all transparent
                        w.Flush(); return ms.ToArray();
                    }
                }
            }).ToArray();
            using (var f = System.IO.File.Create(path))
            using (var w = new System.IO.BinaryWriter(f)) {
                // ICONDIR holds a reserved zero, type 1 (icon) and the image count.
                w.Write((short)0); w.Write((short)1); w.Write((short)sizes.Length);
                // The first image starts after the 6-byte header and ten 16-byte entries: 6+160 =
                // 166.
                int offset = 6 + 16 * sizes.Length;
                for (int i = 0; i < sizes.Length; i++) {
                    int s = sizes[i];
                    // Width and height are single bytes, so 256 is stored as 0.
                    w.Write((byte)(s >= 256 ? 0 : s)); w.Write((byte)(s >= 256 ? 0 : s));
                    w.Write((byte)0); w.Write((byte)0); w.Write((short)1); w.Write((short)32);
                    w.Write(data[i].Length); w.Write(offset);
                    offset += data[i].Length;
                }
                foreach (byte[] d in data) w.Write(d);
            }
        }
    }
}
