using System.Text.Json;

namespace Compositor.Windows;

/// <summary>
/// Flattens a document into straight-alpha BGRA pixels. Layers are drawn bottom to top; a group is drawn into
/// its own buffer and then placed with its opacity and mask. Each layer is sampled through the inverse of its
/// transform, masked, clipped to its clipping base and blended with its blend mode. Adjustment layers filter
/// what lies below them inside their group; layer effects come from EffectRenderer.
/// </summary>
public static class CompositorRenderer
{
    public static readonly string[] BlendModes = [
        "Normal", "Darken", "Multiply", "Color Burn", "Linear Burn", "Lighten", "Screen", "Color Dodge", "Linear Dodge (Add)",
        "Overlay", "Soft Light", "Hard Light", "Vivid Light", "Linear Light", "Pin Light", "Hard Mix", "Difference", "Exclusion", "Subtract", "Divide",
        "Hue", "Saturation", "Color", "Luminosity"
    ];

    /// <summary>Renders at most maxSide pixels on the longer side; Scale is output pixels per document unit.</summary>
    public static RenderedImage Render(ProjectDocument document, int maxSide)
    {
        var manifest = document.Manifest;
        double scale = Math.Min(1, (double)Math.Max(1, maxSide) / Math.Max(manifest.Width, manifest.Height));
        int width = Math.Max(1, (int)Math.Round(manifest.Width * scale)), height = Math.Max(1, (int)Math.Round(manifest.Height * scale));
        var context = new Context(document, width, height, manifest.Width / (double)width, manifest.Height / (double)height, scale);
        var buffer = context.DrawChildren(null);
        var pixels = new byte[width * height * 4];
        for (int i = 0; i < width * height; i++)
        {
            float alpha = buffer[i * 4 + 3];
            pixels[i * 4 + 3] = PixelEngine.Byte(alpha * 255);
            if (alpha <= 0) continue;
            for (int c = 0; c < 3; c++) pixels[i * 4 + c] = PixelEngine.Byte(buffer[i * 4 + c] * 255);
        }
        return new RenderedImage { Width = width, Height = height, Pixels = pixels, Scale = scale };
    }

    /// <summary>Maps a document point into the unit square of a layer (0..1 across the unflipped, unrotated box).</summary>
    public static (double U, double V) Map(LayerTransformRecord t, double x, double y)
    {
        double dx = x - (t.Origin.X + t.Size.Width / 2), dy = y - (t.Origin.Y + t.Size.Height / 2);
        double radians = t.Rotation * Math.PI / 180, cos = Math.Cos(radians), sin = Math.Sin(radians);
        double rx = dx * cos + dy * sin, ry = -dx * sin + dy * cos;
        return (rx / (t.Size.Width * (t.FlipX ? -1 : 1)) + .5, ry / (t.Size.Height * (t.FlipY ? -1 : 1)) + .5);
    }

    /// <summary>
    /// Mask strength (0–1) of a layer at a document point: 1 without an enabled mask; otherwise the mask sampled
    /// through its own placement, or the layer transform when it has none, with edge pixels extended outward.
    /// </summary>
    public static double MaskCoverage(ProjectDocument document, ProjectLayerRecord layer, double x, double y)
    {
        if (layer.MaskFile is null || layer.MaskEnabled == false || !document.Masks.TryGetValue(layer.Id, out var mask)) return 1;
        var (u, v) = Map(layer.MaskPlacement ?? layer.Transform, x, y);
        return Sample(mask, u * mask.Width - .5, v * mask.Height - .5, 0, false) / 255;
    }

    /// <summary>Bilinear (or nearest) sample of one channel, clamped to the edge pixels.</summary>
    static double Sample(LoadedAsset asset, double x, double y, int channel, bool nearest)
    {
        int step = asset.IsMask ? 1 : 4;
        if (nearest)
        {
            int nx = Math.Clamp((int)Math.Floor(x + .5), 0, asset.Width - 1), ny = Math.Clamp((int)Math.Floor(y + .5), 0, asset.Height - 1);
            return asset.Pixels[ny * asset.Stride + nx * step + channel];
        }
        x = Math.Clamp(x, 0, asset.Width - 1); y = Math.Clamp(y, 0, asset.Height - 1);
        int x0 = (int)x, y0 = (int)y, x1 = Math.Min(x0 + 1, asset.Width - 1), y1 = Math.Min(y0 + 1, asset.Height - 1);
        double fx = x - x0, fy = y - y0;
        double top = asset.Pixels[y0 * asset.Stride + x0 * step + channel] * (1 - fx) + asset.Pixels[y0 * asset.Stride + x1 * step + channel] * fx;
        double bottom = asset.Pixels[y1 * asset.Stride + x0 * step + channel] * (1 - fx) + asset.Pixels[y1 * asset.Stride + x1 * step + channel] * fx;
        return top * (1 - fy) + bottom * fy;
    }

    sealed class Context(ProjectDocument document, int width, int height, double unitX, double unitY, double scale)
    {
        /// <summary>Alpha (mask applied, opacity not) of each drawn layer, for layers clipped to it.</summary>
        readonly Dictionary<Guid, float[]> _clipBases = [];

