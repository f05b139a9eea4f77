/*
 * Decodes GIF bytes stored in a project's supplements into coalesced frames and per-frame delays,
 * then maps a GIF layer's frame order and timing onto those frames. It also swaps the layer's
 * displayed asset from one frame to another. Before another frame is selected or an export starts,
 * StoreCurrent writes the selected frame's edited pixels back as a PNG supplement, and Frame
 * prefers those saved pixels over re-decoding. Validate checks a layer record against its decoded
 * source. Export renders each ordered frame through the compositor on a snapshot and writes a
 * quantized, looping GIF.
 */
using System.IO;
using System.Runtime.CompilerServices;
using ImageMagick;

namespace Compositor.Windows;

public static class GifAnimation
{
    /// <summary>
    /// Entries are keyed by array identity, not content, and live as long as the byte array does. A
    /// new array under the same supplement name is decoded again, but bytes changed in place inside
    /// the same array would return the cached frames.
    /// </summary>
    private static readonly ConditionalWeakTable<byte[], DecodedGif> Cache = new();
    public const long MaxDecodedPixels = 32_000_000L;

    public static string SourceName(Guid id) => id.ToString("D").ToUpperInvariant() + ".gif";
    public static string FrameName(Guid id, int index) =>
        id.ToString("D").ToUpperInvariant() + $".frame-{index}.png";

    /// <summary>
    /// Ping reads only headers, so frame count, format and size are checked before the full pixel
    /// decode. Size takes the larger of frame and page dimensions because Coalesce turns every
    /// frame into a full canvas. Example: 100 frames at 800x450 give 36,000,000 pixels, which
    /// exceeds the 32,000,000 budget and is rejected.
    /// </summary>
    public static DecodedGif Decode(byte[] bytes) => Cache.GetValue(bytes, data =>
    {
        using var collection = new MagickImageCollection();
        collection.Ping(data);
        if (collection.Count is < 1 or > 4096 || collection.Any(i => i.Format != MagickFormat.Gif))
            throw new InvalidDataException("GIF 格式或帧数无效（最多 4096 帧）。");
        long width = collection.Max(i => (long)Math.Max(i.Width, i.Page.Width));
        long height = collection.Max(i => (long)Math.Max(i.Height, i.Page.Height));
        PixelEngine.CheckSize((int)width, (int)height);
        if (width * height * collection.Count > MaxDecodedPixels)
            throw new InvalidDataException("动画解码超过 3200 万总像素预算，请缩小尺寸或减少帧数。");
        collection.Read(data);
        collection.Coalesce();
        var frames = collection.Select(i => PixelEngine.FromMagick(i, false)).ToArray();
        // A delay in seconds is AnimationDelay divided by ticks per second; Max(1, …) prevents
        // division by zero. For example, 10 ticks at 100 per second gives 0.1 s, and a zero delay
        // is clamped up to 0.02 s.
        var delays = collection.Select(i => Math.Clamp((double)i.AnimationDelay /
            Math.Max(1, i.AnimationTicksPerSecond), 0.02, 655.35)).ToArray();
        return new DecodedGif(frames, delays);
    });

    /// <summary>
    /// An explicit FrameOrder is copied as it is, and DeletedFrameIndices is ignored. Otherwise
    /// each source frame that is not deleted gets a reference whose logical index equals its source
    /// index.
    /// </summary>
    public static List<GifFrameReference> Order(GifRecord gif, DecodedGif source) =>
        gif.FrameOrder?.ToList() ?? Enumerable.Range(0, source.Frames.Length)
            .Where(i => gif.DeletedFrameIndices?.Contains(i) != true)
            .Select(i => new GifFrameReference(i, i)).ToList();

    /// <summary>
    /// A uniform delay wins in "Same for all" mode. Otherwise a per-frame override matched on the
    /// logical Index is used, and failing that, the source delay at SourceIndex.
    /// </summary>
    public static double Delay(GifRecord gif, DecodedGif source, GifFrameReference frame) =>
        gif.Timing?.Mode == "Same for all" ? gif.Timing.UniformDelay
            : gif.Timing?.FrameDelays.FirstOrDefault(d => d.Index == frame.Index)?.Duration
                ?? source.Delays[frame.SourceIndex];

