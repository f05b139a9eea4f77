/*
 * Defines the settings for each filter kind, moves their values between a number map and an
 * adjustment's JSON "filterLayerSettings" object, and renders the filters onto BGRA pixel buffers.
 * Parameters supplies the keys, ranges and defaults. Read turns saved JSON into a clamped
 * key-to-number map, and Record turns such a map back into JSON, using the same dotted keys and
 * the same [x, y] point arrays. Apply reads the kind from the adjustment, gets its values through
 * Read, and either runs an inline pixel loop or calls the Blur, Denoise or Lens helpers. Saved
 * lengths and positions are in unscaled image units, and Apply multiplies them by scale.
 */
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Compositor.Windows;

public static class AdvancedFilters
{
    /// <summary>
    /// Display names that Apply dispatches on; Parameters matches the same strings exactly.
    /// </summary>
    public static readonly string[] Kinds = ["Progressive Blur", "Bloom / Glow", "RGB Split", "Vignette", "Tonal Contrast", "Lens Effects", "Sharpen", "Reduce Noise"];
    /// <summary>
    /// Index order matters: Lens treats 0 as the flare, 1 as starburst, 2 as mist, 3 as prism and
    /// any other index as bokeh, and Record saves the name at the chosen index.
    /// </summary>
    public static readonly string[] LensKinds = ["Anamorphic Flare", "Starburst", "Mist", "Prism", "Bokeh"];
    /// <summary>
    /// Lens reads index 1 as hexagon, 2 as oval, 3 as cat's eye and anything else as round; Record
    /// saves the name.
    /// </summary>
    public static readonly string[] BokehShapes = ["Round", "Hexagon", "Oval", "Cat's Eye"];

