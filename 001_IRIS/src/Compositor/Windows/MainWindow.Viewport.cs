/*
 * Runs the main window's canvas viewport. It covers the AI edit round trip, zoom and fit-to-view,
 * the overlays drawn over the canvas (grid, guides, selection, draft shapes, lasso and transform
 * box), and the rulers, including dragging new guides out of them. It also sends each left-button
 * press on the canvas to the code for the active tool. `_session.Zoom` is the one scale for all of
 * this: `ScreenScale` multiplies document units into screen pixels, and `DocumentPoint` divides
 * them back. `ApplyZoom` resizes the canvas and then queues `DrawOverlays`, which ends by
 * redrawing the rulers and the navigator.
 */
using Compositor.AI;
using Compositor.Cloud;
using Compositor.Editor;
using Compositor.Rendering;
using Microsoft.Win32;
using System;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Point = System.Windows.Point;
using TextBox = System.Windows.Controls.TextBox;
using Vector = System.Windows.Vector;
using Application = System.Windows.Application;
using Path = System.Windows.Shapes.Path;
using Rectangle = System.Windows.Shapes.Rectangle;
using Color = System.Windows.Media.Color;
using Brushes = System.Windows.Media.Brushes;
using MouseEventHandler = System.Windows.Input.MouseEventHandler;
namespace Compositor.Windows
{
    public partial class MainWindow:Window
    {
        /// <summary>
        /// The `_busy` flag stops a second click from starting another AI edit while one is
        /// running, and the `finally` block clears it on every exit path. The document snapshot,
        /// the selection clone and the session are all captured before the first await, so the work
        /// after it uses the state from the moment of the click.
        /// </summary>
        async void AiEdit_Click(object sender,RoutedEventArgs e)
        {
            if(_busy)return;_busy=true;
            try
            {
                var session=_session;var snapshot=Document.Snapshot();
                var selection=session.Selection?.Clone();
                // Rendering runs off the UI thread, and the mask and overlay are then sized to the
                // rendered image rather than to the document.
                var rendered=await Task.Run(()=>CompositorRenderer.Render(snapshot,2048));
                var source=PixelEngine.Asset(rendered.Width,rendered.Height,rendered.Pixels);
                byte[] mask=null,overlay=null;
                if(selection!=null)
                {
                    // The scale maps document units onto the rendered pixel grid. For example, a
                    // 4000×3000 document rendered at 2048×1536 gives a scale of 0.512 on both
                    // axes, so the white selection lands on the right pixels.
                    var maskAsset=PixelEngine.Draw(source.Width,source.Height,dc=>
                    {dc.PushTransform(new ScaleTransform((double)source.Width/snapshot.Manifest.Width,(double)source.Height/snapshot.Manifest.Height));
                     dc.DrawGeometry(Brushes.White,null,selection);dc.Pop();});
                    mask=new byte[source.Width*source.Height];overlay=new byte[source.Pixels.Length];
                    for(int i=0;i<mask.Length;i++)
                    {
                        // This treats the rendered pixels as 4 bytes each. The mask takes the
                        // alpha of the drawn selection. The overlay is black with inverted alpha,
                        // so it is opaque outside the selection and clear inside it.
                        mask[i]=maskAsset.Pixels[i*4+3];
                        overlay[i*4+3]=(byte)(255-mask[i]);
                    }
                    // An all-zero mask means the selection does not overlap the canvas. The method
                    // then only shows a status message and returns.
                    if(!mask.Any(value=>value>0))
                    {
                        StatusLabel.Text="选区不在画布内，请调整选区后重试。";return;
                    }
                    overlay=AiImageTools.EncodePng(PixelEngine.Asset(source.Width,source.Height,overlay));
                }
                var window=new AiWorkspaceWindow(source,overlay,mask,cloudAccountState:_cloudAccountState){Owner=this};
                // The result is dropped if the dialog was cancelled, produced no result, or the
                // session was replaced while the dialog was open.
                if(window.ShowDialog()!=true||window.Result==null||session!=_session)return;
                var layerId=AiDocumentEdit.Apply(session,window.Result,window.AppliedPrompt);
                SelectLayer(layerId);RefreshAll("AI 结果已加入新图层 · Ctrl+Z 撤销");
            }
            catch(Exception ex){ShowError(ex);}
            finally{_busy=false;}
        }
        /// <summary>
        /// `ScreenScale` is screen pixels per document unit. At a zoom of 0.5, the screen point
        /// (100,40) becomes the document point (200,80).
        /// </summary>
        double ScreenScale=>_session.Zoom;
        Point DocumentPoint(Point screen)=>new(screen.X/ScreenScale,screen.Y/ScreenScale);
        /// <summary>
        /// Fitting is skipped until something is rendered and the viewport is at least 20 pixels
        /// each way. The zoom is the smaller of the width and height ratios after margins and 2
        /// spare pixels, clamped to 0.005–64. For example, a 1000×800 viewport with no margins and
        /// a 2000×1000 document gives min(0.499, 0.798) = 0.499.
        /// </summary>
        void FitCanvas()
        {if(_rendered==null||CanvasScrollViewer.ViewportWidth<20||CanvasScrollViewer.ViewportHeight<20)return;
         var margin=CanvasViewport.Margin;
         _session.Zoom=Math.Clamp(Math.Min(
             (CanvasScrollViewer.ViewportWidth-margin.Left-margin.Right-2)/Document.Manifest.Width,
             (CanvasScrollViewer.ViewportHeight-margin.Top-margin.Bottom-2)/Document.Manifest.Height),
             .005,64);ApplyZoom();}
        void ApplyZoom()
        {
            CanvasViewport.Width=Document.Manifest.Width*_session.Zoom;
            CanvasViewport.Height=Document.Manifest.Height*_session.Zoom;
            CanvasImage.Width=CanvasViewport.Width;CanvasImage.Height=CanvasViewport.Height;
            NavigationZoomLabel.Text=ZoomLabel.Text=_session.Zoom.ToString("P0");
            // From 800% zoom up, nearest-neighbour scaling shows each document pixel as a sharp
            // block.
            RenderOptions.SetBitmapScalingMode(CanvasImage,_session.Zoom>=8?BitmapScalingMode.NearestNeighbor:BitmapScalingMode.HighQuality);
            // The overlays are queued to run after the current handler, not drawn right away.
            Dispatcher.BeginInvoke(DrawOverlays);
        }
        void Fit_Click(object sender,RoutedEventArgs e){_session.FitToView=true;FitCanvas();}
        void ActualPixels_Click(object sender,RoutedEventArgs e){_session.FitToView=false;_session.Zoom=1;ApplyZoom();}
        /// <summary>
        /// Zoom steps are ×1.25 or ÷1.25, within the same 0.005–64 limits as fitting. Any manual
        /// zoom turns off `FitToView`, so resizing no longer refits the canvas.
        /// </summary>
        void ZoomIn_Click(object sender,RoutedEventArgs e){_session.FitToView=false;_session.Zoom=Math.Min(64,_session.Zoom*1.25);ApplyZoom();}
        void ZoomOut_Click(object sender,RoutedEventArgs e){_session.FitToView=false;_session.Zoom=Math.Max(.005,_session.Zoom/1.25);ApplyZoom();}
        void CanvasScrollViewer_SizeChanged(object sender,SizeChangedEventArgs e){if(_session.FitToView)FitCanvas();DrawOverlays();}
        void CanvasScrollViewer_ScrollChanged(object sender,ScrollChangedEventArgs e){DrawRulers();UpdateNavigator();}
        void Canvas_MouseWheel(object sender,MouseWheelEventArgs e)
        {
            // Without Ctrl the event is left unhandled, so the wheel scrolls as usual.
            if(!Keyboard.Modifiers.HasFlag(ModifierKeys.Control))return;if(e.Delta>0)ZoomIn_Click(sender,e);else ZoomOut_Click(sender,e);e.Handled=true;
        }
        /// <summary>
        /// Every call clears the grid, guide and transform layers and rebuilds them from the
        /// current state.
        /// </summary>
        void DrawOverlays()
        {
            if(TransformOverlay is null||!IsLoaded)return;
            UpdateSelectionPath();GridOverlay.Children.Clear();GuideOverlay.Children.Clear();TransformOverlay.Children.Clear();
            double w=Document.Manifest.Width*ScreenScale,h=Document.Manifest.Height*ScreenScale;
            if(_showGrid)
            {double spacing=Math.Max(8,_gridSpacing*ScreenScale);
             for(double x=spacing;x<w;x+=spacing)GridOverlay.Children.Add(Line(x,0,x,h,Color.FromArgb(90,255,255,255)));
             for(double y=spacing;y<h;y+=spacing)GridOverlay.Children.Add(Line(0,y,w,y,Color.FromArgb(90,255,255,255)));}
            if(_showGuides&&Document.Manifest.Guides!=null)foreach(var guide in Document.Manifest.Guides)
            {double position=guide.Position*ScreenScale;
             // A guide whose axis is "vertical" draws a vertical line; any other value draws a
             // horizontal line.
             GuideOverlay.Children.Add(guide.Axis=="vertical"?Line(position,0,position,h,Color.FromRgb(35,210,230)):Line(0,position,w,position,Color.FromRgb(35,210,230)));}
            if(_session.Selection!=null)
            {var selection=_session.Selection.Clone();selection.Transform=new ScaleTransform(ScreenScale,ScreenScale);
                TransformOverlay.Children.Add(new Path{Data=selection,Stroke=Brushes.Black,StrokeThickness=2});
                TransformOverlay.Children.Add(new Path{Data=selection,Stroke=Brushes.White,StrokeThickness=1,
                                                       StrokeDashArray=[4,4]});}
            if(_draft is {} draft)
            {Geometry geom=_tool=="Marquee"&&SelectionKindBox.SelectedItem as string=="Ellipse"
             ?new EllipseGeometry(draft):new RectangleGeometry(draft);
             geom.Transform=new ScaleTransform(ScreenScale,ScreenScale);
             TransformOverlay.Children.Add(new Path{Data=geom,Stroke=Brushes.White,StrokeThickness=1,StrokeDashArray=[4,3]});}
            if(_lasso.Count>1)TransformOverlay.Children.Add(new Polyline{Stroke=Brushes.White,StrokeThickness=1,
             Points=new PointCollection(_lasso.Select(p=>new Point(p.X*ScreenScale,p.Y*ScreenScale)))});
            if(_tool=="Move"&&ShowTransformBox.IsChecked==true&&SelectedLayer is {} selected)
            {var layerTransform=_session.MaskTarget?selected.MaskPlacement??selected.Transform:selected.Transform;
             // The unit square's corners go through the layer's pixel-to-document mapping, then
             // through the zoom, giving the four screen corners in order: top-left, top-right,
             // bottom-right, bottom-left.
             var inverse=PixelEngine.PixelToDocument(layerTransform,1,1);
             var points=new[]{new Point(0,0),new Point(1,0),new Point(1,1),new Point(0,1)}.
                 Select(inverse.Transform).Select(p=>new Point(p.X*ScreenScale,p.Y*ScreenScale)).ToArray();
             TransformOverlay.Children.Add(new Polygon{Points=new PointCollection(points),Stroke=Brushes.White,StrokeThickness=1});
             foreach(var p in points)
             {var handle=new Rectangle{Width=7,Height=7,Fill=Brushes.White,Stroke=Brushes.Black,StrokeThickness=1};
              Canvas.SetLeft(handle,p.X-3.5);Canvas.SetTop(handle,p.Y-3.5);TransformOverlay.Children.Add(handle);}
             // The rotate handle sits 22 screen pixels above the middle of the edge between
             // corners 0 and 1. A stem line joins it to that edge.
             var rotate=new Point((points[0].X+points[1].X)/2,(points[0].Y+points[1].Y)/2-22);
             TransformOverlay.Children.Add(Line(rotate.X,rotate.Y,rotate.X,rotate.Y+22,Colors.White));
             var rotateHandle=new Ellipse{Width=8,Height=8,Stroke=Brushes.White,Fill=Brushes.Black};
             Canvas.SetLeft(rotateHandle,rotate.X-4);Canvas.SetTop(rotateHandle,rotate.Y-4);
             TransformOverlay.Children.Add(rotateHandle);}
            DrawRulers();UpdateNavigator();
        }
        static Line Line(double x1,double y1,double x2,double y2,Color color)=>
            new(){X1=x1,X2=x2,Y1=y1,Y2=y2,Stroke=new SolidColorBrush(color),StrokeThickness=1};
        /// <summary>
        /// Rulers are rebuilt from nothing on each call and draw nothing when hidden or when the
        /// scale is not positive.
        /// </summary>
        void DrawRulers()
        {
            if(HorizontalRuler is null||!IsLoaded)return;HorizontalRuler.Children.Clear();VerticalRuler.Children.Clear();
            if(!_showRulers||ScreenScale<=0)return;
            // The image's top-left corner in scroll-viewer coordinates includes both the scroll
            // position and the margin, so ruler values line up with document units.
            var origin=CanvasImage.TranslatePoint(new Point(0,0),CanvasScrollViewer);
            // This picks a power of ten near 80 screen pixels. At 100% zoom: log10(80) = 1.9,
            // which floors to 1, giving a step of 10.
            double step=Math.Pow(10,Math.Floor(Math.Log10(80/ScreenScale)));
            void Draw(Canvas ruler,double length,double offset,bool horizontal)
            {double start=Math.Floor((-offset/ScreenScale)/step)*step;
             for(double value=start;value*ScreenScale+offset<=length;value+=step)
             {double position=value*ScreenScale+offset;if(position<0)continue;
              var label=new TextBlock{Text=Number(value),FontSize=9,Foreground=Brushes.White};
              if(horizontal){Canvas.SetLeft(label,position+3);Canvas.SetTop(label,1);ruler.Children.Add(Line(position,14,position,22,Colors.Gray));}
              else{label.LayoutTransform=new RotateTransform(-90);Canvas.SetTop(label,position+3);Canvas.SetLeft(label,1);
                   ruler.Children.Add(Line(14,position,22,position,Colors.Gray));}
              ruler.Children.Add(label);
              // Each labelled tick gets four shorter ticks at fifths of the step.
              for(int i=1;i<5;i++)
              {double sub=position+step*ScreenScale*i/5;
               ruler.Children.Add(horizontal?Line(sub,18,sub,22,Color.FromRgb(100,100,100)):Line(18,sub,22,sub,Color.FromRgb(100,100,100)));}}}
            // The local `Draw` function captures `step`, so this widening applies to both rulers.
            // At 100% zoom, 10 × 1 < 40, so labels fall every 50 units.
            if(step*ScreenScale<40)step*=5;
            Draw(HorizontalRuler,HorizontalRuler.ActualWidth,origin.X,true);Draw(VerticalRuler,VerticalRuler.ActualHeight,origin.Y,false);
        }
        /// <summary>
        /// Dragging from a ruler shows a cyan preview line across the canvas. The move and up
        /// handlers are attached for this one gesture and detached on release. Mouse capture keeps
        /// events coming to the ruler while the pointer is over the canvas.
        /// </summary>
        void Ruler_MouseDown(object sender,MouseButtonEventArgs e)
        {
            bool horizontal=sender==HorizontalRuler;var ruler=(Canvas)sender;ruler.CaptureMouse();
            MouseEventHandler move=null;MouseButtonEventHandler up=null;
            move=(_,args)=>{var point=args.GetPosition(CanvasImage);GuideOverlay.Children.Clear();
                GuideOverlay.Children.Add(horizontal?Line(0,point.Y,CanvasViewport.Width,point.Y,Colors.Cyan):
                    Line(point.X,0,point.X,CanvasViewport.Height,Colors.Cyan));};
            up=(_,args)=>{ruler.MouseMove-=move;ruler.MouseLeftButtonUp-=up;ruler.ReleaseMouseCapture();
                // A release outside the document bounds adds no guide. `DrawOverlays` still runs
                // to clear the preview.
                var point=DocumentPoint(args.GetPosition(CanvasImage));if(point.X>=0&&point.Y>=0&&point.X<=Document.Manifest.Width&&point.Y<=Document.Manifest.Height)
                {Change("New Guide",()=>{Document.Manifest.Guides??=[];Document.Manifest.Guides.Add(new GuideRecord{Axis=horizontal?"horizontal":"vertical",
                    Position=horizontal?point.Y:point.X});});}DrawOverlays();};
            ruler.MouseMove+=move;ruler.MouseLeftButtonUp+=up;e.Handled=true;
        }
        void TransformControls_Click(object sender,RoutedEventArgs e){UpdateToolOptions();DrawOverlays();}
        void CanvasImage_MouseLeftButtonDown(object sender,MouseButtonEventArgs e)
        {
            if(_busy)return;
            Keyboard.ClearFocus();
            // `_start` and `_last` are in document units. A `_handle` of -1 means no transform
            // handle was hit.
            _start=_last=DocumentPoint(e.GetPosition(CanvasImage));_handle=-1;_gestureEdit=false;
            // Panning works with the Hand tool or while Space is held. It records the pointer in
            // scroll-viewer coordinates and the current scroll offsets.
            if(_tool=="Hand"||Keyboard.IsKeyDown(Key.Space)){_dragging=_panning=true;_panStart=e.GetPosition(CanvasScrollViewer);_panX=CanvasScrollViewer.HorizontalOffset;_panY=CanvasScrollViewer.VerticalOffset;
             CanvasImage.CaptureMouse();e.Handled=true;return;}
            if(_tool=="Zoom")
            {if(Keyboard.Modifiers.HasFlag(ModifierKeys.Alt))ZoomOut_Click(sender,e);else ZoomIn_Click(sender,e);return;}
            if(_tool=="Eyedropper"){SampleColor(_start);return;}
            if(_tool=="Wand"){SelectWand(_start);return;}
            // The lock check applies only to tools that change pixels or placement. The Eyedropper
            // and Wand have already returned above.
            if(!CanEditLayer&&_tool is "Move" or "Brush" or "Spot Healing" or "Clone Stamp" or "Blur"){StatusLabel.Text="图层已锁定";return;}
            if(_tool=="Clone Stamp"&&Keyboard.Modifiers.HasFlag(ModifierKeys.Alt)){_cloneSource=_start;StatusLabel.Text="已设置仿制源";return;}
            if(_tool=="Move")
            {if(SelectedLayer is {} selected&&ShowTransformBox.IsChecked==true)
             {var layerTransform=_session.MaskTarget?selected.MaskPlacement??selected.Transform:selected.Transform;
              var pixelToDocument=PixelEngine.PixelToDocument(layerTransform,1,1);
              var corners=new[]{new Point(0,0),new Point(1,0),new Point(1,1),new Point(0,1)}.Select(pixelToDocument.Transform).ToArray();
              // Handles are hit within 9 screen pixels. Later corners overwrite earlier ones, and
              // the rotate handle (index 4) is checked last, so it wins any overlap.
              for(int i=0;i<4;i++)if((_start-corners[i]).Length*ScreenScale<=9)_handle=i;
              var rotate=new Point((corners[0].X+corners[1].X)/2,(corners[0].Y+corners[1].Y)/2-22/ScreenScale);
              if((_start-rotate).Length*ScreenScale<=9)_handle=4;}
             if(_handle<0&&AutoSelectBox.IsChecked==true&&!_session.MaskTarget)
                {
                    // Layers are tested from the end of the list backwards, skipping groups and
                    // hidden layers. The first one with a near-opaque pixel under the pointer is
                    // selected.
                    foreach(var layer in Document.Manifest.Layers.AsEnumerable().Reverse().Where(layer => !layer.Group && layer.IsVisible))
                    {
                        var (sourceX,sourceY)=CompositorRenderer.Map(layer.Transform,_start.X,_start.Y);
                        if(sourceX<0||sourceX>1||sourceY<0||sourceY>1||!Document.Assets.TryGetValue(layer.Id,out var asset))continue;
                        // Pixel indexes are clamped to the last pixel. On a 100-pixel-wide asset,
                        // a mapped x of exactly 1.0 gives 100, which becomes 99.
                        int px=Math.Min(asset.Width-1,(int)(sourceX*asset.Width));
                        int py=Math.Min(asset.Height-1,(int)(sourceY*asset.Height));
                        // The pixel's alpha byte is at row offset (`Stride`) plus 4 bytes per
                        // pixel plus 3. Alpha below 8 counts as transparent.
                        if(asset.Pixels[py*asset.Stride+px*4+3]<8)continue;
                        SelectLayer(layer.Id);RefreshLayerList();break;
                    }
                }
             if(SelectedLayer==null)return;
             if(!CanEditLayer){StatusLabel.Text="图层已锁定";return;}
             // A copy of the transform at the start of the gesture is kept in `_startTransform`,
             // and an undoable "Transform" edit is opened.
             _startTransform=CloneTransform(_session.MaskTarget?SelectedLayer.MaskPlacement??SelectedLayer.Transform:SelectedLayer.Transform);
             _session.BeginEdit("Transform");_gestureEdit=true;}
            else if(_tool is "Brush" or "Spot Healing" or "Clone Stamp" or "Blur")
            {if(_tool=="Clone Stamp"&&_cloneSource==null){StatusLabel.Text="请按住 Alt 并单击设置仿制源";return;}
             // A group layer can be painted only when its mask is the target.
             if(SelectedLayer==null||(SelectedLayer.Group&&!_session.MaskTarget))return;
             _session.BeginEdit(_tool);_gestureEdit=true;
             try
             {
                 PrepareStroke();
                 if (_tool == "Clone Stamp")
                     _cloneOffset = _cloneSource.Value - _start;
                 PaintSegment(_start, _start);
             }
             catch(Exception ex){_session.Undo();_strokeAsset=_strokeSource=null;ShowError(ex);return;}}
            else if(_tool is "Marquee" or "Lasso"){_oldSelection=_session.Selection;if(_tool=="Lasso"){if(!PolygonalLasso)_lasso.Clear();_lasso.Add(_start);}}
            // Every tool that reaches this point starts a drag with the canvas capturing the
            // mouse.
            _dragging=true;CanvasImage.CaptureMouse();e.Handled=true;
        }
    }
}
