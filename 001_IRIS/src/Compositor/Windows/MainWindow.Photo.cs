/*
 * Runs the photo mode of the main window: a channel viewer that shows the composited image, or one
 * byte of it as gray, at full size or as thumbnails; switching between viewing and editing
 * layouts; tone sliders that write an adjustment record into a layer's Extra map; a sampled RGB
 * histogram; and the project tab strips with cached thumbnails. A slider thumb drag sets _busy and
 * _photoDragging, so value changes only render previews until the drag ends and RefreshAll runs.
 * The _updatingPanels and _updatingPhotoSliders flags make change handlers ignore events raised
 * while the code repopulates lists or slider values itself. Thumbnails are cached per session in
 * _photoThumbnails and pruned when the tabs are rebuilt.
 */
using Compositor.Core;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Security.Cryptography;
using Screen = System.Windows.Forms.Screen;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using WpfApplication = System.Windows.Application;

namespace Compositor.Windows;

public partial class MainWindow:Window
{
 void UpdateSelectionPath()
 {
  if(SelectionPathLabel==null)return;
  var bounds=_session.Selection?.Bounds;
  // Missing and empty bounds both show the no-selection text.
  SelectionPathLabel.Text=bounds is{IsEmpty:false}r?"选区路径  "+Number(r.Width)+" × "+Number(r.Height)+" px":"无选区路径";
  TransformPathButton.IsEnabled=bounds is{IsEmpty:false};
 }
 void RefreshChannels()
 {
  // _updatingPanels is set before ItemsSource and SelectedItem are assigned, so
  // ChannelList_Changed ignores the events this raises; finally clears it even if building a
  // thumbnail throws.
  if(_rendered==null||ChannelList==null)return;_updatingPanels=true;
  try
  {
   // The row index is the channel number ChannelBitmap takes: 0 composite, 1 to 3 the colour
   // channels, 4 alpha.
   string[] names={"RGB","红","绿","蓝","透明度"};
   var rows=Enumerable.Range(0,names.Length).Select(index=>new ChannelRow(names[index],index,ChannelBitmap(index,true))).ToList();
   // rows[_channelIndex] needs _channelIndex to be 0 to 4.
   ChannelList.ItemsSource=rows;ChannelList.SelectedItem=rows[_channelIndex];
  }
  finally{_updatingPanels=false;}
  }
 /// <summary>
 /// Reads _rendered, which must be non-null; the bitmap is frozen.
 /// </summary>
 BitmapSource ChannelBitmap(int channel,bool thumbnail=false)
 {
  var image=_rendered!;
  // A full-size composite wraps the pixel buffer directly with a stride of width*4 and skips the
  // loop.
  if(channel==0&&!thumbnail)return BitmapSource.Create(image.Width,image.Height,96,96,PixelFormats.Bgra32,null,image.Pixels,image.Width*4);
  // Thumbnails are scaled so the longest side is at most 64 but never enlarged: a 200×100 image
  // gives scale 0.32 and a 64×32 result.
  double scale=thumbnail?Math.Min(1,64.0/Math.Max(image.Width,image.Height)):1;
  // Max(1, …) keeps a very thin image at least one pixel wide or tall.
  int width=Math.Max(1,(int)(image.Width*scale)),height=Math.Max(1,(int)(image.Height*scale));
  var pixels=new byte[width*height*4];
  for(int y=0;y<height;y++)
   for(int x=0;x<width;x++)
   {
    // Nearest-neighbour sampling maps each target pixel back by dividing by scale, clamped to the
    // last row or column; at scale 0.32, x=10 reads source column 31.
    int source=((Math.Min(image.Height-1,(int)(y/scale))*image.Width)+Math.Min(image.Width-1,(int)(x/scale)))*4,target=(y*width+x)*4;
    if(channel==0)Array.Copy(image.Pixels,source,pixels,target,4);
    else
    {
     // Bytes are stored B,G,R,A, so channel 1 reads offset 2, channel 2 offset 1, channel 3 offset
     // 0, and channel 4 reads the alpha at offset 3.
     byte value=image.Pixels[source+(channel==4?3:3-channel)];
     // Gray output is always opaque, so transparent areas show their stored byte instead of
     // see-through pixels.
     pixels[target]=pixels[target+1]=pixels[target+2]=value;pixels[target+3]=255;
    }
   }
  var bitmap=BitmapSource.Create(width,height,96,96,PixelFormats.Bgra32,null,pixels,width*4);bitmap.Freeze();return bitmap;
 }
 void DisplayChannel()
 {
  if(_rendered==null)return;
  // The canvas image takes pointer hits only in the composite view.
  CanvasImage.Source=ChannelBitmap(_channelIndex);CanvasImage.IsHitTestVisible=_channelIndex==0;
 }
 void ChannelList_Changed(object sender,SelectionChangedEventArgs e)
 {
  // Skips events raised before load and those caused by RefreshChannels repopulating the list.
  if(_updatingPanels||!IsLoaded||ChannelList.SelectedItem is not ChannelRow row)return;
  _channelIndex=row.Index;DisplayChannel();
 }
 void LayerTabs_Changed(object sender,SelectionChangedEventArgs e)
 {
  // SelectionChanged bubbles up from selectors inside the tabs, such as ChannelList, so only
  // events raised by LayerTabs itself are handled.
  if(!IsLoaded||!ReferenceEquals(e.Source,LayerTabs))return;
  // Tab 1 holds the channel list; leaving it returns the canvas to the composite.
  if(LayerTabs.SelectedIndex==1)RefreshChannels();
  else
  {
   _channelIndex=0;
   DisplayChannel();
  }
  UpdateSelectionPath();
 }
 void UpdateHeaderMode(bool photo)
 {
  // An unchanged mode returns early, so visibility and column width are not reassigned on every
  // call.
  if(_photoHeaderMode==photo)return;
  _photoHeaderMode=photo;
  HomeBrand.Visibility=photo?Visibility.Collapsed:Visibility.Visible;
  HomeAccountButton.Visibility=photo?Visibility.Collapsed:Visibility.Visible;
  PhotoHeaderLeft.Visibility=PhotoHeaderRight.Visibility=photo?Visibility.Visible:Visibility.Collapsed;
  LogoColumn.Width=new GridLength(photo?127:164);
 }
 static Brush PhotoBrush(string hex){var brush=new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));brush.Freeze();return brush;}
 /// <summary>
 /// Besides leaving edit mode, this resets the tool to Move and selects the first layer tab, which
 /// through LayerTabs_Changed puts the canvas back on the composite if the tab changes.
 /// </summary>
 void PhotoMode_Click(object sender,RoutedEventArgs e){if(_busy)return;_photoEditing=false;SetTool("Move");LayerTabs.SelectedIndex=0;UpdatePhotoMode();}
 void PhotoEditMode_Click(object sender,RoutedEventArgs e){if(!_busy){_photoEditing=true;UpdatePhotoMode();}}
 void UpdatePhotoMode()
 {
  // Does nothing in focus mode, on the home screen, or before the inspector element exists.
  if(_focusMode||_homeVisible||PhotoInspector==null)return;
  var adjust=_photoEditing?Visibility.Visible:Visibility.Collapsed;
  PhotoInspector.Visibility=_photoEditing?Visibility.Collapsed:Visibility.Visible;
  ToolRail.Visibility=LayerSplitter.Visibility=LayerCard.Visibility=AdvancedAdjustmentCard.Visibility=adjust;
  PhotoDocumentList.Visibility=_photoEditing?Visibility.Collapsed:Visibility.Visible;
  // The toolbar shows while editing, or in view mode when a tool other than Move is active.
  EditorToolbar.Visibility=_photoEditing||_tool!="Move"?Visibility.Visible:Visibility.Collapsed;
  var selected=(Brush)FindResource("SelectedBrush");
  PhotoModeButton.Background=HeaderAdjustButton.Background=_photoEditing?Brushes.Transparent:selected;
  PhotoEditButton.Background=HeaderEditButton.Background=_photoEditing?selected:Brushes.Transparent;
  UpdatePhotoLayout();
 }
 void PhotoOpen_Click(object sender,RoutedEventArgs e)=>OpenHomeFilePicker();
 void Focus_Click(object sender,RoutedEventArgs e){if(!_busy)ToggleFocusMode();}
 void PhotoRecent_Click(object sender,RoutedEventArgs e)
 {
  if(_busy)return;
  // The menu is rebuilt on each click from _recent, and each item opens the path it captured.
  var menu=new ContextMenu{PlacementTarget=(UIElement)sender,Placement=PlacementMode.Bottom};
  foreach(var path in _recent)
  {
   var item=Command(Path.GetFileName(path),()=>OpenPath(path));item.ToolTip=path;menu.Items.Add(item);
  }
  // With no recent paths, a disabled placeholder item lets the menu still open.
  if(menu.Items.Count==0)menu.Items.Add(new MenuItem{Header="暂无最近项目",IsEnabled=false});
  menu.IsOpen=true;
 }
 void PhotoRaw_Click(object sender, RoutedEventArgs e)=>RunFilter("Camera Raw Filter");
 /// <summary>
 /// Builds one labelled slider per PhotoTone field, ranging from -Range to +Range and registered in
 /// _photoSliders by key; Exposure snaps to 0.05 steps, every other field to 1.
 /// </summary>
 void InitializePhotoSliders()
 {
  foreach(var field in PhotoTone.Fields)
  {
   var label=new TextBlock{Text=field.Label};label.SetResourceReference(TextBlock.ForegroundProperty,"TextBrush");
   var value=new TextBlock{FontFamily=new("Segoe UI")};value.SetResourceReference(TextBlock.ForegroundProperty,"TextBrush");
   DockPanel.SetDock(value,Dock.Right);
   var header=new DockPanel{LastChildFill=true};header.Children.Add(value);header.Children.Add(label);
   var slider=new Slider{Style=(Style)FindResource("PhotoSlider"),Minimum=-field.Range,Maximum=field.Range,TickFrequency=field.Key=="Exposure"?0.05:1,IsSnapToTickEnabled=true,SmallChange=field.Key=="Exposure"?0.05:1,LargeChange=field.Key=="Exposure"?0.25:10,IsMoveToPointEnabled=true};
   // Fields with an Accent get a gradient track and go in the colour group; the rest go in the
   // light group.
   if(field.Accent!=null)slider.Background=new LinearGradientBrush((Color)ColorConverter.ConvertFromString(field.Accent),Color.FromRgb(174,98,111),0);
   System.Windows.Automation.AutomationProperties.SetName(slider,field.Label);
   void Refresh(){value.Text=AdmInterface.PhotoAdjustmentText(field.Key,slider.Value);};
   Refresh();
   // Drag start claims _busy unless another operation holds it, and clears _photoHistoryStarted so
   // the first change of this drag opens one undo step.
   slider.AddHandler(Thumb.DragStartedEvent,new DragStartedEventHandler((_,_)=>{if(_busy)return;_photoDragging=true;_photoHistoryStarted=false;_busy=true;}));
   slider.AddHandler(Thumb.DragCompletedEvent,new DragCompletedEventHandler((_,_)=>EndPhotoAdjustment()));
   // Also fires when RefreshPhotoSliders sets values; ChangePhotoTone filters those itself.
   slider.ValueChanged+=(_,_)=>{Refresh();ChangePhotoTone();};
   var row=new StackPanel{Margin=new(0,2,0,7)};row.Children.Add(header);row.Children.Add(slider);
   (field.Accent==null?PhotoLightFields:PhotoColorFields).Children.Add(row);_photoSliders.Add(field.Key,slider);
  }
 }
 /// <summary>
 /// A null layer, a null Extra or a missing or unrecognised "adjustment" entry all give false.
 /// </summary>
 static bool IsPhotoToneLayer(ProjectLayerRecord? layer)=>layer?.Extra?.TryGetValue("adjustment",out var value)==true&&PhotoTone.IsRecord(value);
 /// <summary>
 /// Prefers the selected layer if it is a tone layer, else the last top-level tone layer in the
 /// manifest, else null.
 /// </summary>
 ProjectLayerRecord? PhotoToneLayer=>IsPhotoToneLayer(SelectedLayer)?SelectedLayer:Document.Manifest.Layers.LastOrDefault(layer=>layer.ParentId==null&&IsPhotoToneLayer(layer));
 void RefreshPhotoSliders()
 {
  // Skipped during a drag so a refresh does not move the thumb under the pointer.
  if(_photoDragging||_photoSliders.Count==0)return;
  _updatingPhotoSliders=true;
  try
  {
   var layer=PhotoToneLayer;var values=PhotoTone.Read(layer?.Extra?["adjustment"]??default);
   // Checks in order: no assets, native pixel component unavailable, then a hidden or locked
   // layer; null means editable, and the text doubles as the tooltip.
   var reason=Document.Assets.Count==0?"请先打开照片":!NativePixels.Available?"照片调整组件无法加载":layer?.IsVisible==false||Locked(layer)?"请在编辑面板中显示并解锁照片调整图层":null;
   PhotoLightFields.IsEnabled=PhotoColorFields.IsEnabled=reason==null;PhotoLightFields.ToolTip=PhotoColorFields.ToolTip=reason;
   PhotoResetButton.IsEnabled=reason==null&&values.Values.Any(value=>value!=0);
   // Setting Value raises ValueChanged; _updatingPhotoSliders makes ChangePhotoTone ignore it.
   foreach(var pair in _photoSliders){var key=pair.Key;pair.Value.Value=values[key];}
  }
  finally{_updatingPhotoSliders=false;}
 }
 void EndPhotoAdjustment()
 {
  // DragCompleted also fires when DragStarted bailed because _busy was already held; this check
  // keeps that from releasing another operation's _busy.
  if(!_photoDragging)return;
  _photoDragging=_photoHistoryStarted=_busy=false;RefreshAll();
 }
 void ChangePhotoTone()
 {
  // A drag's own _busy is allowed through; _busy held by anything else blocks the change.
  if(_updatingPhotoSliders||!IsLoaded||_busy&&!_photoDragging||!PhotoLightFields.IsEnabled)return;
  var layer=PhotoToneLayer;if(Locked(layer))return;
  // Outside a drag _photoHistoryStarted stays false, so each click or key change opens its own
  // edit, while a drag opens only one.
  if(!_photoHistoryStarted){_session.BeginEdit("照片调整");_photoHistoryStarted=_photoDragging;}
  if(layer==null)
  {
   // Created only when no tone layer exists, sized to the document and appended to the end of the
   // layer list.
   layer=new ProjectLayerRecord{Id=Guid.NewGuid(),Name="照片调整",Extra=new(),Transform=new LayerTransformRecord{Size=new SizeValue(Document.Manifest.Width,Document.Manifest.Height)}};
   Document.Manifest.Layers.Add(layer);
  }
  // The record is built from all sliders, not only the one that moved.
  layer.Extra["adjustment"]=PhotoTone.Record(_photoSliders.ToDictionary(pair=>pair.Key,pair=>pair.Value.Value));
  if(_photoDragging)RenderPreview();else RefreshAll();
 }
 void PhotoReset_Click(object sender,RoutedEventArgs e)
 {
  // Returns when there is nothing to reset, so no empty undo step is created.
  if(_busy||!PhotoResetButton.IsEnabled||PhotoToneLayer is not { } layer||PhotoTone.Read(layer.Extra["adjustment"]).Values.All(value=>value==0))return;
  _session.BeginEdit("重置照片调整");layer.Extra["adjustment"]=PhotoTone.Record(PhotoTone.Read(default));RefreshAll();
 }
 void RefreshPhotoHistogram(RenderedImage image)
 {
  // The step is always whole pixels: 4,000,000 bytes / 260000 = 15, so the step is 60 bytes and
  // every 15th pixel is counted.
  var counts=new int[3,128];int step=4*Math.Max(1,image.Pixels.Length/260000);
  for(int i=0;i+3<image.Pixels.Length;i+=step)
  {
   // Pixels with alpha below 16 are left out.
   if(image.Pixels[i+3]<16)continue;
   // Offsets 0 to 2 are the B, G and R bytes; value*128/256 maps 0–255 onto 0–127, so 200 lands in
   // bucket 100.
   for(int channel=0;channel<3;channel++)counts[channel,image.Pixels[i+channel]*128/256]++;
  }
  var smoothed=new double[3,128];double peak=1;
  for(int channel=0;channel<3;channel++)
  {
   for(int bucket=0;bucket<128;bucket++)
   {
    // A 1-2-1 blur in which edge buckets repeat themselves; the square root flattens tall peaks,
    // and peak starts at 1 so an empty histogram does not divide by zero.
    double value=(counts[channel,Math.Max(0,bucket-1)]+counts[channel,bucket]*2+counts[channel,Math.Min(127,bucket+1)])/4.0;
    smoothed[channel,bucket]=Math.Sqrt(value);peak=Math.Max(peak,smoothed[channel,bucket]);
   }
  }
  // colors[channel] pairs with the same byte offset as counts.
  Color[] colors={Color.FromRgb(72,130,246),Color.FromRgb(93,191,127),Color.FromRgb(242,108,105)};
  var group=new DrawingGroup();
  using(var dc=group.Open())
  {
   dc.DrawRectangle(PhotoBrush("#30333A"),null,new(0,0,127,94));
   var grid=new Pen(PhotoBrush("#3D414A"),.45);
   for(int i=1;i<4;i++)dc.DrawLine(grid,new(i*32,1),new(i*32,94));
   for(int channel=0;channel<3;channel++)
   {
    var geometry=new StreamGeometry();
    using(var path=geometry.Open())
    {
     path.BeginFigure(new(0,94),true,true);
     // Each bucket is one unit wide; the peak reaches 91 above the 94 baseline, and each closed
     // figure is filled at alpha 112 so overlapping channels show through.
     for(int bucket=0;bucket<128;bucket++)path.LineTo(new(bucket,94-91*smoothed[channel,bucket]/peak),true,false);
     path.LineTo(new(127,94),true,false);
    }
    var color=colors[channel];
    dc.DrawGeometry(new SolidColorBrush(Color.FromArgb(112,color.R,color.G,color.B)),null,geometry);
   }
  }
  var histogram=new DrawingImage(group);histogram.Freeze();PhotoHistogram.Source=histogram;
 }
 void UpdatePhotoPreviews(RenderedImage image)
 {
  // The thumbnail comes from _rendered through ChannelBitmap; it is cached for the current
  // session, and the live tab Images are updated in place without rebuilding the tabs.
  if(_homeVisible)return;RefreshPhotoHistogram(image);var thumbnail=ChannelBitmap(0,true);_photoThumbnails[_session]=thumbnail;
  if(_activeFilmThumbnail!=null)_activeFilmThumbnail.Source=thumbnail;
  if(_activeSidebarThumbnail!=null)_activeSidebarThumbnail.Source=thumbnail;
 }
 void RefreshPhotoTabs()
 {
  ProjectTabs.Children.Clear();PhotoDocumentList.Children.Clear();_activeFilmThumbnail=_activeSidebarThumbnail=null;
  // Drops cached thumbnails of projects that are no longer open.
  foreach(var stale in _photoThumbnails.Keys.Except(_projects).ToArray())_photoThumbnails.Remove(stale);
  PhotoDocumentList.Children.Add(new TextBlock{Text="已打开的作品",Style=(Style)FindResource("PhotoNavLabel"),FontSize=11,Foreground=(Brush)FindResource("MutedBrush")});
  foreach(var project in _projects)
  {
   // Each project gets a filmstrip button and a sidebar button.
   var footer=CreatePhotoTab(project,true,out var active);
   var sidebar=CreatePhotoTab(project,false,out var sidebarActive);
   ProjectTabs.Children.Add(footer);PhotoDocumentList.Children.Add(sidebar);
   if(ReferenceEquals(project,_session))
   {
    _activeFilmThumbnail=active;_activeSidebarThumbnail=sidebarActive;
    // Deferred through the dispatcher because the new button has not been laid out yet.
    Dispatcher.BeginInvoke(()=>{if(footer.IsLoaded)footer.BringIntoView();});
   }
  }
  var add=new Button{Content=new MahApps.Metro.IconPacks.PackIconLucide{Kind=MahApps.Metro.IconPacks.PackIconLucideKind.ImagePlus,Width=20,Height=20},Width=48,Height=53,Margin=new(5,0,0,0),ToolTip="打开照片为新作品"};
  System.Windows.Automation.AutomationProperties.SetName(add,"打开照片为新作品");add.Click+=PhotoOpen_Click;ProjectTabs.Children.Add(add);
 }
 Button CreatePhotoTab(EditorSession project,bool film,out Image thumbnail)
 {
  // A dirty document gets a trailing bullet in its label and tooltip.
  string name=project.Title+(project.Document.IsDirty?" •":"");
  // With no cached thumbnail the preview stays empty until UpdatePhotoPreviews fills it.
  thumbnail=new Image{Source=_photoThumbnails.GetValueOrDefault(project),Stretch=Stretch.UniformToFill};
  var preview=new Border{Width=film?88:27,Height=film?51:27,Background=PhotoBrush("#3C414A"),Child=thumbnail,ClipToBounds=true};
  var button=new Button{Tag=project,ToolTip=name,BorderThickness=new(film?2:1),Padding=new(film?1:5),Margin=new(film?0:1,3,film?6:1,0),BorderBrush=film&&ReferenceEquals(project,_session)?(Brush)FindResource("AccentBrush"):Brushes.Transparent,Background=ReferenceEquals(project,_session)?(Brush)FindResource("SelectedBrush"):Brushes.Transparent};
  System.Windows.Automation.AutomationProperties.SetName(button,name);
  if(film)button.Content=preview;else
  {
   var row=new DockPanel();DockPanel.SetDock(preview,Dock.Left);row.Children.Add(preview);
   row.Children.Add(new TextBlock{Text=name,Style=(Style)FindResource("PhotoNavLabel"),TextTrimming=TextTrimming.CharacterEllipsis});
   button.Content=row;button.HorizontalContentAlignment=HorizontalAlignment.Stretch;
  }
  // Clicking the active tab, or any tab while busy, does nothing; a canvas gesture in progress is
  // cancelled before _session switches.
  button.Click+=(_,_)=>{if(_busy||ReferenceEquals(project,_session))return;if(_dragging)CancelGesture();_session=project;RefreshAll();};
  button.ContextMenu=new ContextMenu{Items={Command("关闭项目",()=>CloseProject(project),"Ctrl+W")}};
  return button;
 }
}