    /// <summary>
    /// Builds a fresh list on every call because position ranges and defaults depend on the image
    /// size. For example, with width 1000, progressiveStart.x runs from -1000 to 2000 and defaults
    /// to 500. Dotted keys mirror the nested JSON layout. Entries with labels are stored as
    /// indices, and toggles as 0 or 1. An unknown kind yields an empty array, so Read returns an
    /// empty map for it.
    /// </summary>
    public static FilterParameter[] Parameters(string kind, int width, int height) => kind switch
    {
        "Rim Light" =>
        [
            new("amount", "光照强度", 0, 200, 90),
            new("radius", "边缘宽度 / px", 1, 100, 16),
            new("softness", "柔化 / px", 0, 80, 8),
            new("angle", "入射方向 / °", -180, 180, -45),
            new("red", "光色 · 红", 0, 1, 1),
            new("green", "光色 · 绿", 0, 1, 0.72),
            new("blue", "光色 · 蓝", 0, 1, 0.38)
        ],
        "Volumetric Light" =>
        [
            new("amount", "光照强度", 0, 200, 80),
            new("sourceX", "光源 X / %", -100, 200, 30),
            new("sourceY", "光源 Y / %", -100, 200, -15),
            new("density", "雾密度", 0, 100, 35),
            new("decay", "距离衰减", 0, 100, 60),
            new("softness", "遮挡柔化 / px", 0, 80, 3),
            new("red", "光色 · 红", 0, 1, 1),
            new("green", "光色 · 绿", 0, 1, 0.85),
            new("blue", "光色 · 蓝", 0, 1, 0.62)
        ],
        "Progressive Blur" =>
        [
            new("progressiveFrom", "起点模糊 / px", 0, 250, 0),
            new("progressiveTo", "终点模糊 / px", 0, 250, 35),
            new("progressiveStart.x", "起点 X", -width, width * 2, width / 2f),
            new("progressiveStart.y", "起点 Y", -height, height * 2, height / 3.0),
            new("progressiveEnd.x", "终点 X", -width, width * 2, width / 2f),
            new("progressiveEnd.y", "终点 Y", -height, height * 2, height * 0.85),
            new("progressiveRadial", "径向", 0, 1, 0, ["关闭", "开启"]),
            new("progressiveInverted", "反向", 0, 1, 0, ["关闭", "开启"])
        ],
        "Bloom / Glow" => [new("bloomRadius", "扩散半径 / px", 1, 150, 24), new("bloomAmount", "光晕强度", 0, 100, 40)],
        "RGB Split" =>
        [
            new("rgbSplitDistance", "色散距离 / px", 0, 200, 5),
            new("rgbSplitBlur", "柔化 / px", 0, 400, 0),
            new("rgbSplitAngle", "方向 / °", -180, 180, 0),
            new("rgbSplitRadial", "径向", 0, 1, 0, ["关闭", "开启"]),
            new("rgbSplitCenter.x", "中心 X", -width, width * 2, width / 2f),
            new("rgbSplitCenter.y", "中心 Y", -height, height * 2, height / 2f),
            new("rgbSplitReach", "径向作用距离 / px", 1, Math.Max(width, height) * 2, Math.Max(width, height) / 2.0)
        ],
        "Vignette" =>
        [
            new("vignette.amount", "强度", 0, 100, 50),
            new("vignette.midpoint", "中点", 0, 100, 50),
            new("vignette.roundness", "圆度", -100, 100, 0),
            new("vignette.feather", "羽化", 0, 100, 50),
            new("vignette.highlights", "高光保护", 0, 100, 0),
            new("vignette.color.red", "颜色 · 红", 0, 1, 0),
            new("vignette.color.green", "颜色 · 绿", 0, 1, 0),
            new("vignette.color.blue", "颜色 · 蓝", 0, 1, 0)
        ],
        "Tonal Contrast" => [new("tonal.amount", "强度", 0, 100, 50), new("tonal.radius", "局部半径 / px", 1, 100, 16), new("tonal.shadows", "阴影", -100, 100, 100), new("tonal.midtones", "中间调", -100, 100, 100), new("tonal.highlights", "高光", -100, 100, 100)],
        "Sharpen" => [new("sharpen.amount", "锐化强度", 0, 300, 100), new("sharpen.radius", "半径 / px", 0.1, 20, 1)],
        "Reduce Noise" => [new("reduceNoise.strength", "亮度降噪", 0, 100, 50), new("reduceNoise.details", "细节保留", 0, 100, 50), new("reduceNoise.color", "颜色降噪", 0, 100, 50)],
        "Lens Effects" => [
            new("lens.effect", "镜头效果", 0, LensKinds.Length - 1, 0, LensKinds), new("lens.threshold", "光源阈值", 50, 100, 90),
            new("lens.flareAmount", "耀斑强度", 0, 100, 50), new("lens.flareLength", "耀斑长度 / %", 1, 100, 60), new("lens.flareBlue", "镀膜蓝色", 0, 100, 80),
            new("lens.starAmount", "星芒强度", 0, 100, 50), new("lens.starLength", "星芒长度 / %", 2, 40, 12), new("lens.starPoints", "星芒数量", 0, 4, 1, ["4", "6", "8", "12", "14"]), new("lens.starAngle", "星芒角度 / °", -180, 180, 15),
            new("lens.mistStrength", "柔雾强度", 0, 100, 50), new("lens.mistSize", "柔雾范围", 0, 100, 30),
            new("lens.prismAmount", "棱镜强度", 0, 100, 80), new("lens.prismCopies", "棱镜副本数", 1, 8, 5), new("lens.prismOffset", "副本间距 / %", 0, 50, 6), new("lens.prismAngle", "棱镜方向 / °", -180, 180, 180), new("lens.prismBothWays", "双向棱镜", 0, 1, 0, ["关闭", "开启"]), new("lens.prismBlur", "棱镜柔化", 0, 100, 0), new("lens.prismFringe", "棱镜色散", 0, 100, 30),
            new("lens.bokehRadius", "散景半径 / %", 0.5, 6, 2), new("lens.bokehBrightness", "散景高光", 0, 100, 50), new("lens.bokehRing", "散景环形强度", 0, 100, 100), new("lens.bokehShape", "光圈形状", 0, BokehShapes.Length - 1, 0, BokehShapes)], _ => []
    };

    /// <summary>
    /// Walks a dotted key through the settings tree. Inside a JSON array, the part "x" picks
    /// element 0 and any other part picks element 1, matching how Record stores points as [x, y]. A
    /// missing step gives null, which stays null through the remaining parts.
    /// </summary>
    static JsonNode? At(JsonNode root, string path)
    {
        JsonNode? current = root;
        foreach (var part in path.Split('.')) current = current is JsonArray a ? a[part == "x" ? 0 : 1] : current?[part];
        return current;
    }

