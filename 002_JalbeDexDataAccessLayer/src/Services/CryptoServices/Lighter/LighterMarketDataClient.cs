using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common.Transport;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider.Params;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Lighter;

/// <summary>
/// Anonymous market-data REST + public WebSocket client for Lighter: markets, candles, recent trades, and the
/// order_book/trade streams. The account side is <see cref="LighterTradingClient"/>.
/// </summary>
public sealed class LighterMarketDataClient : IDisposable
{
    // The addresses default to Lighter mainnet; JALBEDEX_LIGHTER_REST_URL / JALBEDEX_LIGHTER_WS_URL point a run elsewhere (e.g. the stand-in).
    private static readonly string RestBaseUrl = Environment.GetEnvironmentVariable("JALBEDEX_LIGHTER_REST_URL") ?? "https://mainnet.zklighter.elliot.ai";
    /// <summary>
    /// Read once per process, so changing the variable later has no effect.
    /// </summary>
    private static readonly string WsBaseUrl = Environment.GetEnvironmentVariable("JALBEDEX_LIGHTER_WS_URL") ?? "wss://mainnet.zklighter.elliot.ai/stream";
    private static readonly Uri _restBase = new(RestBaseUrl);

    private readonly ECC _ecc;
    private readonly ILogger<LighterMarketDataClient> _logger;
    private readonly ExchangeRateLimiter _rates;
    private readonly ResilientWebSocketSupervisor _ws;
    private IWebProxy? _webProxy;

    public LighterMarketDataClient(
        ILogger<LighterMarketDataClient> logger,
        ExchangeAvailabilityService exchangeAvailabilityService,
        ECC ecc)
    {
        _logger = logger;
        _ecc = ecc;
        // Each bucket name pairs a count with a one-second window. GetJsonDocumentAsync waits on
        // the bucket its caller names.
        _rates = new([
            new("markets", 5, TimeSpan.FromSeconds(1)),
            new("candles", 20, TimeSpan.FromSeconds(1)),
            new("trades", 20, TimeSpan.FromSeconds(1))
        ]);
        // Only the proxy configured for Lighter at construction is taken here. Later changes
        // arrive through OnGlobalProxyChanged.
        var proxy = exchangeAvailabilityService.ExchangeAvailabilityModels
            .FirstOrDefault(m => m.ExchangeType == CommonExchangeType.Lighter)
            ?.ProxyConfigurationModel;
        _webProxy = proxy?.WebProxy;

        _ws = new(new Uri(WsBaseUrl), logger, _webProxy);
        _ws.Start();
        _ecc.GlobalProxyChanged += OnGlobalProxyChanged;
    }

    /// <summary>Every market of <c>GET /api/v1/orderBookDetails</c> (perpetual and spot).</summary>
    public async Task<IReadOnlyList<LighterMarketDescriptor>> GetMarketsAsync(CancellationToken ct = default)
    {
        using var doc = await GetJsonDocumentAsync("/api/v1/orderBookDetails", "markets", ct).ConfigureAwait(false);
        var list = new List<LighterMarketDescriptor>();
        // A missing or non-array section is skipped, so a response with only perpetuals still
        // yields a list.
        foreach (var (arrayName, marketType) in new[] { ("order_book_details", "perp"), ("spot_order_book_details", "spot") })
        {
            if (!doc.RootElement.TryGetProperty(arrayName, out var arr) || arr.ValueKind != JsonValueKind.Array) continue;
            foreach (var m in arr.EnumerateArray())
            {
                var symbol = JString(m, "symbol") ?? string.Empty;
                // Perpetual symbols name only the base asset ("ETH"), settled in USDC; spot symbols are "BASE/QUOTE".
                var slash = symbol.IndexOf('/');
                // "ETH" gives ETH and USDC; "ETH/USDC" gives ETH and USDC. A leading slash (index
                // 0) counts as no slash.
                var baseAsset = slash > 0 ? symbol[..slash] : symbol;
                var quoteAsset = slash > 0 ? symbol[(slash + 1)..] : "USDC";
                // Absent fields become 0 or empty. A market_type in the response overrides the
                // section's tag. A zero, negative or absent multiplier is taken as 1.
                list.Add(new LighterMarketDescriptor(
                    JInt(m, "market_id") ?? 0,
                    JString(m, "market_type") ?? marketType,
                    baseAsset,
                    quoteAsset,
                    JString(m, "status") ?? string.Empty,
                    JDecimal(m, "min_base_amount"),
                    JDecimal(m, "min_quote_amount"),
                    JInt(m, "supported_size_decimals", "size_decimals") ?? 0,
                    JInt(m, "supported_price_decimals", "price_decimals") ?? 0,
                    JDecimal(m, "contract_multiplier") is var multiplier && multiplier > 0 ? multiplier : 1m,
                    JDecimal(m, "last_trade_price"),
                    JDecimal(m, "daily_base_token_volume"),
                    JDecimal(m, "daily_price_change")));
            }
        }
        return list;
    }

