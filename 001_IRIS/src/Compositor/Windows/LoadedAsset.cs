namespace Compositor.Windows;

/// <summary>
/// Decoded pixels of a layer image (BGRA, four bytes a pixel) or a mask (one byte a pixel). A high-depth
/// source keeps its original file bytes in OriginalEncoding so it is saved unchanged.
/// </summary>
public sealed class LoadedAsset
{
    public int Width { get; init; }
    public int Height { get; init; }
    public int Stride { get; init; }
    public byte[] Pixels { get; init; } = [];
    public bool IsMask { get; init; }
    public int BitDepth { get; init; } = 8;
    public byte[]? OriginalEncoding { get; init; }
    public string? OriginalExtension { get; init; }
}
