/*
 * Builds a sample 1200 × 800 project with a paper background, a gradient panel with concentric
 * ellipse outlines, an ellipse shape and four text layers. Each layer is rasterized up front
 * through PixelEngine. A local helper then registers it, linking the manifest entry and its pixels
 * under one fresh Guid. Text layers go through a second helper that also keeps the TextRecord on
 * the layer. Layers are appended in drawing order, so the active-layer index chosen at the end
 * depends on that sequence.
 */
using System.Windows;
using System.Windows.Media;

namespace Compositor.Windows;

public static class DemoDocument
{
    public static ProjectDocument Create()
    {
        var document = ProjectDocument.New(1200, 800);
        // Removes whatever layers New starts with, so list indexes below count only the layers
        // added here.
        document.Manifest.Layers.Clear();

        // The paper is a single pixel drawn once and stretched by its transform to cover the full
        // 1200 × 800 canvas.
        Add("纸张 · Warm white", PixelEngine.Draw(1, 1, dc =>
        {
            dc.DrawRectangle(new SolidColorBrush(Color.FromRgb(241, 237, 224)), null, new Rect(0, 0, 1, 1));
        }), 0, 0, 1200, 800);

        Add("构成 · Emerald", PixelEngine.Draw(560, 610, dc =>
        {
            var body = new LinearGradientBrush(
                Color.FromRgb(117, 181, 157),
                Color.FromRgb(15, 86, 80),
                new Point(0, 0),
                new Point(1, 1));
            // A corner radius of 240 is half the 480 width, so the top and bottom end in full
            // semicircles.
            dc.DrawRoundedRectangle(body, null, new Rect(20, 20, 480, 550), 240, 240);

            var stripe = new Pen(new SolidColorBrush(Color.FromArgb(75, 245, 238, 211)), 1);
            // Each of the 22 outlines grows by 8 horizontally and 10 vertically around (260, 300).
            // Index 0 has radii 70 × 105 and index 21 has radii 238 × 315.
            for (var index = 0; index < 22; index++)
                dc.DrawEllipse(null, stripe, new Point(260, 300), 70 + index * 8, 105 + index * 10);
        }), 618, 70, 560, 610);

        Add("圆形 · Tangerine", PixelEngine.DrawShape(
            new ShapeRecord { Kind = "Ellipse", Red = 0.9, Green = 0.4, Blue = 0.25 }, 230, 230),
            548, 460, 230, 230);

        AddText("栏目", "STUDIO EXPLORATIONS  /  001", 15, 56, 55, 500, 58);
        AddText("标题 · 可编辑文字", "FORM\n& FIELD", 100, 50, 160, 570, 290);
        AddText("说明", "A study in color,\nshape and quiet balance.", 22, 57, 472, 490, 100);
        AddText("页脚", "COMPOSITOR STUDIO                                      MAKE ROOM FOR IDEAS.",
            13, 56, 715, 1050, 60);

        // Index 4 is the fifth layer added: paper, emerald panel, ellipse, column text, then the
        // title text, which becomes the active layer.
        document.Manifest.ActiveLayerId = document.Manifest.Layers[4].Id;
        return document;

        void Add(string name, LoadedAsset asset, double x, double y, double width, double height, TextRecord? text = null)
        {
            var id = Guid.NewGuid();
            // The manifest entry and the Assets entry share this id, and the image file name is
            // derived from it too.
            document.Manifest.Layers.Add(new()
            {
                Id = id,
                Name = name,
                ImageFile = ProjectStore.ImageName(id),
                Transform = new()
                {
                    Origin = new(x, y),
                    Size = new(width, height)
                },
                Text = text
            });
            document.Assets[id] = asset;
        }

        void AddText(string name, string content, double size, double x, double y, int width, int height)
        {
            // Leading is 1.18 × the font size, so the 100-point title gets 118.
            var text = new TextRecord
            {
                Content = content,
                FontName = "Segoe UI",
                FontSize = size,
                Leading = size * 1.18,
                Red = 0.1,
                Green = 0.19,
                Blue = 0.19
            };
            Add(name, PixelEngine.DrawText(text, width, height), x, y, width, height, text);
        }
    }
}
