/*
 * Keeps an in-memory price-to-size order book for one symbol, fed entirely by the subscription
 * opened in StartAsync, whose callback OnSnapshot changes two dictionaries under a single lock.
 * Full snapshots replace the book and set the sequence baseline. Incremental messages are dropped
 * until a snapshot has arrived, and also when their nonzero sequence is not newer than the last
 * one applied. Readers get freshly built arrays of Entry objects, sorted under the same lock, with
 * bids highest first and asks lowest first. If an update leaves the book crossed, the book is
 * cleared and resubscribed; otherwise update and best-offer events fire and the status becomes
 * Synced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CryptoExchange.Net.Interfaces;
using CryptoExchange.Net.Objects;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Phemex;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.OrderBook;

/// <summary>
/// In-memory implementation of <see cref="ISymbolOrderBook"/> for Phemex.
/// The full book is built purely from server-pushed events with replay
/// protection on sequence id.
/// </summary>
public sealed class PhemexSymbolOrderBook : ISymbolOrderBook
{
    // --- Identity --------------------------------------------------------

    public string Exchange => "phemex";
    public string Api => "futures";
    public long LastSequenceNumber
    {
        get => field;
        private set => field = value;
    }
    public string Symbol
    {
        get => field;
    }

    /// <summary>
    /// Falls back to DateTime.MinValue while no message has been applied, for example right after
    /// StartAsync resets UpdateServerTime to null.
    /// </summary>
    public DateTime UpdateTime => UpdateServerTime ?? DateTime.MinValue;
    public DateTime? UpdateServerTime
    {
        get => field;
        private set => field = value;
    }
    public DateTime? UpdateLocalTime
    {
        get => field;
        private set => field = value;
    }
    /// <summary>
    /// Age is measured against the venue's timestamp (or the local fallback set in OnSnapshot), and
    /// stays null until the first applied message.
    /// </summary>
    public TimeSpan? DataAge => UpdateServerTime.HasValue
        ? DateTime.UtcNow - UpdateServerTime.Value
        : null;

    /// <summary>
    /// Counts are numbers of distinct price levels, since each dictionary key is one price.
    /// </summary>
    public int AskCount => _asks.Count;
    public int BidCount => _bids.Count;

    /// <summary>
    /// Book builds both sides inside one lock, so they match each other; reading Bids and then Asks
    /// takes the lock twice and may see two different states.
    /// </summary>
    public (ISymbolOrderBookEntry[] bids, ISymbolOrderBookEntry[] asks) Book => GetBook();
    public ISymbolOrderBookEntry[] Asks => GetAsks();
    public ISymbolOrderBookEntry[] Bids => GetBids();

    /// <summary>
    /// Each access re-sorts the whole side; an empty side yields a placeholder entry with price 0
    /// and quantity 0, the same one OnSnapshot passes to OnBestOffersChanged.
    /// </summary>
    public ISymbolOrderBookEntry BestBid => Bids.FirstOrDefault() ?? new Entry(0m, 0m);
    public ISymbolOrderBookEntry BestAsk => Asks.FirstOrDefault() ?? new Entry(0m, 0m);
    public (ISymbolOrderBookEntry, ISymbolOrderBookEntry) BestOffers => (BestBid, BestAsk);

    /// <summary>
    /// The setter raises no event; only UpdateStatus fires OnStatusChange.
    /// </summary>
    public OrderBookStatus Status
    {
        get => field;
        set => field = value;
    }

    // --- Events ----------------------------------------------------------

    public event Action<OrderBookStatus, OrderBookStatus>? OnStatusChange;
    public event Action<(ISymbolOrderBookEntry[] Bids, ISymbolOrderBookEntry[] Asks)>? OnOrderBookUpdate;
    public event Action<(ISymbolOrderBookEntry, ISymbolOrderBookEntry)>? OnBestOffersChanged;

    // --- Internals -------------------------------------------------------

    private readonly PhemexMarketDataClient _client;
    /// <summary>
    /// True only for the Futures market type; it is passed through to the subscription call.
    /// </summary>
    private readonly bool _isLinear;
    /// <summary>
    /// Guards both dictionaries, the sequence, both timestamps and _hasSnapshot.
    /// </summary>
    private readonly object _sync = new();
    private readonly Dictionary<decimal, decimal> _bids = new(); // price -> size
    private readonly Dictionary<decimal, decimal> _asks = new(); // price -> size
    private IDisposable? _subscription;
    /// <summary>
    /// Stays false until a full snapshot is applied, and incremental messages are ignored while it
    /// is false.
    /// </summary>
    private bool _hasSnapshot;
    // --- Construction ---------------------------------------------------

    public PhemexSymbolOrderBook(CurrencyPair currencyPair, PhemexMarketDataClient client)
    {
        _client = client;
        _isLinear = currencyPair.MarketType == MarketType.Futures;
        Symbol = currencyPair.Symbol;
    }

    // --- Lifecycle -------------------------------------------------------

    public Task<CallResult<bool>> StartAsync(CancellationToken? ct = default)
    {
        // The status changes before the reset, so OnStatusChange handlers run while the old book
        // is still in place.
        UpdateStatus(OrderBookStatus.Syncing);

        // Clears everything left from an earlier subscription so that old levels and an old
        // sequence cannot block or corrupt the new stream.
        lock (_sync)
        {
            _bids.Clear();
            _asks.Clear();
            LastSequenceNumber = 0;
            UpdateServerTime = null;
            UpdateLocalTime = null;
            _hasSnapshot = false;
        }

        // Both precisions evaluate to 100,000,000 and are handed unchanged to the client.
        decimal pricePrecision = (decimal)Math.Pow(10, 8);
        decimal amountPrecision = (decimal)Math.Pow(10, 8);

        _subscription = _client.SubscribeOrderBook(
            Symbol,
            pricePrecision,
            amountPrecision,
            _isLinear,
            OnSnapshot);

        // Reports success as soon as the subscription call returns; being synced is signalled
        // later through Status.
        return Task.FromResult(new CallResult<bool>(true));
    }

    public Task StopAsync()
    {
        // The book contents are kept; only the subscription and the status change.
        _subscription?.Dispose();
        _subscription = null;
        UpdateStatus(OrderBookStatus.Disconnected);
        return Task.CompletedTask;
    }

    // --- Slippage -------------------------------------------------------

    public CallResult<decimal>? CalculateAverageFillPrice(decimal quantity, OrderBookEntryType entryType)
    {
        // Not implemented for Phemex.
        return null;
    }

    public CallResult<decimal>? CalculateTradableAmount(decimal amount, OrderBookEntryType entryType)
    {
        // Not implemented for Phemex.
        return null;
    }

    // --- Diagnostics -----------------------------------------------------

    public string ToString(int maxEntries)
    {
        // Uses the sorted Bids and Asks, so the best levels come first, each formatted as
        // price@quantity, e.g. "100.5@2".
        var bids = Bids.Take(maxEntries).Select(b => $"{b.Price}@{b.Quantity}");
        var asks = Asks.Take(maxEntries).Select(a => $"{a.Price}@{a.Quantity}");
        return $"Bids: {string.Join(',', bids)}\nAsks: {string.Join(',', asks)}\n";
    }

    public Task OutputToConsoleAsync(int maxEntries, TimeSpan interval, CancellationToken cancellationToken)
    {
        // Not implemented for Phemex.
        return Task.CompletedTask;
    }

    // --- Private helpers -------------------------------------------------

    private void UpdateStatus(OrderBookStatus status)
    {
        // Repeating the current status raises nothing, so each Synced after every update is silent
        // after the first.
        if (status == Status) return;
        var previous = Status;
        Status = status;
        OnStatusChange?.Invoke(previous, status);
    }

    private (ISymbolOrderBookEntry[] bids, ISymbolOrderBookEntry[] asks) GetBook()
    {
        lock (_sync)
        {
            return SnapshotUnsafe();
        }
    }

    private ISymbolOrderBookEntry[] GetBids()
    {
        lock (_sync)
        {
            // Descending order puts the highest price, the best bid, at index 0.
            return _bids
                .OrderByDescending(kvp => kvp.Key)
                .Select(kvp => (ISymbolOrderBookEntry)new Entry(kvp.Key, kvp.Value))
                .ToArray();
        }
    }

    private ISymbolOrderBookEntry[] GetAsks()
    {
        lock (_sync)
        {
            // Ascending order puts the lowest price, the best ask, at index 0.
            return _asks
                .OrderBy(kvp => kvp.Key)
                .Select(kvp => (ISymbolOrderBookEntry)new Entry(kvp.Key, kvp.Value))
                .ToArray();
        }
    }

    /// <summary>
    /// Takes no lock itself; callers must already hold _sync, as GetBook and OnSnapshot do.
    /// </summary>
    private (ISymbolOrderBookEntry[] bids, ISymbolOrderBookEntry[] asks) SnapshotUnsafe()
    {
        var bids = _bids
            .OrderByDescending(kvp => kvp.Key)
            .Select(kvp => (ISymbolOrderBookEntry)new Entry(kvp.Key, kvp.Value))
            .ToArray();
        var asks = _asks
            .OrderBy(kvp => kvp.Key)
            .Select(kvp => (ISymbolOrderBookEntry)new Entry(kvp.Key, kvp.Value))
            .ToArray();
        return (bids, asks);
    }

    private void OnSnapshot(PhemexOrderBookSnapshot snapshot)
    {
        (ISymbolOrderBookEntry[] bids, ISymbolOrderBookEntry[] asks) bidsAsksSnapshot;

        bool shouldResubscribe = false;
        lock (_sync)
        {
            // A snapshot is applied whatever its sequence, and its sequence becomes the new
            // baseline even if it is lower than the previous one.
            if (snapshot.IsSnapshot)
            {
                _bids.Clear();
                _asks.Clear();

                // Apply snapshot as the new full book
                foreach (PhemexOrderBookLevel level in snapshot.Bids)
                {
                    // Levels with zero or negative size are left out of the fresh book.
                    if (level.Size > 0m)
                    {
                        _bids[level.Price] = level.Size;
                    }
                }

                foreach (PhemexOrderBookLevel level in snapshot.Asks)
                {
                    if (level.Size > 0m)
                    {
                        _asks[level.Price] = level.Size;
                    }
                }

                LastSequenceNumber = snapshot.Sequence;
                _hasSnapshot = true;
            }
            else
            {
                if (!_hasSnapshot)
                {
                    // Ignore incremental updates until we've seen at least one snapshot
                    return;
                }

                // Replay protection is sequence-based only, with one safety exception:
                // a zero sequence means the venue did not provide book metadata,
                // so keep applying those values rather than rejecting everything.
                if (snapshot.Sequence != 0 && snapshot.Sequence <= LastSequenceNumber)
                {
                    // Example: with LastSequenceNumber at 100, messages numbered 99 or 100 stop
                    // here and 101 is applied.
                    return;
                }

                // Apply incremental updates — sizes are absolute levels, 0 = remove
                foreach (PhemexOrderBookLevel level in snapshot.Bids)
                {
                    // Sizes are absolute, so a positive size overwrites the level; removing a
                    // price that is not present does nothing.
                    if (level.Size <= 0)
                    {
                        _bids.Remove(level.Price);
                    }
                    else
                    {
                        _bids[level.Price] = level.Size;
                    }
                }

                foreach (PhemexOrderBookLevel level in snapshot.Asks)
                {
                    if (level.Size <= 0)
                    {
                        _asks.Remove(level.Price);
                    }
                    else
                    {
                        _asks[level.Price] = level.Size;
                    }
                }

                // The keys are scanned for the extremes; an empty side yields 0, which skips the
                // crossed check below.
                var bestBidPrice = _bids.Count > 0 ? _bids.Keys.Max() : 0m;
                var bestAskPrice = _asks.Count > 0 ? _asks.Keys.Min() : 0m;
                // Crossed means best bid at or above best ask: bid 101 with ask 100 triggers it,
                // and so does bid 100 with ask 100.
                if (bestBidPrice > 0 && bestAskPrice > 0 && bestBidPrice >= bestAskPrice)
                {
                    shouldResubscribe = true;
                }

                // A zero-sequence message sets the baseline to 0, so the next message with any
                // positive sequence passes the replay check.
                LastSequenceNumber = snapshot.Sequence;
            }

            // Nanoseconds are divided down to milliseconds, e.g. 5_000_000_000 ns becomes 5000 ms,
            // dropping sub-millisecond digits; a timestamp of zero or less falls back to the local
            // clock.
            UpdateServerTime = snapshot.TimestampUnixNs > 0
                ? DateTimeOffset.FromUnixTimeMilliseconds(snapshot.TimestampUnixNs / 1_000_000).UtcDateTime
                : DateTime.UtcNow;
            UpdateLocalTime = DateTime.UtcNow;

            // The arrays are copied while the lock is still held, so the events below receive a
            // consistent state even if another message arrives afterwards.
            bidsAsksSnapshot = SnapshotUnsafe();
        }

        // A crossed book is wiped after the lock is released and no update events are raised for
        // it. Status goes back to Syncing and the book is subscribed again, and every incremental
        // update is then dropped until the next snapshot arrives.
        if (shouldResubscribe)
        {
            lock (_sync)
            {
                _bids.Clear();
                _asks.Clear();
                _hasSnapshot = false;
                LastSequenceNumber = 0;
            }
            UpdateStatus(OrderBookStatus.Syncing);
            // Disposed here because StartAsync assigns a new subscription to _subscription without
            // disposing the previous one.
            _subscription?.Dispose();
            // The discarded task is already complete, since StartAsync returns Task.FromResult.
            _ = StartAsync();
            return;
        }

        // Events run outside the lock, so handlers that read the book take it afresh instead of
        // running while it is held.
        OnOrderBookUpdate?.Invoke(bidsAsksSnapshot);
        OnBestOffersChanged?.Invoke((
            bidsAsksSnapshot.bids.FirstOrDefault() ?? new Entry(0m, 0m),
            bidsAsksSnapshot.asks.FirstOrDefault() ?? new Entry(0m, 0m)));
        // Status becomes Synced only after the events, so handlers of the first update after
        // StartAsync still see Syncing.
        UpdateStatus(OrderBookStatus.Synced);
    }

    // Concrete implementation of ISymbolOrderBookEntry — required because
    // ValueTuple cannot be implicitly converted to the interface.
    private sealed class Entry : ISymbolOrderBookEntry
    {
        /// <summary>
        /// Holds a copy of one price level; changing it does not touch the dictionaries.
        /// </summary>
        public Entry(decimal price, decimal quantity)
        {
            Price = price;
            Quantity = quantity;
        }

        public decimal Price
        {
            get => field;
            set => field = value;
        }
        public decimal Quantity
        {
            get => field;
            set => field = value;
        }
    }
}
