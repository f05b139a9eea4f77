/*
 * Holds a rendered image's width, height, pixel bytes and scale, each required when initialized.
 */
using System.Drawing.Imaging;

namespace Compositor.Windows;

public sealed class RenderedImage
{
    public required int Width { get; init; }
    public required int Height { get; init; }
    public required byte[] Pixels { get; init; }
    public required double Scale { get; init; }
}
