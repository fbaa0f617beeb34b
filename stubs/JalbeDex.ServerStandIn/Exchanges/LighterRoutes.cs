// Stand-in for Lighter's API, in the paths, query parameters and JSON fields 002's Lighter clients
// (market data, LighterTradingClient) send and read: REST orderBookDetails, candlesticks, recentTrades,
// nextNonce, sendTx, account and accountActiveOrders, and the /stream websocket's order_book/{id},
// trade/{id} and account_all/{account} channels. Market data answers from the market a test feeds
// (ExchangeMarketStore, exchange "lighter", markets by MarketId), accounts from the accounts a test feeds
// (LighterAccounts); a sent transaction is applied to them (LighterTransactionApplier) and kept in order,
// or refused, and the next nonce is the count of those kept. The account routes want the
// auth token the client signs, which can't be checked here: any non-empty token passes.
using System.Collections.Concurrent;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace JalbeDex.ServerStandIn.Exchanges;

public sealed class LighterTransactions
{
    public sealed record Sent(int Type, string TxInfo, string Hash);

    private readonly ConcurrentQueue<Sent> _sent = new();

    public Sent Add(int type, string txInfo)
    {
        var sent = new Sent(type, txInfo, Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(txInfo))).ToLowerInvariant());
        _sent.Enqueue(sent);
        return sent;
    }

    public IReadOnlyList<Sent> All => _sent.ToArray();

    private long _lastOrderIndex;

    /// <summary>An order index above <paramref name="above"/> and above every one given before.</summary>
    public long NextOrderIndex(long above)
    {
        lock (_sent)
            return _lastOrderIndex = Math.Max(_lastOrderIndex, above) + 1;
    }
}

/// <summary>An account's state as a test feeds it; the routes answer it in Lighter's field names.</summary>
public sealed class LighterAccountFeed
{
    public long AccountIndex { get; init; }
    public long Collateral { get; init; }
    public long TotalMargin { get; init; }
    public List<Asset> Assets { get; init; } = [];
    public List<Position> Positions { get; init; } = [];
    public List<Order> Orders { get; init; } = [];

    public sealed record Asset(int AssetIndex, string Symbol, decimal Balance, decimal LockedBalance, decimal MarginRequired);

    public sealed record Position(int MarketId, string Symbol, decimal AvgEntryPrice, decimal Quantity, decimal Sign, decimal InitialMarginFraction,
                                 decimal AllocatedMargin, int LiquidationPrice, bool AutoDeleverage);

    public sealed record Order(int MarketId, long OrderIndex, long ClientOrderIndex, decimal InitialBaseAmount, decimal RemainingBaseAmount, decimal Price,
                               bool IsAsk, int Type, int TimeInForce, bool ReduceOnly, decimal TriggerPrice, long Expiry);
}

public sealed class LighterAccounts
{
    private readonly ConcurrentDictionary<long, LighterAccountFeed> _accounts = new();
    private readonly List<Action<long>> _watchers = [];

    public LighterAccountFeed? Find(long accountIndex) => _accounts.TryGetValue(accountIndex, out var account) ? account : null;

    /// <summary>Replaces the account's state and tells the account_all subscribers.</summary>
    public void Feed(LighterAccountFeed account)
    {
        _accounts[account.AccountIndex] = account;
        Action<long>[] watchers;
        lock (_watchers)
            watchers = _watchers.ToArray();
        foreach (var watcher in watchers)
            watcher(account.AccountIndex);
    }

    public IDisposable Watch(Action<long> onChange)
    {
        lock (_watchers)
            _watchers.Add(onChange);
        return new Unwatch(() =>
        {
            lock (_watchers)
                _watchers.Remove(onChange);
        });
    }

    private sealed class Unwatch(Action dispose) : IDisposable
    {
        public void Dispose() => dispose();
    }
}

public static class LighterRoutes
{
    public const string Exchange = "lighter";

