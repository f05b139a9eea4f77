using System.IO;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Compositor.Windows;

/// <summary>Adjustment dialogs, side panels and home actions.</summary>
public partial class MainWindow
{
    /// <summary>State of one basic adjustment dialog; QueuePreview (MainWindow.Helpers.cs) renders the document with it.</summary>
    private sealed partial class ge
    {
        public MainWindow aos = null!; public string kind = ""; public Dictionary<string, double> values = []; public ProjectLayerRecord? editedLayer; public LivePreviewWindow window = null!;
    }

    private void PopulateFilterFields(LivePreviewWindow window, string kind, Dictionary<string, double> values, Action render)
    {
        foreach (var field in FilterFields(kind))
            window.AddNumber(field.Name, field.Min, field.Max, values[field.Name], value => { values[field.Name] = value; render(); });
    }

    /// <summary>Adds an adjustment layer of this kind above the selection (layer null) or edits the given one.</summary>
    private void EditBasicAdjustment(string kind, Dictionary<string, double> values, ProjectLayerRecord? layer)
    {
        if (_busy) return;
        var window = new LivePreviewWindow(kind, RenderDocumentPreview(Document.Snapshot())) { Owner = this };
        var preview = new ge { aos = this, kind = kind, values = values, editedLayer = layer, window = window };
        PopulateFilterFields(window, kind, values, preview.QueuePreview);
        preview.QueuePreview();
        if (window.ShowDialog() != true) return;
        var record = PixelEngine.Adjustment(kind, values);
        if (layer is null) Change("New Adjustment Layer", () => SelectLayer(InsertAdjustmentLayer(Document, UiText(kind), record, SelectedLayer).Id));
        else Change("Edit Adjustment", () => (layer.Extra ??= [])["adjustment"] = record);
    }

    /// <summary>Brightness/contrast as a curves adjustment layer: edits the selected one, or adds a new one.</summary>
    private void EditBrightnessContrast(double? brightness, double? contrast)
    {
        if (_busy) return;
        var edited = QuickAdjustment(SelectedLayer, out var existing) ? SelectedLayer : null;
        double b = brightness ?? (edited is null ? 0 : Property(existing, "brightness", 0.0)), c = contrast ?? (edited is null ? 0 : Property(existing, "contrast", 0.0));
        var window = new LivePreviewWindow("Brightness/Contrast", RenderDocumentPreview(Document.Snapshot())) { Owner = this };
        void Preview()
        {
            var snapshot = AdjustmentPreviewDocument(PixelEngine.BrightnessContrast(b, c), edited);
            window.Queue(() => Task.Run(() => RenderDocumentPreview(snapshot)));
        }
        window.AddNumber("Brightness", -100, 100, b, value => { b = value; Preview(); });
        window.AddNumber("Contrast", -100, 100, c, value => { c = value; Preview(); });
        Preview();
        if (window.ShowDialog() != true) return;
        var record = PixelEngine.BrightnessContrast(b, c);
        if (edited is null) Change("New Adjustment Layer", () => SelectLayer(InsertAdjustmentLayer(Document, UiText("Brightness/Contrast"), record, SelectedLayer).Id));
        else Change("Brightness/Contrast", () => edited.Extra!["adjustment"] = record);
    }

    /// <summary>True for the curves record that brightness/contrast writes (kind Curves, legacy true).</summary>
    private static bool QuickAdjustment(ProjectLayerRecord? layer, out JsonElement adjustment)
    {
        adjustment = default;
        return layer?.Extra?.TryGetValue("adjustment", out adjustment) == true && adjustment.ValueKind == JsonValueKind.Object
            && adjustment.TryGetProperty("kind", out var kind) && kind.GetString() == "Curves" && Property(adjustment, "legacy", false);
    }

    private void QuickAdjustment_Start(object sender, DragStartedEventArgs e) { if (!_busy) { _quickDragging = true; _quickHistoryStarted = false; } }
    private void QuickAdjustment_End(object sender, DragCompletedEventArgs e) { if (!_quickDragging) return; _quickDragging = _quickHistoryStarted = false; RefreshAll(); }

    /// <summary>
    /// The quick sliders write their values into the selected brightness/contrast layer, or into a new one
    /// added above the selection; a drag is one undo step and renders only a preview until it ends.
    /// </summary>
    private void QuickAdjustment_Changed(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        if (_refreshing || !IsLoaded || _busy || !CanEditLayer) return;
        if (!_quickHistoryStarted) { _session.BeginEdit("Brightness/Contrast"); _quickHistoryStarted = _quickDragging; }
        var record = PixelEngine.BrightnessContrast(BrightnessSlider.Value, ContrastSlider.Value);
        if (QuickAdjustment(SelectedLayer, out _)) SelectedLayer!.Extra!["adjustment"] = record;
        else Document.Manifest.ActiveLayerId = InsertAdjustmentLayer(Document, UiText("Brightness/Contrast"), record, SelectedLayer).Id;
        if (_quickDragging) RenderPreview(); else RefreshAll();
    }

