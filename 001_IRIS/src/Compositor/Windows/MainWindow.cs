/*
 * Main editor window logic: it keeps a list of open editing sessions, with one current session
 * whose document every control reads through Document. The constructor fills the option boxes and
 * hooks slider drag events, and RefreshAll later redraws layers, inspector, panels and preview
 * from the current document. Edits run through Change, which opens an undo step, applies the
 * action, validates the manifest and refreshes, undoing on any exception. RenderPreview renders
 * document snapshots on a worker thread and loops until the newest requested version is shown.
 * Subject segmentation, focus mode, command search, the navigator and opening projects, PSD files
 * or images also live here.
 */
namespace Compositor.Windows;

using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MahApps.Metro.IconPacks;
using Microsoft.Win32;
using Shapes = System.Windows.Shapes;
using Brushes = System.Windows.Media.Brushes;
using DataObject = System.Windows.DataObject;

public partial class MainWindow : Window
{
    private readonly List<Point> _lasso = [];
    private int _handle = -1;
    private readonly Dictionary<MenuItem, bool> _homeMenuState = [];
    private double _cropAspect = 1.0;
    private readonly Dictionary<string, Slider> _photoSliders = [];
    private readonly Dictionary<EditorSession, BitmapSource> _photoThumbnails = [];
    /// <summary>
    /// Visibility and column widths that focus mode saves before hiding elements; turning focus
    /// mode off restores both, then clears them.
    /// </summary>
    private readonly Dictionary<UIElement, Visibility> _focusVisibility = [];
    private readonly Dictionary<ColumnDefinition, GridLength> _focusColumns = [];
    /// <summary>
    /// Every session opened in this window. OpenPath searches it so that opening an already open
    /// folder switches to that session instead of loading it again.
    /// </summary>
    private readonly List<EditorSession> _projects = [];
    /// <summary>
    /// Startup state: a 1200×800 canvas marked IsStartupCanvas, the Move tool, guides and every
    /// snapping option on, a grid spacing of 100, and black foreground with white background.
    /// </summary>
    private EditorSession _session = new(ProjectDocument.New(1200, 800)) { IsStartupCanvas = true }; private string _tool = "Move"; private bool _showGuides = true, _snap = true, _snapGuides = true, _snapDocumentBounds = true; private double _gridSpacing = 100; private Color _foreground = Colors.Black, _background = Colors.White;
    private readonly Dictionary<string, RadioButton> _toolButtons = [];
    /// <summary>
    /// The recent list path defaults to recent.json under local application data, and the
    /// constructor can replace it. Document always reads the current session, so assigning _session
    /// switches every view that uses Document.
    /// </summary>
    private readonly List<string> _recent = []; private readonly string _settingsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Compositor.Windows", "recent.json"); private ProjectDocument Document => _session.Document;
    /// <summary>
    /// The layer whose Id equals the manifest's ActiveLayerId, or null when no layer matches.
    /// </summary>
    private ProjectLayerRecord? SelectedLayer => Document.Manifest.Layers.FirstOrDefault(layer => layer.Id == Document.Manifest.ActiveLayerId);

