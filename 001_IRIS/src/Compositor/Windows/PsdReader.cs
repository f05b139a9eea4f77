/*
 * Parses an 8-bit RGB Photoshop stream in a fixed order: header, color-mode data, image resources
 * (for resolution), then the layer records, then each layer's channel data, and only when no
 * layers exist the flat composite. Layer records are all read first and checked against a pixel
 * budget, cropping to the canvas if needed, before any channel is decoded. Assemble then walks the
 * decoded layers bottom-up, rebuilding group nesting with a stack and tracking clipping bases per
 * parent. Anything it cannot represent becomes a PsdConversion note, and the finished manifest is
 * validated before being returned.
 */
using System.Buffers.Binary;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Text.Json;

namespace Compositor.Windows;

/// <summary>
/// Reads a subset-safe Photoshop PSD/PSB snapshot and maps its layer tree into
/// the editable Compositor document. Effects, smart-object links, text/vector
/// controls and unsupported adjustments are converted to flat pixels with a
/// localized note when the original Photoshop data cannot be represented.
/// </summary>
public static class PsdReader
{
    /// <summary>
    /// Keys whose block length is stored as 8 bytes in version 2 (PSB) files; every other key keeps
    /// a 4-byte length unless its signature is "8B64".
    /// </summary>
    private static readonly HashSet<string> LargeKeys = new(StringComparer.Ordinal)
    {
        "LMsk", "Lr16", "Lr32", "Layr", "Mt16", "Mt32", "Mtrn", "Alph", "FMsk",
        "lnk2", "FEid", "FXid", "PxSD"
    };

    /// <summary>
    /// Maps four-character blend keys, including trailing spaces, to editor blend mode names. Keys
    /// missing here fall back to Normal with a note in Assemble.
    /// </summary>
    private static readonly Dictionary<string, string> BlendModes = new(StringComparer.Ordinal)
    {
        ["norm"] = "Normal", ["mul "] = "Multiply", ["scrn"] = "Screen", ["over"] = "Overlay",
        ["sLit"] = "Soft Light", ["dark"] = "Darken", ["lite"] = "Lighten", ["diff"] = "Difference",
        ["div "] = "Color Dodge", ["idiv"] = "Color Burn", ["hue "] = "Hue", ["sat "] = "Saturation",
        ["colr"] = "Color", ["lum "] = "Luminosity", ["lbrn"] = "Linear Burn", ["lddg"] = "Linear Dodge (Add)",
        ["hLit"] = "Hard Light", ["vLit"] = "Vivid Light", ["lLit"] = "Linear Light", ["pLit"] = "Pin Light",
        ["hMix"] = "Hard Mix", ["smud"] = "Exclusion", ["fsub"] = "Subtract", ["fdiv"] = "Divide"
    };

    /// <summary>
    /// Checks only the first four bytes, so a file shorter than four bytes returns false rather
    /// than throwing.
    /// </summary>
    public static bool Matches(string path)
    {
        using var stream = File.OpenRead(path);
        Span<byte> signature = stackalloc byte[4];
        return stream.Read(signature) == 4 && signature.SequenceEqual("8BPS"u8);
    }

    public static PsdImport Load(string path)
    {
        using var stream = File.OpenRead(path);
        return Read(stream);
    }

