/*
 * Holds the settings loaded from an optional path, the last fetched account, and a Changed event
 * that fires on SetAccount, Save and SignOut. If loading throws, defaults are used and LoadError
 * keeps a message for the account window to show.
 */
using System.Text.RegularExpressions;

namespace Compositor.Windows;

public sealed class CloudAccountState
{
    public AiSettings Settings { get; }
    public string? SettingsPath { get; }
    public AiCloudAccount? Account { get; private set; }
    public string? LoadError { get; }
    public event Action? Changed;
    public CloudAccountState(string? settingsPath = null)
    {
        SettingsPath = settingsPath;
        try { Settings = AiSettings.Load(settingsPath); }
        catch { Settings = new AiSettings(); LoadError = "无法读取本机账户设置，已恢复默认服务，请重新登录。"; }
    }
    public void SetAccount(AiCloudAccount? account) { Account = account; Changed?.Invoke(); }
    public void Save() { Settings.Save(SettingsPath); Changed?.Invoke(); }
    public void SignOut() { Settings.CloudSessionToken = ""; Account = null; Changed?.Invoke(); Save(); }
    public static bool IsQqEmail(string value) { var t = value.Trim(); return !t.Contains("..", StringComparison.Ordinal) && Regex.IsMatch(t, "\\A[A-Za-z0-9](?:[A-Za-z0-9._-]{0,62}[A-Za-z0-9])?@qq\\.com\\z", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant); }
}
