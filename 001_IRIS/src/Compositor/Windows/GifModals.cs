/*
 * Defines the shapes used to save and load a GIF edit as JSON, each property mapped to a camelCase
 * name. GifRecord holds the source file, the selected frame, a geometry transform, per-frame image
 * files, deleted indices, frame order and timing. Unknown JSON properties are kept in Extra, so
 * they are written back out on save. DecodedGif pairs decoded frames with their delays.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Win32;

namespace Compositor.Windows;

public sealed class GifRecord
{
    [JsonPropertyName("sourceFile")] public string SourceFile { get; set; } = "";
    [JsonPropertyName("selectedFrameIndex")] public int SelectedFrameIndex { get; set; }
    /// <summary>
    /// Unlike SourceFile, this and the next four properties have no initializer, so they are null
    /// on a new record and after reading JSON that lacks them.
    /// </summary>
    [JsonPropertyName("geometry")] public GifGeometry Geometry { get; set; }
    [JsonPropertyName("framePixels")] public List<GifFramePixels> FramePixels { get; set; }
    [JsonPropertyName("deletedFrameIndices")] public List<int> DeletedFrameIndices { get; set; }
    [JsonPropertyName("frameOrder")] public List<GifFrameReference> FrameOrder { get; set; }
    [JsonPropertyName("timing")] public GifTiming Timing { get; set; }
    [JsonExtensionData] public Dictionary<string, JsonElement>? Extra { get; set; }
}

public sealed class GifGeometry
{
    [JsonPropertyName("width")] public int Width { get; set; }
    [JsonPropertyName("height")] public int Height { get; set; }
    [JsonPropertyName("a")] public double A { get; set; } = 1;
    [JsonPropertyName("b")] public double B { get; set; }
    [JsonPropertyName("c")] public double C { get; set; }
    [JsonPropertyName("d")] public double D { get; set; } = 1;
    [JsonPropertyName("tx")] public double Tx { get; set; }
    [JsonPropertyName("ty")] public double Ty { get; set; }
    [JsonPropertyName("sampling")] public string Sampling { get; set; } = "High quality";
}

public sealed record GifFrameReference([property: JsonPropertyName("index")] int Index,[property: JsonPropertyName("sourceIndex")]int SourceIndex);
public sealed record GifFramePixels([property: JsonPropertyName("index")] int Index,[property: JsonPropertyName("imageFile")]string ImageFile);
public sealed record GifFrameDelay([property: JsonPropertyName("index")] int Index,[property: JsonPropertyName("duration")]double Duration);

public sealed class GifTiming
{
    [JsonPropertyName("mode")] public string Mode { get; set; } = "Frame delay";
    [JsonPropertyName("uniformDelay")] public double UniformDelay { get; set; } = 0.1;
    /// <summary>
    /// Starts empty, so JSON without frameDelays yields an empty list rather than null.
    /// </summary>
    [JsonPropertyName("frameDelays")] public List<GifFrameDelay> FrameDelays { get; set; } = [];
}

public sealed record DecodedGif(LoadedAsset[] Frames, double[] Delays);
