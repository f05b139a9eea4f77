/*
 * Opens a live-preview Hue/Saturation dialog that works in three modes: it adds a new adjustment
 * layer, re-edits a layer whose "adjustment" record has kind "Hue/Saturation", or bakes the effect
 * into a raster layer's pixels. Hue, saturation and lightness are kept per colour range in a
 * dictionary. The swatch buttons choose which range the sliders edit, and each committed change
 * submits a new preview. On OK the settings are serialized into the layer record, or applied to
 * the full-size asset. AiDocumentEdit separately appends a new canvas-sized layer that holds an
 * image and its prompt metadata.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
#nullable enable

namespace Compositor.Windows
{
    public partial class MainWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
    {
        /// <summary>
        /// addLayer true creates a new adjustment layer. Otherwise the selected layer is re-edited
        /// if it is a Hue/Saturation adjustment, or its pixel asset is modified in place.
        /// </summary>
        private async void AddHueSaturation(bool addLayer)
        {
            ProjectLayerRecord? layer = SelectedLayer;
            JsonElement json = default(JsonElement);
            // Besides the flag, this fills json with the layer's adjustment object, which the
            // settings parsing below reads.
            bool editingAdjustmentLayer = (!addLayer && layer != null && layer.Extra != null && layer.Extra.TryGetValue("adjustment", out json) && json.ValueKind == JsonValueKind.Object && json.TryGetProperty("kind", out var kind) && string.Equals(kind.GetString(), "Hue/Saturation", StringComparison.Ordinal));
            // Adding a layer skips the layer checks. Editing needs an editable, non-group layer
            // outside mask-target mode that is either an adjustment layer or has a pixel asset.
            if (_busy || (!addLayer && (!CanEditLayer || layer == null || layer.Group || _session.MaskTarget || (!editingAdjustmentLayer && !Document.Assets.ContainsKey(layer.Id)))))
            {
                return;
            }
            // Every range name starts with zeroed hue, saturation and lightness, so ranges missing
            // from a stored record stay neutral.
            Dictionary<string, Dictionary<string, double>> adjustments = HueSaturationPixels.Ranges.ToDictionary(delegate (string name)
            {
                return name;
            }, (string _) => new Dictionary<string, double>
            {
                { "hue", 0.0 },
                { "saturation", 0.0 },
                { "lightness", 0.0 }
            });
            string range = "Master";
            bool colorize = false;
            bool invert = false;
            JsonElement? bands = null;
            if (editingAdjustmentLayer)
            {
                RequireKind(json);
                // Settings are read from a nested "hsvSettings" object when one exists, and
                // otherwise from the adjustment object itself.
                JsonElement value = ((json.TryGetProperty("hsvSettings", out var settings) && settings.ValueKind == JsonValueKind.Object) ? settings : json);
                // A stored range is kept only if it is a string naming a known range; anything
                // else leaves the default "Master".
                if (value.TryGetProperty("range", out var range2) && range2.ValueKind == JsonValueKind.String && HueSaturationPixels.Ranges.Contains(range2.GetString()))
                {
                    range = range2.GetString()!;
                }
                colorize = Property(value, "colorize", false);
                invert = Property(value, "invertRange", false);
                if (value.TryGetProperty("bands", out var bands2) && (bands2.ValueKind == JsonValueKind.Object || bands2.ValueKind == JsonValueKind.Array))
                {
                    // Clone makes the element independent of the JsonDocument that backs the layer
                    // record, so it stays usable after the dialog closes.
                    bands = bands2.Clone();
                }
                // Entries for unknown range names are ignored, and missing fields within a known
                // range read as 0.
                foreach (KeyValuePair<string, JsonElement> item in Properties(value, "adjustments"))
                {
                    if (adjustments.TryGetValue(item.Key, out var value2))
                    {
                        value2["hue"] = Property(item.Value, "hue", 0.0);
                        value2["saturation"] = Property(item.Value, "saturation", 0.0);
                        value2["lightness"] = Property(item.Value, "lightness", 0.0);
                    }
                }
            }
            // The original asset exists only in baking mode. Adjustment layers preview against a
            // render of the current document snapshot instead.
            LoadedAsset? original = ((!addLayer && !editingAdjustmentLayer) ? Document.Assets[layer!.Id] : null);
            LoadedAsset small = ((original == null) ? RenderDocumentPreview(Document.Snapshot()) : LivePreviewWindow.Reduce(original, 1000));
            LivePreviewWindow dialog = new LivePreviewWindow("Hue/Saturation", small)
            {
                Owner = this
            };
            StackPanel panel = dialog.Fields;
            StackPanel wheel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(0.0, 4.0, 0.0, 18.0)
            };
            List<Button> swatches = new List<Button>();
            LinearGradientBrush linearGradientBrush = new LinearGradientBrush();
            // Seven stops at hues 0, 60, …, 360 with offsets 0, 1/6, …, 1, so the spectrum returns
            // to red at its right end.
            for (int hue = 0; hue <= 6; hue++)
            {
                (double, double, double) tuple = HueSaturationPixels.Rgb(hue * 60, 1.0, 0.5);
                linearGradientBrush.GradientStops.Add(new GradientStop(System.Windows.Media.Color.FromRgb(PixelEngine.Byte(tuple.Item1 * 255.0), PixelEngine.Byte(tuple.Item2 * 255.0), PixelEngine.Byte(tuple.Item3 * 255.0)), (double)hue / 6.0));
            }
            Dictionary<string, Slider> sliders = new Dictionary<string, Slider>();
            Dictionary<string, TextBox> boxes = new Dictionary<string, TextBox>();
            bool loading = false;
            string[] array = new string[3] { "hue", "saturation", "lightness" };
            for (int i = 0; i < HueSaturationPixels.Ranges.Length; i++)
            {
                string name = HueSaturationPixels.Ranges[i];
                (double, double, double) tuple2 = HueSaturationPixels.Rgb((i - 1) * 60, 1.0, 0.5);
                System.Windows.Media.Brush fill = (i != 0) ? new SolidColorBrush(System.Windows.Media.Color.FromRgb(PixelEngine.Byte(tuple2.Item1 * 255.0), PixelEngine.Byte(tuple2.Item2 * 255.0), PixelEngine.Byte(tuple2.Item3 * 255.0))) : linearGradientBrush;
                Button button = new Button
                {
                    Width = 34.0,
                    Height = 34.0,
                    Padding = new Thickness(3.0),
                    Margin = new Thickness(3.0, 0.0, 3.0, 0.0),
                    Background = System.Windows.Media.Brushes.Transparent,
                    BorderBrush = System.Windows.Media.Brushes.Transparent,
                    Content = new Ellipse
                    {
                        Width = 22.0,
                        Height = 22.0,
                        Fill = fill
                    },
                    ToolTip = UiText(name)
                };
                // name is declared inside the loop, so each button's handler keeps its own range
                // name.
                button.Click += delegate
                {
                    ApplyRange(name);
                };
                swatches.Add(button);
                wheel.Children.Add(button);
            }
            panel.Children.Add(wheel);
            foreach (string name2 in array)
            {
                Grid row = new Grid
                {
                    Margin = new Thickness(0.0, 4.0, 0.0, 22.0)
                };
                row.ColumnDefinitions.Add(new ColumnDefinition());
                row.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = new GridLength(64.0)
                });
                // Hue runs from -180 to 180; saturation and lightness run from -100 to 100.
                Slider slider = new Slider
                {
                    Minimum = ((name2 == "hue") ? (-180) : (-100)),
                    Maximum = ((name2 == "hue") ? 180 : 100),
                    Value = 0.0,
                    Margin = new Thickness(0.0, 0.0, 16.0, 0.0)
                };
                TextBox box = new TextBox
                {
                    Text = "0"
                };
                Grid.SetColumn(box, 1);
                sliders[name2] = slider;
                boxes[name2] = box;
                // The per-row syncing flag stops the slider and text box handlers from
                // re-triggering each other while one updates the other.
                bool syncing = false;
                // Skipped while the box has keyboard focus, so typing is not reformatted
                // mid-entry. The selection is clamped to the new text: a start of 5 over "12.5"
                // becomes 4 with length 0.
                static void SetText(TextBox target, double value)
                {
                    string text = value.ToString("0.#");
                    if (target.Text == text || target.IsKeyboardFocusWithin)
                    {
                        return;
                    }
                    int selectionStart = target.SelectionStart;
                    int selectionLength = target.SelectionLength;
                    target.Text = text;
                    target.SelectionStart = Math.Min(selectionStart, text.Length);
                    target.SelectionLength = Math.Max(0, Math.Min(selectionLength, text.Length - target.SelectionStart));
                }

                // Values are written to the current range and previewed only when not loading, so
                // ShowRange's programmatic updates do not write back.
                slider.ValueChanged += delegate
                {
                    if (!syncing)
                    {
                        syncing = true;
                        SetText(box, Math.Round(slider.Value, 1));
                        syncing = false;
                        if (!loading)
                        {
                            adjustments[range][name2] = slider.Value;
                            _ = UpdatePreview();
                        }
                    }
                };
                // Typed numbers are clamped onto the slider, so 250 on hue moves it to 180. A
                // value is committed only while the box has focus; text that does not parse is
                // ignored.
                box.TextChanged += delegate
                {
                    if (!syncing && double.TryParse(box.Text, out var result))
                    {
                        syncing = true;
                        slider.Value = Math.Clamp(result, slider.Minimum, slider.Maximum);
                        syncing = false;
                        if (!loading && box.IsKeyboardFocusWithin)
                        {
                            adjustments[range][name2] = slider.Value;
                            _ = UpdatePreview();
                        }
                    }
                };
                // Leaving the box rewrites it with the slider's clamped value (for example 180)
                // and commits it, which also covers text that never parsed.
                box.LostFocus += delegate
                {
                    SetText(box, slider.Value);
                    if (!loading)
                    {
                        adjustments[range][name2] = slider.Value;
                        _ = UpdatePreview();
                    }
                };
                // Each label is the field name with its first letter capitalized, passed through
                // UiText.
                box.PreviewKeyDown += PopupNumber_PreviewKeyDown;
                panel.Children.Add(new TextBlock
                {
                    Text = UiText(char.ToUpperInvariant(name2[0]) + name2.Substring(1))
                });
                row.Children.Add(slider);
                row.Children.Add(box);
                panel.Children.Add(row);
            }
            StackPanel stackPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(0.0, 0.0, 0.0, 16.0)
            };
            CheckBox colorizeBox = new CheckBox();
            colorizeBox.Content = "着色";
            colorizeBox.Margin = new Thickness(0.0, 0.0, 18.0, 0.0);
            CheckBox invertBox = new CheckBox();
            invertBox.Content = "反转范围";
            colorizeBox.IsChecked = colorize;
            invertBox.IsChecked = invert;
            // The checkbox handlers update the captured flags and preview immediately. Unlike the
            // sliders, they have no loading guard.
            colorizeBox.Click += delegate
            {
                colorize = colorizeBox.IsChecked == true;
                _ = UpdatePreview();
            };
            invertBox.Click += delegate
            {
                invert = invertBox.IsChecked == true;
                _ = UpdatePreview();
            };
            stackPanel.Children.Add(colorizeBox);
            stackPanel.Children.Add(invertBox);
            panel.Children.Add(stackPanel);
            panel.Children.Add(new Rectangle
            {
                Height = 12.0,
                Fill = linearGradientBrush,
                Margin = new Thickness(0.0, 0.0, 0.0, 18.0)
            });
            // Pushes the selected range's three values into the controls under the loading flag,
            // then outlines the swatch for that range. The loop starts at 1, so the index-0 swatch
            // never gets a border.
            void ShowRange()
            {
                Dictionary<string, double> dictionary = adjustments[range];
                loading = true;
                foreach (string name3 in array)
                {
                    double num = dictionary[name3];
                    sliders[name3].Value = num;
                    boxes[name3].Text = num.ToString("0.#");
                }
                loading = false;
                for (int j = 1; j < HueSaturationPixels.Ranges.Length; j++)
                {
                    swatches[j].BorderBrush = ((HueSaturationPixels.Ranges[j] != range) ? System.Windows.Media.Brushes.Transparent : new SolidColorBrush(System.Windows.Media.Color.FromRgb(244, 244, 245)));
                }
            }
            void ApplyRange(string target)
            {
                range = target;
                ShowRange();
            }
            // Values are passed into the Apply lambda from the captured locals. bands comes only
            // from a stored record; this dialog never changes it.
            Task UpdatePreview()
            {
                return dialog.Submit(image => HueSaturationPixels.Apply(image, range, adjustments, colorize, invert, HueSaturationPixels.BandRanges(bands)));
            }
            // Produces the same kind and hsvSettings shape that the parsing above reads back.
            // adjustments serializes as an object keyed by range name.
            JsonElement Parameters()
            {
                return JsonSerializer.SerializeToElement(new
                {
                    kind = "Hue/Saturation",
                    hsvSettings = new
                    {
                        range,
                        colorize,
                        invertRange = invert,
                        bands,
                        adjustments
                    }
                });
            }
            // The controls and preview are initialised before the dialog is shown.
            ShowRange();
            await UpdatePreview();
            // _busy is set only after the first preview has finished. It stays set through the
            // modal dialog and the apply step, and finally clears it even after an error.
            _busy = true;
            try
            {
                if (dialog.ShowDialog() == true)
                {
                    JsonElement record = Parameters();
                    if (addLayer)
                    {
                        // BeginEdit is called before the manifest is changed, in every branch.
                        _session.BeginEdit("New Hue/Saturation Adjustment");
                        ProjectLayerRecord? selectedLayer = SelectedLayer;
                        // If the selected layer is a group, the new layer goes inside it;
                        // otherwise it becomes a sibling of the selected layer. It is sized to the
                        // canvas.
                        ProjectLayerRecord projectLayerRecord = new ProjectLayerRecord
                        {
                            Id = Guid.NewGuid(),
                            Name = "色相/饱和度",
                            ParentId = ((selectedLayer != null && selectedLayer.Group) ? new Guid?(selectedLayer.Id) : selectedLayer?.ParentId),
                            Transform = new LayerTransformRecord
                            {
                                Size = new SizeValue(Document.Manifest.Width, Document.Manifest.Height)
                            },
                            Extra = new Dictionary<string, JsonElement> { ["adjustment"] = record }
                        };
                        // The new layer is inserted directly after the selected layer, or at the
                        // end of the list when nothing is selected.
                        Document.Manifest.Layers.Insert((selectedLayer == null) ? Document.Manifest.Layers.Count : (Document.Manifest.Layers.IndexOf(selectedLayer) + 1), projectLayerRecord);
                        SelectLayer(projectLayerRecord.Id);
                    }
                    else if (editingAdjustmentLayer)
                    {
                        _session.BeginEdit("Hue/Saturation");
                        // The stored adjustment record is replaced, and the whole manifest is then
                        // re-validated.
                        layer!.Extra!["adjustment"] = record;
                        ProjectStore.Validate(Document.Manifest);
                    }
                    else
                    {
                        // The full-size effect runs on a worker thread before BeginEdit. If it
                        // throws, the error is shown and the document is left unchanged.
                        LoadedAsset resultImage = await Task.Run(() => HueSaturationPixels.Apply(original!, range, adjustments, colorize, invert, HueSaturationPixels.BandRanges(bands)));
                        _session.BeginEdit("Hue/Saturation");
                        // The result is combined with the original through BlendSelection, and the
                        // layer's shape and text data are cleared, leaving it as plain pixels.
                        Document.Assets[layer!.Id] = BlendSelection(original!, resultImage, layer!);
                        layer!.Shape = null;
                        layer!.Text = null;
                    }
                }
                // The view is refreshed whether the dialog was accepted or cancelled.
                RefreshAll();
            }
            catch (Exception ex)
            {
                ShowError(ex);
            }
            finally
            {
                _busy = false;
            }
        }

    }
    public static class AiDocumentEdit
    {
        public static Guid Apply(EditorSession session, LoadedAsset image, string prompt)
        {
            session.BeginEdit("AI 修图");
            ProjectDocument document = session.Document;
            Guid newId = Guid.NewGuid();
            ProjectLayerRecord projectLayerRecord = new ProjectLayerRecord
            {
                Id = newId,
                Name = "AI · " + ((prompt.Length > 24) ? (prompt.Substring(0, 24) + "…") : prompt),
                ImageFile = ProjectStore.ImageName(newId),
                Transform = new LayerTransformRecord
                {
                    Size = new SizeValue(document.Manifest.Width, document.Manifest.Height)
                },
                Extra = new Dictionary<string, JsonElement>
                {
                    ["studioAi"] = JsonSerializer.SerializeToElement(new
                    {
                        prompt,
                        time = DateTime.UtcNow,
                        ai = "visibleComposite"
                    })
                }
            };
            // The layer is appended at the end of the list, and its image is stored under the same
            // id as its ImageFile name.
            document.Manifest.Layers.Add(projectLayerRecord);
            document.Assets[newId] = image;
            // The new layer becomes the active layer, and its id is returned to the caller.
            document.Manifest.ActiveLayerId = newId;
            return newId;
        }
    }
}
