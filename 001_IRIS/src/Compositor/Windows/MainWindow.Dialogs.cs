/*
 * Turns finished canvas drags and menu commands into document edits. A drafted rectangle or the
 * start and end points become a new shape or text layer, a gradient painted into the selected
 * layer's pixels, or a crop that shifts every layer and guide. Each edit runs inside Change with a
 * short label. The tools read the shared drag state (_start, _draft) and the foreground and
 * background colours. The menu helpers wrap titles in UiText and gate clicks on _busy and an
 * optional enabled predicate.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Compositor.Windows;

public partial class MainWindow
{
    private void FinishShape(Point end)
    {
        var isLine = (ShapeKindBox.SelectedItem as string ?? "Rectangle") == "Line";
        // A line needs only one non-zero extent, because a horizontal line has height 0, while
        // other shapes need both sides at least 1. For example, a 50×0 draft is kept for Line and
        // dropped for Rectangle.
        if (_draft is not { } rect || (isLine ? rect.Width < 1 && rect.Height < 1 : rect.Width < 1 || rect.Height < 1)) return;
        Change("New Shape", delegate {
            var kind = ShapeKindBox.SelectedItem as string ?? "Rectangle";
            var width = Read(LineWidthBox, 4, 1, 500);
            // The box grows by half the stroke width on each side, so width 4 turns a 100×0 draft
            // into a 104×4 box.
            if (kind == "Line") rect.Inflate(width / 2, width / 2);
            // Line Start and End are stored as fractions of the inflated box. A start of (10,20)
            // in a box at (8,18) sized 104×4 becomes (2/104, 0.5).
            var shape = new ShapeRecord {
                Kind = kind, Red = _foreground.R / 255.0, Green = _foreground.G / 255.0, Blue = _foreground.B / 255.0,
                CornerRadius = Read(CornerRadiusBox, 0, 0, 5000), LineWidth = kind == "Line" ? width : null,
                Start = kind == "Line" ? new PointValue((_start.X - rect.X) / rect.Width, (_start.Y - rect.Y) / rect.Height) : null,
                End = kind == "Line" ? new PointValue((end.X - rect.X) / rect.Width, (end.Y - rect.Y) / rect.Height) : null
            };
            // Sizes are truncated to int with a floor of 1, and the layer takes the asset's actual
            // size rather than the draft's.
            var asset = PixelEngine.DrawShape(shape, Math.Max(1, (int)rect.Width), Math.Max(1, (int)rect.Height));
            var layer = InsertAsset(UiText(kind), asset, new LayerTransformRecord {
                Origin = new PointValue(rect.X, rect.Y), Size = new SizeValue(asset.Width, asset.Height)
            });
            layer.Shape = shape;
        });
    }

    private void FinishText()
    {
        var rect = _draft ?? new Rect(_start.X, _start.Y, 400, 140);
        // With no draft, or a draft with a side under 16, the text box falls back to 400×140 at
        // the click point.
        if (rect.Width < 16 || rect.Height < 16) rect = new Rect(_start.X, _start.Y, 400, 140);
        var content = AskText("Type", "Text", "文字", true);
        // A null result means the prompt was cancelled, so no edit is recorded.
        if (content == null) return;
        Change("New Text", delegate {
            var text = new TextRecord { Content = content, FontName = FontBox.SelectedItem as string ?? "Segoe UI",
                FontSize = Read(FontSizeBox, 48, 1, 2000), Red = _foreground.R / 255.0,
                Green = _foreground.G / 255.0, Blue = _foreground.B / 255.0,
                Alignment = TextAlignmentBox.SelectedItem as string ?? "Left",
                BoxSize = new SizeValue(rect.Width, rect.Height) };
            var asset = PixelEngine.DrawText(text, (int)rect.Width, (int)rect.Height);
            // The layer is named after the first line of the text.
            InsertAsset(content.Split('\n')[0], asset, new LayerTransformRecord {
                Origin = new PointValue(rect.X, rect.Y), Size = new SizeValue(asset.Width, asset.Height)
            }).Text = text;
        });
    }

    private void EditText_Click(object sender, RoutedEventArgs e)
    {
        var current = SelectedLayer;
        if (current?.Text == null) return;
        var content = AskText("Type", "Text", current.Text.Content, true);
        if (content == null) return;
        Change("Edit Text", delegate {
            var text = current.Text;
            text.Content = content;
            text.FontName = FontBox.SelectedItem as string ?? text.FontName;
            text.FontSize = Read(FontSizeBox, text.FontSize, 1, 2000);
            text.Alignment = TextAlignmentBox.SelectedItem as string ?? text.Alignment;
            text.Extra = null;
            var old = Document.Assets[current.Id];
            // The text is redrawn at the old asset's pixel size, so editing keeps the layer's
            // bitmap dimensions.
            Document.Assets[current.Id] = PixelEngine.DrawText(text, old.Width, old.Height);
        });
    }

    private void FinishGradient(Point end)
    {
        // Drags shorter than one unit are ignored, which also keeps den and d.Length away from
        // zero in the loop.
        if ((end - _start).Length < 1 || SelectedLayer == null) return;
        Change("Gradient", delegate {
            // _strokeAsset is read right after PrepareStroke, and both stroke fields are cleared
            // when painting ends.
            PrepareStroke(); var asset = _strokeAsset;
            var matrix = PixelEngine.PixelToDocument(SelectedLayer.Transform, asset.Width, asset.Height);
            var d = end - _start;
            var den = d.LengthSquared;
            for (var y = 0; y < asset.Height; y++)
            {
                for (var x = 0; x < asset.Width; x++)
                {
                    // Each pixel centre is mapped into document space, so the selection test and t
                    // use the same coordinates as _start and end.
                    var pixel = matrix.Transform(new Point(x + .5, y + .5));
                    if (_session.Selection != null && !_session.Selection.FillContains(pixel)) continue;
                    var position = pixel - _start;
                    // Index 1 is radial: distance from the start divided by drag length. Otherwise
                    // t is the projection onto the drag divided by its squared length, so start
                    // (0,0), end (100,0) and pixel (25,40) give 2500/10000 = 0.25. Both results
                    // are clamped to 0..1.
                    var t = Math.Clamp((GradientKindBox.SelectedIndex == 1
                        ? position.Length / d.Length : Vector.Multiply(position, d) / den), 0, 1);
                    // Masks store one byte per pixel and take only the red blend. Colour assets
                    // store four bytes in B, G, R, A order.
                    var i = y * asset.Stride + x * (asset.IsMask ? 1 : 4);
                    if (asset.IsMask) asset.Pixels[i] = PixelEngine.Byte(_foreground.R + (_background.R - _foreground.R) * t);
                    else
                    {
                        asset.Pixels[i] = PixelEngine.Byte(_foreground.B + (_background.B - _foreground.B) * t);
                        asset.Pixels[i + 1] = PixelEngine.Byte(_foreground.G + (_background.G - _foreground.G) * t);
                        asset.Pixels[i + 2] = PixelEngine.Byte(_foreground.R + (_background.R - _foreground.R) * t);
                        asset.Pixels[i + 3] = 255;
                    }
                }
            }
            _strokeAsset = _strokeSource = null;
        });
    }

    private void ApplyCrop_Click(object sender, RoutedEventArgs e)
    {
        var rect = _draft ?? _session.Selection?.Bounds;
        // The draft rectangle wins over the selection bounds, and anything under 1×1 is ignored.
        if (rect is not { Width: >= 1, Height: >= 1 }) return;
        Change("Crop", delegate {
            var target = rect.Value;
            PixelEngine.CheckSize((int)target.Width, (int)target.Height);
            // Every layer origin and mask placement is shifted by the crop's top-left corner
            // before the canvas size is cut to the crop.
            foreach (var layer in Document.Manifest.Layers)
            {
                layer.Transform.Origin = new PointValue(layer.Transform.Origin.X - target.X, layer.Transform.Origin.Y - target.Y);
                if (layer.MaskPlacement != null)
                    layer.MaskPlacement.Origin = new PointValue(layer.MaskPlacement.Origin.X - target.X, layer.MaskPlacement.Origin.Y - target.Y);
            }
            if (Document.Manifest.Guides != null)
                foreach (var guide in Document.Manifest.Guides) guide.Position -= guide.Axis == "vertical" ? target.X : target.Y;
            Document.Manifest.Width = (int)target.Width; Document.Manifest.Height = (int)target.Height;
            _draft = null; _session.Selection = null; _session.FitToView = true;
        });
    }

    private MenuItem Menu(string title, params MenuItem[] children)
    {
        var result = new MenuItem { Header = UiText(title) };
        foreach (var child in children) result.Items.Add(child);
        return result;
    }

    private MenuItem Command(string title, Action action, string shortcut = "", Func<bool>? enabled = null)
    {
        var item = new MenuItem { Header = UiText(title), InputGestureText = shortcut };
        // IsEnabled is set from the predicate only on Loaded, so the click checks it again along
        // with _busy.
        item.Click += (_, _) => { if (!_busy && (enabled?.Invoke() ?? true)) action(); };
        if (enabled != null) item.Loaded += (_, _) => item.IsEnabled = enabled();
        return item;
    }

    private MenuItem Toggle(string title, Func<bool> get, Action<bool> set, string shortcut = "")
    {
        var item = new MenuItem { Header = UiText(title), IsCheckable = true, IsChecked = get(),
            InputGestureText = shortcut };
        item.Loaded += (_, _) => item.IsChecked = get();
        // For a checkable item, IsChecked already holds the new state when Click fires, so set
        // receives it before overlays are redrawn.
        item.Click += (_, _) => { set(item.IsChecked); DrawOverlays(); };
        return item;
    }
}
