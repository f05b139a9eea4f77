/*
 * Maps one layer entry of the project JSON to properties by their JSON names. Nullable properties
 * keep an absent value apart from an explicit one, and the ignored computed properties supply the
 * defaults that apply when a value is absent.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Compositor.Windows;

/// <summary>
/// One layer of the manifest. Optional values stay null when absent, so older files round-trip unchanged;
/// LocalOpacity and LocalBlendMode give the values in effect. Unknown properties (effects, adjustment, …)
/// are kept in Extra.
/// </summary>
public sealed class ProjectLayerRecord
{
    [JsonPropertyName("id")] public Guid Id { get; set; }
    [JsonPropertyName("name")] public string Name { get; set; } = "";
    [JsonPropertyName("parentId")] public Guid? ParentId { get; set; }
    [JsonPropertyName("isGroup")] public bool? IsGroup { get; set; }
    [JsonPropertyName("isVisible")] public bool IsVisible { get; set; } = true;
    [JsonPropertyName("opacity")] public double? Opacity { get; set; }
    [JsonPropertyName("blendMode")] public string? BlendMode { get; set; }
    [JsonPropertyName("transform")] public LayerTransformRecord Transform { get; set; } = new();
    [JsonPropertyName("imageFile")] public string? ImageFile { get; set; }
    [JsonPropertyName("maskFile")] public string? MaskFile { get; set; }
    [JsonPropertyName("maskEnabled")] public bool? MaskEnabled { get; set; }
    [JsonPropertyName("maskLinked")] public bool? MaskLinked { get; set; }
    [JsonPropertyName("maskPlacement")] public LayerTransformRecord? MaskPlacement { get; set; }
    [JsonPropertyName("maskSourceId")] public Guid? MaskSourceId { get; set; }
    [JsonPropertyName("gif")] public GifRecord? Gif { get; set; }
    [JsonPropertyName("shape")] public ShapeRecord? Shape { get; set; }
    [JsonPropertyName("text")] public TextRecord? Text { get; set; }
    /// <summary>
    /// JsonExtensionData gathers every property that has no matching member when reading and writes
    /// them back when saving, so unknown data survives a load and save.
    /// </summary>
    [JsonExtensionData] public Dictionary<string, JsonElement>? Extra { get; set; }

    /// <summary>
    /// These are excluded from the JSON, so they never add properties or collide with the stored
    /// ones.
    /// </summary>
    [JsonIgnore] public bool Group => IsGroup == true;
    [JsonIgnore] public double LocalOpacity => Opacity ?? 1;
    [JsonIgnore] public string LocalBlendMode => BlendMode ?? "Normal";
}
