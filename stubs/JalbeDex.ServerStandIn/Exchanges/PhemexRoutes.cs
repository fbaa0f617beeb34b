// Stand-in for Phemex's public market data, in the paths, query parameters and JSON fields 002's
// PhemexMarketDataClient sends and reads: REST products, klines, trades and order book (the scaled
// routes answer in integers of 1e-8, the v2 routes in decimals), and the public websocket at "/"
// (orderbook, trade and kline subscriptions, with their "_p" v2 forms). Answers from the market a test
// feeds (ExchangeMarketStore, exchange "phemex").
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace JalbeDex.ServerStandIn.Exchanges;

public static class PhemexRoutes
{
    public const string Exchange = "phemex";
    private const decimal Scale = 100_000_000m;
    private const int Depth = 30;

    public static void MapPhemexRoutes(this WebApplication app)
    {
        app.MapGet("public/products", (ExchangeMarketStore store) =>
        {
            var markets = store.Markets(Exchange);
            return Results.Json(new JsonObject
            {
                ["code"] = 0,
                ["msg"] = "",
                ["data"] = new JsonObject
                {
                    ["perpProductsV2"] = new JsonArray(markets.Where(m => m.IsPerpetual).Select(Perpetual).ToArray()),
                    ["products"] = new JsonArray(markets.Where(m => !m.IsPerpetual).Select(Spot).ToArray())
                }
            });
        });

        app.MapGet("exchange/public/md/kline", (string symbol, long resolution, long from, long to, ExchangeMarketStore store) =>
            Klines(store, symbol, resolution, from, to, v2: false));
        app.MapGet("exchange/public/md/v2/kline/last", (string symbol, long resolution, long from, long to, ExchangeMarketStore store) =>
            Klines(store, symbol, resolution, from, to, v2: true));

        app.MapGet("md/trade", (string symbol, ExchangeMarketStore store) => Trades(store, symbol, v2: false));
        app.MapGet("md/v2/trade", (string symbol, ExchangeMarketStore store) => Trades(store, symbol, v2: true));

        app.MapGet("md/orderbook", (string symbol, ExchangeMarketStore store) => OrderBook(store, symbol, v2: false, Depth));
        app.MapGet("md/v2/orderbook", (string symbol, ExchangeMarketStore store) => OrderBook(store, symbol, v2: true, Depth));
        app.MapGet("md/fullbook", (string symbol, ExchangeMarketStore store) => OrderBook(store, symbol, v2: false, int.MaxValue));
        app.MapGet("md/v2/fullbook", (string symbol, ExchangeMarketStore store) => OrderBook(store, symbol, v2: true, int.MaxValue));

        app.Map("/", (HttpContext context, ExchangeMarketStore store) => StandInSocket.Accept(context, socket => Session(socket, store)));
    }

    private static JsonNode Spot(StandInMarket m) => new JsonObject
    {
        ["symbol"] = m.Symbol,
        ["type"] = "Spot",
        ["baseCurrency"] = m.BaseAsset,
        ["quoteCurrency"] = m.QuoteAsset,
        ["settleCurrency"] = m.QuoteAsset,
        ["status"] = m.Status,
        ["precision"] = m.PriceDecimals,
        ["quoteTickSize"] = Text(m.TickSize) + " " + m.QuoteAsset,
        ["baseTickSize"] = Text(m.LotSize) + " " + m.BaseAsset,
        ["minOrderValue"] = Text(m.MinNotional) + " " + m.QuoteAsset
    };

    private static JsonNode Perpetual(StandInMarket m) => new JsonObject
    {
        ["symbol"] = m.Symbol,
        ["baseCurrency"] = m.BaseAsset,
        ["quoteCurrency"] = m.QuoteAsset,
        ["settleCurrency"] = m.QuoteAsset,
        ["status"] = m.Status,
        ["tickSize"] = Text(m.TickSize),
        ["qtyStepSize"] = Text(m.LotSize),
        ["minOrderValueRv"] = Text(m.MinNotional),
        ["contractSize"] = Text(m.ContractSize),
        ["qtyPrecision"] = m.SizeDecimals,
        ["pricePrecision"] = m.PriceDecimals,
        ["valuePrecision"] = m.PriceDecimals,
        ["riskLimitPrecision"] = m.PriceDecimals
    };