    public static PsdImport Read(Stream stream)
    {
        // Header fields are read strictly in stream order, so each read below depends on the ones
        // before it.
        var file = new PsdBinary(stream, 0, stream.Length);
        if (file.String(4) != "8BPS") throw PsdBinary.Damaged();
        var version = file.U16();
        // Version 1 is PSD and version 2 is PSB. The flag decides whether several lengths later
        // are read as 4 or 8 bytes.
        if (version is not (1 or 2)) throw new NotSupportedException("不支持此 Photoshop 文件版本。");
        var large = version == 2;
        // Skips the six reserved header bytes.
        file.Skip(6);
        var channels = file.U16();
        var height = checked((int)file.U32());
        var width = checked((int)file.U32());
        var depth = file.U16();
        var colorMode = file.U16();
        // Only depth 8 with color mode 3 is accepted, which is the combination the error message
        // names as 8-bit RGB.
        if (depth != 8 || colorMode != 3) throw new NotSupportedException("当前仅支持导入 8 位 RGB Photoshop 文件。");
        if (channels is < 3 or > 56) throw PsdBinary.Damaged();
        PixelEngine.CheckSize(width, height);

        // Color-mode data is skipped whole, since RGB needs none of it.
        file.Skip(file.U32());
        var resources = file.Section(file.U32());
        double resolution = 72;
        // Each resource needs at least 12 bytes for signature, id, name and size, so a shorter
        // tail ends the loop.
        while (resources.Remaining >= 12)
        {
            if (resources.String(4) != "8BIM") throw PsdBinary.Damaged();
            var id = resources.U16();
            var nameLength = resources.U8();
            // The name is a Pascal string padded to an even total. Length 0 skips 1 more byte (2
            // in all). Length 3 skips 3 (4 in all).
            resources.Skip(nameLength + ((nameLength + 1) % 2));
            var size = resources.U32();
            var data = resources.Section(size);
            // Resource 1005 is read as a 16.16 fixed-point value, so 0x00480000 gives 72. The
            // result is clamped to 1–9600.
            if (id == 1005 && data.Remaining >= 4) resolution = Math.Clamp(data.U32() / 65536d, 1, 9600);
            // Resource data is padded to even length, and the padding lies outside the sub-section
            // just taken.
            if (size % 2 != 0) resources.Skip(1);
        }

        var document = new ProjectDocument
        {
            Manifest = new ProjectManifest { Width = width, Height = height, Resolution = resolution },
            IsDirty = true
        };
        var notes = new List<PsdConversion>();
        // The layer and mask section length is 8 bytes in PSB and 4 in PSD.
        var global = file.Section(large ? checked((long)file.Length64()) : file.U32());
        var raw = new List<RawLayer>();
        if (global.Remaining >= (large ? 8 : 4))
        {
            var infoLength = checked((long)(large ? global.Length64() : global.U32()));
            var info = global.Section(infoLength);
            if (info.Remaining > 0)
            {
                // A negative record count is accepted by taking its magnitude.
                var count = Math.Abs((int)info.I16());
                if (count > 10000) throw new InvalidDataException("Photoshop 图层数量超过文档上限。");
                for (var i = 0; i < count; i++) raw.Add(ReadLayer(info, large));
                // Cropping happens only when the uncropped layers break the budget. Layers that
                // already fit keep their off-canvas pixels.
                if (!FitsBudget(raw))
                {
                    foreach (var layer in raw) layer.Crop(width, height);
                    if (!FitsBudget(raw)) throw new InvalidDataException("Photoshop 图层超过文档像素预算。");
                }
                // Channel data follows all records in the same order, so layers are decoded in the
                // order they were read.
                foreach (var layer in raw) DecodeLayer(info, layer, large);
            }
        }
        if (raw.Count == 0)
        {
            // Photoshop omits the Layer and Mask Information section for a
            // background-only canvas; the flat composite is its only pixel data.
            var preview = ReadComposite(file, width, height, channels, large);
            var id = Guid.NewGuid();
            document.Manifest.Layers.Add(new ProjectLayerRecord
            {
                Id = id,
                Name = "Background",
                ImageFile = ProjectStore.ImageName(id),
                Transform = new LayerTransformRecord { Size = new SizeValue(width, height) }
            });
            document.Assets[id] = preview;
        }
        else Assemble(raw, document, notes);
        // The last non-group layer becomes active; if every layer is a group, the last layer is
        // chosen.
        document.Manifest.ActiveLayerId = document.Manifest.Layers.LastOrDefault(layer => !layer.Group)?.Id
            ?? document.Manifest.Layers.LastOrDefault()?.Id;
        ProjectStore.Validate(document.Manifest);
        return new PsdImport(document, notes);
    }

