/*
 * Defines a set of nine tone adjustments, each neutral at 0, and their JSON form: an object whose
 * "kind" string marks the type and whose "values" object holds the numbers. Read always returns
 * every field. It clamps each value to plus or minus its Range, and a missing, non-numeric or
 * non-finite value becomes 0. Record wraps a dictionary in that shape so Read can accept it.
 */
using System.Linq;

namespace Compositor.Windows;

/// <summary>图层显示调整，各项以 0 为中性。</summary>
internal static class PhotoTone
{
    public const string Kind = "Windows Photo Tone";
    /// <summary>
    /// Range is symmetric. Exposure allows ±5 and every other field allows ±100. Accent is an
    /// optional colour string.
    /// </summary>
    public static readonly (string Key, string Label, double Range, string? Accent)[] Fields =
    [
        ("Exposure", "曝光", 5, null),
        ("Contrast", "对比度", 100, null),
        ("Highlights", "高光", 100, null),
        ("Shadows", "阴影", 100, null),
        ("Whites", "白色色阶", 100, null),
        ("Blacks", "黑色色阶", 100, null),
        ("Saturation", "饱和度", 100, "#4C947C"),
        ("Vibrance", "自然饱和度", 100, "#567C73"),
        ("Temperature", "色温", 100, "#617FD7")
    ];

    public static bool IsRecord(System.Text.Json.JsonElement record) => record.ValueKind == System.Text.Json.JsonValueKind.Object
        && record.TryGetProperty("kind", out var kind) && kind.ValueKind == System.Text.Json.JsonValueKind.String && kind.GetString() == Kind;

    public static System.Collections.Generic.Dictionary<string, double> Read(System.Text.Json.JsonElement record)
    {
        // When the input is not a matching record, settings stays a default element that is not an
        // object, so every field reads as 0.
        var settings = IsRecord(record) && record.TryGetProperty("values", out var values) ? values : default;
        // For example, Contrast 250 becomes 100, and Exposure given as the string "2" becomes 0.
        return Fields.ToDictionary(field => field.Key, field =>
            settings.ValueKind == System.Text.Json.JsonValueKind.Object
                && settings.TryGetProperty(field.Key, out var value)
                && value.ValueKind == System.Text.Json.JsonValueKind.Number
                && value.TryGetDouble(out var raw)
                && double.IsFinite(raw)
                    ? System.Math.Clamp(raw, -field.Range, field.Range)
                    : 0);
    }

    public static System.Text.Json.JsonElement Record(System.Collections.Generic.IReadOnlyDictionary<string, double> values)
        => System.Text.Json.JsonSerializer.SerializeToElement(new { kind = Kind, values });
}
