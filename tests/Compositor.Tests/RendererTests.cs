/*
 * Tests CompositorRenderer on documents built layer by layer from tiny assets. Layers render in
 * list order, so later ones draw over earlier ones. Pixels and At convert between (R, G, B, A)
 * tuples and the BGRA byte order of assets and rendered images. Each test renders with 100 and
 * checks single pixels, except the last one, which checks the output size.
 */
using Compositor.Windows;
using Xunit;

public class RendererTests
{
    static LoadedAsset Pixels(int width, int height, params (byte R, byte G, byte B, byte A)[] colours)
    {
        var bytes = new byte[width * height * 4];
        for (int i = 0; i < width * height; i++)
        {
            // Colours repeat across the pixels, so a single colour fills the whole asset.
            var c = colours[i % colours.Length];
            (bytes[i * 4], bytes[i * 4 + 1], bytes[i * 4 + 2], bytes[i * 4 + 3]) = (c.B, c.G, c.R, c.A);
        }
        return PixelEngine.Asset(width, height, bytes);
    }

    static ProjectLayerRecord Add(ProjectDocument document, LoadedAsset? asset, Guid? parent = null, double x = 0, double y = 0, double? width = null, double? height = null)
    {
        var layer = new ProjectLayerRecord
        {
            Id = Guid.NewGuid(), Name = "L", ParentId = parent,
            Transform = new LayerTransformRecord { Origin = new(x, y), Size = new(width ?? document.Manifest.Width, height ?? document.Manifest.Height), Sampling = "Nearest" }
        };
        if (asset is null) layer.IsGroup = true;
        else { layer.ImageFile = ProjectStore.ImageName(layer.Id); document.Assets[layer.Id] = asset; }
        document.Manifest.Layers.Add(layer);
        return layer;
    }

    static ProjectDocument Canvas(int width, int height)
    {
        var document = ProjectDocument.New(width, height);
        // The default first layer is removed, so only the layers a test adds take part.
        document.Manifest.Layers.Clear();
        return document;
    }

    static (byte R, byte G, byte B, byte A) At(RenderedImage image, int x, int y)
    {
        int i = (y * image.Width + x) * 4;
        return (image.Pixels[i + 2], image.Pixels[i + 1], image.Pixels[i], image.Pixels[i + 3]);
    }

    [Fact]
    public void MultiplyBlendsOverTheLayerBelow()
    {
        var document = Canvas(2, 2);
        Add(document, Pixels(1, 1, (200, 100, 50, 255)));
        Add(document, Pixels(1, 1, (128, 128, 255, 255))).BlendMode = "Multiply";
        var (r, g, b, a) = At(CompositorRenderer.Render(document, 100), 1, 1);
        // Multiplying over the layer below works per channel: 200×128/255 ≈ 100, 100×128/255 ≈ 50
        // and 50×255/255 = 50.
        Assert.Equal((100, 50, 50, 255), (r, g, b, a));
    }

    [Fact]
    public void GroupOpacityFadesItsChildrenTogether()
    {
        var document = Canvas(2, 1);
        Add(document, Pixels(1, 1, (0, 0, 0, 255)));
        var group = Add(document, null);
        group.Opacity = .5;
        Add(document, Pixels(1, 1, (255, 255, 255, 255)), group.Id);
        Add(document, Pixels(1, 1, (255, 255, 255, 255)), group.Id);
        // The group is composited first and then faded once: white at half strength over black
        // gives 255×0.5 ≈ 128. Fading each child separately would stack to 75% and give about 191.
        Assert.Equal((128, 128, 128, 255), At(CompositorRenderer.Render(document, 100), 0, 0));
    }

    [Fact]
    public void MaskHidesWhereItIsBlackAndCanBeDisabled()
    {
        var document = Canvas(2, 1);
        var layer = Add(document, Pixels(1, 1, (10, 20, 30, 255)));
        layer.MaskFile = ProjectStore.MaskName(layer.Id);
        // The mask's first pixel is black and hides the layer there; its second pixel is white and
        // shows it.
        document.Masks[layer.Id] = PixelEngine.Asset(2, 1, [0, 255], true);
        var image = CompositorRenderer.Render(document, 100);
        Assert.Equal(0, At(image, 0, 0).A);
        Assert.Equal((10, 20, 30, 255), At(image, 1, 0));
        // The point (.5, .5) lies inside the black mask pixel, so coverage there is 0.
        Assert.Equal(0.0, CompositorRenderer.MaskCoverage(document, layer, .5, .5));
        layer.MaskEnabled = false;
        Assert.Equal(255, At(CompositorRenderer.Render(document, 100), 0, 0).A);
    }

    [Fact]
    public void ClippedLayerShowsOnlyOverItsBase()
    {
        var document = Canvas(2, 1);
        var baseLayer = Add(document, Pixels(1, 1, (255, 0, 0, 255)), width: 1, height: 1);
        // The blue layer covers the whole canvas but is clipped to the 1×1 base. It shows only at
        // pixel 0, and pixel 1 stays transparent.
        Add(document, Pixels(1, 1, (0, 0, 255, 255))).MaskSourceId = baseLayer.Id;
        var image = CompositorRenderer.Render(document, 100);
        Assert.Equal((0, 0, 255, 255), At(image, 0, 0));
        Assert.Equal(0, At(image, 1, 0).A);
    }

    [Fact]
    public void RotatedAndFlippedLayersMapThroughTheirBoxCentre()
    {
        var document = Canvas(2, 1);
        var layer = Add(document, Pixels(2, 1, (255, 0, 0, 255), (0, 255, 0, 255)));
        layer.Transform.Rotation = 180;
        layer.Transform.FlipY = true;
        // Rotating 180° swaps both left/right and up/down, and FlipY undoes the vertical swap. The
        // net effect is a horizontal swap, so the green right pixel lands at x = 0.
        Assert.Equal((0, 255, 0, 255), At(CompositorRenderer.Render(document, 100), 0, 0));
        var (u, v) = CompositorRenderer.Map(new LayerTransformRecord { Origin = new(10, 10), Size = new(20, 10), Rotation = 90 }, 20, 20);
        // The box's centre is (20, 15), and the point (20, 20) sits (0, 5) from it. Undoing the
        // 90° turn gives (5, 0), which is 5 of 20 units right of the middle and vertically
        // centred. That maps to u = .75, v = .5.
        Assert.Equal((.75, .5), (Math.Round(u, 6), Math.Round(v, 6)));
    }

    [Fact]
    public void RenderScalesToTheLongestSide()
    {
        var document = Canvas(400, 200);
        Add(document, Pixels(1, 1, (1, 2, 3, 255)));
        var image = CompositorRenderer.Render(document, 100);
        // The longer side, 400, shrinks to 100, giving a scale of .25, so the 200 side becomes 50.
        Assert.Equal((100, 50, .25), (image.Width, image.Height, image.Scale));
    }
}
