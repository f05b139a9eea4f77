/*
 * Holds one text layer as System.Text.Json reads and writes it. Each property maps to the JSON key
 * in its attribute, and any key that no property takes goes into Extra, so it is written back on
 * save.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Compositor.Windows;

/// <summary>An editable text layer; colours are 0–1. Extra keeps fontRuns/colorRuns and other unknown properties.</summary>
public sealed class TextRecord
{
    [JsonPropertyName("content")] public string Content { get; set; } = "";
    [JsonPropertyName("fontName")] public string FontName { get; set; } = "Segoe UI";
    [JsonPropertyName("fontSize")] public double FontSize { get; set; } = 48;
    [JsonPropertyName("leading")] public double Leading { get; set; }
    /// <summary>
    /// All three channels default to 0, which gives black.
    /// </summary>
    [JsonPropertyName("red")] public double Red { get; set; }
    [JsonPropertyName("green")] public double Green { get; set; }
    [JsonPropertyName("blue")] public double Blue { get; set; }
    [JsonPropertyName("alignment")] public string Alignment { get; set; } = "Left";
    [JsonPropertyName("boxSize")] public SizeValue? BoxSize { get; set; }
    [JsonExtensionData] public Dictionary<string, JsonElement>? Extra { get; set; }
}
