using System.Windows.Media.Imaging;

namespace Compositor.Windows;

/// <summary>One row of the layers panel.</summary>
public sealed class LayerRow
{
    public Guid Id { get; init; }
    public string Name { get; init; } = "";
    public bool IsVisible { get; init; }
    public bool IsGroup { get; init; }
    public bool IsLocked { get; init; }
    public int Depth { get; init; }
    public BitmapSource? Thumbnail { get; init; }
    public BitmapSource? MaskThumbnail { get; init; }
}