    public MainWindow() : this(null) { }
    /// <summary>
    /// A null recentSettingsPath keeps the default settings path, and a null cloud state is
    /// replaced by a new CloudAccountState(null).
    /// </summary>
    public MainWindow(string? recentSettingsPath, CloudAccountState? cloudAccountState = null)
    {
        if (recentSettingsPath != null)
            _settingsPath = recentSettingsPath;
        _cloudAccountState = cloudAccountState ?? new(null);
        InitializeComponent();
        _projects.Add(_session);
        // _refreshing stays set while the boxes get their items and first selections;
        // RefreshLayerList and RefreshInspector set the same flag while they fill controls from
        // the document.
        _refreshing = true;
        BlendModeBox.ItemsSource = OrderedBlendModes;
        FontBox.ItemsSource = Fonts.SystemFontFamilies.Select(font => font.Source).OrderBy(name => name).ToList();
        FontBox.SelectedItem = "Segoe UI";
        Items(TextAlignmentBox, "Left", "Center", "Right");
        Items(ShapeKindBox, "Rectangle", "Ellipse", "Line");
        Items(SelectionKindBox, "Rectangle", "Ellipse");
        Items(SelectionModeBox, "New selection", "Add", "Subtract", "Intersect");
        Items(BrushModeBox, "Paint", "Erase");
        Items(HealModeBox, "Content-Aware", "Create Texture", "Proximity Match");
        Items(BlurModeBox, "Blur", "Liquify", "Smudge");
        Items(GradientKindBox, "Linear", "Radial");
        Items(CropRatioBox, "Free", "1:1", "3:4", "4:3", "9:16", "16:9");
        BuildTools();
        LoadRecent();
        BuildMenus();
        InitializePhotoSliders();
        // Thumb drag events are routed from the thumb inside each slider, so AddHandler on the
        // slider receives the start and end of every drag.
        foreach (Slider slider in new[] { BrightnessSlider, ContrastSlider })
        {
            slider.AddHandler(Thumb.DragStartedEvent, new DragStartedEventHandler(QuickAdjustment_Start));
            slider.AddHandler(Thumb.DragCompletedEvent, new DragCompletedEventHandler(QuickAdjustment_End));
        }
        OpacitySlider.AddHandler(Thumb.DragStartedEvent, new DragStartedEventHandler(Opacity_DragStart));
        OpacitySlider.AddHandler(Thumb.DragCompletedEvent, new DragCompletedEventHandler(Opacity_DragEnd));
        InitializeHome();
        _refreshing = false;
        // Deferred to Loaded because RefreshAll returns at once until IsLoaded is true. Home is
        // shown for an empty startup session. When running under App, each command-line argument
        // after the first that does not begin with "--" is opened as a path.
        Loaded += (_, _) =>
        {
            RefreshAll();
            if (IsEmptyStartup(_session)) ShowHome();
            if (Application.Current is App)
                foreach (string path in Environment.GetCommandLineArgs().Skip(1).Where(path => !path.StartsWith("--", StringComparison.Ordinal)))
                    OpenPath(path);
        };
    }

    /// <summary>
    /// Selecting index 0 gives every option box a value from the start.
    /// </summary>
    private static void Items(ComboBox box, params string[] items) { box.ItemsSource = items; box.SelectedIndex = 0; }
    /// <summary>
    /// Unknown ids are ignored. MaskTarget is cleared, so the inspector shows the new layer's own
    /// transform rather than a mask placement. The layer list is not rebuilt here.
    /// </summary>
    private void SelectLayer(Guid id)
    {
        if (!Document.Manifest.Layers.Any(layer => layer.Id == id)) return;
        Document.Manifest.ActiveLayerId = id;
        _session.MaskTarget = false;
        RefreshInspector();
        RefreshPanels();
        DrawOverlays();
    }

