/*
 * Nested helper classes hold the state that MainWindow's dialogs and previews need while they are
 * open. The preview helpers build a document snapshot on the calling thread, then start
 * `RenderDocumentPreview` or `HighDepthCodec.Develop` through `Task.Run`, often queued on a
 * `LivePreviewWindow`. The dialog helpers wire WPF controls to a shared copy, list or dialog, and
 * store the outcome in their fields. `AdjustmentReader` maps UI field names onto stored adjustment
 * JSON and returns a fallback when no value is found.
 */
#pragma warning disable CS4014
using System.ComponentModel;
using System.Globalization;
using System.Threading;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using System.Drawing;
using Media = System.Windows.Media;
using Forms = System.Windows.Forms;

namespace Compositor.Windows;

public partial class MainWindow : Window
{
    private sealed partial class ge { internal void QueuePreview()
    { var copy = new Dictionary<string, double>(values); var snapshot=aos.AdjustmentPreviewDocument(PixelEngine.Adjustment(kind,copy),editedLayer);window.Queue(()=>{if(kind=="Levels"&&copy["White"]<=copy["Black"])throw new InvalidOperationException("白场必须大于黑场。");return Task.Run(()=>RenderDocumentPreview(snapshot));});
    } }
    /// <summary>
    /// `Start` validates Levels input and then renders the stored snapshot on a worker thread. The
    /// `??=` keeps any delegate the caller assigned to `renderDocument` and uses `RenderSnapshot`
    /// only when none was assigned.
    /// </summary>
    private sealed class AdjustmentPreviewTask { public Dictionary<string, double> copy = null!; public ProjectDocument snapshot = null!; public MainWindow.ge adjustment = null!; public Func<LoadedAsset> renderDocument = null!; internal Task<LoadedAsset> Start()
    { 
        // The check runs before `Task.Run`, so the exception reaches the caller of `Start`
        // directly and is not stored in a returned task. Equal values are also rejected: White 0.5
        // with Black 0.5 throws.
        if(adjustment.kind=="Levels"&&copy["White"]<=copy["Black"])throw new InvalidOperationException("白场必须大于黑场。");
        return Task.Run(renderDocument ??= RenderSnapshot);
     }

