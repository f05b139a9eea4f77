using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using ImageMagick;

namespace Compositor.Windows;

public static class HighDepthCodec
{
    /// <summary>
    /// Ping reads only the header, so the size check rejects oversized images before Read decodes
    /// any pixels. The result is always tagged as 16-bit, and its source extension is always ".exr"
    /// or ".png", whatever the input format was.
    /// </summary>
    public static LoadedAsset Load(byte[] bytes, string extension)
    {
        var exr = extension.Equals(".exr", StringComparison.OrdinalIgnoreCase);
        using var image = new MagickImage();
        image.Ping(bytes);
        PixelEngine.CheckSize((int)image.Width, (int)image.Height);
        image.Read(bytes);
        image.AutoOrient();
        // EXR and PNG input bytes are kept unchanged. Other formats are re-encoded as 16-bit sRGB
        // PNG, so Develop, PreparePreview and Encode only ever see one of these two formats.
        var originalEncoding = exr || extension.Equals(".png", StringComparison.OrdinalIgnoreCase)
            ? bytes : EncodeImage(image, ".png");
        // EXR samples are linear and get the sRGB curve applied directly. Other images are
        // converted to sRGB, so the BGRA bytes below are display-ready in both cases.
        if (exr) EncodeLinearPreview(image);
        else image.ColorSpace = ColorSpace.sRGB;
        using var pixels = image.GetPixels();
        return new LoadedAsset
        {
            Width = (int)image.Width,
            Height = (int)image.Height,
            Stride = (int)image.Width * 4,
            Pixels = pixels.ToByteArray("BGRA")!,
            IsMask = false,
            OriginalEncoding = originalEncoding,
            OriginalExtension = exr ? ".exr" : ".png",
            BitDepth = 16
        };
    }

    /// <summary>
    /// Works from the retained source bytes rather than the preview pixels. The returned asset
    /// carries the developed image as its new source, so developing that result again builds on the
    /// earlier adjustments.
    /// </summary>
    public static LoadedAsset Develop(LoadedAsset source, double exposure, double gamma)
    {
        if (source.OriginalEncoding == null) throw new InvalidOperationException("此图层没有高位深源数据。");
        using var image = new MagickImage(source.OriginalEncoding);
        var exr = source.OriginalExtension == ".exr";
        // Non-EXR images are converted to linear RGB so exposure and gamma act on light values;
        // EncodeImage converts back to sRGB.
        if (!exr) image.ColorSpace = ColorSpace.RGB;
        // Exposure is in stops: 1 doubles every sample and -2 quarters it. It is clamped to the
        // range -16 to 16.
        image.Evaluate(Channels.RGB, EvaluateOperator.Multiply,
            Math.Pow(2, Math.Clamp(exposure, -16, 16)));
        // Gamma values within 1e-6 of 1 skip the power step. Otherwise the exponent is 1 divided
        // by gamma, clamped to 0.1 to 5, so a gamma of 2 raises each sample to 0.5.
        if (Math.Abs(gamma - 1) > 0.000001)
            image.Evaluate(Channels.RGB, EvaluateOperator.Pow, 1 / Math.Clamp(gamma, 0.1, 5));
        var extension = source.OriginalExtension ?? ".png";
        return Load(exr ? image.ToByteArray(MagickFormat.Exr) : EncodeImage(image, extension), extension);
    }

    public static LoadedAsset PreparePreview(LoadedAsset source, int edge = 1000)
    {
        if (source.OriginalEncoding == null) throw new InvalidOperationException("此图层没有高位深源数据。");
        // Assets that already fit are returned as the same object, not copied.
        if (Math.Max(source.Width, source.Height) <= edge) return source;
        using var image = new MagickImage(source.OriginalEncoding);
        image.AutoOrient();
        // For a 4000×3000 source with edge 1000, the scale is 0.25, giving 1000×750. Each side is
        // at least 1 pixel.
        var scale = (double)edge / Math.Max(image.Width, image.Height);
        image.Resize((uint)Math.Max(1, Math.Round(image.Width * scale)),
                     (uint)Math.Max(1, Math.Round(image.Height * scale)));
        var extension = source.OriginalExtension ?? ".png";
        return Load(extension == ".exr" ? image.ToByteArray(MagickFormat.Exr)
            : EncodeImage(image, extension), extension);
    }

