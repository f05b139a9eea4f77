/*
 * Runs pixel filters, adjustments and layer effects from preview dialogs, shows the GPU setting,
 * and switches the window between the home screen and the editor. A filter request is sent either
 * to an advanced editor or to a dialog built from FilterFields. That dialog's values dictionary is
 * changed by its controls and read both by the reduced-size live preview and by the full-size run
 * on a worker thread. Results replace the layer's entry in the asset or mask table, limited to the
 * selection by BlendSelection. The _busy flag makes new requests return early while a
 * dialog-driven edit is running, and _homeMenuState holds the menu enabled states that ShowHome
 * changes and ShowEditor puts back.
 */
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using WinFormsScreen = System.Windows.Forms.Screen;

namespace Compositor.Windows;

public partial class MainWindow : Window
{
    /// <summary>
    /// Gives, for each filter kind, its editable fields as name, minimum, maximum and default.
    /// Callers build the starting values dictionary from the defaults, so each field name becomes a
    /// key the pixel code reads. "Reduce Noise", "Gradient Map" and "Invert" have no fields. Any
    /// unlisted kind throws NotSupportedException, which RunFilter and AddAdjustment catch and show
    /// as an error.
    /// </summary>
    private static (string Name, double Min, double Max, double Default)[] FilterFields(string kind)
    {
        return kind switch
        {
            "Gaussian Blur" => [("Radius", 0.1, 250, 10)],
            "Motion Blur" => [("Angle", -90, 90, 0), ("Distance", 1, 2000, 10)],
            "Sharpen" => [("Amount", 0, 300, 100), ("Radius", 0.1, 20, 1)],
            "Reduce Noise" => [],
            "Dither" => [("Levels", 2, 16, 2)],
            "Scanlines" => [("Amount", 0, 100, 30), ("Spacing", 2, 100, 4)],
            "RGB Split" => [("Distance", 0, 200, 5), ("Angle", -180, 180, 0)],
            "Hue/Saturation" => [("Hue", -180, 180, 0), ("Saturation", -100, 100, 0), ("Lightness", -100, 100, 0)],
            "Levels" => [("Black", 0, 254, 0), ("Gamma", 0.1, 9.99, 1.0), ("White", 1, 255, 255)],
            "Exposure" => [("Exposure", -20, 20, 0), ("Offset", -0.5, 0.5, 0), ("Gamma", 0.01, 9.99, 1)],
            "Curves" => [("Midtone", 0, 255, 128)],
            "Color Balance" => [("Cyan / Red", -100, 100, 0), ("Magenta / Green", -100, 100, 0), ("Yellow / Blue", -100, 100, 0)],
            "Grain" => [("Amount", 0, 100, 25), ("Size", .5, 20, 1.5), ("Roughness", 0, 100, 50)],
            "Add Noise" => [("Amount", .1, 400, 10)],
            "Vignette" => [("Amount", 0, 100, 50), ("Midpoint", 0, 100, 50), ("Roundness", -100, 100, 0), ("Feather", 0, 100, 50), ("Highlights", 0, 100, 0)],
            "Bloom / Glow" => [("Radius", 1, 150, 24), ("Amount", 0, 100, 40)],
            "Tonal Contrast" => [("Radius", 1, 100, 16), ("Amount", 0, 100, 50), ("Shadows", 0, 100, 100), ("Midtones", 0, 100, 100), ("Highlights", 0, 100, 100)],
            "Black & White" => [("Reds", -200, 300, 40), ("Yellows", -200, 300, 60), ("Greens", -200, 300, 40), ("Cyans", -200, 300, 60), ("Blues", -200, 300, 20), ("Magentas", -200, 300, 80), ("Tint Hue", 0, 360, 40), ("Tint Saturation", 0, 100, 20)],
            "Lens Correction" => [("Distortion", -100, 100, 0)],
            "Camera Raw Filter" => [("Temperature", -100, 100, 0), ("Tint", -100, 100, 0), ("Exposure", -5, 5, 0), ("Contrast", -100, 100, 0), ("Highlights", -100, 100, 0), ("Shadows", -100, 100, 0), ("Whites", -100, 100, 0), ("Blacks", -100, 100, 0), ("Vibrance", -100, 100, 0), ("Saturation", -100, 100, 0), ("Texture", -100, 100, 0), ("Clarity", -100, 100, 0), ("Dehaze", -100, 100, 0), ("Glow", 0, 100, 0), ("Glow Range", -100, 100, 0), ("Glow Spread", -100, 100, 0), ("Glow Warmth", -100, 100, 0), ("Vignette", -100, 100, 0), ("Vignette Midpoint", 0, 100, 50), ("Vignette Roundness", -100, 100, 0), ("Vignette Feather", 0, 100, 50), ("Vignette Highlights", 0, 100, 0), ("Grain", 0, 100, 0), ("Grain Size", 0, 100, 25), ("Grain Roughness", 0, 100, 50), ("Sharpening", 0, 150, 0), ("Sharpen Radius", .5, 3, 1), ("Sharpen Detail", 0, 100, 25), ("Sharpen Masking", 0, 100, 0), ("Luminance Noise", 0, 100, 0), ("Luminance Detail", 0, 100, 50), ("Luminance Contrast", 0, 100, 0), ("Color Noise", 0, 100, 0), ("Color Detail", 0, 100, 50), ("Color Smoothness", 0, 100, 50), ("Distortion", -100, 100, 0), ("Purple Amount", 0, 20, 0), ("Green Amount", 0, 20, 0), ("Lens Vignette", -100, 100, 0), ("Lens Midpoint", 0, 100, 50), ("Shadow Tint", -100, 100, 0), ("Red Hue", -100, 100, 0), ("Red Saturation", -100, 100, 0), ("Green Hue", -100, 100, 0), ("Green Saturation", -100, 100, 0), ("Blue Hue", -100, 100, 0), ("Blue Saturation", -100, 100, 0)],
            "Gradient Map" or "Invert" => [],
            _ => throw new NotSupportedException($"暂未支持“{UiText(kind)}”。"),
        };
    }

