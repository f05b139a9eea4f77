using System.Text.Json.Serialization;

namespace Compositor.Windows;

/// <summary>
/// Places a layer's pixels in the document: the unrotated box at Origin with Size, then flipped and rotated
/// (degrees) about the box centre.
/// </summary>
public sealed class LayerTransformRecord
{
    [JsonPropertyName("origin")] public PointValue Origin { get; set; }
    [JsonPropertyName("size")] public SizeValue Size { get; set; }
    [JsonPropertyName("rotation")] public double Rotation { get; set; }
    [JsonPropertyName("flipX")] public bool FlipX { get; set; }
    [JsonPropertyName("flipY")] public bool FlipY { get; set; }
    /// <summary>"Nearest", "Smooth" or "High quality".</summary>
    [JsonPropertyName("sampling")] public string Sampling { get; set; } = "High quality";
}
