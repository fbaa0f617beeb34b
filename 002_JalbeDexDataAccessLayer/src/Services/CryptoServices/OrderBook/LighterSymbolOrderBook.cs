/*
 * Keeps a local price-level order book for one market by applying incremental updates that a
 * market data client pushes through a subscription, and exposes it through the CryptoExchange.Net
 * symbol order book interface. StartAsync clears the state and subscribes with ApplyUpdate as the
 * callback. Each update changes the bid and ask dictionaries under one lock, then raises the book
 * and best-offer events and marks the status Synced outside that lock. A nonce gap clears the
 * book, sets Disconnected and drops the subscription, so StartAsync must be called again. Reads
 * return sorted copies taken under the same lock.
 */
using CryptoExchange.Net.Interfaces;
using CryptoExchange.Net.Objects;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Lighter;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.OrderBook;

public sealed class LighterSymbolOrderBook : ISymbolOrderBook
{
    /// <summary>
    /// Guards both dictionaries, the sequence number and the timestamps; event handlers are invoked
    /// outside it.
    /// </summary>
    private readonly object _sync = new();
    private readonly int _marketId;
    private readonly LighterMarketDataClient _client;
    private readonly string _symbol;
    /// <summary>
    /// Keyed by price with size as the value, so each price holds one level; sorting happens only
    /// when read.
    /// </summary>
    private readonly Dictionary<decimal, decimal> _bids = new();
    private readonly Dictionary<decimal, decimal> _asks = new();
    private IDisposable? _subscription;
    /// <summary>
    /// Nonce of the last applied update; zero means nothing has been applied yet, which turns off
    /// the gap check in ApplyUpdate.
    /// </summary>
    private long _lastSequenceNumber;
    private DateTime? _updateServerTime;
    private DateTime? _updateLocalTime;
    private OrderBookStatus _status = OrderBookStatus.Disconnected;
    private Action<OrderBookStatus, OrderBookStatus>? _statusHandlers;
    private Action<(ISymbolOrderBookEntry[] Bids, ISymbolOrderBookEntry[] Asks)>? _orderBookUpdateHandlers;
    private Action<(ISymbolOrderBookEntry BestBid, ISymbolOrderBookEntry BestAsk)>? _bestOffersHandlers;

    public LighterSymbolOrderBook(int marketId, LighterMarketDataClient client)
    {
        _marketId = marketId;
        _client = client;
        // The symbol is just the market id as text, so market 7 gives "7".
        _symbol = marketId.ToString();
    }

    public string Exchange => "Lighter";
    public string Api => "Lighter";
    public long LastSequenceNumber
    {
        get => _lastSequenceNumber;
        private set => _lastSequenceNumber = value;
    }

    public string Symbol => _symbol;
    public DateTime UpdateTime => UpdateServerTime ?? DateTime.MinValue;
    public DateTime? UpdateServerTime
    {
        get => _updateServerTime;
        private set => _updateServerTime = value;
    }

    public DateTime? UpdateLocalTime
    {
        get => _updateLocalTime;
        private set => _updateLocalTime = value;
    }

    /// <summary>
    /// Measured against the server timestamp and null until the first update has been applied.
    /// </summary>
    public TimeSpan? DataAge => UpdateServerTime is DateTime updated ? DateTime.UtcNow - updated : null;
    public int AskCount => _asks.Count;
    public int BidCount => _bids.Count;
    public (ISymbolOrderBookEntry[] bids, ISymbolOrderBookEntry[] asks) Book => GetBookSnapshot();
    public ISymbolOrderBookEntry[] Asks => GetAsks();
    public ISymbolOrderBookEntry[] Bids => GetBids();
    /// <summary>
    /// Each read sorts a full copy of one side; an empty side yields a zero price and quantity
    /// entry instead of null.
    /// </summary>
    public ISymbolOrderBookEntry BestBid => Bids.FirstOrDefault() ?? new OrderBookEntry(0m, 0m);
    public ISymbolOrderBookEntry BestAsk => Asks.FirstOrDefault() ?? new OrderBookEntry(0m, 0m);
    public OrderBookStatus Status
    {
        get => _status;
        set => _status = value;
    }

