/*
 * Tests the editing tools on small painted assets. WarpStroke smudges the asset in place.
 * Flood.Select grows a magic-wand selection from a seed pixel. NativePixels.Fill fills a covered
 * hole from its surroundings. PerspectiveTransform warps an asset onto a quad and places the
 * result in a layer. Paint and At convert between (R, G, B, A) and the BGRA bytes, and At indexes
 * rows by Stride.
 */
using System.Windows;
using Compositor.Windows;
using Xunit;

public class ToolTests
{
    /// <summary>A BGRA asset whose pixel (x, y) takes the colour colour(x, y) gives as (R, G, B, A).</summary>
    static LoadedAsset Paint(int width, int height, Func<int, int, (byte R, byte G, byte B, byte A)> colour)
    {
        var pixels = new byte[width * height * 4];
        for (int y = 0; y < height; y++)
            for (int x = 0; x < width; x++)
            {
                var (r, g, b, a) = colour(x, y);
                (pixels[(y * width + x) * 4], pixels[(y * width + x) * 4 + 1], pixels[(y * width + x) * 4 + 2], pixels[(y * width + x) * 4 + 3]) = (b, g, r, a);
            }
        return PixelEngine.Asset(width, height, pixels);
    }

    static (byte R, byte G, byte B, byte A) At(LoadedAsset asset, int x, int y)
    {
        int i = y * asset.Stride + x * 4;
        return (asset.Pixels[i + 2], asset.Pixels[i + 1], asset.Pixels[i], asset.Pixels[i + 3]);
    }

    [Fact]
    public void SmudgeStrokeCarriesColourAlongTheDrag()
    {
        var asset = Paint(30, 10, (x, _) => x < 15 ? ((byte)255, (byte)0, (byte)0, (byte)255) : ((byte)0, (byte)0, (byte)255, (byte)255));
        var stroke = new WarpStroke(asset, true, 6, .5, 1);
        stroke.Append(new Point(8, 5));
        stroke.Append(new Point(22, 5));
        // The stroke writes into the asset itself, so reading the same asset after Append shows
        // its effect. At (20, 5), past the old red/blue edge at 15, red must now lead.
        var (r, _, b, a) = At(asset, 20, 5);
        Assert.True(r > b, $"red {r} should lead blue {b} where the stroke carried it");
        Assert.Equal(255, a);
        // The pixel at (28, 0) lies away from the stroke, so it must keep its original blue.
        Assert.Equal(((byte)0, (byte)0, (byte)255, (byte)255), At(asset, 28, 0));
    }

    [Fact]
    public void MagicWandSelectsOnlyTheConnectedSimilarArea()
    {
        // White left half with a slightly grey pixel, black right half with one white pixel apart.
        var asset = Paint(4, 3, (x, y) => x == 1 && y == 1 ? ((byte)230, (byte)230, (byte)230, (byte)255) : x < 2 || x == 3 && y == 2 ? ((byte)255, (byte)255, (byte)255, (byte)255) : ((byte)0, (byte)0, (byte)0, (byte)255));
        var image = new RenderedImage { Width = 4, Height = 3, Pixels = asset.Pixels, Scale = 1 };
        // From (0, 0) with tolerance 32, the whole left half is selected, including the 230 grey
        // pixel, whose channels differ by 25. The white pixel at (3, 2) matches but is cut off by
        // black, so it stays out. The result is row-major: index = y×4 + x.
        var selected = Flood.Select(image, 0, 0, 32);
        Assert.Equal([true, true, false, false, true, true, false, false, true, true, false, false], selected);
        // Index 5 is the grey pixel (1, 1). A tolerance of 10 is below its difference of 25, so it
        // drops out.
        Assert.False(Flood.Select(image, 0, 0, 10)[5]);
    }

    [Fact]
    public void ContentAwareFillTakesTheHoleFromItsSurroundings()
    {
        var asset = Paint(5, 5, (x, y) => x == 2 && y == 2 ? ((byte)255, (byte)0, (byte)0, (byte)255) : ((byte)0, (byte)200, (byte)0, (byte)255));
        var coverage = new byte[25];
        // Index 12 is pixel (2, 2), the red centre; 255 marks it as the hole to fill.
        coverage[12] = 255;
        var filled = NativePixels.Fill(asset, coverage);
        Assert.Equal(((byte)0, (byte)200, (byte)0, (byte)255), At(filled, 2, 2));
        // Coverage of every pixel leaves nothing to sample from, which must throw.
        Assert.Throws<InvalidOperationException>(() => NativePixels.Fill(asset, Enumerable.Repeat((byte)255, 25).ToArray()));
    }

    [Fact]
    public void PerspectiveWarpMapsTheCornersOntoTheQuad()
    {
        // Quadrants: red top left, green top right, blue bottom right, white bottom left.
        var asset = Paint(10, 10, (x, y) => (x < 5, y < 5) switch
        {
            (true, true) => (255, 0, 0, 255), (false, true) => (0, 255, 0, 255),
            (false, false) => (0, 0, 255, 255), _ => (255, 255, 255, 255)
        });
        // The corners run top left, top right, bottom right, bottom left, matching the quadrant
        // colours. Their bounding box is 20×10 at (0, 0).
        PointValue[] corners = [new(0, 0), new(20, 0), new(16, 10), new(4, 10)];
        var warped = PerspectiveTransform.Warp(asset, corners);
        Assert.Equal((20, 10, 0.0, 0.0), (warped.Asset.Width, warped.Asset.Height, warped.Left, warped.Top));
        Assert.Equal(((byte)255, (byte)0, (byte)0, (byte)255), At(warped.Asset, 1, 1));
        Assert.Equal(((byte)0, (byte)255, (byte)0, (byte)255), At(warped.Asset, 18, 1));
        Assert.Equal(((byte)0, (byte)0, (byte)255, (byte)255), At(warped.Asset, 15, 8));
        Assert.Equal(((byte)255, (byte)255, (byte)255, (byte)255), At(warped.Asset, 5, 8));
        // At the bottom row the quad starts at x = 4, so pixel (1, 9) lies outside it and stays
        // transparent.
        Assert.Equal(0, At(warped.Asset, 1, 9).A);
        var placed = PerspectiveTransform.Placement(new LayerTransformRecord { Origin = new(100, 50), Size = new(10, 10) }, asset, warped);
        // The 10×10 asset fills a 10×10 box, so one asset pixel is one canvas unit. The 20×10 warp
        // therefore keeps the origin (100, 50) and becomes 20×10.
        Assert.Equal((100.0, 50.0, 20.0, 10.0), (placed.Origin.X, placed.Origin.Y, placed.Size.Width, placed.Size.Height));
    }
}