    /// <summary>
    /// Throws InvalidDataException at the first rule broken. It expects layer.Gif to be set and its
    /// source file to be present in Supplements.
    /// </summary>
    public static void Validate(ProjectDocument document, ProjectLayerRecord layer)
    {
        var gif = layer.Gif!;
        if (layer.Group || layer.Shape != null || layer.Text != null || (layer.Extra?.ContainsKey("adjustment") == true)
            || gif.SourceFile != SourceName(layer.Id))
            throw new InvalidDataException("GIF 图层记录无效。");
        var source = Decode(document.Supplements[gif.SourceFile]);
        var order = Order(gif, source);
        var ids = order.Select(f => f.Index).ToHashSet();
        // Logical indices must be unique and lie in 0..8191, each SourceIndex must point at a
        // decoded frame, and the selected index must be one of the logical indices.
        if (order.Count is < 1 or > 4096 || ids.Count != order.Count ||
            order.Any(f => f.Index is < 0 or >= 8192 || f.SourceIndex < 0 || f.SourceIndex >= source.Frames.Length) ||
            !ids.Contains(gif.SelectedFrameIndex))
            throw new InvalidDataException("GIF 帧顺序或选中帧无效。");
        // Each saved file name must equal FrameName for its own layer and index. Comparing the
        // Distinct count with the total count rejects duplicate indices.
        if (gif.FramePixels?.Any(p => !ids.Contains(p.Index) || p.ImageFile != FrameName(layer.Id, p.Index)) == true ||
            gif.FramePixels?.Select(p => p.Index).Distinct().Count() != gif.FramePixels?.Count)
            throw new InvalidDataException("GIF 帧像素记录无效。");
        if (gif.Timing is { } timing &&
            (timing.Mode is not ("Frame delay" or "Same for all") || !ValidDelay(timing.UniformDelay) ||
             timing.FrameDelays.Any(d => !ids.Contains(d.Index) || !ValidDelay(d.Duration))))
            throw new InvalidDataException("GIF 帧时长无效。");
        if (gif.Geometry is { } geo)
        {
            PixelEngine.CheckSize(geo.Width, geo.Height);
            // A determinant near zero means the 2x2 matrix cannot be inverted, and Frame divides
            // by it.
            if (!new[] { geo.A, geo.B, geo.C, geo.D, geo.Tx, geo.Ty }.All(n => double.IsFinite(n) && Math.Abs(n) <= 1_000_000) ||
                Math.Abs(geo.A * geo.D - geo.B * geo.C) < 1e-15)
                throw new InvalidDataException("GIF 几何变换无效。");
        }
    }

    private static bool ValidDelay(double value) => double.IsFinite(value) && value is >= .02 and <= 655.35;

    /// <summary>
    /// With useSelected, the live asset stands in for the selected frame so unsaved edits show.
    /// Otherwise the saved PNG is used, and failing that, the decoded source frame, resampled when
    /// Geometry is set.
    /// </summary>
    public static LoadedAsset Frame(ProjectDocument document, ProjectLayerRecord layer, int index, bool useSelected = true)
    {
        var gif = layer.Gif!;
        if (useSelected && index == gif.SelectedFrameIndex) return document.Assets[layer.Id];
        if (gif.FramePixels?.FirstOrDefault(f => f.Index == index) is { } saved)
        {
            using var magick = new MagickImage(document.Supplements[saved.ImageFile]);
            return PixelEngine.FromMagick(magick, false);
        }
        var source = Decode(document.Supplements[gif.SourceFile]);
        var frame = source.Frames[Order(gif, source).First(f => f.Index == index).SourceIndex];
        if (gif.Geometry is not { } g) return frame;
        var result = new byte[g.Width * g.Height * 4];
        var det = g.A * g.D - g.B * g.C;
        Parallel.For(0, g.Height, y =>
        {
            for (int x = 0; x < g.Width; x++)
            {
                // Inverse mapping: each output pixel centre is normalised to 0..1, shifted by the
                // translation, and multiplied by the inverse of the matrix. With A=D=1, B=C=0 and
                // no translation, u equals (x+.5)/Width, so sampling lands on the matching source
                // pixel centre.
                double tx = ((x + .5) / g.Width) - g.Tx, ty = ((y + .5) / g.Height) - g.Ty;
                double u = (g.D * tx - g.C * ty) / det, v = (-g.B * tx + g.A * ty) / det;
                PerspectiveTransform.Sample(frame, u * frame.Width - .5, v * frame.Height - .5,
                    result, (y * g.Width + x) * 4, g.Sampling == "Nearest");
            }
        });
        return PixelEngine.Asset(g.Width, g.Height, result, false);
    }

