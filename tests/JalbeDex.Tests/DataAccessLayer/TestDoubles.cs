using System.Net;
using System.Text.Json;
using JalbeDex.ApplicationCore.Entities;
using JalbeDex.ApplicationCore.Primitives.DataTransferObjects;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Responses.Launcher;
using JalbeDex.ApplicationCore.Services;
using JalbeDex.ApplicationCore.Services.Save;
using Microsoft.Extensions.Logging;

namespace JalbeDex.Tests.DataAccessLayer;

/// <summary>Answers every request with one status and body, and keeps the requests it saw.</summary>
internal sealed class RecordingHandler(HttpStatusCode status, string body) : HttpMessageHandler
{
    /// <summary>
    /// Kept in arrival order. Each call gets a new response, so no content is shared between calls.
    /// </summary>
    public List<HttpRequestMessage> Requests { get; } = [];

    protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        Requests.Add(request);
        return Task.FromResult(new HttpResponseMessage(status) { Content = new StringContent(body) });
    }
}

/// <summary>Keeps every formatted log line with its level.</summary>
internal sealed class RecordingLogger<T> : ILogger<T>
{
    public List<(LogLevel Level, string Message)> Entries { get; } = [];

    public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

    public bool IsEnabled(LogLevel logLevel) => true;

    /// <summary>
    /// The formatter runs when the entry is logged, so Message holds the final text. IsEnabled is
    /// always true, so every level is kept.
    /// </summary>
    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
        => Entries.Add((logLevel, formatter(state, exception)));
}

/// <summary>Holds a token; Refresh swaps it for "token-2" and answers 200.</summary>
internal sealed class Authenticator : IAuthenticator
{
    /// <summary>
    /// Counts Refresh calls, so a test can check how often a token was renewed.
    /// </summary>
    public int Refreshes;
    public User User { get; init; } = new() { AuthorizationToken = "token-1" };
    public bool ShouldRefreshFromRememberedRefreshToken => false;
    public Task<bool> TryRefreshFromRememberedRefreshToken() => Task.FromResult(false);
    public void ForgetRefreshToken() { }
    public Task<LauncherResponse> Refresh()
    {
        Refreshes++;
        // The token changes on refresh, so a request sent after a refresh can be told from the
        // first one by its token.
        User.AuthorizationToken = "token-2";
        return Task.FromResult(new LauncherResponse { StatusCode = HttpStatusCode.OK });
    }
    /// <summary>
    /// These members throw, so a test that reaches them fails instead of going on with made-up
    /// answers.
    /// </summary>
    public Task<LauncherResponse> Login(string email, string password, bool shouldRemember = false) => throw new NotSupportedException();
    public Task<LauncherResponse> Register(string username, string email, string password) => throw new NotSupportedException();
    public Task<LauncherResponse> VerifyUser(string code) => throw new NotSupportedException();
    public Task<LauncherResponse> SendRestoreCode(string email) => throw new NotSupportedException();
    public Task<LauncherResponse> VerifyRestoreCode(string verificationCode) => throw new NotSupportedException();
    public Task<LauncherResponse> ChangePassword(string password) => throw new NotSupportedException();
    public Task<LauncherResponse> ResendRegistrationEmail() => throw new NotSupportedException();
    public Task<LauncherResponse> ResendRestoreCode() => throw new NotSupportedException();
}

/// <summary>Keeps the last saved settings as JSON, as the settings files hold them, and loads them back.</summary>
internal sealed class StoredConfiguration : IConfigurationServiceProvider
{
    /// <summary>
    /// Starts as an empty JSON object, so Load before any Save returns a DTO with default values
    /// rather than failing.
    /// </summary>
    private string _json = "{}";

    /// <summary>
    /// Going through JSON means Load returns a new object, not the saved instance. Tests see only
    /// what survives a round trip, as with the settings files.
    /// </summary>
    public void Save(AggregateConfigurationDTO dto) => _json = JsonSerializer.Serialize(dto);

    public AggregateConfigurationDTO Load(out bool shouldMigrate, out HashSet<SavableConfigurationType> areasToMigrate)
    {
        (shouldMigrate, areasToMigrate) = (false, []);
        return JsonSerializer.Deserialize<AggregateConfigurationDTO>(_json)!;
    }

    public void Export(AggregateConfigurationDTO dto, string filePath) => throw new NotSupportedException();
    public AggregateConfigurationDTO Import(string filePath) => throw new NotSupportedException();
    public string GetApplicationVersion() => string.Empty;
}
