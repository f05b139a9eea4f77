using System;
using System.Globalization;
using System.IO;

namespace SyteRio
{
    /// <summary>Small shared helpers for reading streams and showing numbers the way the readers print them.</summary>
    public static class Io
    {
        /// <summary>Bytes as a short size: 512 B, 3.4 KB, 12.5 MB, 1.02 GB.</summary>
        public static string Pretty(long bytes)
        {
            if (bytes < 1024) return bytes + " B";
            string[] units = { "KB", "MB", "GB", "TB" };
            double v = bytes;
            int u = -1;
            while (v >= 1024 && u < units.Length - 1) { v /= 1024; u++; }
            return v.ToString(v < 10 ? "0.##" : v < 100 ? "0.#" : "0", CultureInfo.InvariantCulture) + " " + units[u];
        }

        /// <summary>Seconds as m:ss, or h:mm:ss from an hour on.</summary>
        public static string Duration(double seconds)
        {
            if (double.IsNaN(seconds) || seconds < 0) seconds = 0;
            var t = TimeSpan.FromSeconds(Math.Round(seconds));
            return t.TotalHours >= 1
                ? string.Format("{0}:{1:00}:{2:00}", (int)t.TotalHours, t.Minutes, t.Seconds)
                : string.Format("{0}:{1:00}", t.Minutes, t.Seconds);
        }

        /// <summary>A frame rate as people write it: 25 fps, 29.97 fps, 23.976 fps.</summary>
        public static string Fps(double fps)
        {
            return fps.ToString(Math.Abs(fps - Math.Round(fps)) < 0.001 ? "0" : "0.###", CultureInfo.InvariantCulture) + " fps";
        }

        /// <summary>Reads until n bytes are in or the stream ends; returns how many were read.</summary>
        public static int ReadFull(Stream s, byte[] buf, int off, int n)
        {
            int total = 0;
            while (total < n)
            {
                int got = s.Read(buf, off + total, n - total);
                if (got <= 0) break;
                total += got;
            }
            return total;
        }
    }
}
