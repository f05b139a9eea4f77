/*
 * Root of the project JSON. The initialisers act as defaults for new documents, and values present
 * in a file replace them on deserialization.
 */
using System.Text.Json.Serialization;

namespace Compositor.Windows;

/// <summary>manifest.json of a .comp project folder; layers are stored bottom to top.</summary>
public sealed class ProjectManifest
{
    [JsonPropertyName("format")] public string Format { get; set; } = "com.compositor.project";
    /// <summary>
    /// A new identifier is generated on each construction; deserializing a file that carries
    /// documentId replaces it.
    /// </summary>
    [JsonPropertyName("documentId")] public Guid DocumentId { get; set; } = Guid.NewGuid();
    [JsonPropertyName("version")] public int Version { get; set; } = 24;
    [JsonPropertyName("colorSpace")] public string ColorSpace { get; set; } = "sRGB";
    [JsonPropertyName("width")] public int Width { get; set; }
    [JsonPropertyName("height")] public int Height { get; set; }
    [JsonPropertyName("resolution")] public double? Resolution { get; set; }
    [JsonPropertyName("layers")] public List<ProjectLayerRecord> Layers { get; set; } = [];
    [JsonPropertyName("activeLayerId")] public Guid? ActiveLayerId { get; set; }
    [JsonPropertyName("guides")] public List<GuideRecord>? Guides { get; set; }
}