    /// <summary>
    /// Seven listed kinds are built into an adjustment and applied with the literal third argument
    /// 1, and every other kind goes to PixelEngine.Filter. Preview and final run both call this, so
    /// they are always routed the same way.
    /// </summary>
    private LoadedAsset FilterPixels(LoadedAsset source, string kind, IReadOnlyDictionary<string, double> values)
    {
        return kind is "Exposure" or "Levels" or "Curves" or "Color Balance" or "Gradient Map" or "Grain" or "Add Noise"
            ? PixelEngine.ApplyAdjustment(source, PixelEngine.Adjustment(kind, values), 1)
            : PixelEngine.Filter(source, kind, values);
    }

    private async void RunFilter(string kind)
    {
        // AddAdjustment reaches the same editor with true, so the flag tells EditAdvanced which of
        // the two callers opened it.
        if (Array.IndexOf(AdvancedFilters.Kinds, kind) >= 0 || kind is "Curves" or "Gradient Map")
        {
            EditAdvanced(kind, false);
            return;
        }
        var layer = SelectedLayer;
        // A group layer can only be filtered in mask mode. A busy window or a layer that can't be
        // edited ends the request without a message.
        if (layer is null || layer.Group && !_session.MaskTarget || _busy || !CanEditLayer) return;
        if (kind == "Hue/Saturation") { AddHueSaturation(false); return; }
        if (kind == "Remove Background") { RemoveBackground(); return; }
        if (kind == "Content-Aware Fill") { ContentAwareFill(); return; }

        try
        {
            // In mask mode the filter runs on the layer's mask bitmap instead of its pixels, and a
            // layer with no entry in the chosen table is left alone.
            var assets = _session.MaskTarget ? Document.Masks : Document.Assets;
            if (!assets.TryGetValue(layer.Id, out var original))
            {
                return;
            }

            // _busy is set only after the lookup, and the finally still clears it on the later
            // early return when the dialog is cancelled.
            _busy = true;
            // The preview filters a copy reduced with a limit of 1000, so re-rendering on each
            // change stays cheap, and the full-size original is filtered only after OK.
            var small = LivePreviewWindow.Reduce(original, 1000);
            var values = FilterFields(kind).ToDictionary(field => field.Name, field => field.Default);
            var window = new LivePreviewWindow(kind, small) { Owner = this };
            // Render is a local function, so it can be passed here before the line that declares
            // it.
            PopulateFilterFields(window, kind, values, Render);
            void Render() => window.SetPreview(FilterPixels(small, kind, values));
            Render();
            // Cancelling returns before BeginEdit, so nothing is started or changed.
            if (window.ShowDialog() != true) return;
            // The lambda captures values, so the full-size run uses the settings as they were when
            // the dialog closed.
            var filtered = await Task.Run(() => FilterPixels(original, kind, values));
            // BeginEdit is called only after the filtered result exists, so a filter that throws
            // leaves no edit started.
            _session.BeginEdit(kind);
            assets[layer.Id] = BlendSelection(original, filtered, layer);
            // Filtering a layer's pixels drops its Shape and Text data; mask edits keep them.
            if (!_session.MaskTarget) { layer.Shape = null; layer.Text = null; }
            RefreshAll();
        }
        catch (Exception exception) { ShowError(exception); RefreshAll(); }
        finally { _busy = false; }
    }

