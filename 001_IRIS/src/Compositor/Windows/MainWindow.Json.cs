/*
 * Defensive readers for System.Text.Json elements, plus a channel row record and a fixed list of
 * blend mode names. Each reader returns zero, a fallback or an empty dictionary when the parent is
 * not an object, the property is missing or the value has the wrong kind. Values that leave these
 * helpers are cloned, so they remain usable after the source document is disposed.
 */
using System.IO.Compression;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Text.Json;
using Image = System.Windows.Controls.Image;
using WinForms = System.Windows.Forms;
using ImageMagick;
using MahApps.Metro.IconPacks;
using Microsoft.Win32;
using Keyboard = System.Windows.Input.Keyboard;
using Key = System.Windows.Input.Key;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using MouseButton = System.Windows.Input.MouseButton;
using MediaPoint = System.Windows.Point;
using MessageBox = System.Windows.MessageBox;

namespace Compositor.Windows;

public partial class MainWindow
{
    private sealed record ChannelRow(string Name, int Index, BitmapSource Thumbnail);
    private static readonly string[] OrderedBlendModes = [
        "Normal", "Darken", "Multiply", "Color Burn", "Linear Burn", "Lighten", "Screen", "Color Dodge", "Linear Dodge (Add)",
        "Overlay", "Soft Light", "Hard Light", "Vivid Light", "Linear Light", "Pin Light", "Hard Mix", "Difference", "Exclusion", "Subtract", "Divide",
        "Hue", "Saturation", "Color", "Luminosity"
    ];
    internal static bool Number(JsonElement value, out double result)
    {
        // A Number-kind element whose text does not fit a double fails TryGetDouble and falls
        // through to zero.
        if (value.ValueKind == JsonValueKind.Number && value.TryGetDouble(out result))
            return true;
        result = 0; return false;
    }
    /// <summary>
    /// Round-trips through the raw text to give an element detached from the caller's document.
    /// </summary>
    internal static JsonElement CloneElement(JsonElement value) => JsonDocument.Parse(value.GetRawText()).RootElement.Clone();
    internal static Dictionary<string, JsonElement> Properties(JsonElement parent, string property)
    {
        Dictionary<string, JsonElement> values = new();
        if (parent.ValueKind != JsonValueKind.Object || !parent.TryGetProperty(property, out JsonElement child)) return values;
        if (child.ValueKind == JsonValueKind.Object)
            foreach (JsonProperty item in child.EnumerateObject()) values[item.Name] = item.Value.Clone();
        else if (child.ValueKind == JsonValueKind.Array)
            for (int index = 0; index + 1 < child.GetArrayLength(); index += 2)
                if (child[index].ValueKind == JsonValueKind.String)
                    values[child[index].GetString()!] = child[index + 1].Clone();
        return values;
    }
    internal static double Property(JsonElement parent, string property, double fallback = 0)
    {
        // A numeric string such as "5" is not converted and returns the fallback.
        return parent.ValueKind == JsonValueKind.Object && parent.TryGetProperty(property, out JsonElement value) && value.ValueKind == JsonValueKind.Number && value.TryGetDouble(out double result)
            ? result : fallback;
    }
    /// <summary>
    /// Only JSON true or false are read; the string "true" gives the fallback.
    /// </summary>
    internal static bool Property(JsonElement parent, string property, bool fallback = false) =>
        parent.ValueKind == JsonValueKind.Object && parent.TryGetProperty(property, out JsonElement value) && value.ValueKind is JsonValueKind.True or JsonValueKind.False ? value.GetBoolean() : fallback;
}