    private static RawLayer ReadLayer(PsdBinary record, bool large)
    {
        // Source keeps the stored rectangle for decoding; Bounds may later shrink through Crop.
        var layer = new RawLayer { Source = Bounds(record) };
        layer.Bounds = layer.Source;
        var channelCount = record.U16();
        if (channelCount > 56) throw PsdBinary.Damaged();
        for (var i = 0; i < channelCount; i++)
            layer.Channels.Add(((int)record.I16(), checked((long)(large ? record.Length64() : record.U32()))));
        if (record.String(4) != "8BIM") throw PsdBinary.Damaged();
        layer.BlendKey = record.String(4);
        layer.Opacity = record.U8();
        layer.Clipping = record.U8() != 0;
        // Bit 1 of the flags byte marks the layer hidden; the following filler byte is skipped.
        layer.Hidden = (record.U8() & 2) != 0;
        record.Skip(1);

        // The extra-data block is taken as its own section, so the mask, ranges, name and tagged
        // blocks cannot read past it.
        var extra = record.Section(record.U32());
        var mask = extra.Section(extra.U32());
        // Eighteen bytes cover the 16-byte rectangle plus the default-color and flags bytes. A
        // shorter mask block is treated as no mask.
        if (mask.Remaining >= 18)
        {
            layer.HasMask = true;
            layer.MaskSource = layer.MaskBounds = Bounds(mask);
            layer.MaskDefault = mask.U8();
            var flags = mask.U8();
            layer.MaskDisabled = (flags & 2) != 0;
            // Flag bit 0 set means the mask is unlinked, so linking is its inverse.
            layer.MaskLinked = (flags & 1) == 0;
            layer.MaskFromRender = (flags & 8) != 0;
            // User/vector mask extension bytes depend on the producing product.
        }
        // Blending-range data is skipped by its length.
        extra.Skip(extra.U32());
        var nameLength = extra.U8();
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        // Code page 10000 needs the code-pages provider registered first, or GetEncoding throws on
        // .NET. A later "luni" block replaces this name.
        layer.Name = Encoding.GetEncoding(10000).GetString(extra.Bytes(nameLength)).TrimEnd('\0');
        // The name, with its length byte, is padded to a multiple of four. Length 5 gives (4 - 6 %
        // 4) % 4 = 2 padding bytes, 8 in all.
        extra.Skip((4 - ((nameLength + 1) % 4)) % 4);

        // Every tagged block has at least a 4-byte signature, a 4-byte key and a 4-byte length, so
        // a shorter tail is ignored.
        while (extra.Remaining >= 12)
        {
            var signature = extra.String(4);
            var key = extra.String(4);
            if (signature is not ("8BIM" or "8B64")) throw PsdBinary.Damaged();
            var length = checked((long)(signature == "8B64" || large && LargeKeys.Contains(key) ? extra.Length64() : extra.U32()));
            var block = extra.Section(length);
            // Only these keys keep their bytes, each capped at 4 MiB. A repeated key overwrites
            // the earlier copy.
            if (key is "luni" or "lsct" or "lsdk" or "iOpa" || PsdAdjustments.Keys.Contains(key))
            {
                if (length > 4 * 1024 * 1024) throw new InvalidDataException("Photoshop 图层元数据超过大小上限。");
                layer.Extra[key] = block.Bytes(checked((int)length));
                if (key == "luni")
                {
                    var unicode = new PsdBinary(new MemoryStream(layer.Extra[key]), 0, length);
                    var count = checked((int)unicode.U32());
                    // The count is UTF-16 code units and must fit inside the block after its
                    // 4-byte prefix. It is also capped at 8192.
                    if (count > (length - 4) / 2 || count > 8192) throw PsdBinary.Damaged();
                    layer.Name = Encoding.BigEndianUnicode.GetString(layer.Extra[key], 4, count * 2).TrimEnd('\0');
                }
                // The first four big-endian bytes give the section type that Assemble uses: 1 or 2
                // for a group, 3 for the bounding divider.
                if (key is "lsct" or "lsdk" && length >= 4)
                    layer.Section = checked((int)System.Buffers.Binary.BinaryPrimitives.ReadUInt32BigEndian(layer.Extra[key]));
                // Fill opacity is taken from the block's first byte, on a 0–255 scale like
                // Opacity.
                if (key == "iOpa" && length > 0) layer.Fill = layer.Extra[key][0];
            }
            // Other metadata blocks are only recorded by key.
            else layer.Extra.TryAdd(key, []);
            // Blocks are padded to even length, and the padding lies outside the block's section.
            if (length % 2 != 0) extra.Skip(1);
        }
        return layer;
    }