    /// <summary>
    /// With no selection the whole filtered image is used. Otherwise the original is copied, and
    /// only pixels whose centre maps into the selection fill are taken from the filtered image. For
    /// example, pixel (3, 2) of a four-channel image copies 4 bytes at offset 2 × stride + 12.
    /// </summary>
    private LoadedAsset BlendSelection(LoadedAsset original, LoadedAsset filtered, ProjectLayerRecord layer)
    {
        if (_session.Selection is null) return filtered;
        var result = PixelEngine.Copy(original);
        // In mask mode the mask placement is used when set, falling back to the layer transform;
        // this maps pixel coordinates into document space, where the selection lives.
        var transform = PixelEngine.PixelToDocument(_session.MaskTarget ? layer.MaskPlacement ?? layer.Transform : layer.Transform, original.Width, original.Height);
        var selection = _session.Selection;
        // Masks hold one byte per pixel, other assets four, which sets both the offset step and
        // the copy length.
        int channels = original.IsMask ? 1 : 4;
        for (int y = 0; y < original.Height; y++)
        {
            for (int x = 0; x < original.Width; x++)
            {
                // Adding .5 tests the pixel centre, not its top-left corner, against the
                // selection.
                if (!selection.FillContains(transform.Transform(new System.Windows.Point(x + .5, y + .5)))) continue;
                Array.Copy(filtered.Pixels, y * filtered.Stride + x * channels, result.Pixels, y * result.Stride + x * channels, channels);
            }
        }
        return result;
    }

    /// <summary>
    /// Unlike RunFilter this needs no selected layer. Basic kinds open the adjustment editor with
    /// default values and null as the last argument, and unsupported kinds throw from FilterFields
    /// and are shown as an error.
    /// </summary>
    private void AddAdjustment(string kind)
    {
        if (_busy) return;
        if (Array.IndexOf(AdvancedFilters.Kinds, kind) >= 0 || kind is "Curves" or "Gradient Map") { EditAdvanced(kind, true); return; }
        if (kind == "Hue/Saturation") { AddHueSaturation(true); return; }
        try { EditBasicAdjustment(kind, FilterFields(kind).ToDictionary(field => field.Name, field => field.Default), null); }
        catch (Exception exception) { ShowError(exception); }
    }

