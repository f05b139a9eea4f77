/*
 * Export dialog that encodes a flattened LoadedAsset at the chosen format, scale and quality,
 * shows a preview with an estimated size, and writes the file the user picks. Every control change
 * runs QueuePreview. QueuePreview clears the cached bytes, disables saving and hands encoding to a
 * PreviewQueue that runs it on a worker task. Only a result reported as current refills _bytes and
 * re-enables the save button. Save_Click writes exactly those cached bytes and sets SavedPath and
 * DialogResult on success.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;

namespace Compositor.Windows;

public sealed class ExportWindow : Window
{
    private readonly LoadedAsset _source;
    private readonly string _name;
    private readonly double _dpi;
    private readonly ComboBox _format;
    private readonly Slider _scale;
    private readonly Slider _quality;
    private readonly TextBlock _dimensions;
    private readonly TextBlock _qualityValue = new();
    private readonly TextBlock _size = new() { TextWrapping = TextWrapping.Wrap };
    private readonly Button _save;
    private readonly Image _preview = new() { Stretch = Stretch.Uniform, Margin = new(20) };
    /// <summary>
    /// Each result pairs the encoded bytes with a decoded preview, which is null for lossless
    /// formats.
    /// </summary>
    private readonly PreviewQueue<(byte[] Bytes, BitmapSource? Preview)> _previews = new();
    /// <summary>
    /// Holds the bytes of the latest current encode; it is null while an encode for the present
    /// settings is pending, which keeps saving off.
    /// </summary>
    private byte[]? _bytes;
    public string? SavedPath { get; private set; }

    public ExportWindow(LoadedAsset source, string name, double dpi, ResourceDictionary resources)
    {
        _source = source;
        _name = name;
        _dpi = dpi;
        _format = new()
        {
            ItemsSource = new[] { "PNG", "JPEG", "WebP", "TIFF", "PDF" },
            SelectedIndex = 0,
            Margin = new(0, 8, 0, 18)
        };
        // Scale runs from 10 to 200 percent in steps of 5.
        _scale = new()
        {
            Minimum = 10,
            Maximum = 200,
            Value = 100,
            TickFrequency = 5,
            IsSnapToTickEnabled = true
        };
        // Quality starts at 92 and snaps to whole numbers.
        _quality = new()
        {
            Minimum = 1,
            Maximum = 100,
            Value = 92,
            TickFrequency = 1,
            IsSnapToTickEnabled = true
        };
        _dimensions = new();
        _save = new() { Content = "导出图片", Height = 40, Margin = new(0, 24, 0, 0) };

        Title = "导出图片 · IrIs";
        Width = 900;
        Height = 620;
        MinWidth = 760;
        MinHeight = 540;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        Resources = resources;
        Background = Brushes.Black;
        Foreground = Brushes.White;
        FontFamily = new("Microsoft YaHei UI, Segoe UI");
        FontSize = 13;
        AdvancedWindowTheme.ApplyChrome(this);

        var grid = new Grid();
        grid.ColumnDefinitions.Add(new ColumnDefinition());
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new(245) });
        var previewBorder = new Border
        {
            CornerRadius = new(12),
            Background = (Brush)resources["CheckerBrush"],
            Child = _preview,
            Margin = new(0, 0, 24, 0)
        };
        grid.Children.Add(previewBorder);

        var panel = new StackPanel();
        Grid.SetColumn(panel, 1);
        grid.Children.Add(panel);
        panel.Children.Add(new TextBlock
        {
            Text = "让作品准备好。",
            FontSize = 23,
            FontWeight = FontWeights.SemiBold,
            Margin = new(0, 4, 0, 26)
        });
        panel.Children.Add(new TextBlock { Text = "导出格式" });
        panel.Children.Add(_format);
        panel.Children.Add(new TextBlock { Text = "缩放比例", Margin = new(0, 0, 0, 8) });
        panel.Children.Add(_scale);
        panel.Children.Add(_dimensions);
        panel.Children.Add(new TextBlock { Text = "质量", Margin = new(0, 24, 0, 8) });
        panel.Children.Add(_quality);
        panel.Children.Add(_qualityValue);
        _size.Margin = new(0, 24, 0, 0);
        panel.Children.Add(_size);
        _save.Style = (Style)resources["PrimaryButton"];
        panel.Children.Add(_save);
        panel.Children.Add(new TextBlock
        {
            Text = "导出为合并后的图片。保存 .comp 工程可保留图层和编辑记录中的当前状态。",
            TextWrapping = TextWrapping.Wrap,
            FontSize = 11,
            Foreground = (Brush)resources["MutedBrush"],
            Margin = new(0, 16, 0, 0)
        });

        Content = new Border { Background = Background, Padding = new(24), Child = grid };
        _preview.Source = ProjectStore.Bitmap(source);

        _format.SelectionChanged += (_, _) => QueuePreview();
        _scale.ValueChanged += (_, _) => QueuePreview();
        _quality.ValueChanged += (_, _) => QueuePreview();
        _save.Click += Save_Click;
        Loaded += (_, _) => QueuePreview();
        // Ties the preview queue's lifetime to the window.
        Closed += (_, _) => _previews.Dispose();
    }

    private void QueuePreview()
    {
        if (_format.SelectedItem is not string format)
            return;
        // Clearing the bytes before resubmitting stops a save from writing output encoded with
        // earlier settings.
        _bytes = null;
        _save.IsEnabled = false;
        var quality = (int)_quality.Value;
        // The rounded target size is never below 1: 5 pixels at 10% is 0.5, which Math.Round sends
        // to 0 (banker's rounding), and the clamp then raises it to 1.
        var width = Math.Max(1, (int)Math.Round(_source.Width * _scale.Value / 100));
        var height = Math.Max(1, (int)Math.Round(_source.Height * _scale.Value / 100));
        _dimensions.Text = $"{width} × {height} px  ·  {_scale.Value:0}%";
        // Quality applies only to JPEG and WebP; other formats show a lossless label instead of a
        // value.
        _quality.IsEnabled = format is "JPEG" or "WebP";
        _qualityValue.Text = _quality.IsEnabled ? $"{_quality.Value:0} / 100" : "无损输出";
        _size.Text = "正在准备预览…";
        _previews.Submit(() => Task.Run(() =>
        {
            var bytes = ImageCodec.EncodeExport(_source, format, width, height, quality, _dpi);
            // Lossy outputs are decoded back so the preview shows compression artifacts; other
            // formats preview the unchanged source.
            var preview = format is "JPEG" or "WebP"
                ? ProjectStore.Bitmap(AiImageTools.Decode(bytes))
                : null;
            return (bytes, preview);
        }), (result, current) =>
        {
            // The preview image takes any finished result, while the bytes, the save button and
            // the size text take only the result flagged current.
            _preview.Source = result.Preview ?? ProjectStore.Bitmap(_source);
            if (!current)
                return;
            _bytes = result.Bytes;
            _save.IsEnabled = true;
            // Size is shown in KB as bytes / 1024 with one decimal, so 153600 bytes shows 150.0
            // KB.
            _size.Text = $"预计文件大小  {result.Bytes.Length / 1024.0:0.0} KB\n{_dpi:0.##} DPI";
        }, error =>
        {
            // An encoding error replaces the size text, and the save button stays disabled.
            _size.Text = error.Message;
        });
    }

    private async void Save_Click(object sender, RoutedEventArgs e)
    {
        // The cached bytes are read up front; if no current encode has finished yet, the click
        // does nothing.
        var bytes = _bytes;
        if (bytes is null)
            return;
        var name = (string)_format.SelectedItem;
        // JPEG saves as .jpg; the other formats use their lowercased name, such as .webp or .pdf.
        var extension = name == "JPEG" ? "jpg" : name.ToLowerInvariant();
        var dialog = new SaveFileDialog
        {
            Title = "导出 " + name,
            FileName = _name + "." + extension,
            DefaultExt = extension,
            Filter = $"{name} 图片|*." + extension
        };
        if (dialog.ShowDialog(this) != true)
            return;

        // The button stays off during the write. On failure the message is shown and the button is
        // enabled again for a retry.
        _save.IsEnabled = false;
        try
        {
            await File.WriteAllBytesAsync(dialog.FileName, bytes);
            SavedPath = dialog.FileName;
            // Setting DialogResult closes the dialog and reports success to the caller, who can
            // read SavedPath.
            DialogResult = true;
        }
        catch (Exception error)
        {
            _size.Text = error.Message;
            _save.IsEnabled = true;
        }
    }
}