    private static PsdBounds Bounds(PsdBinary data)
    {
        // The four coordinates are read in top, left, bottom, right order.
        var top = data.I32();
        var left = data.I32();
        var bottom = data.I32();
        var right = data.I32();
        // Widths and heights must be 0–300,000 and the left and top offsets within ±1,000,000. The
        // long casts keep the subtraction from overflowing.
        if ((long)right - left is < 0 or > 300_000 || (long)bottom - top is < 0 or > 300_000 ||
            Math.Abs((long)left) > 1_000_000 || Math.Abs((long)top) > 1_000_000) throw PsdBinary.Damaged();
        return new PsdBounds(left, top, right, bottom);
    }

    private static bool FitsBudget(List<RawLayer> layers)
    {
        long pixels = 0, masks = 0;
        foreach (var layer in layers)
        {
            // Any layer or mask wider or taller than 30,000 fails the budget before anything is
            // summed.
            if (layer.Bounds.Width > 30_000 || layer.Bounds.Height > 30_000 || layer.HasMask &&
                (layer.MaskBounds.Width > 30_000 || layer.MaskBounds.Height > 30_000)) return false;
            // Group and divider records add no colour pixels because DecodeLayer never builds an
            // image for them. Their masks still count.
            if (layer.Section == 0) pixels += layer.Bounds.Pixels;
            if (layer.HasMask) masks += layer.MaskBounds.Pixels;
            // Colour pixels and mask pixels each have their own 100,000,000 limit, checked after
            // every layer so a large file fails early.
            if (pixels > 100_000_000 || masks > 100_000_000) return false;
        }
        return true;
    }

    private static void DecodeLayer(PsdBinary info, RawLayer layer, bool large)
    {
        var planes = new Dictionary<int, byte[]>();
        foreach (var (id, dataLength) in layer.Channels)
        {
            // The section is taken before any skip so info moves past this channel's bytes and the
            // next channel starts at its own data.
            var channel = info.Section(dataLength);
            // Only red, green, blue, transparency (-1) and the user mask (-2) are decoded. Other
            // ids are passed over.
            if (id is not (0 or 1 or 2 or -1 or -2)) continue;
            var bounds = id == -2 ? layer.MaskSource : layer.Source;
            // The decoder reads rows of the stored rectangle and writes them into the possibly
            // cropped target.
            var target = id == -2 ? layer.MaskBounds : layer.Bounds;
            // Groups and dividers decode only their mask channel. Empty rectangles are skipped
            // before the compression word is read.
            if (bounds.Pixels == 0 || target.Pixels == 0 || layer.Section != 0 && id != -2) continue;
            var compression = channel.U16();
            planes[id] = PsdChannelDecoder.Decode(channel, compression, bounds, target, large);
        }
        if (layer.HasMask && layer.MaskBounds.Pixels > 0 && planes.TryGetValue(-2, out var alpha))
            layer.Mask = PixelEngine.Asset(layer.MaskBounds.Width, layer.MaskBounds.Height, alpha, mask: true);
        // No image is built when no colour plane was decoded. A layer holding only transparency or
        // mask data stays imageless.
        if (layer.Section != 0 || layer.Bounds.Pixels == 0 || !planes.Keys.Any(id => id is 0 or 1 or 2)) return;
        layer.Image = Combine(layer.Bounds.Width, layer.Bounds.Height, planes);
    }

