/*
 * Builds the left tool rail and colour swatches, switches the active tool and the option panels
 * shown for it, and edits the session's selection geometry in document coordinates. Tool changes
 * go through SetTool, which stores _tool, syncs the rail's radio buttons, the cursor and the
 * selection-kind list, then refreshes option panels and overlays. Selection commands replace
 * _session.Selection and then call DrawOverlays so the drawn outline matches. Colour picks write
 * _foreground or _background and call UpdatePalette to repaint the swatches. Colour-range and mask
 * selections scan a pixel buffer and turn the matching cells into geometry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using MahApps.Metro.IconPacks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Point = System.Windows.Point;
using Path = System.Windows.Shapes.Path;

namespace Compositor.Windows {
	public partial class MainWindow : Window
	{
		/// <summary>
		/// Creates one radio button per rail tool and stores it in _toolButtons under the tool
		/// name, which SetTool later uses to check and uncheck buttons. Rail entries that share a
		/// slot with other tools also get a context menu listing them. After the tools come a
		/// separator, the overlapping foreground and background swatches and the swap and reset
		/// buttons, and UpdatePalette paints the swatches from the current colours.
		/// </summary>
		void BuildTools() {
			(string Name, string Icon, string Shortcut)[] tools = [
				("Move", "MousePointer2", "V"), ("Marquee", "SquareDashed", "M"), ("Crop", "Crop", "C"), ("Brush", "Paintbrush", "B"),
				("Eraser", "Eraser", "E"), ("Eyedropper", "Pipette", "I"), ("Spot Healing", "Bandage", "J"), ("Clone Stamp", "Stamp", "S"),
				("Type", "Type", "T"), ("Shape", "Square", "U"), ("Hand", "Hand", "H"), ("Zoom", "Search", "Z") ];
			foreach (var item in tools) {
				// An icon name that does not parse as a Lucide kind falls back to the Loader icon
				// instead of failing.
				var kind = Enum.TryParse(item.Icon, out PackIconLucideKind parsed) ? parsed : PackIconLucideKind.Loader;
				var button = new RadioButton { Style = (Style)FindResource("ToolButtonStyle"), Content = new PackIconLucide { Kind = kind, Width = 22, Height = 22 }, ToolTip = $"{UiText(item.Name)} ({item.Shortcut})", Tag = item.Name, IsChecked = item.Name == _tool };
				button.Click += (_, _) => SetTool(item.Name);
				_toolButtons[item.Name] = button;
				ToolButtons.Children.Add(button);
				// Lasso, Wand, Blur and Gradient get no rail button of their own and are reached
				// only through these menus, so SetTool has to map them back to their parent
				// button.
				string[] nested = item.Name switch {
					"Marquee" => ["Marquee", "Lasso", "Wand"],
					"Spot Healing" => ["Spot Healing", "Blur"],
					"Shape" => ["Shape", "Gradient"],
					_ => [] };
				if (nested.Length > 0) {
					var menu = new ContextMenu();
					foreach (var tool in nested) menu.Items.Add(Command(UiText(tool), () => SetTool(tool)));
					button.ContextMenu = menu;
				}
			}
			ToolRail.Children.Add(new Border { Height = 1, Background = (Brush)FindResource("LineBrush"), Margin = new Thickness(0, 10, 0, 12) });
			var palette = new Grid { Width = 46, Height = 46 };
			_backgroundButton = new Button { Style = (Style)FindResource("SwatchButton"), Width = 30, Height = 30, MinHeight = 0, Margin = new Thickness(0), HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Bottom, BorderBrush = new SolidColorBrush(Color.FromRgb(86, 96, 113)), Padding = new Thickness(0), ToolTip = "背景色" };
			_foregroundButton = new Button { Style = (Style)FindResource("SwatchButton"), Width = 30, Height = 30, MinHeight = 0, Margin = new Thickness(0), HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top, Padding = new Thickness(0), ToolTip = "前景色" };
			_foregroundButton.Click += (_, _) => PickColor(true);
			_backgroundButton.Click += (_, _) => PickColor(false);
			// The background swatch is added first so that the foreground swatch, anchored
			// top-left, draws on top where the two 30-pixel squares overlap inside the 46-pixel
			// grid.
			palette.Children.Add(_backgroundButton); palette.Children.Add(_foregroundButton);
			ToolRail.Children.Add(palette);
			var paletteActions = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 4, 0, 0) };
			Button swap = new Button { Style = (Style)FindResource("IconButton"), Width = 22, Height = 24, MinHeight = 0, Margin = new Thickness(1, 0, 1, 0), ToolTip = "交换前景色与背景色", Content = new PackIconLucide { Kind = PackIconLucideKind.ArrowLeftRight, Width = 14, Height = 14 } };
			Button reset = new Button { Style = (Style)FindResource("IconButton"), Width = 22, Height = 24, MinHeight = 0, Margin = new Thickness(1, 0, 1, 0), ToolTip = "默认颜色", Content = new PackIconLucide { Kind = PackIconLucideKind.RotateCcw, Width = 14, Height = 14 } };
			swap.Click += SwapColors_Click; reset.Click += ResetColors_Click;
			paletteActions.Children.Add(swap); paletteActions.Children.Add(reset);
			ToolRail.Children.Add(paletteActions);
			UpdatePalette();
		}
		/// <summary>
		/// Eraser is not stored as its own tool: it becomes "Brush" with BrushModeBox set to index
		/// 1, while Brush resets the box to index 0. The local selected keeps the requested name,
		/// so SetTool("Eraser") leaves _tool as "Brush" but checks the Eraser button.
		/// </summary>
		void SetTool(string tool) {
			var selected = tool;
			if (tool == "Eraser") { tool = "Brush"; BrushModeBox.SelectedIndex = 1; }
			else if (tool == "Brush") BrushModeBox.SelectedIndex = 0;
			_tool = tool;
			// For a nested tool such as Lasso no key matches, so this loop unchecks every button,
			// and the next two lines check the parent rail button instead.
			foreach (var item in _toolButtons) item.Value.IsChecked = item.Key == selected;
			string railSelection = tool switch { "Lasso" or "Wand" => "Marquee", "Blur" => "Spot Healing", "Gradient" => "Shape", _ => selected };
			if (_toolButtons.TryGetValue(railSelection, out var chosen)) chosen.IsChecked = true;
			CanvasImage.Cursor = tool == "Hand" ? Cursors.Hand : tool == "Move" ? Cursors.Arrow : Cursors.Cross;
			// The selection-kind list is refilled on every tool change: Lasso offers Freehand and
			// Polygonal, and every other tool offers Rectangle and Ellipse.
			Items(SelectionKindBox, tool == "Lasso" ? ["Freehand", "Polygonal"] : ["Rectangle", "Ellipse"]);
			UpdateToolOptions();
			UpdatePhotoMode();
			DrawOverlays();
			Keyboard.ClearFocus();
		}
		void UpdateToolOptions() {
			// For Move, the title depends on whether the session targets the layer mask, showing
			// "Transform Mask" or "Transform".
			ToolTitle.Text = UiText(_tool == "Move" ? _session.MaskTarget ? "Transform Mask" : "Transform" : _tool);
			MoveOptions.Visibility = _tool == "Move" ? Visibility.Visible : Visibility.Collapsed;
			// The brush panel is shared by the painting tools, while the mode boxes inside it are
			// shown for one tool each.
			BrushOptions.Visibility = _tool is "Brush" or "Spot Healing" or "Clone Stamp" or "Blur" ? Visibility.Visible : Visibility.Collapsed;
			BrushModeBox.Visibility = _tool == "Brush" ? Visibility.Visible : Visibility.Collapsed;
			HealModeBox.Visibility = _tool == "Spot Healing" ? Visibility.Visible : Visibility.Collapsed;
			BlurModeBox.Visibility = _tool == "Blur" ? Visibility.Visible : Visibility.Collapsed;
			SelectionOptions.Visibility = _tool is "Marquee" or "Lasso" or "Wand" ? Visibility.Visible : Visibility.Collapsed;
			ShapeOptions.Visibility = _tool == "Shape" ? Visibility.Visible : Visibility.Collapsed;
			TypeOptions.Visibility = _tool == "Type" ? Visibility.Visible : Visibility.Collapsed;
			NavigationOptions.Visibility = _tool is "Hand" or "Zoom" ? Visibility.Visible : Visibility.Collapsed;
			CropOptions.Visibility = _tool == "Crop" ? Visibility.Visible : Visibility.Collapsed;
			GradientOptions.Visibility = _tool == "Gradient" ? Visibility.Visible : Visibility.Collapsed;
		}
		/// <summary>
		/// Changes made while _refreshing is set are ignored. When SetTool sets
		/// BrushModeBox.SelectedIndex, this handler can run before _tool is updated, which is why
		/// SetTool calls UpdateToolOptions again afterwards.
		/// </summary>
		void BrushMode_Changed(object sender, SelectionChangedEventArgs e) { if (!_refreshing) UpdateToolOptions(); }
		/// <summary>
		/// Seeds a WinForms colour dialog with the current RGB. The result is rebuilt with FromRgb,
		/// so the stored colour is always opaque, and cancelling leaves both colours unchanged.
		/// </summary>
		void PickColor(bool foreground) {
			var current = foreground ? _foreground : _background;
			using var dialog = new System.Windows.Forms.ColorDialog { FullOpen = true, Color = System.Drawing.Color.FromArgb(current.R, current.G, current.B) };
			if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;
			var color = Color.FromRgb(dialog.Color.R, dialog.Color.G, dialog.Color.B);
			if (foreground) _foreground = color; else _background = color;
			UpdatePalette();
		}
		/// <summary>
		/// The swatch buttons are null until BuildTools creates them, so these checks let the
		/// palette refresh run before that.
		/// </summary>
		void UpdatePalette() {
			if (_foregroundButton is not null) _foregroundButton.Background = new SolidColorBrush(_foreground);
			if (_backgroundButton is not null) _backgroundButton.Background = new SolidColorBrush(_background);
			UpdateColorPanel();
		}
		void SelectAll_Click(object sender, RoutedEventArgs e) {
			_session.Selection = new RectangleGeometry(new Rect(0, 0, Document.Manifest.Width, Document.Manifest.Height)); DrawOverlays();
		}
		void Deselect_Click(object sender, RoutedEventArgs e) {
			_session.Selection = null; _draft = null; _lasso.Clear(); DrawOverlays();
		}
		void InvertSelection_Click(object sender, RoutedEventArgs e) {
			// Inverting subtracts the current selection from the full canvas rectangle. With no
			// selection, Geometry.Empty is subtracted, which selects the whole canvas.
			_session.Selection = Geometry.Combine(new RectangleGeometry(new Rect(0, 0, Document.Manifest.Width, Document.Manifest.Height)), _session.Selection ?? Geometry.Empty, GeometryCombineMode.Exclude, null); DrawOverlays();
		}
		/// <summary>
		/// Selects the layer's asset bounds mapped into document space through PixelToDocument, so
		/// a scaled or rotated layer yields a transformed rectangle. It does nothing when no layer
		/// is selected or the layer has no asset.
		/// </summary>
		void SelectLayerPixels() {
			var layer = SelectedLayer; if (layer is null || !Document.Assets.TryGetValue(layer.Id, out var asset)) return;
			_session.Selection = new RectangleGeometry(new Rect(0, 0, asset.Width, asset.Height)) { Transform = new MatrixTransform(PixelEngine.PixelToDocument(layer.Transform, asset.Width, asset.Height)) };
			DrawOverlays();
		}
		/// <summary>
		/// Returns early with no selection, with a non-numeric answer, or with an amount outside 0
		/// to 1000. Feather only writes the amount into FeatherBox. For the other operations, the
		/// selection outline is widened with a pen 2 × amount wide, giving a band of amount pixels
		/// on each side of the edge; Expand unions that band and any other operation excludes it.
		/// For example, 5 gives a 10-wide pen and grows or shrinks the selection by 5.
		/// </summary>
		void ModifySelection(string operation) {
			if (_session.Selection is null || !double.TryParse(AskText(operation + " Selection", "Pixels", "5"), out var amount) || amount is < 0 or > 1000) return;
			if (operation == "Feather") { FeatherBox.Text = Number(amount); return; }
			var widened = _session.Selection.GetWidenedPathGeometry(new System.Windows.Media.Pen(Brushes.Black, amount * 2));
			_session.Selection = Geometry.Combine(_session.Selection, widened, operation == "Expand" ? GeometryCombineMode.Union : GeometryCombineMode.Exclude, null);
			DrawOverlays();
		}
		/// <summary>
		/// Coordinates are clamped to the image edges. Pixels are 4 bytes each in B, G, R, A order
		/// with rows Width × 4 bytes long, so x=2, y=1 on a 10-wide image reads from offset 48,
		/// with R at 50.
		/// </summary>
		static (int R, int G, int B, byte A) Pixel(RenderedImage image, int x, int y) {
			x = Math.Clamp(x, 0, image.Width - 1); y = Math.Clamp(y, 0, image.Height - 1);
			int offset = (y * image.Width + x) * 4; return (image.Pixels[offset + 2], image.Pixels[offset + 1], image.Pixels[offset], image.Pixels[offset + 3]);
		}
		/// <summary>
		/// Opens the editor that matches the adjustment kind stored in the layer's "adjustment"
		/// extra. Quick adjustments, Windows Photo Tone, the advanced kinds and Hue/Saturation each
		/// have their own editor. Every other kind goes to the generic field editor, or shows a
		/// notice when the kind has no fields.
		/// </summary>
		void EditSelectedAdjustment() {
			if (_busy || !CanEditLayer) return;
			var layer = SelectedLayer;
			if (QuickAdjustment(layer, out var quickAdjustment)) { EditBrightnessContrast(null, null); return; }
			if (layer?.Extra?.TryGetValue("adjustment", out var adjustment) != true || adjustment.ValueKind != JsonValueKind.Object) return;
			var kind = adjustment.TryGetProperty("kind", out var k) ? k.GetString() : null;
			if (string.IsNullOrWhiteSpace(kind)) return;
			if (kind == "Windows Photo Tone") { PhotoMode_Click(this, new RoutedEventArgs()); return; }
			if (AdvancedFilters.Kinds.Contains(kind) || kind is "Curves" or "Gradient Map") { EditAdvanced(kind, false, true); return; }
			if (kind == "Hue/Saturation") { AddHueSaturation(false); return; }
			var fields = FilterFields(kind!);
			if (fields.Length == 0) { ShowNotice("调整", $"“{UiText(kind!)}”没有可编辑参数。"); return; }
			// Each field starts from the value stored in the adjustment, or its default when absent.
			var reader = new AdjustmentReader { adjustment = adjustment, kind = kind! };
			var values = fields.ToDictionary(static field => field.Name, field => reader.ReadField(field));
			// The Black & White tint flag is stored as a nested boolean and is converted to 1 or 0
			// for the generic editor.
			if (kind == "Black & White" && adjustment.TryGetProperty("blackWhiteSettings", out var bw) && bw.TryGetProperty("tint", out var tint)) values["Tint"] = tint.GetBoolean() ? 1 : 0;
			EditBasicAdjustment(kind!, values, layer);
		}
		/// <summary>
		/// Asks for an offset, a uniform scale and a rotation, each clamped by Read. The matrix
		/// moves the bounds centre to the origin, scales, rotates in degrees, then moves back plus
		/// the offset. For bounds 0,0,100,50 at 200%, the centre is (50,25) and the corner (0,0)
		/// maps to (-50,-25).
		/// </summary>
		void TransformSelection() {
			var selection = _session.Selection; if (selection is null) return;
			var bounds = selection.Bounds;
			var panel = new StackPanel { Margin = new Thickness(18) };
			(string Name, double Value)[] specs = [("Offset X", 0), ("Offset Y", 0), ("Scale (%)", 100), ("Rotation", 0)];
			var boxes = new Dictionary<string, TextBox>();
			foreach (var (name, value) in specs) {
				panel.Children.Add(new TextBlock { Text = name });
				var box = new TextBox { Text = Number(value), Margin = new Thickness(0, 5, 0, 12) }; boxes[name] = box; panel.Children.Add(box);
			}
			var window = Dialog("Transform Selection", panel, 360);
			AddDialogButtons(panel, window, () => boxes.Values.All(box => double.TryParse(box.Text, out var number) && double.IsFinite(number)));
			if (window.ShowDialog() != true) return;
			var dx = Read(boxes["Offset X"], 0, -1_000_000, 1_000_000);
			var dy = Read(boxes["Offset Y"], 0, -1_000_000, 1_000_000);
			var scale = Read(boxes["Scale (%)"], 100, .01, 10_000) / 100;
			var angle = Read(boxes["Rotation"], 0, -3600, 3600);
			var center = new Point(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2);
			var matrix = Matrix.Identity; matrix.Translate(-center.X, -center.Y); matrix.Scale(scale, scale); matrix.Rotate(angle); matrix.Translate(center.X + dx, center.Y + dy);
			// The clone's existing transform stays first in the group, so the new matrix applies
			// on top of any earlier placement.
			var next = selection.Clone(); var group = new TransformGroup(); group.Children.Add(next.Transform); group.Children.Add(new MatrixTransform(matrix)); next.Transform = group;
			// The history edit is begun before the new geometry is assigned, and then the history
			// buttons, tabs and title are refreshed to show it.
			_session.BeginEdit("Transform Selection"); _session.Selection = next; DrawOverlays(); UpdateHistoryButtons(); RefreshPhotoTabs(); UpdateTitle(); StatusLabel.Text = "选区已变换";
		}
		/// <summary>
		/// When the mask is the target, the flip goes to MaskPlacement, which starts as a copy of
		/// the layer transform if absent. The placement is replaced by a fresh clone before
		/// toggling, and the mask is unlinked so it no longer follows the layer. Otherwise the
		/// layer transform itself is flipped and the shape is redrawn.
		/// </summary>
		void FlipLayer(bool horizontal) {
			if (SelectedLayer is { } layer) Change("Flip Layer", () => {
				if (_session.MaskTarget) {
					layer.MaskPlacement ??= CloneTransform(layer.Transform); layer.MaskPlacement = CloneTransform(layer.MaskPlacement);
					if (horizontal) layer.MaskPlacement.FlipX = !layer.MaskPlacement.FlipX; else layer.MaskPlacement.FlipY = !layer.MaskPlacement.FlipY;
					layer.MaskLinked = false; return;
				}
				if (horizontal) layer.Transform.FlipX = !layer.Transform.FlipX; else layer.Transform.FlipY = !layer.Transform.FlipY;
				RedrawShape(layer);
			});
		}
		/// <summary>
		/// Selects rendered pixels whose summed RGB difference from the sample is at most threshold
		/// × 3, skipping pixels with alpha 8 or less. With fuzziness 32 the limit is 96, so
		/// (100,120,140) against the sample (90,120,170) differs by 40 and is selected.
		/// </summary>
		void SelectColorRange() {
			if (_rendered is null) return;
			var panel = BuildColorRangePanel(out var getSample, out var fuzziness);
			var window = Dialog("Color Range", panel, 360); AddDialogButtons(panel, window, static () => true);
			if (window.ShowDialog() != true) return;
			var rendered = _rendered;
			int threshold = Math.Clamp((int)Read(fuzziness, 32, 0, 255), 0, 255);
			var sample = getSample(); var target = (sample.R, sample.G, sample.B);
			var mask = new bool[rendered.Width * rendered.Height];
			for (int y = 0; y < rendered.Height; y++) for (int x = 0; x < rendered.Width; x++) {
					var pixel = Pixel(rendered, x, y); int distance = Math.Abs(pixel.R - target.R) + Math.Abs(pixel.G - target.G) + Math.Abs(pixel.B - target.B);
					mask[y * rendered.Width + x] = pixel.A > 8 && distance <= threshold * 3;
				}
			_session.Selection = SelectionGeometry(mask, rendered.Width, rendered.Height, rendered.Scale);
			DrawOverlays();
		}
		/// <summary>
		/// The sample starts as the foreground colour. The sample button goes through
		/// PickColor(true), so choosing a sample also changes the foreground colour. getSample
		/// reads the captured variable, so it returns the latest pick.
		/// </summary>
		private StackPanel BuildColorRangePanel(out Func<Color> getSample, out TextBox fuzziness) {
			var sample = _foreground; Border chip;
			getSample = () => sample;
			var panel = new StackPanel { Margin = new Thickness(18) };
			var sampleButton = ColorSwatchButton("取样颜色", sample, out chip);
			sampleButton.Margin = new Thickness(0, 4, 0, 14);
			sampleButton.Click += (_, _) => { PickColor(true); sample = _foreground; chip.Background = new SolidColorBrush(sample); };
			fuzziness = new TextBox { Text = Number(Read(ToleranceBox, 32, 0, 255)), Margin = new Thickness(0, 4, 0, 14) };
			panel.Children.Add(new TextBlock { Text = "Sample" }); panel.Children.Add(sampleButton);
			panel.Children.Add(new TextBlock { Text = "Fuzziness" }); panel.Children.Add(fuzziness);
			return panel;
		}
		static Button ColorSwatchButton(string label, Color color, out Border chip) {
			chip = new Border { Background = new SolidColorBrush(color), BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1), Width = 20, Height = 20, CornerRadius = new CornerRadius(4), Margin = new Thickness(0, 0, 8, 0) };
			var content = new StackPanel { Orientation = Orientation.Horizontal };
			content.Children.Add(chip);
			content.Children.Add(new TextBlock { Text = label, Foreground = Brushes.White, VerticalAlignment = VerticalAlignment.Center });
			return new Button { Content = content };
		}
		/// <summary>
		/// Each mask byte of 8 or less, read with the mask's stride, becomes a unit square mapped
		/// through the mask placement or else the layer transform. Each square is added as its own
		/// closed, filled figure, and the geometry is frozen before it is stored as the selection.
		/// </summary>
		void SelectMaskBlackAreas() {
			var layer = SelectedLayer;
			if (layer is null || !Document.Masks.TryGetValue(layer.Id, out var mask)) return;
			var matrix = PixelEngine.PixelToDocument(layer.MaskPlacement ?? layer.Transform, mask.Width, mask.Height);
			var geometry = new StreamGeometry();
			using (var context = geometry.Open()) for (int y = 0; y < mask.Height; y++) for (int x = 0; x < mask.Width; x++) if (mask.Pixels[y * mask.Stride + x] <= 8) {
							var a = matrix.Transform(new Point(x, y)); var b = matrix.Transform(new Point(x + 1, y)); var c = matrix.Transform(new Point(x + 1, y + 1)); var d = matrix.Transform(new Point(x, y + 1));
							context.BeginFigure(a, true, true); context.PolyLineTo([b, c, d], true, false);
						}
			geometry.Freeze(); _session.Selection = geometry; DrawOverlays();
		}
	}
}
