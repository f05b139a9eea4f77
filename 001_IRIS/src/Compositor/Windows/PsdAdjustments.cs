using System.IO;
using System.Text.Json;

namespace Compositor.Windows;

/// <summary>
/// Photoshop adjustment-layer blocks. Keys names the additional-layer-information blocks that hold an
/// adjustment; Parse turns the ones with an equivalent here (invert, levels, curves, legacy
/// brightness/contrast, hue/saturation, colour balance, exposure) into an adjustment record, null otherwise.
/// </summary>
static class PsdAdjustments
{
    public static readonly HashSet<string> Keys = ["levl", "curv", "brit", "hue2", "hue ", "blnc", "blwh", "expA", "grdm", "nvrt", "post", "thrs", "selc", "mixr", "phfl", "vibA", "clrL"];

    public static JsonElement? Parse(Dictionary<string, byte[]> extra)
    {
        if (extra.ContainsKey("nvrt")) return JsonSerializer.SerializeToElement(new { kind = "Invert" });
        if (extra.TryGetValue("levl", out var levels)) return Levels(Reader(levels));
        if (extra.TryGetValue("curv", out var curves)) return Curves(Reader(curves));
        // Current brightness/contrast settings live in a descriptor (CgEd); only the legacy values are read.
        if (extra.TryGetValue("brit", out var brightness) && !extra.ContainsKey("CgEd"))
        {
            var data = Reader(brightness);
            double amount = data.I16(), contrast = data.I16();
            return PixelEngine.BrightnessContrast(Math.Clamp(amount, -100, 100), Math.Clamp(contrast, -100, 100));
        }
        if (extra.TryGetValue("hue2", out var hue) || extra.TryGetValue("hue ", out hue)) return HueSaturation(Reader(hue));
        if (extra.TryGetValue("blnc", out var balance)) return ColorBalance(Reader(balance));
        if (extra.TryGetValue("expA", out var exposure))
        {
            var data = Reader(exposure);
            data.Skip(2);
            double Single() => BitConverter.Int32BitsToSingle(data.I32());
            return JsonSerializer.SerializeToElement(new { kind = "Exposure", exposureSettings = new { exposure = Single(), offset = Single(), gamma = Single() } });
        }
        return null;
    }

    static PsdBinary Reader(byte[] block) => new(new MemoryStream(block), 0, block.Length);

    /// <summary>Version, then records of input floor, input ceiling, output floor, output ceiling and gamma × 100: composite, red, green, blue, ….</summary>
    static JsonElement Levels(PsdBinary data)
    {
        data.Skip(2);
        var ranges = Enumerable.Range(0, 4).Select(_ =>
        {
            double black = data.U16(), white = data.U16(), outputBlack = data.U16(), outputWhite = data.U16(), gamma = data.U16() / 100d;
            return new { black, gamma, white, outputBlack, outputWhite };
        }).ToArray();
        return JsonSerializer.SerializeToElement(new { kind = "Levels", levels = new { channel = "RGB", ranges } });
    }

    /// <summary>Point curves of version 1: a bit per channel that has one (composite, red, green, blue, …), each as output/input pairs.</summary>
    static JsonElement? Curves(PsdBinary data)
    {
        bool map = data.U8() != 0;
        int version = data.U16();
        uint channels = data.U32();
        if (map || version != 1) return null;
        var identity = new[] { new { x = 0.0, y = 0.0 }, new { x = 255.0, y = 255.0 } };
        var curves = new[] { identity, identity, identity, identity };
        for (int bit = 0; bit < 32; bit++)
        {
            if ((channels & (1u << bit)) == 0) continue;
            var points = Enumerable.Range(0, data.U16()).Select(_ => { double y = data.U16(), x = data.U16(); return new { x, y }; }).ToArray();
            if (bit < 4 && points.Length >= 2) curves[bit] = points;
        }
        return JsonSerializer.SerializeToElement(new { kind = "Curves", curves = new { channel = "RGB", channels = curves } });
    }

    /// <summary>Version, colorize flag, colorization and master hue/saturation/lightness, then per colour range its four band edges and settings.</summary>
    static JsonElement HueSaturation(PsdBinary data)
    {
        data.Skip(2);
        bool colorize = data.U8() != 0;
        data.Skip(1);
        Dictionary<string, double> Settings() => new() { ["hue"] = data.I16(), ["saturation"] = data.I16(), ["lightness"] = data.I16() };
        var colorization = Settings();
        var master = Settings();
        var adjustments = new Dictionary<string, Dictionary<string, double>> { ["Master"] = colorize ? colorization : master };
        var bands = new Dictionary<string, Dictionary<string, double>>();
        foreach (var range in HueSaturationPixels.Ranges.Skip(1))
        {
            bands[range] = new() { ["falloffStart"] = data.I16(), ["rangeStart"] = data.I16(), ["rangeEnd"] = data.I16(), ["falloffEnd"] = data.I16() };
            adjustments[range] = Settings();
        }
        return JsonSerializer.SerializeToElement(new { kind = "Hue/Saturation", hsvSettings = new { range = "Master", colorize, invertRange = false, bands, adjustments } });
    }

    /// <summary>Cyan–red, magenta–green and yellow–blue for shadows, midtones and highlights, then the preserve-luminosity flag.</summary>
    static JsonElement ColorBalance(PsdBinary data)
    {
        var settings = new Dictionary<string, object>();
        foreach (var tone in new[] { "shadow", "mid", "highlight" })
            foreach (var axis in new[] { "CyanRed", "MagentaGreen", "YellowBlue" }) settings[tone + axis] = (double)data.I16();
        settings["preserveLuminosity"] = data.U8() != 0;
        return JsonSerializer.SerializeToElement(new { kind = "Color Balance", colorBalanceSettings = settings });
    }
}