    public static void MapLighterRoutes(this WebApplication app)
    {
        app.MapGet("api/v1/orderBookDetails", (ExchangeMarketStore store) =>
        {
            var markets = store.Markets(Exchange);
            return Results.Json(new JsonObject
            {
                ["code"] = 200,
                ["order_book_details"] = new JsonArray(markets.Where(m => m.IsPerpetual).Select(m => Details(store, m)).ToArray()),
                ["spot_order_book_details"] = new JsonArray(markets.Where(m => !m.IsPerpetual).Select(m => Details(store, m)).ToArray())
            });
        });

        app.MapGet("api/v1/candlesticks", (int market_id, string resolution, long start_timestamp, long end_timestamp, int count_back, ExchangeMarketStore store) =>
        {
            if (store.FindById(Exchange, market_id) is not { } market)
                return NotFound("market not found");
            if (Seconds(resolution) is not { } interval)
                return Results.Json(new JsonObject { ["code"] = 20001, ["message"] = "invalid resolution" }, statusCode: StatusCodes.Status400BadRequest);
            var candles = store.Candles(Exchange, market.Symbol, interval, start_timestamp / 1000, end_timestamp / 1000).TakeLast(Math.Max(0, count_back));
            return Results.Json(new JsonObject
            {
                ["code"] = 200,
                ["resolution"] = resolution,
                ["candlesticks"] = new JsonArray(candles.Select(c => (JsonNode)new JsonObject
                {
                    ["timestamp"] = c.Time * 1000,
                    ["open"] = c.Open,
                    ["high"] = c.High,
                    ["low"] = c.Low,
                    ["close"] = c.Close,
                    ["volume0"] = c.Volume,
                    ["volume1"] = c.Turnover
                }).ToArray())
            });
        });

        app.MapGet("api/v1/recentTrades", (int market_id, int limit, ExchangeMarketStore store) =>
            store.FindById(Exchange, market_id) is { } market
                ? Results.Json(new JsonObject { ["code"] = 200, ["trades"] = Trades(market, store.Trades(Exchange, market.Symbol, limit)) })
                : NotFound("market not found"));

        // Every account and API key gets the same nonce, the count of all transactions kept.
        // Lighter keeps a separate nonce per account and API key.
        app.MapGet("api/v1/nextNonce", (long account_index, int api_key_index, LighterTransactions transactions) =>
            Results.Json(new JsonObject { ["code"] = 200, ["nonce"] = transactions.All.Count }));

        app.MapPost("api/v1/sendTx", async (HttpRequest request, LighterTransactions transactions, ExchangeMarketStore store, LighterAccounts accounts) =>
        {
            if (!request.HasFormContentType)
                return Results.Json(new JsonObject { ["code"] = 21500, ["message"] = "form body expected" }, statusCode: StatusCodes.Status400BadRequest);
            var form = await request.ReadFormAsync();
            if (!int.TryParse(form["type"], NumberStyles.Integer, CultureInfo.InvariantCulture, out var type) || string.IsNullOrEmpty(form["tx_info"]))
                return Results.Json(new JsonObject { ["code"] = 21500, ["message"] = "type and tx_info are required" }, statusCode: StatusCodes.Status400BadRequest);
            // Only tx_info's fields decide what is applied; type is just stored with it. Neither
            // the signature nor the nonce in tx_info is checked, where Lighter refuses a bad
            // signature or a stale nonce.
            if (LighterTransactionApplier.Apply(form["tx_info"]!, store, accounts, transactions) is { } refused)
                return Results.Json(new JsonObject { ["code"] = 21500, ["message"] = refused }, statusCode: StatusCodes.Status400BadRequest);
            var sent = transactions.Add(type, form["tx_info"]!);
            return Results.Json(new JsonObject { ["code"] = 200, ["message"] = "", ["hash"] = sent.Hash });
        });

        app.MapGet("api/v1/account", (string by, long value, string? auth, LighterAccounts accounts) =>
        {
            if (string.IsNullOrEmpty(auth))
                return Unauthorized();
            if (by != "index" || accounts.Find(value) is not { } account)
                return NotFound("account not found");
            return Results.Json(new JsonObject { ["code"] = 200, ["total"] = 1, ["accounts"] = new JsonArray(Account(account)) });
        });

        app.MapGet("api/v1/accountActiveOrders", (long account_index, int? market_id, string? auth, LighterAccounts accounts) =>
        {
            if (string.IsNullOrEmpty(auth))
                return Unauthorized();
            if (accounts.Find(account_index) is not { } account)
                return NotFound("account not found");
            var orders = account.Orders.Where(o => market_id is null || o.MarketId == market_id).Select(o => (JsonNode)new JsonObject
            {
                ["market_index"] = o.MarketId,
                ["order_index"] = o.OrderIndex,
                ["order_number"] = o.ClientOrderIndex,
                ["initial_base_amount"] = Text(o.InitialBaseAmount),
                ["remaining_base_amount"] = Text(o.RemainingBaseAmount),
                ["price"] = Text(o.Price),
                ["is_ask"] = o.IsAsk,
                ["type"] = o.Type,
                ["time_in_force"] = o.TimeInForce,
                ["reduce_only"] = o.ReduceOnly,
                ["trigger_price"] = Text(o.TriggerPrice),
                ["order_expiry"] = o.Expiry
            }).ToArray();
            return Results.Json(new JsonObject { ["code"] = 200, ["orders"] = new JsonArray(orders) });
        });

        app.Map("stream", (HttpContext context, ExchangeMarketStore store, LighterAccounts accounts) =>
            StandInSocket.Accept(context, socket => Session(socket, store, accounts)));
    }

