/*
 * Immutable records for an account's daily quota and a signed-in session.
 */
namespace Compositor.Windows;

public sealed record AiCloudAccount(string Email, int Remaining, int DailyLimit, string Timezone, DateTimeOffset ResetAt);
public sealed record AiCloudSession(string Token, AiCloudAccount Account);
