// Stand-in for Compositor's cloud account/AI service client. The service is not rebuilt: every call
// answers as a server that cannot be reached, so the account window and AI edit show that state.
using System.Net.Http;

namespace Compositor.Windows;

public sealed record AiRegistrationCode(int ResendAfterSeconds, int ExpiresInSeconds);

public sealed class AiCloudService : IDisposable
{
    public AiCloudService(HttpClient? client = null) { }

    static Task<T> Unavailable<T>(string address, CancellationToken token)
    {
        token.ThrowIfCancellationRequested();
        string where = string.IsNullOrWhiteSpace(address) ? "未配置服务地址" : address.Trim();
        return Task.FromException<T>(new HttpRequestException($"云端服务不可用（{where}），请稍后再试。"));
    }

    public Task<AiCloudAccount> GetAccountAsync(string baseUrl, string token, CancellationToken cancellation) => Unavailable<AiCloudAccount>(baseUrl, cancellation);
    public Task<AiRegistrationCode> SendRegistrationCodeAsync(string baseUrl, string email, CancellationToken cancellation) => Unavailable<AiRegistrationCode>(baseUrl, cancellation);
    public Task<AiCloudSession> RegisterAsync(string baseUrl, string email, string password, string code, CancellationToken cancellation) => Unavailable<AiCloudSession>(baseUrl, cancellation);
    public Task<AiCloudSession> LoginAsync(string baseUrl, string email, string password, CancellationToken cancellation) => Unavailable<AiCloudSession>(baseUrl, cancellation);
    public Task LogoutAsync(string baseUrl, string token, CancellationToken cancellation) => Unavailable<bool>(baseUrl, cancellation);
    public void Dispose() { }
}
