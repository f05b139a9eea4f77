using System.Text.Json;
using System.Text.Json.Serialization;

namespace Compositor.Windows;

public readonly record struct PointValue(double X, double Y);
public readonly record struct SizeValue(double Width, double Height);
public sealed class PointValueConverter : JsonConverter<PointValue>
{
    /// <summary>
    /// Accepts either [x, y] (extra elements ignored) or {"x":…,"y":…}. Property names are
    /// case-sensitive, and a missing one throws KeyNotFoundException from GetProperty.
    /// </summary>
    public override PointValue Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        using JsonDocument jsonDocument = JsonDocument.ParseValue(ref reader);
        JsonElement rootElement = jsonDocument.RootElement;
        if (rootElement.ValueKind == JsonValueKind.Array && rootElement.GetArrayLength() >= 2)
        {
            return new PointValue(rootElement[0].GetDouble(), rootElement[1].GetDouble());
        }
        if (rootElement.ValueKind == JsonValueKind.Object)
        {
            return new PointValue(rootElement.GetProperty("x").GetDouble(), rootElement.GetProperty("y").GetDouble());
        }
        throw new JsonException("坐标必须包含两个数值。");
    }

    /// <summary>
    /// Always writes the array form, which Read also accepts.
    /// </summary>
    public override void Write(Utf8JsonWriter writer, PointValue value, JsonSerializerOptions options)
    {
        writer.WriteStartArray();
        writer.WriteNumberValue(value.X);
        writer.WriteNumberValue(value.Y);
        writer.WriteEndArray();
    }
}

public sealed class SizeValueConverter : JsonConverter<SizeValue>
{
    /// <summary>
    /// Accepts either [width, height] or {"width":…,"height":…}, with the same rules as
    /// PointValueConverter.
    /// </summary>
    public override SizeValue Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        using JsonDocument jsonDocument = JsonDocument.ParseValue(ref reader);
        JsonElement rootElement = jsonDocument.RootElement;
        if (rootElement.ValueKind == JsonValueKind.Array && rootElement.GetArrayLength() >= 2)
        {
            return new SizeValue(rootElement[0].GetDouble(), rootElement[1].GetDouble());
        }
        if (rootElement.ValueKind == JsonValueKind.Object)
        {
            return new SizeValue(rootElement.GetProperty("width").GetDouble(), rootElement.GetProperty("height").GetDouble());
        }
        throw new JsonException("尺寸必须包含宽度和高度。");
    }

    public override void Write(Utf8JsonWriter writer, SizeValue value, JsonSerializerOptions options)
    {
        writer.WriteStartArray();
        writer.WriteNumberValue(value.Width);
        writer.WriteNumberValue(value.Height);
        writer.WriteEndArray();
    }
}

public sealed class UppercaseGuidConverter : JsonConverter<Guid>
{
    public override Guid Read(ref Utf8JsonReader reader, Type type, JsonSerializerOptions options)
    {
        // The token must be a JSON string. Guid.Parse accepts any letter case and the usual
        // Guid formats.
        return Guid.Parse(reader.GetString() ?? throw new JsonException("缺少唯一标识符。"));
    }

    public override void Write(Utf8JsonWriter writer, Guid value, JsonSerializerOptions options)
    {
        // Hyphenated uppercase, for example "3F2504E0-4F89-11D3-9A0C-0305E82C3301".
        writer.WriteStringValue(value.ToString("D").ToUpperInvariant());
    }
}