    private static JsonNode Account(LighterAccountFeed a) => new JsonObject
    {
        ["index"] = a.AccountIndex,
        ["collateral"] = a.Collateral,
        ["total_margin"] = a.TotalMargin,
        ["assets"] = new JsonArray(a.Assets.Select(x => (JsonNode)new JsonObject
        {
            ["asset_index"] = x.AssetIndex,
            ["symbol"] = x.Symbol,
            ["balance"] = Text(x.Balance),
            ["locked_balance"] = Text(x.LockedBalance),
            ["margin_required"] = Text(x.MarginRequired)
        }).ToArray()),
        ["positions"] = new JsonArray(a.Positions.Select(p => (JsonNode)new JsonObject
        {
            ["market_id"] = p.MarketId,
            ["symbol"] = p.Symbol,
            ["avg_entry_price"] = Text(p.AvgEntryPrice),
            ["position"] = Text(p.Quantity),
            ["sign"] = p.Sign,
            ["initial_margin_fraction"] = Text(p.InitialMarginFraction),
            ["allocated_margin"] = Text(p.AllocatedMargin),
            ["liquidation_price"] = p.LiquidationPrice,
            ["auto_deleverage"] = p.AutoDeleverage
        }).ToArray())
    };

    private static string Text(decimal value) => value.ToString(CultureInfo.InvariantCulture);

    /// <summary>Last price, base volume and price change (percent) over the last day of the trades fed.</summary>
    private static JsonNode Details(ExchangeMarketStore store, StandInMarket m)
    {
        var since = DateTimeOffset.UtcNow.AddDays(-1).ToUnixTimeMilliseconds();
        var day = store.Trades(Exchange, m.Symbol).Where(t => t.Time >= since).OrderBy(t => t.Time).ToList();
        var last = day.Count > 0 ? day[^1].Price : 0m;
        var change = day.Count > 0 && day[0].Price != 0 ? (last - day[0].Price) / day[0].Price * 100m : 0m;
        return new JsonObject
        {
            ["symbol"] = m.Symbol,
            ["market_id"] = m.MarketId,
            ["market_type"] = m.IsPerpetual ? "perp" : "spot",
            ["status"] = m.Status,
            ["min_base_amount"] = m.LotSize.ToString(CultureInfo.InvariantCulture),
            ["min_quote_amount"] = m.MinNotional.ToString(CultureInfo.InvariantCulture),
            ["supported_size_decimals"] = m.SizeDecimals,
            ["supported_price_decimals"] = m.PriceDecimals,
            ["contract_multiplier"] = m.ContractSize,
            ["last_trade_price"] = last,
            ["daily_base_token_volume"] = day.Sum(t => t.Size),
            ["daily_price_change"] = change
        };
    }