    private static IResult Klines(ExchangeMarketStore store, string symbol, long resolution, long from, long to, bool v2)
    {
        if (store.Find(Exchange, symbol) is null)
            return Results.NotFound();
        var rows = store.Candles(Exchange, symbol, (int)resolution, from, to).Select(c => KlineRow(c, v2)).ToArray();
        return Results.Json(new JsonObject { ["code"] = 0, ["msg"] = "OK", ["data"] = new JsonObject { ["total"] = -1, ["rows"] = new JsonArray(rows) } });
    }

    /// <summary>[time, interval, last close, open, high, low, close, volume, turnover].</summary>
    private static JsonNode KlineRow(StandInCandle c, bool v2) => new JsonArray(
        c.Time, c.Interval, Value(c.Open, v2), Value(c.Open, v2), Value(c.High, v2), Value(c.Low, v2), Value(c.Close, v2),
        Value(c.Volume, v2), Value(c.Turnover, v2));

    private static IResult Trades(ExchangeMarketStore store, string symbol, bool v2)
    {
        if (store.Find(Exchange, symbol) is null)
            return Results.NotFound();
        var trades = store.Trades(Exchange, symbol, 200);
        return Results.Json(new JsonObject
        {
            ["error"] = null,
            ["id"] = 0,
            ["result"] = new JsonObject
            {
                ["symbol"] = symbol,
                ["type"] = "snapshot",
                [v2 ? "trades_p" : "trades"] = TradeRows(trades, v2)
            }
        });
    }

    private static JsonArray TradeRows(IEnumerable<StandInTrade> trades, bool v2) =>
        new(trades.Select(t => (JsonNode)new JsonArray(t.Time * 1_000_000L, t.Buy ? "Buy" : "Sell", Value(t.Price, v2), Value(t.Size, v2))).ToArray());

    private static IResult OrderBook(ExchangeMarketStore store, string symbol, bool v2, int depth)
    {
        if (store.Find(Exchange, symbol) is null)
            return Results.NotFound();
        var (bids, asks, sequence) = store.Book(Exchange, symbol, depth);
        return Results.Json(new JsonObject
        {
            ["error"] = null,
            ["id"] = 0,
            ["result"] = new JsonObject
            {
                ["book"] = Book(bids, asks, v2),
                ["depth"] = depth == int.MaxValue ? 0 : depth,
                ["sequence"] = sequence,
                ["symbol"] = symbol,
                ["timestamp"] = NowNanoseconds(),
                ["type"] = "snapshot"
            }
        });
    }

    private static JsonObject Book(IEnumerable<(decimal Price, decimal Size)> bids, IEnumerable<(decimal Price, decimal Size)> asks, bool v2) => new()
    {
        ["asks"] = Levels(asks, v2),
        ["bids"] = Levels(bids, v2)
    };

    private static JsonArray Levels(IEnumerable<(decimal Price, decimal Size)> levels, bool v2) =>
        new(levels.Select(l => (JsonNode)new JsonArray(Value(l.Price, v2), Value(l.Size, v2))).ToArray());

    private sealed record Subscription(string Kind, string Symbol, bool V2, long Period);

