/*
 * Checks colour adjustments and the high-depth codec on tiny images. PixelEngine filters and
 * dialog adjustments run on solid 2×2 assets. HighDepthCodec loads, previews, develops and
 * re-encodes images that Magick.NET builds in memory. Pixel bytes are in BGRA order, so Solid
 * writes blue first and First reads the first pixel back as (R, G, B, A).
 */
using Compositor.Windows;
using ImageMagick;
using Xunit;

public class AdjustmentTests
{
    /// <summary>
    /// All four pixels get the same colour, so the first pixel stands for the whole result.
    /// </summary>
    static LoadedAsset Solid(byte r, byte g, byte b, byte a = 255) => PixelEngine.Asset(2, 2, [.. Enumerable.Range(0, 4).SelectMany(_ => new[] { b, g, r, a })]);

    static (byte R, byte G, byte B, byte A) First(LoadedAsset asset) => (asset.Pixels[2], asset.Pixels[1], asset.Pixels[0], asset.Pixels[3]);

    [Fact]
    public void InvertFilterTurnsTheColoursAndKeepsAlpha()
    {
        var inverted = PixelEngine.Filter(Solid(255, 100, 0, 128), "Invert", new Dictionary<string, double>());
        // Each colour channel becomes 255 minus itself: 255→0, 100→155, 0→255. Alpha 128 passes
        // through unchanged.
        Assert.Equal(((byte)0, (byte)155, (byte)255, (byte)128), First(inverted));
    }

    /// <summary>The records the adjustment dialogs write from their field values, applied without the native library.</summary>
    [Fact]
    public void DialogAdjustmentsChangeThePixelsWithoutTheNativeLibrary()
    {
        var grey = PixelEngine.ApplyAdjustment(Solid(255, 0, 0), PixelEngine.Adjustment("Black & White", new Dictionary<string, double>()), 1);
        // Pure red must come out as a neutral grey, with three equal channels, and keep full
        // alpha.
        Assert.Equal(((byte)102, (byte)102, (byte)102, (byte)255), First(grey));
        var tinted = PixelEngine.ApplyAdjustment(Solid(255, 0, 0), PixelEngine.Adjustment("Black & White", new Dictionary<string, double> { ["Tint"] = 1, ["Tint Hue"] = 0, ["Tint Saturation"] = 100 }), 1);
        // With the tint on, hue 0 and saturation 100, the grey is expected to lean towards red.
        Assert.True(First(tinted).R > First(tinted).G);
        var warmer = PixelEngine.ApplyAdjustment(Solid(128, 128, 128), PixelEngine.Adjustment("Color Balance", new Dictionary<string, double> { ["Cyan / Red"] = 100 }), 1);
        Assert.True(First(warmer).R > First(warmer).G + 20, $"red {First(warmer).R} should rise above green {First(warmer).G}");
    }

    [Fact]
    public void HighDepthDevelopBrightensFromTheSixteenBitSource()
    {
        using var image = new MagickImage(new MagickColor("#404040"), 4, 4) { Depth = 16 };
        var source = HighDepthCodec.Load(image.ToByteArray(MagickFormat.Png), ".png");
        Assert.Equal(16, source.BitDepth);
        // With 2, the 4×4 source comes back as a 2×2 preview.
        var preview = HighDepthCodec.PreparePreview(source, 2);
        Assert.Equal((2, 2), (preview.Width, preview.Height));
        var developed = HighDepthCodec.Develop(source, 1, 1);
        // Developing with these arguments must lift red at least 20 levels above the source's own
        // red, and no higher than 110.
        Assert.InRange(First(developed).R, First(source).R + 20, 110);
        Assert.NotNull(developed.OriginalEncoding);
    }

    [Fact]
    public void HighDepthExrExportsToPngAndTiffAsItsPreviewShows()
    {
        using var image = new MagickImage(new MagickColor("#373737"), 16, 16);
        var source = HighDepthCodec.Load(image.ToByteArray(MagickFormat.Exr), ".exr");
        foreach (var extension in new[] { ".png", ".tiff" })
        {
            var exported = HighDepthCodec.Load(HighDepthCodec.Encode(source, extension), extension);
            // The PNG and TIFF round trips must land within one level of the EXR source's red,
            // which allows only rounding.
            Assert.InRange(First(exported).R, First(source).R - 1, First(source).R + 1);
        }
    }
}
