/*
 * Server-side authentication calls, each returning a LauncherResponse. Unlike IAuthenticator,
 * callers pass the email, refresh token or tokens explicitly.
 */
using JalbeDex.ApplicationCore.Primitives.Responses.Launcher;
using System.Threading.Tasks;

namespace JalbeDex.ApplicationCore.Services;

public interface IServerAuthenticationService
{
    Task<LauncherResponse> Login(string email, string password);
    Task<LauncherResponse> Refresh(string refreshToken);
    Task<LauncherResponse> Register(string username, string email, string password);
    Task<LauncherResponse> SendRestoreCode(string email);
    Task<LauncherResponse> VerifyUser(string email, string code);
    Task<LauncherResponse> VerifyRestoreCode(string email, string code);
    /// <summary>
    /// Besides the new password, this call needs both a token and an authorization token.
    /// </summary>
    Task<LauncherResponse> ChangePassword(string password, string token, string authorizationToken);
    Task<LauncherResponse> ResendRegistrationEmail(string email);
}
