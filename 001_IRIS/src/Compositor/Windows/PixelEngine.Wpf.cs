/*
 * Renders vector content into straight-alpha BGRA layer assets through WPF, and builds the matrix
 * that places a layer's pixels in the document. DrawShape and DrawText each pass a drawing
 * callback to Draw. Draw records it into a visual, rasterises it at 96 dpi and copies the pixels
 * into an asset.
 */
namespace Compositor.Windows;

using System.Globalization;
using System.Text.Json;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

/// <summary>Drawing through WPF: vector content, shapes and text rasterised to assets, and layer placement matrices.</summary>
public static partial class PixelEngine
{
	/// <summary>
	/// Centres the pixel grid on the origin, scales it to the layer size (negated for flips),
	/// rotates by Rotation degrees, then moves it to the centre of the layer box. With width 100,
	/// Size.Width 200 and Origin.X 10, pixel x 0 becomes -50, then -100, then 10, so the left edge
	/// lands on Origin.
	/// </summary>
	public static System.Windows.Media.Matrix PixelToDocument(LayerTransformRecord t, int width, int height)
	{var m=System.Windows.Media.Matrix.Identity;m.Translate(-width/2.0,-height/2.0);m.Scale(t.Size.Width/width*(t.FlipX?-1:1),t.Size.Height/height*(t.FlipY?-1:1));m.Rotate(t.Rotation);m.Translate(t.Origin.X+t.Size.Width/2,t.Origin.Y+t.Size.Height/2);return m;}
	public static LoadedAsset Draw(int width, int height, Action<System.Windows.Media.DrawingContext> draw)
	{
		CheckSize(width, height);
		// The drawing context must be disposed before Render, because the visual's content is only
		// committed when the context closes.
		var visual=new System.Windows.Media.DrawingVisual();using(var dc=visual.RenderOpen())draw(dc);
		// At 96 dpi one drawing unit is one pixel. WPF renders into premultiplied BGRA, which the
		// next step converts to straight alpha.
		var target=new RenderTargetBitmap(width,height,96,96,System.Windows.Media.PixelFormats.Pbgra32);target.Render(visual);
		var converted=new FormatConvertedBitmap(target,System.Windows.Media.PixelFormats.Bgra32,null,0);var pixels=new byte[checked(width*height*4)];converted.CopyPixels(pixels,width*4,0);return Asset(width,height,pixels);
	}
	public static LoadedAsset DrawShape(ShapeRecord shape, int width, int height)
	{
		var brush=new SolidColorBrush(System.Windows.Media.Color.FromRgb(Byte(shape.Red*255),Byte(shape.Green*255),Byte(shape.Blue*255)));
		return Draw(width,height,dc=>ShapeGeometry.Draw(dc,shape,width,height,brush));
	}
	public static LoadedAsset DrawText(TextRecord text, int width, int height)
	{
		return Draw(width,height,dc=>{
			var brush=new SolidColorBrush(System.Windows.Media.Color.FromRgb(Byte(text.Red*255),Byte(text.Green*255),Byte(text.Blue*255)));
			// Text keeps a 12-pixel margin on every side, and the layout bounds never drop below
			// 1. Any alignment other than Center or Right is left-aligned.
			var formatted=new FormattedText(text.Content,CultureInfo.CurrentCulture,System.Windows.FlowDirection.LeftToRight,new Typeface(text.FontName),text.FontSize,brush,1.0){MaxTextWidth=Math.Max(1,width-24),MaxTextHeight=Math.Max(1,height-24),TextAlignment=text.Alignment=="Center"?System.Windows.TextAlignment.Center:text.Alignment=="Right"?System.Windows.TextAlignment.Right:System.Windows.TextAlignment.Left};
			// A Leading of zero or less falls back to 1.25 × the font size, so 16 gives 20.
			formatted.LineHeight=text.Leading>0?text.Leading:text.FontSize*1.25;
			// Runs that fall outside Content are skipped. A run missing location, length or
			// fontName throws, and a null fontName uses the layer font.
			if(text.Extra?.TryGetValue("fontRuns",out var runs)==true&&runs.ValueKind==JsonValueKind.Array)foreach(var run in runs.EnumerateArray()){var s=run.GetProperty("location").GetInt32();var n=run.GetProperty("length").GetInt32();if(s>=0&&n>0&&s+n<=text.Content.Length)formatted.SetFontFamily(new System.Windows.Media.FontFamily(run.GetProperty("fontName").GetString()??text.FontName),s,n);}
			if(text.Extra?.TryGetValue("colorRuns",out var colors)==true&&colors.ValueKind==JsonValueKind.Array)foreach(var color in colors.EnumerateArray()){var s=color.GetProperty("location").GetInt32();var n=color.GetProperty("length").GetInt32();if(s>=0&&n>0&&s+n<=text.Content.Length)formatted.SetForegroundBrush(new SolidColorBrush(System.Windows.Media.Color.FromRgb(Byte(color.GetProperty("red").GetDouble()*255),Byte(color.GetProperty("green").GetDouble()*255),Byte(color.GetProperty("blue").GetDouble()*255))),s,n);}
			dc.DrawText(formatted,new System.Windows.Point(12,12));
		});
	}
}
