/*
 * Client-side authentication around a User. It covers login with an optional remember flag,
 * refresh including from a remembered refresh token, registration, verification, password restore
 * and change, and resending emails or codes. Each of these calls returns a LauncherResponse.
 */
using JalbeDex.ApplicationCore.Entities;
using JalbeDex.ApplicationCore.Primitives.Responses.Launcher;
using System.Threading.Tasks;

namespace JalbeDex.ApplicationCore.Services;

public interface IAuthenticator
{
    User User { get; init; }

    bool ShouldRefreshFromRememberedRefreshToken { get; }
    Task<bool> TryRefreshFromRememberedRefreshToken();
    void ForgetRefreshToken();

    Task<LauncherResponse> Login(string email, string password, bool shouldRemember = false);
    Task<LauncherResponse> Refresh();
    Task<LauncherResponse> Register(string username, string email, string password);
    /// <summary>
    /// Unlike IServerAuthenticationService, no email or token is passed here. This call and the
    /// ones after it take only a code or a password.
    /// </summary>
    Task<LauncherResponse> VerifyUser(string code);
    Task<LauncherResponse> SendRestoreCode(string email);
    Task<LauncherResponse> VerifyRestoreCode(string verificationCode);
    Task<LauncherResponse> ChangePassword(string password);
    Task<LauncherResponse> ResendRegistrationEmail();
    Task<LauncherResponse> ResendRestoreCode();
}