    /// <summary>is_maker_ask: the resting order was the ask, so the buyer took liquidity.</summary>
    private static JsonArray Trades(StandInMarket market, IEnumerable<StandInTrade> trades) =>
        new(trades.Select(t => (JsonNode)new JsonObject
        {
            ["market_id"] = market.MarketId,
            ["price"] = t.Price.ToString(CultureInfo.InvariantCulture),
            ["size"] = t.Size.ToString(CultureInfo.InvariantCulture),
            ["is_maker_ask"] = t.Buy,
            ["timestamp"] = t.Time
        }).ToArray());

    private static JsonObject Book(IEnumerable<(decimal Price, decimal Size)> bids, IEnumerable<(decimal Price, decimal Size)> asks, long nonce, long beginNonce) => new()
    {
        ["code"] = 0,
        ["asks"] = Levels(asks),
        ["bids"] = Levels(bids),
        ["nonce"] = nonce,
        ["begin_nonce"] = beginNonce
    };

    private static JsonArray Levels(IEnumerable<(decimal Price, decimal Size)> levels) =>
        new(levels.Select(l => (JsonNode)new JsonObject
        {
            ["price"] = l.Price.ToString(CultureInfo.InvariantCulture),
            ["size"] = l.Size.ToString(CultureInfo.InvariantCulture)
        }).ToArray());