    /// <summary>Up to <paramref name="limit"/> candles of <paramref name="resolution"/> ending at <paramref name="endTimeUtc"/>, oldest first.</summary>
    public async Task<IReadOnlyList<LighterCandle>> GetCandlesAsync(int marketId, string resolution, int limit, DateTimeOffset endTimeUtc, CancellationToken ct = default)
    {
        var end = endTimeUtc.ToUnixTimeMilliseconds();
        // "5m" with limit 100 gives start = end − 300,000 × 100 = end − 30,000,000 ms.
        var start = end - (long)ResolutionToTimeSpan(resolution).TotalMilliseconds * limit;
        var path = "/api/v1/candlesticks?market_id=" + marketId.ToString(CultureInfo.InvariantCulture)
                   + "&resolution=" + Uri.EscapeDataString(resolution)
                   + "&start_timestamp=" + start.ToString(CultureInfo.InvariantCulture)
                   + "&end_timestamp=" + end.ToString(CultureInfo.InvariantCulture)
                   + "&count_back=" + limit.ToString(CultureInfo.InvariantCulture);
        using var doc = await GetJsonDocumentAsync(path, "candles", ct).ConfigureAwait(false);
        var list = new List<LighterCandle>();
        if (!doc.RootElement.TryGetProperty("candlesticks", out var arr) || arr.ValueKind != JsonValueKind.Array) return list;
        foreach (var c in arr.EnumerateArray())
        {
            list.Add(new LighterCandle(
                JLong(c, "timestamp") ?? 0,
                JDecimal(c, "open"),
                JDecimal(c, "high"),
                JDecimal(c, "low"),
                JDecimal(c, "close"),
                JDecimal(c, "volume0", "volume")));
        }
        // Sorted ascending because response order is not relied on. A candle without a timestamp
        // gets 0 and sorts first.
        list.Sort((a, b) => a.TimestampUnix.CompareTo(b.TimestampUnix));
        return list;
    }

    /// <summary>The latest <paramref name="limit"/> trades of a market (<c>GET /api/v1/recentTrades</c>).</summary>
    public async Task<IReadOnlyList<LighterTrade>> GetRecentTradesAsync(int marketId, int limit, CancellationToken ct = default)
    {
        var path = "/api/v1/recentTrades?market_id=" + marketId.ToString(CultureInfo.InvariantCulture)
                   + "&limit=" + limit.ToString(CultureInfo.InvariantCulture);
        using var doc = await GetJsonDocumentAsync(path, "trades", ct).ConfigureAwait(false);
        return ParseTrades(doc.RootElement);
    }

    /// <summary>Streams <c>trade/{marketId}</c>; each trade of a frame is passed on its own.</summary>
    public IDisposable SubscribeTrades(int marketId, Action<LighterTrade> onTrade)
        => Subscribe("trade", marketId, root =>
        {
            // One frame may carry several trades, and each is delivered on its own.
            foreach (var trade in ParseTrades(root))
                onTrade(trade);
        });

    /// <summary>Streams <c>order_book/{marketId}</c>: a full book first, then changed levels (size 0 removes a level).</summary>
    public IDisposable SubscribeOrderBook(int marketId, Action<LighterOrderBookUpdate> onUpdate)
        => Subscribe("order_book", marketId, root =>
        {
            // Frames without an order_book object are ignored. The root timestamp wins over the
            // book's, and missing nonces become 0.
            if (!root.TryGetProperty("order_book", out var book)) return;
            onUpdate(new LighterOrderBookUpdate(
                marketId,
                JLong(book, "nonce") ?? 0,
                JLong(book, "begin_nonce") ?? 0,
                JLong(root, "timestamp") ?? JLong(book, "timestamp") ?? 0,
                ParseLevels(book, "bids"),
                ParseLevels(book, "asks")));
        });

