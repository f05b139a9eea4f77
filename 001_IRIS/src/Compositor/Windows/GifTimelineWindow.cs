/*
 * Shows a modal timeline editor for one animated GIF layer. It works on a snapshot of the project,
 * which callers read back through EditedDocument, so Cancel leaves the original untouched. Frame
 * order, per-frame delays, duplicated frame pixels and deleted frames are all written into the
 * layer's Gif record. Each edit then rebuilds the frame list through Refresh. Selecting a frame,
 * by click, button or playback timer, goes through Select, which puts that frame into the layer's
 * asset and renders a preview of the whole document on a background task.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace Compositor.Windows;

public sealed class GifTimelineWindow : Window
{
    private readonly ProjectLayerRecord _layer;
    private readonly DecodedGif _source;
    private readonly ListBox _frames = new() { Margin = new Thickness(14), MinWidth = 170 };
    private readonly Image _preview = new() { Stretch = Stretch.Uniform, Margin = new Thickness(22) };
    private readonly TextBox _delay = new() { Width = 90, Margin = new Thickness(8, 0, 18, 0) };
    private readonly CheckBox _uniform = new() { Content = "全部使用此时长", VerticalAlignment = VerticalAlignment.Center };
    private readonly TextBlock _status = new() { Margin = new Thickness(14) };
    private readonly DispatcherTimer _timer = new() { Interval = TimeSpan.FromMilliseconds(15) };
    private readonly Stopwatch _clock = new();
    /// <summary>
    /// _refreshing is raised while the list, selection or checkbox is set from code, so
    /// SelectionChanged and ApplyDelay ignore those changes. _rendering is set while a Select call
    /// is in progress.
    /// </summary>
    private bool _refreshing, _closed, _rendering;
    /// <summary>
    /// Incremented by each Select call so that only the newest render may set the preview.
    /// </summary>
    private int _version;
    public ProjectDocument EditedDocument { get; }

    public GifTimelineWindow(ProjectDocument document, Guid layerId)
    {
        AdvancedWindowTheme.Apply(this);
        // Edits go to a snapshot; the caller decides from DialogResult whether to adopt
        // EditedDocument.
        EditedDocument = document.Snapshot();
        _layer = EditedDocument.Manifest.Layers.First(l => l.Id == layerId);
        GifAnimation.StoreCurrent(EditedDocument, _layer);
        _source = GifAnimation.Decode(EditedDocument.Supplements[_layer.Gif!.SourceFile]);
        Title = $"动画时间轴 · {_layer.Name}";
        Width = 1060; Height = 740; MinWidth = 800; MinHeight = 500; WindowStartupLocation = WindowStartupLocation.CenterOwner;

        var root = new DockPanel { Background = Background };
        var header = new StackPanel { Margin = new Thickness(20, 18, 20, 0) };
        header.Children.Add(new TextBlock { Text = "动画时间轴", FontSize = 23, FontWeight = FontWeights.SemiBold });
        DockPanel.SetDock(header, Dock.Top); root.Children.Add(header);

        var bottom = new StackPanel { Margin = new Thickness(16) };
        DockPanel.SetDock(bottom, Dock.Bottom);
        var timing = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 14) };
        timing.Children.Add(new TextBlock { Text = "帧时长 / 秒", VerticalAlignment = VerticalAlignment.Center });
        timing.Children.Add(_delay);
        timing.Children.Add(_uniform);
        bottom.Children.Add(timing);
        var actions = new WrapPanel();
        void button(string text, Action action)
        {
            var b = new Button { Content = text, Margin = new Thickness(0, 0, 8, 6), Padding = new Thickness(14, 7, 14, 7) };
            // Every action button first halts playback, which also puts the shown frame's delay
            // back into the delay box.
            b.Click += (_, _) => { Stop(); action(); };
            actions.Children.Add(b);
        }
        var play = new Button { Content = "▶ 播放 / 暂停", Margin = new Thickness(0, 0, 8, 6), Padding = new Thickness(14, 7, 14, 7) };
        // Pending delay text is applied before starting, and the clock restarts, so playback
        // always begins at the first frame in the order.
        play.Click += (_, _) => { if (_timer.IsEnabled) Stop(); else { ApplyDelay(); _clock.Restart(); _timer.Start(); } };
        actions.Children.Add(play);
        button("← 前移", () => Move(-1)); button("后移 →", () => Move(1)); button("复制帧", Duplicate); button("删除帧", Delete);
        button("取消", () => DialogResult = false);
        button("应用并编辑当前帧", () => { ApplyDelay(); DialogResult = true; });
        bottom.Children.Add(actions);
        root.Children.Add(bottom);
        DockPanel.SetDock(_status, Dock.Bottom);
        root.Children.Add(_status);
        DockPanel.SetDock(_frames, Dock.Left);
        root.Children.Add(_frames);
        root.Children.Add(new Border { Background = (Brush)FindResource("ControlBrush"), Child = _preview, Margin = new Thickness(0, 14, 14, 0) });
        Content = root;

        // Maps the list row back to the frame's stable Index, because list positions change after
        // Move, Duplicate or Delete.
        _frames.SelectionChanged += (_, _) => { if (!_refreshing && _frames.SelectedIndex >= 0) { Stop(); Select(Order[_frames.SelectedIndex].Index); } };
        _delay.LostFocus += (_, _) => ApplyDelay(); _uniform.Click += (_, _) => ApplyDelay();
        _timer.Tick += (_, _) =>
        {
            // Finds the frame at the current point in the loop. With delays 0.1, 0.2 and 0.3 s the
            // loop is 0.6 s, so 1.45 s elapsed leaves t = 0.25. Subtracting 0.1 gives 0.15, then
            // subtracting 0.2 gives -0.05, so the second frame is picked.
            var order = Order; var total = order.Sum(f => GifAnimation.Delay(_layer.Gif!, _source, f));
            var t = _clock.Elapsed.TotalSeconds % total; var target = order[^1].Index;
            for (var i = 0; i < order.Count; i++) { t -= GifAnimation.Delay(_layer.Gif!, _source, order[i]); if (t < 0) { target = order[i].Index; break; } }
            // Skips ticks while a render is still in progress, so renders cannot pile up at the 15
            // ms tick rate.
            if (_layer.Gif!.SelectedFrameIndex != target && !_rendering) Select(target, true);
        };
        Closed += (_, _) => { _closed = true; Stop(); };
        Refresh(); Select(_layer.Gif.SelectedFrameIndex);
    }

    /// <summary>
    /// Playback selects frames without updating the delay box, so stopping writes the current
    /// frame's delay there with two decimals in invariant culture.
    /// </summary>
    private void Stop() { if (_timer.IsEnabled) _delay.Text = GifAnimation.Delay(_layer.Gif!, _source, Order.First(f => f.Index == _layer.Gif!.SelectedFrameIndex)).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture); _timer.Stop(); _clock.Stop(); }
    private List<GifFrameReference> Order => GifAnimation.Order(_layer.Gif!, _source);
    /// <summary>
    /// Rebuilds every row from the current order. A row shows the source thumbnail, a three-digit
    /// position (001, 002, …) and the frame's delay, and the status line shows the frame count and
    /// the loop's total length.
    /// </summary>
    private void Refresh()
    {
        _refreshing = true;
        var order = Order;
        _frames.ItemsSource = order.Select((f, i) =>
        {
            var row = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(3, 6, 3, 6) };
            row.Children.Add(new Image { Source = ProjectStore.Bitmap(_source.Frames[f.SourceIndex]), Width = 58, Height = 42, Stretch = Stretch.Uniform, Margin = new Thickness(0, 0, 12, 0) });
            row.Children.Add(new TextBlock { Text = $"{i + 1:000}\n{GifAnimation.Delay(_layer.Gif!, _source, f):0.00} s", VerticalAlignment = VerticalAlignment.Center });
            return row;
        }).ToArray();
        var selected = order.FindIndex(f => f.Index == _layer.Gif!.SelectedFrameIndex);
        _frames.SelectedIndex = selected;
        _frames.ScrollIntoView(_frames.SelectedItem);
        _uniform.IsChecked = _layer.Gif!.Timing?.Mode == "Same for all";
        _status.Text = $"{order.Count} 帧 · 循环时长 {order.Sum(f => GifAnimation.Delay(_layer.Gif!, _source, f)):0.00} 秒 · 应用后可继续绘画或修图，再回来编辑其他帧";
        _refreshing = false;
    }
    /// <summary>
    /// The selected index and the frame asset are set before the first await. Callers such as
    /// Duplicate and Delete can therefore run Refresh right after Select and see the new selection.
    /// </summary>
    private async void Select(int index, bool playback = false)
    {
        var version = ++_version;
        _layer.Gif!.SelectedFrameIndex = index; _rendering = true;
        try
        {
            var frame = GifAnimation.Frame(EditedDocument, _layer, index, false); EditedDocument.Assets[_layer.Id] = frame;
            if (!playback) _delay.Text = GifAnimation.Delay(_layer.Gif!, _source, Order.First(f => f.Index == index)).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
            _refreshing = true; _frames.SelectedIndex = Order.FindIndex(f => f.Index == index); _frames.ScrollIntoView(_frames.SelectedItem); _refreshing = false;
            // Renders from a separate snapshot so that edits made during the background render do
            // not touch its input.
            var snapshot = EditedDocument.Snapshot();
            var rendered = await Task.Run(() => CompositorRenderer.Render(snapshot, 850));
            if (!_closed && version == _version) _preview.Source = ProjectStore.Bitmap(PixelEngine.Asset(rendered.Width,rendered.Height,rendered.Pixels,false));
        }
        catch (Exception error) { if (!_closed) _status.Text = error.Message; }
        finally { _rendering = false; }
    }
    private void ApplyDelay()
    {
        // Empty, unparsable or non-finite text is ignored. Parsing is invariant, so only '.' works
        // as the decimal separator.
        if (_refreshing || !double.TryParse(_delay.Text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var value) || !double.IsFinite(value)) return;
        // Keeps the delay between 0.02 and 655.35 seconds; for example, 0 becomes 0.02.
        value = Math.Clamp(value, .02, 655.35);
        var timing = _layer.Gif!.Timing ??= new GifTiming(); timing.Mode = _uniform.IsChecked == true ? "Same for all" : "Frame delay";
        // Per-frame mode removes any old entry for the selected frame before adding one, so each
        // index has at most one delay.
        if (_uniform.IsChecked == true) timing.UniformDelay = value; else { timing.FrameDelays.RemoveAll(d => d.Index == _layer.Gif.SelectedFrameIndex); timing.FrameDelays.Add(new GifFrameDelay(_layer.Gif.SelectedFrameIndex, value)); }
        Refresh();
    }
    private void Move(int delta)
    {
        // Swaps the selected frame with its neighbour. A move past either end does nothing, and
        // the whole order is stored back as FrameOrder.
        var order = Order; var i = order.FindIndex(f => f.Index == _layer.Gif!.SelectedFrameIndex); var n = i + delta; if (n < 0 || n >= order.Count) return;
        (order[i], order[n]) = (order[n], order[i]); _layer.Gif!.FrameOrder = order; Refresh();
    }
    private void Duplicate()
    {
        // Caps the animation at 4096 frames.
        var gif = _layer.Gif!; var order = Order; if (order.Count >= 4096) { _status.Text = "最多 4096 帧"; return; }
        // A duplicate gets the lowest free index at or above the source frame count. Its index
        // therefore never matches a decoded frame's, which is how Delete tells them apart.
        var index = Enumerable.Range(_source.Frames.Length, 8192 - _source.Frames.Length).First(i => order.All(f => f.Index != i));
        var at = order.FindIndex(f => f.Index == gif.SelectedFrameIndex); var current = order[at]; order.Insert(at + 1, new GifFrameReference(index, current.SourceIndex)); gif.FrameOrder = order;
        // The copy is stored as TIFF pixels of the current frame's content, and it inherits that
        // frame's delay. Later edits to either frame stay separate.
        var name = GifAnimation.FrameName(_layer.Id, index); using var image = PixelEngine.ToMagick(GifAnimation.Frame(EditedDocument, _layer, current.Index, false));
        EditedDocument.Supplements[name] = image.ToByteArray(ImageMagick.MagickFormat.Tiff);
        (gif.FramePixels ??= []).Add(new GifFramePixels(index, name));
        (gif.Timing ??= new GifTiming()).FrameDelays.Add(new GifFrameDelay(index, GifAnimation.Delay(gif, _source, current)));
        Select(index); Refresh();
    }
    private void Delete()
    {
        // The last remaining frame cannot be deleted.
        var gif = _layer.Gif!; var order = Order; if (order.Count == 1) return; var selected = gif.SelectedFrameIndex; var at = order.FindIndex(f => f.Index == selected); order.RemoveAt(at); gif.FrameOrder = order;
        // Decoded source frames are recorded as deleted. Duplicates only lose their stored pixels
        // and delay entry.
        if (selected < _source.Frames.Length) (gif.DeletedFrameIndices ??= []).Add(selected);
        gif.FramePixels?.RemoveAll(f => f.Index == selected); gif.Timing?.FrameDelays.RemoveAll(d => d.Index == selected);
        // Selects the frame that moved into the removed position, or the new last frame if the
        // removed frame was last.
        Select(order[Math.Min(at, order.Count - 1)].Index); Refresh();
    }
}
