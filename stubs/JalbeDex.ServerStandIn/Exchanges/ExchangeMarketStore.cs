// Stand-in exchanges' market (Phemex, Lighter): the instruments, order books, trades and candles a test
// feeds through the test-only routes (ExchangeTestRoutes). It holds nothing until then; there is no fixed
// data. Each exchange's routes answer from it in that exchange's shapes, and its websockets are told of
// every change fed.
using System.Collections.Concurrent;

namespace JalbeDex.ServerStandIn.Exchanges;

public sealed class StandInMarket
{
    public required string Symbol { get; init; }
    public required string BaseAsset { get; init; }
    public required string QuoteAsset { get; init; }
    /// <summary>"spot" or "perp".</summary>
    public string Kind { get; init; } = "spot";
    public string Status { get; init; } = "Listed";
    public decimal TickSize { get; init; }
    public decimal LotSize { get; init; }
    public decimal MinNotional { get; init; }
    public decimal ContractSize { get; init; } = 1m;
    /// <summary>The exchange's numeric market id, where it has one (Lighter).</summary>
    public int MarketId { get; init; }
    public int PriceDecimals { get; init; }
    public int SizeDecimals { get; init; }

    public bool IsPerpetual => string.Equals(Kind, "perp", StringComparison.OrdinalIgnoreCase);
}

/// <summary>A trade at <see cref="Time"/> (Unix milliseconds); <see cref="Buy"/> when the buyer took liquidity.</summary>
public sealed record StandInTrade(long Time, bool Buy, decimal Price, decimal Size);

/// <summary>A candle opening at <see cref="Time"/> (Unix seconds) of <see cref="Interval"/> seconds.</summary>
public sealed record StandInCandle(long Time, int Interval, decimal Open, decimal High, decimal Low, decimal Close, decimal Volume, decimal Turnover);

/// <summary>Levels as [price, size]; a size of 0 removes the level.</summary>
public sealed class StandInBookFeed
{
    public required string Symbol { get; init; }
    public List<decimal[]> Bids { get; init; } = [];
    public List<decimal[]> Asks { get; init; } = [];
}

public sealed class StandInTradesFeed
{
    public required string Symbol { get; init; }
    public List<StandInTrade> Trades { get; init; } = [];
}

public sealed class StandInCandlesFeed
{
    public required string Symbol { get; init; }
    public List<StandInCandle> Candles { get; init; } = [];
}

/// <summary>A change fed to one symbol: the book levels changed, the trades added or the candles added.</summary>
public sealed record MarketChange(
    string Exchange, string Symbol, long Sequence,
    IReadOnlyList<(decimal Price, decimal Size)>? Bids, IReadOnlyList<(decimal Price, decimal Size)>? Asks,
    IReadOnlyList<StandInTrade>? Trades, IReadOnlyList<StandInCandle>? Candles);

public sealed class ExchangeMarketStore
{
    public static readonly string[] Exchanges = ["phemex", "lighter"];

    private sealed class SymbolState
    {
        public required StandInMarket Market;
        public readonly SortedDictionary<decimal, decimal> Bids = new();
        public readonly SortedDictionary<decimal, decimal> Asks = new();
        public readonly List<StandInTrade> Trades = [];
        public readonly List<StandInCandle> Candles = [];
        public long Sequence;
    }

    private readonly ConcurrentDictionary<string, SymbolState> _symbols = new(StringComparer.OrdinalIgnoreCase);
    private readonly List<Action<MarketChange>> _watchers = [];

    private static string Key(string exchange, string symbol) => exchange + "\n" + symbol;

    public void AddMarkets(string exchange, IEnumerable<StandInMarket> markets)
    {
        foreach (var market in markets)
            _symbols.AddOrUpdate(Key(exchange, market.Symbol), _ => new SymbolState { Market = market }, (_, s) =>
            {
                lock (s) s.Market = market;
                return s;
            });
    }

    public List<StandInMarket> Markets(string exchange) =>
        _symbols.Where(p => p.Key.StartsWith(exchange + "\n", StringComparison.OrdinalIgnoreCase))
                .Select(p => p.Value.Market).OrderBy(m => m.MarketId).ThenBy(m => m.Symbol, StringComparer.Ordinal).ToList();

    public StandInMarket? Find(string exchange, string symbol) =>
        _symbols.TryGetValue(Key(exchange, symbol), out var s) ? s.Market : null;

