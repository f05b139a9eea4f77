/*
 * Applies named image filters and JSON adjustment records to LoadedAsset buffers, which hold 8-bit
 * BGRA pixels (four bytes each) or one-byte mask pixels. Filter takes a kind and slider values.
 * Some kinds run on a Magick.NET image built by ToMagick and are read back by FromMagick, some are
 * computed here on a copy or passed to native helpers, and the rest become a record from
 * Adjustment that goes to ApplyAdjustment. ApplyAdjustment tries tone records, advanced filters
 * and the native path before its own per-pixel code, which calls Filter back for blurs, invert and
 * levels or exposure records without settings. The code shown writes only to copies, and some
 * cases return the source object unchanged.
 */
namespace Compositor.Windows;

using System.Globalization;
using System.Text.Json;
using ImageMagick;

public static partial class PixelEngine
{
	/// <summary>
	/// Stride is the row length in bytes: a 100-pixel-wide image gets 400 as BGRA or 100 as a mask.
	/// The pixel array is stored as given, with no length check against the stride.
	/// </summary>
	public static LoadedAsset Asset(int width, int height, byte[] pixels, bool mask = false) => new() { Width = width, Height = height, Stride = width * (mask ? 1 : 4), Pixels = pixels, IsMask = mask };
	/// <summary>
	/// Clones the byte array so the copy can be written without touching the source.
	/// </summary>
	public static LoadedAsset Copy(LoadedAsset asset) => Asset(asset.Width, asset.Height, (byte[])asset.Pixels.Clone(), asset.IsMask);
	/// <summary>
	/// Each side must be 1 to 30000 and the area at most 100,000,000, so 20000×6000 (120,000,000)
	/// is rejected even though both sides are in range.
	/// </summary>
	public static void CheckSize(int width, int height){if(width<1||height<1||width>30000||height>30000||(long)width*height>100_000_000)throw new InvalidOperationException("图片超过文档像素上限。");}
	/// <summary>
	/// The "I" map reads one intensity byte per pixel for masks and "BGRA" matches the buffer's
	/// byte order. Both are read as 8-bit values.
	/// </summary>
	public static MagickImage ToMagick(LoadedAsset source) { var image=new MagickImage(); image.ReadPixels(source.Pixels,new PixelReadSettings((uint)source.Width,(uint)source.Height,StorageType.Char,source.IsMask?"I":"BGRA")); image.ColorSpace=ColorSpace.sRGB; return image; }
	/// <summary>
	/// Exports with the same map ToMagick uses, so a round trip keeps the layout. Disposing the
	/// image stays with the caller.
	/// </summary>
	public static LoadedAsset FromMagick(IMagickImage<byte> image, bool mask = false) { using var pixels=image.GetPixels(); return Asset((int)image.Width,(int)image.Height,pixels.ToByteArray(mask?"I":"BGRA"),mask); }
	/// <summary>
	/// Kinds that break out of the switch edit the Magick image and are converted back after it.
	/// Kinds that return build their own result. Unknown kinds throw NotSupportedException.
	/// </summary>
	public static LoadedAsset Filter(LoadedAsset source, string kind, IReadOnlyDictionary<string, double> values)
	{
		double V(string name, double fallback) => values.TryGetValue(name,out var value)?value:fallback;
		// Built for every kind and disposed on exit, including kinds that return early without
		// touching it.
		using var image=ToMagick(source);
		switch(kind){
			case "Gaussian Blur": image.GaussianBlur(0,V("Radius",10)); break;
			// Distance/√12 is the standard deviation of a uniform spread of that length, so
			// distance 10 gives sigma ≈ 2.89. The angle is passed negated.
			case "Motion Blur": image.MotionBlur(0,V("Distance",10)/Math.Sqrt(12),-V("Angle",0)); break;
			// Amount is a percent turned into a fraction (100 → 1.0). The threshold is .02 and
			// only RGB is sharpened.
			case "Sharpen": image.UnsharpMask(0,V("Radius",1),V("Amount",100)/100,.02,Channels.RGB); break;
			case "Reduce Noise": image.Despeckle(); break;
			// Ordered dither with a 4×4 threshold matrix; levels are clamped to 2..16 and alpha is
			// left alone. With 2 levels, matrix cell 15 adds 111.6, so a byte of 100 becomes
			// 211.6/255 ≈ .83, which rounds up to 255.
			case "Dither": {int[] matrix={0,8,2,10,12,4,14,6,3,11,1,9,15,7,13,5}; var copy=Copy(source); int levels=Math.Clamp((int)V("Levels",2),2,16); for(int y=0;y<source.Height;y++)for(int x=0;x<source.Width;x++){int i=y*source.Stride+x*(source.IsMask?1:4); double threshold=(matrix[(y%4)*4+x%4]/16.0-.5)*255/(levels-1); for(int c=0;c<(source.IsMask?1:3);c++)copy.Pixels[i+c]=Byte(Math.Round(Math.Clamp(source.Pixels[i+c]+threshold,0,255)/255*(levels-1))*255/(levels-1));} return copy; }
			// Darkens only rows where y is a multiple of the spacing, which is clamped to 2..100.
			// With Amount 30 a byte of 200 becomes 140.
			case "Scanlines": {var copy=Copy(source); int spacing=Math.Clamp((int)V("Spacing",4),2,100); for(int y=0;y<source.Height;y++)if(y%spacing==0)for(int x=0;x<source.Width;x++)for(int c=0;c<(source.IsMask?1:3);c++){int i=y*source.Stride+x*(source.IsMask?1:4)+c; copy.Pixels[i]=Byte(source.Pixels[i]*(1-V("Amount",30)/100));} return copy;}
			// Masks come back unchanged. Red is sampled from (x−dx, y−dy) and blue from (x+dx,
			// y+dy), clamped to the edges, and green stays. Angle 0 and distance 5 give dx=5,
			// dy=0.
			case "RGB Split": {if(source.IsMask)return source;var copy=Copy(source);double radians=V("Angle",0)*Math.PI/180;int dx=(int)Math.Round(Math.Cos(radians)*V("Distance",5)),dy=(int)Math.Round(Math.Sin(radians)*V("Distance",5));for(int y=0;y<source.Height;y++)for(int x=0;x<source.Width;x++){int i=y*source.Stride+x*4;copy.Pixels[i+2]=source.Pixels[Math.Clamp(y-dy,0,source.Height-1)*source.Stride+Math.Clamp(x-dx,0,source.Width-1)*4+2];copy.Pixels[i]=source.Pixels[Math.Clamp(y+dy,0,source.Height-1)*source.Stride+Math.Clamp(x+dx,0,source.Width-1)*4];}return copy;}
			case "Hue/Saturation": return ApplyAdjustment(source,Adjustment(kind,values),1);
			// Black and White are on a 0..255 scale and become percentages, so White 255 becomes
			// 100%.
			case "Levels": image.Level(new Percentage(V("Black",0)/2.55),new Percentage(V("White",255)/2.55),V("Gamma",1),Channels.RGB); break;
			case "Black & White": return ApplyAdjustment(source,Adjustment(kind,values),1);
			case "Invert": image.Negate(Channels.RGB); break;
			case "Add Noise": image.AddNoise(NoiseType.Uniform,V("Amount",10)/100.0,Channels.RGB); break;
			case "Exposure": image.Evaluate(Channels.RGB,EvaluateOperator.Multiply,Math.Pow(2,V("Exposure",0))); break;
			// A blurred clone (default radius 16) is passed to the native tonal routine alongside
			// the original.
			case "Tonal Contrast": {using var blur=image.Clone(); blur.GaussianBlur(0,V("Radius",16)); return NativePixels.Tonal(source,FromMagick(blur,source.IsMask),values);}
			case "Vignette": return NativePixels.Vignette(source,values);
			case "Lens Correction": return NativePixels.Lens(source,V("Distortion",0)/100);
			case "Camera Raw Filter": return NativePixels.CameraRaw(source,values);
			// The glow's alpha is scaled by Amount/100 before the screen composite, so Amount 40
			// keeps 40% of the glow's alpha.
			case "Bloom / Glow": {using var glow=image.Clone(); glow.GaussianBlur(0,V("Radius",24)); glow.Evaluate(Channels.Alpha,EvaluateOperator.Multiply,V("Amount",40)/100); image.Composite(glow,CompositeOperator.Screen); break;}
			case "Color Balance": case "Gradient Map": case "Curves": case "Grain": return ApplyAdjustment(source,Adjustment(kind,values),1);
			default: throw new NotSupportedException($"暂未支持“{UiStrings.Text(kind)}”。");
		}
		var result = FromMagick(image, source.IsMask);
		// Copies every source alpha byte back over the despeckled result, so this kind changes
		// only colour channels.
		if (kind == "Reduce Noise" && !source.IsMask) {
			for (var i = 3; i < result.Pixels.Length; i += 4)
				result.Pixels[i] = source.Pixels[i];
		}
		return result;
	}
	/// <summary>
	/// Scale multiplies the blur radius and motion distance in the code below. It is also forwarded
	/// to the advanced and native paths.
	/// </summary>
	public static LoadedAsset ApplyAdjustment(LoadedAsset source, JsonElement adjustment, double scale)
	{
		// A tone record whose values are all zero returns the source. Otherwise the GPU result is
		// used, and the native one when the GPU returns null.
		if(PhotoTone.IsRecord(adjustment)){var tone=PhotoTone.Read(adjustment);return tone.Values.Any(value=>value!=0)?GpuPixels.PhotoLight(source,tone)??NativePixels.PhotoLight(source,tone):source;}
		// Integer mixing hash used by the noise kinds, so the same seed and pixel always give the
		// same offset.
		uint Hash(uint v){v^=v>>16;v*=0x7feb352d;v^=v>>15;v*=0x846ca68b;return v^v>>16;}
		if (AdvancedFilters.Kinds.Contains(adjustment.GetProperty("kind").GetString()))
			return AdvancedFilters.Apply(source, adjustment, scale);
		// A null result means the native path did not handle this record, and the managed code
		// below runs.
		var native = NativePixels.Adjustment(source, adjustment, scale);
		if (native != null)
			return native;
		var kind=adjustment.GetProperty("kind").GetString()!;
		var values=new Dictionary<string,double>();
		switch(kind){
			case "Hue/Saturation": return HueSaturationPixels.Apply(source,adjustment);
			case "Gaussian Blur": values["Radius"]=vd(adjustment,"blurRadius",10)*scale; return Filter(source,kind,values);
			case "Motion Blur": values["Distance"]=vd(adjustment,"motionDistance",10)*scale; values["Angle"]=vd(adjustment,"motionAngle",0); return Filter(source,kind,values);
			case "Levels":
				// With no ranges this falls back to Filter with empty values, which uses Black 0,
				// White 255 and Gamma 1. Otherwise each channel goes through its own range (ranges
				// 1..3 are R, G, B, so byte c uses 3−c) and then through composite range 0.
				if(!adjustment.TryGetProperty("levels",out var levels)||!levels.TryGetProperty("ranges",out var levelRanges))return Filter(source,kind,values);
				{var levelPixels=Copy(source);for(int i=0;i<levelPixels.Pixels.Length;i+=4)for(int c=0;c<3;c++)levelPixels.Pixels[i+c]=Byte(ve(ve(levelPixels.Pixels[i+c],levelRanges[3-c]),levelRanges[0]));return levelPixels;}
			case "Exposure":
				// Without settings, Filter multiplies by 2^0 = 1. Otherwise the GPU is tried
				// first. On the CPU each channel is decoded from sRGB to linear, scaled by
				// 2^exposure, offset, clamped at 0, raised to 1/gamma and encoded back.
				if(!adjustment.TryGetProperty("exposureSettings",out var exposure))return Filter(source,kind,values);
				{var gpu=GpuPixels.Exposure(source,exposure);if(gpu!=null)return gpu;var exposurePixels=Copy(source);for(int i=0;i<exposurePixels.Pixels.Length;i+=4)for(int c=0;c<3;c++){double value=exposurePixels.Pixels[i+c]/255.0;value=value<=.04045?value/12.92:Math.Pow((value+.055)/1.055,2.4);value=Math.Pow(Math.Max(0,value*Math.Pow(2,vd(exposure,"exposure",0))+vd(exposure,"offset",0)),1/vd(exposure,"gamma",1));exposurePixels.Pixels[i+c]=Byte(255*(value<=.0031308?value*12.92:1.055*Math.Pow(value,1/2.4)-.055));}return exposurePixels;}
			case "Curves":
				// A record without curves returns the source unchanged.
				if(!adjustment.TryGetProperty("curves",out var curves))return source;
				var channels=curves.GetProperty("channels");var curvePixels=Copy(source);
				// One 256-entry table per colour channel: the channel's curve (channels 1..3 are
				// R, G, B) followed by the composite curve 0.
				byte[][] luts=Enumerable.Range(1,3).Select(c=>Enumerable.Range(0,256).Select(n=>Byte(Curve(Curve(n,c),0))).ToArray()).ToArray();
				// Points must be sorted by x, with at least two per channel and distinct x values.
				// The segment is the last one starting at or before x, clamped so inputs outside
				// the points use the end segments.
				double Curve(double x,int channel){var points=channels[channel].EnumerateArray().Select(p=>(x:vd(p,"x"),y:vd(p,"y"))).ToArray();int j=Math.Clamp(Array.FindLastIndex(points,p=>p.x<=x),0,points.Length-2);var slopes=Enumerable.Range(0,points.Length-1).Select(j=>(points[j+1].y-points[j].y)/(points[j+1].x-points[j].x)).ToArray();
					// End tangents copy the end slopes. Inner tangents are 0 where the
					// neighbouring slopes change sign or one is flat, otherwise their harmonic
					// mean, which keeps each piece monotone.
					double Tangent(int i)=>i==0?slopes[0]:i==points.Length-1?slopes[^1]:slopes[i-1]*slopes[i]<=0?0:2/(1/slopes[i-1]+1/slopes[i]);
					// Cubic Hermite interpolation with t clamped to 0..1. For the two-point
					// identity curve (0,0),(255,255) every tangent is 1 and the output equals x.
					double w=points[j+1].x-points[j].x,t=Math.Clamp((x-points[j].x)/w,0,1);return Math.Clamp((2*t*t*t-3*t*t+1)*points[j].y+(t*t*t-2*t*t+t)*w*Tangent(j)+(-2*t*t*t+3*t*t)*points[j+1].y+(t*t*t-t*t)*w*Tangent(j+1),0,255);}
				// luts[0] is red, so byte c (B, G, R order) uses luts[2−c].
				for(int i=0;i<curvePixels.Pixels.Length;i+=4)for(int c=0;c<3;c++)curvePixels.Pixels[i+c]=luts[2-c][(int)curvePixels.Pixels[i+c]];return curvePixels;
			case "Gradient Map":
				// Without settings the map runs from black shadows to white highlights.
				var gradient=adjustment.TryGetProperty("gradientMapSettings",out var map)?map:JsonSerializer.SerializeToElement(new{shadows=new{red=0.0,green=0.0,blue=0.0},highlights=new{red=1.0,green=1.0,blue=1.0}});
				var shadows=gradient.GetProperty("shadows");var highlights=gradient.GetProperty("highlights");
				if(gradient.TryGetProperty("reversed",out var reversed)&&reversed.ValueKind==JsonValueKind.True)(shadows,highlights)=(highlights,shadows);
				var mapped=Copy(source);
				// Rec. 709 luminance from R, G, B blends shadow into highlight. Colours are read
				// in blue, green, red order to match the bytes. A missing highlight component
				// counts as 1 and a missing shadow component as 0.
				for(int i=0;i<mapped.Pixels.Length;i+=4){double luminance=(source.Pixels[i+2]*.2126+source.Pixels[i+1]*.7152+source.Pixels[i]*.0722)/255;int k=0;foreach(var color in new[]{"blue","green","red"})mapped.Pixels[i+k++]=Byte(255*(vd(shadows,color)+(vd(highlights,color,1)-vd(shadows,color))*luminance));}
				return mapped;
			case "Color Balance":
				if(!adjustment.TryGetProperty("colorBalanceSettings",out var balance))return source;
				var balanced=Copy(source);
				for(int i=0;i<balanced.Pixels.Length;i+=4){var input=new[]{source.Pixels[i+2]/255.0,source.Pixels[i+1]/255.0,source.Pixels[i]/255.0};var output=new double[3];string[] suffixes={"CyanRed","MagentaGreen","YellowBlue"};
					// Each tonal band weighs at most .7. For x=0 only the shadow weight is on
					// (.7), and for x=.5 only the mid weight is (.7). Slider values are percents
					// added in 0..1 units.
					for(int c=0;c<3;c++){double x=input[c];double shadow=Math.Clamp((x-.333)/-.25+.5,0,1)*.7,high=Math.Clamp((x+.333-1)/.25+.5,0,1)*.7,mid=Math.Clamp((x-.333)/.25+.5,0,1)*Math.Clamp((x+.333-1)/-.25+.5,0,1)*.7;output[c]=Math.Clamp(x+(vd(balance,"shadow"+suffixes[c],0)*shadow+vd(balance,"mid"+suffixes[c],0)*mid+vd(balance,"highlight"+suffixes[c],0)*high)/100,0,1);}
					// Luminosity is preserved unless preserveLuminosity is explicitly false.
					double luma=input[0]*.299+input[1]*.587+input[2]*.114,newLuma=output[0]*.299+output[1]*.587+output[2]*.114;bool preserve=!balance.TryGetProperty("preserveLuminosity",out var keep)||keep.ValueKind!=JsonValueKind.False;
					// Scales the output back to the input's Rec. 601 luma, skipped when the new
					// luma is near zero. Channel c is written to byte 2−c to keep BGR order.
					for(int c=0;c<3;c++)balanced.Pixels[i+2-c]=Byte(output[c]*(preserve&&newLuma>.0001?luma/newLuma:1)*255);}
				return balanced;
			case "Grain": case "Add Noise":
				// Grain reads grainSettings when present. Add Noise reads its values from the
				// record itself.
				var noise=kind=="Grain"&&adjustment.TryGetProperty("grainSettings",out var grain)?grain:adjustment;
				// Grain is always monochrome. Amount is a percent of 255, so 10 gives offsets
				// within ±12.75.
				uint seed=(uint)vd(noise,kind=="Grain"?"seed":"noiseSeed");double amount=vd(noise,kind=="Grain"?"amount":"noiseAmount",10)/100*255;bool monochrome=kind=="Grain"||noise.TryGetProperty("noiseMonochromatic",out var mono)&&mono.ValueKind==JsonValueKind.True;var noisy=Copy(source);
				// Each pixel's hash comes from its index xor the seed. Monochrome noise uses the
				// same hash for all three channels, so they get one offset. The low 16 bits are
				// mapped to −.5..+.5 of the amount.
				for(int i=0;i<noisy.Pixels.Length;i+=4){uint h=Hash((uint)(i/4)^seed);for(int c=0;c<3;c++){double offset=((Hash(h^(uint)(monochrome?0:c*-1640531535))&65535)/65535.0-.5)*amount;noisy.Pixels[i+c]=Byte(source.Pixels[i+c]+offset);}}
				return noisy;
			case "Black & White":
				var bw=adjustment.TryGetProperty("blackWhiteSettings",out var mix)?mix:adjustment;var toned=Copy(source);bool tint=bw.TryGetProperty("tint",out var tinted)&&tinted.ValueKind==JsonValueKind.True;
				// The weights follow the hue sectors: reds, yellows, greens, cyans, blues, magentas.
				// The grey is the smallest channel plus the step to the middle one weighted by the
				// secondary colour and the step to the largest weighted by the primary, so pure red
				// at the default 40 gives 102 and white stays white.
				double[] weights={vd(bw,"reds",40),vd(bw,"yellows",60),vd(bw,"greens",40),vd(bw,"cyans",60),vd(bw,"blues",20),vd(bw,"magentas",80)};
				for(int i=0;i<toned.Pixels.Length;i+=4){double b=source.Pixels[i],g=source.Pixels[i+1],r=source.Pixels[i+2],max=Math.Max(r,Math.Max(g,b)),min=Math.Min(r,Math.Min(g,b)),mid=r+g+b-max-min;
					// Primary is the sector of the largest channel (red 0, green 2, blue 4, with
					// red winning ties). Secondary is the neighbouring sector on the side of the
					// larger remaining channel.
					int primary=max==r?0:max==g?2:4,secondary=primary==0?(g>=b?1:5):primary==2?(r>=b?1:3):(g>=r?3:5);double grey=Math.Clamp(min+(mid-min)*weights[secondary]/100+(max-mid)*weights[primary]/100,0,255);
					if(!tint){toned.Pixels[i]=toned.Pixels[i+1]=toned.Pixels[i+2]=Byte(grey);continue;}
					// With tint on, the grey becomes the lightness of a colour with the tint hue
					// and saturation.
					var (tr,tg,tb)=HueSaturationPixels.Rgb(vd(bw,"tintHue",40),vd(bw,"tintSaturation",20)/100,grey/255);toned.Pixels[i]=Byte(tb*255);toned.Pixels[i+1]=Byte(tg*255);toned.Pixels[i+2]=Byte(tr*255);}
				return toned;
			case "Invert": return Filter(source,kind,values);
			default: throw new NotSupportedException($"暂未支持“{UiStrings.Text(kind)}”调整。");
		}
	}
	/// <summary>
	/// Maps slider names to the record fields ApplyAdjustment reads. Kinds not listed get a record
	/// with only "kind".
	/// </summary>
	public static JsonElement Adjustment(string kind, IReadOnlyDictionary<string,double> values)
	{
		double V(string name,double fallback=0)=>values.TryGetValue(name,out var value)?value:fallback;
		var payload=new Dictionary<string,object>{["kind"]=kind};
		switch(kind){
			case "Hue/Saturation": payload["hue"]=V("Hue");payload["saturation"]=V("Saturation");payload["lightness"]=V("Lightness");break;
			case "Black & White": payload["blackWhiteSettings"]=new{reds=V("Reds",40),yellows=V("Yellows",60),greens=V("Greens",40),cyans=V("Cyans",60),blues=V("Blues",20),magentas=V("Magentas",80),tint=V("Tint")>0,tintHue=V("Tint Hue",40),tintSaturation=V("Tint Saturation",20)};break;
			// Range 0 is the composite that carries the sliders. The R, G and B ranges are
			// identity.
			case "Levels": payload["levels"]=new{channel="RGB",ranges=Enumerable.Range(0,4).Select(c=>c==0?new{black=V("Black"),gamma=V("Gamma",1),white=V("White",255),outputBlack=0,outputWhite=255}:new{black=0.0,gamma=1.0,white=255.0,outputBlack=0,outputWhite=255}).ToArray()};break;
			case "Exposure": payload["exposureSettings"]=new{exposure=V("Exposure"),offset=V("Offset"),gamma=V("Gamma",1)};break;
			case "Curves":
				// The composite curve bends only at x=128 through the Midtone value. The other
				// channels are straight lines.
				var pts=Enumerable.Range(0,4).Select(c=>c==0?new[]{new{x=0.0,y=0.0},new{x=128.0,y=V("Midtone",128)},new{x=255.0,y=255.0}}:new[]{new{x=0.0,y=0.0},new{x=255.0,y=255.0}}).ToArray();payload["curves"]=new{channel="RGB",channels=pts};break;
			// Only the midtone sliders are set, and luminosity is always preserved.
			case "Color Balance": payload["colorBalanceSettings"]=new{midCyanRed=V("Cyan / Red"),midMagentaGreen=V("Magenta / Green"),midYellowBlue=V("Yellow / Blue"),preserveLuminosity=true};break;
			case "Gaussian Blur": payload["blurRadius"]=V("Radius",10);break;
			case "Motion Blur": payload["motionAngle"]=V("Angle");payload["motionDistance"]=V("Distance",10);break;
			// A fixed seed makes repeated runs produce identical noise.
			case "Add Noise": payload["noiseAmount"]=V("Amount",10);payload["noiseSeed"]=12345;break;
			case "Grain": payload["grainSettings"]=new{amount=V("Amount",25),size=V("Size",1.5),roughness=V("Roughness",50),seed=12345};break;
		}
		return JsonSerializer.SerializeToElement(payload);
	}
	public static JsonElement BrightnessContrast(double brightness, double contrast)
	{
		// Samples 17 points at 255/16 steps. Contrast 50 doubles the slope around mid-grey, so
		// with brightness 0, input 63.75 maps to 0 and 191.25 to 255.
		var points=Enumerable.Range(0,17).Select(index=>{double input=index*255.0/16;double output=Math.Clamp(((input/255-.5)*Math.Pow(2,contrast/50)+.5+brightness/100)*255,0,255);return new{x=input,y=output};}).ToArray();
		var identity=new[]{new{x=0.0,y=0.0},new{x=255.0,y=255.0}};
		// The curve goes on the composite channel. The raw values and legacy flag are stored in
		// the record too.
		return JsonSerializer.SerializeToElement(new{kind="Curves",legacy=true,brightness,contrast,curves=new{channel="RGB",channels=new[]{points,identity,identity,identity}}});
	}
	/// <summary>
	/// Math.Round rounds halves to even, so 127.5 becomes 128 and 126.5 becomes 126, then the value
	/// is clamped to 0..255.
	/// </summary>
	public static byte Byte(double value) => (byte)Math.Clamp(Math.Round(value),0,255);
	/// <summary>
	/// A missing key or a non-number value gives the fallback.
	/// </summary>
	internal static double vd(JsonElement obj,string key,double fallback=0)=>obj.TryGetProperty(key,out var v)&&v.ValueKind==JsonValueKind.Number?v.GetDouble():fallback;
	/// <summary>
	/// Example: black 20, white 220, gamma 1, value 120 gives (100/200)=.5, which maps to 127.5 on
	/// a 0..255 output. A white/black gap below 1 is treated as 1.
	/// </summary>
	internal static double ve(double value,JsonElement range)=>vd(range,"outputBlack")+Math.Pow(Math.Clamp((value-vd(range,"black"))/Math.Max(1,vd(range,"white",255)-vd(range,"black")),0,1),1/vd(range,"gamma",1))*(vd(range,"outputWhite",255)-vd(range,"outputBlack"));
}
