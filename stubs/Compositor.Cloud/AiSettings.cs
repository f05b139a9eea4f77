// Stand-in for the settings of Compositor's cloud AI service (the real service and its default address
// are not available). Keeps the service address and the session token in a small JSON file.
using System.IO;
using System.Text.Json;

namespace Compositor.Windows;

public sealed class AiSettings
{
    public string CloudBaseUrl { get; set; } = "";
    public string CloudSessionToken { get; set; } = "";
    public bool RememberCloudSession { get; set; } = true;

    static string DefaultPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Compositor.Windows", "ai.json");

    public static AiSettings Load(string? path = null)
    {
        path ??= DefaultPath;
        return File.Exists(path) ? JsonSerializer.Deserialize<AiSettings>(File.ReadAllBytes(path)) ?? new AiSettings() : new AiSettings();
    }

    /// <summary>The token is written only while "remember" is on.</summary>
    public void Save(string? path = null)
    {
        path ??= DefaultPath;
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        var stored = new AiSettings { CloudBaseUrl = CloudBaseUrl, RememberCloudSession = RememberCloudSession, CloudSessionToken = RememberCloudSession ? CloudSessionToken : "" };
        File.WriteAllBytes(path, JsonSerializer.SerializeToUtf8Bytes(stored));
    }
}
