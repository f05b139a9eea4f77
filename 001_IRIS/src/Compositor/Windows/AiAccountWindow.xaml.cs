/*
 * Lets the user register, sign in, refresh or sign out of the cloud editing account, with state
 * held in a shared CloudAccountState whose Settings carry the session token. Every network call
 * goes through RunAsync, which runs one operation at a time, disables the form while busy, and
 * cancels on a 30-second timeout or when the window closes. Registration needs a verification code
 * sent by SendCode_Click, and each server-and-address pair keeps its own resend cooldown, which a
 * one-second timer counts down. RenderState redraws the whole form from the token, tab and
 * account, and runs after each change.
 */
using System.Net;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Text.RegularExpressions;

namespace Compositor.Windows;

public partial class AiAccountWindow : Window
{
    private readonly CloudAccountState _state;
    private readonly AiCloudService _service;
    private readonly CancellationTokenSource _lifetime = new();
    private readonly DispatcherTimer _resendTimer = new() { Interval = TimeSpan.FromSeconds(1) };
    /// <summary>
    /// Resend deadlines keyed by CodeRecipient, so switching address or server shows that pair's
    /// own countdown.
    /// </summary>
    private readonly Dictionary<string, DateTimeOffset> _resendAt = [];
    /// <summary>
    /// Stays false until the constructor has set _state, so change handlers fired while the XAML
    /// loads do nothing.
    /// </summary>
    private bool _ready;
    private bool _busy;
    /// <summary>
    /// Set first in OnClosed; async continuations check it before touching controls.
    /// </summary>
    private bool _closed;

    private AiSettings Settings => _state.Settings;
    private bool Registering => RegisterTab.IsChecked == true;

    public AiAccountWindow(CloudAccountState state, AiCloudService? service = null)
    {
        InitializeComponent();
        AdvancedWindowTheme.ApplyChrome(this);
        _state = state;
        _service = service ?? new();
        MaxHeight = SystemParameters.WorkArea.Height;
        MaxWidth = SystemParameters.WorkArea.Width;
        Height = Math.Min(Height, MaxHeight);
        RememberSessionBox.IsChecked = RememberSignedInBox.IsChecked = Settings.RememberCloudSession;
        _ready = true;
        _resendTimer.Tick += (_, _) => RenderSendCode();
        _resendTimer.Start();
        RenderState();
        StatusText.Text = state.LoadError ?? "";
        // A saved token is checked against the server once the window appears, and a 401 there
        // signs out.
        Loaded += async (_, _) =>
        {
            if (Settings.CloudSessionToken.Length > 0)
                await RunAsync(RefreshAccountAsync);
        };
    }

    private void Tab_Changed(object sender, RoutedEventArgs e)
    {
        if (!_ready) return;
        PasswordBox.Clear();
        ConfirmPasswordBox.Clear();
        VerificationCodeBox.Clear();
        StatusText.Text = "";
        RenderState();
    }

    private void RenderState()
    {
        bool signedIn = Settings.CloudSessionToken.Length > 0;
        FormPanel.Visibility = signedIn ? Visibility.Collapsed : Visibility.Visible;
        SignedInPanel.Visibility = signedIn ? Visibility.Visible : Visibility.Collapsed;
        ConfirmPanel.Visibility = Registering ? Visibility.Visible : Visibility.Collapsed;
        VerificationPanel.Visibility = Registering ? Visibility.Visible : Visibility.Collapsed;
        // The quota card is hidden only on the register tab while signed out.
        DailyBenefitCard.Visibility = Registering && !signedIn ? Visibility.Collapsed : Visibility.Visible;
        FormTitle.Text = Registering ? "开启你的创作账户" : "欢迎回来";
        FormSubtitle.Text = Registering
            ? "验证你的 QQ 邮箱，开启每日 2 次云端修图。"
            : "登录后，云端修图即可使用你的每日额度。";
        EmailLabel.Text = Registering ? "QQ 邮箱" : "邮箱";
        SubmitButton.Content = Registering ? "注册并领取额度" : "登录";
        AccountText.Text = _state.Account?.Email ?? "正在验证登录状态";
        BalanceText.Text = _state.Account is { } account
            ? $"{account.Remaining} / {account.DailyLimit}"
            : "— / 2";
        ResetText.Text = _state.Account is { } account0
            ? $"{account0.ResetAt.ToOffset(TimeSpan.FromHours(8)):MM月dd日 HH:mm} 重置（北京时间）"
            : "连接成功后显示剩余额度";
        ContinueButton.Content = signedIn ? "返回首页，继续创作" : "暂不登录，继续创作";
        FormPanel.IsEnabled = SignedInPanel.IsEnabled = !_busy;
        RenderSendCode();
    }