    public static Dictionary<string, double> Read(string kind, JsonElement? adjustment, int width, int height)
    {
        // Reparses the element into a mutable node tree. With no adjustment, or no
        // filterLayerSettings, every parameter falls back to its default.
        var node = adjustment is { } a ? (JsonNode.Parse(a.GetRawText())?["filterLayerSettings"]) : null;
        var values = new Dictionary<string, double>();
        foreach (var parameter in Parameters(kind, width, height))
        {
            var saved = node == null ? null : At(node, parameter.Key);
            var value = parameter.Default;
            // Only leaf values are read; an object or array at a key keeps the default. Booleans
            // become 1 or 0, and strings are looked up among the choice labels.
            if (saved is JsonValue v)
            {
                // Numbers are taken as they are, except star points. These are saved as a count
                // and mapped back to a choice index, so 8 becomes 2; a count not in the list gives
                // -1, which the clamp below turns into 0.
                if (v.TryGetValue<double>(out var number)) value = parameter.Key == "lens.starPoints" ? Array.IndexOf(new[] { 4, 6, 8, 12, 14 }, (int)number) : number;
                else if (v.TryGetValue<bool>(out var flag)) value = flag ? 1 : 0;
                else if (v.TryGetValue<string>(out var text) && parameter.Choices != null) value = Array.IndexOf(parameter.Choices, text);
            }
            // NaN or infinity falls back to the default, and every value is then forced into its
            // range. For example, a saved prismCopies of 20 reads as 8, and an unknown label (-1)
            // reads as 0.
            values[parameter.Key] = Math.Clamp(double.IsFinite(value) ? value : parameter.Default, parameter.Min, parameter.Max);
        }
        return values;
    }

    public static JsonElement Record(string kind, IReadOnlyDictionary<string, double> values, JsonElement? previous = null)
    {
        // Starts from a copy of the previous adjustment so that unrelated properties survive, and
        // always overwrites kind.
        var root = previous is { } p ? JsonNode.Parse(p.GetRawText())!.AsObject() : new JsonObject();
        root["kind"] = kind;
        // Reuses an existing filterLayerSettings object or attaches a new one.
        var settings = root["filterLayerSettings"] as JsonObject ?? new JsonObject();
        if (root["filterLayerSettings"] == null) root["filterLayerSettings"] = settings;
        foreach (var item in values)
        {
            // Splits the dotted key, then walks or creates nested objects for every part except
            // the last.
            var parts = item.Key.Split('.');
            JsonObject container = settings;
            for (var i = 0; i < parts.Length - 1; i++)
            {
                // When a step is already an [x, y] array from an earlier save, the value goes
                // straight into slot 0 for "x" or slot 1 otherwise. The null container then tells
                // the code below to skip the normal write.
                if (container[parts[i]] is JsonArray pair) { pair[parts[^1] == "x" ? 0 : 1] = item.Value; container = null!; break; }
                if (container[parts[i]] is not JsonObject) container[parts[i]] = new JsonObject();
                container = container[parts[i]]!.AsObject();
            }
            if (container is null) continue;
            // Converts choice indices back to their saved forms. Lens effect and bokeh shape
            // become names, star points become the point count, toggles become booleans, and prism
            // copies become a rounded integer; everything else is written as a double.
            container[parts[^1]] = item.Key switch
            {
                "lens.effect" => JsonValue.Create(LensKinds[(int)item.Value]),
                "lens.bokehShape" => JsonValue.Create(BokehShapes[(int)item.Value]),
                "lens.starPoints" => JsonValue.Create(new[] { 4, 6, 8, 12, 14 }[(int)item.Value]),
                "progressiveRadial" or "progressiveInverted" or "rgbSplitRadial" or "lens.prismBothWays" => JsonValue.Create(item.Value > 0),
                "lens.prismCopies" => JsonValue.Create((int)Math.Round(item.Value)),
                _ => JsonValue.Create(item.Value)
            };
        }
        // Points first written as {x, y} objects are rewritten as two-element arrays, the layout
        // that At and the array branch above read. Both halves are deep-cloned because a node can
        // have only one parent.
        foreach (var key in new[] { "progressiveStart", "progressiveEnd", "rgbSplitCenter" })
            if (settings[key] is JsonObject point) settings[key] = new JsonArray(point["x"]?.DeepClone(), point["y"]?.DeepClone());
        return JsonSerializer.SerializeToElement(root);
    }