    private static LoadedAsset Combine(int width, int height, Dictionary<int, byte[]> planes)
    {
        // The output is 4 bytes per pixel in blue, green, red, alpha order. Missing colour planes
        // give 0 and a missing transparency plane gives opaque 255.
        var pixels = new byte[checked(width * height * 4)];
        for (var i = 0; i < width * height; i++)
        {
            pixels[i * 4] = planes.TryGetValue(2, out var blue) ? blue[i] : (byte)0;
            pixels[i * 4 + 1] = planes.TryGetValue(1, out var green) ? green[i] : (byte)0;
            pixels[i * 4 + 2] = planes.TryGetValue(0, out var red) ? red[i] : (byte)0;
            pixels[i * 4 + 3] = planes.TryGetValue(-1, out var alpha) ? alpha[i] : (byte)255;
        }
        return PixelEngine.Asset(width, height, pixels);
    }

    private static LoadedAsset ReadComposite(PsdBinary file, int width, int height, int channels, bool large)
    {
        // The composite uses one compression word for all channels.
        var compression = file.U16();
        var bounds = new PsdBounds(0, 0, width, height);
        var planes = new Dictionary<int, byte[]>();
        if (compression is 2 or 3)
        {
            // The flat preview is a small rasterized convenience. Bound it so a
            // damaged or deliberately huge preview cannot dominate an import.
            if (file.Remaining > 512L * 1024 * 1024) throw new InvalidDataException("压缩的 Photoshop 图片超过大小上限。");
            return Combine(width, height,
                PsdChannelDecoder.DecodeConcatenatedZip(file.Bytes(checked((int)file.Remaining)), channels, bounds, compression));
        }
        if (compression is not (0 or 1))
            throw new NotSupportedException("合并的 Photoshop 图片使用了不支持的压缩方式。");
        // RLE stores every row's byte count for all channels before any pixel data: 4 bytes each
        // in PSB, 2 in PSD.
        var counts = compression == 1
            ? Enumerable.Range(0, channels).Select(_ => Enumerable.Range(0, height).Select(_ => large ? checked((uint)file.U32()) : (uint)file.U16()).ToArray()).ToArray()
            : null;
        for (var channel = 0; channel < channels; channel++)
        {
            // Raw data is width × height bytes per channel. RLE data is the sum of that channel's
            // row counts.
            var dataLength = counts == null ? checked((long)bounds.Pixels) : counts[channel].Sum(n => (long)n);
            var data = file.Section(dataLength);
            // Every channel is consumed to keep position, but only the first four are kept, with
            // channel 3 used as transparency.
            if (channel < 4)
                planes[channel == 3 ? -1 : channel] = PsdChannelDecoder.Decode(data, compression, bounds, bounds,
                    large, counts == null ? null : counts[channel]);
        }
        return Combine(width, height, planes);
    }