    /// <summary>
    /// Edits one layer style stored in layer.Extra["effects"], a JSON map keyed by effect name.
    /// Earlier settings for that key seed the dialog. The preview renders the whole document with a
    /// temporary copy of Extra, and only OK writes the effect back.
    /// </summary>
    private void EditEffect(string kind)
    {
        var layer = SelectedLayer;
        if (_busy || !CanEditLayer || layer is null || layer.Group || !Document.Assets.ContainsKey(layer.Id)) return;
        _busy = true;
        try
        {
            // Any kind not named here is stored under "innerGlow".
            string key = kind switch { "Stroke" => "stroke", "Drop Shadow" => "shadow", "Color Overlay" => "colorOverlay", "Inner Shadow" => "innerShadow", "Outer Glow" => "outerGlow", _ => "innerGlow" };
            // When Extra is null or has no "effects" entry the comparison with true fails, and the
            // effects start as an empty dictionary.
            var effects = layer.Extra?.TryGetValue("effects", out var raw) == true ? System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, System.Text.Json.JsonElement>>(raw.GetRawText())! : new();
            effects.TryGetValue(key, out var previous);
            // Earlier values of this effect (stored lower case, opacity as 0–1) are the starting values; the fallback is used without one.
            double Ratio(string name, double fallback) => name == "Opacity" ? Property(previous, "opacity", fallback / 100) * 100 : Property(previous, name.ToLowerInvariant(), fallback);
            // Each channel is the stored 0–1 fraction when one exists, otherwise the foreground
            // colour's channel divided by 255.
            var color = Color.FromRgb(PixelEngine.Byte(Ratio("red", _foreground.R / 255.0) * 255), PixelEngine.Byte(Ratio("green", _foreground.G / 255.0) * 255), PixelEngine.Byte(Ratio("blue", _foreground.B / 255.0) * 255));
            (string Name, double Default)[] fields = kind switch { "Stroke" => [("Size", 4), ("Opacity", 100)], "Color Overlay" => [("Opacity", 100)], "Drop Shadow" or "Inner Shadow" => [("Angle", 90), ("Distance", 20), ("Blur", 20), ("Opacity", 50)], _ => [("Size", 20), ("Opacity", 75)] };
            // Opacity is turned back into a percent, so a stored 0.5 starts the slider at 50.
            var values = fields.ToDictionary(f => f.Name, f => Ratio(f.Name, f.Default));
            var window = new LivePreviewWindow(kind, RenderDocumentPreview(Document.Snapshot())) { Owner = this };
            var chooser = ColorSwatchButton("选择效果颜色…", color, out var chip);
            chooser.Margin = new Thickness(0, 0, 0, 18);
            chooser.Click += (_, _) => PickEffectColour();
            window.Fields.Children.Add(chooser);
            // Angle may go down to -360 while the other fields start at 0. The upper limit is 100
            // for Opacity, 5000 for Distance and 500 otherwise. Each change writes into values and
            // re-renders.
            foreach (var field in fields) window.AddNumber(field.Name, field.Name == "Angle" ? -360 : 0, field.Name == "Opacity" ? 100 : field.Name == "Distance" ? 5000 : 500, values[field.Name], v => { values[field.Name] = v; Render(); });
            // Keys are stored in lower case and rounded to two decimals, with opacity and the colour
            // as 0–1 fractions the way EffectRenderer reads them; for example Opacity 49.996 is saved
            // as "opacity": 0.5.
            JsonObject Effect()
            {
                // The chip's background holds the picked colour; if it isn't a solid brush, the
                // starting colour is used.
                var chosen = chip.Background is SolidColorBrush brush ? brush.Color : color;
                return new(values.Select(v => new KeyValuePair<string, JsonNode?>(v.Key.ToLowerInvariant(), JsonValue.Create(Math.Round(v.Key == "Opacity" ? v.Value / 100 : v.Value, 2)))))
                {
                    ["red"] = chosen.R / 255.0, ["green"] = chosen.G / 255.0, ["blue"] = chosen.B / 255.0,
                    ["enabled"] = true
                };
            }
            void Render()
            {
                // The layer briefly gets a copied Extra holding the candidate effect, and the
                // finally puts back the original reference, so the candidate never stays on the
                // layer, even when rendering throws.
                var saved = layer.Extra;
                var preview = new Dictionary<string, System.Text.Json.JsonElement>(effects) { [key] = Effect().Deserialize<System.Text.Json.JsonElement>() };
                layer.Extra = saved is null ? new() : new(saved);
                layer.Extra["effects"] = JsonSerializer.SerializeToElement(preview);
                try { window.SetPreview(RenderDocumentPreview(Document.Snapshot())); }
                finally { layer.Extra = saved; }
            }
            void PickEffectColour()
            {
                var start = chip.Background is SolidColorBrush brush ? brush.Color : color;
                // A cancelled pick, or one whose string matches the current background, skips the
                // re-render.
                if (!ColourPicker.TryPick(window, start, out var picked) || picked == chip.Background.ToString()) return;
                chip.Background = BrushFrom(picked);
                Render();
            }
            Render();
            if (window.ShowDialog() != true) return;
            _session.BeginEdit(kind);
            // Only on OK is the effect merged in. Other effects stay as they were, and Extra is
            // created when it was null.
            effects[key] = Effect().Deserialize<System.Text.Json.JsonElement>();
            layer.Extra ??= [];
            layer.Extra["effects"] = JsonSerializer.SerializeToElement(effects);
            RefreshAll();
        }
        catch (Exception exception) { ShowError(exception); }
        finally { _busy = false; }
    }