    public static LoadedAsset Apply(LoadedAsset source, JsonElement adjustment, double scale)
    {
        // The kind property must be present. Read gets the unscaled size: a 500-pixel-wide preview
        // at scale 0.5 reads as 1000, and pixel distances from the settings are then multiplied by
        // scale.
        var kind = adjustment.GetProperty("kind").GetString()!;
        var v = Read(kind, adjustment, (int)Math.Round(source.Width / scale), (int)Math.Round(source.Height / scale));
        // Masks hold one byte per pixel. They are expanded to opaque gray BGRA, filtered through
        // the same path, and reduced back to one byte by keeping the blue channel of the result.
        if (source.IsMask)
        {
            var rgb = new byte[source.Width * source.Height * 4];
            for (var i = 0; i < source.Pixels.Length; i++) { rgb[i * 4] = rgb[i * 4 + 1] = rgb[i * 4 + 2] = source.Pixels[i]; rgb[i * 4 + 3] = 255; }
            var image = Apply(PixelEngine.Asset(source.Width, source.Height, rgb, false), adjustment, scale);
            return PixelEngine.Asset(source.Width, source.Height, Enumerable.Range(0, source.Width * source.Height).Select(i => image.Pixels[i * 4]).ToArray(), true);
        }
        // Sharpen is handed to PixelEngine.Filter under its own key names, with the radius scaled.
        // Reduce Noise receives its percentages as fractions from 0 to 1.
        if (kind == "Sharpen") return PixelEngine.Filter(source, kind, new Dictionary<string, double> { ["Amount"] = v["sharpen.amount"], ["Radius"] = v["sharpen.radius"] * scale });
        if (kind == "Reduce Noise") return Denoise(source, v["reduceNoise.strength"] / 100, v["reduceNoise.details"] / 100, v["reduceNoise.color"] / 100);
        if (kind == "Lens Effects") return Lens(source, v);
        // The remaining kinds start from a copy. None of their loops writes byte 3, so alpha stays
        // as in the source.
        var output = PixelEngine.Copy(source);
        var w = source.Width; var h = source.Height;
        if (kind == "Progressive Blur")
        {
            // from and to are radii in scaled pixels; when both are near zero, the copy is
            // returned unchanged.
            var from = v["progressiveFrom"] * scale; var to = v["progressiveTo"] * scale; var max = Math.Max(from, to);
            if (max < 0.01) return output;
            // length is the squared start-to-end distance, kept above zero so that coincident
            // points cannot divide by zero.
            var sx = v["progressiveStart.x"] * scale; var sy = v["progressiveStart.y"] * scale; var dx = v["progressiveEnd.x"] * scale - sx; var dy = v["progressiveEnd.y"] * scale - sy; var length = Math.Max(0.0001, dx * dx + dy * dy);
            var levelMap = new float[w * h];
            Parallel.For(0, h, y =>
            {
                for (var x = 0; x < w; x++)
                {
                    // Linear mode projects the pixel onto the start-to-end vector, giving 0 at the
                    // start and 1 at the end. Radial mode divides the distance from the start by
                    // the start-to-end distance. Both are clamped to 0..1 and can be flipped.
                    var t = v["progressiveRadial"] > 0 ? Math.Sqrt(((x - sx) * (x - sx) + (y - sy) * (y - sy)) / length) : ((x - sx) * dx + (y - sy) * dy) / length;
                    t = Math.Clamp(t, 0, 1); if (v["progressiveInverted"] > 0) t = 1 - t;
                    // Stores the wanted radius as a level from 0 to 12, where 12 means max. For
                    // example, from 0, to 35 and t 0.5 give 17.5 px, which is level 6.
                    levelMap[y * w + x] = (float)((from + (to - from) * t) / max * 12);
                }
            });
            var low = source;
            // Builds twelve blurs at max/12, 2max/12 up to max, and blends each pixel between the
            // two blurs around its level; level 0 blends against the unblurred source. Each pass
            // handles only pixels whose whole level equals that pass, with level 12 treated as 11
            // at mix 1. Level 6.0 lands in pass 6 with mix 0, so it takes the 17.5 px blur held in
            // low.
            for (var level = 0; level < 12; level++)
            {
                var high = Blur(source, max * (level + 1) / 12);
                Parallel.For(0, h, y =>
                {
                    for (var x = 0; x < w; x++)
                    {
                        var blend = levelMap[y * w + x];
                        if (Math.Min(11, (int)blend) != level) continue;
                        var index = (y * w + x) * 4; var mix = blend - level;
                        for (var c = 0; c < 3; c++) output.Pixels[index + c] = PixelEngine.Byte(low.Pixels[index + c] * (1 - mix) + high.Pixels[index + c] * mix);
                    }
                });
                low = high;
            }
            return output;
        }
        if (kind == "RGB Split")
        {
            // Optional pre-blur of the source; red and blue are sampled from it, while green keeps
            // the source copy.
            var blurred = v["rgbSplitBlur"] > 0 ? Blur(source, v["rgbSplitBlur"] * scale) : source;
            var distance = v["rgbSplitDistance"] * scale; var angle = v["rgbSplitAngle"] * Math.PI / 180; var cx = v["rgbSplitCenter.x"] * scale; var cy = v["rgbSplitCenter.y"] * scale;
            Parallel.For(0, h, y =>
            {
                for (var x = 0; x < w; x++)
                {
                    // Fixed mode uses one offset for the whole image. y is negated so that
                    // positive angles point up on a raster whose y grows downward.
                    var dx = distance * Math.Cos(angle); var dy = -distance * Math.Sin(angle);
                    // Radial mode scales the offset by the distance from the center over reach.
                    // With reach 500 and distance 5, a pixel 250 px right of center gets dx 2.5.
                    if (v["rgbSplitRadial"] > 0) { dx = (x - cx) * distance / (v["rgbSplitReach"] * scale); dy = (y - cy) * distance / (v["rgbSplitReach"] * scale); }
                    var i = (y * w + x) * 4;
                    // Byte 2 (red) is pulled from one side and byte 0 (blue) from the other,
                    // through alpha-weighted bilinear sampling.
                    output.Pixels[i + 2] = PixelEngine.Byte(Sample(blurred, x - dx, y - dy, 2));
                    output.Pixels[i] = PixelEngine.Byte(Sample(blurred, x + dx, y + dy, 0));
                }
            });
            return output;
        }
        if (kind == "Vignette")
        {
            // Feather is kept above zero because it is used as a divisor below.
            var midpoint = v["vignette.midpoint"] / 100; var feather = Math.Max(0.005, v["vignette.feather"] / 100); var round = v["vignette.roundness"] / 100;
            Parallel.For(0, h, y =>
            {
                for (var x = 0; x < w; x++)
                {
                    // Maps pixel centers to -1..1 on each axis, so the vignette stretches with the
                    // image's aspect ratio.
                    var a = (x + 0.5 - w / 2.0) / (w / 2.0); var b = (y + 0.5 - h / 2.0) / (h / 2.0);
                    // Measures distance in a superellipse norm with exponent 2 + roundness: -100
                    // gives exponent 1 (a diamond), 0 an ellipse, and +100 exponent 3 (squarer).
                    var r = Math.Pow(Math.Pow(Math.Abs(a), 2 + round) + Math.Pow(Math.Abs(b), 2 + round), 1 / (2 + round));
                    var i = (y * w + x) * 4;
                    // Smoothstep ramp from the midpoint outward over the feather width. With
                    // midpoint 0.5 and feather 0.5, r 0.75 gives t 0.5, which stays 0.5 after
                    // smoothstep and becomes 0.25 at amount 50.
                    var amount = Math.Clamp((r - midpoint) / feather, 0, 1);
                    amount = amount * amount * (3 - 2 * amount) * v["vignette.amount"] / 100;
                    // Highlight protection weakens the effect on bright pixels in proportion to
                    // luma.
                    amount *= 1 - Luma(source.Pixels, i) / 255 * v["vignette.highlights"] / 100;
                    // The names follow the blue, green, red byte order so that each byte picks its
                    // matching color setting.
                    var color = new[] { "blue", "green", "red" };
                    for (var c = 0; c < 3; c++) output.Pixels[i + c] = PixelEngine.Byte(source.Pixels[i + c] * (1 - amount) + v[$"vignette.color.{color[c]}"] * 255 * amount);
                }
            });
            return output;
        }
        {
            // Only Bloom / Glow and Tonal Contrast reach this block; both compare each pixel with
            // a blur of the source.
            var blur = Blur(source, v[kind == "Bloom / Glow" ? "bloomRadius" : "tonal.radius"] * scale);
            Parallel.For(0, h, y =>
            {
                for (var x = 0; x < w; x++)
                {
                    var i = (y * w + x) * 4; var luma = Luma(source.Pixels, i) / 255d; var factor = 1.0;
                    // Weights the three tonal settings by quadratic Bernstein terms of luma, so
                    // with all three at 100 the factor is exactly 1 at every luma.
                    if (kind == "Tonal Contrast") factor = (v["tonal.shadows"] * (1 - luma) * (1 - luma) + v["tonal.midtones"] * 2 * luma * (1 - luma) + v["tonal.highlights"] * luma * luma) / 100;
                    // Bloom screens the scaled blur over the source. Tonal contrast pushes the
                    // pixel away from its blur by amount times factor, like an unsharp mask.
                    for (var c = 0; c < 3; c++)
                        output.Pixels[i + c] = kind == "Bloom / Glow" ? PixelEngine.Byte(255 - (255 - source.Pixels[i + c]) * (1 - blur.Pixels[i + c] / 255d * v["bloomAmount"] / 100)) : PixelEngine.Byte(source.Pixels[i + c] + (source.Pixels[i + c] - blur.Pixels[i + c]) * v["tonal.amount"] / 100 * factor);
                }
            });
        }
        return output;
    }