    private sealed record Subscription(string Kind, StandInMarket Market)
    {
        public long Nonce;
        public string FrameChannel => Kind + ":" + Market.MarketId.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// One websocket client: {"type":"subscribe","channel":"order_book/{id}"|"trade/{id}"} is answered with
    /// "subscribed/…" carrying the book or the recent trades, then every change fed comes as "update/…";
    /// "unsubscribe" drops the channel.
    /// </summary>
    private static async Task Session(StandInSocket socket, ExchangeMarketStore store, LighterAccounts accounts)
    {
        var subscriptions = new List<Subscription>();
        var accountChannels = new HashSet<long>();
        using var accountWatch = accounts.Watch(index =>
        {
            bool subscribed;
            lock (accountChannels)
                subscribed = accountChannels.Contains(index);
            if (subscribed && accounts.Find(index) is { } account)
                socket.Post(AccountFrame(account, "update"));
        });
        using var watch = store.Watch(change =>
        {
            if (!string.Equals(change.Exchange, Exchange, StringComparison.OrdinalIgnoreCase))
                return;
            Subscription[] current;
            lock (subscriptions)
                current = subscriptions.Where(s => s.Market.Symbol.Equals(change.Symbol, StringComparison.OrdinalIgnoreCase)).ToArray();
            foreach (var s in current)
            {
                if (s.Kind == "order_book" && (change.Bids is not null || change.Asks is not null))
                {
                    var begin = Interlocked.Exchange(ref s.Nonce, change.Sequence);
                    socket.Post(Frame(s, "update", "order_book", Book(change.Bids ?? [], change.Asks ?? [], change.Sequence, begin)));
                }
                else if (s.Kind == "trade" && change.Trades is not null)
                    socket.Post(Frame(s, "update", "trades", Trades(s.Market, change.Trades)));
            }
        });

        await socket.SendAsync(new JsonObject { ["type"] = "connected", ["session_id"] = Guid.NewGuid().ToString("N") });
        await socket.ReceiveAsync(async text =>
        {
            JsonNode? request;
            try { request = JsonNode.Parse(text); }
            catch (JsonException) { return; }
            var type = request?["type"]?.GetValue<string>();
            if (type is not ("subscribe" or "unsubscribe"))
                return;
            var channel = request?["channel"]?.GetValue<string>() ?? string.Empty;
            var slash = channel.IndexOf('/');
            var kind = slash > 0 ? channel[..slash] : channel;
            if (kind == "account_all" && long.TryParse(channel[(slash + 1)..], NumberStyles.Integer, CultureInfo.InvariantCulture, out var accountIndex))
            {
                lock (accountChannels)
                {
                    if (type == "unsubscribe")
                    {
                        accountChannels.Remove(accountIndex);
                        return;
                    }
                    accountChannels.Add(accountIndex);
                }
                if (accounts.Find(accountIndex) is { } account)
                    await socket.SendAsync(AccountFrame(account, "subscribed"));
                return;
            }
            if (kind is not ("order_book" or "trade") || !int.TryParse(channel[(slash + 1)..], NumberStyles.Integer, CultureInfo.InvariantCulture, out var marketId) ||
                store.FindById(Exchange, marketId) is not { } market)
            {
                await socket.SendAsync(new JsonObject { ["type"] = "error", ["error"] = new JsonObject { ["code"] = 30005, ["message"] = "invalid channel: " + channel } });
                return;
            }

            if (type == "unsubscribe")
            {
                lock (subscriptions)
                    subscriptions.RemoveAll(s => s.Kind == kind && s.Market.MarketId == marketId);
                return;
            }

            var subscription = new Subscription(kind, market);
            if (kind == "order_book")
            {
                var (bids, asks, sequence) = store.Book(Exchange, market.Symbol);
                subscription.Nonce = sequence;
                lock (subscriptions)
                    subscriptions.Add(subscription);
                await socket.SendAsync(Frame(subscription, "subscribed", "order_book", Book(bids, asks, sequence, sequence)));
            }
            else
            {
                lock (subscriptions)
                    subscriptions.Add(subscription);
                await socket.SendAsync(Frame(subscription, "subscribed", "trades", Trades(market, store.Trades(Exchange, market.Symbol, 50))));
            }
        });
    }

    private static JsonNode Frame(Subscription s, string phase, string field, JsonNode payload) => new JsonObject
    {
        ["channel"] = s.FrameChannel,
        [field] = payload,
        ["timestamp"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
        ["type"] = phase + "/" + s.Kind
    };

    /// <summary>account_all frames name their channel with a slash, as LighterTradingClient compares it.</summary>
    private static JsonNode AccountFrame(LighterAccountFeed account, string phase)
    {
        var frame = (JsonObject)Account(account);
        frame["channel"] = "account_all/" + account.AccountIndex.ToString(CultureInfo.InvariantCulture);
        frame["type"] = phase + "/account_all";
        return frame;
    }

    private static IResult Unauthorized() =>
        Results.Json(new JsonObject { ["code"] = 20001, ["message"] = "auth required" }, statusCode: StatusCodes.Status401Unauthorized);

    private static IResult NotFound(string message) =>
        Results.Json(new JsonObject { ["code"] = 21100, ["message"] = message }, statusCode: StatusCodes.Status404NotFound);

    /// <summary>"1m", "5m", "1h", "1d", "1w" as seconds.</summary>
    private static int? Seconds(string resolution)
    {
        if (resolution.Length < 2 || !int.TryParse(resolution[..^1], NumberStyles.Integer, CultureInfo.InvariantCulture, out var n) || n <= 0)
            return null;
        return resolution[^1] switch
        {
            'm' => n * 60,
            'h' => n * 3600,
            'd' => n * 86400,
            'w' => n * 604800,
            _ => null
        };
    }
}
