/*
 * Runs preview renders one after another, keeping only the newest waiting job, and reads and
 * writes .comp project folders. Loading resolves the folder, checks it and the size-capped
 * manifest, validates the manifest and its version gates, and then reads only the asset files the
 * manifest names, under pixel and byte budgets. Saving updates layer file names, repeats the same
 * validation, and writes every file into a sibling staging folder. The old package is then renamed
 * to a backup, and the staging folder is renamed into its place, with the backup moved back if
 * that rename fails.
 */
using System.IO;
using System.Text;
using System.Text.Json;

namespace Compositor.Windows;

/// <summary>Runs preview renders one at a time and skips queued jobs that a newer job has replaced.</summary>
internal sealed class PreviewQueue<T> : IDisposable
{
    /// <summary>
    /// Task of the loop started most recently; callers can await it, and it is replaced only when
    /// an idle queue starts a new loop.
    /// </summary>
    public Task Pending { get; private set; } = Task.CompletedTask;
    /// <summary>
    /// Holds at most one job that has not started yet, and Submit overwrites it, so an older
    /// waiting job is dropped without running.
    /// </summary>
    private Func<Task<T>>? _next;
    private bool _running, _closed;

    /// <summary>Queues the newest render job and starts the loop if it is idle.</summary>
    /// <param name="render">Creates a render on the current preview thread.</param>
    /// <param name="display">Receives each result and whether it is still the latest job.</param>
    /// <param name="onError">Reports a failure of the latest job.</param>
    public void Submit(Func<Task<T>> render, Action<T, bool> display, Action<Exception> onError)
    {
        if (_closed) return;
        _next = render;
        // The display and onError passed by the Submit call that starts the loop serve every job
        // in that loop; callbacks passed while the loop is running are ignored.
        if (!_running) Pending = Run(display, onError);
    }
    private async Task Run(Action<T, bool> display, Action<Exception> onError)
    {
        // Set before the first await, so a Submit made while a render is pending only replaces
        // _next and does not start a second loop.
        _running = true;
        try
        {
            while (!_closed && _next is { } render)
            {
                // Cleared before awaiting, so any Submit during the render makes _next non-null
                // and marks this result as out of date.
                _next = null;
                try
                {
                    T result = await render();
                    // For example, if job A is rendering when B is submitted, A is shown with
                    // false and then B runs and is shown with true.
                    if (!_closed) display(result, _next is null);
                }
                catch (Exception exception) { if (!_closed && _next is null) onError(exception); }
            }
        }
        finally { _running = false; }
    }
    /// <summary>Stops the queue and drops any waiting job.</summary>
    public void Dispose() { _closed = true; _next = null; }
}

