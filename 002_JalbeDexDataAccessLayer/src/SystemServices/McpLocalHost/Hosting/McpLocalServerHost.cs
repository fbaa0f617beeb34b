/*
 * Runs an embedded ASP.NET Core web app on the loopback address that exposes MCP tools over HTTP,
 * and starts or stops it when a configuration flag changes. The constructor subscribes to the
 * configuration's change event and applies the current flag at once. Each change triggers a
 * background start or stop that logs failures instead of throwing. The app, its run task and a
 * cancellation source are shared state guarded by one lock. Every request first passes a
 * middleware that limits paths to /mcp, adds CORS headers, checks a bearer token and completes the
 * Accept header before the MCP endpoint sees it.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Primitives;
using Microsoft.Net.Http.Headers;
using ModelContextProtocol.AspNetCore;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Primitives.Interfaces;
using JalbeDex.DataAccessLayer.Factories;
using JalbeDex.DataAccessLayer.Managers;
using JalbeDex.DataAccessLayer.Services.CryptoServices;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Base;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.OrderBook;
using JalbeDex.DataAccessLayer.Services.CryptoServices.JalbeDexServices.Screener;
using JalbeDex.DataAccessLayer.Services.CryptoServices.JalbeDexServices.Watchlist;
using JalbeDex.DataAccessLayer.SystemServices.McpLocalHost.Tools;

namespace JalbeDex.DataAccessLayer.SystemServices.McpLocalHost.Hosting;

/// <summary>
/// Локальный Streamable HTTP MCP-сервер.
/// Регистрирует <see cref="JalbeDexMcpToolHandlers"/> в собственном WebApplication.
/// </summary>
public sealed class McpLocalServerHost : IDisposable, IAsyncDisposable
{
    /// <summary>
    /// Used by both the endpoint mapping and the path filter, so the two always agree on the route.
    /// </summary>
    private const string McpPath = "/mcp";
    /// <summary>
    /// Bounds both the graceful stop and the wait for the run task; Dispose waits this plus two
    /// seconds, five seconds in all.
    /// </summary>
    private static readonly TimeSpan DisposeTimeout = TimeSpan.FromSeconds(3);
    private readonly ILogger<McpLocalServerHost> _logger;
    private readonly IServiceProvider _root;
    private readonly AppConfiguration _appConfiguration;
    /// <summary>
    /// A non-null value means a server is running; it is set and cleared together with _runTask
    /// under _lifecycleLock.
    /// </summary>
    private WebApplication? _app;
    private CancellationTokenSource? _cts;
    private Task? _runTask;
    private readonly object _lifecycleLock = new();

    public McpLocalServerHost(
        ILogger<McpLocalServerHost> logger,
        IServiceProvider root,
        AppConfiguration appConfiguration)
    {
        _logger = logger;
        _root = root;
        _appConfiguration = appConfiguration;
        // Removed again in both Dispose and DisposeAsync.
        _appConfiguration.McpLocalConfiguration.ChangedMcpLocalServerState += OnChangedMcpLocalServerState;
        // Applies the current flag right away, so a server that is already enabled starts during
        // construction without waiting for a change event.
        OnChangedMcpLocalServerState();
    }

    private void OnChangedMcpLocalServerState()
    {
        // The handler returns at once; StartOrStopIfModeChanged catches and logs its own
        // exceptions, so the discarded task never faults.
        _ = StartOrStopIfModeChanged();
    }

    /// <summary>
    /// Acts on the flag as read at call time. Enabling twice makes StartAsync throw, which is
    /// logged here. Disabling while stopped finds nothing to stop and only logs the stop message.
    /// </summary>
    private async Task StartOrStopIfModeChanged()
    {
        try
        {
            if (_appConfiguration.McpLocalConfiguration.EnableMcpLocalServer)
                await StartAsync().ConfigureAwait(false);
            else
                await StopAsync().ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "[mcp-local] StartAsync/StopAsync failed in mode-watcher");
        }
    }

    private Task StartAsync()
    {
        lock (_lifecycleLock)
        {
            if (_app is not null) throw new InvalidOperationException("MCP local server уже запущен");
            _cts = new CancellationTokenSource();
            // The port is read only at start, so a new port takes effect after the next stop and
            // start.
            var port = _appConfiguration.McpLocalConfiguration.McpLocalPort;
            var app = BuildApp(port);
            _app = app;
            var loopback = $"http://127.0.0.1:{port}";
            // The app runs on the thread pool, so the lock is released immediately and bind errors
            // appear only in the catch below, after the start message was logged.
            _runTask = Task.Run(async () =>
            {
                try
                {
                    app.Urls.Add(loopback);
                    _logger.LogInformation("[mcp-local] starting on {Url}", loopback);
                    await app.RunAsync();
                }
                catch (Exception ex) when (ex is OperationCanceledException || ex is TimeoutException)
                {
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "[mcp-local] failed to run on {Url}", loopback);
                    var owned = false;
                    lock (_lifecycleLock)
                    {
                        // By the time a crash reaches this point, StopAsync or a new start may
                        // have replaced _app. Only state belonging to this app is cleared, so a
                        // newer server is left running.
                        if (ReferenceEquals(_app, app))
                        {
                            owned = true;
                            _app = null;
                            _runTask = null;
                            _cts?.Dispose();
                            _cts = null;
                        }
                    }
                    if (owned)
                    {
                        // Disposal happens outside the lock because a lock block cannot contain an
                        // await.
                        try { await app.DisposeAsync(); }
                        catch (Exception dex) { _logger.LogDebug(dex, "[mcp-local] DisposeAsync исключение"); }
                    }
                }
            });
            _logger.LogInformation("[mcp-local] запущен на {Url}", loopback);
            return Task.CompletedTask;
        }
    }

    private WebApplication BuildApp(int port)
    {
        // A separate container is built. Each root service is bridged in as a singleton resolved
        // from _root, so the tools use the same instances as the rest of the application.
        var builder = WebApplication.CreateBuilder();
        builder.Services.AddSingleton(_ => _root.GetRequiredService<ExchangeInfoService>());
        builder.Services.AddSingleton(_ => _root.GetRequiredService<AppConfiguration>());
        builder.Services.AddSingleton(_ => _root.GetRequiredService<AppConfigurationManager>());
        builder.Services.AddSingleton(_ => _root.GetRequiredService<IFundingService>());
        builder.Services.AddSingleton(_ => _root.GetRequiredService<WatchlistFiltersService>());
        builder.Services.AddSingleton(_ => _root.GetRequiredService<PriceUpdater>());
        builder.Services.AddSingleton(_ => _root.GetRequiredService<OrderBookFactory>());
        builder.Services.AddSingleton(_ => _root.GetRequiredService<IExchangeChartServiceFactory>());
        builder.Services.AddSingleton(_ => _root.GetRequiredService<ScreenerService>());
        builder.Services.AddSingleton(_ => _root.GetRequiredService<AutoLevelsService>());
        builder.Services.AddSingleton(_ => _root.GetRequiredService<AutoLevelsCalculator>());
        builder.Services.AddSingleton(_ => _root.GetRequiredService<IHeatmapServiceFactory>());
        builder.Services.AddSingleton(_ => _root.GetRequiredService<IOpenInterestService>());
        builder.Services.AddMcpServer()
            .WithHttpTransport(o =>
            {
                // Sessions are kept between requests, and the older SSE transport is served
                // alongside Streamable HTTP.
                o.Stateless = false;
                o.EnableLegacySse = true;
            })
            .WithTools<JalbeDexMcpToolHandlers>();
        var app = builder.Build();
        // Registered before MapMcp so this check runs ahead of the MCP endpoint on every request.
        app.Use(HandleMcpRequestAsync);
        app.MapMcp(McpPath);
        return app;
    }

    private async Task HandleMcpRequestAsync(HttpContext ctx, RequestDelegate next)
    {
        // Any path outside /mcp gets 404 before CORS or token checks run.
        if (!IsMcpPath(ctx))
        {
            ctx.Response.StatusCode = StatusCodes.Status404NotFound;
            return;
        }
        // CORS headers are added before the token check, so preflights and 401 replies carry them
        // too. OPTIONS is answered without a token because browser preflights send no
        // Authorization header.
        ApplyCorsMirror(ctx);
        if (HttpMethods.IsOptions(ctx.Request.Method))
        {
            ctx.Response.StatusCode = StatusCodes.Status204NoContent;
            return;
        }
        // The scheme is matched case-insensitively, but the token itself is compared ordinally and
        // is case-sensitive.
        if (!ctx.Request.Headers.TryGetValue("Authorization", out var auth)
            || !auth.ToString().StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
        {
            ctx.Response.StatusCode = StatusCodes.Status401Unauthorized;
            return;
        }
        // For "bearer  abc " this slices off seven characters and trims the rest, giving "abc".
        var tokenFromHeader = auth.ToString()["Bearer ".Length..].Trim();
        var expectedToken = _appConfiguration.McpLocalConfiguration.McpLocalBearerToken;
        if (!string.Equals(tokenFromHeader, expectedToken, StringComparison.Ordinal))
        {
            ctx.Response.StatusCode = StatusCodes.Status401Unauthorized;
            return;
        }
        // Runs only for authorized requests, after which the request is passed on and its status
        // logged.
        NormalizeAcceptHeader(ctx, _logger);
        _logger.LogDebug("[mcp-local] in {Method} {Path} accept='{Accept}' x-mcp-method='{XMcp}'",
            ctx.Request.Method, ctx.Request.Path, ctx.Request.Headers.Accept.ToString(), ctx.Request.Headers["x-mcp-method"].ToString());
        await next(ctx).ConfigureAwait(false);
        _logger.LogDebug("[mcp-local] out {Method} {Path} -> {Status}",
            ctx.Request.Method, ctx.Request.Path, ctx.Response.StatusCode);
    }

    /// <summary>
    /// Only POST requests are changed. Any POST whose Accept header lacks either JSON or
    /// event-stream is rewritten to list both.
    /// </summary>
    private static void NormalizeAcceptHeader(HttpContext ctx, ILogger logger)
    {
        if (!HttpMethods.IsPost(ctx.Request.Method))
            return;
        var accept = ctx.Request.Headers[HeaderNames.Accept];
        if (StringValues.IsNullOrEmpty(accept))
        {
            logger.LogWarning("[mcp-local] accept missing, defaulting");
            // For example, a POST with no Accept header continues as "application/json,
            // text/event-stream".
            ctx.Request.Headers[HeaderNames.Accept] = "application/json, text/event-stream";
            return;
        }
        // The header is parsed into media types; the Count check makes an empty parse count as
        // neither type being present.
        var types = ctx.Request.GetTypedHeaders().Accept;
        var hasJson = types.Count > 0 && types.Any(m => m.MatchesMediaType("application/json"));
        var hasSse = types.Count > 0 && types.Any(m => m.MatchesMediaType("text/event-stream"));
        if (hasJson && hasSse)
            return;
        logger.LogWarning("[mcp-local] patching incomplete Accept json={Json}, sse={Sse}, raw={Raw}", hasJson, hasSse, accept.ToString());
        // For example, "Accept: application/json" gives hasSse false, so the whole header is
        // replaced.
        ctx.Request.Headers[HeaderNames.Accept] = "application/json, text/event-stream";
    }

    private async Task StopAsync()
    {
        WebApplication? toStop;
        Task? toWait;
        // State is taken out and cleared under the lock first, so a later start can begin while
        // the old app shuts down. With nothing running, only the stop message is logged.
        lock (_lifecycleLock)
        {
            _cts?.Cancel();
            _cts?.Dispose();
            _cts = null;
            toWait = _runTask;
            toStop = _app;
            _app = null;
            _runTask = null;
        }
        if (toStop is not null)
        {
            try
            {
                // The graceful stop is limited to DisposeTimeout; disposal follows whether it
                // finished or failed.
                using var stopCts = new CancellationTokenSource(DisposeTimeout);
                await toStop.StopAsync(stopCts.Token).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger.LogDebug(ex, "[mcp-local] StopAsync исключение");
            }
            try { await toStop.DisposeAsync().ConfigureAwait(false); }
            catch (Exception ex) { _logger.LogDebug(ex, "[mcp-local] DisposeAsync исключение"); }
        }
        if (toWait is not null)
        {
            // The run task gets up to DisposeTimeout to end. Timeouts and cancellations are
            // ignored; other errors are logged at debug level.
            try { await toWait.WaitAsync(DisposeTimeout).ConfigureAwait(false); }
            catch (OperationCanceledException) { }
            catch (TimeoutException) { }
            catch (Exception ex) { _logger.LogDebug(ex, "[mcp-local] ожидание Run завершилось исключением"); }
        }
        _logger.LogInformation("[mcp-local] остановлен");
    }

    private static bool IsMcpPath(HttpContext ctx)
    {
        var path = ctx.Request.Path.Value ?? string.Empty;
        // Matches "/mcp" and "/mcp/…" in any case; "/mcpx" does not match.
        return path.Equals(McpPath, StringComparison.OrdinalIgnoreCase)
               || path.StartsWith(McpPath + "/", StringComparison.OrdinalIgnoreCase);
    }

    private static void ApplyCorsMirror(HttpContext ctx)
    {
        var r = ctx.Response;
        var origin = ctx.Request.Headers.Origin.ToString();
        // With no Origin header any origin is allowed. Otherwise the caller's origin is echoed,
        // and Vary: Origin keeps caches from sharing replies across origins.
        if (string.IsNullOrEmpty(origin)) r.Headers.AccessControlAllowOrigin = "*";
        else
        {
            r.Headers.AccessControlAllowOrigin = origin;
            r.Headers.Append("Vary", "Origin");
        }
        r.Headers.AccessControlAllowMethods = "POST, GET, DELETE, OPTIONS";
        // The headers named in a preflight are echoed back; when none are named, "*" is used.
        if (ctx.Request.Headers.TryGetValue("Access-Control-Request-Headers", out var reqH) && reqH.Count > 0)
            r.Headers.AccessControlAllowHeaders = reqH.ToString();
        else
            r.Headers.AccessControlAllowHeaders = "*";
        // Preflight results may be cached for 600 seconds.
        if (HttpMethods.IsOptions(ctx.Request.Method))
            r.Headers.AccessControlMaxAge = "600";
    }

    public async ValueTask DisposeAsync()
    {
        // Unsubscribing first prevents a change event from starting a server during shutdown.
        _appConfiguration.McpLocalConfiguration.ChangedMcpLocalServerState -= OnChangedMcpLocalServerState;
        try
        {
            await StopAsync().ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "[mcp-local] DisposeAsync хоста исключение");
        }
    }

    public void Dispose()
    {
        _appConfiguration.McpLocalConfiguration.ChangedMcpLocalServerState -= OnChangedMcpLocalServerState;
        try
        {
            // StopAsync runs on the thread pool so this blocking wait is not tied to a captured
            // context. StopAsync can take longer than the wait limit; on timeout a warning is
            // logged and the stop keeps running in the background.
            if (!Task.Run(StopAsync).Wait(DisposeTimeout + TimeSpan.FromSeconds(2)))
                _logger.LogWarning("[mcp-local] StopAsync did not complete within timeout");
        }
        catch (Exception ex) { _logger.LogDebug(ex, "[mcp-local] Dispose исключение"); }
    }
}
