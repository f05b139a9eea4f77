/*
 * Shape settings as stored in project JSON. Optional line and stroke values stay null when absent.
 * PixelEngine.DrawShape multiplies the fill colour fields by 255 to build its brush.
 */
using System.Text.Json.Serialization;

namespace Compositor.Windows;

/// <summary>An editable vector shape; colours are 0–1. Start and End are a line's ends in unit box coordinates.</summary>
public sealed class ShapeRecord
{
    /// <summary>
    /// Rectangle applies to a newly created record and whenever the JSON omits kind.
    /// </summary>
    [JsonPropertyName("kind")] public string Kind { get; set; } = "Rectangle";
    [JsonPropertyName("red")] public double Red { get; set; }
    [JsonPropertyName("green")] public double Green { get; set; }
    [JsonPropertyName("blue")] public double Blue { get; set; }
    [JsonPropertyName("cornerRadius")] public double CornerRadius { get; set; }
    [JsonPropertyName("lineWidth")] public double? LineWidth { get; set; }
    [JsonPropertyName("start")] public PointValue? Start { get; set; }
    [JsonPropertyName("end")] public PointValue? End { get; set; }
    [JsonPropertyName("smoothing")] public bool? Smoothing { get; set; }
    [JsonPropertyName("lineStyle")] public string? LineStyle { get; set; }
    [JsonPropertyName("lineCap")] public string? LineCap { get; set; }
    [JsonPropertyName("strokeWidth")] public double? StrokeWidth { get; set; }
    [JsonPropertyName("strokeRed")] public double? StrokeRed { get; set; }
    [JsonPropertyName("strokeGreen")] public double? StrokeGreen { get; set; }
    [JsonPropertyName("strokeBlue")] public double? StrokeBlue { get; set; }
}