/// <summary>Reads and writes .comp project folders with their images/&lt;ID&gt;.png and .mask.png assets.</summary>
public static partial class ProjectStore
{
    public const int MaxSide = 30_000;
    /// <summary>
    /// Checked separately for the sum of image pixels and the sum of mask pixels across all layers.
    /// </summary>
    public const long MaxPixels = 100_000_000;
    /// <summary>
    /// Caps each auxiliary file and also the total of all auxiliary files.
    /// </summary>
    const long MaxAssetBytes = 512L * 1024 * 1024;
    /// <summary>
    /// Shared by reading and writing the manifest; null properties are left out when writing.
    /// </summary>
    public static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
        Converters = { new PointValueConverter(), new SizeValueConverter(), new UppercaseGuidConverter() }
    };

    /// <summary>Builds the uppercase GUID filename, which cannot contain '..'.</summary>
    public static string ImageName(Guid id) => id.ToString("D").ToUpperInvariant() + ".png";
    public static string MaskName(Guid id) => id.ToString("D").ToUpperInvariant() + ".mask.png";
    /// <summary>
    /// Returns the layer id unchanged, so masks are keyed by the same id as the layer's image.
    /// </summary>
    public static Guid MaskKey(Guid id) => id;

    /// <summary>Loads only a validated manifest and its explicitly named assets.</summary>
    public static ProjectDocument Load(string folder)
    {
        // Resolved to an absolute path so that all later checks and combined paths use the same
        // full folder.
        folder = Path.GetFullPath(folder);
        CheckDirectory(folder);
        string manifest = Path.Combine(folder, "manifest.json");
        // 4L << 20 is 4,194,304 bytes, the same manifest limit Save enforces.
        CheckFile(manifest, 4L << 20);
        // Deserialize returns null only for a JSON null document; malformed JSON throws from the
        // serializer.
        ProjectManifest parsed = JsonSerializer.Deserialize<ProjectManifest>(File.ReadAllBytes(manifest), JsonOptions)
            ?? throw new InvalidDataException("项目清单为空。");
        // Validation runs before any asset is opened, so every file name that gets read has
        // already been checked against the layer id.
        Validate(parsed);
        CheckSupported(parsed);
        var document = new ProjectDocument { Manifest = parsed, FolderPath = folder };
        long pixels = 0, maskPixels = 0;
        foreach (ProjectLayerRecord layer in parsed.Layers)
        {
            if (layer.ImageFile is not null)
            {
                // The last argument is false only when the image name ends in ".exr", compared
                // case-sensitively.
                var asset = LoadAsset(CheckedAssetPath(folder, layer.ImageFile), false, !layer.ImageFile.EndsWith(".exr", StringComparison.Ordinal));
                if (asset.BitDepth > 8 && parsed.Version < 12)
                    throw new InvalidDataException("16-bit assets require format version 12 or newer.");
                // Cast to long before multiplying because int overflows above about 2.1 billion;
                // e.g. 50,000 × 50,000 = 2.5 billion.
                pixels += (long)asset.Width * asset.Height;
                // Running total: two 8,000 × 8,000 images add up to 128,000,000 pixels, so loading
                // fails at the second one.
                if (pixels > MaxPixels) throw new InvalidDataException("源图片超过一亿像素上限。");
                document.Assets.Add(layer.Id, asset);
            }
            if (layer.MaskFile is not null)
            {
                var asset = LoadAsset(CheckedAssetPath(folder, layer.MaskFile), true, true);
                maskPixels += (long)asset.Width * asset.Height;
                if (maskPixels > MaxPixels) throw new InvalidDataException("蒙版超过一亿像素上限。");
                document.Masks.Add(MaskKey(layer.Id), asset);
            }
            foreach (string name in SupplementNames(layer))
            {
                string path = CheckedAssetPath(folder, name);
                CheckFile(path, MaxAssetBytes);
                // The indexer overwrites, so a name listed again replaces its bytes instead of
                // throwing.
                document.Supplements[name] = File.ReadAllBytes(path);
                // Recomputed over every stored file after each read, so the budget holds for the
                // total as well as for each file.
                if (document.Supplements.Values.Sum(b => (long)b.Length) > MaxAssetBytes)
                    throw new InvalidDataException("辅助源文件超过 512 MiB 预算。");
            }
            if (layer.Gif is not null) GifAnimation.Validate(document, layer);
            // Called only for layers whose image was actually loaded, after GIF data has been
            // validated.
            if (document.Assets.TryGetValue(layer.Id, out LoadedAsset? loadedForOriginal))
                HighDepthCodec.RetainOriginal(document, layer, loadedForOriginal);
            // Adds a warning only; loading continues.
            if (layer.Extra?.ContainsKey("movie") == true) document.LoadWarnings.Add(layer.Name + "：保留视频链接与封面帧；Windows 尚不支持此 Mac 视频书签的时间轴。");
        }
        return document;
    }

    /// <summary>Writes one complete package and restores the previous one if assets are unsafe or publication fails.</summary>
    public static void Save(ProjectDocument document, string folder)
    {
        // The first pass renames each layer's image to its uppercase id plus the asset's original
        // extension, or ".png" if none, before Validate checks the result.
        foreach (ProjectLayerRecord layer in document.Manifest.Layers)
        {
            if (document.Assets.TryGetValue(layer.Id, out LoadedAsset? imageAsset))
            {
                string order = layer.Id.ToString("D").ToUpperInvariant()
                    + (imageAsset.OriginalExtension ?? ".png");
                layer.ImageFile = order;
                HighDepthCodec.RetainOriginal(document, layer, imageAsset);
            }
            if (layer.Gif is not null)
            {
                GifAnimation.StoreCurrent(document, layer);
                GifAnimation.Validate(document, layer);
            }
        }
        // Distinct keeps a name that several layers share from being counted twice toward the
        // budget.
        List<string> supplements = document.Manifest.Layers.SelectMany(SupplementNames).Distinct().ToList();
        // Short-circuit order matters: the indexer in Sum runs only after Any has shown that every
        // name is present.
        if (supplements.Any(n => !document.Supplements.ContainsKey(n))
            || supplements.Sum(n => (long)document.Supplements[n].Length) > MaxAssetBytes)
            throw new InvalidDataException("辅助源文件缺失或超过 512 MiB 预算。");
        // Validation runs after the first pass so that the rewritten names and GIF state are
        // checked too.
        Validate(document.Manifest);
        CheckSupported(document.Manifest);
        long imagePixels = 0, maskPixels = 0;
        foreach (ProjectLayerRecord layer in document.Manifest.Layers)
        {
            if (layer.ImageFile is not null)
            {
                if (!document.Assets.TryGetValue(layer.Id, out var asset)) throw new InvalidDataException("缺少图层图片。");
                imagePixels += (long)asset.Width * asset.Height;
            }
            if (layer.MaskFile is not null)
            {
                if (!document.Masks.TryGetValue(layer.Id, out var mask)) throw new InvalidDataException("缺少图层蒙版。");
                maskPixels += (long)mask.Width * mask.Height;
            }
        }
        if (imagePixels > MaxPixels || maskPixels > MaxPixels) throw new InvalidDataException("项目超过像素预算。");
        // Serialized and size-checked before anything on disk is touched, so a failure up to here
        // leaves the disk unchanged.
        byte[] manifestData = JsonSerializer.SerializeToUtf8Bytes(document.Manifest, JsonOptions);
        if (manifestData.Length > 4L << 20) throw new InvalidDataException("项目清单超过 4 MiB。");

        // Trimming a trailing separator keeps the ".comp" check and the sibling staging and backup
        // names correct, e.g. "D:\a.comp\" becomes "D:\a.comp".
        folder = Path.TrimEndingDirectorySeparator(Path.GetFullPath(folder));
        if (!folder.EndsWith(".comp", StringComparison.OrdinalIgnoreCase))
            throw new InvalidDataException("项目必须使用 .comp 文件夹。");
        CheckDirectory(Path.GetDirectoryName(folder) ?? throw new InvalidDataException("项目保存位置无效。"));
        if (File.Exists(folder)) throw new IOException("项目位置已存在同名文件。");
        if (Directory.Exists(folder))
        {
            CheckDirectory(folder);
            // Load also throws when the existing folder has no readable manifest, so an arbitrary
            // existing folder is never replaced.
            Load(folder); // refuses to replace unknown or newer package formats
        }
        // A random suffix gives a fresh sibling of the package, so the final step is a rename
        // within one parent.
        string staging = folder + ".staging-" + Guid.NewGuid().ToString("N");
        // Stays empty when no earlier package was moved aside, which the recovery path relies on.
        string backup = "";
        Directory.CreateDirectory(Path.Combine(staging, "images"));
        try
        {
            foreach (ProjectLayerRecord layer in document.Manifest.Layers)
            {
                if (layer.ImageFile is not null)
                {
                    // The indexer cannot miss here because the second pass already required an
                    // asset for every named image.
                    LoadedAsset fileAsset = document.Assets[layer.Id];
                    string imagePath = Path.Combine(staging, "images", layer.ImageFile);
                    // Stored original bytes are written unchanged; otherwise the pixels are
                    // encoded as PNG.
                    if (fileAsset.OriginalEncoding is not null) File.WriteAllBytes(imagePath, fileAsset.OriginalEncoding);
                    else SavePng(fileAsset, imagePath);
                }
                if (layer.MaskFile is not null) SavePng(document.Masks[layer.Id], Path.Combine(staging, "images", layer.MaskFile));
                foreach (string n in SupplementNames(layer))
                    if (document.Supplements.TryGetValue(n, out byte[]? b) && b is not null) File.WriteAllBytes(Path.Combine(staging, "images", n), b); else throw new InvalidDataException("缺少辅助源文件：" + n);
            }
            // Written after all assets, so a failure while writing assets leaves no manifest in
            // staging.
            File.WriteAllBytes(Path.Combine(staging, "manifest.json"), manifestData);
            if (Directory.Exists(folder))
            {
                backup = folder + ".backup-" + DateTime.UtcNow.ToString("yyyyMMdd-HHmmss") + "-" + Guid.NewGuid().ToString("N");
                // From here until the next rename succeeds, no folder exists at the package path.
                MoveDirectory(folder, backup);
            }
            // On success the backup folder is not removed by this method.
            try { MoveDirectory(staging, folder); }
            catch
            {
                // Keep the previous package recoverable after replacement or rename failure.
                if (backup.Length > 0 && !Directory.Exists(folder)) MoveDirectory(backup, folder);
                throw;
            }
            // Updated only after the rename succeeds, so a failed save leaves the document marked
            // as before.
            document.FolderPath = folder;
            document.IsDirty = false;
        }
        finally { if (Directory.Exists(staging)) Directory.Delete(staging, true); }
    }

    /// <summary>
    /// Walks from the path up through every parent to the root, rejecting a missing start folder
    /// and any reparse point along the way.
    /// </summary>
    static void CheckDirectory(string path)
    {
        var current = new DirectoryInfo(path);
        if (!current.Exists) throw new DirectoryNotFoundException(path);
        while (current is not null)
        {
            if ((current.Attributes & FileAttributes.ReparsePoint) != 0)
                throw new InvalidDataException("不支持链接形式的项目目录。");
            current = current.Parent;
        }
    }
    /// <summary>
    /// One check covers a missing file, a size above maxBytes and a reparse point.
    /// </summary>
    static void CheckFile(string path, long maxBytes)
    {
        var info = new FileInfo(path);
        if (!info.Exists || info.Length > maxBytes || (info.Attributes & FileAttributes.ReparsePoint) != 0)
            throw new InvalidDataException("项目文件缺失、使用了链接或超过大小上限。");
    }
    /// <summary>Staging, backup and package folders are siblings, so a rename moves them.</summary>
    static void MoveDirectory(string source, string destination) => Directory.Move(source, destination);
    /// <summary>
    /// Rechecks the images folder on every call, so a linked images folder is rejected before any
    /// asset is opened.
    /// </summary>
    static string CheckedAssetPath(string folder, string filename)
    {
        string images = Path.Combine(folder, "images");
        CheckDirectory(images);
        // The name must be a bare file name; "sub/x.png" fails because GetFileName returns
        // "x.png", and ':' blocks drive-style and stream-style names.
        if (Path.GetFileName(filename) != filename || filename.Contains(':') || filename.Contains(".."))
            throw new InvalidDataException("素材路径不安全。");
        return Path.Combine(images, filename);
    }
    /// <summary>Rejects malformed manifests and metadata that needs a newer format version.</summary>
    public static void Validate(ProjectManifest manifest)
    {
        if (manifest.Format != "com.compositor.project" || manifest.DocumentId == Guid.Empty)
            throw new InvalidDataException("项目格式或标识符无效。");
        // Accepts format versions 1 to 24.
        if (manifest.Version is < 1 or > 24) throw new InvalidDataException($"不支持项目格式版本 {manifest.Version}。");
        if (manifest.ColorSpace != "sRGB") throw new InvalidDataException("仅支持 sRGB 色彩空间的项目。");
        if (manifest.Width is < 1 or > MaxSide || manifest.Height is < 1 or > MaxSide)
            throw new InvalidDataException("画布尺寸无效。");
        // Resolution is optional; when present it must be finite and between 1 and 9600.
        if (manifest.Resolution is { } resolution && (!double.IsFinite(resolution) || resolution < 1 || resolution > 9600))
            throw new InvalidDataException("分辨率无效。");
        if (manifest.Layers is null || manifest.Layers.Count > 10_000) throw new InvalidDataException("图层列表无效。");
        var ids = new Dictionary<Guid, ProjectLayerRecord>();
        foreach (ProjectLayerRecord layer in manifest.Layers)
        {
            // TryAdd rejects duplicate ids; the name must not be blank and may take up to 16 KiB
            // as UTF-8.
            if (layer.Id == Guid.Empty || !ids.TryAdd(layer.Id, layer) || string.IsNullOrWhiteSpace(layer.Name) || Encoding.UTF8.GetByteCount(layer.Name) > 16 * 1024)
                throw new InvalidDataException("图层元数据无效。");
            if (layer.Transform is not { } transform || !ValidTransform(transform))
                throw new InvalidDataException("图层变换无效。");
            if (transform.Sampling is not ("Nearest" or "Smooth" or "High quality"))
                throw new InvalidDataException("图像采样方式无效。");
            if (layer.Opacity is not null && (!double.IsFinite(layer.Opacity.Value) || layer.Opacity is < 0 or > 1))
                throw new InvalidDataException("图层不透明度无效。");
            if (!CompositorRenderer.BlendModes.Contains(layer.LocalBlendMode))
                throw new InvalidDataException("混合模式无效。");
            if (layer.Group && (layer.ImageFile is not null || layer.LocalBlendMode != "Normal"))
                throw new InvalidDataException("图层组元数据无效。");
            // Images must be named with the uppercase id plus ".png", or from version 13 on also
            // ".exr".
            if (layer.ImageFile is not null && layer.ImageFile != ImageName(layer.Id)
                && !(manifest.Version >= 13
                    && layer.ImageFile == layer.Id.ToString("D").ToUpperInvariant() + ".exr"))
                throw new InvalidDataException("图片文件名必须匹配大写图层标识符。");
            // Enumerated only for its exceptions: SupplementNames is a lazy iterator, so ToList
            // forces its name checks to run.
            _ = SupplementNames(layer).ToList();
            if ((manifest.Version < 17 && layer.Gif is not null)
                || manifest.Version < 14 && layer.Shape?.Smoothing == true
                || manifest.Version < 15 && (layer.Shape?.LineStyle is not null || layer.Shape?.LineCap is not null)
                || manifest.Version < 22 && layer.Shape?.StrokeWidth is not null)
                throw new InvalidDataException("图层元数据需要更新的项目格式版本。");
            // A fill effect is allowed only from version 24, and its opacity must be a finite
            // number from 0 to 1.
            if (layer.Extra?.TryGetValue("effects", out JsonElement effects) == true
                && effects.TryGetProperty("fill", out JsonElement fill)
                && (manifest.Version < 24
                    || !fill.TryGetProperty("opacity", out JsonElement fillOpacity)
                    || !fillOpacity.TryGetDouble(out double fillValue)
                    || !double.IsFinite(fillValue) || fillValue is < 0 or > 1))
                throw new InvalidDataException("v24 填充不透明度无效。");
            if (layer.MaskFile is not null && layer.MaskFile != MaskName(layer.Id))
                throw new InvalidDataException("蒙版文件名必须匹配大写图层标识符。");
            if (layer.MaskEnabled is not null && layer.MaskFile is null)
                throw new InvalidDataException("蒙版元数据缺少对应素材。");
            // && binds tighter than ||; masks need version 6 on groups and version 4 on other
            // layers.
            if (manifest.Version < 2 && (layer.ParentId is not null || layer.Group)
                || manifest.Version < 3 && (layer.LocalOpacity != 1 || layer.LocalBlendMode != "Normal")
                || manifest.Version < (layer.Group ? 6 : 4) && layer.MaskFile is not null
                || manifest.Version < 8 && layer.Group && layer.LocalOpacity != 1)
                throw new InvalidDataException("元数据需要更新的项目格式版本。");
        }
        foreach (ProjectLayerRecord layer in manifest.Layers)
        {
            // Seeded with the layer itself, so a cycle such as A→B→A fails when A is added again;
            // more than 64 ancestors is rejected, and every parent must exist and be a group.
            var ancestors = new HashSet<Guid>([layer.Id]);
            Guid? next = layer.ParentId;
            while (next is { } parentId)
            {
                if (!ancestors.Add(parentId) || ancestors.Count > 65
                    || !ids.TryGetValue(parentId, out ProjectLayerRecord? parent) || !parent.Group)
                    throw new InvalidDataException("图层组层级无效。");
                next = parent.ParentId;
            }
        }
        if (manifest.ActiveLayerId is { } active && !ids.ContainsKey(active))
            throw new InvalidDataException("当前图层标识符无效。");
        // The ?. chain combined with "== true" makes a missing guide list valid; at most 1,000
        // guides are allowed.
        if (manifest.Guides?.Count > 1_000 || manifest.Guides?.Any(guide => guide.Id == Guid.Empty
            || guide.Axis is not ("horizontal" or "vertical")
            || !double.IsFinite(guide.Position)
            || Math.Abs(guide.Position) > 1_000_000) == true)
            throw new InvalidDataException("参考线元数据无效。");
        foreach (ProjectLayerRecord layer in manifest.Layers)
        {
            if (layer.MaskPlacement is not null
                && (layer.MaskFile is null || !ValidTransform(layer.MaskPlacement)))
                throw new InvalidDataException("蒙版位置无效。");
            if (layer.MaskLinked is not null && layer.MaskFile is null)
                throw new InvalidDataException("蒙版链接缺少对应素材。");
            // The clipping chain may hold up to 256 source layers, must not loop, and neither the
            // layer nor any source may be a group.
            var linked = new HashSet<Guid> { layer.Id };
            Guid? source = layer.MaskSourceId;
            while (source is { } id)
            {
                if (!linked.Add(id) || linked.Count > 257 || !ids.TryGetValue(id, out ProjectLayerRecord? sourceLayer)
                    || sourceLayer.Group || layer.Group) throw new InvalidDataException("剪贴蒙版链无效。");
                source = sourceLayer.MaskSourceId;
            }
        }
    }

    /// <summary>
    /// Rotation only has to be finite; size must be 1 to 300,000 on each side, and the origin must
    /// lie within ±1,000,000.
    /// </summary>
    public static bool ValidTransform(LayerTransformRecord t) =>
        new[] { t.Origin.X, t.Origin.Y, t.Size.Width, t.Size.Height, t.Rotation }.All(double.IsFinite)
        && t.Size.Width is >= 1 and <= 300_000 && t.Size.Height is >= 1 and <= 300_000
        && Math.Abs(t.Origin.X) <= 1_000_000 && Math.Abs(t.Origin.Y) <= 1_000_000;

    /// <summary>Refuses adjustment kinds whose Windows pixel kernels are not implemented, including unknown values, instead of reporting them as unchanged Normal layers.</summary>
    static void CheckSupported(ProjectManifest manifest)
    {
        foreach (ProjectLayerRecord layer in manifest.Layers)
            if (layer.Extra?.TryGetValue("adjustment", out JsonElement adjustment) == true
                && adjustment.ValueKind != JsonValueKind.Null)
            {
                // GetProperty throws when "kind" is missing, and GetString throws when it is not a
                // string or null.
                string? kind = adjustment.GetProperty("kind").GetString();
                if (kind is "Windows Photo Tone" or "Hue/Saturation" or "Levels" or "Curves" or "Invert" or "Exposure"
                    or "Gradient Map" or "Black & White" or "Color Balance" or "Gaussian Blur" or "Grain" or "Motion Blur" or "Add Noise")
                    continue;
                // Kinds outside the list above are accepted only if AdvancedFilters.Kinds contains
                // them; anything else throws NotSupportedException rather than
                // InvalidDataException.
                if (!Array.Exists(AdvancedFilters.Kinds, item => item == kind))
                    throw new NotSupportedException($"图层“{layer.Name}”使用了暂未支持的“{UiStrings.Text(kind ?? "")}”调整。");
            }
    }

    /// <summary>Lists the GIF source, GIF frame and retained original source files a layer references.</summary>
    static IEnumerable<string> SupplementNames(ProjectLayerRecord layer)
    {
        // As an iterator, this method runs and throws only while a caller enumerates it.
        string id = layer.Id.ToString("D").ToUpperInvariant();
        if (layer.Gif is { } gif)
        {
            if (gif.SourceFile != GifAnimation.SourceName(layer.Id))
                throw new InvalidDataException("GIF 文件名无效。");
            yield return gif.SourceFile;
            // A null frame list counts as empty; frame indexes must be 0 to 8191 and each file
            // name must match the one GifAnimation builds.
            foreach (GifFramePixels frame in gif.FramePixels ?? [])
            {
                if (frame.Index is < 0 or >= 8192 || frame.ImageFile != GifAnimation.FrameName(layer.Id, frame.Index))
                    throw new InvalidDataException("GIF 帧文件名无效。");
                yield return frame.ImageFile;
            }
        }
        if (layer.Extra?.TryGetValue("windowsOriginalSourceFile", out JsonElement original) == true)
        {
            // The retained original must be named with the uppercase id plus ".source.png" or
            // ".source.exr"; a JSON null fails this check.
            string name = original.GetString() ?? "";
            if (name != id + ".source.png" && name != id + ".source.exr")
                throw new InvalidDataException("原始源文件名无效。");
            yield return name;
        }
    }
}