    /// <summary>
    /// One websocket client: {"id","method":"orderbook.subscribe"|"trade.subscribe"|"kline.subscribe" (or "_p" forms),
    /// "params":[symbol(, period)]} is answered with a result, then a snapshot, then every change fed as an
    /// incremental message; "*.unsubscribe" drops that kind.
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
                current = subscriptions.Where(s => s.Symbol.Equals(change.Symbol, StringComparison.OrdinalIgnoreCase)).ToArray();
            foreach (var s in current)
            {
                if (s.Kind == "orderbook" && (change.Bids is not null || change.Asks is not null))
                    socket.Post(BookMessage(s, change.Bids ?? [], change.Asks ?? [], change.Sequence, "incremental"));
                else if (s.Kind == "trade" && change.Trades is not null)
                    socket.Post(TradeMessage(s, change.Trades, change.Sequence, "incremental"));
                else if (s.Kind == "kline" && change.Candles?.Where(c => c.Interval == s.Period).ToList() is { Count: > 0 } candles)
                    socket.Post(KlineMessage(s, candles, change.Sequence, "incremental"));
            }
        });

        await socket.ReceiveAsync(async text =>
        {
            JsonNode? request;
            try { request = JsonNode.Parse(text); }
            catch (JsonException) { return; }
            var id = request?["id"]?.GetValue<long>() ?? 0;
            var method = request?["method"]?.GetValue<string>() ?? string.Empty;
            var parameters = request?["params"] as JsonArray ?? [];
            var dot = method.IndexOf('.');
            if (dot <= 0)
                return;
            var channel = method[..dot];
            var v2 = channel.EndsWith("_p", StringComparison.Ordinal);
            var kind = v2 ? channel[..^2] : channel;
            if (kind is not ("orderbook" or "trade" or "kline"))
            {
                await socket.SendAsync(Error(id, "unknown method"));
                return;
            }

            if (method[(dot + 1)..] == "unsubscribe")
            {
                lock (subscriptions)
                    subscriptions.RemoveAll(s => s.Kind == kind && s.V2 == v2);
                await socket.SendAsync(new JsonObject { ["error"] = null, ["id"] = id, ["result"] = new JsonObject { ["status"] = "success" } });
                return;
            }

            var symbol = parameters.Count > 0 ? parameters[0]?.GetValue<string>() : null;
            if (method[(dot + 1)..] != "subscribe" || symbol is null || store.Find(Exchange, symbol) is null)
            {
                await socket.SendAsync(Error(id, "invalid argument"));
                return;
            }
            var period = kind == "kline" && parameters.Count > 1 ? parameters[1]!.GetValue<long>() : 0;
            var subscription = new Subscription(kind, symbol, v2, period);
            lock (subscriptions)
                subscriptions.Add(subscription);
            await socket.SendAsync(new JsonObject { ["error"] = null, ["id"] = id, ["result"] = new JsonObject { ["status"] = "success" } });

            switch (kind)
            {
                case "orderbook":
                    var (bids, asks, sequence) = store.Book(Exchange, symbol, Depth);
                    await socket.SendAsync(BookMessage(subscription, bids, asks, sequence, "snapshot"));
                    break;
                case "trade":
                    await socket.SendAsync(TradeMessage(subscription, store.Trades(Exchange, symbol, 200), 0, "snapshot"));
                    break;
                default:
                    var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                    await socket.SendAsync(KlineMessage(subscription, store.Candles(Exchange, symbol, (int)period, now - period * 1000, now), 0, "snapshot"));
                    break;
            }
        });
    }

    private static JsonNode BookMessage(Subscription s, IEnumerable<(decimal Price, decimal Size)> bids, IEnumerable<(decimal Price, decimal Size)> asks, long sequence, string type) => new JsonObject
    {
        [s.V2 ? "orderbook" : "book"] = Book(bids, asks, s.V2),
        ["depth"] = Depth,
        ["sequence"] = sequence,
        ["symbol"] = s.Symbol,
        ["timestamp"] = NowNanoseconds(),
        ["type"] = type
    };

    private static JsonNode TradeMessage(Subscription s, IEnumerable<StandInTrade> trades, long sequence, string type) => new JsonObject
    {
        ["sequence"] = sequence,
        ["symbol"] = s.Symbol,
        [s.V2 ? "trades_p" : "trades"] = TradeRows(trades, s.V2),
        ["type"] = type
    };

    private static JsonNode KlineMessage(Subscription s, IEnumerable<StandInCandle> candles, long sequence, string type) => new JsonObject
    {
        [s.V2 ? "kline_p" : "kline"] = new JsonArray(candles.Select(c => KlineRow(c, s.V2)).ToArray()),
        ["sequence"] = sequence,
        ["symbol"] = s.Symbol,
        ["type"] = type
    };

    private static JsonNode Error(long id, string message) =>
        new JsonObject { ["error"] = new JsonObject { ["code"] = 6001, ["message"] = message }, ["id"] = id, ["result"] = null };

    /// <summary>v2 answers carry decimal strings; the scaled answers integers of 1e-8.</summary>
    private static JsonNode Value(decimal value, bool v2) =>
        v2 ? JsonValue.Create(Text(value)) : JsonValue.Create(decimal.ToInt64(decimal.Truncate(value * Scale)));

    private static string Text(decimal value) => value.ToString(CultureInfo.InvariantCulture);

    private static long NowNanoseconds() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() * 1_000_000L;
}
