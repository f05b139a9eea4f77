/*
 * Lets the user edit one adjustment of a given kind against a downscaled copy of the source image,
 * with a live preview, and returns the edited settings as JSON. The constructor shrinks the
 * source, reads the starting values, and builds one of three editors: curves, gradient map, or a
 * generic list of parameters. Generic parameters live in `_values` and are turned into a record by
 * `AdvancedFilters.Record`. The curves and gradient editors instead edit a JSON tree in `_custom`,
 * copied from the previous adjustment or from a default. Parameter, curve-point and colour edits
 * call `QueuePreview`, which renders the current record on a background task, and Apply stores the
 * same record in `Adjustment`.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Compositor.Controls;
using ImageMagick;

namespace Compositor.Windows;

public sealed class AdvancedEditorWindow : Window
{
    /// <summary>
    /// Every preview renders from this reduced copy, so the render cost depends on the preview's
    /// longest side rather than on the source size.
    /// </summary>
    private readonly LoadedAsset _preview;
    /// <summary>
    /// Ratio of preview size to source size, never above 1. It is passed as the third argument to
    /// the renderer.
    /// </summary>
    private readonly double _scale;
    private readonly string _kind;
    /// <summary>
    /// The adjustment being edited, or null for a new one. It seeds both `_values` and `_custom`.
    /// </summary>
    private readonly System.Text.Json.JsonElement? _previous;
    /// <summary>
    /// Numeric values keyed by parameter key. A choice parameter stores its selected index as a
    /// double.
    /// </summary>
    private readonly Dictionary<string,double> _values;
    private readonly Image _image=new() { Stretch=Stretch.Uniform, Margin=new Thickness(20) };
    private readonly TextBlock _status=new()
    {
        Margin=new Thickness(20,0,20,12),
        TextWrapping=TextWrapping.Wrap
    };
    private readonly CheckBox _compare=new() { Content="查看原图",Margin=new Thickness(16,12,16,12) };
    private readonly CheckBox _asLayer=new()
    { Content="作为可编辑调整图层",IsChecked=true,Margin=new Thickness(16,12,16,12) };
    private readonly PreviewQueue<LoadedAsset> _previews=new();
    private readonly StackPanel _fields=new() { Margin=new Thickness(22) };
    /// <summary>
    /// Holds every parameter row with its key, so `UpdateLensFields` can hide rows that do not
    /// belong to the chosen lens effect.
    /// </summary>
    private readonly List<(FrameworkElement Field,string Key)> _lensFields=[];
    /// <summary>
    /// Stays null until the first render completes, and `UpdateImage` falls back to the unrendered
    /// preview until then.
    /// </summary>
    private LoadedAsset? _result;
    /// <summary>
    /// Set only by the curves and gradient editors. When it is non-null, `Capture` serializes this
    /// tree instead of `_values`.
    /// </summary>
    private System.Text.Json.Nodes.JsonObject? _custom;
    private readonly Func<LoadedAsset,System.Text.Json.JsonElement,double,LoadedAsset> _renderer;
    public System.Text.Json.JsonElement Adjustment{get;private set;}
    public bool AsLayer=>_asLayer.IsChecked==true;

    public AdvancedEditorWindow(LoadedAsset source,string kind,System.Text.Json.JsonElement? previous=null,
        bool forceLayer=false,Func<LoadedAsset,System.Text.Json.JsonElement,double,LoadedAsset>? renderer=null)
    {
        // Without a caller-supplied renderer, previews use `PixelEngine.ApplyAdjustment`.
        _renderer=renderer??PixelEngine.ApplyAdjustment;
        _kind=kind;_previous=previous;AdvancedWindowTheme.Apply(this);
        Title=kind=="Curves"?"曲线 · 通道与控制点":kind=="Gradient Map"?"渐变映射 · 双色调":
            $"高级滤镜 · {AdvancedWindowTheme.Label(kind)}";
        Width=1080;Height=740;MinWidth=800;MinHeight=560;
        MaxHeight=SystemParameters.WorkArea.Height-30;WindowStartupLocation=WindowStartupLocation.CenterOwner;
        // For a 4000×3000 source, a non-lens kind gives 760/4000 = 0.19, so the preview is
        // 760×570. Lens Effects uses 480 instead. A 500-pixel source gives 1.52, which is capped
        // at 1, so the preview is never upscaled.
        _scale=Math.Min(1,(kind=="Lens Effects"?480.0:760.0)/Math.Max(source.Width,source.Height));
        // `Math.Max(1, …)` keeps each side at least one pixel. For example, 4000×2 at 0.19 rounds
        // the height to 0, which becomes 1.
        using var image=PixelEngine.ToMagick(source);image.Resize(
            (uint)Math.Max(1,Math.Round(source.Width*_scale)),(uint)Math.Max(1,Math.Round(source.Height*_scale)));
        _preview=PixelEngine.FromMagick(image,source.IsMask);
        // Values are read against the full source dimensions, not the preview's.
        _values=AdvancedFilters.Read(kind,previous,source.Width,source.Height);
        var panel=new Grid { Background=Background };
        panel.RowDefinitions.Add(new RowDefinition());
        panel.RowDefinitions.Add(new RowDefinition{ Height=GridLength.Auto });
        var body=new Grid();body.ColumnDefinitions.Add(new ColumnDefinition { Width=new GridLength(330) });
        body.ColumnDefinitions.Add(new ColumnDefinition());
        body.Children.Add(new ScrollViewer { Content=_fields,VerticalScrollBarVisibility=ScrollBarVisibility.Auto });
        var preview=new DockPanel
        {
            Background=(System.Windows.Media.Brush)FindResource("ControlBrush"),
            Margin=new Thickness(0,18,18,0)
        };
        DockPanel.SetDock(_status,Dock.Bottom);preview.Children.Add(_status);preview.Children.Add(_image);
        Grid.SetColumn(preview,1);body.Children.Add(preview);
        panel.Children.Add(body);
        var actions=new DockPanel { Margin=new Thickness(8) };Grid.SetRow(actions,1);
        var right=new StackPanel
        { Orientation=Orientation.Horizontal,HorizontalAlignment=HorizontalAlignment.Right };
        var cancel=new Button { Content="取消",IsCancel=true,MinWidth=90,Margin=new Thickness(4),Padding=new Thickness(16,9,16,9) };
        var apply=new Button { Content="应用",IsDefault=true,MinWidth=90,Margin=new Thickness(4),Padding=new Thickness(16,9,16,9) };
        apply.Style=(Style)FindResource("PrimaryButton");
        // The record is captured before `DialogResult` closes the window, so `Adjustment` reflects
        // the last edit.
        apply.Click+=(_,_)=>{ Adjustment=Capture();DialogResult=true; };
        right.Children.Add(cancel);right.Children.Add(apply);DockPanel.SetDock(right,Dock.Right);
        actions.Children.Add(right);
        // The layer checkbox appears only when `forceLayer` is set, and then it is checked and
        // locked. Otherwise it is collapsed and unchecked, which overrides its initializer, so
        // `AsLayer` is false.
        _asLayer.IsEnabled=!forceLayer;_asLayer.IsChecked=forceLayer;_asLayer.Visibility=forceLayer?Visibility.Visible:Visibility.Collapsed;
        actions.Children.Add(_asLayer);
        actions.Children.Add(_compare);panel.Children.Add(actions);Content=panel;
        _compare.Click+=(_,_)=>UpdateImage();
        if(kind=="Curves")BuildCurves();else if(kind=="Gradient Map")BuildGradient();else BuildParameters(
            source.Width,source.Height);
        // The first render is queued on `Loaded`. The queue is disposed when the window closes.
        UpdateImage();Loaded+=(_,_)=>QueuePreview();Closed+=(_,_)=>_previews.Dispose();
    }

    private System.Text.Json.JsonElement Capture()=>
        _custom==null?AdvancedFilters.Record(_kind,_values,_previous):System.Text.Json.JsonSerializer.SerializeToElement(_custom);
    /// <summary>
    /// With "view original" checked, the unrendered preview is shown even after a render has
    /// finished.
    /// </summary>
    private void UpdateImage()=>_image.Source=ProjectStore.Bitmap(_compare.IsChecked==true?_preview:_result??_preview);
    private void QueuePreview()
    {
        // The record is captured on the UI thread before `Task.Run`, so the background render
        // works from this snapshot and not from `_values` or `_custom` while they are being
        // edited.
        var record=Capture();_status.Text="正在更新预览…";
        _previews.Submit(()=>Task.Run(()=>_renderer(_preview,record,_scale)),(result,current)=>
        {
            // Every delivered result is displayed, but the status text is reset only when the
            // queue reports the result as current.
            _result=result;UpdateImage();if(current)_status.Text=_kind is "Rim Light" or "Volumetric Light" ?"基于主体蒙版的光照 · 可调光色和方向 · 支持撤销":"拖动参数预览 · 原始尺寸应用 · 支持撤销";
        },error=>_status.Text="预览失败："+error.Message);
    }

    /// <summary>
    /// Builds one row per parameter. `w` and `h` are the source dimensions.
    /// </summary>
    private void BuildParameters(int w,int h)
    {
        _fields.Children.Add(new TextBlock{ Text="光线与质感",FontSize=23,FontWeight=FontWeights.SemiBold,
            Margin=new Thickness(0,0,0,18)});
        foreach(var p in AdvancedFilters.Parameters(_kind,w,h))
        {
            var row=new StackPanel{ Margin=new Thickness(0,0,0,15)};row.Children.Add(new TextBlock
            {
                Text=p.Label,Margin=new Thickness(0,0,0,7)
            });
            // A choice parameter becomes a combo box whose selected index is written back into
            // `_values`.
            if(p.Choices is { } choices)
            {
                var choice=new ComboBox { ItemsSource=choices.Select(AdvancedWindowTheme.Label).ToArray(),
                    SelectedIndex=(int)_values[p.Key]};choice.SelectionChanged+=(_,_)=>{
                    _values[p.Key]=choice.SelectedIndex;
                    // Changing the lens effect changes which parameter rows are shown.
                    if(p.Key=="lens.effect")UpdateLensFields();
                    QueuePreview();};
                row.Children.Add(choice);
            }
            else
            {
                var line=new DockPanel();var number=new TextBox
                {
                    Width=67,
                    Text=_values[p.Key].ToString("0.##",CultureInfo.InvariantCulture),
                    Margin=new Thickness(10,0,0,0)
                };
                DockPanel.SetDock(number,Dock.Right);line.Children.Add(number);
                var slider=new Slider { Minimum=p.Min,Maximum=p.Max,Value=_values[p.Key],VerticalAlignment=VerticalAlignment.Center};
                // `syncing` stops the text update made here from being parsed again by
                // `TextChanged` and fed back into the slider.
                bool syncing=false;slider.ValueChanged+=(_,_)=>{_values[p.Key]=slider.Value;syncing=true;number.Text=
                    slider.Value.ToString("0.##",CultureInfo.InvariantCulture);syncing=false;QueuePreview();};
                // On focus loss or Enter, out-of-range input is clamped. With a range of 0–100,
                // typing 150 sets the slider to 100, and the slider then rewrites the text to
                // "100".
                void Commit()
                {if(double.TryParse(number.Text,System.Globalization.NumberStyles.Float,CultureInfo.InvariantCulture,out var v)
                    && double.IsFinite(v))slider.Value=Math.Clamp(v,p.Min,p.Max);}
                    // While typing, only finite in-range numbers move the slider, so partial input
                    // does not make it jump. Out-of-range text waits for `Commit`.
                    number.TextChanged+=(_,_)=>
                        { if(!syncing&&double.TryParse(number.Text,System.Globalization.NumberStyles.Float,CultureInfo.InvariantCulture,out var v)
                        &&double.IsFinite(v)&&v>=p.Min&&v<=p.Max)slider.Value=v; };
                number.LostFocus+=(_,_)=>Commit();
                number.KeyDown+=(_,e)=>
                    { if(e.Key!=System.Windows.Input.Key.Enter)return; Commit();e.Handled=true; };
                line.Children.Add(slider);row.Children.Add(line);
            }
            // Rows are recorded for every kind, but `UpdateLensFields` returns early unless the
            // kind is Lens Effects.
            _fields.Children.Add(row);_lensFields.Add((row,p.Key));
        }
        UpdateLensFields();
    }
    private void UpdateLensFields()
    {
        // The stored index selects the effect name. For example, 1 gives "star".
        if(_kind!="Lens Effects")return;var effect=new[]{"flare","star","mist","prism",
            "bokeh"}[(int)_values["lens.effect"]];
        foreach(var (field,key) in _lensFields)
        {
            // `&&` binds tighter than `||`, so `lens.threshold` shows only for flare or star. With
            // "mist" selected, keys starting with "lens.mist" and the effect selector stay
            // visible, and the threshold row is hidden.
            bool visible=key=="lens.effect" || key.StartsWith("lens."+effect) || key=="lens.threshold"
                &&effect is "flare" or "star";
            field.Visibility=visible?Visibility.Visible:Visibility.Collapsed;
        }
    }

    /// <summary>
    /// The previous adjustment is deep-copied through its raw JSON text, or a default adjustment
    /// for this kind is built from an empty value set. `kind` is then overwritten with the editor's
    /// kind.
    /// </summary>
    private void CustomRoot()
    {
        _custom=_previous.HasValue?System.Text.Json.Nodes.JsonNode.Parse(
            _previous.Value.GetRawText())!.AsObject():System.Text.Json.Nodes.JsonNode.Parse(
                PixelEngine.Adjustment(_kind,new Dictionary<string,double>()).GetRawText())!.AsObject();
        _custom["kind"]=_kind;
    }
    private void BuildCurves()
    {
        CustomRoot();
        // `channel` is the combo index: 0 is RGB, and 1–3 are red, green and blue. `selected` is
        // the index of the highlighted point, or -1 for none.
        var channels=_custom!["curves"]!["channels"]!.AsArray();int channel=0,selected=-1;bool dragging=false;
        _fields.Children.Add(new TextBlock
        { Text="精细控制每一段明暗",FontSize=20,Margin=new Thickness(0,0,0,16)});
        var choice=new ComboBox
        {
            ItemsSource=new[]{"RGB · 总曲线","红色通道","绿色通道","蓝色通道"},
            SelectedIndex=0,Margin=new Thickness(0,0,0,18)
        };_fields.Children.Add(choice);
        var graph=new Canvas { Width=280,Height=280,Background=(System.Windows.Media.Brush)FindResource("ControlBrush"),ClipToBounds=true,Focusable=true};
        _fields.Children.Add(graph);var xy=new TextBlock { Margin=new Thickness(0,12,0,12) };_fields.Children.Add(xy);
        // Points are re-read from the JSON each time, so `_custom` stays the single source of
        // truth for the curve.
        List<System.Windows.Point> Points()=>[.. channels[channel]!.AsArray().Select(point=>
            new System.Windows.Point((double)point!["x"]!,(double)point["y"]!))];
        // Replacing the channel's array, then redrawing and queueing a preview, keeps the graph
        // and the preview in step after each change.
        void Save(List<System.Windows.Point> points)
    { channels[channel]=System.Text.Json.JsonSerializer.SerializeToNode(points.Select(p=>new { x=p.X,y=p.Y }));Draw();QueuePreview(); }
        void Draw()
        {
            graph.Children.Clear();for(int i=0;i<=4;i++)
            {
                graph.Children.Add(new System.Windows.Shapes.Line
                {
                    X1=i*280.0/4,X2=i*280.0/4,Y2=280,Stroke=Brushes.LightGray
                });
                graph.Children.Add(new System.Windows.Shapes.Line
                {
                    Y1=i*280.0/4,Y2=i*280.0/4,X2=280,Stroke=Brushes.LightGray
                });
            }
            // Curve values 0–255 map onto the 280-pixel canvas with Y flipped. The point (128,
            // 128) is drawn at about (140.5, 139.5).
            var points=Points();var line=new System.Windows.Shapes.Polyline
            {
                Stroke=
                new SolidColorBrush(System.Windows.Media.Color.FromRgb(22,126,111)),
                StrokeThickness=2
            };foreach(var p in points)line.Points.Add(new System.Windows.Point(p.X/255*280,280-p.Y/255*280));
            graph.Children.Add(line);for(int i=0;i<points.Count;i++)
            {
                var dot=new System.Windows.Shapes.Ellipse
                {
                    Width=9,Height=9,Fill=i==selected?
                Brushes.Orange:line.Stroke
                };Canvas.SetLeft(dot,points[i].X/255*280-4.5);Canvas.SetTop(dot,280-points[i].Y/255*280-4.5);graph.Children.Add(dot);
            }
            // The input and output readout is shown only while a valid point is selected.
            xy.Text=selected<0||selected>=points.Count?"单击添加点 · 拖动调整 · 右键删除点":
                $"输入 {points[selected].X:0}　输出 {points[selected].Y:0}";
        }
        // Inverts the drawing transform and clamps the result to 0–255, so a drag outside the
        // canvas pins the point to the nearest edge.
        System.Windows.Point Pos(System.Windows.Input.MouseEventArgs e){var p=e.GetPosition(graph);return new System.Windows.Point(
            Math.Clamp(p.X/280*255,0,255),Math.Clamp((280-p.Y)/280*255,0,255));}
        // A point within 12 curve units of the click is selected. If none is hit, a new point is
        // added only when there are fewer than 16 points and its input lies strictly between 1 and
        // 254, which keeps it clear of the endpoints. The list is then re-sorted.
        graph.MouseLeftButtonDown+=(_,e)=>{var p=Pos(e);var points=Points();
            selected=points.FindIndex(q=>(q-p).Length<12);if(selected<0&&points.Count<16&&p.X>1&&p.X<254)
            {points.Add(p);points=
                    [.. points.OrderBy(q=>q.X)];selected=points.IndexOf(p);Save(points);}
            // The mouse is captured on every left click, so a drag keeps updating outside the
            // canvas until the button is released.
            dragging=selected>=0;graph.CaptureMouse();Draw();};
        // The first and last points are pinned to input 0 and 255. An inner point stays at least
        // 0.1 away from each neighbour when there is room, and otherwise keeps its input, so the
        // list stays sorted by X.
        graph.MouseMove+=(_,e)=>{if(!dragging)return;var points=Points();var p=Pos(e);p.X=selected==0?0:
            selected==points.Count-1?255:points[selected-1].X+.1>points[selected+1].X-.1?points[selected].X:
            Math.Clamp(p.X,points[selected-1].X+.1,points[selected+1].X-.1);
            // Output (Y) is limited only by the 0–255 clamp. Each move saves and re-renders.
            points[selected]=p;Save(points);};
        graph.MouseLeftButtonUp+=(_,_)=>{dragging=false;graph.ReleaseMouseCapture();};
        // Only inner points can be removed. The endpoints at inputs 0 and 255 always stay.
        graph.MouseRightButtonDown+=(_,e)=>{var points=Points();
            int index=points.FindIndex(q=>(q-Pos(e)).Length<12);
            if(index>0&&index<points.Count-1){points.RemoveAt(index);selected=-1;Save(points);}};
        // Switching channel only clears the selection and redraws. Nothing changes, so no preview
        // is queued.
        choice.SelectionChanged+=(_,_)=>{channel=choice.SelectedIndex;selected=-1;Draw();};
        var reset=new Button { Content="重置当前通道",Margin=new Thickness(0,12,0,0) };
        // Resets the current channel to the identity line from (0, 0) to (255, 255).
        reset.Click+=(_,_)=>{selected=-1;Save([new(0,0),new(255,255)]);};
        _fields.Children.Add(reset);Draw();
    }
    private void BuildGradient()
    {
        // If the settings are missing, defaults of black shadows, white highlights and no reversal
        // are added.
        CustomRoot();_custom!["gradientMapSettings"]??=System.Text.Json.JsonSerializer.SerializeToNode(
            new { shadows=new{red=.0,green=.0,blue=.0},highlights=new{red=1.0,green=1.0,blue=1.0},reversed=false });
        var settings=_custom["gradientMapSettings"]!;
        _fields.Children.Add(new TextBlock
        { Text="以颜色重新塑造明暗",FontSize=20,Margin=new Thickness(0,0,0,24)});
        // Channels are stored as fractions from 0 to 1 and scaled by 255. For example, 0.5 becomes
        // 127.5 before `PixelEngine.Byte`.
        Color Color(string key)=>System.Windows.Media.Color.FromRgb(PixelEngine.Byte((double)settings[key]!["red"]!*255),
            PixelEngine.Byte((double)settings[key]!["green"]!*255),PixelEngine.Byte((double)settings[key]!["blue"]!*255));
        var ramp=new Border { Height=54,CornerRadius=new CornerRadius(6),Margin=new Thickness(0,0,0,24) };
        void Ramp(){ramp.Background=new LinearGradientBrush(Color("shadows"),Color("highlights"),0);}
        _fields.Children.Add(ramp);foreach(string key in new[]{"shadows","highlights"})
        {
            var pick=new Button { Content=key=="shadows"?"阴影颜色…":"高光颜色…",Margin=new Thickness(0,0,0,14) };
            // Cancelling the dialog leaves the colour unchanged. A chosen colour is stored as
            // fractions, so byte 255 becomes 1.0.
            pick.Click+=(_,_)=>
            {var current=Color(key);using var dialog=new System.Windows.Forms.ColorDialog { Color=System.Drawing.Color.FromArgb(current.R,
current.G,current.B),FullOpen=true};if(dialog.ShowDialog()!=System.Windows.Forms.DialogResult.OK)return;
                settings[key]=System.Text.Json.JsonSerializer.SerializeToNode(new { red=dialog.Color.R/255.0,
                    green=dialog.Color.G/255.0,blue=dialog.Color.B/255.0});Ramp();QueuePreview();};
            _fields.Children.Add(pick);
        }
        // A missing or null `reversed` value shows as unchecked.
        var reverse=new CheckBox { Content="反转渐变",IsChecked=(bool?)settings["reversed"] ?? false };
        reverse.Click+=(_,_)=>{settings["reversed"]=reverse.IsChecked==true;QueuePreview();};
        _fields.Children.Add(reverse);Ramp();
    }
}
