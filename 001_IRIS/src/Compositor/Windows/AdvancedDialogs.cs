/*
 * Shows a four-corner perspective editor over a reduced copy of the layer and returns the dragged
 * corners in full-size pixel coordinates. The constructor sets the corners to the image rectangle
 * and builds a copy whose longer side is at most 520 pixels. Every corner or canvas-size change
 * calls Draw and then UpdatePreview, so the outline, the handles and the warped preview stay in
 * step. Draw and UpdatePreview map corners to the screen with the same _scale and _ox/_oy offsets;
 * SizeChanged recomputes those offsets to keep the image centred.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Compositor.Windows;

public sealed class PerspectiveWindow : Window
{
    private readonly Canvas _canvas = new Canvas { Background = Brushes.Black, ClipToBounds = true };
    private readonly System.Windows.Controls.Image _preview = new System.Windows.Controls.Image();
    private readonly TextBlock _status = new TextBlock { Margin = new Thickness(16), Text = "拖动四个角点。应用会重采样当前图层；取消保留原图。" };
    /// <summary>
    /// Reduced copy of the source; every preview warp and the apply check run on it, never on the
    /// full-size asset.
    /// </summary>
    private readonly LoadedAsset _small;
    /// <summary>
    /// Factor from source pixels to screen pixels, at most 1, so small images are never enlarged.
    /// </summary>
    private readonly double _scale;
    private readonly System.Windows.Shapes.Polygon _outline;
    private readonly System.Windows.Shapes.Ellipse[] _handles = new System.Windows.Shapes.Ellipse[4];
    private readonly PreviewQueue<WarpedImage> _previews = new();
    /// <summary>
    /// Index of the handle being dragged, or -1 when no drag is active.
    /// </summary>
    private int _drag = -1;
    private double _ox, _oy;
    /// <summary>
    /// Order is top-left, top-right, bottom-right, bottom-left in source pixels, matching handle
    /// indexes and outline points.
    /// </summary>
    public PointValue[] Corners { get; private set; }

    public PerspectiveWindow(LoadedAsset source)
    {
        _outline = new System.Windows.Shapes.Polygon { Stroke = new SolidColorBrush(Color.FromRgb(22, 126, 111)), StrokeThickness = 1.5, Fill = Brushes.Transparent };
        AdvancedWindowTheme.Apply(this);
        Title = "四角透视变形"; Width = 980; Height = 730; MinWidth = 700; MinHeight = 520; WindowStartupLocation = WindowStartupLocation.CenterOwner;
        Corners = [new PointValue(0, 0), new PointValue(source.Width, 0), new PointValue(source.Width, source.Height), new PointValue(0, source.Height)];
        // For example, a 2080×1040 source gives 520/2080 = 0.25, and a 100×50 source gives min(1,
        // 5.2) = 1.
        _scale = System.Math.Min(1.0, 520.0 / System.Math.Max(source.Width, source.Height));
        using (var small = PixelEngine.ToMagick(source)) { small.Resize((uint)System.Math.Max(1, System.Math.Round(source.Width * _scale)), (uint)System.Math.Max(1, System.Math.Round(source.Height * _scale))); _small = PixelEngine.FromMagick(small, source.IsMask); }
        var root = new DockPanel { Background = Background };
        DockPanel.SetDock(_status, Dock.Bottom); root.Children.Add(_status);
        var bar = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, HorizontalAlignment = System.Windows.HorizontalAlignment.Right, Margin = new Thickness(10) };
        DockPanel.SetDock(bar, Dock.Bottom);
        var reset = new System.Windows.Controls.Button { Content = "重置", Padding = new Thickness(20, 8, 20, 8), Margin = new Thickness(4) };
        reset.Click += (_, _) => { Corners = [new PointValue(0, 0), new PointValue(source.Width, 0), new PointValue(source.Width, source.Height), new PointValue(0, source.Height)]; Draw(); UpdatePreview(); };
        var cancel = new System.Windows.Controls.Button { Content = "取消", IsCancel = true, Padding = new Thickness(20, 8, 20, 8), Margin = new Thickness(4) };
        var apply = new System.Windows.Controls.Button { Content = "应用变形", IsDefault = true, Padding = new Thickness(20, 8, 20, 8), Margin = new Thickness(4) };
        // Warps the reduced copy with the scaled corners and discards the result. The dialog
        // closes with true only if that call does not throw; otherwise its message is shown and
        // the dialog stays open.
        apply.Click += (_, _) => { try { PerspectiveTransform.Warp(_small, [.. Corners.Select(p => new PointValue(p.X * _scale, p.Y * _scale))]); DialogResult = true; } catch (System.Exception ex) { _status.Text = ex.Message; } };
        bar.Children.Add(reset); bar.Children.Add(cancel); bar.Children.Add(apply); root.Children.Add(bar); root.Children.Add(_canvas); Content = root;
        _canvas.Children.Add(_preview); _canvas.Children.Add(_outline);
        for (var i = 0; i < 4; i++) { var handle = new System.Windows.Shapes.Ellipse { Width = 16, Height = 16, Fill = Brushes.White, Stroke = _outline.Stroke, StrokeThickness = 3, Cursor = System.Windows.Input.Cursors.SizeAll }; int index = i; handle.MouseLeftButtonDown += (_, e) => { _drag = index; _canvas.CaptureMouse(); e.Handled = true; }; _handles[i] = handle; _canvas.Children.Add(handle); }
        // The pointer is kept 8 pixels inside the canvas, then the centring offset is removed and
        // the value divided by the scale. With scale 0.25, _ox 100 and X 230, the corner X is (230
        // − 100) / 0.25 = 520.
        _canvas.MouseMove += (_, e) => { if (_drag < 0) return; var point = e.GetPosition(_canvas); Corners[_drag] = new PointValue((System.Math.Clamp(point.X, 8, _canvas.ActualWidth - 8) - _ox) / _scale, (System.Math.Clamp(point.Y, 8, _canvas.ActualHeight - 8) - _oy) / _scale); Draw(); UpdatePreview(); };
        _canvas.MouseLeftButtonUp += (_, _) => { _drag = -1; _canvas.ReleaseMouseCapture(); };
        // Offsets centre the scaled image in the canvas, and both Draw and UpdatePreview use them.
        _canvas.SizeChanged += (_, _) => { _ox = (_canvas.ActualWidth - source.Width * _scale) / 2; _oy = (_canvas.ActualHeight - source.Height * _scale) / 2; Draw(); UpdatePreview(); };
        Closed += (_, _) => _previews.Dispose();
    }

    private void Draw()
    {
        _outline.Points = new System.Windows.Media.PointCollection(Corners.Select(p => new System.Windows.Point(_ox + p.X * _scale, _oy + p.Y * _scale)));
        // Handles are 16 pixels wide, so moving them back by 8 centres each one on its corner.
        for (var i = 0; i < 4; i++) { System.Windows.Controls.Canvas.SetLeft(_handles[i], _outline.Points[i].X - 8); System.Windows.Controls.Canvas.SetTop(_handles[i], _outline.Points[i].Y - 8); }
    }

    private void UpdatePreview()
    {
        // Corners are converted to reduced-copy pixels because the warp runs on _small.
        var smallCorners = Corners.Select(p => new PointValue(p.X * _scale, p.Y * _scale)).ToArray();
        _previews.Submit(() => System.Threading.Tasks.Task.Run(() => PerspectiveTransform.Warp(_small, smallCorners)), (result, current) =>
        {
            _preview.Source = ProjectStore.Bitmap(result.Asset); _preview.Width = result.Asset.Width; _preview.Height = result.Asset.Height;
            // The result's Left and Top are in reduced-copy pixels. They get the same offsets as
            // the outline, so the preview lines up with the handles.
            System.Windows.Controls.Canvas.SetLeft(_preview, _ox + result.Left); System.Windows.Controls.Canvas.SetTop(_preview, _oy + result.Top);
            if (current) _status.Text = "拖动角点调整透视 · 透明区域保持透明 · 应用后可撤销";
        }, error => _status.Text = error.Message);
    }
}
