/*
 * Part of the main window that runs layer-level edits: subject lighting, shape styling,
 * four-corner perspective warps, animation timeline editing and GIF export, high-bit-depth develop
 * and export, and advanced adjustments. Most handlers follow one pattern: check `_busy` and the
 * selected layer, show a modal editor, do the heavy pixel work in `Task.Run`, then call
 * `_session.BeginEdit` before changing `Document`, and finish with `RefreshAll`. Errors go to
 * `ShowError`. Where a handler sets `_busy`, its `finally` block clears it again so a failed edit
 * does not lock out later ones.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Color = System.Windows.Media.Color;
using Compositor.Core;
using Compositor.Core.Effects;
using Microsoft.Win32;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls.Primitives;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using MediaBrush = System.Windows.Media.Brush;
using MediaBrushes = System.Windows.Media.Brushes;
using MediaColor = System.Windows.Media.Color;
using MediaColors = System.Windows.Media.Colors;
using MediaPenLineCap = System.Windows.Media.PenLineCap;
using Colors = System.Windows.Media.Colors;
using MediaSelectionMode = Compositor.Core.SelectionMode;

namespace Compositor.Windows;

public partial class MainWindow : System.Windows.Window
{
    private bool _dragging,_panning,_gestureEdit;
    private System.Windows.Point _start,_last,_panStart;
    private double _panX,_panY;
    private LayerTransformRecord _startTransform;
    private Rect? _draft;
    private System.Windows.Media.Geometry _oldSelection;
    private LoadedAsset _strokeAsset,_strokeSource;byte[] _healCoverage;WarpStroke _warpStroke;
    private Guid? _strokeLayerId;
    private System.Windows.Point? _cloneSource;
    private Vector _cloneOffset;
    private System.Windows.Point _layerDragStart;
    private ProjectDocument _copied;
    private bool _homeVisible;
    private bool _updatingColor;
    private bool _updatingPanels;
    private bool _quickDragging,_quickHistoryStarted;
    private bool _cropLinked=true;
    private int _channelIndex;
    private bool? _compactPhotoLayout;
    private System.Windows.Controls.Image _activeFilmThumbnail,_activeSidebarThumbnail;
    private bool _photoEditing,_updatingPhotoSliders,_photoDragging,_photoHistoryStarted;
    private bool? _photoHeaderMode;
    private bool _focusMode;
    private WindowState _beforeFocus;
    private bool _refreshing;
    /// <summary>
    /// `_busy` stops a second long-running edit or export from starting while one is awaiting a
    /// dialog or a background task; each shown handler that sets it clears it in `finally`.
    /// </summary>
    private bool _opacityDragging;private bool _busy;
    private readonly CloudAccountState _cloudAccountState;
    private RenderedImage _rendered;
    private bool _showRulers,_showGrid,_snapGrid,_snapLayers=true;
    private Button _foregroundButton,_backgroundButton;
    private int _renderVersion;
    private bool _rendering;

    private async void ApplySubjectLight(string kind)
    {
        // The layer must be a non-group layer that has a pixel asset, because the lighting works
        // on that asset's pixels.
        if(_busy||!CanEditLayer||SelectedLayer is not {} layer||layer.Group||!Document.Assets.TryGetValue(layer.Id,out var source))return;
        _busy=true;
        try{
            StatusLabel.Text="正在准备主体光照蒙版…";
            LoadedAsset mask;
            // The mask comes from one of three sources, in order: the layer's existing mask, else
            // the asset's own alpha, else automatic subject detection.
            if(Document.Masks.ContainsKey(layer.Id)){
                var values=new byte[source.Width*source.Height];
                var pixelToDocument=PixelEngine.PixelToDocument(layer.Transform,source.Width,source.Height);
                // The mask is resampled onto the source pixel grid at pixel centres. For a 100×50
                // source, pixel (3,2) is sampled at document point (3.5,2.5) and stored at index
                // 2*100+3=203; coverage 0..1 is scaled to a byte.
                for(var y=0;y<source.Height;y++)for(var x=0;x<source.Width;x++){
                    var p=pixelToDocument.Transform(new System.Windows.Point(x+0.5,y+0.5));
                    values[y*source.Width+x]=PixelEngine.Byte(CompositorRenderer.MaskCoverage(Document,layer,p.X,p.Y)*255);
                }
                mask=PixelEngine.Asset(source.Width,source.Height,values,true);
            }else if(Enumerable.Range(0,source.Width*source.Height).Any(i=>source.Pixels[i*4+3]<250)){
                mask=PixelEngine.Asset(source.Width,source.Height,
                    Enumerable.Range(0,source.Width*source.Height)
                        .Select(i=>source.Pixels[i*4+3]).ToArray(),true);
            }else{
                mask=await Task.Run(()=>SubjectSegmentation.Detect(source,default));
            }
            // The callback lets the dialog preview the lighting at its own scale, while the final
            // pass below runs at scale 1 on the full source.
            var window=new AdvancedEditorWindow(source,kind,null,false,(image,record,scale)=>
                SubjectLighting.Apply(image,mask,kind,record,scale)){Owner=this};
            if(window.ShowDialog()!=true)return;
            var next=await Task.Run(()=>
                SubjectLighting.Apply(source,mask,kind,window.Adjustment,1));
            // `BeginEdit` runs before the asset is replaced so the undo step can capture the
            // previous state.
            _session.BeginEdit(kind);
            Document.Assets[layer.Id]=BlendSelection(source,next,layer);
            layer.Shape=null;layer.Text=null;RefreshAll();
        }catch(Exception x){ShowError(x);}finally{_busy=false;}
    }

    private void EditShapeStyle()
    {
        if(_busy||!CanEditLayer||SelectedLayer?.Shape is not {} original)return;
        var layer=SelectedLayer;
        // A JSON round-trip yields a separate `ShapeRecord`, so the dialog's values touch nothing
        // until `Change` assigns the copy; cancelling leaves the shape as it was.
        var copy=JsonSerializer.Deserialize<ShapeRecord>(JsonSerializer.Serialize(original,ProjectStore.JsonOptions),ProjectStore.JsonOptions);
        var panel=new StackPanel{Margin=new System.Windows.Thickness(20)};
        var window=Dialog("形状样式",panel,390);Caption("",false);
        var radius=Field("圆角半径 / px",original.CornerRadius);
        var smooth=new System.Windows.Controls.CheckBox{Content="平滑圆角（60%）",IsChecked=original.Smoothing==true,Margin=new System.Windows.Thickness(0,0,0,14)};
        panel.Children.Add(smooth);
        // One field serves both shape kinds: lines edit `LineWidth` (default 4), while other
        // shapes edit the inner `StrokeWidth` (default 0).
        var width=Field(original.Kind=="Line"?"线宽 / px":"内描边宽度 / px",
            original.Kind=="Line"?(original.LineWidth??4):(original.StrokeWidth??0));
        System.Windows.Controls.ComboBox style=null,cap=null;
        if(original.Kind=="Line")
        {
            style=new(){ItemsSource=new[]{"Solid","Dashed","Long Dash","Dotted"},SelectedItem=original.LineStyle??"Solid",Margin=new System.Windows.Thickness(0,0,0,12)};
            cap=new(){ItemsSource=new[]{"Square","Round"},SelectedItem=original.LineCap??"Round",Margin=new System.Windows.Thickness(0,0,0,12)};
            panel.Children.Add(style);panel.Children.Add(cap);
        }
        else Caption("",true);
        AddDialogButtons(panel,window,()=>true);
        if(window.ShowDialog()!=true)return;
        // Each value is read with a fallback and bounds, for example corner radius within 0–15000
        // and line width within 0.1–5000.
        copy.CornerRadius=Read(radius,original.CornerRadius,0,15000);
        copy.Smoothing=smooth.IsChecked==true;
        if(original.Kind=="Line")
        {
            copy.LineWidth=Read(width,original.LineWidth??4,.1,5000);
            copy.LineStyle=(string)style.SelectedItem;copy.LineCap=(string)cap.SelectedItem;
        }
        else
        {
            var stroke=Read(width,0,0,5000);
            // A non-positive stroke width is stored as null rather than 0.
            copy.StrokeWidth=stroke<=0?null:stroke;
        }
        Change("形状样式",()=>{layer.Shape=copy;RedrawShape(layer);StatusLabel.Text="已更新形状样式";});

        // Hint captions are drawn at 65% opacity.
        void Caption(string text,bool hint)=>panel.Children.Add(new TextBlock{Text=text,TextWrapping=TextWrapping.Wrap,Opacity=hint?.65:1,Margin=new System.Windows.Thickness(0,0,0,8)});
        System.Windows.Controls.TextBox Field(string label,double value)
        {
            panel.Children.Add(new TextBlock{Text=label,Margin=new System.Windows.Thickness(0,0,0,4)});
            // Invariant culture keeps '.' as the decimal separator in the box, whatever the system
            // locale.
            var box=new System.Windows.Controls.TextBox{Text=value.ToString(System.Globalization.CultureInfo.InvariantCulture),Margin=new System.Windows.Thickness(0,0,0,12)};
            panel.Children.Add(box);return box;
        }
    }

    private async void DistortLayer()
    {
        if(_busy||!CanEditLayer||SelectedLayer is not {} layer||layer.Group||!Document.Assets.TryGetValue(layer.Id,out var source))return;
        _busy=true;
        try{
            var window=new PerspectiveWindow(source){Owner=this};
            if(window.ShowDialog()!=true)return;
            // The warp runs off the UI thread using the corner positions chosen in the dialog.
            var result=await Task.Run(()=>PerspectiveTransform.Warp(source,window.Corners));
            LoadedAsset maskResult=null;
            // A null `MaskLinked` counts as linked; only an explicit false leaves the mask
            // untouched.
            if(layer.MaskLinked!=false&&Document.Masks.TryGetValue(layer.Id,out var sourceMask))
            {
                var oldMask=new byte[source.Width*source.Height];
                var pixelToDocument=PixelEngine.PixelToDocument(layer.Transform,source.Width,source.Height);
                // The mask is first brought into the layer's pixel grid so the same corner warp
                // can be applied to it. Each source pixel centre is mapped to document space and
                // then into the mask's own unit square.
                for(var y=0;y<source.Height;y++)for(var x=0;x<source.Width;x++)
                {
                    var p=pixelToDocument.Transform(new System.Windows.Point(x+.5,y+.5));
                    var (u,v)=CompositorRenderer.Map(layer.MaskPlacement??layer.Transform,p.X,p.Y);
                    // Nearest-neighbour lookup; points outside [0,1) stay 0. For u=0.5, v=0.25 on
                    // a 200×100 mask with stride 200, the index is 25*200+100=5100.
                    if(u>=0&&u<1&&v>=0&&v<1)oldMask[y*source.Width+x]=sourceMask.Pixels[(int)(v*sourceMask.Height)*sourceMask.Stride+(int)(u*sourceMask.Width)];
                }
                maskResult=(await Task.Run(()=>PerspectiveTransform.Warp(PixelEngine.Asset(source.Width,source.Height,oldMask,true),window.Corners))).Asset;
            }
            _session.BeginEdit("四角透视变形");
            // The placement is recomputed from the warp result, because the warped asset can
            // differ in size and position from the source.
            layer.Transform=PerspectiveTransform.Placement(layer.Transform,source,result);
            Document.Assets[layer.Id]=result.Asset;layer.Shape=null;layer.Text=null;
            // The mask was warped in layer pixel space, so its placement is set from the layer's
            // new transform to keep the two aligned.
            if(maskResult!=null){Document.Masks[layer.Id]=maskResult;layer.MaskPlacement=CloneTransform(layer.Transform);}
            RefreshAll();
        }catch(Exception x){ShowError(x);}finally{_busy=false;}
    }

    private void EditAnimation()
    {
        if(_busy||!CanEditLayer||SelectedLayer?.Gif==null)return;
        try{
            var layer=SelectedLayer;
            // The timeline window works on its own document; only the layer's `Gif` record, its
            // asset and the supplements are copied back.
            var window=new GifTimelineWindow(Document,layer.Id){Owner=this};
            if(window.ShowDialog()!=true)return;
            _session.BeginEdit("编辑动画时间轴");
            var document=window.EditedDocument;
            // `First` throws if the edited document no longer contains the layer, and `ShowError`
            // reports it.
            var edited=document.Manifest.Layers.First(l=>l.Id==layer.Id);
            layer.Gif=edited.Gif;
            Document.Assets[layer.Id]=document.Assets[layer.Id];
            // Supplements from the edited document overwrite entries with the same key; other
            // existing entries are kept.
            foreach(var supplement in document.Supplements)
                Document.Supplements[supplement.Key]=supplement.Value;
            RefreshAll();
        }catch(Exception x){ShowError(x);}
    }

    private async void ExportAnimation()
    {
        if(_busy||SelectedLayer?.Gif==null)return;
        var dialog=new SaveFileDialog{Filter="GIF 动画|*.gif",FileName=_session.Title+".gif"};
        if(dialog.ShowDialog(this)!=true)return;
        _busy=true;using var cts=new CancellationTokenSource();
        ProgressBar progress;
        var panel=new StackPanel();
        panel.Children.Add(new TextBlock{Text="正在合成动画帧…",Margin=new System.Windows.Thickness(20,20,20,0)});
        panel.Children.Add(progress=new ProgressBar{Minimum=0,Maximum=100,Height=10,Margin=new System.Windows.Thickness(20)});
        var cancel=new System.Windows.Controls.Button{Content="取消导出",Margin=new System.Windows.Thickness(20,0,20,20)};panel.Children.Add(cancel);
        // The cancel button and closing the dialog both cancel the token, which ends the export as
        // an `OperationCanceledException`.
        var window=Dialog("导出 GIF",panel,360);cancel.Click+=(_,_)=>cts.Cancel();
        window.Closing+=(_,_)=>cts.Cancel();
        // `Show` is used instead of `ShowDialog` so the method can go on to await the export while
        // the progress window stays open.
        window.Show();
        try{
            await GifAnimation.Export(Document,SelectedLayer.Id,dialog.FileName,cts.Token,
                new Progress<double>(v=>progress.Value=Math.Round(v*100)));
            StatusLabel.Text="已导出动画："+System.IO.Path.GetFileName(dialog.FileName);
        }catch(OperationCanceledException){StatusLabel.Text="动画导出已取消";}
        catch(Exception x){ShowError(x);}finally{window.Close();_busy=false;}
    }

    private async void DevelopHighDepth()
    {
        if(_busy||!CanEditLayer||SelectedLayer is not {} layer)return;
        try{
            var source=Document.Assets[layer.Id];
            // When the asset carries no original encoding, `HighDepthCodec.Original` supplies the
            // source instead.
            if(source.OriginalEncoding==null)source=HighDepthCodec.Original(Document,layer);
            _busy=true;
            // The preview works on a reduced copy; the accepted settings are developed from the full source.
            var develop=new HighDepthDevelop{source=source,ev=0,power=1};
            develop.previewSource=await Task.Run(develop.PreparePreview);
            var window=new LivePreviewWindow("高位深显影",develop.previewSource){Owner=this};
            // The window is handed to the develop helper before any slider is added, so the setter
            // callbacks can update the preview.
            develop.window=window;
            // Exposure ranges over ±16 EV from 0, and gamma over 0.1–5 from 1.
            window.AddNumber("曝光 / EV",-16,16,develop.ev,develop.SetExposure);
            window.AddNumber("Gamma",0.1,5,develop.power,develop.SetGamma);
            // One initial refresh shows the preview before the user moves a slider.
            develop.Refresh();
            if(window.ShowDialog()!=true)return;
            var developed=await Task.Run(develop.Develop);
            _session.BeginEdit("高位深显影");
            Document.Assets[layer.Id]=developed;RefreshAll();
        }catch(Exception x){ShowError(x);}finally{_busy=false;}
    }

    private void ExportHighDepth()
    {
        if(SelectedLayer is not {} layer)return;
        try{
            var source=Document.Assets[layer.Id];
            if(source.OriginalEncoding==null)source=HighDepthCodec.Original(Document,layer);
            var dialog=new SaveFileDialog{
                Title="导出高位深图层源数据",
                Filter="16 位 PNG|*.png|OpenEXR 浮点图像|*.exr|16 位 TIFF|*.tiff",
                FileName=layer.Name};
            if(dialog.ShowDialog(this)!=true)return;
            // The encoder is chosen by the lower-cased extension of the chosen name, so
            // "Photo.EXR" is passed as ".exr".
            var extension=Path.GetExtension(dialog.FileName).ToLowerInvariant();
            File.WriteAllBytes(dialog.FileName,HighDepthCodec.Encode(source,extension));
            StatusLabel.Text="已导出高位深图层源数据";
        }catch(Exception x){ShowError(x);}
    }

    private async void EditAdvanced(string kind,bool addLayer=false,bool editLayer=false)
    {
        if(_busy)return;var layer=SelectedLayer;
        try{
            JsonElement? existing=null;
            // In mask-target mode the adjustment reads and writes the layer's mask instead of its
            // pixels.
            var assets=_session.MaskTarget?Document.Masks:Document.Assets;LoadedAsset source;
            if(editLayer||addLayer)
            {
                // For adjustment layers the editor previews against a render of the composite, not
                // against one layer's pixels.
                var context=Document.Snapshot();
                if(editLayer&&layer!=null)
                {
                    existing=layer.Extra["adjustment"];
                    // When an existing adjustment layer is edited, it and every layer after it in
                    // the manifest are cut from the snapshot, so only the layers before it are
                    // rendered. With [A,B,C,D] and C at index 2, two entries are removed and A,B
                    // are rendered.
                    var removeFrom=context.Manifest.Layers.FindIndex(l=>l.Id==layer.Id);
                    context.Manifest.Layers.RemoveRange(removeFrom,context.Manifest.Layers.Count-removeFrom);
                }
                // The larger canvas side is passed to the renderer, for example 4000 for a
                // 4000×3000 document.
                var backdrop=CompositorRenderer.Render(context,Math.Max(Document.Manifest.Width,Document.Manifest.Height));
                source=PixelEngine.Asset(backdrop.Width,backdrop.Height,backdrop.Pixels,false);
            }
            else if(layer==null||!CanEditLayer||!assets.TryGetValue(layer.Id,out source))return;
            _busy=true;
            var window=new AdvancedEditorWindow(source,kind,existing,editLayer||addLayer,null){Owner=this};
            if(_session.MaskTarget)window.Title+=" · 蒙版";
            if(window.ShowDialog()!=true)return;
            var record=window.Adjustment;
            if(editLayer)
            {
                _session.BeginEdit("编辑 "+UiText(kind));
                layer.Extra["adjustment"]=record;
            }
            else if(window.AsLayer)
            {
                _session.BeginEdit("添加 "+UiText(kind));
                // The new adjustment layer goes inside the selected group, or beside the selected
                // layer under the same parent, and is sized to the whole document.
                var adjustment=new ProjectLayerRecord{Id=Guid.NewGuid(),Name=UiText(kind),
                    ParentId=layer?.Group==true?layer.Id:layer?.ParentId,
                    Transform=new LayerTransformRecord{Size=new SizeValue(Document.Manifest.Width,Document.Manifest.Height)},
                    Extra=new(){["adjustment"]=record}};
                // It is inserted just after the selected layer, or appended when nothing is
                // selected.
                var insert=layer==null?Document.Manifest.Layers.Count:Document.Manifest.Layers.IndexOf(layer)+1;
                Document.Manifest.Layers.Insert(insert,adjustment);SelectLayer(adjustment.Id);
            }
            else
            {
                StatusLabel.Text="正在按原始尺寸应用…";
                // Applying at scale 1 on the full source gives the result at its original size;
                // `BlendSelection` then merges it with the layer.
                var next=await Task.Run(()=>PixelEngine.ApplyAdjustment(source,record,1));
                _session.BeginEdit(kind);
                assets[layer.Id]=BlendSelection(source,next,layer);
                // A mask edit keeps the layer's `Shape` and `Text`; only a change to the pixel
                // asset drops them.
                if(!_session.MaskTarget){layer.Shape=null;layer.Text=null;}
            }
            RefreshAll();
        }catch(Exception x){ShowError(x);}finally{_busy=false;}
    }
}
