/*
 * Recolours pixels by hue range: Cube turns a Hue/Saturation adjustment held in JSON into a
 * 33×33×33 RGB lookup table, and Apply samples that table for each pixel with trilinear
 * interpolation. Cube first sums each named range's hue, saturation and lightness offsets into a
 * per-degree profile, weighting each by its band curve. It then passes every grid colour through
 * Hsl, the profile or colorize settings, and Rgb. Built tables are cached under their raw JSON
 * text behind a shared lock.
 */
using System.Text.Json;

namespace Compositor.Windows;

public static class HueSaturationPixels
{
    /// <summary>
    /// Order matters: an entry's index selects its row in Bands, and index 0 is treated as the
    /// unweighted master range.
    /// </summary>
    public static readonly string[] Ranges = ["Master", "Reds", "Yellows", "Greens", "Cyans", "Blues", "Magentas"];
    /// <summary>
    /// Each row is falloffStart, rangeStart, rangeEnd, falloffEnd in degrees, and a row may wrap
    /// past 360 as the Reds row does.
    /// </summary>
    private static readonly double[][] Bands =
    [
        new double[]{ 0,0,360,360 }, new double[]{ 315,345,15,45 }, new double[]{ 15,45,75,105 }, new double[]{ 75,105,135,165 },
        new double[]{ 135,165,195,225 }, new double[]{ 195,225,255,285 }, new double[]{ 255,285,315,345 }
    ];
    private static readonly object CacheLock = new();
    /// <summary>
    /// Holds at most eight tables; see the eviction at the end of Cube.
    /// </summary>
    private static readonly Dictionary<string, float[]> Cache = [];

