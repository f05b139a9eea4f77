/*
 * Builds the window's whole menu bar in code, each entry made by the Menu, Command and Toggle
 * helpers and wired to a handler, a session action or a settings field. Several submenus fill or
 * refresh their items only when opened, so they always reflect the current session. Some entries
 * are inserted at fixed indexes after the list is built, so their final position depends on the
 * order of these calls. The finished menus replace whatever ApplicationMenu held before.
 */
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Windows.Threading;
using Compositor.Native;
using Microsoft.Win32;

namespace Compositor.Windows;

public partial class MainWindow : Window
{
    private void BuildMenus()
    {
        // Local helper so a divider can be added to any menu without repeating the constructor.
        void Separator(MenuItem menu) => menu.Items.Add(new Separator());
        var file = Menu("File",
            Command("New Canvas...", () => New_Click(this, new RoutedEventArgs()), "Ctrl+N"),
            Command("打开图片...", OpenHomeFilePicker, "Ctrl+O"),
            Command("Open Project...", () => Open_Click(this, new RoutedEventArgs()), "Ctrl+Shift+O")
        );
        // Inserting at index 0 after the three constructor items puts this entry above New Canvas,
        // giving Home, New Canvas, open image, Open Project.
        file.Items.Insert(0, Command("主页", ShowHome));
        var recent = Menu("Open Recent");
        // The list is rebuilt each time the submenu opens, so it shows the current contents of
        // _recent rather than the state at startup.
        recent.SubmenuOpened += (_, _) =>
        {
            recent.Items.Clear();
            // ToList takes a snapshot, so changes to _recent while items are being added cannot
            // disturb the loop. Each item's lambda captures its own path.
            foreach (var path in _recent.ToList()) recent.Items.Add(Command(System.IO.Path.GetFileNameWithoutExtension(path), () => OpenPath(path)));
        };
        file.Items.Add(recent);
        file.Items.Add(Command("Import Images...", () => Import_Click(this, new RoutedEventArgs())));
        Separator(file);
        // Index 2 is counted after the earlier Home insert, so this entry lands between New Canvas
        // and the open-image entry. Changing the earlier inserts shifts it.
        file.Items.Insert(2, Command("Open Photoshop Project...", () =>
        {
            var dialog = new OpenFileDialog { Title = "打开 Photoshop 项目", Filter = "Photoshop 项目|*.psd;*.psb|所有文件|*.*" };
            // Only an explicit OK (true) opens the file. Cancel or a closed dialog returns false
            // or null and does nothing.
            if (dialog.ShowDialog(this) == true) OpenPath(dialog.FileName);
        }));
        file.Items.Add(Command("Save", () => SaveCurrent(), "Ctrl+S"));
        file.Items.Add(Command("Save As...", () => SaveAs(), "Ctrl+Shift+S"));
        Separator(file);
        file.Items.Add(Command("Export PNG/JPEG...", () => Export_Click(this, new RoutedEventArgs()), "Ctrl+Shift+E"));
        file.Items.Add(Command("Close Project", () => CloseProject(_session), "Ctrl+W"));
        // Enabled only when the selected layer carries GIF data. A null selection makes the check
        // null, which compares unequal.
        file.Items.Add(Command("导出 GIF 动画…", ExportAnimation, enabled: () => SelectedLayer?.Gif != null));
        // Enabled when the selected layer has an asset entry and either that asset keeps an
        // original encoding or the layer's Extra records a source file. The Layer menu repeats the
        // same test for its develop entry.
        file.Items.Add(Command("导出高位深图层…", ExportHighDepth, enabled: () =>
            SelectedLayer is { } layerRecord && Document.Assets.TryGetValue(layerRecord.Id, out var asset) &&
            (asset.OriginalEncoding != null || (layerRecord.Extra?.ContainsKey("windowsOriginalSourceFile") ?? false))));

        var edit = Menu("Edit",
            Command("Undo", () => Undo_Click(this, new RoutedEventArgs()), "Ctrl+Z", () => _session.CanUndo),
            Command("Redo", () => Redo_Click(this, new RoutedEventArgs()), "Ctrl+Shift+Z", () => _session.CanRedo));
        // Relies on Undo and Redo staying at Items[0] and Items[1]. Inserting anything before them
        // would break the casts or relabel the wrong entries.
        edit.SubmenuOpened += (_, _) =>
        {
            ((MenuItem)edit.Items[0]).Header = "撤销 " + UiText(_session.UndoName);
            ((MenuItem)edit.Items[1]).Header = "重做 " + UiText(_session.RedoName);
            ((MenuItem)edit.Items[0]).IsEnabled = _session.CanUndo;
            ((MenuItem)edit.Items[1]).IsEnabled = _session.CanRedo;
        };
        Separator(edit);
        edit.Items.Add(Command("Copy", () => Copy(), "Ctrl+C"));
        edit.Items.Add(Command("Copy Merged", () => CopyMerged(), "Ctrl+Shift+C"));
        edit.Items.Add(Command("Paste", () => Paste(), "Ctrl+V"));
        Separator(edit);
        edit.Items.Add(Command("Fill with Foreground Color", () => FillPixels(_foreground), "Alt+Backspace"));
        edit.Items.Add(Command("Fill with Background Color", () => FillPixels(_background), "Ctrl+Backspace"));
        edit.Items.Add(Command("搜索命令...", SearchCommands, "Ctrl+F"));
        edit.Items.Add(Command("AI 修图...", () => AiEdit_Click(this, new RoutedEventArgs()), "Ctrl+Alt+A"));

        var image = Menu("Image");
        image.Items.Add(Command("Brightness/Contrast...", () => EditBrightnessContrast(null, null), enabled: () => SelectedLayer != null && !SelectedLayer.Group));
        foreach (var kind in new[] { "Curves", "Levels", "Hue/Saturation", "Black & White", "Color Balance", "Exposure", "Gradient Map", "Grain", "Invert" })
            image.Items.Add(Command(kind + (kind == "Invert" ? "" : "..."), () => RunFilter(kind), enabled: () => SelectedLayer != null && !SelectedLayer.Group));
        Separator(image);
        image.Items.Add(Command("Canvas Size...", () => CanvasSize_Click(this, new RoutedEventArgs())));
        image.Items.Add(Command("Image Size...", () => ImageSize_Click(this, new RoutedEventArgs())));
        image.Items.Add(Command("Trim", Trim));
        Separator(image);
        image.Items.Add(Command("Flip Canvas Horizontal", () => FlipCanvas(true)));
        image.Items.Add(Command("Flip Canvas Vertical", () => FlipCanvas(false)));

        var layer = Menu("Layer");
        var newAdj = Menu("New Adjustment Layer");
        foreach (var kind in new[] { "Hue/Saturation", "Levels", "Curves", "Exposure", "Gradient Map", "Grain", "Black & White", "Color Balance", "Invert", "Gaussian Blur", "Motion Blur", "Add Noise" })
            newAdj.Items.Add(Command(kind, () => AddAdjustment(kind)));
        layer.Items.Add(newAdj);
        Separator(layer);
        // Added after the layer separator but into the newAdj submenu, so the advanced kinds
        // follow the twelve built-in adjustment kinds.
        foreach (var advanced in AdvancedFilters.Kinds) newAdj.Items.Add(Command(advanced, () => AddAdjustment(advanced)));
        layer.Items.Add(Command("动画时间轴…", EditAnimation, enabled: () => SelectedLayer?.Gif != null));
        layer.Items.Add(Command("高位深显影…", DevelopHighDepth, enabled: () =>
            SelectedLayer is { } layerRecord && Document.Assets.TryGetValue(layerRecord.Id, out var asset) &&
            (asset.OriginalEncoding != null || (layerRecord.Extra?.ContainsKey("windowsOriginalSourceFile") ?? false))));
        layer.Items.Add(Command("形状样式…", EditShapeStyle, enabled: () => SelectedLayer?.Shape != null));
        layer.Items.Add(Command("Duplicate Layer", () => DuplicateLayer_Click(this, new RoutedEventArgs()), "Ctrl+J"));
        layer.Items.Add(Command("Create / Release Clipping Mask", ToggleClipping, "Ctrl+Alt+G"));
        layer.Items.Add(Command("Group Selected Layers", () => AddGroup_Click(this, new RoutedEventArgs()), "Ctrl+G"));
        layer.Items.Add(Command("Ungroup Layers", Ungroup, "Ctrl+Shift+G"));
        layer.Items.Add(Command("Move Out of Folder", () => Change("Move Out of Folder", () =>
        {
            // Reparents the layer to its parent's parent. If the parent id is not found among the
            // layers, FirstOrDefault yields null and the layer becomes top-level.
            if (SelectedLayer is { } selected) selected.ParentId = Document.Manifest.Layers.FirstOrDefault(item => item.Id == selected.ParentId)?.ParentId;
        })));
        layer.Items.Add(Command("New Blank Layer", () => AddLayer_Click(this, new RoutedEventArgs()), "Ctrl+Shift+N"));
        // Reuses the double-click handler by building a synthetic left-button event with timestamp
        // 0.
        layer.Items.Add(Command("Rename Layer...", () => LayerList_DoubleClick(this, new MouseButtonEventArgs(InputManager.Current.PrimaryMouseDevice, 0, MouseButton.Left))));
        layer.Items.Add(Command("Edit Adjustment...", EditSelectedAdjustment, enabled: () => SelectedLayer?.Extra?.ContainsKey("adjustment") == true));
        Separator(layer);
        layer.Items.Add(Command("Transform Selection", TransformSelection, enabled: () => _session.Selection != null));
        layer.Items.Add(Command("Transform Layer", ActivateTransform, "Ctrl+T", () => SelectedLayer != null));
        layer.Items.Add(Command("四角透视变形…", DistortLayer, enabled: () => SelectedLayer != null && !SelectedLayer.Group));
        layer.Items.Add(Command("Flip Layer Horizontal", () => FlipLayer(true), enabled: () => SelectedLayer != null));
        layer.Items.Add(Command("Flip Layer Vertical", () => FlipLayer(false), enabled: () => SelectedLayer != null));
        Separator(layer);
        layer.Items.Add(Command("Move Layer Up", () => MoveLayer(1), "Ctrl+]"));
        layer.Items.Add(Command("Move Layer Down", () => MoveLayer(-1), "Ctrl+["));
        layer.Items.Add(Command("Merge Down", () => MergeDown_Click(this, new RoutedEventArgs()), "Ctrl+E"));
        layer.Items.Add(Command("Delete Layer", () => DeleteLayer_Click(this, new RoutedEventArgs())));

        var select = Menu("Select",
            Command("All", () => SelectAll_Click(this, new RoutedEventArgs()), "Ctrl+A"),
            Command("Deselect", () => Deselect_Click(this, new RoutedEventArgs()), "Ctrl+D"),
            Command("Inverse", () => InvertSelection_Click(this, new RoutedEventArgs()), "Ctrl+Shift+I"),
            Command("Layer's Pixels", SelectLayerPixels));
        select.Items.Add(Command("Subject", SelectSubject, enabled: () => _rendered != null));
        select.Items.Add(Command("Color Range...", SelectColorRange, enabled: () => _rendered != null));
        // Requires both a mask file reference and a loaded entry in Document.Masks, since either
        // alone is not enough to read mask pixels.
        select.Items.Add(Command("Mask's Black Areas", SelectMaskBlackAreas, enabled: () => SelectedLayer?.MaskFile != null && Document.Masks.ContainsKey(SelectedLayer.Id)));
        foreach (var operation in new[] { "Expand", "Contract", "Feather" })
            select.Items.Add(Command(operation + "...", () => ModifySelection(operation)));

        var filter = Menu("Filter");
        filter.Items.Add(Command("渐进模糊…", () => RunFilter("Progressive Blur")));
        filter.Items.Add(Command("镜头效果…", () => RunFilter("Lens Effects")));
        filter.Items.Add(Command("轮廓光…", () => ApplySubjectLight("Rim Light")));
        filter.Items.Add(Command("体积光（主体遮挡）…", () => ApplySubjectLight("Volumetric Light")));
        foreach (var kind in new[] { "Gaussian Blur", "Motion Blur", "Sharpen", "Reduce Noise", "Add Noise", "Vignette", "Bloom / Glow", "Tonal Contrast", "Dither", "Scanlines", "RGB Split", "Lens Correction", "Camera Raw Filter", "Remove Background", "Content-Aware Fill" })
            filter.Items.Add(Command(kind + "...", () => RunFilter(kind)));

        var view = Menu("View",
            Command("Fit Canvas", () => Fit_Click(this, new RoutedEventArgs()), "Ctrl+0"),
            Command("Actual Pixels", () => ActualPixels_Click(this, new RoutedEventArgs()), "Ctrl+1"),
            Command("Zoom In", () => ZoomIn_Click(this, new RoutedEventArgs()), "Ctrl++"),
            Command("Zoom Out", () => ZoomOut_Click(this, new RoutedEventArgs()), "Ctrl+-"));
        Separator(view);
        // The setter also calls UpdateToolOptions, so the checkbox and the tool options stay in
        // step.
        view.Items.Add(Toggle("Show Transform Controls", () => ShowTransformBox.IsChecked == true, value => { ShowTransformBox.IsChecked = value; UpdateToolOptions(); }, "Ctrl+H"));
        // Turning rulers on gives their grid row and column 22 pixels. Turning them off collapses
        // both to 0.
        view.Items.Add(Toggle("Rulers", () => _showRulers, value => { _showRulers = value; RulerRow.Height = new GridLength(value ? 22 : 0); RulerColumn.Width = new GridLength(value ? 22 : 0); }, "Ctrl+R"));
        view.Items.Add(Toggle("Grid", () => _showGrid, value => _showGrid = value, "Ctrl+'"));
        view.Items.Add(Toggle("Guides", () => _showGuides, value => _showGuides = value, "Ctrl+;"));
        view.Items.Add(Command("Grid Settings...", () =>
        {
            // A new spacing is accepted only if it parses and lies strictly between 1 and 30000.
            // For example, 1 or 30000 is ignored, while 8 is stored and the overlays are redrawn.
            // Cancel or unparsable text leaves the spacing unchanged.
            if (double.TryParse(AskText("Grid Settings", "Spacing (px)", Number(_gridSpacing), false), out var value) && value > 1 && value < 30000)
            { _gridSpacing = value; DrawOverlays(); }
        }));
        // The snap targets are independent flags. The separate Snap toggle below is the overall
        // switch.
        var snapMenu = Menu("Snap To");
        snapMenu.Items.Add(Toggle("Guides", () => _snapGuides, value => _snapGuides = value));
        snapMenu.Items.Add(Toggle("Grid", () => _snapGrid, value => _snapGrid = value));
        snapMenu.Items.Add(Toggle("Layers", () => _snapLayers, value => _snapLayers = value));
        snapMenu.Items.Add(Toggle("Document Bounds", () => _snapDocumentBounds, value => _snapDocumentBounds = value));
        view.Items.Add(Toggle("Snap", () => _snap, value => _snap = value));
        view.Items.Add(snapMenu);
        // Setting Guides to null removes all guides in one labelled Change step.
        view.Items.Add(Command("Clear Guides", () => Change("Clear Guides", () => Document.Manifest.Guides = null)));
        view.Items.Add(Command("专注画布 / 退出全屏", ToggleFocusMode, "F11"));

        // Added after the other File entries, so it appears last in that menu. It opens a new
        // session built from the demo document, adds it to the open projects and makes it current
        // before the UI refreshes.
        file.Items.Add(Command("打开示例 · FORM & FIELD", () =>
        {
            _session = new EditorSession(DemoDocument.Create()) { ImportedName = "FORM & FIELD" };
            _projects.Add(_session);
            RefreshAll(null);
        }));
        var help = Menu("Help", Command("GPU 加速…", ShowGpuSettings), Command("About IrIs", () => ShowNotice("关于 IrIs", "IrIs " + typeof(MainWindow).Assembly.GetName().Version?.ToString(2) + "\n\n基于 Jordan Sample 的 Compositor 移植的 Windows 图像编辑器。\n本软件包含原作者版权声明和 MIT 许可证。", "确定", null)));
        // Clearing first means calling this method again replaces the top-level menus instead of
        // adding a second set.
        ApplicationMenu.Items.Clear();
        // This array fixes the left-to-right order of the top-level menus.
        foreach (var menu in new[] { file, edit, image, layer, select, filter, view, help }) ApplicationMenu.Items.Add(menu);
    }
}
