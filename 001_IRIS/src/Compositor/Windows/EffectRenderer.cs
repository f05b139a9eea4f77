/*
 * Renders layer effects, described by a JSON object, onto a layer's pixels with ImageMagick's
 * help. It returns a larger bitmap plus a transform that keeps the original pixels where they
 * were. The canvas is first padded on every side by the widest spread any enabled effect needs.
 * The source's alpha then serves as the mask that each effect reshapes, blurs and offsets. Effects
 * are painted in a fixed stack with a local source-over blend into one buffer: shadow and outer
 * glow first, then the source at fill opacity, the color overlay, and inner shadow, inner glow and
 * stroke on top.
 */
using System.Globalization;
using System.Text.Json;
using System.Windows.Media;
using ImageMagick;

namespace Compositor.Windows;

public static class EffectRenderer
{
    public static (LoadedAsset Asset, LayerTransformRecord Transform) Apply(
        LoadedAsset source,
        LayerTransformRecord transform,
        JsonElement effects,
        double fillOpacity = 1)
    {
        var expansion = 0;
        foreach (var property in effects.EnumerateObject())
        {
            if (!Enabled(property.Value))
                continue;
            // Padding is the largest ceil(size + distance + 3 × blur) among enabled entries; a
            // shadow with distance 10 and blur 4 needs 22 pixels per side.
            expansion = Math.Max(expansion, (int)Math.Ceiling(Number(property.Value, "size") +
                Number(property.Value, "distance") + Number(property.Value, "blur") * 3));
        }

        var width = source.Width + expansion * 2;
        var height = source.Height + expansion * 2;
        PixelEngine.CheckSize(width, height);

        // The checked block makes an overflowing byte count throw instead of wrapping.
        var sourceBytes = new byte[checked(width * height * 4)];
        for (var row = 0; row < source.Height; row++)
            Array.Copy(source.Pixels, row * source.Stride, sourceBytes, ((row + expansion) * width + expansion) * 4,
                source.Width * 4);

        var baseAlpha = new byte[width * height];
        // Byte 3 of each 4-byte pixel is alpha; the blend below writes blue, green, red and alpha
        // in that order.
        for (var index = 0; index < baseAlpha.Length; index++)
            baseAlpha[index] = sourceBytes[index * 4 + 3];

        var output = new byte[sourceBytes.Length];
        // Blends a straight (non-premultiplied) color over the output pixel. With alpha 0.5 over
        // an empty pixel, outAlpha is 0.5 and the stored color equals the input color. Near-zero
        // results leave the pixel untouched.
        void Composite(int index, double red, double green, double blue, double alpha)
        {
            alpha = Math.Clamp(alpha, 0, 1);
            var backdrop = output[index + 3] / 255.0;
            var outAlpha = alpha + backdrop * (1 - alpha);
            if (outAlpha < 0.00001)
                return;
            output[index] = PixelEngine.Byte((blue * alpha + output[index] * backdrop * (1 - alpha)) / outAlpha);
            output[index + 1] = PixelEngine.Byte((green * alpha + output[index + 1] * backdrop * (1 - alpha)) / outAlpha);
            output[index + 2] = PixelEngine.Byte((red * alpha + output[index + 2] * backdrop * (1 - alpha)) / outAlpha);
            output[index + 3] = PixelEngine.Byte(outAlpha * 255);
        }

        byte[] ShapeAndBlur(JsonElement effect, string key)
        {
            using var image = PixelEngine.ToMagick(PixelEngine.Asset(width, height, baseAlpha, true));
            if (key is "stroke" or "outerGlow" or "innerGlow")
            {
                var size = Number(effect, "size", 4);
                var inward = key == "innerGlow" ||
                    key == "stroke" && effect.TryGetProperty("inside", out var inside) &&
                    inside.ValueKind == JsonValueKind.True;
                // Dilating and then subtracting the base alpha leaves a band outside the shape.
                // Eroding and subtracting the result from the base leaves a band just inside it.
                // Either band is at most ceil(size) pixels wide.
                if (size > 0)
                    image.Morphology(new MorphologySettings
                    {
                        Method = inward ? MorphologyMethod.Erode : MorphologyMethod.Dilate,
                        Kernel = Kernel.Disk,
                        KernelArguments = Math.Ceiling(size).ToString(CultureInfo.InvariantCulture)
                    });
                var shapedPixels = PixelEngine.FromMagick(image, true).Pixels;
                for (var index = 0; index < shapedPixels.Length; index++)
                    shapedPixels[index] = (byte)Math.Max(0, inward
                        ? baseAlpha[index] - shapedPixels[index]
                        : shapedPixels[index] - baseAlpha[index]);
                // Strokes keep the hard band; glows are blurred with sigma size / 3, and never
                // less than 0.1.
                if (key == "stroke" || size <= 0)
                    return shapedPixels;
                using var shaped = PixelEngine.ToMagick(PixelEngine.Asset(width, height, shapedPixels, true));
                shaped.GaussianBlur(0, Math.Max(0.1, size / 3));
                return PixelEngine.FromMagick(shaped, true).Pixels;
            }

            // Shadow and inner shadow use the plain alpha mask, blurred only by their blur value.
            var blur = Number(effect, "blur");
            if (blur > 0)
                image.GaussianBlur(0, blur);
            return PixelEngine.FromMagick(image, true).Pixels;
        }

        void Draw(string key)
        {
            if (!effects.TryGetProperty(key, out var effect) || !Enabled(effect))
                return;
            var red = Number(effect, "red") * 255;
            var green = Number(effect, "green") * 255;
            var blue = Number(effect, "blue") * 255;
            var opacity = Number(effect, "opacity", 1);
            var rendered = ShapeAndBlur(effect, key);
            // The angle defaults to 90 degrees. The offsets are -cos and sin times distance, so 90
            // degrees moves the mask straight down by the distance and 0 degrees moves it left.
            var radians = Number(effect, "angle", 90) * Math.PI / 180;
            var distance = Number(effect, "distance");
            var offsetX = key is "shadow" or "innerShadow" ? (int)Math.Round(-Math.Cos(radians) * distance) : 0;
            var offsetY = key is "shadow" or "innerShadow" ? (int)Math.Round(Math.Sin(radians) * distance) : 0;

            for (var y = 0; y < height; y++)
                for (var x = 0; x < width; x++)
                {
                    var sampleX = x - offsetX;
                    var sampleY = y - offsetY;
                    var index = y * width + x;
                    // Sample positions that fall outside the canvas read as empty.
                    var sample = sampleX < 0 || sampleY < 0 || sampleX >= width || sampleY >= height
                        ? 0
                        : rendered[sampleY * width + sampleX] / 255.0;
                    // An inner shadow appears where the shifted mask does not reach, limited to
                    // the shape's own alpha.
                    if (key == "innerShadow")
                        sample = (1 - sample) * baseAlpha[index] / 255;
                    // Inner glow and inside strokes are clipped to the shape's alpha a second
                    // time.
                    if (key == "innerGlow" || key == "stroke" &&
                        effect.TryGetProperty("inside", out var inside) && inside.ValueKind == JsonValueKind.True)
                        sample *= baseAlpha[index] / 255.0;
                    Composite(index * 4, red, green, blue, sample * opacity);
                }
        }

        const string order = "shadow,outerGlow";
        foreach (var key in order.Split(','))
            Draw(key);

        for (var index = 0; index < sourceBytes.Length; index += 4)
            Composite(index, sourceBytes[index + 2], sourceBytes[index + 1], sourceBytes[index],
                sourceBytes[index + 3] / 255.0 * fillOpacity);

        if (effects.TryGetProperty("colorOverlay", out var overlay) && Enabled(overlay))
        {
            var alpha = Number(overlay, "opacity", 1);
            for (var index = 0; index < sourceBytes.Length; index += 4)
            {
                // Overlay coverage follows the source alpha and the overlay's own opacity, but not
                // fillOpacity.
                var coverage = alpha * sourceBytes[index + 3] / 255.0;
                Composite(index, Number(overlay, "red") * 255, Number(overlay, "green") * 255,
                    Number(overlay, "blue") * 255, coverage);
            }
        }

        foreach (var key in "innerShadow,innerGlow,stroke".Split(','))
            Draw(key);

        // Scale maps source pixels to canvas units. With a 100-pixel source shown 200 wide and
        // padding 10, scale is 2, the origin moves left by 20 and the width becomes 240.
        var scaleX = transform.Size.Width / source.Width;
        var scaleY = transform.Size.Height / source.Height;
        return (PixelEngine.Asset(width, height, output, false), new()
        {
            Origin = new(transform.Origin.X - expansion * scaleX, transform.Origin.Y - expansion * scaleY),
            Size = new(width * scaleX, height * scaleY),
            Rotation = transform.Rotation,
            FlipX = transform.FlipX,
            FlipY = transform.FlipY,
            Sampling = transform.Sampling
        });
    }

    /// <summary>
    /// A missing key gives the fallback; a present value that is not a number makes GetDouble
    /// throw.
    /// </summary>
    private static double Number(JsonElement obj, string key, double fallback = 0) =>
        obj.TryGetProperty(key, out var value) ? value.GetDouble() : fallback;

    /// <summary>
    /// An effect counts as enabled unless it has an "enabled" property that is literally false.
    /// </summary>
    private static bool Enabled(JsonElement obj) =>
        !obj.TryGetProperty("enabled", out var value) || value.ValueKind != JsonValueKind.False;
}
