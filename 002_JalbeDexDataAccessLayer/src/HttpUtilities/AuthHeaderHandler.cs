using System.Net;
using System.Net.Http.Headers;
using System.Windows;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Helpers;
using JalbeDex.ApplicationCore.Services;

namespace JalbeDex.DataAccessLayer.HttpUtilities;

public class AuthHeaderHandler : DelegatingHandler
{
    private readonly IAuthenticator _authenticator;
    private readonly ILogger<AuthHeaderHandler> _logger;

    public AuthHeaderHandler(IAuthenticator authenticator, ILogger<AuthHeaderHandler> logger)
    {
        _authenticator = authenticator;
        _logger = logger;
    }

    protected override async Task<HttpResponseMessage> SendAsync(
        HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // Set the Authorization header with the current JWT token
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _authenticator.User.AuthorizationToken);

        // Send the original request
        var response = await base.SendAsync(request, cancellationToken);

        // Check if the response has a 401 Unauthorized status
        if (response.StatusCode == HttpStatusCode.Unauthorized)
        {
            // Attempt to refresh the token
            var refreshResponse = await _authenticator.Refresh();
            // Refresh is tried once per request; a second 401 after refreshing is returned to the
            // caller unchanged.
            if (!refreshResponse.IsSuccess())
            {
                _logger.LogError("Token refresh failed, user may need to log back in.");
                _authenticator.ForgetRefreshToken();
                // A failed refresh drops the stored refresh token and shuts the application down,
                // so the next start needs a fresh login.
                Application.Current.Dispatcher.InvokeAsync(() => Application.Current.Shutdown());
                // Callers get null instead of a response here and must cope with it while shutdown
                // proceeds.
                return null!;
            }

            // Update the Authorization header with the new token
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _authenticator.User.AuthorizationToken);

            // Retry the request with the new token
            response = await base.SendAsync(request, cancellationToken);
        }

        return response;
    }
}