        /// <summary>
        /// `RenderDocumentPreview` is called without an instance, so it is a static member of
        /// MainWindow.
        /// </summary>
        internal LoadedAsset RenderSnapshot()
        { 
            return RenderDocumentPreview(snapshot);
         } }
    /// <summary>
    /// Each setter stores its value and calls `Refresh`. `Refresh` builds the adjusted snapshot
    /// immediately and then queues only the render. When `editing` is false, null is passed in
    /// place of the active layer.
    /// </summary>
    private sealed class BrightnessContrastPreview { public MainWindow owner = null!; public double brightness; public double contrast; public bool editing; public ProjectLayerRecord? active; public LivePreviewWindow window = null!; internal void Refresh()
    {var snapshot=owner.AdjustmentPreviewDocument(PixelEngine.BrightnessContrast(brightness,contrast),editing?active:null);window.Queue(()=>Task.Run(()=>RenderDocumentPreview(snapshot)));
        return;
    } internal void SetBrightness(double n) { brightness=n;Refresh(); } internal void SetContrast(double n) { contrast=n;Refresh(); } }
    /// <summary>
    /// This class works like `AdjustmentPreviewTask` but skips the Levels validation, so `Start`
    /// only launches the render.
    /// </summary>
    private sealed class DocumentPreviewTask { public ProjectDocument snapshot = null!; public Func<LoadedAsset> renderDocument = null!; internal Task<LoadedAsset> Start(
        )
    { return Task.Run(renderDocument ??= RenderSnapshot); } internal LoadedAsset RenderSnapshot() { return RenderDocumentPreview(snapshot); } }
    /// <summary>
    /// `OnValueChanged` updates the readout text first and then tells the owner to reapply photo
    /// tone.
    /// </summary>
    private sealed class PhotoToneField { public (string Name, string Label, double Value, string Format) field; public TextBlock value = null!; public Slider slider = null!; public MainWindow owner = null!; internal void UpdateLabel()
    { 
        // Exposure shows two decimals. Every other field shows a signed whole number, so a slider
        // value of 12.4 reads "+12" and -3 reads "-3".
        value.Text=slider.Value.ToString(field.Name=="Exposure"?"0.00":"+0;-0;0",CultureInfo.CurrentCulture);
     } internal void OnValueChanged(object a,RoutedPropertyChangedEventArgs<double> b) { UpdateLabel();owner.ChangePhotoTone(); } }
    /// <summary>
    /// Edits go to `copy`. The layer keeps its old shape until `Apply` assigns `copy` and
    /// re-rasterizes the asset stored under the layer's id. The raster size is the transform size
    /// rounded to whole pixels, so a width of 99.6 draws 100 pixels. `AddNumberBox` only returns
    /// its box, and the caller reads the box's text.
    /// </summary>
    private sealed class ShapeEditor { public StackPanel panel = null!; public ShapeRecord copy = null!; public ProjectLayerRecord layer = null!; public MainWindow owner = null!; internal TextBox AddNumberBox(
        string title,
        double value)
    { panel.Children.Add(new TextBlock{Text=title});var box=new TextBox{Text=Number(value),Margin=new Thickness(0,6,0,14)};panel.Children.Add(box);return box;
        } internal void AddColorButton(string title, bool stroke)
    { var b=new Button{Content=title,Margin=new Thickness(0,0,0,12)};b.Click+=(_,_)=>{using var dialog=new Forms.ColorDialog{FullOpen=true};if(dialog.ShowDialog()!=Forms.DialogResult.OK)return;if(stroke){copy.StrokeRed=dialog.Color.R/255.0;copy.StrokeGreen=dialog.Color.G/255.0;copy.StrokeBlue=dialog.Color.B/255.0;}else{copy.Red=dialog.Color.R/255.0;copy.Green=dialog.Color.G/255.0;copy.Blue=dialog.Color.B/255.0;}};panel.Children.Add(b);
        // The dialog's 0–255 channels are scaled to 0–1, so R=255 becomes 1.0 and 128 becomes
        // about 0.502. Cancelling leaves `copy` unchanged, and `stroke` picks the stroke
        // components over the fill.
        return;
    } internal void Apply()
    { layer.Shape=copy;owner.Document.Assets[layer.Id]=PixelEngine.DrawShape(copy,(int)Math.Round(layer.Transform.Size.Width),(int)Math.Round(layer.Transform.Size.Height));
     } }
    /// <summary>
    /// `AddMenuItem` flattens the menu tree and adds only leaf items, joining headers with "  /  ".
    /// With an empty starting path, a "File" parent holding a "Save" child with gesture Ctrl+S
    /// gives "File  /  Save    Ctrl+S". The gesture text is part of the label, so searches match it
    /// too. In the key handler, Down stops at the last item and Up stops at the first.
    /// </summary>
    private sealed class CommandPalette { public List<(string Label, MenuItem Item, string? Tool)> commands = null!; public ListBox list = null!; public TextBox search = null!; public Action? action; public MainWindow owner = null!; public Window dialog = null!; public Func<(string Label, MenuItem Item, string? Tool), bool> matchesSearch = null!; internal void AddMenuItem(MenuItem item, string path)
    { var label=path+item.Header;if(item.HasItems){foreach(var child in item.Items.OfType<MenuItem>())AddMenuItem(child,label+"  /  ");}else commands.Add((label+(item.InputGestureText.Length>0?"    "+item.InputGestureText:""),item,null));
        } internal void Filter()
    { list.Items.Clear();foreach(var command in commands.Where(matchesSearch ??= Matches))list.Items.Add(new ListBoxItem{Content=command.Label,Tag=command,Padding=new Thickness(10)});if(list.Items.Count>0)list.SelectedIndex=0; } internal bool Matches((string Label, MenuItem Item, string? Tool) c) { return c.Label.Contains(search.Text,StringComparison.OrdinalIgnoreCase); } internal void RunSelected()
    { 
        // The command is not run here. It is wrapped in `action` and the dialog closes. A
        // checkable item is toggled before Click is raised, so its handlers see the new checked
        // state.
        if(list.SelectedItem is not ListBoxItem item)return;var command=((string Label,MenuItem Item,string? Tool))item.Tag;action=()=>{if(command.Tool!=null){owner.SetTool(command.Tool);return;}if(command.Item is {} actual){if(actual.IsCheckable)actual.IsChecked=!actual.IsChecked;actual.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));}};dialog.Close();
     } internal void OnSearchChanged(object a,TextChangedEventArgs b) { Filter(); } internal void OnSearchKeyDown(object a,KeyEventArgs e)
    { if(e.Key==Key.Down){list.SelectedIndex=Math.Min(list.Items.Count-1,list.SelectedIndex+1);e.Handled=true;}else if(e.Key==Key.Up){list.SelectedIndex=Math.Max(0,list.SelectedIndex-1);e.Handled=true;}else if(e.Key==Key.Enter){RunSelected();e.Handled=true;}else if(e.Key==Key.Escape)dialog.Close();if(list.SelectedItem!=null)list.ScrollIntoView(list.SelectedItem);
        } internal void OnListDoubleClick(object a,MouseButtonEventArgs b) { RunSelected(); } internal void OnLoaded(object a, RoutedEventArgs b) { search.Focus(); } }
    /// <summary>
    /// This class runs a palette entry immediately, using the same dispatch that `RunSelected`
    /// stores in `action`.
    /// </summary>
    private sealed class PaletteCommand { public (string Label, MenuItem Item, string? Tool) command; public MainWindow.CommandPalette palette = null!; internal void Run()
    { 
        // A tool name takes precedence, so an entry with a tool never raises its menu item's
        // Click.
        if(command.Tool!=null){palette.owner.SetTool(command.Tool);return;}if(command.Item is {} actual){if(actual.IsCheckable)actual.IsChecked=!actual.IsChecked;actual.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));}
     } }
    /// <summary>
    /// `actions` must be assigned before `AddButton` is called. `Discard` and `Cancel` both set
    /// DialogResult to false, and only the `discarded` flag tells the two apart afterwards.
    /// </summary>
    private sealed class DialogActions { public StackPanel? actions; public Window dialog = null!; public bool discarded; internal void AddButton(string label, Action click, bool isDefault = false, bool isCancel = false)
    { var button=new Button{Content=label,IsDefault=isDefault,IsCancel=isCancel,MinWidth=72};button.Click+=(_,_)=>click();actions!.Children.Add(button);
        } internal void Cancel() { dialog.DialogResult=false; } internal void Discard() { discarded=true;dialog.DialogResult=false; } internal void Accept() { dialog.DialogResult=true; } }
    /// <summary>
    /// Clicking the button and closing the window both cancel the same token source.
    /// </summary>
    private sealed class CancellableProgress { public CancellationTokenSource? cancel; public ProgressBar? progress; internal void OnCancelClick(object a,RoutedEventArgs b) { cancel!.Cancel();}
        /// <summary>
        /// Closing does not set `b.Cancel`, so the window still closes after requesting
        /// cancellation. `Report` takes a fraction and shows a percentage, so 0.25 shows 25.
        /// </summary>
        internal void OnClosing(object? a, CancelEventArgs b) { cancel!.Cancel(); } internal void Report(double p) { progress!.Value=p*100;} }
    /// <summary>
    /// Live previews develop `previewSource`, which `PreparePreview` derives from `source` with the
    /// argument 1000. `Develop` uses the full `source` with the current exposure and gamma.
    /// </summary>
    private sealed class HighDepthDevelop { public LoadedAsset? source; public double ev; public double power; public LivePreviewWindow? window; public LoadedAsset? previewSource; internal LoadedAsset PreparePreview() { return HighDepthCodec.PreparePreview(source!,1000); } internal void Refresh()
    { var ev=this.ev;var gamma=power;window!.Queue(()=>Task.Run(()=>HighDepthCodec.Develop(previewSource!,ev,gamma)));
        } internal void SetExposure(double n) { ev=n;Refresh(); } internal void SetGamma(double n) { power=n;Refresh(); } internal LoadedAsset Develop() { return HighDepthCodec.Develop(source!,ev,power);
         } }