        public float[] DrawChildren(Guid? parent)
        {
            var buffer = new float[width * height * 4];
            foreach (var layer in document.Manifest.Layers.Where(layer => layer.ParentId == parent && layer.IsVisible))
            {
                if (layer.Group) { Composite(buffer, DrawChildren(layer.Id), layer, "Normal"); continue; }
                if (layer.Extra?.TryGetValue("adjustment", out var adjustment) == true && adjustment.ValueKind == JsonValueKind.Object)
                {
                    Composite(buffer, Adjust(buffer, adjustment), layer, "Normal");
                    continue;
                }
                if (!document.Assets.TryGetValue(layer.Id, out var asset)) continue;
                var transform = layer.Transform;
                if (layer.Extra?.TryGetValue("effects", out var effects) == true && effects.ValueKind == JsonValueKind.Object && effects.EnumerateObject().Any())
                {
                    double fill = effects.TryGetProperty("fill", out var fillEffect) && fillEffect.TryGetProperty("opacity", out var fillOpacity) && fillOpacity.TryGetDouble(out var value) ? value : 1;
                    (asset, transform) = EffectRenderer.Apply(asset, transform, effects, fill);
                }
                Composite(buffer, Place(asset, transform), layer, layer.LocalBlendMode);
            }
            return buffer;
        }

        /// <summary>Resamples a layer asset onto the output grid.</summary>
        float[] Place(LoadedAsset asset, LayerTransformRecord transform)
        {
            var layer = new float[width * height * 4];
            bool nearest = transform.Sampling == "Nearest";
            Parallel.For(0, height, py =>
            {
                for (int px = 0; px < width; px++)
                {
                    var (u, v) = Map(transform, (px + .5) * unitX, (py + .5) * unitY);
                    if (u < 0 || u > 1 || v < 0 || v > 1) continue;
                    double sx = u * asset.Width - .5, sy = v * asset.Height - .5;
                    int i = (py * width + px) * 4;
                    double alpha = Sample(asset, sx, sy, 3, nearest) / 255;
                    if (alpha <= 0) continue;
                    // Colours are averaged weighted by alpha, so transparent neighbours do not darken edges.
                    for (int c = 0; c < 3; c++) layer[i + c] = (float)(nearest ? Sample(asset, sx, sy, c, true) / 255 : PremultipliedSample(asset, sx, sy, c) / 255 / alpha);
                    layer[i + 3] = (float)alpha;
                }
            });
            return layer;
        }

        static double PremultipliedSample(LoadedAsset asset, double x, double y, int channel)
        {
            x = Math.Clamp(x, 0, asset.Width - 1); y = Math.Clamp(y, 0, asset.Height - 1);
            int x0 = (int)x, y0 = (int)y, x1 = Math.Min(x0 + 1, asset.Width - 1), y1 = Math.Min(y0 + 1, asset.Height - 1);
            double fx = x - x0, fy = y - y0;
            double P(int sx, int sy) { int i = sy * asset.Stride + sx * 4; return asset.Pixels[i + channel] * asset.Pixels[i + 3] / 255.0; }
            return (P(x0, y0) * (1 - fx) + P(x1, y0) * fx) * (1 - fy) + (P(x0, y1) * (1 - fx) + P(x1, y1) * fx) * fy;
        }

        /// <summary>Runs an adjustment over the pixels drawn so far and returns them as the adjustment layer's content.</summary>
        float[] Adjust(float[] backdrop, JsonElement adjustment)
        {
            var pixels = new byte[width * height * 4];
            for (int i = 0; i < pixels.Length; i++) pixels[i] = PixelEngine.Byte(backdrop[i] * 255);
            var adjusted = PixelEngine.ApplyAdjustment(PixelEngine.Asset(width, height, pixels), adjustment, scale);
            var layer = new float[pixels.Length];
            for (int i = 0; i < pixels.Length; i += 4)
            {
                for (int c = 0; c < 3; c++) layer[i + c] = adjusted.Pixels[i + c] / 255f;
                layer[i + 3] = backdrop[i + 3];
            }
            return layer;
        }

        /// <summary>Applies mask, clipping and opacity to a layer buffer and blends it onto the backdrop.</summary>
        void Composite(float[] backdrop, float[] source, ProjectLayerRecord layer, string mode)
        {
            float opacity = (float)layer.LocalOpacity;
            bool masked = layer.MaskFile is not null && layer.MaskEnabled != false && document.Masks.ContainsKey(layer.Id);
            float[]? clip = layer.MaskSourceId is { } baseId ? _clipBases.GetValueOrDefault(baseId) ?? new float[width * height] : null;
            var alphas = new float[width * height];
            Parallel.For(0, height, py =>
            {
                for (int px = 0; px < width; px++)
                {
                    int p = py * width + px, i = p * 4;
                    float alpha = source[i + 3];
                    if (alpha > 0 && masked) alpha *= (float)MaskCoverage(document, layer, (px + .5) * unitX, (py + .5) * unitY);
                    if (clip is not null) alpha *= clip[p];
                    alphas[p] = alpha;
                    Blend(backdrop, i, source, mode, alpha * opacity);
                }
            });
            _clipBases[layer.Id] = alphas;
        }
    }

