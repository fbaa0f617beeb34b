using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Primitives.Enums.LocalIntegrationServer;
using JalbeDex.ApplicationCore.Primitives.Interfaces.LocalIntegrationServer;
using JalbeDex.ApplicationCore.Primitives.Models.LocalIntegrationServer;

namespace JalbeDex.DataAccessLayer.SystemServices.ApplinkService;

/// <summary>
/// Local integration host: while Cerberus's "external integrations" switch is on, it listens on IPv4 loopback and
/// lets other programs on this machine open an instrument set through <see cref="IIntegrationWorkspaceOpener"/>.
/// A request is one JSON <see cref="IntegrationRequest"/> POSTed to "/"; the answer is
/// {"ok":true} or {"ok":false,"error_code":N,"error_message":"…"}.
/// </summary>
public sealed class LocalIntegrationServer : IAsyncDisposable
{
    public const int ListenPort = 17891;
    public const string OpenInstrumentSetMethod = "open_instrument_set";
    public const string OpenAggregatedInstrumentSetMethod = "open_aggregated_instrument_set";

    private static readonly TimeSpan StopTimeout = TimeSpan.FromSeconds(3);
    private readonly ILogger<LocalIntegrationServer> _logger;
    private readonly AppConfiguration _appConfiguration;
    private readonly IIntegrationWorkspaceOpener _opener;
    /// <summary>
    /// Serialises start, stop and disposal so overlapping setting changes cannot start two hosts or
    /// stop one mid-start.
    /// </summary>
    private readonly SemaphoreSlim _lifecycle = new(1, 1);
    private WebApplication? _app;

    public LocalIntegrationServer(
        ILogger<LocalIntegrationServer> logger,
        AppConfiguration appConfiguration,
        IIntegrationWorkspaceOpener opener)
    {
        _logger = logger;
        _appConfiguration = appConfiguration;
        _opener = opener;
        _appConfiguration.CerberusGenericConfiguration.ChangedExternalIntegrationsState += OnChangedExternalIntegrationsState;
        // The event reports only later changes, so the current setting is applied once here.
        OnChangedExternalIntegrationsState();
    }

    /// <summary>
    /// The event handler returns at once; failures inside ApplyStateAsync are caught and logged
    /// there.
    /// </summary>
    private void OnChangedExternalIntegrationsState() => _ = ApplyStateAsync();

    private async Task ApplyStateAsync()
    {
        await _lifecycle.WaitAsync().ConfigureAwait(false);
        try
        {
            if (_appConfiguration.CerberusGenericConfiguration.EnableExternalIntegrations)
            {
                // A repeated enable while running does nothing.
                if (_app is not null) return;
                var app = WebApplication.CreateBuilder().Build();
                app.Urls.Add($"http://127.0.0.1:{ListenPort}");
                app.MapPost("/", HandleAsync);
                await app.StartAsync().ConfigureAwait(false);
                // Set only after a successful start, so a failed start leaves it null and the next
                // enable tries again.
                _app = app;
                _logger.LogInformation("[integration] listening on {Url}", app.Urls.First());
            }
            else
            {
                await StopCoreAsync().ConfigureAwait(false);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "[integration] start/stop failed");
        }
        finally
        {
            _lifecycle.Release();
        }
    }

    private async Task HandleAsync(HttpContext ctx)
    {
        using var reader = new StreamReader(ctx.Request.Body);
        var body = await reader.ReadToEndAsync(ctx.RequestAborted).ConfigureAwait(false);
        var result = Dispatch(body);
        // The status code is left at its default; success or failure is carried only in ok and the
        // error fields.
        await ctx.Response.WriteAsJsonAsync(new Dictionary<string, object?>
        {
            ["ok"] = result.Ok,
            ["error_code"] = result.ErrorCode is { } code ? IntegrationApiErrorCodeWire.ToJsonValue(code) : null,
            ["error_message"] = result.ErrorMessage
        }, ctx.RequestAborted).ConfigureAwait(false);
    }

    /// <summary>Parses one request and runs it against the workspace opener.</summary>
    public IntegrationWorkspaceResult Dispatch(string body)
    {
        // Checks run in this order: empty body, invalid JSON, JSON null, missing method, missing
        // parameters, unknown method.
        if (string.IsNullOrWhiteSpace(body))
            return IntegrationWorkspaceResult.Error(IntegrationApiErrorCode.EmptyRequest, "Empty request");

        IntegrationRequest? request;
        try
        {
            // Only JsonException is caught; a body of null deserialises to null and is reported as
            // EmptyRequest below.
            request = JsonSerializer.Deserialize<IntegrationRequest>(body);
        }
        catch (JsonException ex)
        {
            return IntegrationWorkspaceResult.Error(IntegrationApiErrorCode.InvalidJson, ex.Message);
        }

        if (request is null)
            return IntegrationWorkspaceResult.Error(IntegrationApiErrorCode.EmptyRequest, "Empty request");
        if (string.IsNullOrWhiteSpace(request.Method))
            return IntegrationWorkspaceResult.Error(IntegrationApiErrorCode.MissingMethod, "Missing method");
        // Parameters are checked before the method is matched, so an unknown method without a
        // symbol reports MissingParameters, not UnknownMethod.
        if (request.Exchange is not { } exchange || request.MarketType is not { } marketType || string.IsNullOrWhiteSpace(request.Symbol))
            return IntegrationWorkspaceResult.Error(IntegrationApiErrorCode.MissingParameters, "exchange, market_type and symbol are required");

        return request.Method switch
        {
            OpenInstrumentSetMethod => _opener.TryOpenInstrumentSet(exchange, marketType, request.Symbol, request.LinkingType),
            OpenAggregatedInstrumentSetMethod => _opener.TryOpenAggregatedInstrumentSet(exchange, marketType, request.Symbol, request.Title ?? request.Symbol),
            _ => IntegrationWorkspaceResult.Error(IntegrationApiErrorCode.UnknownMethod, $"Unknown method '{request.Method}'")
        };
    }

    private async Task StopCoreAsync()
    {
        // Cleared before stopping, so a failed or timed-out stop still leaves the server counted
        // as off.
        var app = _app;
        _app = null;
        if (app is null) return;
        // Stop waits at most three seconds; a timeout or error is logged at debug level and the
        // app is disposed anyway.
        using var cts = new CancellationTokenSource(StopTimeout);
        try { await app.StopAsync(cts.Token).ConfigureAwait(false); }
        catch (Exception ex) { _logger.LogDebug(ex, "[integration] stop failed"); }
        await app.DisposeAsync().ConfigureAwait(false);
        _logger.LogInformation("[integration] stopped");
    }

    public async ValueTask DisposeAsync()
    {
        // Unsubscribing first keeps later setting changes from starting a new host during
        // disposal.
        _appConfiguration.CerberusGenericConfiguration.ChangedExternalIntegrationsState -= OnChangedExternalIntegrationsState;
        await _lifecycle.WaitAsync().ConfigureAwait(false);
        try { await StopCoreAsync().ConfigureAwait(false); }
        finally { _lifecycle.Release(); }
    }
}