    private static void Assemble(List<RawLayer> raw, ProjectDocument document, List<PsdConversion> notes)
    {
        // Holds the ids of groups opened by dividers and not yet closed. The top entry is the
        // parent of the current layer.
        var groups = new Stack<Guid>();
        // Maps a parent id, or Guid.Empty for the root, to the last plain pixel layer there, which
        // a following clipped layer uses as its base.
        var maskSources = new Dictionary<Guid, Guid>();
        var manifest = document.Manifest;
        foreach (var source in raw)
        {
            // Photoshop stores layers bottom-up and closes a group with a divider.
            if (source.Section == 3)
            {
                // Reading bottom-up, the divider comes before its contents, so the group id is
                // pushed here and claimed when the group record arrives.
                groups.Push(Guid.NewGuid());
                continue;
            }
            var group = source.Section is 1 or 2;
            // A group record pops the id its divider pushed, so its children already point at it.
            // Peek then returns the group's own parent.
            var id = group && groups.Count > 0 ? groups.Pop() : Guid.NewGuid();
            var parent = groups.Count == 0 ? (Guid?)null : groups.Peek();
            var adjustment = group ? null : PsdAdjustments.Parse(source.Extra);
            var name = string.IsNullOrWhiteSpace(source.Name) ? "Layer" : source.Name;

            void Note(string message) => notes.Add(new PsdConversion(name, message));
            if (source.Cropped) Note("为满足文档像素预算，已裁剪至画布范围。");
            var effects = source.Extra.Keys.Any(key => key is "lfx2" or "lrFX" or "lmfx");
            if (effects) Note("Photoshop 图层效果未保留，外观可能有差异。");
            if (source.Extra.Keys.Any(key => key is "TySh" or "tySh" or "txt2")) Note("Photoshop 文字已按存储的像素导入。");
            if (source.Extra.Keys.Any(key => key is "SoLd" or "SoLE")) Note("智能对象已栅格化，链接内容不可编辑。");
            if (source.Extra.Keys.Any(key => key is "vmsk" or "vsms" or "vogk")) Note("矢量图层已按存储的像素导入。");
            if (source.Extra.Keys.Any(PsdAdjustments.Keys.Contains) && adjustment == null)
            {
                Note("此 Photoshop 调整不受支持，已跳过。");
                // Removing the base means a clipped layer directly above the skipped adjustment
                // gets a note instead of clipping onto a layer further down.
                maskSources.Remove(parent ?? Guid.Empty);
                continue;
            }

            var blend = "Normal";
            if (group)
            {
                // Groups are always stored as Normal. Any key other than pass or norm only adds a
                // note.
                if (source.BlendKey is not ("pass" or "norm")) Note("图层组混合模式已转换为穿透。");
            }
            else if (!BlendModes.TryGetValue(source.BlendKey, out blend!))
            {
                blend = "Normal";
                Note($"混合模式“{source.BlendKey.Trim()}”已转换为正常。");
            }
            var bounds = source.Bounds;
            var record = new ProjectLayerRecord
            {
                Id = id,
                Name = name,
                IsGroup = group ? true : null,
                ParentId = parent,
                IsVisible = !source.Hidden,
                Opacity = source.Opacity / 255d * (effects ? 1 : source.Fill / 255d),
                BlendMode = blend,
                Transform = !group && adjustment == null && source.Image != null
                    ? new LayerTransformRecord { Origin = new PointValue(bounds.Left, bounds.Top), Size = new SizeValue(bounds.Width, bounds.Height) }
                    : new LayerTransformRecord { Size = new SizeValue(manifest.Width, manifest.Height) }
            };
            if (adjustment is { } editable)
            {
                record.Extra = new Dictionary<string, JsonElement> { ["adjustment"] = editable };
                Note("调整参数的效果可能与 Photoshop 略有差异。");
            }
            else if (!group && source.Image != null)
            {
                record.ImageFile = ProjectStore.ImageName(id);
                document.Assets[id] = source.Image;
            }
            else if (!group && source.Extra.Keys.Any(key => key is "TySh" or "vmsk" or "SoLd"))
                Note("此图层没有存储像素预览，无法渲染。");
            // Masks flagged as coming from rendering are dropped without a note.
            if (source.Mask != null && !source.MaskFromRender)
            {
                var existing = document.Assets.TryGetValue(id, out var asset)
                    ? (long)asset.Width * asset.Height : (long)manifest.Width * manifest.Height;
                if (existing + document.Masks.Values.Sum(mask => (long)mask.Width * mask.Height) > 100_000_000)
                    throw new InvalidDataException("Photoshop 蒙版超过文档像素预算。");
                // Sample the raster mask into the layer's own pixel grid rather
                // than shifting it to a stale document-sized bitmap.
                var aligned = MaskOnLayerGrid(source, record, document);
                record.MaskFile = ProjectStore.MaskName(id);
                record.MaskEnabled = !source.MaskDisabled;
                record.MaskLinked = source.MaskLinked;
                document.Masks[id] = aligned;
            }
            var parentKey = parent ?? Guid.Empty;
            if (source.Clipping)
            {
                // Clipping needs a plain pixel base under the same parent. Groups never clip, and
                // a clipped layer never becomes a base itself.
                if (!group && maskSources.TryGetValue(parentKey, out var baseLayer))
                    record.MaskSourceId = baseLayer;
                else Note("不支持此剪贴蒙版的基础图层，已跳过剪贴。");
            }
            else if (!group && adjustment == null) maskSources[parentKey] = id;
            else maskSources.Remove(parentKey);
            manifest.Layers.Add(record);
        }
        // A divider left on the stack means a group was opened but never closed.
        if (groups.Count != 0) throw new InvalidDataException("Photoshop 图层组层级不完整。");
        if (manifest.Layers.Count == 0) throw new InvalidDataException("Photoshop 文件中未找到支持的图层。");
        // Repeats the budget check over all masks after the last layer, since the per-mask check
        // above depends on each layer's own size.
        if (document.Masks.Values.Sum(mask => (long)mask.Width * mask.Height) > 100_000_000)
            throw new InvalidDataException("Photoshop 蒙版超过文档像素预算。");
    }