    private IDisposable Subscribe(string channelName, int marketId, Action<JsonElement> onMessage)
    {
        var id = marketId.ToString(CultureInfo.InvariantCulture);
        var channel = channelName + "/" + id;
        // Frames name the channel as "order_book:0" while subscriptions use "order_book/0"; both are accepted.
        var frameChannel = channelName + ":" + id;
        // The Guid suffix makes every call its own subscription, so two subscribers to one channel
        // don't overwrite each other.
        var subscriptionId = $"lighter-{channelName}-{id}-{Guid.NewGuid():N}";
        _ws.AddOrUpdateSubscription(new()
        {
            Id = subscriptionId,
            SubscribePayload = "{\"type\":\"subscribe\",\"channel\":\"" + channel + "\"}",
            UnsubscribePayload = "{\"type\":\"unsubscribe\",\"channel\":\"" + channel + "\"}",
            OnMessage = root =>
            {
                if (!root.TryGetProperty("channel", out var ch)) return;
                var name = ch.GetString();
                // All channels share one socket. Frames whose channel matches neither form,
                // case-insensitively, are dropped here.
                if (!string.Equals(name, channel, StringComparison.OrdinalIgnoreCase) &&
                    !string.Equals(name, frameChannel, StringComparison.OrdinalIgnoreCase)) return;
                // A throwing handler is logged and swallowed so it never propagates into the
                // socket's receive path.
                try { onMessage(root); }
                catch (Exception ex) { _logger.LogWarning(ex, "lighter {Channel} WS handler threw", channel); }
            }
        });
        // Removal is fire-and-forget, and Subscription's guard makes a second Dispose a no-op.
        return new Subscription(() => _ = _ws.RemoveSubscriptionAsync(subscriptionId, CancellationToken.None));
    }

    private static IReadOnlyList<LighterTrade> ParseTrades(JsonElement root)
    {
        var list = new List<LighterTrade>();
        if (!root.TryGetProperty("trades", out var arr) || arr.ValueKind != JsonValueKind.Array) return list;
        foreach (var t in arr.EnumerateArray())
        {
            // The maker on the ask side means the buyer took liquidity: the buyer is the maker only otherwise.
            var makerIsAsk = JBool(t, "is_maker_ask") ?? false;
            // An absent is_maker_ask reads as false, so such a trade counts the buyer as maker.
            list.Add(new LighterTrade(JLong(t, "timestamp") ?? 0, !makerIsAsk, JDecimal(t, "price"), JDecimal(t, "size")));
        }
        return list;
    }

    private static IReadOnlyList<LighterOrderBookLevel> ParseLevels(JsonElement book, string side)
    {
        var list = new List<LighterOrderBookLevel>();
        if (!book.TryGetProperty(side, out var arr) || arr.ValueKind != JsonValueKind.Array) return list;
        foreach (var l in arr.EnumerateArray())
            list.Add(new LighterOrderBookLevel(JDecimal(l, "price"), JDecimal(l, "size")));
        return list;
    }

    private static TimeSpan ResolutionToTimeSpan(string resolution)
    {
        // A resolution is a positive integer plus a unit letter: "4h" is 4 hours, "1w" is 7 days.
        // "", "m", "0h" or "5s" fall back to one minute.
        if (resolution.Length < 2 || !int.TryParse(resolution[..^1], NumberStyles.Integer, CultureInfo.InvariantCulture, out var n) || n <= 0)
            return TimeSpan.FromMinutes(1);
        return resolution[^1] switch
        {
            'm' => TimeSpan.FromMinutes(n),
            'h' => TimeSpan.FromHours(n),
            'd' => TimeSpan.FromDays(n),
            'w' => TimeSpan.FromDays(7 * n),
            _ => TimeSpan.FromMinutes(1)
        };
    }

