/*
 * Sends authentication requests (login, token refresh, registration, verification, password
 * restore and change, resending the registration email) to a remote server through an injected
 * HTTP client. Every method follows one pattern: build a request object, serialize it to JSON with
 * System.Text.Json, take the endpoint from APIConstants.Authentication, post it, log the status
 * code, and return the client's LauncherResponse unchanged. Any exception thrown inside a method's
 * try block is logged and turned into LauncherResponse.UnexpectedError, so callers get a response
 * object instead of a thrown exception. The methods share no mutable state and can be called in
 * any order.
 */
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Primitives.Requests.Authentication;
using JalbeDex.ApplicationCore.Primitives.Responses.Launcher;
using JalbeDex.ApplicationCore.Services;
using System.Text.Json;

namespace JalbeDex.DataAccessLayer.Services.ServerQueryServices;

public class ServerAuthenticationService : IServerAuthenticationService
{
    /// <summary>
    /// Shared by every method; each call goes through this client's PostAsync.
    /// </summary>
    private readonly IServerHttpClient _client;
    private readonly ILogger _logger;

    /// <summary>
    /// Both dependencies come from the caller, and one informational entry is written each time an
    /// instance is created.
    /// </summary>
    public ServerAuthenticationService(IServerHttpClient client, ILogger<ServerAuthenticationService> logger)
    {
        _client = client;
        _logger = logger;
        _logger.LogInformation("");
    }
    /// <summary>
    /// Posts the email and password as JSON; a rejected login comes back as the server's response
    /// with its status code, not as an exception.
    /// </summary>
    public async Task<LauncherResponse> Login(string email, string password)
    {
        string json = "";
        string url = "";

        try
        {
            LoginRequest requestObject = new LoginRequest(email, password);
            // Serialization is inside the try, so a failure here also ends in UnexpectedError.
            json = JsonSerializer.Serialize(requestObject);
            url = APIConstants.Authentication.Login;
            _logger.LogInformation("", url, email);
            // The response is returned as is, so whatever status the client reports reaches the
            // caller unchanged.
            var result = await _client.PostAsync(url, json);
            _logger.LogInformation("", result.StatusCode);
            return result;
        }
        catch (Exception ex)
        {
            // The exception is passed as a message argument, not as the exception parameter of
            // LogError.
            _logger.LogError("", ex);
            // This catches every exception type, including ones from the client or the logger
            // calls above.
            return LauncherResponse.UnexpectedError;
        }
    }
    /// <summary>
    /// Sends an empty body; the refresh token is the only data and goes to PostAsync as its third
    /// argument.
    /// </summary>
    public async Task<LauncherResponse> Refresh(string refreshToken)
    {
        string url = "";

        try
        {
            url = APIConstants.Authentication.Refresh;           
            _logger.LogInformation("", url);
            var result = await _client.PostAsync(url, string.Empty, refreshToken);
            _logger.LogInformation("", result.StatusCode);
            return result;
        }
        catch (Exception ex)
        {
            _logger.LogError("", ex);
            return LauncherResponse.UnexpectedError;
        }
    }
    /// <summary>
    /// Same flow as Login, with username added to the request.
    /// </summary>
    public async Task<LauncherResponse> Register(string email, string username, string password)
    {
        string json = "";
        string url = "";

        try
        {
            // The fourth constructor argument is always an empty string; callers cannot set it.
            RegistrationRequest requestObject = new RegistrationRequest(email, username, password, "");
            json = JsonSerializer.Serialize(requestObject);
            url = APIConstants.Authentication.Register;
            _logger.LogInformation("", url, email);
            var result = await _client.PostAsync(url, json);
            _logger.LogInformation("", result.StatusCode);
            return result;
        }
        catch (Exception ex)
        {
            _logger.LogError("", ex);
            return LauncherResponse.UnexpectedError;
        }
    }
    /// <summary>
    /// Posts the email together with the code to the verify-user endpoint.
    /// </summary>
    public async Task<LauncherResponse> VerifyUser(string email, string code)
    {
        string json = "";
        string url = "";

        try
        {
            VerifyUserRequest requestObject = new VerifyUserRequest(email, code);
            json = JsonSerializer.Serialize(requestObject);
            url = APIConstants.Authentication.VerifyUser;
            _logger.LogInformation("", url, email);
            var result = await _client.PostAsync(url, json);
            _logger.LogInformation("", result.StatusCode);
            return result;
        }
        catch (Exception ex)
        {
            _logger.LogError("", ex);
            return LauncherResponse.UnexpectedError;
        }
    }
    /// <summary>
    /// Posts only the email, with no token.
    /// </summary>
    public async Task<LauncherResponse> SendRestoreCode(string email)
    {
        string json = "";
        string url = "";

        try
        {
            SendRestoreCodeRequest requestObject = new SendRestoreCodeRequest(email);
            json = JsonSerializer.Serialize(requestObject);
            url = APIConstants.Authentication.SendRestoreCode;
            _logger.LogInformation("", url, email);
            var result = await _client.PostAsync(url, json);
            _logger.LogInformation("", result.StatusCode);
            return result;
        }
        catch (Exception ex)
        {
            _logger.LogError("", ex);
            return LauncherResponse.UnexpectedError;
        }
    }
    /// <summary>
    /// Posts the email and the token to the restore-code check endpoint.
    /// </summary>
    public async Task<LauncherResponse> VerifyRestoreCode(string email, string token)
    {
        string json = "";
        string url = "";

        try
        {
            VerifyRestoreCodeRequest requestObject = new VerifyRestoreCodeRequest(email, token);
            json = JsonSerializer.Serialize(requestObject);
            url = APIConstants.Authentication.VerifyRestoreCode;
            _logger.LogInformation("", url, email);
            var result = await _client.PostAsync(url, json);
            _logger.LogInformation("", result.StatusCode);
            return result;
        }
        catch (Exception ex)
        {
            _logger.LogError("", ex);
            return LauncherResponse.UnexpectedError;
        }
    }
    /// <summary>
    /// The body holds the new password and the token, and the Authorization argument goes to
    /// PostAsync as its third argument, as in Refresh.
    /// </summary>
    public async Task<LauncherResponse> ChangePassword(string password, string token, string Authorization)
    {
        string json = "";
        string url = "";

        try
        {
            ChangePasswordRequest requestObject = new ChangePasswordRequest(password, token);
            json = JsonSerializer.Serialize(requestObject);
            url = APIConstants.Authentication.ChangePassword;
            // Unlike the other methods, only the URL is logged here, since there is no email
            // parameter.
            _logger.LogInformation("", url);
            var result = await _client.PostAsync(url, json, Authorization);
            _logger.LogInformation("", result.StatusCode);
            return result;
        }
        catch (Exception ex)
        {
            _logger.LogError("", ex);
            return LauncherResponse.UnexpectedError;
        }
    }
    /// <summary>
    /// Follows the same pattern as SendRestoreCode but uses a different request type and endpoint.
    /// </summary>
    public async Task<LauncherResponse> ResendRegistrationEmail(string email)
    {
        string json = "";
        string url = "";

        try
        {
            ResendRegistrationEmailRequest requestObject = new ResendRegistrationEmailRequest(email);
            json = JsonSerializer.Serialize(requestObject);
            url = APIConstants.Authentication.ResendRegistrationEmail;
            _logger.LogInformation("", url, email);
            var result = await _client.PostAsync(url, json);
            _logger.LogInformation("", result.StatusCode);
            return result;
        }
        catch (Exception ex)
        {
            _logger.LogError("", ex);
            return LauncherResponse.UnexpectedError;
        }
    }
}
