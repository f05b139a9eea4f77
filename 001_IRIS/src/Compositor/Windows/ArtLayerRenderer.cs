using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Data;

namespace Compositor.Windows;
/// <summary>
/// Builds the outline geometry for shape records and paints filled shapes, inner strokes and solid
/// or dashed lines.
/// </summary>
public static class ShapeGeometry
{
  /// <summary>
  /// Returns an ellipse for "Ellipse" and a plain or rounded rectangle unless Smoothing is true.
  /// Smoothed corners stretch each rounded corner further along the edges by easing Bezier segments
  /// into a shorter circular arc.
  /// </summary>
  public static Geometry Outline(ShapeRecord shape,int width,int height)
  {
   var rect=new Rect(0,0,width,height); if(shape.Kind=="Ellipse")return new EllipseGeometry(rect);
   // The radius is capped at half the shorter side, so a 100x60 shape asking for 50 gets 30.
   double radius=Math.Clamp(shape.CornerRadius,0,Math.Min(width,height)/2d); if(radius<=0||shape.Smoothing!=true)return new RectangleGeometry(rect,radius,radius);
   // t measures the spare edge length beyond the corners, capped at .6. For a 100x100 shape,
   // radius 25 gives 100/50-1=1, so t=.6. Radius 50 gives t=0 and falls back to a plain rounded
   // rectangle.
   double t=Math.Min(.6,Math.Max(0,Math.Min(width,height)/(2*radius)-1)); if(t<=0)return new RectangleGeometry(rect,radius,radius);
   // extent is how far from each corner the smoothed curve starts. With t=.6 and radius 25 it is
   // 40.
   double extent=(1+t)*radius,angle=t*Math.PI/4,cornerLength=radius*Math.Tan(angle/2),arcX=cornerLength*Math.Cos(angle),arcY=cornerLength*Math.Sin(angle);
   double rest=radius*Math.Sqrt(2)*Math.Sin((1-t)*Math.PI/4),bezier=(extent-rest-arcX-arcY)/3,bezier2=2*bezier;
   var g=new StreamGeometry(); using(var c=g.Open())
   {
    // The corners run clockwise from top-right. P rotates each corner's local offsets a further
    // quarter turn, so the same offsets trace all four corners.
    Point[]corners={new(width,0),new(width,height),new(0,height),new(0,0)};
    for(int corner=0;corner<4;corner++)
    {
     double rot=corner*Math.PI/2;Point P(double x,double y)=>new(corners[corner].X+x*Math.Cos(rot)-y*Math.Sin(rot),corners[corner].Y+x*Math.Sin(rot)+y*Math.Cos(rot));
     // The first corner opens a closed, filled figure. Later corners join the previous one with a
     // straight edge.
     if(corner==0)c.BeginFigure(P(-extent,0),true,true);else c.LineTo(P(-extent,0),true,false);
     c.BezierTo(P(-extent+bezier2,0),P(-extent+bezier2+bezier,0),P(-extent+bezier2+bezier+arcX,arcY),true,false);
     c.ArcTo(P(-radius+radius*Math.Cos(angle),radius-radius*Math.Sin(angle)),new(radius,radius),0,false,SweepDirection.Clockwise,true,false);
     c.BezierTo(P(0,extent-bezier2-bezier),P(0,extent-bezier2),P(0,extent),true,false);
    }
   }g.Freeze();return g;
  }
  /// <summary>
  /// Any kind other than "Line" is filled with its outline. The stroke is clipped to that outline
  /// and drawn with double the pen width, so exactly StrokeWidth shows inside the edge.
  /// </summary>
  public static void Draw(DrawingContext dc,ShapeRecord shape,int width,int height,Brush brush)
  {
   if(shape.Kind!="Line")
   {
    var geometry=Outline(shape,width,height);dc.DrawGeometry(brush,null,geometry);
    if(shape.StrokeWidth is >0)
    {
     // Stroke colour components are fractions from 0 to 1, and a missing component counts as 0.
     byte r=PixelEngine.Byte((shape.StrokeRed??0)*255),g=PixelEngine.Byte((shape.StrokeGreen??0)*255),blue=PixelEngine.Byte((shape.StrokeBlue??0)*255);
     var strokeBrush=new SolidColorBrush(Color.FromRgb(r,g,blue));dc.PushClip(geometry);dc.DrawGeometry(null,new Pen(strokeBrush,shape.StrokeWidth.Value*2),geometry);dc.Pop();
    }return;
   }
   // Endpoints are fractions of the size and default to the full diagonal.
   var start=shape.Start??new PointValue(0,0);var end=shape.End??new PointValue(1,1);
   var a=new Point(start.X*width,start.Y*height);var b=new Point(end.X*width,end.Y*height);
   // Width defaults to 4 with a floor of .1. Caps are round unless LineCap is set to something
   // other than "Round".
   double stroke=Math.Max(.1,shape.LineWidth??4);bool round=(shape.LineCap??"Round")is"Round";var pen=new Pen(brush,stroke){StartLineCap=round?PenLineCap.Round:PenLineCap.Flat,EndLineCap=round?PenLineCap.Round:PenLineCap.Flat};
   string style=shape.LineStyle??"Solid";if(style is"Solid"){dc.DrawLine(pen,a,b);return;}
   // Dash and gap are multiples of the stroke: "Long Dash" is 7/2, "Dashed" is 3/2, and other
   // styles are 1/1. At stroke 4, "Dashed" repeats every 20 units (12 dash, 8 gap). A zero-length
   // line draws nothing.
   double dash=(style is"Long Dash"?7.0:style is"Dashed"?3:1)*stroke,gap=(style is"Dotted"?1.0:2)*stroke;var v=b-a;double total=v.Length;if(total<=0)return;v.Normalize();
   for(double t=0;t<total;t+=dash+gap)
   {
    // Round caps reach stroke/2 past each end, so dashes are pulled in by that much. A piece no
    // longer than the stroke is drawn as a dot instead.
    double end2=Math.Min(total,t+dash);if(round&&end2-t<=stroke){dc.DrawEllipse(brush,null,a+v*((t+end2)/2),(end2-t)/2,stroke/2);continue;}
    dc.DrawLine(pen,a+v*(t+(round?stroke/2:0)),a+v*(end2-(round?stroke/2:0)));
   }
  }
}
public static class SubjectLighting
{
  /// <summary>
  /// Fits the mask to the source, blurs it if softness is set, computes a light amount per pixel,
  /// then brightens the RGB channels.
  /// </summary>
  public static LoadedAsset Apply(LoadedAsset source,LoadedAsset mask,string kind,JsonElement record,double scale)
  {
   var values=AdvancedFilters.Read(kind,record,source.Width,source.Height);double Number(string key)=>values[key];
   // The aspect ratio is ignored so that mask pixels line up one-to-one with source pixels.
   int w=source.Width,h=source.Height;using var resized=PixelEngine.ToMagick(mask);resized.Resize(new ImageMagick.MagickGeometry((uint)w,(uint)h){IgnoreAspectRatio=true});
   if(Number("softness")>0)resized.GaussianBlur(0,Math.Max(.1,Number("softness")*scale));
   var matte=PixelEngine.FromMagick(resized,true);var result=PixelEngine.Copy(source);
   // Samples the matte as 0..1 coverage and returns 0 outside the image.
   double Light(double x,double y)=>x<0||y<0||x>=w||y>=h?0:matte.Pixels[Math.Clamp((int)y,0,h-1)*w+Math.Clamp((int)x,0,w-1)]/255d;
   // The colour is ordered blue, green, red, so channel index 0 pairs with blue.
   double[] color={Number("blue"),Number("green"),Number("red")};
   Parallel.For(0,h,y=>{for(int x=0;x<w;x++){
    double amount;
    // The light is positive only where the pixel is on the subject and the point radius away along
    // the angle is not. This lights the subject's edge that faces that direction.
    if(kind=="Rim Light"){double angle=Number("angle")*Math.PI/180,radius=Number("radius")*scale,center=Light(x,y),offset=Light(x+Math.Cos(angle)*radius,y+Math.Sin(angle)*radius);amount=Math.Max(0,center-offset)*Number("amount")/100;}
    else
    {
     // Any other kind marches a ray from the light source to the pixel. The ray length is
     // normalised by the larger image side.
     double sx=Number("sourceX")/100*w,sy=Number("sourceY")/100*h,vx=x-sx,vy=y-sy,maxDistance=Math.Sqrt(vx*vx+vy*vy)/Math.Max(w,h);
     double transmittance=1,emission=0,density=Number("density")/100;const int samples=64;
     // Each of the 64 samples that crosses the subject dims the light. A ray fully inside the
     // subject ends at exp(-30). The emission also fades with distance according to decay.
     for(int i=0;i<samples;i++){double t=(i+.5)/samples,subject=Light(sx+vx*t,sy+vy*t);transmittance*=Math.Exp(-subject*30/samples);emission+=transmittance*Math.Exp(-maxDistance*t*Number("decay")/25)/samples;}
     // Scaling by uncovered area leaves the subject itself unlit.
     amount=emission*density*Number("amount")/100*(1-Light(x,y));
    }
    int p=(y*w+x)*4;
    // The blend is 255-(255-s)*exp(-k): k=0 keeps the pixel, and s=100 with k=1 gives about 198.
    // Channel 3 is never written.
    for(int channel=0;channel<3;channel++)result.Pixels[p+channel]=PixelEngine.Byte(255-(255-source.Pixels[p+channel])*Math.Exp(-amount*color[channel]));}});
   return result;
  }
}
public static class SubjectSegmentation
{
  private const int Edge=320;private const string ModelHash="309C8469258DDA742793DCE0EBEA8E6DD393174F89934733ECC8B14C76F4DDD8";
  /// <summary>
  /// The session is built once on first use. Because Lazy caches exceptions, a failed hash check
  /// keeps failing until restart.
  /// </summary>
  private static readonly Lazy<Microsoft.ML.OnnxRuntime.InferenceSession> Session=new(CreateSession);
  private static Microsoft.ML.OnnxRuntime.InferenceSession CreateSession()
  {
   string path=Path.Combine(AppContext.BaseDirectory,"models","u2netp.onnx");
   // Verifies the model file's SHA-256 against the expected uppercase hex before loading it.
   using(var file=File.OpenRead(path))if(Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(file))!=ModelHash)throw new InvalidDataException("主体分割模型校验失败，请重新解压完整程序。");
   // Intra-op threads use half the cores, kept between 1 and 4.
   using var options=new Microsoft.ML.OnnxRuntime.SessionOptions{IntraOpNumThreads=Math.Clamp(Environment.ProcessorCount/2,1,4),InterOpNumThreads=1,GraphOptimizationLevel=Microsoft.ML.OnnxRuntime.GraphOptimizationLevel.ORT_ENABLE_ALL,LogSeverityLevel=Microsoft.ML.OnnxRuntime.OrtLoggingLevel.ORT_LOGGING_LEVEL_ERROR};
   return new Microsoft.ML.OnnxRuntime.InferenceSession(path,options);
  }
  public static LoadedAsset Detect(LoadedAsset source,CancellationToken token=default)
  {
   using var original=PixelEngine.ToMagick(source);original.Resize(new ImageMagick.MagickGeometry((uint)Edge,(uint)Edge){IgnoreAspectRatio=true});
   // The mean and std arrays normalise each RGB channel before inference.
   using var pixels=original.GetPixels();var raw=pixels.ToByteArray("RGB");var mean=new[]{.485f,.456f,.406f};var std=new[]{.229f,.224f,.225f};
   var tensor=new Microsoft.ML.OnnxRuntime.Tensors.DenseTensor<float>(new[]{1,3,Edge,Edge});
   // Fills the tensor in NCHW order: batch, channel, row, column.
   for(int y=0;y<Edge;y++)for(int x=0;x<Edge;x++)for(int channel=0;channel<3;channel++)tensor[0,channel,y,x]=(raw[(y*Edge+x)*3+channel]/255f-mean[channel])/std[channel];
   token.ThrowIfCancellationRequested();
   var session=Session.Value;
   // Cancelling the token sets Terminate, which aborts an inference already running.
   using var runOptions=new Microsoft.ML.OnnxRuntime.RunOptions();using var registration=token.Register(()=>runOptions.Terminate=true);
   float[] values;
   try
   {
    // Uses the model's first input name and first output name.
    using var results=session.Run(new[]{Microsoft.ML.OnnxRuntime.NamedOnnxValue.CreateFromTensor(session.InputMetadata.Keys.First(),tensor)},new[]{session.OutputMetadata.Keys.First()},runOptions);
    values=results.First().AsTensor<float>().ToArray();
   }
   catch(Microsoft.ML.OnnxRuntime.OnnxRuntimeException)when(token.IsCancellationRequested){throw new OperationCanceledException(token);}
   token.ThrowIfCancellationRequested();
   // Stretches the output to 0..255. An almost flat output is treated as already in 0..1.
   float low=values.Min(),high=values.Max();var bytes=values.Select(v=>PixelEngine.Byte(high-low>.000001?(v-low)/(high-low)*255:v*255)).ToArray();
   using var mask=new ImageMagick.MagickImage();mask.ReadPixels(bytes,new ImageMagick.PixelReadSettings((uint)Edge,(uint)Edge,ImageMagick.StorageType.Char,"I"));
   mask.Resize(new ImageMagick.MagickGeometry((uint)source.Width,(uint)source.Height){IgnoreAspectRatio=true});
   // The mask is resized back to the source size and returned as a single-channel asset.
   using var outputPixels=mask.GetPixels();return PixelEngine.Asset(source.Width,source.Height,outputPixels.ToByteArray("I"),true);
  }
}
/// <summary>
/// One-way converter for display labels. ConvertBack returns Binding.DoNothing, so edits never
/// write back to the source.
/// </summary>
public sealed class UiLabelConverter:IValueConverter
{
  /// <summary>
  /// Keys match regardless of case.
  /// </summary>
  private static readonly Dictionary<string,string>Labels=new(StringComparer.OrdinalIgnoreCase){["Free"]="自由",["Rectangle"]="矩形",["Ellipse"]="椭圆",["Line"]="直线",["New selection"]="新建选区",["Add"]="添加",["Subtract"]="减去",["Intersect"]="相交",["Paint"]="绘画",["Erase"]="擦除",["Content-Aware"]="内容识别",["Create Texture"]="创建纹理",["Proximity Match"]="邻近匹配",["Blur"]="模糊",["Liquify"]="液化",["Smudge"]="涂抹",["Linear"]="线性",["Radial"]="径向",["Left"]="左对齐",["Center"]="居中",["Right"]="右对齐",["Normal"]="正常"};
  /// <summary>
  /// Known keys map to their fixed label, other strings go through UiStrings.Text, and non-strings
  /// pass through unchanged.
  /// </summary>
  public object Convert(object value,Type targetType,object parameter,CultureInfo culture)=>value is string k&&Labels.TryGetValue(k,out var label)?label:value is string t?UiStrings.Text(t):value;
  public object ConvertBack(object value,Type targetType,object parameter,CultureInfo culture)=>Binding.DoNothing;
}