    /// <summary>
    /// Rec. 709 luma weights applied to bytes in blue, green, red order, giving a result from 0 to
    /// 255.
    /// </summary>
    public static double Luma(byte[] p, int i) => p[i] * .0722 + p[i + 1] * .7152 + p[i + 2] * .2126;
    /// <summary>
    /// Bilinear sample of one channel, with coordinates clamped to the image. The four taps are
    /// also weighted by alpha, so transparent neighbors add no color; if all taps are transparent,
    /// the result is 0.
    /// </summary>
    public static double Sample(LoadedAsset asset, double x, double y, int channel)
    {
        x = Math.Clamp(x, 0, asset.Width - 1); y = Math.Clamp(y, 0, asset.Height - 1);
        var x0 = (int)x; var y0 = (int)y; var x1 = Math.Min(x0 + 1, asset.Width - 1); var y1 = Math.Min(y0 + 1, asset.Height - 1); var tx = x - x0; var ty = y - y0;
        double sum = 0, alpha = 0;
        void Add(int xx, int yy, double weight) { var i = yy * asset.Stride + xx * 4; var a = asset.Pixels[i + 3] * weight; alpha += a; sum += asset.Pixels[i + channel] * a; }
        Add(x0, y0, (1 - tx) * (1 - ty)); Add(x1, y0, tx * (1 - ty)); Add(x0, y1, (1 - tx) * ty); Add(x1, y1, tx * ty);
        return alpha > 0 ? sum / alpha : 0;
    }

