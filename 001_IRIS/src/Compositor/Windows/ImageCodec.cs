/*
 * Reads image files into LoadedAsset values and writes pixels back out. Load dispatches on file
 * extension: EXR files and rasters deeper than 8 bits go to HighDepthCodec, PSD and PSB documents
 * are rendered through CompositorRenderer, and the remaining files are decoded by ImageMagick
 * after size checks. EncodeExport produces resized exports through ImageMagick, while the two Save
 * methods write BGRA buffers with WPF encoders.
 */
using System.IO;
using System.Windows.Media.Imaging;
using ImageMagick;

namespace Compositor.Windows;

public static class ImageCodec
{
    /// <summary>
    /// Stretches the image to exactly width by height without keeping the aspect ratio, and clamps
    /// quality into 1..100.
    /// </summary>
    public static byte[] EncodeExport(LoadedAsset source, string format, int width, int height, int quality, double dpi)
    {
        PixelEngine.CheckSize(width, height);
        using var image = PixelEngine.ToMagick(source);
        image.Resize(new MagickGeometry((uint)width, (uint)height){ IgnoreAspectRatio = true });
        image.Density = new Density(dpi);
        image.Quality = (uint)Math.Clamp(quality, 1, 100);
        // JPEG and PDF output has its alpha flattened onto white.
        if (format == "JPEG" || format == "PDF") { image.BackgroundColor = MagickColors.White; image.Alpha(AlphaOption.Remove); }
        // Format names must match these strings exactly, case included, and any other name throws
        // ArgumentException.
        var magickFormat = format switch
        {
            "PNG" => MagickFormat.Png, "JPEG" => MagickFormat.Jpeg, "WebP" => MagickFormat.WebP,
            "TIFF" => MagickFormat.Tiff, "PDF" => MagickFormat.Pdf, _ => throw new ArgumentException("未知导出格式")
        };
        return image.ToByteArray(magickFormat);
    }

    public static LoadedAsset Load(string path)
    {
        var extension = Path.GetExtension(path).ToLowerInvariant();
        if (extension == ".exr") return HighDepthCodec.Load(File.ReadAllBytes(path), extension);
        if (extension is ".psd" or ".psb")
        {
            var document = PsdReader.Load(path).Document;
            var rendered = CompositorRenderer.Render(document, Math.Max(document.Manifest.Width, document.Manifest.Height));
            return PixelEngine.Asset(rendered.Width, rendered.Height, rendered.Pixels, false);
        }
        if (extension is ".png" or ".jpg" or ".jpeg" or ".tif" or ".tiff" or ".bmp")
        {
            var info = new FileInfo(path);
            // Rejects missing files, files over 512 MiB and reparse points such as symbolic links
            // before ImageMagick opens them.
            if (!info.Exists || info.Length > 536870912L || (info.Attributes & FileAttributes.ReparsePoint) != 0) throw new InvalidDataException("照片不存在、为链接或超过 512 MiB。");
            using var probe = new MagickImageCollection();
            // Ping reads only the headers, so frame count, dimensions and depth are checked before
            // any pixels are decoded.
            probe.Ping(path);
            if (probe.Count != 1) throw new InvalidDataException("请选择单帧照片；动画请使用 GIF 导入。");
            PixelEngine.CheckSize((int)probe[0].Width, (int)probe[0].Height);
            if (probe[0].Depth > 8) return HighDepthCodec.Load(File.ReadAllBytes(path), extension);
        }
        // Other extensions, and 8-bit files of the listed kinds, land here; dimensions are checked
        // again from a ping before the full read.
        using var image = new MagickImage();
        image.Ping(path);
        PixelEngine.CheckSize((int)image.Width, (int)image.Height);
        image.Read(path);
        // Applies EXIF orientation and converts to sRGB before the pixels are handed to
        // PixelEngine.
        image.AutoOrient();
        image.ColorSpace = ColorSpace.sRGB;
        return PixelEngine.FromMagick(image, false);
    }

    public static void SaveBgraPng(byte[] bgra, int width, int height, string path, double resolution = 72)
    {
        // The buffer must hold width * 4 bytes per row, with no padding, in BGRA order.
        var source = BitmapSource.Create(width, height, resolution, resolution, System.Windows.Media.PixelFormats.Bgra32, null, bgra, width * 4);
        var encoder = new PngBitmapEncoder(); encoder.Frames.Add(BitmapFrame.Create(source));
        using var stream = File.Create(path); encoder.Save(stream);
    }

    public static void SaveJpeg(byte[] bgra, int width, int height, string path, int quality = 92, double resolution = 72)
    {
        // JPEG has no alpha, so each pixel is composited over white: alpha 0 gives 255 in every
        // channel, and alpha 255 keeps the colour unchanged.
        var opaque = new byte[bgra.Length];
        for (var i = 0; i < opaque.Length; i += 4)
        {
            var a = bgra[i + 3] / 255.0;
            for (var c = 0; c < 3; c++) opaque[i + c] = PixelEngine.Byte(bgra[i + c] * a + 255 * (1 - a));
            opaque[i + 3] = 255;
        }
        var source = BitmapSource.Create(width, height, resolution, resolution, System.Windows.Media.PixelFormats.Bgra32, null, opaque, width * 4);
        var encoder = new JpegBitmapEncoder { QualityLevel = quality }; encoder.Frames.Add(BitmapFrame.Create(source));
        using var stream = File.Create(path); encoder.Save(stream);
    }
}
