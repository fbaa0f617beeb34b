/*
 * Wraps one Lighter account behind REST calls and a shared WebSocket connection. Reads such as the
 * nonce, the account snapshot and the active orders go through GetJsonDocumentAsync. It waits on
 * the rate limiter, appends a cached auth token when asked, sends a GET through a fresh
 * proxy-aware HttpClient and returns a parsed JsonDocument. The static Parse helpers map that
 * document into DTOs using lenient readers that try several field names in turn. SendTxAsync posts
 * transactions that were signed elsewhere as form data, and SubscribeAccountAll registers a
 * channel filter on the supervisor that the constructor starts. Proxy changes update one field
 * read by both the REST and WebSocket paths.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common.Transport;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Lighter.Native;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;
using AccountAssetDto = JalbeDex.DataAccessLayer.Services.CryptoServices.Lighter.LighterAccountAsset;
using TradingActiveOrderDto = JalbeDex.DataAccessLayer.Services.CryptoServices.Lighter.LighterActiveOrder;
using TradingPositionDto = JalbeDex.DataAccessLayer.Services.CryptoServices.Lighter.LighterAccountPosition;

using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider.Params;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Lighter;

/// <summary>
/// Single‑account REST/WebSocket client for Lighter.
/// </summary>
public sealed class LighterTradingClient : IDisposable
{
    // The addresses default to Lighter mainnet; JALBEDEX_LIGHTER_REST_URL / JALBEDEX_LIGHTER_WS_URL point a run elsewhere (e.g. the stand-in).
    private static readonly string RestBaseUrl = Environment.GetEnvironmentVariable("JALBEDEX_LIGHTER_REST_URL") ?? "https://mainnet.zklighter.elliot.ai";
    private static readonly string WsBaseUrl = Environment.GetEnvironmentVariable("JALBEDEX_LIGHTER_WS_URL") ?? "wss://mainnet.zklighter.elliot.ai/stream";

    private readonly LighterTransactionSigner _signer;
    private readonly ILogger _logger;
    private readonly ExchangeRateLimiter _rates;
    private readonly ResilientWebSocketSupervisor _ws;
    /// <summary>
    /// Guards the token and its expiry together, so concurrent callers cannot both mint a token and
    /// no caller pairs a token from one refresh with the expiry of another.
    /// </summary>
    private readonly object _authLock = new();
    private string? _authToken;
    private DateTimeOffset _authTokenExpiry = DateTimeOffset.MinValue;
    /// <summary>
    /// Not readonly because OnGlobalProxyChanged replaces it. Each REST call reads it when building
    /// its handler, so a new proxy applies from the next request on. Null means a direct
    /// connection.
    /// </summary>
    private IWebProxy? _webProxy;

    /// <summary>
    /// Relative paths such as "/api/v1/sendTx" are resolved against this base address.
    /// </summary>
    private static readonly Uri _restBase = new(RestBaseUrl);
    /// <summary>
    /// Lifetime of each minted token. With the 30-second refresh margin in EnsureAuthToken, a token
    /// is reused for about four and a half minutes.
    /// </summary>
    private static readonly TimeSpan _authTokenLifetime = TimeSpan.FromMinutes(5);

    /// <summary>
    /// Every query string and channel name in this class is built from this index.
    /// </summary>
    public long AccountIndex => _signer.AccountIndex;

    /// <summary>
    /// Takes the proxy of the first availability model for Lighter, or none if there is no such
    /// model. It then builds the WebSocket supervisor with that proxy and starts it at once, so the
    /// socket lives from construction until Dispose.
    /// </summary>
    public LighterTradingClient(
        LighterTransactionSigner signer,
        ILogger logger,
        ExchangeAvailabilityService exchangeAvailabilityService,
        ECC ecc)
    {
        _signer = signer;
        _logger = logger;
        // Two named limiter buckets, each constructed with 30 and one second. "sendTx" governs
        // transaction posts, and "subscription" is the bucket that every REST GET waits on.
        _rates = new([
            new("sendTx", 30, TimeSpan.FromSeconds(1)),
            new("subscription", 30, TimeSpan.FromSeconds(1))
        ]);
        var proxy = exchangeAvailabilityService.ExchangeAvailabilityModels
            .FirstOrDefault(m => m.ExchangeType == CommonExchangeType.Lighter)
            ?.ProxyConfigurationModel;
        _webProxy = proxy?.WebProxy;

        _ws = new(new Uri(WsBaseUrl), logger, _webProxy);
        _ws.Start();
        // The event keeps a reference to this client, so proxy changes reach it for as long as the
        // ECC instance raises them.
        ecc.GlobalProxyChanged += OnGlobalProxyChanged;
    }

    /// <summary>Submits a prepared Lighter transaction via REST <c>POST /api/v1/sendTx</c>.</summary>
    public async Task<LighterSendTxResult> SendTxAsync(SignedLighterTx signed, CancellationToken ct = default)
    {
        // The sendTx endpoint takes form fields: the transaction type as an invariant-culture
        // number and the already-signed tx_info string.
        List<KeyValuePair<string, string>> wsTx =
        [
            new("type", signed.TxType.ToString(CultureInfo.InvariantCulture)),
            new("tx_info", signed.TxInfo)
        ];

        // Waits for a rate slot before building any HTTP objects, so a cancellation during the
        // wait does no network work.
        await _rates.WaitTurnAsync("sendTx", 1, ct).ConfigureAwait(false);
        // A new handler on each call picks up the current _webProxy. It is disposed when the
        // method ends.
        using var handler = CreateHttpHandler();
        using var http = new HttpClient(handler) { BaseAddress = _restBase, Timeout = TimeSpan.FromSeconds(15) };
        using var body = new FormUrlEncodedContent(wsTx);
        using var resp = await http.PostAsync("/api/v1/sendTx", body, ct).ConfigureAwait(false);
        var raw = await resp.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
        // A non-success status throws with the status and body, so the hash parsing below never
        // runs for failed posts.
        EnsureSuccess(resp, raw, "sendTx");

        try
        {
            // Returns the server's "hash" if it is a JSON string. If the field is missing, or the
            // success body is not JSON at all, the locally computed signed.TxHash is used.
            using var doc = JsonDocument.Parse(raw);
            return new(JString(doc.RootElement, "hash") ?? signed.TxHash, raw);
        }
        catch (JsonException)
        {
            return new(signed.TxHash, raw);
        }
    }

    /// <summary>Reads the next nonce for the given API key via <c>GET /api/v1/nextNonce</c>.</summary>
    public async Task<long> GetNextNonceAsync(byte apiKeyIndex, CancellationToken ct = default)
    {
        // Unauthenticated lookup keyed by account and API key, e.g. account 7 with key 2 gives
        // "/api/v1/nextNonce?account_index=7&api_key_index=2".
        var path = "/api/v1/nextNonce?account_index=" + _signer.AccountIndex.ToString(CultureInfo.InvariantCulture) + "&api_key_index=" + apiKeyIndex.ToString(CultureInfo.InvariantCulture);
        using var doc = await GetJsonDocumentAsync(path, auth: false, ct).ConfigureAwait(false);
        // A missing or unparseable nonce yields 0 rather than an exception.
        return JLong(doc.RootElement, "nonce") ?? 0;
    }

    /// <returns>Account‑level balances/collateral/margin/lock info.</returns>
    public async Task<LighterAccountSnapshot> GetAccountAsync(CancellationToken ct = default)
    {
        // The auth token is appended later by GetJsonDocumentAsync, giving "...value=7&auth=...".
        var path = "/api/v1/account?by=index&value=" + _signer.AccountIndex.ToString(CultureInfo.InvariantCulture);
        using var doc = await GetJsonDocumentAsync(path, auth: true, ct).ConfigureAwait(false);
        return ParseAccount(doc.RootElement);
    }

    /// <returns>Open orders for the account, optionally scoped to one market (both sides included).</returns>
    public async Task<IReadOnlyList<TradingActiveOrderDto>> GetActiveOrdersAsync(int? marketId, CancellationToken ct = default)
    {
        var sb = new StringBuilder("/api/v1/accountActiveOrders?account_index=");
        sb.Append(_signer.AccountIndex.ToString(CultureInfo.InvariantCulture));
        // Without marketId no market filter is sent, so orders for all markets are returned.
        if (marketId.HasValue)
            sb.Append("&market_id=").Append(marketId.Value.ToString(CultureInfo.InvariantCulture));

        using var doc = await GetJsonDocumentAsync(sb.ToString(), auth: true, ct).ConfigureAwait(false);
        return ParseActiveOrders(doc.RootElement);
    }

    /// <summary>
    /// Subscribes to <c>account_all/{account}</c> and forwards messages of that channel to <paramref name="onMessage"/>.
    /// </summary>
    public IDisposable SubscribeAccountAll(Action<JsonElement> onMessage)
    {
        var account = _signer.AccountIndex;
        // A random GUID suffix gives each call its own id, so two subscriptions to the same
        // account can coexist and removing one leaves the other in place.
        var subscriptionId = $"lighter-account-{account}-{Guid.NewGuid():N}";
        var channel = "account_all/" + account.ToString(CultureInfo.InvariantCulture);
        _ws.AddOrUpdateSubscription(new()
        {
            Id = subscriptionId,
            SubscribePayload = "{\"type\":\"subscribe\",\"channel\":\"" + channel + "\"}",
            UnsubscribePayload = "{\"type\":\"unsubscribe\",\"channel\":\"" + channel + "\"}",
            OnMessage = root =>
            {
                // Messages without a "channel" property, or for another channel, are dropped. The
                // match ignores case.
                if (!root.TryGetProperty("channel", out var typ) ||
                    !string.Equals(typ.GetString(), channel, StringComparison.OrdinalIgnoreCase)) return;
                // Exceptions from the consumer callback are logged and swallowed, so they do not
                // escape this delegate.
                try { onMessage(root); }
                catch (Exception ex) { _logger.LogWarning(ex, "lighter account_all WS handler threw"); }
            }
        });
        // Disposing the handle starts the removal without awaiting it and without cancellation.
        // The Subscription wrapper makes sure this happens at most once.
        return new Subscription(() => _ = _ws.RemoveSubscriptionAsync(subscriptionId, CancellationToken.None));
    }

    /// <summary>Returns the cached auth token, refreshing it when it expires within 30 seconds.</summary>
    private string EnsureAuthToken()
    {
        lock (_authLock)
        {
            var now = DateTimeOffset.UtcNow;
            // Reuses the token while more than 30 seconds remain. A token minted at 12:00:00
            // expires at 12:05:00, so calls up to 12:04:30 reuse it and later calls mint a new
            // one.
            if (_authToken is not null && _authTokenExpiry - now > TimeSpan.FromSeconds(30)) return _authToken;
            // The deadline is truncated to whole seconds, and the cached expiry is rebuilt from
            // that same value, so it matches exactly what the signer signed.
            var deadlineUnix = now.Add(_authTokenLifetime).ToUnixTimeSeconds();
            _authToken = _signer.CreateAuthToken(deadlineUnix);
            _authTokenExpiry = DateTimeOffset.FromUnixTimeSeconds(deadlineUnix);
            return _authToken;
        }
    }

    private async Task<JsonDocument> GetJsonDocumentAsync(string pathAndQuery, bool auth, CancellationToken ct)
    {
        // All GETs, authenticated or not, take one unit from the shared "subscription" bucket.
        await _rates.WaitTurnAsync("subscription", 1, ct).ConfigureAwait(false);
        var path = pathAndQuery;
        if (auth)
        {
            var token = EnsureAuthToken();
            // The separator depends on whether a query already exists. For example,
            // "/api/v1/account?by=index&value=7" gains "&auth=" followed by the escaped token.
            var sepChar = pathAndQuery.Contains('?') ? '&' : '?';
            path = $"{pathAndQuery}{sepChar}auth={Uri.EscapeDataString(token)}";
        }

        using var handler = CreateHttpHandler();
        using var http = new HttpClient(handler) { BaseAddress = _restBase, Timeout = TimeSpan.FromSeconds(10) };
        using var resp = await http.GetAsync(path, HttpCompletionOption.ResponseHeadersRead, ct).ConfigureAwait(false);
        var raw = await resp.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
        // Passes pathAndQuery rather than path, so the auth token never appears in the exception
        // message.
        EnsureSuccess(resp, raw, pathAndQuery);
        // The caller owns the returned document and must dispose it. Every caller here does so
        // with using.
        return JsonDocument.Parse(raw);
    }

    /// <summary>
    /// With UseProxy false when no proxy is set, the handler connects directly instead of using the
    /// system default proxy.
    /// </summary>
    private HttpClientHandler CreateHttpHandler() => new() { Proxy = _webProxy, UseProxy = _webProxy is not null };

    private static void EnsureSuccess(HttpResponseMessage resp, string raw, string what)
    {
        if (resp.IsSuccessStatusCode) return;
        // The message includes the full raw response body, for diagnostics.
        throw new HttpRequestException($"Lighter {what} failed: HTTP {(int)resp.StatusCode} {resp.ReasonPhrase} — {raw}");
    }

    /// <summary>
    /// Tolerates alternative field names, and missing fields become zero, empty or false instead of
    /// errors.
    /// </summary>
    private static LighterAccountSnapshot ParseAccount(JsonElement root)
    {
        // Lighter returns an array of accounts; a specific-account query usually returns a single-element array.
        var node = root.TryGetProperty("accounts", out var accounts) &&
                   accounts.ValueKind == JsonValueKind.Array && accounts.GetArrayLength() > 0
            ? accounts[0]
            : root;

        // Read with JLong, so "1500" parses, while "1500.5" fails both number paths and moves on
        // to the next name, or to 0.
        var collateral = JLong(node, "collateral", "total_asset_value") ?? 0;
        var totalMargin = JLong(node, "total_margin", "used_margin") ?? 0;

        var assets = new List<AccountAssetDto>();
        if (node.TryGetProperty("assets", out var arr) && arr.ValueKind == JsonValueKind.Array)
        {
            foreach (var a in arr.EnumerateArray())
            {
                // The cast to short keeps only the low 16 bits of larger indexes.
                var code = (short)(JInt(a, "asset_index", "symbol_id") ?? 0);
                var sym = JString(a, "symbol", "asset_id") ?? string.Empty;
                // JDecimal returns 0 when no name matches, so a missing balance and a zero balance
                // look the same.
                var bal = JDecimal(a, "balance", "asset_balance");
                var locked = JDecimal(a, "locked_balance", "asset_margin_required");
                var marginReq = JDecimal(a, "margin_required");
                assets.Add(new(code, sym, bal, locked, marginReq));
            }
        }

        var positions = new List<TradingPositionDto>();
        if (node.TryGetProperty("positions", out var pArr) && pArr.ValueKind == JsonValueKind.Array)
        {
            foreach (var p in pArr.EnumerateArray())
            {
                var marketId = JInt(p, "market_id", "market_index") ?? 0;
                var sym = JString(p, "symbol") ?? string.Empty;
                var px = JDecimal(p, "avg_entry_price", "average_entry_price", "entry_price");
                var lp = JDecimal(p, "position", "pos");
                var sp = JDecimal(p, "sign");
                var ip = JDecimal(p, "initial_margin_fraction");
                var rAgg = JDecimal(p, "allocated_margin", "last_realized_pnl");
                var liq = JInt(p, "liquidation_price", "liquidation_px") ?? 0;
                var auto = JBool(p, "auto_deleverage", "auto_deleveraging") ?? false;
                // Arguments are positional, so their order must match the DTO constructor.
                positions.Add(new(marketId, sym, px, lp, sp, ip, rAgg, liq, auto));
            }
        }

        return new(collateral, totalMargin, assets, positions);
    }

    private static IReadOnlyList<TradingActiveOrderDto> ParseActiveOrders(JsonElement root)
    {
        // Accepts either {"orders":[...]} or a bare array. Anything else leaves the default
        // JsonElement, whose kind is Undefined, and an empty list is returned.
        JsonElement arr = root.TryGetProperty("orders", out var inner) && inner.ValueKind == JsonValueKind.Array
            ? inner
            : root.ValueKind == JsonValueKind.Array ? root : default;
        var list = new List<TradingActiveOrderDto>();
        if (arr.ValueKind != JsonValueKind.Array) return list;
        foreach (var o in arr.EnumerateArray())
        {
            var marketId = JInt(o, "market_id", "market_index") ?? 0;
            var orderId = JLong(o, "order_index", "order_id") ?? 0;
            var orderCode = JLong(o, "order_number", "order_code") ?? 0;
            var price = JDecimal(o, "initial_base_amount");
            var remBase = JDecimal(o, "remaining_base_amount", "remaining_balance");
            var dVal = JDecimal(o, "price", "limit_price");
            // A boolean is_ask takes precedence. Otherwise the "side" string is compared with
            // "ask" ignoring case, and a missing field on both counts as a bid.
            var isAsk = JBool(o, "is_ask") ?? string.Equals(JString(o, "side"), "ask", StringComparison.OrdinalIgnoreCase);
            // The unchecked byte cast wraps values outside 0..255, e.g. 256 becomes 0.
            var typ = (byte)(JInt(o, "type", "order_type") ?? 0);
            var tif = (byte)(JInt(o, "time_in_force") ?? 0);
            var ro = JBool(o, "reduce_only") ?? false;
            var trigger = JDecimal(o, "trigger_price");
            var exp = JLong(o, "order_expiry", "expiry") ?? 0;

            // Positional arguments must keep the DTO constructor's order.
            list.Add(new(
                marketId,
                orderId,
                orderCode,
                price,
                remBase,
                dVal,
                isAsk,
                typ,
                tif,
                ro,
                trigger,
                exp));
        }
        return list;
    }

    /// <summary>
    /// Tries the names in order, and the first one that is present and convertible wins. A present
    /// but unusable value falls through to the next name, e.g. {"market_id":"x","market_index":3}
    /// gives 3. Returns null if no name works.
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

    /// <summary>
    /// Same lookup rules as JInt, with a 64-bit range, used for ids, the nonce, expiry and integer
    /// amounts.
    /// </summary>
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
    /// Returns zero rather than null when nothing matches. NumberStyles.Float allows a decimal
    /// point, a sign and exponents but no thousands separators, so "1.5e3" gives 1500.
    /// </summary>
    private static decimal JDecimal(JsonElement e, params string[] names)
    {
        foreach (var n in names)
        {
            if (!e.TryGetProperty(n, out var p)) continue;
            if (p.ValueKind == JsonValueKind.Number && p.TryGetDecimal(out var d)) return d;
            if (p.ValueKind == JsonValueKind.String && decimal.TryParse(p.GetString(), NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return d;
        }
        return decimal.Zero;
    }

    /// <summary>
    /// Accepts JSON true and false, or strings that bool.TryParse recognises such as "True" or
    /// "false". Numbers such as 1 are skipped.
    /// </summary>
    private static bool? JBool(JsonElement e, params string[] names)
    {
        foreach (var n in names)
        {
            if (!e.TryGetProperty(n, out var p)) continue;
            if (p.ValueKind == JsonValueKind.True) return true;
            if (p.ValueKind == JsonValueKind.False) return false;
            if (p.ValueKind == JsonValueKind.String && bool.TryParse(p.GetString(), out var b)) return b;
        }
        return null;
    }

    /// <summary>
    /// Only JSON strings count, so a numeric value under a listed name is skipped.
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

    /// <summary>Applies global proxy changes to the WebSocket supervisor. REST calls use a fresh handler per call.</summary>
    private void OnGlobalProxyChanged(GlobalProxyChangedParams e)
    {
        // Events for other exchanges are ignored.
        if (e.ExchangeType != CommonExchangeType.Lighter) return;

        // Requests already in flight keep their old handler, while the next REST call and the
        // WebSocket supervisor use the new proxy.
        _webProxy = e.Proxy.WebProxy;
        _ws.SetProxy(_webProxy);
    }

    /// <summary>
    /// Only the supervisor needs disposing, because REST clients and handlers are created and
    /// disposed per call.
    /// </summary>
    public void Dispose() => _ws.Dispose();

    /// <summary>
    /// Runs the removal callback at most once: Interlocked.Exchange lets only the first Dispose,
    /// even among concurrent calls, see 0 and proceed.
    /// </summary>
    private sealed class Subscription(Action dispose) : IDisposable
    {
        private int _disposed;
        public void Dispose()
        {
            if (Interlocked.Exchange(ref _disposed, 1) == 1) return;
            dispose();
        }
    }
}