    /// <summary>A copy of the document with the adjustment in place: on the edited layer, or as a new layer above the selection.</summary>
    private ProjectDocument AdjustmentPreviewDocument(JsonElement adjustment, ProjectLayerRecord? edited)
    {
        var snapshot = Document.Snapshot();
        if (edited is not null && snapshot.Manifest.Layers.FirstOrDefault(item => item.Id == edited.Id) is { } layer) (layer.Extra ??= [])["adjustment"] = adjustment;
        else InsertAdjustmentLayer(snapshot, "", adjustment, SelectedLayer);
        return snapshot;
    }

    /// <summary>Inserts a canvas-sized adjustment layer just above the selected layer (inside it when it is a group).</summary>
    private static ProjectLayerRecord InsertAdjustmentLayer(ProjectDocument document, string name, JsonElement adjustment, ProjectLayerRecord? selected)
    {
        var layer = new ProjectLayerRecord
        {
            Id = Guid.NewGuid(), Name = name, ParentId = selected?.Group == true ? selected.Id : selected?.ParentId,
            Transform = new LayerTransformRecord { Size = new SizeValue(document.Manifest.Width, document.Manifest.Height) },
            Extra = new Dictionary<string, JsonElement> { ["adjustment"] = adjustment }
        };
        int index = selected is null ? -1 : document.Manifest.Layers.FindIndex(item => item.Id == selected.Id);
        document.Manifest.Layers.Insert(index < 0 ? document.Manifest.Layers.Count : index + 1, layer);
        return layer;
    }

    private static void RequireKind(JsonElement adjustment)
    {
        if (adjustment.ValueKind != JsonValueKind.Object || !adjustment.TryGetProperty("kind", out var kind) || kind.ValueKind != JsonValueKind.String)
            throw new InvalidDataException("调整图层缺少类型。");
    }

    /// <summary>Enter in a number box moves focus on, which commits the value.</summary>
    private void PopupNumber_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Enter || sender is not UIElement box) return;
        box.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
        e.Handled = true;
    }

    private static Brush BrushFrom(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

    private void SwapColors_Click(object sender, RoutedEventArgs e) { (_foreground, _background) = (_background, _foreground); UpdatePalette(); }
    private void ResetColors_Click(object sender, RoutedEventArgs e) { _foreground = Colors.Black; _background = Colors.White; UpdatePalette(); }

    private void UpdateColorPanel()
    {
        if (_foregroundButton is not null) _foregroundButton.ToolTip = "前景色 " + ColorPicker.Hex(_foreground);
        if (_backgroundButton is not null) _backgroundButton.ToolTip = "背景色 " + ColorPicker.Hex(_background);
    }

    /// <summary>Refreshes the side panels that follow the document: photo sliders, selection path, history and colours.</summary>
    private void RefreshPanels()
    {
        if (!IsLoaded) return;
        RefreshPhotoSliders();
        if (!_quickDragging)
        {
            // The quick sliders show the selected brightness/contrast layer, or zero.
            bool quick = QuickAdjustment(SelectedLayer, out var adjustment), refreshing = _refreshing;
            _refreshing = true;
            BrightnessSlider.Value = quick ? Property(adjustment, "brightness", 0.0) : 0;
            ContrastSlider.Value = quick ? Property(adjustment, "contrast", 0.0) : 0;
            _refreshing = refreshing;
        }
        UpdateSelectionPath();
        UpdateHistoryButtons();
        UpdateColorPanel();
    }

    /// <summary>Narrows the inspector on small windows.</summary>
    private void UpdatePhotoLayout()
    {
        bool compact = ActualWidth > 0 && ActualWidth < 1200;
        if (_compactPhotoLayout == compact || _focusMode) return;
        _compactPhotoLayout = compact;
        InspectorColumn.Width = new GridLength(compact ? 270 : 300);
    }

    /// <summary>Runs a home-screen quick action on the current document, asking for an image first when none is open.</summary>
    private void RunHomeAction(string action)
    {
        if (_busy) return;
        if (action == "Paste") { Paste(); return; }
        if (IsEmptyStartup(_session) || action == "Batch") { OpenHomeFilePicker(); if (IsEmptyStartup(_session)) return; }
        // The editor is shown first, so the action runs on the visible document.
        RefreshAll();
        switch (action)
        {
            case "Adjust": PhotoMode_Click(this, new RoutedEventArgs()); break;
            case "Crop": SetTool("Crop"); break;
            case "Resize" or "Upscale": ImageSize_Click(this, new RoutedEventArgs()); break;
            case "Rotate": ActivateTransform(); break;
            case "Filters": RunFilter("Gaussian Blur"); break;
            case "Text" or "Watermark": SetTool("Type"); break;
            case "Remove": RemoveBackground(); break;
            case "Denoise": RunFilter("Reduce Noise"); break;
            case "Convert" or "Compress": Export_Click(this, new RoutedEventArgs()); break;
        }
    }
}
