/*
 * Holds the signed-in user's tokens and drives the server authentication calls: login, token
 * refresh, registration and verification, and password restore. Successful login and refresh write
 * new tokens onto the shared User and persist the refresh token in protected form, but only when
 * remembering is on. The restore flow keeps state across calls, so SendRestoreCode,
 * VerifyRestoreCode and ChangePassword must run in that order.
 */
using JalbeDex.ApplicationCore.Entities;
using JalbeDex.ApplicationCore.Primitives.Responses.Launcher;
using JalbeDex.ApplicationCore.Services;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.Presentation.Properties;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Protection;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace JalbeDex.Presentation.State.Authenticators;

public class Authenticator : IAuthenticator
{
    private readonly IServerAuthenticationService _serverAuthenticationService;
    private readonly IProtectionService _protectionService;
    private readonly ILogger _logger;
    /// <summary>
    /// Decides whether SaveRefreshToken stores the protected token or clears it; set by Login, the
    /// remembered-token path and ForgetRefreshToken.
    /// </summary>
    private bool _shouldRemember;
    private readonly PFLock _refreshLock = new(1, 1);
    /// <summary>
    /// The refresh task last started; a new one is started only when none exists or the last has
    /// completed.
    /// </summary>
    private Task<LauncherResponse>? _refreshInFlight;

    public User User { get; init; }

    public string VerificationCode { get; set; }

    public Authenticator(IServerAuthenticationService serverAuthenticationService, User user, IProtectionService protectionService, ILogger<Authenticator> logger)
    {
        _serverAuthenticationService = serverAuthenticationService;
        User = user;
        _protectionService = protectionService;
        _logger = logger;
        _logger.LogInformation("Initialized Authenticator");
    }

    public bool ShouldRefreshFromRememberedRefreshToken =>
        !string.IsNullOrWhiteSpace(Settings.Default.RefreshToken);

    public async Task<bool> TryRefreshFromRememberedRefreshToken()
    {
        if (string.IsNullOrWhiteSpace(Settings.Default.RefreshToken))
            return false;

        _shouldRemember = true;
        // The stored value is the protected form of the full token, "Bearer " prefix included, so
        // it is unprotected before Refresh sends it.
        User.RefreshToken = _protectionService.Unprotect(Settings.Default.RefreshToken);
        return (await Refresh()).IsSuccess();
    }

    public async Task<LauncherResponse> Login(string email, string password, bool shouldRemember = false)
    {
        _logger.LogInformation("Location: Authenticator.Login - Calling Login of AuthenticationService");

        var response = await _serverAuthenticationService.Login(email, password);

        // Set before the success check, so a failed login still changes whether later refreshes
        // are remembered.
        _shouldRemember = shouldRemember;

        if (!response.IsSuccess())
            return response;

        User.Email = email;
        User.AuthorizationToken = response.Authorization;
        // The prefix is added here and again in RefreshCoreAsync, so the kept and resent refresh
        // token carries it.
        User.RefreshToken = $"Bearer {response.RefreshToken}";

        Settings.Default.LastLoggedEmail = User.Email;

        SaveRefreshToken();

        return response;
    }

    private void SaveRefreshToken()
    {
        // Clearing to an empty string is what makes ShouldRefreshFromRememberedRefreshToken false
        // afterwards.
        Settings.Default.RefreshToken = _shouldRemember
            ? _protectionService.Protect(User.RefreshToken)
            : string.Empty;
        Settings.Default.Save();
    }

    public void ForgetRefreshToken()
    {
        _shouldRemember = false;
        SaveRefreshToken();
    }

    public async Task<LauncherResponse> Refresh()
    {
        // The lock is released only after the awaited refresh finishes, so refreshes run one at a
        // time and each waiting caller finds the previous task completed.
        var lockReleaser = await _refreshLock.LockAsync().ConfigureAwait(false);
        try
        {
            if (_refreshInFlight is null || _refreshInFlight.IsCompleted)
                _refreshInFlight = RefreshCoreAsync();

            return await _refreshInFlight.ConfigureAwait(false);
        }
        finally
        {
            // Released in finally so a failed refresh does not leave later callers blocked.
            lockReleaser.Dispose();
        }
    }

    private async Task<LauncherResponse> RefreshCoreAsync()
    {
        _logger.LogInformation("Location: Authenticator.RefreshCore");

        var response = await _serverAuthenticationService.Refresh(User.RefreshToken);

        // On failure the user's tokens and the saved token stay as they were.
        if (!response.IsSuccess())
            return response;

        User.AuthorizationToken = response.Authorization;
        User.RefreshToken = $"Bearer {response.RefreshToken}";

        SaveRefreshToken();

        return response;
    }

    public async Task<LauncherResponse> Register(string email, string username, string password)
    {
        _logger.LogInformation("Location: Authenticator.Register - Calling Register of AuthenticationService: {Email}. Recorded email for email verification", email);
        // Recorded before the call and whatever its result, since VerifyUser and
        // ResendRegistrationEmail read User.Email later.
        User.Email = email;

        return await _serverAuthenticationService.Register(email, username, password);
    }

    public async Task<LauncherResponse> VerifyUser(string code)
    {
        _logger.LogInformation("Location: Authenticator.VerifyUser - Calling VerifyUser of AuthenticationService: {Email}. Cleared recorded email", User.Email);

        return await _serverAuthenticationService.VerifyUser(User.Email, code);
    }

    public async Task<LauncherResponse> SendRestoreCode(string email)
    {
        _logger.LogInformation("Location: Authenticator.SendRestoreCode - Calling SendRestoreCode of AuthenticationService: {Email}. Recorded email for email verification", email);
        var response = await _serverAuthenticationService.SendRestoreCode(email);

        // Only a successful send records the email that VerifyRestoreCode and ResendRestoreCode
        // use.
        if (response.IsSuccess())
            User.Email = email;

        return response;
    }

    public async Task<LauncherResponse> VerifyRestoreCode(string verificationCode)
    {
        var response = await _serverAuthenticationService.VerifyRestoreCode(User.Email, verificationCode);

        if (!response.IsSuccess())
            return response;

        // ChangePassword sends this code and authorization token back, so it must follow a
        // successful verification.
        VerificationCode = verificationCode;
        User.AuthorizationToken = response.Authorization;

        return response;
    }

    public async Task<LauncherResponse> ChangePassword(string newPassword)
    {
        return await _serverAuthenticationService.ChangePassword(newPassword, VerificationCode, User.AuthorizationToken);
    }

    public async Task<LauncherResponse> ResendRegistrationEmail()
    {
        _logger.LogInformation("Location: Authenticator.ResendRegistrationEmail - Calling ResendRegistrationEmail of AuthenticationService: {Email}. Recorded email for email verification", User.Email);
        return await _serverAuthenticationService.ResendRegistrationEmail(User.Email);
    }

    public async Task<LauncherResponse> ResendRestoreCode()
    {
        _logger.LogInformation("Location: Authenticator.ResendRestoreCode - Calling ResendRestoreCode of AuthenticationService: {Email}. Recorded email for email verification", User.Email);
        // Goes through SendRestoreCode, so the same email is recorded again on success.
        return await SendRestoreCode(User.Email);
    }
}