    public event Action<OrderBookStatus, OrderBookStatus>? OnStatusChange
    {
        add => _statusHandlers += value;
        remove => _statusHandlers -= value;
    }
    public event Action<(ISymbolOrderBookEntry[] Bids, ISymbolOrderBookEntry[] Asks)>? OnOrderBookUpdate
    {
        add => _orderBookUpdateHandlers += value;
        remove => _orderBookUpdateHandlers -= value;
    }
    (ISymbolOrderBookEntry BestBid, ISymbolOrderBookEntry BestAsk) ISymbolOrderBook.BestOffers => (BestBid, BestAsk);

    event Action<(ISymbolOrderBookEntry BestBid, ISymbolOrderBookEntry BestAsk)>? ISymbolOrderBook.OnBestOffersChanged
    {
        add => _bestOffersHandlers += value;
        remove => _bestOffersHandlers -= value;
    }

    public Task<CallResult<bool>> StartAsync(CancellationToken? ct = null)
    {
        // Syncing is set before the state is cleared and turns into Synced once the first update
        // has been applied.
        SetStatus(OrderBookStatus.Syncing);
        lock (_sync)
        {
            _bids.Clear();
            _asks.Clear();
            LastSequenceNumber = 0;
            UpdateServerTime = null;
            UpdateLocalTime = null;
        }

        // Returns success at once without waiting for any update to arrive.
        _subscription = _client.SubscribeOrderBook(_marketId, ApplyUpdate);
        return Task.FromResult(new CallResult<bool>(true));
    }

    public Task StopAsync()
    {
        _subscription?.Dispose();
        _subscription = null;
        SetStatus(OrderBookStatus.Disconnected);
        return Task.CompletedTask;
    }

    public CallResult<decimal> CalculateAverageFillPrice(decimal quantity, OrderBookEntryType entryType)
    {
        if (quantity <= 0)
            return new CallResult<decimal>(new ArgumentError("Quantity must be above zero"));

        // Walks levels from the best price outward. With asks 10@1 and 11@2 and a quantity of 2,
        // it fills 1 at 10 and 1 at 11, so the cost is 21 and the average is 10.5; a book holding
        // less than the quantity gives an error.
        var entries = entryType == OrderBookEntryType.Ask ? Asks : Bids;
        var remaining = quantity;
        var cost = 0m;
        foreach (var entry in entries)
        {
            if (remaining <= 0)
                break;
            var filled = Math.Min(remaining, entry.Quantity);
            cost += filled * entry.Price;
            remaining -= filled;
        }

        return remaining > 0
            ? new CallResult<decimal>(new ArgumentError("Not enough liquidity in the book"))
            : new CallResult<decimal>(cost / quantity);
    }

    public CallResult<decimal> CalculateTradableAmount(decimal amount, OrderBookEntryType entryType)
    {
        if (amount <= 0)
            return new CallResult<decimal>(new ArgumentError("Amount must be above zero"));

        // The amount is in quote units and is turned into base units. With asks 10@1 and 20@5 and
        // an amount of 50: the first level fills 1 and leaves 40, and the second fills 2 and
        // leaves 0, so the result is 3. A thin book returns whatever could be filled rather than
        // an error.
        var entries = entryType == OrderBookEntryType.Ask ? Asks : Bids;
        var remainingQuote = amount;
        var filledBase = 0m;
        foreach (var entry in entries)
        {
            if (remainingQuote <= 0)
                break;
            // Levels priced at zero or below add nothing.
            var maxQuote = entry.Price <= 0 ? 0 : remainingQuote / entry.Price;
            var filled = Math.Min(entry.Quantity, maxQuote);
            filledBase += filled;
            remainingQuote -= filled * entry.Price;
        }

        return new CallResult<decimal>(filledBase);
    }

    public string ToString(int maxEntries)
    {
        // Levels are written as price@quantity in best-first order, at most maxEntries per side.
        var bids = string.Join(',', Bids.Take(maxEntries).Select(x => $"{x.Price}@{x.Quantity}"));
        var asks = string.Join(',', Asks.Take(maxEntries).Select(x => $"{x.Price}@{x.Quantity}"));
        return $"{{\"bids\":[{bids}],\"asks\":[{asks}]}}";
    }

    /// <summary>
    /// Does nothing and completes at once.
    /// </summary>
    public Task OutputToConsoleAsync(int maxEntries, TimeSpan interval, CancellationToken cancellationToken)
        => Task.CompletedTask;

    private void SetStatus(OrderBookStatus status)
    {
        // Handlers fire only on a real change and receive the old status and then the new one.
        if (status == Status) return;
        var old = Status;
        Status = status;
        _statusHandlers?.Invoke(old, status);
    }