    /// <summary>
    /// Availability is read on a worker thread so the UI thread isn't held while it is evaluated.
    /// The checkbox is disabled when no GPU is available, and the text shows the adapter name or
    /// the failure reason.
    /// </summary>
    private async void ShowGpuSettings()
    {
        if (_busy) return;
        _busy = true;
        try
        {
            bool available = await Task.Run(() => GpuPixels.Available);
            var panel = new StackPanel { Margin = new Thickness(22) };
            var enabled = new CheckBox { Content = "本次运行使用 GPU 加速", IsChecked = GpuPixels.Enabled, IsEnabled = available, Margin = new Thickness(0,0,0,16) };
            panel.Children.Add(enabled);
            panel.Children.Add(new TextBlock { Text = available ? "显卡：" + GpuPixels.AdapterName : GpuPixels.FailureReason, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0,0,0,12) });
            panel.Children.Add(new TextBlock { Text = "照片页的九项调色与曝光调整使用显卡计算，预览和导出均生效。其他工具继续使用 CPU。显卡不可用或运算失败时自动切回 CPU。", TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0,0,0,20) });
            var dialog = Dialog("GPU 加速 · IrIs", panel, 460);
            AddDialogButtons(panel, dialog, () => true);
            if (dialog.ShowDialog() == true)
            {
                // An unavailable GPU forces the setting off whatever the checkbox says, and the
                // preview is re-rendered only while the editor is showing.
                GpuPixels.Enabled = available && enabled.IsChecked == true;
                if (!_homeVisible) RenderPreview();
            }
        }
        finally { _busy = false; }
    }

    /// <summary>
    /// True only for an untouched startup canvas: no undo or redo, no folder, no assets or masks,
    /// and exactly one layer without Extra. Such sessions are hidden from the home list and dropped
    /// when the editor comes back.
    /// </summary>
    private static bool IsEmptyStartup(EditorSession session) => session.IsStartupCanvas &&
        !session.CanUndo && !session.CanRedo && session.Document.FolderPath is null &&
        session.Document.Assets.Count == 0 && session.Document.Masks.Count == 0 &&
        session.Document.Manifest.Layers.Count == 1 && session.Document.Manifest.Layers[0].Extra is null;

    private void InitializeHome()
    {
        HomeWorkspace.NewRequested += () => New_Click(this, new RoutedEventArgs());
        HomeWorkspace.OpenRequested += OpenHomeFilePicker;
        HomeWorkspace.ProjectRequested += () => Open_Click(this, new RoutedEventArgs());
        HomeWorkspace.FilesRequested += OpenHomePaths;
        HomeWorkspace.ResumeRequested += () => { if (!IsEmptyStartup(_session)) RefreshAll(); };
        HomeWorkspace.DocumentRequested += session =>
        {
            // Only a session still in _projects can be switched to, and never while an edit is
            // running.
            if (_busy || !_projects.Contains(session)) return;
            _session = session;
            RefreshAll();
        };
        HomeWorkspace.ActionRequested += RunHomeAction;
        _cloudAccountState.Changed += RefreshHomeAccount;
        // The handler is removed on close, because the account state can outlive the window.
        Closed += (_, _) => _cloudAccountState.Changed -= RefreshHomeAccount;
        RefreshHomeAccount();
        Loaded += async (_, _) =>
        {
            var restored = _cloudAccountState.Settings;
            // With no stored token or base URL, the check on load is skipped.
            if (restored.CloudSessionToken.Length == 0 ||
                string.IsNullOrWhiteSpace(restored.CloudBaseUrl)) return;
            // The token is captured before the await. Each result is applied only if it still
            // equals restored.CloudSessionToken, so a change made during the request isn't
            // overwritten.
            var token = restored.CloudSessionToken;
            using var cloud = new AiCloudService(null);
            // The account check gives up after 30 seconds; the cancellation falls into the last
            // catch and is ignored.
            using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(30));
            try
            {
                var account = await cloud.GetAccountAsync(
                    restored.CloudBaseUrl,
                    token,
                    timeout.Token);
                if (token == restored.CloudSessionToken) _cloudAccountState.SetAccount(account);
            }
            catch (HttpRequestException exception) when (
                exception.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                // An Unauthorized reply means the token was rejected, so the user is signed out.
                // Any other failure keeps the token and leaves the account unknown.
                if (token == restored.CloudSessionToken)
                    try { _cloudAccountState.SignOut(); } catch { }
            }
            catch { }
        };
    }

    /// <summary>
    /// The label and tooltip follow whether a token is stored. A signed-in user whose account
    /// details haven't arrived gets a generic tooltip, and the automation name is kept equal to the
    /// label.
    /// </summary>
    private void RefreshHomeAccount()
    {
        bool signedIn = _cloudAccountState.Settings.CloudSessionToken.Length > 0;
        HomeAccountLabel.Text = signedIn ? "我的账户" : "登录 / 注册";
        HomeAccountButton.ToolTip = !signedIn
            ? "QQ 邮箱验证码注册 · 每日 2 次云端修图"
            : _cloudAccountState.Account is { } account
                ? $"{account.Email} · 今日剩余 {account.Remaining} 次"
                : "查看账户状态";
        System.Windows.Automation.AutomationProperties.SetName(
            HomeAccountButton,
            HomeAccountLabel.Text);
    }

    private void HomeAccount_Click(object sender, RoutedEventArgs e) => OpenHomeAccount();

    private void OpenHomeAccount()
    {
        // The account window opens only from the home screen; afterwards the label is refreshed to
        // reflect any sign-in or sign-out.
        if (_busy || !_homeVisible) return;
        new AiAccountWindow(_cloudAccountState) { Owner = this }.ShowDialog();
        RefreshHomeAccount();
    }

    private void ShowHome()
    {
        if (_busy) return;
        // Focus mode is left and any drag gesture cancelled before the editor is hidden, so
        // neither stays half-active behind the home screen.
        if (_focusMode) ToggleFocusMode();
        if (_dragging) CancelGesture();
        _homeVisible = true;
        UpdateHeaderMode(false);
        HomeWorkspace.Refresh(_recent,
            _projects.Where(project => !IsEmptyStartup(project)));
        RefreshHomeAccount();
        HomeWorkspace.ShowStatus("");
        HomeWorkspace.Visibility = Visibility.Visible;
        EditorToolbar.Visibility = EditorStatusBar.Visibility = EditorWorkspace.Visibility = Visibility.Collapsed;
        HomeButton.IsEnabled = false;
        Title = "主页 · IrIs";
        // States are saved only when the dictionary is empty. Calling ShowHome again while home is
        // showing then can't overwrite the saved states with the disabled ones.
        if (_homeMenuState.Count == 0)
        {
            var menus = ApplicationMenu.Items.OfType<MenuItem>().ToArray();
            // The six top-level menus after the first are disabled. In the first menu, items whose
            // header starts with New, Open, Recent or Import, or equals Home, stay enabled.
            foreach (var menu in menus.Skip(1).Take(6))
            {
                _homeMenuState[menu] = menu.IsEnabled;
                menu.IsEnabled = false;
            }
            foreach (var item in menus[0].Items.OfType<MenuItem>())
            {
                string header = item.Header?.ToString() ?? "";
                if (header.StartsWith("新建") || header.StartsWith("打开") || header.StartsWith("最近") ||
                    header.StartsWith("导入") || header == "主页") continue;
                _homeMenuState[item] = item.IsEnabled;
                item.IsEnabled = false;
            }
        }
    }

    private void ShowEditor()
    {
        _homeVisible = false;
        UpdateHeaderMode(true);
        HomeWorkspace.Visibility = Visibility.Collapsed;
        // In focus mode the workspace and status bar stay collapsed.
        if (!_focusMode)
        {
            EditorWorkspace.Visibility = EditorStatusBar.Visibility = Visibility.Visible;
            UpdatePhotoMode();
        }
        HomeButton.IsEnabled = true;
        // Each saved menu state is put back and the dictionary cleared, so the next ShowHome
        // records fresh states.
        foreach (var state in _homeMenuState)
        {
            state.Key.IsEnabled = state.Value;
        }
        _homeMenuState.Clear();
        // Empty startup sessions other than the current one are dropped, so unused blank canvases
        // don't pile up in _projects.
        _projects.RemoveAll(project => !ReferenceEquals(project, _session) && IsEmptyStartup(project));
    }

    private void Home_Click(object sender, RoutedEventArgs e) => ShowHome();
}