    /// <summary>
    /// Changes the colour space of the image passed in. Any extension other than .exr or .tiff
    /// produces PNG.
    /// </summary>
    private static byte[] EncodeImage(MagickImage image, string extension)
    {
        if (extension == ".exr")
        {
            image.ColorSpace = ColorSpace.RGB;
            return image.ToByteArray(MagickFormat.Exr);
        }
        image.ColorSpace = ColorSpace.sRGB;
        image.Depth = 16;
        return image.ToByteArray(extension == ".tiff" ? MagickFormat.Tiff : MagickFormat.Png);
    }

    public static byte[] Encode(LoadedAsset asset, string extension)
    {
        if (asset.OriginalEncoding == null)
            throw new InvalidOperationException("请选择保留高位深数据的图层。");
        // A matching extension returns the stored bytes themselves, with no re-encoding.
        if (extension == asset.OriginalExtension) return asset.OriginalEncoding;
        using var image = new MagickImage(asset.OriginalEncoding);
        // The EXR reader tags its linear samples as sRGB; relabelling them as linear RGB, with no
        // pixel change, lets EncodeImage apply the sRGB curve once.
        if (asset.OriginalExtension == ".exr") image.SetAttribute("colorspace", "RGB");
        return EncodeImage(image, extension);
    }

    /// <summary>
    /// Applies the sRGB transfer curve in place to the first three channels of each pixel, with
    /// values scaled to 0..255. Example: 0.5 linear becomes about 0.735, and any value at or
    /// below 0.0031308 is multiplied by 12.92.
    /// </summary>
    private static void EncodeLinearPreview(MagickImage image)
    {
        using var pixelCollection = image.GetPixels();
        var values = pixelCollection.ToArray()!;
        var channelCount = (int)image.ChannelCount;
        for (var i = 0; i < values.Length; i += channelCount)
            for (var channel = 0; channel < Math.Min(3, channelCount); channel++)
            {
                var q = values[i + channel] / 255d;
                values[i + channel] = PixelEngine.Byte(255 *
                    (q <= 0.0031308 ? q * 12.92 : 1.055 * Math.Pow(q, 1 / 2.4) - 0.055));
            }
        pixelCollection.SetPixels(values);
    }

    public static void RetainOriginal(ProjectDocument document, ProjectLayerRecord layer, LoadedAsset asset)
    {
        if (asset.OriginalEncoding == null || asset.BitDepth <= 8) return;
        layer.Extra ??= new Dictionary<string, JsonElement>();
        // Once a layer has a retained source, later calls keep the first one.
        if (layer.Extra.ContainsKey("windowsOriginalSourceFile")) return;
        // The name is the layer id as an upper-case hyphenated GUID plus ".source" and the
        // extension, so each layer gets one entry in Supplements.
        var name = layer.Id.ToString("D").ToUpperInvariant() + ".source" + asset.OriginalExtension;
        layer.Extra["windowsOriginalSourceFile"] = JsonSerializer.SerializeToElement(name);
        document.Supplements[name] = asset.OriginalEncoding;
    }

    public static LoadedAsset Original(ProjectDocument document, ProjectLayerRecord layer)
    {
        if (layer.Extra?.TryGetValue("windowsOriginalSourceFile", out var value) != true)
            throw new InvalidOperationException("此图层没有保留的高位深原图。");
        var name = value.GetString()!;
        // The extension stored in the name decides how Load decodes the retained bytes.
        return Load(document.Supplements[name], Path.GetExtension(name));
    }
}