    /// <summary>
    /// Box-filters in premultiplied alpha with radius r; a sigma under 0.1 returns the same asset.
    /// </summary>
    public static LoadedAsset Blur(LoadedAsset source, double sigma)
    {
        if (sigma < .1) return source;
        // r is sigma rounded, and at least 1.
        var w = source.Width; var h = source.Height; var r = Math.Max(1, (int)Math.Round(sigma));
        var input = new float[w * h * 4]; var output = new float[input.Length];
        // Premultiplies color by alpha so that transparent pixels do not bleed color into their
        // neighbors.
        for (var i = 0; i < input.Length; i += 4)
        {
            input[i + 3] = source.Pixels[i + 3];
            for (var c = 0; c < 3; c++) input[i + c] = source.Pixels[i + c] * input[i + 3] / 255f;
        }
        // The outer loop repeats a horizontal pass and a vertical pass three times, and stacked
        // box passes approximate a Gaussian. After each pass the buffers swap, so input always
        // holds the latest result.
        for (var channel = 0; channel < 3; channel++)
            for (var axis = 0; axis < 2; axis++)
            {
                // Along rows, pixels are 4 floats apart; along columns, they are a full row apart.
                int lines = axis == 0 ? h : w, length = axis == 0 ? w : h, step = axis == 0 ? 4 : w * 4;
                Parallel.For(0, lines, line =>
                {
                    var start = axis == 0 ? line * w * 4 : line * 4;
                    for (var k = 0; k < 4; k++)
                    {
                        double sum = 0;
                        // Seeds the running sum over the window around position 0, repeating the
                        // edge value for taps outside the line. With r 2, taps -2..2 read
                        // positions 0, 0, 0, 1, 2.
                        for (var i = -r; i <= r; i++) sum += input[start + Math.Clamp(i, 0, length - 1) * step + k];
                        for (var i = 0; i < length; i++)
                        {
                            output[start + i * step + k] = (float)(sum / (r * 2 + 1));
                            // Slides the window by adding the entering tap and removing the
                            // leaving one, so the cost per line does not grow with r.
                            sum += input[start + Math.Clamp(i + r + 1, 0, length - 1) * step + k] - input[start + Math.Clamp(i - r, 0, length - 1) * step + k];
                        }
                    }
                });
                (input, output) = (output, input);
            }
        // Un-premultiplies into a copy. Alpha keeps the source's values, and nearly transparent
        // pixels get zero color.
        var result = PixelEngine.Copy(source);
        for (var i = 0; i < input.Length; i += 4)
            for (var c = 0; c < 3; c++) result.Pixels[i + c] = input[i + 3] > .001 ? PixelEngine.Byte(input[i + c] * 255f / input[i + 3]) : (byte)0;
        return result;
    }

