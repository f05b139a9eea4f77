// Test-side stand-ins for the editor's WPF parts, so its WPF-free files compile and run on net10.0:
// empty namespaces for their unused WPF usings, UiStrings.Text, and ProjectStore's PNG reading and
// writing done with Magick.NET instead of WPF imaging.
using System.IO;
using ImageMagick;

namespace System.Windows { }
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
