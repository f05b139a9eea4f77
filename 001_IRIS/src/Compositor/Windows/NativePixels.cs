/*
 * Runs pixel adjustments on layer images through a native library, with a managed fallback for
 * heal and fill. Each public entry converts the asset's BGRA, or one-byte mask, pixels into a
 * packed premultiplied RGBA buffer. It lets one or more native kernels rewrite that buffer in
 * place, then converts it back into a new asset with the source's dimensions. Whether the library
 * can be used is probed once and cached in Available. Adjustment settings arrive as JSON elements
 * or name-to-value dictionaries, and absent or mistyped entries fall back to per-setting defaults.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Linq;

namespace Compositor.Windows;

public static class NativePixels
{
    const string Library = "NativePixel.dll";

    [DllImport(Library, EntryPoint = "adjust_black_white", CallingConvention = CallingConvention.Cdecl)]
    static extern void BlackWhite([In, Out] byte[] p, nuint w, nuint h, nuint s, float[] weights, int tint, double hue, double saturation);
    [DllImport(Library, EntryPoint = "adjust_color_balance", CallingConvention = CallingConvention.Cdecl)]
    static extern void ColorBalance([In, Out] byte[] p, nuint w, nuint h, nuint s, float[] shadows, float[] midtones, float[] highlights, int preserve);
    [DllImport(Library, EntryPoint = "adjust_gradient_map", CallingConvention = CallingConvention.Cdecl)]
    static extern void GradientMap([In, Out] byte[] p, nuint w, nuint h, nuint s, byte[] table);
    [DllImport(Library, EntryPoint = "adjust_grain", CallingConvention = CallingConvention.Cdecl)]
    static extern void Grain([In, Out] byte[] p, nuint w, nuint h, nuint s, double amount, double size, double roughness, uint seed, double x, double y, double units);
    [DllImport(Library, EntryPoint = "noise_add", CallingConvention = CallingConvention.Cdecl)]
    static extern void Noise([In, Out] byte[] p, nuint w, nuint h, nuint s, float amount, int gaussian, int mono, uint seed);
    [DllImport(Library, EntryPoint = "cube_apply", CallingConvention = CallingConvention.Cdecl)]
    static extern void Cube([In, Out] byte[] p, nuint count, float[] cube, int dimension);

    [DllImport(Library, EntryPoint = "lens_distort", CallingConvention = CallingConvention.Cdecl)]
    static extern void LensDistort(byte[] source, [Out] byte[] destination, nuint w, nuint h, nuint s, double k);
    [DllImport(Library, EntryPoint = "spot_heal", CallingConvention = CallingConvention.Cdecl)]
    static extern int SpotHeal([In, Out] byte[] p, byte[] coverage, nuint w, nuint h, nuint s, float opacity, int mode, uint seed);
    [DllImport(Library, EntryPoint = "content_fill", CallingConvention = CallingConvention.Cdecl)]
    static extern int ContentFill([In, Out] byte[] p, nuint s, byte[] coverage, nuint ms, int w, int h);
    [DllImport(Library, EntryPoint = "adjust_tonal_contrast", CallingConvention = CallingConvention.Cdecl)]
    static extern void TonalContrast([In, Out] byte[] p, byte[] blur, nuint w, nuint h, nuint s, nuint bs, double amount, double shadows, double midtones, double highlights);
    [DllImport(Library, EntryPoint = "adjust_colored_vignette", CallingConvention = CallingConvention.Cdecl)]
    static extern void ColoredVignette([In, Out] byte[] p, nuint w, nuint h, nuint s, double x, double y, double fw, double fh, int fill, double amount, double midpoint, double roundness, double feather, double highlights, double r, double g, double b);
    [DllImport(Library, EntryPoint = "adjust_camera_raw", CallingConvention = CallingConvention.Cdecl)]
    static extern void RawLight([In, Out] byte[] p, nuint w, nuint h, nuint s, double r, double g, double b, double exposure, double contrast, double highlights, double shadows, double whites, double blacks, double vibrance, double saturation, int clipping);
    [DllImport(Library, EntryPoint = "adjust_camera_raw_effects", CallingConvention = CallingConvention.Cdecl)]
    static extern void RawEffects([In, Out] byte[] p, nuint w, nuint h, nuint s, double texture, double clarity, double dehaze, double glow, int glowStyle, double glowRange, double glowSpread, double warmth, double vignette, double midpoint, double roundness, double feather, double highlights, int style, double scale);
    [DllImport(Library, EntryPoint = "adjust_camera_raw_detail", CallingConvention = CallingConvention.Cdecl)]
    static extern void RawDetail([In, Out] byte[] p, nuint w, nuint h, nuint s, double amount, double radius, double detail, double masking, double luminance, double lumDetail, double lumContrast, double color, double colorDetail, double smoothness, double scale);
    [DllImport(Library, EntryPoint = "adjust_camera_raw_optics", CallingConvention = CallingConvention.Cdecl)]
    static extern void RawOptics([In, Out] byte[] p, nuint w, nuint h, nuint s, int chromatic, int profile, double profileD, double profileV, double distortion, double purple, double purpleLow, double purpleHigh, double green, double greenLow, double greenHigh, double vignette, double midpoint, double scale);
    [DllImport(Library, EntryPoint = "adjust_camera_raw_calibration", CallingConvention = CallingConvention.Cdecl)]
    static extern void Calibration([In, Out] byte[] p, nuint w, nuint h, nuint s, double shadow, double rh, double rs, double gh, double gs, double bh, double bs, int version);

    /// <summary>
    /// Loads the library from the application base directory and requires both the content_fill and
    /// cube_apply exports. The handle is freed right after the check, so this only tests that the
    /// library is present and complete.
    /// </summary>
    static bool Probe()
    {
        if (!NativeLibrary.TryLoad(Path.Combine(AppContext.BaseDirectory, Library), out var handle))
            return false;
        var ok = NativeLibrary.TryGetExport(handle, "content_fill", out _) && NativeLibrary.TryGetExport(handle, "cube_apply", out _);
        NativeLibrary.Free(handle);
        return ok;
    }

    /// <summary>
    /// Evaluated once when the class is first used, so a library added later is not noticed while
    /// the process runs.
    /// </summary>
    public static bool Available { get; } = Probe();

    /// <summary>
    /// Builds a packed buffer with four bytes per pixel, reordering BGRA to RGBA and premultiplying
    /// colour by alpha with rounding. For example, blue 200 at alpha 128 becomes (200·128+127)/255
    /// = 100. A mask reads one byte per pixel through its stride, copies it to all three colour
    /// channels and gets alpha 255. The checked multiply throws on size overflow instead of
    /// allocating a short buffer.
    /// </summary>
    static byte[] Encode(LoadedAsset asset)
    {
        var output = new byte[checked(asset.Width * asset.Height * 4)];
        for (var y = 0; y < asset.Height; y++)
            for (var x = 0; x < asset.Width; x++)
            {
                var source = y * asset.Stride + x * (asset.IsMask ? 1 : 4);
                var target = (y * asset.Width + x) * 4;
                var alpha = asset.IsMask ? 255 : asset.Pixels[source + 3];
                for (var channel = 0; channel < 3; channel++)
                    output[target + channel] = (byte)((asset.Pixels[source + (asset.IsMask ? 0 : 2 - channel)] * alpha + 127) / 255);
                output[target + 3] = (byte)alpha;
            }
        return output;
    }

    /// <summary>
    /// Inverts Encode: colour is divided by alpha again, so the stored 100 at alpha 128 comes back
    /// as about 199, and the channels return to BGRA order. Where the kernel left alpha at 0, the
    /// colour cannot be recovered, so the source pixel's original colour is kept. A mask takes only
    /// the red channel. The output is packed, whatever the source stride.
    /// </summary>
    static LoadedAsset Decode(LoadedAsset asset, byte[] rgba)
    {
        var output = new byte[checked(asset.Width * asset.Height * (asset.IsMask ? 1 : 4))];
        for (var i = 0; i < asset.Width * asset.Height; i++)
        {
            var alpha = rgba[i * 4 + 3];
            if (asset.IsMask) output[i] = rgba[i * 4];
            else
            {
                for (var channel = 0; channel < 3; channel++)
                    output[i * 4 + channel] = alpha == 0
                        ? asset.Pixels[i / asset.Width * asset.Stride + i % asset.Width * 4 + channel]
                        : PixelEngine.Byte(rgba[i * 4 + 2 - channel] * 255.0 / alpha);
                output[i * 4 + 3] = (byte)alpha;
            }
        }
        return PixelEngine.Asset(asset.Width, asset.Height, output, asset.IsMask);
    }

    /// <summary>
    /// Passes width·4 as the stride because Encode always packs rows. The kernel must write its
    /// result into the same array, since Decode reads only that buffer.
    /// </summary>
    static LoadedAsset Run(LoadedAsset source, Action<byte[], nuint, nuint, nuint> kernel)
    {
        if (!Available) throw new InvalidOperationException("缺少像素处理引擎，请使用完整安装包或运行 build-windows.ps1 重新构建。");
        var rgba = Encode(source);
        kernel(rgba, (nuint)source.Width, (nuint)source.Height, (nuint)(source.Width * 4));
        return Decode(source, rgba);
    }

    /// <summary>
    /// Returns the fallback unless obj is a JSON object holding key as a number. A default
    /// JsonElement from a missing section therefore yields the fallback for every key.
    /// </summary>
    static double N(JsonElement obj, string key, double fallback = 0)
        => obj.ValueKind == JsonValueKind.Object && obj.TryGetProperty(key, out var value) && value.ValueKind == JsonValueKind.Number ? value.GetDouble() : fallback;

    /// <summary>
    /// If the key exists, only JSON true counts as true. A present false, string or number gives
    /// false, not the fallback.
    /// </summary>
    static bool B(JsonElement obj, string key, bool fallback = false)
        => obj.ValueKind == JsonValueKind.Object && obj.TryGetProperty(key, out var value) ? value.ValueKind == JsonValueKind.True : fallback;

    /// <summary>
    /// Returns null when the library is missing or the kind is not one of the handled names,
    /// leaving the caller to use another path. The kind property must exist, because GetProperty
    /// throws when it is absent.
    /// </summary>
    public static LoadedAsset? Adjustment(LoadedAsset source, JsonElement adjustment, double scale)
    {
        if (!Available) return null;
        string kind = adjustment.GetProperty("kind").GetString()!;
        // Yields a default element when the section is absent or not an object, so N and B supply
        // defaults for all of its settings.
        JsonElement Section(string name)
            => adjustment.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.Object ? value : default;
        switch (kind)
        {
            // The cube built from the settings is applied with dimension 33 to w·h pixels, without
            // any stride.
            case "Hue/Saturation": return Run(source, (p, w, h, s) => NativePixels.Cube(p, w * h, HueSaturationPixels.Cube(adjustment), 33));
            case "Black & White":
            {
                var bw = Section("blackWhiteSettings");
                var names = new[] { "reds", "yellows", "greens", "cyans", "blues", "magentas" };
                var defaults = new[] { 40.0, 60, 40, 60, 20, 80 };
                // Each weight is scaled from percent to a fraction. An absent "reds" uses 40 and
                // becomes 0.4.
                var weights = names.Select((n, i) => (float)(N(bw, n, defaults[i]) / 100)).ToArray();
                return Run(source, (p, w, h, s) => NativePixels.BlackWhite(p, w, h, s, weights, B(bw, "tint", false) ? 1 : 0, N(bw, "tintHue", 40), N(bw, "tintSaturation", 20) / 100));
            }
            case "Color Balance":
            {
                var cb = Section("colorBalanceSettings");
                string[] axes = ["CyanRed", "MagentaGreen", "YellowBlue"];
                // Builds the three axis values for one tonal range, for example "shadowCyanRed",
                // each divided by 100.
                float[] Range(string prefix) => axes.Select(n => (float)(N(cb, prefix + n, 0) / 100)).ToArray();
                return Run(source, (p, w, h, s) => NativePixels.ColorBalance(p, w, h, s, Range("shadow"), Range("mid"), Range("highlight"), B(cb, "preserveLuminosity", true) ? 1 : 0));
            }
            case "Gradient Map":
            {
                var gm = Section("gradientMapSettings");
                JsonElement stops = default, interpolation = default;
                // The colour at the dark end is read from "shadows" and the one at the light end
                // from "highlights". If either is missing, N falls back to 0 for the dark end and
                // 1 for the light end, giving black to white.
                if (gm.ValueKind == JsonValueKind.Object) { gm.TryGetProperty("shadows", out stops); gm.TryGetProperty("highlights", out interpolation); }
                var table = new byte[256 * 3];
                string[] channels = ["red", "green", "blue"];
                for (var i = 0; i < 256; i++)
                {
                    // Reversal mirrors the position. Entry 0 then takes the highlights colour and
                    // entry 255 takes the shadows colour.
                    var position = B(gm, "reversed", false) ? 1 - i / 255.0 : i / 255.0;
                    for (var channel = 0; channel < 3; channel++)
                        table[i * 3 + channel] = PixelEngine.Byte(255 * (N(stops, channels[channel]) * (1 - position) + N(interpolation, channels[channel], 1) * position));
                }
                return Run(source, (p, w, h, s) => NativePixels.GradientMap(p, w, h, s, table));
            }
            case "Grain":
            {
                var grain = Section("grainSettings");
                // Units are the reciprocal of scale, floored at 0.0001 to avoid dividing by zero.
                // A scale of 0.5 passes 2.
                return Run(source, (p, w, h, s) => NativePixels.Grain(p, w, h, s, N(grain, "amount", 25), N(grain, "size", 1.5), N(grain, "roughness", 50), (uint)N(grain, "seed"), 0, 0, 1 / Math.Max(0.0001, scale)));
            }
            // Gaussian distribution is chosen only when noiseDistribution is exactly the string
            // "Gaussian". Any other value picks the other mode.
            case "Add Noise": return Run(source, (p, w, h, s) => NativePixels.Noise(p, w, h, s, (float)N(adjustment, "noiseAmount", 10), adjustment.TryGetProperty("noiseDistribution", out var d) && d.GetString() == "Gaussian" ? 1 : 0, B(adjustment, "noiseMonochromatic", false) ? 1 : 0, (uint)N(adjustment, "noiseSeed")));
            default: return null;
        }
    }

    public static LoadedAsset Lens(LoadedAsset source, double strength)
        => Run(source, (p, w, h, s) =>
        {
            // Distortion needs a separate output buffer because it reads from the source while
            // writing. The result is copied back into p so that Decode sees it.
            var destination = new byte[p.Length];
            LensDistort(p, destination, w, h, s, strength);
            destination.CopyTo(p, 0);
        });

    public static LoadedAsset Heal(LoadedAsset source, byte[] coverage, double opacity, int mode = 0)
    {
        // Validation happens before the availability check, so mismatched coverage is rejected on
        // both the native and the managed path.
        CheckCoverage(source, coverage);
        if (!Available) return Inpaint(source, coverage, opacity);
        return Run(source, (p, w, h, s) =>
        {
            // A negative return is treated as an allocation failure inside the library.
            if (SpotHeal(p, coverage, w, h, s, (float)opacity, mode, 12345) < 0) throw new OutOfMemoryException("污点修复内存不足。");
        });
    }

    public static LoadedAsset Fill(LoadedAsset source, byte[] coverage)
    {
        CheckCoverage(source, coverage);
        if (!Available) return Inpaint(source, coverage, 1);
        return Run(source, (p, w, h, s) =>
        {
            // Coverage is one byte per pixel, so its stride is the width. A negative result means
            // out of memory, and zero means nothing outside the selection could be sampled.
            var result = ContentFill(p, s, coverage, w, (int)w, (int)h);
            if (result < 0) throw new OutOfMemoryException("内容识别填充内存不足。");
            if (result == 0) throw new InvalidOperationException("内容识别填充需要在选区外保留可取样区域。");
        });
    }

    static void CheckCoverage(LoadedAsset source, byte[] coverage)
    {
        // Only colour layers can be healed or filled. Coverage must hold exactly one byte per
        // pixel.
        if (source.IsMask || coverage.Length != checked(source.Width * source.Height)) throw new ArgumentException("覆盖范围必须与像素图层一致。");
    }

    /// <summary>
    /// Managed path of heal and fill for when the library is absent: the covered pixels are filled
    /// ring by ring from the outside in, each taking the alpha-weighted mean of its known
    /// neighbours, and the result is blended over the source by coverage × opacity.
    /// </summary>
    static LoadedAsset Inpaint(LoadedAsset source, byte[] coverage, double opacity)
    {
        int width = source.Width, height = source.Height;
        // A pixel counts as known only where coverage is 0. Any partial coverage marks it for
        // filling.
        var known = coverage.Select(value => value == 0).ToArray();
        if (!known.Contains(true)) throw new InvalidOperationException("内容识别填充需要在选区外保留可取样区域。");
        var filled = PixelEngine.Copy(source);
        IEnumerable<int> Neighbours(int index)
        {
            int x = index % width, y = index / width;
            for (int dy = -1; dy <= 1; dy++)
                for (int dx = -1; dx <= 1; dx++)
                    if ((dx != 0 || dy != 0) && x + dx >= 0 && x + dx < width && y + dy >= 0 && y + dy < height) yield return (y + dy) * width + x + dx;
        }
        // The first ring holds the unknown pixels with at least one known 8-connected neighbour.
        var front = Enumerable.Range(0, known.Length).Where(index => !known[index] && Neighbours(index).Any(n => known[n])).ToList();
        while (front.Count > 0)
        {
            // The whole ring is computed before any of it is written, so pixels in one ring never
            // sample each other.
            var ring = front.Select(index =>
            {
                double alpha = 0, blue = 0, green = 0, red = 0; int count = 0;
                foreach (var n in Neighbours(index).Where(n => known[n]))
                {
                    int p = n * 4; double a = filled.Pixels[p + 3];
                    alpha += a; blue += filled.Pixels[p] * a; green += filled.Pixels[p + 1] * a; red += filled.Pixels[p + 2] * a; count++;
                }
                // Colour is weighted by neighbour alpha, and alpha is the plain mean. For example,
                // neighbours at alpha 255 and 0 give the first one's colour at alpha 127.5. If
                // every neighbour is transparent, the pixel becomes all zeros.
                return (index, pixel: alpha == 0 ? new byte[4] : new[] { PixelEngine.Byte(blue / alpha), PixelEngine.Byte(green / alpha), PixelEngine.Byte(red / alpha), PixelEngine.Byte(alpha / count) });
            }).ToList();
            foreach (var (index, pixel) in ring) { pixel.CopyTo(filled.Pixels, index * 4); known[index] = true; }
            // The next ring is the still-unknown neighbours of the pixels just filled. The loop
            // ends once no unknown pixel touches a known one.
            front = ring.SelectMany(item => Neighbours(item.index)).Where(n => !known[n]).Distinct().ToList();
        }
        var result = PixelEngine.Copy(source);
        for (int i = 0; i < coverage.Length; i++)
        {
            // The blend weight is coverage times opacity clamped to 0–1. For example, coverage 255
            // at opacity 0.5 moves each channel halfway toward the filled value, and pixels with
            // coverage 0 stay unchanged.
            double weight = coverage[i] / 255.0 * Math.Clamp(opacity, 0, 1);
            for (int c = 0; c < 4; c++) result.Pixels[i * 4 + c] = PixelEngine.Byte(source.Pixels[i * 4 + c] + (filled.Pixels[i * 4 + c] - source.Pixels[i * 4 + c]) * weight);
        }
        return result;
    }

    public static LoadedAsset Tonal(LoadedAsset source, LoadedAsset blurred, IReadOnlyDictionary<string, double> values)
    {
        double V(string name, double fallback) => values.TryGetValue(name, out var value) ? value : fallback;
        // The blurred asset is encoded separately and given the source stride, so it must have the
        // source's dimensions.
        var blur = Encode(blurred);
        return Run(source, (p, w, h, s) => TonalContrast(p, blur, w, h, s, s, V("Amount", 50), V("Shadows", 100), V("Midtones", 100), V("Highlights", 100)));
    }

    public static LoadedAsset Vignette(LoadedAsset source, IReadOnlyDictionary<string, double> values)
    {
        double V(string name, double fallback) => values.TryGetValue(name, out var value) ? value : fallback;
        // The vignette frame spans the whole image, from 0,0 to w,h.
        return Run(source, (p, w, h, s) => ColoredVignette(p, w, h, s, 0, 0, w, h, 0, V("Amount", 50), V("Midpoint", 50), V("Roundness", 0), V("Feather", 50), V("Highlights", 0), V("Red", 0), V("Green", 0), V("Blue", 0)));
    }

    public static LoadedAsset PhotoLight(LoadedAsset source, IReadOnlyDictionary<string, double> values)
        => Run(source, (p, w, h, s) => ApplyRawLight(p, w, h, s, values));

    static void ApplyRawLight(byte[] pixels, nuint width, nuint height, nuint stride, IReadOnlyDictionary<string, double> values)
    {
        // Any missing setting reads as 0.
        double V(string name) => values.GetValueOrDefault(name);
        var t = V("Temperature") / 100;
        var ti = V("Tint") / 100;
        // Temperature and tint become channel gains. For example, Temperature 50 with Tint 0 gives
        // red 1.175, green 1 and blue 0.825.
        RawLight(pixels, width, height, stride, 1 + 0.35 * t + 0.15 * ti, 1 - 0.3 * ti, 1 - 0.35 * t + 0.15 * ti, V("Exposure"), V("Contrast"), V("Highlights"), V("Shadows"), V("Whites"), V("Blacks"), V("Vibrance"), V("Saturation"), 0);
    }

    /// <summary>
    /// All stages rewrite the same buffer in turn, so each one works on the previous stage's
    /// output: calibration, light, effects, grain, detail, then optics.
    /// </summary>
    public static LoadedAsset CameraRaw(LoadedAsset source, IReadOnlyDictionary<string, double> values)
        => Run(source, (p, w, h, s) =>
        {
            double A(string name, double fallback = 0) => values.TryGetValue(name, out var value) ? value : fallback;
            Calibration(p, w, h, s, A("Shadow Tint"), A("Red Hue"), A("Red Saturation"), A("Green Hue"), A("Green Saturation"), A("Blue Hue"), A("Blue Saturation"), 5);
            ApplyRawLight(p, w, h, s, values);
            RawEffects(p, w, h, s, A("Texture"), A("Clarity"), A("Dehaze"), A("Glow"), (int)A("Glow Style"), A("Glow Range"), A("Glow Spread"), A("Glow Warmth"), A("Vignette"), A("Vignette Midpoint", 50), A("Vignette Roundness"), A("Vignette Feather", 50), A("Vignette Highlights"), (int)A("Vignette Style"), 1);
            // Grain runs only for a positive amount. Grain Size 0–100 maps linearly to 0.5–20, so
            // the default 25 gives 5.375.
            if (A("Grain") > 0) Grain(p, w, h, s, A("Grain"), .5 + A("Grain Size", 25) / 100 * 19.5, A("Grain Roughness", 50), 12345, 0, 0, 1);
            RawDetail(p, w, h, s, A("Sharpening"), A("Sharpen Radius", 1), A("Sharpen Detail", 25), A("Sharpen Masking"), A("Luminance Noise"), A("Luminance Detail", 50), A("Luminance Contrast"), A("Color Noise"), A("Color Detail", 50), A("Color Smoothness", 50), 1);
            RawOptics(p, w, h, s, A("Remove Chromatic Aberration") > 0 ? 1 : 0, 0, 0, 0, A("Distortion") / 100, A("Purple Amount"), A("Purple Hue Low", 30), A("Purple Hue High", 70), A("Green Amount"), A("Green Hue Low", 40), A("Green Hue High", 60), A("Lens Vignette"), A("Lens Midpoint", 50), 1);
        });
}