    static void Blend(float[] backdrop, int i, float[] source, string mode, float sourceAlpha)
    {
        if (sourceAlpha <= 0) return;
        float backAlpha = backdrop[i + 3];
        Span<double> mixed = stackalloc double[3];
        double sr = source[i + 2], sg = source[i + 1], sb = source[i], br = backdrop[i + 2], bg = backdrop[i + 1], bb = backdrop[i];
        if (mode is "Hue" or "Saturation" or "Color" or "Luminosity")
        {
            var (r, g, b) = mode switch
            {
                "Hue" => SetLum(SetSat((sr, sg, sb), Sat(br, bg, bb)), Lum(br, bg, bb)),
                "Saturation" => SetLum(SetSat((br, bg, bb), Sat(sr, sg, sb)), Lum(br, bg, bb)),
                "Color" => SetLum((sr, sg, sb), Lum(br, bg, bb)),
                _ => SetLum((br, bg, bb), Lum(sr, sg, sb))
            };
            mixed[0] = b; mixed[1] = g; mixed[2] = r;
        }
        else
            for (int c = 0; c < 3; c++) mixed[c] = Separable(mode, backdrop[i + c], source[i + c]);
        // W3C compositing: the blended colour replaces the source where the backdrop is opaque, then source-over.
        double outAlpha = sourceAlpha + backAlpha * (1 - sourceAlpha);
        for (int c = 0; c < 3; c++)
        {
            double colour = (1 - backAlpha) * source[i + c] + backAlpha * Math.Clamp(mixed[c], 0, 1);
            backdrop[i + c] = (float)((sourceAlpha * colour + backAlpha * (1 - sourceAlpha) * backdrop[i + c]) / outAlpha);
        }
        backdrop[i + 3] = (float)outAlpha;
    }

    static double Separable(string mode, double b, double s) => mode switch
    {
        "Darken" => Math.Min(b, s),
        "Multiply" => b * s,
        "Color Burn" => b >= 1 ? 1 : s <= 0 ? 0 : 1 - Math.Min(1, (1 - b) / s),
        "Linear Burn" => Math.Max(0, b + s - 1),
        "Lighten" => Math.Max(b, s),
        "Screen" => b + s - b * s,
        "Color Dodge" => b <= 0 ? 0 : s >= 1 ? 1 : Math.Min(1, b / (1 - s)),
        "Linear Dodge (Add)" => Math.Min(1, b + s),
        "Overlay" => Separable("Hard Light", s, b),
        "Soft Light" => s <= .5 ? b - (1 - 2 * s) * b * (1 - b) : b + (2 * s - 1) * ((b <= .25 ? ((16 * b - 12) * b + 4) * b : Math.Sqrt(b)) - b),
        "Hard Light" => s <= .5 ? b * 2 * s : Separable("Screen", b, 2 * s - 1),
        "Vivid Light" => s <= .5 ? Separable("Color Burn", b, 2 * s) : Separable("Color Dodge", b, 2 * s - 1),
        "Linear Light" => Math.Clamp(b + 2 * s - 1, 0, 1),
        "Pin Light" => s <= .5 ? Math.Min(b, 2 * s) : Math.Max(b, 2 * s - 1),
        "Hard Mix" => b + s >= 1 ? 1 : 0,
        "Difference" => Math.Abs(b - s),
        "Exclusion" => b + s - 2 * b * s,
        "Subtract" => Math.Max(0, b - s),
        "Divide" => s <= 0 ? 1 : Math.Min(1, b / s),
        _ => s
    };

    static double Lum(double r, double g, double b) => .3 * r + .59 * g + .11 * b;
    static double Sat(double r, double g, double b) => Math.Max(r, Math.Max(g, b)) - Math.Min(r, Math.Min(g, b));

    static (double, double, double) SetLum((double R, double G, double B) c, double l)
    {
        double d = l - Lum(c.R, c.G, c.B), r = c.R + d, g = c.G + d, b = c.B + d;
        double lum = Lum(r, g, b), min = Math.Min(r, Math.Min(g, b)), max = Math.Max(r, Math.Max(g, b));
        if (min < 0) (r, g, b) = (lum + (r - lum) * lum / (lum - min), lum + (g - lum) * lum / (lum - min), lum + (b - lum) * lum / (lum - min));
        if (max > 1) (r, g, b) = (lum + (r - lum) * (1 - lum) / (max - lum), lum + (g - lum) * (1 - lum) / (max - lum), lum + (b - lum) * (1 - lum) / (max - lum));
        return (r, g, b);
    }

    static (double, double, double) SetSat((double R, double G, double B) c, double s)
    {
        double max = Math.Max(c.R, Math.Max(c.G, c.B)), min = Math.Min(c.R, Math.Min(c.G, c.B));
        double Channel(double value) => max > min ? (value - min) * s / (max - min) : 0;
        return (Channel(c.R), Channel(c.G), Channel(c.B));
    }
}
