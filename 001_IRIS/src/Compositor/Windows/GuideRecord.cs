using System.Text.Json.Serialization;

namespace Compositor.Windows;

public sealed class GuideRecord
{
    [JsonPropertyName("id")] public Guid Id { get; set; } = Guid.NewGuid();
    /// <summary>"horizontal" or "vertical".</summary>
    [JsonPropertyName("axis")] public string Axis { get; set; } = "horizontal";
    [JsonPropertyName("position")] public double Position { get; set; }
}
