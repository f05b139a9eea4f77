/*
 * Handles saving the project, importing images and Photoshop files, exporting, and the layer list
 * commands of the main window. Saving asks for a folder and a name, then SaveTo writes through
 * ProjectStore and refreshes the title and status. Import loads every file first, confirms any
 * Photoshop conversion reports, then inserts all layers in one Change call, possibly resizing an
 * untouched startup canvas to the first image. Layer commands edit Document.Manifest.Layers
 * together with the Assets, Masks and Supplements entries keyed by layer id, using ParentId links
 * for groups and MaskSourceId links for clipping. The shared flags _busy and _refreshing stop
 * handlers from acting during an export or while the list is being refreshed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Compositor.Windows;
using MahApps.Metro.IconPacks;
using Microsoft.Win32;

namespace Compositor.Windows
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Returns false on any cancelled dialog or invalid name. The ".comp" suffix is added only
        /// when missing, compared case-insensitively: "Trip" becomes "Trip.comp", while "trip.COMP"
        /// is kept as typed.
        /// </summary>
        bool SaveAs()
        {
            var folder = new OpenFolderDialog { Title = "选择项目保存位置" };
            if (folder.ShowDialog(this) != true) return false;
            var name = AskText("保存项目", "Name", _session.Title);
            if (name is null) return false;
            if (name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                ShowError(new InvalidOperationException("请输入有效的项目名称。"));
                return false;
            }
            string path = Path.Combine(folder.FolderName, name.EndsWith(".comp", StringComparison.OrdinalIgnoreCase) ? name : name + ".comp");
            // The target is tested with Directory.Exists, so the replace prompt appears only when
            // a folder of that name already exists; declining cancels the save.
            if (Directory.Exists(path) && !ShowNotice("保存项目", "是否替换此项目？", "替换", "取消")) return false;
            return SaveTo(path);
        }

        /// <summary>
        /// The session is marked saved, remembered and retitled only after ProjectStore.Save
        /// returns. If Save throws, the error is shown, false is returned and the session is not
        /// marked saved.
        /// </summary>
        bool SaveTo(string path)
        {
            try
            {
                ProjectStore.Save(Document, path);
                _session.MarkSaved();
                Remember(path);
                RefreshPhotoTabs();
                UpdateTitle();
                StatusLabel.Text = "已保存：" + _session.Title;
                return true;
            }
            catch (Exception error)
            {
                ShowError(error);
                return false;
            }
        }

        /// <summary>
        /// On the home screen the button opens the home file picker instead of the import dialog.
        /// </summary>
        void Import_Click(object sender, RoutedEventArgs e)
        {
            if (_homeVisible)
            {
                OpenHomeFilePicker();
                return;
            }
            var dialog = new OpenFileDialog
            {
                Title = "导入图像",
                Multiselect = true,
                Filter = "图像与 Photoshop 项目|*.png;*.jpg;*.jpeg;*.tif;*.tiff;*.bmp;*.gif;*.exr;*.svg;*.heic;*.heif;*.webp;*.psd;*.psb|Photoshop 项目|*.psd;*.psb|所有文件|*.*"
            };
            if (dialog.ShowDialog(this) == true)
                ImportPaths(dialog.FileNames);
        }

        /// <summary>
        /// ToList loads every file before the document is touched. A failure reading any file lands
        /// in the catch, so none of the batch is inserted.
        /// </summary>
        void ImportPaths(IEnumerable<string> paths)
        {
            try
            {
                var imports = paths.Select(path =>
                {
                    bool psd = PsdReader.Matches(path);
                    var psdImport = psd ? PsdReader.Load(path) : null;
                    byte[] gif = Path.GetExtension(path).Equals(".gif", StringComparison.OrdinalIgnoreCase) ? File.ReadAllBytes(path) : null;
                    // The asset is the first decoded frame for a GIF, null for a Photoshop file
                    // (its layers come from psdImport), and the codec result otherwise. The raw
                    // GIF bytes are kept so they can be attached to the layer later.
                    return (Name: Path.GetFileNameWithoutExtension(path), psdImport, gif, asset: gif is not null ? GifAnimation.Decode(gif).Frames[0] : psdImport is null ? ImageCodec.Load(path) : null);
                }).ToList();
                // Declining the conversion report of any one Photoshop file cancels the whole
                // import, including the plain images in the same batch.
                foreach (var item in imports)
                    if (item.psdImport is not null && !ConfirmPsdConversion(item.psdImport)) return;
                if (imports.Count == 0) return;
                // This holds only for an untouched startup canvas: no undo or redo history, no
                // project folder, one layer with no Extra data, no assets or masks, and a first
                // import that is a bitmap rather than a Photoshop file. In that case the canvas
                // takes the first image's size.
                bool adoptPhotoSize = _session.IsStartupCanvas && !_session.CanUndo && !_session.CanRedo
                    && Document.FolderPath is null && Document.Manifest.Layers.Count == 1 && Document.Assets.Count == 0 && Document.Masks.Count == 0
                    && Document.Manifest.Layers[0].Extra is null && imports[0].asset is not null;
                Change("Import Images", () =>
                {
                    if (adoptPhotoSize)
                    {
                        var first = imports[0].asset;
                        Document.Manifest.Width = first.Width;
                        Document.Manifest.Height = first.Height;
                        // The existing single layer is resized to match the new canvas size.
                        Document.Manifest.Layers[0].Transform = new LayerTransformRecord { Size = new SizeValue(first.Width, first.Height) };
                        _session.FitToView = true;
                    }
                    foreach (var import in imports)
                    {
                        if (import.psdImport is not null)
                        {
                            InsertPsd(import.Name, import.psdImport.Document);
                            continue;
                        }
                        var asset = import.asset;
                        // The image is fitted inside the canvas and never enlarged. A 2000×1000
                        // image on a 1000×800 canvas gives min(1, min(0.5, 0.8)) = 0.5, so it
                        // becomes 1000×500, placed at origin (0, 150) to centre it.
                        double scale = Math.Min(1, Math.Min((double)Document.Manifest.Width / asset.Width, (double)Document.Manifest.Height / asset.Height));
                        // Max keeps each scaled side at least 1 so a very thin image still has a
                        // size.
                        double width = Math.Max(1, asset.Width * scale), height = Math.Max(1, asset.Height * scale);
                        var inserted = InsertAsset(import.Name, asset, new LayerTransformRecord
                        {
                            Origin = new PointValue((Document.Manifest.Width - width) / 2, (Document.Manifest.Height - height) / 2),
                            Size = new SizeValue(width, height)
                        });
                        // Only frame 0 becomes the layer asset. The full GIF bytes go into
                        // Supplements under a name derived from the new layer id.
                        if (import.gif is not null)
                        {
                            inserted.Gif = new GifRecord { SourceFile = GifAnimation.SourceName(inserted.Id) };
                            Document.Supplements[inserted.Gif.SourceFile] = import.gif;
                        }
                    }
                });
            }
            catch (Exception error) { ShowError(error); }
        }

        /// <summary>
        /// Returns true without a dialog when there is nothing to report. Otherwise it lists each
        /// layer name and message, and returns whether the dialog was accepted.
        /// </summary>
        bool ConfirmPsdConversion(PsdImport import)
        {
            if (import.Conversions.Count == 0) return true;
            var panel = new StackPanel { Margin = new Thickness(18) };
            foreach (var conversion in import.Conversions)
            {
                panel.Children.Add(new TextBlock { Text = conversion.LayerName, Tag = "UserText", FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 8, 0, 4) });
                panel.Children.Add(new TextBlock { Text = conversion.Message, TextWrapping = TextWrapping.Wrap });
            }
            // The height limit follows the screen work area minus 150 but never drops below 300.
            var scroll = new ScrollViewer { Content = panel, MaxHeight = Math.Max(300, SystemParameters.WorkArea.Height - 150), VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
            var dialog = Dialog("Photoshop Conversion", scroll, 480);
            AddDialogButtons(panel, dialog, () => true);
            return dialog.ShowDialog() == true;
        }

        void InsertPsd(string name, ProjectDocument imported)
        {
            // Existing plus imported pixels must stay within 100,000,000, checked separately for
            // assets and for masks. Long arithmetic avoids int overflow. The throw happens before
            // any insertion, so a rejected file leaves the document unchanged.
            if (Document.Assets.Values.Sum(asset => (long)asset.Width * asset.Height) + imported.Assets.Values.Sum(asset => (long)asset.Width * asset.Height) > 100_000_000L
                || Document.Masks.Values.Sum(mask => (long)mask.Width * mask.Height) + imported.Masks.Values.Sum(mask => (long)mask.Width * mask.Height) > 100_000_000L)
                throw new InvalidDataException("导入的 Photoshop 项目超过剩余像素预算。");
            var selected = SelectedLayer;
            // The wrapper group goes inside the selected layer when that is a group, otherwise
            // into the selection's parent. It is sized to the Photoshop canvas.
            var group = new ProjectLayerRecord { Id = Guid.NewGuid(), Name = name, IsGroup = true, ParentId = selected?.Group == true ? selected.Id : selected?.ParentId, Transform = new LayerTransformRecord { Size = new SizeValue(imported.Manifest.Width, imported.Manifest.Height) } };
            // Insertion starts just after the selected layer, or at the end of the list when
            // nothing is selected.
            int insert = selected is null ? Document.Manifest.Layers.Count : Document.Manifest.Layers.IndexOf(selected) + 1;
            Document.Manifest.Layers.Insert(insert++, group);
            foreach (var layer in imported.Manifest.Layers)
            {
                // Only top-level Photoshop layers (null ParentId) are moved under the new group;
                // nested ones keep their imported parents. The imported order is kept after the
                // group.
                layer.ParentId ??= group.Id;
                Document.Manifest.Layers.Insert(insert++, layer);
            }
            foreach (var asset in imported.Assets) Document.Assets.Add(asset.Key, asset.Value);
            foreach (var mask in imported.Masks) Document.Masks.Add(mask.Key, mask.Value);
            // The new group becomes the selection.
            SelectLayer(group.Id);
        }

        /// <summary>
        /// Creates the layer with a fresh id and an image name derived from that id. It uses the
        /// same parent and position rules as InsertPsd, stores the asset under the id and selects
        /// the layer. The record is returned so callers can attach GIF data.
        /// </summary>
        ProjectLayerRecord InsertAsset(string name, LoadedAsset asset, LayerTransformRecord transform)
        {
            var selected = SelectedLayer;
            var id = Guid.NewGuid();
            var layer = new ProjectLayerRecord { Id = id, Name = name, ImageFile = ProjectStore.ImageName(id), Transform = transform, ParentId = selected?.Group == true ? selected.Id : selected?.ParentId };
            int insert = selected is null ? Document.Manifest.Layers.Count : Document.Manifest.Layers.IndexOf(selected) + 1;
            Document.Manifest.Layers.Insert(insert, layer);
            Document.Assets[id] = asset;
            SelectLayer(id);
            // RetainOriginal runs after the layer and asset are in the document.
            HighDepthCodec.RetainOriginal(Document, layer, asset);
            return layer;
        }

        /// <summary>
        /// _busy blocks a second export and also the opacity handlers until the export dialog
        /// closes. The finally block clears _busy even when rendering or the dialog throws.
        /// </summary>
        async void Export_Click(object sender, RoutedEventArgs e)
        {
            if (_busy) return;
            _busy = true;
            try
            {
                try
                {
                    var snapshot = Document.Snapshot();
                    StatusLabel.Text = "正在准备导出…";
                    // Rendering runs on the thread pool from a snapshot, so the live document is
                    // not read off the UI thread. The size argument is the canvas's longer side.
                    var rendered = await Task.Run(() => CompositorRenderer.Render(snapshot, Math.Max(snapshot.Manifest.Width, snapshot.Manifest.Height)));
                    // A missing resolution falls back to 72.
                    var window = new ExportWindow(PixelEngine.Asset(rendered.Width, rendered.Height, rendered.Pixels, false), _session.Title, snapshot.Manifest.Resolution ?? 72, DialogStyles()) { Owner = this };
                    StatusLabel.Text = window.ShowDialog() == true ? "已导出 " + Path.GetFileName(window.SavedPath) : "导出已取消";
                }
                catch (Exception error)
                {
                    ShowError(error);
                }
            }
            finally { _busy = false; }
        }

        void AddLayer_Click(object sender, RoutedEventArgs e)
        {
            // A new layer is a 1×1 asset of four zero bytes, given a transform the size of the
            // canvas.
            Change("New Layer", () => InsertAsset("Layer", PixelEngine.Asset(1, 1, new byte[4], false), new LayerTransformRecord { Size = new SizeValue(Document.Manifest.Width, Document.Manifest.Height) }));
        }

        void AddGroup_Click(object sender, RoutedEventArgs e)
        {
            Change("Group Layers", () =>
            {
                // All selected rows are collected, but only those sharing the selected layer's
                // parent are moved into the group. Selected layers elsewhere in the tree stay
                // where they are.
                var selected = LayerList.SelectedItems.Cast<LayerRow>().Select(row => row.Id).ToHashSet();
                var parent = SelectedLayer?.ParentId;
                var id = Guid.NewGuid();
                int insert = SelectedLayer is null ? Document.Manifest.Layers.Count : Document.Manifest.Layers.IndexOf(SelectedLayer) + 1;
                // The group is inserted after the selected layer in the same parent, and is sized
                // to the canvas.
                var group = new ProjectLayerRecord { Id = id, Name = "图层组", IsGroup = true, ParentId = parent, Transform = new LayerTransformRecord { Size = new SizeValue(Document.Manifest.Width, Document.Manifest.Height) } };
                Document.Manifest.Layers.Insert(insert, group);
                foreach (var layer in Document.Manifest.Layers.Where(layer => selected.Contains(layer.Id) && layer.ParentId == parent)) layer.ParentId = id;
                SelectLayer(id);
            });
        }

        void DeleteLayer_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedLayer is null) return;
            // In mask mode, Delete removes only the selected layer's mask and clears all mask
            // properties, then leaves mask mode. The layer itself is kept.
            if (_session.MaskTarget)
            {
                Change("Delete Mask", () =>
                {
                    var layer = SelectedLayer;
                    Document.Masks.Remove(layer.Id);
                    layer.MaskFile = null;
                    layer.MaskEnabled = null;
                    layer.MaskPlacement = null;
                    layer.MaskLinked = null;
                    _session.MaskTarget = false;
                });
                return;
            }
            Change("Delete Layers", () =>
            {
                var ids = LayerList.SelectedItems.Cast<LayerRow>().Select(row => row.Id).ToHashSet();
                // If no rows are selected, the current layer alone is deleted.
                if (ids.Count == 0 && SelectedLayer is not null) ids.Add(SelectedLayer.Id);
                bool changed;
                // Passes repeat until none adds a new id, so descendants at any depth are
                // collected. For a group A holding subgroup B that holds layer C, C is picked up
                // in the same pass or the next, and the final pass finds nothing new.
                do
                {
                    changed = false;
                    foreach (var child in Document.Manifest.Layers.Where(layer => layer.ParentId is Guid parent && ids.Contains(parent)))
                        changed |= ids.Add(child.Id);
                } while (changed);
                Document.Manifest.Layers.RemoveAll(layer => ids.Contains(layer.Id));
                foreach (var id in ids) { Document.Assets.Remove(id); Document.Masks.Remove(id); }
                // Layers clipped to a deleted layer lose their clipping. The active layer becomes
                // the last remaining layer, or null when the list is empty.
                foreach (var layer in Document.Manifest.Layers.Where(layer => layer.MaskSourceId is Guid source && ids.Contains(source))) layer.MaskSourceId = null;
                Document.Manifest.ActiveLayerId = Document.Manifest.Layers.LastOrDefault()?.Id;
            });
        }

        void DuplicateLayer_Click(object sender, RoutedEventArgs e)
        {
            var active = SelectedLayer;
            if (active is null) return;
            Change("Duplicate Layer", () =>
            {
                // The list grows while it is walked, gathering the active layer and then each
                // member's children level by level until the whole subtree is collected.
                var members = new List<ProjectLayerRecord> { active };
                for (int index = 0; index < members.Count; index++)
                    members.AddRange(Document.Manifest.Layers.Where(layer => layer.ParentId == members[index].Id));
                var remap = members.ToDictionary(layer => layer.Id, _ => Guid.NewGuid());
                // Each record is cloned by a JSON round-trip with the project's serializer
                // options, so the clones share no record objects with the originals.
                var clones = members.Select(layer => JsonSerializer.Deserialize<ProjectLayerRecord>(JsonSerializer.Serialize(layer, ProjectStore.JsonOptions), ProjectStore.JsonOptions)).ToList();
                for (int index = 0; index < clones.Count; index++)
                {
                    var clone = clones[index];
                    var sourceLayer = members[index];
                    clone.Id = remap[sourceLayer.Id];
                    // Parent and clipping links are redirected only when they point inside the
                    // copied subtree. Links to layers outside it are kept.
                    if (clone.ParentId is Guid parent && remap.TryGetValue(parent, out var newParent)) clone.ParentId = newParent;
                    if (clone.MaskSourceId is Guid source && remap.TryGetValue(source, out var newSource)) clone.MaskSourceId = newSource;
                    if (clone.ImageFile is not null)
                    {
                        clone.ImageFile = ProjectStore.ImageName(clone.Id);
                        // The clone's asset entry is set to the source layer's existing asset
                        // value under the new id; the mask entry below is handled the same way.
                        Document.Assets[clone.Id] = Document.Assets[sourceLayer.Id];
                    }
                    if (clone.MaskFile is not null)
                    {
                        clone.MaskFile = ProjectStore.MaskName(clone.Id);
                        Document.Masks[clone.Id] = Document.Masks[sourceLayer.Id];
                    }
                    GifAnimation.CloneAssets(Document, sourceLayer, clone);
                    if (clone.Extra?.TryGetValue("windowsOriginalSourceFile", out var original) == true)
                    {
                        string oldName = original.GetString();
                        // The copied source supplement is named from the clone's upper-case id,
                        // then ".source", then the original file's extension.
                        string newName = clone.Id.ToString("D").ToUpperInvariant() + ".source" + Path.GetExtension(oldName);
                        Document.Supplements[newName] = Document.Supplements[oldName];
                        clone.Extra["windowsOriginalSourceFile"] = JsonSerializer.SerializeToElement(newName);
                    }
                }
                // Only the top copy is renamed. The whole copied subtree is inserted right after
                // the active layer.
                clones[0].Name += " 副本";
                Document.Manifest.Layers.InsertRange(Document.Manifest.Layers.IndexOf(active) + 1, clones);
                SelectLayer(clones[0].Id);
            });
        }

        void MoveLayer(int delta)
        {
            var active = SelectedLayer;
            if (active is null) return;
            // Moving is limited to layers sharing the active layer's parent. A delta that would
            // leave that range returns without calling Change.
            var siblings = Document.Manifest.Layers.Where(layer => layer.ParentId == active.ParentId).ToList();
            int target = siblings.IndexOf(active) + delta;
            if (target < 0 || target >= siblings.Count) return;
            Change("Reorder Layer", () =>
            {
                var layers = Document.Manifest.Layers;
                var swapWith = siblings[target];
                // The two records swap slots in the flat list, so layers between them keep their
                // positions.
                int first = layers.IndexOf(active), second = layers.IndexOf(swapWith);
                (layers[first], layers[second]) = (layers[second], layers[first]);
            });
        }

        void MergeDown_Click(object sender, RoutedEventArgs e)
        {
            var active = SelectedLayer;
            if (active is null || active.Group) return;
            // The layer below is the nearest earlier entry with the same parent, since earlier
            // entries in the list are lower in the stack.
            var below = Document.Manifest.Layers.Take(Document.Manifest.Layers.IndexOf(active)).LastOrDefault(layer => layer.ParentId == active.ParentId);
            // Merging needs a non-group layer directly below, and neither layer may be a clipping
            // layer.
            if (below is null || below.Group || active.MaskSourceId is not null || below.MaskSourceId is not null) return;
            Change("Merge Down", () =>
            {
                var snapshot = Document.Snapshot();
                // The snapshot keeps only the two layers and makes them top-level, so the render
                // contains just their composite at full canvas size.
                snapshot.Manifest.Layers = snapshot.Manifest.Layers.Where(layer => layer.Id == active.Id || layer.Id == below.Id).ToList();
                foreach (var layer in snapshot.Manifest.Layers) layer.ParentId = null;
                var merged = CompositorRenderer.Render(snapshot, Math.Max(snapshot.Manifest.Width, snapshot.Manifest.Height));
                Document.Assets[below.Id] = PixelEngine.Asset(merged.Width, merged.Height, merged.Pixels, false);
                below.ImageFile = ProjectStore.ImageName(below.Id);
                // The lower layer now holds the flattened pixels. Its transform, opacity, blend
                // mode, mask, shape and text are reset so they are not applied a second time.
                below.Transform = new LayerTransformRecord { Size = new SizeValue(merged.Width, merged.Height) };
                below.Opacity = 1; below.BlendMode = "Normal"; below.MaskFile = null; below.MaskEnabled = null; below.MaskPlacement = null; below.MaskLinked = null; below.Shape = null; below.Text = null;
                Document.Masks.Remove(below.Id);
                Document.Manifest.Layers.Remove(active); Document.Assets.Remove(active.Id); Document.Masks.Remove(active.Id);
                // Layers clipped to the removed upper layer are re-pointed at the merged layer.
                foreach (var layer in Document.Manifest.Layers.Where(layer => layer.MaskSourceId == active.Id)) layer.MaskSourceId = below.Id;
                SelectLayer(below.Id);
            });
        }

        void AddMask_Click(object sender, RoutedEventArgs e)
        {
            var layer = SelectedLayer;
            if (layer is null) return;
            // A mask is created only when the layer has none. In either case the handler then
            // switches to mask editing mode.
            if (layer.MaskFile is null)
                Change("Add Mask", () =>
                {
                    layer.MaskFile = ProjectStore.MaskName(layer.Id);
                    layer.MaskEnabled = true;
                    Document.Masks[layer.Id] = PixelEngine.Asset(1, 1, new[] { (byte)255 }, true);
                });
            _session.MaskTarget = true;
            RefreshInspector();
            DrawOverlays();
        }

        void ToggleClipping()
        {
            var layer = SelectedLayer;
            if (layer is null || layer.Group) return;
            // The clipping base skips groups and must share the layer's parent.
            var below = Document.Manifest.Layers.Take(Document.Manifest.Layers.IndexOf(layer)).LastOrDefault(item => item.ParentId == layer.ParentId && !item.Group);
            if (layer.MaskSourceId is null && below is null) return;
            // The toggle clears existing clipping. Otherwise it clips to the layer below, or to
            // that layer's own base if it is clipped itself, so a chain shares one base: with base
            // A, B clipped to A, and C above B, C also clips to A.
            Change("Clipping Mask", () => layer.MaskSourceId = layer.MaskSourceId is Guid _ ? null : (below?.MaskSourceId ?? below?.Id));
        }

        void LayerList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection changes are ignored while _refreshing is set.
            if (_refreshing) return;
            if (LayerList.SelectedItem is LayerRow row) SelectLayer(row.Id);
        }

        void LayerList_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            var layer = SelectedLayer;
            if (layer is null) return;
            if (layer.Group)
            {
                // HashSet.Add returns false when the id is already present, which here means the
                // group was collapsed, so the id is removed to expand it.
                if (!_session.CollapsedGroups.Add(layer.Id)) _session.CollapsedGroups.Remove(layer.Id);
                RefreshLayerList();
                return;
            }
            if (layer.Text is not null) { EditText_Click(sender, e); return; }
            var name = AskText("Rename Layer", "Name", layer.Name);
            // The rename is applied only when the name is non-blank and different, so a cancelled
            // or unchanged prompt creates no Change.
            if (!string.IsNullOrWhiteSpace(name) && name != layer.Name) Change("Rename Layer", () => layer.Name = name);
        }

        void Visibility_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button { Tag: Guid id })
            {
                var layer = Document.Manifest.Layers.FirstOrDefault(item => item.Id == id);
                if (layer is not null) Change("Visibility", () => layer.IsVisible = !layer.IsVisible);
            }
            // Marking the event handled keeps the button click from bubbling up to the row.
            e.Handled = true;
        }

        void MaskTarget_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button { Tag: Guid id })
            {
                SelectLayer(id);
                _session.MaskTarget = true;
                RefreshInspector();
            }
            e.Handled = true;
        }

        void BlendModeBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Nothing changes when the chosen mode equals the layer's current LocalBlendMode.
            if (_refreshing || !CanEditLayer || SelectedLayer is null || BlendModeBox.SelectedItem is not string mode || mode == SelectedLayer.LocalBlendMode) return;
            Change("Blend Mode", () => SelectedLayer.BlendMode = mode);
        }

        void Opacity_DragStart(object sender, RoutedEventArgs e)
        {
            if (_busy || !CanEditLayer || SelectedLayer is null) return;
            // One edit is begun at drag start, so every value change during the drag belongs to
            // it.
            _session.BeginEdit("Opacity");
            _opacityDragging = true;
        }

        void Opacity_DragEnd(object sender, RoutedEventArgs e)
        {
            if (!_opacityDragging) return;
            _opacityDragging = false;
            // After the drag ends, the preview, photo tabs and title are refreshed once more.
            RenderPreview();
            RefreshPhotoTabs();
            UpdateTitle();
        }

        void OpacitySlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The slider runs 0 to 100 and opacity 0 to 1, so 75 becomes 0.75. Differences under
            // 0.00001 are ignored so a value echoed back to the slider does not start an edit.
            if (_refreshing || _busy || !CanEditLayer || SelectedLayer is null || Math.Abs(e.NewValue / 100 - SelectedLayer.LocalOpacity) < 0.00001) return;
            // When no drag is under way, for example during a keyboard change, each value change
            // begins its own edit.
            if (!_opacityDragging) _session.BeginEdit("Opacity");
            SelectedLayer.Opacity = e.NewValue / 100;
            OpacityBox.Text = Number(e.NewValue);
            RenderPreview();
            UpdateTitle();
        }
    }
}