    /// <summary>
    /// Bilateral filter over a 5x5 window. Weights fall with spatial distance as exp(-d²/8) and
    /// with luma difference, and are scaled by each neighbor's alpha. details sets the luma
    /// tolerance from 50 at 0 down to 6 at 1; for example, 0.5 gives 28.
    /// </summary>
    static LoadedAsset Denoise(LoadedAsset source, double strength, double details, double color)
    {
        // With strength and color both zero, details has nothing to act on, so an unchanged copy
        // is returned.
        var result = PixelEngine.Copy(source); if (strength == 0 && color == 0) return result;
        var w = source.Width; var h = source.Height; var range = 6 + (1 - details) * 44;
        Parallel.For(0, h, y =>
        {
            for (var x = 0; x < w; x++)
            {
                var index = (y * w + x) * 4; var luma = Luma(source.Pixels, index);
                double weightSum = 0, luminance = 0, r = 0, g = 0, b = 0;
                for (var yy = Math.Max(0, y - 2); yy <= Math.Min(h - 1, y + 2); yy++)
                    for (var xx = Math.Max(0, x - 2); xx <= Math.Min(w - 1, x + 2); xx++)
                    {
                        var n = (yy * w + xx) * 4; var nl = Luma(source.Pixels, n);
                        var weight = Math.Exp(-(nl - luma) * (nl - luma) / (2 * range * range) - ((xx - x) * (xx - x) + (yy - y) * (yy - y)) / 8d) * source.Pixels[n + 3] / 255;
                        weightSum += weight; luminance += nl * weight; r += source.Pixels[n] * weight; g += source.Pixels[n + 1] * weight; b += source.Pixels[n + 2] * weight;
                    }
                // A neighborhood with no alpha keeps the original pixel.
                if (weightSum < .0001) continue;
                // Moves luma toward the weighted mean by the strength fraction.
                var filteredLuma = luma + (luminance / weightSum - luma) * strength;
                double[] old = [source.Pixels[index], source.Pixels[index + 1], source.Pixels[index + 2]], filtered = [r / weightSum, g / weightSum, b / weightSum];
                // Rebuilds each channel from the new luma plus chroma: the original offset from
                // luma is kept by 1 - color, and the filtered offset is added by color.
                for (var c = 0; c < 3; c++) result.Pixels[index + c] = PixelEngine.Byte(filteredLuma + (old[c] - luma) * (1 - color) + (filtered[c] - luminance / weightSum) * color);
            }
        });
        return result;
    }

    /// <summary>
    /// sRGB decode of a byte to linear light from 0 to 1; Gamma is the matching encode back to a
    /// clamped byte.
    /// </summary>
    static double Linear(double x) { x /= 255; return x <= .04045 ? x / 12.92 : Math.Pow((x + .055) / 1.055, 2.4); }
    static byte Gamma(double x) => PixelEngine.Byte(255 * (x <= .0031308 ? x * 12.92 : 1.055 * Math.Pow(x, 1 / 2.4) - .055));