    private async Task<JsonDocument> GetJsonDocumentAsync(string pathAndQuery, string bucket, CancellationToken ct)
    {
        // Waits for a turn in the named bucket; cancelling during the wait ends the call.
        await _rates.WaitTurnAsync(bucket, 1, ct).ConfigureAwait(false);
        // A fresh handler per request reads _webProxy at call time, so a proxy change applies from
        // the next request.
        using var handler = new HttpClientHandler { Proxy = _webProxy, UseProxy = _webProxy is not null };
        using var http = new HttpClient(handler) { BaseAddress = _restBase, Timeout = TimeSpan.FromSeconds(10) };
        using var resp = await http.GetAsync(pathAndQuery, ct).ConfigureAwait(false);
        // The body is read before the status check so the error message carries the response text.
        var raw = await resp.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
        if (!resp.IsSuccessStatusCode)
            throw new HttpRequestException($"Lighter {pathAndQuery} failed: HTTP {(int)resp.StatusCode} {resp.ReasonPhrase} — {raw}");
        // The caller owns and disposes the document.
        return JsonDocument.Parse(raw);
    }

    /// <summary>
    /// Names are tried in order, and the first one that parses wins. Values may be JSON numbers or
    /// numeric strings; an unparseable one falls through to the next name.
    /// </summary>
    private static int? JInt(JsonElement e, params string[] names)
    {
        foreach (var n in names)
        {
            if (!e.TryGetProperty(n, out var p)) continue;
            if (p.ValueKind == JsonValueKind.Number && p.TryGetInt32(out var v)) return v;
            if (p.ValueKind == JsonValueKind.String && int.TryParse(p.GetString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out v)) return v;
        }
        return null;
    }

    private static long? JLong(JsonElement e, params string[] names)
    {
        foreach (var n in names)
        {
            if (!e.TryGetProperty(n, out var p)) continue;
            if (p.ValueKind == JsonValueKind.Number && p.TryGetInt64(out var v)) return v;
            if (p.ValueKind == JsonValueKind.String && long.TryParse(p.GetString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out v)) return v;
        }
        return null;
    }

    /// <summary>
    /// Returns 0 rather than null when nothing parses, so callers can't tell an absent value from
    /// zero.
    /// </summary>
    private static decimal JDecimal(JsonElement e, params string[] names)
    {
        foreach (var n in names)
        {
            if (!e.TryGetProperty(n, out var p)) continue;
            if (p.ValueKind == JsonValueKind.Number && p.TryGetDecimal(out var d)) return d;
            // Float accepts a sign, a decimal point and an exponent such as "1e-5", but no
            // thousands separators.
            if (p.ValueKind == JsonValueKind.String && decimal.TryParse(p.GetString(), NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return d;
        }
        return decimal.Zero;
    }

    private static bool? JBool(JsonElement e, params string[] names)
    {
        foreach (var n in names)
        {
            if (!e.TryGetProperty(n, out var p)) continue;
            if (p.ValueKind == JsonValueKind.True) return true;
            if (p.ValueKind == JsonValueKind.False) return false;
        }
        return null;
    }

    /// <summary>
    /// Only string values count; a number under the name is skipped.
    /// </summary>
    private static string? JString(JsonElement e, params string[] names)
    {
        foreach (var n in names)
        {
            if (e.TryGetProperty(n, out var p) && p.ValueKind == JsonValueKind.String)
                return p.GetString();
        }
        return null;
    }

    private void OnGlobalProxyChanged(GlobalProxyChangedParams e)
    {
        // Changes for other exchanges are ignored. A null proxy clears it, so requests and the
        // socket go direct.
        if (e.ExchangeType != CommonExchangeType.Lighter) return;

        _webProxy = e.Proxy?.WebProxy;
        _ws.SetProxy(_webProxy);
    }

    public void Dispose()
    {
        // Unhooked before disposing the socket so a later proxy change can't reach a disposed
        // supervisor.
        _ecc.GlobalProxyChanged -= OnGlobalProxyChanged;
        _ws.Dispose();
    }

    private sealed class Subscription(Action dispose) : IDisposable
    {
        private int _disposed;
        public void Dispose()
        {
            // Only the first Dispose runs the removal, even across threads.
            if (Interlocked.Exchange(ref _disposed, 1) == 1) return;
            dispose();
        }
    }
}

/// <summary>One public trade: event time in Unix milliseconds, and whether the buyer was the maker.</summary>
public sealed record LighterTrade(long EventTime, bool IsMarketMaker, decimal Price, decimal Quantity);
