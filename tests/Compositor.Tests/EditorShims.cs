// Test-side stand-ins for the editor's WPF parts, so its WPF-free files compile and run on net10.0:
// empty namespaces for their unused WPF usings, the Point and Vector arithmetic WarpStroke uses,
// UiStrings.Text, and ProjectStore's PNG reading and writing done with Magick.NET instead of WPF imaging.
using System.IO;
using ImageMagick;

namespace System.Windows
{
    public readonly record struct Vector(double X, double Y)
    {
        public double Length => Math.Sqrt(X * X + Y * Y);
        public static Vector operator *(Vector vector, double scale) => new(vector.X * scale, vector.Y * scale);
    }

    public readonly record struct Point(double X, double Y)
    {
        public static Vector operator -(Point a, Point b) => new(a.X - b.X, a.Y - b.Y);
        public static Point operator +(Point point, Vector vector) => new(point.X + vector.X, point.Y + vector.Y);
    }
}
namespace System.Windows.Media { }
namespace System.Windows.Threading { }
namespace System.Drawing.Imaging { }

namespace Compositor.Windows
{
    public static class UiStrings
    {
        public static string Text(string text) => text;
    }

    public static partial class ProjectStore
    {
        public static LoadedAsset LoadAsset(string path, bool isMask, bool requirePng = false)
        {
            using var image = new MagickImage(path);
            if (requirePng && image.Format != MagickFormat.Png) throw new InvalidDataException("项目素材必须为 PNG 格式。");
            if (!isMask) image.Alpha(AlphaOption.Set);
            return PixelEngine.FromMagick(image, isMask);
        }

        public static void SavePng(LoadedAsset asset, string path)
        {
            using var image = PixelEngine.ToMagick(asset);
            if (asset.IsMask) image.ColorType = ColorType.Grayscale;
            image.Write(path, MagickFormat.Png);
        }
    }
}