    public StandInMarket? FindById(string exchange, int marketId) => Markets(exchange).FirstOrDefault(m => m.MarketId == marketId);

    /// <summary>Bids best (highest) first, asks best (lowest) first, and the book's sequence.</summary>
    public (List<(decimal Price, decimal Size)> Bids, List<(decimal Price, decimal Size)> Asks, long Sequence) Book(string exchange, string symbol, int depth = int.MaxValue)
    {
        if (!_symbols.TryGetValue(Key(exchange, symbol), out var s))
            return ([], [], 0);
        lock (s)
            return (s.Bids.Reverse().Take(depth).Select(p => (p.Key, p.Value)).ToList(),
                    s.Asks.Take(depth).Select(p => (p.Key, p.Value)).ToList(), s.Sequence);
    }

    /// <summary>The latest <paramref name="limit"/> trades, newest first.</summary>
    public List<StandInTrade> Trades(string exchange, string symbol, int limit = int.MaxValue)
    {
        if (!_symbols.TryGetValue(Key(exchange, symbol), out var s))
            return [];
        lock (s)
            return s.Trades.OrderByDescending(t => t.Time).Take(limit).ToList();
    }

    /// <summary>Candles of the interval opening within [from, to] (Unix seconds), oldest first.</summary>
    public List<StandInCandle> Candles(string exchange, string symbol, int interval, long from, long to)
    {
        if (!_symbols.TryGetValue(Key(exchange, symbol), out var s))
            return [];
        lock (s)
            return s.Candles.Where(c => c.Interval == interval && c.Time >= from && c.Time <= to).OrderBy(c => c.Time).ToList();
    }

    public bool FeedBook(string exchange, StandInBookFeed feed)
    {
        if (!_symbols.TryGetValue(Key(exchange, feed.Symbol), out var s))
            return false;
        var bids = feed.Bids.Select(l => (l[0], l[1])).ToList();
        var asks = feed.Asks.Select(l => (l[0], l[1])).ToList();
        long sequence;
        lock (s)
        {
            Apply(s.Bids, bids);
            Apply(s.Asks, asks);
            sequence = ++s.Sequence;
        }
        Notify(new MarketChange(exchange, s.Market.Symbol, sequence, bids, asks, null, null));
        return true;
    }

    public bool FeedTrades(string exchange, StandInTradesFeed feed)
    {
        if (!_symbols.TryGetValue(Key(exchange, feed.Symbol), out var s))
            return false;
        long sequence;
        lock (s)
        {
            s.Trades.AddRange(feed.Trades);
            sequence = ++s.Sequence;
        }
        Notify(new MarketChange(exchange, s.Market.Symbol, sequence, null, null, feed.Trades, null));
        return true;
    }

    public bool FeedCandles(string exchange, StandInCandlesFeed feed)
    {
        if (!_symbols.TryGetValue(Key(exchange, feed.Symbol), out var s))
            return false;
        long sequence;
        lock (s)
        {
            // A candle fed again for the same open time and interval replaces the earlier one.
            s.Candles.RemoveAll(c => feed.Candles.Any(n => n.Time == c.Time && n.Interval == c.Interval));
            s.Candles.AddRange(feed.Candles);
            sequence = ++s.Sequence;
        }
        Notify(new MarketChange(exchange, s.Market.Symbol, sequence, null, null, null, feed.Candles));
        return true;
    }

    /// <summary>Calls <paramref name="onChange"/> for every change fed until the result is disposed.</summary>
    public IDisposable Watch(Action<MarketChange> onChange)
    {
        lock (_watchers)
            _watchers.Add(onChange);
        return new Unwatch(() =>
        {
            lock (_watchers)
                _watchers.Remove(onChange);
        });
    }

    private void Notify(MarketChange change)
    {
        Action<MarketChange>[] watchers;
        lock (_watchers)
            watchers = _watchers.ToArray();
        foreach (var watcher in watchers)
            watcher(change);
    }

    private static void Apply(SortedDictionary<decimal, decimal> side, IEnumerable<(decimal Price, decimal Size)> levels)
    {
        foreach (var (price, size) in levels)
        {
            if (size == 0)
                side.Remove(price);
            else
                side[price] = size;
        }
    }

    private sealed class Unwatch(Action dispose) : IDisposable
    {
        private int _done;
        public void Dispose()
        {
            if (Interlocked.Exchange(ref _done, 1) == 0)
                dispose();
        }
    }
}
