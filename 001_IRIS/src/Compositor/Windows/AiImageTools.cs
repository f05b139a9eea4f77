using ImageMagick;

namespace Compositor.Windows;

/// <summary>PNG encoding and image decoding of straight-alpha BGRA assets, for the AI workspace and export previews.</summary>
public static class AiImageTools
{
    public static byte[] EncodePng(LoadedAsset asset)
    {
        using var image = PixelEngine.ToMagick(asset);
        return image.ToByteArray(MagickFormat.Png);
    }

    public static LoadedAsset Decode(byte[] bytes)
    {
        using var image = new MagickImage(bytes);
        image.ColorSpace = ColorSpace.sRGB;
        image.Alpha(AlphaOption.Set);
        return PixelEngine.FromMagick(image);
    }
}