    private static LoadedAsset MaskOnLayerGrid(RawLayer source, ProjectLayerRecord layer, ProjectDocument document)
    {
        // The mask is resampled onto the layer's pixel grid: the asset size if one exists,
        // otherwise the canvas.
        var width = document.Assets.TryGetValue(layer.Id, out var asset) ? asset.Width : document.Manifest.Width;
        var height = asset?.Height ?? document.Manifest.Height;
        var mask = source.Mask!;
        var sourceBounds = source.MaskBounds;
        var transform = layer.Transform;
        PixelEngine.CheckSize(width, height);
        var pixels = new byte[checked(width * height)];
        // Pixels outside the stored mask take its default color.
        Array.Fill(pixels, source.MaskDefault);
        for (var y = 0; y < height; y++)
        {
            for (var x = 0; x < width; x++)
            {
                // Each pixel centre is mapped to document space and then to mask coordinates. With
                // origin 10, size 100, width 100 and mask left 0, x = 0 reads mask column 10.
                var mx = (int)Math.Floor(transform.Origin.X + (x + .5) * transform.Size.Width / width - sourceBounds.Left);
                var my = (int)Math.Floor(transform.Origin.Y + (y + .5) * transform.Size.Height / height - sourceBounds.Top);
                if (mx >= 0 && mx < mask.Width && my >= 0 && my < mask.Height)
                    pixels[y * width + x] = mask.Pixels[my * mask.Stride + mx];
            }
        }
        return PixelEngine.Asset(width, height, pixels, true);
    }

    /// <summary>
    /// Holds one layer record between parsing and assembly. Source and MaskSource stay as stored,
    /// while Bounds and MaskBounds may be cropped.
    /// </summary>
    private sealed class RawLayer
    {
        public string Name = "Layer";
        public PsdBounds Source;
        public PsdBounds Bounds;
        public string BlendKey = "norm";
        public byte Opacity = 255, Fill = 255, MaskDefault = 255;
        public bool Clipping, Hidden, HasMask, MaskDisabled, MaskLinked = true, MaskFromRender, Cropped;
        public int Section;
        public PsdBounds MaskSource, MaskBounds;
        public List<(int Id, long Length)> Channels = [];
        public Dictionary<string, byte[]> Extra = [];
        public LoadedAsset? Image, Mask;

        public void Crop(int width, int height)
        {
            // Both rectangles are clipped to the canvas; Source and MaskSource stay as stored so
            // decoding still reads whole stored rows.
            Bounds = Bounds.Intersect(width, height);
            MaskBounds = MaskBounds.Intersect(width, height);
            // Cropped is true only if a rectangle actually changed, and Assemble notes it.
            Cropped = Bounds != Source || HasMask && MaskBounds != MaskSource;
        }
    }
}
