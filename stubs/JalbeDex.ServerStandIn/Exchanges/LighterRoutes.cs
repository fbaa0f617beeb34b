// Stand-in for Lighter's API, in the paths, query parameters and JSON fields 002's Lighter clients
// (market data, LighterTradingClient) send and read: REST orderBookDetails, candlesticks, recentTrades,
// nextNonce and sendTx, and the /stream websocket's order_book/{id} and trade/{id} channels. Market data
// answers from the market a test feeds (ExchangeMarketStore, exchange "lighter", markets by MarketId);
// sent transactions are kept in order (the signed tx_info is opaque here), and the next nonce is the
// count of those kept.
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

        app.MapGet("api/v1/nextNonce", (long account_index, int api_key_index, LighterTransactions transactions) =>
            Results.Json(new JsonObject { ["code"] = 200, ["nonce"] = transactions.All.Count }));

        app.MapPost("api/v1/sendTx", async (HttpRequest request, LighterTransactions transactions) =>
        {
            if (!request.HasFormContentType)
                return Results.Json(new JsonObject { ["code"] = 21500, ["message"] = "form body expected" }, statusCode: StatusCodes.Status400BadRequest);
            var form = await request.ReadFormAsync();
            if (!int.TryParse(form["type"], NumberStyles.Integer, CultureInfo.InvariantCulture, out var type) || string.IsNullOrEmpty(form["tx_info"]))
                return Results.Json(new JsonObject { ["code"] = 21500, ["message"] = "type and tx_info are required" }, statusCode: StatusCodes.Status400BadRequest);
            var sent = transactions.Add(type, form["tx_info"]!);
            return Results.Json(new JsonObject { ["code"] = 200, ["message"] = "", ["hash"] = sent.Hash });
        });

        app.Map("stream", (HttpContext context, ExchangeMarketStore store) => StandInSocket.Accept(context, socket => Session(socket, store)));
    }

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
    private static async Task Session(StandInSocket socket, ExchangeMarketStore store)
    {
        var subscriptions = new List<Subscription>();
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