#pragma warning restore CS8601,CS8602,CS8603,CS8604,CS8622,CS8765
    /// <summary>
    /// `Read` looks up one named number in the stored adjustment JSON and returns `fallback` when
    /// the lookup fails.
    /// </summary>
    private sealed class AdjustmentReader { public JsonElement adjustment; public string kind = null!; internal double Read(string name, double fallback)
    {
        JsonElement value=adjustment;
        // Levels reads only the first range. "Black" maps to black, "Gamma" to gamma, and any
        // other name to white. A missing field returns the fallback without reaching the generic
        // lookup below.
        if(kind=="Levels"&&adjustment.TryGetProperty("levels",out var levels)&&levels.TryGetProperty("ranges",out var ranges)&&ranges.ValueKind==JsonValueKind.Array&&ranges.GetArrayLength()>0){value=ranges[0];if(value.TryGetProperty(name.Equals("Black",StringComparison.OrdinalIgnoreCase)?"black":name.Equals("Gamma",StringComparison.OrdinalIgnoreCase)?"gamma":"white",out var levelField)&&Number(levelField,out var levelValue))return levelValue;return fallback;}
        // These kinds keep their numbers in a nested settings object. For other kinds, `value`
        // stays the root adjustment element.
        if(kind=="Exposure"&&adjustment.TryGetProperty("exposureSettings",out var exposureSettings))value=exposureSettings;
        else if(kind=="Curves"&&adjustment.TryGetProperty("curves",out var curves)&&curves.TryGetProperty("channels",out var channels)&&channels.ValueKind==JsonValueKind.Array&&channels.GetArrayLength()>0)
        {
            // Only the first curve channel is consulted.
            var channel=channels[0];
            // When the first channel is an array with at least two points, only "Midtone" can
            // succeed, and it reads point 1's y. If the channel is not such an array, lookup falls
            // through to the generic path on the root element.
            if(channel.ValueKind==JsonValueKind.Array&&channel.GetArrayLength()>1)
            {
                if(name=="Midtone")
                {
                    channel=channels[0][1];
                    if(channel.TryGetProperty("y",out var midtone)&&Number(midtone,out var midtoneValue))return midtoneValue;
                }
                return fallback;
            }
        }
        else if(kind=="Color Balance"&&adjustment.TryGetProperty("colorBalanceSettings",out var colorSettings))value=colorSettings;
        else if(kind=="Black & White"&&adjustment.TryGetProperty("blackWhiteSettings",out var blackWhiteSettings))value=blackWhiteSettings;
        else if(kind=="Grain"&&adjustment.TryGetProperty("grainSettings",out var grainSettings))value=grainSettings;
        // Names without a special key just get a lowercase first letter, so "Hue" becomes "hue".
        // The name must be non-empty, because `name[0]` is indexed.
        var key=name switch{"Radius" when kind=="Gaussian Blur"=>"blurRadius","Radius"=>"radius","Size"=>"size","Offset"=>"offset","Angle"=>"motionAngle","Roughness"=>"roughness","Gamma"=>"gamma","Distance"=>"motionDistance","Amount" when kind=="Grain"=>"amount","Amount"=>"noiseAmount","Exposure"=>"exposure","Tint Hue"=>"tintHue","Cyan / Red"=>"midCyanRed","Magenta / Green"=>"midMagentaGreen","Yellow / Blue"=>"midYellowBlue","Tint Saturation"=>"tintSaturation",_=>char.ToLowerInvariant(name[0])+name[1..]};
        // The fallback is returned if the key is missing or if `Number` rejects the property.
        return value.TryGetProperty(key,out var property)&&Number(property,out var number)?number:fallback;
    }
    /// <summary>
    /// The field's `Value` serves as the fallback, and `Minimum` and `Maximum` are not used.
    /// </summary>
    internal double ReadField((string Name,double Minimum,double Maximum,double Value) field)=>Read(field.Name,field.Value); }
    /// <summary>
    /// `Apply` removes `source` before it computes `destination`'s index, so the insert uses the
    /// shifted list and lands directly after `destination`. Dropping onto a group makes `source`
    /// its child. Otherwise `source` takes `destination`'s parent and becomes its sibling.
    /// </summary>
    private sealed class LayerMove { public Guid id; public LayerRow target = null!; public MainWindow owner = null!; public ProjectLayerRecord source = null!; public ProjectLayerRecord destination = null!; internal bool IsSource(ProjectLayerRecord layer) 
    { return layer.Id == id; } internal bool IsTarget(ProjectLayerRecord layer) { return layer.Id==target.Id; } internal void Apply() { owner.Document.Manifest.Layers.Remove(source);source.ParentId=destination.Group?destination.Id:destination.ParentId;owner.Document.Manifest.Layers.Insert(owner.Document.Manifest.Layers.IndexOf(destination)+1,source);owner.SelectLayer(source.Id); } }
    /// <summary>
    /// The predicate matches the layer whose Id equals the `ParentId` of the `parent` field.
    /// </summary>
    private sealed class ParentLookup { public ProjectLayerRecord parent = null!; internal bool IsParent(ProjectLayerRecord layer) { return layer.Id==parent.ParentId; } }
}