    /// <summary>
    /// Works on the last rendered composite, captured in a local so a newer render cannot replace
    /// it during detection. The undo step opens only after detection succeeds. Mask values of 128
    /// or more are selected, and the geometry is built at the render's scale.
    /// </summary>
    private async void SelectSubject() {
        if (_rendered == null || _busy) return; _busy = true;
        try {
            RenderedImage rendered = _rendered; StatusLabel.Text = "正在本地识别主体…";
            LoadedAsset mask = await Task.Run(() => SubjectSegmentation.Detect(PixelEngine.Asset(rendered.Width, rendered.Height, rendered.Pixels)));
            _session.BeginEdit("选择主体");
            _session.Selection = SelectionGeometry(mask.Pixels.Select(value => value >= 128).ToArray(), rendered.Width, rendered.Height, rendered.Scale);
            RefreshAll("主体选区已创建");
        } catch (Exception caught) { ShowError(caught); } finally { _busy = false; }
    }
    /// <summary>
    /// Needs an editable, non-group layer that has pixel data. Segmentation runs on the layer's own
    /// pixels on a worker thread, and _busy blocks re-entry until it finishes.
    /// </summary>
    private async void RemoveBackground() {
        ProjectLayerRecord? layer = SelectedLayer;
        if (_busy || layer == null || layer.Group || !CanEditLayer || !Document.Assets.TryGetValue(layer.Id, out LoadedAsset? source)) return;
        _busy = true;
        try {
            StatusLabel.Text = "正在本地生成主体蒙版…";
            LoadedAsset mask = await Task.Run(() => SubjectSegmentation.Detect(source));
            // With an existing mask, each detected value is multiplied by the old mask's coverage
            // at that pixel's centre (x + .5, y + .5) mapped into document space. For example, a
            // detected 200 at coverage 0.5 becomes 100 before PixelEngine.Byte.
            if (Document.Masks.ContainsKey(layer.Id)) {
                System.Windows.Media.Matrix map = PixelEngine.PixelToDocument(layer.Transform, source.Width, source.Height);
                for (int y = 0; y < mask.Height; y++)
                    for (int x = 0; x < mask.Width; x++) {
                        Point point = map.Transform(new Point(x + .5, y + .5));
                        mask.Pixels[y * mask.Width + x] = PixelEngine.Byte(mask.Pixels[y * mask.Width + x] * CompositorRenderer.MaskCoverage(Document, layer, point.X, point.Y));
                    }
            }
            _session.BeginEdit("移除背景");
            // A null MaskPlacement makes the inspector show the layer transform for the mask, as
            // RefreshInspector falls back to Transform.
            layer.MaskFile = ProjectStore.MaskName(layer.Id); layer.MaskEnabled = true; layer.MaskLinked = true; layer.MaskPlacement = null;
            Document.Masks[layer.Id] = mask;
            RefreshAll("背景已移除 · 可继续用画笔完善蒙版");
        } catch (Exception caught) { ShowError(caught); } finally { _busy = false; }
    }
    /// <summary>
    /// Does nothing while home is showing. Entering saves and collapses every shell child except
    /// WorkspaceHost and every workspace child except CanvasRegion, hides the caption and
    /// maximizes. Leaving restores the saved values, the 270 inspector minimum, the 54 caption
    /// height and the earlier window state.
    /// </summary>
    private void ToggleFocusMode() {
        if (_homeVisible) return;
        _focusMode = !_focusMode;
        DockPanel shell = (DockPanel)((Border)Content).Child;
        if (_focusMode) {
            _beforeFocus = WindowState;
            foreach (UIElement child in shell.Children)
                if (!ReferenceEquals(child, WorkspaceHost)) { _focusVisibility[child] = child.Visibility; child.Visibility = Visibility.Collapsed; }
            foreach (UIElement child in EditorWorkspace.Children)
                if (!ReferenceEquals(child, CanvasRegion)) { _focusVisibility[child] = child.Visibility; child.Visibility = Visibility.Collapsed; }
            InspectorColumn.MinWidth = 0;
            // Only column 1 keeps its width; every other column's width is saved and set to zero.
            for (int i = 0; i < EditorWorkspace.ColumnDefinitions.Count; i++) if (i != 1) { ColumnDefinition column = EditorWorkspace.ColumnDefinitions[i]; _focusColumns[column] = column.Width; column.Width = new GridLength(0); }
            System.Windows.Shell.WindowChrome.GetWindowChrome(this).CaptionHeight = 0; WindowState = WindowState.Maximized;
        } else {
            foreach (KeyValuePair<UIElement, Visibility> entry in _focusVisibility) entry.Key.Visibility = entry.Value;
            foreach (KeyValuePair<ColumnDefinition, GridLength> entry in _focusColumns) entry.Key.Width = entry.Value;
            _focusVisibility.Clear(); _focusColumns.Clear(); InspectorColumn.MinWidth = 270; System.Windows.Shell.WindowChrome.GetWindowChrome(this).CaptionHeight = 54; WindowState = _beforeFocus; UpdatePhotoMode();
        }
        // Queued on the dispatcher so fitting happens after layout has applied the new size.
        if (_session.FitToView) Dispatcher.BeginInvoke(new Action(FitCanvas));
    }
    /// <summary>
    /// Flattens the menu tree into leaf entries named by their path, such as "File  /  Open", and
    /// adds one entry per tool. The picked action runs only after ShowDialog returns, so the dialog
    /// is closed before the command executes.
    /// </summary>
    private void SearchCommands() {
        List<(string Name, MenuItem? Menu, string Action)> commands = [];
        void AddCommands(MenuItem menu, string path) {
            string name = path + UiText(menu.Header?.ToString() ?? "");
            List<MenuItem> children = menu.Items.OfType<MenuItem>().ToList();
            if (children.Count == 0) { commands.Add((name, menu, "")); return; }
            foreach (MenuItem child in children) AddCommands(child, name + "  /  ");
        }
        foreach (MenuItem menu in ApplicationMenu.Items.OfType<MenuItem>()) AddCommands(menu, "");
        foreach (string action in new[] { "Move", "Marquee", "Lasso", "Wand", "Brush", "Eraser", "Spot Healing", "Clone Stamp", "Blur", "Type", "Shape", "Gradient", "Crop", "Hand", "Zoom" }) commands.Add(($"工具  /  {UiText(action)}  {action}", null, action));
        DockPanel panel = new() { Margin = new Thickness(22) };
        TextBox search = new() { Height = 42, Margin = new Thickness(0, 0, 0, 14), ToolTip = "搜索菜单或工具" }; DockPanel.SetDock(search, Dock.Top); panel.Children.Add(search);
        ListBox list = new() { BorderThickness = new Thickness(0), Height = 320, DisplayMemberPath = "Content" }; panel.Children.Add(list);
        Window dialog = Dialog("搜索命令", panel, 580); Action? selectedAction = null;
        // Case-insensitive substring match, at most 12 results, first result preselected; empty
        // text lists the first 12 commands.
        void Filter() { string text = search.Text.Trim(); list.ItemsSource = commands.Where(item => string.IsNullOrEmpty(text) || item.Name.Contains(text, StringComparison.OrdinalIgnoreCase)).Take(12).Select(item => new ListBoxItem { Content = item.Name, Tag = item }).ToList(); if (list.Items.Count > 0) list.SelectedIndex = 0; }
        void Run() {
            if (list.SelectedItem is not ListBoxItem { Tag: ValueTuple<string, MenuItem?, string> selected }) return;
            // Checkable menu items are toggled before Click is raised, as a real click would do.
            selectedAction = selected.Item2 is { } menu ? () => { if (menu.IsCheckable) menu.IsChecked = !menu.IsChecked; menu.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent)); } : () => SetTool(selected.Item3);
            dialog.Close();
        }
        search.TextChanged += (_, _) => Filter();
        // Up and Down move the selection within the list bounds, Enter runs the selected command,
        // and Escape closes without running one.
        search.PreviewKeyDown += (_, key) => { if (key.Key == Key.Down && list.Items.Count > 0) { list.SelectedIndex = Math.Min(list.Items.Count - 1, list.SelectedIndex + 1); key.Handled = true; } else if (key.Key == Key.Up && list.Items.Count > 0) { list.SelectedIndex = Math.Max(0, list.SelectedIndex - 1); key.Handled = true; } else if (key.Key == Key.Enter) { Run(); key.Handled = true; }
            else if (key.Key == Key.Escape) { dialog.Close(); key.Handled = true; } };
        list.MouseDoubleClick += (_, _) => Run();
        dialog.Loaded += (_, _) => search.Focus();
        Filter();
        dialog.ShowDialog();
        selectedAction?.Invoke();
    }
    private void UpdateNavigator() {
        // The navigator is shown only at zoom 3 or more and once a render exists. Its box fits
        // 160×120: height = min(120, 160·H/W), then width = height·W/H. For 1200×800 this gives
        // 106.67 then 160; for 800×1200 it gives 120 then 80.
        if (NavigatorPanel == null) return; NavigatorPanel.Visibility = _session.Zoom >= 3 && _rendered != null ? Visibility.Visible : Visibility.Collapsed; if (NavigatorPanel.Visibility != Visibility.Visible) return;
        NavigatorImage.Source = CanvasImage.Source; double width = 160, height = Math.Min(120, 160.0 * Document.Manifest.Height / Document.Manifest.Width); width = height * Document.Manifest.Width / Document.Manifest.Height;
        NavigatorCanvas.Width = width; NavigatorCanvas.Height = height; NavigatorImage.Width = width; NavigatorImage.Height = height;
        // A negative image origin means the canvas is scrolled past its top-left corner. Scaling
        // by navigator size over viewport size maps that offset and the visible area onto the
        // thumbnail.
        Point origin = CanvasImage.TranslatePoint(new Point(), CanvasScrollViewer); double scaleX = width / CanvasViewport.Width, scaleY = height / CanvasViewport.Height;
        Canvas.SetLeft(NavigatorRect, Math.Max(0, -origin.X * scaleX)); Canvas.SetTop(NavigatorRect, Math.Max(0, -origin.Y * scaleY));
        NavigatorRect.Width = Math.Min(width, CanvasScrollViewer.ViewportWidth * scaleX); NavigatorRect.Height = Math.Min(height, CanvasScrollViewer.ViewportHeight * scaleY);
    }
    private void Navigator_MouseDown(object sender, MouseButtonEventArgs e) { NavigateTo(e.GetPosition(NavigatorCanvas)); NavigatorCanvas.CaptureMouse(); e.Handled = true; }
    private void Navigator_MouseMove(object sender, MouseEventArgs e) { if (NavigatorCanvas.IsMouseCaptured && e.LeftButton == MouseButtonState.Pressed) NavigateTo(e.GetPosition(NavigatorCanvas)); }
    private void Navigator_MouseUp(object sender, MouseButtonEventArgs e) => NavigatorCanvas.ReleaseMouseCapture();
    /// <summary>
    /// Converts the thumbnail point to canvas coordinates, adds the image's offset in the scroll
    /// viewer, and subtracts half the viewport so that point ends up centred.
    /// </summary>
    private void NavigateTo(Point point) { Point origin = CanvasImage.TranslatePoint(new Point(), CanvasScrollViewer);
        CanvasScrollViewer.ScrollToHorizontalOffset(CanvasScrollViewer.HorizontalOffset + point.X / NavigatorCanvas.Width * CanvasViewport.Width + origin.X - CanvasScrollViewer.ViewportWidth / 2);
        CanvasScrollViewer.ScrollToVerticalOffset(CanvasScrollViewer.VerticalOffset + point.Y / NavigatorCanvas.Height * CanvasViewport.Height + origin.Y - CanvasScrollViewer.ViewportHeight / 2); }

    /// <summary>
    /// Does nothing before the window loads. The status line is always overwritten, and it is
    /// cleared when no status is given.
    /// </summary>
    private void RefreshAll(string? status = null)
    {
        if (!IsLoaded) return;
        ShowEditor(); RefreshLayerList(); RefreshInspector(); RefreshPanels(); RenderPreview(); RefreshPhotoTabs(); UpdateToolOptions();
        if (status != null) StatusLabel.Text = UiText(status);
        else StatusLabel.Text = "";
        UpdateTitle();
    }
    private void RefreshLayerList()
    {
        _refreshing = true;
        try
        {
            List<ProjectLayerRecord> records = Document.Manifest.Layers;
            // Walks the layer tree from the root, listing each parent's children in reverse
            // manifest order so later layers appear above earlier ones. Children of collapsed
            // groups are skipped, and depth records the nesting level.
            List<LayerRow> rows = []; void Visit(Guid? parent, int depth) { foreach (ProjectLayerRecord layer in records.Where(item => item.ParentId == parent).Reverse()) { Document.Assets.TryGetValue(layer.Id, out var asset); Document.Masks.TryGetValue(layer.Id, out var mask); rows.Add(new() { Id = layer.Id, Name = layer.Name, IsVisible = layer.IsVisible, IsGroup = layer.Group, IsLocked = Locked(layer), Depth = depth, Thumbnail = asset == null ? null : ProjectStore.Bitmap(asset), MaskThumbnail = mask == null ? null : ProjectStore.Bitmap(mask) }); if (layer.Group && !_session.CollapsedGroups.Contains(layer.Id)) Visit(layer.Id, depth + 1); } } Visit(null, 0);
            LayerList.ItemsSource = rows; LayerList.SelectedItem = rows.FirstOrDefault(row => row.Id == Document.Manifest.ActiveLayerId); LayerCountLabel.Text = records.Count.ToString(CultureInfo.InvariantCulture);
        }
        finally { _refreshing = false; }
    }
    private void RefreshInspector()
    {
        _refreshing = true;
        try
        {
            ProjectLayerRecord? layer = SelectedLayer; BlendModeBox.IsEnabled = layer != null && !layer.Group && !Locked(layer); OpacitySlider.IsEnabled = OpacityBox.IsEnabled = layer != null && !Locked(layer);
            // While MaskTarget is set, the boxes show the mask placement, falling back to the
            // layer transform when there is none.
            LayerTransformRecord? transform = _session.MaskTarget ? layer?.MaskPlacement ?? layer?.Transform : layer?.Transform;
            XBox.Text = Number(transform?.Origin.X ?? 0); YBox.Text = Number(transform?.Origin.Y ?? 0); WidthBox.Text = Number(transform?.Size.Width ?? 0); HeightBox.Text = Number(transform?.Size.Height ?? 0); RotationBox.Text = Number(transform?.Rotation ?? 0); FlipXBox.IsChecked = transform?.FlipX; FlipYBox.IsChecked = transform?.FlipY;
            // Opacity is stored from 0 to 1 and shown from 0 to 100; with no layer it shows 100.
            OpacityBox.Text = Number((layer?.LocalOpacity ?? 1) * 100); OpacitySlider.Value = (layer?.LocalOpacity ?? 1) * 100; BlendModeBox.SelectedItem = layer?.LocalBlendMode;
        }
        finally { _refreshing = false; }
    }
    private static string Number(double value) => value.ToString("0.##", CultureInfo.InvariantCulture);
    /// <summary>
    /// Unparsable or non-finite text returns the fallback. Any other value is clamped, so "250"
    /// with a 0–100 range reads as 100.
    /// </summary>
    private static double Read(TextBox box, double fallback, double minimum, double maximum) => double.TryParse(box.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out double value) && double.IsFinite(value) ? Math.Clamp(value, minimum, maximum) : fallback;
    private void UpdateTitle() => Title = string.Concat(_session.Document.IsDirty ? "*" : "", _session.Title);
    private void CaptionClose_Click(object sender, RoutedEventArgs e) => Close();
    private void CaptionMinimize_Click(object sender, RoutedEventArgs e) => WindowState = WindowState.Minimized;
    private void CaptionMaximize_Click(object sender, RoutedEventArgs e) => WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
    /// <summary>
    /// Each call bumps _renderVersion. If a render is already running, the call returns and the
    /// running loop sees the newer version. Each pass renders a snapshot on a worker thread and
    /// stops once no newer request arrived during that render.
    /// </summary>
    private async void RenderPreview() {
        _renderVersion++;
        if (_rendering) return;
        _rendering = true;
        try {
            for (;;) {
                int version = _renderVersion;
                EditorSession session = _session; ProjectDocument snapshot = Document.Snapshot(); bool interactive = IsInteractiveRender;
                // A stroke in progress is copied into the snapshot's mask or asset table, so the
                // preview shows it while the document stays unchanged.
                if (_strokeAsset != null && _strokeLayerId is { } strokeLayer) (_strokeAsset.IsMask ? snapshot.Masks : snapshot.Assets)[strokeLayer] = PixelEngine.Copy(_strokeAsset);
                RenderedImage rendered = await Task.Run(() => CompositorRenderer.Render(snapshot, interactive ? 640 : 1800));
                bool current = version == _renderVersion;
                // An outdated result is still shown during a drag if the session, canvas size and
                // hidden home screen are unchanged, which keeps feedback flowing while the loop
                // renders again.
                if (current || (interactive && IsInteractiveRender && ReferenceEquals(session, _session) && !_homeVisible && snapshot.Manifest.Width == Document.Manifest.Width && snapshot.Manifest.Height == Document.Manifest.Height)) {
                    _rendered = rendered; DisplayChannel();
                    if (LayerTabs.SelectedIndex == 1) RefreshChannels();
                    UpdatePhotoPreviews(rendered); CanvasInfoLabel.Text = $"{Document.Manifest.Width} × {Document.Manifest.Height}";
                    if (_session.FitToView) FitCanvas(); else ApplyZoom();
                }
                if (current) break;
            }
        } catch (Exception caught) { ShowError(caught); } finally { _rendering = false; }
    }
    private bool IsInteractiveRender => _photoDragging || _quickDragging || _opacityDragging || _dragging;

    private void Change(string name, Action action) {
        // Ignored while busy. When the layer cannot be edited, only the listed operations and
        // names starting with "New " go ahead.
        if (_busy) return; bool operationSettingsDialog = name is "Layer Lock" or "Visibility" or "Image Size" or "New Layer" or "New Guide" or "Group Layers" or "Rename Layer" or "Clear Guides" or "Import Images" or "Paste Layer" or "Canvas Size" or "Flip Canvas" or "Transform Selection" or "Crop"; if (!CanEditLayer && !operationSettingsDialog && !name.StartsWith("New ", StringComparison.Ordinal)) return;
        // A failure in the action or in ProjectStore.Validate undoes the step just opened, so the
        // document returns to its state before the change.
        try { _session.BeginEdit(name); action(); ProjectStore.Validate(Document.Manifest); RefreshAll(name); }
        catch (Exception caught) { _session.Undo(); RefreshAll(); ShowError(caught); }
    }

    private void Undo_Click(object sender, RoutedEventArgs e) { if (_busy) return; _session.Undo(); RefreshAll(); }
    private void Redo_Click(object sender, RoutedEventArgs e) { if (_busy) return; _session.Redo(); RefreshAll(); }
    private void New_Click(object sender, RoutedEventArgs e)
    {
        (int Width, int Height)? size = AskSize("New Canvas", 1200, 800); if (size == null) return;
        _session = new EditorSession(ProjectDocument.New(size.Value.Width, size.Value.Height));
        _projects.Add(_session);
        RefreshAll();
    }
    private void Open_Click(object sender, RoutedEventArgs e)
    {
        OpenFolderDialog dialog = new() { Title = "打开 Compositor 项目", Multiselect = false };
        if (dialog.ShowDialog(this) == true) OpenPath(dialog.FolderName);
    }
    /// <summary>
    /// A missing path becomes a FileNotFoundException caught below and shown as an error. Files are
    /// read as PSD when PsdReader matches, after the user confirms conversion, and as images
    /// otherwise; folders load as projects.
    /// </summary>
    private void OpenPath(string path) {
        if (_busy) return;
        try {
            if (!File.Exists(path) && !Directory.Exists(path)) throw new FileNotFoundException("文件已移动或删除，请重新选择：" + Path.GetFileName(path));
            if (!Directory.Exists(path)) {
                if (PsdReader.Matches(path)) { PsdImport import = PsdReader.Load(path); if (!ConfirmPsdConversion(import)) return; _session = new(import.Document) { ImportedName = Path.GetFileNameWithoutExtension(path) }; _projects.Add(_session); Remember(Path.GetFullPath(path)); RefreshAll(); }
                else OpenImageDocument(path);
                return;
            }
            string full = Path.GetFullPath(path);
            // Folder paths are compared case-insensitively after GetFullPath, so different
            // spellings of one folder reuse its open session.
            EditorSession? existing = _projects.FirstOrDefault(project => string.Equals(project.Document.FolderPath, full, StringComparison.OrdinalIgnoreCase));
            _session = existing ?? new(ProjectStore.Load(full)); if (existing == null) _projects.Add(_session);
            Remember(full); RefreshAll();
            if (Document.LoadWarnings.Count > 0) ShowNotice("项目兼容性说明", string.Join("\n", Document.LoadWarnings), "确定", null);
        }
        catch (Exception caught) { ShowError(caught); }
    }
    private void Save_Click(object sender, RoutedEventArgs e) => SaveCurrent();
    /// <summary>
    /// A document without a folder has never been saved, so it goes through SaveAs.
    /// </summary>
    private bool SaveCurrent() => Document.FolderPath == null ? SaveAs() : SaveTo(Document.FolderPath);
    private void SaveAs_Click(object sender, RoutedEventArgs e) => SaveAs();
}