    private string CodeRecipient => Settings.CloudBaseUrl.Trim().TrimEnd('/') + "|" + EmailBox.Text.Trim().ToLowerInvariant();

    private void RegistrationAddress_Changed(object sender, TextChangedEventArgs e)
    {
        if (!_ready) return;
        // A code already typed belongs to the previous address, so it is cleared.
        VerificationCodeBox.Clear();
        RenderSendCode();
    }

    private void RenderSendCode()
    {
        // Seconds are rounded up, so 12.3 seconds left shows 13 and the button unlocks only once
        // the deadline has passed; a missing or past deadline gives 0.
        var remaining = _resendAt.TryGetValue(CodeRecipient, out var resendAt)
            ? Math.Max(0, (int)Math.Ceiling((resendAt - DateTimeOffset.UtcNow).TotalSeconds))
            : 0;
        SendCodeButton.Content = remaining > 0 ? $"{remaining} 秒后重发" : "发送验证码";
        SendCodeButton.IsEnabled = !_busy && remaining == 0;
    }

    private async void SendCode_Click(object sender, RoutedEventArgs e)
    {
        // Returns without sending while busy, during a cooldown, or on the sign-in tab.
        if (_busy || !SendCodeButton.IsEnabled || !Registering) return;
        var email = EmailBox.Text.Trim().ToLowerInvariant();
        // Address, email and key are captured before the await, so edits during the request cannot
        // change where the cooldown is stored.
        var address = Settings.CloudBaseUrl;
        var recipient = CodeRecipient;
        if (!CloudAccountState.IsQqEmail(email))
        {
            StatusText.Text = "注册仅支持有效的 QQ 邮箱（@qq.com）。";
            EmailBox.Focus();
            return;
        }
        await RunAsync(async token =>
        {
            var result = await _service.SendRegistrationCodeAsync(address, email, token);
            token.ThrowIfCancellationRequested();
            _resendAt[recipient] = DateTimeOffset.UtcNow.AddSeconds(result.ResendAfterSeconds);
            // Uses integer division, so 300 seconds shows 5 minutes and 90 seconds shows 1.
            StatusText.Text = $"验证码已发送至 {email}，{result.ExpiresInSeconds / 60} 分钟内有效，请检查收件箱或垃圾邮件。";
        });
        if (!_closed) VerificationCodeBox.Focus();
    }

    private async void Submit_Click(object sender, RoutedEventArgs e)
    {
        if (_busy) return;
        string email = EmailBox.Text.Trim().ToLowerInvariant();
        if (Registering && !CloudAccountState.IsQqEmail(email))
        {
            StatusText.Text = "注册仅支持有效的 QQ 邮箱（@qq.com）。";
            EmailBox.Focus();
            return;
        }
        // The length check runs on the untrimmed password, so spaces count.
        if (string.IsNullOrWhiteSpace(email) || PasswordBox.Password.Length is < 6 or > 256)
        {
            StatusText.Text = "请填写邮箱和 6 至 256 位密码。";
            return;
        }
        if (Registering && PasswordBox.Password != ConfirmPasswordBox.Password)
        {
            StatusText.Text = "两次输入的密码不一致。";
            ConfirmPasswordBox.Focus();
            return;
        }
        string code = VerificationCodeBox.Text.Trim();
        // \A and \z require exactly six ASCII digits, with nothing before or after them.
        if (Registering && !Regex.IsMatch(code, @"\A[0-9]{6}\z"))
        {
            StatusText.Text = "请输入邮件中的 6 位验证码。";
            VerificationCodeBox.Focus();
            return;
        }
        // Form values are copied before the await, so tab or field changes during the request do
        // not alter what is sent or saved.
        bool register = Registering;
        string address = Settings.CloudBaseUrl;
        string password = PasswordBox.Password;
        var remember = RememberSessionBox.IsChecked == true;
        await RunAsync(async token =>
        {
            var session = register
                ? await _service.RegisterAsync(address, email, password, code, token)
                : await _service.LoginAsync(address, email, password, token);
            // Stops here if the timeout or closing cancelled the token, so a late response is not
            // stored.
            token.ThrowIfCancellationRequested();
            Settings.CloudSessionToken = session.Token;
            Settings.RememberCloudSession = remember;
            _state.SetAccount(session.Account);
            PasswordBox.Clear();
            ConfirmPasswordBox.Clear();
            VerificationCodeBox.Clear();
            RememberSignedInBox.IsChecked = remember;
            _state.Save();
            StatusText.Text = register ? "注册成功，今日 2 个额度已到账。" : "登录成功，可以开始创作了。";
        });
    }

