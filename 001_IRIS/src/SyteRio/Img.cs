using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace SyteRio
{
    /// <summary>
    /// Bitmap helpers. Every method that returns a Bitmap returns a fresh one in 32-bit ARGB that
    /// holds no stream or handle of its source, so the caller may dispose the source at once.
    /// </summary>
    public static class Img
    {
        /// <summary>Decodes PNG, JPEG, BMP, GIF or TIFF bytes; null when they don't decode.</summary>
        public static Bitmap FromBytes(byte[] data)
        {
            if (data == null || data.Length == 0) return null;
            try
            {
                using (var ms = new MemoryStream(data))
                using (var raw = new Bitmap(ms))
                    return Detach(raw);
            }
            catch (Exception ex)
            {
                Log.Info("image does not decode: " + ex.Message);
                return null;
            }
        }

        /// <summary>A copy no larger than max on either edge; smaller images are copied as they are.</summary>
        public static Bitmap Fit(Bitmap b, int max)
        {
            if (max <= 0 || (b.Width <= max && b.Height <= max)) return Detach(b);
            double k = Math.Min((double)max / b.Width, (double)max / b.Height);
            return Resize(b, Math.Max(1, (int)Math.Round(b.Width * k)), Math.Max(1, (int)Math.Round(b.Height * k)));
        }

        public static Bitmap Resize(Bitmap b, int w, int h)
        {
            var dst = new Bitmap(w, h, PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(dst))
            using (var attr = new ImageAttributes())
            {
                g.Clear(Color.Transparent);
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                g.CompositingMode = CompositingMode.SourceCopy;
                // Tile-flip wrapping keeps the edge pixels from fading to transparent.
                attr.SetWrapMode(WrapMode.TileFlipXY);
                g.DrawImage(b, new Rectangle(0, 0, w, h), 0, 0, b.Width, b.Height, GraphicsUnit.Pixel, attr);
            }
            return dst;
        }

        public static Bitmap Detach(Bitmap b)
        {
            var dst = new Bitmap(b.Width, b.Height, PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(dst))
            {
                g.CompositingMode = CompositingMode.SourceCopy;
                g.DrawImage(b, new Rectangle(0, 0, b.Width, b.Height), 0, 0, b.Width, b.Height, GraphicsUnit.Pixel);
            }
            return dst;
        }

        /// <summary>A bitmap from tightly packed BGRA rows (w * 4 bytes each).</summary>
        public static Bitmap FromBgra(byte[] px, int w, int h)
        {
            var bmp = new Bitmap(w, h, PixelFormat.Format32bppArgb);
            BitmapData d = bmp.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            try
            {
                for (int y = 0; y < h; y++)
                    Marshal.Copy(px, y * w * 4, new IntPtr(d.Scan0.ToInt64() + (long)y * d.Stride), w * 4);
            }
            finally { bmp.UnlockBits(d); }
            return bmp;
        }

        /// <summary>True when any pixel is less than fully opaque.</summary>
        public static bool HasAlpha(Bitmap b)
        {
            if (!Image.IsAlphaPixelFormat(b.PixelFormat)) return false;
            BitmapData d = b.LockBits(new Rectangle(0, 0, b.Width, b.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try
            {
                byte[] row = new byte[b.Width * 4];
                for (int y = 0; y < b.Height; y++)
                {
                    Marshal.Copy(new IntPtr(d.Scan0.ToInt64() + (long)y * d.Stride), row, 0, row.Length);
                    for (int i = 3; i < row.Length; i += 4)
                        if (row[i] != 255) return true;
                }
                return false;
            }
            finally { b.UnlockBits(d); }
        }
    }
}
