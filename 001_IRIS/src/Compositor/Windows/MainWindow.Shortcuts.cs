/*
 * Handles the editor's keyboard shortcuts and several layer commands: key dispatch, context menus
 * for masks, effects and adjustments, drag-and-drop reordering of the layer list, copying and
 * pasting a layer, trimming to visible pixels, and building an outline from a selection mask. Most
 * document edits are passed to Change as a named lambda, so the mutation runs inside that helper.
 * Copy stores a whole document snapshot in _copied, and Paste later reads that snapshot's active
 * layer and asset, so it pastes what was active at copy time. Key handling stops early while a
 * text box has focus or the window is busy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Controls.Primitives;

namespace Compositor.Windows;

public partial class MainWindow : Window
{
    /// <summary>
    /// Scans the row-major mask (index y*width+x) row by row for runs of selected cells and adds
    /// each run as a closed, filled rectangle one pixel tall, dividing every coordinate by scale.
    /// For example, cells 3..5 on row 2 at scale 2 give a rectangle from (1.5,1) to (3,1.5).
    /// </summary>
    static Geometry SelectionGeometry(bool[] selected, int width, int height, double scale)
    {
        var geometry = new StreamGeometry();
        using var g = geometry.Open();
        for (int y=0; y<height; y++)
            for (int x=0; x<width;)
        {
            if (!selected[y*width+x]) { x++; continue; }
            // start holds the first cell of the run, and x is left one past its end, so the outer
            // loop resumes after the run.
            int start=x++; while (x<width && selected[y*width+x]) x++;
            g.BeginFigure(new Point(start/scale,y/scale),true,true);
            g.PolyLineTo(new[]{new Point(x/scale,y/scale),new Point(x/scale,(y+1)/scale),new Point(start/scale,(y+1)/scale)},true,false);
        }
        geometry.Freeze(); return geometry;
    }

    void MaskMenu_Click(object sender, RoutedEventArgs e)
    {
        var menu = new ContextMenu();
        menu.Items.Add(Command("Add Layer Mask", () => AddMask_Click(this, new RoutedEventArgs())));
        // A null MaskEnabled counts as enabled, so the first toggle disables the mask; layers
        // without a MaskFile are left unchanged.
        menu.Items.Add(Command("Enable / Disable Mask", () => Change("Mask Visibility", () => { if (SelectedLayer?.MaskFile != null) SelectedLayer.MaskEnabled = !(SelectedLayer.MaskEnabled ?? true); })));
        // A null MaskLinked counts as linked. When unlinking a mask that has no placement yet, the
        // layer's transform is copied into MaskPlacement first, so the mask keeps its current
        // position.
        menu.Items.Add(Command("Link / Unlink Mask", () => Change("Mask Link", () => { if (SelectedLayer?.MaskFile != null) { var l=SelectedLayer; bool linked=l.MaskLinked ?? true; if (linked && l.MaskPlacement==null) l.MaskPlacement=CloneTransform(l.Transform); l.MaskLinked=!linked; } })));
        // The session's MaskTarget flag is set before the Invert filter runs.
        menu.Items.Add(Command("Invert Mask", () => { _session.MaskTarget = true; RunFilter("Invert"); }));
        menu.Items.Add(Command("Create / Release Clipping Mask", ToggleClipping));
        menu.PlacementTarget = sender as UIElement; menu.IsOpen = true;
    }

    void Ungroup()
    {
        // Proceeds only when the selected layer's Group flag is true.
        var group = SelectedLayer; if (group?.Group != true) return;
        Change("Ungroup", () =>
        {
            // Only direct children are moved up to the group's own parent; deeper descendants keep
            // their parents.
            foreach (var item in Document.Manifest.Layers.Where(item => item.ParentId == group.Id)) item.ParentId = group.ParentId;
            Document.Manifest.Layers.Remove(group); Document.Masks.Remove(group.Id);
            // The active layer falls back to the last layer in the list, or to null if no layers
            // remain.
            Document.Manifest.ActiveLayerId = Document.Manifest.Layers.LastOrDefault()?.Id;
        });
    }

    /// <summary>
    /// Stores the press point so MouseMove can measure how far the pointer has travelled.
    /// </summary>
    void LayerList_MouseDown(object sender, MouseButtonEventArgs e) => _layerDragStart = e.GetPosition(LayerList);
    void LayerList_MouseMove(object sender, MouseEventArgs e)
    {
        if (e.LeftButton != MouseButtonState.Pressed || LayerList.SelectedItem is not LayerRow source) return;
        var position = e.GetPosition(LayerList);
        // A drag starts only after the pointer moves at least 8 units, so a plain click still just
        // selects.
        if ((position - _layerDragStart).Length < 8) return;
        // The payload is the layer Id under a custom format name, which Drop reads back.
        DragDrop.DoDragDrop(LayerList, new DataObject("Compositor.Layer", source.Id), DragDropEffects.Move);
    }
    void LayerList_Drop(object sender, DragEventArgs e)
    {
        if (e.Data.GetData("Compositor.Layer") is not Guid id) return;
        // Finds the list item under the drop point; a drop outside any row, or onto the dragged
        // row, is ignored.
        var row = ((sender as ListBox)?.ContainerFromElement(e.OriginalSource as DependencyObject) as ListBoxItem)?.DataContext;
        if (row is not LayerRow target || target.Id == id) return;
        var source = Document.Manifest.Layers.First(layer => layer.Id == id);
        var destination = Document.Manifest.Layers.First(layer => layer.Id == target.Id);
        // Walks up the destination's ancestors and refuses the drop if the source is one of them,
        // which would place a group inside its own descendant.
        for (var parent = destination; parent.ParentId is not null;) { if (parent.ParentId == source.Id) return; parent = Document.Manifest.Layers.First(layer => layer.Id == parent.ParentId); }
        Change("Reorder Layer", () =>
        {
            Document.Manifest.Layers.Remove(source);
            // Dropping onto a group moves the source into it; dropping onto any other layer makes
            // the source a sibling of that layer.
            source.ParentId = destination.Group ? destination.Id : destination.ParentId;
            // The index is taken after the removal, so the source lands directly after the
            // destination whichever side it started on.
            Document.Manifest.Layers.Insert(Document.Manifest.Layers.IndexOf(destination) + 1, source);
            SelectLayer(source.Id);
        });
        e.Handled = true;
    }

    void Copy()
    {
        // A focused text box gets an ordinary text copy instead of a layer copy.
        if (Keyboard.FocusedElement is TextBox box) { box.Copy(); return; }
        if (SelectedLayer is not null) _copied = Document.Snapshot();
    }

    void Paste()
    {
        if (Keyboard.FocusedElement is TextBox box) { box.Paste(); return; }
        if (_copied is null) return;
        var source = _copied.Manifest.Layers.FirstOrDefault(layer => layer.Id == _copied.Manifest.ActiveLayerId);
        // Group layers, and layers with no asset in the snapshot, are not pasted.
        if (source is null || source.Group || !_copied.Assets.TryGetValue(source.Id, out var asset)) return;
        Change("Paste Layer", () =>
        {
            // The transform is cloned so the pasted layer and the snapshot do not share one
            // record.
            var pasted = InsertAsset(source.Name + " 副本", asset, CloneTransform(source.Transform));
            pasted.Text = source.Text; pasted.Shape = source.Shape; pasted.Opacity = source.Opacity; pasted.BlendMode = source.BlendMode;
        });
    }

    void CopyMerged()
    {
        if (_rendered is null) return;
        // Puts the composited canvas image on the clipboard, not a single layer.
        Clipboard.SetImage((BitmapSource)CanvasImage.Source);
    }

    void Trim()
    {
        if (_rendered is null) return;
        // The bounds start inverted so the first opaque pixel sets all four; right and bottom are
        // exclusive.
        int left=_rendered.Width, top=_rendered.Height, right=0, bottom=0;
        // Alpha is the byte at offset 3 of each 4-byte pixel; any nonzero alpha counts as content.
        for (int y=0; y<_rendered.Height; y++) for (int x=0; x<_rendered.Width; x++) if (_rendered.Pixels[(y*_rendered.Width+x)*4+3]>0)
        { left=Math.Min(left,x); top=Math.Min(top,y); right=Math.Max(right,x+1); bottom=Math.Max(bottom,y+1); }
        // A fully transparent render leaves the bounds inverted, and nothing is cropped.
        if (right<=left || bottom<=top) return;
        // Pixel bounds are divided by the render scale. For example, opaque columns 10..29 at
        // scale 0.5 give x = 20 and width = 40.
        _draft = new Rect(left/_rendered.Scale,top/_rendered.Scale,(right-left)/_rendered.Scale,(bottom-top)/_rendered.Scale);
        ApplyCrop_Click(this, new RoutedEventArgs());
    }

    void Effects_Click(object sender, RoutedEventArgs e)
    {
        var menu = new ContextMenu();
        // Each menu item's lambda captures its own kind, because a foreach variable is fresh on
        // every pass.
        foreach (var kind in new[] { "Stroke", "Drop Shadow", "Color Overlay", "Inner Shadow", "Outer Glow", "Inner Glow" })
            menu.Items.Add(Command(kind + "...", () => EditEffect(kind)));
        menu.PlacementTarget = sender as UIElement; menu.IsOpen = true;
    }

    void Adjustment_Click(object sender, RoutedEventArgs e)
    {
        var menu = new ContextMenu();
        foreach (var kind in new[] { "Hue/Saturation", "Levels", "Curves", "Exposure", "Gradient Map", "Grain", "Black & White", "Color Balance", "Invert", "Gaussian Blur", "Motion Blur", "Add Noise" })
            menu.Items.Add(Command(kind, () => AddAdjustment(kind)));
        menu.PlacementTarget = sender as UIElement; menu.IsOpen = true;
    }

    void Window_KeyDown(object sender, KeyEventArgs e)
    {
        // Busy states and text entry block every shortcut, so typing is never read as a command.
        if (_busy || Keyboard.FocusedElement is TextBox || e.OriginalSource is TextBox) return;
        bool control = Keyboard.Modifiers.HasFlag(ModifierKeys.Control), shift = Keyboard.Modifiers.HasFlag(ModifierKeys.Shift), alt = Keyboard.Modifiers.HasFlag(ModifierKeys.Alt);
        // Sliders keep their own keys, except Ctrl+Z and Ctrl+Y (with or without Shift) when Alt
        // is not held.
        if ((Keyboard.FocusedElement is Slider || e.OriginalSource is Slider) && !(control && !alt && e.Key is Key.Y or Key.Z)) return;
        if (_homeVisible)
        {
            // The home screen answers only new, open and Escape; Escape works only when the
            // session is not an empty startup, and any other key leaves the event unhandled.
            if (control && !shift && !alt && e.Key == Key.N) New_Click(this, new RoutedEventArgs());
            else if (control && shift && !alt && e.Key == Key.O) Open_Click(this, new RoutedEventArgs());
            else if (control && !shift && !alt && e.Key == Key.O) OpenHomeFilePicker();
            else if (e.Key == Key.Escape && !IsEmptyStartup(_session)) RefreshAll();
            else return;
            e.Handled = true; return;
        }
        // F without Ctrl is caught here, before the tool letters; Escape toggles focus mode only
        // while it is on, and otherwise falls through to cancel or deselect.
        if (e.Key == Key.F11 || (e.Key == Key.F && !control) || (e.Key == Key.Escape && _focusMode)) { ToggleFocusMode(); e.Handled = true; return; }
        // Checked before the Ctrl switch, so Ctrl+Alt+A does not reach Select All.
        if (control && alt && e.Key == Key.A) { AiEdit_Click(this, new RoutedEventArgs()); e.Handled = true; return; }
        if (control)
        {
            // Cases guarded by shift come before their plain forms because the first match wins;
            // Alt is ignored by every case except G.
            switch (e.Key)
            {
            case Key.F: SearchCommands(); break;
            case Key.N when shift: AddLayer_Click(this, new RoutedEventArgs()); break;
            case Key.N: New_Click(this, new RoutedEventArgs()); break;
            case Key.O when shift: Open_Click(this, new RoutedEventArgs()); break;
            case Key.O: OpenHomeFilePicker(); break;
            case Key.S when shift: SaveAs(); break;
            case Key.S: SaveCurrent(); break;
            case Key.W: CloseProject(_session); break;
            case Key.Z when shift: Redo_Click(this, new RoutedEventArgs()); break;
            case Key.Z: Undo_Click(this, new RoutedEventArgs()); break;
            case Key.Y: Redo_Click(this, new RoutedEventArgs()); break;
            case Key.J: DuplicateLayer_Click(this, new RoutedEventArgs()); break;
            case Key.T: ActivateTransform(); break;
            case Key.D: Deselect_Click(this, new RoutedEventArgs()); break;
            case Key.A: SelectAll_Click(this, new RoutedEventArgs()); break;
            case Key.C when shift: CopyMerged(); break;
            case Key.C: Copy(); break;
            case Key.V: Paste(); break;
            // Ctrl+Alt+G toggles clipping, Ctrl+Shift+G ungroups, and Ctrl+G adds a group.
            case Key.G: if (alt) ToggleClipping(); else if (shift) Ungroup(); else AddGroup_Click(this, new RoutedEventArgs()); break;
            case Key.D0: Fit_Click(this, new RoutedEventArgs()); break;
            case Key.D1: ActualPixels_Click(this, new RoutedEventArgs()); break;
            case Key.L: RunFilter("Levels"); break;
            case Key.U: RunFilter("Hue/Saturation"); break;
            case Key.I when shift: InvertSelection_Click(this, new RoutedEventArgs()); break;
            case Key.I: RunFilter("Invert"); break;
            case Key.E when shift: Export_Click(this, new RoutedEventArgs()); break;
            case Key.E: MergeDown_Click(this, new RoutedEventArgs()); break;
            case Key.H: ShowTransformBox.IsChecked = ShowTransformBox.IsChecked != true; UpdateToolOptions(); DrawOverlays(); break;
            case Key.R: _showRulers = !_showRulers; RulerRow.Height = new GridLength(_showRulers ? 22 : 0); RulerColumn.Width = new GridLength(_showRulers ? 22 : 0); break;
            case Key.Back: FillPixels(_background); break;
            case Key.OemPlus: ZoomIn_Click(this, new RoutedEventArgs()); break;
            case Key.OemMinus: ZoomOut_Click(this, new RoutedEventArgs()); break;
            // Unmapped keys return without setting Handled.
            default: return;
            }
        }
        else
        {
            // Keys with no tool fall through to the chain below, where Alt+Backspace arrives as
            // Key.System with the real key in SystemKey.
            string? toolName = e.Key switch { Key.V=>"Move", Key.M=>"Marquee", Key.L=>"Lasso", Key.W=>"Wand", Key.C=>"Crop", Key.B=>"Brush", Key.E=>"Eraser", Key.J=>"Spot Healing", Key.S=>"Clone Stamp", Key.R=>"Blur", Key.G=>"Gradient", Key.U=>"Shape", Key.T=>"Type", Key.I=>"Eyedropper", Key.H=>"Hand", Key.Z=>"Zoom", _=>null };
            if (toolName is not null) SetTool(toolName);
            else if (e.Key == Key.Escape) { if (_dragging) CancelGesture(); else Deselect_Click(this, new RoutedEventArgs()); }
            else if (e.Key == Key.Enter && _tool == "Crop") ApplyCrop_Click(this, new RoutedEventArgs());
            else if ((e.Key == Key.System ? e.SystemKey : e.Key) == Key.Back && alt) FillPixels(_foreground);
            else if (e.Key == Key.Delete) { if (_session.Selection is not null) ClearPixels(); else DeleteLayer_Click(this, new RoutedEventArgs()); }
            else if (e.Key is Key.OemCloseBrackets or Key.OemOpenBrackets) BrushSizeBox.Text = Number(Math.Clamp(Read(BrushSizeBox,32,1,2500) * (e.Key==Key.OemCloseBrackets ? 1.2 : 1/1.2), 1,2500));
            else if (e.Key is Key.Left or Key.Right or Key.Up or Key.Down)
            {
                // Shift makes the nudge 10 units instead of 1; Up and Left move toward negative
                // coordinates.
                if (SelectedLayer is null) return; int step = shift ? 10 : 1;
                Change("Nudge Layer", () => { var l=SelectedLayer!; l.Transform.Origin=new PointValue(l.Transform.Origin.X+(e.Key==Key.Left?-step:e.Key==Key.Right?step:0),l.Transform.Origin.Y+(e.Key==Key.Up?-step:e.Key==Key.Down?step:0)); });
            }
            else return;
        }
        // Reached only when some branch has acted on the key.
        e.Handled = true;
    }

    /// <summary>
    /// Makes a deep copy by round-tripping the record through JSON with the store's serializer
    /// options.
    /// </summary>
    static LayerTransformRecord CloneTransform(LayerTransformRecord transform) => JsonSerializer.Deserialize<LayerTransformRecord>(JsonSerializer.Serialize(transform, ProjectStore.JsonOptions), ProjectStore.JsonOptions)!;
}
