using System.Text.Json;

namespace Compositor.Windows;

/// <summary>
/// An open project: its manifest plus the pixels of each layer (Assets), its masks (Masks, keyed by the
/// layer id) and supplementary source files (GIF sources, retained originals) keyed by file name.
/// </summary>
public sealed class ProjectDocument
{
    public ProjectManifest Manifest { get; set; } = new();
    public string? FolderPath { get; set; }
    public bool IsDirty { get; set; }
    public Dictionary<Guid, LoadedAsset> Assets { get; set; } = [];
    public Dictionary<Guid, LoadedAsset> Masks { get; set; } = [];
    public Dictionary<string, byte[]> Supplements { get; set; } = [];
    public List<string> LoadWarnings { get; set; } = [];

    /// <summary>A canvas with one empty, canvas-sized layer and no pixels yet.</summary>
    public static ProjectDocument New(int width, int height)
    {
        var document = new ProjectDocument { Manifest = new ProjectManifest { Width = width, Height = height } };
        var layer = new ProjectLayerRecord { Id = Guid.NewGuid(), Name = "Layer", Transform = new LayerTransformRecord { Size = new SizeValue(width, height) } };
        document.Manifest.Layers.Add(layer);
        document.Manifest.ActiveLayerId = layer.Id;
        return document;
    }

    /// <summary>
    /// Copies the manifest through JSON so the copy shares no record with this document. Pixel buffers are
    /// shared: edits replace an asset instead of writing into it.
    /// </summary>
    public ProjectDocument Snapshot() => new()
    {
        Manifest = JsonSerializer.Deserialize<ProjectManifest>(JsonSerializer.SerializeToUtf8Bytes(Manifest, ProjectStore.JsonOptions), ProjectStore.JsonOptions)!,
        FolderPath = FolderPath,
        IsDirty = IsDirty,
        Assets = new(Assets),
        Masks = new(Masks),
        Supplements = new(Supplements),
        LoadWarnings = [.. LoadWarnings]
    };
}