    /// <summary>
    /// Returns the fallback when the element isn't an object, or the key is missing or isn't a
    /// number.
    /// </summary>
    private static double N(JsonElement obj, string key, double fallback = 0) => obj.ValueKind == JsonValueKind.Object && obj.TryGetProperty(key, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetDouble() : fallback;
    private static bool B(JsonElement obj, string key) => obj.ValueKind == JsonValueKind.Object && obj.TryGetProperty(key, out var v) && v.ValueKind == JsonValueKind.True;
    /// <summary>
    /// Accepts an object or a flat array of alternating name and value entries; in the array form a
    /// trailing unpaired element is ignored, and a repeated name keeps its last value.
    /// </summary>
    private static Dictionary<string, JsonElement> Dictionary(JsonElement obj, string key)
    {
        var result = new Dictionary<string, JsonElement>();
        if (obj.ValueKind != JsonValueKind.Object || !obj.TryGetProperty(key, out var value)) return result;
        if (value.ValueKind == JsonValueKind.Object) foreach (var prop in value.EnumerateObject()) result[prop.Name] = prop.Value;
        else if (value.ValueKind == JsonValueKind.Array) for (var i = 0; i + 1 < value.GetArrayLength(); i += 2) result[value[i].GetString()!] = value[i+1];
        return result;
    }
    /// <summary>
    /// Maps any angle, negatives included, into [0, 360); for example -45 becomes 315.
    /// </summary>
    private static double Wrap(double v) => ((v % 360) + 360) % 360;
    /// <summary>
    /// Gives a hue's membership in a band: 0 outside, a linear rise through the lower falloff, 1
    /// inside the range, then a linear fall. Positions are measured from falloffStart with wrap, so
    /// for Reds a hue of 330 sits 15 into a 30-degree ramp and weighs 0.5, a hue of 0 weighs 1, and
    /// a hue of 30 weighs (90-75)/(90-60) = 0.5.
    /// </summary>
    private static double Weight(double hue, double[] band)
    {
        var overall = Wrap(band[3] - band[0]);
        var p = Wrap(hue - band[0]);
        // A band whose ends coincide after wrapping, like Master's 0 and 360, covers every hue.
        if (overall == 0) return 1;
        if (p > overall) return 0;
        var ap = Wrap(band[1] - band[0]);
        var bp = Wrap(band[2] - band[0]);
        return p < ap ? p / ap : p <= bp ? 1 : (overall - p) / (overall - bp);
    }

    /// <summary>
    /// Converts RGB to HSL for inputs in 0..1 and returns hue in degrees; grey inputs get hue 0 and
    /// saturation 0.
    /// </summary>
    public static (double h, double s, double l) Hsl(double r, double g, double b)
    {
        var max = Math.Max(r, Math.Max(g, b)); var min = Math.Min(r, Math.Min(g, b));
        var l = (max + min) / 2; var d = max - min;
        if (d == 0) return (0, 0, l);
        var h = max == r ? (g - b) / d : max == g ? (b - r) / d + 2 : (r - g) / d + 4;
        // When l is 0 or 1 this divisor is 0, but then max equals min, so the grey return above
        // has already been taken.
        return (Wrap(h * 60), Math.Min(1, d / (1 - Math.Abs(2 * l - 1))), l);
    }

    /// <summary>
    /// Inverse of Hsl: computes chroma and the middle component x, places them by 60-degree sector,
    /// then adds m to reach the target lightness.
    /// </summary>
    public static (double r, double g, double b) Rgb(double hue, double saturation, double lightness)
    {
        var chroma = (1 - Math.Abs(2 * lightness - 1)) * saturation;
        var h = Wrap(hue) / 60;
        var x = chroma * (1 - Math.Abs(h % 2 - 1));
        var m = lightness - chroma / 2;
        // Wrap keeps h below 6, so the discard arm handles only sector 5.
        var c = (int)h switch { 0 => (chroma,x,0d), 1 => (x,chroma,0d), 2 => (0d,chroma,x), 3 => (0d,x,chroma), 4 => (x,0d,chroma), _ => (chroma,0d,x) };
        return (c.Item1+m, c.Item2+m, c.Item3+m);
    }

    public static LoadedAsset Apply(LoadedAsset source, JsonElement adjustment)
    {
        var cube = Cube(adjustment); var result = PixelEngine.Copy(source); var channels = source.IsMask ? 1 : 4;
        for (var y = 0; y < source.Height; y++) for (var x = 0; x < source.Width; x++)
        {
            // Source rows are addressed through Stride, but result rows are addressed as Width
            // times channels.
            var p = y * source.Stride + x * channels; var q = (y * source.Width + x) * channels;
            // Fully transparent colour pixels keep the values copied from the source.
            if (!source.IsMask && source.Pixels[p+3] == 0) continue;
            // Colour pixels are BGRA, so offsets 2, 1 and 0 are red, green and blue; a mask's
            // single channel feeds all three. Scaling to 0..32 matches the 33-point grid.
            var rp = source.Pixels[p + (source.IsMask ? 0 : 2)] / 255.0 * 32;
            var gp = source.Pixels[p + (source.IsMask ? 0 : 1)] / 255.0 * 32;
            var bp = source.Pixels[p] / 255.0 * 32;
            // Clamping the lower corner to 31 keeps the +1 neighbour inside the grid; a value of
            // 255 gives rp 32, r0 31 and full weight on the upper corner.
            var r0 = Math.Min(31, (int)rp); var g0 = Math.Min(31, (int)gp); var b0 = Math.Min(31, (int)bp);
            for (var out0 = 0; out0 < (source.IsMask ? 1 : 3); out0++)
            {
                double v = 0;
                for (var db = 0; db < 2; db++) for (var dg = 0; dg < 2; dg++) for (var dr = 0; dr < 2; dr++)
                {
                    // Table entries run red fastest, then green, then blue, with four floats each.
                    var index = (((b0+db)*33 + g0+dg)*33 + r0+dr)*4;
                    // Offset 2 - out0 reads the table's blue, green and red into output slots B, G
                    // and R, while a mask reads only the red result. The three factors are
                    // trilinear weights that sum to 1 across the eight corners.
                    v += cube[index + (source.IsMask ? 0 : 2 - out0)] * (dr == 0 ? 1 - rp + r0 : rp - r0) * (dg == 0 ? 1 - gp + g0 : gp - g0) * (db == 0 ? 1 - bp + b0 : bp - b0);
                }
                result.Pixels[q+out0] = PixelEngine.Byte(v * 255);
            }
        }
        return result;
    }

    /// <summary>The dialog's settings in the stored hsvSettings form, applied through Apply(source, adjustment).</summary>
    public static LoadedAsset Apply(LoadedAsset source, string range, Dictionary<string, Dictionary<string, double>> adjustments, bool colorize, bool invert, JsonElement? bands) =>
        Apply(source, JsonSerializer.SerializeToElement(new { kind = "Hue/Saturation", hsvSettings = new { range, colorize, invertRange = invert, bands, adjustments } }));

    /// <summary>Custom band edges kept as stored (an object or a name/value array keyed by range name), or null for the defaults.</summary>
    public static JsonElement? BandRanges(JsonElement? bands) => bands;

    public static float[] Cube(JsonElement adjustment)
    {
        var cacheKey = adjustment.GetRawText();
        // The lock covers only lookup and store, so two threads missing the same key can each
        // build the table, and the later store wins.
        lock (CacheLock) if (Cache.TryGetValue(cacheKey, out var cached)) return cached;
        // Settings may sit under hsvSettings or directly on the adjustment.
        var root = adjustment.TryGetProperty("hsvSettings", out var hsv) && hsv.ValueKind == JsonValueKind.Object ? hsv : adjustment;
        var adjustments = Dictionary(root, "adjustments"); var bands = Dictionary(root, "bands");
        // With no adjustments map, the whole settings object supplies the Master hue, saturation
        // and lightness.
        if (adjustments.Count == 0) adjustments["Master"] = adjustment;
        var colorize = B(root, "colorize");
        var range = root.TryGetProperty("range", out var r) ? r.GetString() ?? "Master" : "Master";
        // Holds one offset triple for each whole degree from 0 to 360, so both ends of the hue
        // circle have an entry.
        var profile = new (double h,double s,double l)[361];
        for (var input = 0; input <= 360; input++) foreach (var item in adjustments)
        {
            // Names that aren't in Ranges contribute nothing.
            var ordered = Array.IndexOf(Ranges, item.Key); if (ordered < 0) continue;
            // Custom edges replace the defaults one edge at a time, and a missing number keeps its
            // default.
            var band = Bands[ordered]; if (bands.TryGetValue(item.Key, out var b)) band = new[]{N(b,"falloffStart",band[0]),N(b,"rangeStart",band[1]),N(b,"rangeEnd",band[2]),N(b,"falloffEnd",band[3])};
            // invertRange flips the weight of the selected range only, never Master's.
            var w = ordered == 0 ? 1 : Weight(input, band); if (ordered > 0 && item.Key == range && B(root, "invertRange")) w = 1 - w;
            profile[input].h += N(item.Value, "hue") * w; profile[input].s += N(item.Value, "saturation") * w; profile[input].l += N(item.Value, "lightness") * w;
        }
        var cube = new float[33*33*33*4]; var idx = 0;
        for (var bi=0;bi<33;bi++) for (var gi=0;gi<33;gi++) for (var ri=0;ri<33;ri++)
        {
            // Grid index i maps to i/32, so indices 0 and 32 reach the channel extremes.
            var (h0,s0,l0) = Hsl(ri/32.0, gi/32.0, bi/32.0); double h=h0,s=s0,l=l0; double shift;
            if (colorize)
            {
                // Colorize discards the pixel's hue and saturation and uses the selected range's
                // settings, or root when that range has no entry; saturation defaults to 25
                // percent.
                var mapping = adjustments.TryGetValue(range, out var m) ? m : root; h = Wrap(N(mapping, "hue")); s = Math.Clamp(N(mapping, "saturation", 25)/100, 0, 1); shift = N(mapping, "lightness")/100;
            }
            else
            {
                // Looks up the summed offsets at the pixel's hue, rounded to a whole degree.
                var offset = profile[Math.Clamp((int)Math.Round(h, MidpointRounding.AwayFromZero), 0, 360)]; h = Wrap(h + offset.h);
                // Negative values scale saturation down, +100 fully saturates any coloured pixel
                // while grey stays grey, and values in between divide by 1 - sat: s 0.4 at +50
                // becomes 0.8.
                var sat = Math.Clamp(offset.s / 100, -1, 1); s = sat <= 0 ? Math.Max(0,s*(1+sat)) : sat >= 1 ? (s>0?1:0) : Math.Min(1,s/(1-sat)); shift = offset.l/100;
            }
            // A positive shift moves lightness toward white and a negative one toward black: l 0.4
            // becomes 0.7 at +50 and 0.2 at -50.
            shift = Math.Clamp(shift,-1,1); l = Math.Clamp(shift >= 0 ? l + (1-l)*shift : l*(1+shift),0,1);
            var c = Rgb(h,s,l); cube[idx++] = (float)c.r; cube[idx++] = (float)c.g; cube[idx++] = (float)c.b; cube[idx++] = 1;
        }
        // Once eight tables are stored, the whole cache is emptied before the new one is added.
        lock (CacheLock) { if (Cache.Count >= 8) Cache.Clear(); Cache[cacheKey] = cube; }
        return cube;
    }
}