    /// <summary>
    /// Works in linear light per pixel and channel. highlights keeps only the bright parts: luma
    /// above the threshold ramps from 0 to 1 and scales the linear color. Flare and star smear
    /// these highlights along lines and add them, mist adds a wide blur, prism blends shifted
    /// copies offset per channel, and bokeh replaces the pixel with a weighted disc average.
    /// Lengths are percentages of the longer side.
    /// </summary>
    static LoadedAsset Lens(LoadedAsset source, Dictionary<string, double> v)
    {
        var w = source.Width; var h = source.Height; var side = Math.Max(w, h); double xz(string name) => v["lens." + name];
        var effect = (int)xz("effect");
        var result = PixelEngine.Copy(source);
        // Only mist and prism use a pre-blur; a sigma of 0 makes Blur return the source.
        var softened = Blur(source, effect == 2 ? 1 + xz("mistSize") / 100 * side * .06 : effect == 3 ? xz("prismBlur") / 100 * side * .025 : 0);
        var highlights = PixelEngine.Copy(source);
        // Capped at 0.95 so that the ramp divisor stays at least 0.05.
        var threshold = Math.Min(.95, xz("threshold") / 100);
        for (var i = 0; i < highlights.Pixels.Length; i += 4)
        {
            var amount = Math.Clamp((Luma(source.Pixels, i) / 255 - threshold) / (1 - threshold), 0, 1);
            for (var c = 0; c < 3; c++) highlights.Pixels[i + c] = Gamma(Linear(source.Pixels[i + c]) * amount);
        }
        // A small blur softens the highlights before they are streaked.
        if (effect is 0 or 1) highlights = Blur(highlights, Math.Max(.5, side * .001));

        Parallel.For(0, h, y =>
        {
            for (var x = 0; x < w; x++)
            {
                var i = (y * w + x) * 4;
                for (var c = 0; c < 3; c++)
                {
                    var original = Linear(source.Pixels[i + c]); var value = original;
                    if (effect is 0 or 1)
                    {
                        // Star rays are full lines through the pixel, so half the point count is
                        // enough. For example, 6 points give 3 rays at starAngle, +60° and +120°.
                        // The flare is a single horizontal line.
                        var rays = effect == 0 ? 1 : new[] { 4, 6, 8, 12, 14 }[(int)xz("starPoints")] / 2;
                        var distance = side * xz(effect == 0 ? "flareLength" : "starLength") / 100;
                        double total = 0;
                        for (var i0 = 0; i0 < rays; i0++)
                        {
                            var angle = effect == 0 ? 0 : xz("starAngle") * Math.PI / 180 + i0 * Math.PI / rays;
                            double sum = 0, count = 0;
                            // Takes 65 samples from -distance to distance, with weights falling as
                            // exp(-4|f|) so that streaks fade outward.
                            for (var s = -32; s <= 32; s++)
                            {
                                var fraction = s / 32.0; var weight = Math.Exp(-Math.Abs(fraction) * 4);
                                sum += Linear(Sample(highlights, x + fraction * distance * Math.Cos(angle), y - fraction * distance * Math.Sin(angle), c)) * weight; count += weight;
                            }
                            total += sum / count;
                        }
                        // The flare tint lowers green and red (bytes 1 and 2) by flareBlue, red
                        // more strongly, and leaves blue unchanged; star light is not tinted.
                        var tint = effect == 0 && c != 0 ? 1 - xz("flareBlue") / 100 * (c == 2 ? .75 : .35) : 1.0;
                        value += total * xz(effect == 0 ? "flareAmount" : "starAmount") / 100 * 6 * tint;
                    }
                    else if (effect == 2) value += Linear(softened.Pixels[i + c]) * xz("mistStrength") / 100 * .65;
                    else if (effect == 3)
                    {
                        var angle = xz("prismAngle") * Math.PI / 180; double shifted = 0, weightSum = 0;
                        var copies = (int)Math.Round(xz("prismCopies"));
                        // With both ways on, the copies are repeated on the opposite side.
                        foreach (var side0 in xz("prismBothWays") > 0 ? new[] { -1, 1 } : new[] { 1 })
                            for (var copy = 1; copy <= copies; copy++)
                            {
                                // Each copy shifts further by prismOffset percent of the longer
                                // side. The fringe adds a per-channel shift of -1, 0 or +1 units
                                // for blue, green and red, and the 1/copy weight fades the far
                                // copies.
                                var offset = side0 * (copy * xz("prismOffset") * side / 100 + (c - 1) * xz("prismFringe") * side / 10000);
                                var weight = 1.0 / copy;
                                shifted += Linear(Sample(softened, x - offset * Math.Cos(angle), y + offset * Math.Sin(angle), c)) * weight; weightSum += weight;
                            }
                        var amount = xz("prismAmount") / 100;
                        // At prismAmount 100, the result is half original and half the averaged
                        // copies.
                        value = original * (1 - amount * .5) + shifted / Math.Max(1, weightSum) * amount * .5;
                    }
                    else
                    {
                        var radius = xz("bokehRadius") * side / 100;
                        double total = 0, totalWeight = 0;
                        var shape = (int)xz("bokehShape");
                        // 64 samples on a golden-angle spiral with square-root radii, spread
                        // evenly over a disc.
                        for (var sample = 0; sample < 64; sample++)
                        {
                            var angle = sample * Math.PI * (3 - Math.Sqrt(5)); var fraction = Math.Sqrt((sample + .5) / 64);
                            // bokehRing squeezes the fractions into ring/2..1, which empties the
                            // center; at 100, the samples lie in the outer half.
                            var ring = xz("bokehRing") / 100; fraction = fraction * (1 - ring * .5) + ring * .5;
                            // Hexagon stretches the radius by the polar equation of a regular
                            // hexagon. Oval narrows x to 0.6, and cat's eye narrows x further as
                            // the pixel nears the image edge, down to 0.25.
                            if (shape == 1) fraction *= Math.Cos(Math.PI / 6) / Math.Cos((angle % (Math.PI / 3)) - Math.PI / 6);
                            var px = Math.Cos(angle) * fraction * radius * (shape == 2 ? .6 : 1); var py = Math.Sin(angle) * fraction * radius;
                            if (shape == 3) { var edge = Math.Sqrt(Math.Pow((x - w / 2.0) / w, 2) + Math.Pow((y - h / 2.0) / h, 2)); px *= Math.Max(.25, 1 - edge); }
                            var sampled = Linear(Sample(source, x + px, y + py, c));
                            // Brighter samples weigh more, up to 4 times at bokehBrightness 100
                            // and full linear value, so highlights dominate the discs.
                            var weight = 1 + sampled * xz("bokehBrightness") / 100 * 3; total += sampled * weight; totalWeight += weight;
                        }
                        value = total / totalWeight;
                    }
                    // Only color bytes are written, so alpha keeps the source's values.
                    result.Pixels[i + c] = Gamma(value);
                }
            }
        });
        return result;
    }
}