    /// <summary>
    /// Does nothing when there is no GIF or no live asset. Any earlier record for the selected
    /// index is removed first, so FramePixels keeps one entry per index.
    /// </summary>
    public static void StoreCurrent(ProjectDocument document, ProjectLayerRecord layer)
    {
        var gif = layer.Gif;
        if (gif is null || !document.Assets.TryGetValue(layer.Id, out var asset)) return;
        var file = FrameName(layer.Id, gif.SelectedFrameIndex);
        using var magick = PixelEngine.ToMagick(asset);
        document.Supplements[file] = magick.ToByteArray(MagickFormat.Png);
        (gif.FramePixels ??= []).RemoveAll(f => f.Index == gif.SelectedFrameIndex);
        gif.FramePixels.Add(new GifFramePixels(gif.SelectedFrameIndex, file));
    }

    public static void SelectFrame(ProjectDocument document, ProjectLayerRecord layer, int index)
    {
        // Storing first keeps the outgoing frame's edits. Frame is then called with useSelected
        // false so it does not simply return the current asset when index equals the selected one.
        StoreCurrent(document, layer);
        var next = Frame(document, layer, index, false);
        layer.Gif!.SelectedFrameIndex = index;
        document.Assets[layer.Id] = next;
    }

    public static void CloneAssets(ProjectDocument document, ProjectLayerRecord original, ProjectLayerRecord copy)
    {
        var gif = copy.Gif;
        if (gif is null) return;
        // The same byte arrays are stored under names keyed by copy.Id, so the copy passes
        // Validate's name checks.
        document.Supplements[SourceName(copy.Id)] = document.Supplements[gif.SourceFile];
        gif.SourceFile = SourceName(copy.Id);
        if (gif.FramePixels is not null)
            gif.FramePixels = gif.FramePixels.Select(f =>
            {
                var file = FrameName(copy.Id, f.Index);
                document.Supplements[file] = document.Supplements[f.ImageFile];
                return new GifFramePixels(f.Index, file);
            }).ToList();
    }

    public static async Task Export(ProjectDocument document, Guid animatedLayer, string path,
        CancellationToken cancellationToken, IProgress<double>? progress = null) =>
        await Task.Run(() =>
        {
            // StoreCurrent and the per-frame asset swaps below act on the snapshot rather than on
            // document.
            var snapshot = document.Snapshot();
            var layer = snapshot.Manifest.Layers.First(l => l.Id == animatedLayer);
            var gif = layer.Gif!;
            StoreCurrent(snapshot, layer);
            var source = Decode(snapshot.Supplements[gif.SourceFile]);
            var order = Order(gif, source);
            // The budget covers canvas size times frame count. For example, 1920x1080 with 16
            // frames gives 33,177,600 pixels and is refused.
            if ((long)snapshot.Manifest.Width * snapshot.Manifest.Height * order.Count > MaxDecodedPixels)
                throw new InvalidOperationException("导出动画超过 3200 万总像素预算，请缩小画布或减少帧数。");
            using var collection = new MagickImageCollection();
            for (int i = 0; i < order.Count; i++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                snapshot.Assets[layer.Id] = Frame(snapshot, layer, order[i].Index, false);
                var rendered = CompositorRenderer.Render(
                    snapshot, Math.Max(snapshot.Manifest.Width, snapshot.Manifest.Height));
                var magick = PixelEngine.ToMagick(PixelEngine.Asset(rendered.Width, rendered.Height,
                    rendered.Pixels, false));
                magick.AnimationTicksPerSecond = 100;
                // Seconds become hundredths: 0.1 s becomes 10, clamped to 2..65535.
                magick.AnimationDelay = (uint)Math.Clamp(Math.Round(Delay(gif, source, order[i]) * 100), 2, 65535);
                // An iteration count of 0 makes the GIF loop forever, and background disposal
                // clears each frame before the next one is drawn.
                magick.AnimationIterations = 0;
                magick.GifDisposeMethod = GifDisposeMethod.Background;
                collection.Add(magick);
                progress?.Report((i + 1.0) / order.Count);
            }
            cancellationToken.ThrowIfCancellationRequested();
            // GIF palettes hold at most 256 colours, so all frames are reduced before encoding.
            collection.Quantize(new QuantizeSettings { Colors = 256 });
            var bytes = collection.ToByteArray(MagickFormat.Gif);
            cancellationToken.ThrowIfCancellationRequested();
            File.WriteAllBytes(path, bytes);
        }, cancellationToken);
}