    private void RememberSession_Click(object sender, RoutedEventArgs e)
    {
        if (_busy) return;
        try
        {
            // Failures from saving are shown as status text rather than thrown from the click
            // handler.
            Settings.RememberCloudSession = RememberSignedInBox.IsChecked == true;
            _state.Save();
            StatusText.Text = "登录状态保存方式已更新。";
        }
        catch (Exception exception)
        {
            StatusText.Text = exception.Message;
        }
    }

    private async void Logout_Click(object sender, RoutedEventArgs e)
    {
        await RunAsync(async token =>
        {
            // Only a 401 is swallowed; any other failure reaches RunAsync, and the local session
            // is kept.
            try
            {
                await _service.LogoutAsync(Settings.CloudBaseUrl, Settings.CloudSessionToken, token);
            }
            catch (HttpRequestException exception) when (exception.StatusCode == HttpStatusCode.Unauthorized)
            {
                // The cloud session has already expired; local sign-out is the intended result.
            }
            token.ThrowIfCancellationRequested();
            _state.SignOut();
            StatusText.Text = "已退出登录，可继续编辑照片。";
        });
    }

    private async void Refresh_Click(object sender, RoutedEventArgs e) => await RunAsync(RefreshAccountAsync);

    private async Task RefreshAccountAsync(CancellationToken token)
    {
        // A 401 means the server no longer accepts the token, so the local session is cleared;
        // other errors leave it in place.
        try
        {
            var account = await _service.GetAccountAsync(Settings.CloudBaseUrl, Settings.CloudSessionToken, token);
            token.ThrowIfCancellationRequested();
            _state.SetAccount(account);
            StatusText.Text = "账户信息已更新。";
        }
        catch (HttpRequestException exception) when (exception.StatusCode == HttpStatusCode.Unauthorized)
        {
            _state.SignOut();
            StatusText.Text = "登录已过期，请重新登录。";
        }
    }

    private async Task RunAsync(Func<CancellationToken, Task> action)
    {
        // A second call made while one is running, or after close, is dropped rather than queued.
        if (_busy || _closed) return;
        _busy = true;
        RenderState();
        StatusText.Text = "正在连接，请稍候…";
        // Linked to _lifetime, so closing the window also cancels the request; both a timeout and
        // a close land in the OperationCanceledException branch.
        using var timeout = CancellationTokenSource.CreateLinkedTokenSource(_lifetime.Token);
        timeout.CancelAfter(TimeSpan.FromSeconds(30));
        try
        {
            await action(timeout.Token);
        }
        catch (OperationCanceledException)
        {
            if (!_closed) StatusText.Text = "连接超时，请稍后重试。";
        }
        catch (Exception exception)
        {
            if (!_closed) StatusText.Text = exception.Message;
        }
        finally
        {
            _busy = false;
            if (!_closed) RenderState();
        }
    }

    private void Close_Click(object sender, RoutedEventArgs e) => Close();

    protected override void OnClosed(EventArgs e)
    {
        // Set before cancelling, so continuations that resume from the cancellation skip their UI
        // updates.
        _closed = true;
        _resendTimer.Stop();
        _lifetime.Cancel();
        // The service is disposed here even when the caller passed it in.
        _service.Dispose();
        _lifetime.Dispose();
        PasswordBox.Clear();
        ConfirmPasswordBox.Clear();
        VerificationCodeBox.Clear();
        base.OnClosed(e);
    }
}
