/*
 * Fetches public Phemex market data over REST and streams it over a WebSocket, turning raw JSON
 * into candles, trades, order-book snapshots and product descriptors. Every REST call goes through
 * SendGetAsync, which waits on a per-endpoint rate-limit bucket, applies the current proxy and
 * hands back a parsed JsonDocument for a parser to walk. Streaming calls register a subscription
 * with the shared supervisor and return a handle whose Dispose removes it. Scaled values are
 * divided either by a caller-supplied scale or by the fixed 1e8 ratio; v2 perpetual values pass
 * through unchanged. The proxy is read once at construction and replaced whenever a
 * Phemex-specific global proxy change arrives.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Primitives.Responses;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common.Transport;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;

using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider.Params;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Phemex;

/// <summary>
/// Anonymous market-data REST + public WebSocket client for Phemex (spot + USDT-M perpetual).
/// Spot prices and quantities arrive as fixed-point integers; they are divided
/// by their scale and normalised to decimals before leaving this client.
/// </summary>
public sealed class PhemexMarketDataClient : IDisposable
{
    // The addresses default to Phemex; JALBEDEX_PHEMEX_REST_URL / JALBEDEX_PHEMEX_WS_URL point a run elsewhere (e.g. the stand-in).
    private static readonly string RestBaseUrl = Environment.GetEnvironmentVariable("JALBEDEX_PHEMEX_REST_URL") ?? "https://api.phemex.com";
    private static readonly string WebSocketUrl = Environment.GetEnvironmentVariable("JALBEDEX_PHEMEX_WS_URL") ?? "wss://ws.phemex.com";
    /// <summary>
    /// Built once when the type initialises and used as the BaseAddress of every REST request.
    /// </summary>
    private static readonly Uri ShardBase = new(RestBaseUrl);

    private readonly ECC _eccService;
    /// <summary>
    /// Not readonly because HandleGlobalProxyChanged replaces it; SendGetAsync reads it on each
    /// call, so a change applies to the next request.
    /// </summary>
    private IWebProxy? _proxy;
    /// <summary>
    /// Keyed by the endpoint tags passed to SendGetAsync; a tag must match a bucket defined in the
    /// constructor.
    /// </summary>
    private readonly ExchangeRateLimiter _rateLimiter;
    /// <summary>
    /// One shared connection carries every subscription this client makes.
    /// </summary>
    private readonly ResilientWebSocketSupervisor _webSocketSupervisor;
    private readonly ILogger<PhemexMarketDataClient> _logger;
    /// <summary>
    /// Shared by all three Subscribe methods and incremented atomically, so concurrent callers each
    /// get a distinct JSON request id.
    /// </summary>
    private long _subscriptionCounter;
    /// <summary>
    /// Divisor for fixed-point integers: a raw 2_512_345_000_000 becomes 25123.45.
    /// </summary>
    private const decimal CentsScale = 100_000_000m;

    /// <summary>
    /// The order is deliberate: the proxy is resolved first so the supervisor connects through it,
    /// and the proxy-change handler is attached only after the supervisor exists, since the handler
    /// calls into it.
    /// </summary>
    public PhemexMarketDataClient(
        ILogger<PhemexMarketDataClient> logger,
        ExchangeAvailabilityService exchangeAvailabilityService,
        ECC ecc)
    {
        _logger = logger;
        _eccService = ecc;
        // Each bucket limits calls per one-second window for one tag, e.g. at most 10
        // product-catalog requests per second.
        _rateLimiter = new ExchangeRateLimiter(
        [
            new RateLimitBucket("products", 10, TimeSpan.FromSeconds(1)),
            new RateLimitBucket("kline", 20, TimeSpan.FromSeconds(1)),
            new RateLimitBucket("orderbook", 20, TimeSpan.FromSeconds(1)),
            new RateLimitBucket("trades", 20, TimeSpan.FromSeconds(1))
        ]);

        // When no Phemex availability entry exists, availability is null and UpdateProxy leaves
        // the proxy null, so requests go direct.
        var availability = exchangeAvailabilityService.ExchangeAvailabilityModels
            .FirstOrDefault(a => a.ExchangeType == JalbeDex.ApplicationCore.Primitives.Enums.Trade.CommonExchangeType.Phemex);
        UpdateProxy(availability?.ProxyConfigurationModel);

        _webSocketSupervisor = new ResilientWebSocketSupervisor(
            new Uri(WebSocketUrl), logger, _proxy);
        _webSocketSupervisor.Start();

        // Detached in Dispose; without that, the service would keep this client alive through the
        // event.
        _eccService.GlobalProxyChanged += HandleGlobalProxyChanged;
    }

    /// <summary>Resolve every spot + USDT-M perpetual product the public catalog
    /// offers.</summary>
    public async Task<IReadOnlyList<PhemexProductDescriptor>> GetProductsAsync(CancellationToken ct = default)
    {
        // Products share one bucket with a lower rate (10/s) than the other endpoints.
        using var doc = await SendGetAsync("/public/products", "products", ct).ConfigureAwait(false);
        var root = doc.RootElement;
        // A body without "data" is treated as an empty catalog rather than an error.
        if (!root.TryGetProperty("data", out var data)) return [];

        var list = new List<PhemexProductDescriptor>();
        // Perpetuals are added before spot products, so callers see them first in the list.
        AppendPerpetual(data, "perpProductsV2", list);
        AppendSpot(data, "products", list);
        return list;
    }

    /// <summary>Fetch the most recent spot OHLCV candles ending at <paramref name="endTimeUtc"/>.</summary>
    public async Task<IReadOnlyList<PhemexCandle>> GetSpotCandlesAsync(
        string symbol,
        string resolution,
        int limit,
        DateTimeOffset endTimeUtc,
        CancellationToken ct = default)
    {
        // ResolveInterval returns at least one second, so the 60-second fallback here and on the
        // next line applies only if that floor changes; "1h" gives 3600.
        long periodSeconds = ResolveInterval(resolution).TotalSeconds is > 0 and < long.MaxValue
            ? (long)ResolveInterval(resolution).TotalSeconds
            : 60;
        if (periodSeconds <= 0) periodSeconds = 60;

        // The limit is never sent to the server; it only sets how wide the time window is. A limit
        // of 0 becomes 1 and 5000 becomes 1000.
        int clampedLimit = Math.Clamp(limit, 1, 1000);
        // Candles are selected by time range, so the request asks for periodSeconds × limit
        // seconds ending at the clamped end time.
        var (fromSec, toSec) = ResolveWindow(endTimeUtc, periodSeconds, clampedLimit);
        // Resolution is sent as a number of seconds, not the caller's text form such as "5m".
        var path = $"/exchange/public/md/kline?symbol={Uri.EscapeDataString(symbol)}&resolution={periodSeconds}&from={fromSec}&to={toSec}";
        // Spot candles are always read as scaled integers and divided by 1e8 for both prices and
        // volumes.
        return await GetOhlcvPageAsync(path, priceRatio: CentsScale, qtyRatio: CentsScale, ct).ConfigureAwait(false);
    }

    /// <summary>Fetch perpetual candles. USDT-M perpetual symbols serve decimal
    /// prices with no integer scaling (ratio = 1); every other symbol is read
    /// from the scaled endpoint and divided by 1e8.</summary>
    public async Task<IReadOnlyList<PhemexCandle>> GetPerpetualCandlesAsync(
        string symbol,
        string resolution,
        int limit,
        DateTimeOffset endTimeUtc,
        CancellationToken ct = default)
    {
        long periodSeconds = ResolveInterval(resolution).TotalSeconds is > 0 and < long.MaxValue
            ? (long)ResolveInterval(resolution).TotalSeconds
            : 60;
        if (periodSeconds <= 0) periodSeconds = 60;

        int clampedLimit = Math.Clamp(limit, 1, 1000);
        var (fromSec, toSec) = ResolveWindow(endTimeUtc, periodSeconds, clampedLimit);
        // Traced: "BTCUSDT" takes the v2 path with ratio 1, while "sBTCUSDT" or "BTCUSD" takes the
        // scaled path and is divided by 1e8.
        var usesV2 = !symbol.StartsWith("s", StringComparison.OrdinalIgnoreCase)
                     && symbol.EndsWith("USDT", StringComparison.OrdinalIgnoreCase);
        var path = usesV2
            ? $"/exchange/public/md/v2/kline/last?symbol={Uri.EscapeDataString(symbol)}&resolution={periodSeconds}&from={fromSec}&to={toSec}"
            : $"/exchange/public/md/kline?symbol={Uri.EscapeDataString(symbol)}&resolution={periodSeconds}&from={fromSec}&to={toSec}";
        // v2 decimal strings: ratio=1. Scaled integers: ratio=1e8.
        return await GetOhlcvPageAsync(
            path,
            priceRatio: usesV2 ? decimal.One : CentsScale,
            qtyRatio: usesV2 ? decimal.One : CentsScale,
            ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Example: endTimeUtc at or after now, period 60 and limit 100 give to = now and from = now −
    /// 6000; an end time in the future is pulled back to now.
    /// </summary>
    private static (long From, long To) ResolveWindow(DateTimeOffset endTimeUtc, long periodSeconds, int limit)
    {
        long nowSec = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        long toSec = Math.Min(endTimeUtc.ToUnixTimeSeconds(), nowSec);
        long fromSec = toSec - (periodSeconds * limit);
        return (fromSec, toSec);
    }

    private async Task<IReadOnlyList<PhemexCandle>> GetOhlcvPageAsync(
        string path, decimal priceRatio, decimal qtyRatio, CancellationToken ct)
    {
        using var doc = await SendGetAsync(path, "kline", ct).ConfigureAwait(false);
        var root = doc.RootElement;
        // Any missing or wrongly shaped "data"/"rows" yields an empty list instead of throwing.
        if (!root.TryGetProperty("data", out var data)) return [];
        if (!data.TryGetProperty("rows", out var rows) || rows.ValueKind != JsonValueKind.Array) return [];

        var list = new List<PhemexCandle>();
        foreach (var row in rows.EnumerateArray())
        {
            // Rows that are not arrays or are too short come back null and are dropped silently.
            var candle = ParseOhlcv(row, priceRatio, qtyRatio);
            if (candle is not null) list.Add(candle);
        }

        return list;
    }

    /// <summary>
    /// Shared by the REST candle paths and SubscribeKlines, so a change to the row layout affects
    /// both.
    /// </summary>
    private static PhemexCandle? ParseOhlcv(JsonElement row, decimal priceRatio, decimal qtyRatio)
    {
        // Seven elements are required because close sits at index 6; indexes 1 and 2 are not read.
        if (row.ValueKind != JsonValueKind.Array || row.GetArrayLength() < 7) return null;

        // The timestamp is passed on as the server sends it, with no unit conversion.
        long ts = ReadInt64(row[0]);
        decimal open = ReadDecimal(row[3]);
        decimal high = ReadDecimal(row[4]);
        decimal low = ReadDecimal(row[5]);
        decimal close = ReadDecimal(row[6]);
        // Volume and turnover are optional trailing columns and default to zero when absent.
        decimal volume = row.GetArrayLength() > 7 ? ReadDecimal(row[7]) : decimal.Zero;
        decimal turnover = row.GetArrayLength() > 8 ? ReadDecimal(row[8]) : decimal.Zero;

        // A ratio of 1 or less means the values are already decimals, so no division takes place.
        if (priceRatio > decimal.One)
        {
            open /= priceRatio;
            high /= priceRatio;
            low /= priceRatio;
            close /= priceRatio;
        }

        if (qtyRatio > decimal.One)
        {
            volume /= qtyRatio;
            turnover /= qtyRatio;
        }

        return new PhemexCandle(ts, open, high, low, close, volume, turnover);
    }

    /// <summary>Recent crossed trades, prices &amp; quantities normalised.</summary>
    public async Task<IReadOnlyList<GenericTradeResponse>> GetRecentTradesAsync(
        string symbol,
        decimal priceScale,
        decimal qtyScale,
        bool isPerpetualV2,
        CancellationToken ct = default)
    {
        // The v2 path serves decimal values, which is why the normalisation below skips the
        // caller's scales when isPerpetualV2 is set.
        var path = isPerpetualV2
            ? $"/md/v2/trade?symbol={Uri.EscapeDataString(symbol)}"
            : $"/md/trade?symbol={Uri.EscapeDataString(symbol)}";

        using var doc = await SendGetAsync(path, "trades", ct).ConfigureAwait(false);
        var root = doc.RootElement;
        // Trades sit under "result", not "data" as candles do; "trades_p" is tried before
        // "trades", and if neither exists the result is empty.
        if (!root.TryGetProperty("result", out var data)
            || (!data.TryGetProperty("trades_p", out var rows) && !data.TryGetProperty("trades", out rows)))
            return [];

        if (rows.ValueKind != JsonValueKind.Array) return [];

        var list = new List<GenericTradeResponse>();
        foreach (var row in rows.EnumerateArray())
        {
            if (row.ValueKind != JsonValueKind.Array || row.GetArrayLength() < 4) continue;
            long ts = ReadInt64(row[0]);
            string side = ReadString(row[1]);
            decimal price = ReadDecimal(row[2]);
            decimal qty = ReadDecimal(row[3]);
            // A zero or negative scale leaves the raw value undivided rather than dividing by
            // zero.
            decimal normalisedPrice = isPerpetualV2 ? price : (priceScale > 0 ? price / priceScale : price);
            decimal normalisedQty = isPerpetualV2 ? qty : (qtyScale > 0 ? qty / qtyScale : qty);
            // Values above 1e18 are treated as nanoseconds: 1_700_000_000_000_000_000 becomes
            // 1_700_000_000_000; smaller values pass through unchanged.
            long unixMs = ts > 1_000_000_000_000_000L ? ts / 1_000_000L : ts; // Phemex timestamps are nanoseconds
            list.Add(new GenericTradeResponse(
                unixMs,
                string.Equals(side, "Buy", StringComparison.OrdinalIgnoreCase),
                normalisedPrice,
                normalisedQty));
        }
        return list;
    }

    /// <summary>Fetch a one-shot REST order-book snapshot. <paramref name="fullDepth"/>
    /// routes to the full-depth endpoint.</summary>
    public async Task<PhemexOrderBookSnapshot> GetOrderBookAsync(
        string symbol,
        decimal priceScale,
        decimal qtyScale,
        bool isPerpetualV2,
        bool fullDepth = false,
        CancellationToken ct = default)
    {
        // The v2/non-v2 choice and the full-depth flag combine into one of four endpoint paths.
        string endpoint = isPerpetualV2
            ? "/md/v2/orderbook"
            : "/md/orderbook";
        string fullDepthEndpoint = isPerpetualV2
            ? "/md/v2/fullbook"
            : "/md/fullbook";
        var path = $"{(fullDepth ? fullDepthEndpoint : endpoint)}?symbol={Uri.EscapeDataString(symbol)}";

        using var doc = await SendGetAsync(path, "orderbook", ct).ConfigureAwait(false);
        var root = doc.RootElement;
        // A missing "result" still returns a snapshot, with sequence and timestamp 0 and empty
        // sides, so callers never get null.
        if (!root.TryGetProperty("result", out var result))
            return new PhemexOrderBookSnapshot(symbol, 0, 0, true, [], []);

        // Missing timestamp or sequence fields read as 0.
        long ts = ReadInt64(result, "timestamp");
        long sequence = ReadInt64(result, "sequence");
        if (!result.TryGetProperty("book", out var book) && !result.TryGetProperty("orderbook", out book))
            return new PhemexOrderBookSnapshot(symbol, sequence, ts, true, [], []);
        var bids = ParseOrderBookSide(book, "bids", priceScale, qtyScale, isPerpetualV2);
        var asks = ParseOrderBookSide(book, "asks", priceScale, qtyScale, isPerpetualV2);
        // A REST response is always a full picture, so it is flagged as a snapshot.
        return new PhemexOrderBookSnapshot(symbol, sequence, ts, true, bids, asks);
    }

    /// <summary>Subscribe to a single-symbol order book updates stream.</summary>
    public IDisposable SubscribeOrderBook(
        string symbol,
        decimal priceScale,
        decimal qtyScale,
        bool isPerpetualV2,
        Action<PhemexOrderBookSnapshot> onUpdate)
    {
        // The GUID suffix makes each call's id unique, so two subscriptions to the same symbol
        // coexist and can be removed independently.
        var subscriptionId = $"orderbook:{symbol}:{Guid.NewGuid():N}";
        // The request id is embedded in both payloads so the subscribe and unsubscribe messages
        // carry the same id.
        var requestId = Interlocked.Increment(ref _subscriptionCounter);

        var subCmd = isPerpetualV2 ? "orderbook_p.subscribe" : "orderbook.subscribe";
        var unsubCmd = isPerpetualV2 ? "orderbook_p.unsubscribe" : "orderbook.unsubscribe";
        _webSocketSupervisor.AddOrUpdateSubscription(new WsSubscriptionDefinition
        {
            Id = subscriptionId,
            SubscribePayload = $"{{\"id\":{requestId},\"method\":\"{subCmd}\",\"params\":[\"{symbol}\"]}}",
            UnsubscribePayload = $"{{\"id\":{requestId},\"method\":\"{unsubCmd}\",\"params\":[]}}",
            OnMessage = root =>
            {
                // Messages for other symbols are ignored; the comparison is case-insensitive.
                if (!root.TryGetProperty("symbol", out var s)
                    || !string.Equals(s.GetString(), symbol, StringComparison.OrdinalIgnoreCase))
                    return;
                if (!root.TryGetProperty("book", out var book)
                    && !root.TryGetProperty("orderbook", out book))
                    return;

                var bids = ParseOrderBookSide(book, "bids", priceScale, qtyScale, isPerpetualV2);
                var asks = ParseOrderBookSide(book, "asks", priceScale, qtyScale, isPerpetualV2);
                long ts = ReadInt64(root, "timestamp");
                long sequence = ReadInt64(root, "sequence");
                // Only a "type" of "snapshot" sets the flag; any other or missing type marks the
                // update as incremental.
                bool isSnapshot = string.Equals(ReadString(root, "type"), "snapshot", StringComparison.OrdinalIgnoreCase);
                onUpdate(new PhemexOrderBookSnapshot(symbol, sequence, ts, isSnapshot, bids, asks));
            },
        });

        // The returned handle removes the subscription at most once, however often it is disposed.
        return new Subscription(() =>
            _webSocketSupervisor.RemoveSubscriptionAsync(subscriptionId, CancellationToken.None));
    }

    /// <summary>Subscribe to a single-symbol trade stream.</summary>
    public IDisposable SubscribeTrades(
        string symbol,
        decimal priceScale,
        decimal qtyScale,
        bool isPerpetualV2,
        Action<GenericTradeResponse> onTrade)
    {
        var subscriptionId = $"trade:{symbol}:{Guid.NewGuid():N}";
        var requestId = Interlocked.Increment(ref _subscriptionCounter);
        var subCmd = isPerpetualV2 ? "trade_p.subscribe" : "trade.subscribe";
        var unsubCmd = isPerpetualV2 ? "trade_p.unsubscribe" : "trade.unsubscribe";

        _webSocketSupervisor.AddOrUpdateSubscription(new WsSubscriptionDefinition
        {
            Id = subscriptionId,
            SubscribePayload = $"{{\"id\":{requestId},\"method\":\"{subCmd}\",\"params\":[\"{symbol}\"]}}",
            UnsubscribePayload = $"{{\"id\":{requestId},\"method\":\"{unsubCmd}\",\"params\":[]}}",
            OnMessage = root =>
            {
                if (!root.TryGetProperty("symbol", out var s)
                    || !string.Equals(s.GetString(), symbol, StringComparison.OrdinalIgnoreCase)) return;
                // Trade rows here follow the same layout and normalisation as
                // GetRecentTradesAsync.
                if (!root.TryGetProperty("trades_p", out var trades)
                    && !root.TryGetProperty("trades", out trades)) return;
                if (trades.ValueKind != JsonValueKind.Array) return;
                foreach (var row in trades.EnumerateArray())
                {
                    if (row.ValueKind != JsonValueKind.Array || row.GetArrayLength() < 4) continue;
                    long ts = ReadInt64(row[0]);
                    string side = ReadString(row[1]);
                    decimal price = ReadDecimal(row[2]);
                    decimal qty = ReadDecimal(row[3]);
                    decimal normalisedPrice = isPerpetualV2 ? price : (priceScale > 0 ? price / priceScale : price);
                    decimal normalisedQty = isPerpetualV2 ? qty : (qtyScale > 0 ? qty / qtyScale : qty);
                    long unixMs = ts > 1_000_000_000_000_000L ? ts / 1_000_000L : ts;
                    onTrade(new GenericTradeResponse(
                        unixMs,
                        string.Equals(side, "Buy", StringComparison.OrdinalIgnoreCase),
                        normalisedPrice,
                        normalisedQty));
                }
            },
        });

        return new Subscription(() =>
            _webSocketSupervisor.RemoveSubscriptionAsync(subscriptionId, CancellationToken.None));
    }

    /// <summary>
    /// Subscribe to a Phemex symbol's klines WebSocket stream and forward each
    /// row as a normalised <see cref="PhemexCandle"/>. Spot prices arrive as
    /// fixed-point integers scaled by 1e8 and are divided out before delivery.
    /// </summary>
    public IDisposable SubscribeKlines(
        string symbol,
        string resolution,
        bool isPerpetualV2,
        Action<PhemexCandle> onCandle)
    {
        var subscriptionId = $"kline:{symbol}:{resolution}:{Guid.NewGuid():N}";
        var requestId = Interlocked.Increment(ref _subscriptionCounter);
        // Example: "5m" gives 300, which is sent as the second subscribe parameter.
        TimeSpan periodSpan = ResolveInterval(resolution);
        long periodSeconds = (long)periodSpan.TotalSeconds;
        if (periodSeconds <= 0) periodSeconds = 60;
        string subCmd = isPerpetualV2 ? "kline_p.subscribe" : "kline.subscribe";
        string unsubCmd = isPerpetualV2 ? "kline_p.unsubscribe" : "kline.unsubscribe";
        // Unlike GetPerpetualCandlesAsync, the ratio depends only on the isPerpetualV2 flag, not
        // on the symbol's text.
        decimal priceRatio = isPerpetualV2 ? decimal.One : CentsScale;
        decimal qtyRatio = isPerpetualV2 ? decimal.One : CentsScale;

        _webSocketSupervisor.AddOrUpdateSubscription(new WsSubscriptionDefinition
        {
            Id = subscriptionId,
            SubscribePayload = $"{{\"id\":{requestId},\"method\":\"{subCmd}\",\"params\":[\"{symbol}\",{periodSeconds}]}}",
            UnsubscribePayload = $"{{\"id\":{requestId},\"method\":\"{unsubCmd}\",\"params\":[]}}",
            OnMessage = root =>
            {
                if (!root.TryGetProperty("symbol", out var s)
                    || !string.Equals(s.GetString(), symbol, StringComparison.OrdinalIgnoreCase)) return;
                // "kline" is tried before "kline_p"; a message may carry several rows, and each
                // valid row becomes its own callback.
                if (!root.TryGetProperty("kline", out var kline)
                    && !root.TryGetProperty("kline_p", out kline)) return;
                if (kline.ValueKind != JsonValueKind.Array) return;
                foreach (var row in kline.EnumerateArray())
                {
                    var candle = ParseOhlcv(row, priceRatio, qtyRatio);
                    if (candle is not null) onCandle(candle);
                }
            },
        });

        return new Subscription(() =>
            _webSocketSupervisor.RemoveSubscriptionAsync(subscriptionId, CancellationToken.None));
    }

    /// <summary>Shared REST GET helper — rate limiting, server cooldowns and
    /// parsed JSON response. Callers are responsible for disposing the returned
    /// JsonDocument.</summary>
    private async Task<JsonDocument> SendGetAsync(
        string path,
        string endpointTag,
        CancellationToken ct)
    {
        // Waits before the request is built, so time spent queued does not count toward the
        // 15-second timeout.
        await _rateLimiter.WaitTurnAsync(endpointTag, 1, ct).ConfigureAwait(false);
        // A new handler and client are created per call so the proxy current at that moment is
        // used; a null proxy disables proxying entirely.
        using var handler = new HttpClientHandler { Proxy = _proxy, UseProxy = _proxy is not null };
        using var client = new HttpClient(handler)
        {
            BaseAddress = ShardBase,
            Timeout = TimeSpan.FromSeconds(15),
        };

        using var request = new HttpRequestMessage(HttpMethod.Get, path);
        request.Headers.TryAddWithoutValidation("User-Agent", "JalbeDex/1.0");
        request.Headers.TryAddWithoutValidation("Accept", "application/json");

        // ResponseHeadersRead lets the status be checked before the body is read and lets the body
        // be parsed as a stream.
        using var response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, ct).ConfigureAwait(false);
        if (response.StatusCode == HttpStatusCode.TooManyRequests)
        {
            // Without a usable Retry-After value, the endpoint is cooled down for one second.
            var cooldown = TryReadRetryAfter(response);
            _rateLimiter.RegisterServerCooldown(endpointTag, cooldown ?? TimeSpan.FromSeconds(1));
            // A 429 always throws, so callers must handle PhemexRateLimitException separately from
            // other HTTP failures.
            throw new PhemexRateLimitException("Phemex endpoint returned HTTP 429 for " + path);
        }
        // Server errors add a short 500 ms cooldown, and EnsureSuccessStatusCode below then throws
        // HttpRequestException.
        if ((int)response.StatusCode >= 500)
        {
            _rateLimiter.RegisterServerCooldown(endpointTag, TimeSpan.FromMilliseconds(500));
        }
        response.EnsureSuccessStatusCode();

        await using var stream = await response.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
        // The stream is disposed on return, but the parsed document stays valid and becomes the
        // caller's to dispose.
        return await JsonDocument.ParseAsync(stream, default, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Only the whole-seconds form of Retry-After is understood; a date form returns null. A value
    /// of 0 becomes one second.
    /// </summary>
    private static TimeSpan? TryReadRetryAfter(HttpResponseMessage response)
    {
        if (response.Headers.TryGetValues("Retry-After", out var values)
            && int.TryParse(values.FirstOrDefault(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var seconds))
        {
            return TimeSpan.FromSeconds(Math.Max(1, seconds));
        }
        return null;
    }

    /// <summary>
    /// Only entries whose "type" is "Spot" are kept, so other product types sharing this array are
    /// skipped.
    /// </summary>
    private static void AppendSpot(JsonElement data, string arrayKey, List<PhemexProductDescriptor> list)
    {
        if (!data.TryGetProperty(arrayKey, out var arr) || arr.ValueKind != JsonValueKind.Array) return;
        foreach (var entry in arr.EnumerateArray())
        {
            var type = ReadString(entry, "type");
            if (!string.Equals(type, "Spot", StringComparison.OrdinalIgnoreCase)) continue;

            var symbol = ReadString(entry, "symbol");
            if (string.IsNullOrEmpty(symbol)) continue;
            var baseCurrency = ReadString(entry, "baseCurrency");
            var quoteCurrency = ReadString(entry, "quoteCurrency");
            var settleCurrency = ReadString(entry, "settleCurrency");
            var status = ReadString(entry, "status");
            var precision = ReadInt32(entry, "precision");
            // Tick sizes and the minimum order value are read as text and parsed, so a missing or
            // unparseable value becomes 0 and falls back to the defaults below.
            var priceStep = ReadDecimalFromFixed(ReadString(entry, "quoteTickSize"));
            var qtyStep = ReadDecimalFromFixed(ReadString(entry, "baseTickSize"));
            var minNotional = ReadDecimalFromFixed(ReadString(entry, "minOrderValue"));
            // The minimum quantity is taken to be one quantity step.
            var minQty = qtyStep;
            // Defaults are a 0.01 price step, a 0.000001 quantity step and a contract size of 1; a
            // precision of 0 or less falls back to 8.
            list.Add(new PhemexProductDescriptor(
                symbol, string.Empty, "Spot", baseCurrency, quoteCurrency,
                status, priceStep > 0 ? priceStep : 0.01m,
                qtyStep > 0 ? qtyStep : 0.000001m,
                minQty, minNotional, /*contractSize*/ 1m, 8, 8, 8, precision > 0 ? precision : 8));
        }
    }

    /// <summary>
    /// Every entry in the array is kept and labelled "PerpetualV2"; there is no type filter as in
    /// AppendSpot.
    /// </summary>
    private static void AppendPerpetual(JsonElement data, string arrayKey, List<PhemexProductDescriptor> list)
    {
        if (!data.TryGetProperty(arrayKey, out var arr) || arr.ValueKind != JsonValueKind.Array) return;
        foreach (var entry in arr.EnumerateArray())
        {
            var symbol = ReadString(entry, "symbol");
            if (string.IsNullOrEmpty(symbol)) continue;
            var baseCurrency = ReadString(entry, "baseCurrency");
            var quoteCurrency = ReadString(entry, "quoteCurrency", "quoteAsset");
            var settleCurrency = ReadString(entry, "settleCurrency", "settleAsset");
            var status = ReadString(entry, "status");
            var priceStep = ReadDecimalFromFixed(ReadString(entry, "tickSize"));
            // Each step has a second field to fall back on, e.g. "tickSize" first and then
            // "tickSizeRp".
            if (priceStep <= 0) priceStep = ReadDecimalExplicit(entry, "tickSizeRp");
            var qtyStep = ReadDecimalExplicit(entry, "qtyStepSize");
            if (qtyStep <= 0) qtyStep = ReadDecimalFromFixed(ReadString(entry, "lotSize"));
            var minQty = qtyStep;
            var minNotional = ReadDecimalExplicit(entry, "minOrderValueRv");
            var contractSize = ReadDecimalFromFixed(ReadString(entry, "contractSize"));
            // A missing or non-positive contract size defaults to 1 so it is never zero.
            if (contractSize <= 0) contractSize = decimal.One;
            // The precisions have no fallback here; a missing field stays 0, unlike the spot
            // default of 8.
            var qtyPrecDigits = ReadInt32(entry, "qtyPrecision");
            var pricePrec = ReadInt32(entry, "pricePrecision");
            var valuePrec = ReadInt32(entry, "valuePrecision");
            var riskLimitPrec = ReadInt32(entry, "riskLimitPrecision");
            list.Add(new PhemexProductDescriptor(
                symbol, string.Empty, "PerpetualV2", baseCurrency, quoteCurrency,
                status,
                priceStep > 0 ? priceStep : 0.01m,
                qtyStep > 0 ? qtyStep : 0.001m,
                minQty, minNotional, contractSize,
                qtyPrecDigits,
                pricePrec,
                valuePrec,
                riskLimitPrec));
        }
    }

    /// <summary>
    /// Shared by the REST snapshot and the streaming handler; a missing side yields an empty list
    /// rather than null.
    /// </summary>
    private static IReadOnlyList<PhemexOrderBookLevel> ParseOrderBookSide(
        JsonElement book, string key, decimal priceScale, decimal qtyScale, bool isPerpetualV2)
    {
        if (!book.TryGetProperty(key, out var arr) || arr.ValueKind != JsonValueKind.Array) return [];
        var list = new List<PhemexOrderBookLevel>(arr.GetArrayLength());
        foreach (var entry in arr.EnumerateArray())
        {
            // A level needs a price at index 0 and a quantity at index 1; shorter entries are
            // skipped.
            if (entry.ValueKind != JsonValueKind.Array || entry.GetArrayLength() < 2) continue;
            decimal price = ReadDecimal(entry[0]);
            decimal qty = ReadDecimal(entry[1]);
            // The same rules as trades: v2 values pass through, and a non-positive scale leaves
            // the value raw.
            decimal normalisedPrice = isPerpetualV2 ? price : (priceScale > 0 ? price / priceScale : price);
            decimal normalisedQty = isPerpetualV2 ? qty : (qtyScale > 0 ? qty / qtyScale : qty);
            list.Add(new PhemexOrderBookLevel(normalisedPrice, normalisedQty));
        }
        return list;
    }

    /// <summary>
    /// The first name that is present wins even if its value reads as 0; later names are not tried.
    /// </summary>
    private static long ReadInt64(JsonElement element, params string[] names)
    {
        foreach (var name in names)
            if (element.TryGetProperty(name, out var child)) return ReadInt64(child);
        return 0;
    }

    private static long ReadInt64(JsonElement element)
    {
        // Accepts a JSON number or a numeric string; anything else, including fractions and
        // overflow, gives 0.
        if (element.ValueKind == JsonValueKind.Number && element.TryGetInt64(out var n)) return n;
        if (element.ValueKind == JsonValueKind.String
            && long.TryParse(element.GetString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var s)) return s;
        return 0;
    }

    /// <summary>
    /// Unlike ReadInt64, a present but unparseable property moves on to the next name; if none
    /// parses, the result is 0.
    /// </summary>
    private static int ReadInt32(JsonElement element, params string[] names)
    {
        foreach (var name in names)
            if (element.TryGetProperty(name, out var child))
            {
                if (child.ValueKind == JsonValueKind.Number && child.TryGetInt32(out var n)) return n;
                if (child.ValueKind == JsonValueKind.String
                    && int.TryParse(child.GetString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var s)) return s;
            }
        return 0;
    }

    /// <summary>
    /// The first name present wins, as in ReadInt64; a missing or unreadable value gives 0.
    /// </summary>
    private static decimal ReadDecimalExplicit(JsonElement element, params string[] names)
    {
        foreach (var name in names)
            if (element.TryGetProperty(name, out var child))
                return ReadDecimal(child);

        return decimal.Zero;
    }

    private static decimal ReadDecimal(JsonElement element)
    {
        // Strings are parsed with invariant culture, so "0.01" reads the same on any machine;
        // exponents such as "1e-8" are accepted.
        if (element.ValueKind == JsonValueKind.Number && element.TryGetDecimal(out var d)) return d;
        if (element.ValueKind == JsonValueKind.String
            && decimal.TryParse(element.GetString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var s)) return s;
        return decimal.Zero;
    }

    /// <summary>
    /// With no names it reads the element itself; otherwise it returns the first property that is a
    /// string and skips non-string ones, e.g. "quoteCurrency" and then "quoteAsset".
    /// </summary>
    private static string ReadString(JsonElement element, params string[] names)
    {
        if (names.Length == 0) return ReadString(element);
        foreach (var name in names)
        {
            if (!element.TryGetProperty(name, out var child)) continue;
            if (child.ValueKind != JsonValueKind.String) continue;

            return child.GetString() ?? string.Empty;
        }

        return string.Empty;
    }

    /// <summary>
    /// Non-string elements, including numbers and null, read as empty.
    /// </summary>
    private static string ReadString(JsonElement element)
    {
        if (element.ValueKind != JsonValueKind.String) return string.Empty;
        return element.GetString() ?? string.Empty;
    }

    private static decimal ReadDecimalFromFixed(string fixedText)
    {
        if (string.IsNullOrWhiteSpace(fixedText))
            return decimal.Zero;

        var source = fixedText.Trim();
        // Text is cut at the first space after position 0, so "0.01 USDT" parses as 0.01; a string
        // with no space is parsed whole.
        int dotIndex = source.IndexOf(' ');
        if (dotIndex > 0)
            source = source[..dotIndex];

        // Unparseable text gives 0, which callers treat as missing and replace with defaults.
        if (!decimal.TryParse(source, NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
            return decimal.Zero;

        return value;
    }

    /// <summary>
    /// The last character is the unit and the rest is the count: "15m" is 15 minutes and "1M" is 30
    /// days. The units are case-sensitive, with 'm' for minutes and 'M' for 30-day months.
    /// </summary>
    private static TimeSpan ResolveInterval(string? interval)
    {
        // Null, blank or one-character input such as "m" falls back to one minute.
        if (string.IsNullOrWhiteSpace(interval) || interval.Length < 2) return TimeSpan.FromMinutes(1);
        // Counts below 1 are raised to 1, so "0h" and "-5m" become one hour and one minute.
        if (!int.TryParse(interval[..^1], NumberStyles.Integer, CultureInfo.InvariantCulture, out var n)) return TimeSpan.FromMinutes(1);
        return interval[^1] switch
        {
            's' => TimeSpan.FromSeconds(Math.Max(1, n)),
            'm' => TimeSpan.FromMinutes(Math.Max(1, n)),
            'h' => TimeSpan.FromHours(Math.Max(1, n)),
            'd' => TimeSpan.FromDays(Math.Max(1, n)),
            'w' => TimeSpan.FromDays(Math.Max(1, n) * 7),
            'M' => TimeSpan.FromDays(Math.Max(1, n) * 30),
            _ => TimeSpan.FromMinutes(1),
        };
    }

    public void Dispose()
    {
        // The handler is detached first so a proxy change arriving during disposal cannot reach a
        // disposed supervisor.
        _eccService.GlobalProxyChanged -= HandleGlobalProxyChanged;
        _webSocketSupervisor.Dispose();
    }

    private void HandleGlobalProxyChanged(GlobalProxyChangedParams changed)
    {
        // Proxy changes for other exchanges are ignored.
        if (changed.ExchangeType != JalbeDex.ApplicationCore.Primitives.Enums.Trade.CommonExchangeType.Phemex) return;
        UpdateProxy(changed.Proxy);
        // The new proxy goes to the supervisor as well, while REST calls pick it up from the field
        // on their next request.
        _webSocketSupervisor.SetProxy(_proxy);
    }

    /// <summary>
    /// A null model or a model without a proxy clears the field, so later requests connect
    /// directly.
    /// </summary>
    private void UpdateProxy(JalbeDex.ApplicationCore.Primitives.Models.Configuration.Proxy.ProxyConfigurationModel? model)
    {
        _proxy = model?.WebProxy;
    }

    /// <summary>
    /// Wraps the removal action so it runs once; Interlocked.Exchange keeps repeated or concurrent
    /// Dispose calls from running it twice.
    /// </summary>
    private sealed class Subscription(Action cancel) : IDisposable
    {
        private int _done;
        public void Dispose()
        {
            if (Interlocked.Exchange(ref _done, 1) == 1) return;
            cancel();
        }
    }
}