    private (ISymbolOrderBookEntry[] Bids, ISymbolOrderBookEntry[] Asks) GetBookSnapshot()
    {
        lock (_sync)
        {
            return GetBookSnapshotUnsafe();
        }
    }

    private ISymbolOrderBookEntry[] GetBids()
    {
        lock (_sync)
        {
            return _bids
                .OrderByDescending(x => x.Key)
                .Select(x => (ISymbolOrderBookEntry)new OrderBookEntry(x.Key, x.Value))
                .ToArray();
        }
    }

    private ISymbolOrderBookEntry[] GetAsks()
    {
        lock (_sync)
        {
            return _asks
                .OrderBy(x => x.Key)
                .Select(x => (ISymbolOrderBookEntry)new OrderBookEntry(x.Key, x.Value))
                .ToArray();
        }
    }

    /// <summary>
    /// The caller must already hold _sync.
    /// </summary>
    private (ISymbolOrderBookEntry[] Bids, ISymbolOrderBookEntry[] Asks) GetBookSnapshotUnsafe()
    {
        var bids = _bids
            .OrderByDescending(x => x.Key)
            .Select(x => (ISymbolOrderBookEntry)new OrderBookEntry(x.Key, x.Value))
            .ToArray();
        var asks = _asks
            .OrderBy(x => x.Key)
            .Select(x => (ISymbolOrderBookEntry)new OrderBookEntry(x.Key, x.Value))
            .ToArray();
        return (bids, asks);
    }

    private void ApplyUpdate(LighterOrderBookUpdate update)
    {
        (ISymbolOrderBookEntry[] Bids, ISymbolOrderBookEntry[] Asks) book;
        bool reset;
        lock (_sync)
        {
            // A reset happens only after a nonce has been recorded and when the update carries a
            // non-zero begin nonce that differs from it. With a last nonce of 100, a begin of 105
            // resets and a begin of 100 is applied; the first update is always applied.
            reset = LastSequenceNumber > 0 && update.BeginNonce > 0 && update.BeginNonce != LastSequenceNumber;
            if (reset)
            {
                _bids.Clear();
                _asks.Clear();
                LastSequenceNumber = 0;
            }

            // On a reset the levels of that update are thrown away rather than applied to the
            // cleared book.
            if (!reset)
            {
                foreach (var bid in update.Bids)
                {
                    // A size of zero or less removes the level.
                    if (bid.Size <= 0)
                        _bids.Remove(bid.Price);
                    else
                    {
                        _bids[bid.Price] = bid.Size;
                        // Removing the same price from the other side keeps any price from being
                        // both a bid and an ask.
                        _asks.Remove(bid.Price);
                    }
                }

                foreach (var ask in update.Asks)
                {
                    if (ask.Size <= 0)
                        _asks.Remove(ask.Price);
                    else
                    {
                        _asks[ask.Price] = ask.Size;
                        _bids.Remove(ask.Price);
                    }
                }

                LastSequenceNumber = update.Nonce;
                // Falls back to the local clock when the update carries no timestamp.
                UpdateServerTime = update.TimestampUnixMs > 0
                    ? DateTimeOffset.FromUnixTimeMilliseconds(update.TimestampUnixMs).UtcDateTime
                    : DateTime.UtcNow;
                UpdateLocalTime = DateTime.UtcNow;
            }

            // Copying under the lock gives handlers a consistent book even while later updates
            // arrive.
            book = GetBookSnapshotUnsafe();
        }

        // After a reset, no book events fire, only the change to Disconnected, and the
        // subscription is disposed from inside its own callback.
        if (reset)
        {
            SetStatus(OrderBookStatus.Disconnected);
            _subscription?.Dispose();
            _subscription = null;
            return;
        }

        // Handlers run outside the lock, so they may read the book again without deadlocking.
        _orderBookUpdateHandlers?.Invoke(book);
        _bestOffersHandlers?.Invoke((book.Bids.FirstOrDefault() ?? new OrderBookEntry(0, 0),
            book.Asks.FirstOrDefault() ?? new OrderBookEntry(0, 0)));
        SetStatus(OrderBookStatus.Synced);
    }

    /// <summary>
    /// Entries are built fresh on each read, so changing one never touches the dictionaries.
    /// </summary>
    private sealed class OrderBookEntry : ISymbolOrderBookEntry
    {
        public OrderBookEntry(decimal price, decimal quantity)
        {
            Price = price;
            Quantity = quantity;
        }

        public decimal Price { get; set; }
        public decimal Quantity { get; set; }
    }
}
