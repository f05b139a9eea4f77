/*
 * Reads image files into layer or mask assets and writes assets back as PNG through WPF imaging.
 * LoadAsset checks size, frame count and format. It sends EXR files, and images with more than 32
 * bits per pixel or 16-bit grey, to HighDepthCodec. Everything else becomes tightly packed Bgra32
 * or Gray8 rows. Bitmap wraps such an asset for display, and SavePng encodes it.
 */
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Compositor.Windows;

/// <summary>PNG decoding and encoding of project assets through WPF imaging.</summary>
public static partial class ProjectStore
{
    public static LoadedAsset LoadAsset(string path, bool isMask, bool requirePng = false)
    {
        CheckFile(path, MaxAssetBytes);
        if (!isMask && Path.GetExtension(path).Equals(".exr", StringComparison.OrdinalIgnoreCase))
            return HighDepthCodec.Load(File.ReadAllBytes(path), ".exr");
        using FileStream stream = File.OpenRead(path);
        // PreservePixelFormat keeps the file's own format so the depth checks below see it. OnLoad
        // decodes the pixels up front.
        BitmapDecoder decoder = BitmapDecoder.Create(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
        if (decoder.Frames.Count != 1 || requirePng && decoder is not PngBitmapDecoder)
            throw new InvalidDataException("请选择单帧图片，项目素材必须为 PNG 格式。");
        BitmapSource frame = decoder.Frames[0];
        // The pixel product is computed as a long so that width × height cannot overflow before
        // the comparison.
        if (frame.PixelWidth is < 1 or > MaxSide || frame.PixelHeight is < 1 or > MaxSide || (long)frame.PixelWidth * frame.PixelHeight > MaxPixels)
            throw new InvalidDataException("图片超过边长或像素上限。");
        // Masks are never converted, so anything other than 8-bit grey is rejected.
        if (isMask && frame.Format != PixelFormats.Gray8) throw new InvalidDataException("蒙版必须为 8 位灰度 PNG。");
        if (!isMask && (frame.Format.BitsPerPixel > 32 || frame.Format == PixelFormats.Gray16))
            return HighDepthCodec.Load(File.ReadAllBytes(path), Path.GetExtension(path).ToLowerInvariant());
        PixelFormat target = isMask ? PixelFormats.Gray8 : PixelFormats.Bgra32;
        BitmapSource converted = frame.Format == target ? frame : new FormatConvertedBitmap(frame, target, null, 0);
        // Rows have no padding: 1 byte per pixel for masks and 4 otherwise, so a 300-pixel-wide
        // layer has a stride of 1200.
        int stride = checked(converted.PixelWidth * (isMask ? 1 : 4));
        byte[] pixels = new byte[checked(stride * converted.PixelHeight)];
        converted.CopyPixels(pixels, stride, 0);
        return new LoadedAsset { Width = converted.PixelWidth, Height = converted.PixelHeight, Stride = stride, Pixels = pixels, IsMask = isMask };
    }

    public static BitmapSource Bitmap(LoadedAsset asset)
    {
        var source = BitmapSource.Create(asset.Width, asset.Height, 96, 96, asset.IsMask ? PixelFormats.Gray8 : PixelFormats.Bgra32, null, asset.Pixels, asset.Stride);
        // Freezing makes the bitmap read-only, so it can be used from threads other than the one
        // that created it.
        source.Freeze();
        return source;
    }

    public static void SavePng(LoadedAsset asset, string path)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        var encoder = new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(Bitmap(asset)));
        using var stream = File.Create(path);
        encoder.Save(stream);
    }
}
